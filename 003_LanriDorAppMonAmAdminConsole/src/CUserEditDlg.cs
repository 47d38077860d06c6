/*
 * Adds two masked password boxes to the shared check-list edit dialog and moves the inherited list
 * down to make room. Load copies Password into both boxes; AcceptInput, the override of the base
 * dialog's check, rejects a mismatch and otherwise writes the typed text back to Password for the
 * caller to read.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using LanriDor.AppMon.AmAdminConsole;

namespace LanriDor.AppMon.AmAdmin
{
	/// <summary>
	/// Creates or edits a user: name, password (typed twice) and groups. In edit mode the caller
	/// sets Password to "__dummy__"; left as it is, the password is unchanged.
	/// </summary>
	public class CUserEditDlg : CEditCheckListDlg
	{
		/// <summary>
		/// Read by the caller after OK; a null value shows as empty boxes on Load.
		/// </summary>
		public string Password = "";

		private System.Windows.Forms.Label labPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label labConfirm;
		private System.Windows.Forms.TextBox txtConfirm;

		public CUserEditDlg()
		{
			this.labPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.labConfirm = new System.Windows.Forms.Label();
			this.txtConfirm = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 56 pixels is the room for two rows 28 apart, the password row at y 36 and the
			// confirm row at y 64.
			MoveListDown(56);
			this.labName.Text = "User name:";
			this.ListCaption = "Groups:";
			this.TitleCreate = "New User";
			this.TitleEdit = "Edit User";
			//
			// labPassword
			//
			this.labPassword.Location = new System.Drawing.Point(8, 39);
			this.labPassword.Size = new System.Drawing.Size(80, 16);
			this.labPassword.Text = "Password:";
			//
			// txtPassword
			//
			this.txtPassword.Location = new System.Drawing.Point(96, 36);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(184, 20);
			this.txtPassword.TabIndex = 1;
			//
			// labConfirm
			//
			this.labConfirm.Location = new System.Drawing.Point(8, 67);
			this.labConfirm.Size = new System.Drawing.Size(80, 16);
			this.labConfirm.Text = "Confirm:";
			//
			// txtConfirm
			//
			this.txtConfirm.Location = new System.Drawing.Point(96, 64);
			this.txtConfirm.PasswordChar = '*';
			this.txtConfirm.Size = new System.Drawing.Size(184, 20);
			this.txtConfirm.TabIndex = 2;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labPassword,
																		  this.txtPassword,
																		  this.labConfirm,
																		  this.txtConfirm});
			this.Name = "CUserEditDlg";
			this.Load += new System.EventHandler(this.CUserEditDlg_Load);
			this.ResumeLayout(false);
		}

		public ArrayList GroupsAvailable
		{
			get { return ListAvailable; }
			set { ListAvailable = value; }
		}

		public string[] Groups
		{
			get { return ListChecked; }
			set { ListChecked = value; }
		}

		public string UserName
		{
			get { return ItemName; }
			set { ItemName = value; }
		}

		private void CUserEditDlg_Load(object sender, System.EventArgs e)
		{
			// Both boxes get the same text, so an untouched edit passes the match check and hands
			// back Password unchanged, e.g. the "__dummy__" marker.
			txtPassword.Text = txtConfirm.Text = (Password == null) ? "" : Password;
		}

		protected override bool AcceptInput()
		{
			// On a mismatch, focus moves to the confirm box and returning false leaves Password as
			// it was.
			if(txtPassword.Text != txtConfirm.Text)
			{
				CMsgBox.Error(this, "The passwords do not match.");
				txtConfirm.Focus();
				return false;
			}
			Password = txtPassword.Text;
			return true;
		}
	}
}
