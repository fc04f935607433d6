/*
 * Static URL helpers for the Edge plugin: CheckPrefix strips a leading scheme and optionally every
 * slash, and UrlIsExist probes a URL with an HTTP HEAD request.
 */
using System;

namespace CYVARO.RPA.Plugin.Edge
{
    class EdgeCommon
    {
        public static string CheckPrefix(string url, bool IsReplace = true)
        {
            var URL = string.Empty;
            if (url.StartsWith("http://"))
            {
                if (IsReplace)
                    URL = url.Replace("http://", "").Replace("/", "");
                else
                    URL = url.Replace("http://", "");
            }
            else if (url.StartsWith("https://"))
            {
                if (IsReplace)
                    URL = url.Replace("https://", "").Replace("/", "");
                else
                    URL = url.Replace("https://", "");
            }
            else if (url.StartsWith("file:///"))
            {
                if (IsReplace)
                    URL = url.Replace("file:///", "").Replace("/", "");
                else
                    URL = url.Replace("file:///", "");
            }
            else
            {
                if (IsReplace)
                    URL = url.Replace("/", "");
                else
                    URL = url;
            }
            return URL;
        }
        public static bool UrlIsExist(string url)
        {
            System.Uri urlToCheck = null;
            try
            {
                // A string that cannot be parsed as a URI counts as not existing.
                urlToCheck = new Uri(url);
            }
            catch
            {
                return false;
            }
            bool flag = false;
            System.Net.HttpWebRequest httpWebRequest = (System.Net.WebRequest.Create(urlToCheck) as System.Net.HttpWebRequest);
            // Non-HTTP schemes, such as file, do not produce an HttpWebRequest and return false.
            if (httpWebRequest == null)
                return false;
            httpWebRequest.Method = "HEAD";
            try
            {
                using (System.Net.HttpWebResponse response = httpWebRequest.GetResponse() as System.Net.HttpWebResponse)
                {
                    // Only 200 counts; other success codes, such as 204, leave flag false.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        flag = true;
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                try
                {
                    // Any HTTP error other than 404 counts as existing, so 403 or 500 gives true.
                    // With no HTTP response the cast yields null, and that throw falls back to
                    // checking the exception status.
                    flag = !((ex.Response as System.Net.HttpWebResponse).StatusCode == System.Net.HttpStatusCode.NotFound);
                }
                catch
                {
                    flag = (ex.Status == System.Net.WebExceptionStatus.Success);
                }
            }
            return flag;
        }
    }
}
