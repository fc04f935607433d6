/*
 * Supplies only a bounding rectangle for SAP context menus by copying ScreenLeft, ScreenTop, Width
 * and Height into a Rectangle. No other ControlAdapterBase member is overridden here.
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

namespace SapContextMenuHandlers
{
    internal class ContextMenuHandler : ControlAdapterBase
    {

        public override Rectangle GetBounds(GuiComponent element)
        {
            var result = new Rectangle();

            try
            {
                var component = element as GuiContextMenu;
                // An element that is not a GuiContextMenu returns an all-zero rectangle. Errors
                // while reading the properties are rethrown wrapped.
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
