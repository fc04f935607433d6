/*
 * Lets the GUI layer capture and locate elements inside Edge pages. IsCanUse uses UI Automation
 * elements to decide whether a screen point falls on an Edge page surface. InspectNode either
 * hands a native dialog to the Windows GUI operator or asks EdgeNode to inspect the page element
 * under the point. Selector lookups choose an EdgeNode call based on the selector's version. Batch
 * capture first reduces several selectors to the steps they share at the start, then collects
 * data. Page work is delegated to static EdgeNode members, including the EdgeNode._selector field
 * that InspectNode clears.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CYVARO.RPA.Plugin.Edge
{
    /// <summary>
    /// Edge(chrome)网页操作助手
    /// </summary>
    public class GuiOperator : IGuiOperator_6_3_0, IGuiQuerySelectorOperator
    {
        /// <summary>
        /// Measures how long OpenedChromeExtensionNotFound keeps being raised in IsCanUse. It is
        /// reset whenever a point is accepted and after the error is rethrown.
        /// </summary>
        private Stopwatch sw_ChromeExtensionUnopen = new Stopwatch();
        public eGuiType GuiType => eGuiType.Edge;
        public int Sort { get; set; }
        public bool IsCanUse(System.Drawing.Point screenPoint, AutomationElement rootElement, AutomationElement pointElement)
        {
            try
            {
                // Both the window class and a title containing the Edge suffix, with its
                // zero-width space, must match. Any other window falls through to the final return
                // false.
                if (rootElement.ClassName.Contains("Chrome_WidgetWin_1") && rootElement.Name.Contains(" - Microsoft\u200B Edge"))//多语言的情况
                {
                    var element = pointElement;
                    if (element.Properties.ClassName.IsSupported && element.ClassName == "Chrome_RenderWidgetHostHWND")
                    {
                        if (element.BoundingRectangle.Contains(screenPoint))
                        {
                            // Called before the point is accepted. If it raises an RPAException,
                            // the catch below handles it and the point is not accepted.
                            EdgeNode.IsExecution();
                            // A successful check ends any run of extension-not-found errors.
                            sw_ChromeExtensionUnopen.Reset();
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch (RPAException rpe)
            {
                // 此chrome未打开扩展程序
                if (rpe.ErrorMessageType == eErrorMessageType.OpenedChromeExtensionNotFound)
                {
                    // 兼容UIO，未打开扩展程序时，Windows的GUI会返回0400006b，出现误判
                    // 控制在5秒内，一直抓到这个异常时，算作错误
                    if (!sw_ChromeExtensionUnopen.IsRunning)
                    {
                        sw_ChromeExtensionUnopen.Start();
                    }
                    // Worked case: an error at 0 ms starts the stopwatch, and later calls return
                    // false until one sees at least 5000 ms elapsed. That call resets the
                    // stopwatch and rethrows. Other RPAException types just return false.
                    if (sw_ChromeExtensionUnopen.ElapsedMilliseconds >= 5000)
                    {
                        sw_ChromeExtensionUnopen.Reset();
                        throw rpe;
                    }

                }
            }
            return false;
        }

        public bool InspectNode(System.Drawing.Point screenPoint, AutomationElement rootElement, AutomationElement pointElement, string selector, out IGuiNode inspectNode)
        {
            // Cleared before each inspection so this call starts without the previous inspection's
            // EdgeNode selector.
            EdgeNode._selector = null;
            inspectNode = null;
            bool isInpect = false;
            var subElements = rootElement.FindAllChildren();
            // Reversed so the loop below reaches later children before earlier ones.
            System.Array.Reverse(subElements);
            List<AutomationElement> dialogItems = new List<AutomationElement>();
            // A child counts as a dialog either by its localized control type text or by the
            // dialog role of its LegacyIAccessible pattern.
            var isHasDialog = subElements.Where(e => (e.Properties.LocalizedControlType.IsSupported && e.Properties.LocalizedControlType.ValueOrDefault == "对话框") || (e.Patterns.LegacyIAccessible.IsSupported && (AccessibilityRole)e.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG)).ToList().Count > 0;
            if (!isHasDialog)
            {
                AndCondition andCondition = new AndCondition(new List<ConditionBase>() { new PropertyCondition(CYVARO.RPA.WinAutomation.CommonUtility.UiCommon.UIAAutomation.PropertyLibrary.Element.ClassName, "BrowserRootView") });
                // Searches the children of the first BrowserRootView child instead. If a dialog
                // was found at the top level, subElements still holds the top-level children.
                subElements = rootElement.FindAllChildren(andCondition)[0].FindAllChildren();
                System.Array.Reverse(subElements);
                isHasDialog = subElements.Where(e => (e.Properties.LocalizedControlType.IsSupported && e.Properties.LocalizedControlType.ValueOrDefault == "对话框") || (e.Patterns.LegacyIAccessible.IsSupported && (AccessibilityRole)e.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG)).ToList().Count > 0;
            }
            if (isHasDialog)//文件选择框
            {
                foreach (var ame in subElements)
                {
                    if (ame.BoundingRectangle.Contains(screenPoint))
                    {
                        // A child is taken only if it is no larger than the element under the
                        // point. Example: a 400×300 child (area 120000) qualifies against an
                        // 800×600 page (area 480000).
                        if ((ame.BoundingRectangle.Width * ame.BoundingRectangle.Height) <= (pointElement.BoundingRectangle.Width * pointElement.BoundingRectangle.Height))
                        {
                            try
                            {
                                // The page render surface itself is skipped. If reading its class
                                // name fails, the error is ignored and the child is still passed
                                // on.
                                if (ame.ClassName == "Chrome_RenderWidgetHostHWND" && ame.Equals(pointElement))
                                {
                                    continue;
                                }
                            }
                            catch (System.Exception)
                            {

                            }
                            object[] o_params = new object[] { };
                            // The first qualifying child is inspected as a plain window element by
                            // the GUIWindows operator, and then the loop stops.
                            var _windowsInspect = InstanceManager.GetAbility<IGuiWindowsOperator>("GUIWindows.GuiOperator", false, o_params);
                            isInpect = _windowsInspect.InspectNodeFromElement(screenPoint, ame, out inspectNode);
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no dialog, only a point on the page render surface goes to EdgeNode. Any
                // other point leaves isInpect false.
                var element = pointElement;
                if (element.Properties.ClassName.IsSupported && element.ClassName == "Chrome_RenderWidgetHostHWND")
                {
                    if (element.BoundingRectangle.Contains(screenPoint))
                    {
                        isInpect = EdgeNode.InspectNode(rootElement, screenPoint, selector, out inspectNode);
                        if (!isInpect)
                        {
                            // A failed page inspection stops the Edge connection through Release.
                            Release();
                        }
                    }
                }
            }

            return isInpect;
        }
        public string GetElementFromSelectorAll(GetElementFromSelectorParams args)
        {
            NLogger.Default.Info($"Edge 进入GetElementFromSelectorAll");
            var elements = string.Empty;
            ExtractViewData.SelectCommonProps(args.Selector, out string windowProps, out string version);
            // Version 1.0 selectors are split into extracted steps plus CSS attributes. Any other
            // version goes to the older EdgeNode path with the raw selector.
            if (version.Equals("1.0"))
            {
                string attrs = ExtractViewData.SelectorCssSelector(args.Selector);
                elements = EdgeNode.GetElementFromSelectorAll(ExtractViewData.ExtractSelectors(args.Selector), attrs,null);

            }
            else
            {
                elements = EdgeNode.GetElementFromSelectorAllOld(args.Selector);
            }
            return elements;
        }

        public IGuiNode GetElementFromSelector(GetElementFromSelectorParams args)
        {
            IGuiNode node = null;
            NLogger.Default.Info($"Edge 进入GetElementFromSelector");
            ExtractViewData.SelectCommonProps(args.Selector, out string windowProps, out string version);

            if (version.Equals("1.0"))
            {
                string attrs = ExtractViewData.SelectorCssSelector(args.Selector);
                node = EdgeNode.GetElementFromSelector(ExtractViewData.ExtractSelectors(args.Selector), attrs, args.isMove, args.isHighlighting);
            }
            else
            {
                node = EdgeNode.GetElementFromSelectorOld(args.Selector, args.isMove, args.isHighlighting);
            }
            return node;
        }

        public void ReadyToCapture()
        {
        }

        public void Release()
        {
            try
            {
                NLogger.Default.Info($"关闭Edge管道");
                // Errors while stopping are logged rather than thrown, so callers do not see them.
                Edge.Stop();
            }
            catch (System.Exception ex)
            {
                NLogger.Default.Error($"操作后释放资源异常，{GuiType},{ex}");
            }
        }

        public string GetBoundings(string jsonParams)
        {
            return EdgeNode.GetBoundings(jsonParams);
        }

        public string BuildSelectors(string jsonParams)
        {
            var paramsObj = JsonConvert.DeserializeObject<QuerySelectorParams>(jsonParams);
            // Only the selector is normalized before EdgeNode builds selectors for the given
            // element ids.
            paramsObj.Selector = ExtractViewData.ExtractSelectors(paramsObj.Selector);
            return EdgeNode.BuildSelectors(paramsObj.ElementIds, paramsObj.Selector);
        }

        /// <summary>
        /// 批量抓取专用
        /// </summary>
        /// <param name="paramModel"></param>
        /// <returns></returns>
        public List<List<string>> CollectDataBySelector(ParamCollectDataBySelectorModel paramModel)
        {
            List<List<string>> collectDatas = new List<List<string>>();
            // Table mode uses only the first selector. EdgeNode returns the matched node, and the
            // JSON from its GetTableData is parsed into rows of cells. Otherwise data is collected
            // from the shared parent steps and every selector.
            if (paramModel.IsTable)
            {
                collectDatas = JsonHelper.ToObject<List<List<string>>>(EdgeNode.GetElementFromSelector(
                    JsonHelper.ToJson(paramModel.SelectorDataList.FirstOrDefault()?.Selector), null, true, false).GetTableData(""));
            }
            else
            {
                collectDatas = EdgeNode.GetCollectDataFromSelector(paramModel.SameParentsProps, paramModel.SelectorDataList);
            }

            return collectDatas;
        }

        public List<SelectorProps> GetSameParentsProps(ParamCollectDataBySelectorModel paramModel)
        {
            // 以第1个selector为基准，向后逐个比较
            List<SelectorProps> sameParentsSelector = new List<SelectorProps>();
            // With fewer than two selectors there is nothing to compare, so the result is empty.
            if (paramModel.SelectorDataList.Count <= 1)
            {
                return sameParentsSelector;
            }

            var firstSelectorList = paramModel.SelectorDataList.First();
            // Builds the longest run of leading steps that all selectors share: step i is kept
            // only when every other selector has an equal step at the same index. Example: [A,B,C]
            // and [A,B,D] give [A,B]; [A,B,C] and [A] give [A].
            for (int i = 0; i < firstSelectorList.Selector.Count; i++)
            {
                bool isSame = true;
                SelectorProps currentProp = firstSelectorList.Selector[i];
                for (int j = 1; j < paramModel.SelectorDataList.Count; j++)
                {
                    if (i > paramModel.SelectorDataList[j].Selector.Count - 1)
                    {
                        isSame = false;
                        break;
                    }

                    // Equality comes from SelectorProps.Equals, so that type decides what counts
                    // as the same step.
                    if (!currentProp.Equals(paramModel.SelectorDataList[j].Selector[i]))
                    {
                        isSame = false;
                        break;
                    }

                }

                if (!isSame)
                {
                    break;
                }

                sameParentsSelector.Add(currentProp);
            }

            return sameParentsSelector;
        }

        public void ScrollIntoView(string srcoll)
        {
            EdgeNode.ScrollIntoView(srcoll);
        }
    }
}
