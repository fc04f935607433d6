/*
 * Drives a browser for automation: it attaches to an open window or launches one, then runs page
 * operations on the tab held in _currentTab. Acquire, Create and Active fill _inspector and
 * _currentTab, and most other members throw NotOpenWebPageType when the tab or host is missing, so
 * one of them must run first. Close and CloseAll clear the tab and set _closeAll, after which
 * Active no longer takes the active tab. Element lookups and file work go through the static
 * UiElementNode helpers. Full-page screenshots are taken as strips through ExecuteCdp and stitched
 * together in MergeImages.
 */
using CYVARO.RPA.WebBrowser.Common;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.Core.Commons;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClientShutdown;
using AutomationErrors;
using DesktopAutomation;

namespace CYVARO.RPA.Plugin.Chrome
{
    public class ChromeAction : AbActionBase
    {
        /// <summary>
        /// Browser host set by Acquire, Active or Create, and cleared only by CloseAll; GetTitle,
        /// GetUrl, Navigate, Minimized and Maximized need it non-null.
        /// </summary>
        private BrowserHost _inspector;
        /// <summary>
        /// Tab that page-level calls act on; null until a tab is acquired, and after Close or
        /// CloseAll.
        /// </summary>
        private BrowserTab _currentTab;
        /// <summary>
        /// Set by Close and CloseAll, and no method in this class clears it, so after a close
        /// Active leaves _currentTab as it is instead of taking BrowserHost.ActiveTab.
        /// </summary>
        private bool _closeAll = false;
        public override eGuiType GuiType => eGuiType.ChromeBrowser;

        /// <summary>
        /// Ignores args and returns a fresh instance, so each returned action starts with no host
        /// or tab of its own.
        /// </summary>
        public override IActionBase GetActionBase(BrowserParams args)
        {
            return new ChromeAction();
        }

        public override string ElementExecutejs(string selector, string scriptCode, string @params)
        {
            var prefix = string.Empty;
            var realValue = string.Empty;
            ExtractViewData.SelectCommonProps(selector, out prefix, out realValue);
            // A "1.0" selector is split into its CSS part and the remaining selector before the
            // lookup. Either branch must run before SendElementValue, which acts on the node found
            // here.
            if (realValue.Equals("1.0"))
            {
                string cssStr = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                UiElementNode.FindNode(selector, cssStr, true, false);
            }
            else UiElementNode.FindNodeByLocator(selector, true, false);
            return UiElementNode.SendElementValue(scriptCode, @params);
        }

        /// <summary>
        /// Returns the window ID of the tab that matches value under mode, searching up to two
        /// window classes; index picks among several matches.
        /// </summary>
        public override string Acquire(string value, string mode = "title", int index = 1, bool isActive = true)
        {
            try
            {
                UiElementNode.VerifyEnvironment();
                _inspector = new BrowserHost(10);
                if (!string.IsNullOrEmpty(mode))
                {
                    // If no tab is found under the first window class, the search is repeated with
                    // the second class before giving up.
                    _currentTab = _inspector.GetChrome(value, mode, "Chrome_WidgetWin_1", index);
                    if (_currentTab == null)
                    {
                        _currentTab = _inspector.GetChrome(value, mode, "Intermediate D3D Window", index);
                    }
                }
                else
                {
                    // An empty mode skips matching and passes empty criteria with index 1.
                    _currentTab = _inspector.GetChrome("", "", "", 1);
                }
                if (_currentTab == null)
                    throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
                if (isActive)
                {
                    _currentTab.IsActive();
                }
                return _inspector.GetWindowId(_currentTab.TabId).ToString();
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found exception thrown above, comes out as
                // NotOpenWebPageType with the cause attached.
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType, ex);
            }
        }

        /// <summary>
        /// Keeps an existing host after waiting up to 1000 for load, or creates one with 1000, then
        /// takes the host's active tab unless a close has happened.
        /// </summary>
        public override void Active()
        {
            UiElementNode.VerifyEnvironment();
            if (_inspector != null)
            {
                _inspector.WaitLoad(1000);
                if (!_closeAll)
                {
                    _currentTab = BrowserHost.ActiveTab;
                }
            }
            else
            {
                _inspector = new BrowserHost(1000);
                if (!_closeAll)
                {
                    _currentTab = BrowserHost.ActiveTab;
                }
            }
        }

