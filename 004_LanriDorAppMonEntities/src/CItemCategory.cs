/*
 * Holds one category record and converts it to and from a self-closing category element. ToXml
 * writes every field, with the booleans as the words true and false. FromXml(string) parses the
 * text and passes the root category element to FromXml(XmlNode), which needs all seven attributes.
 */
using System;
using System.Xml;

namespace LanriDor.AppMon.Entities
{
	/// <summary>
	/// ｶﾃｺﾞﾘに関する情報。通信及びﾃﾞｰﾀﾍﾞｰｽへの登録で使用。具体的なﾌﾟﾛｸﾞﾗﾑ内では使用されない。
	/// Attribute
	/// ・int CID
	/// ・int ParentCID
	/// ・string DisplayName
	/// ・string FullPath
	/// ・bool Monitored
	/// ・bool Reported
	/// ・bool Viewed
	/// </summary>
	public class CItemCategory:IAmXmlEntity
	{
		public int CID = -1;
		public int ParentCID = -1;
		public string DisplayName = "";
		public string FullPath = "";
		public bool Monitored = false;
		public bool Reported = false;
		public bool Viewed = false;

		/// <summary>
		/// CItemCategory のコンストラクタです。
		/// </summary>
		public CItemCategory()
		{
		}

 		/// <summary>
 		/// Only the two text fields are escaped; the ids are numbers and the booleans are fixed
 		/// words.
 		/// </summary>
 		public string ToXml()
		{
			return string.Format
				(
				"<category cid='{0}' parent-cid='{1}' display-name='{2}' fullpath='{3}' monitored='{4}' reported='{5}' viewed='{6}'/>" ,
					CID ,
					ParentCID ,
					CAmEntityHelper.CorrectXmlString(DisplayName) ,
					CAmEntityHelper.CorrectXmlString(FullPath) ,
					(Monitored)?"true":"false" ,
					(Reported)?"true":"false" ,
					(Viewed)?"true":"false"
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
			XmlNode node = doc.SelectSingleNode("/category");
			if ( null == node )		return false;

			return FromXml( node );			
		}


		public bool FromXml(XmlNode node)
		{
			// A missing attribute makes its indexer return null, and a non-integer id fails to
			// parse; either error is caught and gives false, but fields assigned before the
			// failure keep their new values.
			bool result = false;
			try
			{
				CID = int.Parse(node.Attributes["cid"].InnerText);
				ParentCID = int.Parse(node.Attributes["parent-cid"].InnerText);
				DisplayName = node.Attributes["display-name"].InnerText;
				FullPath = node.Attributes["fullpath"].InnerText;
				// The comparison is exact, so only 'true' gives true; 'True' or '1' read as false.
				Monitored = "true"==node.Attributes["monitored"].InnerText;
				Reported = "true"==node.Attributes["reported"].InnerText;
				Viewed = "true"==node.Attributes["viewed"].InnerText;
				result = true;
			}
			catch{}
			
			return result;
		}

		public override string ToString()
		{
			return ToXml();
		}
	}
}
