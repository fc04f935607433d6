/*
 * Adapts SAP GUI buttons: Perform finds the button by context path in the session and presses it,
 * GetText reads its caption, and GetBounds converts its screen position and size into a Rectangle.
 * Each method wraps any failure, including a session or control of the wrong type, in a new
 * Exception that keeps the cause as InnerException.
 */
using FlaUI.Core.AutomationElements;
using sapfewse;
using System;
using System.Drawing;
using FlaUI.Core.Tools;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.SAP;
using Sap.Controls;

namespace SapButtonHandlers
{
    internal class ButtonHandler : ControlAdapterBase
    {

        public override void Perform(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiButton element = (GuiButton)session.FindById(context.path);
                // Press is skipped when the lookup yields null.
                element?.Press();
            }
            catch (Exception ex)
            {
                throw new Exception("Error on trying to click and element", ex);
            }
        }

        public override Rectangle GetBounds(GuiComponent element)
        {
            var result = new Rectangle();

            try
            {
                var component = element as GuiButton;
                // Worked case: ScreenLeft 100, ScreenTop 200, Width 80 and Height 24 give
                // Rectangle(100, 200, 80, 24), whose Right is 180. A non-button element gives all
                // zeros.
                if (component != null)
                {
                    result.X = component.ScreenLeft;
                    result.Y = component.ScreenTop;
                    result.Width = component.Width;
                    result.Height = component.Height;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting bounding rectangle", ex);
            }

            return result;
        }

        public override string GetText(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiButton element = (GuiButton)session.FindById(context.path);
                // There is no null check here, so a lookup that yields null makes this read throw,
                // and the catch wraps it.
                return element.Text;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while getting text", ex);
            }
        }
    }
}
