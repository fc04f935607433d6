/*
 * Decides whether a screen point lies over a browser window and resolves the UI node there. When a
 * dialog or several widget panes are present, it hands off to the Windows automation operator;
 * otherwise it looks the point up through UiElementNode. IsCanUse caches the root's children in a
 * field that InspectNode then reads, so IsCanUse must succeed for the same root first. Selector
 * methods choose between UiElementNode's CSS-path lookups and its locator lookups by selector
 * type. Release closes the BrowserHost instance and runs whenever a point lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using AutomationErrors;
using ClientShutdown;
using DesktopAutomation;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using LookupStrings;
using Newtonsoft.Json;

namespace CYVARO.RPA.Plugin.Chrome
{
    /// <summary>
    /// Gui Operator for Chrome Plugin
    /// </summary>
    public class GuiOperator : IGuiOperator_6_3_0, IGuiOperator_6_1_0, IGuiQuerySelectorOperator, IGuiOperator
    {
        /// <summary>
        /// Children of the root last accepted by IsChrome, stored in reverse of FindAllChildren
        /// order. InspectNode reads this array without refreshing it.
        /// </summary>
        private AutomationElement[] _chormeIAccessibles;
        /// <summary>
        /// Runs from the first ElementNotAvailable error and keeps counting wall time across
        /// IsCanUse calls. It is reset by a successful match or once the 5000 ms limit is reached.
        /// </summary>
        private Stopwatch _waitForChromeCountStopwatch;

        public GuiOperator()
        {
            _waitForChromeCountStopwatch = new Stopwatch();
        }

        public eGuiType GuiType => eGuiType.Browser;
        public int Sort { get; set; }

        /// <summary>
        /// Returns true only when the root passes IsChrome and one of its "Chrome_WidgetWin_1"
        /// children contains the point. A root that fails IsChrome returns false and leaves the
        /// cached array unchanged.
        /// </summary>
        public bool IsCanUse(Point screenPoint, AutomationElement rootElement,
            AutomationElement pointElement)
        {
            try {
                if (IsChrome(rootElement))
                {
                    _chormeIAccessibles = rootElement.FindAllChildren();
                    // After reversal, InspectNode's loop visits the last-listed children first.
                    Array.Reverse(_chormeIAccessibles);
                    if (_chormeIAccessibles.Any(o => o.Properties.ClassName.IsSupported
                        && o.ClassName == "Chrome_WidgetWin_1"
                        && o.BoundingRectangle.Contains(screenPoint)))
                    {
                        UiElementNode.VerifyEnvironment();
                        // Clearing the error timer means a later run of failures is measured from
                        // zero again.
                        if (_waitForChromeCountStopwatch.IsRunning) {
                            _waitForChromeCountStopwatch.Reset();
                        }

                        return true;
                    }

                    return false;
                }
            } catch (AutomationErrorException e) {
                // Only ElementNotAvailable is tolerated, returning false until the limit. Example:
                // errors at 0 ms and 3000 ms return false; an error at 5200 ms resets the timer
                // and rethrows. Other error types return false, and exceptions of other classes
                // propagate.
                if (e.ErrorMessageType == eErrorMessageType.ElementNotAvailable) {
                    if (!_waitForChromeCountStopwatch.IsRunning) {
                        _waitForChromeCountStopwatch.Start();
                    }

                    if (_waitForChromeCountStopwatch.ElapsedMilliseconds >= 5000) {
                        _waitForChromeCountStopwatch.Reset();
                        throw e;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses between three ways of resolving the node under the point: delegating a dialog or
        /// pane child to the Windows operator, a UiElementNode lookup on the whole root, or,
        /// failing both, false. Any failed UiElementNode lookup also calls Release.
        /// </summary>
        public bool InspectNode(Point screenPoint, AutomationElement rootElement,
            AutomationElement pointElement, string selector, out IGuiNode inspectNode)
        {
            UiElementNode.SelectorOverride = null;
            inspectNode = null;
            var result = false;
            // && binds tighter than ||, so a child counts if it is a "pane" by localized type or a
            // dialog by legacy role.
            var existWindow = _chormeIAccessibles.Where(o =>
                    o.Properties.LocalizedControlType.IsSupported
                    && o.Properties.LocalizedControlType.ValueOrDefault == "pane"
                    || o.Patterns.LegacyIAccessible.IsSupported
                    && o.Patterns.LegacyIAccessible.Pattern?.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG).ToList()
                .Count > 0;
            // True when the root has more than one "Chrome_WidgetWin_1" child.
            var existPanes = _chormeIAccessibles.Where(o =>
                o.Properties.ClassName.IsSupported && o.ClassName == "Chrome_WidgetWin_1").ToList().Count > 1;
            var existPane = _chormeIAccessibles.Where(o =>
                o.Properties.ClassName.IsSupported && o.ClassName == "Chrome_WidgetWin_1"
                    && o.Name != null
                    && o.Name.Equals("Chrome Legacy Window")).ToList().Count > 0;
            if (existWindow || existPanes)
            {
                foreach (var child in _chormeIAccessibles)
                {
                    // The || applies to the whole left-hand &&, so any dialog child enters here
                    // even when existPanes is false. Pattern is read only when it is supported.
                    if (existPanes && child.Name != null && child.Name.Equals("Chrome Legacy Window") ||
                        child.Patterns.LegacyIAccessible.IsSupported
                        && child.Patterns.LegacyIAccessible.Pattern?.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG)
                    {
                        // Collects the bounds of content children that are Group controls with
                        // ROLE_SYSTEM_GROUPING. When the child itself is a dialog, every content
                        // child's bounds are collected instead.
                        var contentChilds = child.FindAllChildren();
                        var bounds = new List<Rectangle>();
                        foreach (var contentChild in contentChilds)
                        {
                            if (!contentChild.Properties.ControlType.IsSupported ||
                                contentChild.ControlType != ControlType.Group
                                || !contentChild.Patterns.LegacyIAccessible.IsSupported
                                || contentChild.Patterns.LegacyIAccessible.Pattern?.Role !=
                                AccessibilityRole.ROLE_SYSTEM_GROUPING)
                            {
                                if (!child.Patterns.LegacyIAccessible.IsSupported
                                    || child.Patterns.LegacyIAccessible.Pattern?.Role != AccessibilityRole.ROLE_SYSTEM_DIALOG)
                                    continue;
                            }

                            bounds.Add(contentChild.BoundingRectangle);
                        }

                        // The area test checks any collected rectangle, not only the one
                        // containing the point. Example: bounds 800x600 (480000) against a pointed
                        // element of 1000x700 (700000) pass, so the node is delegated.
                        if (bounds.Any(o => o.Contains(screenPoint)))
                        {
                            if (bounds.Any(_
                                => _.Width * _.Height
                                   <= pointElement.BoundingRectangle.Width *
                                   pointElement.BoundingRectangle.Height))
                            {
                                object[] objects = { };
                                var winOperator =
                                    InstanceManager.GetAbility<IGuiWindowsOperator>("INTERNAL_AUTOMATION",
                                        false, objects);
                                // With several panes, the child is passed as both root and point
                                // element to the generic InspectNode. Otherwise
                                // InspectNodeFromElement searches from the child.
                                if (existPanes)
                                {
                                    return ((IGuiOperator)winOperator).InspectNode(screenPoint, child, child,
                                        selector, out inspectNode);
                                }

                                return winOperator.InspectNodeFromElement(screenPoint, child, out inspectNode);
                            }
                        }

                        // Reached when delegation does not apply. The root is looked up directly,
                        // and break stops the loop at the first matching child.
                        result = UiElementNode.TryGetNode(rootElement, screenPoint, selector, out inspectNode);
                        if (!result)
                        {
                            Release();
                        }

                        break;
                    }

                    // For non-matching children with a legacy window present, the lookup runs on
                    // each visit, and result keeps the value from the last child visited.
                    if (existPane)
                    {
                        result = UiElementNode.TryGetNode(rootElement, screenPoint, selector, out inspectNode);
                        if (!result)
                        {
                            Release();
                        }
                    }
                    else if (child.BoundingRectangle.Contains(screenPoint) &&
                        child.BoundingRectangle.Width * child.BoundingRectangle.Height <=
                        pointElement.BoundingRectangle.Width * pointElement.BoundingRectangle.Height
                    )
                    {
                        if (!child.Equals(pointElement) || existPanes)
                        {
                            object[] objects = { };
                            var winOperator =
                                InstanceManager.GetAbility<IGuiWindowsOperator>("INTERNAL_AUTOMATION",
                                    false,
                                    objects);
                            if (existPanes)
                            {
                                return ((IGuiOperator)winOperator).InspectNode(screenPoint, child, child,
                                    selector, out inspectNode);
                            }

                            return winOperator.InspectNodeFromElement(screenPoint, child, out inspectNode);
                        }
                    }
                }
            }
            else
            {
                // Without dialogs or panes, the whole root is searched by UiElementNode.
                result = UiElementNode.TryGetNode(rootElement, screenPoint, selector, out inspectNode);
                if (!result)
                {
                    Release();
                }
            }

            return result;
        }

        /// <summary>
        /// SelectCommonProps yields the selector type. When it matches lookup string 2072, the
        /// selectors and CSS selector go to FindElementJson; any other type goes to
        /// FindChildrenJson with the raw selector.
        /// </summary>
        public string GetElementFromSelectorAll(GetElementFromSelectorParams args)
        {
            NLogger.Default.Info(StringTable.Get(10098));
            var json = "";
            string commonProps = null;
            string selectorType = null;
            ExtractViewData.SelectCommonProps(args.Selector, out commonProps, out selectorType);
            if (selectorType.Equals(StringTable.Get(2072)))
            {
                var cssSelector = ExtractViewData.SelectorCssSelector(args.Selector);
                json = UiElementNode.FindElementJson(ExtractViewData.ExtractSelectors(args.Selector), cssSelector, null);
            }
            else
            {
                json = UiElementNode.FindChildrenJson(args.Selector);
            }

            return json;
        }

        /// <summary>
        /// Routes by selector type the same way as GetElementFromSelectorAll, but returns a node
        /// and passes isMove and isHighlighting through.
        /// </summary>
        public IGuiNode GetElementFromSelector(GetElementFromSelectorParams args)
        {
            IGuiNode json = null;
            NLogger.Default.Info(StringTable.Get(10098));
            string commonProps = null;
            string selectorType = null;
            ExtractViewData.SelectCommonProps(args.Selector, out commonProps, out selectorType);
            if (selectorType.Equals(StringTable.Get(2072)))
            {
                var cssSelector = ExtractViewData.SelectorCssSelector(args.Selector);
                json = UiElementNode.FindNode(ExtractViewData.ExtractSelectors(args.Selector), cssSelector,
                    args.isMove, args.isHighlighting);
            }
            else
            {
                json = UiElementNode.FindNodeByLocator(args.Selector, args.isMove, args.isHighlighting);
            }

            return json;
        }

        public void ReadyToCapture()
        {
        }

        /// <summary>
        /// Errors are logged rather than thrown, so InspectNode still returns its result after
        /// calling this.
        /// </summary>
        public void Release()
        {
            try
            {
                NLogger.Default.Info(StringTable.Get(10164));
                BrowserHost.CloseInstance();
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(string.Format(StringTable.Get(10188), GuiType, ex));
            }
        }

        public string GetBoundings(string jsonParams)
        {
            return UiElementNode.GetRectanglesJson(jsonParams);
        }

        /// <summary>
        /// The selector is normalized by ExtractSelectors before being merged with the element ids.
        /// </summary>
        public string BuildSelectors(string jsonParams)
        {
            var paramModel = JsonConvert.DeserializeObject<QuerySelectorParams>(jsonParams);
            paramModel.Selector = ExtractViewData.ExtractSelectors(paramModel.Selector);
            return UiElementNode.MergeViewProps(paramModel.ElementIds, paramModel.Selector);
        }

        /// <summary>
        /// Requires ClassName and Name to contain two lookup strings and a native window handle. A
        /// window whose process name contains lookup string 10226 is rejected even when those
        /// match.
        /// </summary>
        private bool IsChrome(AutomationElement element)
        {
            if (element.ClassName.Contains(StringTable.Get(6784))
                && element.Name.Contains(StringTable.Get(6712))
                && element.Properties.NativeWindowHandle.IsSupported)
            {
                var handle = element.Properties.NativeWindowHandle.Value;
                var processName = string.Empty;
                // Process names are cached per handle in a shared dictionary, so each handle is
                // resolved once. Empty results are cached too.
                if (!GlobleConfigurations.ElementAPPDic.TryGetValue(handle, out processName))
                {
                    processName = UiCommon.GetProcessName(handle);
                    GlobleConfigurations.ElementAPPDic[handle] = processName;
                }

                if (!string.IsNullOrEmpty(processName) && processName.Contains(StringTable.Get(10226)))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 数据捕获：根据选择器得到汇总数据
        /// </summary>
        public List<List<string>> CollectDataBySelector(ParamCollectDataBySelectorModel paramModel)
        {
            // Table mode uses only the first selector entry: it finds that node with isMove true
            // and no highlighting, then deserializes its table data into rows. Otherwise the data
            // is gathered using the common parent props.
            var result = new List<List<string>>();
            if (paramModel.IsTable)
                result = JsonHelper.ToObject<List<List<string>>>(UiElementNode.FindNode(
                    JsonHelper.ToJson(paramModel.SelectorDataList.FirstOrDefault()?.Selector), null, true, false)
                    .GetTableData(""));
            else
                result = UiElementNode.CollectSelectorData(paramModel.SameParentsProps, paramModel.SelectorDataList);

            return result;
        }

        /// <summary>
        /// Returns the longest run of selector props shared from the start by every entry. Example:
        /// [A,B,C] and [A,B,D] give [A,B]. Zero or one entries give an empty list.
        /// </summary>
        public List<SelectorProps> GetSameParentsProps(ParamCollectDataBySelectorModel paramModel)
        {
            var props = new List<SelectorProps>();
            if (paramModel.SelectorDataList.Count <= 1)
            {
                return props;
            }

            var first = paramModel.SelectorDataList.First();
            for (int i = 0; i < first.Selector.Count(); i++)
            {
                var isSame = true;
                var prop = first.Selector[i];
                for (int j = 1; j < paramModel.SelectorDataList.Count; j++)
                {
                    // A shorter selector ends the shared run at its length.
                    if (i > (paramModel.SelectorDataList[j].Selector.Count - 1))
                    {
                        isSame = false;
                        break;
                    }

                    if (!prop.Equals(paramModel.SelectorDataList[j].Selector[i]))
                    {
                        isSame = false;
                        break;
                    }
                }

                if (!isSame)
                {
                    break;
                }

                props.Add(prop);
            }

            return props;
        }

        /// <summary>
        /// The string is passed unchanged to UiElementNode.WaitUntilValueReached.
        /// </summary>
        public void ScrollIntoView(string srcoll)
        {
            UiElementNode.WaitUntilValueReached(srcoll);
        }
    }
}
