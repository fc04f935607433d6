/*
 * Holds two static URL helpers. One strips a scheme and optionally every slash from a URL string,
 * and the other probes with an HTTP HEAD request whether a URL answers.
 */
using System;

namespace CYVARO.RPA.Plugin.Sogou
{
    class SogouCommon
    {
        public static string CheckPrefix(string url, bool IsReplace = true)
        {
            string result = string.Empty;
            if (url.StartsWith("http://"))
            {
                if (IsReplace)
                {
                    result = url.Replace("http://", "").Replace("/", "");
                }
                else
                {
                    result = url.Replace("http://", "");
                }
            }
            else if (url.StartsWith("https://"))
            {
                if (IsReplace)
                {
                    result = url.Replace("https://", "").Replace("/", "");
                }
                else
                {
                    result = url.Replace("https://", "");
                }
            }
            else if (url.StartsWith("file:///"))
            {
                if (IsReplace)
                {
                    result = url.Replace("file:///", "").Replace("/", "");
                }
                else
                {
                    result = url.Replace("file:///", "");
                }
            }
            else
            {
                if (IsReplace)
                {
                    result = url.Replace("/", "");
                }
                else
                {
                    result = url;
                }
            }

            return result;
        }
        public static bool UrlIsExist(string url)
        {
            Uri uri = null;
            try
            {
                // A string that is not an absolute URI returns false.
                uri = new Uri(url);
            }
            catch
            {
                return false;
            }
            bool result = false;
            System.Net.HttpWebRequest webrequest = System.Net.WebRequest.Create(uri) as System.Net.HttpWebRequest;
            if (webrequest == null)
            {
                return false;
            }
            // HEAD asks only for headers, so no body is downloaded.
            webrequest.Method = "HEAD";
            try
            {
                System.Net.HttpWebResponse webResponse;
                webResponse = webrequest.GetResponse() as System.Net.HttpWebResponse;
                // Only 200 counts; another status that does not throw, such as 204, gives false.
                if (webResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result = true;
                }
                webResponse.Close();
            }
            catch (System.Net.WebException webException)
            {
                try
                {
                    // An error status counts as existing unless it is 404, e.g. 500 gives true;
                    // without an HTTP response the cast yields null, and the catch below decides
                    // from the request status.
                    result = !((webException.Response as System.Net.HttpWebResponse).StatusCode == System.Net.HttpStatusCode.NotFound);
                }
                catch
                {
                    result = (webException.Status == System.Net.WebExceptionStatus.Success);
                }
                if (webException.Response != null)
                {
                    webException.Response.Close();
                }
            }
            return result;
        }
    }
}
