/*
 * Reports the screen rectangle of an SAP GUI title bar from its ScreenLeft, ScreenTop, Width and
 * Height. Any other component yields an empty rectangle. Errors are rewrapped with catalog message
 * 7974.
 */
using sapfewse;
using System;
using System.Drawing;

namespace Sap.Handlers.Titlebar
{
    class TitlebarHandler : Sap.Handlers.ControlHandlerBase
    {
        public override Rectangle GetBounds(GuiComponent o)
        {
            var r = new Rectangle();
            try
            {
                if (o is GuiTitlebar titler)
                {
                    r.X = titler.ScreenLeft;
                    r.Y = titler.ScreenTop;
                    r.Width = titler.Width;
                    r.Height = titler.Height;
                }
            }
            catch (Exception e)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(7974), e);
            }

            return r;
        }
    }
}
