using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CMN
{
    /// <summary>
    /// Builds and runs commands on a connection. Parameters are written @name in the SQL; a DTime
    /// value goes to the database as a DateTime and null as NULL.
    /// </summary>
    public static class DB
    {
        public static IDbCommand Select(string q, IDbConnection conn)
        {
            return QueryCommand(q, conn);
        }

        public static IDbCommand QueryCommand(string q, IDbConnection conn, IDbTransaction tran = null)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = q;
            cmd.Transaction = tran;
            return cmd;
        }

        /// <summary>
        /// A command with parameters given as name, value, name, value...: ("id", 5) binds @id.
        /// </summary>
        public static IDbCommand Command(string sql, IDbConnection conn, IDbTransaction tran = null, params object[] nameValuePairs)
        {
            var cmd = QueryCommand(sql, conn, tran);
            for (int i = 0; nameValuePairs != null && i < nameValuePairs.Length; i += 2)
            {
                AddParameter(cmd, (string)nameValuePairs[i], nameValuePairs[i + 1]);
            }
            return cmd;
        }

        public static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name.StartsWith("@") ? name : "@" + name;
            p.Value = ParameterValue(value);
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// The value as the provider takes it: DTime becomes DateTime, null becomes DBNull.
        /// </summary>
        public static object ParameterValue(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DTime) return ((DTime)value).Value;
            return value;
        }

        /// <summary>
        /// update table set every column but the key where key = @key.
        /// </summary>
        public static IDbCommand UpdateCommand(IDbConnection conn, IDbTransaction tran, string table, Record record, string keyField)
        {
            var columns = record.Keys.Where(k => k != keyField).ToList();
            var sql = new StringBuilder("update " + Name(table) + " set ");
            sql.Append(string.Join(",", columns.Select(c => Name(c) + "=@" + c)));
            sql.Append(" where " + Name(keyField) + "=@" + keyField);

            var cmd = QueryCommand(sql.ToString(), conn, tran);
            foreach (var c in columns)
            {
                AddParameter(cmd, c, record[c]);
            }
            AddParameter(cmd, keyField, record.get(keyField));
            return cmd;
        }

        /// <summary>
        /// A table or column name quoted for MySQL.
        /// </summary>
        public static string Name(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        public static IDbTransaction BeginTransaction(IDbConnection conn)
        {
            return conn.BeginTransaction();
        }

        /// <summary>
        /// True when the command ran and touched at least one row; on an exception err holds its
        /// message.
        /// </summary>
        public static bool ExecuteOnRow(IDbCommand cmd, ref string err)
        {
            try
            {
                if (cmd.ExecuteNonQuery() > 0) return true;
                err = "No row was changed.";
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            return false;
        }

        /// <summary>
        /// The number of rows deleted, -1 on an error (err then holds its message).
        /// </summary>
        public static int DeleteRows(IDbCommand cmd, ref string err)
        {
            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                err = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// SQL literals for values put straight into query text.
        /// </summary>
        public static class Format
        {
            private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

            /// <summary>
            /// NULL, a quoted string with quotes and backslashes escaped, 'yyyy-MM-dd HH:mm:ss' for
            /// dates, 1 or 0 for bool, numbers in invariant form.
            /// </summary>
            public static string Value(object value)
            {
                if (value == null) return "NULL";
                if (value is DTime) value = ((DTime)value).Value;
                if (value is DateTime) return Quote(((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
                if (value is bool) return (bool)value ? "1" : "0";
                if (value is string) return Quote((string)value);
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }

            private static string Quote(string s)
            {
                return "'" + s.Replace("\\", "\\\\").Replace("'", "''") + "'";
            }
        }
    }
}
