/*
 * Adapts SAP GUI combo boxes: Perform resolves the box by context path and assigns context.text to
 * its Value, GetText reads its Text, and GetBounds maps its screen position and size to a
 * Rectangle. Errors from the lookup, the casts or the control are rethrown as Exception carrying
 * the original as InnerException.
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

namespace SapComboBoxHandlers
{
    internal class ComboBoxHandler : ControlAdapterBase
    {

        public override void Perform(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiComboBox component = (GuiComboBox)session.FindById(context.path);
                // The string in context.text is passed to Value unchanged, so the caller must fill
                // it before calling Perform.
                component.Value=context.text;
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
                var component = element as GuiComboBox;
                // Elements that are not combo boxes give an all-zero rectangle.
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
                GuiComboBox element = (GuiComboBox)session.FindById(context.path);
                // Reads Text, not the Value that Perform writes, from the freshly resolved box.
                return element.Text;
            }
            catch (Exception ex)
            {
                throw new Exception("Error on trying to click and element", ex);
            }
        }
    }
}
