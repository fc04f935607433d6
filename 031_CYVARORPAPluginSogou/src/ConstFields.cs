/*
 * Defines string keys for page title, URL, tab and id in collected data, plus an extension method
 * that compares two strings ordinally and ignores case.
 */
using System;



namespace CYVARO.RPA.Plugin.Sogou
{
    public static class ConstFields
    {
        public const string DATACOLECTING_PAGE_TITLE = "title";
        public const string DATACOLECTING_PAGE_URL = "url";
        public const string DATACOLECTING_SELECTORPROPS_TAB = "tab";
        public const string DATACOLECTING_SELECTORPROPS_ID = "id";

        public static bool EqualIgnoreCase(this string value1,string value2)
        {
            return value1.Equals(value2, StringComparison.OrdinalIgnoreCase);
        }
    }


}
