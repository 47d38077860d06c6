/*
 * Shows and saves the Client Monitor's display filter, with the saved filter file and the live
 * category tree as its inputs. The constructor reads the file text once and shows what
 * CloneClientInfoTree builds from the master tree, with check states restored from the file. It
 * then fills the column list: the fixed head captions, other known captions in alphabetical order,
 * then the fixed tail captions. OK turns the column checks and the terminated flag into the custom
 * part and hands it, with the tree, to CClientInfoTree.SaveTreeStateToFile. The two static loaders
 * parse the file's /root/custom section, so they can read it without the dialog.
 */
using System;
using System.Collections;
using System.Security;
using System.Windows.Forms;
using System.Xml;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The Client Monitor's "Display Filter..." dialog: the categories to show (the category tree
	/// with check boxes), the client list columns to show and whether terminated clients show.
	/// OK writes config\_default_.filter: the tree part by CClientInfoTree.SaveTreeStateToFile, the
	/// rest as its custom part, &lt;columns&gt;&lt;column caption visible/&gt;...&lt;/columns&gt;&lt;clients terminated/&gt;.
	/// </summary>
	public class CFilterClientInfoV2 : System.Windows.Forms.Form
	{
		// The client list columns in their display order; custom captions come between the two parts.
		static readonly string[] ColumnsHead = { "Comupter Name", "IP Address", "OS", "OS Version" };
		static readonly string[] ColumnsTail = { "Mac Address", "Status", "AID", "Previous AID", "Agent Version" };

		/// <summary>
		/// Built from the application's base directory, not the working directory, so reading and
		/// saving hit the same file wherever the console starts.
		/// </summary>
		private string FilterPath = AppDomain.CurrentDomain.BaseDirectory + @"config\_default_.filter";
		/// <summary>
		/// Stays null when CloneClientInfoTree returns null; btnOK_Click then refuses to save.
		/// </summary>
		private TreeNode CategoryRoot;

		private TreeView tvCategories;
		private CheckedListBox clbColumns;
		private CheckBox chkTerminated;
		private Button btnOK;
		private Button btnCancel;

		public CFilterClientInfoV2(ImageList images, TreeNode infoTreeMaster)
		{
			InitializeComponent();
			tvCategories.ImageList = images;

			// Stays "" when the file is missing, and "" skips both XML loaders: a first run shows
			// every column checked and terminated clients hidden.
			string fileText = "";
			if(System.IO.File.Exists(FilterPath))
			{
				System.IO.StreamReader sr = new System.IO.StreamReader(FilterPath);
				fileText = sr.ReadToEnd();
				sr.Close();
			}

			CategoryRoot = CClientInfoTree.CloneClientInfoTree("All Categories", infoTreeMaster, "");
			if(null != CategoryRoot)
			{
				tvCategories.Nodes.Add(CategoryRoot);
				// The root is already in tvCategories, so any check this load sets raises
				// AfterCheck and is carried down to the children.
				CClientInfoTree.LoadTreeStateFromFile(CategoryRoot, FilterPath, false);
				CategoryRoot.Expand();
			}

			// An in-memory list from AClientTree wins; the file is parsed only when that list is
			// null.
			Hashtable columns = AClientTree.FilterColumnList;
			if(null == columns && "" != fileText)
				columns = LoadColumnFilter(fileText);
			ArrayList captions = new ArrayList(ColumnsHead);
			if(null != columns)
			{
				ArrayList custom = new ArrayList();
				foreach(string caption in columns.Keys)
				{
					// Captions already among the fixed columns are skipped so none is listed
					// twice; e.g. {"OS", "Owner", "Asset Tag"} adds "Asset Tag", "Owner" between
					// "OS Version" and "Mac Address".
					if(Array.IndexOf(ColumnsHead, caption) < 0 && Array.IndexOf(ColumnsTail, caption) < 0)
						custom.Add(caption);
				}
				custom.Sort();
				captions.AddRange(custom);
			}
			captions.AddRange(ColumnsTail);
			// A caption absent from the table starts checked; only an explicit false unchecks it,
			// and a null table checks everything.
			foreach(string caption in captions)
				clbColumns.Items.Add(caption, null == columns || null == columns[caption] || (bool)columns[caption]);

			Hashtable display = "" == fileText ? null : LoadClientDisplayFilter(fileText);
			// Only an explicit true checks the box; a missing file, element or attribute leaves it
			// unchecked.
			chkTerminated.Checked = null != display && null != display["terminated"] && (bool)display["terminated"];
		}

		private void InitializeComponent()
		{
			this.tvCategories = new TreeView();
			this.clbColumns = new CheckedListBox();
			this.chkTerminated = new CheckBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			Label labCategories = new Label();
			Label labColumns = new Label();
			this.SuspendLayout();

			labCategories.Text = "Categories:";
			labCategories.Location = new System.Drawing.Point(8, 8);
			labCategories.Size = new System.Drawing.Size(200, 16);
			this.tvCategories.CheckBoxes = true;
			this.tvCategories.Location = new System.Drawing.Point(8, 26);
			this.tvCategories.Size = new System.Drawing.Size(240, 300);
			this.tvCategories.AfterCheck += new TreeViewEventHandler(this.tvCategories_AfterCheck);
			labColumns.Text = "Client list columns:";
			labColumns.Location = new System.Drawing.Point(260, 8);
			labColumns.Size = new System.Drawing.Size(200, 16);
			this.clbColumns.CheckOnClick = true;
			this.clbColumns.Location = new System.Drawing.Point(260, 26);
			this.clbColumns.Size = new System.Drawing.Size(180, 270);
			this.chkTerminated.Text = "Show terminated clients";
			this.chkTerminated.Location = new System.Drawing.Point(260, 302);
			this.chkTerminated.Size = new System.Drawing.Size(180, 24);
			this.btnOK.Text = "OK";
			this.btnOK.Location = new System.Drawing.Point(284, 336);
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(365, 336);
			this.btnCancel.Size = new System.Drawing.Size(75, 23);

			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(450, 368);
			this.Controls.AddRange(new Control[] { labCategories, this.tvCategories, labColumns, this.clbColumns, this.chkTerminated, this.btnOK, this.btnCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Display Filter";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// A category checked or unchecked takes its sub-categories with it.
		/// </summary>
		private void tvCategories_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// Only direct children are set here, but each child's change raises AfterCheck again,
			// so the new state runs down the whole subtree; children already in that state are
			// skipped.
			foreach(TreeNode child in e.Node.Nodes)
			{
				if(child.Checked != e.Node.Checked)
					child.Checked = e.Node.Checked;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string custom = "<columns>";
			// Items go out in list order, so the file keeps display order; captions are escaped
			// because they sit in single-quoted attributes.
			for(int i = 0; i < clbColumns.Items.Count; i++)
				custom += string.Format("<column caption='{0}' visible='{1}'/>", SecurityElement.Escape((string)clbColumns.Items[i]), clbColumns.GetItemChecked(i) ? "true" : "false");
			custom += string.Format("</columns><clients terminated='{0}'/>", chkTerminated.Checked ? "true" : "false");

			// A null tree or a failed save leaves the dialog open with DialogResult unset.
			if(null == CategoryRoot || !CClientInfoTree.SaveTreeStateToFile(CategoryRoot, FilterPath, custom))
			{
				CMsgBox.Error(this, "Cannot save the display filter to " + FilterPath + ".");
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Column caption -> bool (shown), from the filter file's text.
		/// </summary>
		public static Hashtable LoadColumnFilter(string fileText)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(fileText);
			Hashtable columns = new Hashtable();
			foreach(XmlElement column in doc.SelectNodes("/root/custom/columns/column"))
				columns[column.GetAttribute("caption")] = "true" == column.GetAttribute("visible");
			return columns;
		}

		/// <summary>
		/// Client display options ("terminated" -> bool), from the filter file's text.
		/// </summary>
		public static Hashtable LoadClientDisplayFilter(string fileText)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(fileText);
			Hashtable display = new Hashtable();
			// With no clients element or attribute the table stays empty, so callers read null for
			// "terminated".
			XmlElement clients = (XmlElement)doc.SelectSingleNode("/root/custom/clients");
			if(null != clients && clients.HasAttribute("terminated"))
				display["terminated"] = "true" == clients.GetAttribute("terminated");
			return display;
		}
	}
}
