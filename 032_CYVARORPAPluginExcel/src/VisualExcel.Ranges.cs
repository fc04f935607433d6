/*
 * Writes, selects, clears, deletes and colours blocks of cells on a named workbook and sheet
 * through Excel interop. Except for writing, each operation gets its target Range from
 * SelectVisualRange, using start and last row and column, a type code and a range text, and then
 * acts on that Range. Each V2 variant takes one range string, splits it with GetRangeValue into a
 * tuple, and passes the parts to the matching operation on VisualExcel.Instance, so the tuple
 * order must match each signature.
 */
using CYVARO.RPA.WinAutomation.CommonUtility.Extension;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CYVARO.RPA.Plugin.Excel
{
	public partial class VisualExcel : IExcel
	{
		// Instance: the lazy one in VisualExcel.CountsSearchAndEvents.cs (which also has Context) is the one built.

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.WriteRange(string workbook, string sheet, int row, string column, string contents)
		{
			// Semicolons separate the rows and commas the cells of a row; a short row is padded
			// with empty cells.
			object[,] targetArray = ExcelExtension.Grid(contents, ";", ",");
			Microsoft.Office.Interop.Excel.Worksheet workSheet = this.CheckWorksheetMembershipInWorkbook(workbook, sheet);
			int colIndex = column.GetColIndex();
			// The block starts at the given row and column and spans the grid's size; for example,
			// a zero-based grid of 2 rows by 3 columns written at row 5 covers rows 5 to 6 and
			// columns colIndex to colIndex + 2, and the whole array is assigned in one Value call.
			workSheet.Range[workSheet.Cells[row, colIndex], workSheet.Cells[row + targetArray.GetLength(0) - 1, colIndex + targetArray.GetUpperBound(1)]].Value = targetArray;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.SelectRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range)
		{
			this.SelectVisualRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range).Select();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.SelectRangeV2(string workbook, string sheet, string range)
		{
			// Item1 is the type code, Item2 to Item5 are start row, start column, last row and
			// last column, and Item6 is the range text.
			Tuple<int, int, string, int, string, string> rangeValue = range.GetRangeValue();
			VisualExcel.Instance.SelectRange(workbook, sheet, rangeValue.Item2, rangeValue.Item3, rangeValue.Item4, rangeValue.Item5, rangeValue.Item1, rangeValue.Item6);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.ClearRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range)
		{
			Microsoft.Office.Interop.Excel.Range range2 = this.SelectVisualRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
			// Contents are always cleared; formats are also cleared only when mode is exactly "Con
			// tất cả", compared case-sensitively.
			range2.ClearContents();
			if (mode.Equals("Con tất cả"))
			{
				range2.ClearFormats();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.ClearRangeV2(string workbook, string sheet, string range, string mode)
		{
			Tuple<int, int, string, int, string, string> rangeValue = range.GetRangeValue();
			VisualExcel.Instance.ClearRange(workbook, sheet, rangeValue.Item2, rangeValue.Item3, rangeValue.Item4, rangeValue.Item5, mode, rangeValue.Item1, rangeValue.Item6);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.DeleteRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range)
		{
			Microsoft.Office.Interop.Excel.Range range2 = this.SelectVisualRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
			// Four modes are recognised: "Theo cột" shifts cells left, "Theo hàng" shifts them up,
			// "Hàng" removes whole rows and "Cột" removes whole columns; any other mode deletes
			// nothing.
			if (!(mode == "Theo cột"))
			{
				if (!(mode == "Theo hàng"))
				{
					if (!(mode == "Hàng"))
					{
						if (!(mode == "Cột"))
						{
							return;
						}
					}
					else
					{
						range2.EntireRow.Delete(Type.Missing);
						return;
					}
				}
				else
				{
					range2.Delete(XlDeleteShiftDirection.xlShiftUp);
					return;
				}
			}
			else
			{
				range2.Delete(XlDeleteShiftDirection.xlShiftToLeft);
				return;
			}
			// Reached only for mode "Cột", which falls through the nested checks to here.
			range2.EntireColumn.Delete(Type.Missing);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.DeleteRangeV2(string workbook, string sheet, string range, string mode)
		{
			Tuple<int, int, string, int, string, string> rangeValue = range.GetRangeValue();
			VisualExcel.Instance.DeleteRange(workbook, sheet, rangeValue.Item2, rangeValue.Item3, rangeValue.Item4, rangeValue.Item5, mode, rangeValue.Item1, rangeValue.Item6);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.SetRangeBackground(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range)
		{
			// The colour text is converted by GetRgbColor and applied to the cell interior only,
			// so the font is unchanged.
			this.SelectVisualRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range).Interior.Color = color.GetRgbColor();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.SetRangeBackgroundV2(string workbook, string sheet, string range, string color)
		{
			Tuple<int, int, string, int, string, string> rangeValue = range.GetRangeValue();
			// SetRangeBackground takes column before row, so Item3 and Item2 are passed in swapped
			// order compared with the other V2 calls.
			VisualExcel.Instance.SetRangeBackground(workbook, sheet, rangeValue.Item3, rangeValue.Item2, rangeValue.Item5, rangeValue.Item4, color, rangeValue.Item1, rangeValue.Item6);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.SetRangeFont(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range)
		{
			this.SelectVisualRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range).Font.Color = color.GetRgbColor();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IExcel.SetRangeFontV2(string workbook, string sheet, string range, string color)
		{
			Tuple<int, int, string, int, string, string> rangeValue = range.GetRangeValue();
			// Same column-before-row order as SetRangeBackgroundV2.
			VisualExcel.Instance.SetRangeFont(workbook, sheet, rangeValue.Item3, rangeValue.Item2, rangeValue.Item5, rangeValue.Item4, color, rangeValue.Item1, rangeValue.Item6);
		}
	}
}
