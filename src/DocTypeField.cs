/*
 * Defines the fields of a document form, with a type, title, value separator and nested fields,
 * and stores each form's field list as an XML file in a per-code folder. The XML property writes a
 * field as a field element and the instance Parse reads the same shape back, recursing into nested
 * fields for records and sized tables. Static helpers load, save and append to the file for a
 * given code. XMLStorage finds the forms folder next to the executable and downloads it over FTP
 * the first time it is missing.
 */
using System;
using System.IO;
using System.Timers;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


using CMN;
using Common;
using Utils;
using Utils.UI;

namespace RegDoc
{
	public class DocTypeField
	{
		private string name_;
		private string type_;
		private string title_;
		private Dictionary<string, DocTypeField> subset_ = new Dictionary<string, DocTypeField>();
		/// <summary>
		/// Separator for Split and Join; XML writes a splitter attribute only when it is not the
		/// default comma.
		/// </summary>
		private string splitter_ = ",";
		private bool required_ = false;
		public bool Multi = false;
		public int Len = 0;
		/// <summary>
		/// Extra named attributes carried through XML and Parse; each key becomes its own
		/// attribute.
		/// </summary>
		public Dictionary<string, string> More = new Dictionary<string,string>();

		public DocTypeField()
		{

		}

		public DocTypeField(string name, string title, string type = "string", bool required = false)
		{
			name_ = name;
			title_ = title;
			type_ = type;
			required_ = required;
		}

		/// <summary>
		/// Builds one field element as text, and recursively the elements of its nested fields when
		/// it is a record or a sized table.
		/// </summary>
		public string XML { get
		{			
			string p = "";
			if(splitter_ != ",")
			{
				p += " splitter='" + splitter_ + "'";
			}
			if(Multi)
			{
				p += " multi='yes' ";
			}
			if(Len > 0)
			{
				p += " length='" + Len + "' ";
			}
			// The more attribute lists the extra keys so Parse knows which attributes to read; for
			// example More {fmt: x} writes more='fmt' fmt='x'.
			if(More.Count > 0)
			{
				p += " more='" + string.Join(",", More.Keys.ToArray()) + "' ";
				foreach(var m in More.Keys) p += " " + m + "='" + System.Security.SecurityElement.Escape(More[m]) + "' ";
			}

			// name title type_ title+subset
			string tpl = "<field name='{0}' type='{1}' required='{2}'  {4}>{3}</field>";

			// Names, titles and extra values are escaped, so quotes, ampersands and angle brackets
			// read back.
			string node = System.Security.SecurityElement.Escape(title_);
			if(type_ == "record" || (type_ == "table" && Len > 0))
			{
				p += " title='" + node + "'";
				// Record fields, and tables with a length, hold nested fields instead of text, as
				// Parse reads them, so the title moves into an attribute.
				node = "<fields>\n";
				foreach(var f in subset_.Values)
				{
					node += f.XML + "\n";
				}
				node += "</fields>";
			}


			return string.Format(tpl, System.Security.SecurityElement.Escape(name_), type_, required_ ? "yes" : "no", node, p);
		}}

		public DocTypeField[] Subset { get {
			return subset_.Values.ToArray();
		}}

		public static string FullXML(Dict_t fields)					
		{
			string x = "<fields>";
			foreach(var f in fields.Values) x += f.XML;
			x += "</fields>";

			return x;
		}

		public static string FullXML(string code)					
		{
			var tmp = Load(code);
			return FullXML(tmp);
		}

		public class Dict_t : Dictionary<string, DocTypeField>
		{}

		/// <summary>
		/// StringSplitOptions.None keeps empty entries, so "a,,b" gives three values with an empty
		/// middle one; Join is the inverse.
		/// </summary>
		public string[] Split(string val)
		{
			return val.Split(new string[] { splitter_ }, StringSplitOptions.None);
		}

		public string Join(string[] vals)
		{
			return string.Join(splitter_, vals);
		}

		public string Title
		{
			get
			{
				return title_;
			}
		}	

		public string Name { get
		{
			return name_;
		}}

