// Stand-in for the monitoring server, service ServerAdmin: get_services lists the server's services
// from the store's <serveradmin><am_services> (seeded by AmServerSeed\serveradmin.xml).
using System;
using System.Xml;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		[ServiceFunction("ServerAdmin", "get_services")]
		private string GetServices(XmlDocument parameters)
		{
			XmlNode services = Area("serveradmin").SelectSingleNode("am_services");
			return Reply("get_services", null == services ? "<am_services/>" : services.OuterXml);
		}
	}
}
