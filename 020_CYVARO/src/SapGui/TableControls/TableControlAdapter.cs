/*
 * Returns the screen rectangle of a table control, copying its ScreenLeft, ScreenTop, Width and
 * Height into a new Rectangle.
 */
namespace SapGui.TableControls
{
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class TableControlAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // If the component is not a table control, the zeroed rectangle from above is
                // returned as is.
                if (component is GuiTableControl comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                // The original exception travels as the inner exception.
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19104), ex);
            }
            return result;
        }
    }
}
