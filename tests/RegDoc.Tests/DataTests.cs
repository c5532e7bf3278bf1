/*
 * Integration tests of the document store against a live database. DbFixture clears what earlier
 * runs left, signs in a test user and inserts a small tree of document types. Each test then
 * creates documents under its own client number, so no test sees another's rows. Db wraps the
 * CMN.DB helpers for raw statements. The tests cover how types load; how documents are created,
 * loaded, grouped and deleted; how entry and package statuses follow required fields; how secured
 * docs attach to RN visits; and how values are packed, converted and formatted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CMN;
using RegDoc;
using Xunit;
using Record = CMN.Record;

namespace RegDoc.Tests
{
    /// <summary>
    /// Types dt_*, a signed-in user and a doc.xml for dt_xml; old rows (clients 100-199) go first.
    /// </summary>
    public class DbFixture : IDisposable
    {
        /// <summary>
        /// Form's fields are one required date and three optional ones; the date's label "{Date}"
        /// comes back unchanged in EntryAsText.
        /// </summary>
        public const string Fields = "<field name='d1' type='date' required='yes'>{Date}</field>" +
            "<field name='s1' type='string' required='no'>Name</field>" +
            "<field name='b1' type='bool' required='no'>Done</field>" +
            "<field name='c1' type='checklist' required='no'>List</field>";
        /// <summary>
        /// Ids of the inserted types: Pkg is a package whose children are Form (required) and Opt
        /// (optional), Solo is a standalone type, and Xml sits in subgroup 2.
        /// </summary>
        public uint Pkg, Form, Opt, Solo, Xml;

        public DbFixture()
        {
            // Rows are cleared before inserting, so leftovers from an earlier or aborted run
            // cannot mix into this run's results; clients 100-199 are kept for these tests.
            Db.Exec("delete from regdocs where client between 100 and 199");
            // The backslash escapes "_" so that LIKE matches a literal "dt_" prefix instead of any
            // single character.
            Db.Exec("delete from regdoc_types where code like 'dt\\_%'");
            Db.Exec("delete from users where name='dt_user'");
            // Links to secured docs go first, while the join to secureddocs can still find them by
            // clientuid.
            Db.Exec("delete rd from rnvisit_docs rd inner join secureddocs d on d.id=rd.sdoc where d.clientuid like 'dt\\_%'");
            Db.Exec("delete from secureddocs where clientuid like 'dt\\_%'");
            // March 2031 is the range SecuredDocsAreAssignedToRNVisits uses for its visits.
            Db.Exec("delete from rn_visits where date between '2031-03-01' and '2031-03-31'");

            // New documents record User.Current as their author, which
            // NewDocumentIsSavedWithUserTimeAndPackageStatus checks.
            User.Current = User.GetUser(Db.Insert("insert into users(name) values('dt_user')"));

            // Columns are code, required, title, parent type, field XML and subgroup; Pkg and Solo
            // have no parent.
            const string type = "insert into regdoc_types(code,required,title,parent,fields,subgroup) values(@c,@r,@t,@p,@f,@s)";
            Pkg = Db.Insert(type, "c", "dt_pkg", "r", 0, "t", "Package", "p", null, "f", null, "s", 1);
            Form = Db.Insert(type, "c", "dt_form", "r", 1, "t", "Form", "p", Pkg, "f", Fields, "s", 1);
            Opt = Db.Insert(type, "c", "dt_opt", "r", 0, "t", "Optional", "p", Pkg, "f", "<field name='n' type='string' required='no'>Note</field>", "s", 1);
            Solo = Db.Insert(type, "c", "dt_solo", "r", 0, "t", "Solo", "p", null, "f", null, "s", 1);
            Xml = Db.Insert(type, "c", "dt_xml", "r", 0, "t", "Xml", "p", null, "f", "<field name='a' type='string' required='no'>A</field>", "s", 2);

            // A doc.xml in dt_xml's forms folder; the tests expect its field x1 to replace field a
            // from the column.
            Directory.CreateDirectory(XMLStorage.CodePath("dt_xml"));
            File.WriteAllText(DocTypeField.XMLPath("dt_xml"), "<fields>\n<field name='x1' type='date' required='yes'>X</field>\n</fields>");
            // The types just inserted must be loaded before any test looks them up.
            Assert.True(DocType.Load(Adapt.Open));
        }

        public void Dispose()
        {
            // Only the folder is removed; database rows stay until the next run's constructor
            // clears them.
            if (Directory.Exists(XMLStorage.CodePath("dt_xml"))) Directory.Delete(XMLStorage.CodePath("dt_xml"), true);
        }
    }

    public static class Db
    {
        public static IDbConnection Conn => Adapt.Open;

        public static void Exec(string sql, params object[] p)
        {
            DB.Command(sql, Conn, null, p).ExecuteNonQuery();
        }

        /// <summary>
        /// last_insert_id() gives the latest insert on the connection it runs on, so this relies on
        /// Conn returning the connection the insert used.
        /// </summary>
        public static uint Insert(string sql, params object[] p)
        {
            Exec(sql, p);
            return Convert.ToUInt32(DB.Select("select last_insert_id()", Conn).ExecuteScalar());
        }

        public static object Scalar(string sql, params object[] p)
        {
            return DB.Command(sql, Conn, null, p).ExecuteScalar();
        }
    }

    public class DataTests : IClassFixture<DbFixture>
    {
        private readonly DbFixture f;
        private static IDbConnection Conn => Adapt.Open;

        public DataTests(DbFixture fixture) => f = fixture;

        /// <summary>
        /// Fixed days in 2030 at 09:30, so every document has a time part; for example Day(1) is
        /// 2030-01-02 09:30.
        /// </summary>
        private static DateTime Day(int n) => new DateTime(2030, 1, 1, 9, 30, 0).AddDays(n);

        /// <summary>
        /// Creates and saves a document; DBCreate's error text becomes the assertion message.
        /// </summary>
        private static Document Create(uint client, uint type, DateTime received, Document parent = null)
        {
            var d = new Document(received, client, type, parent);
            var err = "";
            Assert.True(d.DBCreate(Conn, null, ref err), err);
            return d;
        }

        /// <summary>
        /// Reads entry_status straight from the row, bypassing any loaded object.
        /// </summary>
        private static int Status(uint id) => Convert.ToInt32(Db.Scalar("select entry_status from regdocs where id=@id", "id", id));

        /// <summary>
        /// Loads the client's incoming documents; only packages whose ids are in expanded get their
        /// children attached.
        /// </summary>
        private static Document.Dict_t Load(uint client, params uint[] expanded)
        {
            var result = new Document.Dict_t();
            Assert.True(Document.Load(Conn, client, expanded, result, DocType.SubGroup.Incoming));
            return result;
        }

        [Fact]
        public void DocTypesLoadAsPackagesWithChildren()
        {
            // A failed load leaves the types empty, and the next lookup loads them again.
            Assert.False(DocType.Load(new MySqlConnector.MySqlConnection()));
            var pkg = DocType.Get(f.Pkg);
            // Incoming packages are the top-level types of subgroup 1, here Pkg and Solo; the
            // child Form and Xml from subgroup 2 are not among them.
            var incoming = DocType.Packages(DocType.SubGroup.Incoming).Select(p => p.Id).ToList();
            Assert.Contains(f.Pkg, incoming);
            Assert.Contains(f.Solo, incoming);
            Assert.DoesNotContain(f.Form, incoming);
            Assert.DoesNotContain(f.Xml, incoming);
            Assert.Contains(f.Xml, DocType.Packages(DocType.SubGroup.Outcoming).Select(p => p.Id));
            // Children are keyed by type id; only Form is required, so ChildrenRequired is 1.
            Assert.Equal(new[] { f.Form, f.Opt }, pkg.Children.Keys.OrderBy(k => k));
            Assert.Equal(1, pkg.ChildrenRequired);
            // Lookup by id and by code return the same instance, while an unknown code gives null
            // rather than an empty list.
            Assert.Same(DocType.Get(f.Form), DocType.Get("dt_form").Single());
            Assert.Null(DocType.Get("dt_none"));
            Assert.Contains(f.Opt, DocType.All.Select(t => t.Id));

            var fields = DocType.Get(f.Form).FieldTypes;
            // Field order follows the order in the Fields XML.
            Assert.Equal(new[] { "d1", "s1", "b1", "c1" }, fields.Keys);
            Assert.Equal("date", fields["d1"].Type);
            Assert.Equal(new[] { true, false }, new[] { fields["d1"].Required, fields["s1"].Required });
            // The doc.xml of the forms folder replaces the column's fields.
            Assert.Equal(new[] { "x1" }, DocType.Get(f.Xml).FieldTypes.Keys);
        }

        [Fact]
        public void NewDocumentIsSavedWithUserTimeAndPackageStatus()
        {
            var pkg = Create(101, f.Pkg, Day(1));
            var solo = Create(101, f.Solo, Day(1));
            var child = Create(101, f.Form, Day(1), pkg);

            var row = Load(101, pkg.Id)[pkg.Id];
            Assert.Equal(User.Current.Id, row.UserRecord);
            Assert.InRange(row.DateRecord, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
            // A top-level document has PackageId 0, and a child carries its package's id.
            Assert.Equal(0u, row.PackageId);
            Assert.Equal(pkg.Id, row.Children[child.Id].PackageId);
            // Solo has no required fields and starts at 1. The package and its child start at 0,
            // because the child's required d1 is still empty.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { Status(pkg.Id), Status(solo.Id), Status(child.Id) });
            Assert.Equal("dt_user", User.GetUser(row.UserRecord).Name);
            Assert.Null(User.GetUser(999999));
        }

        [Fact]
        public void LoadAttachesChildrenOfExpandedPackagesAndCountsRequired()
        {
            var pkg = Create(102, f.Pkg, Day(2));
            var solo = Create(102, f.Solo, Day(2));
            var child = Create(102, f.Form, Day(2), pkg);
            var opt = Create(102, f.Opt, Day(2), pkg);

            // Without expanded ids, only top-level documents are keys and packages come back with
            // no children.
            var closed = Load(102);
            Assert.Equal(new[] { pkg.Id, solo.Id }, closed.Keys.OrderBy(k => k));
            Assert.Empty(closed[pkg.Id].Children);
            // The package is not full while no required count is loaded (compare "reqcount" in
            // EntryTextShowsEveryFieldByType); Solo, not being a package, counts as full.
            Assert.False(closed[pkg.Id].FullPackage);
            Assert.True(closed[solo.Id].FullPackage);

            // Completing the required child before the expanded load makes RequiredCount 1 and the
            // package full.
            Assert.True(child.DBUpdateField(Conn, "d1", new DTime(Day(2))));
            var open = Load(102, pkg.Id);
            Assert.Equal(new[] { child.Id, opt.Id }, open[pkg.Id].Children.Keys.OrderBy(k => k));
            Assert.Equal(f.Opt, open[pkg.Id].Children[opt.Id].TypeId);
            Assert.Equal(1, open[pkg.Id].RequiredCount);
            Assert.True(open[pkg.Id].FullPackage);
        }

        [Fact]
        public void LoadDocumentsGroupsByClientAndDay()
        {
            // a and b fall on the same day three hours apart and c on the next day. The Pkg
            // document has another code and Day(12) lies outside the requested days, so neither
            // comes back.
            var a = Create(103, f.Solo, Day(10));
            var b = Create(103, f.Solo, Day(10).AddHours(3));
            var c = Create(103, f.Solo, Day(11));
            Create(103, f.Pkg, Day(10));
            Create(103, f.Solo, Day(12));

            var result = new Document.ClientDict_t();
            // The second day is passed with its 09:30 time and still matches Day(11), so days are
            // compared by date only.
            Assert.True(Document.LoadDocuments(Conn, result, new[] { "dt_solo" },
                new[] { new DTime(Day(10).Date), new DTime(Day(11)) }, DocType.SubGroup.Incoming));
            var days = result[103];
            // The result maps client, then day, to documents, with days and documents in order.
            Assert.Equal(new[] { Day(10).Date, Day(11).Date }, days.Keys);
            Assert.Equal(new[] { a.Id, b.Id }, days[Day(10).Date].Select(d => d.Id));
            Assert.Equal(c.Id, days[Day(11).Date].Single().Id);
        }

        [Fact]
        public void LoadPreviousFindsTheLatestEarlierOfTheSameCode()
        {
            var first = Create(104, f.Solo, Day(20));
            var second = Create(104, f.Solo, Day(21));
            var third = Create(104, f.Solo, Day(22));
            // A Pkg document falls between second and third but has another code, so it is not
            // taken as the previous one.
            Create(104, f.Pkg, Day(21).AddHours(1));

            Document prev;
            Assert.True(Document.LoadPrevious(Conn, third, out prev));
            Assert.Equal(second.Id, prev.Id);
            // With no earlier document, LoadPrevious still returns true and gives null.
            Assert.True(Document.LoadPrevious(Conn, first, out prev));
            Assert.Null(prev);
        }

        [Fact]
        public void FieldAndLinkUpdatesRoundTripAndSetStatuses()
        {
            var pkg = Create(105, f.Pkg, Day(30));
            var child = Create(105, f.Form, Day(30), pkg);

            // Optional fields alone leave both statuses at 0. Setting the required d1 then
            // completes the child and, since Form is the package's only required child, the
            // package too.
            Assert.True(child.DBUpdateFields(Conn, new Dictionary<string, object> { { "s1", "Ann" }, { "b1", 1 }, { "c1", "X_X" } }));
            Assert.Equal(new[] { 0, 0 }, new[] { Status(child.Id), Status(pkg.Id) });
            Assert.True(child.DBUpdateField(Conn, "d1", new DTime(Day(31))));
            Assert.Equal(new[] { 1, 1 }, new[] { Status(child.Id), Status(pkg.Id) });
            Assert.True(child.DBUpdateLink(Conn, "file", "a.pdf"));
            // A link leaves the required fields, and so the statuses, as they are.
            Assert.Equal(new[] { 1, 1 }, new[] { Status(child.Id), Status(pkg.Id) });

            var loaded = Load(105, pkg.Id)[pkg.Id].Children[child.Id];
            Assert.Equal(Day(31), loaded.Data.getDate("d1").Value);
            Assert.Equal("Ann", loaded.Data.getString("s1"));
            Assert.Equal("X_X", loaded.Data.getString("c1"));
            Assert.Equal("a.pdf", loaded.Links.getString("file"));
            Assert.True(loaded.EntryCompleted);

            // Clearing d1 with null reopens both, while the other fields stay as saved.
            Assert.True(loaded.DBUpdateField(Conn, "d1", null));
            Assert.Equal(new[] { 0, 0 }, new[] { Status(child.Id), Status(pkg.Id) });
            Assert.Equal("Ann", Load(105, pkg.Id)[pkg.Id].Children[child.Id].Data.getString("s1"));
        }

        [Fact]
        public void TwoChildrenOfOneTypeLoadAndResavingTheCompleteOneKeepsThePackageOpen()
        {
            // A package type with two required children, dt_a and dt_b.
            const string type = "insert into regdoc_types(code,required,title,parent,subgroup) values(@c,1,'T',@p,1)";
            uint pkgType = Db.Insert(type, "c", "dt_pkg2", "p", null);
            uint a = Db.Insert(type, "c", "dt_a", "p", pkgType);
            Db.Insert(type, "c", "dt_b", "p", pkgType);
            // The new types must be loaded before documents of them are created.
            Assert.True(DocType.Load(Conn));
            var pkg = Create(111, pkgType, Day(60));
            var done = Create(111, a, Day(60), pkg);
            Assert.True(done.DBUpdateField(Conn, "x", 1));
            var open = Create(111, a, Day(60), pkg);

            var children = Load(111, pkg.Id)[pkg.Id].Children;
            Assert.Equal(new[] { done.Id, open.Id }, children.Keys.OrderBy(k => k));
            // Of the two required types only dt_a has a complete form.
            Assert.True(children[done.Id].DBUpdateField(Conn, "x", 2));
            Assert.Equal(0, Status(pkg.Id));
        }

        [Fact]
        public void DeleteRemovesPackageWithChildrenAndResetsStatus()
        {
            var pkg = Create(106, f.Pkg, Day(35));
            var child = Create(106, f.Form, Day(35), pkg);
            var opt = Create(106, f.Opt, Day(35), pkg);
            Assert.True(child.DBUpdateField(Conn, "d1", new DTime(Day(35))));
            Assert.Equal(1, Status(pkg.Id));

            // Deleting the required child drops the package back to 0, and the optional child
            // remains.
            Assert.True(Load(106, pkg.Id)[pkg.Id].Children[child.Id].DBDeleteMessage(Conn));
            Assert.Equal(0, Status(pkg.Id));
            Assert.Equal(new[] { opt.Id }, Load(106, pkg.Id)[pkg.Id].Children.Keys);

            // Deleting the package also removes its remaining child, leaving no rows for client
            // 106.
            Assert.True(Load(106)[pkg.Id].DBDeleteMessage(Conn));
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("select count(*) from regdocs where client=106")));
        }

        [Fact]
        public void PackageStatusesGiveEarliestDatesPerClient()
        {
            // Client 107 has open packages on days 40 and 43 and a complete Solo on day 41; client
            // 108 has one open package.
            Create(107, f.Pkg, Day(40));
            Create(107, f.Pkg, Day(43));
            Create(107, f.Solo, Day(41));
            Create(108, f.Pkg, Day(42));

            var open = new Dictionary<uint, DTime>();
            var done = new Dictionary<uint, DTime>();
            // open receives each client's earliest incomplete package date, and done its earliest
            // complete document date.
            Assert.True(Document.UncompletedPackages(Conn, open, done, DocType.SubGroup.Incoming));
            Assert.Equal(Day(40), open[107].Value);
            Assert.Equal(Day(41), done[107].Value);
            Assert.Equal(Day(42), open[108].Value);
            Assert.False(done.ContainsKey(108));

            Assert.Equal(Day(40), Document.FirstUncomplitedPackage(Conn, 107, DocType.SubGroup.Incoming).Value);
            Assert.Null(Document.FirstUncomplitedPackage(Conn, 109, DocType.SubGroup.Incoming));
            // An Outcoming query ignores these incoming types, so client 107 gives null.
            Assert.Null(Document.FirstUncomplitedPackage(Conn, 107, DocType.SubGroup.Outcoming));

            // Each client maps to [earliest open, earliest done], with null where there is none.
            var statuses = Document.LoadPackagesStatuses(Conn, DocType.SubGroup.Incoming, new List<int> { 107, 108 });
            Assert.Equal(new[] { 107, 108 }, statuses.Keys.OrderBy(k => k));
            Assert.Equal(new DateTime?[] { Day(40), Day(41) }, statuses[107]);
            Assert.Equal(new DateTime?[] { Day(42), null }, statuses[108]);
        }

        /// <summary>
        /// Cases: d1 unset gives incomplete, d1 set gives complete, and d1 set to null gives
        /// incomplete, so a null counts as empty.
        /// </summary>
        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, false, true)]
        [InlineData(true, true, false)]
        public void EntryIsCompleteWhenRequiredFieldsAreSet(bool setDate, bool asNull, bool expected)
        {
            var d = new Document(Day(50), 110, f.Form);
            d.Data.set("s1", "Ann");
            if (setDate) d.Data.set("d1", asNull ? null : new DTime(Day(51)));
            Assert.Equal(expected, d.EntryCompleted);
        }

        [Fact]
        public void EntryTextShowsEveryFieldByType()
        {
            var d = new Document(Day(50), 110, f.Form);
            d.Data.set("d1", new DTime(new DateTime(2030, 1, 31)));
            d.Data.set("s1", "Ann");
            d.Data.set("b1", 1);
            d.Data.set("c1", "X_X");
            Assert.Equal("01/31/2030", d.FieldAsText("d1"));
            Assert.Equal("", d.FieldAsText("nope"));
            // Labels come from the field XML, dates print as MM/dd/yyyy and a true bool as "X";
            // the text starts with "*", and each field follows a comma and ends with "\n".
            Assert.Equal("*,{Date}: 01/31/2030\n,Name: Ann\n,Done: X\n,List: X_X", d.EntryAsText);

            var pkg = new Document(Day(50), 110, f.Pkg);
            Assert.False(pkg.FullPackage);
            // Setting reqcount to the package's ChildrenRequired of 1 makes it full.
            pkg.set("reqcount", 1L);
            Assert.True(pkg.FullPackage);
        }

        [Fact]
        public void SecuredDocsAreStoredFoundAndMerged()
        {
            var err = "";
            // Three versions with the same code and client are saved under separate ids, each
            // keeping the data as it was at its Create.
            var doc = new SecuredDoc("dt_sv", "dt_c1", 2);
            doc.Data.set("name", "Ann");
            doc.Data.set("age", 40);
            Assert.True(SecuredDocRecord.Create(Conn, doc, ref err), err);
            doc.Data.set("name", "Bob");
            Assert.True(SecuredDocRecord.Create(Conn, doc, ref err), err);
            doc.Data.set("name", "Cid");
            Assert.True(SecuredDocRecord.Create(Conn, doc, ref err), err);

            var found = new SecuredDocRecord.List_t();
            // Finding by today's date, code and client returns all three.
            Assert.True(SecuredDocRecord.Find(Conn, DateTime.Today, "dt_sv", "dt_c1", found));
            Assert.Equal(3, found.Count);
            var ids = found.Select(r => r.Id).OrderBy(i => i).ToArray();
            var first = found.First(r => r.Id == ids[0]);
            // The earliest keeps the values set before its Create, plus version 2 from the
            // constructor.
            Assert.Equal(new object[] { "Ann", 40, 2, DateTime.Today },
                new object[] { first.Data.get("name"), first.Data.get("age"), first.Version, first.Received.Date });

            var second = new SecuredDocRecord();
            second.set("id", ids[1]);
            Assert.True(second.Load(Conn));
            Assert.Equal("Bob", second.Data.getString("name"));
            SecuredDocRecord prev;
            Assert.True(SecuredDocRecord.LoadPrevious(Conn, found.First(r => r.Id == ids[2]), out prev));
            // The previous of the newest may be either older one, so the check accepts both.
            Assert.Contains(prev.Id, ids.Take(2));
            Assert.Equal(new[] { "dt_c1", "dt_sv" }, new[] { prev.ClientUID, prev.Code });
            Assert.True(SecuredDocRecord.LoadPrevious(Conn, first, out prev));
            Assert.Null(prev);

            // DBUpdateEntry merges: changing age and then adding note both keep name.
            Assert.True(second.DBUpdateEntry(Conn, new Record { { "age", 41 } }));
            Assert.True(second.DBUpdateEntry(Conn, new Record { { "note", "x" } }));
            Assert.True(second.Load(Conn));
            Assert.Equal(new object[] { "Bob", 41, "x" }, new[] { "name", "age", "note" }.Select(k => second.Data.get(k)));
        }

        [Fact]
        public void SecuredDocsAreAssignedToRNVisits()
        {
            var err = "";
            // dt_c3 gets two docs and dt_c4 gets one.
            foreach (var uid in new[] { "dt_c3", "dt_c3", "dt_c4" })
            {
                var doc = new SecuredDoc("dt_rn", uid);
                doc.Data.set("name", uid);
                Assert.True(SecuredDocRecord.Create(Conn, doc, ref err), err);
            }
            var ids = new SecuredDocRecord.List_t();
            Assert.True(SecuredDocRecord.Find(Conn, DateTime.Today, "dt_rn", "dt_c3", ids));
            uint a = ids.Min(r => r.Id), b = ids.Max(r => r.Id);
            var v1 = Db.Insert("insert into rn_visits(date) values('2031-03-05 10:00:00')");
            var v2 = Db.Insert("insert into rn_visits(date) values('2031-03-06 10:00:00')");

            Assert.True(SecuredDocRecord.AssignToRNVisit(Conn, a, v1, ref err), err);
            Assert.True(SecuredDocRecord.AssignToRNVisit(Conn, b, v1, ref err), err);
            // A doc can belong to several visits, but assigning the same pair again fails with an
            // error text.
            Assert.True(SecuredDocRecord.AssignToRNVisit(Conn, b, v2, ref err), err);
            // err is reset so the check below sees only this call's message.
            err = "";
            Assert.False(SecuredDocRecord.AssignToRNVisit(Conn, b, v2, ref err));
            Assert.NotEqual("", err);

            var byVisit = new Dictionary<uint, SecuredDocRecord.List_t>();
            // Visits in March 2031 map to the headers of their docs.
            Assert.True(SecuredDocRecord.LoadForRNVisitHeaders(Conn, new DateTime(2031, 3, 1), new DateTime(2031, 3, 31), byVisit));
            Assert.Equal(new[] { a, b }, byVisit[v1].Select(r => r.Id).OrderBy(i => i));
            Assert.Equal(new[] { b }, byVisit[v2].Select(r => r.Id));
            var headers = new SecuredDocRecord.List_t();
            Assert.True(SecuredDocRecord.LoadForRNVisitHeaders(Conn, v2, headers));
            Assert.Equal(b, headers.Single().Id);
            var full = new Dictionary<uint, SecuredDocRecord.List_t>();
            // Only v2 falls within 6-7 March, and full records carry data such as name.
            Assert.True(SecuredDocRecord.LoadForRN(Conn, new DateTime(2031, 3, 6), new DateTime(2031, 3, 7), full));
            Assert.Equal(new[] { v2 }, full.Keys);
            Assert.Equal("dt_c3", full[v2].Single().Data.getString("name"));

            // Free headers map client, then code, to docs with no visit; dt_c3 has none because
            // both of its docs are assigned.
            var free = new SecuredDocRecord.ClientDict_t();
            Assert.True(SecuredDocRecord.LoadRNVisitFreeHeaders(Conn, free));
            Assert.False(free.ContainsKey("dt_c3"));
            Assert.Single(free["dt_c4"]["dt_rn"]);

            // Once a leaves v1 it is free again, and the client argument limits the result to
            // dt_c3.
            Assert.True(SecuredDocRecord.UnAssignRNVisit(Conn, a, v1, ref err), err);
            free = new SecuredDocRecord.ClientDict_t();
            Assert.True(SecuredDocRecord.LoadRNVisitFreeHeaders(Conn, free, "dt_c3"));
            Assert.Equal(new[] { "dt_c3" }, free.Keys);
            Assert.Equal(a, free["dt_c3"]["dt_rn"].Single().Id);
        }

        [Fact]
        public void PackingRoundTripsEveryValueType()
        {
            // One value of each type in the list, including a nested packed list, each checked for
            // both type and value after a round trip.
            var when = new DateTime(2030, 1, 2, 3, 4, 5, 6);
            var values = new object[] { null, "text \u00e9", (sbyte)-5, (byte)250, (short)-300, (ushort)60000, -70000, 4000000000u,
                -5000000000L, ulong.MaxValue, true, false, 1.5f, 2.25, 3.75m, when, new DTime(when), new byte[] { 1, 2, 3 },
                CMN.Utils.PackTypeObjectList(new object[] { "in", 1 }) };
            var back = CMN.Utils.UnpackTypeObjectList(CMN.Utils.PackTypeObjectList(values));

            Assert.Equal(values.Length, back.Length);
            for (int i = 0; i < values.Length; i++)
            {
                Assert.Equal(values[i]?.GetType(), back[i]?.GetType());
                // A DTime is compared by its Value.
                Assert.Equal(values[i] is DTime ? when : values[i], back[i] is DTime ? ((DTime)back[i]).Value : back[i]);
            }
            // Index 18 holds the nested list, which is still packed bytes after unpacking.
            Assert.Equal(new object[] { "in", 1 }, CMN.Utils.UnpackTypeObjectList((byte[])back[18]));
            Assert.Null(CMN.Utils.UnpackTypeObjectList(null));
            // Packing an unsupported type throws, and so does unpacking bytes that are not a valid
            // packing.
            Assert.Throws<ArgumentException>(() => CMN.Utils.PackTypeObjectList(new object[] { new object() }));
            Assert.ThrowsAny<Exception>(() => CMN.Utils.UnpackTypeObjectList(new byte[] { 1, 0, 0, 0, 99 }));

            var rec = new Dictionary<string, object>();
            Assert.True(CMN.Utils.UnpackRecord(rec, CMN.Utils.PackRecord(new Record { { "a", 1 }, { "b", null } })));
            Assert.Equal(new Dictionary<string, object> { { "a", 1 }, { "b", null } }, rec);
            // A malformed buffer makes UnpackRecord return false instead of throwing.
            Assert.False(CMN.Utils.UnpackRecord(rec, new byte[] { 7 }));
        }

        [Fact]
        public void RecordConvertsValues()
        {
            // asBool: "1", "yes" and nonzero numbers are true; "0", null and 0.0 are false.
            Assert.Equal(new[] { true, true, true, false, false, false },
                new object[] { "1", "yes", 2, "0", null, 0.0 }.Select(Record.asBool));
            // asInt gives 0 for non-numeric text and for null, and converts unsigned values.
            Assert.Equal(new[] { 42, 0, 0, 7 }, new object[] { "42", "x", null, 7u }.Select(Record.asInt));
            Assert.Equal(new DateTime(2030, 1, 2), Record.asDate("2030-01-02").Value);
            Assert.Equal(new DateTime(2030, 1, 2), Record.asDate(new DateTime(2030, 1, 2)).Value);
            Assert.Null(Record.asDate(5));
            var r = new Record { { "n", null } };
            // A null value and a missing key both read as empty strings.
            Assert.Equal("", r.getString("n") + r.getString("missing"));
        }

        /// <summary>
        /// Check lists are strings of '0' and '1' by position; setting index 2 on "1" pads with '0'
        /// to give "101", and an index past the end reads as false.
        /// </summary>
        [Theory]
        [InlineData("1", 2, true, "101")]
        [InlineData("111", 1, false, "101")]
        [InlineData("", 0, true, "1")]
        public void CheckListValuesAreSetByPlace(string value, int index, bool check, string expected)
        {
            var s = Record.addCheckListValue(value, index, check);
            Assert.Equal(expected, s);
            Assert.Equal(check, Record.asCheckListValue(s, index));
            Assert.False(Record.asCheckListValue(s, 9));
        }

        [Fact]
        public void FormatGivesSqlLiterals()
        {
            var when = new DateTime(2030, 1, 2, 3, 4, 5);
            // Quotes and backslashes are doubled, dates print as yyyy-MM-dd HH:mm:ss, and bools
            // become 1 and 0.
            var cases = new Dictionary<object, string>
            {
                { "O'Brien\\x", "'O''Brien\\\\x'" }, { when, "'2030-01-02 03:04:05'" }, { new DTime(when), "'2030-01-02 03:04:05'" },
                { true, "1" }, { false, "0" }, { 1.5, "1.5" }, { 42u, "42" }, { -3L, "-3" }, { 2.5m, "2.5" },
            };
            foreach (var c in cases) Assert.Equal(c.Value, DB.Format.Value(c.Key));
            Assert.Equal("NULL", DB.Format.Value(null));
            // Sending the literal through MySQL reads back the original string, which shows the
            // escaping holds.
            Assert.Equal("O'Brien\\x", Db.Scalar("select " + DB.Format.Value("O'Brien\\x")));
        }

        [Fact]
        public void CommandsReportRowsAndErrors()
        {
            var err = "";
            // An update that touches no row makes ExecuteOnRow false, and a failed delete gives -1
            // with the server's message in err.
            Assert.False(DB.ExecuteOnRow(DB.Command("update regdocs set entry_status=1 where id=0", Conn), ref err));
            Assert.Equal(-1, DB.DeleteRows(DB.Command("delete from no_such_table", Conn), ref err));
            Assert.Contains("no_such_table", err);
            // Loading from a missing table returns false.
            Assert.False(DBRecord.Item.LoadList(DB.Select("select * from no_such_table", Conn), new DBRecord.Item.List_t()));

            var rows = new DBRecord.Item.List_t();
            // Parameters carry a DTime and a null, and the row reads them back as the date and as
            // null.
            Assert.True(DBRecord.Item.LoadList(DB.Command("select @d as d, @n as n", Conn, null, "d", new DTime(Day(0)), "n", null), rows));
            Assert.Equal(Day(0), rows.Single().getDate("d").Value);
            Assert.Null(rows.Single().get("n"));
        }
    }
}
