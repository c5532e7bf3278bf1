/*
 * Finds documents that a chosen check flags and shows them as paged, landscape reports. A context
 * menu offers one Checker per item; clicking one either loads documents from the local database
 * and runs the checker over each, or, with remote packages, asks a stored procedure for expired or
 * due date fields of active clients. Client names, sources and case managers come from static
 * delegates that the host sets; when a delegate is null, Report falls back to "client N" text.
 * Both reports split rows into 30-row pages, each with a title and header row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using Common.Report.Tool3;
using CMN;

using DBMapper.Service;
using TELBELIA.DomainModel;
using TELBELIA.DomainModel.Common;
using TELBELIA.DomainModel.Cloud.Common;
using TELBELIA.Persistence.Common;
using TELBELIA.Persistence.Facade.Cloud.Common;
using sql;

namespace RegDoc
{
	public class Searcher
	{
		/// <summary>
		/// When true, non-app_f rows show source and case manager columns instead of package and
		/// received date.
		/// </summary>
		public static bool ShowSource = false;

		public static bool UseRemoteIncomingPackages { get; set; }

		/// <summary>
		/// One search, identified by title and form code; subclasses decide which documents match
		/// and how they are loaded, and name the date field and day count for the remote query.
		/// </summary>
		public abstract class Checker
		{
			public TELBELIA.Persistence.Facade.Cloud.Common.LocalClientService Service { get; set; }

			protected string code_;
			public string Code
			{
				get
				{
					return code_;
				}
			}
			private string title_ = "";
			public string Title
			{
				get
				{
					return title_;
				}
			}

			public Checker(string title, string code)
			{
				code_ = code;
				title_ = title;
			}

			public abstract bool Check(Document doc, ref string description);
			public abstract bool Load(IDbConnection conn, DBItem<Document>.List_t result);

			public abstract string DateField { get; }
			public abstract int Days { get; }
			public abstract ExpiredFormFieldType DayType { get; }

			public static CloudConnectionDelegate GetCloudConnection { get; set; }

			/// <summary>
			/// Runs the expired or due stored procedure for the given clients and stamps every
			/// returned row with the query type and form code, which the report later uses to pick
			/// its columns.
			/// </summary>
			public static List<ExpiredFormField> Load(IDbConnection conn, List<int> clientIds, string formCode, string field, int days, ExpiredFormFieldType type)
			{
				var cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = type == ExpiredFormFieldType.Expired ? "telbelia_global.ExpiredIncomingDocumentFields" : "telbelia_global.DueIncomingDocumentFields";
				// Client ids are passed as one comma-joined string, so ids 3 and 7 become "3,7";
				// an empty list sends an empty string.
				database.AddParam(cmd, "clientIds", string.Join(",", clientIds));
				database.AddParam(cmd, "formCode", formCode);
				database.AddParam(cmd, "dateField", field);
				database.AddParam(cmd, "days", days);

				var list = Loader.LoadList<ExpiredFormField>(cmd);
				list.ForEach(l => 
				{
					l.Type = type;
					l.FormCode = formCode;
				});
				return list;
			}

			public delegate bool CheckIfClientIsActive(uint client, DateTime date);
			private static CheckIfClientIsActive active_ = null;
			/// <summary>
			/// Reads as null while OldReports is set, whatever delegate was stored.
			/// </summary>
			public static CheckIfClientIsActive ClientIsActive
			{
				get
				{
					return OldReports ? null : active_;
				}
				set
				{
					active_ = value;
				}
			}

			public static bool OldReports = false;
			public static GetClientName ClientName = null;
			public static GetClientSource ClientSource = null;
			public static GetClientCaseManager ClientCaseManager = null;

			public delegate string GetClientName(uint client);
			public delegate string GetClientSource(uint client, DateTime date);
			public delegate string GetClientCaseManager(uint client);
			public delegate IDbConnection CloudConnectionDelegate();
		}

		/// <summary>
		/// Report over rows from the remote query, sorted by receive date.
		/// </summary>
		public class ExpiredFieldReport : Common.Report.Tool3.Document
		{
			private string title_;
			private List<ExpiredFormField> list_;
			
			public override string Name
			{
				get
				{
					return "search results";
				}
			}

			public ExpiredFieldReport(List<ExpiredFormField> list, string title)
			{
				list_ = list.OrderBy(l => l.ReceiveDate).ToList();
				title_ = title;
			}

			public override void Create()
			{
				Style st = new Style();
				Landscape = true;
				int rows_per_page = 30;
				Page pg = null;
				int rows_on_page = 0;

				foreach (var row in list_)
				{
					// The row counter wraps to zero after rows_per_page rows, so a new page with
					// title and header row starts every 30 rows.
					if (rows_on_page == 0 || pg == null)
					{
						// grow
						pg = AddPage();

						pg.Table.Append(DTime.ToMMddyyyy(DTime.Today, "/") + ": " + title_, st.Bold.Resize(5), 5);

						// The header is chosen from the first row of each page; all rows share one
						// form code because they come from a single Checker.Load call.
						if (!ShowSource || row.FormCode == "app_f")
							pg.Table.Append("Client", st.Bold, "Document", st.Bold, "Package", st.Bold, "Received", st.Bold, "Result", st.Bold);
						else
							pg.Table.Append("Client", st.Bold, "Document", st.Bold, "Source", st.Bold, "Result", st.Bold, "Case manager", st.Bold);
					}

					if (!ShowSource || row.FormCode == "app_f")
						pg.Table.Append(row.ClientName, row.FormTitle, row.PackageTitle, row.ReceiveDate.ToString("MM/dd/yyyy"), row.Description);
					else
						pg.Table.Append(row.ClientName, row.FormTitle, row.SourceName, row.Description, row.CaseManagerName);

					rows_on_page++;

					// drop
					if (rows_on_page >= rows_per_page)
					{
						rows_on_page = 0;
					}
				}

				// Fixes the widths of the five columns on every page after all rows are placed.
				foreach (var pg2 in Pages)
					pg2.Table.SetColumnWidth(Table.Column.SizePolicy.Fixed, 0, 1, 2, 3, 4);
			}
		}

		public class Report : Common.Report.Tool3.Document
		{
			public override string Name
			{
				get
				{
					return "search results";
				}
			}
			private Checker checker_ = null;
			private DBItem<Document>.List_t docs_ = new DBItem<Document>.List_t();

			public Report(Checker checker)
			{
				checker_ = checker;
			}

			/// <summary>
			/// Clears the previous results first so repeated loads do not pile up documents.
			/// </summary>
			public bool Load(IDbConnection conn)
			{
				docs_.Clear();
				return checker_.Load(conn, docs_);
			}

			public override void Create()
			{
				Style st = new Style();
				Landscape = true;
				int rows_per_page = 30;
				Page pg = null;
				int rows_on_page = 0;

				var code = checker_.Code;

				// Only documents the checker accepts become rows, each with the description the
				// checker wrote.
				var result = Check(docs_.ToArray(), checker_);

				// fill lines
				foreach (var row in result)
				{
					// Pages break as in ExpiredFieldReport; 65 results give pages of 30, 30 and 5
					// rows, and the header here depends on the checker's code, not on the row.
					if (rows_on_page == 0 || pg == null)
					{
						// grow
						pg = AddPage();

						pg.Table.Append(DTime.ToMMddyyyy(DTime.Today, "/") + ": " + checker_.Title, st.Bold.Resize(5), 5);

						if (!ShowSource || code == "app_f")
							pg.Table.Append("Client", st.Bold, "Document", st.Bold, "Package", st.Bold, "Received", st.Bold, "Result", st.Bold);
						else
							pg.Table.Append("Client", st.Bold, "Document", st.Bold, "Source", st.Bold, "Result", st.Bold, "Case manager", st.Bold);
					}

					// fill
					string source = Checker.ClientSource == null ?
						"client " + row.Doc.ClientId : 
						Checker.ClientSource(row.Doc.ClientId, row.Doc.Received);

					string caseManager = Checker.ClientCaseManager == null ?
						"client " + row.Doc.ClientId :
						Checker.ClientCaseManager(row.Doc.ClientId);

					string clientName = Checker.ClientName == null ?
						"client " + row.Doc.ClientId :
						Checker.ClientName(row.Doc.ClientId);

					// The package column shows the title of the document type's parent.
					var parentDocType = DocType.Get(row.Doc.DocumentType.ParentId);

					if (!ShowSource || code == "app_f")
						pg.Table.Append(
						clientName,
						row.Doc.DocumentType.Title,
						parentDocType.Title,
						DTime.ToMMddyyyy(row.Doc.Received, "/"),
						row.Description);
					else
						pg.Table.Append(
						clientName,
						row.Doc.DocumentType.Title,
						source,
						row.Description,
						caseManager);

					rows_on_page++;

					// drop
					if (rows_on_page >= rows_per_page)
					{
						rows_on_page = 0;
					}
				}

				foreach (var pg2 in Pages)
					pg2.Table.SetColumnWidth(Table.Column.SizePolicy.Fixed, 0, 1, 2, 3, 4);
			}
		}

		public class Result
		{
			public Document Doc = null;
			public string Title = "";
			public string Description = "";
		}

		/// <summary>
		/// Gives each checker the service before adding it as a menu item, so the click handler can
		/// reach it; no menu appears for an empty list.
		/// </summary>
		public static void MenuReport(Checker[] list, Control c, Point location, LocalClientService service)
		{
			var menu = new ContextMenu();

			foreach (var check in list)
			{
				check.Service = service;
				var item = new MenuItem(check.Title);
				item.Tag = check;

				item.Click += new EventHandler(MenuReportClick);
				menu.MenuItems.Add(item);
			}

			if (menu.MenuItems.Count > 0)
			{
				menu.Show(c, location);
			}
		}

		private static void MenuReportClick(object sender, EventArgs e)
		{
			Checker check = (sender as MenuItem).Tag as Checker;
			if (check != null)
			{
				// Without remote packages, documents come from the local connection and are
				// filtered by Checker.Check.
				if (!UseRemoteIncomingPackages)
				{
					// open db
					Searcher.Report rep = new Searcher.Report(check);
					rep.Load(Adapt.Open);
					rep.Preview();
				}
				else
				{
					// The remote query needs a date field, a service and a positive day count,
					// otherwise nothing is shown.
					if (string.IsNullOrEmpty(check.DateField) || check.Service == null || check.Days <= 0)
						return;

					var activities = check.Service.GetAllActivities(null);
					var clientIds = check.Service.GetActiveClientIds(activities, DateTime.Today, DateTime.Today);
					var clients = check.Service.GetSelectedClients(clientIds, null);
					// Grouping by Medicaid number and keeping the first client of each group
					// avoids duplicate keys in the dictionary.
					var commonClients = CommonClientFacade.GetClients(clients.Select(x => x.Medicaid).ToList()).GroupBy(x => x.Medicaid).ToDictionary(x => x.Key, x => x.First());
					// Only clients with a remote id can be matched to rows from the cloud query.
					var localClients = clients.Where(x => x.RemoteId.HasValue).ToList();
					var list = Checker.Load(Checker.GetCloudConnection(), localClients.Select(x => x.RemoteId.Value).ToList(), check.Code, check.DateField, check.Days, check.DayType);

					var shown = new List<ExpiredFormField>();
					foreach (var l in list)
					{
						var client = localClients.FirstOrDefault(c => c.RemoteId == l.ClientId);
						if (client == null) continue;

						// Activity is tested on the receive date plus the day count; with a 30-day
						// check, a document received on day D needs the client active on day D+30.
						bool isActive = check.Service.IsActiveOnDate(activities, client.ClientId, l.ReceiveDate.AddDays(check.Days));

						// Inactive or unmatched rows are skipped here and left out of the report.
						if (!isActive)
							continue;

						l.ClientName = client?.FullName;
						// The source is the provider name of the shared client with the same
						// Medicaid number, or empty when there is none.
						l.SourceName = client != null && !string.IsNullOrEmpty(client.Medicaid) && commonClients.ContainsKey(client.Medicaid) ? commonClients[client.Medicaid].ProviderName : "";
						l.CaseManagerName = Checker.ClientCaseManager == null ? "" : Checker.ClientCaseManager((uint)client.ClientId);
						shown.Add(l);
					}

					// MAKEREPORT
					var report = new ExpiredFieldReport(shown, check.Title);
					report.Preview();
				}
			}
		}

		/// <summary>
		/// Runs the checker on each document and keeps one Result per accepted document, titled
		/// with the checker's title; rejected documents are dropped.
		/// </summary>
		public static Result[] Check(Document[] docs, Checker check)
		{
			List<Result> result = new List<Result>();

			foreach (var d in docs)
			{
				string description = "";
				bool checkOk = check.Check(d, ref description);
				if (checkOk)
				{
					Result res = new Result();
					res.Title = check.Title;
					res.Description = description;
					res.Doc = d;
					result.Add(res);					
				}
			}
			return result.ToArray();
		}	
	}
}
