/*
 * Keeps secured documents in two forms. SecuredDocRecord holds rows of the secureddocs table, with
 * the form values packed into a "data" blob, and links them to RN visits through rnvisit_docs.
 * SecuredDoc holds files named clientuid__code__version__flags__uid.kdoc in a docs folder, whose
 * XML carries the base64-packed header record and form values. The static Edit and View methods
 * turn code and version into field, layout and mapping definitions, load the document and open
 * either DocNativeForm or a print preview. DocNativeForm also gets the previous document's values
 * when one exists. After an OK in the form, the file is saved again or the row is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Windows.Forms;
using Forms = System.Windows.Forms;
using Serial = System.Xml.Serialization;
using System.Xml;
using System.Drawing.Printing;
using CoolPrintPreview;
using CMN;
using TELBELIA;
using ClientUID = System.String;

namespace RegDoc {
    /// <summary>
    /// attached to rn visit
    /// </summary>
    [CMN.Table("secureddocs")]
    public class SecuredDocRecord : CMN.DBItem<SecuredDocRecord> {

        /// <summary>
        /// Holds the unpacked contents of the "data" column, separate from the row's own columns
        /// kept by the record base.
        /// </summary>
        CMN.Record data_ = new CMN.Record();

        /// <summary>
        /// Reloads this row by Id. Returns false when Id is 0 or the query does not give exactly
        /// one row. On success it copies the columns and takes over the loaded row's data_ object.
        /// </summary>
        public bool Load(IDbConnection conn) {
            if (Id == 0) return false;
            var list = new List_t();
            if (LoadList(CMN.DB.Command("select * from " + DBTable + " where id = @id", conn, null, "id", Id), list)
                && list.Count == 1) {
                CMN.Record.copy(list[0], this);
                this.data_ = list[0].data_;
                return true;
            }
            return false;
        }

        public DateTime Received { get { return getDate("daterecord").Value; } }

        /// <summary>
        /// Looks for an earlier row of the same client and code, meaning a smaller id. A null doc
        /// returns true with prev null. The return value reports only whether the query ran, and
        /// prev stays null when no earlier row exists.
        /// </summary>
        public static bool LoadPrevious(IDbConnection conn, SecuredDocRecord doc, out SecuredDocRecord prev) {
            prev = null;
            if (doc == null) return true;
            List_t result = new List_t();
            var sql = "select * from " + DBItem<SecuredDocRecord>.DBTable + " where clientuid=@clientuid and code=@code and id<@id limit 1 ";
            var cmd = CMN.DB.Command(sql, conn, null, "clientuid", doc.ClientUID, "code", doc.Code, "id", doc.Id);
            var b = LoadList(cmd, result);
            if (b) {
                if (result.Count == 1) {
                    prev = result[0];
                }
            }
            return b;
        }

        /// <summary>
        /// Removes one document–visit link in its own transaction. Deleting zero rows still counts
        /// as success and commits; only a negative count rolls back.
        /// </summary>
        public static bool UnAssignRNVisit(IDbConnection conn, uint docId, uint visit, ref string err) {
            var transaction = CMN.DB.BeginTransaction(conn);
            var sql = "delete from rnvisit_docs where sdoc = @sdoc and rn=@rn;";
            var cmd = CMN.DB.Command(sql, conn, transaction, "sdoc", docId, "rn", visit);
            var changes = CMN.DB.DeleteRows(cmd, ref err);
            if (changes >= 0) {
                transaction.Commit();
            }
            else {
                transaction.Rollback();
            }
            return  changes>= 0;
        }

        /// <summary>
        /// Inserts one document–visit link in its own transaction, committing or rolling back on
        /// the ExecuteOnRow result.
        /// </summary>
        public static bool AssignToRNVisit(IDbConnection conn, uint docId, uint visit, ref string err) {
            var transaction = CMN.DB.BeginTransaction(conn);
            var sql = "insert into rnvisit_docs(sdoc,rn) values(@sdoc,@rn);";
            var cmd = CMN.DB.Command(sql, conn, transaction, "sdoc", docId, "rn", visit);
            var b = CMN.DB.ExecuteOnRow(cmd, ref err);
            if (b) {
                transaction.Commit();
            }
            else {
                transaction.Rollback();
            }
            return b;
        }

        /// <summary>
        /// Finds documents linked to no visit: the left join leaves rd.rn null for them, and HAVING
        /// keeps only those rows. With medicaid given, only that clientuid is read. Only header
        /// columns are selected, so the data blob is not loaded. Results are grouped by client and
        /// then by code.
        /// </summary>
        public static bool LoadRNVisitFreeHeaders(IDbConnection conn, ClientDict_t results, string medicaid = null) {
            var list = new List_t();
            var sql =  "select d.id,d.code,d.clientuid,d.version,d.daterecord,rd.rn  from " + DBItem<SecuredDocRecord>.DBTable + " d ";
            sql += " left outer join rnvisit_docs rd on rd.sdoc=d.id ";
            if (medicaid != null) {
                sql += " where d.clientuid=@clientuid ";
            }
            sql += " having rd.rn is null";

            var cmd = medicaid != null ? CMN.DB.Command(sql, conn, null, "clientuid", medicaid) : CMN.DB.Command(sql, conn);
            var b = LoadList(cmd, list);
            if (b) {
                foreach(var doc in list) results.Add(doc);
            }
            return b;
        }

        /// <summary>
        /// Groups header-only rows by visit id, read from the rn alias. BETWEEN includes both ends
        /// of the date range.
        /// </summary>
        public static bool LoadForRNVisitHeaders(IDbConnection conn, DateTime from, DateTime to, Dictionary<uint, List_t> results) {
            var list = new List_t();
            var sql = "select d.id,d.code,d.clientuid,d.version,d.daterecord,rn.id as rn from rn_visits rn " +
                "inner join rnvisit_docs rd on rd.rn=rn.id " +
                "inner join " + DBItem<SecuredDocRecord>.DBTable + " d on d.id=rd.sdoc " +
                "where rn.date between @dfrom and @dto";
            var cmd = CMN.DB.Command(sql, conn, null, "dfrom", from, "dto", to);
            var b = LoadList(cmd, list);
            if (b) {
                foreach (var doc in list) {
                    var id = doc.getUInt("rn");
                    if (!results.ContainsKey(id)) results[id] = new List_t();
                    results[id].Add(doc);
                }
            }
            return b;
        }
        /// <summary>
        /// Header-only rows for one visit, appended to results. visitId is a number written
        /// straight into the SQL text.
        /// </summary>
        public static bool LoadForRNVisitHeaders(IDbConnection conn, uint visitId, List_t results) {
            var sql = "select d.id,d.code,d.clientuid,d.version,d.daterecord from " + DBItem<SecuredDocRecord>.DBTable + " d " +
                "inner join rnvisit_docs rd on rd.sdoc = d.id " +
                "where rd.rn=" + visitId;
            var cmd = CMN.DB.Command(sql, conn);
            var b = LoadList(cmd, results);
            return b;
        }

        // rn visit - document 1-to-many ( join to rn_visits )
        public static bool LoadForRN(IDbConnection conn, DateTime from, DateTime to, Dictionary<uint, List_t> results) {
            var list = new List_t();
            var sql = "select d.*,rn.id as rn from rn_visits rn " +
                "inner join rnvisit_docs rd on rd.rn=rn.id " +
                "inner join " + DBItem<SecuredDocRecord>.DBTable + " d on d.id=rd.sdoc " +
                "where rn.date between @dfrom and @dto";
            var cmd = CMN.DB.Command(sql, conn, null, "dfrom", from, "dto", to);
            var b = LoadList(cmd, list);
            if (b) {
                foreach (var doc in list) {
                    var id = doc.getUInt("rn");
                    if (!results.ContainsKey(id)) results[id] = new List_t();
                    results[id].Add(doc);
                }
            }
            return b;
        }

        public Record Data { get { return data_; } }
        /// <summary>
        /// Falls back to the raw code when no title is registered for it.
        /// </summary>
        public string Title { get { return Titles.ContainsKey(Code) ? Titles[Code] : Code; } }

        /// <summary>
        /// Built on first access and shared by all instances.
        /// </summary>
        public static Dictionary<string, string> Titles {
            get {
                if (titles_ == null) {
                    titles_ = new Dictionary<string, string>();
                    titles_["homesv"] = "Home Supervisory Visit";
                }
                return titles_;
            }
        }
        static Dictionary<string, string> titles_ = null;

        /// <summary>
        /// Routes the "data" column to unpacking into data_. Every other column goes to the base
        /// reader.
        /// </summary>
        public override bool ReadField(IDataReader r, string field) {
            if (field == "data") {
                return ReadEntryField(r, field, data_);
            }
            return base.ReadField(r, field);
        }

        /// <summary>
        /// updates sql and memory
        /// </summary>
        public bool DBUpdateEntry(IDbConnection conn, Record newData) {
            // Merges over a copy, so a failed update leaves data_ untouched. For example, data
            // {a:1,b:2} with newData {b:3,c:4} gives {a:1,b:3,c:4}. Keys missing from newData are
            // kept, so the merge never removes a value.
            var newBlock = new Record();
            Record.copy(data_, newBlock);
            foreach (var f in newData.Keys) newBlock.set(f, newData[f]);

            var pdata = pack(newBlock);

            var rec = new Record();
            // Copies the row's values except rn, which the visit queries add as an alias, and
            // updates by id.
            Record.copy(this, rec, "rn");
            rec["data"] = pdata;

            var tran = CMN.DB.BeginTransaction(conn);

            var ok = false;
            var err = "";
            try {
                var cmd = CMN.DB.UpdateCommand(conn, tran, DBItem<SecuredDocRecord>.DBTable, rec, "id");
                ok = cmd.ExecuteNonQuery()>=0;
            }
            catch (Exception E) {
                err = E.Message;
                ok = false;
            }
            // Memory is changed only after the commit succeeds. On failure the error is shown in a
            // message box and false is returned.
            if (ok) {
                tran.Commit();
                Record.copy(rec, this);
                this.data_ = newBlock;
            }
            else {
                tran.Rollback();
                MessageBox.Show(err);
            }

            return ok;
        }

        /// <summary>
        /// Flattens the record into an alternating key, value list before packing: {a:1,b:2}
        /// becomes [a,1,b,2].
        /// </summary>
        protected static byte[] pack(Record data) {
            var o = new List<object>();
            foreach (var f in data.Keys) { o.Add(f); o.Add(data[f]); }
            return CMN.Utils.PackTypeObjectList(o.ToArray());
        }
        /// <summary>
        /// Reads the alternating pairs back into block. A null unpack result leaves block unchanged
        /// and returns true; any exception, including an odd-length list, returns false.
        /// </summary>
        protected static bool unpack(byte[] data, Record block) {
            try {
                var o = CMN.Utils.UnpackTypeObjectList(data);
                if(o!=null)
                    for (var i = 0; i < o.Length; i += 2) {
                        block.set(o[i] as string, o[i + 1]);
                    }
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
        public bool ReadEntryField(IDataReader r, string field, Record block) {
            try {
                // A DB null blob reaches unpack as null.
                var data = r[field] == DBNull.Value ? null : (byte[])r[field];
                return unpack(data, block);
            }
            catch (Exception) {
                return false;
            }
        }

        public string ClientUID { get { return getString("clientuid"); } }
        public int Version { get { return getInt("version"); } }
        public string Code { get { return getString("code"); } }

        /// <summary>
        /// Matches the date column exactly, together with code and clientuid.
        /// </summary>
        public static bool Find(IDbConnection conn, DateTime date, string code, string clientuid, List_t result) {
            var sql = "select * from secureddocs where date=@date and code=@code and clientuid=@clientuid";
            var cmd = CMN.DB.Command(sql, conn, null, "date", date, "code", code, "clientuid", clientuid);
            var b = LoadList(cmd, result);
            return b;
        }

        /// <summary>
        /// Inserts a new row from a file-based SecuredDoc, packing its form values the same way
        /// DBUpdateEntry does.
        /// </summary>
        public static bool Create(IDbConnection conn, SecuredDoc doc, ref string err) {
            var sql = "insert into secureddocs(code,clientuid,version,data) values(@code,@clientuid,@version,@data)";

            var tran = conn.BeginTransaction();
            var cmd = CMN.DB.Command(sql, conn, tran, "code", doc.Code, "clientuid", doc.ClientUID, "version", doc.Version, "data", pack(doc.Data) );
            var ok = CMN.DB.ExecuteOnRow(cmd, ref err);
            if(ok) {
                tran.Commit();
            }
            else {
                tran.Rollback();
            }
            return ok;
        }

        /// <summary>
        /// match by clientuid. first key in Dict_t
        /// </summary>
        public class ClientDict_t : Dictionary<ClientUID, Dictionary<string, List_t>> {
            /// <summary>
            /// Creates the per-client and per-code containers on demand. A repeated document is
            /// appended again rather than replaced.
            /// </summary>
            public void Add(SecuredDocRecord sr) {
                if (!ContainsKey(sr.ClientUID)) this[sr.ClientUID] = new Dictionary<string, List_t>();
                if (!this[sr.ClientUID].ContainsKey(sr.Code)) this[sr.ClientUID][sr.Code] = new List_t();
                this[sr.ClientUID][sr.Code].Add(sr);
            }
        }
    }

    /// <summary>
    /// The record base holds the header values code, clientuid and version. data_ holds the form
    /// values. UID and flags_ live only in the file name and are not written into the XML.
    /// </summary>
    public class SecuredDoc : CMN.Record {
        public static string DocsPath = null;

        Record data_ = new Record();
        public string UID = null;

        protected string flags_ = "";
        string filename_ = null;

        public SecuredDoc(ClientUID clientUID) {
            ClientUID = clientUID;
        }

        public SecuredDoc(string code, ClientUID clientUID, int version = 0) {
            Version = version;
            Code = code;
            ClientUID = clientUID;
        }

        /// <summary>
        /// Packs the record and turns the bytes into base64 text. Decode reverses this.
        /// </summary>
        public static string Encode(Dictionary<string, object> rec) {
            return Convert.ToBase64String(CMN.Utils.PackRecord(rec));
        }

        public static bool Decode(string s, Dictionary<string, object> rec) {
            return CMN.Utils.UnpackRecord(rec, Convert.FromBase64String(s));
        }

        public Record Data { get {  return data_; } }

        /// <summary>
        /// saved in database as 'code'
        /// </summary>
        public string Code { get { return getString("code"); } set { this.set("code", value); } }
        public string ClientUID { get { return getString("clientuid"); } set { this.set("clientuid", value); } }
        public int Version { get { return getInt("version"); } set { this.set("version", value); } }

        /// <summary>
        /// Passing flags replaces flags_ for this name only. For example, client C1, code homesv,
        /// version 2, empty flags and UID X give C1__homesv__2____X.kdoc.
        /// </summary>
        public string FileName(string flags = null) {
            return ClientUID + "__" + Code + "__" + Version + "__" + (flags ?? flags_) + "__" + UID + ".kdoc";
        }

        /// <summary>
        /// Splitting C1__homesv__2____X.kdoc gives [C1, homesv, 2, "", X, ""], so indexes 0 to 4
        /// are client, code, version, flags and UID.
        /// </summary>
        public static string[] ParsedName(string filename) {
            var parts = filename.Split(new string[] { "__", ".kdoc" }, StringSplitOptions.None);
            return parts;
        }
        public static string ParseFlags(string filename) {
            return ParsedName(filename)[3];
        }
        public static string ParseUID(string filename) {
            return ParsedName(filename)[4];
        }
        public static string ParseCode(string filename) {
            return ParsedName(filename)[1];
        }
        public static string ParseClientUID(string filename) {
            return ParsedName(filename)[0];
        }
        /// <summary>
        /// An empty or non-numeric version part gives 0.
        /// </summary>
        public static int ParseVersion(string filename) {
            var sversion = ParsedName(filename)[2];
            int iversion = 0;
            try {
                iversion = (sversion == null || sversion == "") ? 0 : Convert.ToInt32(sversion);
            }
            catch (Exception) {
                iversion = 0;
            }
            return iversion;
        }

        /// <summary>
        /// Renames the existing file to the name with the new flags. If no file exists yet, it only
        /// records the flags. A failed rename returns false with err set and leaves flags_
        /// unchanged.
        /// </summary>
        public bool SetFlags(string newFlags, string docsPath, ref string err) {
            var old = FullPath(docsPath);
            if (File.Exists(old)) {
                try {
                    var now = FullPath(docsPath, newFlags);
                    File.Move(old, now);
                    flags_ = newFlags;
                    return true;
                }
                catch (Exception E) {
                    err = E.Message;
                }
            }
            else {
                flags_ = newFlags;
                return true;
            }

            return false;
        }
        /// <summary>
        /// root carries the header record and data carries the form values. The space before
        /// &lt;/data&gt; is ignored when decoding, because base64 decoding skips whitespace.
        /// </summary>
        public string Xml {
            get {
                var xml = "<xml>";
                xml += "<root>" + Encode(this) + "</root>";
                xml += "<data>" + Encode(data_) + " </data>";
                xml += "</xml>";
                return xml;
            }
        }

        /// <summary>
        /// Rejects a file whose name belongs to another client. Flags and UID come from the name;
        /// the header and form values come from the XML. The fragment reader has no XmlResolver, so
        /// external resources are not fetched. Decode results are not checked, and any exception
        /// returns false.
        /// </summary>
        public bool Load(string filename, string content) {
            var fileClientUID = ParseClientUID(filename);
            if(fileClientUID != ClientUID) return false;

            try {
                flags_ = ParseFlags(filename);
                UID = ParseUID(filename);

                var r = content;

                var reader = new System.Xml.XmlTextReader(r, System.Xml.XmlNodeType.Element, null);
                reader.XmlResolver = null;
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.EndElement) continue;
                    if (reader.Name == "root") {
                        // Overwrites the header values, including code and clientuid, with those
                        // stored in the file.
                        Decode(reader.ReadString(), this);
                        continue;
                    }
                    if (reader.Name == "data") {
                        Decode(reader.ReadString(), data_);
                        continue;
                    }
                }
                reader.Close();

                return true;
            }
            catch (Exception) {
                return false;
            }

        }
        public bool Load(FileInfo fi) {
            filename_ = fi.FullName;
            var content = File.ReadAllText(filename_);
            return Load(fi.Name, content);
        }

        /// <summary>
        /// Refuses an empty code or client. The first save gives the document a time-based UID, so
        /// later saves reuse the same file name.
        /// </summary>
        public bool Save(ref string err, string docsPath) {
            try {
                if(Code=="" || ClientUID=="") return false;
                if (UID==null) {
                    UID = DTime.ToTimeUID(DTime.Now);
                }
                File.WriteAllText(FullPath(docsPath), Xml);
                return true;
            }
            catch (Exception E) {
                err = E.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes the same XML to the given path without applying the naming scheme.
        /// </summary>
        public bool SaveAs(ref string err, string path) {
            try {
                File.WriteAllText(path, Xml);
                return true;
            }
            catch (Exception E) {
                err = E.Message;
            }
            return false;
        }

        /// <summary>
        /// Creates the docs folder when it is missing, even when the caller only wants the path.
        /// </summary>
        public string FullPath(string docsPath, string flags = null) {
            return System.IO.Directory.CreateDirectory(docsPath).FullName + "\\" + FileName(flags);
        }

        /// <summary>
        /// Builds the search pattern. Client C1 with code homesv gives C1__homesv__*.kdoc, code
        /// alone gives *__homesv__*.kdoc, and neither gives *.kdoc. Subfolders are searched, and a
        /// missing folder yields an empty array.
        /// </summary>
        public static FileInfo[] Find(string docsPath, string code = null, ClientUID clientUID = null) {
            string pattern = "";
            if (clientUID != null) pattern = clientUID + "__";
            if (code != null) pattern += (clientUID == null ? "*__" : "") + code + "__";
            var di = new DirectoryInfo(docsPath);
            if (di.Exists) {
                pattern += "*.kdoc";
                return di.GetFiles(pattern, SearchOption.AllDirectories);
            }
            return new FileInfo[0];
        }

        /// <summary>
        /// Uses this document's file creation time as a cutoff and picks the newest matching file
        /// created strictly before it. When the document has no file yet, the newest match of any
        /// age wins. No match returns true with a null result.
        /// </summary>
        public static bool LoadPrevious(SecuredDoc doc, out SecuredDoc result, string docsPath) {
            var docfilename = doc.FullPath(docsPath);
            var date = doc != null && File.Exists(docfilename) ? new DTime(new FileInfo(docfilename).CreationTime) : null;

            DTime previousDate = null;
            FileInfo f = null;
            foreach (FileInfo fi in Find(docsPath, doc.Code, doc.ClientUID)) {
                var file = fi.CreationTime;
                if (date != null && file >= date.Value) continue;
                if (previousDate == null || file > previousDate.Value) {
                    previousDate = new DTime(file);
                    f = fi;
                }
            }
            if (f == null) {
                result = null;
                return true;
            }
            result = new SecuredDoc(doc.Code, doc.ClientUID);
            return result.Load(f);
        }

        /// <summary>
        /// Edit the specified fi, factory.
        /// </summary>
        /// <param name="fi">Fi.</param>
        /// <param name="factory">Factory.</param>
        public static bool Edit(FileInfo fi, ContextInformation.Factory factory) {
            // Joins code and version into the definition key: homesv with version 2 gives homesv2,
            // and version 0 gives just homesv. The form opens only when fields, layout and mapping
            // are all present.
            var clientUID = SecuredDoc.ParseClientUID(fi.Name);
            var version = SecuredDoc.ParseVersion(fi.Name);
            var code = SecuredDoc.ParseCode(fi.Name);
            var code_version = code + (version == 0 ? "" : version.ToString());
            var fields = DocTypeField.Load(code_version);
            var layout = PageForm.Load(code_version);
            var mapping = PageMapping.Load(code_version);
            if (fields.Count > 0 && layout.Length > 0 && mapping.Length > 0) {
                var doc = new SecuredDoc(clientUID);
                if (doc.Load(fi)) {
                    // The host's default-fill hook for the code writes its values before the form opens.
                    var defaults = factory == null ? null : factory.FillDefault(code);
                    if (defaults != null) defaults.Fill(doc);
                    SecuredDoc prev = null;
                    var b = LoadPrevious(doc, out prev, fi.DirectoryName);
                    var ui = new DocNativeForm(fields, layout, mapping, doc.Data, prev == null ? null : prev.Data);
                    ui.ContextFactory = factory;
                    if (ui.ShowDialog() == DialogResult.OK) {
                        var err = "";
                        // Saves into the file's own folder. Because UID and flags came from the
                        // name, the same file is overwritten when the stored header still matches
                        // the name.
                        b = doc.Save(ref err, fi.DirectoryName);
                        return b;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// update entry 'data' field with new record 
        /// </summary>
        public static bool Edit(SecuredDocRecord doc, ContextInformation.Factory factory) {
            // Reloads the row and its predecessor, then edits a copy of the values, so cancelling
            // leaves doc.Data as loaded. An OK merges the copy back through DBUpdateEntry.
            var code_version = doc.Code + (doc.Version == 0 ? "" : doc.Version.ToString());
            var fields = DocTypeField.Load(code_version);
            var layout = PageForm.Load(code_version);
            var mapping = PageMapping.Load(code_version);
            if (fields.Count > 0 && layout.Length > 0 && mapping.Length > 0) {
                SecuredDocRecord prev = null;
                var b = doc.Load(CMN.Adapt.Open);//reload from db
                b = b ? SecuredDocRecord.LoadPrevious(CMN.Adapt.Open, doc, out prev) : b;

                var newRecord = new CMN.Record();
                CMN.Record.copy(doc.Data, newRecord);

                var ui = new DocNativeForm(fields, layout, mapping, newRecord, prev == null ? null : prev.Data);
                ui.ContextFactory = factory;
                if (ui.ShowDialog() == DialogResult.OK) {
                    b = doc.DBUpdateEntry(CMN.Adapt.Open, newRecord);
                    return b;
                }
            }
            return false;
        }

        /// <summary>
        /// view document page at print dimensions
        /// </summary>
        public static void View(SecuredDocRecord doc) {
            // Reloads the row so the preview shows the stored values, then opens a modal print
            // preview of the rendered page.
            var code_version = doc.Code + (doc.Version == 0 ? "" : doc.Version.ToString());
            var fields = DocTypeField.Load(code_version);
            var layout = PageForm.Load(code_version);
            var mapping = PageMapping.Load(code_version);
            if (fields.Count > 0 && layout.Length > 0 && mapping.Length > 0) {
                var b = doc.Load(CMN.Adapt.Open);
                if (b) {
                    var printDocument = new DocPrint();
                    printDocument.Init(fields, layout, mapping, doc.Data);
                    var pd = new CoolPrintPreviewDialog();
                     pd.Document = printDocument;
                    pd.ShowDialog();
                }
            }
        }

        /// <summary>
        /// view doc page at real print
        /// </summary>
        public static void View(System.IO.FileInfo fi) {
            // Reads client, code and version from the file name, loads the file and shows the same
            // print preview as the database version.
            var clientUID = SecuredDoc.ParseClientUID(fi.Name);
            var version = SecuredDoc.ParseVersion(fi.Name);
            var code = SecuredDoc.ParseCode(fi.Name);
            var code_version = code + (version == 0 ? "" : version.ToString());
            var fields = DocTypeField.Load(code_version);
            var layout = PageForm.Load(code_version);
            var mapping = PageMapping.Load(code_version);
            if (fields.Count > 0 && layout.Length > 0 && mapping.Length > 0) {
                var doc = new SecuredDoc(clientUID);
                if (doc.Load(fi)) {
                    var printDocument = new DocPrint();
                    printDocument.Init(fields, layout, mapping, doc.Data);
                    var pd = new CoolPrintPreviewDialog();
                    pd.Document = printDocument;
                    pd.ShowDialog();
                }
            }
        }
    }
}
