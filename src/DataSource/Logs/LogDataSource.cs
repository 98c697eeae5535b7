/*
 * Abstract base for log sources. A subclass overrides _FillEventsList and the Init overload its
 * loader calls. The three Get*Events methods each make an empty list, let the subclass fill it,
 * and store the return code as LastError. They return null when that code is negative, unless it
 * is DATA_PROCESSING_FAIL. The constructor creates an EventProgressIndicator, and TraceEvents
 * attaches an events registry to it.
 */
using System;

using RALDARA;
using RALDARA.Utilities;
using RALDARA.Utilities.Collections;
using RALDARA.Console;
using RALDARA.Types.Database;
using RALDARA.UI;
using RALDARA.Plugins;
using RALDARA.Events;

using LogUtils.Base;

namespace LogUtils.DataSource.Logs
{
	#region Public Interface
	public abstract class LogDataSource : IPluginType
	{
		#region Public Properties
		public abstract string Description { get; }
		public abstract string Name { get; }
		public abstract string Version { get; }

		
		/// <summary>
		/// The setter casts to EventProgressIndicator; if the cast fails, the error is written and
		/// the old indicator is kept, while null is accepted and clears _progress.
		/// </summary>
		public ProgressIndicator Progress
		{
			get { return _progress; }
			set 
			{
				try {
					_progress = (EventProgressIndicator)value;
				}
				catch (Exception ex)
				{
					ConsoleUtils.WriteError("Invalid progress indicator: " + ex.ToString());
				}
			}
		}

		/// <summary>
		/// Null is ignored; a non-null value also points _progress back at _event_progress,
		/// replacing any indicator set through Progress.
		/// </summary>
		public RALDARA.Events.Events TraceEvents
		{
			get { return _event_progress.events; }
			set
			{
				if (value != null)
				{
					this._progress = this._event_progress;
					this._event_progress.events = value;
				}
			}
		}

		public ERROR_CODES LastError
		{
			get { return _last_error; }
		}
		#endregion

		#region Private Data Members
		/// <summary>
		/// The default throws, so a source must override this before any Get*Events call.
		/// </summary>
		protected virtual int _FillEventsList(LogEventList event_list, LogEventFilter filter)
		{
			throw new NotImplementedException(this.GetType().FullName + " doesn't implement _FillEventsList(LogEventList,LogEventFilter)");
		}
		#endregion

		#region Public Methods
		protected virtual void _OnLogTimes()
		{
		}

		/// <summary>
		/// Unlike the two typed variants, this keeps the filter's log_type as given and does not
		/// call _OnLogTimes; a return of DATA_PROCESSING_FAIL still hands back the list as filled.
		/// </summary>
		public LogEventList GetEvents(LogEventFilter filter)
		{
			LogEventList result = new LogEventList();
			this._last_error = 0;
			int ret_val = this._FillEventsList(result, filter);
			this._last_error = (ERROR_CODES)ret_val;
			if ((ret_val < 0) && (ret_val != (int)ERROR_CODES.DATA_PROCESSING_FAIL))
				result = null;
			return result;
		}

		/// <summary>
		/// Changes the caller's filter object to HISTORICAL, and _OnLogTimes runs even when the
		/// fill failed.
		/// </summary>
		public LogEventList GetHistoricalEvents(LogEventFilter filter)
		{
			LogEventList result = new LogEventList();
			filter.log_type = LogEventType.HISTORICAL;
			int ret_val = this._FillEventsList(result, filter);
			this._last_error = (ERROR_CODES)ret_val;
			if ((ret_val < 0) && (ret_val != (int)ERROR_CODES.DATA_PROCESSING_FAIL))
				result = null;

			this._OnLogTimes();
			return result;
		}

		public LogEventList GetWaveformEvents(LogEventFilter filter)
		{
			LogEventList result = new LogEventList();
			// Also changes the caller's filter, here to WAVEFORM.
			filter.log_type = LogEventType.WAVEFORM;
			int ret_val = this._FillEventsList(result, filter);
			this._last_error = (ERROR_CODES)ret_val;
			if ((ret_val < 0) && (ret_val != (int)ERROR_CODES.DATA_PROCESSING_FAIL))
				result = null;
			return result;
		}

		protected virtual void _OnClose()
		{
		}

		public void Close()
		{
			this._OnClose();
		}
		#endregion

		#region IExternalLogSource Interface
		/// <summary>
		/// All three Init overloads throw unless overridden; DataSourceLoader calls the StringBag
		/// version.
		/// </summary>
		public virtual void Init(DatabaseWrapper db)
		{
			throw new NotImplementedException(this.GetType().FullName + " doesn't implement Init(DatabaseWrapper)");
		}

 		public virtual void Init(string param_str)
 		{
			throw new NotImplementedException(this.GetType().FullName + " doesn't implement Init(string)");
 		}

		public virtual void Init(StringBag param_bag)
		{
			throw new NotImplementedException(this.GetType().FullName + " doesn't implement Init(StringBag)");
		}
		#endregion

		#region Protected Members
		protected const double EST_IMPORT_TIME = 8000;
		protected ERROR_CODES _last_error = ERROR_CODES.OK;

		protected EventProgressIndicator _event_progress;
		protected EventProgressIndicator _progress;
		#endregion

		#region Construction
		public LogDataSource()
		{
			this._init_progress();
		}
		#endregion

		/// <summary>
		/// Both fields start out pointing at the same indicator.
		/// </summary>
		protected void _init_progress()
		{
			this._event_progress = new EventProgressIndicator();
			this._progress = _event_progress;
		}
	}
	#endregion
}
