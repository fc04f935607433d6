/*
 * Reads and writes the caption of an SAP GUI tab, found as a GuiTab at o.path in the session, and
 * reports a tab's screen rectangle. A non-tab component yields an empty rectangle in GetBounds, or
 * null and a rewrapped exception in the text methods.
 */
using sapfewse;
using System;
using System.Drawing;

namespace Sap.Handlers.Tab
{
    class TabHandler : Sap.Handlers.ControlHandlerBase
    {
        public override Rectangle GetBounds(GuiComponent o)
        {
            var r = new Rectangle();
            try
            {
                // Only a GuiTab fills the rectangle. Anything else returns 0,0,0,0.
                if (o is GuiTab tab)
                {
                    r.X = tab.ScreenLeft;
                    r.Y = tab.ScreenTop;
                    r.Width = tab.Width;
                    r.Height = tab.Height;
                }
            }
            catch (Exception e)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(7392), e);
            }

            return r;
        }

        public override string GetText(CYVARO.RPA.Plugin.SAP.ApplicationContext o)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiTab;
                return c.Text;
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(7438), ex);
            }
        }

        public override void SetText(CYVARO.RPA.Plugin.SAP.ApplicationContext o, string s)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiTab;
                // SetText uses catalog entry 7438, the same as GetText, so the exception message
                // does not show whether the read or the write failed.
                c.Text = s;
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(7438), ex);
            }
        }
    }
}
