/*
 * Keeps an ordered list of column descriptions for a log, along with its name, an interval and a
 * start and end time. Callers add descriptions at the end with AddDescription and read them back
 * by position through the indexer and Count. Copy gives an independent duplicate, and the ToString
 * overloads join the entries into one line.
 */
using System;
using System.Collections.Generic;

namespace LogUtils.Base
{
	#region Log Description
	public class LogDescription
	{
		#region Data Fields
		protected string _name;
		protected TimeSpan _interval;
		/// <summary>
		/// Created in the constructor and in Copy, so every instance built through either one has a
		/// non-null list.
		/// </summary>
		protected List<LogItemDescription> _items;
		protected DateTime _start_time;
		protected DateTime _end_time;
		#endregion

		#region Public Properties
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public TimeSpan Interval
		{
			get { return _interval; }
			set { _interval = value; }
		}

		public DateTime StartTime
		{
			get { return _start_time; }
			set { _start_time = value; }
		}

		public DateTime EndTime
		{
			get { return _end_time; }
			set { _end_time = value; }
		}

		/// <summary>
		/// Reads straight from the list, so an index outside 0..Count-1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public LogItemDescription this[int index]
		{
			get { return _items[index]; }
		}

		public int Count
		{
			get { return _items.Count; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Each overload appends at the end and returns 1 whatever happens; nothing checks for
		/// duplicates, so one name can appear twice.
		/// </summary>
		public int AddDescription(LogItemDescription item)
		{
			_items.Add(item);
			return 1;
		}

		public int AddDescription(string name, Type type)
		{
			LogItemDescription item = new LogItemDescription(name, type);
			_items.Add(item);
			return 1;
		}

		public int AddDescription(string name, Type type, string description, double scaling, string format, string units)
		{
			LogItemDescription item = new LogItemDescription(name, type, description, scaling, format, units);
			_items.Add(item);
			return 1;
		}

		public void RemoveDescription(int index)
		{
			_items.RemoveAt(index);
		}

		/// <summary>
		/// Each item is copied through its own Copy, so editing the copy's items leaves this
		/// instance alone; the result is a plain LogDescription unless a subclass overrides this.
		/// </summary>
		public virtual LogDescription Copy()
		{
			LogDescription copy = new LogDescription();
			copy._name = this._name;
			copy._interval = this._interval;
			copy._items = new List<LogItemDescription>();
			for (int i = 0; i < this._items.Count; i++)
			{
				copy._items.Add(this._items[i].Copy());
			}
			copy._start_time = this._start_time;
			copy._end_time = this._end_time;

			return copy;
		}
		#endregion

		#region Object Creation
		public LogDescription()
		{
			_items = new List<LogItemDescription>();
		}
		#endregion

		#region Object Overrides
		/// <summary>
		/// Writes each item as name:alt_name followed by ", ", keeping the trailing separator; an
		/// empty list gives "".
		/// </summary>
		public override string ToString()
		{
			string _str = "";
			for (int i = 0; i < _items.Count; i++)
			{
				_str += _items[i].name + ":" + _items[i].alt_name + ", ";
			}
			return _str;
		}

		/// <summary>
		/// Uses one data element per description index, so _data needs at least Count non-null
		/// entries; for example, two items with {1, 2.5} give "1, 2.5, ".
		/// </summary>
		public string ToString(object[] _data)
		{
			string _str = "";
			for (int i = 0; i < _items.Count; i++)
			{
				_str += _data[i].ToString() + ", ";
			}
			return _str;
		}
		#endregion
	}
	#endregion
}
