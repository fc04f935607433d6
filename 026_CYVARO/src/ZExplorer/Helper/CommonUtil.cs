using System;
using System.IO;

namespace CYVARO.ZExplorer.Helper
{
    public static class CommonUtil
    {
        /// <summary>
        /// 注入脚本: the page script that defines the rpa object, read from html\inject.js.
        /// </summary>
        public static string GetInjectJS()
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html", "inject.js"));
        }
    }
}
