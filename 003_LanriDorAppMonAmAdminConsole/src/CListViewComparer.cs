using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Sorts list view rows by the text of one column; a row without that cell counts as "".
	/// </summary>
	public class CListViewTextComparer : IComparer
	{
		protected int Column;
		protected bool Ascending;

		public CListViewTextComparer(int column, bool ascending)
		{
			Column = column;
			Ascending = ascending;
		}

		protected string CellText(object row)
		{
			ListViewItem item = (ListViewItem)row;
			if(Column < item.SubItems.Count)
				return item.SubItems[Column].Text;
			return "";
		}

		public int Compare(object x, object y)
		{
			int result = CompareCells(CellText(x), CellText(y));
			return Ascending ? result : -result;
		}

		protected virtual int CompareCells(string a, string b)
		{
			return String.Compare(a, b, true, CultureInfo.CurrentCulture);
		}
	}

	/// <summary>
	/// Sorts list view rows by the number in one column; cells that are not numbers sort after the
	/// numbers, by their text.
	/// </summary>
	public class CListViewNumericComparer : CListViewTextComparer
	{
		public CListViewNumericComparer(int column, bool ascending) : base(column, ascending)
		{
		}

		protected override int CompareCells(string a, string b)
		{
			double da, db;
			bool na = Double.TryParse(a, NumberStyles.Float, CultureInfo.CurrentCulture, out da);
			bool nb = Double.TryParse(b, NumberStyles.Float, CultureInfo.CurrentCulture, out db);
			if(na && nb)
				return da.CompareTo(db);
			if(na != nb)
				return na ? -1 : 1;
			return base.CompareCells(a, b);
		}
	}
}
