/*
 * Gives SAP container shells a bounding rectangle through GetBounds and a Close operation that
 * resolves its target by context path in the session. The class also implements IBoundsProvider.
 * Errors are rethrown as Exception with the cause as InnerException.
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

namespace SapContainerShellHandlers
{
    internal class ContainerShellHandler : ControlAdapterBase, IBoundsProvider
    {

        public override Rectangle GetBounds(GuiComponent element)
        {
            var result = new Rectangle();

            try
            {
                var component = element as GuiContainerShell;
                // Elements that are not a GuiContainerShell yield a zero-sized rectangle at the
                // origin.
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

        public override void Close(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                // Close casts the found object to GuiDialogShell, so it completes only when the
                // path resolves to an object of that type. Any other type throws, and the catch
                // wraps it.
                GuiDialogShell element = (GuiDialogShell)session.FindById(context.path);
                element.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while closing container shell", ex);
            }
        }
    }
}
