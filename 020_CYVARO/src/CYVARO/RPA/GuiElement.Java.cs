using CYVARO.RPA.Java;
using CYVARO.RPA.Plugin.GUI.Commons;

namespace CYVARO.RPA
{
    /// <summary>GuiElement's hand-off of a "java" selector to JavaNode (built with JavaNode).</summary>
    public partial class GuiElement
    {
        static partial void FindJavaNode(string selector, ref IGuiNode node)
        {
            node = JavaNode.GetElementFromSelector(selector);
        }
    }
}
