/*
 * Exposes one element of a browser web page as a GUI node for the automation framework. Lookup
 * methods, such as inspecting a screen point or resolving a JSON selector through Edge and
 * EdgeTab, store the browser handle, the tab, the element id, the bounds and the window title in
 * static fields. Instance members then act on whatever element those fields name, either through
 * EdgeElement script calls or through real mouse and keyboard input after the window is brought
 * forward. Downloads are driven by clicking, polling the tab's download list and pressing buttons
 * in browser dialogs through UI Automation. Because the state is static, every EdgeNode shares the
 * element found last, so a lookup must run before any instance action.
 */
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.ServiceModel.Channels;
using Microsoft.Win32;
using FlaUI.Core.Input;
using Newtonsoft.Json.Bson;
using System.Threading;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Tools;
using FlaUI.Core.Conditions;
using System.Dynamic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using Point = System.Drawing.Point;
using Newtonsoft.Json.Serialization;
using CYVARO.RPA.Plugin.Core;

namespace CYVARO.RPA.Plugin.Edge
{
    internal partial class EdgeNode : Selector, IGuiNode_6_1_0
    {
        /// <summary>
        /// Cleared just before the wait loop in ElementDownload and set to true by ConfirmDowload
        /// once it clicks the "打开" button. This means the button is clicked at most once for each
        /// download wait.
        /// </summary>
        public static bool isFinded = false;
        /// <summary>
        /// Holds the window titles found at the inspected point; InspectNode assigns it on each
        /// inspection.
        /// </summary>
        public static string title = string.Empty;
        public static string url = string.Empty;

        /// <summary>
        /// Shared browser handle. InspectNode, DownloadUrl, Url, Title, StartConfig, StartCapture
        /// and every selector lookup replace it with a new Edge, so it always refers to the most
        /// recent one.
        /// </summary>
        static Edge edge;
        /// <summary>
        /// Shared tab that all element calls go through. It is taken from Edge.edgeTab or from
        /// Acquire, and each lookup overwrites it.
        /// </summary>
        static EdgeTab edgeTab;
        /// <summary>
        /// Cached element wrapper. Most instance actions rebuild it from edgeTab and userDefinedID,
        /// but GetSubElements, the static ScrollIntoViewIfNeeded and GetTableData use whatever was
        /// stored last.
        /// </summary>
        static EdgeElement edgeElement;
        /// <summary>
        /// Set only by the four-argument constructor, which InspectNode uses. NodeSelector and
        /// TableNodeSelector read its process id when it is not null.
        /// </summary>
        internal AutomationElement automationElement;
        /// <summary>
        /// Last element bounds, written by InspectNode and by GetRegion for the Relative and
        /// Absolute types. BoundingRectangle returns it unchanged, so it reflects whichever of
        /// those ran last.
        /// </summary>
        static System.Drawing.Rectangle rectangle;
        /// <summary>
        /// Id of the current element inside the tab, assigned by InspectNode, GetBoundings and the
        /// single-element selector lookups. Nearly every instance member throws
        /// UIAEdgeSeekInformationIsNull when it is null or empty.
        /// </summary>
        static string userDefinedID;
        public eGuiType GuiType => BrowserGuiType;

        /// <summary>
        /// Selector text passed in by InspectNode. The first NodeSelector read uses it to ask the
        /// tab for a similar selector and then sets it to null, so the next node does not reuse it.
        /// </summary>
        internal static string _selector = string.Empty;
        /// <summary>
        /// Per-instance cache of the built selector. Once it is set, later NodeSelector reads skip
        /// the tab calls that build it.
        /// </summary>
        private string nodeSelector;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="json">json</param>
        public EdgeNode(string json)
            : base(json)
        {

        }

        /// <summary>
        /// Used by InspectNode to keep the UI Automation element of the picked window. Only that
        /// element and the shared edge are stored; the node works through the static tab and
        /// element left by the lookup.
        /// </summary>
        public EdgeNode(AutomationElement automationElement, Edge edge, EdgeTab EdgeTab, EdgeElement EdgeElement)
        {
            this.automationElement = automationElement;
            EdgeNode.edge = edge;
        }

        /// <summary>
        /// Creates a node without an automation element, so NodeSelector and TableNodeSelector
        /// leave the process path and window props empty for it.
        /// </summary>
        public EdgeNode(Edge edge, EdgeTab EdgeTab, EdgeElement EdgeElement)
        {
            EdgeNode.edge = edge;
        }
        #region 获取节点

        /// <summary>
        /// 获取多个元素的坐标
        /// </summary>
        /// <param name="eleIds"></param>
        /// <returns></returns>
        public static string GetBoundings(string eleIds)
        {
            // Parses eleIds as a JSON array of element ids and asks the shared tab for the
            // absolute bounds of each. For example, ["a","b"] gives a two-item array, and "[]"
            // returns "[]".
            JArray boundings = new JArray();
            foreach (var item in JArray.Parse(eleIds))
            {
                // Assigning the shared id here means the current element is the last id in the
                // list once the call returns.
                userDefinedID = item.ToString();
                EdgeTab.GetMousePosition(getTitle);
                var bounding = edgeTab.BuildElementBounding(userDefinedID);
                // Each rectangle is serialized to a string before it is added, so the result is a
                // JSON array of JSON strings that callers must parse one by one.
                boundings.Add(JsonConvert.SerializeObject(bounding));
            }
            return boundings.ToString();
        }

        /// <summary>
        /// 构建多个元素的selector
        /// </summary>
        /// <param name="eleIds"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static string BuildSelectors(string eleIds, string selector)
        {
            // For each id in eleIds, builds a fresh selector from the shared tab and then replaces
            // its first entry with the first entry of the caller's selector. The output keeps one
            // JSON string per id, in input order.
            JArray selectors = new JArray();
            JArray ids = JArray.Parse(eleIds);
            JArray originalSelector = JArray.Parse(selector);
            foreach (var item in ids)
            {
                JArray builtSelector = JArray.Parse(edgeTab.BuildSelector(item.ToString()));
                // The first entry is the level that carries the tab's title and url props, as
                // InitChromeTab reads them. Copying it from the caller keeps every built selector
                // pointed at the caller's tab.
                builtSelector[0] = originalSelector[0];
                // AddCommonProps receives the browser GUI type as text, and its result is stored
                // as a string item.
                string result = ExtractViewData.AddCommonProps(builtSelector.ToString(), BrowserGuiType.ToString());
                selectors.Add(result);
            }
            return selectors.ToString();
        }

        /// <summary>
        /// 获取坐标处的窗口标题
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static string EdgeWindowTitles(Point point)
        {
            // Passes the point straight to the class-based window finder and returns its titles
            // unchanged.
            return WindowsByClassFinder.WindowTitlesForClass(point);
        }

