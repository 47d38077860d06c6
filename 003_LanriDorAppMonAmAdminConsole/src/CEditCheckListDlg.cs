/*
 * Base dialog for a name plus a checked subset of ListAvailable. Derived dialogs set ItemName,
 * ListAvailable, ListChecked, the titles and CreateMode before showing it. They may add rows with
 * MoveListDown and check them in AcceptInput, then read ItemName and ListChecked back after OK.
 * Load fills the check list and starts a 250 ms timer; when ListAvailable no longer matches the
 * shown items, the timer refills them and keeps the current checks. OK validates, stores the
 * results and stops the timer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Edits a name and a set of checked names chosen from a list (the user and group dialogs).
	/// The list object is the caller's and may be refilled by a reply while the dialog is open, so
	/// the check list follows it. The name is read-only in edit mode.
	/// </summary>
	public class CEditCheckListDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// True gives an editable name and TitleCreate; false gives a read-only name and TitleEdit;
		/// read only at Load.
		/// </summary>
		public bool CreateMode = true;

		protected ArrayList ListAvailable = new ArrayList();
		/// <summary>
		/// A null value is read as nothing checked by FillList; OK replaces it with the checked
		/// names.
		/// </summary>
		protected string[] ListChecked = new string[0];
		protected string ItemName = "";
		protected string TitleCreate = "New";
		protected string TitleEdit = "Edit";

		protected System.Windows.Forms.Label labName;
		protected System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label labList;
		private System.Windows.Forms.CheckedListBox clbList;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Timer timerSync;
		private System.ComponentModel.IContainer components;

		public CEditCheckListDlg()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.labList = new System.Windows.Forms.Label();
			this.clbList = new System.Windows.Forms.CheckedListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.timerSync = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			//
			// labName
			//
			this.labName.Location = new System.Drawing.Point(8, 11);
			this.labName.Name = "labName";
			this.labName.Size = new System.Drawing.Size(80, 16);
			this.labName.Text = "Name:";
			//
			// txtName
			//
			this.txtName.Location = new System.Drawing.Point(96, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(184, 20);
			this.txtName.TabIndex = 0;
			//
			// labList
			//
			this.labList.Location = new System.Drawing.Point(8, 40);
			this.labList.Name = "labList";
			this.labList.Size = new System.Drawing.Size(80, 16);
			this.labList.Text = "List:";
			//
			// clbList
			//
			this.clbList.CheckOnClick = true;
			this.clbList.Location = new System.Drawing.Point(96, 40);
			this.clbList.Name = "clbList";
			this.clbList.Size = new System.Drawing.Size(184, 124);
			this.clbList.TabIndex = 10;
			//
			// btnOK
			//
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOK.Location = new System.Drawing.Point(144, 176);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 22);
			this.btnOK.TabIndex = 11;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			//
			// btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(216, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(64, 22);
			this.btnCancel.TabIndex = 12;
			this.btnCancel.Text = "Cancel";
			//
			// timerSync
			//
			this.timerSync.Interval = 250;
			this.timerSync.Tick += new System.EventHandler(this.timerSync_Tick);
			//
			// CEditCheckListDlg
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(288, 206);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labName,
																		  this.txtName,
																		  this.labList,
																		  this.clbList,
																		  this.btnOK,
																		  this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CEditCheckListDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.CEditCheckListDlg_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Makes room for a derived dialog's own rows between the name and the list.
		/// </summary>
		protected void MoveListDown(int dy)
		{
			foreach(Control c in new Control[]{ labList, clbList, btnOK, btnCancel })
				c.Top += dy;
			// Grows the form by dy so the moved controls stay inside it.
			ClientSize = new Size(ClientSize.Width, ClientSize.Height + dy);
		}

		protected string ListCaption
		{
			set { labList.Text = value; }
		}

		/// <summary>
		/// Checks what the derived dialog adds, and takes its values; false keeps the dialog open.
		/// </summary>
		protected virtual bool AcceptInput()
		{
			return true;
		}

		private void CEditCheckListDlg_Load(object sender, System.EventArgs e)
		{
			Text = CreateMode ? TitleCreate : TitleEdit;
			txtName.Text = ItemName;
			txtName.ReadOnly = !CreateMode;
			FillList();
			timerSync.Start();
		}

		private void timerSync_Tick(object sender, System.EventArgs e)
		{
			if(ListAvailable == null)
				return;
			// Needs the same count and the same names in the same order, so a reorder alone also
			// triggers a refill.
			bool same = ListAvailable.Count == clbList.Items.Count;
			for(int i = 0; same && i < ListAvailable.Count; i++)
				same = (string)ListAvailable[i] == (string)clbList.Items[i];
			if(!same)
			{
				// Keep what is checked now across the refill.
				if(clbList.Items.Count > 0)
					ListChecked = CheckedNames();
				// A checked name missing from the new list drops out later: with {a,b} checked and
				// a new list {a,c}, ListChecked stays {a,b} now, but OK stores only {a}.
				FillList();
			}
		}

		private void FillList()
		{
			clbList.Items.Clear();
			if(ListAvailable == null)
				return;
			ArrayList check = new ArrayList(ListChecked == null ? new string[0] : ListChecked);
			foreach(string name in ListAvailable)
				clbList.Items.Add(name, check.Contains(name));
		}

		private string[] CheckedNames()
		{
			// CheckedItems follows the list order, so the names come out in ListAvailable order.
			string[] names = new string[clbList.CheckedItems.Count];
			for(int i = 0; i < names.Length; i++)
				names[i] = (string)clbList.CheckedItems[i];
			return names;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if("" == txtName.Text.Trim())
			{
				// The prompt is built from the label, so a derived label "Group Name:" gives
				// "Please input group name.".
				CMsgBox.Error(this, "Please input " + labName.Text.TrimEnd(':').ToLower() + ".");
				txtName.Focus();
				return;
			}
			// A false result returns before any field changes, so the dialog stays open as it was.
			if(!AcceptInput())
				return;

			ItemName = txtName.Text.Trim();
			// Before the list has arrived nothing can be unchecked, so the names given stay.
			if(clbList.Items.Count > 0 || ListChecked == null)
				ListChecked = CheckedNames();
			else
				ListChecked = Array.FindAll(ListChecked, delegate(string s) { return s.Trim() != ""; });
			// Stopped before closing, so no later tick refills the list or rewrites ListChecked.
			timerSync.Stop();
			DialogResult = DialogResult.OK;
		}
	}
}
