// Stand-in for the monitoring server, service ClientMonSvr, client tree part: answers
// refresh_client_list, get_client_list, get_category_detail, get_resources, accept_client_data,
// terminate_client and set_category_monitored from the store's <clients> and <categories> (seeded by
// AmServerSeed\clients.xml and categories.xml). Accepting or terminating changes a client's
// changed-state; set_category_monitored keeps the categories' monitored flags; refresh keeps the store.
// get_client_record and get_client_resources answer the Generate Report dialog (CExportClientInfo)
// for the client its machine-name names.
using System;
using System.Xml;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		private XmlElement ExistingClient(string postalCode)
		{
			XmlElement client = (XmlElement)Area("clients").SelectSingleNode("client[@postal-code=" + Literal(postalCode) + "]");
			if ( null == client )
				throw new CAmServerException(string.Format("Client '{0}' does not exist.", postalCode));
			return client;
		}

		// The client the request's machine-name names. No such client ends in the query's error
		// (QueryError), not in a reply.
		private XmlElement NamedClient(XmlDocument parameters)
		{
			string name = RequiredParam(parameters, "machine-name");
			XmlElement client = (XmlElement)Area("clients").SelectSingleNode("client[@machine-name=" + Literal(name) + "]");
			if ( null == client )
				throw new ArgumentException(string.Format("No client is named '{0}'.", name));
			return client;
		}

		// Sets a client's changed-state and empties its changed-cat.
		private void SetClientState(XmlElement client, int state)
		{
			client.SetAttribute("changed-state", state.ToString());
			XmlElement cats = (XmlElement)client.SelectSingleNode("changed-cat");
			if ( null != cats )
				cats.IsEmpty = true;
		}

		[ServiceFunction("ClientMonSvr", "refresh_client_list")]
		string RefreshClientList(XmlDocument parameters)
		{
			return Reply("refresh_client_list", true, "");
		}

		[ServiceFunction("ClientMonSvr", "get_client_list")]
		string GetClientList(XmlDocument parameters)
		{
			XmlElement clients = (XmlElement)Area("clients").CloneNode(true);
			foreach ( XmlNode resources in clients.SelectNodes("client/resources") )
				resources.ParentNode.RemoveChild(resources);
			return Reply("get_client_list", "<clients>" + clients.InnerXml + "</clients>");
		}

		[ServiceFunction("ClientMonSvr", "get_client_record")]
		string GetClientRecord(XmlDocument parameters)
		{
			XmlElement client = (XmlElement)NamedClient(parameters).CloneNode(true);
			XmlNode resources = client.SelectSingleNode("resources");
			if ( null != resources )
				client.RemoveChild(resources);
			return Reply("get_client_record", client.OuterXml);
		}

		// Every section of the client's resources, as the agent's /details holds them.
		[ServiceFunction("ClientMonSvr", "get_client_resources")]
		string GetClientResources(XmlDocument parameters)
		{
			XmlNode resources = NamedClient(parameters).SelectSingleNode("resources");
			return Reply("get_client_resources", null == resources ? "" : resources.InnerXml);
		}

		[ServiceFunction("ClientMonSvr", "get_category_detail")]
		string GetCategoryDetail(XmlDocument parameters)
		{
			string body = "";
			foreach ( XmlElement category in Area("categories").SelectNodes("category") )
			{
				bool match = true;
				foreach ( string flag in new string[]{ "viewed", "monitored", "reported" } )
				{
					string value = Param(parameters, flag);
					if ( null != value && "any" != value && value != category.GetAttribute(flag) )
						match = false;
				}
				if ( match )
					body += category.OuterXml;
			}
			return Reply("get_category_detail", "<categories>" + body + "</categories>");
		}

		[ServiceFunction("ClientMonSvr", "get_resources")]
		string GetResources(XmlDocument parameters)
		{
			XmlElement client = ExistingClient(RequiredParam(parameters, "id"));
			string path = RequiredParam(parameters, "path");
			if ( !path.StartsWith("/details/") )
				throw new CAmServerException(string.Format("Path '{0}' is not under /details/.", path));

			string[] parts = path.Substring("/details/".Length).Split('/');
			foreach ( string part in parts )
				XmlConvert.VerifyName(part);
			XmlNode section = client.SelectSingleNode("resources/" + string.Join("/", parts));
			if ( null != section )
				section = PermittedByLicenses(client, section.CloneNode(true));
			string body = null == section ? "" : section.InnerXml;
			for ( int i = parts.Length - 1; i >= 0; i-- )
				body = "<" + parts[i] + ">" + body + "</" + parts[i] + ">";

			XmlElement rec = Store.CreateElement("client");
			foreach ( string attr in new string[]{ "aid", "postal-code", "changed-state", "status" } )
				rec.SetAttribute(attr, client.GetAttribute(attr));
			XmlNode cats = client.SelectSingleNode("changed-cat");
			if ( null != cats )
				rec.AppendChild(cats.CloneNode(true));
			return Reply("get_resources", rec.OuterXml + body);
		}

		[ServiceFunction("ClientMonSvr", "accept_client_data")]
		string AcceptClientData(XmlDocument parameters)
		{
			foreach ( string id in Params(parameters, "id") )
			{
				XmlElement client = ExistingClient(id);
				string state = client.GetAttribute("changed-state");
				if ( "1" == state || "2" == state )
					SetClientState(client, 0);
			}
			return Reply("accept_client_data", true, "");
		}

		[ServiceFunction("ClientMonSvr", "terminate_client")]
		string TerminateClient(XmlDocument parameters)
		{
			XmlElement client = ExistingClient(RequiredParam(parameters, "id"));
			SetClientState(client, "true" == Param(parameters, "terminate") ? 3 : 0);
			return Reply("terminate_client", true, "");
		}

		// <parameters><param name='category' value='<cid>' monitored='true|false'/>...</parameters>
		[ServiceFunction("ClientMonSvr", "set_category_monitored")]
		string SetCategoryMonitored(XmlDocument parameters)
		{
			foreach ( XmlElement param in parameters.SelectNodes("/*/param[@name='category']") )
			{
				XmlElement category = (XmlElement)Area("categories").SelectSingleNode("category[@cid=" + Literal(param.GetAttribute("value")) + "]");
				if ( null == category )
					throw new CAmServerException(string.Format("Category '{0}' does not exist.", param.GetAttribute("value")));
				category.SetAttribute("monitored", "true" == param.GetAttribute("monitored") ? "true" : "false");
			}
			return Reply("set_category_monitored", true, "");
		}
	}
}
