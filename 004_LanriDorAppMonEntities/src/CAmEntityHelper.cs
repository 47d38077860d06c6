/*
 * Provides static helpers that the entity classes use to escape text for single- or double-quoted
 * XML attributes and to read attributes back with a fallback value.
 */
using System;
using System.Xml;

namespace LanriDor.AppMon.Entities
{
	public sealed class CAmEntityHelper
	{

		/// <summary>
		/// XMLで使用される文字列をエスケープする
		/// </summary>
		/// <param name="strXml">XML文字列</param>
		/// <returns>エスケープ化されたXML文字列</returns>
		public static string CorrectXmlString( string strXml )
		{
			// The ampersand has to be replaced first; otherwise the entities added by the later
			// replacements would be escaped again, turning '<' into '&amp;lt;'.
			strXml = strXml.Replace( "&", "&amp;" );
			strXml = strXml.Replace( "\'", "&apos;" );
			strXml = strXml.Replace( "\"", "&quot;" );
			strXml = strXml.Replace( "<", "&lt;" );
			strXml = strXml.Replace( ">", "&gt;" );

			return strXml;
		}

		/// <summary>
		/// XmlNodeにString型のAttributeが存在するかどうかを確認し、
		/// 存在する場合、その値を返す。しない場合、defaultValueを返す
		/// </summary>
		/// <param name="node">対象となるXmlNode</param>
		/// <param name="name">調べるAttributeの名前</param>
		/// <param name="defaultValue">Attributeが見つからないときに返すデフォルト値</param>
		/// <returns>結果</returns>
		public static string DecodeXmlAttr(XmlNode node, string name, string defaultValue)
		{
			// A missing attribute returns defaultValue, while a present but empty attribute
			// returns an empty string.
			if ( null == node.Attributes[name] )	return defaultValue;
			else									return node.Attributes[name].InnerText;
		}

		/// <summary>
		/// XmlNodeにlong型のAttributeが存在するかどうかを確認し、
		/// 存在する場合、その値を返す。しない場合、defaultValueを返す
		/// </summary>
		/// <param name="node">対象となるXmlNode</param>
		/// <param name="name">調べるAttributeの名前</param>
		/// <param name="defaultValue">Attributeが見つからないときに返すデフォルト値</param>
		/// <returns>結果</returns>
		public static long DecodeXmlAttr(XmlNode node, string name, long defaultValue)
		{
			try
			{
				// A missing attribute and any text long.Parse rejects, such as '80a' or a number
				// beyond the long range, both yield defaultValue.
				return ( null != node.Attributes[name] )? long.Parse(node.Attributes[name].InnerText) : defaultValue;
			}
			catch
			{
				return defaultValue;
			}
		}
	}
}
