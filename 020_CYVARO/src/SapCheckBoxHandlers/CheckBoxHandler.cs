/*
 * Adapts SAP GUI check boxes. Each method except GetBounds resolves the box through the session by
 * context path, then reads or writes its Selected state or caption. GetBounds works on an element
 * the caller already holds. Perform only ever checks the box, SetSelected sets either state, and
 * IsSelected reads it back. Failures are rethrown as Exception with the cause kept inside.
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

namespace SapCheckBoxHandlers
{
    internal class CheckBoxHandler : ControlAdapterBase
    {


        public override void Perform(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiCheckBox element =  (GuiCheckBox)session.FindById(context.path);
                // Perform always assigns true, so it never clears a box and leaves an already
                // checked one checked. Use SetSelected to uncheck.
                element.Selected=true;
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
                var component = element as GuiCheckBox;
                // The as-cast yields null for other control types, which leaves an all-zero
                // rectangle rather than raising an error.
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
                GuiCheckBox element = (GuiCheckBox)session.FindById(context.path);
                return element.Text;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while getting text", ex);
            }
        }


        public bool IsSelected(ApplicationContext context)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiCheckBox element = (GuiCheckBox)session.FindById(context.path);
                // There is no null check, so a lookup that yields null makes this read throw, and
                // the catch wraps it.
                return element.Selected;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while getting cb toggle", ex);
            }
        }


        public bool SetSelected(ApplicationContext context,bool toggle)
        {
            try
            {
                var session = (sapfewse.GuiSession)context.session;
                GuiCheckBox element = (GuiCheckBox)session.FindById(context.path);
                element.Selected = toggle;
                // The result is always true when no exception occurs. Any failure surfaces as a
                // thrown Exception, never as false.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while setting cb toggle", ex);
            }
        }



    }
}