		public string Type { get
		{
			return type_;
		}}

		public bool Required { get
		{
			return required_;
		}}

		/// <summary>
		/// Fills this field from the reader, which must sit on a field start tag; returns false for
		/// any other element or on an exception, which is logged.
		/// </summary>
		public bool Parse(XmlTextReader reader)
		{
			try
			{
				if(reader.Name.ToLower() == "field")
				{
					// unpack
					name_ = reader.GetAttribute("name");
					type_ = reader.GetAttribute("type");
					required_ = reader.GetAttribute("required") == "yes";

					var splitter = reader.GetAttribute("splitter");
					if(splitter != null) splitter_ = splitter;

					var multi = reader.GetAttribute("multi");
					if(multi != null) Multi = multi == "yes";

					// The length attribute is read here but converted only after the extra
					// attributes; a non-numeric value throws and makes Parse return false.
					var length = reader.GetAttribute("length");

					var more = reader.GetAttribute("more");
					if(more != null)
					{
						string[] m = more.Split(',');
						foreach(var mi in m)
						{
							if(mi == "") continue;
							var metav = reader.GetAttribute(mi);
							if(metav != null) More[mi] = metav;
						}
					}

					// Len has to be set before the record/table test below, since a table counts
					// as nested only with a length.
					if(length != null) Len = Convert.ToInt32(length);

					if(type_ == "record" || (type_ == "table" && Len > 0))
					{
						title_ = reader.GetAttribute("title");
						// Consumes the nested field elements, parsing each and keying it by name
						// (a later duplicate replaces an earlier one), until the closing fields
						// tag, so the outer reader resumes after them.
						while(reader.Read())
						{
							if(reader.Name == "fields" && reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}

							// A nested field's closing tag is no new field.
							if(reader.Name == "field" && reader.NodeType == XmlNodeType.Element)
							{
								DocTypeField f = new DocTypeField();
								if(f.Parse(reader))
									subset_[f.Name] = f;
							}
						}						
					}
					else
					{
						// A plain field keeps its title as the element's text content.
						title_ = reader.ReadString();									
					}

					return true;
				}
			}
			catch(Exception e)
			{
				Logger.Log(e.Message);
			}

			return false;
		}

		/// <summary>
		/// Appends one field by splicing its XML just before the final closing fields tag; fails
		/// when the file is absent or its trimmed text does not end with that tag.
		/// </summary>
		public static bool AddField(string code, DocTypeField field)
		{
			if(!Exists(code)) return false;

			// check for closing tag
			string xml = File.ReadAllText(XMLPath(code)).Trim();

			string tail = "</fields>";			
			if(!xml.EndsWith(tail)) return false;

			// insert detail
			xml = xml.Substring(0, xml.Length - tail.Length) + field.XML + tail;
			File.WriteAllText(XMLPath(code), xml);

			return true;
		}

		/// <summary>
		/// Writes an empty field list only when no file exists yet, and reports whether the file is
		/// there afterwards.
		/// </summary>
		public static bool CreateNew(string code)
		{
			if(Exists(code)) return false;
			string xml = "<fields>\n</fields>";
			File.WriteAllText(XMLPath(code), xml);

			return Exists(code);
		}

		public static string XMLPath(string code)
		{
			return XMLStorage.CodePath(code) + "\\doc.xml";
		}

		/// <summary>
		/// Backup name made from the current time through DTime.ToTimeUID, used by Save to keep the
		/// previous file.
		/// </summary>
		public static string XMLPathTMP(string code)
		{
			return XMLStorage.CodePath(code) + "\\doc" + DTime.ToTimeUID(DTime.Now) + ".tmp";
		}

		public static bool Exists(string code)
		{
			var path = XMLPath(code);
			return File.Exists(path);
		}

		/// <summary>
		/// Loads every code's field list, leaving out codes whose file is absent or yields no
		/// fields.
		/// </summary>
		public static Dictionary<string, Dict_t> Load()
		{		
			Dictionary<string, Dict_t> result = new Dictionary<string, Dict_t>();
			foreach(var code in XMLStorage.Codes)
			{
				var cd = Load(code);
				if(cd.Count > 0)
				{
					result[code] = cd;
				}
			}
			return result;
		}

