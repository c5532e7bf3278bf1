using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace CMN
{
    /// <summary>
    /// The connection to the local database, taken from the host's connection string "local".
    /// </summary>
    public static class Adapt
    {
        public const string ConnectionName = "local";

        private static MySqlConnection conn_ = null;

        /// <summary>
        /// The shared open connection; it is opened on first use and opened again when it was
        /// closed or broken.
        /// </summary>
        public static IDbConnection Open
        {
            get
            {
                if (conn_ == null)
                {
                    var setting = ConfigurationManager.ConnectionStrings[ConnectionName];
                    if (setting == null)
                    {
                        throw new InvalidOperationException("The configuration has no connection string '" + ConnectionName + "'.");
                    }
                    conn_ = new MySqlConnection(setting.ConnectionString);
                }
                if (conn_.State == ConnectionState.Broken)
                {
                    conn_.Close();
                }
                if (conn_.State == ConnectionState.Closed)
                {
                    conn_.Open();
                }
                return conn_;
            }
        }
    }
}
