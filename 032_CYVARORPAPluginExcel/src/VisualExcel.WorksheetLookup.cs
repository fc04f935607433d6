/*
 * Finds worksheets and cell ranges in a workbook held in wbDic under the caller's id. Sheets are
 * matched by name or by their 1-based position in Worksheets. A range can be given either as
 * corner cells or as an address string. Lookup failures come back as
 * PluginInvalidOperationException. SelectVisualRange resolves its sheet through the name check
 * first.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        #region Member Selection

        private Worksheet CheckWorksheetMembershipInWorkbook(string id, string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                throw new PluginInvalidOperationException("Sheet is empty or null");
            }

            // Worksheets is 1-based, so the loop runs from 1 to Count inclusive. The name match
            // ignores case, and the first match wins.
            for (int i = 1; i <= wbDic[id].Worksheets.Count; i++)
            {
                if (wbDic[id].Worksheets[i].Name.ToLower() == s.ToLower())
                {
                    return wbDic[id].Worksheets[i] as Worksheet;
                }
            }

            throw new PluginInvalidOperationException("sheet " + s + " doesn't exist in workbook ");
        }

        private Range SelectVisualRange(string id, string s, int sx, string sr, int ex, string er, int selectionmode, string canchor)
        {
            var xws = CheckWorksheetMembershipInWorkbook(id, s);
            try
            {
                // Mode 0 builds the range from corner cells (row, column letter): sx=2, sr="B",
                // ex=5, er="D" gives B2:D5. Any other mode reads canchor as an address.
                if (selectionmode == 0)
                {
                    return xws.Range[xws.Cells[sx, sr], xws.Cells[ex, er]] as Range;
                }
                else
                {
                    return xws.Range[canchor];
                }
            }
            catch (Exception)
            {
                throw new PluginInvalidOperationException("Invalid Cell Range");
            }
        }

        private Worksheet WorksheetSelection(string id, int s)
        {
            try
            {
                // s is a 1-based position; an index out of range is rethrown with the plugin's
                // message.
                return wbDic[id].Worksheets[s] as Worksheet;
            }
            catch (Exception)
            {
                throw new PluginInvalidOperationException("Worksheet " + s + " doesn't exist");
            }
        }

        private int GetSheetIndex(string id, string s)
        {
            for (int i = 1; i <= wbDic[id].Worksheets.Count; i++)
            {
                // Unlike the other lookups, this comparison is case-sensitive.
                if (wbDic[id].Worksheets[i].Name == s)
                {
                    return i;
                }
            }

            throw new PluginInvalidOperationException("sheet " + s + " doesn't exist in workbook ");
        }

        private bool IsWorksheetExists(string id, string s)
        {
            // OfType keeps only Worksheet items. A missing sheet gives false instead of throwing.
            return wbDic[id].Worksheets.OfType<Worksheet>().Any(x => x.Name.ToLower() == s.ToLower());
        }
        #endregion
    }
}
