/*
 * Declares an abstract base for browser automation actions that implements IActionBase entirely
 * with abstract members. A concrete subclass must therefore supply every operation itself: tab
 * creation and navigation, cookies, script execution, downloads, screenshots and waiting. The
 * class adds no shared state or logic of its own.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;


namespace CYVARO.RPA.WebBrowser.Common
{  
    public abstract class AbActionBase : IActionBase
    {
        public abstract eGuiType GuiType { get; }

        /// <summary>
        /// C# binds default argument values at compile time from the static type of the call. The
        /// defaults written here apply only when calling through an AbActionBase reference; calls
        /// through IActionBase or a subclass type use that type's own defaults.
        /// </summary>
        public abstract string Acquire(string value, string mode = "title", int index = 1, bool isActive = true);
        public abstract void Active();
        public abstract void Close();
        public abstract void CloseAll();
        /// <summary>
        /// Create and Navigate default to a 1000 ms timeout, a tenth of the 10000 ms used by the
        /// download methods and Wait.
        /// </summary>
        public abstract string Create(string url, int timeout = 1000);
        public abstract string Download(string selector, string saveFile = "", string fileName="", int timeout = 10000);
        public abstract string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000);
        public abstract string ElementExecutejs(string selector, string scriptCode, string @params);
        public abstract string Executejs(string title, string url, string scriptCode, string @params);
        public abstract IActionBase GetActionBase(BrowserParams browserParams);
        public abstract string GetCookies(string url, string name=null);
        public abstract string GetDocument();
        public abstract string GetScroll();
        public abstract string GetTabDetail(string value = null);
        public abstract string GetTitle();
        public abstract string GetUrl();
        public abstract void GoBack();
        public abstract void GoForward();
        public abstract bool IsLoaded();
        public abstract bool IsExistTab();
        public abstract void Maximized();
        public abstract void Minimized();
        public abstract string Navigate(string url, int timeout = 1000);
        public abstract void ReLoad();
        public abstract void RemoveCookie(string url, string name = "");
        public abstract void Screenshot(string savePath = "");
        public abstract void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover, int height);
        public abstract void Scroll(string value);

        public abstract void SetCookie(string url,string value);
        public abstract string StartCapture(string jsPath, string config = null, string url = null);
        public abstract string StartConfig(string jsPath, string config = null, string url = null);
        public abstract void Stop();
        public abstract bool Wait(int timeout = 10000); //默认10s超时
    }
}
