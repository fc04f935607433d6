/*
 * Exposes a scroll container's screen rectangle and its Text property. GetBounds works on a
 * component already in hand, while GetText and SetText resolve the control by context.path in
 * context.session on each call. Every failure is rethrown as a plain Exception with a string-table
 * message and the cause as its inner exception.
 */
namespace SapGui.ScrollContainers
{
    using CYVARO.RPA.SAP;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class ScrollContainerAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // A component of any other type, or null, yields a rectangle of zeros.
                if (component is GuiScrollContainer comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18518), ex);
            }
            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetText(ApplicationContext context)
        {
            try
            {
                return ((GuiScrollContainer)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18588), ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetText(ApplicationContext context, string txt)
        {
            // The text comes from the txt argument. If the id names a different control type, the
            // cast throws and control passes to the catch.
            try
            {
                ((GuiScrollContainer)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text = txt;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18670), ex);
            }
        }
    }
}
