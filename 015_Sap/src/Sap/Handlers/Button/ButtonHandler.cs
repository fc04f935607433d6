/*
 * Drives an SAP GUI button through the sapfewse scripting API. Invoke and GetText look the button
 * up by o.path in the context's session, then press it or read its caption. GetBounds reads the
 * screen rectangle of a component it is given. Every exception is rethrown as a new Exception with
 * a catalog message and the original as the inner exception.
 */
#region

using System;
using System.Drawing;
using sapfewse;
using CYVARO.RPA.Plugin.SAP;

#endregion

namespace Sap.Handlers.Button
{
    internal class ButtonHandler : Sap.Handlers.ControlHandlerBase
    {
        #region Methods

        public override void Invoke(ApplicationContext o)
        {
            try
            {
                // This is a direct cast, so a component that is not a GuiButton throws
                // InvalidCastException, which the catch below rewraps.
                var guiButton = (GuiButton) ((GuiSession) o.session).FindById(o.path);
                // The null-conditional call skips Press when the lookup yields null.
                guiButton?.Press();
            }
            catch (Exception ex)
            {
                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(2912), ex);
            }
        }

        public override Rectangle GetBounds(GuiComponent o)
        {
            var rectangle = new Rectangle();
            try
            {
                // For a component that is not a GuiButton, the rectangle stays at 0,0,0,0 and is
                // returned without an error.
                if (o is GuiButton guiButton)
                {
                    rectangle.X = guiButton.ScreenLeft;
                    rectangle.Y = guiButton.ScreenTop;
                    rectangle.Width = guiButton.Width;
                    rectangle.Height = guiButton.Height;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(2866), ex);
            }

            return rectangle;
        }

        public override string GetText(ApplicationContext o)
        {
            try
            {
                // This lookup uses "as", so a component of another type gives null. The .Text
                // access then throws NullReferenceException, which is rewrapped with catalog entry
                // 2976.
                return (((GuiSession) o.session).FindById(o.path) as GuiButton).Text;
            }
            catch (Exception ex)
            {
                throw new Exception(wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(2976), ex);
            }
        }

        #endregion
    }
}
