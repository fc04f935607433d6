/*
 * Wraps a SAP GUI GOS shell: it reports the shell's screen rectangle and reads or writes its Text.
 * Text access resolves the element on each call from context.session and context.path, so nothing
 * is cached between calls. Any error from the lookup, cast or property access is rethrown as a
 * System.Exception with a method-specific message from Resources2.StringTable, with the original
 * as its inner exception.
 */
namespace Sap.Controls.GosShell
{
    class GosShellAdapter : Sap.Controls.ControlAdapterBase
    {
        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // Left as all zeros when comp is not a GuiGOSShell, including when it is null; no
            // exception is raised in that case.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiGOSShell shell)
                {
                    result.X = shell.ScreenLeft;
                    result.Y = shell.ScreenTop;
                    result.Width = shell.Width;
                    result.Height = shell.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16306), e);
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
                // The explicit cast throws for any element that is not a GOS shell, and that
                // failure surfaces through the catch.
                return ((sapfewse.GuiGOSShell) ((sapfewse.GuiSession) context.session).FindById(context.path)).Text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16362), e);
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
                ((sapfewse.GuiGOSShell) ((sapfewse.GuiSession) context.session).FindById(context.path)).Text = txt;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16430), e);
            }
        }
    }
}