        /// <summary>
        /// Closes the current tab and the shared host instance but keeps _inspector, so Minimized
        /// and Maximized still find a host afterwards.
        /// </summary>
        public override void Close()
        {
            if (_currentTab != null)
            {
                _currentTab.Close(0);
                BrowserHost.CloseInstance();
                _closeAll = true;
                _currentTab = null;
            }
            else throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
        }

        /// <summary>
        /// Waits up to 1000 for the browser to exit, then drops both the host and the tab; a later
        /// call needs Acquire, Create or Active again.
        /// </summary>
        public override void CloseAll()
        {
            if (_inspector != null)
            {
                _inspector.WaitChromeExit(1000);
                BrowserHost.CloseInstance();
                _closeAll = true;
                _currentTab = null;
                _inspector = null;
            }
            else throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
        }

        /// <summary>
        /// Runs on a background task and returns at once, without waiting for the command or
        /// reading its output.
        /// </summary>
        public void StartProcessByCmd(string path, string processName, string command)
        {
            Task.Run(() =>
            {
                Process p = new Process();
                p.StartInfo.FileName = @"cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.StandardInput.WriteLine(@"H:");
                // Paths on these two drives use cd /d; any other path switches drive with its
                // first two characters, e.g. "E:\tools" writes "E:" and then "cd E:\tools".
                if (path.StartsWith(@"C:") || path.StartsWith(@"D:"))
                    p.StandardInput.WriteLine(@"cd /d " + path);
                else
                {
                    string driveStr = path.Substring(0, 2);
                    p.StandardInput.WriteLine(driveStr);
                    p.StandardInput.WriteLine(@"cd " + path);
                }

                // processName and command are joined with no space between them, so any separator
                // must already be part of command.
                p.StandardInput.WriteLine(processName + command);
                p.StandardInput.AutoFlush = true;

                p.Close();
                p.Dispose();
            });
        }

        /// <summary>
        /// Materialises the IDs with ToList, so a stored result stays a fixed snapshot while Create
        /// compares it with later lists.
        /// </summary>
        private IEnumerable<int> GetAllBrowser()
        {
            var result = _inspector.GetCount()
                .Select(x => (int) x).ToList();
            return result;
        }


        /// <summary>
        /// Snapshots the browser IDs that exist before a launch; returns null, with bri null, when
        /// no tab is open or setup fails.
        /// </summary>
        private IEnumerable<int> BeginDetach(int timeout, out BrowserHost bri)
        {
            try
            {
                UiElementNode.VerifyEnvironment();
                NLogger.Default.Info($"开启调试:");
                try
                {
                    // When called as BeginDetach(timeout, out _inspector), bri aliases the field,
                    // so GetAllBrowser below already sees this new host.
                    bri = new BrowserHost(timeout);
                    if (BrowserHost.ActiveTab == null || BrowserHost.ActiveTab.TabId < 1)
                    {
                        throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
                    }
                    var browserList = GetAllBrowser();
                    if (browserList.Count() < 1)
                    {
                        throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
                    }

                    return browserList;
                }
                catch (Exception exception)
                {
                    NLogger.Default.Error("Browser2 初始化失败", exception);
                    throw;
                }
            }
            catch
            {
                // The inner catch logs and rethrows, and this catch turns every failure into a
                // null result instead of an exception.
                bri = null;
                return null;
            }
        }

        /// <summary>
        /// Launches the browser, then polls every 100 for the new tab until timeout, maximises its
        /// window and returns its window ID; on timeout it throws GuiTimeout.
        /// </summary>
        public override string Create(string url, int timeout = 1000)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // A null snapshot means no browser was open; the loop then builds a host itself and
            // takes the active tab without comparing IDs.
            var before = new { detach = BeginDetach(timeout, out _inspector) };
            var path = BrowserHost.Instance_File_Path();
            if (string.IsNullOrEmpty(url))
            {
                WindowCreateProcess.CreateProcess(path + " --no-first-run --start-maximized --always-authorize-plugins --disable-popup-blocking");
            }
            else
            {
                // Double quotes in url become %22 so the address stays one quoted argument; a url
                // of a"b is passed as "a%22b".
                WindowCreateProcess.CreateProcess(path +
                    " --no-first-run --start-maximized --always-authorize-plugins --disable-popup-blocking --extensions-on-chrome-urls \"" + url.Replace("\"", "%22") + "\"");
            }
            UiElementNode.LastWindowTitle = string.Empty;
            UiElementNode.PendingTitle = url;

