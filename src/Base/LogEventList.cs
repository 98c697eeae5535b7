using System;
using System.Collections.Generic;
using RALDARA.Utilities;
using RALDARA.Types;

using RALDARA.Events;

namespace LogUtils.Base
{
    /// <summary>
    /// LogEventList is a list of Log Events of a certain type.
    /// </summary>
    public class LogEventList
    {
        /// <summary>
        /// Events are keyed by timestamp and descriptions by event type name. Both collections are
        /// created on first add, so either may be null, and every reader checks for that.
        /// </summary>
        protected Events _events;   //event source for log events. A way to refresh gui.

        protected SortedListDup<DateTime, LogEvent> _items;                    //stores the event data
        protected SortedList<string, LogDescription> _descriptions;   //store the description of the log items
        protected DeviceSettings _settings;                                     //settings of the device

        /// <summary>
        /// <para>Event source </para>
        /// </summary>
        public Events events
        {
            get { return _events; }
            set
            {
                _events = value;
                if (_events != null)
                {
                    // These are registered each time a non-null source is assigned. Subclass
                    // events are registered afterwards through _OnRegisterEvents.
                    _events.AddEvent("import.start", "step");
                    _events.AddEvent("import.step", "step");
                    _events.AddEvent("import.stop", "step");
                    _events.AddEvent("import.info", "info");
                    _events.AddEvent("import.error", "error");
                    _events.AddEvent("import.value", "value");

                    _OnRegisterEvents();
                }
            }
        }
        protected virtual void _OnRegisterEvents()
        {
        }
        /// <summary>
        /// Posting does nothing until an event source has been assigned.
        /// </summary>
        public void PostEvent(string event_type, string desc)
        {
            if (_events != null)
            {
                _events.Post(event_type, desc);
            }
        }
        public void PostEvent(string event_type, string desc, object data)
        {
            if (_events != null)
            {
                _events.Post(event_type, desc, data);
            }
        }

        /// <summary>
        /// <para>number of events</para>
        /// </summary>
        public long Count
        {
            get
            {
                return (_items != null) ? _items.Count : 0;
            }
        }

        /// <summary>
        /// <para>Settings of the logs</para>
        /// </summary>
        public DeviceSettings Settings
        {
            get
            {
                return _settings;
            }
            set 
            {
                _settings = value;
            }
        }

        /// <summary>
        /// <para>the Event Name of the list</para>
        /// </summary>
        public string Name
        {
            get
            {
                string EventName = "";

                // return the name
                if (_descriptions == null)
                {
                    EventName = "No logs";
                }
                else if (_descriptions.Count == 0)
                {
                    EventName = "No logs";
                }
                else
                {
                    // Joins description names in key order, e.g. descriptions "SAG" and "SURGE"
                    // give "SAG, SURGE".
                    EventName = _descriptions.Values[0].Name;
                    for (int i = 1; i < _descriptions.Count; i++)
                    {
                        EventName += ", " + _descriptions.Values[i].Name;
                    }
                }

                return EventName;
            }
        }

        /// <summary>
        /// get the event types that are present in the list
        /// </summary>
        public string[] EventTypes
        {
            get
            {
                if (_descriptions != null)
                {
                    // Returns a copy of the keys, so callers may change the array without
                    // affecting the list.
                    string[] types = new string[_descriptions.Count];
                    _descriptions.Keys.CopyTo(types, 0);
                    return types;
                }
                else
                {
                    return new string[0];
                }
            }
        }
        /// <summary>
        /// get the descriptions of the event types that are present in the list
        /// </summary>
        public SortedList<string, LogDescription> Descriptions
        {
            get
            {
                // Returns the internal list, not a copy. It is null before any description has
                // been added.
                return _descriptions;
            }
        }

        /// <summary>
        /// get an item from the list at a specific index
        /// </summary>
        public LogEvent this[int index]
        {
            get 
            {
                if (_items == null)
                {
                    // With no events yet this returns null. Otherwise the index follows time
                    // order.
                    return null;
                }
                return _items.Values[index];
            }
        }
        
        /// <summary>
        /// Get a description
        /// </summary>
        public LogDescription this[string event_type]
        {
            get
            {
                LogDescription desc = null;
                if (_descriptions != null)
                {
                    // Case-insensitive linear search. AddDescription uses the list's own key
                    // comparison, so keys differing only in case can both exist, and the first in
                    // key order is returned.
                    for (int i = 0; i < _descriptions.Count; i++)
                    {
                        if (_descriptions.Keys[i].Equals(event_type, StringComparison.InvariantCultureIgnoreCase))
                        {
                            desc = _descriptions.Values[i];
                            break;
                        }
                    }
                }
                return desc;
            }
        }

