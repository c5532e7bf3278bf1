using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

namespace RegDoc.Tests
{
    public class ReportTests
    {
        private readonly ITestOutputHelper out_;
        public ReportTests(ITestOutputHelper o) { out_ = o; }

        [Fact]
        public void Experiment()
        {
            var form = new Form();
            form.Show();
            var menu = new ContextMenu();
            var item = new MenuItem("first");
            item.Click += (s, e) => out_.WriteLine("clicked");
            menu.MenuItems.Add(item);
            var bf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
            var p = typeof(Control).GetProperty("ActiveTracker", bf);
            object seen = null; long at = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var th = new System.Threading.Thread(() =>
            {
                while (sw.ElapsedMilliseconds < 5000 && seen == null)
                {
                    var t = p.GetValue(form);
                    if (t != null) { seen = t.GetType().FullName + ": " + string.Join(",", t.GetType().GetMethods(bf).Select(f => f.Name + "/" + f.GetParameters().Length)); at = sw.ElapsedMilliseconds; }
                    System.Threading.Thread.Sleep(10);
                }
            });
            th.Start();
            menu.Show(form, new System.Drawing.Point(10, 10));
            out_.WriteLine("after show " + sw.ElapsedMilliseconds + " seen " + seen + " at " + at);
            th.Join();
        }
    }
}
