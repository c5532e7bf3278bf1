using System;
using System.Data;

namespace sql
{
    public static class database
    {
        /// <summary>
        /// Adds a parameter to the command; a null value goes as NULL.
        /// </summary>
        public static void AddParam(IDbCommand cmd, string name, object value)
        {
            CMN.DB.AddParameter(cmd, name, value);
        }
    }
}
