using System.Drawing;
using sapfewse;
using Sap.Handlers;

namespace CYVARO.RPA.Plugin.SAP
{
    /// <summary>015's check box handler: reads (IsSelected) and sets (SetSelected) the box's Selected state.</summary>
    internal class SapCheckable : ControlHandlerBase
    {
        public bool IsSelected(ApplicationContext o)
        {
            return ((GuiCheckBox)((GuiSession)o.session).FindById(o.path)).Selected;
        }

        public void SetSelected(ApplicationContext o, bool selected)
        {
            ((GuiCheckBox)((GuiSession)o.session).FindById(o.path)).Selected = selected;
        }

        public override Rectangle GetBounds(GuiComponent o)
        {
            return o is GuiCheckBox box ? new Rectangle(box.ScreenLeft, box.ScreenTop, box.Width, box.Height) : Rectangle.Empty;
        }
    }
}
