using System;
using System.Collections;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Creates or edits a user group: its name and the modules (server services) it may use.
	/// </summary>
	public class CGroupEditDlg : CEditCheckListDlg
	{
		public CGroupEditDlg()
		{
			this.labName.Text = "Group name:";
			this.ListCaption = "Modules:";
			this.TitleCreate = "New Group";
			this.TitleEdit = "Edit Group";
			this.Name = "CGroupEditDlg";
		}

		public ArrayList ModulesAvailable
		{
			get { return ListAvailable; }
			set { ListAvailable = value; }
		}

		public string[] Modules
		{
			get { return ListChecked; }
			set { ListChecked = value; }
		}

		public string GroupName
		{
			get { return ItemName; }
			set { ItemName = value; }
		}
	}
}
