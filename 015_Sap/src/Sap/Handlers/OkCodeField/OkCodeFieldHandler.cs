/*
 * Reads and writes the SAP GUI command field found at o.path in the session. It covers the field's
 * text and its opened state: Invoke sets that state from o.opened and GetOpened reads it back.
 * GetBounds returns the field's screen rectangle. Each lookup uses "as", so a component of another
 * type gives null and the next member access throws. That failure, like any other, is rethrown
 * with a catalog message.
 */
using sapfewse;
using System;
using System.Drawing;

namespace Sap.Handlers.OkCodeField
{
    class OkCodeFieldHandler : Sap.Handlers.ControlHandlerBase
    {
        public override void Invoke(CYVARO.RPA.Plugin.SAP.ApplicationContext o)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiOkCodeField;
                // Invoke does not press or submit anything. It only copies the context's opened
                // flag onto the field.
                c.Opened = o.opened;
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(4890), ex);
            }
        }

        public override Rectangle GetBounds(GuiComponent o)
        {
            var r = new Rectangle();

            try
            {
                // Components that are not a GuiOkCodeField get an empty rectangle.
                if (o is GuiOkCodeField okcode)
                {
                    r.X = okcode.ScreenLeft;
                    r.Y = okcode.ScreenTop;
                    r.Width = okcode.Width;
                    r.Height = okcode.Height;
                }
            }
            catch (Exception e)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(6158), e);
            }

            return r;
        }

        public override string GetText(CYVARO.RPA.Plugin.SAP.ApplicationContext o)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiOkCodeField;
                return c.Text;
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(6210), ex);
            }
        }

        public bool GetOpened(CYVARO.RPA.Plugin.SAP.ApplicationContext o)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiOkCodeField;
                return c.Opened;
            }
            catch (Exception ex)
            {

                // This reuses catalog entry 6210 from GetText, so a failure here carries the same
                // message as a failed text read.
                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(6210), ex);
            }
        }

        public override void SetText(CYVARO.RPA.Plugin.SAP.ApplicationContext o, string s)
        {
            try
            {
                var c = ((GuiSession)o.session).FindById(o.path) as GuiOkCodeField;
                // This only assigns the field's text. Nothing in this method submits it.
                c.Text = s;
            }
            catch (Exception ex)
            {

                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(6274), ex);
            }
        }
    }
}
