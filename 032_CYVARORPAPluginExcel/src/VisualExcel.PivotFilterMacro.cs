/*
 * Runs pivot table, row filter, VBA macro and auto-fill actions against workbooks looked up by
 * name in wbDic, taking most settings as JSON strings that are deserialized into typed parameters
 * or read as JObjects. InsertPivotTable finds or adds the target sheet, builds a pivot cache and
 * table, then adds and configures fields from a list of field attributes. Filter reads one column,
 * tests every value with ConditionJudgment and returns the matching sheet row numbers with their
 * full row values. RunMacro imports or writes a .bas module into the workbook's VBA project and
 * calls it through Application.Run. AutoFill works out a destination range, checks that it extends
 * the source along one axis, then fills it as a series.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using static CYVARO.RPA.Plugin.Excel.ExcelHelper;
using File = System.IO.File;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.InsertPivotTable(string workbook, string rule)
        {
            var wkb = wbDic[workbook];
            Worksheet wks = null;
            InPivotParameter parameters = JsonConvert.DeserializeObject<InPivotParameter>(rule);
            // A sheet that does not exist yet is added to the workbook and renamed to the
            // requested name; otherwise the existing sheet is used.
            if (!IsWorksheetExists(workbook, parameters.WorkSheet))
            {
                wks = wkb.Worksheets.Add();
                wks.Name = parameters.WorkSheet;
            }
            else
            {
                wks = CheckWorksheetMembershipInWorkbook(workbook, parameters.WorkSheet);
            }
            // The cache is built from SourceType and SourceData, and the table is placed at
            // TableDestination on that sheet under Name; the same Version value is passed to both
            // calls.
            PivotTable pivotTable = wkb.PivotCaches().Create((XlPivotTableSourceType)parameters.SourceType, parameters.SourceData, parameters.Version).CreatePivotTable(wks.Range[parameters.TableDestination, Missing.Value], parameters.Name, Missing.Value, parameters.Version);

            pivotTable.ColumnGrand = parameters.ColumnGrand;
            pivotTable.RowGrand = parameters.RowGrand;
            pivotTable.SubtotalHiddenPageItems = parameters.SubtotalHiddenPageItem;
            pivotTable.InGridDropZones = parameters.InGridDropZones;
            // The integer values in the JSON are cast straight to Excel enums, so they must match
            // the numeric values of XlLayoutRowType and the other Excel enums used here.
            pivotTable.LayoutRowDefault = (XlLayoutRowType)parameters.DefaultLayoutRow;
            pivotTable.DisplayFieldCaptions = parameters.DisplayFieldCaptions;
            pivotTable.SortUsingCustomLists = parameters.SortUsingCustomLists;
            pivotTable.FieldListSortAscending = parameters.FieldListSortAscending;
            pivotTable.ShowValuesRow = parameters.ShowValuesRow;
            foreach (var att in parameters.PivotTableFieldAtts)
            {
                PivotField pivotField = null;
                // The case chosen depends on PtOrientation, which is later cast to
                // XlPivotFieldOrientation as well, so its values serve both enums.
                switch ((PivotTableField_Orientation)att.PtOrientation)
                {
                    case PivotTableField_Orientation.MultipleRow:
                        // The field names are converted to a string array because the interop call
                        // takes plain string arrays in its positional slots; Type.Missing leaves a
                        // slot empty.
                        pivotField = pivotTable.AddFields(Type.Missing, Array.ConvertAll(att.Fields.ToArray(), Convert.ToString));
                        break;
                    case PivotTableField_Orientation.Data:
                        // For data fields, att.Name becomes the caption of the value field.
                        pivotField = pivotTable.AddDataField(att.Name, Array.ConvertAll(att.Fields.ToArray(), Convert.ToString));
                        break;
                    case PivotTableField_Orientation.MultipleColumn:
                        pivotField = pivotTable.AddFields(Type.Missing, Type.Missing, Array.ConvertAll(att.Fields.ToArray(), Convert.ToString));
                        break;
                    case PivotTableField_Orientation.Filter:
                        pivotField = pivotTable.AddFields(Array.ConvertAll(att.Fields.ToArray(), Convert.ToString));
                        pivotField[Type.Missing] = att.FilterContent; //过滤器内容
                        pivotField.Formula = att.Formula;
                        // Calculation is cast to XlPivotFieldCalculation, so the JSON value must
                        // be that enum's number.
                        pivotField.Calculation = (XlPivotFieldCalculation)att.Calculation;
                        pivotField.EnableMultiplePageItems = att.EnableMultiplePageItems;
                        break;
                }
                // These two settings run after the switch for every attribute, so the final
                // placement of the field follows PtOrientation whichever case added it.
                pivotField.ShowAllItems = att.ShowAllItems;
                pivotField.Orientation = (XlPivotFieldOrientation)att.PtOrientation;
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.InsertPivotView(string workbook, string rule)
        {
            var wkb = wbDic[workbook];
            InPivotParameter parameters = JsonConvert.DeserializeObject<InPivotParameter>(rule);
            var wks = CheckWorksheetMembershipInWorkbook(workbook, parameters.WorkSheet);
            // Missing.Value leaves the cache version to Excel's default instead of
            // parameters.Version.
            wkb.PivotCaches().Create((XlPivotTableSourceType)parameters.SourceType, parameters.SourceData, Missing.Value);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Filter(string workbook, string sheet, string column, string condition, string criteria, string on_header, out List<int> lineNum, out List<JArray> arrayRet)
        {
            var worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            var usedRange = worksheet.UsedRange;
            List<int> index = new List<int>();
            List<JArray> ret = new List<JArray>();
            // With on_header "true" the scan starts at row 1 and includes the header row; any
            // other string, null included, starts at row 2.
            var from = on_header == "true" ? 1 : 2;
            var list = JsonConvert.DeserializeObject<List<Criteria>>(criteria);
            // The column letter for the used range's column count marks the right edge of each
            // returned row; for example, 5 used columns gives "E".
            var colName = GetColumnName(usedRange.Columns.Count);
            // With column "C", a start row of 2 and 10 used rows, this reads C2:C10; the value
            // array is flattened into the JArray top to bottom.
            var array = new JArray(worksheet.Range[$"{column}{from}:{column}{usedRange.Rows.Count}", Missing.Value].Value[Missing.Value]);
            // row holds the sheet row of the current element and is advanced once per element, so
            // it stays in step with the array.
            int row = from;
            foreach (var r in array)
            {
                // An empty cell yields a null value, which is tested as an empty string.
                var cellJvalue = (JValue)r;
                string value = string.Empty;
                if (cellJvalue?.Value != null)
                {
                    value = cellJvalue.Value.ToString();
                }
                // The list of criteria and the condition string are passed unchanged to
                // ConditionJudgment, which decides the match.
                if (ConditionJudgment(value, condition, list))
                {
                    index.Add(row);
                    // The matching row from column A to the last used column.
                    ret.Add(new JArray(worksheet.Range[$"A{row}:{colName}{row}", Missing.Value].Value[Missing.Value]));
                }
                row++;
            }
            lineNum = index;
            arrayRet = ret;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.RunMacro(string workbook, string script, string args, int mode, string code)
        {
            // Any failure in here, including the unrecognized-name exception below, ends up as the
            // single generic RobotException in the catch block.
            try
            {
                var ATT = wbDic[workbook];
                var arg = GetParObject(args);
                // Slot 0 is kept for the macro name, since Application.Run takes the macro name
                // first and its arguments after it.
                object[] Par = new object[arg.Length + 1];
                // The Macro folder sits next to the folder holding the plugin assembly; for an
                // assembly in C:\x\bin this gives C:\x\Macro.
                var directory = Directory.GetParent(ExcelPlugin.Instance.GetType().Assembly.Location).Parent.FullName + @"\Macro";
                // An existing module with the same name is removed first so that the import below
                // does not clash with it; if none is found nothing changes.
                Action<string> deleteMoudle = (moduleName) =>
                {
                    Microsoft.Vbe.Interop.VBComponent component;
                    if (WorkSheetCodeModuleUtils.Default.TryFindComponentByModuleName(ATT, moduleName, out component))
                    {
                        ATT.VBProject.VBComponents.Remove(component);
                    }
                };
                // Mode 0 runs a prepared script from the Macro folder; any other mode takes the
                // VBA source from code.
                if (mode == 0)
                {
                    string filename = Path.Combine(directory, script + ".bas");
                    // When the file is missing nothing is imported, but Run is still called with
                    // the script name.
                    if (File.Exists(filename))
                    {
                        deleteMoudle($"Mod{script}");
                        // The imported module is renamed to "Mod" plus the script name, which is
                        // the name the removal step looks up on the next call.
                        ATT.VBProject.VBComponents.Import(filename).CodeModule.Name = $"Mod{script}";
                    }
                    Par[0] = script;
                }
                else
                {
                    // The lazy group stops at the first "(", so "Sub Report(x As String)" yields
                    // the macro name "Report".
                    Regex regex = new Regex(@"(?:Sub|Function)\s+(.+?)\(", RegexOptions.IgnoreCase);
                    string modelName = string.Empty;
                    Match match = regex.Match(code);
                    if (match.Success && match.Groups.Count > 1)
                    {
                        modelName = match.Groups[1].Value;
                    }
                    else
                    {
                        Regex regex2 = new Regex(@"Option\s+Explicit\s+(.+?)\(", RegexOptions.IgnoreCase);
                        Match match2 = regex2.Match(code);
                        if (match2.Success && match2.Groups.Count > 1)
                        {
                            modelName = match2.Groups[1].Value;
                        }
                    }
                    // Without a name there is nothing to import under or to run.
                    if (string.IsNullOrEmpty(modelName))
                    {
                        throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException("方法名无法识别");
                    }
                    string filepath = Path.Combine(directory, modelName + ".bas");
                    // The code is saved as the macro name plus ".bas" using Encoding.Default,
                    // replacing any file of that name, and then imported like a prepared script.
                    File.WriteAllText(filepath, code, Encoding.Default);
                    deleteMoudle($"Mod{ modelName}");
                    ATT.VBProject.VBComponents.Import(filepath).CodeModule.Name = $"Mod{ modelName}";
                    Par[0] = modelName;
                }
                // Arguments follow the macro name in their original order.
                for (int i = 0; i < arg.Length; i++)
                {
                    Par[i + 1] = arg[i];
                }
                // Run is called late bound with the whole array, so the macro receives however
                // many arguments args held.
                ATT.Application.GetType().InvokeMember("Run", BindingFlags.Default | BindingFlags.InvokeMethod, null, ATT.Application, Par);
            }
            catch (Exception)
            {
                throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException("调用宏方法失败");
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.AutoFill(string workbook, string sheet, string sourceRange, string destination)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);

            JObject jsrcRange = JObject.Parse(sourceRange);
            JObject jdesRange = JObject.Parse(destination);

            // A RowOrCol of 0 makes the source a single cell from RowIndex and RowNum, such as
            // "B2"; any other value builds "B2:C5" from RowIndex/RowNum and ColIndex/ColNum.
            int rowOrCol = jsrcRange.Value<int>(Config.RowOrCol);

            // A RowOrCol of 0 in the destination computes the target from Distance and FormDir;
            // any other value takes an explicit address.
            int isCol = jdesRange.Value<int>(Config.RowOrCol);

            string range = rowOrCol == 0 ? $"{jsrcRange.Value<string>(Config.RowIndex)}{jsrcRange.Value<int>(Config.RowNum)}" : $"{jsrcRange.Value<string>(Config.RowIndex)}{jsrcRange.Value<int>(Config.RowNum)}:{jsrcRange.Value<string>(Config.ColIndex)}{jsrcRange.Value<int>(Config.ColNum)}";
            if (!TryGetRange(worksheet, range, out var srcRange))
            {
                throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException($"该表单中不存在指定的源范围单元格:{range}");
            }
            // A single-cell address has no colon, so it is doubled to "X1:X1". That way the
            // pattern always yields four groups: first column, first row, last column, last row
            // (the $ signs of the absolute address are skipped).
            Match srcAtt = Regex.Match(srcRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1].Contains(":") ? srcRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1] : srcRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1] + ":" + srcRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1], @"\$?([A-Z]+)\$?([0-9]+):\$?([A-Z]+)\$?([0-9]+)");

            string dstRange;
            if (isCol == 0)
            {
                // Distance arrives as a string; a non-number or a value below 1 is rejected.
                if (!int.TryParse(jdesRange.Value<string>(Config.Distance), out int distance) || distance < 1)
                {
                    throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException("目的范围与源范围的间隔无效");
                }
                // The far edge is the source size times (distance + 1), counted from the source's
                // first cell. For example, B2:B3 (2 rows starting at row 2) with distance 2 gives
                // 2 * 3 + 2 - 1 = 7, so "L" fills B2:B7. "R" and "U" reach as far the other way
                // from the source's last cell, stopping at column A and row 1.
                int rowMax = (srcRange.Rows.Count * (distance + 1)) + srcRange.Row - 1;
                // colMax grows across columns in the same way and is used by "Y"; B2:C2 with
                // distance 2 gives 2 * 3 + 2 - 1 = 7, so the fill covers B2:G2.
                int colMax = (srcRange.Columns.Count * (distance + 1)) + srcRange.Column - 1;
                switch (jdesRange.Value<string>(Config.FormDir))
                {
                    case "L":
                        dstRange = $"{srcAtt.Groups[1].Value}{srcAtt.Groups[2].Value}:{srcAtt.Groups[3].Value}{rowMax}";
                        break;
                    case "R":
                        // For source D2 with distance 2: 4 - 1 * 2 = 2, so "R" gives B2:D2.
                        string colMaxname = GetColumnName(Math.Max(1, srcRange.Column - (srcRange.Columns.Count * distance)));
                        dstRange = $"{colMaxname}{srcAtt.Groups[2].Value}:{srcAtt.Groups[3].Value}{srcAtt.Groups[4].Value}";
                        break;
                    case "U":
                        // For source B5:B6 with distance 2: 5 - 2 * 2 = 1, so "U" gives B1:B6.
                        int rowmax = Math.Max(1, srcRange.Row - (srcRange.Rows.Count * distance));
                        dstRange = $"{srcAtt.Groups[1].Value}{rowmax}:{srcAtt.Groups[3].Value}{srcAtt.Groups[4].Value}";
                        break;
                    case "Y":
                        dstRange = $"{srcAtt.Groups[1].Value}{srcAtt.Groups[2].Value}:{GetColumnName(colMax)}{srcAtt.Groups[4].Value}";
                        break;
                    // Any other direction is rejected before a range is built.
                    default:
                        throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException(jdesRange.Value<string>(Config.FormDir) + "不存在指定的扩展方向:");
                }
            }
            else
            {
                // The explicit destination is built the same way as a source range.
                dstRange = $"{jdesRange.Value<string>(Config.RowIndex)}{jdesRange.Value<int>(Config.RowNum)}:{jdesRange.Value<string>(Config.ColIndex)}{jdesRange.Value<int>(Config.ColNum)}";
            }
            if (!TryGetRange(worksheet, dstRange, out var desRange))
            {
                throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException("该表单中不存在指定的目的范围单元格");
            }
            // The destination address is split into the same four groups as the source.
            Match desAtt = Regex.Match(desRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1].Contains(":") ? desRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1] : desRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1] + ":" + desRange.Address[Missing.Value, Missing.Value, XlReferenceStyle.xlA1], @"\$?([A-Z]+)\$?([0-9]+):\$?([A-Z]+)\$?([0-9]+)");
            bool progressive;
            // Matching first and last columns means a vertical fill: the destination must start on
            // the source's first row and end below its last row, or share its last row and start
            // above it.
            if (srcAtt.Groups[1].Value == desAtt.Groups[1].Value && srcAtt.Groups[3].Value == desAtt.Groups[3].Value)//只有一个列存在递进 且行能对应
            {
                progressive = (srcRange.Row == int.Parse(desAtt.Groups[2].Value) && int.Parse(desAtt.Groups[4].Value) > int.Parse(srcAtt.Groups[4].Value)) ||
                    (srcAtt.Groups[4].Value == desAtt.Groups[4].Value && int.Parse(desAtt.Groups[2].Value) < srcRange.Row);
            }
            else if (srcAtt.Groups[2].Value == desAtt.Groups[2].Value && srcAtt.Groups[4].Value == desAtt.Groups[4].Value)//只有一个行对应 且列能对应
            {
                progressive = (desAtt.Groups[1].Value == srcAtt.Groups[1].Value && GetExcelColumnNumber(desAtt.Groups[3].Value) > GetExcelColumnNumber(srcAtt.Groups[3].Value)) ||
                    (desAtt.Groups[3].Value == srcAtt.Groups[3].Value && GetExcelColumnNumber(desAtt.Groups[1].Value) < GetExcelColumnNumber(srcAtt.Groups[1].Value));
            }
            else
            {
                throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException("寻找到目标焦点索引出错");
            }
            // A destination that shares the source's edges without reaching past it is rejected
            // here.
            if (!progressive)
            {
                throw new CYVARO.RPA.Driver.Bot.Exceptions.RobotException("寻找到目标存在行行焦点索引超出");
            }
            // xlFillSeries continues the source values as a series across the destination instead
            // of copying them.
            srcRange.AutoFill(desRange, XlAutoFillType.xlFillSeries);
        }
    }
}
