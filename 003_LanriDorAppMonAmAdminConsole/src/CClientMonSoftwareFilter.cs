/*
 * Edits the server's list of software names left out of licence control. Load sends
 * get_software_filter through QueryEngine with this form as listener. The reply can come back on
 * another thread in QueryResult, which marshals it to OnQueryResult on the form's thread. Add and
 * Remove change only the local list, and Save sends every listed name in one set_software_filter
 * request. Save is disabled while a request is out, and QueryError or OnQueryResult enables it
 * again. QueryEngine, Server, Port and Service must be set before the form loads.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The software "Exception List": names of software left out of licence control. Loads it with
	/// get_software_filter, lets names be added and removed, and sends the whole list with
	/// set_software_filter; closes with Yes once the server has saved it, so the caller reloads.
	/// </summary>
	public class CClientMonSoftwareFilter : System.Windows.Forms.Form, IAmQueryListener
	{
		/// <summary>
		/// Delegate to OnQueryResult, built once in the constructor so QueryResult can pass it to
		/// Invoke.
		/// </summary>
		protected AmAdminEventHandler ThreadGate_QueryResult;
		public IAmQueryEngine QueryEngine;
		public string Server;
		public int Port;
		public string Service;

		private System.Windows.Forms.Label labList;
		private System.Windows.Forms.ListBox lstFilters;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnCancel;

		public CClientMonSoftwareFilter()
		{
			InitializeComponent();
			this.ThreadGate_QueryResult = new AmAdminEventHandler(this.OnQueryResult);
			// Add and Remove start disabled, since the text box is empty and nothing is selected.
			UpdateCommandUI();
		}

		private void InitializeComponent()
		{
			this.labList = new System.Windows.Forms.Label();
			this.lstFilters = new System.Windows.Forms.ListBox();
			this.txtName = new System.Windows.Forms.TextBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// labList
			//
			this.labList.Location = new System.Drawing.Point(8, 8);
			this.labList.Name = "labList";
			this.labList.Size = new System.Drawing.Size(312, 16);
			this.labList.Text = "Software left out of license control:";
			//
			// lstFilters
			//
			this.lstFilters.Location = new System.Drawing.Point(8, 28);
			this.lstFilters.Name = "lstFilters";
			this.lstFilters.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lstFilters.Size = new System.Drawing.Size(312, 160);
			this.lstFilters.Sorted = true;
			this.lstFilters.TabIndex = 2;
			this.lstFilters.SelectedIndexChanged += new System.EventHandler(this.lstFilters_SelectedIndexChanged);
			//
			// txtName
			//
			this.txtName.Location = new System.Drawing.Point(8, 196);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(176, 20);
			this.txtName.TabIndex = 0;
			this.txtName.TextChanged += new System.EventHandler(this.lstFilters_SelectedIndexChanged);
			//
			// btnAdd
			//
			this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAdd.Location = new System.Drawing.Point(188, 195);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(64, 22);
			this.btnAdd.TabIndex = 1;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			//
			// btnRemove
			//
			this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnRemove.Location = new System.Drawing.Point(256, 195);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(64, 22);
			this.btnRemove.TabIndex = 3;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			//
			// btnSave
			//
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSave.Location = new System.Drawing.Point(184, 232);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(64, 22);
			this.btnSave.TabIndex = 4;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			//
			// btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(256, 232);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(64, 22);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			//
			// CClientMonSoftwareFilter
			//
			this.AcceptButton = this.btnAdd;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(328, 262);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labList,
																		  this.lstFilters,
																		  this.txtName,
																		  this.btnAdd,
																		  this.btnRemove,
																		  this.btnSave,
																		  this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CClientMonSoftwareFilter";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Exception List";
			this.Load += new System.EventHandler(this.CClientMonSoftwareFilter_Load);
			this.ResumeLayout(false);
		}

		private void CClientMonSoftwareFilter_Load(object sender, System.EventArgs e)
		{
			SendCommand("get_software_filter", "");
		}

		private void SendCommand(string function, string xmlRequest)
		{
			// A false return means nothing was sent; Save is left as it was.
			if(!QueryEngine.CallServiceFunction(this, Server, Port, Service, function, xmlRequest, null, true))
			{
				CMsgBox.Error(this, "Permission denied.");
				return;
			}
			// Load's fetch also disables Save, so the list cannot be saved before it has arrived.
			btnSave.Enabled = false;
		}

		private void UpdateCommandUI()
		{
			btnAdd.Enabled = "" != txtName.Text.Trim();
			btnRemove.Enabled = lstFilters.SelectedItems.Count > 0;
		}

		private void lstFilters_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateCommandUI();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			string name = txtName.Text.Trim();
			// A name already in the list is only selected.
			if(!lstFilters.Items.Contains(name))
			{
				lstFilters.Items.Add(name);
			}
			lstFilters.ClearSelected();
			// Selecting the name fires SelectedIndexChanged, which enables Remove.
			lstFilters.SelectedItem = name;
			// Clearing the text fires TextChanged, which disables Add again.
			txtName.Text = "";
			txtName.Focus();
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			while(lstFilters.SelectedItems.Count > 0)
			{
				// Removes the first selected item each time; the selection shrinks with each
				// removal, so the loop ends once none is left.
				lstFilters.Items.Remove(lstFilters.SelectedItems[0]);
			}
			UpdateCommandUI();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			string xmlRequest = "";
			foreach(string name in lstFilters.Items)
			{
				// Each name is XML-escaped so quotes or ampersands keep the request well formed;
				// an empty list still sends the empty software_filters element.
				xmlRequest += string.Format("<software name=\"{0}\"/>", System.Security.SecurityElement.Escape(name));
			}
			SendCommand("set_software_filter", "<software_filters>" + xmlRequest + "</software_filters>");
		}

		public void QueryError(object sender, CAmEventArgs ea)
		{
			btnSave.Enabled = true;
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
			try
			{
				// Invoke runs OnQueryResult on the form's thread and waits; exceptions thrown
				// inside it, such as from a malformed reply, land in the catch too.
				this.Invoke(this.ThreadGate_QueryResult, new object[2]{sender, ea});
			}
			catch
			{
				// closed meanwhile
			}
		}

		public void OnQueryResult(object sender, CAmEventArgs ea)
		{
			string function = (string)ea.Data["@function"];
			XmlDocument doc = new XmlDocument();
			// With no resolver, a DTD or entity reference in the reply is not fetched.
			doc.XmlResolver = null;
			doc.LoadXml((string)ea.Data["data"]);
			btnSave.Enabled = true;
			// A reply with no function element for this call counts as success.
			XmlNode node = doc.SelectSingleNode(string.Format("/details/function[@name='{0}']", function));
			// As in the other licence dialogs, only success='false' is a refusal.
			if(node != null && node.Attributes["success"] != null && "false" == node.Attributes["success"].InnerText.ToLower())
			{
				CMsgBox.Error(this, node.InnerText);
				return;
			}
			if("get_software_filter" == function)
			{
				lstFilters.Items.Clear();
				foreach(XmlNode soft in doc.SelectNodes("/details/software_filters/software"))
				{
					// Skips elements without a name, and repeats of a name already listed.
					if(soft.Attributes["name"] != null && !lstFilters.Items.Contains(soft.Attributes["name"].InnerText))
					{
						lstFilters.Items.Add(soft.Attributes["name"].InnerText);
					}
				}
				UpdateCommandUI();
			}
			else if("set_software_filter" == function)
			{
				// Setting DialogResult on a modal form closes it.
				this.DialogResult = DialogResult.Yes;
			}
		}
	}
}
