using System.Linq;
using CYVARO.RPA.Plugin.GUI.Commons;
using SapGuiAutomation;

namespace CYVARO.RPA
{
    /// <summary>
    /// GuiElement's hand-off of a "sap" selector to 015's SapGuiNode, as UIANode and JavaNode find
    /// theirs: the window brought to the front, then the first match (built with SapGuiNode).
    /// </summary>
    public partial class GuiElement
    {
        static partial void FindSapNode(string selector, ref IGuiNode node)
        {
            SapGuiNode root = new SapGuiNode(selector);
            root.SetForeground();
            node = root.FindAll().FirstOrDefault();
        }
    }
}
