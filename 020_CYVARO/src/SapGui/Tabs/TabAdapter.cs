/*
 * Gives access to a single tab's screen rectangle and its Text. GetBounds uses a component already
 * in hand, while GetText and SetText find the tab by context.path in context.session at every call
 * and cast it to GuiTab. Failures surface as a plain Exception wrapping the original one.
 */
namespace SapGui.Tabs
{
    using CYVARO.RPA.SAP;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class TabAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // Null or a non-tab component leaves the result at zero size and position.
                if (component is GuiTab comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19000), ex);
            }
            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetText(ApplicationContext context)
        {
            try
            {
                // Nothing is cached: the id is resolved again on this call.
                return ((GuiTab)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19046), ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetText(ApplicationContext context, string txt)
        {
            // Passes txt through unchanged. A lookup, cast or write failure goes to the catch
            // below.
            try
            {
                ((GuiTab)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text = txt;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19046), ex);
            }
        }
    }
}
