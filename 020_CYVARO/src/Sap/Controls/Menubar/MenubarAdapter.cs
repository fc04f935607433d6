/*
 * Reports the screen rectangle of a SAP GUI menu bar and overrides nothing else from the base
 * adapter. The rectangle is built from ScreenLeft, ScreenTop, Width and Height, and stays all
 * zeros if the component is not a GuiMenubar. Errors while reading those properties are rethrown
 * with the original as the inner exception.
 */
using System;

namespace Sap.Controls.Menubar
{
    class MenubarAdapter : Sap.Controls.ControlAdapterBase
    {
        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiMenubar bar)
                {
                    result.X = bar.ScreenLeft;
                    result.Y = bar.ScreenTop;
                    result.Width = bar.Width;
                    result.Height = bar.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17424), e);
            }
            return result;
        }
    }
}
