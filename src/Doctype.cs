/*
 * Loads every document type from its table into two static caches, one of all types by id and one
 * of top-level "package" types, and links each type under its parent type when that parent is also
 * loaded. Each type's field definitions come from parsing its own "fields" XML text, but a list
 * from DocTypeField.Load wins when the type's code matches a key in it. The static accessors call
 * init first, which runs Load on the shared connection while the cache is missing or empty.
 * Loading is a one-time step, and the type graph is read-only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CMN;
using System.Xml;

namespace RegDoc
{
    [CMN.Table("regdoc_types")]
    public class DocType: DBItem<DocType>
    {
        /// <summary>
        /// Number of child types marked Required that Load attached through AddChild; it stays 0
        /// for a type with no loaded children.
        /// </summary>
        public int ChildrenRequired
        {
            get
            {
                return requiredCount_;
            }
        }
        public string Code
        {
            get
            {
                return getString("code");
            }
        }

        public bool Required
        {
            get
            {
                return getBool("required");
            }
        } 
        public string Title
        {
            get
            {
                return getString("title");
            }
        }

        public uint ParentId
        {
            get
            {
                return getUInt("parent");
            }
        }

        protected string fields
        {
            get
            {
                return getString("fields");
            }
        }

        public DocTypeField.Dict_t FieldTypes
        {
            get
            {
                return fieldtypes_;
            }
        }
        /// <summary>
        /// Reads the stored text as an XML fragment of sibling elements, so several field elements
        /// need no root. Each "field" start element goes to DocTypeField.Parse, and a later field
        /// with the same Name replaces an earlier one. Empty text leaves FieldTypes empty and
        /// succeeds.
        /// </summary>
        public bool ParseFields()
        {
            string s = fields;
            if (s == "") return true;
            
            XmlTextReader r = new XmlTextReader(s,XmlNodeType.Element,null);
            while(r.Read())
            {
                // Only start elements matter, so closing tags are skipped before the name test.
                if (r.NodeType == XmlNodeType.EndElement) 
                {
                    continue;
                }
                if (r.Name=="field")
                {
                    DocTypeField ft = new DocTypeField();
                    if(ft.Parse(r))
                    {
                        fieldtypes_[ft.Name] = ft;
                    }
                }
            }
            r.Close();
            return true;
        }
        private DocTypeField.Dict_t fieldtypes_ = new DocTypeField.Dict_t();

        /// <summary>
        /// Rebuilds both caches from scratch on each call. A type whose ParentId is not a key of
        /// the loaded set becomes a package. Otherwise it is added as a child of that parent, which
        /// also bumps the parent's required-child count. The loop stops at the first type whose
        /// ParseFields returns false, so the types after it stay out of the caches.
        /// </summary>
        public static bool Load(System.Data.IDbConnection conn)
        {
            Dict_t items = new Dict_t();
            // The caches are replaced before the query runs, so a failed load leaves them empty
            // rather than null, and init retries on the next access.
            all_ = new Dict_t();
            packages_ = new Dict_t();
            
            bool res = LoadDict(DB.Select("select * from "+DBTable, conn), items);
            
            Dictionary<string,DocTypeField.Dict_t> fieldlist = DocTypeField.Load();

            if (res)
            {
                foreach (uint k in items.Keys) 
                {
                    res = items[k].ParseFields();
                    if (!res)
                    {
                        break;
                    }
                    if(!items.ContainsKey(items[k].ParentId))
                    {
                        packages_[k] = items[k];
                    } else
                    {
                        items[items[k].ParentId].AddChild(items[k]);
                    }
                    all_[k] = items[k];
                    // An external field list for the same code replaces what ParseFields produced,
                    // rather than merging with it.
                    if(items[k].Code !="" && fieldlist.ContainsKey(items[k].Code))
                    {
                        items[k].fieldtypes_ = fieldlist[items[k].Code];
                    }
                }
                

            }
            return res;
        }

        private Dict_t children_ = new Dict_t();
        private int requiredCount_ = 0;
        protected void AddChild(DocType d)
        {
            children_.Add(d.Id, d);
            if (d.Required) requiredCount_++;
        }
        /// <summary>
        /// Loads lazily on first use, and again while a failed load left the caches empty; they
        /// are never refreshed here once filled.
        /// </summary>
        private static void init()
        {
            if (all_ == null || all_.Count == 0)
            {
                Load(CMN.Adapt.Open);
            }            
        }
        private static Dict_t all_ = null;
        private static Dict_t packages_ = null;

        public enum SubGroup { None = 0, Incoming = 1, Outcoming=2 }
        /// <summary>
        /// Keeps only packages whose subgroup column equals the enum value, so SubGroup.None
        /// selects packages stored with subgroup 0.
        /// </summary>
        public static DocType[] Packages(SubGroup subgroup)
        {
            init();

            List_t packages = new List_t();
            foreach (DocType d in packages_.Values)
                if (d.SubGroupId == (uint)subgroup) packages.Add(d);

            return packages.ToArray();
        }

        public static DocType[] All
        {
            get
            {
                init();
                return all_.Values.ToArray();
            }
        }

        public static DocType Get(uint id)
        {
            init();
            return all_.ContainsKey(id)?all_[id]:null;
        }
        public static DocType[] Get(string code)
        {
            init();
            List<DocType> res = new List<DocType>();
            foreach (DocType dt in all_.Values)
            {
                if (dt.Code == code) res.Add(dt);
            }
            // Returns null rather than an empty array when no type has this code, so callers must
            // test for null.
            return res.Count>0?res.ToArray():null;
        }

        public Dict_t Children
        {
            get
            {
                return children_;
            }
        }

        public uint SubGroupId
        {
            get
            {
                return getUInt("subgroup");
            }
        }
    }
}
