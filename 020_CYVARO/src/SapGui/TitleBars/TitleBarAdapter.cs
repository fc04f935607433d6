/*
 * Converts a title bar control's screen position and size into a Rectangle.
 */
namespace SapGui.TitleBars
{
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class TitleBarAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // For null or any other control type, the method returns the default rectangle,
                // with all four values zero.
                if (component is GuiTitlebar comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                // The original exception stays attached as the inner exception.
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19472), ex);
            }
            return result;
        }
    }
}
