/*
 * Reports the screen rectangle of an SAP GUI custom control from its screen position and size.
 * Components of any other type yield an empty rectangle. Errors are rewrapped with catalog message
 * 3998.
 */
using sapfewse;
using System;
using System.Drawing;

namespace Sap.Handlers.CustomControl
{
    class CustomControlHandler : Sap.Handlers.ControlHandlerBase
    {
        public override Rectangle GetBounds(GuiComponent o)
        {
            var r = new Rectangle();

            try
            {
                if (o is GuiCustomControl custom)
                {
                    r.X = custom.ScreenLeft;
                    r.Y = custom.ScreenTop;
                    r.Width = custom.Width;
                    r.Height = custom.Height;
                }
            }
            catch (Exception e)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(3998), e);
            }

            return r;
        }
    }
}
