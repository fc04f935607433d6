using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using FlaUI.Core.AutomationElements;
using System.Collections.Generic;
using System.Drawing;

namespace CYVARO.RPA.Plugin.GUI.Commons
{
    /// <summary>
    /// 界面操作者: one per element kind (browser, ZExplorer...). Decides whether it handles the
    /// element under the cursor, picks a node there, and finds nodes from a selector. Its members
    /// are the ones all six GuiOperator classes have.
    /// </summary>
    public interface IGuiOperator
    {
        eGuiType GuiType { get; }
        int Sort { get; set; }
        bool IsCanUse(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement);
        bool InspectNode(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement, string selector, out IGuiNode inspectNode);
        string GetElementFromSelectorAll(GetElementFromSelectorParams args);
        IGuiNode GetElementFromSelector(GetElementFromSelectorParams args);
        void ReadyToCapture();
        void Release();
    }

    /// <summary>6.1.0: 批量数据抓取 (collect the rows of similar elements).</summary>
    public interface IGuiOperator_6_1_0 : IGuiOperator
    {
        List<List<string>> CollectDataBySelector(ParamCollectDataBySelectorModel paramModel);
        List<SelectorProps> GetSameParentsProps(ParamCollectDataBySelectorModel paramModel);
    }

    /// <summary>6.3.0: 滚动到元素.</summary>
    public interface IGuiOperator_6_3_0 : IGuiOperator_6_1_0
    {
        void ScrollIntoView(string srcoll);
    }

    /// <summary>元素编号 (element ids) to their boundings and to selectors (QuerySelectorParams).</summary>
    public interface IGuiQuerySelectorOperator
    {
        string GetBoundings(string jsonParams);
        string BuildSelectors(string jsonParams);
    }

    /// <summary>
    /// The Windows (UIA) operator "GUIWindows.GuiOperator" the browser operators ask, through
    /// InstanceManager, to pick a native element inside the browser window (a dialog, a pane).
    /// </summary>
    public interface IGuiWindowsOperator : IGuiOperator
    {
        bool InspectNodeFromElement(Point screenPoint, AutomationElement element, out IGuiNode inspectNode);
    }
}
