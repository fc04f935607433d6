/*
 * Drives a SAP GUI main window: it reports its screen rectangle, reads and sets its title text,
 * closes it, and shows or hides its status bar, button bar and title bar. Besides the base adapter
 * it also implements IBoundsProvider. Every context-based method resolves the window again from
 * context.session and context.path, so the three bar toggles are independent and can be called in
 * any order. Each failure is wrapped in a System.Exception with its own message code, keeping the
 * original as the inner exception.
 */
using CYVARO.RPA.SAP;
using sapfewse;
using System;

namespace Sap.Controls.MainWindow
{
    class MainWindowAdapter : Sap.Controls.ControlAdapterBase, Sap.Controls.IBoundsProvider
    {
        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // All zeros is returned when comp is not a GuiMainWindow.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiMainWindow wd)
                {
                    result.X = wd.ScreenLeft;
                    result.Y = wd.ScreenTop;
                    result.Width = wd.Width;
                    result.Height = wd.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16672), e);
            }
            return result;
        }

        /// <summary>
        /// 获取目标值
        /// </summary>
        public override string GetText(CYVARO.RPA.SAP.ApplicationContext context)
        {
            try
            {
                // The cast requires the element at the path to be a main window; any other window
                // type throws here and is wrapped.
                return ((GuiMainWindow) ((GuiSession) context.session).FindById(context.path)).Text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16732), e);
            }
        }

        /// <summary>
        ///     关闭
        /// </summary>
        public override void Close(ApplicationContext context)
        {
            try
            {
                ((GuiMainWindow) ((GuiSession) context.session)
                    .FindById(context.path)).Close();
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16804), e);
            }
        }

        /// <summary>
        /// Writes visible straight to StatusbarVisible. Passing false and then true flips the same
        /// property back, since the adapter keeps nothing else.
        /// </summary>
        public void SetStatusbarVisible(ApplicationContext context, bool visible)
        {
            try
            {
                var mainW = (GuiMainWindow) ((GuiSession) context.session)
                    .FindById(context.path);
                mainW.StatusbarVisible = visible;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16880), e);
            }
        }

        /// <summary>
        /// Same pattern as SetStatusbarVisible, but for ButtonbarVisible, with its own message code
        /// on failure.
        /// </summary>
        public void SetButtonbarVisible(ApplicationContext context, bool visible)
        {
            try
            {
                var mainW = (GuiMainWindow) ((GuiSession) context.session)
                    .FindById(context.path);
                mainW.ButtonbarVisible = visible;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16978), e);
            }
        }

        /// <summary>
        /// Same pattern again for TitlebarVisible; none of the three toggles touches the others'
        /// properties.
        /// </summary>
        public void SetTitlebarVisible(ApplicationContext context, bool visible)
        {
            try
            {
                var mainW = (GuiMainWindow) ((GuiSession) context.session)
                    .FindById(context.path);
                mainW.TitlebarVisible = visible;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17082), e);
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
                ((GuiMainWindow) ((GuiSession) context.session)
                    .FindById(context.path)).Text = txt;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17184), e);
            }
        }
    }
}
