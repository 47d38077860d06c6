/*
 * Fills the reports view from XML replies: the computer list, change marks on it, the category
 * tree, the condition combo boxes and a caption-to-id map of custom data. DrawComputerList
 * rebuilds the machine list with CMachineMember tags and resets TempTreeNode.
 * DrawComputerListEnable reads those tags to mark changed machines, and it parks unlisted machines
 * in TempTreeNode until its next call. DrawCriteriaTree builds the tree whose checked nodes the
 * CreateCondition methods later walk to fill cboSummary, cboOrder, cboFilter and view.columnList.
 * Most parsing swallows exceptions, which leaves controls cleared or partly filled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class ClientMonReportsDraw
	{
		#region field

		ClientMonReportsView view;
		/// <summary>
		/// Maps AID to the ListViewItem of each machine currently removed from lvComputer because
		/// the last change reply did not list it. It is null until DrawComputerListEnable creates
		/// it.
		/// </summary>
		Hashtable TempTreeNode;
		/// <summary>
		/// Maps caption to id. CreateCustomData replaces it on every call.
		/// </summary>
		public Hashtable FilterList;

		#endregion field
		#region implement

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="view"></param>
		/// 创建主窗口的formMain对象中的view对象
		public ClientMonReportsDraw(ClientMonReportsView view)
		{
			this.view = view;
		}

		public void DrawComputerList(String data)
		{
			ListView lv = view.lvComputer;
			view.SuspendLayout();
			lv.Items.Clear();
			// Machines hidden from the old list are not restored into the new one.
			TempTreeNode = null;
			//使用try-catch机制
			//以防止可能出现的异常情况
			//若出现异常，则遍历从的数据清零
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(data);

				XmlNodeList items = doc.SelectNodes("/clients/client");

				//建立一个代理人对象
				CAgentRec agentRec = new CAgentRec();

				foreach (XmlNode item in items)
				{
					// A single CAgentRec is reused for every client node. Nodes whose FromXml
					// returns false or whose ChangedState is 3 get no list item.
					if (agentRec.FromXml(item) && agentRec.ChangedState != 3)
					{
						CMachineMember member = new CMachineMember();
						member.AID = agentRec.AID.ToString();
						member.MachineName = agentRec.MachineName;

						int icon_pc_on = CMonIcon.Idx("pc on");
						//ListViewItem里面存的tag是AID+机器名（抽象成实体）
						ListViewItem lvItem = new ListViewItem(agentRec.MachineName, icon_pc_on);
						// DrawComputerListEnable casts every tag back to CMachineMember.
						lvItem.Tag = member;

						lv.Items.Add(lvItem);
					}
				}
			}
			catch
			{
				// On any failure the list is emptied rather than left partly filled.
				lv.Items.Clear();
			}
			view.ResumeLayout();
		}

		public void DrawComputerListEnable(String data)
		{
			ListView lv = view.lvComputer;
			Hashtable hash = new Hashtable();

			view.SuspendLayout();
			// The field is null after DrawComputerList or after the empty-reply branch below, so
			// it is recreated here.
			if (TempTreeNode == null)
				TempTreeNode = new Hashtable();

			// Null data changes nothing. An empty string means no machine changed, and the else
			// branch handles it.
			if (data != null)
			{
				if (data != "")
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(data);

					//Example: GetQueryCategoryChangedAll.xml
					XmlNodeList items = doc.SelectNodes("/machines/machine");

					// Machines hidden by the last reply are judged again by this one.
					foreach (ListViewItem lvItem in TempTreeNode.Values)
					{
						lv.Items.Add(lvItem);
					}
					TempTreeNode.Clear();

					foreach (XmlNode item in items)
					{
						String AID = item.Attributes["aid"].InnerText;
						// If several machine elements share an AID, only the first one is used.
						// Within one machine each AID:CID:HID key must be unique, because
						// Hashtable.Add throws on a repeat and this method has no catch.
						if (hash[AID] == null)
						{
							Hashtable _temp = new Hashtable();
							//考察机器所对应的分组的属性的变化情况
							XmlNodeList items_category = item.SelectNodes("category");
							foreach (XmlNode item_category in items_category)
							{
								String CID = item_category.Attributes["cid"].InnerText;
								String HID = item_category.Attributes["hid"].InnerText;
								CMachineChangedMember category = new CMachineChangedMember();
								category.AID = AID;
								category.CID = CID;
								category.HID = HID;
								// For example, aid 12, cid 5 and hid 3 give the key "12:5:3".
								String key = String.Format("{0}:{1}:{2}", AID, CID, HID);
								//将分组信息存储进临时的Hashtable
								_temp.Add(key, category);
							}
							//将分组信息按AID存进hash
							hash.Add(AID, _temp);
						}
					}

					// A listed machine gets its category map and the "pc on changed" icon. An
					// unlisted machine is collected for removal, once per AID.
					foreach (ListViewItem lvItem in lv.Items)
					{
						CMachineMember member = (CMachineMember)lvItem.Tag;

						if (member != null)
						{
							//判断该客户端的AID是否存在
							if (hash[member.AID] != null)
							{
								//设置机器的分组成员的属性信息
								member.CategoryMember = (Hashtable)hash[member.AID];
								//当此机器的属性变化时ListItem
								lvItem.ImageIndex = CMonIcon.Idx("pc on changed");
							}
							else if (TempTreeNode[member.AID] == null)
							{
								TempTreeNode.Add(member.AID, lvItem);
							}
						}
					}

					// Removal waits until the loop has finished, because removing items while
					// enumerating lv.Items would change the collection being iterated.
					foreach (ListViewItem lvItem in TempTreeNode.Values)
					{
						lv.Items.Remove(lvItem);
					}
				}
				else
				{
					// 完全没有异动
					// Restored items are appended, so they come back at the end of the list, not
					// at their former position; they are reset with the rest below.
					foreach (ListViewItem lvItem in TempTreeNode.Values)
					{
						lv.Items.Add(lvItem);
					}

					foreach (ListViewItem lvItem in lv.Items)
					{
						CMachineMember member = (CMachineMember)lvItem.Tag;
						if (member != null)
						{
							member.CategoryMember = null;
							lvItem.ImageIndex = CMonIcon.Idx("pc on");
						}
					}

					// Nothing is hidden any more, so the next call starts with a fresh table.
					TempTreeNode = null;
				}
			}
			view.ResumeLayout();
		}

		public void DrawCriteriaTree(String data)
		{
			TreeView tv = view.tvCriteria;
			view.SuspendLayout();
			tv.Nodes.Clear();
			//和上面一样采用的try-catch机制
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(data);

				//从XmlDocument中取到cid为0的分组
				XmlNode item = doc.SelectSingleNode(String.Format("/machine_detail/categories/category[@cid=\"0\"]", 0));

				String _CID = item.Attributes["cid"].InnerText;
				String _PARENT_CID = item.Attributes["parent-cid"].InnerText;
				String _CATEGORY_NAME = item.Attributes["display-name"].InnerText;
				String _FULLPATH = item.Attributes["fullpath"].InnerText;

				//分组用CCategoryMember保存到CID
				CCategoryMember member = new CCategoryMember();
				member.CID = _CID;
				member.Parent_CID = _PARENT_CID;
				member.CategoryName = _CATEGORY_NAME;
				member.Columns = CreateColumnList(doc, _CID);
				member.FullPath = _FULLPATH;
				int icon_pc_on = CMonIcon.Idx("pc on");
				TreeNode TC = new TreeNode("Category Name", icon_pc_on, icon_pc_on);
				TC.Tag = member;
				CreateNode(TC, doc, _CID);
				// Children of cid "0" and children of cid "1" are both attached directly under the
				// single root node labelled "Category Name".
				CreateNode(TC, doc, "1");
				tv.Nodes.Add(TC);
				TC.Expand();
			}
			catch
			{
				tv.Nodes.Clear();
			}
			view.ResumeLayout();
		}

		/// <summary>
		/// CreateNode是一个递归调用方法用于遍历category添加到TreeNode
		/// </summary>
		/// <param name="root"></param>
		/// <param name="doc"></param>
		/// <param name="RootCID"></param>
		/// root:根节点
		/// doc:该节点的若干子节点
		/// RootCID:如果该子节点还有子节点则递归调用当前方法将root重新设置，doc重新设置
		/// 当该节点没有子节点则return。
		private void CreateNode(TreeNode root, XmlDocument doc, String RootCID)
		{
			try
			{
				// For each category whose parent-cid equals RootCID, the method adds a node and
				// recurses with that category's cid, depth first. A failure stops the remaining
				// siblings at this level, but nodes already added stay in the tree.
				XmlNodeList items = doc.SelectNodes(String.Format("/machine_detail/categories/category[@parent-cid=\"{0}\"]", RootCID));

				foreach (XmlNode item in items)
				{
					String _CATEGORY_NAME = item.Attributes["display-name"].InnerText;
					String _CID = item.Attributes["cid"].InnerText;
					String _PARENT_CID = item.Attributes["parent-cid"].InnerText;
					String _FULLPATH = item.Attributes["fullpath"].InnerText;

					CCategoryMember member = new CCategoryMember();
					member.CID = _CID;
					member.Parent_CID = _PARENT_CID;
					member.CategoryName = _CATEGORY_NAME;
					member.Columns = CreateColumnList(doc, _CID);
					member.FullPath = _FULLPATH;


					// fullpath convert to icon key
					String key = _FULLPATH.Replace("/", "."); // 將路徑的 '/' 轉換為 '.'
					key = key.Substring(1, key.Length - 1);   // 移除分類路徑最前面的 '.'
					int icon = CMonIcon.Idx(key);
					TreeNode node = new TreeNode(_CATEGORY_NAME, icon, icon);
					node.Tag = member;
					root.Nodes.Add(node);

					CreateNode(node, doc, _CID);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Collects the columns whose cid matches. On failure it returns the columns gathered so
		/// far.
		/// </summary>
		private ArrayList CreateColumnList(XmlDocument doc, String CID)
		{
			ArrayList nodes = new ArrayList();

			try
			{
				XmlNodeList items = doc.SelectNodes(String.Format("/machine_detail/columns/column[@cid=\"{0}\"]", CID));

				foreach (XmlNode item in items)
				{
					CColumnMember member = new CColumnMember();
					member.CID = item.Attributes["cid"].InnerText;
					member.ColumnName = item.Attributes["name"].InnerText;

					nodes.Add(member);
				}
			}
			catch
			{
			}

			return nodes;
		}

		/// <summary>
		/// 遍历创建条件查询
		/// </summary>
		/// <param name="root"></param>
		public void CreateConditionLastUpdate(TreeNode root)
		{
			Hashtable columnList = view.columnList;
			view.SuspendLayout();
			view.cboSummary.Items.Clear();
			view.cboOrder.Items.Clear();
			view.cboFilter.Items.Clear();
			columnList.Clear();
			view.cboSummary.Text = "";
			view.cboOrder.Text = "";
			view.cboFilter.Text = "";

			try
			{
				CreateCondition(columnList, root);

				// cboOrder is cleared again after the tree walk, so it holds only these three
				// fixed entries. cboSummary keeps the tree columns but gets no selection.
				view.cboOrder.Items.Clear();
				view.cboOrder.Items.Add("Machine Name");
				view.cboOrder.Items.Add("State");
				view.cboOrder.Items.Add("Last Update");

				// These columnList entries hold plain strings rather than CColumnMember objects.
				columnList["Machine Name"] = "Machine Name";
				columnList["State"] = "State";
				columnList["Last Update"] = "Last Update";

				view.cboFilter.Items.Insert(0, "Machine Name");
				view.cboFilter.Items.Add("Last Update");

				view.cboOrder.SelectedIndex = 0;
				view.cboFilter.SelectedIndex = 0;
			}
			catch
			{
			}
			view.ResumeLayout();
		}

		public void CreateCondition(TreeNode root)
		{
			Hashtable columnList = view.columnList;
			//关键是用到了view中的控件cboOrder,cboFilter,cboSummary的ui控件
			view.SuspendLayout();
			view.cboSummary.Items.Clear();
			view.cboOrder.Items.Clear();
			view.cboFilter.Items.Clear();
			columnList.Clear();
			view.cboSummary.Text = "";
			view.cboOrder.Text = "";
			view.cboFilter.Text = "";

			try
			{
				//方法的具体实现，执行最重要的操作
				CreateCondition(columnList, root);

				if (view.cboOrder.Items.Count > 0)
				{
				    // Either branch puts "Machine Name" first in cboOrder and cboFilter, so
				    // cboFilter always has an item to select below.
				    view.cboOrder.Items.Insert(0, "Machine Name");
				    view.cboFilter.Items.Insert(0, "Machine Name");
				}
				else
				{
				    view.cboOrder.Items.Add("Machine Name");
				    view.cboFilter.Items.Add("Machine Name");
				}

				columnList["Machine Name"] = "Machine Name";

			    if (view.cboSummary.Items.Count > 0)
			        view.cboSummary.SelectedIndex = 0;
			    if (view.cboOrder.Items.Count > 0)
			        view.cboOrder.SelectedIndex = 0;
			    if (view.cboFilter.Items.Count > 0)
			        view.cboFilter.SelectedIndex = 0;
			}
			catch
			{
			}
			view.ResumeLayout();
		}

		/// <summary>
		/// Walks the tree depth-first. Children of Custom Data are always visited and their columns
		/// are always filterable, but they join summary and order only when checked. Other nodes
		/// and their subtrees count only when checked. A column name seen twice keeps its last column.
		/// </summary>
		private void CreateCondition(Hashtable columnList, TreeNode root)
		{
			foreach (TreeNode node in root.Nodes)
			{
				if (node.Text == "Custom Data")
				{
					CCategoryMember categories = (CCategoryMember)node.Tag;
					foreach (CColumnMember column in categories.Columns)
					{
						view.cboFilter.Items.Add(column.ColumnName);

						if (node.Checked)
						{
							view.cboSummary.Items.Add(column.ColumnName);
							view.cboOrder.Items.Add(column.ColumnName);
						}

						columnList[column.ColumnName] = column;
					}

					CreateCondition(columnList, node);
				}
				else if (node.Checked)
				{
					CCategoryMember categories = (CCategoryMember)node.Tag;
					foreach (CColumnMember column in categories.Columns)
					{
						view.cboSummary.Items.Add(column.ColumnName);
						view.cboOrder.Items.Add(column.ColumnName);
						// Filter entries from checked ordinary categories carry the category CID
						// as a prefix, for example "7:Size". Custom Data columns use the bare
						// name.
						view.cboFilter.Items.Add(categories.CID + ":" + column.ColumnName);

						columnList[column.ColumnName] = column;
					}

					CreateCondition(columnList, node);
				}
			}
		}

		public void CreateCustomData(String data)
		{
			// The map is replaced up front, so a failed parse leaves an empty map and not the
			// previous one.
			FilterList = new Hashtable();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(data);

				XmlNodeList items = doc.SelectNodes(String.Format("/customdata/data", 0));

				foreach (XmlNode item in items)
				{
					String id = item.Attributes["id"].InnerText;
					String _caption = item.Attributes["caption"].InnerText;

					// Entries with an empty id or caption are skipped, and the first id for a
					// caption wins. If "Owner" appears with id 4 and then with id 9, it maps to 4.
					if (id != "" && _caption != "" && FilterList[_caption] == null)
						FilterList.Add(_caption, id);
				}
			}
			catch
			{
				FilterList = new Hashtable();
			}
		}

		#endregion implement
	}
}