        /// <summary>
        /// get an item from the list at a specific time
        /// </summary>
        public LogEvent this[DateTime time]
        {
            get
            {
                LogEvent log = null;
                if (_items != null)
                {
                    log = _items[time];
                }
                return log;
            }
        }

        #region Accessors

        /// <summary>
        /// get the time of the first item in the list
        /// </summary>
        public DateTime FirstTime
        {
            get
            {
                // An empty list reports DateTime.MinValue.
                DateTime firsttime = DateTime.MinValue;
                if (_items != null && _items.Count > 0)
                {
                    firsttime = _items[0].Timestamp;
                }
                return firsttime;
            }
        }

        /// <summary>
        /// Get the time of the last item in the list
        /// </summary>
        public DateTime LastTime
        {
            get
            {
                DateTime lasttime = DateTime.MinValue;
                if (_items != null && _items.Count > 0)
                {
                    lasttime = _items[_items.Count - 1].Timestamp;
                }
                return lasttime;
            }
        }

        /// <summary>
        /// convert the contents of the list into a list of strings
        /// </summary>
        /// <returns></returns>
        public List<string> ToStringArray()
        {
            List<string> list = new List<string>();

            if (_items == null)
            {
                return list;
            }

            //go through all the items in the list and convert it to a string
            for (int i = 0; i < _items.Count; i++)
            {
                list.Add(_items.Values[i].ToString());
            }

            return list;
        }

        /// <summary>
        /// Copy the descriptors off of another list
        /// </summary>
        /// <param name="copy_from"></param>
        /// <returns></returns>
        public int CopyDescriptors(LogEventList copy_from)
        {
            // Descriptions already present under the same key are kept, and settings are replaced
            // by reference. Returns ELMT_NULL when the source or its descriptions are null.
            int retval = (int)ERROR_CODES.INVALID_EVENT_TYPE;

            if (copy_from == null || copy_from._descriptions == null)
            {
                retval = (int)ERROR_CODES.ELMT_NULL;
                return retval;
            }

            foreach (KeyValuePair<string, LogDescription> pair in copy_from._descriptions)
            {
                this.AddDescription(pair.Key, pair.Value);
            }

            //copy settings
            _settings = copy_from._settings;

            retval = (int)ERROR_CODES.SUCCESS;

            return retval;
        }

        /// <summary>
        /// Copy yourself into a new list
        /// </summary>
        /// <returns></returns>
        public LogEventList Copy()
        {
            // The copy holds the same description and LogEvent references, so scaling events in
            // either list changes both. SplitEventsLists adds item copies instead.
            LogEventList copy = new LogEventList();

            //copy the description
            if (_descriptions != null)
            {
                foreach (KeyValuePair<string, LogDescription> pair in _descriptions)
                {
                    copy.AddDescription(pair.Key, pair.Value);
                }
            }
            if (_items != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    copy.AddEvent(_items.Values[i]);
                }
            }
            copy._settings = this._settings;

            return copy;
        }

        /// <summary>
        /// GetIndexOf: This gets the index of an item matching a certain time. the index to the 
        ///       closest time less than or equal to the input time. safety checking needed[count > 0]
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public int GetIndexOf(DateTime time)
        {
            int result = -1;
            if (_items != null)
            {
                // A negative result is the complement of the insertion point. Example: events at
                // 10:00, 10:05 and 10:10 with time 10:07 give ~2, so 2 - 1 = 1 (10:05). A time
                // before the first event clamps to 0 even though that event is later. The result
                // is -1 only when no event was ever added.
                result = _items.IndexOf(time);
                if (result < 0)
                {
                    result = ~result - 1;
                    if (result < 0)
                    {
                        result = 0;
                    }
                }
            }
            return result;
        }

        #endregion Accessors


        #region MultiEventsListMethods

