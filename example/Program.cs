/*
 * Finds the newest stored "sample" document for client "C1" in a documents folder beside the
 * program, and creates and saves one when none exists. It then opens that file in the editor, with
 * ClientContext supplying the client lines and hints. Last, it loads the file back into a fresh
 * SecuredDoc and prints each stored value, showing byte arrays only by their length.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RegDoc;

namespace Example
{
    /// <summary>
    /// Does a host's part: gives the editor a few lines about the client and a list of hints.
    /// </summary>
    class ClientContext : ContextInformation.Factory
    {
        public ClientContext()
        {
            Styles[0] = new ContextInformation.Style(new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold));
        }

        public override object Hint(string name)
        {
            // Only the hint named "names" yields a list; every other name gives null.
            return name == "names" ? new string[] { "Anna Smith", "Boris Brown" } : null;
        }

        public override ContextInformation.Line[] Create()
        {
            var client = new ContextInformation.Line("Client", "Anna Smith", null, "client");
            client.Add(new ContextInformation.Line("Medicaid", "AB12345C", null, "medicaid"));
            client.Add(new ContextInformation.Line("Phone", "555-0100", null, "phone"));
            var visits = new ContextInformation.Line("Last visit", DateTime.Today.AddDays(-30).ToShortDateString(), null, "visit");
            // Two top-level lines: the client, holding its Medicaid and phone lines as children,
            // and the last visit, dated 30 days before today in the current culture's short date
            // format.
            return new ContextInformation.Line[] { client, visits };
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // The form definition ships in the regdocs folder beside the program; documents go to
            // a documents folder beside it.
            string docs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "documents");
            // Find may match several files; sorting by LastWriteTime and taking the last picks the
            // most recently written one, and LastOrDefault gives null when none match.
            FileInfo file = SecuredDoc.Find(docs, "sample", "C1").OrderBy(f => f.LastWriteTime).LastOrDefault();
            if (file == null)
            {
                var doc = new SecuredDoc("sample", "C1");
                string err = "";
                // On failure err carries the reason, and the program stops because there is no
                // document to edit.
                if (!doc.Save(ref err, docs))
                {
                    Console.WriteLine("Can't create the document: " + err);
                    return;
                }
                // Searches again so file points at the document just saved; First throws if the
                // save left nothing that Find matches.
                file = SecuredDoc.Find(docs, "sample", "C1").First();
            }

            bool saved = SecuredDoc.Edit(file, new ClientContext());
            Console.WriteLine(saved ? "Saved " + file.Name : "Not saved");

            // Reads the file back whatever the editor returned, so the printout shows what is on
            // disk; nothing is printed if Load fails.
            var result = new SecuredDoc("C1");
            if (result.Load(file))
            {
                foreach (var name in result.Data.Keys)
                {
                    object value = result.Data[name];
                    // Record.asString prints null as an empty string.
                    Console.WriteLine(name + " = " + (value is byte[] ? "(" + ((byte[])value).Length + " bytes)" : CMN.Record.asString(value)));
                }
            }
        }
    }
}
