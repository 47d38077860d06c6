/*
 * Holds the machine name and IP of a machine without an agent and maps them to and from a client
 * element that carries only machine-name and ip attributes.
 */
using LanriDor.AppMon.Entities;
using System.Xml;

namespace LanriDor.AppMon.Entities
{
	/// <summary>
	/// Non Agentのマシン情報を持つクラス
	/// </summary>
	public class CNonAgentRec:IAmXmlEntity
	{
		public string MachineName;
		public string IP;
		
		public CNonAgentRec()
		{
			MachineName = "";
			IP = "";
		}

		public string ToXml()
		{
			return string.Format (
				"<client\r\n machine-name='{0}'\r\n ip='{1}'\r\n />"
				, CAmEntityHelper.CorrectXmlString(MachineName), CAmEntityHelper.CorrectXmlString(IP)
				);

		}
		public string ToXml(object param)
		{
			return ToXml();
		}
		
		public bool FromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml( xml );
			XmlNode node = doc.SelectSingleNode("/client");
			if ( null == node )		return false;
			return FromXml( node );
		}

		public bool FromXml(XmlNode node)
		{
			// Missing attributes keep the current values, so this overload returns true for any
			// node.
			MachineName	= CAmEntityHelper.DecodeXmlAttr( node, "machine-name", MachineName );
			IP			= CAmEntityHelper.DecodeXmlAttr( node, "ip", IP );
			return true;
		}

		public override string ToString()
		{
			return ToXml();
		}
	}
}
