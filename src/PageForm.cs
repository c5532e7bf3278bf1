/*
 * Holds one page of a form: a scanned image plus named rectangles read from an XML file, both
 * stored by page number under a folder for the code. Static Load reads pages 1, 2, 3 and on until
 * one fails. After a successful load, Resort groups the rectangles into rows by bottom edge and
 * orders each row by left edge. Sorted, Index, FindUp and FindDown all read that grouping, so they
 * reflect the rectangles as of the last Load and not ones added later. Save writes the rectangles
 * back in the format Load reads.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


namespace RegDoc
{
    public class PageForm : Dictionary<string, Rectangle>
    {
        private SortedList<int, SortedList<int, string>> sorted_ = new SortedList<int, SortedList<int, string>>();
        private string code_;

        private void Resort()
        {
            // Bottom edges are rounded down to a multiple of 35 so rectangles on nearly the same
            // line share a row: bottoms 100 and 104 both go to 70, while 106 goes to 105.
            int Factor = 35;

            sorted_.Clear();
            foreach (string key in this.Keys)
            {
                int left = this[key].Left;
                int bottom = this[key].Bottom;
                bottom -= bottom % Factor;

                if (!sorted_.ContainsKey(bottom))
                    sorted_[bottom] = new SortedList<int, string>();

                // When two rectangles in a row share a left edge, only the first key enumerated is
                // kept, so the other is absent from Sorted and from the searches.
                if (!sorted_[bottom].ContainsKey(left))
                    sorted_[bottom][left] = key;
            }
        }

        public int Index(string s)
        {
            // Gives -1 when the name is not in Sorted, including names Resort dropped.
            return Array.IndexOf<string>(Sorted, s);
        }

        public string FindUp(string s)
        {
            if (s == null) return null;
            int bottom = 0;
            int left = 0;

            foreach (int row in sorted_.Keys)
            {
                SortedList<int, string> list = sorted_[row];
                foreach (int l in list.Keys)
                {
                    // Contains is a substring match, and break leaves only the inner loop, so the
                    // match kept is the first in the last row (largest bottom) that has one.
                    if (list[l].Contains(s))
                    {
                        left = l;
                        bottom = row;
                        break;
                    }
                }
            }

            // Zero for either coordinate counts as no match, so a rectangle at left 0 or in row 0
            // gives null.
            if (left > 0 && bottom > 0)
            {
                int rowIndex = sorted_.Keys.IndexOf(bottom);
                // The first row has no row above it.
                if (rowIndex == 0) return null;

                bottom = sorted_.Keys[rowIndex - 1];

                int distance = 0;
                int nearest = -1;

                // Picks the entry in the earlier row whose left edge is closest; only a strictly
                // smaller distance replaces it, so ties keep the leftmost. E.g. left 120 against
                // 100 and 140 gives 100.
                foreach (int l in sorted_[bottom].Keys)
                {
                    if (nearest == -1 || Math.Abs(l - left) < distance)
                    {
                        distance = Math.Abs(l - left);
                        nearest = l;
                    }
                }
                return sorted_[bottom][nearest];
            }

            return null;
        }

        public string FindDown(string s)
        {
            if (s == null) return null;
            int bottom = 0;
            int left = 0;

            foreach (int row in sorted_.Keys)
            {
                SortedList<int, string> list = sorted_[row];
                foreach (int l in list.Keys)
                {
                    if (list[l].Contains(s))
                    {
                        left = l;
                        bottom = row;
                        break;
                    }
                }
            }

            // Mirrors FindUp, but moves to the next row by bottom and gives null from the last
            // row.
            if (left > 0 && bottom > 0)
            {
                int rowIndex = sorted_.Keys.IndexOf(bottom);
                if (rowIndex == sorted_.Keys.Count - 1) return null;

                bottom = sorted_.Keys[rowIndex + 1];

                int distance = 0;
                int nearest = -1;

                foreach (int l in sorted_[bottom].Keys)
                {
                    if (nearest == -1 || Math.Abs(l - left) < distance)
                    {
                        distance = Math.Abs(l - left);
                        nearest = l;
                    }
                }
                return sorted_[bottom][nearest];
            }

            return null;
        }

        public string[] Sorted
        {
            get
            {
                List<string> vals = new List<string>();
                // Rows in ascending bottom order, then left to right within each row.
                foreach (int bottom in sorted_.Keys)
                {
                    foreach (int left in sorted_[bottom].Keys)
                        vals.Add(sorted_[bottom][left]);
                }
                return vals.ToArray();
            }
        }

        public static string XMLPath(string code, int page)
        {
            // Backslash separators: page 2 of a code sits at the storage path, then the code
            // folder, then page2.frm.
            return String.Format(@"{0}\{1}\page{2}.frm", XMLStorage.Path, code, page);
        }

        public static PageForm[] Load(string code)
        {
            List<PageForm> results = new List<PageForm>();

            // Pages number from 1 and loading stops at the first that fails, so a gap ends the
            // list and later pages are ignored.
            int num = 1;
            while(true)
            {
                PageForm res = new PageForm();
                if(res.Load(code, num++))
                {
                    results.Add(res);                    
                }
                else
                {
                    break;
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Extensions are tried in this order and the first file that exists is used.
        /// </summary>
        private static string[] imgextlist = new string[] { "jpg", "png", "tiff" };
        private static String ImgPath(string code, int page, string ext)
        {
            return XMLStorage.CodePath(code) + @"\page" + page + @"." + ext;
        }

        public Image IMG = null; 
        private int num_ = 0;

        public int PageNum
        {
            get { return num_;  }
        }

        public bool Load(string code, int page)
        {
            // State is reset before any check, so a Load that fails on a missing file leaves the
            // form empty with no image.
            Clear();
            IMG = null;

            string xmlpath = XMLPath(code, page);
            if (!File.Exists(xmlpath)) return false;

            foreach (String ext in imgextlist)
            {
                String imgpath = ImgPath(code, page, ext);
                if (File.Exists(imgpath))
                {
                    // The file is read through a stream and the image copied into a new Bitmap, so
                    // the file is released once the using block ends.
                    using (Stream st = File.OpenRead(imgpath))
                    using (Image s = Image.FromStream(st))
                        IMG = new Bitmap(s);
                    break;
                }
            }
            // A page with none of the listed images fails even when its XML exists.
            if (IMG == null) return false;

            try
            {
                // The whole file text is parsed as an element fragment; with the resolver set to
                // null, external resources are not fetched.
                XmlTextReader r = new XmlTextReader(File.ReadAllText(xmlpath), XmlNodeType.Element, null);
                r.XmlResolver = null;
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.EndElement) continue;
                    if (r.Name == "pos")
                    {
                        string name = r.GetAttribute("name");
                        // Values are X, Y, width and height split on single commas or spaces:
                        // "10,20,30,40" gives four parts, while "10, 20, 30, 40" gives seven and
                        // is skipped.
                        string[] rs = r.ReadString().Trim().Split(new char[] { ',', ' ' });
                        if (rs.Length != 4) continue;
                        Rectangle v = new Rectangle();
                        if (rs.Length > 0) v.X = Convert.ToInt32(rs[0]);
                        if (rs.Length > 1) v.Y = Convert.ToInt32(rs[1]);
                        if (rs.Length > 2) v.Width = Convert.ToInt32(rs[2]);
                        if (rs.Length > 3) v.Height = Convert.ToInt32(rs[3]);
                        // A duplicate name or a part that is not a number throws, and the catch
                        // turns that into a failed Load, with entries read so far left in the
                        // dictionary and Resort not run.
                        Add(name, v);

                    }
                }
                r.Close();
                // Code and page are recorded only on success, and Save writes back to the path
                // they select.
                code_ = code;
                num_ = page;

                Resort();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool Save()
        {
            // Overwrites the file of the last successful Load, writing left, top, width and height
            // in the order Load reads them.
            string code = XMLPath(code_, num_);
            string toWrite = "<page>";
            foreach (string key in this.Keys)
            {
                toWrite += "\n" + PosXML(key, this[key]);
            }
            toWrite += "</page>";
            File.WriteAllText(code, toWrite);
            return true;
        }

        public string PosXML(string name, Rectangle rc)
        {
            string result = "<pos ";
            // The name is escaped, so an apostrophe, ampersand or angle bracket reads back as it is.
            result += " name = '" + System.Security.SecurityElement.Escape(name) + @"'>";
            result += string.Format("{0},{1},{2},{3}", rc.Left, rc.Top, rc.Width, rc.Height);
            result += @"</pos>";
            return result;
        }
    }
}