        /// <summary>
        /// 拾取坐标处的节点
        /// </summary>
        /// <param name="element"></param>
        /// <param name="point"></param>
        /// <param name="selector"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool InspectNode(AutomationElement element, Point point, string selector, out IGuiNode node)
        {
            // An empty selector leaves any earlier _selector in place, and a non-empty one
            // replaces it for the next NodeSelector read.
            if (!string.IsNullOrEmpty(selector))
            {
                _selector = selector;
            }
            node = null;
            IsExecution();
            try
            {
                title = EdgeWindowTitles(point);
                edge = new Edge(10);
                // The browser returns an id string for the element under the point. An empty
                // result means nothing was found, and the method returns false with node left
                // null.
                userDefinedID = edge.ElementFormPoint(point);
                NLogger.Default.Trace("Edge UniqueId " + userDefinedID);
                if (!string.IsNullOrEmpty(userDefinedID))
                {
                    // Order matters here: the bounds are computed first, then the tab is taken
                    // from the Edge instance and its title is cached in getTitle. Later window
                    // lookups such as SelectedReserver and SetForeground depend on those cached
                    // values.
                    rectangle = edge.GetElementBounding(point, userDefinedID);
                    edgeTab = Edge.edgeTab;
                    getTitle = Title(edgeTab.TabId);
                    EdgeTab.GetMousePosition(getTitle);
                    // The tab and element arguments are passed as null; the new node reads the
                    // statics set just above.
                    node = new EdgeNode(element, edge, null, null);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Every failure is only logged and reported as false. node is assigned only on the
                // success path, so it stays null here.
                NLogger.Default.Error("Edge Exception:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 子节点信息
        /// </summary>
        /// <returns></returns>
        public string GetSubElements()
        {
            // 判断edge是否可以执行
            IsExecution();
            // Reads children through the cached edgeElement rather than building a new one, so it
            // reflects the element from the last lookup or action.
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            return edgeElement.GetChild();
        }

        /// <summary>
        /// 元素滚动到可见区域
        /// </summary>
        /// <exception cref="EdgeException"></exception>
        public static void ScrollIntoViewIfNeeded()
        {
            // 判断edge是否可以执行
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            // Uses the cached edgeElement, like GetSubElements, instead of creating one from
            // userDefinedID.
            edgeElement.ScrollIntoViewIfNeeded();
        }

        /// <summary>
        /// 节点截图
        /// </summary>
        /// <param name="rectangle"></param>
        /// <param name="picPath"></param>
        public static void Screenshot(System.Drawing.Rectangle rectangle, string picPath)
        {
            // Copies the screen pixels inside rectangle into a bitmap of the same size and writes
            // the bitmap to picPath.
            try
            {
                // A rectangle with zero width or height makes the Bitmap constructor throw
                // ArgumentException, which the catch below wraps like any other failure.
                using (Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // CopyFromScreen reads from screen coordinates, so rectangle must be
                        // absolute. For example, a rectangle of (100,200,50,20) copies the 50×20
                        // block whose top-left corner is at screen point (100,200).
                        g.CopyFromScreen(rectangle.X, rectangle.Y, 0, 0, rectangle.Size);
                    }
                    bitmap.Save(picPath);
                }
            }
            catch (Exception ex)
            {
                // Every failure, whether a bad size, the capture itself or a bad save path,
                // becomes UIAEdgePictureCannotBeObtained with the original exception as the inner
                // one.
                throw new EdgeException(eErrorMessageType.UIAEdgePictureCannotBeObtained, ex);
            }
        }

        /// <summary>
        /// 获取另存为图
        /// </summary>
        /// <param name="automationElement"></param>
        /// <returns></returns>
        public static AutomationElement GetSaveAsElement(AutomationElement automationElement, string name, string className)
        {
            // Both properties must match exactly, because the AndCondition combines the Name and
            // ClassName conditions.
            var saveFile = new AndCondition(new System.Collections.Generic.List<ConditionBase>
            {
                new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, name),
                new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.ClassName,className)
            });
            // Searches every descendant, not only the direct children, and returns the first match
            // or null. Callers that read BoundingRectangle straight away depend on the element
            // being present.
            return automationElement.FindAll(FlaUI.Core.Definitions.TreeScope.Descendants, saveFile)
                .FirstOrDefault();
        }

        /// <summary>
        /// 点击弹窗 保留按钮
        /// </summary>
        private static bool SelectedReserver()
        {
            try
            {
                // FindWindowEx with zero parent and child searches top-level windows by exact
                // title. That title is the cached tab title plus a fixed suffix, so getTitle must
                // already be set by a lookup.
                IntPtr intPtrWindowMian = NativeMethods.FindWindowEx((IntPtr)0, (IntPtr)0, null, getTitle + " - Google Edge");
                if (intPtrWindowMian != IntPtr.Zero)
                {
                    // The short pause gives the window time to show the button before the search.
                    Thread.Sleep(200);
                    AutomationElement automationElement = UiCommon.UIAAutomation.FromHandle(intPtrWindowMian);
                    var saveFile = new AndCondition(new System.Collections.Generic.List<ConditionBase>
                    {
                        new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, "保留"),
                    });
                    var buttonElement = automationElement.FindAll(FlaUI.Core.Definitions.TreeScope.Descendants, saveFile).FirstOrDefault();
                    // false is returned only when the window is found but has no "保留" element, or
                    // when an exception occurs. A missing window still reaches the true return.
                    if (buttonElement == null)
                    {
                        return false;
                    }
                    var rect = buttonElement.BoundingRectangle;
                    // Clicks the centre of the button using integer division. For example, X=100
                    // and Width=51 give 100+25=125.
                    Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
                }
                return true;
            }
            catch (Exception ex)
            {
                NLogger.Default.Trace("点击保存按钮", ex);
                return false;
            }
        }
        /// <summary>
        /// 查询Edge启手 另存为窗口是否存在
        /// </summary>
        private static bool FindSaveAsFrom(string fromName)
        {
            // Checks for a top-level window with the exact title fromName up to 4 times. It sleeps
            // one second before each check, so the first check happens after about 1 s and the
            // last after about 4 s.
            int refreshCount = 0;
            while (refreshCount < 4)
            {
                Thread.Sleep(1000);
                refreshCount++;
                // A zero handle means no window with that title exists yet, so the loop goes on to
                // the next attempt.
                IntPtr intPtrWindowMian = NativeMethods.FindWindowEx((IntPtr)0, (IntPtr)0, null, fromName);
                if (intPtrWindowMian != IntPtr.Zero)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 确认“另存为”
        /// </summary>
        private static void NotarizeSaveAs()
        {
            // After a 200 ms pause, looks for the top-level window titled "确认另存为". If it exists,
            // the method clicks the centre of its "是(Y)" button of class CCPushButton; if it does
            // not, the method does nothing.
            Thread.Sleep(200);
            IntPtr intPtrWindowMian = NativeMethods.FindWindowEx((IntPtr)0, (IntPtr)0, null, "确认另存为");
            if (intPtrWindowMian != IntPtr.Zero)
            {
                AutomationElement automationElement = UiCommon.UIAAutomation.FromHandle(intPtrWindowMian);
                var rect = GetSaveAsElement(automationElement, "是(Y)", "CCPushButton").BoundingRectangle;
                Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
            }
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="saveFile"></param>
        private static bool SaveAs(string saveFile)
        {
            // Waits one second, then looks for the window titled "另存为". It writes saveFile into
            // the "文件名:" box and clicks "保存(S)". true is returned both when the dialog is handled
            // and when no dialog is found; false is returned only when an exception occurs.
            try
            {
                // 打开 另存为
                Thread.Sleep(1000);
                IntPtr intPtrWindowMian = NativeMethods.FindWindowEx((IntPtr)0, (IntPtr)0, null, "另存为");
                if (intPtrWindowMian != IntPtr.Zero)
                {
                    Thread.Sleep(200);
                    AutomationElement automationElement = UiCommon.UIAAutomation.FromHandle(intPtrWindowMian);
                    // The file name box is the descendant named "文件名:" with class AppControlHost,
                    // and it is driven as an editable combo box.
                    var elementFIle = GetSaveAsElement(automationElement, "文件名:", "AppControlHost");
                    elementFIle.AsComboBox().EditableText = saveFile;
                    // 句柄储存文件名
                    Thread.Sleep(200);
                    // The button rectangle is read once and used again for the second click below.
                    var rect = GetSaveAsElement(automationElement, "保存(S)", "Button").BoundingRectangle;
                    Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
                    // 错误信息则再次获取
                    var savrFrom = elementFIle.AsComboBox().EditableText;
                    if (savrFrom != saveFile)
                    {
                        Thread.Sleep(200);
                        Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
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

        /// <summary>
        /// Edge下载元素
        /// </summary>
        /// <param name="saveFile">保存目录</param>
        /// <param name="fileName">文件名</param>
        /// <param name="timeout">超时时间</param>
        /// <returns>返回下载文件路径</returns>
        /// <exception cref="EdgeException"></exception>
        public static string ElementDownload(string saveFile = "", string fileName = "", int timeout = 10000)
        {
            // Starts a download by clicking the current element, waits for it to show up in the
            // tab's download list, and then waits for the file on disk. Each phase has its own
            // budget of timeout milliseconds, so the whole call can take up to about twice
            // timeout. It returns the target path with its backslashes doubled.
            edgeTab.IsActive();
            if (string.IsNullOrEmpty(userDefinedID))
                throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            // Builds a fresh wrapper for the current id and scrolls it into view before the bounds
            // are read. The click below then lands on the visible element.
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.ScrollIntoViewIfNeeded();
            var mousePosition = EdgeTab.GetMousePosition(getTitle);
            var rect = edgeTab.BuildElementBounding(userDefinedID);
            // Real left click at the integer centre of the element's absolute bounds; the element
            // is not clicked through script.
            Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
            JToken jToken = null;
            JArray jArray = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Polls every 100 ms. While time is left, continue jumps to the while test, which
            // keeps looping while no non-empty array has been read. Once timeout is passed, the
            // next pass throws UIAEdgeDownloadWindowNotFound.
            do
            {
                Thread.Sleep(100);
                if (stopwatch.ElapsedMilliseconds <= timeout)
                {
                    try
                    {
                        jToken = edgeTab.Downloading();
                        // A failed poll is only logged, and polling continues. The while condition
                        // treats a missing array as empty.
                        jArray = JArray.Parse(jToken.ToString());
                    }
                    catch (Exception ex)
                    {
                        NLogger.Default.Trace("获取Trace失败" + ex.Message);
                    }
                    continue;
                }
                stopwatch.Stop();
                throw new EdgeException(eErrorMessageType.UIAEdgeDownloadWindowNotFound);

            } while (jArray == null || jArray.Count == 0);

            stopwatch.Stop();
            // 文件名地址验证
            string filePath = string.Empty;
            // With no fileName, the path comes from the first download entry's filename.
            // Path.Combine returns its second argument unchanged when that argument is rooted, so
            // a full browser path keeps its own folder. Example: saveFile "D:\out" with fileName
            // "a.pdf" gives "D:\out\a.pdf".
            if (string.IsNullOrEmpty(fileName))
            {
                filePath = Path.Combine(saveFile, jToken[0].Value<string>("filename"));
            }
            else
            {
                filePath = Path.Combine(saveFile, fileName);
            }
            if (jToken[0] == null)
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeDownloadFileNotExist);
            }
            Stopwatch stopwatch1 = new Stopwatch();
            stopwatch1.Start();
            // Resets the flag so that ConfirmDowload gets one chance to click the "打开" button
            // during this wait.
            isFinded = false;
            try
            {

                // The second phase repeats the confirm-and-search cycle until a matching finished
                // file exists on disk or timeout milliseconds pass. The loop has no sleep between
                // passes.
                while (stopwatch1.ElapsedMilliseconds <= timeout)
                {
                    if (!isFinded)
                    {
                        ConfirmDowload(); // 确认下载

                    }
                    var id = 0;
                    // An id that cannot be parsed leaves id at 0, and that value is searched for.
                    int.TryParse(jToken[0].Value<string>("id"), out id);
                    var lastDowload = edgeTab.DownLoadSearch(id);
                    foreach (var item in lastDowload)
                    {
                        // Ids are compared as strings between the first polled entry and each
                        // search result.
                        if (jToken[0].Value<string>("id") == item.Value<string>("id").ToString() && filePath != null)
                        {
                            // Clicks a "保留" button in the browser window when one is present; its
                            // true or false result does not change what happens next.
                            SelectedReserver();
                            // The browser's own filename must exist on disk; until it does, the
                            // outer loop keeps polling.
                            if (File.Exists(item.Value<string>("filename").ToString()))
                            {
                                // Copies only when the target differs from the browser's path.
                                // With overwrite set to true, an existing file at filePath is
                                // replaced.
                                if (filePath != item.Value<string>("filename").ToString())
                                {
                                    File.Copy(item.Value<string>("filename").ToString(), filePath, true);
                                }
                                stopwatch1.Stop();
                                // Each backslash becomes two. For example, D:\out\a.pdf is
                                // returned as D:\\out\\a.pdf.
                                return filePath.Replace("\\", "\\\\");
                            }
                        }
                    }
                }
                stopwatch1.Stop();
            }
            catch (Exception ex)
            {
                // Any exception in the second phase, including a failed copy, is reported as
                // UIAEdgeDownloadFileNotExist with the cause attached.
                throw new EdgeException(eErrorMessageType.UIAEdgeDownloadFileNotExist, ex);
            }
            // Reached when the second phase runs out of time without finding the file on disk.
            throw new EdgeException(eErrorMessageType.UIAEdgeDownloadWindowNotFound);
        }

        /// <summary>
        /// 链接地址下载
        /// </summary>
        /// <param name="downloadurl"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        /// <exception cref="EdgeException"></exception>
        public static string DownloadUrl(string downloadurl, string saveFile = "", int timeout = 10000)
        {
            // 判断Edge是否可以执行
            IsExecution();
            // Replaces the shared edge and tab. Any element found earlier keeps its id, but the
            // tab is now the one the new Edge exposes.
            edge = new Edge(10);
            edgeTab = Edge.edgeTab;
            // The tab starts the download itself and returns its id as a string. That id is
            // compared as text with each search result below.
            string downloadId = edgeTab.DownLoadUrl(downloadurl);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                // Polls with no pause between searches until the id shows up with an existing file
                // or timeout milliseconds pass.
                while (stopwatch.ElapsedMilliseconds <= timeout)
                {
                    var id = 0;
                    int.TryParse(downloadId, out id);
                    var lastDowload = edgeTab.DownLoadSearch(id);
                    foreach (var item in lastDowload)
                    {
                        if (downloadId == item.Value<string>("id").ToString() && item.Value<string>("filename") != null)
                        {
                            var fileName = item.Value<string>("filename").ToString();
                            if (File.Exists(item.Value<string>("filename").ToString()))
                            {
                                // Unlike ElementDownload, saveFile here is the full destination
                                // file path, not a folder. It is overwritten if it already exists.
                                File.Copy(item.Value<string>("filename").ToString(), saveFile, true);
                                stopwatch.Stop();
                                // Returns the download id, not the path of the copied file.
                                return item.Value<string>("id");
                            }
                        }
                    }
                }
                // A timeout throws here, and the catch below wraps it as
                // UIAEdgeDownloadFileNotExist. Exceptions that are not EdgeException, such as a
                // copy failure, pass through unwrapped.
                throw new EdgeException(eErrorMessageType.UIAEdgeDownloadWindowNotFound);
            }
            catch (EdgeException ex)
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeDownloadFileNotExist, ex);
            }

        }

        /// <summary>
        /// 获取Edge的Url
        /// </summary>
        /// <returns></returns>
        public static string Url(int tabId)
        {
            // 判断Edge是否可以执行
            IsExecution();
            // Each call builds a new Edge and stores it in the shared field, so calling Url also
            // replaces the browser handle that later actions use.
            edge = new Edge(10);
            if (edge != null)
            {
                return edge.Url(tabId);
            }
            return null;
        }

        /// <summary>
        /// 获取Edge的标题
        /// </summary>
        /// <returns></returns>
        public static string Title(int tabId)
        {
            // 判断Edge是否可以执行
            IsExecution();
            // Title replaces the shared edge as well. Lookups call it to refresh getTitle, so
            // every successful lookup ends with a fresh Edge in the static field.
            edge = new Edge(10);
            if (edge != null)
            {
                return edge.Title(tabId);
            }
            return null;
        }
        /// <summary>
        /// 返回进程下的对象
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="onlyCurrentUser"></param>
        /// <returns></returns>
        public static Process[] GetProcessesByName(string processName, bool onlyCurrentUser)
        {
            // With onlyCurrentUser set, each process found by name is checked with a separate WMI
            // owner query and kept only when its owner matches Environment.UserName.
            if (!onlyCurrentUser)
            {
                return Process.GetProcessesByName(processName);
            }
            else
            {
                // The owner is the user name without its domain, so same-named users from
                // different domains pass this filter too.
                return Process.GetProcessesByName(processName).Where(m => GetProcessOwner(m.Id) == Environment.UserName).ToArray();
            }

        }
        public static string GetProcessOwner(int processId)
        {
            // Runs a WMI query on Win32_Process for the given id and calls the GetOwner method on
            // each result.
            string query = "Select * From Win32_Process Where ProcessID = " + processId;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection processList = searcher.Get();

            foreach (ManagementObject obj in processList)
            {
                // GetOwner fills this two-item array, putting the user name at index 0 and the
                // domain at index 1.
                string[] argList = new string[] { string.Empty, string.Empty };

                // GetOwner's return value is 0 on success; any other value leaves the loop to try
                // the next result.
                var returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
                if (returnVal == 0)
                {
                    return argList[0];
                }
            }

            // Returned when no process with that id exists or GetOwner fails for every match.
            return "NO OWNER";
        }

        #endregion 获取节点

        #region 其他实现方法

        public List<IGuiNode> FindAll(IGuiNode fromElement = null, int maxResult = 1, int milliseconds = 10000)
        {
            return null;
        }

        public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY)
        {
            return null;
        }
        /// <summary>
        /// Always builds a fresh wrapper from the shared tab and id before focusing, so it acts on
        /// the current element rather than the cached one.
        /// </summary>
        public void Focus()
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.Focus();
        }

