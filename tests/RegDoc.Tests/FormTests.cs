/*
 * Exercises the form-definition storage end to end against real files: field lists in XML, page
 * box files with their images, per-page mappings, the download of the form folders over FTP, and
 * encrypted client documents whose metadata lives in the file name. The helpers build throwaway
 * folders under the storage root or the temp folder, so each test first wipes and recreates its
 * own code folder before writing fixtures into it. Tests run against shared disk state, so the
 * fixed names such as "fm_doc" or "fm_docs" keep them from reading each other's files.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using TELBELIA.Persistence.Facade.Cloud;
using Utils.UI;
using Xunit;

namespace RegDoc.Tests
{
    public class FormTests
    {
        /// <summary>
        /// One field of every type, with entity-escaped apostrophes, ampersands and angle brackets
        /// in titles, names and attributes, so a round trip proves that escaping survives both
        /// reading and writing; the record nests two fields and the table one column.
        /// </summary>
        const string AllTypes = "<fields><field name='s' type='string' required='yes'>O&apos;Neil &amp; &lt;Co&gt;</field>"
            + "<field name='d' type='date'>Date</field><field name='b' type='bool'>Ok</field>"
            + "<field name='cl' type='checklist'>A, B</field>"
            + "<field name='co' type='combo' more='items' items='M:Male;F:Female &amp; &apos;x&apos;'>Sex</field>"
            + "<field name='m' type='string' multi='yes' splitter=';' length='3'>Phones</field>"
            + "<field name='r' type='record' title='Rec &lt;1&gt;'><fields><field name='r&apos;1' type='string'>R1</field>"
            + "<field name='r2' type='date'>R2</field></fields></field>"
            + "<field name='t' type='table' length='2' title='Tab'><fields>"
            + "<field name='c1' type='string'>C1</field></fields></field></fields>";

        /// <summary>
        /// Joins with a bare comma so expected key orders can be written as one literal, e.g.
        /// "name,dob".
        /// </summary>
        static string J(IEnumerable<string> items) { return string.Join(",", items); }

        /// <summary>
        /// The compiler fills in this source file's path, so the fixture folder is found relative
        /// to the test sources rather than the build output.
        /// </summary>
        static string Data([CallerFilePath] string here = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "data", "ftp", "regdocs"));
        }

        /// <summary>
        /// Deletes the code folder recursively and recreates it empty, returning its full path, so
        /// leftovers from an earlier run can't change what Load sees.
        /// </summary>
        static string Fresh(string code)
        {
            var dir = XMLStorage.CodePath(code);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            return Directory.CreateDirectory(dir).FullName;
        }

        /// <summary>
        /// Writes page N's box file as "&lt;page&gt;boxes&lt;/page&gt;" and, unless ext is null,
        /// copies the intake fixture's page1.png bytes in as that page's image under the given
        /// extension.
        /// </summary>
        static void Page(string code, int n, string boxes, string ext = "png")
        {
            var dir = XMLStorage.CodePath(code) + "\\page" + n;
            File.WriteAllText(dir + ".frm", "<page>" + boxes + "</page>");
            if (ext != null) File.WriteAllBytes(dir + "." + ext, File.ReadAllBytes(Path.Combine(Data(), "intake", "page1.png")));
        }

        /// <summary>
        /// Only deletes the temp folder and returns its path without creating it, so the save calls
        /// in the tests run against a folder that does not exist yet.
        /// </summary>
        static string Docs()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fm_docs");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            return dir;
        }

        /// <summary>
        /// The constructor takes the code before the client; 2 becomes the version part of the
        /// saved file name, and "v" and "n" give a string and an int to check after reloading.
        /// </summary>
        static SecuredDoc Doc(string client, string code, string value)
        {
            var doc = new SecuredDoc(code, client, 2);
            doc.Data.set("v", value);
            doc.Data.set("n", 5);
            return doc;
        }

        [Fact]
        public void DocTypeFieldFileIsCreatedExtendedSavedAndLoaded()
        {
            var dir = Fresh("fm_doc");
            // Adding a field before the file exists must fail, and a second CreateNew must report
            // false.
            Assert.False(DocTypeField.AddField("fm_doc", new DocTypeField("a", "A")));
            Assert.True(DocTypeField.CreateNew("fm_doc"));
            Assert.False(DocTypeField.CreateNew("fm_doc"));
            Assert.True(DocTypeField.AddField("fm_doc", new DocTypeField("name", "Name")));
            var fields = DocTypeField.Load("fm_doc");
            Assert.Equal("Name", fields["name"].Title);

            // Captures the file before Save so the test can check that the old contents are kept
            // in exactly one doc*.tmp file in the code folder.
            var before = File.ReadAllText(DocTypeField.XMLPath("fm_doc"));
            fields["dob"] = new DocTypeField("dob", "Born", "date", true);
            DocTypeField.Save("fm_doc", fields);
            Assert.Equal("name,dob", J(DocTypeField.Load("fm_doc").Keys));
            Assert.Equal(before, File.ReadAllText(Directory.GetFiles(dir, "doc*.tmp").Single()));

            // With no argument Load returns every code's field set; this one must hold the two
            // fields saved above.
            Assert.Equal(2, DocTypeField.Load()["fm_doc"].Count);

            // No closing tag: left as it is.
            File.WriteAllText(DocTypeField.XMLPath("fm_doc"), "<fields>");
            Assert.False(DocTypeField.AddField("fm_doc", new DocTypeField("a", "A")));
            Assert.Equal("<fields>", File.ReadAllText(DocTypeField.XMLPath("fm_doc")));
        }

        [Fact]
        public void FieldXmlRoundTripsEveryType()
        {
            // Parses, writes with FullXML and reparses, then compares the two writes, so the
            // serialized form must be a fixed point after one pass.
            var first = new DocTypeField.Dict_t();
            Assert.True(DocTypeField.Parse(first, AllTypes));
            var f = new DocTypeField.Dict_t();
            Assert.True(DocTypeField.Parse(f, DocTypeField.FullXML(first)));
            Assert.Equal(DocTypeField.FullXML(first), DocTypeField.FullXML(f));

            Assert.Equal("s,d,b,cl,co,m,r,t", J(f.Keys));
            Assert.Equal("string,date,bool,checklist,combo", J(f.Values.Take(5).Select(x => x.Type)));
            Assert.True(f["s"].Required && !f["d"].Required);
            Assert.Equal("O'Neil & <Co>", f["s"].Title);
            Assert.Equal("M:Male;F:Female & 'x'", f["co"].More["items"]);
            Assert.True(f["m"].Multi);
            Assert.Equal(3, f["m"].Len);
            // The field's splitter is ';', so "1;2" splits into two values.
            Assert.Equal(2, f["m"].Split("1;2").Length);
            Assert.Equal("Rec <1>", f["r"].Title);
            Assert.Equal("r'1:R1,r2:R2", J(f["r"].Subset.Select(x => x.Name + ":" + x.Title)));
            Assert.Equal(2, f["t"].Len);
            Assert.Equal("c1", f["t"].Subset.Single().Name);

            // A table of no length keeps its title, and its cells don't become fields.
            f["t"].Len = 0;
            // Contrast with the theory case below: a table written with Len 0 must not spread "c1"
            // into the top level, which the unchanged key list confirms.
            var g = new DocTypeField.Dict_t();
            Assert.True(DocTypeField.Parse(g, DocTypeField.FullXML(f)));
            Assert.Equal("s,d,b,cl,co,m,r,t", J(g.Keys));
            Assert.Equal("Tab", g["t"].Title);
        }

        [Theory]
        // A bad length rejects that field; broken XML fails but keeps what was read.
        [InlineData("<fields><field name='a' length='x'>A</field><field name='b'>B</field></fields>", true, "b")]
        [InlineData("<fields><field name='a'>A</field><field name='b'", false, "a")]
        // A table without a length reads its nested fields as top-level ones.
        [InlineData("<fields><field name='t' type='table'><fields><field name='c'>C</field></fields></field></fields>", true, "t,c")]
        // A record inside a record ends at its own closing tag.
        [InlineData("<fields><field name='r' type='record'><fields><field name='n' type='record'><fields><field name='x'>X</field>"
            + "</fields></field><field name='y'>Y</field></fields></field></fields>", true, "r")]
        public void FieldXmlThatFailsToParse(string xml, bool ok, string keys)
        {
            // The returned flag and the keys are checked together, because parsing can fail and
            // still leave the fields read before the error in the dictionary.
            var f = new DocTypeField.Dict_t();
            Assert.Equal(ok, DocTypeField.Parse(f, xml));
            Assert.Equal(keys, J(f.Keys));
        }

        [Fact]
        public void MissingFormsFolderIsDownloadedFromTheCloud()
        {
            // Removes the local regdocs folder beside the executable so that asking for
            // XMLStorage.Path has to fetch it again.
            var path = Path.GetDirectoryName(Application.ExecutablePath) + "\\regdocs";
            if (Directory.Exists(path)) Directory.Delete(path, true);

            Assert.Equal(path, XMLStorage.Path);
            Assert.Equal("intake,intake2", J(XMLStorage.Codes.OrderBy(c => c)));
            foreach (var file in Directory.GetFiles(Data(), "*", SearchOption.AllDirectories))
            {
                var name = file.Substring(Data().Length + 1);
                // Maps a fixture such as "intake\page1.png" to the same file name in the local
                // folder of the code, whose name is upper-cased first, and requires identical
                // bytes.
                var local = XMLStorage.CodePath(Path.GetDirectoryName(name).ToUpper()) + "\\" + Path.GetFileName(name);
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(local));
            }
        }

        [Fact]
        public void CopyFolderShowsEachFileAndLeavesNothingOnFailure()
        {
            // Clears both the target and the target with "x" appended, the folder for the failing
            // copy, so the final existence check can't see a stale folder.
            var local = Path.Combine(Path.GetTempPath(), "fm_ftp");
            foreach (var d in new[] { local, local + "x" })
                if (Directory.Exists(d)) Directory.Delete(d, true);
            var shown = new List<string>();
            var ftp = new CloudFTPService();
            using (var p = new ProgressForm())
            {
                // Records every text the progress label shows; the form has exactly one label, and
                // one text is expected per copied file.
                p.Controls.OfType<Label>().Single().TextChanged += (s, e) => shown.Add(((Label)s).Text);
                p.Show();
                Assert.True(ftp.Open());
                Assert.True(ftp.CopyFolder("/regdocs/intake2", local, p));
                // Copying a remote folder that doesn't exist must fail and must not leave a
                // partial local folder behind.
                Assert.False(ftp.CopyFolder("/regdocs/none", local + "x", p));
                ftp.Close();
            }
            Assert.Equal(7, Directory.GetFiles(local).Length);
            Assert.Equal(7, shown.Count);
            Assert.Contains("/regdocs/intake2/page2.png", shown);
            Assert.False(Directory.Exists(local + "x"));
        }

        [Fact]
        public void PagesLoadWithImagesAndSaveBack()
        {
            // The intake2 fixture has two pages; the second has a 200×260 image and a "sign" box
            // at 20,200 sized 100×30.
            var pages = PageForm.Load("intake2");
            Assert.Equal(2, pages.Length);
            Assert.Equal(new Size(200, 260), pages[1].IMG.Size);
            Assert.Equal(new Rectangle(20, 200, 100, 30), pages[1]["sign"]);
            Assert.Equal("name,phone1,phone2", J(pages[0].Sorted));

            Fresh("fm_page");
            // Uses a jpg image so that an extension other than png is accepted.
            Page("fm_page", 1, "<pos name='a'>1,2,3,4</pos>", "jpg");
            var page = PageForm.Load("fm_page").Single();
            // A box name with a quote, ampersand and angle brackets must survive Save and reload;
            // the boxes are compared as sorted name-rectangle pairs.
            page["b'&<c>"] = new Rectangle(5, 60, 7, 8);
            Assert.True(page.Save());
            Assert.Equal(page.OrderBy(x => x.Key), PageForm.Load("fm_page").Single().OrderBy(x => x.Key));
        }

        [Fact]
        public void ReadingOrderAndNeighbours()
        {
            Fresh("fm_order");
            // Bottoms snap to 35s: rows a,b (140, 174), c (175), d,g,e (210), f (320).
            Page("fm_order", 1, "<pos name='e'>150,180,30,30</pos><pos name='c'>60,150,50,25</pos><pos name='g'>60,200,20,10</pos>"
                + "<pos name='b'>100,110,50,64</pos><pos name='a'>10,100,50,40</pos>"
                + "<pos name='d'>10,200,30,10</pos><pos name='f'>0,300,20,20</pos>");
            var page = PageForm.Load("fm_order").Single();
            // Within a row the boxes are ordered by left edge: d at 10, g at 60 and e at 150; 174
            // and 175 are one apart yet fall in different rows.
            Assert.Equal("a,b,c,d,g,e,f", J(page.Sorted));
            Assert.Equal(2, page.Index("c"));
            Assert.Equal(-1, page.Index("zz"));
            // Nearest left edge in the next row, the same edge first; none past the ends, nor at left 0.
            var names = new[] { "a", "b", "c", "d", "e", "f", "g", "zz" };
            // Worked case: c (left 60) looks up to row a (10), b (100); b's distance 40 beats a's
            // 50. d, e and g also find c, the only box in their row above; f has left 0, so it
            // finds none.
            Assert.Equal(",,b,c,c,,c,", J(names.Select(page.FindUp)));
            // c (60) looks down to the row holding g, also at 60; d, e and g drop to f, and f, in
            // the last row, finds none.
            Assert.Equal("c,c,g,f,f,,f,", J(names.Select(page.FindDown)));
        }

        [Theory]
        [InlineData("<pos name='a'>1,2,3,4</pos><pos name='b'>1, 2, 3, 4</pos>", "a")]
        [InlineData("<pos name='a'>1,2,3,x</pos>", null)]
        [InlineData("<pos name='a'>1,2,3,4</pos><pos name='a'>5,6,7,8</pos>", null)]
        [InlineData("<pos>1,2,3,4</pos>", null)]
        public void PageThatFailsToLoadEndsTheSet(string boxes, string keys)
        {
            // Page 2 carries the case under test between two valid pages, so the page count shows
            // whether a bad page stops the pages after it.
            Fresh("fm_bad");
            Page("fm_bad", 1, "<pos name='p'>1,2,3,4</pos>");
            Page("fm_bad", 2, boxes);
            Page("fm_bad", 3, "<pos name='q'>1,2,3,4</pos>");
            var pages = PageForm.Load("fm_bad");
            // The first case loads all three pages yet keeps only "a": a box whose numbers contain
            // spaces is dropped without failing its page; a non-number, a duplicate name or a
            // missing name fails page 2, and only page 1 is returned.
            Assert.Equal(keys == null ? 1 : 3, pages.Length);
            if (keys != null) Assert.Equal(keys, J(pages[1].Keys));
        }

        [Fact]
        public void PageWithoutImageOrAfterAGapIsNotLoaded()
        {
            var dir = Fresh("fm_gap");
            // Page 1 has a tiff image; page 2 is missing, so page 3 is never reached and one page
            // loads.
            Page("fm_gap", 1, "<pos name='p'>1,2,3,4</pos>", "tiff");
            Page("fm_gap", 3, "<pos name='q'>1,2,3,4</pos>");
            Assert.Single(PageForm.Load("fm_gap"));
            File.Delete(Path.Combine(dir, "page1.tiff"));
            // With its image gone page 1 no longer loads either, and the result is empty instead
            // of holding an image-less page.
            Assert.Empty(PageForm.Load("fm_gap"));
        }

        [Fact]
        public void MappingsLoadOnePerPageUntilTheFirstMissing()
        {
            var maps = PageMapping.Load("intake2");
            Assert.Equal(2, maps.Length);
            Assert.Equal("phone1,phone2", J(maps[0]["phone"]));
            Assert.Equal("meals,cleaning", J(maps[1]["services"]));

            var dir = Fresh("fm_map");
            // Values are split on commas, trimmed and stripped of empty entries: " x, y ,,z" gives
            // x, y, z.
            File.WriteAllText(Path.Combine(dir, "page1.map"), "<mapping><field name='a'> x, y ,,z</field></mapping>");
            File.WriteAllText(Path.Combine(dir, "page2.map"), "<mapping><field>x</field></mapping>");
            File.WriteAllText(Path.Combine(dir, "page3.map"), "<mapping></mapping>");
            // Only page 1's map is returned; page 2, whose field has no name, and page 3, with no
            // fields, add none.
            Assert.Equal("x,y,z", J(PageMapping.Load("fm_map").Single()["a"]));
            File.Delete(Path.Combine(dir, "page1.map"));
            // Without page1.map nothing loads at all, even though later map files exist.
            Assert.Empty(PageMapping.Load("fm_map"));
        }

        [Fact]
        public void SecuredDocSavesLoadsAndRenames()
        {
            var dir = Docs();
            var err = "";
            var doc = Doc("fm_c1", "fm_sec", "one");
            Assert.True(doc.Save(ref err, dir));
            var fi = SecuredDoc.Find(dir, "fm_sec", "fm_c1").Single();
            // The file name is client, code, version, an empty flags part and the UID, each
            // separated by "__", ending in .kdoc.
            Assert.Equal("fm_c1__fm_sec__2____" + doc.UID + ".kdoc", fi.Name);

            var back = new SecuredDoc("fm_c1");
            Assert.True(back.Load(fi));
            Assert.Equal("fm_sec/2/one/5", back.Code + "/" + back.Version + "/" + back.Data.getString("v") + "/" + back.Data.getInt("n"));
            // Loading is tied to the client given to the constructor; another client can't load
            // this file.
            Assert.False(new SecuredDoc("fm_c2").Load(fi));

            // Setting flags renames the file: the old name disappears and the flags part of the
            // new one reads "S".
            Assert.True(doc.SetFlags("S", dir, ref err));
            Assert.False(File.Exists(fi.FullName));
            var renamed = SecuredDoc.Find(dir, "fm_sec", "fm_c1").Single();
            Assert.Equal("S", SecuredDoc.ParseFlags(renamed.Name));

            var copy = Path.Combine(dir, "copy.xml");
            Assert.True(doc.SaveAs(ref err, copy));
            back = new SecuredDoc("fm_c1");
            // Loads from the exported text, with the file name supplying the metadata parts.
            Assert.True(back.Load(renamed.Name, File.ReadAllText(copy)));
            Assert.Equal("one", back.Data.getString("v"));
        }

        [Fact]
        public void FindAndLoadPreviousPickByClientCodeAndAge()
        {
            var dir = Docs();
            var err = "";
            var docs = new[] { "one", "two", "three" }.Select(v => Doc("fm_c1", "fm_prev", v)).ToArray();
            foreach (var d in docs.Concat(new[] { Doc("fm_c2", "fm_prev", "x"), Doc("fm_c1", "fm_other", "y") }))
            {
                Assert.True(d.Save(ref err, dir));
                // Spaces the saves apart so the files differ in age, which LoadPrevious relies on
                // to order them.
                Thread.Sleep(30);
            }
            Assert.Equal(3, SecuredDoc.Find(dir, "fm_prev", "fm_c1").Length);
            // A null code matches every code: three fm_prev files and the fm_other one for fm_c1.
            Assert.Equal(4, SecuredDoc.Find(dir, null, "fm_c1").Length);
            Assert.Equal(4, SecuredDoc.Find(dir, "fm_prev").Length);
            Assert.Equal(5, SecuredDoc.Find(dir).Length);
            // A folder that doesn't exist yields an empty result rather than an error.
            Assert.Empty(SecuredDoc.Find(dir + "x"));

            SecuredDoc prev;
            // The previous document is the one saved just before this one, "two" for "three".
            Assert.True(SecuredDoc.LoadPrevious(docs[2], out prev, dir));
            Assert.Equal("two", prev.Data.getString("v"));
            // The oldest has nothing earlier, so the call succeeds but leaves prev null.
            Assert.True(SecuredDoc.LoadPrevious(docs[0], out prev, dir));
            Assert.Null(prev);
            // No file yet: the newest.
            Assert.True(SecuredDoc.LoadPrevious(Doc("fm_c1", "fm_prev", "new"), out prev, dir));
            Assert.Equal("three", prev.Data.getString("v"));
        }

        [Theory]
        [InlineData("C1__homesv__2____U7.kdoc", "C1,homesv,,U7", 2)]
        [InlineData("C1__homesv__x__S__U7.kdoc", "C1,homesv,S,U7", 0)]
        [InlineData("C1__homesv____S__U7.kdoc", "C1,homesv,S,U7", 0)]
        // A "__" inside a part shifts every later part.
        [InlineData("C__1__homesv__2____U7.kdoc", "C,1,2,", 0)]
        public void FileNameParsing(string name, string parts, int version)
        {
            // Worked case for the last row: the parts split into C, 1, homesv, 2, "", U7, so the
            // code reads "1", the flags read "2", the UID comes out empty and the version "homesv"
            // parses to 0, as "x" and an empty part do in the two rows above.
            Assert.Equal(parts, J(new[] { SecuredDoc.ParseClientUID(name), SecuredDoc.ParseCode(name), SecuredDoc.ParseFlags(name), SecuredDoc.ParseUID(name) }));
            Assert.Equal(version, SecuredDoc.ParseVersion(name));
        }
    }
}
