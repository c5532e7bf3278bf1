/*
 * Looks up cloud-database clients by Medicaid id. The ids are cleaned first, and an empty set
 * returns without touching the database. Otherwise the connection string named by ConnectionName
 * is read from the configuration, and one parameterized IN query is built and handed to the
 * DBMapper loader. Each call opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using MySqlConnector;
using TELBELIA.DomainModel.Cloud.Common;

namespace TELBELIA.Persistence.Common
{
    /// <summary>
    /// Reads the common clients of the cloud database (connection string "cloud").
    /// </summary>
    public static class CommonClientFacade
    {
        public const string ConnectionName = "cloud";

        /// <summary>
        /// The common clients with any of the given Medicaid ids; empty and null ids are skipped.
        /// </summary>
        public static List<CommonClient> GetClients(List<string> medicaids)
        {
            // A null list counts as empty, and Distinct keeps repeated ids from becoming repeated
            // parameters; for example ["A", "", "A", null] becomes ["A"].
            var ids = (medicaids ?? new List<string>()).Where(m => !string.IsNullOrEmpty(m)).Distinct().ToList();
            // Returning here avoids building "in ()", which MySQL rejects as a syntax error.
            if (ids.Count == 0)
            {
                return new List<CommonClient>();
            }

            var setting = ConfigurationManager.ConnectionStrings[ConnectionName];
            if (setting == null || string.IsNullOrEmpty(setting.ConnectionString))
            {
                throw new InvalidOperationException("The configuration has no connection string '" + ConnectionName + "'.");
            }

            using (var conn = new MySqlConnection(setting.ConnectionString))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                // One placeholder per id, so three ids give "@m0,@m1,@m2"; the ids themselves
                // travel as parameters, not in the SQL text.
                var names = ids.Select((m, i) => "@m" + i).ToList();
                cmd.CommandText = "select id, medicaid, providername from commonclient where medicaid in (" + string.Join(",", names) + ") order by id";
                for (int i = 0; i < ids.Count; i++)
                {
                    // Parameter i carries ids[i], matching the placeholder @m{i} built above.
                    sql.database.AddParam(cmd, "m" + i, ids[i]);
                }
                return DBMapper.Service.Loader.LoadList<CommonClient>(cmd);
            }
        }
    }
}
