using System;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The console's message boxes, each with its own caption and icon.
	/// </summary>
	public class CMsgBox
	{
		private CMsgBox()
		{
		}

		public static void Error(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void Inform(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void Warning(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Asks Yes or No; defaultYes makes Yes the default button, otherwise No is.
		/// </summary>
		public static DialogResult Question(IWin32Window owner, string text, bool defaultYes)
		{
			return MessageBox.Show(owner, text, "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
				defaultYes ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2);
		}
	}
}
