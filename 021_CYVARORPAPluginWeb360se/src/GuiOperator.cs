/*
 * Decides whether a screen point lies in a 360 browser window and turns that point, or a stored
 * selector, into a GUI node. Picking from the screen takes one of two routes. If a pane or dialog
 * child overlays the page, the pick goes to the shared Windows GUI operator. Otherwise it goes to
 * the static Chrome360Node helper, and Release stops Chrome360 when that fails. Selector lookups
 * choose between the 1.0 parser and the old format. The only instance state is a stopwatch that
 * limits how often a missing-extension error reaches the caller. InspectNode also clears a static
 * selector on Chrome360Node each time it runs.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CYVARO.RPA.Plugin.Core;
using System.Diagnostics;
using CYVARO.RPA.WebBrowser.Common;

namespace CYVARO.RPA.Plugin.Web360se
{
    public class GuiOperator : IGuiOperator_6_3_0
    {
        /// <summary>
        /// Fixed enum value that identifies this operator; Sort is a plain settable property with
        /// no logic here.
        /// </summary>
        public eGuiType GuiType => eGuiType.GUI360se;
        public int Sort { get; set; }

        #region 组件树
        /// <summary>
        /// 是否位GuiType类型
        /// </summary>
        /// <param name="screenPoint"></param>
        /// <param name="rootElement"></param>
        /// <param name="pointElement"></param>
        /// <returns></returns>
        public bool IsCanUse(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement)
        {
            try
            {
                // All three conditions must hold: the frame class name, the browser title suffix,
                // and a title that is not exactly "RPA Studio".
                if (rootElement.ClassName.Contains("360se6_Frame") && rootElement.Name.Contains(" - 360安全浏览器") && rootElement.Name != "RPA Studio")
                {
                    var children = rootElement.FindAllChildren();
                    Array.Reverse(children);

                    //有子页面
                    if (children.Any(e => e.Properties.ClassName.IsSupported && e.ClassName == "Chrome_RenderWidgetHostHWND" && e.BoundingRectangle.Contains(screenPoint)) || children.Length == 1)
                    {
                        // Reached only when the point is over a Chrome_RenderWidgetHostHWND child
                        // or the frame has exactly one child. An RPAException raised here is
                        // handled by the catch below.
                        Chrome360Node.IsExecution();
                        sw_ChromeExtensionUnopen.Reset();

                        return true;

                    }
                }
            }
            catch (RPAException ex1)
            {
                // An RPAException of any other type falls through to return false; exceptions of
                // other types are not caught and propagate.
                if (ex1.ErrorMessageType == eErrorMessageType.RecordExtensionUnopen)
                {
                    if (!sw_ChromeExtensionUnopen.IsRunning)
                    {
                        sw_ChromeExtensionUnopen.Start();
                    }

                    // The stopwatch starts on the first RecordExtensionUnopen error and is reset
                    // on success, so the error is swallowed (returning false) until it has lasted
                    // 5000 ms; only then is it rethrown and the timer reset, so one
                    // missing-extension error reaches the caller at most every five seconds.
                    if (sw_ChromeExtensionUnopen.ElapsedMilliseconds >= 5000)
                    {
                        sw_ChromeExtensionUnopen.Reset();
                        throw ex1;
                    }
                }
            }
            // Returned when the window does not match, the point is outside the render area, or an
            // error was swallowed.
            return false;
        }
        /// <summary>
        /// 检测节点
        /// </summary>
        /// <param name="screenPoint"></param>
        /// <param name="rootElement"></param>
        /// <param name="pointElement"></param>
        /// <param name="selector"></param>
        /// <param name="inspectNode"></param>
        /// <returns></returns>
        public bool InspectNode(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement, string selector, out IGuiNode inspectNode)
        {
            //兼容旧版Selector控件拾取
            Chrome360Node._selector = null;
            // Clearing the static selector on every call keeps a value from an earlier pick from
            // reaching Chrome360Node during this inspection.
            inspectNode = null;
            bool bResult = false;
            //是否进入Web页面
            var children = rootElement.FindAllChildren();
            // The loop below stops at its first match, so reversing the array means later children
            // in UI Automation order are tried first.
            Array.Reverse(children);

            bool SuperViewExists = false;

           
            try
            {
                // Because && binds tighter than ||, a dialog-role child counts even when it does
                // not contain the point; only the "窗格" pane case requires containment. If reading
                // a property throws, the flag stays false.
                SuperViewExists = children.Where(e => e.BoundingRectangle.Contains(screenPoint) && e.Properties.LocalizedControlType.IsSupported && e.Properties.LocalizedControlType.ValueOrDefault == "窗格" && e.Properties.ClassName == "Chrome_WidgetWin_2"
                || (e.Patterns.LegacyIAccessible.IsSupported && e.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG)).ToList().Count > 0;

            }
            catch
            {
            }

            // The Windows route needs more than one child, so a frame with a single child always
            // takes the web route.
            if (SuperViewExists && children.Length > 1)
            {
                foreach (var element in children)
                {
                    if (element.BoundingRectangle.Contains(screenPoint))
                    {
                        // Only a child no larger in area than the pointed element qualifies, e.g.
                        // 400x300=120000 against 500x400=200000 passes.
                        if (element.BoundingRectangle.Width * element.BoundingRectangle.Height <= pointElement.BoundingRectangle.Width * pointElement.BoundingRectangle.Height)
                        {
                            try
                            {
                                // A render host that is itself the pointed element is skipped and
                                // the next child is tried. If reading ClassName throws, the
                                // element is used anyway.
                                if (element.ClassName == "Chrome_RenderWidgetHostHWND" && element.Equals(pointElement))
                                {
                                    continue;
                                }
                            }
                            catch (Exception)
                            {


                            }

                            // The Windows operator is resolved by name on every pick. The loop
                            // breaks after this first qualifying child whether or not the
                            // inspection succeeded.
                            bResult = InstanceManager.GetAbility<IGuiWindowsOperator>("GUIWindows.GuiOperator").InspectNodeFromElement(screenPoint, element, out inspectNode);

                            break;
                        }
                    }
                }
            }
            else if (children.Any(e => e.Properties.ClassName.IsSupported && e.ClassName == "Chrome_RenderWidgetHostHWND" && e.BoundingRectangle.Contains(screenPoint)) || children.Length == 1)
            {
                // Web-page route: Chrome360Node resolves the node from the frame, point and
                // selector.
                bResult = Chrome360Node.InspectNode(rootElement, screenPoint, selector, out inspectNode);
                if (!bResult)
                {
                    // A failed web inspection stops the Chrome360 connection through Release.
                    Release();
                }
            }

            // Stays false with inspectNode null when neither branch applies.
            return bResult;
        }

        #endregion



        public string GetElementFromSelectorAll(GetElementFromSelectorParams args)
        {
            NLogger.Default.Info("360se 进入GetElementFromSelector");
            var webSelector = string.Empty;

            // Only selectorVersion decides the path: "1.0" selectors are parsed into selector
            // parts plus a CSS selector, and any other version goes to the old-format lookup.
            ExtractViewData.SelectCommonProps(args.Selector, out var isShadowRoot, out var selectorVersion);
            if (selectorVersion.Equals("1.0"))
            {
                var cssSelector = ExtractViewData.SelectorCssSelector(args.Selector);
                // Returns a string result from Chrome360Node rather than a node.
                webSelector = Chrome360Node.GetElementFromSelectorAll(ExtractViewData.ExtractSelectors(args.Selector), cssSelector);
            }
            else
            {
                webSelector = Chrome360Node.GetElementFromSelectorAllOld(args.Selector);
            }

            return webSelector;
        }
        
        public IGuiNode GetElementFromSelector(GetElementFromSelectorParams args)
        {
            IGuiNode guiNode = null;
            NLogger.Default.Info("360se 进入GetElementFromSelector");

            ExtractViewData.SelectCommonProps(args.Selector, out var isShadowRoot, out var selectorVersion);
            if (selectorVersion.Equals("1.0"))
            {
                var cssSelector = ExtractViewData.SelectorCssSelector(args.Selector);
                // Same version dispatch as GetElementFromSelectorAll, but it yields one node and
                // forwards the move and highlighting flags.
                guiNode = Chrome360Node.GetElementFromSelector(ExtractViewData.ExtractSelectors(args.Selector), cssSelector, args.isMove, args.isHighlighting);
            }
            else
            {
                guiNode = Chrome360Node.GetElementFromSelectorOld(args.Selector, args.isMove, args.isHighlighting);

            }

            return guiNode;
        }

        /// <summary>
        /// 准备截图
        /// </summary>
        public void ReadyToCapture()
        {
            return;
        }

        /// <summary>
        /// 操作完后资源释放
        /// </summary>
        public void Release()
        {
            // Errors are logged and not rethrown, so the failure path in InspectNode still returns
            // its false result.
            try
            {
                NLogger.Default.Info("关闭360se管道");
                Chrome360.Stop();
            }
            catch (Exception ex)
            {
                NLogger.Default.Error($"操作后释放资源异常，{GuiType},{ex}");
            }

        }

        /// <summary>
        /// Per-instance timer that persists between IsCanUse calls; it is reset on success and
        /// after each rethrow.
        /// </summary>
        private Stopwatch sw_ChromeExtensionUnopen = new Stopwatch();

        public string GetBoundings(string jsonParams)
        {
            // Passes the JSON text straight to Chrome360Node and returns its string result
            // unchanged.
            return Chrome360Node.GetBoundings(jsonParams);
        }

        public string BuildSelectors(string jsonParams)
        {
            var paramModel = JsonConvert.DeserializeObject<QuerySelectorParams>(jsonParams);
            // The raw selector is replaced by its extracted form before the ids and selector are
            // passed on.
            paramModel.Selector = ExtractViewData.ExtractSelectors(paramModel.Selector);
            return Chrome360Node.BuildSelectors(paramModel.ElementIds, paramModel.Selector);
        }

        public List<List<string>> CollectDataBySelector(ParamCollectDataBySelectorModel paramModel)
        {
            var dataList = new List<List<string>>();
            if (paramModel.IsTable)
            {
                // Table mode uses only the first selector entry. It serialises that entry to JSON,
                // resolves one node, and deserialises its table data into rows of strings.
                dataList = Chrome360Node.GetElementFromSelector((paramModel.SelectorDataList.FirstOrDefault()?.Selector).ToJson()).GetTableData().ToObject<List<List<string>>>();
            }
            else
            {
                // List mode passes the shared parent prefix and all selector entries to
                // Chrome360Node.
                dataList = Chrome360Node.GetCollectDataFromSelector(paramModel.SameParentsProps, paramModel.SelectorDataList);
            }
            return dataList;
        }

        public List<SelectorProps> GetSameParentsProps(ParamCollectDataBySelectorModel paramModel)
        {
            // Computes the longest common leading run of selector parts across all entries,
            // compared with SelectorProps.Equals. For example, [p,q,r] and [p,q,s] give [p,q].
            var selectorPropsList = new List<SelectorProps>();
            if (paramModel.SelectorDataList.Count <= 1)
            {
                // With zero or one entry there is nothing to compare, so the result is empty.
                return selectorPropsList;
            }
            var firstSelector = paramModel.SelectorDataList.First();
            for (var i = 0; i < firstSelector.Selector.Count; i++)
            {
                var sameFlag = true;
                var selectorProps = firstSelector.Selector[i];
                for (var j = 1; j < paramModel.SelectorDataList.Count; j++)
                {
                    // An entry shorter than the first one ends the prefix at that entry's length.
                    if (i > paramModel.SelectorDataList[j].Selector.Count - 1)
                    {
                        sameFlag = false;
                        break;
                    }
                    if (!selectorProps.Equals(paramModel.SelectorDataList[j].Selector[i]))
                    {
                        sameFlag = false;
                        break;
                    }
                }
                if (!sameFlag)
                {
                    // Stops at the first index where any entry differs, so only a contiguous
                    // prefix is kept, never later matching parts.
                    break;
                }
                selectorPropsList.Add(selectorProps);
            }
            return selectorPropsList;
        }

        /// <summary>
        /// 滚动元素到可见区域
        /// </summary>
        /// <param name="srcoll"></param>
        public void ScrollIntoView(string srcoll)
        {
            // Passes the argument straight to Chrome360Node and adds no logic of its own.
            Chrome360Node.ScrollIntoView(srcoll);
            return;
        }
    }
}
