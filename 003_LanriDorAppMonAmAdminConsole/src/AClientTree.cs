using System;

namespace LanriDor.AppMon.AmAdminConsole
{
	internal abstract partial class AClientTree
	{
		/// <summary>
		/// Draws the client tree from a get_client_list reply. For now empty.
		/// </summary>
		public void DrawTree(string xmlData)
		{
		}
	}
}
