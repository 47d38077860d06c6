// Stand-in for the monitoring server, service ClientMonSvr, Reports part: answers get_report_criteria,
// get_changed_machines, get_custom_captions and get_report_data from the store's <clients> and
// <categories>, and from the earlier category snapshots in <reports> (AmServerSeed\reports.xml) that a
// compare report sets against the current resources. Report data is a DataSet "Reports" written as XML
// with an inline schema. A category's items form instances: an item whose caption the current instance
// already holds starts the next one; subitems join their item's instance.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		private static readonly string[] ReportStates = new string[]{ "Normal", "Changed", "New", "Terminated" };

		// Names and captions as report tables and columns carry them (element names, XPath steps).
		private static string ReportName(string text)
		{
			StringBuilder name = new StringBuilder();
			foreach ( char c in text )
			{
				if ( char.IsLetterOrDigit(c) || ' ' == c || '_' == c )
					name.Append(c);
			}
			return name.ToString().Trim();
		}

		// The store's categories, then "Custom Data" (the clients' custom fields) under the next free cid.
		private ArrayList ReportCategories()
		{
			ArrayList list = new ArrayList();
			int top = 1;
			foreach ( XmlElement category in Area("categories").SelectNodes("category") )
			{
				list.Add(category);
				top = Math.Max(top, int.Parse(category.GetAttribute("cid")));
			}
			XmlElement custom = Store.CreateElement("category");
			custom.SetAttribute("cid", (top + 1).ToString());
			custom.SetAttribute("parent-cid", "0");
			custom.SetAttribute("display-name", "Custom Data");
			custom.SetAttribute("fullpath", "/details/custom/data");
			list.Add(custom);
			return list;
		}

		private XmlElement ReportCategory(string cid)
		{
			foreach ( XmlElement category in ReportCategories() )
			{
				if ( cid == category.GetAttribute("cid") )
					return category;
			}
			return null;
		}

		private static ArrayList Instances(XmlNodeList items)
		{
			ArrayList list = new ArrayList();
			ArrayList current = null;
			foreach ( XmlElement item in items )
			{
				if ( null == current || null != Field(current, ReportName(item.GetAttribute("caption"))) )
					list.Add(current = new ArrayList());
				current.Add(item);
				foreach ( XmlElement sub in item.SelectNodes("subitem") )
					current.Add(sub);
			}
			return list;
		}

		private ArrayList Instances(XmlElement client, XmlElement category)
		{
			if ( "Custom Data" == category.GetAttribute("display-name") )
				return Instances(client.SelectNodes("custom-data/custom[@obsolete!='1']"));
			return Instances(client.SelectNodes("resources" + category.GetAttribute("fullpath").Substring("/details".Length) + "/item"));
		}

		// The element of an instance whose caption gives column, or null.
		private static XmlElement Field(ArrayList instance, string column)
		{
			foreach ( XmlElement field in instance )
			{
				if ( column == ReportName(field.GetAttribute("caption")) )
					return field;
			}
			return null;
		}

		private ArrayList ReportColumns(XmlElement category)
		{
			ArrayList columns = new ArrayList();
			foreach ( XmlElement client in Area("clients").SelectNodes("client") )
			{
				foreach ( ArrayList instance in Instances(client, category) )
				{
					foreach ( XmlElement field in instance )
					{
						string name = ReportName(field.GetAttribute("caption"));
						if ( "" != name && !columns.Contains(name) )
							columns.Add(name);
					}
				}
			}
			return columns;
		}

		[ServiceFunction("ClientMonSvr", "get_report_criteria")]
		string GetReportCriteria(XmlDocument parameters)
		{
			StringBuilder categories = new StringBuilder("<category cid='0' parent-cid='-1' display-name='Root' fullpath='/details'/>");
			StringBuilder columns = new StringBuilder();
			foreach ( XmlElement category in ReportCategories() )
			{
				// cid 1 is the criteria tree's second root: the view draws its children at top level.
				if ( "1" == category.GetAttribute("cid") || "false" == category.GetAttribute("reported") )
					continue;
				categories.AppendFormat("<category cid='{0}' parent-cid='{1}' display-name='{2}' fullpath='{3}'/>", category.GetAttribute("cid"),
					category.GetAttribute("parent-cid"), SecurityElement.Escape(category.GetAttribute("display-name")), SecurityElement.Escape(category.GetAttribute("fullpath")));
				foreach ( string column in ReportColumns(category) )
					columns.AppendFormat("<column cid='{0}' name='{1}'/>", category.GetAttribute("cid"), SecurityElement.Escape(column));
			}
			return Reply("get_report_criteria", "<machine_detail><categories>" + categories + "</categories><columns>" + columns + "</columns></machine_detail>");
		}

		// The latest snapshot of a client's category, or null.
		private XmlElement Snapshot(string aid, string path)
		{
			XmlElement latest = null;
			foreach ( XmlElement snapshot in Area("reports").SelectNodes("snapshot[@aid=" + Literal(aid) + " and @path=" + Literal(path) + "]") )
			{
				if ( null == latest || int.Parse(snapshot.GetAttribute("hid")) > int.Parse(latest.GetAttribute("hid")) )
					latest = snapshot;
			}
			return latest;
		}

		[ServiceFunction("ClientMonSvr", "get_changed_machines")]
		string GetChangedMachines(XmlDocument parameters)
		{
			StringBuilder machines = new StringBuilder();
			foreach ( XmlElement client in Area("clients").SelectNodes("client[@changed-state='1']") )
			{
				string aid = client.GetAttribute("aid");
				machines.AppendFormat("<machine aid='{0}'>", aid);
				foreach ( XmlElement changed in client.SelectNodes("changed-cat/category") )
				{
					XmlElement category = (XmlElement)Area("categories").SelectSingleNode("category[@fullpath=" + Literal(changed.GetAttribute("path")) + "]");
					XmlElement snapshot = Snapshot(aid, changed.GetAttribute("path"));
					if ( null != category )
						machines.AppendFormat("<category cid='{0}' hid='{1}'/>", category.GetAttribute("cid"), null == snapshot ? "0" : snapshot.GetAttribute("hid"));
				}
				machines.Append("</machine>");
			}
			return Reply("get_changed_machines", "<machines>" + machines + "</machines>");
		}

		[ServiceFunction("ClientMonSvr", "get_custom_captions")]
		string GetCustomCaptions(XmlDocument parameters)
		{
			Hashtable seen = new Hashtable();
			StringBuilder data = new StringBuilder();
			foreach ( XmlElement custom in Area("clients").SelectNodes("client/custom-data/custom[@obsolete!='1']") )
			{
				if ( null != seen[custom.GetAttribute("custom-id")] )
					continue;
				seen[custom.GetAttribute("custom-id")] = custom;
				data.AppendFormat("<data id='{0}' caption='{1}'/>", SecurityElement.Escape(custom.GetAttribute("custom-id")), SecurityElement.Escape(custom.GetAttribute("caption")));
			}
			return Reply("get_custom_captions", "<customdata>" + data + "</customdata>");
		}

		/// <summary>
		/// A client's values for a column: "Machine Name", "State", "Last Update", "CID:Column" of a
		/// category, "custom:ID" or the caption of a custom field.
		/// </summary>
		private ArrayList ReportValues(XmlElement client, string column)
		{
			ArrayList values = new ArrayList();
			int colon = column.IndexOf(':');
			XmlElement category = colon > 0 ? ReportCategory(column.Substring(0, colon)) : null;
			if ( "Machine Name" == column )
				values.Add(client.GetAttribute("machine-name"));
			else if ( "State" == column )
				values.Add(ReportStates[int.Parse(client.GetAttribute("changed-state"))]);
			else if ( "Last Update" == column )
				values.Add(client.GetAttribute("regist-time"));
			else if ( null != category )
			{
				foreach ( ArrayList instance in Instances(client, category) )
				{
					XmlElement field = Field(instance, ReportName(column.Substring(colon + 1)));
					if ( null != field )
						values.Add(field.GetAttribute("value"));
				}
			}
			else
			{
				string match = column.StartsWith("custom:") ? "@custom-id=" + Literal(column.Substring(7)) : "@caption=" + Literal(column);
				foreach ( XmlElement custom in client.SelectNodes("custom-data/custom[" + match + "]") )
					values.Add(custom.GetAttribute("value"));
			}
			return values;
		}

		// Numbers by their leading figure ("512 MB"), anything else as text.
		private static int CompareReportValues(string a, string b)
		{
			double x, y;
			if ( double.TryParse(a.Split(' ')[0], out x) && double.TryParse(b.Split(' ')[0], out y) )
				return x.CompareTo(y);
			return string.Compare(a, b, true);
		}

		private static bool MatchReportValue(string value, string operation, string data)
		{
			int order = CompareReportValues(value, data);
			switch ( operation )
			{
				case "EQ":	return 0 == order;
				case "NEQ":	return 0 != order;
				case "M":	return order > 0;
				case "MEQ":	return order >= 0;
				case "L":	return order < 0;
				case "LEQ":	return order <= 0;
				case "LIKE":	return value.ToLower().IndexOf(data.Replace("%", "").ToLower()) >= 0;
			}
			throw new CAmServerException(string.Format("Unknown filter operation '{0}'.", operation));
		}

		private class CReportOrder : IComparer
		{
			private CAmServerStub server;
			private string column;

			public CReportOrder(CAmServerStub server, string column)
			{
				this.server = server;
				this.column = column;
			}

			private string Key(object client)
			{
				ArrayList values = server.ReportValues((XmlElement)client, column);
				return values.Count > 0 ? (string)values[0] : "";
			}

			public int Compare(object a, object b)
			{
				int order = CompareReportValues(Key(a), Key(b));
				return 0 != order ? order : string.Compare(((XmlElement)a).GetAttribute("machine-name"), ((XmlElement)b).GetAttribute("machine-name"));
			}
		}

		/// <summary>
		/// The requested machines (every client not terminated when none is named) that pass the filter,
		/// in the requested order.
		/// </summary>
		private ArrayList ReportMachines(XmlDocument parameters)
		{
			ArrayList machines = new ArrayList();
			string[] aids = Params(parameters, "aid");
			string filter = Param(parameters, "filter");
			foreach ( XmlElement client in Area("clients").SelectNodes("client") )
			{
				if ( 0 == aids.Length ? "3" == client.GetAttribute("changed-state") : Array.IndexOf(aids, client.GetAttribute("aid")) < 0 )
					continue;
				bool match = null == filter || "" == filter;
				if ( !match )
				{
					foreach ( string value in ReportValues(client, filter) )
						match |= MatchReportValue(value, RequiredParam(parameters, "operation"), Param(parameters, "filter_value"));
				}
				if ( match )
					machines.Add(client);
			}
			string order = Param(parameters, "order");
			machines.Sort(new CReportOrder(this, null == order || "" == order ? "Machine Name" : order));
			return machines;
		}

		private XmlElement ExistingReportCategory(string cid)
		{
			XmlElement category = ReportCategory(cid);
			if ( null == category )
				throw new CAmServerException(string.Format("Category '{0}' does not exist.", cid));
			return category;
		}

		// Display name of a category's parent, or its own at top level.
		private string ReportGroup(XmlElement category)
		{
			XmlElement parent = ReportCategory(category.GetAttribute("parent-cid"));
			return ReportName((null == parent ? category : parent).GetAttribute("display-name"));
		}

		private void AllComputersReport(DataSet report, XmlDocument parameters, ArrayList machines)
		{
			foreach ( string cid in Params(parameters, "cid") )
			{
				XmlElement category = ExistingReportCategory(cid);
				string name = ReportName(category.GetAttribute("display-name"));
				string table = (category.GetAttribute("parent-cid") == "0" ? name : ReportGroup(category) + "_" + name).Replace(' ', '_');
				ArrayList columns = ReportColumns(category);
				if ( 0 == columns.Count || report.Tables.Contains(table) )
					continue;
				DataTable data = report.Tables.Add(table);
				data.Columns.Add("MachineName");
				data.Columns.Add("CountName", typeof(int));
				foreach ( string column in columns )
					data.Columns.Add(cid + ":" + name + ":" + column);
				foreach ( XmlElement client in machines )
				{
					ArrayList instances = Instances(client, category);
					foreach ( ArrayList instance in instances )
					{
						DataRow row = data.NewRow();
						row[0] = client.GetAttribute("machine-name");
						row[1] = instance == instances[0] ? instances.Count : 0;
						for ( int i = 0; i < columns.Count; i++ )
						{
							XmlElement field = Field(instance, (string)columns[i]);
							row[i + 2] = null == field ? "" : field.GetAttribute("value");
						}
						data.Rows.Add(row);
					}
				}
			}

			// The last table counts the machines by each value of the summary column.
			string summary = Param(parameters, "summary");
			if ( null == summary || "" == summary )
				summary = "Machine Name";
			int colon = summary.IndexOf(':');
			XmlElement summed = colon > 0 ? ReportCategory(summary.Substring(0, colon)) : null;
			DataTable sums = report.Tables.Add("Summary");
			sums.Columns.Add(null == summed ? summary : summed.GetAttribute("cid") + ":" + ReportName(summed.GetAttribute("display-name")) + ":" + ReportName(summary.Substring(colon + 1)));
			sums.Columns.Add("Count", typeof(int));
			Hashtable rows = new Hashtable();
			foreach ( XmlElement client in machines )
			{
				Hashtable seen = new Hashtable();
				foreach ( string value in ReportValues(client, summary) )
				{
					if ( null != seen[value] )
						continue;
					seen[value] = value;
					DataRow row = (DataRow)rows[value];
					if ( null == row )
						rows[value] = row = sums.Rows.Add(new object[]{ value, 0 });
					row[1] = (int)row[1] + 1;
				}
			}
		}

		private void SingleComputerReport(DataSet report, XmlDocument parameters, XmlElement client)
		{
			foreach ( string cid in Params(parameters, "cid") )
			{
				XmlElement category = ExistingReportCategory(cid);
				ArrayList instances = Instances(client, category);
				string table = ReportGroup(category) + ":" + ReportName(category.GetAttribute("display-name"));
				if ( 0 == instances.Count || report.Tables.Contains(table) )
					continue;
				DataTable data = report.Tables.Add(table);
				foreach ( string column in new string[]{ "tb_ItemCategory_1.DisplayName", "tb_ItemCategory.DisplayName", "Parent_CID", "CID" } )
					data.Columns.Add(column);
				data.Columns.Add("DID", typeof(int));
				data.Columns.Add("ColumnHeader");
				data.Columns.Add("Data");
				for ( int i = 0; i < instances.Count; i++ )
				{
					foreach ( XmlElement field in (ArrayList)instances[i] )
						data.Rows.Add(new object[]{ table.Split(':')[0], table.Split(':')[1], category.GetAttribute("parent-cid"), cid, i + 1, field.GetAttribute("caption"), field.GetAttribute("value") });
				}
			}
		}

		// Each changed category ("cid:hid") set against its snapshot hid; every instance lists every caption.
		private void CompareReport(DataSet report, XmlDocument parameters, XmlElement client)
		{
			foreach ( string changed in Params(parameters, "changed") )
			{
				string[] ids = changed.Split(':');
				XmlElement category = ExistingReportCategory(ids[0]);
				XmlElement snapshot = (XmlElement)Area("reports").SelectSingleNode("snapshot[@hid=" + Literal(ids[1]) + "]");
				ArrayList before = null == snapshot ? new ArrayList() : Instances(snapshot.SelectNodes("item"));
				ArrayList now = Instances(client, category);
				ArrayList captions = new ArrayList();
				foreach ( ArrayList instance in now.Count > 0 ? now : before )
				{
					foreach ( XmlElement field in instance )
					{
						if ( !captions.Contains(field.GetAttribute("caption")) )
							captions.Add(field.GetAttribute("caption"));
					}
				}
				string table = ReportGroup(category) + ":" + ReportName(category.GetAttribute("display-name")) + ":[" + client.GetAttribute("machine-name") + "]";
				if ( report.Tables.Contains(table) )
					continue;
				DataTable data = report.Tables.Add(table);
				data.Columns.Add("DID", typeof(int));
				data.Columns.Add("ColumnHeader");
				data.Columns.Add("BeforeData");
				data.Columns.Add("NowData");
				for ( int i = 0; i < Math.Max(before.Count, now.Count); i++ )
				{
					foreach ( string caption in captions )
					{
						XmlElement was = i < before.Count ? Field((ArrayList)before[i], ReportName(caption)) : null;
						XmlElement is_ = i < now.Count ? Field((ArrayList)now[i], ReportName(caption)) : null;
						data.Rows.Add(new object[]{ i + 1, caption, null == was ? "" : was.GetAttribute("value"), null == is_ ? "" : is_.GetAttribute("value") });
					}
				}
			}
		}

		/// <summary>
		/// type all | single | compare | last_update; aid (machines; single and compare take the first),
		/// cid (categories of all and single), changed ("cid:hid", compare), summary, order, filter with
		/// operation and filter_value (columns as ReportValues reads them).
		/// </summary>
		[ServiceFunction("ClientMonSvr", "get_report_data")]
		string GetReportData(XmlDocument parameters)
		{
			string type = RequiredParam(parameters, "type");
			DataSet report = new DataSet("Reports");
			ArrayList machines = ReportMachines(parameters);
			if ( "all" == type )
				AllComputersReport(report, parameters, machines);
			else if ( "last_update" == type )
			{
				DataTable data = report.Tables.Add("LastUpdate");
				foreach ( string column in new string[]{ "MachineName", "AID", "State", "LastUpdate" } )
					data.Columns.Add(column);
				foreach ( XmlElement client in machines )
					data.Rows.Add(new object[]{ client.GetAttribute("machine-name"), client.GetAttribute("aid"), ReportValues(client, "State")[0], client.GetAttribute("regist-time") });
			}
			else if ( "single" == type || "compare" == type )
			{
				XmlElement client = (XmlElement)Area("clients").SelectSingleNode("client[@aid=" + Literal(RequiredParam(parameters, "aid")) + "]");
				if ( null == client )
					throw new CAmServerException("The computer does not exist.");
				if ( "single" == type )
					SingleComputerReport(report, parameters, client);
				else
					CompareReport(report, parameters, client);
			}
			else
				throw new CAmServerException(string.Format("Unknown report type '{0}'.", type));

			StringWriter text = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			using ( XmlWriter writer = XmlWriter.Create(text, settings) )
				report.WriteXml(writer, XmlWriteMode.WriteSchema);
			return Reply("get_report_data", "<report>" + text + "</report>");
		}
	}
}