        public IGuiNode GetChildByIdx(int idx)
        {
            return null;
        }

        public Point GetClickablePoint()
        {
            // Takes the centre of the absolute bounds using integer division. For example,
            // (100,200,51,21) gives (125,210).
            Point point = new Point();
            var rectangle = GetRegion((int)PositionType.Absolute);
            point.X = rectangle.X + rectangle.Width / 2;
            point.Y = rectangle.Y + rectangle.Height / 2;
            return point;
        }

        public string GetElementCheck()
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            return edgeElement.GetCheckStatus();
        }

        public string GetElementSelect(int selectType = 2)
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            var selectOption = selectType == (int)ElementSelectType.SelectByValue ? "text" : "value";
            return edgeElement.GetSelectOption(selectOption).ToString();
        }

        public string GetElementSelectEx(string strJson)
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            return edgeElement.GetSelectOptionEx(strJson).ToString();
        }
        /// <summary>
        /// 获取元素坐标
        /// </summary>
        /// <param name="positionType"></param>
        /// <returns></returns>
        /// <exception cref="EdgeException"></exception>
        public System.Drawing.Rectangle GetRegion(int positionType)
        {
            // Fills the shared rectangle for Relative and Absolute types and returns it. Client
            // throws, and any other value returns the rectangle left by the previous call or by
            // InspectNode.
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            var mousePosition = EdgeTab.GetMousePosition(getTitle);
            if (positionType == (int)PositionType.Client)
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeObtainedClientCoordinatesTypeNotSupported);
            }
            else if (positionType == (int)PositionType.Relative)
            {
                // Relative bounds come from a separate tab call; the code here does no arithmetic
                // on them.
                rectangle = edgeTab.BuildRelativeElementBounding(userDefinedID);
            }
            else if (positionType == (int)PositionType.Absolute)
            {
                rectangle = edgeTab.BuildElementBounding(userDefinedID);
            }
            return rectangle;
        }

        public string GetText()
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            return edgeElement.GetText();
        }

        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            // A missing clickParams becomes a default object, so its operateType and cursorPos
            // fields decide the path below.
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            // The scripted click is used only for a simulated click at the centre with no offset.
            // Any other combination falls through to a real mouse click.
            if (clickParams.operateType == (int)MouseClickType.Simulate && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == (int)CursorPos.Center)
            {
                edgeElement = new EdgeElement(edgeTab, userDefinedID);
                edgeElement.Click();
                return;
            }
            else
            {
                // Real input needs the tab active and its window in front, followed by a 500 ms
                // settle time before the cursor moves.
                edgeTab.IsActive();
                SetForeground();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                // Clicks wherever MouseMove left the cursor, so the click position depends
                // entirely on cursorPos and the offsets.
                Mouse.LeftClick();
            }
        }

        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            // Unlike MouseClick, this scripted path does not check cursorPos, so any cursor
            // position with zero offsets still uses the scripted double click.
            if (clickParams.operateType == (int)MouseClickType.Simulate && offsetX == 0 && offsetY == 0)
            {
                edgeElement.DoubleClick();
                return;
            }
            else
            {
                edgeTab.IsActive();
                SetForeground();
                // This path scrolls into view before moving the cursor, which MouseClick's
                // real-input path does not do.
                edgeElement.ScrollIntoViewIfNeeded();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                Mouse.DoubleClick();
            }
        }

        /// <summary>
        /// Moves the cursor only, with no click. There is no id check here, but GetRegion inside
        /// MouseMove throws when no element is set.
        /// </summary>
        public void MouseHover(UiElementHoverParams hoverParams = null)
        {
            if (hoverParams == null)
                hoverParams = new UiElementHoverParams();
            MouseMove(hoverParams.cursorPos, hoverParams.offsetX, hoverParams.offsetY);
        }

        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            // Builds the wrapper before the branch, because both the scripted right click and the
            // ScrollIntoViewIfNeeded call on the real-input path use it.
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            if (clickParams.operateType == (int)MouseClickType.Simulate && offsetX == 0 && offsetY == 0)
            {
                edgeElement.RightClick();
                return;
            }
            else
            {
                edgeTab.IsActive();
                SetForeground();
                edgeElement.ScrollIntoViewIfNeeded();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                Mouse.RightClick();
            }
        }

        public void MouseRightDoubleClick(int offsetX, int offsetY,UiElementClickParams clickParams = null)
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeTab.IsActive();
            SetForeground();
            Thread.Sleep(500);
        }

        /// <summary>
        /// Focuses the element first. ElementOptionState.Unchecked clears the box, and every other
        /// value, including unexpected ones, checks it.
        /// </summary>
        public void SetElementCheck(int check)
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.Focus();
            if (check == (int)ElementOptionState.Unchecked)
            {
                edgeElement.SetCheckStatus(false);
            }
            else
            {
                edgeElement.SetCheckStatus(true);
            }
        }

        public void SetElementMultipleSelect(int selectType, string setValue)
        {
            // Reads the option list in the chosen form and parses setValue as a JSON array. A
            // parse failure becomes UIAEdgeProvidedValueParameterFormatIsIncorrect.
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.Focus();
            var selectOption = selectType == (int)ElementSelectType.SelectByValue ? "text" : "value";
            JArray selectOptions = JArray.Parse(edgeElement.GetSelectOptions(selectOption).ToString());
            JArray setValueArray;
            try
            {
                setValueArray = JArray.Parse(setValue);
            }
            catch (Exception ex)
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeProvidedValueParameterFormatIsIncorrect, ex);
            }
            // By index, each value must be an integer in the range 0 to the option count,
            // inclusive. With 3 options, 0 to 3 pass and 4 throws
            // UIAEdgeTargetIndexValueDoesNotExist; text such as "x" throws the format error.
            if (selectType == (int)ElementSelectType.SelectByIndex)
            {
                JArray jforIndex = new JArray();
                for (int i = 0; i < setValueArray.Count; i++)
                {
                    var valueNum = 0;
                    if (int.TryParse(setValueArray[i].ToString(), out valueNum))
                    {
                        if (selectOptions.Count >= valueNum && valueNum >= 0)
                        {
                            jforIndex.Add(valueNum);
                        }
                        else
                        {
                            throw new EdgeException(eErrorMessageType.UIAEdgeTargetIndexValueDoesNotExist);
                        }
                    }
                    else
                    {
                        throw new EdgeException(eErrorMessageType.UIAEdgeProvidedValueParameterFormatIsIncorrect);
                    }
                }
                edgeElement.SetSelectOptions(jforIndex);
            }
            else
            {
                // Otherwise, each option is tested against every requested value with a
                // case-sensitive substring match. Example: options ["Apple","Pear"] and values
                // ["Ap","Pe"] collect 0 and then 1, and the loop stops after Pear.
                JArray jforContain = new JArray();
                IEnumerable<JToken> jTokensNotFindValue = new JArray();
                for (int i = 0; i < selectOptions.Count; i++)
                {
                    for (int j = 0; j < setValueArray.Count; j++)
                    {
                        if (selectOptions[i].ToString().Contains(setValueArray[j].ToString()))
                        {
                            jforContain.Add(i);
                        }
                    }
                    // The break only fires once at least one index has been collected and the
                    // number of distinct indices equals the number of requested values.
                    if (jforContain.Count > 0)
                    {
                        jTokensNotFindValue = jforContain.Distinct();
                        if (jTokensNotFindValue.Count() == setValueArray.Count)
                        {
                            break;
                        }
                    }
                }
                // The request fails unless the number of distinct matched indices equals the
                // number of requested values. For example, ["apple"] against "Apple" finds nothing
                // and throws UIAEdgeTargetIndexValueCannotBeFound.
                if (jTokensNotFindValue.Count() == 0 || jTokensNotFindValue.Count() != setValueArray.Count)
                {
                    throw new EdgeException(eErrorMessageType.UIAEdgeTargetIndexValueCannotBeFound);
                }
                // Passes the collected list as it is, without removing duplicates, so an option
                // matched by two values appears twice.
                edgeElement.SetSelectOptions(jforContain);
            }
        }

        public void SetElementSelect(int selectType, string setValue)
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.Focus();
            var selectOption = selectType == (int)ElementSelectType.SelectByValue ? "text" : "value";
            JArray selectOptions = JArray.Parse(edgeElement.GetSelectOptions(selectOption).ToString());
            // By index, the loop either adds the parsed value and breaks, or throws, on its first
            // pass. With no options the loop never runs, and an empty array is passed on.
            if (selectType == (int)ElementSelectType.SelectByIndex)
            {
                JArray jArrays = new JArray();
                for (int i = 0; i < selectOptions.Count; i++)
                {
                    var valueNum = 0;
                    // The same 0 to option count inclusive range applies as in
                    // SetElementMultipleSelect; a value that is not a number throws the format
                    // error.
                    if (int.TryParse(setValue, out valueNum))
                    {
                        if (selectOptions.Count >= valueNum && valueNum >= 0)
                        {
                            jArrays.Add(valueNum);
                            break;
                        }
                        else
                        {
                            throw new EdgeException(eErrorMessageType.UIAEdgeTargetIndexValueDoesNotExist);
                        }
                    }
                    else
                    {
                        throw new EdgeException(eErrorMessageType.UIAEdgeProvidedValueParameterFormatIsIncorrect);
                    }
                }
                edgeElement.SetSelectOptions(jArrays);
            }
            else
            {
                JArray jArrays = new JArray();
                for (int i = 0; i < selectOptions.Count; i++)
                {
                    // Otherwise, the first option that contains setValue, case-sensitively, is
                    // selected at once and the method returns. Later matches are ignored.
                    if (selectOptions[i].ToString().Contains(setValue))
                    {
                        jArrays.Add(i);
                        edgeElement.SetSelectOptions(jArrays);
                        return;
                    }
                }
                if (jArrays.Count == 0)
                {
                    throw new EdgeException(eErrorMessageType.UIAEdgeTargetIndexValueCannotBeFound);
                }
            }
        }

        /// <summary>
        /// Cached tab title that is joined with the title suffix to find the browser's top-level
        /// window. It is set by InspectNode, SetForeground and the selector lookups.
        /// </summary>
        private static string getTitle = string.Empty;
        public void SetForeground()
        {
            // Uses the title of the active tab, which may not be the tab the element lives in, and
            // stores it in the shared cache.
            getTitle = edge.Title(edge.ActiveTabID());
            // FindWindow matches the whole title exactly, so a title change between these two
            // steps leaves the handle zero.
            UiCommon.ForceShow(NativeMethods.FindWindow(null, getTitle + WindowTitleSuffix));
        }
        /// <summary>
        /// edge设置内容
        /// </summary>
        /// <param name="text"></param>
        /// <param name="isReplace"></param>
        /// <param name="isSimulate"></param>
        /// <exception cref="EdgeException"></exception>
        public void SetText(string text, int isReplace, bool isSimulate)
        {
            // Works only on editable elements; any other element throws UIAEdgeNotOperableElement
            // once it has been focused.
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);

            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.Focus();
            if (edgeElement.IsEditable())
            {
                // Simulated typing brings the window forward and scrolls the element into view
                // before any keys are sent.
                if (isSimulate == true)
                {
                    edgeTab.IsActive();
                    SetForeground();
                    edgeElement.ScrollIntoViewIfNeeded();
                    // Replace mode becomes 1, and every other isReplace value becomes 0, which
                    // means append.
                    var isAdditional = isReplace == (int)ElementTextType.Replace ? 1 : 0;
                    var valueInformation = edgeElement.GetText();
                    // Non-empty content is cleared with Ctrl+A followed by Delete. The keys are
                    // pressed in that order and released in reverse.
                    if (!string.IsNullOrEmpty(valueInformation))
                    {
                        Keyboard.Press(VirtualKeyShort.CONTROL);
                        Keyboard.Press(VirtualKeyShort.KEY_A);
                        Keyboard.Press(VirtualKeyShort.DELETE);
                        Keyboard.Release(VirtualKeyShort.DELETE);
                        Keyboard.Release(VirtualKeyShort.KEY_A);
                        Keyboard.Release(VirtualKeyShort.CONTROL);
                        Thread.Sleep(200);
                    }
                    if (isAdditional == 1)
                    {
                        KeyboardSimulate.KeyboardSimulateInput(text);
                    }
                    else
                    {
                        // Append mode retypes the old value followed by the new text. Example: old
                        // "ab" and text "c" are cleared and then typed as "abc".
                        KeyboardSimulate.KeyboardSimulateInput(valueInformation + text);
                    }
                }
                else
                {
                    // Without simulation, the replace flag is turned into 1 or 0 and compared with
                    // IsAdditional.True to get the boolean passed to Input.
                    var replace = isReplace == (int)ElementTextType.Replace ? 1 : 0;
                    var textState = replace == (int)IsAdditional.True ? true : false;
                    edgeElement.Input(text, textState);
                }
            }
            else
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeNotOperableElement);
            }
        }

        /// <summary>
        /// 元素是否可点击
        /// </summary>
        /// <returns></returns>
        public string GetEnableClick()
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            // Returns the negation of the disabled property as "True" or "False", the capitalised
            // strings that bool.ToString gives.
            return (!edgeElement.GetProperty("disabled")).ToString();
        }

        /// <summary>
        /// 设置元素属性
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetElementAttribute(string name, string value)
        {
            // Each call builds a fresh wrapper from the shared tab and id before setting the
            // attribute.
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.SetAttribute(name, value);
        }

        /// <summary>
        /// 获取元素属性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetElementAttribute(string name)
        {
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            return edgeElement.GetAttribute(name);
        }

        /// <summary>
        /// 开始配置 弹窗
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static string StartConfig(string file, string config, string url)
        {
            // Replaces the shared edge and tab and activates the tab. If the tab cannot run script
            // yet, the code from file is loaded and injected before the config is sent.
            IsExecution();
            edge = new Edge(10_000);
            edgeTab = Edge.edgeTab;
            edgeTab.IsActive();
            if (!edgeTab.IsExecutorJavaScript())
            {
                EdgeExtensionProvider edgeExtension = new EdgeExtensionProvider(file);
                var codes = edgeExtension.LoadInjectCode();
                edgeTab.InJectScript(codes);
            }
            // The returned string comes straight from the tab. Edge.Stop runs only after that call
            // succeeds.
            var javeInfo = edgeTab.StartConfig(config);
            Edge.Stop();
            return javeInfo;
        }
        /// <summary>
        /// 开始捕获 弹窗
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string StartCapture(string info)
        {
            // Like StartConfig, but with no activation and no injection step; the tab result is
            // returned after Edge.Stop.
            IsExecution();
            edge = new Edge(10_000);
            edgeTab = Edge.edgeTab;
            var javeInfo = edgeTab.StartCapture(info);
            Edge.Stop();
            return javeInfo;
        }

        /// <summary>
        /// Runs caller script against the current element. The code is first assigned to a name
        /// built from "scriptCode" and the current milliseconds since 1970, and then that name is
        /// called with the JSON params turned into script literals.
        /// </summary>
        public static  string Executejs(string scriptCode, string @params)
        {
            if (edgeTab != null)
            {
                // The shared tab must exist as well as the id; a missing tab throws
                // UIAEdgeJSOperationObjectIsNull in the else branch.
                if (string.IsNullOrEmpty(userDefinedID))
                {
                    throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
                }
                EdgeElement elem = new EdgeElement(edgeTab, userDefinedID);
                // js随机name
                var millisecond = Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
                // For example, if millisecond were 123, this runs "scriptCode123=" followed by the
                // code, and the later call is "scriptCode123(...)".
                string tempMethod = string.Format("scriptCode" + "{0}" + "={1}", millisecond, scriptCode);
                elem.Executejs(tempMethod);
                System.Threading.Thread.Sleep(100);
                // Null, empty or "[]" params call the function with no arguments.
                if (string.IsNullOrEmpty(@params) || @params == "[]")
                {
                    return elem.Executejs(string.Format("scriptCode" + "{0}" + "()", millisecond));
                }
                JArray jpara = null;
                try
                {
                    // Params that are not a JSON array are reported as
                    // UIAEdgeTargetIndexValueCannotBeFound.
                    jpara = JArray.Parse(@params);

                }
                catch (Exception ex)
                {
                    throw new EdgeException(eErrorMessageType.UIAEdgeTargetIndexValueCannotBeFound);
                }
                // count starts at the number of arguments and goes down by one per item, so a
                // comma is added after every argument except the last.
                int count = jpara.Count;
                string jsParas = string.Empty;
                foreach (var item in jpara)
                {
                    switch (item.Type)
                    {
                        case JTokenType.String:
                            // Strings are quoted with single quotes and their content escaped by
                            // JsonConvert.ToString.
                            jsParas += JsonConvert.ToString(item.ToString(), '\'');
                            break;
                        case JTokenType.Integer:
                            // Integers go through Convert.ToInt32, so a value outside the int
                            // range throws OverflowException here.
                            jsParas += Convert.ToInt32(item).ToString();
                            break;
                        case JTokenType.Float:
                            // The invariant culture keeps the decimal separator a dot.
                            jsParas += Convert.ToDouble(item).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case JTokenType.Boolean:
                            // Booleans are written as lower-case true or false. Any other token
                            // type, such as null, an object or an array, throws.
                            jsParas += Convert.ToBoolean(item).ToString().ToLower();
                            break;
                        default:
                            throw new EdgeException(eErrorMessageType.UIAEdgeTargetIndexValueCannotBeFound);
                    }
                    count--;
                    if (count > 0)
                    {
                        jsParas += ",";
                    }
                }
                System.Text.StringBuilder strJsCode = new System.Text.StringBuilder(256);
                // For example, params ["a",2,1.5,true] give the call
                // scriptCode123('a',2,1.5,true).
                strJsCode.Append(string.Format("scriptCode" + "{0}" + "({1})", millisecond, jsParas));
                return elem.Executejs(strJsCode.ToString());
            }
            else
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeJSOperationObjectIsNull);
            }
        }
        /// <summary>
        /// 截屏
        /// </summary>
        /// <param name="title"></param>
        public static void WebBrowserScreenshot(string title, string savePath = "")
        {
            // Gets the rectangle for the given window title and captures that screen area into
            // savePath.
            var rect = EdgeTab.GetMousePosition(title);
            Screenshot(rect, savePath);
        }

        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            // Positions the cursor from the element's bounds and then sends a middle click. There
            // is no window activation and no scripted alternative.
            MouseMove( clickParams.cursorPos, offsetX, offsetY);
            Mouse.Click(FlaUI.Core.Input.MouseButton.Middle);
        }

        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            // Sends a middle double click at the position MouseMove sets.
            Mouse.DoubleClick(FlaUI.Core.Input.MouseButton.Middle);
        }

        public void MouseMove(int cursorPos, int offsetX = 0, int offsetY = 0)
        {
            // Reading the absolute region first makes every cursor mode throw when no element is
            // set.
            var rect = GetRegion((int)PositionType.Absolute);
            // The centre mode applies the offsets to the integer centre, which GetClickablePoint
            // computes again from a second GetRegion call.
            if (cursorPos == (int)CursorPos.Center)
            {
                var point = GetClickablePoint();
                Mouse.Position = new Point(point.X + offsetX, point.Y + offsetY);
                return;
            }
            if (cursorPos == (int)CursorPos.Random)
            {
                // Random mode ignores offsetX and offsetY and picks a point inside the rectangle.
                Mouse.Position = rect.GetRandomPoint();
                return;
            }
            // Rectangle.Right and Bottom are X+Width and Y+Height. For (100,200,50,20),
            // RightBottom with no offset is (150,220) and LeftUpper with offset (5,5) is
            // (105,205). Unknown cursorPos values leave the cursor where it is.
            int left = rect.Left, top = rect.Top, right = rect.Right, bottom = rect.Bottom;
            switch (cursorPos)
            {
                case (int)CursorPos.LeftUpper:
                    Mouse.Position = new Point(left + offsetX, top + offsetY);
                    break;
                case (int)CursorPos.RightUpper:
                    Mouse.Position = new Point(right + offsetX, top + offsetY);
                    break;
                case (int)CursorPos.LeftBottom:
                    Mouse.Position = new Point(left + offsetX, bottom + offsetY);
                    break;
                case (int)CursorPos.RightBottom:
                    Mouse.Position = new Point(right + offsetX, bottom + offsetY);
                    break;
            }
        }

        #endregion 其他实现方法

        public string UserDefinedID
        {
            get { return userDefinedID; }
        }

        public string Idx => "0";

        public string AutomationId => "";

        public string ClassName => "Edge_WidgetWin_1";

        public string ControlType
        {
            get
            {
                if (!string.IsNullOrEmpty(userDefinedID))
                {
                    // The control type is the last '/' segment of the id. For example,
                    // "html/body/div" gives "div", and an id without '/' is returned whole.
                    string[] parts = userDefinedID.Split('/');
                    if (parts.Length != 0)
                    {
                        return parts[parts.Length - 1];
                    }
                    return "";
                }
                return "";
            }
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
                // Builds a fresh wrapper and reads an attribute with an empty name.
                edgeElement = new EdgeElement(edgeTab, userDefinedID);
                return edgeElement.GetAttribute("");
            }
        }

        public string Role => "";

        public string Description => "";

        public string ProcessName => "";

        public string ProcessFullPath => "";

        public string NodeSelector
        {

            get
            {
                // Built once for each instance. Later reads reuse nodeSelector but still rebuild
                // the CSS selector and the common props.
                if (string.IsNullOrEmpty(nodeSelector))
                {
                    // Without a pending inspect selector, the tab builds a selector from the
                    // current id alone.
                    if (string.IsNullOrEmpty(_selector))
                    {
                        nodeSelector = edgeTab.BuildSelector(userDefinedID);
                    }
                    else
                    {
                        nodeSelector = edgeTab.BuildSelector(userDefinedID);
                        try
                        {
                            if (string.IsNullOrEmpty(_selector))
                                throw new EdgeException(eErrorMessageType.UIAEdgeBrowserPluginException);
                            // With a pending selector, the tab combines it with the freshly built
                            // one for the same id.
                            nodeSelector = edgeTab.BuildSimilarSelector(_selector, nodeSelector, userDefinedID);

                        }
                        catch (EdgeException ex)
                        {

                            // On failure, the raw pending selector is cached as this node's
                            // selector and cleared before the exception is thrown again. A later
                            // read therefore returns the cached value without throwing.
                            nodeSelector = _selector;
                            _selector = null;
                            throw ex;
                        }
                    }
                    // Clearing after a successful build makes the pending selector apply to one
                    // node only.
                    _selector = null;
                }
                // automationElement is set only by the inspect constructor, so nodes built from a
                // selector alone have no process details.
                string windowsProps = null;
                var mainModuleFilepath = automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(automationElement.Properties.ProcessId.Value, out windowsProps);
                //获取cssSelector
                var cssSelector = edgeTab.BuildCssSelector(userDefinedID);
                return ExtractViewData.AddCommonProps(nodeSelector, BrowserGuiType, mainModuleFilepath, clickRelativelyCoord: cssSelector, windowProps: windowsProps);
            }
        }

        public IntPtr WindowHandle => IntPtr.Zero;

        public IGuiNode Parent => new EdgeNode(edge, null, null);

        public IGuiNode AutomationElementParent => new EdgeNode(edge, null, null) { };

        /// <summary>
        /// Returns the shared bounds, which come from the last InspectNode or GetRegion call and
        /// not necessarily from this node.
        /// </summary>
        public Rectangle BoundingRectangle => rectangle;

        public List<IGuiNode> Children => null;

        public bool IsTopLevelWindow => false;

        /// <summary>
        /// 查找元素的Edge端返回即为图片base64, 此方法仅自身使用做外观
        /// </summary>

        public string FindElementWithPicPath(string strPicPath)
        {
            return "true";
        }
        /// <summary>
        /// 获取元素的html值, 此方法仅自身使用做外观
        /// </summary>
        public string GetHTML()
        {
            return "";
        }

        /// <summary>
        /// 查找元素, 此方法仅自身使用做外观
        /// </summary>
        public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context)
        {
            return "";
        }

        public Bitmap ElementToBitmap()
        {
            return null;
        }
        /// <summary>
        /// 获取表格值
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string GetTableData(string input)
        {
           // Reads table data through the cached edgeElement; the input argument is not used.
           return edgeElement.GetTableData();
        }
        public void IntoView()
        {
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.ScrollIntoViewIfNeeded();
        }
        /// <summary>
        /// 获取html
        /// </summary>
        /// <returns></returns>
        public string GetHtml()
        {
            // 判断edge是否可以执行
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            return edgeElement.GetHtml();
        }
        /// <summary>
        /// 确认下载
        /// </summary>
        public static void ConfirmDowload()
        {
            // Finds the browser window through FindWindowHandle and walks its direct children. The
            // first child with a child named "下载" is searched through all its descendants for a
            // "打开" button.
            IntPtr intPtrMian = FindWindowHandle(WindowTitleSuffix);
            var Elements = UiCommon.UIAAutomation.FromHandle(intPtrMian);
            var findElement = Elements.FindAllChildren();
            foreach (var item in findElement)
            {
                // The null-conditional makes a missing child list count as no match, so the loop
                // moves on to the next child.
                if (item.FindAllChildren()?.Any(a => a.Name == "下载") == true)
                {
                    var sonElement = item.FindAllChildren().FirstOrDefault(a => a.Name == "下载");
                    var firstElements = sonElement.FindAllDescendants();
                    foreach (var firstOne in firstElements)
                    {
                        // Only a Button named exactly "打开" matches; other controls with that name
                        // are skipped.
                        if (firstOne.Name == "打开" && firstOne.ControlType == FlaUI.Core.Definitions.ControlType.Button)
                        {
                            // Setting the flag before the click stops ElementDownload from calling
                            // this again during the same wait.
                            isFinded = true;
                            var rect = firstOne.BoundingRectangle;
                            Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
                            return;
                        }
                    }
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// 获取进程窗口
        /// </summary>
        /// <returns></returns>
        public static IntPtr FindWindowHandle(string title)
        {
            {
                // Returns the main window handle of the first browser process whose main window
                // title contains the given text, or IntPtr.Zero when none does.
                foreach (Process p in Process.GetProcessesByName(BrowserProcessName))
                {
                    // IndexOf(string) is a culture-sensitive substring test, so the text may
                    // appear anywhere in the title.
                    if (p.MainWindowTitle.IndexOf(title) != -1)
                    {
                        return p.MainWindowHandle;
                    }
                }
                return IntPtr.Zero;
            }
        }
        public void MouseRightThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            if (clickParams.operateType == (int)MouseClickType.Simulate && offsetX == 0 && offsetY == 0)
            {
                // The scripted path sends a right double click and then one more right click,
                // three right clicks in total.
                edgeElement.RightDoubleClick();
                edgeElement.RightClick();
                return;
            }
            else
            {
                edgeTab.IsActive();
                SetForeground();
                edgeElement.ScrollIntoViewIfNeeded();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                // The real-input path sends the same three right clicks at the position MouseMove
                // sets.
                Mouse.RightDoubleClick();
                Mouse.RightClick();
            }
        }

        public void MouseConterThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            // A middle double click followed by a single middle click, with no activation or id
            // check beyond the one inside MouseMove.
            Mouse.DoubleClick(FlaUI.Core.Input.MouseButton.Middle);
            Mouse.Click(FlaUI.Core.Input.MouseButton.Middle);
        }

        public void MouseThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            // The scripted path needs the same centre-only, zero-offset conditions as MouseClick,
            // and then sends a double click plus a click.
            if (clickParams.operateType == (int)MouseClickType.Simulate && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == (int)CursorPos.Center)
            {
                edgeElement = new EdgeElement(edgeTab, userDefinedID);
                edgeElement.DoubleClick();
                edgeElement.Click();
                return;
            }
            else
            {
                edgeTab.IsActive();
                SetForeground();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                Mouse.LeftDoubleClick();
                Mouse.LeftClick();
            }
        }

        /// <summary>
        /// inputType 1 types real keys, 0 uses scripted input, and 2 pastes through the clipboard.
        /// Any other value does nothing once the element is found to be editable.
        /// </summary>
        public void SetText(string text, int isReplace, int inputType,int interval)
        {
            if (string.IsNullOrEmpty(userDefinedID)) throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            edgeElement = new EdgeElement(edgeTab, userDefinedID);
            edgeElement.Focus();
            if (edgeElement.IsEditable())
            {
                if(inputType == 1)
                {
                    edgeTab.IsActive();
                    SetForeground();
                    edgeElement.ScrollIntoViewIfNeeded();
                    var isAdditional = isReplace == (int)ElementTextType.Replace ? 1 : 0;
                    // Replace mode clears with Ctrl+A and Delete. Append mode selects all and
                    // presses Right to move the caret to the end without deleting anything.
                    if (isAdditional == 1)
                    {
                        Keyboard.Press(VirtualKeyShort.CONTROL);
                        Keyboard.Press(VirtualKeyShort.KEY_A);
                        Keyboard.Press(VirtualKeyShort.DELETE);
                        Keyboard.Release(VirtualKeyShort.DELETE);
                        Keyboard.Release(VirtualKeyShort.KEY_A);
                        Keyboard.Release(VirtualKeyShort.CONTROL);
                        Thread.Sleep(200);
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
                    // A positive interval types one character at a time with interval milliseconds
                    // between them. Example: "ab" with 50 types "a", waits 50 ms, types "b" and
                    // waits 50 ms.
                    if(interval>0)
                    {
                        foreach (var item in BreakString(text))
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
                else if(inputType == 0)
                {
                    // Same mapping as the non-simulated path of the other SetText overload.
                    var replace = isReplace == (int)ElementTextType.Replace ? 1 : 0;
                    var textState = replace == (int)IsAdditional.True ? true : false;
                    edgeElement.Input(text, textState);
                }
                else if(inputType == 2) {

                    String str2 = string.Empty;
                    // The raw isReplace value is passed to the clipboard paste together with an
                    // empty third argument.
                    UiCommon.ClipboardPaste(text, isReplace, str2);
                }
            }
            else
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeNotOperableElement);
            }
        }
        /// <summary>
        /// 传入进来一个字符串 输出一个list， 里面的是一个个的字
        /// </summary>
        /// <param name="_str"></param>
        /// <returns></returns>
        public List<string> BreakString(string _str)
        {
            // Splits on UTF-16 code units, so a character outside the Basic Multilingual Plane,
            // such as an emoji, becomes two separate halves.
            List<string> _listResult = new List<string>();
            foreach (var item in _str.ToCharArray())
            {
                _listResult.Add(item.ToString());
            }
            return _listResult;
        }

        /// <summary>
        /// Id of the table found by the last IsTable read. TableNodeSelector reads it, so IsTable
        /// must be read first.
        /// </summary>
        static string table_userDefinedID;
        static bool _isTable = false;

        public bool IsTable
        {
            get
            {
                // Asks the shared browser handle, not the tab, whether the current element belongs
                // to a table; each read overwrites both statics.
                _isTable = edge.GetIsTableName(userDefinedID, out table_userDefinedID);
                return _isTable;

            }
        }

        /// <summary>
        /// Per-instance cache. Once set, a later IsTable result pointing at a different table does
        /// not change it.
        /// </summary>
        private string tableNodeSelector;
        public string TableNodeSelector
        {
            get
            {
                if (string.IsNullOrEmpty(tableNodeSelector))
                {
                    // Builds from the table id that IsTable stored, not from the current element's
                    // id.
                    tableNodeSelector = edgeTab.BuildSelector(table_userDefinedID);
                }

                // A node found by selector alone has no automation element, so no process details.
                string windowsProps = null;
                var mainModuleFilepath = automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(automationElement.Properties.ProcessId.Value, out windowsProps);
                //获取cssSelector
                var cssSelector = edgeTab.BuildCssSelector(table_userDefinedID);
                return ExtractViewData.AddCommonProps(tableNodeSelector, BrowserGuiType, mainModuleFilepath, clickRelativelyCoord: cssSelector, windowProps: windowsProps);
            }
        }

        public List<SelectorProps> AutoBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel)
        {
            //1.将原始元素的selector转换本地匹配数量
            var cssSelectorResult = GetElementFromSelectorAll(JsonHelper.ToJson(paramModel.OnlyContainsTagsSelector));
            //2、通过本地匹配数量得到额外的相似元素的SelectorProps了
            List<string> originalSelectors = new List<string>();
            // The lookup returns a JSON array of matching element ids; it also replaces the shared
            // edge, tab and title.
            JArray ss = JArray.Parse(cssSelectorResult);
            if(ss.Count == 1)
            {
                // A single match means the element has no similar siblings, so the original
                // selector is returned unchanged.
                return paramModel.OriginalSelector;
            }
            foreach (var result in ss)
            {
                // The current element is skipped, so only the other matches become candidates for
                // comparison.
                if (result.ToString() != userDefinedID)
                {
                    var oSelector = edgeTab.BuildSelector(result.ToString());
                    JArray oSelectorArray = JArray.Parse(oSelector);
                    // Removes the first, tab-level entry and keeps the rest as compact JSON for
                    // each candidate.
                    oSelectorArray.Remove(oSelectorArray[0]);
                    string originalSelector = oSelectorArray.ToString(Newtonsoft.Json.Formatting.None);
                    originalSelectors.Add(originalSelector);
                }
            }
            var collectDataSelector = BuilidCollectDataSelector(paramModel.OriginalSelector, originalSelectors);
            return collectDataSelector;
        }

        /// <summary>
        /// 对比两个selector构建采集数据的selector
        /// </summary>
        /// <param name="paramModel"></param>
        /// <returns></returns>
        public List<SelectorProps> CompareBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel)
        {
            // Both selectors are cut to the shorter length by dropping trailing entries. For
            // example, lengths 5 and 3 keep entries 0 to 2 of each.
            var originalSelectorPropsList = JsonHelper.ToObject<List<SelectorProps>>(paramModel.OriginalSelector);
            var compareSelectorPropsList = JsonHelper.ToObject<List<SelectorProps>>(paramModel.CompareOriginalSelector);
            if (originalSelectorPropsList.Count > compareSelectorPropsList.Count)
            {
                originalSelectorPropsList.RemoveRange(compareSelectorPropsList.Count, originalSelectorPropsList.Count - compareSelectorPropsList.Count);
            }
            if (originalSelectorPropsList.Count < compareSelectorPropsList.Count)
            {
                compareSelectorPropsList.RemoveRange(originalSelectorPropsList.Count, compareSelectorPropsList.Count - originalSelectorPropsList.Count);
            }
            // Any position where Type or Name differ between the two selectors returns an empty
            // list, and no similar selector is built.
            for (int i = 0; i < originalSelectorPropsList.Count; i++)
            {
                if (originalSelectorPropsList[i].Type != compareSelectorPropsList[i].Type || originalSelectorPropsList[i].Name != compareSelectorPropsList[i].Name)
                {
                    return new List<SelectorProps>();
                }
            }
            // With the structure matching at every position, the merge is done by
            // EdgeTab.CompareBulidSimileSelector.
            return EdgeTab.CompareBulidSimileSelector(originalSelectorPropsList, compareSelectorPropsList);
        }

        /// <summary>
        /// 去除与相似元素不同的属性
        /// </summary>
        /// <param name="originalSelectorPropsList"></param>
        /// <param name="similarSelectorPropsList"></param>
        /// <returns></returns>
        private List<SelectorProps> CompareSelectorAndRemoveDiffProps(List<SelectorProps> originalSelectorPropsList, List<SelectorProps> similarSelectorPropsList)
        {
            // Keeps, for each entry, only the original props that appear with the same name and
            // value in the similar entry at the same position. The similar list must be at least
            // as long as the original.
            for (int i = 0; i < originalSelectorPropsList.Count; i++)
            {
                originalSelectorPropsList[i].Props = originalSelectorPropsList[i].Props
                    .Where(osp => similarSelectorPropsList[i].Props.Any(ssp => ssp.Name == osp.Name && ssp.Value == osp.Value))
                    .ToList();
            }
            // The original list is changed in place and then returned.
            return originalSelectorPropsList;
        }

        /// <summary>
        /// 构建采集数据的selector
        /// </summary>
        /// <param name="originalSelector">原始元素Selector</param>
        /// <param name="structureSimilarSelectors">同系统相似元素的selector,不包含index</param>
        /// <returns></returns>
        private List<SelectorProps> BuilidCollectDataSelector(List<SelectorProps> originalSelector, List<string> structureSimilarSelectors)
        {
            // Picks the similar selector that differs least from the original and merges the two.
            // -1 means no candidate has been chosen yet.
            int indexForModify = -1;
            var originalSelectorPropsList = JsonHelper.ToObject<List<SelectorProps>>(originalSelector);
            var similarSelectorPropsLists = structureSimilarSelectors.Select(sss => JsonHelper.ToObject<List<SelectorProps>>(sss)).ToList();
            // Candidates with a different number of entries than the original are dropped, so
            // positions line up entry by entry.
            similarSelectorPropsLists.RemoveAll(sps => sps.Count() != originalSelectorPropsList.Count());

            var diffCountListDic = new Dictionary<int, List<int>>();
            // Only these three prop names count when the original and candidate entries are
            // compared.
            string[] efectivePropNameArr = new string[] { "class", "id", "@index" };

            for (int i = 0; i < originalSelectorPropsList.Count; i++)
            {
                // The filtered props are removed from the deserialized original entries, which are
                // what the early returns send back.
                originalSelectorPropsList[i].Props.RemoveAll(osp => !efectivePropNameArr.Contains(osp.Name));
                for (int j = 0; j < similarSelectorPropsLists.Count; j++)
                {
                    if (!diffCountListDic.ContainsKey(j))
                    {
                        diffCountListDic[j] = new List<int>();
                    }
                    // An original prop counts as the same when the candidate entry at position i
                    // has a prop with equal name and value. The diff for a position is how many
                    // original props are left unmatched.
                    int sameCount = originalSelectorPropsList[i].Props.Count(osp => similarSelectorPropsLists[j][i].Props.Any(ssp => ssp.Name == osp.Name && ssp.Value == osp.Value));
                    int diffCount = originalSelectorPropsList[i].Props.Count - sameCount;
                    diffCountListDic[j].Add(diffCount);
                }
            }

            // Summarises each candidate by its total diff, the first and last positions with a
            // diff, and its entry count.
            var diffSumList = diffCountListDic.Select(diffCountList => new
            {
                Index = diffCountList.Key,
                DiffSum = diffCountList.Value.Sum(),
                FirstDiffIndex = diffCountList.Value.FindIndex(v => v > 0),
                LastDiffIndex = diffCountList.Value.FindLastIndex(v => v > 0),
                NodeCount = diffCountList.Value.Count
            }).ToList();

            // Candidates with no difference at all are removed. If none remain, the filtered
            // original is returned.
            diffSumList.RemoveAll(data => data.DiffSum == 0);
            if (diffSumList.Count() == 0)
            {
                return originalSelectorPropsList;
            }
            //和原始元素最后一个相比，存在1个类名不同的sibring情况的时候，就很容易走进这里
            if (diffSumList.Count(data => data.FirstDiffIndex == data.LastDiffIndex && data.LastDiffIndex == data.NodeCount - 1) < diffSumList.Count)
            {
                //只有有前面的任意的差异匹配都去除掉最后一项匹配的项任意不匹配的项
                diffSumList.RemoveAll(data => data.FirstDiffIndex == data.LastDiffIndex && data.LastDiffIndex == data.NodeCount - 1);
            }
            // Among the remaining candidates, the smallest total diff wins. Example: A with diffs
            // [0,0,1], which differ only at the last entry, and B with [0,1,1]; A is removed above
            // and B is chosen.
            int mindiffSum = diffSumList.Select(data => data.DiffSum).Min();

            var theMinDiffDatas = diffSumList.Where(data => data.DiffSum == mindiffSum);
            if (theMinDiffDatas.Count() > 0)
            {
                // Ties are settled by how many tied candidates share the earliest first diff
                // versus the latest last diff. Example: A [0,1,0] and B [1,0,0] each count 1, so
                // A, the one with the latest last diff, wins.
                var firstDiffMinData = theMinDiffDatas.OrderBy(data => data.FirstDiffIndex).First();
                var lastDiffMaxData = theMinDiffDatas.OrderBy(data => data.LastDiffIndex).Last();
                var firstDiffMinDataCount = theMinDiffDatas.Count(data => data.FirstDiffIndex == firstDiffMinData.FirstDiffIndex);
                var lastDiffMaxDataCount = theMinDiffDatas.Count(data => data.LastDiffIndex == lastDiffMaxData.LastDiffIndex);
                //最小的有两个或者两个以上的让后一个出现的概率多（最后一个属性的可能性高）
                if (firstDiffMinDataCount > lastDiffMaxDataCount)
                {
                    // The earliest-first-diff candidate wins only when strictly more candidates
                    // share that position; an equal count goes to the latest-last-diff candidate.
                    indexForModify = firstDiffMinData.Index;
                }
                else
                {
                    indexForModify = lastDiffMaxData.Index;
                }

            }
            if (indexForModify == -1)
            {
                return originalSelectorPropsList;
            }
    
            var similarSelectorPropsList = similarSelectorPropsLists[indexForModify];
            // The merge uses the original selector parameter, which has all its props, not the
            // filtered list.
            return EdgeTab.CompareBulidSimileSelector(originalSelector, similarSelectorPropsList);
        }
        public string GetNextElementBuildSelector(List<string> cssSelectorList)
        {
            try
            {
                // Keeps an existing browser handle and tab if there is one; a new Edge is made
                // only when the field is null.
                edge = edge ?? new Edge(10);
                // Up to 10 passes. A pass without a tab sleeps 100 ms; a pass with a tab but no
                // result repeats at once.
                for (int i = 0; i < 10; i++)
                {
                    edgeTab = edgeTab ?? edge.Acquire("","","","");
                    if (edgeTab != null)
                    {
                        // An empty list gets one empty selector, which changes the caller's list,
                        // so the tab is asked once with no selector.
                        if (cssSelectorList.Count == 0)
                            cssSelectorList.Add("");
                        foreach (string cssSelector in cssSelectorList)
                        {
                            // Selectors are tried in list order, and the first non-empty id is
                            // returned.
                            string nextId = edgeTab.GetNextElementBuildSelector(cssSelector);
                            if (!string.IsNullOrEmpty(nextId))
                            {
                                return nextId;
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                        NLogger.Default.Info("未获取到ChromeTab信息");
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Every failure, including tab errors, is reported as UIAEdgeSeekInformationIsNull
                // with the cause attached.
                throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull, ex);
            }
        }
        public static void ScrollIntoView(string srcoll)
        {
            // The JSON must have a scrollTop field; an empty value becomes 0 as the target.
            JObject jo = JsonConvert.DeserializeObject<JObject>(srcoll);
            // 上一次
            int _scrollTopEdge = ((jo["scrollTop"].ToString()) == "" ? 0 : Convert.ToInt32(jo["scrollTop"].ToString()));
            // -1 never equals a real reading, so the first pass always continues past the
            // no-change test.
            int _scrollTop = -1;
            edge = edge ?? new Edge(10);
            // 重试10次
            for (int i = 0; i < 10; i++)
            {
                // Acquiring with empty title and url takes the fallback tab; up to 10 attempts are
                // made, 100 ms apart.
                edgeTab = edge.Acquire("", "", "", "");
                if (edgeTab != null)
                {
                    while (true)
                    {
                        // A value that cannot be parsed reads as 0, and the fraction is truncated
                        // by the int cast.
                        float.TryParse(edgeTab.GetScroll("top"), out float currentScrollTop);
                        int scrollTop = (int)currentScrollTop;
                        // Stops when the position has not changed since the last read. Example:
                        // the target is 800 but the page stops at 500, so the reads go 0, 500, 500
                        // and the loop ends.
                        if (_scrollTop == scrollTop)
                        {
                            break;
                        }
                        else
                        {
                            _scrollTop = scrollTop;
                        }
                        // Stops as soon as the current position reaches or passes the target;
                        // otherwise the code scrolls toward it and waits 200 ms.
                        if (scrollTop >= _scrollTopEdge)
                            break;
                        edgeTab.Scroll("top", _scrollTopEdge);
                        Thread.Sleep(200);
                    }
                    
                    // After one tab is handled, the retry loop ends whether or not the target was
                    // reached.
                    break;
                }
                else
                {
                    Thread.Sleep(100);
                    NLogger.Default.Info("未获取到ChromeTab信息");
                }
            }
        }
        /// <summary>
        /// 获取要操作的edgeTab实例
        /// 1.title和url查找指定的工作窗口
        /// 2.为空的话查找活动窗口
        /// 3.为空的话查找第一个可操作的窗口
        /// </summary>
        /// <param name="jsonObj"></param>
        /// <returns></returns>
        private static EdgeTab InitChromeTab(List<SelectorProps> jsonObj)
        {
            // Reads the static edge, so callers must assign it first, as each caller in this class
            // does.
            EdgeTab edgeTab = null;
            #region  新加plugin用的中转
            // Only a first entry with at least one prop is searched by title and url. A missing
            // prop passes null value and pattern.
            if (jsonObj.Count > 0 && jsonObj[0].Props != null && jsonObj[0].Props.Count > 0)
            {
                Props props_title = jsonObj[0]?.Props.Find(p => p.Name == "title");
                Props props_url = jsonObj[0]?.Props.Find(p => p.Name == "url");
                edgeTab = edge.Acquire(props_title?.Value, props_title?.Pattern, props_url?.Value, props_url?.Pattern);
            }
            #endregion
            if (edgeTab == null)
            {
                edgeTab = edge.Acquire("", "", "", "");
            }
            return edgeTab;
        }
        public static List<List<string>> GetCollectDataFromSelector(List<SelectorProps> sameParentsProps, List<CollectData_SelectorData> selectorDataList)
        {
            IsExecution();
            try
            {
                List<List<string>> resultList = new List<List<string>>();
                // Replaces the shared edge; the tab is looked up again on each of up to 10
                // attempts.
                edge = new Edge(10);
                // 重试10次
                for (int i = 0; i < 10; i++)
                {

                    edgeTab = InitChromeTab(sameParentsProps);
                    if (edgeTab != null)
                    {
                        var timeOut = 10_000;
                        // Waits up to 10,000 ms for the tab to load before querying, and refreshes
                        // the cached title.
                        edge.IsLoaded(edgeTab.TabId, timeOut);
                        getTitle = Title(edgeTab.TabId);
                        // Both selector lists are sent as compact JSON, and the reply is read as
                        // rows of strings.
                        resultList = JsonHelper.ToObject<List<List<string>>>(edgeTab.QueryCollectionData(JsonHelper.ToJsonNoneFormating(sameParentsProps), JsonHelper.ToJsonNoneFormating(selectorDataList)));
                        return resultList;
                    }
                    else
                    {
                        Thread.Sleep(100);
                        NLogger.Default.Info("未获取到ChromeTab信息");
                    }
                }
                // Reached only when no tab was found in 10 attempts; the result is then an empty
                // list.
                return resultList;
            }
            catch (Exception ex)
            {
                // Any failure, including JSON errors in the reply, becomes
                // UIAEdgeSeekInformationIsNull.
                throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull, ex);
            }
        }

        /// <summary>
        /// old方式得到编号
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="EdgeException"></exception>
        public static string GetElementFromSelectorAllOld(string selector)
        {
            IsExecution();
            try
            {
                // Reads the older selector format as a raw JSON array; only its first item decides
                // the tab and the cssSelector.
                edge = new Edge(10);
                JToken jtoken = JsonHelper.JsonDesByNewtonJson(selector);
                string cssSelector = string.Empty;
                // 重试10次
                for (int i = 0; i < 10; i++)
                {
                    foreach (var item in jtoken)
                    {
                        cssSelector = item.Value<string>("cssSelector");
                        // When title and url are both present, both must be non-empty to acquire
                        // by both; if either is empty, the loop breaks and edgeTab keeps its
                        // earlier value.
                        if (item.Value<string>("title") != null && item.Value<string>("url") != null)
                        {
                            if (string.IsNullOrEmpty(item.Value<string>("title").ToString()) || string.IsNullOrEmpty(item.Value<string>("url").ToString()))
                                break;
                            edgeTab = edge.Acquire(item.Value<string>("title").ToString(), item.Value<string>("url").ToString());
                            break;
                        }
                        else if (!string.IsNullOrEmpty(item.Value<string>("title")))
                        {
                            edgeTab = edge.Acquire(item.Value<string>("title").ToString());
                            break;
                        }
                        else if (!string.IsNullOrEmpty(item.Value<string>("url")))
                        {
                            edgeTab = edge.Acquire(null, item.Value<string>("url").ToString());
                            break;
                        }
                        else
                        {
                            // An item with no title or url acquires a tab with no filter.
                            edgeTab = edge.Acquire();
                            break;
                        }
                    }
                    if (edgeTab != null)
                    {
                        JArray jArray = new JArray();
                        getTitle = Title(edgeTab.TabId);
                        // Waits only up to 1000 ms for loading before the query runs.
                        edge.IsLoaded(edgeTab.TabId, 1000);
                        JArray jarr = new JArray();
                        // With a cssSelector, a single id is looked up, falling back to the CSS
                        // query. This also updates the shared current element.
                        if (!string.IsNullOrEmpty(cssSelector))
                        {
                            userDefinedID = edgeTab.QuerySelectorOld(selector);
                            if (string.IsNullOrEmpty(userDefinedID))
                            {
                                userDefinedID = edgeTab.QueryCssSelector(selector);
                            }
                            jarr.Add(userDefinedID);
                        }
                        else
                        {
                            // Without one, every matching id is returned by the older all-match
                            // query, and the current element is not changed.
                            jarr = JArray.Parse(edgeTab.QuerySelectorAllOld(selector));
                        }
                        // An empty result throws, and the catch below turns it into the same error
                        // without the cause.
                        if (jarr.Count == 0)
                            throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
                        foreach (var userId in jarr)
                        {
                            jArray.Add(edgeTab.BuildSelector(userId.ToString()));
                        }
                        // Returns a JSON array with one built selector string for each id.
                        return jArray.ToString();
                    }
                    else
                    {
                        Thread.Sleep(100);
                        NLogger.Default.Info("未获取到EdgeTab信息");
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            }
        }
        /// <summary>
        /// 根据Selector和cssSelector取所有匹配到的元素
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="EdgeException"></exception>
        public static string GetElementFromSelectorAll(string selector, string cssSelector = null, string resultAttrName = null)
        {
            IsExecution();
            try
            {
                edge = new Edge(10);
                // The selector must deserialize as a list of SelectorProps entries; its first
                // entry picks the tab through InitChromeTab.
                var propListList = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);
                // 重试10次
                for (int i = 0; i < 10; i++)
                {
                    edgeTab = InitChromeTab(propListList);
                    if (edgeTab != null)
                    {
                        getTitle = Title(edgeTab.TabId);
                        // An attribute query waits up to 10,000 ms for loading; the other two
                        // queries wait 1000 ms.
                        var timeOut = string.IsNullOrEmpty(resultAttrName) ? 1000 : 10000;
                        edge.IsLoaded(edgeTab.TabId, timeOut);
                        string resultId = string.Empty;
                        // A cssSelector takes priority over resultAttrName, and the plain selector
                        // query is used when neither is given.
                        if (!string.IsNullOrEmpty(cssSelector))
                        {
                            resultId = edgeTab.QuerySelectorAll(selector,cssSelector);
                        }
                        else if (!string.IsNullOrEmpty(resultAttrName))
                        {
                            resultId = edgeTab.QuerySelectorAllAttr(selector, resultAttrName);
                        }
                        else
                        {
                            resultId = edgeTab.QuerySelectorAll(selector);
                        }
                        // Returns the raw array of matches; unlike the single-element lookups, the
                        // shared current id is not changed.
                        JArray resultArray = JArray.Parse(resultId);
                        // No match throws, and the catch wraps it with the original exception as
                        // the cause.
                        if (resultArray.Count == 0)
                            throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
                        return resultArray.ToString();
                    }
                    else
                    {
                        Thread.Sleep(100);
                        NLogger.Default.Info("未获取到EdgeTab信息");
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull,ex);
            }

        }

        /// <summary>
        /// 取所有匹配到的元素
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="EdgeException"></exception>
        public static IGuiNode GetElementFromSelectorOld(string selector, bool isMove = true, bool isHighlighting = false)
        {
            // Resolves one element from the older selector format, makes it the shared current
            // element and returns a node for it. Errors are logged and return null instead of
            // throwing.
            IsExecution();
            try
            {
                edge = new Edge(10);
                JToken jtoken = JsonHelper.JsonDesByNewtonJson(selector);
                string cssSelector = string.Empty;
                // 重试10次
                for (int i = 0; i < 10; i++)
                {
                    // Picks the tab the same way as GetElementFromSelectorAllOld, using the first
                    // item of the array.
                    foreach (var item in jtoken)
                    {
                        cssSelector = item.Value<string>("cssSelector");
                        if (item.Value<string>("title") != null && item.Value<string>("url") != null)
                        {
                            if (string.IsNullOrEmpty(item.Value<string>("title").ToString()) || string.IsNullOrEmpty(item.Value<string>("url").ToString()))
                                break;
                            edgeTab = edge.Acquire(item.Value<string>("title").ToString(), item.Value<string>("url").ToString());
                            break;
                        }
                        else if (!string.IsNullOrEmpty(item.Value<string>("title")))
                        {
                            edgeTab = edge.Acquire(item.Value<string>("title").ToString());
                            break;
                        }
                        else if (!string.IsNullOrEmpty(item.Value<string>("url")))
                        {
                            edgeTab = edge.Acquire(null, item.Value<string>("url").ToString());
                            break;
                        }
                        else
                        {
                            edgeTab = edge.Acquire();
                            break;
                        }
                    }
                    if (edgeTab != null)
                    {
                        getTitle = Title(edgeTab.TabId);
                        edge.IsLoaded(edgeTab.TabId, 1000);
                        // Without a cssSelector the newer single query runs first, and the CSS
                        // query is tried when it finds nothing.
                        if (string.IsNullOrEmpty(cssSelector))
                        {
                            userDefinedID = edgeTab.QuerySelector(selector);
                            // 遍历不到 使用old方式
                            edgeTab.QuerySelectorAllOld(selector);
                            if (string.IsNullOrEmpty(userDefinedID))
                            {
                                userDefinedID = edgeTab.QueryCssSelector(selector);
                            }
                        }
                        else
                        {
                            // With a cssSelector, only the CSS query is used.
                            userDefinedID = edgeTab.QueryCssSelector(selector); ;
                        }
                        if (string.IsNullOrEmpty(userDefinedID))
                            throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
                        // The wrapper is stored in the shared field, so methods that use the
                        // cached element act on this one.
                        edgeElement = new EdgeElement(edgeTab, userDefinedID);
                        if (isMove)
                            edgeElement.ScrollIntoViewIfNeeded();
                        if (isHighlighting)
                        {
                            edgeTab.IsActive();
                            getTitle = edge.Title(edge.ActiveTabID());
                            // Highlighting brings forward the window whose exact title is the
                            // active tab's title plus the suffix.
                            UiCommon.ForceShow(NativeMethods.FindWindow(null,getTitle + WindowTitleSuffix));
                        }
                        // The returned node has no automation element and reads the shared statics
                        // just set.
                        return new EdgeNode(edge, null, null);
                    }
                    else
                    {
                        Thread.Sleep(100);
                        NLogger.Default.Info("未获取到EdgeTab信息");
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                // Every failure, including no match, is logged, and null is returned instead of an
                // exception.
                NLogger.Default.Error("Edge Error:"+e);
                return null;
            }
        }
        /// <summary>
        /// 取所有匹配到的元素
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="EdgeException"></exception>
        public static IGuiNode GetElementFromSelector(string selector, string cssSelector, bool isMove = true, bool isHighlighting = false)
        {
            IsExecution();
            try
            {
                edge = new Edge(10);
                // The selector must deserialize as a list of SelectorProps entries; InitChromeTab
                // picks the tab from its first entry on each attempt.
                var propListList = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);
                // 重试10次
                for (int i = 0; i < 10; i++)
                {
                    edgeTab = InitChromeTab(propListList);
                    if (edgeTab != null)
                    {
                        getTitle = Title(edgeTab.TabId);
                        edge.IsLoaded(edgeTab.TabId, 1000);
                        if (string.IsNullOrEmpty(cssSelector))
                        {
                            userDefinedID = edgeTab.QuerySelector(selector);
                        }
                        else
                        {
                            // With a cssSelector, both the selector and the CSS selector go to a
                            // single query.
                            userDefinedID = edgeTab.QuerySelector(selector, cssSelector); ;
                        }
                        // No match throws, and the catch below reports it as
                        // UIAEdgeSeekInformationIsNull without the cause.
                        if (string.IsNullOrEmpty(userDefinedID))
                            throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
                        edgeElement = new EdgeElement(edgeTab, userDefinedID);
                        if (isMove)
                            edgeElement.ScrollIntoViewIfNeeded();
                        if (isHighlighting)
                        {
                            edgeTab.IsActive();
                            getTitle = edge.Title(edge.ActiveTabID());
                            // Unlike the older lookup, this brings forward the first browser
                            // process window whose title contains the suffix, not a window matched
                            // by exact title.
                            UiCommon.ForceShow(FindWindowHandle(WindowTitleSuffix));
                        }
                        // The node relies on the shared edgeTab, userDefinedID and edgeElement set
                        // above.
                        return new EdgeNode(edge, null, null);
                    }
                    else
                    {
                        Thread.Sleep(100);
                        NLogger.Default.Info("未获取到EdgeTab信息");
                    }
                }
                // Reached after 10 attempts without a tab, 100 ms apart.
                return null;
            }
            catch (Exception)
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeSeekInformationIsNull);
            }

        }
    }
}
