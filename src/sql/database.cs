using System;
using System.Data;

namespace sql
{
    public static class database
    {
        /// <summary>
        /// Adds a parameter to the command; a null value goes as NULL.
        /// </summary>
        public static IDbDataParameter AddParam(IDbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
            return p;
        }
    }
}
