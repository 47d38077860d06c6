/*
 * Fetches data for a tree node from a service and shows it as a two-column Field/Value list.
 * NodeExecute starts the node's icon blinking and issues the call, passing this object along.
 * DrawListView takes the reply XML and stops the blinking. If the node is still selected, it lists
 * every item under XmlPath together with that item's subitem children.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// CDrawListFlat の概要の説明です。
	/// </summary>
	class CDrawListFlat : CClientMonDraw, IMonIconNodeUID
	{
		private string					strIconUID;

		public string IconUID
		{
			get{
				return strIconUID;
			}
		}

		public CDrawListFlat(CClientMonView view, TreeNode node, string postalCode, string function, string xmlpath):base(view, node, postalCode, function, xmlpath){
			this.Node = node;
			this.Function=function;
			this.XmlPath=xmlpath;
			strIconUID = Guid.NewGuid().ToString();
		}


		#region ClickMonDraw からの継承

		
		public override bool NodeExecute(string parameters)
		{
			// With PostalCode "A1", XmlPath "/x/y" and empty parameters this yields
			// <parameters><param name='id' value='A1'/><param name='path'
			// value='/x/y'/></parameters>; caller parameters go inside the root element.
			string Params = String.Format("<parameters><param name='id' value='{0}'/><param name='path' value='{1}'/>{2}</parameters>", PostalCode, XmlPath, parameters);
			View.IconBlinker.Subscribe(this.Node, View.lvDetails);
			bool ret=View.QueryEngine.CallServiceFunction(View, View.Server, View.Port, View.Service, Function, Params, this, ForceRefresh);
			if( !ret ){
				// A failed call stops the blinking here; otherwise DrawListView stops it when the
				// reply is drawn.
				View.IconBlinker.Unsubscribe(this.Node);
				return false;
			}
			return true;
		}


		protected override void	InitViewStyle()
		{
			View.lvDetails.View = System.Windows.Forms.View.Details;
			View.lvDetails.GridLines = true;
			View.lvDetails.HeaderStyle = ColumnHeaderStyle.Clickable; // サブアイテムの場合
		}


		protected override void	DrawListView(string xmlData)
		{
			TreeView		Tree=this.View.tvClients;
			ListView		List=this.View.lvDetails;

			// Unsubscribe comes before the selection test, so the blinking ends even when the
			// reply is dropped.
			View.IconBlinker.Unsubscribe(this.Node);
			
			// The user may have picked another node while the call ran, so a stale reply is thrown
			// away rather than replacing that node's list.
			if(Node!=Tree.SelectedNode){
				// 削除されたとして終了
				return;
			}

			XmlDocument	doc=new XmlDocument();
			doc.LoadXml(xmlData);

			// まだ描画が終っていないかもしれないので一時停止
			View.SuspendLayout();
            
			// ここでクリア
			List.Items.Clear();
			List.Columns.Clear();

			// 列を作成
			List.Columns.Add("Field", 10, HorizontalAlignment.Left);
			List.Columns.Add("Value", 10, HorizontalAlignment.Left);

			XmlNodeList NodeList=doc.SelectNodes(XmlPath+"/item");
			string IconKey=XmlPath.Replace("/",".");
			// For XmlPath "/a/b" the replace gives ".a.b" and the substring drops the leading dot,
			// giving "a.b"; an empty XmlPath makes Substring throw.
			IconKey=IconKey.Substring(1, XmlPath.Length-1);
			foreach(XmlNode TopNode in NodeList){
				int iconidx=CMonIcon.Idx(IconKey+"."+TopNode.Attributes["caption"].InnerText);
				ListViewItem Item=new ListViewItem(TopNode.Attributes["caption"].InnerText, iconidx);
				Item.SubItems.Add(TopNode.Attributes["value"].InnerText);
				List.Items.Add(Item);
				foreach(XmlNode SubNode in TopNode.ChildNodes){
					if("subitem"==SubNode.Name){
						// Subitem rows look up their icon with the parent item's caption, so they
						// show the parent's icon.
						iconidx=CMonIcon.Idx(IconKey+"."+TopNode.Attributes["caption"].InnerText);
						Item=new ListViewItem(SubNode.Attributes["caption"].InnerText, iconidx);
						Item.SubItems.Add(SubNode.Attributes["value"].InnerText);
						List.Items.Add(Item);
					}
				}
			}
			// 列のサイズを合わせる
			List.Columns[0].Width = -2;
			List.Columns[1].Width = -2;

			UpdateNodeIconState(doc);
            

			// 描画を再開
			View.ResumeLayout();
		}
		#endregion

		///////////////////////////////////////////////////////////////////////
		//
		// クローン
		//
		///////////////////////////////////////////////////////////////////////


		public override CClientMonDraw	Clone(TreeNode node, string postalCode)
		{
			return new CDrawListFlat(View, node, postalCode, Function, XmlPath);
		}
	}
}
