/*
 * Lets the automation layer focus, measure and read a SAP GUI label. Perform and GetText find the
 * label from context.session and context.path on each call, while GetBounds works from a component
 * the caller already holds. SetText is not overridden here.
 */
using CYVARO.RPA.SAP;
using sapfewse;

namespace Sap.Controls.Label
{
    class LabelAdapter : Sap.Controls.ControlAdapterBase
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Perform(CYVARO.RPA.SAP.ApplicationContext context)
        {
            // Because the call below is null-conditional, a null lookup result skips SetFocus
            // without error. In GetText the same null would throw when Text is read.
            try
            {
                ((sapfewse.GuiLabel) ((sapfewse.GuiSession) context.session).FindById(context.path))?.SetFocus();
            }
            catch (System.Exception e)
            {
                // Shares its message code with OkCodeFieldAdapter.Perform.
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16498), e);
            }
        }

        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // Stays all zeros unless comp is a GuiLabel.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiLabel lb)
                {
                    result.X = lb.ScreenLeft;
                    result.Y = lb.ScreenTop;
                    result.Width = lb.Width;
                    result.Height = lb.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16560), e);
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
                // Reads the label's Text as it is at this moment; the adapter stores nothing.
                return ((GuiLabel) ((GuiSession) context.session).FindById(context.path)).Text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16610), e);
            }
        }
    }
}
