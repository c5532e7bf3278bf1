using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TELBELIA.DomainModel;

namespace TELBELIA.Persistence.Facade.Cloud.Common
{
    /// <summary>
    /// Reads clients and their activities from the local database.
    /// </summary>
    public class LocalClientService
    {
        private readonly IDbConnection conn_;

        public LocalClientService(IDbConnection conn)
        {
            conn_ = conn;
        }

        /// <summary>
        /// All activities that pass the filter; a null filter keeps them all.
        /// </summary>
        public List<Activity> GetAllActivities(Func<Activity, bool> filter)
        {
            var cmd = conn_.CreateCommand();
            cmd.CommandText = "select id as Id, client as ClientId, start as Start, end as End from activities order by client, start";
            var list = DBMapper.Service.Loader.LoadList<Activity>(cmd);
            return filter == null ? list : list.Where(filter).ToList();
        }

        /// <summary>
        /// The ids of the clients with an activity overlapping from..to (whole days).
        /// </summary>
        public List<int> GetActiveClientIds(List<Activity> activities, DateTime from, DateTime to)
        {
            return activities.Where(a => a.Overlaps(from, to)).Select(a => a.ClientId).Distinct().OrderBy(id => id).ToList();
        }

        /// <summary>
        /// The clients with the given ids that pass the filter; a null filter keeps them all.
        /// </summary>
        public List<Client> GetSelectedClients(List<int> ids, Func<Client, bool> filter)
        {
            var result = new List<Client>();
            if (ids == null || ids.Count == 0)
            {
                return result;
            }

            var cmd = conn_.CreateCommand();
            var names = ids.Select((id, i) => "@c" + i).ToList();
            cmd.CommandText = "select id as ClientId, fullname as FullName, medicaid as Medicaid, remoteid as RemoteId from clients where id in (" +
                string.Join(",", names) + ") order by id";
            for (int i = 0; i < ids.Count; i++)
            {
                sql.database.AddParam(cmd, "c" + i, ids[i]);
            }
            result = DBMapper.Service.Loader.LoadList<Client>(cmd);
            return filter == null ? result : result.Where(filter).ToList();
        }

        /// <summary>
        /// True when the client has an activity covering the date.
        /// </summary>
        public bool IsActiveOnDate(List<Activity> activities, int clientId, DateTime date)
        {
            return activities.Any(a => a.ClientId == clientId && a.Overlaps(date, date));
        }
    }
}
