/*
 * Stores registry documents per client, each of a DocType and either standalone or a child inside
 * a package document given by the package column. Static methods build SQL text to load document
 * trees, filtered lists, or the earliest received date per client for each completion state. Each
 * instance also holds two key/value blocks packed into the binary "data" and "links" columns:
 * ReadField unpacks them on load, and DBUpdateEntry repacks them on save. Saving recomputes
 * entry_status from the type's required fields and pushes completion up to the parent package, but
 * only when parent_ was set by the constructor or by Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CMN;
using System.Data;
using System.Windows.Forms;

namespace RegDoc
{
    [CMN.Table("regdocs")]
    public class Document: DBItem<Document>
    {
        /// <summary>
        /// Builds, per remote client, a two-slot array of earliest receive dates for
        /// incoming-package forms. Slot 0 covers forms whose status is not 4, and slot 1 covers
        /// those with status 4. For example, rows (date A, client 7, 0) and (date B, client 7, 1)
        /// give res[7] = [A, B]. A client with only one kind of form keeps null in the other slot.
        /// </summary>
        public static Dictionary<int, DateTime?[]> LoadRemoteStatuses( IDbConnection conn,
            List<int> remoteClientIds)
        { 
            Dictionary<int, DateTime?[]> res = new Dictionary<int, DateTime?[]>();

            string q = @"select min(f.receivedate) as date, f.clientid as client, case when f.status = 4 then 1 else 0 end as entry_status from telbelia_global.dataform f ";
            q += " inner join telbelia_global.dataformdefinition fd on f.dataformdefinitionid = fd.DataFormDefinitionId where fd.groupcode = 'incoming package'";
            q += " and f.clientId in ({0})";
            q += " group by f.clientid,case when f.status = 4 then 1 else 0 end";
            // The client ids are joined into the IN list as plain integers, for example [3, 8]
            // becomes "3,8".
            q = String.Format(q, String.Join(",", remoteClientIds.Select(x => x.ToString())) );


            DBItem<DBRecord.Item>.List_t remote = new DBItem<DBRecord.Item>.List_t();

            bool res_p = DBItem<DBRecord.Item>.LoadList(DB.Select(q, conn), remote);
            if (res_p)
            {
                foreach (DBRecord.Item r in remote)
                {
                    DTime date = r.getDate("date");
                    int client = r.getInt("client");
                    uint status = r.getUInt("entry_status");

                    if (client > 0 && date != null)
                    {
                        if (!res.ContainsKey(client)) res[client] = new DateTime?[2];
                        // entry_status comes from a 0/1 CASE, and the range test keeps any other
                        // value from indexing past the two-slot array.
                        if(status == 0 || status == 1)
                            res[client][(int)status] = date.Value;
                    }
                }
            }
            return res;
        }


        /// <summary>
        /// Same two-slot shape as LoadRemoteStatuses, but over local top-level documents whose type
        /// is in the given subgroup. Slot 0 holds the earliest received date among incomplete
        /// entries (entry_status 0), and slot 1 the earliest among completed ones.
        /// </summary>
        public static Dictionary<int, DateTime?[]> LoadPackagesStatuses(IDbConnection conn, 
            DocType.SubGroup subgroups, List<int> clientIds) 
        {
            Dictionary<int, DateTime?[]> res = new Dictionary<int, DateTime?[]>();

            string q = "select min(d.received) as date, d.client,d.entry_status from " + 
                DBTable + " d inner join {1} dt on dt.id=d.type " +
                " where d.package is null and dt.subgroup={0} and d.client in ({2}) group by d.client,d.entry_status";
            q = string.Format(q, (uint)subgroups, RegDoc.DocType.DBTable, String.Join(",", clientIds.Select(x => x.ToString())) );


            DBItem<DBRecord.Item>.List_t packages = new DBItem<DBRecord.Item>.List_t();

            bool res_p = DBItem<DBRecord.Item>.LoadList(DB.Select(q, conn), packages);
            if (res_p)
            {
                foreach (Record r in packages)
                {
                    DTime date = r.getDate("date");
                    int client = r.getInt("client");
                    uint status = r.getUInt("entry_status");

                    if (client > 0 && date != null)
                    {
                        if (!res.ContainsKey(client)) res[client] = new DateTime?[2];
                        if(status == 0 || status == 1)
                            res[client][(int)status] = date.Value;
                    }
                }
            }
            return res;
        }


        /// <summary>
        /// Fills the caller's two dictionaries across all clients: result gets each client's
        /// earliest incomplete top-level document date, and completed gets the earliest complete
        /// one. Existing keys are overwritten and other keys are left alone. The return value only
        /// reports whether the query loaded.
        /// </summary>
        static public bool UncompletedPackages(System.Data.IDbConnection conn,
            Dictionary<uint,DTime> result, 
            Dictionary<uint,DTime> completed,  DocType.SubGroup subgroups)
        {
            string q = "select min(d.received) as date, d.client,d.entry_status from " + 
                DBTable + " d inner join {1} dt on dt.id=d.type" +
                " where d.package is null and dt.subgroup={0} group by d.client,d.entry_status";
            q = string.Format(q, (uint)subgroups, RegDoc.DocType.DBTable);


            DBItem<DBRecord.Item>.List_t packages = new DBItem<DBRecord.Item>.List_t();

            bool res = DBItem<DBRecord.Item>.LoadList(DB.Select(q, conn), packages);
            if (res)
            {
                foreach (Record r in packages)
                {
                    DTime date = r.getDate("date");
                    uint client = r.getUInt("client");
                    uint status = r.getUInt("entry_status");

                    if (client > 0 && date != null && status == 0)
                        result[client] = date;

                    if (client > 0 && date != null && status == 1)
                        completed[client] = date;
                }
            }
            return res;
        }
        /// <summary>
        /// Returns null when the client has no incomplete top-level document in the subgroup,
        /// because MIN over no rows yields DBNull.
        /// </summary>
        public static DTime FirstUncomplitedPackage(IDbConnection conn, uint client, DocType.SubGroup subgroup)
        {
            string q = "select min(d.received) from " + DBTable + " d inner join {1} dt on dt.id=d.type" +
                " where d.package is null and d.entry_status = 0 and dt.subgroup={0} and d.client=" + client;
            q = string.Format(q, (uint)subgroup, RegDoc.DocType.DBTable);
            object date = DB.QueryCommand(q, conn).ExecuteScalar();
            date = date == DBNull.Value ? null : new DTime((DateTime)date);
            return date as DTime;
        }
        /// <summary>
        /// Child documents keyed by id; Load fills it only for packages whose children were
        /// included in the query.
        /// </summary>
        public Dict_t Children = new Dict_t();

        /// <summary>
        /// After the base insert, this sets an entry_status that depends on the document's place in
        /// the tree. A standalone new package whose type needs, say, 2 required children starts at
        /// 0, while one needing none starts complete at 1.
        /// </summary>
        public override bool DBCreate(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            bool res = base.DBCreate(conn, tran, ref err);
            // A required child created under a loaded parent whose type counts no required
            // children marks that parent complete at once.
            if (PackageId > 0 && DocumentType.Required && parent_ != null && parent_.DocumentType.ChildrenRequired == 0)
            {
                res = SetEntryStatus(conn, tran, true, parent_.Id, ref err);
            }
            else if (parent_ == null && PackageId == 0)
            {
                res = SetEntryStatus(conn, tran, DocumentType.ChildrenRequired == 0, Id, ref err);
            }
            return res;
        }
        /// <summary>
        /// Writes 1 for true and 0 for false on the single row with the given id, inside the
        /// caller's transaction.
        /// </summary>
        public static bool SetEntryStatus(IDbConnection conn, IDbTransaction tran, bool status, uint docId, ref string err)
        {
            string q = "update " + DBTable + " set entry_status={0} where id = {1}";
            q = string.Format(q, status?1:0, docId);
            return DB.ExecuteOnRow(DB.QueryCommand(q, conn, tran), ref err);
        }
        

        /// <summary>
        /// Removes the document and all rows whose package points at it in one transaction. A
        /// required child also reverts its parent package to incomplete. An unsaved document (Id 0)
        /// touches nothing and reports success. On failure everything is rolled back and the error
        /// is shown in a message box.
        /// </summary>
        public override bool DBDeleteMessage(IDbConnection conn)
        {
            if (Id == 0) return true;
            IDbTransaction tran = DB.BeginTransaction(conn);
            string err = "";

            string q = "delete from " + DBTable + " where package= " + Id;
            // A count of 0 is accepted, since a standalone document or an empty package has no
            // children to delete.
            bool res = DB.DeleteRows(DB.QueryCommand(q, conn, tran), ref err) >= 0;

            res = res? DBDelete(conn, tran, ref err):res;
            if (PackageId > 0 && DocumentType.Required)
            {
                res = res ? SetEntryStatus(conn, tran, false, PackageId, ref err) : res;
            }

            if (res)
            {
                tran.Commit();
            }
            else
            {
                tran.Rollback();
                MessageBox.Show(err);
            }
            return res;
        }

        /// <summary>
        /// Edits one field of the data block by its declared type and saves it at once through
        /// DBUpdateField on the shared connection. It returns false for an unknown field or type, a
        /// cancelled dialog, or an empty checklist. Otherwise it returns the result of the save.
        /// </summary>
        public bool EditEntry(string field)
        {
            DocTypeField t = DocumentType.FieldTypes.ContainsKey(field) ? DocumentType.FieldTypes[field] : null;
            if (t == null) return false;
            switch (t.Type)
            {
                
                case "date":
                    Utils.Dialog.AskDate date_check = new Utils.Dialog.AskDate();
                    date_check.UseEmpty = true;
                    date_check.Date = data_.getDate(t.Name);
                    // An empty date is shown as today in the dialog, so confirming without a
                    // change stores today's date.
                    if (date_check.Date == null) date_check.Date = DTime.Today;
                    if (date_check.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        return DBUpdateField(CMN.Adapt.Open, t.Name, date_check.Date);
                    }
                    break;
                case "string":
                    Utils.Dialog.AskText text = new Utils.Dialog.AskText();
                    text.Value = data_.getString(t.Name);
                    if (text.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        return DBUpdateField(CMN.Adapt.Open, t.Name, text.Value);
                    }
                    break;
                case "bool":
                    // Bool fields have no dialog: the stored value is flipped and written as 1 or
                    // 0.
                    bool v = data_.getBool(t.Name);
                    v = !v;
                    return DBUpdateField(CMN.Adapt.Open, t.Name, v ? 1 : 0);
                // A checklist is stored as one character per box, where 'X' means checked. Already
                // checked boxes are passed to the dialog as locked. For "X_X", items 0 to 2 are
                // offered with 0 and 2 locked; if the user then checks all three, "XXX" is saved.
                // The string length never changes.
                case "checklist":
                    String p = data_.getString(t.Name);
                    if (p.Length > 0)
                    {
                        KeyItem[] items = new KeyItem[p.Length];
                        List<int> locked = new List<int>();


                        for (int i = 0; i < p.Length; i++)
                        {
                            items[i] = new KeyItem(i, i.ToString());
                            if (p[i] == 'X') locked.Add(i);
                        }

                        Utils.Dialog.AskCheckList check = new Utils.Dialog.AskCheckList(items, locked.ToArray());

                        if (check.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            string s = "";
                            int[] checked_arr = check.CheckedValues;

                            for (int i = 0; i < p.Length; i++)
                            {
                                s += checked_arr.Contains(i) ? "X" : "_";
                            }
                            return DBUpdateField(CMN.Adapt.Open, t.Name, s);
                        }
                    }
                    break;
                    
            }
            return false;
        }


        /// <summary>
        /// Finds the same client's most recent document with the same type code received strictly
        /// before doc, excluding doc itself. The reqcount join counts that document's completed
        /// required children. A null doc, a type without a code, or no earlier match gives result
        /// null while still returning true.
        /// </summary>
        public static bool LoadPrevious(System.Data.IDbConnection conn, Document doc, out Document result)
        {
            DBItem<Document>.List_t list = new DBItem<Document>.List_t();
            result = null;
            bool res = true;
            const string template = "select d.*,dc.reqcount from {0} d inner join regdoc_types t on t.id=d.type " +
                " left outer join (select count(*) as reqcount,r.package from {0} r " +
                " inner join {2} t on t.id=r.type and t.required > 0 and r.entry_status=1 where r.client = {1} group by r.package) dc on " +
                " dc.package=d.id where d.client = {1} and t.code={3} and d.received < {4} and d.id <> {5} order by d.received desc Limit 1 ";
            if (doc != null && doc.DocumentType.Code != "")
            {
                string q = string.Format(template, DBTable, doc.ClientId, RegDoc.DocType.DBTable, DB.Format.Value(doc.DocumentType.Code), DB.Format.Value(doc.Received), doc.Id);

                res = LoadList(DB.Select(q, conn), list);
                if (res)
                {
                    if (list.Count > 0) result = list[0];
                }
            }
            return res;
        }

        /// <summary>
        /// Loads one client's documents whose type is in the subgroup or has no subgroup (null or
        /// 0). Top-level documents go into result, and children are attached to their loaded
        /// package with parent_ set, so later edits can update the package status. A child whose
        /// package was not loaded is dropped.
        /// </summary>
        public static bool Load(System.Data.IDbConnection conn, uint client, uint[] expanded, 
            Dict_t result, DocType.SubGroup subgroup, bool all = false)
        {
            Dict_t items = new Dict_t();
            const string template = "select d.*,dc.reqcount from {0} d inner join regdoc_types t on t.id=d.type " +
                " left outer join (select count(*) as reqcount,r.package from {0} r " +
                " inner join {2} t on t.id=r.type and t.required > 0 and r.entry_status=1 where r.client = {1} group by r.package) dc on " +
                " dc.package=d.id where d.client = {1} and (t.subgroup is null or t.subgroup = 0 or t.subgroup={3}) ";

            string q = template;
            // Unless all is set, only top-level documents and the children of the listed expanded
            // package ids are read.
            if (!all){
                q += " and (d.package is null ";
                if (expanded != null && expanded.Length != 0)
                {
                    q += " or d.package in(";
                    q += string.Join(",", expanded);
                    q += ")";
                }
                q += ")";
            }
            q = string.Format(q, DBTable, client, RegDoc.DocType.DBTable, (uint)subgroup);
            
            bool res = LoadDict(DB.Select(q, conn), items);
            
            if(res)
            {
                foreach (Document d in items.Values)
                {
                    if (d.PackageId == 0)
                    {
                        result.Add(d.Id, d);
                    }
                    else if (items.ContainsKey(d.PackageId))
                    {
                        // Children are keyed by their own id, so a package may hold two of one type.
                        items[d.PackageId].Children.Add(d.Id, d);
                        d.parent_ = items[d.PackageId];
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Per client, lists of documents grouped under equal Received values, with the dates kept
        /// in ascending order by SortedList.
        /// </summary>
        public class ClientDict_t : Dictionary<uint, SortedList<DateTime, List_t > > {}

        /// <summary>
        /// Loads documents of all clients, with every given filter joined by "and". The received
        /// range is inclusive, applies only when the array has exactly two entries, and a null
        /// bound is skipped. reqcount is a constant 0 here, so RequiredCount reads 0 for these
        /// documents. Results are added to whatever result already holds.
        /// </summary>
        public static bool LoadDocuments(System.Data.IDbConnection conn,
            ClientDict_t result, string[] codes = null, DTime[] received = null, DocType.SubGroup subgroup = DocType.SubGroup.None)
        {
            List_t list = new List_t();
            const string template = "select d.*,0 as reqcount from {0} d inner join regdoc_types t on t.id=d.type ";
            string q = string.Format(template, DBTable, RegDoc.DocType.DBTable);

            List<string> subqueries = new List<string>();

            if (received != null && received.Length == 2)
            {
                if(received[0] != null)
                    subqueries.Add(string.Format("d.received >= {0}",DB.Format.Value( received[0])));
                if (received[1] != null)
                    subqueries.Add(string.Format("d.received <= {0}", DB.Format.Value(received[1])));
            }

            if (subgroup != DocType.SubGroup.None) 
            {
                subqueries.Add("t.subgroup=" + (uint)subgroup);
            }

            if (codes != null && codes.Length !=0 )
            {
                subqueries.Add("t.code in (" + string.Join(",", codes.Select(c => DB.Format.Value(c))) + ")");
            }

            if (subqueries.Count > 0)
            {
                q += " where " + string.Join(" and ", subqueries.ToArray());
            }
            // Rows arrive in received order, so each per-date list keeps the order the query
            // returned.
            q +=  " order by d.received ";
            
            bool res = LoadList(DB.Select(q, conn), list);

            if (res)
            {
                foreach (Document doc in list)
                {
                    if (!result.ContainsKey(doc.ClientId)) result[doc.ClientId] = new SortedList<DateTime, List_t>();
                    if (!result[doc.ClientId].ContainsKey(doc.Received)) result[doc.ClientId][doc.Received] = new List_t();
                    result[doc.ClientId][doc.Received].Add(doc);
                }
            }
            return res;
        }

        /// <summary>
        /// True when every field the type marks Required is present and non-null in rec; a type
        /// with no required fields always counts as complete.
        /// </summary>
        protected bool CheckEntry(Record rec)
        {
            foreach(string f in DocumentType.FieldTypes.Keys)
            {
                if (!DocumentType.FieldTypes[f].Required) continue;
                if (!rec.ContainsKey(f)) return false;
                if (rec.get(f) == null) return false;
            }
            return true;
        }
        public bool EntryCompleted { get { return CheckEntry(Data); } }

        /// <summary>
        /// Renders a field for display: dates via ToMMddyyyy with "/" separators, true bools as "X"
        /// and false as empty, strings and checklists as stored. An unknown field or type gives an
        /// empty string.
        /// </summary>
        public string FieldAsText(string field)
        {
            DocTypeField t = DocumentType.FieldTypes.ContainsKey(field) ? DocumentType.FieldTypes[field] : null;
            if (t == null) return "";

            string text = "";
            switch (t.Type)
            {
                case "date":
                    text = DTime.ToMMddyyyy(Data.getDate(field),"/"); 
                    break;
                case "string":
                    text = Data.getString(field); 
                    break;
                case "bool":
                    text = Data.getBool(field) ? "X" : ""; 
                    break;
                case "checklist":
                    text = Data.getString(field); 
                    break;
            }
            return text;
        }

        public string EntryAsText
        {
            get
            {
                List<string> items = new List<string>();
                foreach (string f in DocumentType.FieldTypes.Keys)
                {
                    string text = FieldAsText(f);
                    // Each line reads "*,Title: value" for a required field and ",Title: value"
                    // otherwise, in the type's field order.
                    items.Add(string.Format("{2},{0}: {1}", DocumentType.FieldTypes[f].Title, text, DocumentType.FieldTypes[f].Required ? "*" : ""));
                }
                return String.Join("\n",items);
            }
        }

        /// <summary>
        /// A child always counts as full. A top-level document counts as full when its loaded count
        /// of completed required children equals its type's requirement, for example 2 of 2; a type
        /// that requires none matches a count of 0.
        /// </summary>
        public bool FullPackage
        {
            get
            {
                return PackageId>0||RequiredCount == DocumentType.ChildrenRequired;
            }
        }

        public int RequiredCount
        {
            get
            {
                return getInt("reqcount");
            }
        }

        public uint ClientId
        {
            get
            {
                return getUInt("client");
            }
        }

        public DateTime DateRecord
        {
            get
            {
                return getDate("daterecord").Value;
            }
        }

        public uint UserRecord
        {
            get
            {
                return getUInt("userrecord");
            }
        }

        public DateTime Received
        {
            get
            {
                return getDate("received").Date;
            }
        }

        public DTime Effective
        {
            get
            {
                return getDate("effective");
            }
        }
        public DTime Expired
        {
            get
            {
                return getDate("expired");
            }
        }

        public uint TypeId
        {
            get
            {
                return getUInt("type"); 
            }
        }

        public uint PackageId
        {
            get
            {
                return getUInt("package");
            }
        }

        /// <summary>
        /// Looked up in the DocType cache on each access; null when the type id is not loaded.
        /// </summary>
        public DocType DocumentType
        {
            get
            {
                return DocType.Get(TypeId);
            }
        }

        /// <summary>
        /// Unpacked from the "data" column; DBUpdateEntry replaces its contents only after a
        /// committed save.
        /// </summary>
        private Record data_ = new Record();
        public Record Data
        {
            get
            {
                return data_;
            }
        }

        private Record links_ = new Record();
        public Record Links
        {
            get
            {
                return links_;
            }
        }

        public bool DBUpdateLink(IDbConnection conn, string member, object value)
        {
            return DBUpdateEntry(conn, member, value, links_, "links");
        }
        public bool DBUpdateFields(IDbConnection conn, Dictionary<string, object> data)
        {
            return DBUpdateEntry(conn, data, data_, "data");
        }
        public bool DBUpdateField(IDbConnection conn, string member, object value)
        {
            return DBUpdateEntry(conn, member, value, data_, "data");
        }
        /// <summary>
        /// The two packed blob columns are routed to ReadEntryField, and every other column goes to
        /// the base reader.
        /// </summary>
        public override bool ReadField(System.Data.IDataReader r, string field)
        {
            if (field == "links")
            {
                return ReadEntryField(r, field, links_);
            }
            else if (field == "data")
            {
                return ReadEntryField(r, field, data_);
            }
            else return base.ReadField(r, field);
        }

        /// <summary>
        /// Applies the changes to a copy of the block, packs the copy as an alternating key/value
        /// array, and writes it with a freshly computed entry_status in one transaction. This
        /// object and the block are updated only after commit, so a failed save leaves the
        /// in-memory state unchanged.
        /// </summary>
        protected bool DBUpdateEntry(IDbConnection conn, Dictionary<string,object> data, Record block, string entryField)
        {
            Record block_new = new Record(); 
            Record.copy(block, block_new, null, true);
            
            foreach(string k in data.Keys)
                block_new.set(k, data[k]);

            // The pack format is a flat sequence key1, value1, key2, value2; ReadEntryField
            // expects exactly this pairing.
            List<object> pkg_ = new List<object>();
            foreach (string k in block_new.Keys)
            {
                pkg_.Add(k);
                pkg_.Add(block_new[k]);
            }
            
            byte[] dataImg = CMN.Utils.PackTypeObjectList(pkg_.ToArray());

            Record upd = new Record();

            Record.copy(this, upd, null, true);
            upd[entryField] = dataImg;
            // reqcount comes from a join, not from the table, so it must not reach the UPDATE.
            upd.Remove("reqcount");

            // Completion depends on the data block only, so a links edit recomputes it from the
            // current data.
            bool completed = CheckEntry(entryField == "data" ? block_new : data_);
            upd["entry_status"] = completed ? 1 : 0;

            IDbTransaction tran = DB.BeginTransaction(conn);
            bool res = false;
            string err = "";
            try
            {
                IDbCommand cmd = DB.UpdateCommand(conn, tran, DBTable, upd, "id");
                res = cmd.ExecuteNonQuery() >= 0;
                
                
                // getBool still reads the old entry_status here, because this object is only
                // refreshed after commit. For example, with a parent RequiredCount of 1 and
                // ChildrenRequired of 2, a child that turns complete gives 1 + 1 = 2, so the
                // parent is marked complete.
                if (res && PackageId > 0 && DocumentType.Required && parent_ != null)
                {
                    // The parent becomes complete only when this child brings the parent's count
                    // to the required total, going by RequiredCount as it was loaded. A child that
                    // is already complete is counted there already.
                    if(completed && parent_.RequiredCount + (getBool("entry_status") ? 0 : 1) == parent_.DocumentType.ChildrenRequired)
                    {
                        res = SetEntryStatus(conn, tran, true, parent_.Id, ref err);
                    }
                    else if (!completed)
                    {
                        res = SetEntryStatus(conn, tran, false, parent_.Id, ref err);
                    }
                }

            }
            catch (Exception e)
            {
                err = e.Message;
                res = false;
            }


            if (res)
            {
                tran.Commit();
                Record.copy(upd, this, null, true);             
                Record.copy(block_new, block, null, true);
            }
            else
            {
                tran.Rollback();
                MessageBox.Show(err);
            }
            return res;
        }

        protected bool DBUpdateEntry(IDbConnection conn, string member, object value, Record block, string entryField)
        {
            Dictionary<string, object> pt = new Dictionary<string, object>();
            pt[member] = value;
            return DBUpdateEntry(conn, pt, block, entryField);
        }

        public Document() { }

        /// <summary>
        /// Builds an unsaved document stamped with the current user and time. The parent is kept in
        /// parent_ so DBCreate can adjust the package status; without a parent the package column
        /// is set to null.
        /// </summary>
        public Document(DateTime received, uint client, uint type, Document parent = null)
        {
            set("type", type);
            set("received", new DTime(received));
            set("client", client);
            set("userrecord", User.Current.Id);
            set("daterecord", DTime.Now);
            if (parent == null) set("package", null);
            else set("package", parent.Id);

            parent_ = parent;
        }

        private Document parent_ = null;
        
        /// <summary>
        /// Returns false if reading or unpacking throws. A non-null unpacked array is read in pairs
        /// as name and value, and each pair is set on the block.
        /// </summary>
        public bool ReadEntryField(System.Data.IDataReader r, string field, Record block)
        {
            try {

                Byte[] img = r[field] == DBNull.Value ? null : (Byte[])(r[field]);
                
                object[] data = CMN.Utils.UnpackTypeObjectList(img);

                if (data != null)
                {
                    for(int i=0;i<data.Length;i+=2) 
                    {
                        block.set(data[i] as string, data[i+1]);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
