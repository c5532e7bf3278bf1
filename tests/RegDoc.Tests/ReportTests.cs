/*
 * Integration tests for the report features, run against a local database reached through
 * Adapt.Open and a cloud MySQL database from the "cloud" connection string. Reset clears the rows
 * of clients 300-399 and of codes starting with rp_, then rebuilds the cloud definitions.
 * LocalType, LocalDoc and CloudForm add the rows each test needs on top of that. ClickReport opens
 * Searcher.MenuReport, clicks the checker's item from a background thread and catches the print
 * preview with a UI timer. The tests change static Searcher settings and Dispose puts some of them
 * back after each test.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CMN;
using MySqlConnector;
using TELBELIA.DomainModel;
using TELBELIA.DomainModel.Cloud.Common;
using TELBELIA.DomainModel.Common;
using TELBELIA.Persistence.Facade.Cloud.Common;
using Xunit;
using Report = Common.Report.Tool3;

namespace RegDoc.Tests
{
    // Search reports, cloud procedures, export, remote statuses: clients 300-399, codes rp_*.
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// Fixed receive date for the documents. TestChecker flags a document received before Old
        /// plus 20 days (2024-01-30), so a document of this day is listed and one of 2024-03-05 is
        /// not.
        /// </summary>
        private static readonly DateTime Old = new DateTime(2024, 1, 10);

        /// <summary>
        /// xUnit calls Dispose after each test on its own instance, so the switches set by one test
        /// are cleared before the next. Only these three settings are reset here.
        /// </summary>
        public void Dispose()
        {
            Searcher.UseRemoteIncomingPackages = Searcher.ShowSource = false;
            Searcher.Checker.ClientCaseManager = null;
        }

        /// <summary>
        /// Checker whose title "RP late forms" names the menu item and heads the report. Load and
        /// Check drive the local path, and DateField, Days and DayType drive the remote path.
        /// </summary>
        private class TestChecker : Searcher.Checker
        {
            public TestChecker() : base("RP late forms", "rp_form") { }

            public override bool Load(IDbConnection conn, DBItem<Document>.List_t result)
            {
                var all = new Document.ClientDict_t();
                // The loaded documents arrive nested by client and then in lists. The next line
                // flattens both levels into the single result list.
                bool ok = Document.LoadDocuments(conn, all, new[] { Code });
                result.AddRange(all.Values.SelectMany(d => d.Values).SelectMany(l => l));
                return ok;
            }

            public override bool Check(Document doc, ref string description)
            {
                description = "late " + doc.ClientId;
                // Returns true for a document received before 2024-01-30. For client 301 the
                // description is "late 301", which the Result column shows.
                return doc.Received < Old.AddDays(20);
            }

            /// <summary>
            /// The remote path reads the rp_date field and counts 30 days from it. A field dated 40
            /// days ago therefore expired 10 days ago.
            /// </summary>
            public override string DateField => "rp_date";
            public override int Days => 30;
            public override ExpiredFormFieldType DayType => ExpiredFormFieldType.Expired;
        }

        /// <summary>
        /// Opens a new connection on each call and the caller owns it. The remote test also hands
        /// this method to the checker as its connection factory.
        /// </summary>
        private static MySqlConnection Cloud()
        {
            var c = new MySqlConnection(ConfigurationManager.ConnectionStrings["cloud"].ConnectionString);
            c.Open();
            return c;
        }

        private static uint Exec(IDbConnection conn, string text, params object[] values)
        {
            var cmd = (MySqlCommand)conn.CreateCommand();
            cmd.CommandText = text;
            for (int i = 0; i < values.Length; i++) sql.database.AddParam(cmd, "p" + i, values[i]);
            cmd.ExecuteNonQuery();
            return (uint)cmd.LastInsertedId;
        }

        // Clears this file's rows; makes the user and the cloud definitions: an incoming and an
        // outgoing package, each with form rp_form and its fields rp_date, rp_s, rp_b.
        private static (uint inc, uint outg) Reset(MySqlConnection cloud)
        {
            // The C# literal rp\\_% reaches SQL as rp\_%, so the underscore matches literally and
            // only codes starting with "rp_" are deleted. "client div 100=3" selects ids 300 to
            // 399.
            Exec(Adapt.Open, "delete from regdocs where client div 100=3; delete from regdoc_types where code like 'rp\\_%';" +
                "delete from clients where id div 100=3; delete from activities where client div 100=3; delete from users where name='rp_user'");
            // The new user's insert id becomes User.Current.
            User.Current = User.GetUser(Exec(Adapt.Open, "insert into users(name) values('rp_user')"));
            // The field rows are found through their forms' client ids, so they have to be deleted
            // before the forms.
            Exec(cloud, "delete from dataformfield where dataformid in (select dataformid from dataform where clientid div 100=3);" +
                "delete from dataform where clientid div 100=3; delete from dataformfielddefinition where code like 'rp\\_%';" +
                "delete from dataformdefinition where code like 'rp\\_%'; delete from commonclient where medicaid like 'rp\\_%'");
            // Index 0 becomes the incoming package and index 1 the outgoing one. Each package gets
            // its own rp_form child, so two rp_form definitions exist and differ only by parent.
            var ids = new uint[2];
            for (int i = 0; i < 2; i++)
            {
                ids[i] = Exec(cloud, "insert into dataformdefinition(code,title,groupcode) values(@p0,@p1,@p2)",
                    "rp_pkg" + i, "RP Package " + i, i == 0 ? "Incoming Package" : "Outgoing Package");
                // @f keeps the child form's id from last_insert_id() so all three field
                // definitions attach to it. The doubled quote stores the title "RP's Form".
                Exec(cloud, "insert into dataformdefinition(code,title,parentdefinitionid) values('rp_form','RP''s Form',@p0); set @f=last_insert_id();" +
                    "insert into dataformfielddefinition(dataformdefinitionid,code) values(@f,'rp_date'),(@f,'rp_s'),(@f,'rp_b')", ids[i]);
            }
            return (ids[0], ids[1]);
        }

        // A package of the definition for the remote client, holding an rp_form dated 40 days ago.
        private static void CloudForm(MySqlConnection cloud, uint packageDef, int client)
        {
            // The first last_insert_id() is the package's id, which becomes the parent of the
            // child form. The one in the third statement is the child form's id, so the rp_date,
            // rp_s and rp_b fields each get the date from 40 days ago. Both forms are received on
            // Old.
            Exec(cloud, "insert into dataform(dataformdefinitionid,clientid,receivedate) values(@p0,@p1,@p2);" +
                "insert into dataform(dataformdefinitionid,parentdataformid,clientid,receivedate) select dataformdefinitionid,last_insert_id(),@p1,@p2 " +
                "from dataformdefinition where code='rp_form' and parentdefinitionid=@p0;" +
                "insert into dataformfield(dataformid,dataformfielddefinitionid,datevalue) select f.dataformid,d.dataformfielddefinitionid,@p3 " +
                "from dataform f inner join dataformfielddefinition d on d.dataformdefinitionid=f.dataformdefinitionid where f.dataformid=last_insert_id()",
                packageDef, client, Old, DateTime.Today.AddDays(-40));
        }

        /// <summary>
        /// Top-level types (no parent) get subgroup 1 and child types get 0. The new type's id is
        /// returned.
        /// </summary>
        private static uint LocalType(string code, string title, uint? parent, string fields = null) => Exec(Adapt.Open,
            "insert into regdoc_types(code,title,parent,fields,subgroup) values(@p0,@p1,@p2,@p3,@p4)", code, title, parent, fields, parent == null ? 1 : 0);

        /// <summary>
        /// Creates the document for client 301 and fails the test with the error text when DBCreate
        /// returns false.
        /// </summary>
        private static Document LocalDoc(DateTime received, uint type, Document parent = null)
        {
            string err = "";
            var doc = new Document(received, 301, type, parent);
            Assert.True(doc.DBCreate(Adapt.Open, null, ref err), err);
            return doc;
        }

        // Offers the checker in MenuReport, clicks its item (the menu blocks while open, so
        // through its tracker) and returns the report the preview shows, closing it, after
        // pressing its Print button when print is set.
        private static Report.Document ClickReport(Searcher.Checker checker, LocalClientService service, bool print = false)
        {
            var bf = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            Report.Document shown = null;
            using (var form = new Form())
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // Runs on the UI thread every 100 ms. It keeps firing while the menu and then the
                // modal preview pump messages, so it can read the report, print when asked and
                // close the dialog to let MenuReport return.
                timer.Tick += (s, e) => Application.OpenForms.OfType<PrintPreviewDialog>().ToList().ForEach(dlg =>
                {
                    shown = (dlg.Document as Report.Document.PrintJob)?.Report;
                    if (print) EditorTests.PrintButton(dlg);
                    dlg.Close();
                });
                timer.Start();
                form.Show();
                // Polls about every 20 ms for up to 250 tries, roughly 5 seconds, until the form's
                // active tracker shows an open menu. If no menu appears, the thread just ends and
                // shown stays null.
                var clicker = new Thread(() =>
                {
                    for (int i = 0; i < 250; i++, Thread.Sleep(20))
                    {
                        var t = typeof(Control).GetProperty("ActiveTracker", bf).GetValue(form);
                        var menu = t?.GetType().GetField("TopMenu", bf).GetValue(t) as Menu;
                        if (menu == null) continue;
                        var item = menu.MenuItems.Cast<MenuItem>().First(m => m.Text == checker.Title);
                        // The tracker belongs to the UI thread, so the click is queued with
                        // BeginInvoke, and the open menu's message loop runs it.
                        form.BeginInvoke(new Action(() => t.GetType().GetMethod("ExecFocusedItem", bf).Invoke(t, new object[] { menu, item })));
                        return;
                    }
                });
                clicker.Start();
                // Blocks until the menu closes. Only after that is the clicker joined.
                Searcher.MenuReport(new[] { checker }, form, new System.Drawing.Point(5, 5), service);
                clicker.Join();
            }
            // MenuReport must hand the given service to the checker.
            Assert.Same(service, checker.Service);
            return shown;
        }

        // The height of the page's table drawn at 100 dpi, in hundredths of an inch.
        private static float Height(Report.Page page)
        {
            // The bitmap only supplies a Graphics context. At 100 dpi one unit is a hundredth of
            // an inch, and 969 by 627 is landscape A4 (11.69 by 8.27 inches) less one inch on each
            // side.
            using (var bmp = new System.Drawing.Bitmap(10, 10))
            {
                bmp.SetResolution(100, 100);
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                    return page.Table.Draw(g, new System.Drawing.RectangleF(0, 0, 969, 627));
            }
        }

        /// <summary>
        /// Row 0 holds the title, row 1 the header and the rest the data rows.
        /// </summary>
        private static string[][] Rows(Report.Page page) => page.Table.Rows.Select(r => r.Cells.Select(c => c.Text).ToArray()).ToArray();

        [Fact]
        public void MenuReport_Local_PreviewsCheckedDocuments()
        {
            // The cloud connection is opened here only so Reset can clear both databases.
            using (var cloud = Cloud()) Reset(cloud);
            uint pkg = LocalType("rp_pkg", "RP Package", null);
            uint form = LocalType("rp_form", "RP's Form", pkg);
            DocType.Load(Adapt.Open);
            foreach (var day in new[] { Old, new DateTime(2024, 3, 5) })
                LocalDoc(day, form, LocalDoc(day, pkg));

            // False keeps the checker on its local Load and Check path.
            Searcher.UseRemoteIncomingPackages = false;
            // The PDF count is taken before printing so NewPdf can find the file the Print button
            // writes.
            int pdfs = EditorTests.Pdfs();
            var report = ClickReport(new TestChecker(), new LocalClientService(Adapt.Open), true);

            var rows = Rows(Assert.Single(report.Pages));
            // The title row is one cell: today's date as MM/dd/yyyy, a colon and the checker's
            // title.
            Assert.Equal(DTime.ToMMddyyyy(DTime.Today, "/") + ": RP late forms", rows[0].Single());
            Assert.Equal(new[] { "Client", "Document", "Package", "Received", "Result" }, rows[1]);
            Assert.Equal(new[] { "client 301", "RP's Form", "RP Package", "01/10/2024", "late 301" }, rows.Skip(2).Single());
            // Printed from the preview, the rows keep their text.
            Assert.Contains("late 301", EditorTests.NewPdf(pdfs));
        }

        [Fact]
        public void MenuReport_Remote_PreviewsNamedExpiredFields()
        {
            using (var cloud = Cloud())
            {
                var defs = Reset(cloud);
                // 311 stopped before today, so its form is not asked for; 312 started after its form expired.
                Exec(Adapt.Open, "insert into clients(id,fullname,medicaid,remoteid) values(310,'RP Client 310','rp_M310',360),(311,'RP Client 311','rp_M311',361)," +
                    "(312,'RP Client 312','rp_M312',362); insert into activities(client,start,end) values(310,'2023-01-01',null),(311,'2023-01-01',@p0),(312,'2024-06-01',null)",
                    DateTime.Today.AddDays(-5));
                Exec(cloud, "insert into commonclient(medicaid,providername) values('rp_M310','RP Provider')");
                foreach (var client in new[] { 360, 361, 362 }) CloudForm(cloud, defs.inc, client);
            }

            // ShowSource adds the Source column, and the delegate fills the Case manager column
            // from the local client id.
            Searcher.UseRemoteIncomingPackages = true;
            Searcher.ShowSource = true;
            Searcher.Checker.GetCloudConnection = Cloud;
            Searcher.Checker.ClientCaseManager = id => "manager " + id;

            var rows = Rows(Assert.Single(ClickReport(new TestChecker(), new LocalClientService(Adapt.Open)).Pages));
            Assert.Equal(new[] { "Client", "Document", "Source", "Result", "Case manager" }, rows[1]);
            // The rp_date field was set 40 days ago and Days is 30, so the expiry shown is 10 days
            // ago.
            string expired = "Expired " + DateTime.Today.AddDays(-10).ToString("MM/dd/yyyy");
            Assert.Equal(new[] { "RP Client 310", "RP's Form", "RP Provider", expired, "manager 310" }, rows.Skip(2).Single());
        }

        // A form dated 40 days ago is expired when date + days is before today, due otherwise;
        // outgoing packages and clients not asked for are left out.
        [Theory]
        [InlineData(30, ExpiredFormFieldType.Expired, true)]
        [InlineData(30, ExpiredFormFieldType.Due, false)]
        [InlineData(40, ExpiredFormFieldType.Expired, false)]
        [InlineData(40, ExpiredFormFieldType.Due, true)]
        [InlineData(50, ExpiredFormFieldType.Due, true)]
        public void Procedures_SplitExpiredAndDue(int days, ExpiredFormFieldType type, bool listed)
        {
            using (var cloud = Cloud())
            {
                var defs = Reset(cloud);
                CloudForm(cloud, defs.inc, 362);
                CloudForm(cloud, defs.outg, 362);
                CloudForm(cloud, defs.inc, 363);

                // Asks for 362 and 364 only. 363 is left out even though it has a form, and 364
                // has none.
                var list = Searcher.Checker.Load(cloud, new List<int> { 362, 364 }, "rp_form", "rp_date", days, type);

                // With 30 days, 40 days ago plus 30 is before today, so the form is expired. With
                // 40 it lands on today and with 50 ten days ahead, so both are due.
                Assert.Equal(listed ? 1 : 0, list.Count);
                foreach (var r in list)
                    Assert.Equal(new object[] { 362, Old, "RP's Form", "RP Package 0", type, "rp_form" },
                        new object[] { r.ClientId, r.ReceiveDate, r.FormTitle, r.PackageTitle, r.Type, r.FormCode });
            }
        }

        [Theory]
        [InlineData(30, false, "rp_form", 1, "Package")]
        [InlineData(31, false, "rp_form", 2, "Package")]
        [InlineData(61, true, "rp_form", 3, "Source")]
        [InlineData(31, true, "app_f", 2, "Package")]
        public void ExpiredFieldReport_PagesOf30RowsOldestFirst(int count, bool showSource, string code, int pages, string third)
        {
            // Items come newest first, c31 down to c1 for a count of 31, so the page check below
            // proves the report sorts them by ReceiveDate.
            var list = Enumerable.Range(0, count).Select(i => new ExpiredFormField
            {
                ReceiveDate = Old.AddDays(count - i), ClientName = "c" + (count - i), PackageTitle = "pkg", SourceName = "src", FormCode = code,
            }).ToList();
            Searcher.ShowSource = showSource;
            var report = new Searcher.ExpiredFieldReport(list, "RP");
            report.Create();

            // 30 rows fit on a page: 30 items give 1 page, 31 give 2 and 61 give 3.
            Assert.Equal(pages, report.Pages.Count);
            var data = new List<string>();
            foreach (var page in report.Pages)
            {
                var rows = Rows(page);
                // The title row is a single cell spanning the five columns.
                Assert.Equal(5, page.Table.Rows[0].Cells.Single().Span);
                // The third column is Source only when ShowSource is on and the form code is not
                // app_f. Otherwise it is Package.
                Assert.Equal(third, rows[1][2]);
                Assert.InRange(rows.Length - 2, 1, 30);
                // Title, header and rows fit a landscape A4 page inside one-inch margins.
                Assert.InRange(Height(page), 1, 627);
                Assert.All(rows.Skip(2), r => Assert.Equal(third == "Source" ? "src" : "pkg", r[2]));
                data.AddRange(rows.Skip(2).Select(r => r[0]));
            }
            Assert.Equal(Enumerable.Range(1, count).Select(i => "c" + i), data);
        }

        [Fact]
        public void ExportClientFields_ScriptReplacesPackage()
        {
            using (var cloud = Cloud())
            {
                Reset(cloud);
                uint pkg = LocalType("rp_pkg", "RP Package 0", null);
                uint form = LocalType("rp_form", "RP's Form", pkg,
                    "<field name='rp_date' type='date'>D</field><field name='rp_s' type='string'>S</field><field name='rp_b' type='bool'>B</field>");
                DocType.Load(Adapt.Open);
                var package = LocalDoc(new DateTime(2024, 4, 2), pkg);
                var doc = LocalDoc(new DateTime(2024, 4, 2), form, package);
                // Sets a date, a string with an apostrophe and a bool, so the script must quote
                // each kind correctly.
                Assert.True(doc.DBUpdateFields(Adapt.Open, new Dictionary<string, object> { { "rp_date", new DTime(Old) }, { "rp_s", "it's" }, { "rp_b", true } }));
                // Another package of the same day keeps its own key.
                LocalDoc(new DateTime(2024, 4, 2), pkg);

                // Local client 301 is exported as remote client 370. One script is expected for
                // each of the two packages.
                var scripts = Export.ExportClientFields(301, 370, DocType.All, DocType.SubGroup.Incoming);

                Assert.Equal(2, scripts.Count);
                // The scripts run twice. The count on the last line shows the second run replaces
                // each package instead of adding one.
                for (int run = 0; run < 2; run++) scripts.ForEach(s => Exec(cloud, s));
                var cmd = cloud.CreateCommand();
                cmd.CommandText = "select group_concat(concat_ws(' ', p.uniqueId, p.status, f.clientid, v.datevalue, v.stringvalue, v.booleanvalue) " +
                    "order by v.dataformfieldid) from dataform p inner join dataform f on f.parentdataformid=p.dataformid " +
                    "inner join dataformfield v on v.dataformid=f.dataformid where p.clientid=370";
                // The unique id joins the client, the package's day and the local package id.
                // concat_ws skips the null value columns, so each field shows only its own value:
                // the date, then it's, then 1 for true.
                var id = "regdoc-370-2024-04-02-" + package.Id + " 4 370 ";
                Assert.Equal(id + "2024-01-10," + id + "it's," + id + "1", cmd.ExecuteScalar());
                cmd.CommandText = "select count(*) from dataform where clientid=370 and parentdataformid is null";
                Assert.Equal(2L, Convert.ToInt64(cmd.ExecuteScalar()));
            }
        }

        [Fact]
        public void LoadRemoteStatuses_EarliestIncompleteAndComplete()
        {
            using (var cloud = Cloud())
            {
                var defs = Reset(cloud);
                // Client 380 has incomplete forms (status 1) on 05-03 and 05-01 and a complete one
                // (status 4) on 05-02. Client 381's form dated 2024-01-01 belongs to the outgoing
                // package.
                Exec(cloud, "insert into dataform(dataformdefinitionid,clientid,receivedate,status) values(@p0,380,'2024-05-03',1),(@p0,380,'2024-05-01',1)," +
                    "(@p0,380,'2024-05-02',4),(@p0,381,'2024-06-01',1),(@p1,381,'2024-01-01',1)", defs.inc, defs.outg);

                var res = Document.LoadRemoteStatuses(cloud, new List<int> { 380, 381 });

                // Each pair holds the earliest incomplete date and the complete date: 05-01 is
                // picked over 05-03.
                Assert.Equal(new DateTime?[] { new DateTime(2024, 5, 1), new DateTime(2024, 5, 2) }, res[380]);
                // The outgoing form is ignored although it is older, and a client with no complete
                // form gets null.
                Assert.Equal(new DateTime?[] { new DateTime(2024, 6, 1), null }, res[381]);
            }
        }

        [Fact]
        public void Loader_MapsColumnsByNameWithConversions()
        {
            var cmd = Adapt.Open.CreateCommand();
            // Checks that CLIENTID maps despite its case, that the unknown column is skipped and
            // that a null remoteid stays null.
            cmd.CommandText = "select 5 as CLIENTID, 'A' as fullname, null as remoteid, 'x' as unknown union all select 6, 'B', 42, 'y'";
            var clients = DBMapper.Service.Loader.LoadList<Client>(cmd);
            Assert.Equal(new object[] { 5, "A", null, 6, "B", 42 }, clients.SelectMany(c => new object[] { c.ClientId, c.FullName, c.RemoteId }));

            // The text 'due' and the number 0 both map to the enum, a date string converts to
            // DateTime, and a null date leaves the default.
            cmd.CommandText = "select 'due' as type, '2024-03-01' as receivedate, null as formtitle union all select 0, null, 'F'";
            var fields = DBMapper.Service.Loader.LoadList<ExpiredFormField>(cmd);
            Assert.Equal(new object[] { ExpiredFormFieldType.Due, new DateTime(2024, 3, 1), null, ExpiredFormFieldType.Expired, default(DateTime), "F" },
                fields.SelectMany(f => new object[] { f.Type, f.ReceiveDate, f.FormTitle }));
        }
    }
}
