/*
 * Drives one radio button in a SAP GUI session. Every operation except GetBounds looks the button
 * up afresh by context.path in context.session, casts it, and reads or writes its Selected or Text
 * property. Nothing is cached between calls, so each call sees the control's current state. Any
 * failure is rethrown as a plain Exception that carries a string-table message and keeps the
 * original as its inner exception.
 */
namespace SapGui.RadioButtons
{
    using CYVARO.RPA.SAP;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class RadioButtonAdapter : ControlAdapterBase
    {
        /// <summary>
        /// Always selects; unselecting goes through SetSelected with false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Perform(ApplicationContext context)
        {
            // If FindById returns a control that is not a radio button, the direct cast throws
            // InvalidCastException, which the catch wraps.
            try
            {
                ((GuiRadioButton)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Selected = true;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18168), ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // Unlike the lookups in the other methods, a wrong component type gives an
                // all-zero rectangle instead of an error.
                if (component is GuiRadioButton comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18230), ex);
            }
            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetText(ApplicationContext context)
        {
            try
            {
                return ((GuiRadioButton)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18280), ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSelected(ApplicationContext context)
        {
            try
            {
                return ((GuiRadioButton)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Selected;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18354), ex);
            }
        }

        /// <summary>
        /// On every path that returns, the result is true. A failed lookup, cast or write throws
        /// instead, so callers never see false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetSelected(ApplicationContext context, bool selected)
        {
            try
            {
                ((GuiRadioButton)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Selected = selected;
                return true;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18436), ex);
            }
        }
    }
}
