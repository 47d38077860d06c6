/*
 * Saves and restores the checked state and draw type of a client information tree in an XML file,
 * and builds or clones those trees from category XML. Saving and loading both switch the TreeView
 * path separator to '.' for the duration, take the root's path length, and key each node by its
 * full path with that prefix removed, so stored names are relative to the root. Each node's Tag
 * holds a CClientMonDraw. Loading can replace it by type name through reflection, and its XmlPath
 * selects the node's icon.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;

using LanriDor.AppMon;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CClientInfoTree
	{
		/// <summary>
		/// {0} is filled with the caller's custom data as raw XML, so it must be well-formed or
		/// LoadXml throws and the save returns false.
		/// </summary>
		const string TemplateData = "<root><nodes/><custom>{0}</custom></root>";

		#region save load tree state

		/// <summary>
		/// Returns false on any failure, and finally restores the original separator in every case;
		/// only the root's descendants are written, not the root.
		/// </summary>
		public static bool SaveTreeStateToFile(TreeNode root, string path, string customData)
		{
			string pathSeperator = root.TreeView.PathSeparator;
			root.TreeView.PathSeparator = ".";
			// A root named "PC" gives length 2, so child "PC.Drivers" is stored as ".Drivers".
			int baseLength = root.FullPath.Length;

			XmlTextWriter writer = null;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(
					string.Format(TemplateData, customData) );
				XmlNode node = doc.SelectSingleNode("/root/nodes");
				SaveTreeStateToFileGoDeep(root, node, baseLength);

				// The file is opened only after the document is fully built, so a failure during
				// traversal leaves an existing file untouched.
				writer = new XmlTextWriter(path, null);
				writer.Formatting = Formatting.Indented;
				doc.Save(writer);
			}
			catch
			{
				return false;
			}
			finally
			{
				if(null != writer)
					writer.Close();
				root.TreeView.PathSeparator = pathSeperator;
			}
			return true;
		}

		/// <summary>
		/// Every descendant is appended directly under the same xmlnode, so the output is flat and
		/// the hierarchy survives only in the dotted name; each Tag must be a CClientMonDraw for
		/// its type name to be read.
		/// </summary>
		static void SaveTreeStateToFileGoDeep(TreeNode node, XmlNode xmlnode, int rootlen)
		{
			string fullpath,str_checked;
			CClientMonDraw draw;
			XmlNode childnode;
			XmlAttribute nameatt,chkatt, drawatt;

			foreach(TreeNode subNode in node.Nodes)
			{
				fullpath = subNode.FullPath;
				fullpath = fullpath.Remove(0, rootlen);
				str_checked = ( subNode.Checked ? "true" : "false" );

				draw = (CClientMonDraw) subNode.Tag;
				childnode = xmlnode.OwnerDocument.CreateElement("node");
				nameatt = xmlnode.OwnerDocument.CreateAttribute("name");
				nameatt.InnerText = fullpath;
				chkatt = xmlnode.OwnerDocument.CreateAttribute("checked");
				chkatt.InnerText = str_checked;
				drawatt = xmlnode.OwnerDocument.CreateAttribute("draw");
				drawatt.InnerText = draw.GetType().Name;

				childnode.Attributes.Append(nameatt);
				childnode.Attributes.Append(chkatt);
				childnode.Attributes.Append(drawatt);
				xmlnode.AppendChild(childnode);
				SaveTreeStateToFileGoDeep(subNode, xmlnode, rootlen );
			}
		}

		/// <summary>
		/// Passes no changed categories, so node icons are left as they are.
		/// </summary>
		public static bool LoadTreeStateFromFile(TreeNode root, string path, bool removeUnchecked)
		{
			return LoadTreeStateFromFile(root, path, removeUnchecked, null);
		}

		/// <summary>
		/// A null path skips reading a file, and the traversal then leaves checked state alone but
		/// can still remove unchecked nodes and refresh icons.
		/// </summary>
		public static bool LoadTreeStateFromFile(TreeNode root, string path, bool removeUnchecked, ICollection changedCats)
		{
			string pathSeperator = root.TreeView.PathSeparator;
			root.TreeView.PathSeparator = ".";
			int baseLength = root.FullPath.Length;

			try
			{
				XmlDocument doc = null;
				if(null != path)
				{
					doc = new XmlDocument();
					doc.Load(path);
				}
				LoadTreeStateFromFileGoDeep(root, doc, baseLength, removeUnchecked, changedCats);
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{
				root.TreeView.PathSeparator = pathSeperator;
			}
			return true;
		}

		/// <summary>
		/// Linear scan of all saved nodes for each tree node, comparing the relative name exactly;
		/// with duplicate names the first one wins.
		/// </summary>
		static XmlNode FindStateNode(XmlDocument state, string name)
		{
			foreach(XmlNode n in state.SelectNodes("/root/nodes/node"))
			{
				XmlAttribute att = n.Attributes["name"];
				if(null != att && att.InnerText == name)
					return n;
			}
			return null;
		}

		static void LoadTreeStateFromFileGoDeep(TreeNode node, XmlDocument state, int rootlen, bool remove, ICollection changedCats)
		{
			// Nodes to drop are collected here and removed after the loop, so the collection being
			// enumerated is not changed mid-loop.
			ArrayList list = new ArrayList();
			string fullpath;
			foreach(TreeNode subNode in node.Nodes)
			{
				fullpath = subNode.FullPath;
				fullpath = fullpath.Remove(0, rootlen);
				CClientMonDraw draw = (CClientMonDraw)subNode.Tag;
				if(null != state)
				{
					XmlNode n = FindStateNode(state, fullpath);
					if(null != n)
					{
						if(null != n.Attributes["checked"])
						{
							// Any value other than exactly "false" counts as checked.
							subNode.Checked = "false" != n.Attributes["checked"].InnerText;
						}
						if(null != n.Attributes["draw"])
						{
							string drawName = n.Attributes["draw"].InnerText;
							if(drawName != draw.GetType().Name)
							{
								// If the saved type cannot be created, the current draw stays in
								// place.
								CClientMonDraw sister = CreateDrawSister(drawName, draw);
								if(null != sister)
									subNode.Tag = sister;
							}
						}
					}
					else
					{
						// A node absent from the saved state, such as a newly added category,
						// defaults to checked.
						subNode.Checked = true;
					}
				}

				// A node marked for removal is not descended into, so its children are neither
				// updated nor re-iconed.
				if(remove && !subNode.Checked)
				{
					list.Add(subNode);
				}
				else
				{
					LoadTreeStateFromFileGoDeep(subNode, state, rootlen, remove, changedCats );
				}

				// Uses the draw read before any swap; the sister receives the same XmlPath, so the
				// value matches. Draws created with an empty path skip icon updates.
				int pathLength = draw.XmlPath.Length;
				if(null != changedCats && pathLength > 0)
				{
					int idx;
					// An empty but non-null collection resets every icon to its plain form;
					// otherwise a node gets the "_changed" overlay when any category matches.
					if(0 == changedCats.Count)
					{
						idx = MapItemIcon(draw.XmlPath, null);
						subNode.ImageIndex = idx;
						subNode.SelectedImageIndex = idx;
					}
					else
					{
						foreach(string cat in changedCats)
						{
							// Prefix match ignoring case over the node path's length, ending at a
							// separator, so a changed category like "/details/a/b" also marks its
							// parent "/details/a" but not a sibling "/details/ab".
							if(0 == string.Compare(draw.XmlPath, 0, cat, 0, pathLength, true)
								&& (cat.Length == pathLength || '/' == cat[pathLength]))
							{
								idx = MapItemIcon(draw.XmlPath, "_changed");
								subNode.ImageIndex = idx;
								subNode.SelectedImageIndex = idx;
								break;
							}
						}
					}
				}
			}
			foreach(TreeNode item in list)
			{
				item.Remove();
			}
			list = null;
		}
		#endregion

		/// <summary>
		/// Builds a draw of another type from the brother's namespace, passing View, Node,
		/// PostalCode, Function and XmlPath in constructor order; returns null when the type is not
		/// found or no constructor fits, since every exception is swallowed.
		/// </summary>
		public static CClientMonDraw CreateDrawSister(string sisterType, CClientMonDraw brother)
		{
			object[] args = new object[5];
			args[0] = brother.View;
			args[1] = brother.Node;
			args[2] = brother.PostalCode;
			args[3] = brother.Function;
			args[4] = brother.XmlPath;
			CClientMonDraw sister = null;
			try
			{
				string typeName = brother.GetType().Namespace + "." + sisterType;
				sister = (CClientMonDraw)Activator.CreateInstance(Type.GetType(typeName), args);
			}
			catch
			{
			}
			return sister;
		}

		#region Change Iamge

		#region build tree

		/// <summary>
		/// The root gets a large-icon draw with an empty path; categories are added recursively
		/// from parent-cid 0, then three fixed leaf nodes follow them.
		/// </summary>
		public static TreeNode BuildClientInfoTree(string roottext, CClientMonView view, string postalCode, string xmlCategory)
		{
			TreeNode root = new TreeNode(roottext, CMonIcon.Idx("pc on"), CMonIcon.Idx("pc on"));
			root.Tag = new CDrawLargeIcon(view, root, postalCode, "");
			root.Checked = true;

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlCategory);
      
			CreateNodeBunch(root, doc, 0, view, postalCode);

			root.Nodes.Add(CreateNode("System Drivers", "/details/system_drivers", false, view, postalCode));
			root.Nodes.Add(CreateNode("Windows Services", "/details/services", false, view, postalCode));
			root.Nodes.Add(CreateNode("Process", "/details/processes", false, view, postalCode));
			return root;
		}

		/// <summary>
		/// 设定PostalCode查询客户端详细信息结果，克隆一个客户信息树
		/// </summary>
		public static TreeNode CloneClientInfoTree(string roottext, TreeNode PattrenTree, string postalCode)
		{
			// Each cloned node's draw comes from the pattern draw's Clone, given the new node and
			// postal code; all clones start checked.
			if(null != PattrenTree)
			{
				TreeNode newRoot = CloneTreeNode(roottext, PattrenTree, postalCode);
				CloneNode(newRoot, PattrenTree, postalCode);
				return newRoot;
			}
			return null;
		}


		private static TreeNode CloneTreeNode(string roottext, TreeNode PattrenNode, string postalCode)
		{
			if(null == roottext)
				roottext = PattrenNode.Text;
			CClientMonDraw pattrenCMD = (CClientMonDraw)PattrenNode.Tag;
			TreeNode node = new TreeNode(roottext, PattrenNode.ImageIndex, PattrenNode.ImageIndex);
			node.Tag = pattrenCMD.Clone(node, postalCode);
			node.Checked = true;
			return node;
		}
		
		private static void CloneNode(TreeNode NRoot, TreeNode PRoot, string postalCode)
		{
			// A null postal code stops cloning below the root, leaving the new root without
			// children.
			if(NRoot != null && PRoot != null && postalCode != null)
			{
				foreach(TreeNode n in PRoot.Nodes)
				{
					TreeNode nn = CloneTreeNode(null, n, postalCode);
					NRoot.Nodes.Add(nn);
					CloneNode(nn, n, postalCode);
				}

			}
		}

		/// <summary>
		/// Adds the categories whose parent-cid equals RootCID and recurses with each one's CID.
		/// Each call refills a single CItemCategory per element, and an element that fails FromXml
		/// or throws is skipped along with its subtree.
		/// </summary>
		static void CreateNodeBunch(TreeNode root, XmlDocument catDoc, int RootCID, CClientMonView view, string postalCode)
		{
			XmlNodeList list = catDoc.SelectNodes(
				string.Format("/details/categories/category[@parent-cid='{0}']", RootCID ));
			CItemCategory cat = new CItemCategory();
			foreach(XmlNode node in list)
			{
				try
				{
					if(cat.FromXml(node))
					{
						XmlNode children = catDoc.SelectSingleNode(
							string.Format("/details/categories/category[@parent-cid='{0}']", cat.CID ));
						// A category with at least one child category gets a large-icon draw; leaf
						// categories get table draws.
						TreeNode newnode = CreateNode(cat.DisplayName, cat.FullPath, children != null, view, postalCode);
						root.Nodes.Add(newnode);
						CreateNodeBunch(newnode, catDoc, cat.CID, view, postalCode);

					}
				}
				catch
				{
				}
			}
		}

		#endregion

		#region CreateNode

		/// <summary>
		/// "/details/software" gets its own table draw type, and other leaves use the generic one;
		/// both leaf draws are given "get_resources".
		/// </summary>
		private static TreeNode CreateNode(string name, string fullpath, bool hasChild, CClientMonView view, string postalCode)
		{
			int icon = MapItemIcon(fullpath, null);
			TreeNode node = new TreeNode(name, icon, icon);
			node.Checked = true;
			CClientMonDraw cmd;
			if(hasChild)
			{
				cmd = new CDrawLargeIcon(view, node, postalCode, fullpath);
			}
			else if(fullpath == "/details/software")
			{
				cmd = new CDrawSoftwareTableSubItem(view, node, postalCode, "get_resources", fullpath);
			}
			else
			{
				cmd = new CDrawTableSubItem(view, node, postalCode, "get_resources", fullpath);
			}
			node.Tag = cmd;
			return node;
		}

		#endregion

		#region MapItemIconIndex

		public static int MapItemIcon(string fullpath, string overlay)
		{
			// "/details/services" becomes "details.services": slashes turn to dots and the first
			// character is dropped, so fullpath must be non-empty.
			string tmp = fullpath.Replace("/", ".");
			tmp = tmp.Substring(1, tmp.Length-1);
			int idx = 0;
			if(null != overlay)
			{
				// With an overlay such as "_changed", the index comes from CMonIcon.CreateOverlay
				// instead of the plain lookup.
				idx = CMonIcon.CreateOverlay(tmp, overlay, (float)0.9);
			}
			else
			{
				idx = CMonIcon.Idx(tmp);
			}
			return idx;
		}

		#endregion

		#endregion
	}
}
