/*
 * Holds one agent machine's record and converts it to and from a single client XML element with
 * custom-data and changed-cat children. ToXml escapes each string field through
 * CAmEntityHelper.CorrectXmlString and appends the fragments from BuildCustomText and
 * BuildChangedCat. FromXml reads the element back through CAmEntityHelper.DecodeXmlAttr, which
 * keeps the current field value when an attribute is absent. The changed-cat section is written
 * and read only when ChangedState equals ChangedState_Changed, so changed-state must be decoded
 * before the children are processed. CCustomData is the plain item type stored in CustomData.
 */
using System;
using System.Collections;
using System.Xml;

namespace LanriDor.AppMon.Entities
{
	/// <summary>
	/// クライアントエージェントの情報を持つクラス
	/// </summary>
	public class CAgentRec:IAmXmlEntity
	{
		public long		AID;			//アプリケーションの情報Dを持つ
		public string	PostalCode;		//郵便番号情報を持つ（AMエージェントでは不要）
		public string 	MachineName;	//マシン名を持つ
		public string 	IP;				//IP情報を持つ
		public long 	Port;			//ポート情報を持つ
		public string 	MacAddress;		//Ethernetのアドレス情報を持つ
		public long 	PrevAID;		//移動前のAIDを持つ（AID更新情報、つまりAgentが異動するとき
		/// <summary>
		/// Compared against the ChangedState_ constants below; only ChangedState_Changed makes the
		/// changed-cat section appear in ToXml and be read in FromXml.
		/// </summary>
		public int		ChangedState;	//AgentでのMonitor項目状態を示す||０：Normalのまま||１：Changedのあり|| ２：新規追加||３：削除
		public string	Os;				//Agentが動いているＯＳの情報を持つ
		public string	OsVersion;		//Agentが動いているＯＳのバージョン
		public string	RegistTime;		//登録年月日情報を持つ
		public string	Status;			//オンラインかオフラインかが分かる

		//バージョン管理項目追加
		public string	AgentVersion;	//ｴｰｼﾞｪﾝﾄのバーション番号

		/// <summary>
		/// Holds CCustomData items; BuildCustomText casts every element to CCustomData, so an item
		/// of any other type makes ToXml throw InvalidCastException.
		/// </summary>
		public ArrayList CustomData = null;
		/// <summary>
		/// Holds category path strings, which are written only while ChangedState is
		/// ChangedState_Changed; FromXml adds only non-empty paths.
		/// </summary>
		public ArrayList ChangedCat  = null;	//カテゴリ情報
		
		/// <summary>
		/// Gives every string a non-null default because CorrectXmlString calls Replace on its
		/// argument; these values are also what FromXml keeps for attributes missing from the
		/// input.
		/// </summary>
		public CAgentRec()
		{
			AID				= -1;
			PostalCode		= "";
			MachineName		= "";
			IP				= "";
			Port			= 8086;
			MacAddress		= "";
			PrevAID			= -1;
			ChangedState	= CAgentRec.ChangedState_Normal;
			Os				= "";
			OsVersion		= "";
			RegistTime		= "";
			Status			= "offline";
			AgentVersion	= "";
			CustomData		= new ArrayList();
			ChangedCat      = new ArrayList();
		}

		public const int ChangedState_Normal		= 0;
		public const int ChangedState_Changed		= 1;
		public const int ChangedState_New			= 2;
		public const int ChangedState_Terminated	= 3;

