using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace RegDoc
{
    /// <summary>
    /// Maps a field name to the page places (PageForm box names) that show it, in index order.
    /// One mapping a page, read from pageN.map beside the page files:
    /// &lt;mapping&gt;&lt;field name='f'&gt;box1,box2&lt;/field&gt;&lt;/mapping&gt;
    /// </summary>
    public class PageMapping : Dictionary<string, string[]>
    {
        public static string MapPath(string code, int page)
        {
            return XMLStorage.CodePath(code) + "\\page" + page + ".map";
        }

        /// <summary>
        /// Loads page1.map, page2.map, ... until the first one that is missing or unreadable.
        /// </summary>
        public static PageMapping[] Load(string code)
        {
            List<PageMapping> results = new List<PageMapping>();
            int num = 1;
            while (true)
            {
                PageMapping map = new PageMapping();
                if (!map.Load(code, num++))
                    break;
                results.Add(map);
            }
            return results.ToArray();
        }

        private bool Load(string code, int page)
        {
            string path = MapPath(code, page);
            if (!File.Exists(path)) return false;

            try
            {
                XmlTextReader r = new XmlTextReader(File.ReadAllText(path), XmlNodeType.Element, null);
                // No external resources are resolved while reading the map file.
                r.XmlResolver = null;
                while (r.Read())
                {
                    if (r.NodeType != XmlNodeType.Element || r.Name != "field") continue;
                    string name = r.GetAttribute("name");
                    List<string> places = new List<string>();
                    foreach (string s in r.ReadString().Split(','))
                    {
                        if (s.Trim() != "") places.Add(s.Trim());
                    }
                    // A field listed twice keeps its last list.
                    this[name] = places.ToArray();
                }
                r.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
