using System;
using System.Collections.Generic;
using System.Globalization;

namespace CMN
{
    /// <summary>
    /// Named values; a missing name reads as null.
    /// </summary>
    public class Record : Dictionary<string, object>
    {
        public object get(string name)
        {
            object v;
            return name != null && TryGetValue(name, out v) ? v : null;
        }

        public void set(string name, object value)
        {
            this[name] = value;
        }

        public string getString(string name) { return asString(get(name)); }
        public int getInt(string name) { return asInt(get(name)); }
        public uint getUInt(string name) { return (uint)asInt(get(name)); }
        public bool getBool(string name) { return asBool(get(name)); }
        public DTime getDate(string name) { return asDate(get(name)); }

        /// <summary>
        /// Copies every value of from into to, but the excepted name; with replace false a name
        /// that to already holds keeps its value.
        /// </summary>
        public static void copy(Record from, Record to, string except = null, bool replace = true)
        {
            foreach (var k in from.Keys)
            {
                if (k == except) continue;
                if (!replace && to.ContainsKey(k)) continue;
                to[k] = from[k];
            }
        }

        public static string asString(object value)
        {
            if (value == null || value is DBNull) return "";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static int asInt(object value)
        {
            if (value == null || value is DBNull) return 0;
            if (value is string)
            {
                int i;
                return int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static bool asBool(object value)
        {
            if (value == null || value is DBNull) return false;
            if (value is bool) return (bool)value;
            if (value is string)
            {
                var s = ((string)value).Trim().ToLower();
                return s == "1" || s == "true" || s == "yes";
            }
            if (value is byte[] || value is DTime || value is DateTime) return false;
            return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
        }

        public static DTime asDate(object value)
        {
            if (value is DTime) return (DTime)value;
            if (value is DateTime) return new DTime((DateTime)value);
            DateTime d;
            if (value is string && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return new DTime(d);
            return null;
        }

        /// <summary>
        /// A checklist is a string of '0' and '1', one place an option: "0101" has options 1 and
        /// 3 checked.
        /// </summary>
        public static bool asCheckListValue(object value, int index)
        {
            var s = asString(value);
            return index >= 0 && index < s.Length && s[index] == '1';
        }

        /// <summary>
        /// Sets one option of a checklist, padding with '0' up to it: ("1", 2, true) gives "101".
        /// </summary>
        public static string addCheckListValue(string value, int index, bool check)
        {
            var chars = (value ?? "").PadRight(index + 1, '0').ToCharArray();
            chars[index] = check ? '1' : '0';
            return new string(chars);
        }
    }
}
