// Stand-in for netinfo.exe, the agent's network tool in cache\: writes netinfo.dat beside itself
// (<adapters><adapter macaddress><dhcp/><wins/><address ip subnet/><gateway/></adapter></adapters>)
// from the Win32_NetworkAdapterConfiguration objects of the machine description ..\machine.xml.
using System;
using System.IO;
using System.Xml;

class NetInfo
{
	static void Main()
	{
		// its own folder; started as "...\\cache\\netinfo.exe" under Mono, so the path may hold backslashes
		string dir = Path.GetDirectoryName(typeof(NetInfo).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar));
		XmlDocument machine = new XmlDocument();
		machine.Load(Path.Combine(Path.Combine(dir, ".."), "machine.xml"));

		XmlDocument doc = new XmlDocument();
		XmlElement adapters = doc.CreateElement("adapters");
		doc.AppendChild(adapters);
		foreach( XmlElement obj in machine.SelectNodes("/machine/class[@name='Win32_NetworkAdapterConfiguration']/object") )
		{
			XmlElement adapter = Add(adapters, "adapter", "macaddress", obj.GetAttribute("MACAddress"));
			Add(adapter, "dhcp", "value", obj.GetAttribute("DHCPServer"));
			Add(adapter, "wins", "value", obj.GetAttribute("WINSPrimaryServer"));
			XmlNodeList ips = obj.SelectNodes("IPAddress");
			XmlNodeList subnets = obj.SelectNodes("IPSubnet");
			for( int i = 0; i < ips.Count; i++ )
			{
				Add(adapter, "address", "ip", ips[i].InnerText).SetAttribute("subnet", i < subnets.Count ? subnets[i].InnerText : "");
			}
			foreach( XmlNode gw in obj.SelectNodes("DefaultIPGateway") )
			{
				Add(adapter, "gateway", "value", gw.InnerText);
			}
		}
		doc.Save(Path.Combine(dir, "netinfo.dat"));
	}

	static XmlElement Add(XmlElement parent, string name, string attr, string value)
	{
		XmlElement e = parent.OwnerDocument.CreateElement(name);
		e.SetAttribute(attr, value);
		parent.AppendChild(e);
		return e;
	}
}
