/*
 * Declares the contract each browser driver implements: a GuiType that identifies it, plus
 * string-based calls for finding and driving tabs, navigating, handling cookies, running scripts,
 * scrolling, taking screenshots, downloading and capturing. Most calls take selectors, urls and
 * script code as strings and return strings. Create and Navigate default their timeout to 1000,
 * and Download, DownloadUrl and Wait default theirs to 10000.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.WebBrowser.Common
{
    /// <summary>
    /// 浏览器操作: what every browser driver (Chrome, Edge, FireFox, Sogou, IE, ZExplorer...) offers;
    /// 002 BrowserAction picks one by GuiType and forwards its calls to it. AbActionBase declares
    /// each member abstract.
    /// </summary>
    public interface IActionBase
    {
        eGuiType GuiType { get; }
        string Acquire(string value, string mode = "title", int index = 1, bool isActive = true);
        void Active();
        void Close();
        void CloseAll();
        string Create(string url, int timeout = 1000);
        string Download(string selector, string saveFile = "", string fileName = "", int timeout = 10000);
        string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000);
        string ElementExecutejs(string selector, string scriptCode, string @params);
        string Executejs(string title, string url, string scriptCode, string @params);
        /// <summary>
        /// Returns an IActionBase chosen from a BrowserParams, whose fields carry the browser type,
        /// the page data and the background flag.
        /// </summary>
        IActionBase GetActionBase(BrowserParams browserParams);
        string GetCookies(string url, string name = null);
        string GetDocument();
        string GetScroll();
        string GetTabDetail(string value = null);
        string GetTitle();
        string GetUrl();
        void GoBack();
        void GoForward();
        bool IsLoaded();
        /// <summary>Whether the driver's current tab is still there (BrowserAction.RetryCheckTab).</summary>
        bool IsExistTab();
        void Maximized();
        void Minimized();
        string Navigate(string url, int timeout = 1000);
        void ReLoad();
        void RemoveCookie(string url, string name = "");
        void Screenshot(string savePath = "");
        /// <summary>
        /// Unlike Screenshot, none of its five parameters has a default, so every caller supplies
        /// the clipboard, range, cover and height options.
        /// </summary>
        void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover, int height);
        void Scroll(string value);
        void SetCookie(string url, string value);
        string StartCapture(string jsPath, string config = null, string url = null);
        string StartConfig(string jsPath, string config = null, string url = null);
        void Stop();
        bool Wait(int timeout = 10000);
    }
}
