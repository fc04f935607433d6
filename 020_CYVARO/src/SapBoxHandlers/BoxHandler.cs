/*
 * Adapts SAP GUI box controls for automation: Perform looks up the box in the session by the
 * context path and gives it focus, and GetBounds reports its screen rectangle. Any failure is
 * rethrown as a plain Exception with a fixed message and the original as InnerException.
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

namespace SapBoxHandlers
{
    internal class BoxHandler : ControlAdapterBase 
    {

        public override void Perform(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                var element =  (GuiBox)session.FindById(context.path);
                // The null-conditional call skips focusing when the lookup yields null, so Perform
                // then does nothing instead of failing.
                element?.SetFocus();
            }
            catch (Exception ex)
            {
                throw new Exception("Error on trying to focus", ex);
            }
        }


        public override Rectangle GetBounds(GuiComponent element)
        {
            var result = new Rectangle();

            try
            {
                var component = element as GuiBox;
                // A component that is not a GuiBox leaves the rectangle at all zeros.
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
    }
}
