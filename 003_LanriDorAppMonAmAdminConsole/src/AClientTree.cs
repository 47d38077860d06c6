using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	internal abstract partial class AClientTree
	{
		/// <summary>
		/// Draws the client tree from a get_client_list reply: the root, then a group node and a
		/// client node per record the strategy keeps (a new client gets a clone of the category
		/// tree with the saved filter state), the icons by state, the unused nodes removed, the
		/// unregistered machines under their own root, and the changed/new counts of the view.
		/// A selected root or group shows the same reply as its list.
		/// </summary>
		public void DrawTree(string xmlData)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlData);

			// Mono's TreeView renumbers its rows wrongly when a node is removed under a collapsed
			// node (the filter state does that); an update block renumbers them once at its end.
			View.tvClients.BeginUpdate();
			try
			{
				DrawNodes(doc);
			}
			finally
			{
				View.tvClients.EndUpdate();
			}

			TreeNode selected = View.tvClients.SelectedNode;
			if (null != selected && (selected.Tag is CDrawRoot || selected.Tag is CDrawNonRoot))
				((CClientMonDraw)selected.Tag).DrawView(xmlData);
		}

		private void DrawNodes(XmlDocument doc)
		{
			TreeNode root = BuildRoot(View.tvClients);
			BackupNode(root);
			ArrayList clients = ManageClients(doc.SelectNodes("/details/clients/client"));
			if (clients.Count > 0)
				CreateGroupFilterInfo((CAgentRec)clients[0]);

			string filterPath = AppDomain.CurrentDomain.BaseDirectory + "config\\_default_.filter";
			StreamReader sr = new StreamReader(filterPath);
			Hashtable filters = CFilterClientInfoV2.LoadClientDisplayFilter(sr.ReadToEnd());
			sr.Close();
			bool bDrawTerm = null != filters && null != filters["terminated"] && (bool)filters["terminated"];

			int changed = 0;
			int added = 0;
			foreach (CAgentRec rec in clients)
			{
				TreeNode group = BuildGroupNode(root, rec);
				bool isshown = 3 != rec.ChangedState || bDrawTerm;
				TreeNode node = BuildClientNode(isshown, group, rec);
				if (!isshown)
				{
					if (null != node)
						node.Remove();
					continue;
				}

				int icon = ClientIcon(rec);
				ICollection changedCats = (1 == rec.ChangedState && null != rec.ChangedCat) ? (ICollection)rec.ChangedCat : new ArrayList();
				if (null == node)
				{
					node = CClientInfoTree.CloneClientInfoTree(rec.MachineName, View.InfoTreeMaster, rec.PostalCode);
					group.Nodes.Add(node);
					CClientInfoTree.LoadTreeStateFromFile(node, filterPath, true, changedCats);
				}
				else if (icon != node.ImageIndex)
				{
					CClientInfoTree.LoadTreeStateFromFile(node, null, false, changedCats);
				}
				if (node.Text != rec.MachineName)
					node.Text = rec.MachineName;
				if (icon != node.ImageIndex)
					node.ImageIndex = node.SelectedImageIndex = icon;

				if (1 == rec.ChangedState)
					changed++;
				else if (2 == rec.ChangedState)
					added++;
			}
			RemoveUnusedNode(root);
			View.ChangedClientCount = changed;
			View.NewClientCount = added;

			// Machines that answered but never registered get their own root, drawn by CDrawNonRoot.
			TreeNode others = null;
			foreach (TreeNode top in View.tvClients.Nodes)
			{
				if (top.Tag is CDrawNonRoot)
					others = top;
			}
			bool hasOthers = null != doc.SelectSingleNode("/details/clients/nonregitered/client");
			if (hasOthers && null == others)
			{
				others = new TreeNode("Unregistered Clients", CMonIcon.Idx("clients"), CMonIcon.Idx("clients"));
				others.Tag = new CDrawNonRoot(View, others);
				View.tvClients.Nodes.Add(others);
			}
			else if (!hasOthers && null != others)
			{
				others.Remove();
			}
		}

		/// <summary>
		/// The client icon for its status and state, as CDrawRoot lists it.
		/// </summary>
		private static int ClientIcon(CAgentRec rec)
		{
			if (3 == rec.ChangedState)
				return CMonIcon.Idx("pc term");
			string pc = "offline" == rec.Status ? "pc off" : "pc on";
			if (1 == rec.ChangedState)
				return CMonIcon.Idx(pc + " changed");
			if (2 == rec.ChangedState)
				return CMonIcon.Idx(pc + " new");
			return CMonIcon.Idx(pc);
		}
	}
}
