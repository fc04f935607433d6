/*
 * Automates browser pages through a tab object backed by a browser extension and a native
 * messaging host. The static entry points first check that the host is registered and running.
 * They then create a FireFox session, pick a tab using the title and url props of a selector's
 * first level, query the page for an element id and return a node. All state sits in static
 * fields, so userDefinedID, chromeTab, chromeElement, getTitle and rectangle describe whichever
 * element was found last, and every node instance, including those returned by Parent, reads that
 * same element. A finder such as InspectNode, GetElementFromSelector or GetElementFromSelectorOld
 * must run before any instance action. Actions either call script-side methods on a FireFoxElement
 * or, when offsets or a cursor position are given, raise the window and send real mouse and
 * keyboard input through FlaUI.
 */
#undef DEBUG
#undef TRACE

using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

using Mouse = FlaUI.Core.Input.Mouse;
using MouseButton = FlaUI.Core.Input.MouseButton;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace CYVARO.RPA.Plugin.FireFox
{
    public class FireFoxNode : Selector, IGuiNode_6_1_0, IGuiWebNode
    {
        /// <summary>
        /// Holds the last non-blank window title that ChromeWindowTitles yields during InspectNode;
        /// it is public and static, so all nodes share it.
        /// </summary>
        public static string title = string.Empty;
        public static string url = string.Empty;
        /// <summary>
        /// Selector passed to InspectNode. NodeSelector consumes it once to build a similar-element
        /// selector and then sets it back to null.
        /// </summary>
        internal static string _selector = string.Empty;
        /// <summary>
        /// Browser session shared by every method. Most static entry points replace it with a fresh
        /// FireFox(10) before use; GetNextElementBuildSelector and ScrollIntoView reuse an existing
        /// one.
        /// </summary>
        private static FireFox firefox;
        /// <summary>
        /// Tab that the current element belongs to. The finders set it, and every element action,
        /// NodeSelector and the download helpers read it.
        /// </summary>
        private static FireFoxTab chromeTab;
        /// <summary>
        /// Script-side handle for the current element. Most instance actions rebuild it from
        /// chromeTab and userDefinedID first, but GetSubElements, ScrollIntoViewIfNeeded and
        /// GetTableData use whatever value the last finder or action left here.
        /// </summary>
        private static FireFoxElement chromeElement;
        /// <summary>
        /// Title of the current tab. The code adds the browser's window-title suffix to it to find
        /// the top-level window, and passes it to FireFoxTab.GetMousePosition before bounds
        /// queries.
        /// </summary>
        private static string getTitle = String.Empty;
        /// <summary>
        /// Last element bounds computed by InspectNode or GetRegion; BoundingRectangle returns this
        /// value unchanged.
        /// </summary>
        private static Rectangle rectangle;
        /// <summary>
        /// Page-side id of the current element, as returned by the tab queries. When it is empty,
        /// the element actions throw QuerySelector; ControlType takes the text after its last '/'.
        /// </summary>
        private static string userDefinedID;
        /// <summary>
        /// Per-instance cache for NodeSelector; once built, later reads reuse it.
        /// </summary>
        private string nodeSelector;
        /// <summary>
        /// UI Automation element given to the four-argument constructor. It is used only to read
        /// the process id for the selector's process path and name, and it is null for nodes made
        /// by the three-argument constructor.
        /// </summary>
        internal AutomationElement automationElement;


        public eGuiType GuiType => eGuiType.FireFox;

        /// <summary>
        /// Builds the node from a serialized selector through the Selector base. No static state
        /// changes here, so element actions still depend on an earlier finder call.
        /// </summary>
        public FireFoxNode(string json) : base(json, null)
        {
        }

        /// <summary>
        /// The tab and element arguments are not stored; element actions use the static chromeTab
        /// and chromeElement that the finder has already set.
        /// </summary>
        public FireFoxNode(AutomationElement automationElement, FireFox chrome, FireFoxTab chromeTab, FireFoxElement chromeElement)
        {
            // 初始化Chrome类
            firefox = chrome;
            this.automationElement = automationElement;
        }

        /// <summary>
        /// Replaces the shared session with the given one and leaves automationElement null, so
        /// NodeSelector and TableNodeSelector report no process path for this node.
        /// </summary>
        public FireFoxNode(FireFox chrome, FireFoxTab chromeTab, FireFoxElement chromeElement)
        {
            // 初始化Chrome类
            firefox = chrome;
        }

        /// <summary>
        /// 执行先需要运行扩展
        /// 检验是否有注册表值、服务是否开启
        /// </summary>
        public static void IsExecution()
        {
            // 1.是否已注册扩展到注册表
            var executablePath = Registry.CurrentUser.OpenSubKey(@"Software\Mozilla\NativeMessagingHosts\ii.rpa.chromenativemsg");
            // Only the current user's registry hive is checked. An absent key means the host was
            // never registered, and FireFoxExtensionNotInstalled is thrown.
            if (executablePath != null)
            {
                // 2.看是否有NavitiveExe 的进程。
                var nativeExe = Process.GetProcessesByName("CYVARO.RPA.NativeMessagingHostFireFox");
                // Registration alone is not enough: at least one host process with this exact name
                // must be running, or LaunchFireFoxFailed is thrown.
                if (nativeExe.Length == 0)
                {
                    // 如果EXE没运行，就直接报错。
                    throw new FireFoxException(eErrorMessageType.LaunchFireFoxFailed);
                }
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.FireFoxExtensionNotInstalled);
            }
        }

        /// <summary>
        /// 初始化环境 
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string StartConfig(string file)
        {
            IsExecution();
            firefox = new FireFox(10);
            // The tab is read from a static on FireFox, not from the new instance, so it reflects
            // whatever FireFox last stored there.
            chromeTab = FireFox.chromeTab;
            chromeTab.IsActive();
            // The extension's page script is read from the file and injected only when the tab
            // reports that it cannot run JavaScript yet.
            if (!chromeTab.IsExecutorJavaScript())
            {
                var cxtProvider = new FireFoxExtensionProvider(file);
                string plugInCode = cxtProvider.LoadInjectCode();
                chromeTab.InJectScript(plugInCode);
            }
            string s = chromeTab.StartConfig();
            // The session is stopped once the configuration result is in hand; the static firefox
            // and chromeTab fields still refer to it afterwards.
            FireFox.Stop();
            return s;
        }
        /// <summary>
        /// 捕捉窗口
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string StartCapture(string info)
        {
            IsExecution();
            firefox = new FireFox(10);
            chromeTab = FireFox.chromeTab;
            // Same sequence as StartConfig without the injection step: host check, new session,
            // capture request, then stop.
            string s = chromeTab.StartCapture(info);
            FireFox.Stop();
            return s;
        }
        /// <summary>
        /// 开启窗口监视
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static IEnumerable<string> ChromeWindowTitles(Point point)
        {
            // 获取其他方法的Win32句柄
            foreach (var title in WindowsByClassFinder.WindowTitlesForClass("MozillaWindowClass", point))
            {
                // 有用有效数据
                if (!string.IsNullOrWhiteSpace(title))
                {
                    // Lazy iterator: titles come out one at a time, blank ones are dropped, and
                    // nothing runs until the caller enumerates, as InspectNode does to keep the
                    // last title.
                    yield return title;
                }
            }
        }

        /// <summary>
        /// Exposes the static id, so every instance reports the element found last, not the element
        /// it was created for.
        /// </summary>
        public string UserDefinedID => userDefinedID;

        /// <summary>
        /// 获取元素矩形
        /// </summary>
        /// <param name="eleIds"></param>
        /// <returns></returns>
        public static string GetBoundings(string eleIds)
        {
            // Takes a JSON array of element ids and returns a JSON array whose items are JSON
            // strings of each bounding box; the result is double-encoded, so each entry must be
            // parsed again.
            var eleIdsArr = new JArray();
            foreach (JToken eleId in JArray.Parse(eleIds))
            {
                // Overwrites the shared current-element id on each pass, so after the loop it
                // holds the last id in the array.
                userDefinedID = eleId.ToString();
                // Refreshes the window position for the current tab title before each bounds
                // query; getTitle comes from the last finder call.
                FireFoxTab.GetMousePosition(getTitle);
                var boundingBox = chromeTab.BuildElementBounding(userDefinedID);

                eleIdsArr.Add(JsonConvert.SerializeObject(boundingBox));
            }
            return eleIdsArr.ToString();
        }
        /// <summary>
        /// 根据元素id构建选择器
        /// </summary>
        /// <param name="eleIds"></param>
        /// <returns></returns>
        public static string BuildSelectors(string eleIds, string selector)
        {
            // For each id, builds its selector from the tab, puts the caller's first level in
            // place of the tab's first level, and adds the common props. For example, ids [a,b]
            // with selector [W,...] give two selectors that both start with W.
            var eleIdsArr = new JArray();
            var jsonIds = JArray.Parse(eleIds);
            var jsonSelector = JArray.Parse(selector);

            foreach (JToken eleId in jsonIds)
            {
                var selectorArr =
                    JArray.Parse(chromeTab.BuildSelector(eleId.ToString()));
                selectorArr[0] = jsonSelector[0];
                var newSelectorStr =
                    ExtractViewData.AddCommonProps(selectorArr.ToString(), eGuiType.FireFox.ToString());
                eleIdsArr.Add(newSelectorStr);
            }
            return eleIdsArr.ToString();
        }


        /// <summary>
        /// 拾取元素
        /// </summary>
        /// <param name="element"></param>
        /// <param name="point"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool InspectNode(AutomationElement element, Point point, string selector, out IGuiNode node)
        {
            // node stays null on every false return, including the exception path, so callers must
            // check the result before using it.
            node = null;
            // Runs outside the try, so a missing or stopped host surfaces as an exception instead
            // of a false result.
            IsExecution();
            try
            {
                // An empty selector leaves the previous _selector value in place rather than
                // clearing it.
                if (!string.IsNullOrEmpty(selector))
                {
                    _selector = selector;
                }
                // 获取本机所有窗口标题
                foreach (var strTitle in ChromeWindowTitles(point))
                {
                    // Only the last non-blank title survives the loop.
                    title = strTitle;
                }

                // 判断是否存在Chrome窗口
                firefox = new FireFox(10);

                // 进行Dom分析
                userDefinedID = firefox.ElementFormPoint(point);

                NLogger.Default.Trace("FireFox UniqueId " + userDefinedID);

                // An empty id means no page element lay under the point; the method returns false
                // and node stays null.
                if (!string.IsNullOrEmpty(userDefinedID))
                {
                    // Bounds are taken at pick time and cached in the static rectangle that
                    // BoundingRectangle returns.
                    rectangle = firefox.GetElementBounding(point, userDefinedID);
                    chromeTab = FireFox.chromeTab;
                    // Title() creates another FireFox(10) and stores it in the static firefox. The
                    // session passed to the node below is therefore the one Title created, not the
                    // one that resolved the id.
                    getTitle = Title(chromeTab.TabId);
                    FireFoxTab.GetMousePosition(getTitle);
                    // The automation element is kept so NodeSelector can add the process path; the
                    // tab and element arguments are null because the statics already hold them.
                    node = new FireFoxNode(element, firefox, null, null);

                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the stack trace is dropped and the caller
                // gets false.
                NLogger.Default.Error("FireFox Exception:" + e.Message);
                return false;
            }
        }


        /// <summary>
        /// 通过selector查找符合条件的元素
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static string GetElementFromSelectorAll(string selector, string cssSelector = null, string resultAttrName = null)
        {
            IsExecution();
            try
            {
                firefox = new FireFox(10);
                // The selector is a JSON list of SelectorProps; InitChromeTab uses the title and
                // url props of its first entry to pick the tab.
                var jsonSelector = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);
                // Up to ten attempts, 100 ms apart, to acquire a tab. If none is found, the method
                // returns null instead of throwing.
                for (var i = 0; i < 10; i++)
                {
                    chromeTab = InitChromeTab(jsonSelector);

                    if (chromeTab != null)
                    {
                        getTitle = Title(chromeTab.TabId);

                        // Attribute queries wait up to 10000 for the page to load and other
                        // queries wait 1000; the unit is whatever IsLoaded expects.
                        int timeout = string.IsNullOrEmpty(resultAttrName) ? 1000 : 10000;
                        firefox.IsLoaded(chromeTab.TabId, timeout);

                        string jsonStr = string.Empty;
                        // The branches are exclusive: a CSS selector takes priority, then an
                        // attribute name, and otherwise the plain selector query runs.
                        if (!string.IsNullOrEmpty(cssSelector))
                        {
                            jsonStr = chromeTab.QuerySelectorAll(selector, cssSelector, -1);
                        }
                        else if (!string.IsNullOrEmpty(resultAttrName))
                        {
                            jsonStr = chromeTab.QuerySelectorAllAttr(selector, resultAttrName);
                        }
                        else
                        {
                            jsonStr = chromeTab.QuerySelectorAll(selector);
                        }

                        // An empty match list is an error; the QuerySelector exception thrown here
                        // is caught below and rethrown inside another QuerySelector exception.
                        var jsonArr = JArray.Parse(jsonStr);
                        if (jsonArr.Count == 0)
                            throw new FireFoxException(eErrorMessageType.QuerySelector);
                        return jsonArr.ToString();

                    }
                    // Reached only when no tab was acquired on this attempt.
                    Thread.Sleep(100);
                    NLogger.Default.Info("未获取到FireFoxTab信息");
                }
                return null;
            }
            catch (Exception e)
            {
                throw new FireFoxException(eErrorMessageType.QuerySelector, e);
            }
        }




        public static List<List<string>> GetCollectDataFromSelector(List<SelectorProps> sameParentsProps, List<CollectData_SelectorData> selectorDataList)
        {
            IsExecution();
            try
            {
                // Starts as an empty list, which is what the caller gets if no tab is acquired in
                // ten tries.
                var result = new List<List<string>>();
                firefox = new FireFox(10);
                for (var i = 0; i < 10; i++)
                {
                    // The tab is chosen from the first level of the shared-parent selector.
                    chromeTab = InitChromeTab(sameParentsProps);

                    if (chromeTab != null)
                    {
                        int timeout = 10000;
                        firefox.IsLoaded(chromeTab.TabId, timeout);

                        getTitle = Title(chromeTab.TabId);

                        // Both argument lists are sent as unformatted JSON, and the reply is
                        // parsed into a list of string lists.
                        result = JsonHelper.ToObject<List<List<string>>>(chromeTab.QueryCollectionData(JsonHelper.ToJsonNoneFormating(sameParentsProps), JsonHelper.ToJsonNoneFormating(selectorDataList)));
                        return result;
                    }
                    Thread.Sleep(100);
                    NLogger.Default.Info("未获取到ChromeTab信息");
                }
                return result;
            }
            catch (Exception e)
            {
                throw new FireFoxException(eErrorMessageType.QuerySelector, e);
            }
        }

        /// <summary>
        /// Picks a tab using the title and url props of the selector's first level, together with
        /// their match patterns. When the list is empty, the first level has no props, or no tab
        /// matches, it falls back to an Acquire call with empty criteria, and it returns null only
        /// if that fallback also finds nothing.
        /// </summary>
        static FireFoxTab InitChromeTab(List<SelectorProps> jsonObj)
        {
            FireFoxTab fireFoxTab = null;
            if (jsonObj.Count > 0 && jsonObj[0].Props != null && jsonObj[0].Props.Count > 0)
            {
                // A missing prop passes null for both its value and its pattern.
                var titleProp = jsonObj[0]?.Props.Find(p => p.Name == "title");
                var urlProp = jsonObj[0]?.Props.Find(p => p.Name == "url");
                fireFoxTab = firefox.Acquire(titleProp?.Value, titleProp?.Pattern, urlProp?.Value, urlProp?.Pattern, false);
            }

            if (fireFoxTab == null)
            {
                // Fallback with every criterion empty.
                fireFoxTab = firefox.Acquire("", "", "", "", false);
            }
            return fireFoxTab;
        }

        /// <summary>
        /// Handles the older selector format: a JSON array of objects with title, url and
        /// cssSelector keys. The result is a JSON array holding the selector rebuilt for each
        /// matching element id.
        /// </summary>
        public static string GetElementFromSelectorAllOld(string selector)
        {
            IsExecution();
            try
            {
                firefox = new FireFox(10);
                JToken jsonObj = JsonHelper.JsonDesByNewtonJson(selector);
                string cssSelector = string.Empty;
                for (int i = 0; i < 10; i++)
                {
                    // Only the first object is examined, because every branch ends in break;
                    // cssSelector and the tab come from element zero.
                    foreach (JToken value in jsonObj)
                    {
                        cssSelector = value.Value<string>("cssSelector");
                        if (value.Value<string>("title") != null && value.Value<string>("url") != null)
                        {
                            // When both keys exist but either one is empty, no Acquire happens and
                            // chromeTab keeps its previous value.
                            if (string.IsNullOrEmpty(value.Value<string>("title").ToString()) || string.IsNullOrEmpty(value.Value<string>("url").ToString()))
                            {
                                break;
                            }
                            chromeTab = firefox.Acquire(value.Value<string>("title").ToString(), value.Value<string>("url").ToString());
                            break;
                        }
                        else if (!string.IsNullOrEmpty(value.Value<string>("title")))
                        {
                            chromeTab = firefox.Acquire(value.Value<string>("title").ToString(), null);
                            break;
                        }
                        else if (!string.IsNullOrEmpty(value.Value<string>("url")))
                        {
                            chromeTab = firefox.Acquire(null, value.Value<string>("url").ToString());
                            break;
                        }
                        else
                        {
                            chromeTab = firefox.Acquire(null, null);
                            break;
                        }
                    }
                    if (chromeTab != null)
                    {
                        var newJsonArr = new JArray();
                        getTitle = Title(chromeTab.TabId);
                        firefox.IsLoaded(chromeTab.TabId, 1000);
                        var jsonArr = new JArray();
                        // With a cssSelector only one element is sought, trying the old query
                        // first and the CSS query second. The single id, possibly empty, becomes
                        // the array.
                        if (!string.IsNullOrEmpty(cssSelector))
                        {
                            userDefinedID = chromeTab.QuerySelectorOld(selector, 0, null);
                            if (string.IsNullOrEmpty(userDefinedID))
                            {
                                userDefinedID = chromeTab.QueryCssSelector(selector, 0, null);
                            }
                            jsonArr.Add(userDefinedID);
                        }
                        else
                        {
                            jsonArr = JArray.Parse(chromeTab.QuerySelectorAllOld(selector, -1, null));
                        }

                        // An empty result throws. Every exception in this method ends up as a
                        // plain QuerySelector without the inner exception.
                        if (jsonArr.Count == 0)
                            throw new FireFoxException(eErrorMessageType.QuerySelector);

                        // Each id is turned back into a full selector string.
                        foreach (JToken eleId in jsonArr)
                        {
                            newJsonArr.Add(chromeTab.BuildSelector(eleId.ToString()));
                        }

                        return newJsonArr.ToString();

                    }
                    Thread.Sleep(100);
                    NLogger.Default.Info("未获取到FireFoxTab信息");
                }
                return null;
            }
            catch (Exception)
            {
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            }
        }


        /// <summary>
        /// 通过selector查找符合条件的元素
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static IGuiNode GetElementFromSelector(string selector, string cssSelector, bool isMove = true, bool isHighlighting = false)
        {
            IsExecution();
            try
            {
                firefox = new FireFox(10);
                // Same JSON selector format as GetElementFromSelectorAll; its first entry decides
                // the tab.
                var jsonSelector = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);
                for (var i = 0; i < 10; i++)
                {
                    chromeTab = InitChromeTab(jsonSelector);

                    if (chromeTab != null)
                    {
                        getTitle = Title(chromeTab.TabId);
                        // Waits up to 1000 for the page to load before querying.
                        firefox.IsLoaded(chromeTab.TabId, 1000);
                        if (!string.IsNullOrEmpty(cssSelector))
                        {
                            // A given cssSelector narrows the query; otherwise the JSON selector
                            // alone is used.
                            userDefinedID = chromeTab.QuerySelector(selector, cssSelector);
                        }
                        else
                        {
                            userDefinedID = chromeTab.QuerySelector(selector);
                        }

                        if (string.IsNullOrEmpty(userDefinedID))
                            throw new FireFoxException(eErrorMessageType.QuerySelector); ;


                        // The static element handle is replaced, so later calls such as
                        // GetSubElements and ScrollIntoViewIfNeeded use this match.
                        chromeElement = new FireFoxElement(chromeTab, userDefinedID);
                        if (isMove)
                        {
                            chromeElement.ScrollIntoViewIfNeeded();
                        }

                        // Highlighting activates the tab, reads the active tab's title again, and
                        // forces to the front the top-level window with that title plus the
                        // browser's suffix. If the titles differ, FindWindow finds no window.
                        if (isHighlighting)
                        {
                            chromeTab.IsActive();
                            getTitle = firefox.Title(firefox.ActiveTabID());
                            UiCommon.ForceShow(NativeMethods.FindWindow(null, getTitle + " — Mozilla Firefox"));
                        }

                        // The returned node holds no state of its own; it reads the statics just
                        // set.
                        return new FireFoxNode(firefox, null, null);

                    }
                    Thread.Sleep(100);
                    NLogger.Default.Info("未获取到FireFoxTab信息");
                }
                return null;
            }
            catch (Exception e)
            {
                // The caught exception is not attached, so the caller sees only QuerySelector.
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            }
        }

        /// <summary>
        /// Counterpart of GetElementFromSelector for the old format; failures are logged and null
        /// is returned rather than thrown.
        /// </summary>
        public static IGuiNode GetElementFromSelectorOld(string selector, bool isMove = true, bool isHighlighting = false)
        {
            IsExecution();
            try
            {

                firefox = new FireFox(10);
                JToken jsonObj = JsonHelper.JsonDesByNewtonJson(selector);
                string cssSelector = string.Empty;
                for (int i = 0; i < 10; i++)
                {
                    // As in GetElementFromSelectorAllOld, only the first object is used because
                    // every branch breaks.
                    foreach (JToken value in jsonObj)
                    {
                        cssSelector = value.Value<string>("cssSelector");
                        if (value.Value<string>("title") != null && value.Value<string>("url") != null)
                        {
                            if (string.IsNullOrEmpty(value.Value<string>("title").ToString()) || string.IsNullOrEmpty(value.Value<string>("url").ToString()))
                            {
                                break;
                            }
                            chromeTab = firefox.Acquire(value.Value<string>("title").ToString(), value.Value<string>("url").ToString());
                            break;
                        }
                        else if (!string.IsNullOrEmpty(value.Value<string>("title")))
                        {
                            chromeTab = firefox.Acquire(value.Value<string>("title").ToString(), null);
                            break;
                        }
                        else if (!string.IsNullOrEmpty(value.Value<string>("url")))
                        {
                            chromeTab = firefox.Acquire(null, value.Value<string>("url").ToString());
                            break;
                        }
                        else
                        {
                            chromeTab = firefox.Acquire(null, null);
                            break;
                        }
                    }

                    if (chromeTab != null)
                    {
                        getTitle = Title(chromeTab.TabId);
                        firefox.IsLoaded(chromeTab.TabId, 1000);
                        // The query order depends on cssSelector. Without one, the old selector
                        // query runs first with the CSS query as fallback; with one, the CSS query
                        // runs first.
                        if (string.IsNullOrEmpty(cssSelector))
                        {
                            userDefinedID = chromeTab.QuerySelectorOld(selector, 0, null);
                            if (string.IsNullOrEmpty(userDefinedID))
                            {
                                userDefinedID = chromeTab.QueryCssSelector(selector, 0, null);
                            }
                        }
                        else
                        {
                            userDefinedID = chromeTab.QueryCssSelector(selector, 0, null);
                            if (string.IsNullOrEmpty(userDefinedID))
                            {
                                userDefinedID = chromeTab.QuerySelectorOld(selector, 0, null);
                            }
                        }

                        if (string.IsNullOrEmpty(userDefinedID))
                            throw new FireFoxException(eErrorMessageType.QuerySelector); ;

                        chromeElement = new FireFoxElement(chromeTab, userDefinedID);
                        if (isMove)
                        {
                            chromeElement.ScrollIntoViewIfNeeded();
                        }

                        if (isHighlighting)
                        {
                            chromeTab.IsActive();
                            getTitle = firefox.Title(firefox.ActiveTabID());
                            UiCommon.ForceShow(NativeMethods.FindWindow(null, getTitle + " — Mozilla Firefox"));
                        }

                        return new FireFoxNode(firefox, null, null);

                    }
                    Thread.Sleep(100);
                    NLogger.Default.Info("未获取到FireFoxTab信息");
                }
                return null;
            }
            catch (Exception e)
            {
                NLogger.Default.Error("FireFoxTab Error:" + e);
                return null;
            }
        }


        public string Idx => "0";

        public string AutomationId => "";

        /// <summary>
        /// Fixed class name reported for every node, whatever the element.
        /// </summary>
        public string ClassName => "Chrome_WidgetWin_1";

        public string ControlType
        {
            get
            {
                // Derived from the id: the text after the last '/'. For example, "a/b/input" gives
                // "input", and an id without '/' is returned whole.
                if (string.IsNullOrEmpty(userDefinedID))
                {
                    return "";
                }
                var userDefinedIDArr = userDefinedID.Split('/');
                if (userDefinedIDArr.Length != 0)
                {
                    return userDefinedIDArr[userDefinedIDArr.Length - 1];
                }
                return "";
            }
        }

        /// <summary>
        /// Reads GetAttribute with an empty name and returns whatever the element gives back for
        /// that.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(userDefinedID))
                    throw new FireFoxException(eErrorMessageType.QuerySelector); ;
                chromeElement = new FireFoxElement(chromeTab, userDefinedID);
                return chromeElement.GetAttribute("");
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
                // Built once per instance and cached; the common props and CSS selector are still
                // recomputed on every read.
                if (string.IsNullOrEmpty(nodeSelector))
                {
                    // Without a picked-from selector, the element's own selector is used as it is.
                    if (string.IsNullOrEmpty(_selector))
                    {
                        nodeSelector = chromeTab.BuildSelector(userDefinedID);
                    }
                    else
                    {
                        // The plain selector is built first because BuildSimilarSelector takes it
                        // as input.
                        nodeSelector = chromeTab.BuildSelector(userDefinedID);
                        try
                        {
                            if (string.IsNullOrEmpty(_selector))
                            {
                                throw new FireFoxException(eErrorMessageType.SpecifiedElementPackaging);
                            }
                            nodeSelector =
                                chromeTab.BuildSimilarSelector(_selector, nodeSelector, userDefinedID);
                        }
                        catch (FireFoxException firefoxE)
                        {
                            // On failure, the cache keeps the original _selector, _selector is
                            // cleared, and the exception propagates; a later read returns the
                            // cached value without retrying.
                            nodeSelector = _selector;
                            _selector = null;
                            throw firefoxE;
                        }
                    }
                    // _selector is consumed by one read, so only the first node read after
                    // InspectNode gets similar-selector building.
                    _selector = null;
                }

                // Process details come from the AutomationElement when present. Nodes created
                // through the three-argument constructor leave it null.
                string processName = null;
                string processPath = automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(automationElement.Properties.ProcessId.Value, out processName);
                // The CSS selector is rebuilt from the current static id on each read.
                var cssSelector = chromeTab.BuildCssSelector(userDefinedID);
                return ExtractViewData.AddCommonProps(nodeSelector, eGuiType.FireFox, processPath, null, cssSelector, null, processName);
            }
        }

        public IntPtr WindowHandle => IntPtr.Zero;

        /// <summary>
        /// Returns a new node over the same shared state, so it reports the same element rather
        /// than an ancestor; AutomationElementParent behaves the same way.
        /// </summary>
        public IGuiNode Parent => new FireFoxNode(firefox, null, null);

        public IGuiNode AutomationElementParent => new FireFoxNode(firefox, null, null);

        public Rectangle BoundingRectangle => rectangle;

        public List<IGuiNode> Children => null;

        public bool IsTopLevelWindow => false;



        public static string Executejs(string scriptCode, string @params)
        {
            // Requires an earlier finder call: with no tab it throws OpenFireFox, and with no
            // element id it throws QuerySelector.
            if (chromeTab != null)
            {
                if (string.IsNullOrEmpty(userDefinedID))
                    throw new FireFoxException(eErrorMessageType.QuerySelector);
                var chromeElement = new FireFoxElement(chromeTab, userDefinedID);

                // Milliseconds since the Unix epoch give the script a global name of the form
                // scriptCode<ms>, so each call defines a new name unless two calls fall in the
                // same millisecond.
                var ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var st = Convert.ToInt64(ts.TotalMilliseconds);
                // The first call only assigns the function, for example "scriptCode12345=<code>",
                // and the later call invokes it by that name.
                var scriptmode = string.Format("scriptCode{0}={1}", st, scriptCode);

                chromeElement.Executejs(scriptmode);
                // Short pause between defining the function and invoking it.
                Thread.Sleep(100);

                // An empty parameter string or "[]" calls the function with no arguments.
                if (String.IsNullOrEmpty(@params) || @params == "[]")
                {
                    return chromeElement.Executejs(string.Format(string.Format("scriptCode{0}()", st)));
                }
                else
                {
                    JArray jsonobj = null;
                    try
                    {
                        jsonobj = JArray.Parse(@params);
                    }
                    catch (Exception)
                    {
                        throw new FireFoxException(eErrorMessageType.InputParamsFormat);
                    }

                    // Arguments are rendered as JavaScript literals and joined with commas; for
                    // example, ["a",3,1.5,true] becomes "a",3,1.5,true.
                    int jsonCount = jsonobj.Count;
                    string paramsStr = string.Empty;
                    foreach (JToken value in jsonobj)
                    {
                        switch (value.Type)
                        {
                            case JTokenType.String:
                                // Strings are JSON-serialized, so quotes and backslashes arrive
                                // escaped inside double quotes.
                                paramsStr += JsonConvert.SerializeObject(value.ToString());
                                break;
                            case JTokenType.Integer:
                                paramsStr += Convert.ToInt32(value).ToString();
                                break;
                            case JTokenType.Float:
                                // Double.ToString uses the invariant culture, so the decimal
                                // separator is always a dot.
                                paramsStr += Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);
                                break;
                            case JTokenType.Boolean:
                                // bool.ToString gives True or False, which is lowered to the
                                // JavaScript keywords.
                                paramsStr += Convert.ToBoolean(value).ToString().ToLower();
                                break;
                            // Nulls, arrays, objects and any other token types are rejected as a
                            // parameter format error.
                            default:
                                throw new FireFoxException(eErrorMessageType.InputParamsFormat);
                        }
                        // Counts down so no comma is added after the last argument.
                        jsonCount--;
                        if (jsonCount > 0)
                        {

                            paramsStr += ",";
                        }

                    }
                    var sb = new StringBuilder(256);

                    sb.Append(string.Format("scriptCode{0}({1})", st, paramsStr));
                    return chromeElement.Executejs(sb.ToString());
                }

            }
            else
            {
                throw new FireFoxException(eErrorMessageType.OpenFireFox);
            }

        }

        public static void WebBrowserScreenshot(string title, string savePath = "")
        {
            // GetMousePosition for the given title supplies the rectangle that is captured.
            Screenshot(FireFoxTab.GetMousePosition(title), savePath);
        }



        /// <summary>
        /// 中键点击
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            // There is no element-id check here; GetRegion inside MouseMove throws QuerySelector
            // when no element is current.
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            FlaUI.Core.Input.Mouse.Click(MouseButton.Middle);
        }

        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            FlaUI.Core.Input.Mouse.DoubleClick(MouseButton.Middle);
        }

        /// <summary>
        /// cursorPos picks the anchor: 0 centre, 1 top-left, 2 top-right, 3 bottom-left, 4
        /// bottom-right, 5 a random point inside. Offsets are added except for 5, and other values
        /// leave the cursor where it is. For example, bounds (100,200,50,20) with cursorPos 4 and
        /// offset (2,3) give (152,223).
        /// </summary>
        public void MouseMove(int cursorPos, int offsetX = 0, int offsetY = 0)
        {
            // Bounds are fetched once with type 3; cursorPos 0 fetches them a second time through
            // GetClickablePoint.
            var rect = GetRegion(3);

            if (cursorPos == 0)
            {
                var point1 = GetClickablePoint();
                Mouse.Position = new Point(point1.X + offsetX, point1.Y + offsetY);
            }
            else if (cursorPos == 1)
            {
                Mouse.Position = new Point(rect.X + offsetX, rect.Y + offsetY);
            }
            else if (cursorPos == 2)
            {
                Mouse.Position = new Point(rect.X + rect.Width + offsetX, rect.Y + offsetY);
            }
            else if (cursorPos == 3)
            {
                Mouse.Position = new Point(rect.X + offsetX, rect.Y + rect.Height + offsetY);
            }
            else if (cursorPos == 4)
            {
                Mouse.Position = new Point(rect.X + rect.Width + offsetX, rect.Y + rect.Height + offsetY);
            }
            else if (cursorPos == 5)
            {
                Mouse.Position = rect.GetRandomPoint();
            }
        }

        /// <summary>
        /// 获取页面指定标签下的元素
        /// </summary>
        public string GetSubElements()
        {
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;
            // Uses the handle left by the last finder or action instead of rebuilding it from the
            // id.
            return chromeElement.GetChild();
        }

        public static void ScrollIntoViewIfNeeded()
        {
            IsExecution();

            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement.ScrollIntoViewIfNeeded();
        }

        /// <summary>
        /// Copies the given screen rectangle into a bitmap of the same size and saves it to
        /// picPath. Any failure, such as a zero-sized rectangle or an unwritable path, surfaces as
        /// Run with the original exception inside.
        /// </summary>
        public static void Screenshot(Rectangle rectangle, string picPath)
        {
            try
            {
                using (var stream = new Bitmap(rectangle.Width, rectangle.Height))
                {
                    using (Graphics myGraphics = Graphics.FromImage(stream))
                    {
                        myGraphics.CopyFromScreen(rectangle.X, rectangle.Y, 0, 0, rectangle.Size);

                    }
                    stream.Save(picPath);
                }
            }
            catch (Exception e)
            {
                throw new FireFoxException(eErrorMessageType.Run, e);
            }
        }

        /// <summary>
        /// Searches all descendants for the first element matching both name and class name, and
        /// returns null when nothing matches.
        /// </summary>
        public static AutomationElement GetSaveAsElement(AutomationElement automationElement, string name, string className)
        {
            var andCondition = new AndCondition(
                    new List<ConditionBase>()
                    {
                        new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, name),
                        new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.ClassName, className)
                    }
                    );
            return automationElement.FindAll(TreeScope.Descendants, andCondition).FirstOrDefault();
        }

        /// <summary>
        /// Looks for a top-level window named by the current tab title plus a fixed suffix and
        /// clicks the centre of its first descendant with the given name. Returns true when no such
        /// window exists as well, and false only after a logged exception.
        /// </summary>
        private static bool SelectedReserver()
        {
            try
            {
                var elementHandle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, getTitle + " - Google Chrome");


                if (elementHandle != IntPtr.Zero)
                {

                    // Short wait before the window's descendants are queried.
                    Thread.Sleep(200);


                    var element = UiCommon.UIAAutomation.FromHandle(elementHandle);
                    var andCondition = new AndCondition(
                        new List<ConditionBase>()
                        {
                            new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, "保留")
                        }
                        );

                    var r = element.FindAll(TreeScope.Descendants, andCondition).FirstOrDefault().BoundingRectangle;
                    Mouse.LeftClick(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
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
        /// Polls four times, sleeping one second before each check, for a top-level window with
        /// exactly this title. It returns true as soon as the window appears, so the wait is
        /// between one and four seconds.
        /// </summary>
        private static bool FindSaveAsFrom(string fromName)
        {
            for (var i = 0; i < 4; ++i)
            {
                //等待弹出保存窗口;
                Thread.Sleep(1000);
                var elementHandle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, fromName);
                if (elementHandle != IntPtr.Zero)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// After a 200 ms pause, clicks the centre of the named push button in the window with the
        /// given title; if that window does not exist, nothing happens.
        /// </summary>
        private static void NotarizeSaveAs()
        {


            Thread.Sleep(200);
            var elementHandle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "确认另存为");


            if (elementHandle != IntPtr.Zero)
            {
                var element = UiCommon.UIAAutomation.FromHandle(elementHandle);
                var index = GetSaveAsElement(element, "是(Y)", "CCPushButton").BoundingRectangle;
                Mouse.LeftClick(new Point(index.X + index.Width / 2, index.Y + index.Height / 2));
            }


        }
        /// <summary>
        /// Fills the save dialog's file-name box with saveFile joined to fileName and clicks its
        /// save button. When fileName is empty, it is first read back from the box and returned
        /// through ref, keeping the suggested name; for example, saveFile C:\out with suggested
        /// a.zip types C:\out\a.zip. Returns true also when the dialog is absent, and false only on
        /// a logged exception.
        /// </summary>
        private static bool SaveAs(string saveFile, ref string fileName)
        {
            try
            {
                var elementHandle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "请输入要保存的文件名…");
                if (elementHandle != IntPtr.Zero)
                {

                    Thread.Sleep(200);
                    var element = UiCommon.UIAAutomation.FromHandle(elementHandle);
                    var cmpElement = GetSaveAsElement(element, "文件名:", "AppControlHost");
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = cmpElement.AsComboBox().EditableText;
                    }
                    cmpElement.AsComboBox().EditableText = Path.Combine(saveFile, fileName);
                    Thread.Sleep(200);
                    var r = GetSaveAsElement(element, "保存(S)", "Button").BoundingRectangle;
                    Mouse.LeftClick(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                }
                return true;
            }
            catch (Exception e)
            {
                NLogger.Default.Trace(e);
                return false;
            }
        }


        /// <summary>
        /// 查找消极阻止弹出窗口
        /// </summary>
        /// <returns></returns>
        static bool FindFireFoxDownload()
        {
            // Any exception, for example no matching button, is swallowed and the method still
            // returns true.
            try
            {
                // 休眠等待500毫秒，如果有阻止的窗口会出来，不休眠可能找不到阻止窗口元素值
                for (var i = 0; i < 5; ++i)
                {
                    // Five rounds, 500 ms apart, look for a window of the dialog class. A click
                    // ends only the inner search, so the full five rounds always run.
                    Thread.Sleep(500);
                    var dialogHandle = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "MozillaDialogClass", null);
                    if (dialogHandle != IntPtr.Zero)
                    {
                        var dialog = UiCommon.UIAAutomation.FromHandle(dialogHandle);
                        if (dialog != null)
                        {
                            var condition = new AndCondition(new List<ConditionBase>()
                            {
                                new PropertyCondition(
                                    UiCommon.UIAAutomation.PropertyLibrary.Element.Name, "保存文件")
                            });
                            // Makes up to ten lookups for the named button. When its legacy
                            // accessibility state equals the fixed value, the dialog is brought
                            // forward and the search repeats; otherwise the button's centre is
                            // clicked after 200 ms.
                            for (var j = 0; j < 10; j++)
                            {
                                var saveButton = dialog.FindAll(TreeScope.Descendants, condition).FirstOrDefault();

                                if ((int)saveButton.Patterns.LegacyIAccessible.Pattern.State.Value != 257)
                                {
                                    Thread.Sleep(200);
                                    var r = saveButton.BoundingRectangle;
                                    Mouse.LeftClick(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                                    break;
                                }
                                else
                                {
                                    UiCommon.SetForegroundWindow(dialogHandle);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            // Returns true in every case.
            return true;
        }



        /// <summary>
        /// 通过元素下载文件
        /// </summary>
        /// <param name="saveFile"></param>
        /// <param name="fileName"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static string ElementDownload(string saveFile = "", string fileName = "", int timeout = 10000)
        {
            // The tab is activated before the id check, so a missing tab fails here rather than
            // with QuerySelector.
            chromeTab.IsActive();
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;

            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            // The element is scrolled into view before its bounds are read, so the screen click
            // lands on it.
            chromeElement.ScrollIntoViewIfNeeded();

            FireFoxTab.GetMousePosition(getTitle);
            var boundingBox = chromeTab.BuildElementBounding(userDefinedID);

            // Real left click at the centre of the bounds; for example, box (10,20,100,40) clicks
            // (60,40).
            Mouse.LeftClick(new Point(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2));

            // The download dialog is handled first, then the code checks for the save-as window.
            FindFireFoxDownload();
            //等待弹出保存窗口， 检测另存为窗口是否弹出
            string tempDownloadUrl = string.Empty;

            // If the save window appears, the target path saveFile plus fileName is known in
            // advance; the SaveAs step is retried once after 200 ms when it reports failure.
            if (FindSaveAsFrom("请输入要保存的文件名…"))
            {
                if (!SaveAs(saveFile, ref fileName))
                {
                    Thread.Sleep(200);
                    SaveAs(saveFile, ref fileName);
                }
                if (FindSaveAsFrom("确认另存为"))
                {
                    NotarizeSaveAs();
                    tempDownloadUrl = Path.Combine(saveFile, fileName);
                }
                tempDownloadUrl = Path.Combine(saveFile, fileName);
            }


            Stopwatch downloadCommon = new Stopwatch();
            downloadCommon.Start();
            try
            {
                // Takes the browser's current download list; only its first entry is tracked.
                var result = chromeTab.Downloading();
                // The parse acts as a format check: a reply that is not an array throws and
                // becomes DownURL.
                JArray.Parse(result.ToString());
                // Polls with no delay until timeout milliseconds pass, then falls through to
                // DownTimeout.
                while (downloadCommon.ElapsedMilliseconds <= timeout)
                {
                    int downLoadId = 0;
                    // An id that cannot be parsed becomes 0.
                    int.TryParse(result[0].Value<string>("id"), out downLoadId);
                    var searchResult = chromeTab.DownLoadSearch(downLoadId);
                    foreach (var value in searchResult)
                    {
                        if (result[0].Value<string>("id") == value.Value<string>("id").ToString())
                        {
                            if (!string.IsNullOrEmpty(tempDownloadUrl))
                            {
                                // With a known target, the code waits until bytesReceived equals
                                // totalBytes, compared as strings. It then copies the browser's
                                // file to the target when the paths differ, overwriting any
                                // existing file.
                                if (!(value.Value<string>("bytesReceived") == value.Value<string>("totalBytes")))
                                {
                                    continue;
                                }
                                if (tempDownloadUrl != value.Value<string>("filename").ToString())
                                {
                                    File.Copy(value.Value<string>("filename").ToString(), tempDownloadUrl, true);
                                }
                                downloadCommon.Stop();
                                // Backslashes are doubled in the returned path; for example,
                                // C:\a.txt comes back as C:\\a.txt.
                                return tempDownloadUrl.Replace("\\", "\\\\");
                            }
                            else
                            {
                                // Without a save dialog, the target becomes saveFile plus the
                                // browser's file name, and a later poll takes the copy branch.
                                tempDownloadUrl = Path.Combine(saveFile, Path.GetFileName(value.Value<string>("filename").ToString()));
                            }
                        }
                    }
                }
                downloadCommon.Stop();
            }
            catch (Exception e)
            {
                throw new FireFoxException(eErrorMessageType.DownURL, e);
            }
            throw new FireFoxException(eErrorMessageType.DownTimeout);

        }

        /// <summary>
        /// 通过下载链接下载文件
        /// </summary>
        /// <param name="downloadurl"></param>
        /// <param name="saveFile"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static string DownloadUrl(string downloadurl, string saveFile = "", int timeout = 10000)
        {
            IsExecution();
            firefox = new FireFox(10);
            chromeTab = FireFox.chromeTab;

            // Asks the tab to start the download and keeps its id as a string for matching.
            var downLoadId = chromeTab.DownLoadUrl(downloadurl);
            var downloadCommon = new Stopwatch();
            downloadCommon.Start();
            try
            {
                // Busy-polls until the download with this id reports a filename that exists on
                // disk; that file is then copied and the id returned.
                while (downloadCommon.ElapsedMilliseconds <= timeout)
                {
                    int downLoadIdInt = 0;
                    int.TryParse(downLoadId, out downLoadIdInt);
                    var searchResult = chromeTab.DownLoadSearch(downLoadIdInt);

                    foreach (var value in searchResult)
                    {
                        if (downLoadId == value.Value<string>("id").ToString() && value.Value<string>("filename") != null)
                        {
                            if (File.Exists(value.Value<string>("filename").ToString()))
                            {
                                // saveFile is the full destination file path here, not a folder,
                                // and an existing file is overwritten.
                                File.Copy(value.Value<string>("filename").ToString(), saveFile, true);
                                downloadCommon.Stop();
                                return value.Value<string>("id");
                            }
                        }
                    }
                }

                // The timeout exception is caught by the handler below and rethrown as DownURL
                // with it inside; exceptions of other types pass through unwrapped.
                throw new FireFoxException(eErrorMessageType.DownTimeout);
            }
            catch (FireFoxException e)
            {
                throw new FireFoxException(eErrorMessageType.DownURL, e);
            }
        }


        /// <summary>
        /// Replaces the shared session with a new one before reading the tab's URL.
        /// </summary>
        public static string Url(int tabId)
        {
            IsExecution();
            firefox = new FireFox(10);
            if (firefox != null)
            {
                return firefox.Url(tabId);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Like Url, replaces the shared session; the finders call it, so later actions use the
        /// session created here.
        /// </summary>
        public static string Title(int tabId)
        {
            IsExecution();
            firefox = new FireFox(10);
            if (firefox != null)
            {
                return firefox.Title(tabId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// With onlyCurrentUser, keeps only processes whose owner name from WMI equals
        /// Environment.UserName; the domain is not compared.
        /// </summary>
        public static Process[] GetProcessesByName(string processName, bool onlyCurrentUser)
        {
            if (!onlyCurrentUser)
            {
                return Process.GetProcessesByName(processName);
            }
            else
            {
                return Process.GetProcessesByName(processName).Where(m => GetProcessOwner(m.Id) == Environment.UserName).ToArray();
            }
        }

        /// <summary>
        /// 获取进程所属用户
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        public static string GetProcessOwner(int processId)
        {
            // WMI query for this one process. GetOwner fills ownerInfo with the user name and the
            // domain and returns 0 on success.
            var query = "Select * From Win32_Process Where ProcessID = " + processId.ToString();
            var searcher = new ManagementObjectSearcher(query);
            foreach (ManagementObject processObj in searcher.Get())
            {
                var ownerInfo = new string[] { string.Empty, string.Empty };
                if (Convert.ToInt32(processObj.InvokeMethod("GetOwner", ownerInfo)) == 0)
                {
                    return ownerInfo[0];
                }
            }
            // Returned when the process is gone or GetOwner fails, so such processes drop out of
            // the owner filter.
            return "NO OWNER";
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
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;
            // Each action rebuilds the element handle from the static tab and id, so it targets
            // the element most recently found through any node.
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.Focus();
        }

        public IGuiNode GetChildByIdx(int idx)
        {
            return null;
        }

        /// <summary>
        /// 获取元素中心点
        /// </summary>
        /// <returns></returns>
        public Point GetClickablePoint()
        {
            // Centre of the type-3 bounds using integer halves; for example, (100,200,51,21) gives
            // (125,210).
            var point = new Point();
            var rect = GetRegion(3);
            point.X = rect.X + rect.Width / 2;
            point.Y = rect.Y + rect.Height / 2;
            return point;
        }

        public string GetElementCheck()
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            return chromeElement.GetCheckStatus();
        }

        public string GetElementSelect(int selectType = 2)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            // selectType 1 reads option text; any other value reads option values.
            var attribute = selectType == 1 ? "text" : "value";
            return chromeElement.GetSelectOption(attribute).ToString();
        }

        public string GetElementSelectEx(string strJson)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            return chromeElement.GetSelectOptionEx(strJson).ToString();
        }

        /// <summary>
        /// 获取元素区域
        /// </summary>
        /// <param name="positionType"></param>
        /// <returns></returns>
        public Rectangle GetRegion(int positionType)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            // Refreshes the window position for the current tab title before either bounds query.
            FireFoxTab.GetMousePosition(getTitle);
            // Type 1 is rejected. Type 2 gives relative bounds and type 3 gives the bounds that
            // MouseMove uses as screen coordinates; any other value returns the cached rectangle
            // unchanged.
            if (positionType == 1)
            {
                throw new FireFoxException(eErrorMessageType.PositionTypeNotSupported);
            }
            if (positionType == 2)
            {
                rectangle = chromeTab.BuildRelativeElementBounding(userDefinedID);
            }
            else if (positionType == 3)
            {
                rectangle = chromeTab.BuildElementBounding(userDefinedID);
            }
            return rectangle;
        }

        public string GetText()
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            return chromeElement.GetText();
        }

        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            // The script click is used only when every default holds: operateType 0, no offset and
            // cursorPos 0. Anything else switches to a real click at the MouseMove anchor, after
            // the tab is activated, the window raised and the element scrolled into view.
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
            {
                chromeElement.Click();
            }
            else
            {
                chromeTab.IsActive();
                SetForeground();
                chromeElement.ScrollIntoViewIfNeeded();
                // The pause sits between scrolling and MouseMove, so the bounds it reads come
                // after the scroll.
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                FlaUI.Core.Input.Mouse.LeftClick();
            }
        }

        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            // Unlike MouseClick, cursorPos does not force the real-input path here;
            // MouseRightClick uses the same test.
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
            {
                chromeElement.DoubleClick();
            }
            else
            {
                chromeTab.IsActive();
                SetForeground();
                chromeElement.ScrollIntoViewIfNeeded();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                FlaUI.Core.Input.Mouse.DoubleClick(MouseButton.Left);
            }
        }

        public void MouseHover(UiElementHoverParams hoverParams = null)
        {
            if (hoverParams == null)
            {
                hoverParams = new UiElementHoverParams();
            }
            // Only moves the pointer; the only element check is GetRegion's, which throws when no
            // element is current.
            MouseMove(hoverParams.cursorPos, hoverParams.offsetX, hoverParams.offsetY);
        }

        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
            {
                chromeElement.RightClick();
            }
            else
            {
                chromeTab.IsActive();
                SetForeground();
                chromeElement.ScrollIntoViewIfNeeded();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                FlaUI.Core.Input.Mouse.RightClick();
            }
        }

        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeTab.IsActive();
            SetForeground();
            Thread.Sleep(500);
        }

        public void SetElementCheck(int check)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.Focus();
            // 0 unchecks the element; any other value checks it.
            if (check == 0)
            {
                chromeElement.SetCheckStatus(false);
            }
            else
            {
                chromeElement.SetCheckStatus(true);
            }
        }

        /// <summary>
        /// 设置下拉框多选
        /// </summary>
        /// <param name="selectType"></param>
        /// <param name="setValue"></param>
        public void SetElementMultipleSelect(int selectType, string setValue)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.Focus();
            // selectType 1 reads option text and any other value reads option values; this list is
            // the range and the match source below.
            var attribute = selectType == 1 ? "text" : "value";
            var options = JArray.Parse(chromeElement.GetSelectOptions(attribute).ToString());
            JArray values;
            try
            {
                values = JArray.Parse(setValue);
            }
            catch (Exception e)
            {
                throw new FireFoxException(eErrorMessageType.InputDataWrong, e);
            }

            // selectType 0 treats each value as an option index; other types match options by
            // substring.
            if (selectType == 0)
            {
                var indexArr = new JArray();
                // Every value must parse as an int and fall in the accepted range, or the whole
                // call throws before anything is selected.
                for (var i = 0; i < values.Count; i++)
                {
                    if (int.TryParse(values[i].ToString(), out int index))
                    {
                        // The accepted range is 0 through options.Count inclusive.
                        if (options.Count >= index && index >= 0)
                        {
                            indexArr.Add(index);
                        }
                        else
                        {
                            throw new FireFoxException(eErrorMessageType.SelectOutOfRange);
                        }
                    }
                    else
                    {
                        throw new FireFoxException(eErrorMessageType.InputDataWrong);
                    }
                }
                chromeElement.SetSelectOptions(indexArr);
                return;
            }

            var selectedArr = new JArray();
            IEnumerable<JToken> distinctArr = new JArray();
            // Substring matching: an option is selected when it contains any of the values, so
            // ["App"] matches both "Apple" and "Application". Scanning stops once the number of
            // distinct matched indexes equals the number of values.
            for (var i = 0; i < options.Count; i++)
            {
                for (var j = 0; j < values.Count; j++)
                {
                    if (options[i].ToString().Contains(values[j].ToString()))
                    {
                        selectedArr.Add(i);
                    }
                }
                if (selectedArr.Count > 0)
                {
                    distinctArr = selectedArr.Distinct();
                    if (distinctArr.Count() == values.Count)
                    {
                        break;
                    }
                }
            }
            // Throws InputParamsFormat when nothing matched or the distinct match count differs
            // from the number of values.
            if (distinctArr.Count() == 0 || distinctArr.Count() != values.Count)
            {
                throw new FireFoxException(eErrorMessageType.InputParamsFormat);
            }
            // selectedArr can hold an index more than once when one option contains several
            // values; it is passed as it is.
            chromeElement.SetSelectOptions(selectedArr);
        }

        /// <summary>
        /// 设置下拉框单选
        /// </summary>
        /// <param name="selectType"></param>
        /// <param name="setValue"></param>
        public void SetElementSelect(int selectType, string setValue)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.Focus();
            var attribute = selectType == 1 ? "text" : "value";
            var options = JArray.Parse(chromeElement.GetSelectOptions(attribute).ToString());

            if (selectType == 0)
            {
                var indexArr = new JArray();
                // With no options, the empty index list is still sent, so nothing is selected and
                // no error is raised.
                if (options.Count > 0)
                {
                    if (!int.TryParse(setValue, out int index))
                    {
                        throw new FireFoxException(eErrorMessageType.SelectValueFormat);
                    }
                    // The same inclusive range as the multiple-select path: 0 through
                    // options.Count.
                    if (options.Count >= index && index >= 0)
                    {
                        indexArr.Add(index);
                    }
                    else
                    {
                        throw new FireFoxException(eErrorMessageType.SelectOutOfRange);
                    }
                }
                chromeElement.SetSelectOptions(indexArr);
                return;
            }

            var selectedArr = new JArray();
            // The first option containing setValue as a substring is selected and the method
            // returns; for example, setValue "1" picks "10" if that option comes before "1".
            for (var i = 0; i < options.Count; i++)
            {
                if (options[i].ToString().Contains(setValue))
                {
                    selectedArr.Add(i);
                    chromeElement.SetSelectOptions(selectedArr);
                    return;
                }
            }
            // Reached only when no option matched.
            if (selectedArr.Count == 0)
            {
                throw new FireFoxException(eErrorMessageType.InputParamsFormat);
            }
        }

        /// <summary>
        /// Finds the top-level window by the active tab's title plus the browser's suffix and
        /// forces it forward; if the page title changed in the meantime, no window matches.
        /// </summary>
        public void SetForeground()
        {
            getTitle = firefox.Title(firefox.ActiveTabID());
            UiCommon.ForceShow(NativeMethods.FindWindow(null, getTitle + " — Mozilla Firefox"));
        }

        /// <summary>
        /// 设置文本框内容
        /// </summary>
        /// <param name="text"></param>
        /// <param name="isReplace"></param>
        /// <param name="isSimulate"></param>
        public void SetText(string text, int isReplace, bool isSimulate)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;

            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.Focus();
            // Non-editable elements throw NotAllowedActivity in both modes.
            if (chromeElement.IsEditable())
            {
                if (isSimulate)
                {
                    chromeTab.IsActive();
                    SetForeground();
                    chromeElement.ScrollIntoViewIfNeeded();
                    // isReplace 0 means replace; any other value appends.
                    var replace = isReplace == 0 ? true : false;
                    var oldValue = chromeElement.GetText();
                    // The field is first cleared through the script and then typed into. When
                    // appending, the old text is retyped before the new text, so the final value
                    // is old plus new.
                    if (!string.IsNullOrEmpty(oldValue))
                    {
                        chromeElement.Input("", true);
                        Thread.Sleep(200);
                    }

                    if (replace)
                    {
                        KeyboardSimulate.KeyboardSimulateInput(text);
                    }
                    else
                    {
                        KeyboardSimulate.KeyboardSimulateInput(oldValue + text);
                    }
                }
                else
                {
                    var replace = isReplace == 0 ? true : false;
                    chromeElement.Input(text, replace);
                }
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.NotAllowedActivity);
            }
        }

        public string GetEnableClick()
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            // Reports the negated disabled property as the text True or False.
            return (!chromeElement.GetProperty("disabled")).ToString();
        }

        public void SetElementAttribute(string name, string value)
        {
            // Confirms the host is still running before the attribute is changed;
            // GetElementAttribute does the same.
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.SetAttribute(name, value);
        }

        public string GetElementAttribute(string name)
        {
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            return chromeElement.GetAttribute(name);
        }

        public string FindElementWithPicPath(string strPicPath)
        {
            return "true";
        }

        public string GetHTML()
        {
            return "";
        }

        public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context)
        {
            return "";
        }

        public Bitmap ElementToBitmap()
        {
            return null;
        }

        public string GetTableData(string input)
        {
            return chromeElement.GetTableData();
        }


        public void IntoView()
        {
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector); ;
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.ScrollIntoViewIfNeeded();
        }

        public string GetHtml()
        {
            IsExecution();
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            return chromeElement.GetHtml();
        }

        public void MouseRightThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            // A triple click is sent as a right double click followed by a right click, either
            // through the script or as real input.
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
            {
                chromeElement.RightDoubleClick();
                chromeElement.RightClick();
            }
            else
            {
                chromeTab.IsActive();
                SetForeground();
                chromeElement.ScrollIntoViewIfNeeded();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                FlaUI.Core.Input.Mouse.RightDoubleClick();
                FlaUI.Core.Input.Mouse.RightClick();
            }

        }

        public void MouseConterThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            // Middle-button double click plus a click at the anchor, always as real input.
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            FlaUI.Core.Input.Mouse.DoubleClick(MouseButton.Middle);
            FlaUI.Core.Input.Mouse.Click(MouseButton.Middle);
        }

        public void MouseThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            // Uses the same default test as MouseClick, including cursorPos; the real-input branch
            // does not scroll first.
            if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
            {
                chromeElement = new FireFoxElement(chromeTab, userDefinedID);
                chromeElement.DoubleClick();
                chromeElement.Click();
            }
            else
            {
                chromeTab.IsActive();
                SetForeground();
                Thread.Sleep(500);
                MouseMove(clickParams.cursorPos, offsetX, offsetY);
                FlaUI.Core.Input.Mouse.LeftDoubleClick();
                FlaUI.Core.Input.Mouse.LeftClick();
            }


        }

        public void SetText(string text, int isReplace, int inputType, int interval = 0)
        {
            if (string.IsNullOrEmpty(userDefinedID))
                throw new FireFoxException(eErrorMessageType.QuerySelector);

            chromeElement = new FireFoxElement(chromeTab, userDefinedID);
            chromeElement.Focus();

            if (chromeElement.IsEditable())
            {
                // For an editable element, an inputType other than 0, 1 or 2 leaves the field
                // untouched without an error.
                if (inputType == 1)                                                                 //键盘模拟输入
                {
                    chromeTab.IsActive();
                    chromeElement.ScrollIntoViewIfNeeded();                                         //使得元素可见
                    bool replace = isReplace == 0 ? true : false;
                    SetTextEx(replace, interval, text);                                             //键盘输入
                }

                else if (inputType == 0)                                                            //控件赋值
                {
                    var replace = isReplace == 0 ? true : false;
                    chromeElement.Input(text, replace);                                             //控件赋值
                }
                else if (inputType == 2)                                                            //剪切板输入
                {
                    string tempText = string.Empty;
                    // Clipboard mode passes the text and isReplace to UiCommon with an empty extra
                    // string; no tab activation or scrolling happens here.
                    UiCommon.ClipboardPaste(text, isReplace, tempText);
                }
            }
            else
            {
                throw new FireFoxException(eErrorMessageType.NotAllowedActivity);
            }
        }

        /// <summary>
        /// Acts on whichever control has keyboard focus, so callers focus and activate first.
        /// Replace means select all and Delete with 500 ms pauses; append means select all and
        /// Right to move the caret to the end. Text is then typed whole, or one character at a time
        /// with interval ms after each; for example, "abc" with 50 takes at least 150 ms.
        /// </summary>
        public void SetTextEx(bool replace, int interval, string text)
        {
            //是否替换
            if (replace)
            {
                FlaUI.Core.Input.Keyboard.Press(VirtualKeyShort.CONTROL);                                                                                                                               //按下ctrl键
                FlaUI.Core.Input.Keyboard.Press(VirtualKeyShort.KEY_A);                                                                                                                                 //按下a键
                FlaUI.Core.Input.Keyboard.Release(VirtualKeyShort.KEY_A);                                                                                                                               //松开a键
                FlaUI.Core.Input.Keyboard.Release(VirtualKeyShort.CONTROL);                                                                                                                             //松开ctrl键
                Thread.Sleep(500);
                FlaUI.Core.Input.Keyboard.Press(VirtualKeyShort.DELETE);                                                                                                                                //按住delete
                FlaUI.Core.Input.Keyboard.Release(VirtualKeyShort.DELETE);                                                                                                                              //释放delete
                Thread.Sleep(500);
            }
            else
            {
                FlaUI.Core.Input.Keyboard.Press(VirtualKeyShort.CONTROL);                                                                                                                               //按下ctrl键
                FlaUI.Core.Input.Keyboard.Press(VirtualKeyShort.KEY_A);                                                                                                                                 //按下a键
                FlaUI.Core.Input.Keyboard.Release(VirtualKeyShort.KEY_A);                                                                                                                               //松开a键
                FlaUI.Core.Input.Keyboard.Release(VirtualKeyShort.CONTROL);                                                                                                                             //松开ctrl键
                Thread.Sleep(200);
                FlaUI.Core.Input.Keyboard.Press(VirtualKeyShort.RIGHT);                                                                                                                                 //向右移动鼠标插入符
                FlaUI.Core.Input.Keyboard.Release(VirtualKeyShort.RIGHT);                                                                                                                               //向右移动鼠标插入符
                Thread.Sleep(200);
            }
            if (interval > 0)                                                                                                                                                                           //每个字符输入间隔
            {
                foreach (var s in BreakString(text))                                                                                                                                                    //将字符串转换为字符数组
                {
                    KeyboardSimulate.KeyboardSimulateInput(s);
                    Thread.Sleep(interval);
                }
            }
            else
            {
                KeyboardSimulate.KeyboardSimulateInput(text);
            }
        }

        /// <summary>
        /// Splits per UTF-16 char, so a surrogate pair becomes two separate strings typed one after
        /// the other.
        /// </summary>
        public List<string> BreakString(string _str)                                                                                                                                                    //字符串转字符数组
        {
            List<string> lstString = new List<string>();
            foreach (var s in _str.ToCharArray())
            {
                lstString.Add(s.ToString());
            }
            return lstString;
        }

        /// <summary>
        /// Static, so it holds the result of the last IsTable read across all nodes.
        /// </summary>
        private static bool _isTable = false;
        /// <summary>
        /// Each read calls GetIsTableName for the current id and stores the id it outputs in the
        /// static table_userDefinedID that TableNodeSelector reads, so IsTable must be read first.
        /// </summary>
        public bool IsTable
        {
            get
            {
                _isTable = firefox.GetIsTableName(userDefinedID, out table_userDefinedID);
                return _isTable;
            }
        }
        private string tableNodeSelector;
        private static string table_userDefinedID;
        public string TableNodeSelector
        {
            get
            {
                // Cached per instance like NodeSelector, but built from table_userDefinedID.
                if (string.IsNullOrEmpty(tableNodeSelector))
                {
                    tableNodeSelector = chromeTab.BuildSelector(table_userDefinedID);
                }
                // A node found by selector alone has no automation element, so no process details.
                string processName = null;
                string processPath = automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(automationElement.Properties.ProcessId.Value, out processName);
                // The CSS selector is rebuilt from the table id on every read.
                var cssSelector = chromeTab.BuildCssSelector(table_userDefinedID);
                return ExtractViewData.AddCommonProps(tableNodeSelector, eGuiType.FireFox, processPath, null, cssSelector, null, processName);
            }
        }

        public List<SelectorProps> AutoBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel)
        {
            // Finds every element matching the tag-only selector. A single match means the
            // original selector already identifies just one element, so it is returned unchanged.
            var tabQueryStr = GetElementFromSelectorAll(JsonHelper.ToJson(paramModel.OnlyContainsTagsSelector));
            var repeatSelectorList = new List<string>();
            JArray jsonArr = JArray.Parse(tabQueryStr);
            if (jsonArr.Count == 1)
            {
                return paramModel.OriginalSelector;
            }
            foreach (var item in jsonArr)
            {
                // The current element itself is skipped; every other match contributes its
                // selector without the first, window-level entry.
                if (item.ToString() != UserDefinedID)
                {
                    //前面有0索引了，这里地址就可以去掉了
                    var tempSelector = JArray.Parse(chromeTab.BuildSelector(item.ToString()));
                    tempSelector.Remove(tempSelector[0]);
                    var result = tempSelector.ToString(Newtonsoft.Json.Formatting.None);
                    repeatSelectorList.Add(result);
                }
            }

            return BuilidCollectDataSelector(paramModel.OriginalSelector, repeatSelectorList);
        }


        public List<SelectorProps> CompareBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel)
        {
            // Both selectors are cut to the shorter length; for example, 5 and 3 levels compare
            // the first 3. Any level whose Type or Name differs ends the comparison with an empty
            // list.
            List<SelectorProps> originalSelectorPropsList = JsonHelper.ToObject<List<SelectorProps>>(paramModel.OriginalSelector);
            List<SelectorProps> similarSelectorPropsList = JsonHelper.ToObject<List<SelectorProps>>(paramModel.CompareOriginalSelector);


            if (originalSelectorPropsList.Count > similarSelectorPropsList.Count)
            {
                originalSelectorPropsList.RemoveRange(similarSelectorPropsList.Count, originalSelectorPropsList.Count - similarSelectorPropsList.Count);
            }

            if (originalSelectorPropsList.Count < similarSelectorPropsList.Count)
            {
                similarSelectorPropsList.RemoveRange(originalSelectorPropsList.Count, similarSelectorPropsList.Count - originalSelectorPropsList.Count);
            }

            for (int i = 0; i < originalSelectorPropsList.Count; i++)
            {
                if ((originalSelectorPropsList[i].Type != similarSelectorPropsList[i].Type) ||
                    (originalSelectorPropsList[i].Name != similarSelectorPropsList[i].Name))
                {
                    return new List<SelectorProps>();
                }
            }
            return FireFoxTab.CompareBulidSimileSelector(originalSelectorPropsList, similarSelectorPropsList);
        }

        /// <summary>
        /// At each level, keeps only the original props that also appear with the same name and
        /// value at that level of the similar selector. It changes and returns the original list,
        /// and needs the similar list to have at least as many levels.
        /// </summary>
        private List<SelectorProps> CompareSelectorAndRemoveDiffProps(List<SelectorProps> originalSelectorPropsList, List<SelectorProps> similarSelectorPropsList)
        {
            for (int i = 0; i < originalSelectorPropsList.Count; i++)
            {
                originalSelectorPropsList[i].Props = originalSelectorPropsList[i].Props.Where(osp => similarSelectorPropsList[i].Props.Any(ssp => (ssp.Name == osp.Name) && (ssp.Value == osp.Value))).ToList();
            }
            return originalSelectorPropsList;
        }

        private List<SelectorProps> BuilidCollectDataSelector(List<SelectorProps> originalSelector, List<string> structureSimilarSelectors)
        {
            int index = -1;
            List<SelectorProps> originalSelectorPropsList = JsonHelper.ToObject<List<SelectorProps>>(originalSelector);
            //没有加载属性的相似元素
            List<List<SelectorProps>> similarSelectorPropsLists = structureSimilarSelectors.Select(sss => JsonHelper.ToObject<List<SelectorProps>>(sss)).ToList();
            //过滤索引不相等的
            similarSelectorPropsLists.RemoveAll(sps => sps.Count() != originalSelectorPropsList.Count());

            // The key is the candidate's index; the value holds one difference count per level, in
            // level order.
            Dictionary<int, List<int>> comparePropsIndex = new Dictionary<int, List<int>>();

            string[] efectivePropNameArr = { "class", "id", "@index" };

            for (int i = 0; i < originalSelectorPropsList.Count; i++)
            {
                //去掉非可用属性
                originalSelectorPropsList[i].Props.RemoveAll(osp => !efectivePropNameArr.Contains(osp.Name));

                // Runs for every level, so each candidate's list ends with exactly one count per
                // level.
                for (int j = 0; j < similarSelectorPropsLists.Count; j++)
                {
                    if (!comparePropsIndex.ContainsKey(j))
                    {
                        comparePropsIndex[j] = new List<int>();
                    }

                    //每一个相似元素中和源元素相同的属性个数
                    var sameCount = originalSelectorPropsList[i].Props.Count(osp => similarSelectorPropsLists[j][i].Props.Any(ssp => (ssp.Name == osp.Name) && (ssp.Value == osp.Value)));
                    //用源属性总个数 - 每一个相似元素中和源元素相同的属性个数 == 各元素不一样的属性个数
                    var diffCount = originalSelectorPropsList[i].Props.Count - sameCount;
                    //将比对后不同的属性数量按照相似元素顺序放入对应的list 根据后面的比对结果选择对应的相似元素进行构建采集列表的选择器
                    comparePropsIndex[j].Add(diffCount);
                }
            }

            // For each candidate: the total difference, the first and last levels with a
            // difference, and the level count. For example, counts [0,1,0,2] give DiffSum 3,
            // FirstDiffIndex 1, LastDiffIndex 3 and NodeCount 4.
            var diffCountList = comparePropsIndex.Select(comparePair => new
            {
                //相似元素所在的下标
                Index = comparePair.Key,
                //和源属性个数对比不相等的总个数
                DiffSum = comparePair.Value.Sum(),
                FirstDiffIndex = comparePair.Value.FindIndex(v => v > 0),
                LastDiffIndex = comparePair.Value.FindLastIndex(v => v > 0),
                NodeCount = comparePair.Value.Count(),
            }).ToList();


            //去掉差异总数是0的项，差异项是0的说明该项的元素跟源选择器相同
            diffCountList.RemoveAll(data => data.DiffSum == 0);

            // Every candidate matches the original, so the filtered original is returned.
            if (diffCountList.Count() == 0)
            {
                //没有差异点
                return originalSelectorPropsList;
            }

            //去掉不同的属性刚好是最后一个的 (只有一个差异点，并且是最后一个)
            if (diffCountList.Count(data => data.FirstDiffIndex == data.LastDiffIndex && data.LastDiffIndex == data.NodeCount - 1) < diffCountList.Count())
            {
                // Candidates that differ only at the last level are discarded, but only when some
                // other candidate remains, so the list cannot become empty here.
                diffCountList.RemoveAll(data => data.FirstDiffIndex == data.LastDiffIndex && data.LastDiffIndex == data.NodeCount - 1);
            }
            //差异总数最小的值
            var mindiffSum = diffCountList.Min(data => data.DiffSum);
            // Among the candidates with the smallest total, the code compares how many share the
            // earliest first difference and how many share the latest last difference; the larger
            // group wins, and a tie goes to the latest-last-difference pick. For example,
            // (first,last) pairs A(1,3), B(1,2), C(2,3) give 2 against 2, so C is chosen.
            var minList = diffCountList.Where(data => data.DiffSum == mindiffSum);
            if (minList.Count() > 0)
            {
                //差异的第一个属性位置最小
                var firstDiffMinData = minList.OrderBy(data => data.FirstDiffIndex).First();
                //差异的最后一个属性位置最大
                var lastDiffMaxData = minList.OrderBy(data => data.LastDiffIndex).Last();


                var firstCount = minList.Count(data => data.FirstDiffIndex == firstDiffMinData.FirstDiffIndex);
                var lastCount = minList.Count(data => data.LastDiffIndex == lastDiffMaxData.LastDiffIndex);

                if (firstCount > lastCount)
                {
                    index = firstDiffMinData.Index;
                }
                else
                {
                    index = lastDiffMaxData.Index;
                }
            }
            if (index == -1)
            {
                return originalSelectorPropsList;
            }
            List<SelectorProps> structureSimilarSelectorProps = similarSelectorPropsLists[index];
            return FireFoxTab.CompareBulidSimileSelector(originalSelector, structureSimilarSelectorProps);
        }

        public string GetNextElementBuildSelector(List<string> cssSelectorList)
        {
            try
            {
                // Reuses the session and tab when they are already set, creating them only when
                // null.
                firefox = firefox ?? new FireFox(10);
                for (var i = 0; i < 10; i++)
                {
                    chromeTab = chromeTab ?? firefox.Acquire("", "", "", "", false);
                    if (chromeTab != null)
                    {
                        // An empty list gets a single empty entry so the query runs once with no
                        // CSS selector; this changes the caller's list.
                        if (cssSelectorList.Count == 0)
                        {
                            cssSelectorList.Add("");
                        }
                        foreach (var cssSelector in cssSelectorList)
                        {
                            var nextElementSelector = chromeTab.GetNextElementBuildSelector(cssSelector);
                            if (!string.IsNullOrEmpty(nextElementSelector))
                            {
                                return nextElementSelector;
                            }
                        }
                        // With a tab but no result, the loop retries at once without the 100 ms
                        // pause, up to ten times, then returns null.
                        continue;
                    }
                    Thread.Sleep(100);
                    NLogger.Default.Info("未获取到ChromeTab信息");
                }
                return null;
            }
            catch (Exception e)
            {
                throw new FireFoxException(eErrorMessageType.QuerySelector);
            }
        }

        /// <summary>
        /// 滚动页面到指定位置
        /// </summary>
        /// <param name="srcoll"></param>
        public static void ScrollIntoView(string srcoll)
        {
            // Input is a JSON object with a scrollTop key; an empty value means 0.
            var scrollObj = JsonConvert.DeserializeObject<JObject>(srcoll);
            var scrollTop = scrollObj["scrollTop"].ToString() == "" ? 0 : Convert.ToInt32(scrollObj["scrollTop"].ToString());
            var lastTop = -1;
            firefox = firefox ?? new FireFox(10);
            for (var i = 0; i < 10; i++)
            {
                chromeTab = firefox.Acquire("", "", "", "", false);
                if (chromeTab != null)
                {
                    // Scrolls to scrollTop and reads the position again until it reaches the
                    // target or stops changing. For example, a page that can only reach 800 when
                    // asked for 1200 returns on the read after it first shows 800.
                    while (true)
                    {
                        // A position that cannot be parsed reads as 0 and is truncated to an int.
                        float.TryParse(chromeTab.GetScroll("top"), out float topValue);
                        var currentTop = (int)topValue;
                        if (lastTop == currentTop)
                        {
                            return;
                        }
                        lastTop = currentTop;
                        if (currentTop >= scrollTop)
                        {
                            return;
                        }
                        chromeTab.Scroll("top", scrollTop);
                        Thread.Sleep(200);
                    }
                }
                // Reached only when no tab was acquired; after ten misses the method returns
                // silently.
                Thread.Sleep(100);
                NLogger.Default.Info("未获取到ChromeTab信息");
            }
        }
    }
}
