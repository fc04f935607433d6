/*
 * Drives a Firefox window for the AbActionBase contract by delegating to the FireFox, FireFoxTab
 * and FireFoxNode helpers. Create, Acquire or Active must run first, because they fill the chrome
 * and chromeTab fields. Later actions work on those fields and throw FireFoxException with
 * Exit_Error when the one they need is null. Element actions first resolve a selector through
 * ExtractViewData and FireFoxNode, then call a node method; the version value carried by the
 * selector picks the newer or the older lookup. Close and CloseAll clear fields and set isClose,
 * which stops Active from attaching the shared tab again.
 */
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CYVARO.RPA.Plugin.FireFox
{
    /// <summary>
    /// Each instance keeps its own browser and tab references, so two instances can point at
    /// different tabs of the same browser.
    /// </summary>
    public class FireFoxAction : AbActionBase
    {
        /// <summary>
        /// Recorded by Create and Acquire once a tab has been obtained; the tab methods below read
        /// chromeTab.TabId directly.
        /// </summary>
        private int tabId;
        /// <summary>
        /// Browser-level handle used for title, url, window state and load checks. Create, Active
        /// and Acquire set or reconnect it, and CloseAll clears it.
        /// </summary>
        private FireFox chrome;
        /// <summary>
        /// Tab that every tab action targets; while it is null those actions throw Exit_Error
        /// instead of reaching the browser.
        /// </summary>
        private FireFoxTab chromeTab;
        /// <summary>
        /// Set by Close and CloseAll. From then on, Active reconnects the browser but leaves
        /// chromeTab null, while Acquire and Create still assign a tab.
        /// </summary>
        private bool isClose = false;


        #region 浏览器动作
        /// <summary>
        /// 实体拷贝
        /// </summary>
        /// <returns></returns>
        public override IActionBase GetActionBase(BrowserParams args)
        {
            // The new instance starts with no browser or tab attached, so Create, Acquire or
            // Active must run on it before any tab action.
            return new FireFoxAction();
        }

        /// <summary> 封装协议功能)
        /// 获取元素
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="scriptCode"></param>
        /// <param name="params"></param>
        /// <returns></returns>
        public override string ElementExecutejs(string selector, string scriptCode, string @params)
        {
            // 判断是否支持封装协议功能
            string ofullEle;
            string _guid;
            // Reads the selector's common properties; only the version value in _guid is used
            // afterwards, to choose the lookup path.
            ExtractViewData.SelectCommonProps(selector, out ofullEle, out _guid);

            // The CSS part is extracted from the full selector before selector is overwritten with
            // its reduced form, so these two calls cannot swap places.
            if (_guid.Equals("1.0"))
            {
                string _extractElement = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                FireFoxNode.GetElementFromSelector(selector, _extractElement, true, false);
            }
            else
            {
                // Any version value other than "1.0" falls back to the older lookup on the whole
                // selector string.
                FireFoxNode.GetElementFromSelectorOld(selector, true, false);
            }
            // The script call is given no element, so it depends on the lookup call just above
            // having run against the same selector.
            return FireFoxNode.Executejs(scriptCode, @params);
        }

        /// <summary>
        /// Starts Firefox from the path found in the registry, then polls until a tab reports
        /// loaded or timeout ms have passed. Each pass sleeps 100 ms, builds a new FireFox
        /// connection and takes the tab from the static FireFox.chromeTab. On success it maximizes
        /// the window and returns the tab detail as a string; otherwise it throws DomLoad_Error.
        /// Elapsed time is checked only at the top of a pass, so a pass that starts at 990 ms with
        /// timeout 1000 still runs its full connection and load waits.
        /// </summary>
        public override string Create(string url, int timeout = 1000)
        {
            string path = FireFox.FindChromePathInRegistry();
            // Without a url only the window flag is passed; a given url is wrapped in double
            // quotes so a url with spaces stays one argument.
            if (string.IsNullOrEmpty(url))
            {
                WindowCreateProcess.CreateProcess(path + " --window");
            }
            else
            {
                WindowCreateProcess.CreateProcess(path + " \"" + url + "\" --window");
            }
            //进行超时强制释放
            Stopwatch trace = new Stopwatch();
            trace.Start();
            while (trace.ElapsedMilliseconds <= timeout)
            {
                Thread.Sleep(100);
                try
                {
                    FireFoxNode.IsExecution();
                    chrome = new FireFox(1000);
                    // Read from the static field on FireFox rather than from the new instance, so
                    // it is whatever tab that shared field holds right now.
                    chromeTab = FireFox.chromeTab;
                    if (chromeTab != null)
                    {
                        if (chrome.IsLoaded(chromeTab.TabId, 1000))
                        {
                            trace.Stop();
                            // Maximized needs only chrome, which was set above, and it throws
                            // Exit_Error itself if chrome were null.
                            Maximized();
                            this.tabId = chromeTab.TabId;
                            return (chrome.GetTabDetail(chromeTab.TabId)).ToString();
                        }
                        else
                        {
                            NLogger.Default.Trace("创建浏览器失败");
                        }
                    }
                    else
                    {
                        NLogger.Default.Trace("创建Tab对象失败");
                    }
                }
                catch (Exception e)
                {
                    // A failed attempt is only logged; the loop then tries again until the timeout
                    // runs out.
                    NLogger.Default.Error("创建浏览器异常:" + e.Message);
                }
            }
            FireFoxNode.IsExecution();
            throw new FireFoxException(eErrorMessageType.DomLoad_Error, eComponentType.PluginAdapter);
        }

        /// <summary>
        /// 下载文件(后续添加执行命令的方式)
        /// </summary>
        /// <returns></returns>
        public override string Download(string selector, string saveFile = "", string fileName = "", int timeout = 10000)
        {
            // 判断是否支持封装协议功能
            string ofullEle;
            string _guid;
            // Same selector resolution as ElementExecutejs: "1.0" takes the CSS-part lookup, and
            // any other value takes the older one.
            ExtractViewData.SelectCommonProps(selector, out ofullEle, out _guid);

            if (_guid.Equals("1.0"))
            {
                string _extractElement = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                FireFoxNode.GetElementFromSelector(selector, _extractElement, true, false);
            }
            else
            {
                FireFoxNode.GetElementFromSelectorOld(selector, true, false);
            }
            // Downloads through the element the preceding lookup selected; empty saveFile and
            // fileName are passed through unchanged.
            return FireFoxNode.ElementDownload(saveFile, fileName, timeout);
        }

        public override string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
            // Needs no attached tab, because the url goes straight to FireFoxNode without a check
            // on chromeTab.
            return FireFoxNode.DownloadUrl(downLoadUrl, saveFile, timeout);
        }

        /// <summary>
        /// 执行js
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <param name="scriptCode"></param>
        /// <param name="params"></param>
        /// <returns></returns>
        public override string Executejs(string title, string url, string scriptCode, string @params)
        {
            string response = null;
            if (chromeTab != null)
            {
                // Built on the current tab with an empty selector string and used for both script
                // calls below.
                FireFoxElement element = new FireFoxElement(chromeTab, "");
                // scriptCode must be a JavaScript function expression: it is first assigned to a
                // page variable named scriptCode and then invoked as scriptCode(...), with the 100
                // ms pause between the two calls.
                string _code = string.Format("scriptCode={0}", scriptCode);
                element.Executejs(_code);
                Thread.Sleep(100);
                if (string.IsNullOrEmpty(@params))
                {
                    response = element.Executejs(string.Format("scriptCode()"));
                }
                else
                {
                    // params is split on commas; a piece that parses as int is passed as a number
                    // and any other piece as a double-quoted string. Example: "3,abc" becomes
                    // scriptCode(3,"abc"), and " 7" becomes 7 because int.TryParse accepts
                    // surrounding whitespace.
                    string[] intArr = @params.Split(',');
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
                    sb.Append("scriptCode(");
                    for (int i = 0; i < intArr.Length; i++)
                    {
                        int s = 0; //判断是否数字
                        if (int.TryParse(intArr[i], out s))
                        {
                            // A comma follows every argument except the last, so the call text
                            // stays a valid argument list.
                            if (i != intArr.Length - 1)
                            {
                                sb.Append(s.ToString() + ",");
                            }
                            else
                            {
                                sb.Append(s);
                            }
                        }
                        else
                        {
                            if (i != intArr.Length - 1)
                            {
                                sb.Append("\"" + intArr[i] + "\",");
                            }
                            else
                            {
                                sb.Append("\"" + intArr[i] + "\"");
                            }
                        }
                    }
                    sb.Append(")");
                    response = element.Executejs(sb.ToString());
                }
                return response;
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 获取到Cookie值(URL中获取)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public override string GetCookies(string url, string name = null)
        {
            if (chromeTab != null)
            {
                // name and a null third argument go to the tab unchanged; a null name is passed
                // through as well.
                return chromeTab.GetCookies(url, name, null);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 获取到整个Document
        /// </summary>
        /// <returns></returns>
        public override string GetDocument()
        {
            if (chromeTab != null)
            {
                return chromeTab.GetDocument();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 获取当前滚动条
        /// </summary>
        /// <returns></returns>
        public override string GetScroll()
        {
            if (chromeTab != null)
            {
                // The two offsets are read in separate calls, so if the page scrolls between them
                // they can come from different moments.
                return new JObject()
                {
                    {"scrollTop",chromeTab.GetScroll("top")},
                    {"scrollLeft",chromeTab.GetScroll("left")}
                }.ToString();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 获取到当前Tab
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override string GetTabDetail(string value = null)
        {
            if (chromeTab != null)
            {
                return chromeTab.GetTabDetail(value);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 获取当前页面标题
        /// </summary>
        /// <returns></returns>
        public override string GetTitle()
        {
            // Needs both fields, because the title is looked up through chrome by the tab's id.
            if (chrome != null && chromeTab != null)
            {
                return chrome.Title(chromeTab.TabId);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 获取当前URL
        /// </summary>
        /// <returns></returns>
        public override string GetUrl()
        {
            if (chrome != null && chromeTab != null)
            {
                return chrome.Url(chromeTab.TabId);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 在浏览器的整个历史记录中向后跳转一个位置，等同于点击浏览器上的后退按钮
        /// </summary>
        public override void GoBack()
        {

            if (chromeTab != null)
            {
                chromeTab.GoBack();
                return;
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 在浏览器的整个历史记录中向前跳转一个位置，等同于点击浏览器上的前进按钮
        /// </summary>
        public override void GoForward()
        {

            if (chromeTab != null)
            {
                chromeTab.GoForward();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 是否加载完成
        /// </summary>
        /// <returns></returns>
        public override bool IsLoaded()
        {
            // Returns the tab's load state as a bool; unlike Wait, a page that is not loaded does
            // not make it throw.
            if (chromeTab != null)
            {
                return chromeTab.IsLoaded();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <returns></returns>
        public override void Minimized()
        {
            // Window actions need only chrome, so they still work after Close, which clears
            // chromeTab but keeps chrome.
            if (chrome != null)
            {
                chrome.Minimized();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 最大化
        /// </summary>
        /// <returns></returns>
        public override void Maximized()
        {
            if (chrome != null)
            {
                chrome.Maximized();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 启动浏览器导航，并执行url跳转
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public override string Navigate(string url, int timeout = 1000)
        {
            if (chrome != null && chromeTab != null)
            {
                chromeTab.Navigate(url);
                // Waits on the tab it navigated (a driver that only went through Active has no
                // stored tabId). The result of the load wait is ignored, so a page that has not
                // loaded after the timeout still returns its tab detail.
                chrome.IsLoaded(chromeTab.TabId, timeout);
                return (chrome.GetTabDetail(chromeTab.TabId)).ToString();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 刷新浏览器
        /// </summary>
        /// <returns></returns>
        public override void ReLoad()
        {
            if (chromeTab != null)
            {
                chromeTab.Reload();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 移除Cookie
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public override void RemoveCookie(string url, string name = "")
        {
            if (chromeTab != null)
            {
                chromeTab.RemoveCookie(url, name);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 浏览器截图
        /// </summary>
        public override void Screenshot(string savePath = "")
        {
            if (chromeTab != null)
            {
                // The window is found by its current title, so GetTitle runs first and can itself
                // throw Exit_Error if chrome is null even though chromeTab is set.
                FireFoxNode.WebBrowserScreenshot(GetTitle(), savePath);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 设置滚动条位置
        /// </summary>
        /// <returns></returns>
        public override void Scroll(string value)
        {

            if (chromeTab != null)
            {
                try
                {
                    // value must be a JSON object such as {"scrollTop":200,"scrollLeft":0}; keys
                    // other than these two are ignored.
                    JObject _scrollValue = JObject.Parse(value);
                    foreach (var item in _scrollValue)
                    {
                        int _value = 0;
                        // Values that are not integers become 0, and only positive values scroll.
                        // Example: {"scrollTop":"200","scrollLeft":-5} scrolls top to 200 and
                        // leaves left untouched.
                        _value = int.TryParse(item.Value.ToString(), out _value) ? _value : 0;

                        if (item.Key == "scrollTop")
                        {
                            if (_value > 0)
                                chromeTab.Scroll("top", _value);
                        }
                        else if (item.Key == "scrollLeft")
                        {
                            if (_value > 0)
                                chromeTab.Scroll("left", _value);
                        }
                    }
                }catch (Exception e)
                {
                    NLogger.Default.Error(e);
                    // The full exception is logged first; the caller receives a plain Exception
                    // that carries only the message, not a FireFoxException.
                    throw new Exception(e.Message);
                }
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }



        /// <summary>
        /// 设置Cookie
        /// </summary>
        /// <param name="url"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override void SetCookie(string url, string value)
        {

            if (chromeTab != null)
            {
                chromeTab.SetCookie(url, value);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 停止浏览器导航，并中止页面的任何进一步下载和资源加载。等同于点击浏览器的X号停止图标
        /// </summary>
        public override void Stop()
        {
            if (chromeTab != null)
            {
                chromeTab.Stop();
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 等待页面加载
        /// </summary>
        public override bool Wait(int timeout = 10000)
        {
            if (chromeTab != null)
            {
                // A load that times out throws DomLoad_Error instead of returning false, so a
                // normal return is true.
                if (chromeTab.Wait(timeout))
                    return true;
                else
                    throw new FireFoxException(eErrorMessageType.DomLoad_Error);
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }


        #endregion

        //===============================================================================//


        #region 调用配置文件

        public override string StartCapture(string jsPath, string config = null, string url = null)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// 调用配置文件
        /// </summary>
        /// <param name="jsPath"></param>
        /// <param name="config"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public override string StartConfig(string jsPath, string config = null, string url = null)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region 基类方法

        public override bool IsExistTab()
        {
            // Reports only whether a tab reference is held; it does not ask the browser whether
            // that tab still exists.
            return chromeTab != null;
        }

        public override void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover, int height)
        {
            throw new FireFoxException(eErrorMessageType.NotChrome_Error);
        }

        public override eGuiType GuiType => eGuiType.Firefox;

        #endregion
        #region 浏览器的独特动作
        public override void Close()
        {
            if (chromeTab != null)
            {
                // Closes the tab with argument 0 and then stops the static FireFox state. chrome
                // is kept, so window actions still work afterwards, but Active will not reattach a
                // tab.
                chromeTab.Close(0);
                //清除浏览器
                FireFox.Stop();

                isClose = true;
                chromeTab = null;
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// 关闭所有浏览器
        /// </summary>
        public override void CloseAll()
        {
            if (chrome != null)
            {
                // Clears both fields, so afterwards Create, Acquire or Active must rebuild chrome;
                // because isClose stays set, Active alone will not restore chromeTab.
                chrome.CloseAll(1000);

                //清除浏览器
                FireFox.Stop();

                isClose = true;
                chromeTab = null;
                chrome = null;
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error);
            }
        }

        /// <summary>
        /// Runs commands in a hidden cmd.exe on a background task and returns at once, with no
        /// result or error reported back. It switches to the drive of path, changes to path, then
        /// writes processName joined directly to command, so command must start with its own
        /// separator. Example: path "D:\Tools", processName "app.exe" and command " -x" write "c:
        /// ", "D:", "cd D:\Tools" and "app.exe -x".
        /// </summary>
        public void StartProcessByCmd(string path, string processName, string command)
        {
            Task.Run(() =>
            {
                Process p = new Process();
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // cmd is switched to C: first; a path on another drive has its two-letter drive
                // prefix written before cd, because cd alone does not change the current drive.
                p.StandardInput.WriteLine("c: ");
                if (path.StartsWith("C:") || path.StartsWith("c:"))
                {
                    p.StandardInput.WriteLine("cd " + path);
                }
                else
                {
                    var s = path.Substring(0, 2);
                    p.StandardInput.WriteLine(s);
                    p.StandardInput.WriteLine("cd " + path);
                }
                p.StandardInput.WriteLine(processName + command);
                p.StandardInput.AutoFlush = true;
                p.Close();
                p.Dispose();
            });

        }


        /// <summary>
        /// 激活浏览器
        /// </summary>
        public override void Active()
        {
            // Reconnects the existing chrome or builds a new one, then takes the shared
            // FireFox.chromeTab unless Close or CloseAll has run.
            FireFoxNode.IsExecution();
            if (chrome != null)
            {
                chrome.ReConnection(1000);
                if (!isClose)
                {
                    chromeTab = FireFox.chromeTab;
                }
            }
            else
            {
                chrome = new FireFox(1000);
                if (!isClose)
                {
                    chromeTab = FireFox.chromeTab;
                }
            }
        }

        /// <summary>
        /// Builds a new FireFox connection and looks for the index-th tab whose mode property
        /// ("title" by default) matches value. It tries an "equal" match first and a "regular"
        /// match second, and an empty mode asks for the first tab with no criteria. Any failure,
        /// including no tab found, which makes the next use of chromeTab throw, surfaces as
        /// Exit_Error wrapping the cause.
        /// </summary>
        public override string Acquire(string value, string mode = "title", int index = 1, bool isActive = true)
        {
            try
            {
                FireFoxNode.IsExecution();
                chrome = new FireFox(10);
                if (!string.IsNullOrEmpty(mode))
                {
                    chromeTab = chrome.Acquire(value, mode, "equal", index);

                    if (chromeTab == null)
                    {
                        chromeTab = chrome.Acquire(value, mode, "regular", index);
                    }
                }
                else
                {
                    chromeTab = chrome.Acquire(string.Empty, string.Empty, "", 1);
                }

                if (isActive)
                {
                    chromeTab.IsActive();
                }
                this.tabId = chromeTab.TabId;

                return (chrome.GetTabDetail(chromeTab.TabId)).ToString();
            }
            catch (Exception e)
            {
                throw new FireFoxException(eErrorMessageType.Exit_Error, e);
            }

        }




        #endregion
    }
}
