/*
 * Rebuilds the client tree from agent records, either as a flat list under the root or grouped
 * under one node per value of Status, OS or a custom data caption, with an optional text filter;
 * the layout and filter come from the shared GroupFilterCondition table. BuildRoot reads the
 * condition, BackupNode snapshots the current group and client nodes, and ManageClients parses and
 * filters the records. For each record, BuildGroupNode picks the group and sets GroupValue, which
 * the next BuildClientNode call uses to reclaim the old client node. RemoveUnusedNode then deletes
 * groups not seen and clients left in the snapshot.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using LanriDor.AppMon.Entities;
using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// CFilterClientTree  の役割の説明です。
	/// </summary>
	class CFilterClientTree : AClientTree
	{
		private Hashtable OldNodes=new Hashtable();

		/// <summary>
		/// Maps group caption to group node; filled by BackupNode and by BuildGroupNode.
		/// </summary>
		private Hashtable OldGroupNodes=null;
		/// <summary>
		/// Maps a group caption, or "clients" in the flat layout, to a table of postal code to
		/// client node; entries are removed as clients are reclaimed, so what remains is stale.
		/// </summary>
		private Hashtable OldClientNodes=null;
		/// <summary>
		/// Group values met during the current pass.
		/// </summary>
		private Hashtable FoundGroup=null;

		private string GroupName="clients";
		/// <summary>
		/// Set by BuildGroupNode and read by the next BuildClientNode, so the two must be called in
		/// pairs.
		/// </summary>
		private string GroupValue="";

		/// <summary>
		/// Column and Value are set together; both empty means no filter.
		/// </summary>
		private string Column="";
		private string Value="";


		public CFilterClientTree(CClientMonView View):base(View)
		{
			GroupName="clients";
			GroupValue="";

			Column= "";
			Value = "";
		}


		public override TreeNode BuildRoot(TreeView Tree)
		{
			GroupName="clients";
			Column= "";
			Value = "";

			if( AClientTree.GroupFilterCondition!=null ){
				if( AClientTree.GroupFilterCondition["group"]!=null){
					GroupName=AClientTree.GroupFilterCondition["group"].ToString();
				}
				// The filter needs both keys; with only one of them present, Column and Value stay
				// empty.
				if( AClientTree.GroupFilterCondition["filter:column"]!=null && AClientTree.GroupFilterCondition["filter:value"]!=null){
					Column= AClientTree.GroupFilterCondition["filter:column"].ToString();
					Value = AClientTree.GroupFilterCondition["filter:value"].ToString();
				}
			}

			TreeNode root=null;
			// An existing first node is reused, so a rebuild keeps the tree's current nodes.
			if(Tree.Nodes.Count==0){
				// 必要ならば作る
				root=new TreeNode("Clients",
					CMonIcon.Idx("clients"),CMonIcon.Idx("clients"));
				Tree.Nodes.Add(root);
			}else{
				// とりあえず最初のノードを取得。
				root=Tree.Nodes[0];
			}

			// フィルタリングの場合は大アイコンが前提になるので、描画オブジェクトを差し替える
			if( GroupName=="clients"){
				root.Tag=new CDrawRoot(View, root);
			}else{
				// The grouped layout shows the root's group nodes as large icons; the Tag is
				// replaced on every call, so a change of grouping takes effect.
				root.Tag=new CDrawLargeIcon(View, root, "", "");
			}

			return root;
		}


		/// <summary>
		/// 初回以外のリビルド時の処理
		/// もしくは未展開のノードとその傘下のノードを前回のツリーノードから退避させるのに使う
		/// </summary>
		/// <param name="root"></param>
		public override void BackupNode(TreeNode root){
			
			// ハッシュテーブルの再生成
			OldGroupNodes = new Hashtable();
			OldClientNodes = new Hashtable();
			FoundGroup=new Hashtable();

			if(GroupName=="clients"){
				Hashtable hash=new Hashtable();
				foreach( TreeNode subnode in root.Nodes){
					CClientMonDraw Draw=(CClientMonDraw)subnode.Tag;
					if(Draw!=null){
						// Only the first node per postal code is kept, and nodes without a Tag are
						// skipped.
						if(hash[Draw.PostalCode]==null){
							hash.Add( Draw.PostalCode, subnode);
						}
					}
				}
				OldClientNodes.Add("clients", hash);
			}else{
				foreach( TreeNode subnode in root.Nodes){ // グループノードのループ
					if(OldGroupNodes[subnode.Text]==null){ // 各グループが参照できるアドレスが必要
						// Only the first group node with a given caption is taken.
						OldGroupNodes.Add(subnode.Text, subnode);
						Hashtable hash=new Hashtable();
						foreach( TreeNode subsubnode in subnode.Nodes){ // クライアントノードのループ
							CClientMonDraw Draw=(CClientMonDraw)subsubnode.Tag;
							// Here the indexer overwrites, so the last node with a given postal
							// code wins.
							hash[Draw.PostalCode]=subsubnode;
						}
						OldClientNodes.Add(subnode.Text, hash);
					}
				}
			}
		}



		/// <summary>
		/// ToXML した AgentInfo を配布
		/// </summary>
		/// <param name="clients"></param>
		/// <returns></returns>
		public override ArrayList ManageClients(XmlNodeList clients)
		{
			ArrayList MachinesDatas=new ArrayList();
			try
			{
				// フィルター用の情報の初期化
				// With no condition set every client is kept, as BuildRoot falls back to no filter.
				{
					foreach (XmlNode ClientInfo in clients) {
						LanriDor.AppMon.Entities.CAgentRec rec = new LanriDor.AppMon.Entities.CAgentRec();
						if (rec.FromXml(ClientInfo)) {
							bool AddAgent=true;

							//削除ステータスのエージェントはフィルタ設定しない
							if(rec.ChangedState != 3){
								// フィルター
								if(Column!="" || Value!=""){
									AddAgent=false;


									// コンピュータ名
									if(Column=="Comupter Name" && QueryWord(rec.MachineName, Value)){
										AddAgent=true;
									}
									// IP アドレス
									if(Column=="IP Address" && QueryWord(rec.IP, Value)){
										AddAgent=true;
									}
									// OS
									if(Column=="OS" && QueryWord(rec.Os, Value)){
										AddAgent=true;
									}
									// OS バージョン
									if(Column=="OS Version" && QueryWord(rec.OsVersion, Value)){
										AddAgent=true;
									}
									// カスタム値
									foreach(CCustomData customdata in rec.CustomData){
										if(Column==customdata.Caption && QueryWord(customdata.Value, Value)){
											AddAgent=true;
											break;
										}
									}
									// MAC アドレス
									if(Column=="Mac Address" && QueryWord(rec.MacAddress, Value)){
										AddAgent=true;
									}
									// 状態
									if(Column=="Status"){
										// Status matches the status text or a state word: with
										// Value "chan", a record in state 1 passes through
										// "changed".
										if(QueryWord(rec.Status, Value)){
											AddAgent=true;
										}else if(rec.ChangedState==0 && QueryWord("normal", Value)){
											AddAgent=true;
										}else if(1==rec.ChangedState && QueryWord("changed", Value)){
											AddAgent=true;
										}else if(2==rec.ChangedState && QueryWord("new", Value)){
											AddAgent=true;
										}
									}
									// AID
									if(Column=="AID" && QueryWord(rec.AID.ToString(), Value)){
										AddAgent=true;
									}
									// PrevAID
									if(Column=="Previous AID" && QueryWord(rec.PrevAID.ToString(), Value)){
										AddAgent=true;
									}
									// Agent Version
									if(Column=="Agent Version" && QueryWord(rec.AgentVersion, Value)){
										AddAgent=true;
									}			
								}
							}

							if( AddAgent ){
								MachinesDatas.Add(rec);
							}
						}
					}
				}
			}
			catch
			{
				// Any exception during parsing discards the whole list, not just the failing
				// record.
				MachinesDatas=new ArrayList();
			}
			return MachinesDatas;
		}



		public override TreeNode BuildGroupNode(TreeNode root, LanriDor.AppMon.Entities.CAgentRec rec){
			// とりあえずオブジェクトがあるか確認する。ない場合は追加する。
			if( GroupName=="clients"){
				// クライアントノードはそのままルートに追加していくので、ここでは何もしない
				// 離脱するときの退避処理があるので、そのノードに差し替える
				GroupValue="clients";
				// In the flat layout every client goes straight under the root, and its old node
				// is found under the key "clients".
				return root;
			}

			// 状態で削除されたものはグループ化しない
			if(rec.ChangedState == 3){
				return root;
			}

			TreeNode groupnode=null;
			GroupValue="";
			GroupValue="";
			bool IsGroupExist=false;
			// グループキーはフィルター条件の最上位のグループ名のみ対応
			if(GroupName=="Status"){
				// 状態
				IsGroupExist=true;
				// A state other than 0, 1 or 2 leaves GroupValue empty, which becomes "Non
				// Grouping" below.
				if(rec.ChangedState==0){
					GroupValue="Normal";
				}else if(1==rec.ChangedState){
					GroupValue="Changed";
				}else if(2==rec.ChangedState){
					GroupValue="New";
				}
			}else if(GroupName=="OS"){
				// OS
				IsGroupExist=true;
				GroupValue=rec.Os;
			}else{
				// カスタム値
				foreach(CCustomData customdata in rec.CustomData){
					// 最上位のグループ名に一致するかチェック
					if(GroupName==customdata.Caption){
						IsGroupExist=true;
						GroupValue=customdata.Value;
						break;
					}
				}
			}
			// 登録する値がない場合は、値なしにして登録する
			if(!IsGroupExist || GroupValue==""){
				GroupValue="Non Grouping";
			}

			// A new group node is also registered in OldGroupNodes so later records with the same
			// value reuse it; it has no client snapshot, so its clients get null from
			// BuildClientNode.
			if(OldGroupNodes[GroupValue]==null){
				groupnode=new TreeNode(GroupValue,
					CMonIcon.Idx("clients"),CMonIcon.Idx("clients"));
				groupnode.Tag=new CDrawRoot(View, groupnode);
				root.Nodes.Add(groupnode);
				OldGroupNodes.Add(GroupValue, groupnode);
			}
			groupnode=(TreeNode)OldGroupNodes[GroupValue];

			// 存在フラグを立てる。他と区別がつけばなんでも良いのでとりあえず同じ値でたてた。
			if(FoundGroup[GroupValue]==null){
				FoundGroup.Add(GroupValue, GroupValue);
			}
			return groupnode;
		}

		/// <summary>
		/// クライアントノードを取得 
		/// </summary>
		/// <param name="isshown"></param>
		/// <param name="GroupNode"></param>
		/// <param name="rec"></param>
		/// <returns></returns>
		public override TreeNode BuildClientNode(bool isshown, TreeNode GroupNode, LanriDor.AppMon.Entities.CAgentRec rec)
		{
			/***********************************
			 * クライアントノードのビルド処理
			 ***********************************/
			TreeNode itemnode=null;
			// The isshown flag is not read. The method returns null when the client is new or its
			// group changed: a client moved from "Windows" to "Linux" is not found under "Linux",
			// and its old node stays in the "Windows" snapshot for RemoveUnusedNode.
			Hashtable hash=(Hashtable)OldClientNodes[GroupValue];
			if(hash!=null){
				itemnode=(TreeNode)hash[rec.PostalCode];
				if(itemnode!=null){
					hash.Remove(rec.PostalCode);
				}
			}

			return itemnode;
		}


		/// <summary>
		/// 仮に引いたノード（OldNodesに残っているノード）を削除
		/// </summary>
		/// <param name="root"></param>
		public override void RemoveUnusedNode(TreeNode root){
			/***********************************
			 * 最後に消してあげないとだめ
			 ***********************************/
			if(OldGroupNodes!=null){
				IDictionaryEnumerator ItLeave=OldGroupNodes.GetEnumerator();
				while(ItLeave.MoveNext()){
					string Key=ItLeave.Key.ToString();
					TreeNode Node=(TreeNode)ItLeave.Value;
					// A group not seen in this pass is removed with all its children, so its
					// client snapshot is dropped too.
					if(FoundGroup[Key]==null){
						// たつのを忘れちゃだめだよ、移動したクライアントがあるかもしれない
						// （QuickLinks とかのつながりを作るときにあるかもしれない）
						root.Nodes.Remove(Node);
						if(OldClientNodes!=null){
							OldClientNodes.Remove(Key);
						}
					}
				}
			}
			
			if(OldClientNodes!=null){
				IDictionaryEnumerator ItLeave=OldClientNodes.GetEnumerator();
				while(ItLeave.MoveNext()){
					string Key=ItLeave.Key.ToString();
					Hashtable hash=(Hashtable)ItLeave.Value;
					if(GroupName=="clients"){
						foreach( TreeNode Node in hash.Values){
							if(root.Nodes.IndexOf(Node)>=0){
								root.Nodes.Remove(Node);
							}
						}
					}else{
						// Leftover clients are removed from their own group node; groups already
						// removed above have no snapshot left.
						TreeNode GroupNode=(TreeNode)OldGroupNodes[Key];
						if(GroupNode!=null){
							foreach( TreeNode Node in hash.Values){
								GroupNode.Nodes.Remove(Node);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// フィルター条件チェック処理
		/// </summary>
		/// <param name="BaseWord"></param>
		/// <param name="CheckWord"></param>
		/// <returns></returns>
		private bool QueryWord(string BaseWord, string CheckWord){
			// Case-insensitive substring test in which an empty value on either side never
			// matches; "PC-01" checked against "pc" matches.
			bool IsMatch=false;

			if(BaseWord!="" && CheckWord!=""){
				BaseWord=BaseWord.ToLower();
				CheckWord=CheckWord.ToLower(); 
				if(BaseWord.IndexOf(CheckWord, 0)>=0){
					IsMatch=true;
				}
			}

			return IsMatch;
		}
	}
}
