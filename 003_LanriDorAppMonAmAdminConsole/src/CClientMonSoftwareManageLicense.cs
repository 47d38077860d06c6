/*
 * Collects one software licence record and submits it. Load fills the fields from ESoftwareInfo
 * when it is set. OK checks the name and count, builds a single software_info element and sends
 * set_software_license through QueryEngine with this form as listener. QueryResult marshals the
 * reply to OnQueryResult on the form's thread, where a refusal re-enables OK and any other reply
 * closes the dialog with Yes. OK stays disabled while the request is out, and QueryEngine, Server,
 * Port and Service must be set before it is pressed.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Adds a software licence, or edits ESoftwareInfo when it is set: name, version and licence
	/// count, sent with set_software_license (softid -1 = new). Closes with Yes once the server
	/// has accepted it, so the caller reloads; a refusal is shown and the dialog stays open.
	/// </summary>
	public class CClientMonSoftwareManageLicense : System.Windows.Forms.Form, IAmQueryListener
	{
		protected AmAdminEventHandler ThreadGate_QueryResult;
		public IAmQueryEngine QueryEngine;
		public string Server;
		public int Port;
		public string Service;
		/// <summary>
		/// Null means a new licence; when set, its SoftwareID is sent in place of -1.
		/// </summary>
		public Software_Information ESoftwareInfo;

		private System.Windows.Forms.Label labName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label labVersion;
		private System.Windows.Forms.TextBox txtVersion;
		private System.Windows.Forms.Label labLicense;
		private System.Windows.Forms.TextBox txtLicense;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public CClientMonSoftwareManageLicense()
		{
			InitializeComponent();
			this.ThreadGate_QueryResult = new AmAdminEventHandler(this.OnQueryResult);
		}

		private void InitializeComponent()
		{
			this.labName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.labVersion = new System.Windows.Forms.Label();
			this.txtVersion = new System.Windows.Forms.TextBox();
			this.labLicense = new System.Windows.Forms.Label();
			this.txtLicense = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// labName
			//
			this.labName.Location = new System.Drawing.Point(8, 11);
			this.labName.Name = "labName";
			this.labName.Size = new System.Drawing.Size(80, 16);
			this.labName.Text = "Software:";
			//
			// txtName
			//
			this.txtName.Location = new System.Drawing.Point(96, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(224, 20);
			this.txtName.TabIndex = 0;
			//
			// labVersion
			//
			this.labVersion.Location = new System.Drawing.Point(8, 39);
			this.labVersion.Name = "labVersion";
			this.labVersion.Size = new System.Drawing.Size(80, 16);
			this.labVersion.Text = "Version:";
			//
			// txtVersion
			//
			this.txtVersion.Location = new System.Drawing.Point(96, 36);
			this.txtVersion.Name = "txtVersion";
			this.txtVersion.Size = new System.Drawing.Size(224, 20);
			this.txtVersion.TabIndex = 1;
			//
			// labLicense
			//
			this.labLicense.Location = new System.Drawing.Point(8, 67);
			this.labLicense.Name = "labLicense";
			this.labLicense.Size = new System.Drawing.Size(80, 16);
			this.labLicense.Text = "License Max:";
			//
			// txtLicense
			//
			this.txtLicense.Location = new System.Drawing.Point(96, 64);
			this.txtLicense.Name = "txtLicense";
			this.txtLicense.Size = new System.Drawing.Size(80, 20);
			this.txtLicense.TabIndex = 2;
			this.txtLicense.Text = "0";
			//
			// btnOK
			//
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOK.Location = new System.Drawing.Point(184, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 22);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			//
			// btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(256, 96);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(64, 22);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			//
			// CClientMonSoftwareManageLicense
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(328, 126);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labName,
																		  this.txtName,
																		  this.labVersion,
																		  this.txtVersion,
																		  this.labLicense,
																		  this.txtLicense,
																		  this.btnOK,
																		  this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CClientMonSoftwareManageLicense";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.CClientMonSoftwareManageLicense_Load);
			this.ResumeLayout(false);
		}

		private void CClientMonSoftwareManageLicense_Load(object sender, System.EventArgs e)
		{
			this.Text = (ESoftwareInfo == null) ? "Add Software License" : "Edit Software License";
			if(ESoftwareInfo != null)
			{
				txtName.Text = ESoftwareInfo.Name;
				txtVersion.Text = ESoftwareInfo.Version;
				txtLicense.Text = ESoftwareInfo.License.ToString();
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The name must not be blank; the version may be empty.
			if("" == txtName.Text.Trim())
			{
				CMsgBox.Error(this, "Please input software name.");
				txtName.Focus();
				return;
			}
			int license;
			// TryParse rejects text and values beyond int range, and negatives are refused; for
			// example " 12 " passes as 12, while "-3" and "1e3" fail.
			if(!int.TryParse(txtLicense.Text.Trim(), out license) || license < 0)
			{
				CMsgBox.Error(this, "Please input the license count as a number of 0 or more.");
				txtLicense.Focus();
				return;
			}
			// Name and version are trimmed and XML-escaped; the count is the parsed int and needs
			// no escaping.
			string xmlRequest = string.Format(
				"<software_informations><software_info softid=\"{0}\" name=\"{1}\" version=\"{2}\" license=\"{3}\"/></software_informations>",
				(ESoftwareInfo == null) ? -1 : ESoftwareInfo.SoftwareID,
				System.Security.SecurityElement.Escape(txtName.Text.Trim()),
				System.Security.SecurityElement.Escape(txtVersion.Text.Trim()),
				license);
			// A false return means nothing was sent, and OK stays enabled for another try.
			if(!QueryEngine.CallServiceFunction(this, Server, Port, Service, "set_software_license", xmlRequest, null, true))
			{
				CMsgBox.Error(this, "Permission denied.");
				return;
			}
			// QueryError or a refusal enables it again; a success closes the form instead.
			btnOK.Enabled = false;
		}

		public void QueryError(object sender, CAmEventArgs ea)
		{
			btnOK.Enabled = true;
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
				// Exceptions thrown inside OnQueryResult, such as from a malformed reply, end in
				// this catch too.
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
			doc.XmlResolver = null;
			doc.LoadXml((string)ea.Data["data"]);
			// A reply with no matching function element, or without success='false', is taken as
			// accepted.
			XmlNode node = doc.SelectSingleNode(string.Format("/details/function[@name='{0}']", function));
			// As in the other licence dialogs, only success='false' is a refusal.
			if(node != null && node.Attributes["success"] != null && "false" == node.Attributes["success"].InnerText.ToLower())
			{
				btnOK.Enabled = true;
				CMsgBox.Error(this, node.InnerText);
				return;
			}
			// Closes the modal dialog.
			this.DialogResult = DialogResult.Yes;
		}
	}
}