		/// <summary>
		/// Reads all top-level field elements of the text into result; fields inside records are
		/// taken by the nested Parse. On an exception it returns false, keeping whatever was added
		/// before it.
		/// </summary>
		public static bool Parse(DocTypeField.Dict_t result, string xml)
		{
			try
			{
				XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null);
				// No resolver, so external entities or DTDs are not fetched.
				reader.XmlResolver = null;
				while(reader.Read())
				{
					if(reader.NodeType == XmlNodeType.EndElement)
					{
					}
					else
						if(reader.Name == "field")
					{
						DocTypeField f = new DocTypeField();
						if(f.Parse(reader))
						{
							result[f.Name] = f;
						}
					}
				}

				reader.Close();
				return true;
			}
			catch(Exception)
			{
			}

			return false;
		}

		public static void Save(string code, DocTypeField.Dict_t fields)
		{
			Save(code, FullXML(fields));
		}

		/// <summary>
		/// Renames an existing file to a time-stamped backup before writing the new text, so
		/// earlier versions stay on disk.
		/// </summary>
		public static void Save(string code, string xml)
		{
			if(Exists(code))
			{
				File.Move(XMLPath(code), XMLPathTMP(code));
			}

			File.WriteAllText(XMLPath(code), xml);
		}

		/// <summary>
		/// Returns an empty dictionary when the code has no file.
		/// </summary>
		public static Dict_t Load(string code)
		{
			Dict_t result = new Dict_t();
			if(Exists(code))
			{
				var xml = File.ReadAllText(XMLPath(code));
				Parse(result, xml);
			}

			return result;
		}
	}

	public static class XMLStorage
	{
		private static void DownloadData(string path)
		{
			TELBELIA.Persistence.Facade.Cloud.CloudFTPService ftp = new TELBELIA.Persistence.Facade.Cloud.CloudFTPService();

			ProgressForm p = new ProgressForm();
			p.SetTitle("Downloading document forms");
			p.SetText("Downloading...");
			p.Show();
			System.Windows.Forms.Application.DoEvents();

			ftp.Open();			
			ftp.CopyFolder("/regdocs", path, p);
			ftp.Close();

			p.Stop();
		}

		private static string ConfirmationPath(string path)
		{
			return System.IO.Path.Combine(path, "downloaded");
		}
		/// <summary>
		/// Each read checks the folder and, if it is missing, downloads it and shows a message when
		/// it still does not exist; the path is returned either way.
		/// </summary>
		public static string Path
		{
			get
			{
				string p = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
				string path = p + "\\regdocs";

				bool exists = System.IO.Directory.Exists(path);
				if(!exists)
				{
					DownloadData(path);
					exists = System.IO.Directory.Exists(path);
					if(!exists) MessageBox.Show("Can't create directory " + path);
				}
								
				return path; 
			}
			set
			{
			}
		}

		public static System.IO.DirectoryInfo[] Folders
		{
			get
			{
				System.IO.DirectoryInfo dinfo = new System.IO.DirectoryInfo(Path);
				return dinfo.GetDirectories();
			}
		}

		/// <summary>
		/// Folder names are lower-cased, matching CodePath, which lower-cases the code it is given.
		/// </summary>
		public static string[] Codes
		{
			get
			{
				List<string> result = new List<string>();

				System.IO.DirectoryInfo dinfo = new System.IO.DirectoryInfo(Path);
				if(!dinfo.Exists)
					return new string[] {};

				foreach(var d in dinfo.GetDirectories())
					result.Add(d.Name.ToLower());

				return result.ToArray();
			}
		}

		/// <summary>
		/// Trims any trailing backslash so the joined path has exactly one separator.
		/// </summary>
		public static string CodePath(string code)
		{
			return Path.TrimEnd(new char[] { '\\' }) + "\\" + code.ToLower();
		}
	}
}
