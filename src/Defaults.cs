/*
 * Declares a tree of display lines with a factory base that builds them. Each factory has its own
 * table of styles keyed by integer, and one static table, shared by every factory, maps a code to
 * the object that fills a SecuredDoc with defaults. A Line learns its parent only through Add.
 * Depth and visibility are worked out on each read by walking up the parent chain.
 */
using System.Collections.Generic;
using System.Linq;


using CMN;

namespace RegDoc
{
    public abstract class DefaultInformation
    {
        /// <summary>
        /// Implementations write their default values into the given document; Factory.FillDefault
        /// finds them by code.
        /// </summary>
        public abstract void Fill(SecuredDoc doc);
    }

    public class ContextInformation
    {
        public class Style
        {
            public System.Drawing.Font Font = null;
            public System.Drawing.Color Backcolor = System.Drawing.Color.White;
            public System.Drawing.Color Forecolor = System.Drawing.Color.Black;

            public Style(System.Drawing.Font f = null)
            {
                Font = f;
            }
        }

        public abstract class Factory
        {
            /// <summary>
            /// Static, so one table is shared by every Factory subclass and instance, and an entry
            /// added through any factory is seen by all FillDefault calls.
            /// </summary>
            public static Dictionary<string, DefaultInformation> Defaults = new Dictionary<string, DefaultInformation>();
            
            public Dictionary<int, Style> Styles = new Dictionary<int, Style>();

            public abstract object Hint(string name);

            public abstract Line[] Create();

            public DefaultInformation FillDefault(string code)
            {
                // An unknown code gives null rather than an exception; a null code throws from
                // ContainsKey.
                return Defaults.ContainsKey(code) ?  Defaults[code] : null;
            }
        }

        public class Line
        {
            private Line parent_ = null;
            private string code_;
            private string title_;
            private string value_;
            private object item_;

            private List<Line> items_ = new List<Line>();

            private bool collapsed_ = false;
            
            public int Level
            {
                // Worked out on each read by walking to the root: a root is 0, its child 1, a
                // grandchild 2.
                get { return parent_ == null ? 0 : parent_.Level + 1; }
            }
            public string Code
            {
                get { return code_; }
            }
            public object Item
            {
                get { return item_; }
            }
            public string Value
            {
                get { return value_; }
            }
            public string Title
            {
                get { return title_; }
            }
            public Line Parent
            {
                get { return parent_; }
            }
            public Line[] Items
            {
                // Returns a new array, so changing it leaves the children as they are; use Add to
                // attach lines.
                get { return items_.ToArray(); }
            }
            public bool Collapsed
            {
                get { return collapsed_; }
                set { collapsed_ = value; }
            }

            public bool Hidden
            {
                get 
                { 
                    // A line is hidden when any ancestor is collapsed, not only its direct parent;
                    // a collapsed line itself stays visible and only its descendants hide.
                    if (parent_ == null) return false;
                    else if (parent_.Collapsed) return true;
                    else return parent_.Hidden;
                }
            }
            public Line(string title, string value, object item, string code, bool collapsed = false)
            {
                title_ = title;
                value_ = value;
                item_ = item;
                code_ = code;

                collapsed_ = collapsed;
            }

            public void Add(Line l)
            {
                // This link upward is what Level and Hidden walk, so children must be attached
                // through Add.
                l.parent_ = this;
                items_.Add(l);
            }
        }
    }
}