		/// <summary>
		/// An item with null GroupValues becomes a self-closing custom element; otherwise an open
		/// custom element wraps one custom-group child per hashtable value, in the hashtable's
		/// enumeration order. An empty list yields just an empty custom-data element.
		/// </summary>
		private string BuildCustomText()		
		{
			string xml = "<custom-data>";
			for ( int i = 0; i < CustomData.Count; i ++ )
			{
				CCustomData cus = (CCustomData)CustomData[i];

				if ( null == cus.GroupValues )
				{
					xml += string.Format( "<custom caption='{0}' value='{1}' custom-id='{2}' custom-type='{3}' obsolete='{4}'/>",
						CAmEntityHelper.CorrectXmlString(cus.Caption), CAmEntityHelper.CorrectXmlString(cus.Value), cus.CustomID, cus.CustomType, cus.Obsolete);
				}
				else
				{
					xml += string.Format( "<custom caption='{0}' value='{1}' custom-id='{2}' custom-type='{3}' obsolete='{4}'>",
						CAmEntityHelper.CorrectXmlString(cus.Caption), CAmEntityHelper.CorrectXmlString(cus.Value), cus.CustomID, cus.CustomType, cus.Obsolete);

					foreach ( string str in cus.GroupValues.Values )
					{
						xml += string.Format( "<custom-group value='{0}'/>", CAmEntityHelper.CorrectXmlString(str) );
					}

					xml += "</custom>";
				}
			}
			xml += "</custom-data>";

			return xml;
		}
		private string BuildChangedCat()
		{
			// For any other state the whole section is omitted, so the client element gets no
			// changed-cat child at all.
			if ( CAgentRec.ChangedState_Changed != ChangedState )		return "";

			string xml = "<changed-cat>";
			foreach ( string cat in ChangedCat )
				xml += string.Format( "<category path='{0}'/>", CAmEntityHelper.CorrectXmlString(cat) );
			xml += "</changed-cat>";

			return xml;
		}

		public string ToXml()
		{
			// Attributes are separated by CRLF and a space, and placeholders 13 and 14 take the
			// two child fragments as element content. Numbers go in as they are, while strings are
			// escaped so a quote inside a value cannot end the single-quoted attribute.
			string xml = "<client\r\n aid='{0}'\r\n postal-code='{1}'\r\n machine-name='{2}'\r\n ip='{3}'\r\n port='{4}'\r\n mac-address='{5}'\r\n prev-aid='{6}'\r\n changed-state='{7}'\r\n os='{8}'\r\n os-version='{9}'\r\n regist-time='{10}'\r\n agent-version='{11}'\r\n status='{12}'>{13}{14}</client>";
			return string.Format( xml ,
				AID ,
				CAmEntityHelper.CorrectXmlString(PostalCode) ,
				CAmEntityHelper.CorrectXmlString(MachineName) ,
				CAmEntityHelper.CorrectXmlString(IP) ,
				Port ,
				CAmEntityHelper.CorrectXmlString(MacAddress) ,
				PrevAID ,
				ChangedState ,
				CAmEntityHelper.CorrectXmlString(Os) ,
				CAmEntityHelper.CorrectXmlString(OsVersion) ,
				CAmEntityHelper.CorrectXmlString(RegistTime) ,
				CAmEntityHelper.CorrectXmlString(AgentVersion) ,
				CAmEntityHelper.CorrectXmlString(Status) ,
				BuildCustomText() ,
				BuildChangedCat() );
		}

		/// <summary>
		/// The parameter is ignored; the result equals ToXml().
		/// </summary>
		public string ToXml(object param)
		{
			return ToXml();
		}

		public bool FromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external resources such as a referenced
			// DTD.
			doc.XmlResolver = null;
			doc.LoadXml( xml );
			XmlNode node = doc.SelectSingleNode("/client");
			// Malformed text makes LoadXml throw; false is returned only when the root element is
			// not client.
			if ( null == node )		return false;

			return FromXml( node );
		}

