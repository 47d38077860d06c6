using System;
using System.Collections;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The Client Monitor's filter dialog (config\_default_.filter). For now only the members the
	/// other files use.
	/// </summary>
	public class CFilterClientInfoV2 : System.Windows.Forms.Form
	{
		public CFilterClientInfoV2(ImageList images, TreeNode infoTreeMaster)
		{
		}

		/// <summary>
		/// Column caption -> bool (shown), from the filter file's text.
		/// </summary>
		public static Hashtable LoadColumnFilter(string fileText)
		{
			return new Hashtable();
		}

		/// <summary>
		/// Client display options ("terminated" -> bool), from the filter file's text.
		/// </summary>
		public static Hashtable LoadClientDisplayFilter(string fileText)
		{
			return new Hashtable();
		}
	}
}
