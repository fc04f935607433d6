/*
 * Adapts generic SAP shells. GetBounds reads position and size from any GuiShell. GetText, SetText
 * and Close look the target up by context path and cast it to GuiDialogShell before reading or
 * writing Text or closing it. The class also implements IBoundsProvider. Each method wraps
 * failures in a new Exception with the cause as InnerException.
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

namespace SapShellHandlers
{
    internal class ShellHandler : ControlAdapterBase, IBoundsProvider
    {

        public override Rectangle GetBounds(GuiComponent element)
        {
            var result = new Rectangle();

            try
            {
                var component = element as GuiShell;
                // Because the as-cast targets GuiShell, any element of that type gives real
                // bounds, and all other elements give an all-zero rectangle.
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
                // This cast means GetText, SetText and Close need the path to resolve to a
                // GuiDialogShell. Any other type raises an exception, which the catch wraps.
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
                element.Text=txt;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while setting text", ex);
            }
        }

        public override void Close(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiDialogShell element = (GuiDialogShell)session.FindById(context.path);
                // The handler holds no state between calls, so every Close repeats the session
                // lookup before closing.
                element.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while setting text", ex);
            }
        }
    }
}