        /// <summary>
        /// Copies events from this list to a new list
        /// </summary>
        /// <param name="items_types"></param>
        /// <returns>new list containing the events</returns>
        public LogEventList GetItemsList(string[] items_types)
        {
            LogEventList retlist = new LogEventList();

            // As GetEventsList, but matching an item name of the description, ignoring case.
            if (_descriptions != null && _items != null)
            {
                //copy the descriptions holding one of the items
                foreach (KeyValuePair<string, LogDescription> pair in _descriptions)
                {
                    if (_has_item(pair.Value, items_types))
                    {
                        retlist.AddDescription(pair.Key, pair.Value);
                    }
                }
                //copy their events
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_has_item(_items.Values[i].Description, items_types))
                    {
                        retlist.AddEvent(_items.Values[i]);
                    }
                }
                //assign settings
                retlist._settings = this._settings;
            }

            return retlist;
        }

        /// <summary>
        /// true when one of the description's items is named as one of items_types, ignoring case
        /// </summary>
        private static bool _has_item(LogDescription desc, string[] items_types)
        {
            for (int i = 0; i < items_types.Length; i++)
            {
                for (int j = 0; j < desc.Count; j++)
                {
                    if (desc[j].name.Equals(items_types[i], StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Get events from known event types
        /// </summary>
        /// <param name="event_types">(warning!!) 'own' the given array </param>
        /// <returns></returns>
        public LogEventList GetEventsList(string[] event_types)
        {
            LogEventList retlist = new LogEventList();

            // When descriptions or items are null the result is empty and has no settings.
            if (_descriptions != null && _items != null)
            {
                //copy the descriptions
                for (int i = 0; i < event_types.Length; i++)
                {
                    // Descriptions are looked up ignoring case and stored under the caller's
                    // spelling.
                    LogDescription desc = this[event_types[i]];
                    if (desc != null)
                    {
                        retlist.AddDescription(event_types[i], desc);
                    }
                }
                //copy the events
                for (int i = 0; i < _items.Count; i++)
                {
                    //if the certain event selected
                    for (int j = 0; j < event_types.Length; j++)
                    {
                        // Events match on their description's Name, ignoring case, and are added
                        // in this list's time order.
                        if (_items.Values[i].Description.Name.Equals(event_types[j], StringComparison.InvariantCultureIgnoreCase))
                        {
                            retlist.AddEvent(_items.Values[i]);
                            break;
                        }
                    }
                }
                //assign settings
                retlist._settings = this._settings;
            }

            return retlist;
        }

        /// <summary>
        /// get a list of LogEventLists - each of which contains one event type
        /// 
        /// </summary>
        /// <returns></returns>
        public List<LogEventList> SplitEventsLists()
        {
            List<LogEventList> ret = new List<LogEventList>();
            if (_descriptions == null || _descriptions.Count == 0 || _items == null || _items.Count == 0)
            {
                return ret;
            }

            //build small event lists to hold each description
            Dictionary<string, int> map = new Dictionary<string, int>();
            foreach (KeyValuePair<string, LogDescription> pair in _descriptions)
            {
                LogEventList new_list = new LogEventList();
                new_list.AddDescription(pair.Key, pair.Value);
                // Lists are found by description key. Events are routed by their description's
                // Name through the dictionary's case-sensitive lookup, so an event whose Name is
                // not exactly a key throws KeyNotFoundException.
                map.Add(pair.Key, ret.Count);
                new_list._settings = _settings;
                ret.Add(new_list);
            }
            //go through the items in the list and split into small lists
            for (int i = 0; i < _items.Count; i++)
            {
                int index = map[_items[i].Description.Name];
                // Copied so the split lists share no LogEvent objects with this list.
                ret[index].AddEvent(_items[i].Copy());
            }

            return ret;
        }
        #endregion

        #region Math

        /// <summary>
        /// Sums the values of all items of a certain event for an index
        ///   EX: sum all of the peak gain of all SupraVi events in a list
        /// </summary>
        public double SumItem(string event_type, int index)
        {
            double retval = 0.0;

            if (_items != null && _descriptions != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    // Matching here is exact and case-sensitive, unlike GetEventsList. Each value
                    // is converted by the description variable at index, so index must be valid
                    // for that event's description. The sum is 0 when nothing matches.
                    if (_items[i].Description.Name == event_type)
                    {
                        retval += _items[i].Description[index].ToDouble(_items[i][index]);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Average the value of all items of a certain event for an index
        /// </summary>
        public double AverageItem(string event_type, int index)
        {
            double sum = 0.0;
            int count = 0;
            double average = 0.0;

            if (_items != null && _descriptions != null)
            {
                //sum stuff
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].Description.Name == event_type)
                    {
                        sum += _items[i].Description[index].ToDouble(_items[i][index]);
                        count++;
                    }
                }

                //calculate the average; it stays 0 when no event matches
                if (count > 0) average = sum / count;
            }

            return average;
        }

        /// <summary>
        /// Returns the index of the maximum item of a particular type and variable type
        /// </summary>
        /// <param name="event_type"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public int MaxItem(string event_type, int index)
        {
            // Returns an index into the whole list, usable with this[int], or -1 when no event
            // matches. The strict comparison keeps the earliest event on ties.
            int item_index = -1;
            double max_value = Double.MinValue;
            if (_items != null && _descriptions != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].Description.Name == event_type)
                    {
                        double this_val = _items[i].Description[index].ToDouble(_items[i][index]);
                        if (this_val > max_value)
                        {
                            item_index = i;
                            max_value = this_val;
                        }
                    }
                }
            }

            return item_index;
        }

        /// <summary>
        /// Returns the index of the minimum item of a particular type and variable type
        /// </summary>
        /// <param name="event_type"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public int MinItem(string event_type, int index)
        {
            // Mirrors MaxItem: the earliest event wins ties, and -1 means nothing matched.
            int item_index = -1;
            double min_value = Double.MaxValue;
            if (_items != null && _descriptions != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].Description.Name == event_type)
                    {
                        double this_val = _items[i].Description[index].ToDouble(_items[i][index]);
                        if (this_val < min_value)
                        {
                            item_index = i;
                            min_value = this_val;
                        }
                    }
                }
            }

            return item_index;
        }



        /// <summary>
        /// Multiply all items of the event type by the double
        /// </summary>
        /// <param name="event_type"></param>
        /// <param name="mult"></param>
        /// <returns></returns>
        public int MultiplyItems(string event_type, double mult)
        {
            ERROR_CODES retval = ERROR_CODES.INVALID_EVENT_TYPE;
            int mult_count = 0;
            if (_items == null || _descriptions == null)
            {
                retval = ERROR_CODES.EMPTY_LIST;
                return (int)retval;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                // A null event_type scales every event.
                if (_items[i].Description.Name == event_type || event_type == null)
                {
                    // Scale acts on the stored LogEvent objects. Lists built by Copy,
                    // GetEventsList or AddLog hold the same references.
                    _items[i].Scale(mult);
                    mult_count++;
                }
            }

            // On success the return is the plain number of events scaled, passed through the
            // ERROR_CODES cast. Zero means no event matched.
            retval = (ERROR_CODES)mult_count;
            return (int)retval;
        }

        #endregion Math

        #region InfoGet

        /// <summary>
        /// Get the values of one index of all items of an event type as a list of doubles
        /// </summary>
        /// <param name="event_type">Name of event to collect data from</param>
        /// <param name="index">index of the data</param>
        /// <returns></returns>
        public List<double> GetValueList_Double(string event_type, int index)
        {
            List<double> ret_data = new List<double>();

            if (_items != null && _descriptions != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].Description.Name == event_type)
                    {
                        double new_value = _items[i].Description[index].ToDouble(_items[i][index]);
                        ret_data.Add(new_value);
                    }
                }
            }

            return ret_data;
        }

        /// <summary>
        /// get the time of the first record of a particular type
        /// </summary>
        /// <param name="event_type"></param>
        /// <returns></returns>
        public DateTime FirstTimeOf(string event_type)
        {
            // Sentinels are reversed from FirstTime. No match gives DateTime.MaxValue here and
            // DateTime.MinValue from LastTimeOf, so FirstTimeOf > LastTimeOf signals no events of
            // that type.
            DateTime firsttime = DateTime.MaxValue;

            if (_items != null && _descriptions != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].Description.Name == event_type)
                    {
                        // Events are scanned in time order, so the first match is the earliest.
                        firsttime = _items[i].Timestamp;
                        break;
                    }
                }
            }

            return firsttime;
        }

        /// <summary>
        /// get the time of the last record of a particular type
        /// </summary>
        /// <param name="event_type"></param>
        /// <returns></returns>
        public DateTime LastTimeOf(string event_type)
        {
            DateTime lasttime = DateTime.MinValue;

            if (_items != null && _descriptions != null)
            {
                for (int i = _items.Count-1; i >= 0; i--)
                {
                    if (_items[i].Description.Name == event_type)
                    {
                        lasttime = _items[i].Timestamp;
                        break;
                    }
                }
            }

            return lasttime;
        }

        #endregion InfoGet

        #region Updaters
        /// <summary>
        /// Add a description to the list
        /// </summary>
        /// <param name="name"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public int AddDescription(string name, LogDescription desc)
        {
            if (_descriptions == null)
            {
                _descriptions = new SortedList<string, LogDescription>();
            }
            // An existing key keeps its original description. Success returns the new description
            // count, at least 1. A null name throws ArgumentNullException from SortedList.
            if (!_descriptions.ContainsKey(name))
            {
                _descriptions.Add(name, desc);
                return _descriptions.Count;
            }
            return (int)ERROR_CODES.DESC_VARNAME_ALREADY_EXISTS;
        }

        /// <summary>
        /// Add an event to the list[]
        /// </summary>
        public int AddEvent(LogEvent item)
        {
            if (_items == null)
            {
                _items = new SortedListDup<DateTime, LogEvent>();
            }

            int index = _items.Add(item.Timestamp, item);

            return index;
        }
        /// <summary>
        /// add an entire log to this list
        /// </summary>
        /// <param name="log"></param>
        public int AddLog(LogEventList log)
        {
            // Events are merged only when the source has descriptions. Settings are always
            // overwritten, even with null, unlike AddLogs, which keeps the first non-null
            // settings. Returns the total count after merging.
            if (log._descriptions != null)
            {
                foreach (KeyValuePair<string, LogDescription> pair in log._descriptions)
                {
                    this.AddDescription(pair.Key, pair.Value);
                }

                if (log._items != null)
                {
                    for (int i = 0; i < log._items.Count; i++)
                    {
                        this.AddEvent(log[i]);
                    }
                }
            }

            _settings = log._settings;

            return (int)this.Count;
        }

        /// <summary>
        /// add logs into one main log
        /// </summary>
        public int AddLogs(List<LogEventList> split_list)
        {

            // Merges several lists, each already in time order. indexes[i] is the next position to
            // take from list i, and times[i] is its timestamp. An empty or exhausted list is
            // marked with -1 and DateTime.MaxValue and counted in fin_count, so the loop ends once
            // every event of every list has been added once.
            ERROR_CODES retval = ERROR_CODES.INVALID_EVENT_TYPE;

            //create list of current indexes
            List<int> indexes = new List<int>();//index to get next item from
            List<DateTime> times = new List<DateTime>(); //current times of events
            int fin_count = 0;  //how many events done
            int in_count = 0;   //how many inputs added
            int item_count = 0; //total items added

            for (int i = 0; i < split_list.Count; i++)
            {
                LogEventList next_item = split_list[i];
                indexes.Add(0);
                // Non-empty lists start at DateTime.MinValue, below any real time, so each is
                // picked once before its next time is known. AddEvent keys by timestamp, so the
                // stored order still follows time.
                times.Add(DateTime.MinValue);
                if (next_item._descriptions != null && next_item.Count > 0)
                {
                    foreach (KeyValuePair<string, LogDescription> pair in next_item._descriptions)
                    {
                        this.AddDescription(pair.Key, pair.Value);
                    }
                    item_count += (int)next_item.Count;
                }
                else
                {
                    indexes[i] = -1;
                    times[i] = DateTime.MaxValue;
                    fin_count++; //no items in the list
                }
                // The first non-null settings win.
                if (_settings == null && next_item._settings != null)
                {
                    _settings = next_item._settings;
                }
            }

            while (fin_count < split_list.Count)
            {
                //search for least time
                int index = _get_least_time_index(times);
                LogEventList list = split_list[index];
                int push_add_index = indexes[index];
                LogEvent new_event = list[push_add_index];
                this.AddEvent(new_event);
                in_count++;

                indexes[index]++;
                if (indexes[index] < list.Count)
                {
                    times[index] = list[indexes[index]].Timestamp;
                }
                else
                {
                    indexes[index] = -1; //set flag to indicate ignore this value[done]
                    times[index] = DateTime.MaxValue;
                    fin_count++;
                }
            }

            // Returns the number of events merged, not the new total.
            retval = (ERROR_CODES)in_count;

            return (int)retval;
        }

        /// <summary>
        /// get an available lower index
        /// </summary>
        /// <param name="times"></param>
        /// <returns></returns>
        private int _get_least_time_index(List<DateTime> times)
        {
            // The strict comparison picks the lowest index among equal times. If all times are
            // MaxValue it returns 0, but AddLogs stops before that can happen.
            DateTime least_time = DateTime.MaxValue;
            int ret_index = 0;
            for (int i = 0; i < times.Count; i++)
            {
                //if < late time and not MaxValue (invalid flag)
                if (times[i] < least_time)
                {
                    least_time = times[i];
                    ret_index = i;
                }
            }
            return ret_index;
        }

        /// <summary>
        /// Clear the events of the list
        /// </summary>
        /// <returns></returns>
        public int ClearEvents()
        {
            ERROR_CODES retval = ERROR_CODES.INVALID_EVENT_TYPE;
            // Only events are removed. Descriptions and settings remain, and the result is always
            // SUCCESS.
            if (_items != null)
            {
                _items.Clear();
            }
            retval = ERROR_CODES.SUCCESS;
            return (int)retval;
        }

        /// <summary>
        /// remove one event from the list
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int RemoveEvent(int index)
        {
            // index is a position in time order, as for this[int].
            _items.RemoveAt(index);

            return (int)ERROR_CODES.SUCCESS;

        }

        #endregion Updaters
    }
}
