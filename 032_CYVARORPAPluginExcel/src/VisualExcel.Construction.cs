using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Microsoft.Office.Interop.Excel;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        static VisualExcel()
        {
            lazy = new Lazy<VisualExcel>(() => new VisualExcel());
        }

        /// <summary>
        /// constructor
        /// </summary>
        public VisualExcel() 
        {
            wbDic = new Dictionary<string, Workbook>();
            workbookNameDic = new Dictionary<string, string>();
        }

        /// <summary>
        /// Moves a worksheet according to the mode, index, name, option and position.
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="sheet"></param>
        /// <param name="mode"></param>
        /// <param name="index"></param>
        /// <param name="name"></param>
        /// <param name="option"></param>
        /// <param name="position"></param>
        void IExcel.Move(string workbook, string sheet, string mode, int index, string name, string option, string position)
        {
            Worksheet ws = CheckWorksheetMembershipInWorkbook(workbook, sheet);

            if (mode.Equals("Position"))
            {
                if (position == "First")
                {
                    ws.Move(Before: WorksheetSelection(workbook, 1));
                }
                else if (position == "Last")
                {
                    // The sheet count is read from the registry, so the workbook key must already
                    // be registered.
                    ws.Move(After: WorksheetSelection(workbook, wbDic[workbook].Worksheets.Count));
                }
                else if (position == "Next")
                {
                    // "Next" moves the sheet one place right, behind its next sibling; the
                    // last sheet stays where it is.
                    if (ws.Next != null)
                    {
                        ws.Move(After: ws.Next);
                    }
                    
                }
                else if (position == "Previous")
                {
                    // "Previous" moves one place left, in front of the previous sheet; the first
                    // sheet stays where it is.
                    if (ws.Previous != null)
                    {
                        ws.Move(Before: ws.Previous);
                    }
                    
                }
            }

            else if (mode.Equals("Relative"))
            {
                Worksheet target = WorksheetSelection(workbook, index);
                // Moving right goes after the target and moving left goes before it, so the sheet
                // always ends up at the given index.
                if (ws.Index < index)
                {
                    ws.Move(After: target);
                }
                else
                {
                    // Without a named argument the interop Move puts the value into Before, so the
                    // sheet lands just left of the target; a target equal to the sheet itself is
                    // moved before itself.
                    ws.Move(target);
                }
            }

            else
            {
                Worksheet target = CheckWorksheetMembershipInWorkbook(workbook, name);
                // Any option other than "Before" places the sheet after the named one.
                if (option.Equals("Before"))
                {
                    ws.Move(Before: target);
                }
                else
                {
                    ws.Move(After: target);
                }
            }
        }
    }
}
