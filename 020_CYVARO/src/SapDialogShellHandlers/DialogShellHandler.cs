/*
 * Adapts SAP dialog shells: GetText and SetText read and write the dialog's Text, Close closes it,
 * and GetBounds maps its screen position and size to a Rectangle. GetText, SetText and Close each
 * look the dialog up afresh by context path in the session, so they act on whatever object that
 * path points to at call time. The class also implements IBoundsProvider. Errors are rethrown as
 * Exception with the original as InnerException.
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

namespace SapDialogShellHandlers
{
    internal class DialogShellHandler : ControlAdapterBase, IBoundsProvider
    {

        public override Rectangle GetBounds(GuiComponent element)
        {
            var result = new Rectangle();

            try
            {
                var component = element as GuiDialogShell;
                // A non-dialog element gives all zeros. A dialog at ScreenLeft 300 and ScreenTop
                // 150, 400 wide and 250 high, gives Rectangle(300, 150, 400, 250).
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
                GuiDialogShell element = (GuiDialogShell)session.FindById(context.path);
                return element.Text;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while getting text", ex);
            }
        }

        public override void SetText(ApplicationContext context, string txt)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiDialogShell element = (GuiDialogShell)session.FindById(context.path);
                // The caller's string is written to the dialog's Text as given, with no trimming
                // or null handling in this method.
                element.Text=txt;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while getting text", ex);
            }
        }

        public override void Close(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiDialogShell element = (GuiDialogShell)session.FindById(context.path);
                // The dialog is resolved again here rather than reused from an earlier lookup.
                // Calling Close after GetText therefore needs the path to still resolve.
                element.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while setting text", ex);
            }
        }
    }
}
