using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System.Collections.Generic;
using System.Drawing;

namespace CYVARO.RPA.Plugin.GUI.Commons
{
    /// <summary>
    /// 6.1.0 节点: the members the five nodes of that version share (EdgeNode, FireFoxNode,
    /// SogouNode, UiElementNode, 015 SapGuiNode): the element type, tables, data-collection
    /// selectors, screenshots.
    /// </summary>
    public interface IGuiNode_6_1_0 : IGuiNode
    {
        eGuiType GuiType { get; }
        bool IsTable { get; }
        string TableNodeSelector { get; }
        Bitmap ElementToBitmap();
        void IntoView();
        List<SelectorProps> AutoBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel);
        List<SelectorProps> CompareBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel);
        string GetNextElementBuildSelector(List<string> cssSelectorList);
    }
}
