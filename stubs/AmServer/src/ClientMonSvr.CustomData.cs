// Stand-in for the monitoring server, service ClientMonSvr, custom data: set_custom_data applies
// its sections to the <custom-data> of the store's clients (<clients><client>, served as stored by
// get_client_list): field definitions (custom-id -1 adds the field to every client under a new id,
// obsolete 1 removes it everywhere, else caption and type are renamed), choice lists (replaced on
// every client holding the field), then each client's values.
using System;
using System.Collections;
using System.Xml;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		[ServiceFunction("ClientMonSvr", "set_custom_data")]
		private string SetCustomData(XmlDocument parameters)
		{
			XmlElement clients = Area("clients");
			// caption -> custom-id given to the fields the request adds (sent as custom-id -1)
			Hashtable newIds = new Hashtable();

			foreach ( XmlElement def in parameters.SelectNodes("/parameters/param[@name='custom-management']/custom-management") )
			{
				string id = def.GetAttribute("custom-id");
				if ( "-1" == id )
				{
					if ( "1" == def.GetAttribute("obsolete") || null != newIds[def.GetAttribute("caption")] )
						continue;
					id = NextCustomId(clients).ToString();
					newIds[def.GetAttribute("caption")] = id;
					foreach ( XmlElement client in clients.SelectNodes("client") )
					{
						XmlElement custom = Store.CreateElement("custom");
						custom.SetAttribute("caption", def.GetAttribute("caption"));
						custom.SetAttribute("value", "");
						custom.SetAttribute("custom-id", id);
						custom.SetAttribute("custom-type", def.GetAttribute("custom-type"));
						custom.SetAttribute("obsolete", "0");
						CustomDataOf(client).AppendChild(custom);
					}
					continue;
				}
				foreach ( XmlElement custom in clients.SelectNodes("client/custom-data/custom[@custom-id=" + Literal(id) + "]") )
				{
					if ( "1" == def.GetAttribute("obsolete") )
					{
						custom.ParentNode.RemoveChild(custom);
						continue;
					}
					custom.SetAttribute("caption", def.GetAttribute("caption"));
					custom.SetAttribute("custom-type", def.GetAttribute("custom-type"));
				}
			}

			foreach ( XmlElement list in parameters.SelectNodes("/parameters/param[@name='custom-group']") )
			{
				string id = FieldId(newIds, list.GetAttribute("id"), list.GetAttribute("value"));
				foreach ( XmlElement custom in clients.SelectNodes("client/custom-data/custom[@custom-id=" + Literal(id) + "]") )
				{
					while ( custom.HasChildNodes )
						custom.RemoveChild(custom.FirstChild);
					foreach ( XmlElement group in list.SelectNodes("custom-group") )
						custom.AppendChild(Store.ImportNode(group, false));
				}
			}

			foreach ( XmlElement data in parameters.SelectNodes("/parameters/param[@name='custom-data']") )
			{
				XmlElement client = ExistingClient(data.GetAttribute("id"));
				foreach ( XmlElement value in data.SelectNodes("custom") )
				{
					string id = FieldId(newIds, value.GetAttribute("custom-id"), value.GetAttribute("caption"));
					XmlElement custom = (XmlElement)client.SelectSingleNode("custom-data/custom[@custom-id=" + Literal(id) + "]");
					if ( null != custom && "1" != value.GetAttribute("obsolete") )
						custom.SetAttribute("value", value.GetAttribute("value"));
				}
			}

			return Reply("set_custom_data", "");
		}

		private static string FieldId(Hashtable newIds, string id, string caption)
		{
			return ( "-1" == id && null != newIds[caption] ) ? (string)newIds[caption] : id;
		}

		private static long NextCustomId(XmlElement clients)
		{
			long max = 0;
			foreach ( XmlElement custom in clients.SelectNodes("client/custom-data/custom") )
				max = Math.Max(max, long.Parse(custom.GetAttribute("custom-id")));
			return max + 1;
		}

		private XmlElement CustomDataOf(XmlElement client)
		{
			XmlElement data = (XmlElement)client.SelectSingleNode("custom-data");
			if ( null == data )
				data = (XmlElement)client.InsertBefore(Store.CreateElement("custom-data"), client.FirstChild);
			return data;
		}
	}
}
