using CYVARO.RPA.WinAutomation.CommonUtility.Extension;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// All path joining is CustomMap's; this adds no rule of its own.
    /// </summary>
    internal static class ExcelUtil
    {
        /// <summary>目录与文件名合成完整路径（同 CustomMap）。</summary>
        internal static string GetFullPath(string path, string name) => path.CustomMap(name);
    }
}
