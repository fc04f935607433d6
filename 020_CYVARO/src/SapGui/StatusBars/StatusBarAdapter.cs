/*
 * Reads a status bar's screen rectangle and its text. GetBounds takes the component directly,
 * whereas GetText looks the status bar up by context.path in context.session on each call. This
 * class overrides no text setter.
 */
namespace SapGui.StatusBars
{
    using CYVARO.RPA.SAP;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class StatusBarAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // Other component types, or null, return an all-zero rectangle.
                if (component is GuiStatusbar comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18872), ex);
            }
            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetText(ApplicationContext context)
        {
            try
            {
                // Each call re-resolves the id, so the text reflects the status bar at that
                // moment. A wrong control type fails the cast and is wrapped below.
                return ((GuiStatusbar)((GuiSession)context.session)
                    .FindById(context.path, System.Type.Missing)).Text;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18930), ex);
            }
        }
    }
}
