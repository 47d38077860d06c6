// Stand-in for Excel's Range and the Font, Borders and Hyperlinks it hands out: writes values and
// hyperlinks into the cells of a Worksheet (Workbook.cs), merges, copies and inserts cells. Alignment,
// font, borders and column widths are taken and not kept.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
	public class Range
	{
		internal Worksheet Sheet;
		internal int R1, C1, R2, C2;
		public object HorizontalAlignment, VerticalAlignment;

		internal Range(Worksheet Sheet, int Row1, int Col1, int Row2, int Col2)
		{
			this.Sheet = Sheet;
			R1 = Math.Min(Row1, Row2); R2 = Math.Max(Row1, Row2);
			C1 = Math.Min(Col1, Col2); C2 = Math.Max(Col1, Col2);
		}

		/// <summary>
		/// "AB12" gives {12, 28}.
		/// </summary>
		internal static int[] Parse(string Address)
		{
			int Col = 0, i = 0;
			Address = Address.Replace("$", "").ToUpper();
			for(; i < Address.Length && char.IsLetter(Address[i]); i++)
			{
				Col = Col * 26 + Address[i] - 'A' + 1;
			}
			return new int[] { int.Parse(Address.Substring(i)), Col };
		}

		internal bool Holds(int Row, int Col)
		{
			return Row >= R1 && Row <= R2 && Col >= C1 && Col <= C2;
		}

		public Range EntireRow
		{
			get { return new Range(Sheet, R1, 1, R2, 256); }
		}

		public Range EntireColumn
		{
			get { return new Range(Sheet, 1, C1, 65536, C2); }
		}

		public Font Font
		{
			get { return new Font(); }
		}

		public Borders Borders
		{
			get { return new Borders(); }
		}

		public Hyperlinks Hyperlinks
		{
			get { return new Hyperlinks(); }
		}

		/// <summary>
		/// A single value fills every cell; a two-dimensional array fills the cells from the top left,
		/// and cells past the array's bounds get "#N/A".
		/// </summary>
		public object Value2
		{
			set
			{
				Array Values = value as Array;
				for(int Row = R1; Row <= R2; Row++)
				{
					for(int Col = C1; Col <= C2; Col++)
					{
						object Value = value;
						if(Values != null)
						{
							Value = Row - R1 < Values.GetLength(0) && Col - C1 < Values.GetLength(1) ? Values.GetValue(Row - R1, Col - C1) : "#N/A";
						}
						Sheet.At(Row, Col).Value = Value;
					}
				}
			}
		}

		/// <summary>
		/// Merges the cells into one area; areas it overlaps are unmerged first.
		/// </summary>
		public object Merge(object Across)
		{
			Sheet.Merges.RemoveAll(delegate(Range M) { return M.R1 <= R2 && M.R2 >= R1 && M.C1 <= C2 && M.C2 >= C1; });
			if(R2 > R1 || C2 > C1)
			{
				Sheet.Merges.Add(new Range(Sheet, R1, C1, R2, C2));
				Sheet.At(R1, C1);
			}
			return null;
		}

		/// <summary>
		/// Copies the cells and merged areas of this range to the same place relative to the top
		/// left cell of Destination, which may be on another sheet.
		/// </summary>
		public object Copy(object Destination)
		{
			Range Dest = (Range)Destination;
			int Rows = Dest.R1 - R1, Cols = Dest.C1 - C1;
			foreach(Cell From in new List<Cell>(Sheet.Cells.Values))
			{
				if(!Holds(From.Row, From.Col)) continue;
				Cell To = Dest.Sheet.At(From.Row + Rows, From.Col + Cols);
				To.Value = From.Value;
				To.Style = From.Style;
				To.HRef = From.HRef;
			}
			foreach(Range M in Sheet.Merges.ToArray())
			{
				if(Holds(M.R1, M.C1) && Holds(M.R2, M.C2))
				{
					new Range(Dest.Sheet, M.R1 + Rows, M.C1 + Cols, M.R2 + Rows, M.C2 + Cols).Merge(null);
				}
			}
			return true;
		}

		/// <summary>
		/// Inserts blank cells here: the cells of these columns from the first row down (xlShiftDown),
		/// or of these rows from the first column on (xlShiftToRight), move by the range's size, merged
		/// areas lying in those columns or rows with them.
		/// </summary>
		public object Insert(object Shift, object CopyOrigin)
		{
			bool Down = XlInsertShiftDirection.xlShiftDown.Equals(Shift);
			foreach(Cell C in Sheet.Cells.Values)
			{
				if(Moves(C.Row, C.Col, C.Row, C.Col, Down))
				{
					if(Down) C.Row += R2 - R1 + 1; else C.Col += C2 - C1 + 1;
				}
			}
			Sheet.Rekey();
			foreach(Range M in Sheet.Merges)
			{
				if(Moves(M.R1, M.C1, M.R2, M.C2, Down))
				{
					if(Down) { M.R1 += R2 - R1 + 1; M.R2 += R2 - R1 + 1; } else { M.C1 += C2 - C1 + 1; M.C2 += C2 - C1 + 1; }
				}
			}
			return true;
		}

		private bool Moves(int Row1, int Col1, int Row2, int Col2, bool Down)
		{
			return Down ? Row1 >= R1 && Col1 >= C1 && Col2 <= C2 : Col1 >= C1 && Row1 >= R1 && Row2 <= R2;
		}

		public object AutoFit()
		{
			return null;
		}
	}

	public class Font
	{
		public object FontStyle;
	}

	public class Borders
	{
		public object LineStyle;
	}

	public class Hyperlinks
	{
		/// <summary>
		/// Links the top left cell of Anchor to Address, or to "#SubAddress" within the workbook,
		/// and shows TextToDisplay in it.
		/// </summary>
		public object Add(object Anchor, string Address, object SubAddress, object ScreenTip, object TextToDisplay)
		{
			Cell C = ((Range)Anchor).Sheet.At(((Range)Anchor).R1, ((Range)Anchor).C1);
			C.HRef = SubAddress is string ? Address + "#" + SubAddress : Address;
			if(TextToDisplay is string) C.Value = TextToDisplay;
			return C;
		}
	}
}