            // The stopwatch started before the launch, so timeout covers both starting the process
            // and waiting for the tab.
            while (sw.ElapsedMilliseconds <= timeout)
            {
                Thread.Sleep(100);
                try
                {
                    if (before.detach == null)
                    {
                        UiElementNode.VerifyEnvironment();
                        _inspector = new BrowserHost(timeout);
                    }

                    _currentTab = BrowserHost.ActiveTab;
                    if (_currentTab != null)
                    {
                        if (before.detach != null)
                        {
                            var now = GetAllBrowser();
                            // While every current ID was already in the snapshot, the new window
                            // is not up yet and the loop keeps polling.
                            if (now.All(x => before.detach.Contains(x)))
                            {
                                NLogger.Default.Trace($"地址:{string.Join(",", before.detach)}");
                                continue;
                            }
                            // The first ID absent from the snapshot becomes the active tab; e.g.
                            // snapshot {3,5} and now {3,5,8} selects 8.
                            var last = now.FirstOrDefault(x => !before.detach.Contains(x));
                            NLogger.Default.Trace($"last:{last}");
                            BrowserHost.SetTabId(last);
                            _currentTab = BrowserHost.ActiveTab;
                        }

                        // If the tab is not ready within 1000 the loop retries while time remains;
                        // any exception in a pass is logged and also retried.
                        if (_inspector.WaitTabCreated(_currentTab.TabId, 1000))
                        {
                            Maximized();

                            var result = _inspector.GetWindowId(_currentTab.TabId).ToString();
                            sw.Stop();
                            return result;
                        }
                        NLogger.Default.Trace($"urltab都为空则抛异常");
                        continue;
                    }
                    NLogger.Default.Trace($"tab为空");
                }
                catch (Exception e)
                {
                    NLogger.Default.Error($"报错啦：" + e.Message);
                    continue;
                }
            }
            UiElementNode.VerifyEnvironment();
            throw new AutomationErrorException(eErrorMessageType.GuiTimeout,
                eComponentType.WebBrowser);
        }

        /// <summary>
        /// Finds the element the same way as ElementExecutejs, then waits up to timeout for the
        /// downloaded file and returns what WaitForDownloadedFile gives back.
        /// </summary>
        public override string Download(string selector, string saveFile = "", string fileName = "",
            int timeout = 10000)
        {
            var prefix = string.Empty;
            var realValue = string.Empty;
            ExtractViewData.SelectCommonProps(selector, out prefix, out realValue);
            if (realValue.Equals("1.0"))
            {
                string cssStr = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                UiElementNode.FindNode(selector, cssStr, true, false);
            }
            else UiElementNode.FindNodeByLocator(selector, true, false);

            return UiElementNode.WaitForDownloadedFile(saveFile, fileName, timeout);
        }

        /// <summary>
        /// Needs no open tab; the copy is handled entirely by UiElementNode.
        /// </summary>
        public override string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
            return UiElementNode.CopyDownloadedFile(downLoadUrl, saveFile, timeout);
        }

        /// <summary>
        /// The first call defines the page function _rpa_callback_function as scriptCode. The
        /// second call calls it with the comma-separated parameters as arguments. Parts
        /// that parse as int are passed as numbers; every other part is wrapped in double quotes
        /// without escaping.
        /// </summary>
        public override string Executejs(string title, string url, string scriptCode, string @params)
        {
            if (_currentTab != null)
            {
                ElementOperations executeJS = new ElementOperations(_currentTab, "");
                var js = String.Format("window._rpa_callback_function={0}", scriptCode);
                executeJS.Executejs(js);
                // The short pause comes between defining the function and calling it.
                Thread.Sleep(100);
                if (String.IsNullOrEmpty(@params))
                {
                    return executeJS.Executejs("_rpa_callback_function()");
                }
                else
                {
                    // Splits on every comma, so a value cannot contain one; e.g. "5,abc,,7" builds
                    // _rpa_callback_function(5,"abc","",7).
                    String[] parms = @params.Split(',');
                    StringBuilder sb = new StringBuilder(256);
                    sb.Append("_rpa_callback_function(");
                    for (int i = 0; i < parms.Length; i++)
                    {
                        int param;
                        if (int.TryParse(parms[i], out param))
                        {
                            if (i != (parms.Length - 1))
                                sb.Append(param.ToString() + ",");
                            else
                                sb.Append(param);
                        }
                        else
                        {
                            if (i != (parms.Length - 1))
                                sb.Append("\"" + parms[i] + "\",");
                            else
                                sb.Append("\"" + parms[i] + "\"");
                        }
                    }
                    sb.Append(")");
                    return executeJS.Executejs(sb.ToString());
                }
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override string GetCookies(string url, string name = null)
        {
            if (_currentTab != null)
            {
                return _currentTab.GetCookies(url, name, null);
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override string GetDocument()
        {
            if (_currentTab != null)
            {
                return _currentTab.GetDocument();
            }

            throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
        }

        /// <summary>
        /// Returns a JSON object whose topValue holds the top offset and whose downValue holds the
        /// left offset; Scroll reads the same two keys back.
        /// </summary>
        public override string GetScroll()
        {
            if (_currentTab != null)
            {
                var newObject = new JObject
                {
                    {"topValue", _currentTab.GetScroll("top")},
                    {"downValue", _currentTab.GetScroll("left")}
                };
                return newObject.ToString();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override string GetTabDetail(string value = null)
        {
            if (_currentTab != null)
            {
                return _currentTab.GetTabDetail(value);
            }

            throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
        }

        /// <summary>
        /// Needs both the host and the tab because the title is looked up on the host by tab ID;
        /// GetUrl follows the same rule.
        /// </summary>
        public override string GetTitle()
        {
            if (_inspector != null && _currentTab != null)
            {
                return _inspector.GetTitle(_currentTab.TabId);
            }

            throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
        }

        public override string GetUrl()
        {
            if (_inspector != null && _currentTab != null)
            {
                return _inspector.GetUrl(_currentTab.TabId);
            }

            throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
        }

        public override void GoBack()
        {
            if (_currentTab != null)
            {
                _currentTab.GoBack();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override void GoForward()
        {
            if (_currentTab != null)
            {
                _currentTab.GoForward();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override bool IsLoaded()
        {
            if (_currentTab != null)
            {
                return _currentTab.IsLoaded();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override void Minimized()
        {
            if (_inspector != null)
            {
                _inspector.MinimizeWebBrowser();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override void Maximized()
        {
            if (_inspector != null)
            {
                _inspector.MaximizeWebBrowser();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override string Navigate(string url, int timeout = 1000)
        {
            if (_inspector != null && _currentTab != null)
            {
                _currentTab.Navigate(url);
                // Waits on the tab it navigated, which is also the one a driver that only went
                // through Active holds. The result of the wait is ignored, so a timeout does not
                // raise an error.
                _inspector.WaitTabCreated(_currentTab.TabId, timeout);
                var result = _inspector.GetWindowId(_currentTab.TabId).ToString();
                return result;
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override void ReLoad()
        {
            if (_currentTab != null)
            {
                _currentTab.Reload();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override void RemoveCookie(string url, string name = "")
        {
            if (_currentTab != null)
            {
                _currentTab.RemoveCookie(url, name);
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }


        /// <summary>
        /// The capture target is found through the current tab's title, so it throws whenever
        /// GetTitle does.
        /// </summary>
        public override void Screenshot(string savePath = "")
        {
            if (_currentTab != null)
            {
                UiElementNode.CaptureToFile(GetTitle(), savePath);
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        /// <summary>
        /// Always returns true, so CaptureElement always attaches emulation before measuring the
        /// page.
        /// </summary>
        private bool CheckAndSetDeviceEmulation()
        {
            return true;
        }

        /// <summary>
        /// Takes a full-page screenshot: the viewport is resized to the page's content size, the
        /// page is shot in strips of waitMillSeconds pixels, and MergeImages stitches the strips
        /// into one bitmap.
        /// </summary>
        private Bitmap CaptureElement(int windowID, int waitMillSeconds = 1000)
        {
            try
            {
                // The key from the tab semaphore is passed to the emulation attach, and the
                // finally block releases the semaphore even when a step throws.
                var key = _currentTab.TabSemaphroteAcquire(windowID, 5000, null);
                var enabledDeviceEmulation = CheckAndSetDeviceEmulation();
                if (enabledDeviceEmulation)
                {
                    _currentTab.TabEmulationAttach(windowID, 1500, 5000, 30000, key);
                }
                _currentTab.ExecuteCdp("Page.enable", new JObject { { "enable", false } }, 5000);
                // contentSize gives the whole page's size, not only the visible part, which is
                // what lets a single override show the full page.
                var metrics = _currentTab.ExecuteCdp("Page.getLayoutMetrics", new JObject(), 5000);
                var width = metrics[@"contentSize"].Value<int>("width");
                var height = metrics[@"contentSize"].Value<int>("height");
                // The script result is a JavaScript number such as "1.25", read with the invariant
                // culture's decimal point.
                var ratio = decimal.Parse(_currentTab.ExecuteScript("window.devicePixelRatio"), System.Globalization.CultureInfo.InvariantCulture);
                _currentTab.ExecuteCdp("Page.stopLoading", new JObject(), 5000);
                // Setting the viewport to the content size at the device ratio lets each strip
                // below be clipped from a page that is fully laid out.
                _currentTab.ExecuteCdp("Page.setDeviceMetricsOverride", new JObject
                {
                    { "height", height },
                    { "width", width },
                    { "deviceScaleFactor", ratio },
                    { "mobile", false }
                }, 5000);
                // Fixed pause after the resize before the first strip is captured.
                Thread.Sleep(1000);



                // Strip count is height divided by strip height, rounded up; e.g. height 2500 with
                // 1000 gives 3 strips at y 0, 1000 and 2000, the last one 500 high.
                var chunkArr = Enumerable.Range(0, (int)Math.Ceiling((decimal)height / waitMillSeconds)).ToList();
                var binaryResult = Enumerable.Select(chunkArr, (x) =>
                {
                    var base64 = _currentTab.ExecuteCdp("Page.captureScreenshot", new JObject { { "format", "png" }, { "quality", 100 }, { "fromSurface", true }, { "clip", new JObject { { "x", 0 }, { "y", x * waitMillSeconds }, { "width", width }, { "height", Math.Min(waitMillSeconds, height - x * waitMillSeconds) }, { "scale", 1 } } } }, 30000).Value<string>("data");
                    return Convert.FromBase64String(base64);
                }).ToList();
                // An empty override resets the viewport after all strips are captured and before
                // the strips are merged.
                _currentTab.ExecuteCdp("Page.setDeviceMetricsOverride", new JObject(), 5000);
                return MergeImages(binaryResult, width, height, waitMillSeconds, ratio);
            }
            finally
            {
                _currentTab.TabSemaphroteRelease();
            }
        }

        private Image CaptureViewport()
        {
            // The driver returns a data URL, so the PNG prefix is removed before base64 decoding.
            // The image reads its stream for as long as it is used, so the stream is left open with it.
            var stream =
                new MemoryStream(Convert.FromBase64String(_currentTab.CaptureScreenshotByDriver(5000)
                    .ToString().Replace(@"data:image/png;base64,", "")));
            return Image.FromStream(stream);
        }

        /// <summary>
        /// cutRange 0 captures the visible viewport and 1 the whole page; the result goes to the
        /// clipboard, or to savePath when saveToClp is false.
        /// </summary>
        public override void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover,
            int height)
        {
            if (_currentTab != null)
            {
                Image image = null;
                try
                {
                    switch (cutRange)
                    {
                        case 0: //当前屏幕截图
                            image = CaptureViewport();
                            break;
                        case 1:
                            // height is passed through as the window ID that CaptureElement uses
                            // for the semaphore and emulation calls.
                            image = CaptureElement(height, 1000);
                            break;
                        default:
                            throw new AutomationErrorException(eErrorMessageType.EnumNotExistsType);
                    }

                    if (saveToClp)
                    {
                        UiCommon.ClipboardSetImage(image);
                    }
                    else
                    {
                        // An existing file with cover false returns without saving and without
                        // raising an error.
                        if (File.Exists(savePath) && !cover)
                            return;

                        image.Save(savePath);
                    }
                }
                catch (AutomationErrorException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new AutomationErrorException(eErrorMessageType.CommonScreenshotFailed, e);
                }
                finally
                {
                    if (image != null)
                        image.Dispose();
                }
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        /// <summary>
        /// Rounds up so that scaled sizes never lose a pixel; e.g. 801 at ratio 1.25 is 1001.25,
        /// which becomes 1002.
        /// </summary>
        private int MulCalSet(int source, decimal ratio)
        {
            return (int)Math.Ceiling((decimal)source * ratio);
        }

        /// <summary>
        /// Scales all sizes by ratio, then draws strip s at s times the scaled strip height,
        /// stretched to full width; with width 800, height 2500 and strips of 1000 at 1.25, the
        /// canvas is 1000 by 3125 and the third strip is drawn at 2500 with height 625.
        /// </summary>
        public Bitmap MergeImages(IEnumerable<byte[]> images, int width, int height, int perHeight, decimal ratio)
        {
            Bitmap result = null;

            width = MulCalSet(width, ratio);
            height = MulCalSet(height, ratio);
            perHeight = MulCalSet(perHeight, ratio);
            try
            {
                result = new Bitmap(width, height);
                using (var canvas = Graphics.FromImage(result))
                {
                    // ToList forces the lazy Select to run while the canvas is still open; the
                    // false values it returns are thrown away.
                    var state = images.Select((o, s) =>
                    {
                        using (var stream = new MemoryStream(o))
                        using (var img = Image.FromStream(stream))
                        {
                            canvas.DrawImage(img, 0, s * perHeight, width,
                                Math.Min(perHeight, height - s * perHeight));
                        }

                        return false;
                    }).ToList();
                }

                return result;
            }
            catch
            {
                // On failure the partly drawn bitmap is disposed before rethrowing; on success the
                // caller owns and must dispose the result.
                result?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads a JSON object like the one GetScroll returns; topValue scrolls the top offset,
        /// downValue scrolls the left offset, and other keys are ignored.
        /// </summary>
        public override void Scroll(string value)
        {
            if (_currentTab != null)
            {
                try
                {
                    foreach (var item in JObject.Parse(value))
                    {
                        int curValue = 0;
                        // A value that does not parse as int becomes 0, and only positive values
                        // cause a scroll, so "0", "-5" or "abc" leave the page as it is.
                        int.TryParse(item.Value.ToString(), out curValue);
                        if (item.Key == "topValue")
                        {
                            if (curValue > 0)
                            {
                                _currentTab.Scroll("top", curValue);
                            }
                        }
                        else
                        {
                            if (item.Key == "downValue" && curValue > 0)
                            {
                                _currentTab.Scroll("left", curValue);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error(ex);
                    // Invalid JSON or a scroll failure is logged, then rethrown as a plain
                    // Exception that carries only the message.
                    throw new Exception(ex.Message);
                }
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override void SetCookie(string url, string value)
        {
            if (_currentTab != null)
            {
                _currentTab.SetCookie(url, value);
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        public override void Stop()
        {
            if (_currentTab != null)
            {
                _currentTab.Stop();
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        /// <summary>
        /// Returns true only when the tab finishes within timeout, and throws GuiTimeout otherwise,
        /// so callers never see false.
        /// </summary>
        public override bool Wait(int timeout = 10000)
        {
            if (_currentTab != null)
            {
                if (_currentTab.Wait(timeout))
                    return true;
                else
                    throw new AutomationErrorException(eErrorMessageType.GuiTimeout);
            }
            else
            {
                throw new AutomationErrorException(eErrorMessageType.NotOpenWebPageType);
            }
        }

        /// <summary>
        /// 開始錄製
        /// </summary>
        public override string StartCapture(string jsPath, string config = null, string url = null)
        {

            // Only config is passed on; jsPath and url are not used here.
            return UiElementNode.ReadValueOf(config);
        }

        /// <summary>
        /// Delegates to UiElementNode with all three arguments and needs no open tab.
        /// </summary>
        public override string StartConfig(string jsPath, string config = null, string url = null)
        {
            return UiElementNode.CaptureSelectorText(jsPath, config, url);
        }

        /// <summary>
        /// 是否有当前chrome对象
        /// </summary>
        /// <returns></returns>
        public override bool IsExistTab()
        {
            return _currentTab != null;
        }
    }
}
