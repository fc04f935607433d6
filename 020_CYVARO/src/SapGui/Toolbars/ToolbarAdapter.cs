/*
 * Gives the on-screen rectangle of a toolbar control, taken from its ScreenLeft, ScreenTop, Width
 * and Height properties.
 */
namespace SapGui.Toolbars
{
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class ToolbarAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // Anything that is not a toolbar, including null, yields an empty rectangle.
                // Exceptions while reading the properties are rewrapped below.
                if (component is GuiToolbar comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19528), ex);
            }
            return result;
        }
    }
}
