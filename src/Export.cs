/*
 * Turns a client's locally stored documents into SQL scripts that recreate them as dataform
 * packages in the telbelia_global schema, returning one script per document. Each script looks up
 * definition ids by title and code into session variables. It then deletes any earlier incoming
 * package with the same key, along with its child forms and their fields. Last, it inserts the
 * package row, one form row per child document and one field row per non-null typed value. The
 * scripts chain ids through @variables and LAST_INSERT_ID, so each must run whole, in order, on
 * one connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CMN;
using TELBELIA;

namespace RegDoc
{
	public class Export
	{
		/// <summary>
		/// Doubles backslashes first and then single quotes, so the text fits inside a
		/// single-quoted SQL literal: it's becomes it''s and a\b becomes a\\b. Null passes through,
		/// and null interpolates as empty text.
		/// </summary>
		private static string Escape(string value)
		{
			return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
		}

		/// <summary>
		/// Builds three deletes for the package keyed by uniqueId: the field rows of its child
		/// forms, the child forms, then the package row itself, so children go before the row they
		/// point to. Only packages whose definition groupcode is 'Incoming Package' match. The
		/// extra select from a derived table (k) lets MySQL delete from dataform while selecting
		/// from dataform.
		/// </summary>
		private static string RemoveExistingPackage(string uniqueId)
		{
			string sql = "delete from dataformfield where dataformid in (";
			sql += "select f.dataformid from dataform f inner join dataform p on p.dataformid = f.parentdataformid ";
			sql += "inner join dataformdefinition fd on fd.dataformdefinitionid = p.dataformdefinitionid ";
			sql += $"where fd.groupcode = 'Incoming Package' and p.uniqueId='{uniqueId}'); ";
			sql += "delete from dataform where dataformid in (";
			sql += "select dataformid from (select f.dataformid from dataform f inner join dataform p on p.dataformid = f.parentdataformid ";
			sql += "inner join dataformdefinition fd on fd.dataformdefinitionid = p.dataformdefinitionid ";
			sql += $"where fd.groupcode = 'Incoming Package' and p.uniqueId='{uniqueId}') k);";
			sql += "delete from dataform where dataformid in (";
			sql += "select dataformid from (select dataformid from dataform p inner join dataformdefinition fd on fd.dataformdefinitionid = p.dataformdefinitionid ";
			sql += $"where fd.groupcode = 'Incoming Package' and p.uniqueId='{uniqueId}') k);";
			return sql;
		}

		/// <summary>
		/// Loads the client's documents for the subgroup and builds one script per document. The
		/// remoteId is written as clientid on every inserted row.
		/// </summary>
		public static List<string> ExportClientFields(uint clientId, int remoteId, DocType[] typeList, DocType.SubGroup subgroup)
		{
			var scripts = new List<string>();
			string database = Adapt.Open.Database;
			
			var documents = new DBItem<Document>.Dict_t();
			// documents
			Document.Load(Adapt.Open, clientId, new uint[0], documents, subgroup, true);

			foreach (var document in documents.Values)
			{
				// The package key is the database, the remote client id, the received day and the
				// package's own id, for example "db-42-yyyy-MM-dd-7". Rerunning the script replaces
				// the package with the same key, and another package of that day keeps its own.
				string uniqueId = $"{database}-{remoteId}-{document.Received.ToString("yyyy-MM-dd")}-{document.Id}";
				// When no user matches the record's user, the name is null and the SQL gets an
				// empty string for usercreate and userupdate.
				var createUser = Escape(CMN.User.GetUser(document.UserRecord)?.Name);
				var createDate = document.DateRecord;

				var title = document.DocumentType.Title;
				// Two package titles are rewritten so the lookup below finds the matching
				// definition title. Any other title is used unchanged.
				title = title.Replace("Reevaluation (Short Package)", "Reevaluation FAITH");
				title = title.Replace("Reevaluation (Long Package)", "Reevaluation ZENRATRO");

				// With several definitions of the same title, limit 1 keeps one of them.
				string docSql = $"SET @packageDefinitionId = (select dataformdefinitionid from telbelia_global.dataformdefinition where title = '{Escape(title)}' limit 1);\n";
				docSql += $"SET @packageId = (select dataformid from dataform where uniqueId='{uniqueId}' limit 1);\n";
				docSql += RemoveExistingPackage(uniqueId) + "\n";

				docSql += "INSERT INTO telbelia_global.dataform(dataformdefinitionid, isactive, usercreate, datecreate, userupdate, dateupdate, clientid, receivedate, status, uniqueId)\n";
				// Status is 4 only when the document is both a full package and entry-completed,
				// otherwise 1. Every date is written as yyyy-MM-dd, so the time of day is dropped.
				docSql += $"VALUES(@packageDefinitionId, 1, '{createUser}', '{createDate.ToString("yyyy-MM-dd")}', '{createUser}', '{createDate.ToString("yyyy-MM-dd")}',{remoteId}," +
					$"'{document.Received.ToString("yyyy-MM-dd")}',{(document.FullPackage && document.EntryCompleted ? 4 : 1)}, '{uniqueId}');\n";

				// Captures the new package row's id so each child form row can point to it through
				// parentdataformid.
				docSql += "SET @packageId = (SELECT LAST_INSERT_ID());\n";

				if (document.Children.Any())
				{
					foreach (var child in document.Children.Values)
					{
						createUser = Escape(CMN.User.GetUser(child.UserRecord)?.Name);
						createDate = child.DateRecord;
						// The form definition must match the child's title and belong to the
						// package definition found above.
						docSql += $"SET @formDefinitionId = (select dataformdefinitionid from telbelia_global.dataformdefinition where title = '{Escape(child.DocumentType.Title)}' and parentdefinitionid = @packageDefinitionId limit 1);\n";
						docSql += $"INSERT INTO telbelia_global.dataform(dataformdefinitionid, isactive, usercreate, datecreate, userupdate, dateupdate, clientid, receivedate, status, parentdataformid)\n";
						docSql += $"VALUES(@formDefinitionId, 1, '{createUser}', '{createDate.ToString("yyyy-MM-dd")}', '{createUser}', '{createDate.ToString("yyyy-MM-dd")}',{remoteId}," +
							$"'{child.Received.ToString("yyyy-MM-dd")}',{(document.FullPackage && document.EntryCompleted ? 4 : 1)}, @packageId);\n";
						// Keeps the new form row's id for the field inserts that follow.
						docSql += "SET @formId = (SELECT LAST_INSERT_ID());\n";

						foreach (var type in child.DocumentType.FieldTypes.Keys)
						{
							var fieldType = child.DocumentType.FieldTypes[type];
							var value = child.Data.get(type);
							// Fields with no stored value get no row.
							if(value == null) continue;
							// The field definition is looked up by field code within this form's
							// definition.
							docSql += $"SET @fieldDefinitionId = (SELECT dataformfielddefinitionid from telbelia_global.dataformfielddefinition where code = '{Escape(type)}' and dataformDefinitionid = @formDefinitionId);\n";
							switch (fieldType.Type)
							{
								case "date":
									docSql += $"INSERT INTO telbelia_global.dataformfield(dataformid, dataformfielddefinitionid,datevalue) values(@formId, @fieldDefinitionId, '{child.Data.getDate(type).Value.ToString("yyyy-MM-dd")}');\n";
									break;
								case "string":
									docSql += $"INSERT INTO telbelia_global.dataformfield(dataformid, dataformfielddefinitionid,stringvalue) values(@formId, @fieldDefinitionId, '{Escape(child.Data.getString(type))}');\n";
									break;
								case "bool":
									// A bool is stored as '1' or '0'.
									docSql += $"INSERT INTO telbelia_global.dataformfield(dataformid, dataformfielddefinitionid,booleanvalue) values(@formId, @fieldDefinitionId, '{(child.Data.getBool(type) ? "1" : "0")}');\n";
									break;
								// Field types other than date, string and bool get no insert,
								// though the definition lookup above is still emitted.
								default:

									break;
							}
						}
					}
				}
				scripts.Add(docSql);
			}

			return scripts;
		}

		public Export()
		{
		}
	}
}
