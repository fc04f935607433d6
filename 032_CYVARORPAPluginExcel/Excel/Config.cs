namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 自动填充（AutoFill）源范围与目的范围 JSON 的键名。
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// Each value is the exact JSON key read; changing one changes the key expected.
        /// </summary>
        internal const string RowOrCol = "RowOrCol";
        internal const string RowIndex = "RowIndex";
        internal const string RowNum = "RowNum";
        internal const string ColIndex = "ColIndex";
        internal const string ColNum = "ColNum";
        internal const string Distance = "Distance";
        internal const string FormDir = "FormDir";
    }
}
