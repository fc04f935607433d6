using System.Drawing;
using sapfewse;
using Sap.Handlers;

namespace CYVARO.RPA.Plugin.SAP
{
    /// <summary>015's text field handler (GuiTextField, and GuiCTextField, which is one): reads and writes the field's Text.</summary>
    internal class SapTextField : ControlHandlerBase
    {
        public override string GetText(ApplicationContext o)
        {
            return ((GuiTextField)((GuiSession)o.session).FindById(o.path)).Text;
        }

        public override void SetText(ApplicationContext o, string s)
        {
            ((GuiTextField)((GuiSession)o.session).FindById(o.path)).Text = s;
        }

        public override Rectangle GetBounds(GuiComponent o)
        {
            return o is GuiTextField field ? new Rectangle(field.ScreenLeft, field.ScreenTop, field.Width, field.Height) : Rectangle.Empty;
        }
    }
}
