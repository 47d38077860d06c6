using System;
using System.IO;
using System.Xml;

namespace LanriDor.AppMon.Resource
{
	/// <summary>
	/// Reads and writes the program's settings: config/&lt;name&gt;.xml in the program folder.
	/// </summary>
	public class CAmConfiguration
	{
		private CAmConfiguration()
		{}

		private static string ConfigPath(string name)
		{
			return Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config"), name + ".xml");
		}

		public static XmlDocument LoadConfig(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(ConfigPath(name));
			return doc;
		}

		public static void SaveConfig(string name, XmlDocument doc)
		{
			doc.Save(ConfigPath(name));
		}

		/// <summary>
		/// The text of the first node the XPath selects, or null when it selects none.
		/// </summary>
		public static string GetValue(XmlDocument doc, string xpath)
		{
			XmlNode node = doc.SelectSingleNode(xpath);
			if( node == null )
			{
				return null;
			}
			return node.InnerText;
		}
	}
}
