/*
 * ZExplorerAction connects the AbActionBase action interface to a browser process started with a
 * remote-debugging port. GetActionBase builds a new instance that holds only a process id read
 * from the caller's JSON. Active, Create or Acquire then bind _zexplorer and _browserTab. Nearly
 * every other method uses those two fields, so one of the three must run first. Most methods pass
 * the call to the tab or browser object, log the stack trace, and rethrow a PluginException with
 * an error type specific to that method. Element work goes through static ZExplorerNode calls,
 * which first resolve a selector and then act on the element found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.Plugin.ZExplorer;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using ErrorHandling;
using static CYVARO.RPA.WinAutomation.CommonUtility.ExtractViewData;
using static CYVARO.RPA.WinAutomation.CommonUtility.VarExtractor;
using System.Runtime.CompilerServices;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    public class ZExplorerAction : AbActionBase
    {
        /// <summary>
        /// Set from the bound tab by Create and Acquire.
        /// </summary>
        private int _tabID;
        /// <summary>
        /// Process whose browser instance Active and Acquire attach to. It is 0 when webData held
        /// no processId, and Create overwrites it with the id of the process it starts.
        /// </summary>
        private int _processId;
        /// <summary>
        /// Sent as --remote-debugging-port when Create starts the browser.
        /// </summary>
        private int _port = 9222;
        /// <summary>
        /// Null until Active, Create or Acquire assigns it.
        /// </summary>
        private ZExplorer _zexplorer = null;
        /// <summary>
        /// Tab that most actions run against; IsExistTab reports whether it has been set.
        /// </summary>
        private ZExplorerTab _browserTab = null;

        #region ActionBase
        public override eGuiType GuiType
        {
            [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
            get => eGuiType.CEFSHARPBRWOSER;
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IActionBase GetActionBase(BrowserParams browserParams)
        {
			int processId = 0;
			BrowserLog.Write(nameof(GetActionBase), new { browserParams, browserParams.isBackend });
            // The text check skips JSON parsing when webData is empty or never mentions processId,
            // so processId stays 0.
            if (!string.IsNullOrEmpty(browserParams.webData) && browserParams.webData.Contains("processId"))
            {
                var json = JToken.Parse(browserParams.webData);
                BrowserLog.Write("webData", json);
				//20200130 增加 Process
				processId = json.Value<int>("processId");
			}
            // Returns a fresh action rather than this one. Only the process id is carried over, so
            // the new action still has to be activated before tab calls work.
            return new ZExplorerAction()
            {
				_processId = processId,
            };
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Active()
        {
			// Replaces both fields on every call, so a tab chosen earlier by Acquire is swapped
			// for the instance's BrowserTab.
			_zexplorer = ZExplorer.CreateInstance(_processId);
			_browserTab = _zexplorer.BrowserTab;
        }
        
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// 关闭当前标签页
        /// </summary>
        public override void Close()
        {
            try
            {
                // Errors here are only logged and never rethrown, so closing a tab that is already
                // gone does not fail the action.
                _browserTab.Close(0);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Close被搁置时发生了错误：", ex.StackTrace);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        /// <summary>
        /// 关闭浏览器
        /// </summary>
        public override void CloseAll()
        {
            try
            {
                // Like Close, failures are only logged and swallowed.
                _zexplorer.CloseAll();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.CloseAll被搁置时发生了错误：", ex.StackTrace);
            }
        }

      
        /// <summary>
        /// 构建
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string Create(string url = "", int timeout = 10000)
        {
            BrowserLog.Write(nameof(Create), timeout);
            // The arguments are the url followed by the debugging flag. For example, url
            // "about:blank" gives "about:blank --remote-debugging-port=9222", and an empty url
            // leaves a leading space.
            try
            {
                //1.进程
                Process process = Process.Start(ZExplorer.FindBrowserPath(), string.Format("{0} --remote-debugging-port={1}", url, _port));
				// Waits for the new process to reach an idle message loop, then up to 2 seconds
				// for it to exit. The WaitForExit result is ignored, so this works as a pause
				// before attaching.
				process.WaitForInputIdle();
                process.WaitForExit(2000);
                // A PluginException thrown in the else branch is caught by the catch below and
                // wrapped again with the same error type.
                if (process != null)
                {
                    // Stores the started process id so a later Active() reattaches to this same
                    // browser.
                    _zexplorer = ZExplorer.CreateInstance(process.Id);
                    _processId = process.Id;
                    _browserTab = _zexplorer.BrowserTab;
                    _tabID = _browserTab.TabId;
                    //3.取值
                    var tabDetail = _zexplorer.GetTabDetail(_browserTab.TabId);
                    var json = tabDetail.ToString();
                    BrowserLog.Write("Create", json);
                    return json;
                }
                else
                    throw new PluginException(eErrorMessageType.CreateErrorMessage);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Create被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.CreateErrorMessage, ex);
            }
        }

       
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string Executejs(string title, string url, string scriptCode, string @params)
        {
            try
            {
                // The empty selector means this element serves only to run script on the current
                // tab.
                var dom = new ZExplorerElement(_browserTab, "");
                // scriptCode must be a function expression; @params becomes its argument list
                // inside an immediately invoked wrapper. For example, scriptCode "(a)=>a+1" with
                // params "1" returns 2. An object result is returned through JSON.stringify, and
                // any other value is returned as is.
                var executeJs = "(function(){\nconst callback = (" + scriptCode + ")(\n" + @params + "\n);\nif (typeof(callback) === 'object') {\n    return JSON.stringify(callback);\n}\nreturn callback;\n})();";
                return dom.Executejs(executeJs);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Executejs被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.ExecutejsErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ElementExecutejs(string selector, string scriptCode, string @params)
        {
            {
                BrowserLog.Write(nameof(ElementExecutejs), new { selector, scriptCode, @params });
                try
                {
                    // Rebinds to _processId before each call, which replaces any tab picked by
                    // Acquire.
                    Active();
                    // The process id tells the selector lookup which browser to search.
                    var dictionary = new Dictionary<string, object>
                    {
                        { "processId", _zexplorer.ProcessId }
                    };
                    // Splits the selector into a frame part and a target. A target of
                    // "new_selector" marks the general selector format; any other target uses the
                    // older lookup.
                    SelectCommonProps(selector, out var frameSelector, out var targetEle);
                    if (targetEle.Equals("new_selector")) //通用元素选择器 new_selector
                    {
                        ZExplorerNode.GetElementFromSelector(selector, dictionary);
                    }
                    else
                    {
                        ZExplorerNode.GetElementFromSelectorOld(selector, dictionary);
                    }
                    // Runs against the element that the preceding lookup left in ZExplorerNode, so
                    // the lookup must come first.
                    return ZExplorerNode.Executejs(scriptCode, @params);
                }
                catch (PluginException ex)
                {
                    // PluginExceptions from the lookup pass through unwrapped so their own error
                    // type survives. Other exceptions are logged and wrapped.
                    throw ex;
                }
                catch (Exception ex)
                {
                    BrowserLog.Write(nameof(ElementExecutejs), ex.StackTrace);
                    throw new PluginException(eErrorMessageType.ElementExecutejsErrorMessage, ex);
                }
            }
        }


        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetDocument()
        {
            try
            {
                return _browserTab.GetDocument();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GetDocument被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GetDocumentErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetScroll()
        {
            try
            {
                // Each axis is read by a separate GetScroll call. ToString gives indented JSON
                // such as {"x": 0, "y": 120}.
                var scroll = new JObject { { "x", _browserTab.GetScroll("x") }, { "y", _browserTab.GetScroll("y") } };
                return scroll.ToString();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GetScroll被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GetScrollErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetTabDetail(string value = null)
        {
            try
            {
                // A null value is passed straight to the tab.
                return _browserTab.GetTabDetail(value);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GetTabDetail被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GetTabDetailErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetTitle()
        {
            try
            {
                // The title is looked up through the browser object by tab id, not through the tab
                // itself.
                return _zexplorer.Title(_browserTab.TabId);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GetTitle被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GetTitleErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetUrl()
        {
            try
            {
                // Resolved the same way as GetTitle, by tab id through the browser object.
                return _zexplorer.Url(_browserTab.TabId);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GetUrl被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GetUrlErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void GoBack()
        {
            try
            {
                _browserTab.GoBack();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GoBack被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GoBackErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void GoForward()
        {
            try
            {
                _browserTab.GoForward();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GoForward被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GoForwardErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool IsLoaded()
        {
            try
            {
                return _browserTab.IsLoaded();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.IsLoaded被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.IsLoadedErrorMessage, ex);
            }
        }
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Maximized()
        {
            try
            {
                _zexplorer.Maximized();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Maximized被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.MaximizedErrorMessage, ex);
            }
        }
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Minimized()
        {
            try
            {
                _zexplorer.Minimized();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Minimized被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.MinimizedErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string Navigate(string url, int timeout = 1000)
        {
            try
            {
                // The tab's Navigate call is made and an empty string is returned once it comes
                // back; a failure becomes NavigateErrorMessage.
                _browserTab.Navigate(url);
                return string.Empty;
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Navigate被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.NavigateErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ReLoad()
        {
            try
            {
                _browserTab.Reload();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Reload被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.ReLoadErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetCookies(string url, string name = null)
        {
            try
            {
                // The third argument is always null here.
                return _browserTab.GetCookies(url, name, null);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.GetCookies被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.GetCookiesErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void SetCookie(string url, string value)
        {
            try
            {
                _browserTab.SetCookie(url, value);
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one wraps the failure without logging it.
                throw new PluginException(eErrorMessageType.SetCookieErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RemoveCookie(string url, string name = "")
        {
            try
            {
                _browserTab.RemoveCookie(url, name);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.RemoveCookie被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.RemoveCookieErrorMesssage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Screenshot(string savePath = "")
        {
            try
            {
                // The tab is asked for its mouse position with an empty argument, and that
                // position is passed with savePath to ZExplorerNode.Screenshot.
                var mousePos = _browserTab.GetMousePosition("");
                ZExplorerNode.Screenshot(mousePos, savePath);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Screenshot被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.ScreenshotErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Scroll(string value)
        {
            try
            {
                // Expects a JSON object keyed by axis. For example, {"x":0,"y":300} scrolls only y
                // by 300. Zero or negative amounts are skipped, non-integer values parse to 0 and
                // are skipped too, and keys other than x and y are ignored.
                foreach (KeyValuePair<string, JToken> keyValue in JObject.Parse(value))
                {
                    int.TryParse(keyValue.Value.ToString(), out int scroll_num);
                    if (keyValue.Key == "x")
                    {
                        if (scroll_num > 0)
                        {
                            _browserTab.Scroll("x", scroll_num);
                        }
                    }
                    else if (keyValue.Key == "y")
                    {
                        if (scroll_num > 0)
                        {
                            _browserTab.Scroll("y", scroll_num);
                        }
                    }
                }   
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Scroll被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.ScrollErrorMessage, ex);
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Stop()
        {
            try
            {
                _browserTab.Stop();
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Stop被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.StopErrorMessage, ex);
            }
        }
        
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool Wait(int timeout = 10000)
        {
            try
            {
                // The tab's own result is returned, so false comes from the tab, not from this
                // wrapper.
                return _browserTab.Wait(timeout);
            }
            catch (Exception ex)
            {
                BrowserLog.Write("Action.Wait被搁置时发生了错误：", ex.StackTrace);
                throw new PluginException(eErrorMessageType.WaitErrorMessage, ex);
            }
        }
        
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string Acquire(string value, string mode="title", int index = 1, bool isActive = true)
        {
            try
            {
                // Always attaches afresh to _processId before searching, so the result does not
                // depend on the previously bound tab.
                _zexplorer = ZExplorer.CreateInstance(_processId);
                // "title" matches by title. Any other mode passes value as the second Acquire
                // argument instead.
                if (mode== "title") {
                    _browserTab = _zexplorer.Acquire(value, null);
                }
                else
                {
                    _browserTab = _zexplorer.Acquire(null,value);
                }
                if (isActive)
                {
                    // Called only when isActive is true; its return value is discarded.
                    _browserTab.IsActive();
                }
                _tabID = _browserTab.TabId;
                // Returns the same tab-detail JSON that Create returns.
                return _zexplorer.GetTabDetail(_browserTab.TabId).ToString();
            }
            catch (Exception ex)
            {
                // Failures are wrapped without being logged.
                throw new PluginException(eErrorMessageType.AcquireErrorMessage, ex);
            }
        }
        #endregion

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string Download(string selector, string saveFile = "", string fileName = "", int timeout = 10000)
        {
            // The element is looked up by its selector (older form), then clicked and its download saved.
            Active();
            // Always uses the older selector lookup, even for selectors that ElementExecutejs
            // would treat as "new_selector".
            ZExplorerNode.GetElementFromSelectorOld(selector, new Dictionary<string, object> { { "processId", _zexplorer.ProcessId } });
            // Acts on the element that the lookup above left in ZExplorerNode.
            return ZExplorerNode.ElementDownload(saveFile, fileName, timeout);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
            // A static call that does not touch _zexplorer or _browserTab, so no activation is
            // needed.
            return ZExplorerNode.DownloadUrl(downLoadUrl, saveFile, timeout);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool IsExistTab()
        {
            // True once any tab has been bound; it does not check that the tab is still open.
            return _browserTab != null;
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string StartCapture(string jsPath, string config = null, string url = null)
        {
            // StartCapture, StartConfig and CaptureScreenshot all throw NotSupport
            // unconditionally.
            throw new PluginException(eErrorMessageType.NotSupport);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string StartConfig(string jsPath, string config = null, string url = null)
        {
            throw new PluginException(eErrorMessageType.NotSupport);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover, int height)
        {
            throw new PluginException(eErrorMessageType.NotSupport);
        }

    } 
}
