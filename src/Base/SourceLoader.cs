/*
 * Abstract base for loaders whose subclasses implement Init, LoadFile and CreateLogEventList.
 * Assigning the events object registers the source.* event names, and PostEvent forwards a message
 * only when an events object is set. LoadFile(filename, parameters) stores the parameters before
 * it hands off to the single-argument LoadFile.
 */
using System;

using RALDARA;
using RALDARA.Events;
using RALDARA.Types;
using RALDARA.Console;
using RALDARA.Plugins;
using RALDARA.Utilities;
using RALDARA.Utilities.Collections;

namespace LogUtils.Base
{
	public abstract class SourceLoader
	{
		#region IMultiImporter Implementation
		public abstract int Init(string config_filename);
		public abstract int LoadFile(string filename);
		public abstract int CreateLogEventList(out LogEventList events);
		#endregion

		#region Events
		protected RALDARA.Events.Events _events;
		protected virtual void _OnRegisterEvents()
		{
		}

		/// <summary>
		/// Each non-null assignment registers the six names again and then calls _OnRegisterEvents
		/// so a subclass can add its own; assigning null skips both steps.
		/// </summary>
		public Events events
		{
			get { return _events; }
			set
			{
				_events = value;
				if (_events != null)
				{
					_events.AddEvent("source.start", "step");
					_events.AddEvent("source.step", "step");
					_events.AddEvent("source.stop", "step");
					_events.AddEvent("source.info", "info");
					_events.AddEvent("source.error", "error");
					_events.AddEvent("source.value", "value");

					_OnRegisterEvents();
				}
			}
		}

		/// <summary>
		/// With no events object set, the post is silently dropped.
		/// </summary>
		public void PostEvent(string event_type, string desc)
		{
			if (this._events != null)
			{
				this._events.Post(event_type, desc);
			}
		}

		public void PostEvent(string event_type, string desc, Object data)
		{
			if (this._events != null)
			{
				this._events.Post(event_type, desc, data);
			}
		}
		#endregion

		/// <summary>
		/// _parameters is set first so the overridden LoadFile can read it.
		/// </summary>
		public virtual int LoadFile(string filename, string parameters)
		{
			this._parameters = new StringBag(parameters);
			return this.LoadFile(filename);
		}

		protected StringBag _parameters;
	}
}
