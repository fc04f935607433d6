/*
 * Reports where a simple container control sits on screen and how large it is, as a Rectangle
 * built from its ScreenLeft, ScreenTop, Width and Height.
 */
namespace SapGui.SimpleContainers
{
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class SimpleContainerAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // A mismatched or null component is not an error here: the method returns a
                // zero-sized rectangle at the origin.
                if (component is GuiSimpleContainer comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18802), ex);
            }
            return result;
        }
    }
}
