// Stand-in for the maker's event, progress and change-log types (RALDARA.Events, RALDARA.UI and
// RALDARA.App): named events posted to the host, progress reports and the version history.
using System;
using System.Collections.Generic;
using RALDARA.Console;
using RALDARA.Utilities;

namespace RALDARA.Events
{
    public delegate void EventPostedHandler(string name, string kind, string desc, object data);

    /// <summary>
    /// Names are registered with a kind; a post of a registered name reaches the handlers of
    /// Posted, a post of any other name is dropped.
    /// </summary>
    public class Events
    {
        private readonly Dictionary<string, string> _kinds = new Dictionary<string, string>();

        public event EventPostedHandler Posted;

        public void AddEvent(string name, string kind)
        {
            _kinds[name] = kind;
        }

        public void Post(string name, string desc)
        {
            Post(name, desc, null);
        }

        public void Post(string name, string desc, object data)
        {
            string kind;
            if (_kinds.TryGetValue(name, out kind) && Posted != null)
                Posted(name, kind, desc, data);
        }
    }
}

namespace RALDARA.UI
{
    /// <summary>
    /// Keeps the progress values, calls the callbacks added for them and writes its reports to
    /// the console.
    /// </summary>
    public class ProgressIndicator
    {
        private readonly List<FuncExec> _on_init = new List<FuncExec>();
        private readonly List<FuncExec> _on_set = new List<FuncExec>();
        private readonly Dictionary<string, DateTime> _steps = new Dictionary<string, DateTime>();

        public int progress_max;
        public int progress_current;

        public void AddProgressInit(FuncExec callback) { _on_init.Add(callback); }
        public void AddProgressSet(FuncExec callback) { _on_set.Add(callback); }

        public void Progress_Init(int max)
        {
            progress_max = max;
            foreach (FuncExec callback in _on_init) callback(max);
        }

        public void Progress_Set(int current)
        {
            progress_current = current;
            foreach (FuncExec callback in _on_set) callback(current);
        }

        public void Progress_Start(string text) { Report("source.start", text, null); }
        public void Progress_Stop() { Report("source.stop", "", null); }
        public void Progress_Info(string text) { Report("source.info", text, null); }
        public void Progress_Message(string text) { Report("source.info", text, null); }
        public void Progress_Warning(string text) { Report("source.info", text, null); }
        public void Progress_Error(string text) { Report("source.error", text, null); }

        public void TimeRem_StartStep(string step)
        {
            _steps[step] = DateTime.Now;
        }

        public void TimeRem_SetEstimate(string step, double seconds_per_item, int total)
        {
            TimeRem_SetEstimate(step, seconds_per_item, total, 0);
        }

        /// <summary>Reports the seconds left: seconds_per_item times the items not done.</summary>
        public void TimeRem_SetEstimate(string step, double seconds_per_item, int total, int done)
        {
            Report("source.value", "time.remaining", seconds_per_item * (total - done));
        }

        protected virtual void Report(string name, string desc, object data)
        {
            if (name == "source.error")
                ConsoleUtils.WriteError(desc);
            else
                System.Console.WriteLine(name + ": " + desc + (data == null ? "" : " " + data));
        }
    }

    /// <summary>Posts its reports to events instead of the console; nothing while events is null.</summary>
    public class EventProgressIndicator : ProgressIndicator
    {
        public RALDARA.Events.Events events;

        protected override void Report(string name, string desc, object data)
        {
            if (events != null)
                events.Post(name, desc, data);
        }
    }
}

namespace RALDARA.App
{
    /// <summary>Versions in the order added, each with its date and changes.</summary>
    public abstract class BaseChangeLog
    {
        public class VersionEntry
        {
            public string Version;
            public DateTime Date;
            public List<string> Changes = new List<string>();
        }

        public List<VersionEntry> Versions = new List<VersionEntry>();

        public abstract void Init();

        public void AddVersion(string version, DateTime date)
        {
            Versions.Add(new VersionEntry() { Version = version, Date = date });
        }

        public void AddChange(string version, string text)
        {
            Versions.Find(v => v.Version == version).Changes.Add(text);
        }
    }
}
