/*
 * Adapts a LogDataSource to the SourceLoader contract so a data source can be used as a plugin
 * loader. The expected order is Init, then LoadFile, then CreateLogEventList. Init routes the
 * source's progress callbacks into "source.value" events, and LoadFile passes the parsed
 * parameters to DataSource.Init. CreateLogEventList then asks the source for historical events
 * only. The plugin name, description and version come from the DataSource, or are null when there
 * is none.
 */
using System;
using System.Collections.Generic;

using RALDARA;
using RALDARA.Events;
using RALDARA.Types;
using RALDARA.Console;
using RALDARA.Plugins;
using RALDARA.Utilities;
using RALDARA.Utilities.Collections;

using LogUtils.Base;
using LogUtils.Base.Interfaces;
using LogUtils.DataSource.Logs;

namespace LogUtils.DataSource
{
	public class DataSourceLoader : SourceLoader, ISourceLoader, IPluginType
	{
		#region Defined Properties
		public LogDataSource DataSource;
		#endregion

		#region Object creation
		public DataSourceLoader()
			: base()
		{
		}
		public DataSourceLoader(LogDataSource ds)
		{
			this.DataSource = ds;
		}
		#endregion

		#region IMultiImporter implementation
		/// <summary>
		/// On success the return value is the event count, cast through ERROR_CODES; on failure it
		/// is DataSource.LastError. A LoadFile call must come first so _parameters exists.
		/// </summary>
		public override int CreateLogEventList(out LogEventList events)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			events = null;

			if (this.DataSource == null)
			{
				ConsoleUtils.WriteError("Data Source cannot be null when importing log data.");
				error = ERROR_CODES.MULTIIMPORTER_START_ERROR;
			}
			else
			{
				// This filter is replaced by the FromBag result two lines down.
				LogEventFilter filter = new LogEventFilter();
				// Overwrites any filter.log.type the caller supplied, so the request is always for
				// historical events.
				this._parameters["filter.log.type"] = LogEventType.HISTORICAL.ToString();
				filter = LogEventFilter.FromBag(this._parameters);
				events = this.DataSource.GetEvents(filter);
				// A null list means the source failed; otherwise 42 events, for example, makes the
				// method return 42.
				if (events == null)
					error = this.DataSource.LastError;
				else
					error = (ERROR_CODES)events.Count;
			}

			return (int)error;
		}

		public override int Init(string config_filename)
		{
			// With no DataSource nothing is wired, but the method still returns 1.
			if (this.DataSource != null)
			{
				// The source reuses this loader's events object, so its trace events reach the
				// same registry as the source.* events.
				this.DataSource.TraceEvents = this.events;
				this.DataSource.Progress.AddProgressInit(new FuncExec(_event_ProgressInit));
				this.DataSource.Progress.AddProgressSet(new FuncExec(_event_ProgressSet));
			}
			return 1;
		}

		public override int LoadFile(string filename, string parameters)
		{
			// Parses with a StringBag built from '<' and '>' instead of the base class's
			// single-argument construction, then reuses the plain LoadFile.
			this._parameters = new StringBag("", '<', '>');
			this._parameters.FromString(parameters);
			return this.LoadFile(filename);
		}

		public override int LoadFile(string filename)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			if (this.DataSource == null)
				return (int)ERROR_CODES.MULTIIMPORTER_START_ERROR;
			// Returns OK whatever Init does; the LogDataSource default Init(StringBag) throws
			// NotImplementedException, and that exception propagates.
			DataSource.Init(this._parameters);
			error = ERROR_CODES.OK;
			return (int)error;
		}

		/// <summary>
		/// data must be a boxed int, or the cast throws; the value is reported as "progress.max".
		/// </summary>
		private int _event_ProgressInit(Object data)
		{
			int progress_max = (int)data;
			this.PostEvent("source.value", "progress.max", progress_max);
			return 1;
		}

		private int _event_ProgressSet(Object data)
		{
			int progress_current = (int)data;
			this.PostEvent("source.value", "progress.current", progress_current);
			return 1;
		}
		#endregion

		#region ISourceLoader Members
		/// <summary>
		/// Returns a new empty list on each call.
		/// </summary>
		public List<string> FileExtensions
		{
			get
			{
				List<string> list = new List<string>();
				return list;
			}
		}

		/// <summary>
		/// The loader is itself the SourceLoader.
		/// </summary>
		public SourceLoader Loader
		{
			get { return this; }
		}
		#endregion

		#region Plugin Information
		public string Description
		{
			get 
			{
				if (this.DataSource != null)
					return this.DataSource.Description;
				else
					return null;			
			}
		}

		public string Name
		{
			get
			{
				if (this.DataSource != null)
					return this.DataSource.Name;
				else
					return null;
			}
		}

		public string Version
		{
			get
			{
				if (this.DataSource != null)
					return this.DataSource.Version;
				else
					return null;
			}
		}
		#endregion
	}
}
