/*
 * Handles SAP GUI containers for the handler framework. GetBounds copies the screen position and
 * size of a GuiContainerShell. Close finds the component at o.path in the session and closes it as
 * a dialog shell. Failures are rewrapped with a catalog message.
 */
using sapfewse;
using System;
using System.Drawing;

namespace Sap.Handlers.Container
{
    class ContainerHandler : Sap.Handlers.ControlHandlerBase, Sap.Handlers.IControlAccessor
    {
        public override Rectangle GetBounds(GuiComponent o)
        {
            var r = new Rectangle();
            try
            {
                // Any component that is not a GuiContainerShell gets an empty rectangle.
                if (o is GuiContainerShell shell)
                {
                    r.X = shell.ScreenLeft;
                    r.Y = shell.ScreenTop;
                    r.Width = shell.Width;
                    r.Height = shell.Height;
                }
            }
            catch (Exception e)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(3508), e);
            }

            return r;
        }

        public override void Close(CYVARO.RPA.Plugin.SAP.ApplicationContext o)
        {
            try
            {
                // The path is resolved as a GuiDialogShell, not as a container shell. A component
                // of another type gives null, so c.Close() throws and the exception is rewrapped
                // with entry 3576.
                var c = ((GuiSession)o.session).FindById(o.path) as GuiDialogShell;
                c.Close();
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(3576), ex);
            }

        }
    }
}
