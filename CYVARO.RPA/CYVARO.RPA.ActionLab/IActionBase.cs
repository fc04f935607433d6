namespace CYVARO.RPA.ActionLab
{
    /// <summary>
    /// The older browser-driver contract of 020 (018's WebBrowser.Common.IActionBase is the newer
    /// one): what Browser.Automation.BrowserController asks of the Chrome driver
    /// (BrowserAutomation.BrowserController) and the IE one (IeDriverAdapter).
    /// </summary>
    internal interface IActionBase
    {
        /// <summary>
        /// Runs on an element the selector engine picked earlier, while Executejs finds its page by
        /// title and url.
        /// </summary>
        string ElementExecutejs(string script, string @params);
        void Active();
        bool IsLoaded();
        string GetTabDetail(string value = null);
        string GetScroll();
        void Scroll(string value);
        string GetCookies(string url, string name = null);
        void SetCookie(string url, string value);
        void Minimized();
        void Maximized();
        /// <summary>
        /// A call through IActionBase takes these default values, and a call on the implementing
        /// class takes that class's own defaults, so the two sets must agree.
        /// </summary>
        string Create(string url, int timeout = 1000);
        string Acquire(string value, string mode = "title", int index = 1, bool isActive = true);
        string Navigate(string url, int timeout = 1000);
        void Close();
        void CloseAll();
        string Download(string element = "", string savePath = "", int timeout = 10000);
        string DownloadUrl(string url, string savePath = "", int timeout = 10000);
        void GoBack();
        void GoForward();
        void ReLoad();
        bool Wait(int timeout = 10000);
        void Stop();
        void RemoveCookie(string url, string name = "");
        string GetUrl();
        string GetTitle();
        void Screenshot(string savePath = "");
        string Executejs(string title, string url, string scriptCode, string @params);
        string GetDocument();
    }
}
