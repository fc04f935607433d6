using System;
using System.IO;
using System.Text;
using CYVARO.RPA.WinAutomation.CommonUtility.Extension;

namespace WinRPA
{
    internal static class StringUtil
    {
        /// <summary>目录不存在时先建立，再合成完整路径。</summary>
        internal static string EnsurePath(string path, string name)
        {
            // An empty path skips creation, and the name alone is then resolved against the
            // current directory; an existing directory is left as it is.
            if (!string.IsNullOrEmpty(path)) Directory.CreateDirectory(path);
            return path.CustomMap(name);
        }

        /// <summary>第一个不存在的 "名称(n).扩展名"（同 ExistsNameMap）。</summary>
        internal static string GetNextNoneExistFileNameEx(string file) => file.ExistsNameMap();

        /// <summary>文本加盐后的 MD5，32 位小写十六进制。</summary>
        internal static string MD5(string text, string salt)
        {
            // The salt is appended after the text; changing the order or the encoding changes
            // every hash.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text + salt))).Replace("-", "").ToLowerInvariant();
        }
    }
}
