/*
 * Holds two adapters: one with nothing but an empty constructor, and one that reports the
 * on-screen rectangle of a tab strip control. For any other component type, the tab strip adapter
 * returns an empty rectangle.
 */
namespace SapGui.Placeholders
{
    using System.Runtime.CompilerServices;

    internal class EmptyControlAdapter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EmptyControlAdapter()
        {
        }
    }
}

namespace SapGui.TabStrips
{
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using Sap.Controls;
    using sapfewse;

    internal class TabStripAdapter : ControlAdapterBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Rectangle GetBounds(GuiComponent component)
        {
            Rectangle result = new Rectangle();
            try
            {
                // A null or non-tab-strip component skips the copy and leaves every coordinate at
                // zero.
                if (component is GuiTabStrip comp)
                {
                    result.X = comp.ScreenLeft;
                    result.Y = comp.ScreenTop;
                    result.Width = comp.Width;
                    result.Height = comp.Height;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(19168), ex);
            }
            return result;
        }
    }
}
