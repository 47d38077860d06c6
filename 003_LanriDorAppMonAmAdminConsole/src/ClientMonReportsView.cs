using System;
using System.Collections;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// The Reports view (service ClientMonSvr). For now only the members the other files use.
	/// </summary>
	public class ClientMonReportsView : CAmConsoleView
	{
		internal ListView lvComputer = new ListView();
		internal TreeView tvCriteria = new TreeView();
		internal ComboBox cboSummary = new ComboBox();
		internal ComboBox cboOrder = new ComboBox();
		internal ComboBox cboFilter = new ComboBox();
		internal Hashtable columnList = new Hashtable();

		public ClientMonReportsView()
		{
			tvCriteria.CheckBoxes = true;
		}

		/// <summary>
		/// Display text of a filter operation code.
		/// </summary>
		public static string GetXmlToOperator(string op)
		{
			switch(op)
			{
				case "EQ":	return "=";
				case "NEQ":	return "<>";
				case "M":	return ">";
				case "MEQ":	return ">=";
				case "L":	return "<";
				case "LEQ":	return "<=";
			}
			return op;
		}
	}
}
