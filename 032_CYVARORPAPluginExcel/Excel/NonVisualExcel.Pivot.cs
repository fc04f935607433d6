namespace CYVARO.RPA.Plugin.Excel
{
    public partial class NonVisualExcel
    {
        void IExcel.InsertPivotTable(string workbook, string rule)
        {
            // Thrown before the rule is read, so even a malformed rule gives this message.
            throw new WinAutoOperationException(Text.宿主不支持);
        }

        void IExcel.InsertPivotView(string workbook, string rule)
        {
            throw new WinAutoOperationException(Text.宿主不支持);
        }
    }
}
