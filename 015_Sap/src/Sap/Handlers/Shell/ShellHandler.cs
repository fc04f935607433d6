/*
 * Handles SAP GUI shells and dialog windows. GetBounds accepts any GuiShell. GetText, SetText and
 * Close resolve o.path in the session as a GuiDialogShell, then read or write its text or close
 * it. Each of these failures has its own catalog message, and the original exception is kept as
 * the inner exception.
 */
using System;
using System.Drawing;
using sapfewse;

namespace Sap.Handlers.Shell
{
    class ShellHandler : Sap.Handlers.ControlHandlerBase, Sap.Handlers.IControlAccessor
    {
        public override Rectangle GetBounds(GuiComponent o)
        {
            var r = new Rectangle();
            try
            {
                // Matching on the GuiShell base type lets any shell subtype report its bounds.
                // Non-shell components yield an empty rectangle.
                if (o is GuiShell shell)
                {
                    r.X = shell.ScreenLeft;
                    r.Y = shell.ScreenTop;
                    r.Width = shell.Width;
                    r.Height = shell.Height;
                }
            }
            catch (Exception e)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(4278), e);
            }

            return r;
        }

        public override string GetText(CYVARO.RPA.Plugin.SAP.ApplicationContext o)
        {
            try
            {
                // A component that is not a GuiDialogShell gives null here. The .Text read then
                // throws and is rewrapped with entry 4126.
                var c = ((GuiSession)o.session).FindById(o.path) as GuiDialogShell;
                return c.Text;
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(4126), ex);
            }
        }

        public override void SetText(CYVARO.RPA.Plugin.SAP.ApplicationContext o, string s)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiDialogShell;
                // This writes the dialog's text through the same "as" lookup, so a wrong component
                // type fails with catalog message 4336.
                c.Text = s;
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(4336), ex);
            }
        }

        /// <summary>
        /// Same steps as ContainerHandler.Close, with a different catalog message on failure.
        /// </summary>
        public override void Close(CYVARO.RPA.Plugin.SAP.ApplicationContext o)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiDialogShell;
                c.Close();
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(4200), ex);
            }
            
        }
    }
}
