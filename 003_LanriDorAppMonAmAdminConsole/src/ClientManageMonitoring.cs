/*
 * Lets an administrator choose which categories the server monitors, talking to the service only
 * through the query engine and this class's listener callbacks. The caller sets QueryEngine,
 * Server, Port and Service before showing the dialog, since Load sends get_category_detail at
 * once. QueryResult builds the tree from that reply and enables OK. OK compares each node's check
 * with the flag it was loaded with and sends only the differences. The reply to that call closes
 * the dialog with OK, and errors re-enable OK once a tree exists.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.AmAdminEvent;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The "Asset Changed Monitoring" dialog: the categories (get_category_detail) with a check box
	/// for their monitored flag. OK sends the flags that changed through set_category_monitored,
	/// &lt;param name='category' value='cid' monitored='true|false'/&gt; each, and closes on its reply.
	/// </summary>
	public class ClientManageMonitoring : System.Windows.Forms.Form, IAmQueryListener
	{
		public IAmQueryEngine QueryEngine;
		public string Server;
		public int Port;
		public string Service;

		private TreeView tvCategories;
		private Button btnOK;
		private Button btnCancel;

		public ClientManageMonitoring(ImageList images)
		{
			this.tvCategories = new TreeView();
			this.btnOK = new Button();
			this.btnCancel = new Button();

			this.tvCategories.CheckBoxes = true;
			this.tvCategories.ImageList = images;
			this.tvCategories.Location = new System.Drawing.Point(8, 8);
			this.tvCategories.Size = new System.Drawing.Size(276, 300);
			this.btnOK.Text = "OK";
			// Stays off until the category reply has built at least one node, so nothing can be
			// submitted before the tree exists.
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(128, 316);
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(209, 316);
			this.btnCancel.Size = new System.Drawing.Size(75, 23);

			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 348);
			this.Controls.AddRange(new Control[] { this.tvCategories, this.btnOK, this.btnCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Asset Changed Monitoring";
			this.Load += new EventHandler(this.ClientManageMonitoring_Load);
		}

		private void ClientManageMonitoring_Load(object sender, EventArgs e)
		{
			// "any" for all three flags asks for every category whatever its viewed, monitored or
			// reported state; a false return means the engine refused the call, and the reply
			// itself comes through QueryResult or QueryError.
			string parameters = "<parameters><param name='viewed' value='any'/><param name='monitored' value='any'/><param name='reported' value='any'/></parameters>";
			if(!QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_category_detail", parameters, null, true))
				CMsgBox.Error(this, "Permission denied.");
		}

		private void AddCategories(TreeNodeCollection nodes, XmlDocument doc, int parentCID)
		{
			// Picks the children of parentCID and recurses with each child's CID; the first call
			// with 0 takes the top level. A category that FromXml rejects is skipped with its
			// whole subtree.
			foreach(XmlNode node in doc.SelectNodes(string.Format("/details/categories/category[@parent-cid='{0}']", parentCID)))
			{
				CItemCategory cat = new CItemCategory();
				if(!cat.FromXml(node))
					continue;
				int icon = CClientInfoTree.MapItemIcon(cat.FullPath, null);
				TreeNode item = new TreeNode(cat.DisplayName, icon, icon);
				item.Tag = cat;
				// Starts at the server's flag, which AddChanges compares against; this tree has no
				// AfterCheck handler, so checks do not cascade.
				item.Checked = cat.Monitored;
				nodes.Add(item);
				AddCategories(item.Nodes, doc, cat.CID);
			}
		}

		private void AddChanges(TreeNodeCollection nodes, ref string parameters)
		{
			foreach(TreeNode node in nodes)
			{
				CItemCategory cat = (CItemCategory)node.Tag;
				// Monitored is not updated here, so a retry after a failure sends the same changes
				// again.
				if(node.Checked != cat.Monitored)
					parameters += string.Format("<param name='category' value='{0}' monitored='{1}'/>", cat.CID, node.Checked ? "true" : "false");
				AddChanges(node.Nodes, ref parameters);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string parameters = "<parameters>";
			AddChanges(tvCategories.Nodes, ref parameters);
			parameters += "</parameters>";
			// With no change at all the dialog closes with OK and no server call.
			if("<parameters></parameters>" == parameters)
			{
				this.DialogResult = DialogResult.OK;
				return;
			}
			// Disabled while the request is pending so it cannot be sent twice; a refusal,
			// QueryError or a failed reply turns it back on.
			btnOK.Enabled = false;
			if(!QueryEngine.CallServiceFunction(this, Server, Port, Service, "set_category_monitored", parameters, null, true))
			{
				btnOK.Enabled = true;
				CMsgBox.Error(this, "Permission denied.");
			}
		}

		#region IAmQueryListener
		public void QueryError(object sender, CAmEventArgs ea)
		{
			// Re-enabled only if the tree was loaded, so an error on the first query keeps OK off.
			btnOK.Enabled = tvCategories.Nodes.Count > 0;
			CMsgBox.Error(this, (string)ea.Data["message"]);
		}

		public void QueryStart(object sender, CAmEventArgs ea)
		{
		}

		public void QueryProgress(object sender, CAmEventArgs ea)
		{
		}

		public void QueryResult(object sender, CAmEventArgs ea)
		{
			string function = (string)ea.Data["@function"];
			XmlDocument doc = new XmlDocument();
			doc.LoadXml((string)ea.Data["data"]);
			// Finds the reply's function element by the function name; success is compared
			// case-insensitively, and a missing element or any value but "false" counts as
			// success.
			XmlElement fn = (XmlElement)doc.SelectSingleNode(string.Format("/details/function[@name='{0}']", function));
			if(null != fn && "false" == fn.GetAttribute("success").ToLower())
			{
				btnOK.Enabled = tvCategories.Nodes.Count > 0;
				CMsgBox.Error(this, fn.InnerText);
				return;
			}

			if("get_category_detail" == function)
			{
				// Cleared first so a second category reply replaces the tree instead of adding to
				// it.
				tvCategories.Nodes.Clear();
				AddCategories(tvCategories.Nodes, doc, 0);
				tvCategories.ExpandAll();
				btnOK.Enabled = tvCategories.Nodes.Count > 0;
			}
			else if("set_category_monitored" == function)
			{
				this.DialogResult = DialogResult.OK;
			}
		}
		#endregion
	}
}
