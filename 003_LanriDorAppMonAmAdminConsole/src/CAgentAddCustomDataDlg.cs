using System;
using System.Collections;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Asks the caption, type and choice values of a new custom data field. For now only the
	/// members the other files use.
	/// </summary>
	public class CAgentAddCustomDataDlg : System.Windows.Forms.Form
	{
		public string CustomCaption = "";
		public long CustomType = 0;
		public Hashtable GroupValues;

		public CAgentAddCustomDataDlg()
		{
		}
	}
}
