using System;
using System.IO;
using System.Linq;
using System.Net;
using CYVARO.RPA.DataCapture;
using CYVARO.RPA.Plugin.IE.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using MSHTML;
using SHDocVw;

namespace CYVARO.RPA.Plugin.IE
{
    /// <summary>
    /// The IE driver's members of AbActionBase not in IEAction.cs: data capture goes to 012's
    /// IE capture form, downloads fetch the file with the page's cookies, cookies are removed by expiring
    /// them in the document.
    /// </summary>
    public partial class IEAction
    {
        public override string StartConfig(string jsPath, string config = null, string url = null)
        {
            return CaptureInterface.StartConfig(jsPath, config, url);
        }

        public override string StartCapture(string jsPath, string config = null, string url = null)
        {
            return CaptureInterface.StartCapture(config, jsPath, url);
        }

        /// <summary>
        /// Whether the acquired window is still one of IE's shell windows.
        /// </summary>
        public override bool IsExistTab()
        {
            try
            {
                int hwnd = m_wb.HWND;
                return new ShellWindowsClass().Cast<IWebBrowser2>().Any(x => x.HWND == hwnd);
            }
            catch (Exception e)
            {
                NLogger.Default.Info($"IE IsExistTab:{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Expires the named cookie (every cookie of the page when no name is given), written the way
        /// SetCookie writes them (path=/; url is not used).
        /// </summary>
        public override void RemoveCookie(string url, string name = "")
        {
            if (m_wb != null)
            {
                IHTMLDocument2 document = (IHTMLDocument2)m_wb.Document;
                var names = string.IsNullOrEmpty(name)
                    ? (document.cookie ?? "").Split(';').Select(c => c.Split('=')[0].Trim()).Where(n => n != "").ToList()
                    : new[] { name }.ToList();
                foreach (string cookieName in names)
                {
                    document.cookie = string.Format("{0}=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/;", cookieName);
                }
            }
        }

        /// <summary>
        /// Downloads what the selected element links to (its href) into the folder saveFile.
        /// </summary>
        public override string Download(string selector, string saveFile = "", string fileName = "", int timeout = 10000)
        {
            ScriptRunner.SelectView(selector, true, false, false, false);
            string href = ScriptRunner.ExecuteScript("function (element) { return element.href; }", null);
            if (string.IsNullOrEmpty(href))
            {
                throw new AutomationException(eErrorMessageType.UIElementInvalid);
            }
            return DownloadFile(href, saveFile, fileName, timeout);
        }

        public override string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
            return DownloadFile(downLoadUrl, saveFile, "", timeout);
        }

        /// <summary>
        /// Fetches the url with the acquired page's cookies; the file is named fileName, else after the
        /// url's last segment, in saveFile (else the user's Downloads folder). Returns its path.
        /// </summary>
        private string DownloadFile(string url, string saveFile, string fileName, int timeout)
        {
            Uri uri = new Uri(url);
            string folder = string.IsNullOrEmpty(saveFile)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")
                : saveFile;
            string name = string.IsNullOrEmpty(fileName) ? Path.GetFileName(uri.LocalPath) : fileName;
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(folder);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Timeout = timeout;
            string cookie = (m_wb?.Document as IHTMLDocument2)?.cookie;
            if (!string.IsNullOrEmpty(cookie))
            {
                request.Headers[HttpRequestHeader.Cookie] = cookie;
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream body = response.GetResponseStream())
                using (FileStream file = File.Create(path))
                {
                    body.CopyTo(file);
                }
            }
            catch (WebException e)
            {
                throw new AutomationException(e.Status == WebExceptionStatus.Timeout ? eErrorMessageType.DownloadTimeout : eErrorMessageType.DownloadFailure, e);
            }
            return path;
        }
    }
}
