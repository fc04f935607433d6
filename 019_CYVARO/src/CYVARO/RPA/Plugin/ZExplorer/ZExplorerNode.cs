/*
 * Finds one web element in a browser process, either from a screen point or from a JSON selector,
 * and then works it in one of two ways: DOM calls on a ZExplorerElement, or real mouse and
 * keyboard input at its on-screen rectangle. The lookup methods fill static fields with the
 * browser, the tab, the element id, the tab title and the bounds. Every instance member reads
 * those same fields, so any node acts on whatever element the latest lookup found. Most actions
 * first require a non-empty id and then build a fresh ZExplorerElement from the tab and id for
 * each call. Physical input goes through MouseMove, which takes the element's screen rectangle
 * from GetRegion(3). The download helpers click the element or request a URL, poll the tab's
 * download records until a file shows up, and fill save dialogs found by their window titles.
 */
using ErrorHandling;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    public class ZExplorerNode : Selector, IGuiNode, IGuiNode_MouseExtension, IGuiNode_InputExtension, IGuiNode_GetElementSelectExtension
    {
        /// <summary>
        /// These three are static, so every instance shares them. Each lookup method sets them, and
        /// so does every constructor call, including the nodes that Parent and
        /// AutomationElementParent create with a null tab and element.
        /// </summary>
        private static ZExplorer _browser;
        private static ZExplorerTab _browserTab;
        private static ZExplorerElement _browserElement;

        /// <summary>
        /// Only the four-argument constructor sets this. NodeSelector uses it to look up the owning
        /// process's module path, so nodes made without it produce selectors with no path.
        /// </summary>
        internal AutomationElement SourceElement;

        /// <summary>
        /// Screen bounds of the current element. InspectNode writes it, and GetRegion cases 2 and 3
        /// overwrite it; the BoundingRectangle property returns whatever was written last, without
        /// refreshing.
        /// </summary>
        private static Rectangle _boundingRectangle;
        /// <summary>
        /// Title of the tab that GetElementFromSelector acquired. ClickOpenButton looks up a
        /// top-level window by this exact text, and ElementDownload passes it to GetMousePosition.
        /// </summary>
        private static string _caption = string.Empty;
        /// <summary>
        /// Browser-side id of the current element. When it is null or empty, nearly every action
        /// throws ElementDisableCode before it touches the tab.
        /// </summary>
        private static string userDefinedId;
        /// <summary>
        /// Per-instance cache of the selector that the tab builds from userDefinedId. It is filled
        /// on the first NodeSelector read and is not rebuilt if userDefinedId changes later.
        /// </summary>
        private string _nodeSelector;

        /// <summary>
        /// Writes all three arguments into the shared static fields. Creating any node therefore
        /// points every existing node at this browser, tab and element.
        /// </summary>
        public ZExplorerNode(AutomationElement automationElement, ZExplorer browser, ZExplorerTab browserTab, ZExplorerElement browserElement)
        {
            _browser = browser;
            _browserTab = browserTab;
            _browserElement = browserElement;
            SourceElement = automationElement;
        }

        /// <summary>
        /// Leaves SourceElement null. The lookup methods use this form, so their nodes give
        /// NodeSelector no process path.
        /// </summary>
        public ZExplorerNode(ZExplorer browser, ZExplorerTab browserTab, ZExplorerElement browserElement)
        {
            _browser = browser;
            _browserTab = browserTab;
            _browserElement = browserElement;
        }

        #region 基类方法及扩展方法

        /// <summary>
        /// Asks the browser process that owns the element which page element lies under the screen
        /// point. On a hit it records the id, bounds and tab in the static fields and returns a
        /// node holding the automation element. On a miss or any exception it returns false with
        /// node set to null.
        /// </summary>
        public static bool InspectNode(AutomationElement element, System.Drawing.Point point, out IGuiNode node)
        {
            node = null;
            try
            {
                BrowserLog.Write("ZExplorerNode.InspectNode: ", new { BrowserProcessId = element.Properties.ProcessId, Point = point });
                // A new ZExplorer is created for the element's process id on every inspection and
                // replaces the shared browser.
                _browser = ZExplorer.CreateInstance((int)element.Properties.ProcessId);
                // An empty or null id means no page element is under the point, and the method
                // returns false.
                userDefinedId = _browser.ElementFormPoint(new System.Drawing.Point(point.X, point.Y));
                BrowserLog.Write("ZExplorerNode.InspectNode: ", userDefinedId);
                if (!string.IsNullOrEmpty(userDefinedId))
                {
                    _boundingRectangle = _browser.GetElementBounding(point, userDefinedId);
                    _browserTab = _browser.BrowserTab;
                    node = new ZExplorerNode(element, _browser, _browserTab, null);
                    return true;
                }
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from reading the process id or from the browser calls, is
                // logged and reported as no match instead of being thrown.
                NLogger.Default.Error("ZExplorerNode.InspectNode: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Older selector lookup that reads the JSON as an untyped token array. It picks a tab from
        /// the url and title of the first entry, waits for load, and resolves the element id with a
        /// CSS query, falling back to the plain selector query.
        /// </summary>
        public static IGuiNode GetElementFromSelectorOld(string selector, object extend = null)
        {
            try
            {
                _browser = ZExplorer.CreateInstance(Extension.GetProcessId(extend));
                JToken jArray = (JToken)JsonHelper.JsonDesByNewtonJson(selector);
                BrowserLog.Write("ZExplorerNode.GetElementFromSelector: ", jArray);
                // Every branch ends in break, so only the first array entry is ever examined.
                foreach (var item in jArray)
                {
                    // When both url and title are present, the tab must match both. Otherwise url
                    // alone is tried, then title alone, and an entry with neither acquires with no
                    // filter at all.
                    if (!string.IsNullOrWhiteSpace(item.Value<string>("url")) && !string.IsNullOrWhiteSpace(item.Value<string>("title")))
                    {
                        if (string.IsNullOrEmpty(item.Value<string>("url").ToString()) || string.IsNullOrEmpty(item.Value<string>("title").ToString()))
                        {
                            break;
                        }

                        _browserTab = _browser.Acquire(item.Value<string>("title").ToString(), item.Value<string>("url").ToString());
                        break;
                    }
                    if (!string.IsNullOrEmpty(item.Value<string>("url")))
                    {
                        _browserTab = _browser.Acquire(null, item.Value<string>("url").ToString());
                        break;
                    }
                    if (!string.IsNullOrEmpty(item.Value<string>("title")))
                    {
                        _browserTab = _browser.Acquire(item.Value<string>("title").ToString(), null);
                        break;
                    }
                    _browserTab = _browser.Acquire(null, null);
                    break;
                }

                // If the array is empty the loop body never runs, and _browserTab keeps whatever
                // tab an earlier call left there.
                if (_browserTab != null)
                {
                    _caption = _browser.Title(_browserTab.TabId);
                    // Passes 10000 and ignores the result, so the element query runs whether or
                    // not the page reports loaded.
                    _browser.IsLoaded(_browserTab.TabId, 10000);
                    // The whole selector JSON goes to the CSS query first. Any exception from it
                    // falls back to QuerySelector with the same text.
                    try
                    {
                        userDefinedId = _browserTab.QueryCssSelector(selector, 0, null);
                    }
                    catch (Exception)
                    {
                        userDefinedId = _browserTab.QuerySelector(selector, 0, null);
                    }

                    if (string.IsNullOrEmpty(userDefinedId))
                    {
                        throw new PluginException(eErrorMessageType.ElementDisableCode);
                    }

                    _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
                    _browserElement.ScrollIntoViewIfNeeded();
                    return new ZExplorerNode(_browser, _browserTab, null);
                }
                throw new PluginException(eErrorMessageType.NoSuchBrowserCode);
            }
            catch (PluginException)
            {
                throw;
            }
            catch (Exception inner)
            {
                BrowserLog.Write("ZExplorerNode.GetElementFromSelector: ", inner.StackTrace);
                throw new PluginException(eErrorMessageType.NoSuchBrowserCode, inner);
            }
        }

        /// <summary>
        /// Current selector lookup. It deserializes the JSON into SelectorProps, picks a tab from
        /// the first entry's props, waits for load, queries the element id, and scrolls the element
        /// into view. It returns a node without a SourceElement and throws PluginException on every
        /// failure.
        /// </summary>
        public static IGuiNode GetElementFromSelector(string selector, object extend = null)
        {
            try
            {
                _browser = ZExplorer.CreateInstance(Extension.GetProcessId(extend));
                var jValues = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);
                BrowserLog.Write("ZExplorerNode.GetElementFromSelector: ", jValues);
                // The tab is chosen by url only when Props[0] is named url, has a value, and is
                // marked accurate. Otherwise Props[1] is tried for title under the same rules. An
                // entry with fewer props, or an empty list, raises an index exception that ends up
                // as NoSuchBrowserCode.
                if (jValues[0].Props[0].Name == "url" && !string.IsNullOrEmpty(jValues[0].Props[0].Value) && jValues[0].Props[0].Accurate.As<bool>())
                {
                    _browserTab = _browser.Acquire(jValues[0].Props[0].Value, "url", jValues[0].Props[0].Pattern, 1);
                }
                else if (jValues[0].Props[1].Name == "title" && !string.IsNullOrEmpty(jValues[0].Props[1].Value) && jValues[0].Props[1].Accurate.As<bool>())
                {
                    _browserTab = _browser.Acquire(jValues[0].Props[1].Value, "title", jValues[0].Props[1].Pattern, 1);
                }
                else
                {
                    // With no accurate url or title, empty filters are passed and the browser
                    // picks the tab.
                    _browserTab = _browser.Acquire("", "", "", 1);
                }
                if (_browserTab != null)
                {
                    _caption = _browser.Title(_browserTab.TabId);
                    _browser.IsLoaded(_browserTab.TabId, 10000);
                    // The full selector JSON, not just the first entry, is sent to the tab query.
                    userDefinedId = _browserTab.QuerySelector(selector, 0, null);
                    if (string.IsNullOrEmpty(userDefinedId))
                    {
                        throw new PluginException(eErrorMessageType.ElementDisableCode);
                    }
                    _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
                    _browserElement.ScrollIntoViewIfNeeded();
                    // The returned node holds no element, but the shared id, tab and title set
                    // above are what its actions use.
                    return new ZExplorerNode(_browser, _browserTab, null);
                }
                throw new PluginException(eErrorMessageType.NoSuchBrowserCode);
            }
            catch (PluginException)
            {
                throw;
            }
            catch (Exception inner)
            {
                BrowserLog.Write("ZExplorerNode.GetElementFromSelector: ", inner.StackTrace);
                throw new PluginException(eErrorMessageType.NoSuchBrowserCode, inner);
            }
        }

        public string UserDefinedID => userDefinedId;

        public string Idx => "0";

        public string AutomationId => "";

        public string ClassName => ZExplorer.ClassName;

        /// <summary>
        /// Returns the text after the last '/' in the id. For example, an id of html/body/div/input
        /// gives input, and an id with no slash is returned whole.
        /// </summary>
        public string ControlType
        {
            get
            {
                if (!string.IsNullOrEmpty(userDefinedId))
                {
                    string[] array = userDefinedId.Split('/');
                    if (array.Length != 0)
                    {
                        return array[array.Length - 1];
                    }

                    return "";
                }
                return "";
            }
        }

        /// <summary>
        /// Each read builds a fresh element from the shared tab and id and returns its name
        /// attribute. An empty id throws ElementDisableCode.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(userDefinedId))
                {
                    throw new PluginException(eErrorMessageType.ElementDisableCode);
                }
                _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
                return _browserElement.GetAttribute("name");
            }
        }

        public string Role => "";

        public string Description => "";

        public string ProcessName => "chrome";

        public string ProcessFullPath => "";

        /// <summary>
        /// The built selector is cached per instance, while the common props are added again on
        /// each read. Only nodes made by InspectNode have a SourceElement, so only they carry the
        /// process details.
        /// </summary>
        public string NodeSelector
        {
            get
            {
                if (string.IsNullOrEmpty(_nodeSelector))
                {
                    _nodeSelector = _browserTab.BuildSelector(userDefinedId);
                }
                string extraInfo = null;
                // The process id is read only when SourceElement exists. GetMainModuleFilepath
                // also hands back extraInfo, which goes into the common props together with the
                // path.
                string path = SourceElement == null ? null : ExtractViewData.GetMainModuleFilepath(SourceElement.Properties.ProcessId.Value, out extraInfo);
                return ExtractViewData.AddCommonProps(_nodeSelector, eGuiType.BROWSER
                    , path, null, null, null, extraInfo);
            }
        }

        public IntPtr WindowHandle => IntPtr.Zero;

        /// <summary>
        /// Builds a node with a null tab and element. The constructor writes those nulls into the
        /// shared fields, so tab-based calls on any node find no tab until a lookup runs again.
        /// </summary>
        public IGuiNode Parent => new ZExplorerNode(_browser, null, null);

        public IGuiNode AutomationElementParent => new ZExplorerNode(_browser, null, null);

        public Rectangle BoundingRectangle => _boundingRectangle;

        public List<IGuiNode> Children => null;

        public bool IsTopLevelWindow => false;

        /// <summary>
        /// Runs script against the current element and returns its result as text. The script is
        /// wrapped in an immediately called function, and a falsy result comes back as an empty
        /// string. Without a tab it throws NoSuchBrowserCode, and with an empty id it throws
        /// ElementDisableCode.
        /// </summary>
        public static string Executejs(string scriptCode, string @params)
        {
            if (_browserTab != null)
            {
                if (string.IsNullOrEmpty(userDefinedId))
                {
                    throw new PluginException(eErrorMessageType.ElementDisableCode);
                }
                ZExplorerElement browserElement = new ZExplorerElement(_browserTab, userDefinedId);
                // For example, scriptCode "return arguments[0]*2;" with @params "21" yields var
                // element = function(){return arguments[0]*2;}(21);return element?element:''; and
                // evaluates to 42. A result of 0 or null becomes ''.
                string params2 = "var element = function(){" + scriptCode + "}(" + @params + ");return element?element:'';";
                Thread.Sleep(100);
                return browserElement.Executejs(params2);
            }
            throw new PluginException(eErrorMessageType.NoSuchBrowserCode);
        }

        /// <summary>
        /// Does not check the id itself, but MouseMove calls GetRegion, which throws
        /// ElementDisableCode when the id is empty before the mouse moves.
        /// </summary>
        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.Click(MouseButton.Middle);
        }

        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.DoubleClick(MouseButton.Middle);
        }

        /// <summary>
        /// Places the cursor on the element's screen rectangle. cursorPos 0 is the center, 1
        /// top-left, 2 top-right, 3 bottom-left, 4 bottom-right and 5 a random point inside; the
        /// offsets are added to each corner and the center. Any other value leaves the cursor where
        /// it is.
        /// </summary>
        public void MouseMove(int cursorPos, int offsetX = 0, int offsetY = 0)
        {
            // The rectangle is fetched first for every cursorPos. This throws on an empty id or an
            // element with no size, even for values that then move nothing.
            Rectangle region = GetRegion(3);
            if (cursorPos == 0)
            {
                System.Drawing.Point clickablePoint = GetClickablePoint();
                Mouse.Position = new System.Drawing.Point(clickablePoint.X + offsetX, clickablePoint.Y + offsetY);
            }
            else if (cursorPos == 1)
            {
                Mouse.Position = new System.Drawing.Point(region.X + offsetX, region.Y + offsetY);
            }
            else if (cursorPos == 2)
            {
                // For example, region X 100, Y 200, Width 50, Height 20 with offsets 3 and -1 puts
                // the cursor at (153, 199).
                Mouse.Position = new System.Drawing.Point(region.X + region.Width + offsetX, region.Y + offsetY);
            }
            else if (cursorPos == 3)
            {
                Mouse.Position = new System.Drawing.Point(region.X + offsetX, region.Y + region.Height + offsetY);
            }
            else if (cursorPos == 4)
            {
                Mouse.Position = new System.Drawing.Point(region.X + region.Width + offsetX, region.Y + region.Height + offsetY);
            }
            else if (cursorPos == 5)
            {
                Mouse.Position = region.GetRandomPoint();
            }
        }

        public string GetSubElements()
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            return _browserElement.GetChild();
        }

        /// <summary>
        /// Static variant that scrolls whichever element the shared id names. It requires a
        /// non-empty id.
        /// </summary>
        public static void ScrollIntoViewIfNeeded()
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.ScrollIntoViewIfNeeded();
        }

        /// <summary>
        /// Copies the given screen area into a bitmap of the same size and writes it to picPath. A
        /// zero or negative width or height makes the Bitmap constructor throw.
        /// </summary>
        public static void Screenshot(Rectangle rectangle, string picPath)
        {
            using (Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(rectangle.X, rectangle.Y, 0, 0, rectangle.Size);
                }
                bitmap.Save(picPath);
            }
        }

        /// <summary>
        /// Finds the first descendant matching both the name and the class name, or null if none
        /// matches. Callers read BoundingRectangle straight off the result, so a missing control
        /// surfaces there as an exception.
        /// </summary>
        public static AutomationElement GetSaveAsElement(AutomationElement automationElement, string name, string className)
        {
            AndCondition andCondition = new AndCondition(new List<ConditionBase> {
                new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, name),
                new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.ClassName, className) });
            return automationElement.FindAll(TreeScope.Descendants, andCondition).FirstOrDefault();
        }

        /// <summary>
        /// Looks for a top-level window titled with the current tab caption and left-clicks the
        /// center of its first descendant named 打开. It returns true when no such window exists and
        /// false only when an exception is caught, such as the control not being found.
        /// </summary>
        private static bool ClickOpenButton()
        {
            try
            {
                IntPtr handle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, _caption);
                if (handle != IntPtr.Zero)
                {
                    Thread.Sleep(200);
                    AutomationElement automationElement = UiCommon.UIAAutomation.FromHandle(handle);
                    AndCondition andCondition = new AndCondition(new List<ConditionBase>
                    {
                        new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, "打开")
                    });
                    // FirstOrDefault gives null when nothing matches, and reading
                    // BoundingRectangle then throws into the catch below.
                    Rectangle boundingRectangle = automationElement.FindAll(TreeScope.Descendants, andCondition).FirstOrDefault().BoundingRectangle;
                    Mouse.LeftClick(new System.Drawing.Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
                }
                return true;
            }
            catch (Exception ex)
            {
                NLogger.Default.Trace("点击打开按钮失败：", ex);
                return false;
            }
        }

        /// <summary>
        /// Polls for a top-level window with this exact title up to four times, sleeping one second
        /// before each check. It answers true as soon as one appears, so a miss costs about four
        /// seconds.
        /// </summary>
        private static bool IsExit(string type)
        {
            for (var i = 0; i < 4; i++)
            {
                Thread.Sleep(1000);
                var handle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, type);
                if (handle != IntPtr.Zero)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clicks the center of the 保存(&amp;S) button inside the window titled 下载. Exceptions are
        /// not caught here, so a missing button propagates to ElementDownload.
        /// </summary>
        private static void ClickSaveButton()
        {
            Thread.Sleep(200);
            IntPtr handle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "下载");
            if (handle != IntPtr.Zero)
            {
                AutomationElement automationElement = UiCommon.UIAAutomation.FromHandle(handle);
                Rectangle boundingRectangle = GetSaveAsElement(automationElement, "保存(&S)", "Button").BoundingRectangle;
                Mouse.LeftClick(new System.Drawing.Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
            }
        }

        /// <summary>
        /// Fills the file-name combo box of the window titled 另存为 with savePath, then clicks the
        /// file-type combo box. If the name field does not hold savePath afterwards, it clicks once
        /// more. It returns true even when the window is absent and false only when an exception is
        /// caught.
        /// </summary>
        private static bool InputFileSavePath(string savePath)
        {
            try
            {
                Thread.Sleep(1000);
                IntPtr handle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "另存为");
                if (handle != IntPtr.Zero)
                {
                    Thread.Sleep(200);
                    AutomationElement automationElement = UiCommon.UIAAutomation.FromHandle(handle);
                    AutomationElement saveAsElement = GetSaveAsElement(automationElement, "文件名(&N):", "ComboBox");
                    saveAsElement.AsComboBox().EditableText = savePath;
                    Thread.Sleep(200);
                    // The click on the type box takes focus away from the name field before its
                    // text is compared on the next line.
                    Rectangle boundingRectangle = GetSaveAsElement(automationElement, "保存类型(&T):", "ComboBox").BoundingRectangle;
                    Mouse.LeftClick(new System.Drawing.Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
                    if (saveAsElement.AsComboBox().EditableText != savePath)
                    {
                        Thread.Sleep(200);
                        Mouse.LeftClick(new System.Drawing.Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                NLogger.Default.Trace(ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Clicks the current element and waits for the browser to record a download. It then
        /// either fills a save dialog or copies the finished file to the target path. saveFile is
        /// treated as a folder, combined with fileName or with the file name from the download
        /// record. The result is the target path with forward slashes.
        /// </summary>
        public static string ElementDownload(string saveFile = "", string fileName = "", int timeout = 10000)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            // Passes the tab caption before the element bounds are computed. The left click that
            // follows lands on the center of the element's screen rectangle.
            _browserTab.GetMousePosition(_caption);
            Rectangle rectangle = _browserTab.BuildElementBounding(userDefinedId);
            Mouse.LeftClick(new System.Drawing.Point(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2));
            JToken jToken = null;
            JArray jArray = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Checks download records every 100 ms until GetTraceItem returns a non-empty JSON
            // array. Parse failures and errors are logged and retried. Once timeout milliseconds
            // pass, DownloadTimeoutCode is thrown.
            do
            {
                Thread.Sleep(100);
                if (stopwatch.ElapsedMilliseconds <= timeout)
                {
                    try
                    {
                        jToken = _browserTab.GetTraceItem();
                        jArray = JArray.Parse(jToken.ToString());
                        // continue in a do-while jumps to the loop condition, so a non-empty array
                        // ends the loop here.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        NLogger.Default.Trace("未获取下载文件信息: " + ex.Message);
                        continue;
                    }
                }
                stopwatch.Stop();
                throw new PluginException(eErrorMessageType.DownloadTimeoutCode);
            }
            while (jArray == null || jArray.Count == 0);
            stopwatch.Stop();
            string text = string.Empty;
            // For example, saveFile C:\tmp and an empty fileName with a record filePath of a.pdf
            // give C:\tmp\a.pdf. Path.Combine returns the second part alone when that part is
            // rooted.
            text = (string.IsNullOrEmpty(fileName) ? Path.Combine(saveFile, jToken[0].Value<string>("filePath")) : Path.Combine(saveFile, fileName));
            // If a save dialog shows within about four seconds, the path is typed in, retried once
            // on failure, and the 下载 window's save button is clicked when that window shows. The
            // path returns whether or not that window appears.
            if (IsExit("另存为"))
            {
                if (!InputFileSavePath(text))
                {
                    Thread.Sleep(200);
                    InputFileSavePath(text);
                }
                if (IsExit("下载"))
                {
                    ClickSaveButton();
                    return text.Replace("\\", "/");
                }
                return text.Replace("\\", "/");
            }
            // With no dialog, the first trace record is needed to identify the download. A missing
            // entry throws DownloadErrorCode.
            if (jToken[0] == null)
            {
                throw new PluginException(eErrorMessageType.DownloadErrorCode);
            }
            Stopwatch stopwatch2 = new Stopwatch();
            stopwatch2.Start();
            try
            {
                // Searches the records again back to back until an entry with the same id has a
                // filePath that exists on disk. The first trace record is used throughout.
                while (stopwatch2.ElapsedMilliseconds <= timeout)
                {
                    // A non-numeric id parses to 0 and is still passed to the search, while the
                    // match below compares ids as strings.
                    int.TryParse(jToken[0].Value<string>("id"), out int result);
                    foreach (JToken item in _browserTab.DownLoadSearch(result))
                    {
                        if (jToken[0].Value<string>("id") == item.Value<string>("id").ToString() && text != null)
                        {
                            // The open button is attempted on every id match, including ones whose
                            // file does not exist yet. Its result is ignored.
                            ClickOpenButton();
                            if (item.Value<string>("filePath") != null && File.Exists(item.Value<string>("filePath").ToString()))
                            {
                                // The file is copied only when the record's path differs from the
                                // target, and overwrite: true replaces an existing file. Any
                                // exception inside the try, including from File.Copy, becomes
                                // DownloadErrorCode.
                                if (text != item.Value<string>("filePath").ToString())
                                {
                                    File.Copy(item.Value<string>("filePath").ToString(), text, overwrite: true);
                                }
                                stopwatch2.Stop();
                                return text.Replace("\\", "/");
                            }
                        }
                    }
                }
                stopwatch2.Stop();
            }
            catch (Exception ex2)
            {
                throw new PluginException(eErrorMessageType.DownloadErrorCode, ex2);
            }
            throw new PluginException(eErrorMessageType.DownloadTimeoutCode);
        }

        /// <summary>
        /// Starts a download of downloadurl through a fresh browser handle and polls the records
        /// for that download's id until its file exists. It then copies the file to saveFile and
        /// returns the id. Here saveFile must be a full file path, not a folder; the empty default
        /// makes File.Copy throw.
        /// </summary>
        public static string DownloadUrl(string downloadurl, string saveFile = "", int timeout = 10000)
        {
            // Replaces the shared browser and tab, so nodes found earlier now act on this tab.
            _browser = new ZExplorer(0);
            _browserTab = _browser.BrowserTab;
            string text = _browserTab.DownLoadUrl(downloadurl);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                while (stopwatch.ElapsedMilliseconds <= timeout)
                {
                    // The id returned by DownLoadUrl is compared as text. If it is not numeric,
                    // the search runs with 0.
                    int.TryParse(text, out int result);
                    foreach (JToken item in _browserTab.DownLoadSearch(result))
                    {
                        // Skips records for other ids, and records that have no file path yet.
                        if (!(text == item.Value<string>("id").ToString()) || item.Value<string>("filePath") == null)
                        {
                            continue;
                        }
                        if (File.Exists(item.Value<string>("filePath").ToString()))
                        {
                            File.Copy(item.Value<string>("filePath").ToString(), saveFile, overwrite: true);
                            stopwatch.Stop();
                            return item.Value<string>("id");
                        }
                    }
                }
                throw new PluginException(eErrorMessageType.DownloadTimeoutCode);
            }
            catch (PluginException inner)
            {
                throw new PluginException(eErrorMessageType.DownloadErrorCode, inner);
            }
        }

        public List<IGuiNode> FindAll(IGuiNode fromElement = null, int maxResult = 1, int milliseconds = 10000)
        {
            return null;
        }

        public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY)
        {
            return null;
        }

        public void Focus()
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.Focus();
        }

        public IGuiNode GetChildByIdx(int idx)
        {
            return null;
        }

        /// <summary>
        /// Center of the screen rectangle using integer division. For example, X 100, Y 200, Width
        /// 51, Height 21 gives (125, 210).
        /// </summary>
        public System.Drawing.Point GetClickablePoint()
        {
            System.Drawing.Point result = default(System.Drawing.Point);
            Rectangle region = GetRegion(3);
            result.X = region.X + region.Width / 2;
            result.Y = region.Y + region.Height / 2;
            return result;
        }

        public string GetElementCheck()
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            return _browserElement.GetCheckStatus();
        }

        /// <summary>
        /// selectType 1 reads the selection by value, and every other number reads it by index.
        /// </summary>
        public string GetElementSelect(int selectType = 2)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            string strProperty = ((selectType == 1) ? "@value" : "@index");
            return _browserElement.GetSelectOption(strProperty).ToString();
        }

        public string GetElementSelectEx(string strJson)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            return _browserElement.GetSelectOptionEx(strJson).ToString();
        }

        /// <summary>
        /// positionType 2 gets the bounds relative to the page and 3 gets screen bounds. Both
        /// refresh the shared rectangle. 1 always throws, and any other value returns the rectangle
        /// left by an earlier call.
        /// </summary>
        public Rectangle GetRegion(int positionType)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            switch (positionType)
            {
                case 1:
                    throw new PluginException(eErrorMessageType.TempPluginCode);
                case 2:
                    _boundingRectangle = _browserTab.BuildRelativeElementBounding(userDefinedId);
                    break;
                case 3:
                    _boundingRectangle = _browserTab.BuildElementBounding(userDefinedId);
                    // Throws only when both sides are zero or less, so a zero-width element with
                    // positive height still passes.
                    if (_boundingRectangle.Width <= 0 && _boundingRectangle.Height <= 0)
                    {
                        throw new PluginException(eErrorMessageType.OperaErrorCode);
                    }
                    break;
            }
            return _boundingRectangle;
        }

        public string GetText()
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            return _browserElement.GetText();
        }

        /// <summary>
        /// With operateType 0, no offsets and cursorPos 0, the click is a DOM click with no mouse
        /// movement. Otherwise it waits 500 ms, scrolls the element into view, and physically
        /// left-clicks at the chosen point.
        /// </summary>
        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
            {
                _browserElement.Click();
                return;
            }
            Thread.Sleep(500);
            // The scroll must come before MouseMove, because MouseMove reads the screen rectangle
            // and would aim at the old position.
            _browserElement.ScrollIntoViewIfNeeded();
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.LeftClick();
        }

        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            // Unlike MouseClick, this fast path ignores cursorPos, so a non-zero cursorPos with no
            // offsets still gets a DOM double-click. The physical path activates the tab but does
            // not scroll the element into view.
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
            {
                _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
                _browserElement.DoubleClick();
                return;
            }
            _browserTab.IsActive();
            Thread.Sleep(500);
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.DoubleClick(MouseButton.Left);
        }

        /// <summary>
        /// Only positions the cursor. An empty id still throws, through GetRegion inside MouseMove.
        /// </summary>
        public void MouseHover(UiElementHoverParams hoverParams = null)
        {
            if (hoverParams == null)
            {
                hoverParams = new UiElementHoverParams();
            }
            MouseMove(hoverParams.cursorPos, hoverParams.offsetX, hoverParams.offsetY);
        }

        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            // As with the double-click, cursorPos is ignored when deciding on the DOM right-click
            // path.
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
            {
                _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
                _browserElement.RightClick();
                return;
            }
            _browserTab.IsActive();
            Thread.Sleep(500);
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.RightClick();
        }

        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserTab.IsActive();
            Thread.Sleep(500);
        }

        /// <summary>
        /// 0 unchecks the element and any other value checks it, after focusing it.
        /// </summary>
        public void SetElementCheck(int check)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.Focus();
            if (check == 0)
            {
                _browserElement.SetCheckStatus(false);
            }
            else
            {
                _browserElement.SetCheckStatus(true);
            }
        }

        /// <summary>
        /// setValue must be a JSON array. With selectType 0 its items are option indexes. With any
        /// other selectType each item is a substring matched against the option texts, and each
        /// matched option index is selected.
        /// </summary>
        public void SetElementMultipleSelect(int selectType, string setValue)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.Focus();
            string strProperty = ((selectType == 1) ? "@value" : "@index");
            // The options list is read before setValue is parsed, so a missing select element
            // fails before a format error would be reported.
            JArray jArray = JArray.Parse(_browserElement.GetSelectOptions(strProperty).ToString());
            JArray jArray2;
            try
            {
                jArray2 = JArray.Parse(setValue);
            }
            catch (Exception inner)
            {
                throw new PluginException(eErrorMessageType.DataFormatCode, inner);
            }
            if (selectType == 0)
            {
                JArray jArray3 = new JArray();
                for (int i = 0; i < jArray2.Count; i++)
                {
                    int result = 0;
                    if (int.TryParse(jArray2[i].ToString(), out result))
                    {
                        // Accepts 0 through jArray.Count inclusive. A negative index throws
                        // SelectOutOfNumCode, and a non-integer item throws DataFormatCode.
                        if (jArray.Count >= result && result >= 0)
                        {
                            jArray3.Add(result);
                            continue;
                        }
                        throw new PluginException(eErrorMessageType.SelectOutOfNumCode);
                    }
                    throw new PluginException(eErrorMessageType.DataFormatCode);
                }
                _browserElement.SetSelectOptions(jArray3);
                return;
            }
            // Each option is tested against every wanted value, so one option matching two values
            // is added twice. For example, options [apple, banana, cherry] with setValue [an, ch]
            // select indexes [1, 2].
            JArray jArray4 = new JArray();
            for (int j = 0; j < jArray.Count; j++)
            {
                for (int k = 0; k < jArray2.Count; k++)
                {
                    if (jArray[j].ToString().Contains(jArray2[k].ToString()))
                    {
                        jArray4.Add(j);
                    }
                }
            }
            // The match count must equal the number of wanted values. For example, [a] matches
            // apple and banana, giving two results for one value, so SelectOptionsNotFindCode is
            // thrown.
            if (jArray4.Count == 0 || jArray4.Count != jArray2.Count)
            {
                throw new PluginException(eErrorMessageType.SelectOptionsNotFindCode);
            }
            _browserElement.SetSelectOptions(jArray4);
        }

        /// <summary>
        /// Selects one option. With selectType 0, setValue is an index. With any other selectType,
        /// the first option whose text contains setValue is selected, a case-sensitive match:
        /// options [Red, Green] with setValue re pick index 1.
        /// </summary>
        public void SetElementSelect(int selectType, string setValue)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.Focus();
            string strProperty = ((selectType == 1) ? "@value" : "@index");
            JArray jArray = JArray.Parse(_browserElement.GetSelectOptions(strProperty).ToString());
            if (selectType == 0)
            {
                JArray jArray2 = new JArray();
                // The body either breaks or throws, so this loop runs at most once. With no
                // options it never runs, and an empty array is passed on.
                int i = 0;
                while (i < jArray.Count)
                {
                    int result = 0;
                    if (int.TryParse(setValue, out result))
                    {
                        // The index may range from 0 to the option count inclusive. Outside that
                        // it throws SelectOutOfNumCode, and non-numeric text throws
                        // DataFormatCode.
                        if (jArray.Count >= result && result >= 0)
                        {
                            jArray2.Add(result);
                            break;
                        }
                        throw new PluginException(eErrorMessageType.SelectOutOfNumCode);
                    }
                    throw new PluginException(eErrorMessageType.DataFormatCode);
                }
                _browserElement.SetSelectOptions(jArray2);
                return;
            }
            JArray jArray3 = new JArray();
            for (int j = 0; j < jArray.Count; j++)
            {
                if (jArray[j].ToString().Contains(setValue))
                {
                    jArray3.Add(j);
                    _browserElement.SetSelectOptions(jArray3);
                    return;
                }
            }
            if (jArray3.Count == 0)
            {
                throw new PluginException(eErrorMessageType.SelectOptionsNotFindCode);
            }
        }

        public void SetForeground()
        {
            _browser.Maximized();
        }

        /// <summary>
        /// Types into an editable element, either by simulated keys or by the element's Input call.
        /// A non-editable element throws TextNotFind.
        /// </summary>
        public void SetText(string text, int isReplace, bool isSimulate)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            if (_browserElement.IsEditable())
            {
                _browserElement.Focus();
                if (isSimulate)
                {
                    int num;
                    // isReplace other than 0 gives num 0. In the simulated branch that makes the
                    // final typing old text plus new text; isReplace 0 types only the new text.
                    if (isReplace != 0)
                    {
                        num = 0;
                    }
                    else
                    {
                        num = 1;
                    }
                    // The old text is read before Ctrl+A and Delete clear the field, so the append
                    // case can retype it ahead of the new text.
                    string text2 = _browserElement.GetText();
                    if (!string.IsNullOrEmpty(text2))
                    {
                        Keyboard.Press(VirtualKeyShort.CONTROL);
                        Keyboard.Press(VirtualKeyShort.KEY_A);
                        Keyboard.Press(VirtualKeyShort.DELETE);
                        Keyboard.Release(VirtualKeyShort.DELETE);
                        Keyboard.Release(VirtualKeyShort.KEY_A);
                        Keyboard.Release(VirtualKeyShort.CONTROL);
                        Thread.Sleep(200);
                    }
                    Thread.Sleep(1000);
                    // operateType 1 forces MouseClick's physical path, so a real click at the
                    // element center puts the caret in the field before typing.
                    UiElementClickParams clickParams = new UiElementClickParams
                    {
                        operateType = 1,
                        cursorPos = 0
                    };
                    MouseClick(0, 0, clickParams);
                    if (num != 0)
                    {
                        KeyboardSimulate.KeyboardSimulateInput(text);
                    }
                    else
                    {
                        KeyboardSimulate.KeyboardSimulateInput(text2 + text);
                    }
                }
                else
                {
                    // Same mapping in the other branch: isReplace 0 gives replace true in the
                    // Input call, and any other value gives false.
                    int num;
                    if (isReplace != 0)
                    {
                        num = 0;
                    }
                    else
                    {
                        num = 1;
                    }
                    bool replace = num != 0;
                    _browserElement.Input(text, replace);
                }
                return;
            }
            throw new PluginException(eErrorMessageType.TextNotFind);
        }

        /// <summary>
        /// Returns True when the element's disabled property is false and False when it is true, as
        /// bool text.
        /// </summary>
        public string GetEnableClick()
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            return (!_browserElement.GetProperty("disabled")).ToString();
        }

        public void SetElementAttribute(string name, string value)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.SetAttribute(name, value);
        }

        public string GetElementAttribute(string name)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            return _browserElement.GetAttribute(name);
        }

        public string FindElementWithPicPath(string strPicPath)
        {
            return "[]";
        }

        public string GetHTML()
        {
            return "";
        }

        public string GetTableData(string input)
        {
            throw new PluginException(eErrorMessageType.BROWSER_FUNCTION_UNSUPPORTED);
        }

        public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context)
        {
            return "";
        }

        public Bitmap ElementToBitmap()
        {
            return null;
        }

        /// <summary>
        /// Unlike the other actions, this does not check the id first, so an empty id goes straight
        /// into the element constructor.
        /// </summary>
        public void IntoView()
        {
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.ScrollIntoViewIfNeeded();
        }

        /// <summary>
        /// inputType 1 types with simulated keys at the given pace, 0 uses the element's Input
        /// call, and 2 pastes through the clipboard. Any other value does nothing. A non-editable
        /// element throws TextNotFind.
        /// </summary>
        public void SetText(string text, int isReplace, int inputType, int interval = 0)
        {
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            _browserElement.Focus();
            // The element is focused before the editable check, so focus moves even when
            // TextNotFind is thrown.
            if (_browserElement.IsEditable())
            {
                if (inputType == 1)
                {
                    _browserTab.IsActive();
                    _browserElement.ScrollIntoViewIfNeeded();
                    int num;
                    // isReplace 0 gives replace true and any other value gives false, the same
                    // mapping the other SetText uses.
                    if (isReplace != 0)
                    {
                        num = 0;
                    }
                    else
                    {
                        num = 1;
                    }
                    bool replace = num != 0;
                    SetTextEx(replace, interval, text);
                }
                else if (inputType == 0)
                {
                    int num;
                    if (isReplace != 0)
                    {
                        num = 0;
                    }
                    else
                    {
                        num = 1;
                    }
                    bool replace = num != 0;
                    _browserElement.Input(text, replace);
                }
                else if (inputType == 2)
                {
                    // For paste, isReplace is passed through unchanged and the window title is
                    // empty.
                    string title = string.Empty;
                    UiCommon.ClipboardPaste(text, isReplace, title);
                }
            }
            else
            {
                throw new PluginException(eErrorMessageType.TextNotFind);
            }
        }

        /// <summary>
        /// Works on whatever control has keyboard focus. With replace, it selects all and deletes;
        /// without it, it selects all and then presses Right to put the caret at the end. A
        /// positive interval types one character at a time with that many milliseconds after each.
        /// </summary>
        public void SetTextEx(bool replace, int interval, string text)
        {
            if (replace)
            {
                Keyboard.Press(VirtualKeyShort.CONTROL);
                Keyboard.Press(VirtualKeyShort.KEY_A);
                Keyboard.Release(VirtualKeyShort.KEY_A);
                Keyboard.Release(VirtualKeyShort.CONTROL);
                Thread.Sleep(500);
                Keyboard.Press(VirtualKeyShort.DELETE);
                Keyboard.Release(VirtualKeyShort.DELETE);
                Thread.Sleep(500);
            }
            else
            {
                Keyboard.Press(VirtualKeyShort.CONTROL);
                Keyboard.Press(VirtualKeyShort.KEY_A);
                Keyboard.Release(VirtualKeyShort.KEY_A);
                Keyboard.Release(VirtualKeyShort.CONTROL);
                Thread.Sleep(200);
                Keyboard.Press(VirtualKeyShort.RIGHT);
                Keyboard.Release(VirtualKeyShort.RIGHT);
                Thread.Sleep(200);
            }
            // For example, text abc with interval 50 sends three separate inputs and sleeps 150 ms
            // in total. An interval of 0 or less sends the whole text at once.
            if (interval > 0)
            {
                foreach (string item in BreakString(text))
                {
                    KeyboardSimulate.KeyboardSimulateInput(item);
                    Thread.Sleep(interval);
                }
            }
            else
            {
                KeyboardSimulate.KeyboardSimulateInput(text);
            }
        }

        /// <summary>
        /// Splits the string into one-character strings, so ab gives [a, b]. A character outside
        /// the Basic Multilingual Plane is a surrogate pair and comes out as two separate strings.
        /// </summary>
        public List<string> BreakString(string _str)
        {
            List<string> list = new List<string>();
            char[] array = _str.ToCharArray();
            foreach (char c in array)
            {
                list.Add(c.ToString());
            }
            return list;
        }

        /// <summary>
        /// With operateType 0 and no offsets, it runs a DOM right double-click followed by a right
        /// click, three presses in all, ignoring cursorPos. Otherwise it activates the tab, scrolls
        /// into view, and sends the same sequence with the real mouse at the chosen point.
        /// </summary>
        public void MouseRightThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
            {
                _browserElement.RightDoubleClick();
                _browserElement.RightClick();
                return;
            }
            _browserTab.IsActive();
            _browserElement.ScrollIntoViewIfNeeded();
            Thread.Sleep(500);
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.RightDoubleClick();
            Mouse.RightClick();
        }

        /// <summary>
        /// A middle double-click followed by a middle click at the chosen point. The id is checked
        /// only through GetRegion inside MouseMove.
        /// </summary>
        public void MouseConterThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.DoubleClick(MouseButton.Middle);
            Mouse.Click(MouseButton.Middle);
        }

        /// <summary>
        /// The DOM path, a double-click then a click, needs cursorPos 0 as well as operateType 0
        /// and no offsets. Otherwise the tab is activated and the real mouse is used, without
        /// scrolling the element into view.
        /// </summary>
        public void MouseThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedId))
            {
                throw new PluginException(eErrorMessageType.ElementDisableCode);
            }
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
            {
                _browserElement = new ZExplorerElement(_browserTab, userDefinedId);
                _browserElement.DoubleClick();
                _browserElement.Click();
                return;
            }
            _browserTab.IsActive();
            Thread.Sleep(500);
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.LeftDoubleClick();
            Mouse.LeftClick();
        }
    }
}
