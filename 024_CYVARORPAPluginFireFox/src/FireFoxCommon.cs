/*
 * Provides two static url helpers. CheckPrefix strips a leading http, https or file scheme and, by
 * default, every slash; UrlIsExist decides whether a url exists from the result of an HTTP HEAD
 * request.
 */
using System;
using System.IO;
using System.Net;

namespace CYVARO.RPA.Plugin.FireFox
{
    /// <summary>
    /// 替换文件路径起始信息
    /// </summary>
    class FireFoxCommon
    {
        /// <summary>
        /// 替换文件地址起始信息，并去除‘/’转换格式
        /// </summary>
        /// <param name="url"></param>
        /// <param name="IsReplace">默认去除后缀‘/’符号</param>
        /// <returns></returns>
        public static string CheckPrefix(string url, bool IsReplace = true)
        {
            // url must not be null, since StartsWith is called on it directly.
            string _url = string.Empty;
            if (url.StartsWith("http://"))
            {
                if (IsReplace)
                    _url = url.Replace("http://", "").Replace("/", "");
                else
                    _url = url.Replace("http://", "");
            }
            else if (url.StartsWith("https://"))
            {
                if (IsReplace)
                    _url = url.Replace("https://", "").Replace("/", "");
                else
                    _url = url.Replace("https://", "");
            }
            else if (url.StartsWith("file:///"))
            {
                if (IsReplace)
                    _url = url.Replace("file:///", "").Replace("/", "");
                else
                    _url = url.Replace("file:///", "");
            }
            else
            {
                if (IsReplace)
                    _url = url.Replace("/", "");
                else
                    _url = url;
            }
            return _url;
        }


        /// <summary>
        /// 判断url是否存在
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool UrlIsExist(string url)
        {
            // A string that Uri cannot parse returns false without sending any request.
            Uri uri = null;
            try
            { uri = new Uri(url); }
            catch { return false; }

            bool isurl = false;

            // 采用HttpWebRequest请求状态码方法进行检测
            var httpRequest = WebRequest.Create(uri) as HttpWebRequest;
            // Schemes that do not yield an HttpWebRequest, such as file, return false.
            if (httpRequest == null)
                return false;

            httpRequest.Method = "HEAD";
            try
            {
                using (var response = httpRequest.GetResponse() as HttpWebResponse)
                {
                    // On the success path only status 200 counts; any other status that does not
                    // throw leaves the result false.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        isurl = true;
                    }
                }
            }
            catch (WebException we)
            {
                // Error responses count as existing unless the status is 404, so 403 or 500 return
                // true. With no response, the null cast throws here and the result falls back to
                // whether Status is Success.
                try
                {
                    isurl = !((we.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound);
                }
                //抛出异常代表错误状态码，因此无法检测
                catch
                {
                    isurl = we.Status == WebExceptionStatus.Success;
                }
                if (we.Response != null)
                    we.Response.Close();
            }
            return isurl;
        }
    }
}
