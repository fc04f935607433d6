/*
 * Reports the screen rectangle of an SAP GUI context menu from its ScreenLeft, ScreenTop, Width
 * and Height. Any other component type yields an empty rectangle. Exceptions thrown while reading
 * these properties are rewrapped with catalog message 3660.
 */
using sapfewse;
using System;
using System.Drawing;

namespace Sap.Handlers.ContextMenu
{
    class ContextMenuHandler : Sap.Handlers.ControlHandlerBase
    {
        public override Rectangle GetBounds(GuiComponent o)
        {
            var r = new Rectangle();
            try
            {
                if (o is GuiContextMenu contextMenu)
                {
                    r.X = contextMenu.ScreenLeft;
                    r.Y = contextMenu.ScreenTop;
                    r.Width = contextMenu.Width;
                    r.Height = contextMenu.Height;
                }
            }
            catch (Exception e)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(3660), e);
            }

            return r;
        }
    }
}
