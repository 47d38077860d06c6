using System.Xml;

namespace LanriDor.AppMon.Entities
{
	/// <summary>
	/// Xmlエンティティ(エレメント要素)が実装すべきインターフェース
	/// </summary>
	public interface IAmXmlEntity
	{
		/// <summary>
		/// 属性としてINSTANTXML形式のテキストを生成する
		/// </summary>
		/// <returns>属性形式で生成されたテキスト</returns>
		string ToXml();
		/// <summary>
		/// The param argument is ignored by all implementations shown here.
		/// </summary>
		string ToXml(object param);

		/// <summary>
		/// INSTANTXMLファイル、要素へのファイル名を指定して、属性を読み込んで
		/// 初期化する
		/// </summary>
		/// <param name="xml">属性形式のテキスト</param>
		/// <returns>初期化の成否</returns>
		bool FromXml(string xml);
		/// <summary>
		/// Implementations read from an already located element; the string overload finds the root
		/// element first.
		/// </summary>
		bool FromXml(XmlNode node);
	}
}
