/*
 * Lets the capture tool work with Sogou browser windows. IsCanUse checks that the root window is a
 * Sogou browser and that the point lies on a child whose class name starts with SE_Tuo. It also
 * caches that root's children in reverse order, and InspectNode later reads this cache, so
 * IsCanUse must run first for the same root. InspectNode sends devtools panes and dialogs to the
 * Windows GUI operator and page content to SogouNode, and it calls Release when SogouNode finds
 * nothing. Selector lookup, data collection, boundings and selector building all pass through to
 * SogouNode. Lookup picks the new or the old parser by selector version "1.0".
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace CYVARO.RPA.Plugin.Sogou
{
    public class GuiOperator : IGuiOperator_6_3_0
    {
        /// <summary>
        /// Times how long the missing-extension error has lasted across IsCanUse calls. A
        /// successful hover resets it, and so does the rethrow after five seconds.
        /// </summary>
        private Stopwatch sw_SogouExtensionUnopen = new Stopwatch();

        public eGuiType GuiType => eGuiType.Sogou;

        public int Sort { get ; set; }
        /// <summary>
        /// Holds the reversed children of the last Sogou root seen by IsCanUse. InspectNode reads
        /// it with no null check, so it stays null until IsCanUse reaches the Sogou branch.
        /// </summary>
        private AutomationElement[] rootElementChilds;
        /// <summary>
        /// Returns true only for a Sogou root whose child of class SE_Tuo* contains the point. A
        /// SogouException of any other type falls through to false, and other exceptions propagate.
        /// </summary>
        public bool IsCanUse(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement)
        {
            try
            {
                if (IsSogouBrowerApp(rootElement))
                {
                    rootElementChilds = rootElement.FindAllChildren();
                    // The reversal makes InspectNode's loop visit the last children first, and
                    // that loop stops at the first child it matches.
                    Array.Reverse(rootElementChilds);
                    var hoverEle = rootElementChilds.Any(e => e.Properties.ClassName.IsSupported && e.ClassName.StartsWith("SE_Tuo") && e.BoundingRectangle.Contains(screenPoint));  //根据classname和坐标是否在元素内判断是hover车内元素。否则可能会返回不包含坐标点穿透窗口元素
                    if (hoverEle)  //不在元素范围内的坐标点不能采集
                    {
                        // A successful hit restarts the five-second window for the
                        // missing-extension error.
                        if (sw_SogouExtensionUnopen.IsRunning)
                        {
                            sw_SogouExtensionUnopen.Reset();
                        }
                        return true;
                    }
                    return false;
                }
            }
            catch (SogouException ex)
            {
                if (ex.ErrorMessageType == eErrorMessageType.无法找到搜狗浏览器插件)
                {
                    if (!sw_SogouExtensionUnopen.IsRunning)
                    {
                        sw_SogouExtensionUnopen.Start();
                    }
                    // For example, the first failure starts the timer and returns false. Failures
                    // keep returning false until one arrives at 5000 ms or later. That call resets
                    // the timer and rethrows, and the next failure starts a new window.
                    if (sw_SogouExtensionUnopen.ElapsedMilliseconds >= 5000)
                    {
                        sw_SogouExtensionUnopen.Reset();
                        throw ex;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 获取元素
        /// </summary>
        /// <param name="screenPoint"></param>
        /// <param name="rootElement"></param>
        /// <param name="pointElement"></param>
        /// <param name="selector"></param>
        /// <param name="inspectNode"></param>
        /// <returns></returns>
        public bool InspectNode(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement, string selector, out IGuiNode inspectNode)
        {
            // Clears the selector state that SogouNode keeps in a static field, so a new
            // inspection does not reuse it.
            SogouNode._selector = null;
            inspectNode = null;
            bool isDialogOpen = false; //打开的是否是文件类型的弹窗

            // A child counts as a dialog when its localized control type is the dialog name or its
            // LegacyIAccessible role is ROLE_SYSTEM_DIALOG.
            var devOpened = rootElementChilds.Where(e => (e.Properties.LocalizedControlType.IsSupported && e.Properties.LocalizedControlType.ValueOrDefault == "对话框") || (e.Patterns.LegacyIAccessible.IsSupported && (AccessibilityRole)e.Patterns.LegacyIAccessible.Pattern?.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG)).ToList().Count > 0;
            // Finding more than one render host window is taken to mean that a devtools pane sits
            // beside the page.
            var multipleChrome_RenderWidgetHostHWND = rootElementChilds.Where(e => e.Properties.ClassName.IsSupported && e.ClassName == "Chrome_RenderWidgetHostHWND").ToList().Count > 1;
            var nameIsDevTools = rootElementChilds.Where(e => e.Properties.ClassName.IsSupported && e.ClassName == "Chrome_RenderWidgetHostHWND" && e.Name != null && e.Name.Equals("DevTools")).ToList().Count > 0;
            // When there is no dialog and at most one render host, the whole root goes straight to
            // SogouNode.
            if (devOpened || multipleChrome_RenderWidgetHostHWND)  //如果存在devtool
            {
                foreach (var item in rootElementChilds)
                {
                    // Role is read here only when the child supports LegacyIAccessible.
                    if ((multipleChrome_RenderWidgetHostHWND && item.Name != null && item.Name.Equals("DevTools")) || (item.Patterns.LegacyIAccessible.IsSupported && (AccessibilityRole)item.Patterns.LegacyIAccessible.Pattern.Role == AccessibilityRole.ROLE_SYSTEM_DIALOG))
                    {
                        var childrens = item.FindAllChildren();
                        List<Rectangle> devtoolsheros = new List<Rectangle>();

                        // For a dialog item, every child's rectangle is collected. For any other
                        // matching item, only children that are Group controls with the grouping
                        // role are kept.
                        foreach (var c in childrens)
                        {
                            if (!c.Properties.ControlType.IsSupported || c.ControlType != ControlType.Group || !c.Patterns.LegacyIAccessible.IsSupported || (AccessibilityRole)c.Patterns.LegacyIAccessible.Pattern?.Role != AccessibilityRole.ROLE_SYSTEM_GROUPING)
                            {
                                //排除弹窗
                                //排除角色不是聚焦窗，即选中弹窗外的区域
                                if (!item.Patterns.LegacyIAccessible.IsSupported || (AccessibilityRole)item.Patterns.LegacyIAccessible.Pattern.Role != AccessibilityRole.ROLE_SYSTEM_DIALOG)
                                {
                                    continue;
                                }

                            }
                            //获取弹窗
                            devtoolsheros.Add(c.BoundingRectangle);
                        }
                        // The area test uses any collected rectangle, not only the one under the
                        // point. For example, a 100x50 pane (5000) against a 200x40 point element
                        // (8000) passes and hands the work to the Windows operator.
                        if (devtoolsheros.Any(a => a.Contains(screenPoint)))
                        {
                            if (devtoolsheros.Any(a => a.Width * a.Height <= pointElement.BoundingRectangle.Width * pointElement.BoundingRectangle.Height))
                            {
                                var guiwindowClzz = InstanceManager.GetAbility<IGuiWindowsOperator>("GUIWindows.GuiOperator");
                                // With several render hosts, the item is passed as both root and
                                // point element to the full InspectNode. Otherwise the node is
                                // built from the item alone.
                                if (multipleChrome_RenderWidgetHostHWND)
                                {
                                    isDialogOpen = guiwindowClzz.InspectNode(screenPoint, item, item, selector, out inspectNode);
                                }
                                else
                                {
                                    isDialogOpen = guiwindowClzz.InspectNodeFromElement(screenPoint, item, out inspectNode);
                                }
                                // This break leaves the outer loop over root children, so the
                                // SogouNode fallback below is skipped.
                                break;
                            }
                        }
                        // If the point is not inside a matching pane, the page falls back to
                        // SogouNode, and the loop stops after this first matching child.
                        isDialogOpen = SogouNode.InspectNode(rootElement, screenPoint, selector, out inspectNode);
                        if (!isDialogOpen)
                        {
                            Release();
                        }
                        break;
                    }
                    // When a DevTools-named child exists, every child that did not match above
                    // runs SogouNode again and skips the area check below. The last call's result
                    // is the one kept.
                    if (nameIsDevTools)
                    {
                        isDialogOpen = SogouNode.InspectNode(rootElement, screenPoint, selector, out inspectNode);
                        if (!isDialogOpen)
                        {
                            Release();
                        }
                        continue;
                    }
                    // A child that holds the point and is no larger than the point element goes to
                    // the Windows operator. It must also differ from the point element, unless
                    // several render hosts exist. If no child matches, the method returns false
                    // with inspectNode null.
                    if (item.BoundingRectangle.Contains(screenPoint))  //不在元素范围内的坐标点不能采集
                    {
                        if (item.BoundingRectangle.Width * item.BoundingRectangle.Height <= pointElement.BoundingRectangle.Width * pointElement.BoundingRectangle.Height)
                        {
                            if (!item.Equals(pointElement) || multipleChrome_RenderWidgetHostHWND)
                            {
                                var guiwindowClzz = InstanceManager.GetAbility<IGuiWindowsOperator>("GUIWindows.GuiOperator");
                                if (multipleChrome_RenderWidgetHostHWND)
                                {
                                    isDialogOpen = guiwindowClzz.InspectNode(screenPoint, item, item, selector, out inspectNode);
                                }
                                else
                                {
                                    isDialogOpen = guiwindowClzz.InspectNodeFromElement(screenPoint, item, out inspectNode);
                                }

                                break;
                            }
                        }
                    }

                }
            }
            else
            {
                isDialogOpen = SogouNode.InspectNode(rootElement, screenPoint, selector, out inspectNode);
                if (!isDialogOpen)
                {
                    Release();
                }
            }
            return isDialogOpen;
        }
        /// <summary>
        /// Returns SogouNode's string result. Version "1.0" uses the extracted selectors plus the
        /// raw CSS selector, and any other version uses the old parser.
        /// </summary>
        public string GetElementFromSelectorAll(GetElementFromSelectorParams args)
        {
            NLogger.Default.Info("Sogou 进入GetElementFromSelector");
            string iNode = string.Empty;
            ExtractViewData.SelectCommonProps(args.Selector, out _, out string version);
            if (version.Equals("1.0"))
            {
                string rawCSSSelector = ExtractViewData.SelectorCssSelector(args.Selector);

                iNode = SogouNode.GetElementFromSelectorAll(ExtractViewData.ExtractSelectors(args.Selector), rawCSSSelector, null);
            }
            else
            {
                iNode = SogouNode.GetElementFromSelectorAllOld(args.Selector);
            }
            return iNode;
        }
        /// <summary>
        /// Works the same way as GetElementFromSelectorAll but returns a node, and it passes on the
        /// move and highlight flags.
        /// </summary>
        public IGuiNode GetElementFromSelector(GetElementFromSelectorParams args)
        {
            IGuiNode iNode = null;
            NLogger.Default.Info("Sogou 进入GetElementFromSelector");
            ExtractViewData.SelectCommonProps(args.Selector, out string _, out string version);
            if (version.Equals("1.0"))
            {
                string rawCSSSelector = ExtractViewData.SelectorCssSelector(args.Selector);

                iNode = SogouNode.GetElementFromSelector(ExtractViewData.ExtractSelectors(args.Selector), rawCSSSelector, args.isMove, args.isHighlighting);
            }
            else
            {
                iNode = SogouNode.GetElementFromSelectorOld(args.Selector, args.isMove, args.isHighlighting);
            }
            return iNode;

        }

        public void ReadyToCapture()
        {
        }

        /// <summary>
        /// Errors from Sogou.Stop are logged and not thrown, so a failed inspection still returns
        /// its false result.
        /// </summary>
        public void Release()
        {
            try
            {
                NLogger.Default.Info("关闭Sogou管道");
                Sogou.Stop();

            }
            catch (Exception ex)
            {
                NLogger.Default.Error($"操作后释放资源异常，{GuiType},{ex}");
            }
        }
        public string GetBoundings(string jsonParams)
        {
            var selectorBoundings = SogouNode.GetBoundings(jsonParams);

            return selectorBoundings;
        }

        /// <summary>
        /// Replaces the request's selector with its extracted form before SogouNode builds
        /// selectors for the element ids.
        /// </summary>
        public string BuildSelectors(string jsonParams)
        {
            var par = JsonConvert.DeserializeObject<QuerySelectorParams>(jsonParams);
            par.Selector = ExtractViewData.ExtractSelectors(par.Selector);
            var selectors = SogouNode.BuildSelectors(par.ElementIds, par.Selector);

            return selectors;
        }

        /// <summary>
        /// Matches on the SE_SogouExplorer class prefix and needs a native handle. The process name
        /// is cached per handle in the shared dictionary, so each handle is looked up only once.
        /// </summary>
        private bool IsSogouBrowerApp(AutomationElement rootElement)
        {

            if (rootElement.ClassName.StartsWith("SE_SogouExplorer") && rootElement.Properties.NativeWindowHandle.IsSupported)
            {
                //刚开始Browserbar还没加载，需要知道进程名判定是否是SE
                var handleIntPtr = rootElement.Properties.NativeWindowHandle.Value;

                var processname = string.Empty;

                //判断进程对应的进程名
                //如果失败的话会移动到UiCommon.GetProcessName（）那再判断一次
                if (!GlobleConfigurations.ElementAPPDic.TryGetValue(handleIntPtr, out processname))
                {
                    processname = UiCommon.GetProcessName(handleIntPtr);
                    GlobleConfigurations.ElementAPPDic[handleIntPtr] = processname;
                }
                // This one process name is rejected even though its window class matches.
                if (!string.IsNullOrEmpty(processname) && processname.Contains("飞鸽客服工作台.exe"))
                {
                    return false;
                }

                return true;

            }
            return false;
        }

        /// <summary>
        /// Table mode uses only the first selector and parses the table JSON into rows. Other modes
        /// return one list per selector, in the same order.
        /// </summary>
        public List<List<string>> CollectDataBySelector(ParamCollectDataBySelectorModel paramModel)
        {
            //采集的数据结果对象
            List<List<string>> resultList = new List<List<string>>();

            if (paramModel.IsTable)
            {
                //采集表格
                var cols = SogouNode.GetElementFromSelector(JsonHelper.ToJson(paramModel.SelectorDataList.FirstOrDefault()?.Selector), null, true, false).GetTableData("");
                resultList = JsonHelper.ToObject<List<List<string>>>(cols);
            }
            else
            {
                //采集非表格
                for (int i = 0; i < paramModel.SelectorDataList.Count; i++)
                {
                    List<string> eStrs;
                    try
                    {
                        var data = paramModel.SelectorDataList[i];
                        var str = SogouNode.GetElementFromSelectorAll(JsonHelper.ToJson(data.Selector), null, data.CollectAttrName);
                        eStrs = JsonHelper.ToObject<List<string>>(str);

                    }
                    catch (RPAException r)
                    {
                        // An unidentifiable selector gives an empty list, so later results stay at
                        // the same positions.
                        if (r.ErrorMessageType == eErrorMessageType.SelectorCanNotIdentifyErr)
                        {
                            eStrs = new List<string>();
                        }
                        else
                        {
                            // A rethrow from here is not caught by the general handler below, so
                            // it is not logged.
                            throw r;
                        }
                    }
                    catch (Exception ex)
                    {
                        NLogger.Default.Error($"获取采集数据异常：{ex}");
                        throw ex;
                    }

                    resultList.Add(eStrs);
                }
            }
            return resultList;
        }

        public void ScrollIntoView(string srcoll)
        {
            SogouNode.ScrollIntoView(srcoll);
        }

        /// <summary>
        /// This operation is not supported for Sogou and always throws.
        /// </summary>
        public List<SelectorProps> GetSameParentsProps(ParamCollectDataBySelectorModel paramModel)
        {
            throw new NotSupportedException();
        }
    }
}
