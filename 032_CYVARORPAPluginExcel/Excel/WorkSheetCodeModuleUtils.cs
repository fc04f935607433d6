using Microsoft.Office.Interop.Excel;
using Microsoft.Vbe.Interop;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 工作簿 VBA 工程中的模块查找。
    /// </summary>
    internal class WorkSheetCodeModuleUtils
    {
        internal static WorkSheetCodeModuleUtils Default { get; } = new WorkSheetCodeModuleUtils();

        internal bool TryFindComponentByModuleName(Workbook workbook, string moduleName, out VBComponent component)
        {
            // Reading VBProject requires trusted access to the VBA project object model in Excel;
            // without it this access throws.
            foreach (VBComponent item in workbook.VBProject.VBComponents)
            {
                // The name must match exactly, including case, and the first match is returned.
                if (item.CodeModule.Name == moduleName)
                {
                    component = item;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }
}
