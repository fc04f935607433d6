using System;
using System.IO;
using System.Net;
using System.Text;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>One HTTP request: address, verb (GET unless set), body and extra headers.</summary>
    public class HttpItem
    {
        public string URL { get; set; }

        public string Method { get; set; } = "GET";

        public string Postdata { get; set; }

        /// <summary>Every caller posts JSON.</summary>
        public string ContentType { get; set; } = "application/json";

        public WebHeaderCollection Header { get; set; } = new WebHeaderCollection();
    }

    /// <summary>The reply: status and body text. Without a reply, Html holds the error's message.</summary>
    public class HttpResult
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Html { get; set; }
    }

    /// <summary>Sends an HttpItem (HttpWebRequest, UTF-8 body) and returns the reply, error replies included.</summary>
    public class HttpHelper
    {
        public HttpResult GetHtml(HttpItem item)
        {
            var result = new HttpResult();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(item.URL);
                // The verb is sent upper-cased, so "Post" and "post" are both POST.
                request.Method = item.Method.ToUpperInvariant();
                request.ContentType = item.ContentType;
                request.Headers.Add(item.Header);
                if (item.Postdata != null && request.Method != "GET")
                {
                    byte[] body = Encoding.UTF8.GetBytes(item.Postdata);
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    result.StatusCode = response.StatusCode;
                    result.Html = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                result.Html = ex.Message;
            }
            return result;
        }
    }
}
