/*
 * Adapts a SAP GUI frame window for the automation layer: it reports the window's screen
 * rectangle, reads and writes its text, and closes it. The text and close methods look the element
 * up again on every call by casting context.session to GuiSession and resolving context.path with
 * FindById. The class keeps no state, so calls may come in any order. Every failure is rethrown as
 * a plain System.Exception carrying a per-method message, with the original as its inner
 * exception.
 */
using CYVARO.RPA.SAP;
using sapfewse;

namespace Sap.Controls.FrameWindow
{
    class FrameWindowAdapter : Sap.Controls.ControlAdapterBase
    {
        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // Starts as 0,0,0,0, and this empty rectangle is what callers get when comp is null or
            // is not a GuiFrameWindow, since the type test below simply fails and nothing throws.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiFrameWindow window)
                {
                    // Position comes from ScreenLeft and ScreenTop, and size from Width and
                    // Height; for example 100, 50, 800, 600 gives Right 900 and Bottom 650.
                    result.X = window.ScreenLeft;
                    result.Y = window.ScreenTop;
                    result.Width = window.Width;
                    result.Height = window.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16018), e);
            }
            return result;
        }

        /// <summary>
        ///     获取目标值
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetText(ApplicationContext context)
        {
            try
            {
                // This is a direct cast, so an element of another type at the path fails with an
                // exception that the catch wraps.
                return ((GuiFrameWindow) ((GuiSession) context.session).FindById(context.path)).Text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16080), e);
            }
        }

        /// <summary>
        ///     关闭
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Close(ApplicationContext context)
        {
            try
            {
                ((GuiFrameWindow) ((GuiSession) context.session)
                    .FindById(context.path)).Close();
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16154), e);
            }
        }

        /// <summary>
        ///     设置目标值
        /// </summary>
        /// <param name="context">组件实体</param>
        /// <param name="txt">输入值</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void SetText(ApplicationContext context, string txt)
        {
            try
            {
                ((GuiFrameWindow) ((GuiSession) context.session).FindById(context.path)).Text = txt;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16232), e);
            }
        }
    }
}
