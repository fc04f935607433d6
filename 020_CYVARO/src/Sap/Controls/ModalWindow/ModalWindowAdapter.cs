/*
 * Handles a SAP GUI modal window: its screen rectangle, reading and writing its title text, and
 * closing it. It also implements IBoundsProvider. The text and close methods look the window up by
 * context.path within context.session every time, so the adapter keeps no state and a call made
 * after Close resolves the path afresh. Errors are wrapped in a System.Exception whose message
 * depends on the method, keeping the original as the inner exception.
 */
using CYVARO.RPA.SAP;
using sapfewse;

namespace Sap.Controls.ModalWindow
{
    class ModalWindowAdapter : Sap.Controls.ControlAdapterBase, Sap.Controls.IBoundsProvider
    {
        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // Stays 0,0,0,0 when comp is null or not a GuiModalWindow.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiModalWindow window)
                {
                    // These are screen coordinates; for example ScreenLeft 200 and ScreenTop 150
                    // with Width 400 and Height 300 give Right 600 and Bottom 450.
                    result.X = window.ScreenLeft;
                    result.Y = window.ScreenTop;
                    result.Width = window.Width;
                    result.Height = window.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17478), e);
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
                // Only a modal window passes this cast; a main window at the same path would throw
                // here and be wrapped.
                return ((GuiModalWindow) ((GuiSession) context.session).FindById(context.path))
                    .Text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17540), e);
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
                ((GuiModalWindow) ((GuiSession) context.session).FindById(context.path))
                    .Text = txt;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17614), e);
            }
        }

        /// <summary>
        ///     关闭
        /// </summary>
        public override void Close(ApplicationContext context)
        {
            try
            {
                ((GuiModalWindow) ((GuiSession) context.session)
                    .FindById(context.path)).Close();
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17688), e);
            }
        }
    }
}
