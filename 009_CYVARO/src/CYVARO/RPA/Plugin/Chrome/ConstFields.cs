/*
 * Holds the string keys for collected page data (title, url) and element data (tab, id), plus a
 * string extension that compares such keys while ignoring case.
 */
using System;

namespace CYVARO.RPA.Plugin.Chrome
{
    public static class ConstFields
    {
        /// <summary>
        /// 采集页面信息－页面的标题（title）
        /// </summary>
        public const string DATACOLECTING_PAGE_TITLE = "title";
        /// <summary>
        /// 采集页面信息－页面的地址信息（url）
        /// </summary>
        public const string DATACOLECTING_PAGE_URL = "url";
        /// <summary>
        /// 采集元素信息－页页签总数（tab）
        /// </summary>
        public const string DATACOLECTING_SELECTORPROPS_TAB = "tab";
        

        /// <summary>
        /// 采集元素信息－元素的Id信息(id)
        /// </summary>
         public const string DATACOLECTING_SELECTORPROPS_ID = "id";

        /// <summary>
        /// 忽略大小写比较字符串
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool EqualIgnoreCase(this string value1, string value2)
        {
            // The comparison is ordinal and case-insensitive, so "URL" matches "url" whatever the
            // current culture. As an instance call it throws NullReferenceException when value1 is
            // null, while a null value2 just gives false.
            return value1.Equals(value2, StringComparison.OrdinalIgnoreCase);
        }

    }
}
