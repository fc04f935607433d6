using CYVARO.RPA.Plugin.IE;
using CYVARO.RPA.Plugin.IE.Core;

namespace CYVARO.RPA.ActionLab
{
    /// <summary>
    /// The IE driver in 020's older contract: each member is handed to 003's IE driver (IEAction).
    /// ElementExecutejs runs the script on the element the IE selector engine selected last
    /// (the lookup SDK made first, InternetExplorerAutomation.BrowserElementNode).
    /// </summary>
    internal class IeDriverAdapter : IActionBase
    {
        /// <summary>
        /// One IEAction per adapter; every member below goes to it except ElementExecutejs.
        /// </summary>
        private readonly IEAction ie = new IEAction();

        /// <summary>
        /// Does not use ie: the script runs on the element the IE selector engine selected last, so
        /// a selection must come first.
        /// </summary>
        public string ElementExecutejs(string script, string @params) => ScriptRunner.ExecuteScript(script, @params);
        public void Active() => ie.Active();
        public bool IsLoaded() => ie.IsLoaded();
        public string GetTabDetail(string value = null) => ie.GetTabDetail(value);
        public string GetScroll() => ie.GetScroll();
        public void Scroll(string value) => ie.Scroll(value);
        public string GetCookies(string url, string name = null) => ie.GetCookies(url, name);
        public void SetCookie(string url, string value) => ie.SetCookie(url, value);
        public void Minimized() => ie.Minimized();
        public void Maximized() => ie.Maximized();
        /// <summary>
        /// The default values repeat the interface's, so calls made directly on this class behave
        /// the same as calls through IActionBase.
        /// </summary>
        public string Create(string url, int timeout = 1000) => ie.Create(url, timeout);
        public string Acquire(string value, string mode = "title", int index = 1, bool isActive = true) => ie.Acquire(value, mode, index, isActive);
        public string Navigate(string url, int timeout = 1000) => ie.Navigate(url, timeout);
        public void Close() => ie.Close();
        public void CloseAll() => ie.CloseAll();
        /// <summary>
        /// IEAction.Download takes one more argument, and this adapter always passes "" for it.
        /// </summary>
        public string Download(string element = "", string savePath = "", int timeout = 10000) => ie.Download(element, savePath, "", timeout);
        public string DownloadUrl(string url, string savePath = "", int timeout = 10000) => ie.DownloadUrl(url, savePath, timeout);
        public void GoBack() => ie.GoBack();
        public void GoForward() => ie.GoForward();
        public void ReLoad() => ie.ReLoad();
        public bool Wait(int timeout = 10000) => ie.Wait(timeout);
        public void Stop() => ie.Stop();
        public void RemoveCookie(string url, string name = "") => ie.RemoveCookie(url, name);
        public string GetUrl() => ie.GetUrl();
        public string GetTitle() => ie.GetTitle();
        public void Screenshot(string savePath = "") => ie.Screenshot(savePath);
        public string Executejs(string title, string url, string scriptCode, string @params) => ie.Executejs(title, url, scriptCode, @params);
        public string GetDocument() => ie.GetDocument();
    }
}
