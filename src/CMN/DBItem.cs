using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CMN
{
    /// <summary>
    /// A record stored as a row of the table named by T's CMN.Table attribute; every column is a
    /// value of the record, and "id" is its key.
    /// </summary>
    public class DBItem<T> : Record where T : DBItem<T>, new()
    {
        // Read here rather than in T, since DocType.DBTable does not run T's static constructor.
        private static readonly string dbTable_ = ReadTableName();

        private static string ReadTableName()
        {
            var a = (TableAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(TableAttribute), true);
            return a == null ? null : a.Name;
        }

        /// <summary>
        /// The table of T, null when T has none (rows of any query).
        /// </summary>
        public static string DBTable
        {
            get
            {
                return dbTable_;
            }
        }

        public uint Id
        {
            get
            {
                return getUInt("id");
            }
        }

        public class Dict_t : Dictionary<uint, T> { }

        public class List_t : List<T> { }

        /// <summary>
        /// Reads every row of the command into a new T, keyed by Id.
        /// </summary>
        public static bool LoadDict(IDbCommand cmd, Dict_t result)
        {
            return Load(cmd, item => result[item.Id] = item);
        }

        /// <summary>
        /// Reads every row of the command into a new T, in row order.
        /// </summary>
        public static bool LoadList(IDbCommand cmd, List_t result)
        {
            return Load(cmd, item => result.Add(item));
        }

        /// <summary>
        /// Runs the reader and hands each row on; a column the item refuses or any exception
        /// is logged and stops the load with false. The reader is always closed, since the
        /// connection takes one open reader at a time.
        /// </summary>
        private static bool Load(IDbCommand cmd, Action<T> add)
        {
            IDataReader r = null;
            try
            {
                r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var item = new T();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        var field = r.GetName(i);
                        if (!item.ReadField(r, field))
                        {
                            Logger.Log("Can't read column " + field + " of " + typeof(T).Name + " from: " + cmd.CommandText);
                            return false;
                        }
                    }
                    add(item);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(typeof(T).Name + ": " + e.Message + " in: " + cmd.CommandText);
                return false;
            }
            finally
            {
                if (r != null) r.Close();
            }
        }

        /// <summary>
        /// Keeps the column's value; a database NULL becomes null.
        /// </summary>
        public virtual bool ReadField(IDataReader r, string field)
        {
            var value = r[field];
            this[field] = value is DBNull ? null : value;
            return true;
        }

        /// <summary>
        /// Inserts every value but id as a new row of DBTable, then takes id from the new row.
        /// </summary>
        public virtual bool DBCreate(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            try
            {
                if (DBTable == null) throw new InvalidOperationException(typeof(T).Name + " has no table.");

                var columns = Keys.Where(k => k != "id").ToList();
                var sql = "insert into " + DB.Name(DBTable) + "(" + string.Join(",", columns.Select(c => DB.Name(c))) + ")" +
                    " values(" + string.Join(",", columns.Select(c => "@" + c)) + ")";
                var pairs = new List<object>();
                foreach (var c in columns)
                {
                    pairs.Add(c);
                    pairs.Add(this[c]);
                }
                if (DB.Command(sql, conn, tran, pairs.ToArray()).ExecuteNonQuery() != 1)
                {
                    err = "No row was inserted into " + DBTable + ".";
                    return false;
                }
                this["id"] = Convert.ToUInt32(DB.QueryCommand("select last_insert_id()", conn, tran).ExecuteScalar());
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the row with this Id; false with err set when no row went.
        /// </summary>
        public bool DBDelete(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            if (DBTable == null)
            {
                err = typeof(T).Name + " has no table.";
                return false;
            }
            var cmd = DB.Command("delete from " + DB.Name(DBTable) + " where id=@id", conn, tran, "id", Id);
            return DB.ExecuteOnRow(cmd, ref err);
        }

        /// <summary>
        /// Deletes the row; an error is shown to the user. Document overrides it to delete its
        /// children and update its package in one transaction.
        /// </summary>
        public virtual bool DBDeleteMessage(IDbConnection conn)
        {
            var err = "";
            if (Id == 0 || DBDelete(conn, null, ref err)) return true;
            MessageBox.Show(err);
            return false;
        }
    }
}
