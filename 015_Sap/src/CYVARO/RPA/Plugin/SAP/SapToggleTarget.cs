using System.Drawing;
using sapfewse;
using Sap.Handlers;

namespace CYVARO.RPA.Plugin.SAP
{
    /// <summary>015's radio button handler: reads (IsSelected) and sets (SetSelected) the button's Selected state.</summary>
    internal class SapToggleTarget : ControlHandlerBase
    {
        public bool IsSelected(ApplicationContext o)
        {
            return ((GuiRadioButton)((GuiSession)o.session).FindById(o.path)).Selected;
        }

        public void SetSelected(ApplicationContext o, bool selected)
        {
            ((GuiRadioButton)((GuiSession)o.session).FindById(o.path)).Selected = selected;
        }

        public override Rectangle GetBounds(GuiComponent o)
        {
            return o is GuiRadioButton radio ? new Rectangle(radio.ScreenLeft, radio.ScreenTop, radio.Width, radio.Height) : Rectangle.Empty;
        }
    }
}
