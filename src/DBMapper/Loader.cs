using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DBMapper.Service
{
    /// <summary>
    /// Maps the rows of a query to objects: each column sets the writable property of the same
    /// name (case ignored); columns without such a property are skipped.
    /// </summary>
    public static class Loader
    {
        /// <summary>
        /// Executes the command and gives one new T a row. The connection is opened when closed,
        /// and then closed again.
        /// </summary>
        public static List<T> LoadList<T>(IDbCommand cmd) where T : new()
        {
            var result = new List<T>();
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToList();

            bool opened = false;
            if (cmd.Connection != null && cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
                opened = true;
            }
            try
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var map = new PropertyInfo[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        map[i] = properties.FirstOrDefault(p => string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                    }

                    while (reader.Read())
                    {
                        var item = new T();
                        for (int i = 0; i < map.Length; i++)
                        {
                            if (map[i] != null)
                            {
                                map[i].SetValue(item, Convert(reader.GetValue(i), map[i].PropertyType));
                            }
                        }
                        result.Add(item);
                    }
                }
            }
            finally
            {
                if (opened)
                {
                    cmd.Connection.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a column value to a property type: NULL gives null (or the type's default),
        /// nullable types take their underlying type, enums are read from names or numbers.
        /// </summary>
        public static object Convert(object value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null || value is DBNull)
            {
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            }

            Type target = underlying ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                if (value is string)
                {
                    return Enum.Parse(target, (string)value, true);
                }
                return Enum.ToObject(target, System.Convert.ChangeType(value, Enum.GetUnderlyingType(target)));
            }
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
