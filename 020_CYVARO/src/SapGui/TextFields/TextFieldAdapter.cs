/*
 * Reads and writes a text field in a SAP GUI session and reports its screen rectangle. Perform,
 * GetText and SetText each find the field by context.path in context.session and cast it to
 * GuiTextField, so each call works on the field's current state. GetBounds instead inspects a
 * component passed in. Every failure is rethrown as a plain Exception that keeps the cause as its
 * inner exception.
 */
namespace SapGui.TextFields
{
    using CYVARO.RPA.SAP;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class TextFieldAdapter : ControlAdapterBase
    {
        /// <summary>
        /// Perform here means writing context.text into the field, unlike the radio button
        /// adapter, which selects it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Perform(ApplicationContext context)
        {
            // context.text is passed through without checks. A lookup, cast or write failure is
            // caught and wrapped.
            try
            {
                ((GuiTextField)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text = context.text;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19224), ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // A component of another type gives an all-zero rectangle rather than an error.
                if (component is GuiTextField comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19284), ex);
            }
            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetText(ApplicationContext context)
        {
            try
            {
                // If the control at that id is not a text field, the direct cast throws
                // InvalidCastException.
                return ((GuiTextField)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19332), ex);
            }
        }

        /// <summary>
        /// Unlike Perform, the text comes from the argument and not from the context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetText(ApplicationContext context, string txt)
        {
            // Resolves the field again rather than reusing one found by an earlier call.
            try
            {
                ((GuiTextField)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text = txt;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19402), ex);
            }
        }
    }
}
