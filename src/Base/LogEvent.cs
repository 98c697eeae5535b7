/*
 * Base class for log events, holding a timestamp, a LogDescription and an object array of values.
 * Scale pairs each value with the description entry at the same position. Values are read and
 * written by index, added or removed by rebuilding the array, scaled by type, turned into strings
 * and copied. Subclasses fill the array through Load.
 */
using System;
using RALDARA.Utilities;

namespace LogUtils.Base
{
    public abstract class LogEvent
    {
        //
        // Member Var
        //
        protected DateTime _timestamp;
        protected LogDescription _desc;
        protected object[] _data;
    
        //
        // Properties
        //
        public object this[int index]
        {
            get { return _data[index]; }
            set { _data[index] = value; }
        }
    
        public LogDescription Description
        {
            get { return _desc; }
            set { _desc = value; }
        }
    
        // Timestamp
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
    
        //
        // Methods
        //

        // Add/Remove Data
        public void RemoveData(int index)
        {
            // Rebuilds the array one slot shorter and shifts later values down, so removing index
            // 1 from [a, b, c] gives [a, c]. The index must lie in 0 to Length-1, or one of the
            // copy loops throws.
            object[] temp = new object[_data.Length - 1];
            for (int i = 0; i < index; i++)
                temp[i] = _data[i];

            for (int i = index + 1; i < _data.Length; i++)
                temp[i - 1] = _data[i];
            
            _data = temp;
        }
        public void AddData(object val)
        {
            // Every call allocates and copies the whole array, so adding n values one at a time
            // copies on the order of n squared elements.
            object[] temp = new object[_data.Length + 1];

            for (int i = 0; i < _data.Length; i++)
                temp[i] = _data[i];

            temp[_data.Length] = val;
            _data = temp;
        }

        // To put things on the same scale
        public void Scale(double scale)
        {
            // Only entries described as double or long change, and null values stay null. A long
            // result is truncated toward zero, so 7 scaled by 0.5 becomes 3.
            for (int i = 0; i < _desc.Count; i++)
            {
                if (_desc[i].type == typeof(double))
                {
                    if (_data[i] != null) _data[i] = (double)_data[i] * scale;
                }
                else if (_desc[i].type == typeof(long))
                {
                    if (_data[i] != null) _data[i] = (long)((long)_data[i] * scale);
                }
            }
        }
    
        // Return the data in string format 
        public string[] GetDataArrayStrings()
        {
            // A null value leaves a null string at its position rather than being skipped.
            string[] strings = new string[_data.Length];
            for (int i = 0; i < strings.Length; i++)
            {
                if (_data[i] != null)
                {
                    strings[i] = _data[i].ToString();
                }
            }
            return strings;
        }

        public abstract int Load(object data);
    
        // Copy method
        public virtual LogEvent Copy()
        {
            // The copy is shallow. The description and every value object are shared with the
            // original, and only the array itself is new.
            LogEvent copy = (LogEvent)TypeReflector.CreateInstanceOf(this);
            copy._timestamp = _timestamp;
            copy._desc = _desc;
            copy._data = new object[_data.Length];
            _data.CopyTo(copy._data, 0);
        
            return copy;
        }
        public LogEvent PaddingCopy(DateTime padding_time)
        {
            // Same type, description and array length as the original, but every value is null and
            // the timestamp is the one passed in.
            LogEvent copy = (LogEvent)TypeReflector.CreateInstanceOf(this);
            copy._timestamp = padding_time;
            copy._desc = _desc;
            copy._data = new object[_data.Length];

            return copy;
        }

        // Constructor
        protected LogEvent() { }
    }
}
