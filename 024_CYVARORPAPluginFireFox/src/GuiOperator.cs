/*
 * Handles element picking and selector-based lookup for Firefox windows in GUI automation.
 * IsCanUse checks whether a point over a Firefox top-level window lies on page content.
 * InspectNode then either hands dialog children to the GUIWindows operator or resolves the page
 * node through FireFoxNode. The selector methods send version "1.0" selectors and all other
 * versions to different FireFoxNode calls. Release stops the FireFox connection, and InspectNode
 * calls it itself when page inspection fails. A stopwatch shared across IsCanUse calls tracks how
 * long the browser has stayed unreachable.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using static CYVARO.RPA.WinAutomation.CommonUtility.UiCommon;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace CYVARO.RPA.Plugin.FireFox
{
    public class GuiOperator : IGuiOperator, IGuiOperator_6_1_0, IGuiOperator_6_3_0, IGuiQuerySelectorOperator
    {
        #region GUI获取选择器

        /// <summary>
        /// Measures how long NotConnectBrowserError has kept recurring in IsCanUse. It starts on
        /// the first such error and keeps running across calls. It is reset on a successful match,
        /// or when the 5000 ms limit causes a rethrow.
        /// </summary>
        private Stopwatch sw_ChromeExtensionUnopen = new Stopwatch();

        public eGuiType GuiType => eGuiType.GuiFirefox;

        public int Sort { get; set; } = 0;
        /// <summary>
        /// Returns true only when the root window class name contains MozillaWindowClass and a
        /// direct child covering the point has a property-page role, or a grouping role whose state
        /// is zero. A match also calls FireFoxNode.IsExecution and resets the stopwatch. Exceptions
        /// other than RPAException propagate to the caller.
        /// </summary>
        public bool IsCanUse(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement)
        {
            try
            {
                if (rootElement.ClassName.Contains("MozillaWindowClass"))
                {
                    // Narrows the child search to the two roles that can mark page content. The
                    // Any below repeats the role test and adds the state check, since only
                    // grouping children must have state zero.
                    var cdt = new OrCondition(new ConditionBase[]
                    {
                     new PropertyCondition(UIAAutomation.PropertyLibrary.LegacyIAccessible.Role, AccessibilityRole.ROLE_SYSTEM_PROPERTYPAGE),
                     new PropertyCondition(UIAAutomation.PropertyLibrary.LegacyIAccessible.Role, AccessibilityRole.ROLE_SYSTEM_GROUPING)
                    });
                    if (rootElement.FindAllChildren(cdt).Any(child =>
                        child.BoundingRectangle.Contains(screenPoint) && child.Patterns.LegacyIAccessible.Pattern.Role.IsSupported
                            && child.Patterns.LegacyIAccessible.Pattern.State.IsSupported
                            && (((AccessibilityRole)child.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_PROPERTYPAGE)
                                || ((AccessibilityRole)child.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_GROUPING
                                    && child.Patterns.LegacyIAccessible.Pattern.State.ValueOrDefault == (AccessibilityState)0 /* STATE_SYSTEM_NORMAL, which FlaUI 5 does not name */))))
                    {
                        // If this call throws RPAException with NotConnectBrowserError, the catch
                        // below swallows it and returns false until the error has recurred for
                        // 5000 ms.
                        FireFoxNode.IsExecution();
                        sw_ChromeExtensionUnopen.Reset();
                        return true;
                    }
                    return false;
                }
            }
            catch (RPAException ex)
            {
                if (ex.ErrorMessageType == eErrorMessageType.NotConnectBrowserError)
                {
                    if (!sw_ChromeExtensionUnopen.IsRunning)
                    {
                        sw_ChromeExtensionUnopen.Start();
                    }
                    // Example: errors at 0 ms and 3000 ms return false; the first error at or
                    // after 5000 ms since the stopwatch started resets it and rethrows, so the
                    // caller sees the failure only then.
                    if (sw_ChromeExtensionUnopen.ElapsedMilliseconds >= 5000)
                    {
                        sw_ChromeExtensionUnopen.Reset();
                        throw ex;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the shared FireFoxNode._selector before each inspection, then takes one of two
        /// paths. If any direct child of the root is a dialog, a child under the point is inspected
        /// through the GUIWindows operator; otherwise a page-content child under the point sends
        /// inspection to FireFoxNode. Returns false with a null node when neither path applies.
        /// </summary>
        public bool InspectNode(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement, string selector, out IGuiNode inspectNode)
        {
            FireFoxNode._selector = null;
            inspectNode = null;
            var ret = false;
            var children = rootElement.FindAllChildren();
            // The dialog test matches either a fixed localized control-type name or the dialog
            // accessibility role. On that path, any child under the point can qualify, not only
            // the dialog itself.
            if (children.Where(e => (e.Properties.LocalizedControlType.IsSupported && e.Properties.LocalizedControlType.Value == "对话框")
            || (e.Patterns.LegacyIAccessible.IsSupported && e.Patterns.LegacyIAccessible.Pattern.Role.IsSupported && (AccessibilityRole)e.Patterns.LegacyIAccessible.Pattern?.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG)).ToList().Count > 0)
            {
                foreach (var child in children)
                {
                    if (child.BoundingRectangle.Contains(screenPoint))
                    {
                        // Keeps a child only if it is no larger in area than the element under the
                        // point and is not that element. For example, a 400x300 child (120000)
                        // qualifies against a 500x400 pointElement (200000) but not against a
                        // 100x50 button (5000).
                        if (child.BoundingRectangle.Width * child.BoundingRectangle.Height <= pointElement.BoundingRectangle.Width * pointElement.BoundingRectangle.Height
                            && !child.Equals(pointElement))
                        {
                            ret = InstanceManager.GetAbility<IGuiWindowsOperator>("GUIWindows.GuiOperator").InspectNodeFromElement(screenPoint, child, out inspectNode);
                            // Stops at the first qualifying child, so later overlapping children
                            // are never inspected.
                            break;
                        }
                    }
                }

            }
            else if (children.Any(child =>
                child.BoundingRectangle.Contains(screenPoint) && child.Patterns.LegacyIAccessible.IsSupported && child.Patterns.LegacyIAccessible.Pattern.Role.IsSupported
                            && child.Patterns.LegacyIAccessible.Pattern.State.IsSupported
                            && (((AccessibilityRole)child.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_PROPERTYPAGE)
                                || ((AccessibilityRole)child.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_GROUPING
                                    && child.Patterns.LegacyIAccessible.Pattern.State.ValueOrDefault == (AccessibilityState)0 /* STATE_SYSTEM_NORMAL, which FlaUI 5 does not name */))))
            {
                // On failure, Release stops the FireFox connection before false is returned.
                ret = FireFoxNode.InspectNode(rootElement, screenPoint, selector, out inspectNode);
                if (!ret)
                    Release();
                return ret;
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Returns FireFoxNode's string result for every element matching the selector. If the
        /// version property is "1.0", the selector is split into extracted selectors plus a CSS
        /// selector; any other version goes to the older lookup with the raw selector.
        /// </summary>
        public string GetElementFromSelectorAll(GetElementFromSelectorParams args)
        {
            NLogger.Default.Info("FireFox 进入GetElementFromSelector");
            var result = string.Empty;
            ExtractViewData.SelectCommonProps(args.Selector, out var sor, out var selectorVersion);
            if (selectorVersion.Equals("1.0"))
            {
                var cssSelector = ExtractViewData.SelectorCssSelector(args.Selector);
                result = FireFoxNode.GetElementFromSelectorAll(ExtractViewData.ExtractSelectors(args.Selector), cssSelector, null);
            }
            else
            {
                result = FireFoxNode.GetElementFromSelectorAllOld(args.Selector);
            }
            return result;
        }
        /// <summary>
        /// Uses the same version split as GetElementFromSelectorAll but resolves a single node,
        /// passing the move and highlight flags through to FireFoxNode.
        /// </summary>
        public IGuiNode GetElementFromSelector(GetElementFromSelectorParams args)
        {
            IGuiNode result = null;
            NLogger.Default.Info("Chrome 进入GetElementFromSelector");
            ExtractViewData.SelectCommonProps(args.Selector, out var sor, out var selectorVersion);
            if (selectorVersion.Equals("1.0"))
            {
                var cssSelector = ExtractViewData.SelectorCssSelector(args.Selector);
                result = FireFoxNode.GetElementFromSelector(ExtractViewData.ExtractSelectors(args.Selector), cssSelector, args.isMove, args.isHighlighting);
            }
            else
            {
                result = FireFoxNode.GetElementFromSelectorOld(args.Selector, args.isMove, args.isHighlighting);
            }
            return result;
        }

        public void ReadyToCapture()
        {
        }
        /// <summary>
        /// Failures while stopping are logged rather than rethrown, so cleanup after an operation
        /// does not abort the caller.
        /// </summary>
        public void Release()
        {
            try
            {
                FireFox.Stop();
            }
            catch (Exception ex)
            {
                NLogger.Default.Error($"操作后释放资源异常，{this.GuiType},{ex}");
            }
        }
        public string GetBoundings(string jsonParams)
        {
            return FireFoxNode.GetBoundings(jsonParams);
        }
        /// <summary>
        /// Deserializes the JSON into QuerySelectorParams and replaces its Selector with the
        /// extracted form. FireFoxNode then builds selectors for the given element ids.
        /// </summary>
        public string BuildSelectors(string jsonParams)
        {
            var querySelectorParams = JsonConvert.DeserializeObject<QuerySelectorParams>(jsonParams);
            querySelectorParams.Selector = ExtractViewData.ExtractSelectors(querySelectorParams.Selector);
            return FireFoxNode.BuildSelectors(querySelectorParams.ElementIds, querySelectorParams.Selector);

        }

        /// <summary>
        /// In table mode, only the first selector in the list is resolved as a node, and its
        /// table-data JSON is parsed into rows. Otherwise FireFoxNode collects rows using the
        /// shared parent props and every selector.
        /// </summary>
        public List<List<string>> CollectDataBySelector(ParamCollectDataBySelectorModel paramModel)
        {
            var rows = new List<List<string>>();
            if (paramModel.IsTable)
            {
                rows = JsonHelper.ToObject<List<List<string>>>(FireFoxNode.GetElementFromSelector(JsonHelper.ToJson(paramModel.SelectorDataList.FirstOrDefault()?.Selector), null, true, false).GetTableData(""));
            }
            else
            {
                rows = FireFoxNode.GetCollectDataFromSelector(paramModel.SameParentsProps, paramModel.SelectorDataList);
            }
            return rows;
        }
        /// <summary>
        /// Returns the longest prefix of selector levels shared by all selectors in the list,
        /// compared with SelectorProps.Equals. Example: [A,B,C] and [A,B,D] give [A,B]; [A,B] and
        /// [A] give [A]. With zero or one selector, the result is empty.
        /// </summary>
        public List<SelectorProps> GetSameParentsProps(ParamCollectDataBySelectorModel paramModel)
        {
            var sames = new List<SelectorProps>();
            if (paramModel.SelectorDataList.Count <= 1)
            {
                return sames;
            }
            var first = paramModel.SelectorDataList.First();
            for (int i = 0; i < first.Selector.Count; i++)
            {
                bool isSameProps = true;
                var props = first.Selector[i];
                for (int j = 1; j < paramModel.SelectorDataList.Count; j++)
                {
                    // A shorter selector ends the prefix, because it has no level at index i to
                    // compare.
                    if (i > paramModel.SelectorDataList[j].Selector.Count - 1)
                    {
                        isSameProps = false;
                        break;
                    }
                    if (!props.Equals(paramModel.SelectorDataList[j].Selector[i]))
                    {
                        isSameProps = false;
                        break;
                    }
                }
                if (!isSameProps)
                {
                    break;
                }
                sames.Add(props);
            }
            return sames;
        }

        public void ScrollIntoView(string srcoll)
        {
            FireFoxNode.ScrollIntoView(srcoll);
        }
    }

}
