// Stand-in for the monitoring server, service ClientMonSvr, software licences: answers
// get_software_license (get_type all_software_serial / all_software_group), set_software_license,
// delete_software_license, update_permitted_software_license, get_software_filter and
// set_software_filter from the store's <licenses> (seeded by AmServerSeed\licenses.xml: software_info
// elements with their software_permissions, and the exception list software_filters). Installed
// clients are computed from each client's resources/software/item (name, and the Version subitem when
// the licence names a version) in the store's <clients>; a client is permitted when its aid is listed
// or it holds the value of a permitted choice group "custom-id:value". Software named in the
// exception list is left out of get_software_license.
using System;
using System.Collections;
using System.Security;
using System.Text;
using System.Xml;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		private XmlElement LicenseList(string name)
		{
			XmlElement list = (XmlElement)Area("licenses").SelectSingleNode(name);
			if ( null == list )
				list = (XmlElement)Area("licenses").AppendChild(Store.CreateElement(name));
			return list;
		}

		private XmlElement FindLicense(string softid)
		{
			return (XmlElement)Area("licenses").SelectSingleNode("software_info[@softid=" + Literal(softid) + "]");
		}

		// Registered clients (terminated ones left out).
		private XmlNodeList LicenseClients()
		{
			return Area("clients").SelectNodes("client[not(@changed-state='3')]");
		}

		private static bool IsInstalled(XmlElement client, XmlElement license)
		{
			foreach ( XmlElement item in client.SelectNodes("resources/software/item[@value=" + Literal(license.GetAttribute("name")) + "]") )
			{
				if ( Covers(license, item) )
					return true;
			}
			return false;
		}

		// Whether a licence covers a software item of its name: "2003" matches "2003" and "2003.1";
		// no version matches any.
		private static bool Covers(XmlElement license, XmlElement item)
		{
			string version = license.GetAttribute("version");
			XmlElement sub = (XmlElement)item.SelectSingleNode("subitem[@caption='Version']");
			string installed = (null == sub) ? "" : sub.GetAttribute("value");
			return "" == version || installed == version || installed.StartsWith(version + ".");
		}

		private static bool IsPermitted(XmlElement client, XmlElement license)
		{
			string aid = client.GetAttribute("aid");
			if ( null != license.SelectSingleNode("software_permissions/permitted_clients/client[@aid=" + Literal(aid) + "]") )
				return true;
			foreach ( XmlElement group in license.SelectNodes("software_permissions/permitted_groups/group") )
			{
				string gid = group.GetAttribute("gid");
				int colon = gid.IndexOf(':');
				if ( colon < 0 )
					continue;
				if ( null != client.SelectSingleNode(string.Format("custom-data/custom[@custom-type='1' and not(@obsolete='1') and @custom-id={0} and @value={1}]",
					Literal(gid.Substring(0, colon)), Literal(gid.Substring(colon + 1)))) )
					return true;
			}
			return false;
		}

		// Software items of a section copy that fall under a licence carry the client's permission for it.
		private XmlNode PermittedByLicenses(XmlElement client, XmlNode section)
		{
			foreach ( XmlElement item in section.SelectNodes("descendant-or-self::software/item") )
			{
				foreach ( XmlElement license in Area("licenses").SelectNodes("software_info[@name=" + Literal(item.GetAttribute("value")) + "]") )
				{
					if ( Covers(license, item) )
						item.SetAttribute("permitted", IsPermitted(client, license) ? "true" : "false");
				}
			}
			return section;
		}

		private static string LicenseOpenTag(XmlElement license)
		{
			return string.Format("<software_info softid='{0}' name='{1}' version='{2}' license='{3}'>",
				SecurityElement.Escape(license.GetAttribute("softid")), SecurityElement.Escape(license.GetAttribute("name")),
				SecurityElement.Escape(license.GetAttribute("version")), SecurityElement.Escape(license.GetAttribute("license")));
		}

		[ServiceFunction("ClientMonSvr", "get_software_license")]
		private string GetSoftwareLicense(XmlDocument parameters)
		{
			string type = RequiredParam(parameters, "get_type");
			bool serial = "all_software_serial" == type;
			if ( !serial && "all_software_group" != type )
				throw new CAmServerException(string.Format("Unknown get_type '{0}'.", type));

			Hashtable filtered = new Hashtable();
			foreach ( XmlElement soft in LicenseList("software_filters").SelectNodes("software") )
				filtered[soft.GetAttribute("name")] = true;

			StringBuilder body = new StringBuilder("<software_informations>");
			foreach ( XmlElement license in Area("licenses").SelectNodes("software_info") )
			{
				if ( filtered.ContainsKey(license.GetAttribute("name")) )
					continue;
				body.Append(LicenseOpenTag(license));
				if ( serial )
				{
					StringBuilder clients = new StringBuilder();
					int total = 0;
					foreach ( XmlElement client in LicenseClients() )
					{
						if ( !IsInstalled(client, license) )
							continue;
						total++;
						clients.AppendFormat("<client aid='{0}' name='{1}' permitted='{2}'/>", SecurityElement.Escape(client.GetAttribute("aid")),
							SecurityElement.Escape(client.GetAttribute("machine-name")), IsPermitted(client, license) ? "true" : "false");
					}
					body.AppendFormat("<software_clients total='{0}'>{1}</software_clients>", total, clients);
				}
				else
				{
					XmlNode permissions = license.SelectSingleNode("software_permissions");
					body.Append(null == permissions ? "<software_permissions/>" : permissions.OuterXml);
				}
				body.Append("</software_info>");
			}
			body.Append("</software_informations>");

			if ( !serial )
				body.Append(ChoiceGroups());
			return Reply("get_software_license", body.ToString());
		}

		// <group_customdatas>: one group_info per choice field (custom-type 1) and value that a
		// registered client holds, with the aids of the clients holding it.
		private string ChoiceGroups()
		{
			ArrayList keys = new ArrayList();
			Hashtable captions = new Hashtable();
			Hashtable members = new Hashtable();
			foreach ( XmlElement client in LicenseClients() )
			{
				foreach ( XmlElement custom in client.SelectNodes("custom-data/custom[@custom-type='1' and not(@obsolete='1')]") )
				{
					string gid = custom.GetAttribute("custom-id");
					string value = custom.GetAttribute("value");
					if ( "" == value )
						continue;
					string key = gid + ":" + value;
					if ( !members.ContainsKey(key) )
					{
						keys.Add(key);
						captions[key] = custom.GetAttribute("caption");
						members[key] = new ArrayList();
					}
					((ArrayList)members[key]).Add(client.GetAttribute("aid"));
				}
			}

			StringBuilder groups = new StringBuilder("<group_customdatas>");
			foreach ( string key in keys )
			{
				int colon = key.IndexOf(':');
				groups.AppendFormat("<group_info gid='{0}' gcaption='{1}' gvalue='{2}' gmembers='{3}'/>",
					SecurityElement.Escape(key.Substring(0, colon)), SecurityElement.Escape((string)captions[key]),
					SecurityElement.Escape(key.Substring(colon + 1)),
					SecurityElement.Escape(string.Join(",", (string[])((ArrayList)members[key]).ToArray(typeof(string)))));
			}
			groups.Append("</group_customdatas>");
			return groups.ToString();
		}

		[ServiceFunction("ClientMonSvr", "set_software_license")]
		private string SetSoftwareLicense(XmlDocument parameters)
		{
			XmlElement info = (XmlElement)parameters.SelectSingleNode("/software_informations/software_info");
			if ( null == info )
				throw new CAmServerException("No software given.");
			string softid = info.GetAttribute("softid");
			string name = info.GetAttribute("name").Trim();
			string version = info.GetAttribute("version").Trim();
			int count;
			if ( "" == name )
				throw new CAmServerException("The software name is empty.");
			if ( !int.TryParse(info.GetAttribute("license"), out count) || count < 0 )
				throw new CAmServerException("The license count must be a number of 0 or more.");

			foreach ( XmlElement other in Area("licenses").SelectNodes("software_info") )
			{
				if ( other.GetAttribute("softid") != softid && other.GetAttribute("name") == name && other.GetAttribute("version") == version )
					throw new CAmServerException(string.Format("'{0}' is already registered.", (name + " " + version).Trim()));
			}

			XmlElement license;
			if ( "-1" == softid )
			{
				int max = 0;
				foreach ( XmlElement other in Area("licenses").SelectNodes("software_info") )
					max = Math.Max(max, int.Parse(other.GetAttribute("softid")));
				license = (XmlElement)Area("licenses").AppendChild(Store.CreateElement("software_info"));
				license.SetAttribute("softid", (max + 1).ToString());
			}
			else
			{
				license = FindLicense(softid);
				if ( null == license )
					throw new CAmServerException("The software license does not exist.");
			}
			license.SetAttribute("name", name);
			license.SetAttribute("version", version);
			license.SetAttribute("license", count.ToString());
			return Reply("set_software_license", true, "Saved.");
		}

		[ServiceFunction("ClientMonSvr", "delete_software_license")]
		private string DeleteSoftwareLicense(XmlDocument parameters)
		{
			XmlNodeList deletes = parameters.SelectNodes("/software_deletes/s_del");
			foreach ( XmlElement del in deletes )
			{
				if ( null == FindLicense(del.GetAttribute("softid")) )
					throw new CAmServerException("The software license does not exist.");
			}
			foreach ( XmlElement del in deletes )
				Area("licenses").RemoveChild(FindLicense(del.GetAttribute("softid")));
			return Reply("delete_software_license", true, "Deleted.");
		}

		[ServiceFunction("ClientMonSvr", "update_permitted_software_license")]
		private string UpdatePermittedSoftwareLicense(XmlDocument parameters)
		{
			// The request is the full set: software left out has nothing permitted.
			foreach ( XmlElement license in Area("licenses").SelectNodes("software_info") )
			{
				XmlNode old = license.SelectSingleNode("software_permissions");
				if ( null != old )
					license.RemoveChild(old);
			}
			foreach ( XmlElement update in parameters.SelectNodes("/update_softwares/update_software") )
			{
				XmlElement license = FindLicense(update.GetAttribute("softid"));
				XmlNode permissions = update.SelectSingleNode("software_permissions");
				if ( null != license && null != permissions )
					license.AppendChild(Store.ImportNode(permissions, true));
			}
			return Reply("update_permitted_software_license", true, "Saved.");
		}

		[ServiceFunction("ClientMonSvr", "get_software_filter")]
		private string GetSoftwareFilter(XmlDocument parameters)
		{
			return Reply("get_software_filter", LicenseList("software_filters").OuterXml);
		}

		[ServiceFunction("ClientMonSvr", "set_software_filter")]
		private string SetSoftwareFilter(XmlDocument parameters)
		{
			XmlElement filters = LicenseList("software_filters");
			filters.IsEmpty = true;
			foreach ( XmlElement soft in parameters.SelectNodes("/software_filters/software") )
			{
				string name = soft.GetAttribute("name").Trim();
				if ( "" != name && null == filters.SelectSingleNode("software[@name=" + Literal(name) + "]") )
					((XmlElement)filters.AppendChild(Store.CreateElement("software"))).SetAttribute("name", name);
			}
			return Reply("set_software_filter", true, "Saved.");
		}
	}
}
