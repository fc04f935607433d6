/*
 * Adapts SAP GUI text fields. Perform and SetText both write a string into the field's Text:
 * Perform takes it from context.text, and SetText takes it from its parameter. GetText reads the
 * text back, and GetBounds maps the field's screen position and size to a Rectangle. Every method
 * except GetBounds resolves the field by context path and casts it to GuiCTextField. Failures are
 * rethrown as Exception with the original as InnerException.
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

namespace SapTextFieldHandlers
{
    internal class TextFieldHandler : ControlAdapterBase
    {

        public override void Perform(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiCTextField element = (GuiCTextField)session.FindById(context.path);
                // Perform writes context.text, so the caller must fill that field before calling.
                // SetText does the same with an explicit string.
                element.Text = context.text;
            }
            catch (Exception ex)
            {
                throw new Exception("Error setting text on gui", ex);
            }
        }

        public override Rectangle GetBounds(GuiComponent element)
        {
            var result = new Rectangle();

            try
            {
                var component = element as GuiCTextField;
                // Elements other than GuiCTextField get an all-zero rectangle.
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
                GuiCTextField element = (GuiCTextField)session.FindById(context.path);
                // There is no null check, so a lookup that yields null makes this read throw, and
                // the catch wraps it.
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
                GuiCTextField element = (GuiCTextField)session.FindById(context.path);
                element.Text=txt;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while setting text", ex);
            }
        }
    }
}
