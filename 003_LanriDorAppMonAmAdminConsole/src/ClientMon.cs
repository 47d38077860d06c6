/*
 * Holds plain data records for machines, category tree nodes, visible columns and change notices,
 * plus an abstract drawer that renders monitoring XML into a view's detail list. A caller builds a
 * drawer with a view, an optional tree node, a postal code, a function name and an XML path, then
 * calls NodeExecute. DrawView runs the subclass's InitViewStyle and then its DrawListView.
 * UpdateNodeIconState finds the machine node under the first root and, when the client record
 * reports a change, reloads that machine's tree state and switches its icon.
 */
using System;
using System.Windows.Forms;
using LanriDor.AppMon.AmAdminConsole;
using System.Xml;
using System.Collections;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// 对应机器的描述
	/// </summary>
	public class CMachineMember
	{
		public string	AID;
		public string	MachineName;
		
		/// <summary>
		/// CID  categoryMember
		/// </summary>
		public Hashtable	CategoryMember;
	}

	/// <summary>
	/// 目录描述节点(树结构)
	/// </summary>
	public class CCategoryMember
	{
		/// <summary>
		/// 本节点CategoryName
		/// </summary>
		public string	CID;
		public string	Parent_CID;
		public string	CategoryName;
		
		/// <summary>
		/// CColumnMember
		/// </summary>
		public ArrayList	Columns;

		/// <summary>
		/// 完整路径名称. 形如根目录名\子目录1名\子目录2名
		/// </summary>
		public string	FullPath;
	}
	
	/// <summary>
	/// 当前目录可见项目词典
	/// </summary>
	public class CColumnMember
	{
		public string	CID;
		public string	ColumnName;
	}

	/// <summary>
	/// 机器内容有变化
	/// </summary>
	public class CMachineChangedMember
	{
		public string	AID;
		public string	CID;
		public string	HID;
	}

	/// <summary>
	/// XmlPath表明了xmlData中的内容是完整的还是经过筛选的.
	/// XmlPath中每一项都表示xmlData中的某个元素的PostPath.
	/// 如xmlPath = "category_list", 则xmlData中只有category_list的数据, 而不存在data_items和trends的数据.
	/// </summary>
	public abstract class CClientMonDraw
	{
		#region 属性
		public CClientMonView		View;
		/// <summary>
		/// 当生成tree_node时, Node就是对应树节点. 当生成汇总视图时, Node为null
		/// </summary>
		public TreeNode			Node;

		/// <summary>
		/// 新加入的监测请求会被排在独立的队列中, monthread线程会从中选择出它专管的机器并发出请求.如果是其他队列, monthread只是接收数据
		/// </summary>
		public string				PostalCode = "";
		
		/// <summary>
		/// 当机器被监测时, 每个监测事件的区分名
		/// </summary>
		public string	Function = "";

		public string	XmlPath = "";

		/// <summary>
		/// 当外部数据发生变化时, 不需要缓冲, 直接重画.确保数据是最新的
		/// </summary>
		public bool	ForceRefresh = false;
		/// <summary>
		/// 绘图节点对应的树节点. 如果不存在此节点则返回null
		/// </summary>
		public TreeNode BuddyNode
		{
			get{return Node;}
		}

		#endregion
		
		#region 构造
		public CClientMonDraw(CClientMonView view, TreeNode	node,
			string postalCode,
			string function,
			string xmlpath)
		{
			View = view;
			PostalCode = postalCode;
			Node = node;			
			Function = function;
			XmlPath = xmlpath;

		}
		#endregion
		
		public abstract bool	NodeExecute(string parameters);

		public abstract CClientMonDraw	Clone(TreeNode node, string postalCode);

		/// <summary>
		/// 如果是默认xml文件加载则xmlData为空
		/// </summary>
		/// <param name="xmlData"></param>
		public void DrawView(string xmlData)
		{
			// Style is set before drawing so the rows go into an already configured list view.
			this.InitViewStyle();
			this.DrawListView(xmlData);
			// Only drawers tied to a tree node are stored on lvDetails.Tag; a summary drawer with
			// a null Node leaves the previous tag in place.
			if (null != Node)
				View.lvDetails.Tag = this;
		}

		protected abstract void DrawListView(string xmlData);
		protected abstract void InitViewStyle();
		protected void	UpdateNodeIconState(XmlDocument xmlDoc)
		{
			if (null == Node)
				return;
			XmlNode	xnClient = xmlDoc.SelectSingleNode("/details/client");
			if (null == xnClient)
				return;

			// Assumes the first root node of the tree holds the postal code branches.
			TreeNode PostalsNode = Node.TreeView.Nodes[0];	//PostalCodeRoot
			if (null == PostalsNode)
				return;
					
			TreeNode MachineNode = Node;
			// Climbs until the parent is that root, e.g. root > machine > category > item,
			// starting at item, stops at machine; if a different top-level node is reached, Parent
			// is null and the method returns below.
			while (MachineNode.Parent != PostalsNode && MachineNode.Parent != null)
			{
					MachineNode = MachineNode.Parent;
			}
			if (MachineNode.Parent == null)
				return;

			//计算机节点
			CAgentRec rec = new CAgentRec();
			if (false == rec.FromXml(xnClient))
				return;

			// Only a ChangedState of exactly 1 reloads the tree state and changes the icon.
			if (1 != rec.ChangedState)
				return;

			CClientInfoTree.LoadTreeStateFromFile(MachineNode, null, false, rec.ChangedCat);
			MachineNode.SelectedImageIndex = MachineNode.ImageIndex = CMonIcon.Idx("pc on changed");
		}
	}

	/// <summary>
	/// 什么也不做
	/// </summary>
	class CDrawNothing : CClientMonDraw, IMonIconNodeUID
	{
		private string	strIconUID;
		public string IconUID{
			get
			{
				return strIconUID;
			}
		}
		public CDrawNothing(CClientMonView view, string postalCode):base(view, null, postalCode, "", "")
		{
			// Each instance gets a new GUID, so a clone never shares the icon id of the drawer it
			// was cloned from.
			strIconUID = Guid.NewGuid().ToString();
		}
		#region CClientMonDraw 成员

		public override bool NodeExecute(string parameters)
		{
			this.DrawView("");
			return true;
		}

		protected override void InitViewStyle()
		{
		}

		protected override void DrawListView(string xmlData)
		{
		}


		public override CClientMonDraw Clone(TreeNode node, string postalCode)
		{
			// The node argument is dropped because this drawer always runs with a null Node.
			return new CDrawNothing(View, postalCode);
		}

		#endregion
	}
}