		public bool FromXml(XmlNode node)
		{
			// Each attribute falls back to the field's current value, so an attribute that is
			// missing, or a number that does not parse, leaves that field unchanged.
			AID			= CAmEntityHelper.DecodeXmlAttr( node, "aid", AID );
			PostalCode	= CAmEntityHelper.DecodeXmlAttr( node, "postal-code", PostalCode );
			MachineName	= CAmEntityHelper.DecodeXmlAttr( node, "machine-name", MachineName );
			IP			= CAmEntityHelper.DecodeXmlAttr( node, "ip", IP );
			Port		= CAmEntityHelper.DecodeXmlAttr( node, "port", Port );
			MacAddress	= CAmEntityHelper.DecodeXmlAttr( node, "mac-address", MacAddress );
			PrevAID		= CAmEntityHelper.DecodeXmlAttr( node, "prev-aid", PrevAID );
			// Must be assigned before the child loop, because the changed-cat branch tests it; the
			// long result is narrowed back to int.
			ChangedState= (int)CAmEntityHelper.DecodeXmlAttr( node, "changed-state", (long)ChangedState);
			Os			= CAmEntityHelper.DecodeXmlAttr( node, "os", Os );
			OsVersion	= CAmEntityHelper.DecodeXmlAttr( node, "os-version", OsVersion );
			RegistTime	= CAmEntityHelper.DecodeXmlAttr( node, "regist-time", RegistTime );
			AgentVersion= CAmEntityHelper.DecodeXmlAttr( node, "agent-version", AgentVersion );
			Status      = CAmEntityHelper.DecodeXmlAttr( node, "status", Status );

			// Both lists are locked, CustomData first and then ChangedCat, while they are cleared
			// and refilled; taking the same two locks in the opposite order elsewhere could
			// deadlock.
			lock ( CustomData.SyncRoot )	lock ( ChangedCat.SyncRoot )
			{
				CustomData.Clear();
				ChangedCat.Clear();

				foreach ( XmlNode datanode in node.ChildNodes ) if ( "custom-data" == datanode.Name )
				{
					foreach ( XmlNode catnode in datanode.ChildNodes )
					{
						CCustomData cus = new CCustomData();
						// A missing or unparsable custom-id gives -1, which causes the item to be
						// dropped below.
						cus.CustomID	= CAmEntityHelper.DecodeXmlAttr( catnode, "custom-id", -1 );
						cus.Caption		= CAmEntityHelper.DecodeXmlAttr( catnode, "caption", "" );
						cus.Value		= CAmEntityHelper.DecodeXmlAttr( catnode, "value", "" );
						cus.CustomType	= CAmEntityHelper.DecodeXmlAttr( catnode, "custom-type", 0 );
						cus.Obsolete	= CAmEntityHelper.DecodeXmlAttr( catnode, "obsolete", 0 );

						if ( catnode.HasChildNodes )
						{
							Hashtable values = new Hashtable();
							foreach ( XmlNode valnode in catnode.ChildNodes )
							{
								string val = CAmEntityHelper.DecodeXmlAttr( valnode, "value", "" );
								// Hashtable.Add throws on a duplicate key, so values already
								// present are skipped; two children with value 'A' store a single
								// 'A'.
								if ( null == values[val] )	values.Add( val, val );
							}

							cus.GroupValues = values;
						}

						if ( -1 != cus.CustomID )	CustomData.Add( cus );
					}
				}
				else if ( "changed-cat" == datanode.Name && CAgentRec.ChangedState_Changed == ChangedState )
				{
					foreach ( XmlNode catnode in datanode.ChildNodes )
					{
						string path = CAmEntityHelper.DecodeXmlAttr( catnode, "path", "" );
						// Category elements with no path or an empty path are skipped.
						if ( "" != path )		ChangedCat.Add( path );
					}
				}
			}
			return true;
		}

		public override string ToString()
		{
			return ToXml();
		}
	}

	/// <summary>
	/// AgentのCustomDataを持つ
	/// ※IAmXmlEntityは実装していない
	/// </summary>
	public class CCustomData
	{
		/// <summary>
		/// The value -1 marks an item that FromXml discards.
		/// </summary>
		public long CustomID = -1;
		public string Caption = "";
		public string Value = "";
		public long CustomType = 0;

		/// <summary>
		/// Null means a plain item; a table makes BuildCustomText write each of its values as a
		/// custom-group child.
		/// </summary>
		public Hashtable GroupValues = null;
		public long Obsolete = 0;
	}

}
