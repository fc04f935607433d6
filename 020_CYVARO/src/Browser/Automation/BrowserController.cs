/*
 * Wraps a single IActionBase held in action and turns each browser operation into a call on it.
 * OpenBrowser and AcquireBrowser replace action with a new global
 * BrowserAutomation.BrowserController, and the IActionBase constructor stores one given by the
 * caller. ExecuteScript builds one from browserType, but only while action is still null. All
 * other methods use action without creating it, so one of those four paths has to run first.
 */
using System;
using System.Runtime.CompilerServices;
using CYVARO.RPA.ActionLab;

namespace Browser.Automation
{
    internal class BrowserController
    {
        /// <summary>
        /// Shared by every method; it stays null after the BrowserType constructor until
        /// OpenBrowser, AcquireBrowser or ExecuteScript assigns it.
        /// </summary>
        private IActionBase action;

        /// <summary>
        /// Read only by ExecuteScript to choose a driver; OpenBrowser and AcquireBrowser set it to
        /// Chrome when their name check matches.
        /// </summary>
        private BrowserType browserType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserController(BrowserType type = BrowserType.Chrome)
        {
            browserType = type;
        }

        /// <summary>
        /// browserType keeps its default value here; ExecuteScript uses actionBase as given and picks
        /// a driver from browserType only when actionBase is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserController(IActionBase actionBase)
        {
            action = actionBase;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ExecuteScript(string element, string script)
        {
            // The action is built here only when none exists yet, so a browser obtained through
            // OpenBrowser, AcquireBrowser or the IActionBase constructor is kept.
            if (action == null)
            switch (browserType)
            {
                case BrowserType.Chrome:
                    // Chrome uses the same class that OpenBrowser and AcquireBrowser create, while
                    // IE gets an IeDriverAdapter.
                    action = new global::BrowserAutomation.BrowserController();
                    break;
                case BrowserType.IE:
                    action = new IeDriverAdapter();
                    break;
            }

            // Unlike the methods below, no Active call comes first; element and script go straight
            // to ElementExecutejs.
            return action.ElementExecutejs(element, script);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsPageLoaded()
        {
            // Active runs before IsLoaded, and every following wrapper keeps this order before its
            // own call on action.
            action.Active();
            return action.IsLoaded();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTabDetails(string tab = null)
        {
            action.Active();
            // A null tab, the default, is handed to GetTabDetail unchanged.
            return action.GetTabDetail(tab);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetScrollPosition()
        {
            action.Active();
            return action.GetScroll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ScrollTo(string position)
        {
            action.Active();
            action.Scroll(position);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCookies(string url, string name)
        {
            action.Active();
            return action.GetCookies(url, name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCookiesByDomain(string url, string name = null)
        {
            action.Active();
            return action.GetCookies(url, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCookie(string url, string cookie)
        {
            action.Active();
            action.SetCookie(url, cookie);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Minimized()
        {
            action.Active();
            action.Minimized();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Maximize()
        {
            action.Active();
            action.Maximized();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string OpenBrowser(string url, string browser = "chrome", int timeout = 1000)
        {
            // The browser name is lower-cased and compared with a string from
            // Resources2.StringTable; for any other name nothing changes and null is returned.
            if (browser.ToLower() == Resources2.StringTable.twngEIxItv(250))
            {
                // Any earlier action is dropped for a new instance before Create opens url; the
                // timeout, 1000 by default, is passed through unchanged.
                action = new global::BrowserAutomation.BrowserController();
                browserType = BrowserType.Chrome;
                return action.Create(url, timeout);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string AcquireBrowser(string match, string matchType = "title", int index = 1, string browser = "chrome", bool activate = true)
        {
            // Same name check as OpenBrowser; a match replaces action and returns what Acquire
            // reports, otherwise null comes back with action left as it was.
            if (browser.ToLower() == Resources2.StringTable.twngEIxItv(250))
            {
                action = new global::BrowserAutomation.BrowserController();
                browserType = BrowserType.Chrome;
                // With the defaults, AcquireBrowser("Home") passes "Home", "title", 1 and true to
                // Acquire.
                return action.Acquire(match, matchType, index, activate);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string NavigateTo(string url, int timeout = 1000)
        {
            action.Active();
            return action.Navigate(url, timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseWindow()
        {
            action.Active();
            action.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseAll()
        {
            action.Active();
            action.CloseAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnsureActive()
        {
            // Calls Active alone, for callers that need it without a following operation.
            action.Active();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DownloadFile(string element = "", string savePath = "", int timeout = 10000)
        {
            action.Active();
            // An empty element, an empty savePath and a 10000 timeout are the defaults, passed on
            // to Download as given.
            return action.Download(element, savePath, timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DownloadFromUrl(string url, string savePath = "", int timeout = 10000)
        {
            action.Active();
            // Same defaults as DownloadFile, with url in place of element.
            return action.DownloadUrl(url, savePath, timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GoBack()
        {
            action.Active();
            action.GoBack();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GoForward()
        {
            action.Active();
            action.GoForward();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reload()
        {
            action.Active();
            action.ReLoad();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WaitForLoad(int timeout = 10000)
        {
            action.Active();
            // Returns the bool from Wait for the given timeout, which is 10000 unless set.
            return action.Wait(timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopLoading()
        {
            action.Active();
            action.Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCookie(string url, string name = "")
        {
            action.Active();
            // An empty name, the default, is passed to RemoveCookie as is.
            action.RemoveCookie(url, name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUrl()
        {
            action.Active();
            return action.GetUrl();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTitle()
        {
            action.Active();
            return action.GetTitle();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Screenshot(string path = "")
        {
            action.Active();
            action.Screenshot(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ExecuteJavaScript(string script, string selector, string frame, string argument)
        {
            action.Active();
            // Arguments keep the order script, selector, frame, argument; this differs from
            // ExecuteScript, where the element comes first and ElementExecutejs is called.
            return action.Executejs(script, selector, frame, argument);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDocument()
        {
            action.Active();
            return action.GetDocument();
        }
    }
}
