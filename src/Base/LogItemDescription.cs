using System;

namespace LogUtils.Base
{
    public class LogItemDescription
    {
        public string name;
        public Type type;
        public string alt_name;
        public string description;
        /// <summary>
        /// Every constructor sets this to 1 unless a value is passed; nothing in this class applies
        /// it.
        /// </summary>
        public double scaling;
        public string format;
        public string units;

        // this function looks to the type to return a double value
        // all comparisons must be made because the type is set durring calibration and
        // it is not until calibration executes that we know the type.
        public double ToDouble(object val)
        {
            // Starts at 0, so null and any type not tested below (byte, decimal, string, an enum)
            // all return 0 rather than throwing.
            double ret = 0;
            if (val == null)
            {
                ret = 0;
            }
            else if (val.GetType() == typeof(Single))
            {
                // Each branch tests the exact type and then unboxes; an unbox must name the boxed
                // type exactly, so a boxed Int32 can't be read as (Int64) and each width needs its
                // own test.
                ret = (Single)val;
            }
            else if (val.GetType() == typeof(Double))
            {
                ret = (Double)val;
            }
            else if (val.GetType() == typeof(UInt16))
            {
                ret = (UInt16)val;
            }
            else if (val.GetType() == typeof(Int16))
            {
                ret = (Int16)val;
            }
            else if (val.GetType() == typeof(UInt32))
            {
                ret = (UInt32)val;
            }
            else if (val.GetType() == typeof(Int32))
            {
                ret = (Int32)val;
            }
            else if (val.GetType() == typeof(UInt64))
            {
                // UInt64 and Int64 values above 2^53 lose precision when widened to double; for
                // example 9007199254740993 becomes 9007199254740992.
                ret = (UInt64)val;
            }
            else if (val.GetType() == typeof(Int64))
            {
                ret = (Int64)val;
            }
            return ret;
        }

        public override string ToString()
        {
            string ret = "[" + name + ":" + type.ToString() + "]";
            return ret;
        }

        /// <summary>
        /// Returns a new description with every field copied by assignment, so the Type reference
        /// and the strings are shared with the original.
        /// </summary>
        public LogItemDescription Copy()
        {
            LogItemDescription ret = new LogItemDescription();
            ret.name = this.name;
            ret.type = this.type;
            ret.alt_name = this.alt_name;
            ret.description = this.description;
            ret.scaling = this.scaling;
            ret.format = this.format;
            ret.units = this.units;
            return ret;
        }

        public LogItemDescription()
        {
            name = "unknown";
            type = typeof(object);
            description = "";
            scaling = 1;
            format = "";
            units = "";
            alt_name = "";
        }

        public LogItemDescription(string name, Type type)
        {
            this.name = name;
            this.type = type;
            this.description = "";
            this.scaling = 1;
            this.format = "";
            this.units = "";
            this.alt_name = "";
        }

        public LogItemDescription(string name, Type type, string description, double scaling, string format, string units)
        {
            this.name = name;
            this.type = type;
            this.description = description;
            this.scaling = scaling;
            this.format = format;
            this.units = units;
            this.alt_name = "";
        }

    }
}
