/*
 * Measures a SAP GUI menu and reads or writes its Text. GetBounds takes a component the caller
 * already holds and returns an empty rectangle for anything that is not a menu. GetText and
 * SetText find the menu by context.path inside context.session on every call. Failures from the
 * lookup, cast or property access come back as a System.Exception with a per-method message and
 * the original as the inner exception.
 */
using System;

namespace Sap.Controls.Menu
{
    class MenuAdapter : Sap.Controls.ControlAdapterBase
    {
        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // The default all-zero rectangle doubles as the result for a component of the wrong
            // type.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiMenu menu)
                {
                    result.X = menu.ScreenLeft;
                    result.Y = menu.ScreenTop;
                    result.Width = menu.Width;
                    result.Height = menu.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17256), e);
            }
            return result;
        }

        /// <summary>
        ///     获取目标值
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetText(CYVARO.RPA.SAP.ApplicationContext context)
        {
            try
            {
                // The element is cast straight to GuiMenu, so a path that names another kind of
                // element fails here and is wrapped by the catch.
                return ((sapfewse.GuiMenu) ((sapfewse.GuiSession) context.session).FindById(context.path)).Text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17304), e);
            }
        }

        /// <summary>
        ///     设置目标值
        /// </summary>
        /// <param name="context">组件实体</param>
        /// <param name="txt">输入值</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void SetText(CYVARO.RPA.SAP.ApplicationContext context, string txt)
        {
            try
            {
                ((sapfewse.GuiMenu) ((sapfewse.GuiSession) context.session).FindById(context.path)).Text = txt;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17364), e);
            }
        }
    }
}
