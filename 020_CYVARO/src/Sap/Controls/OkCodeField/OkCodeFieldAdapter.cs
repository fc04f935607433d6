/*
 * Controls a SAP GUI OK-code field: it sets and reads whether the field is opened, reads and
 * writes its Text, and reports its screen rectangle. Perform and IsOpened form a pair around the
 * Opened property, while GetText and SetText work on Text. Each of these finds the field again
 * from context.session and context.path, so IsOpened returns the field's state at that moment
 * rather than a cached copy. Failures are rethrown as a System.Exception with a per-method message
 * code and the original as the inner exception.
 */
using CYVARO.RPA.SAP;
using sapfewse;

namespace Sap.Controls.OkCodeField
{
    class OkCodeFieldAdapter : Sap.Controls.ControlAdapterBase
    {
        /// <summary>
        /// Perform uses context.opened, not a text value, so it only changes whether the field is
        /// opened.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Perform(CYVARO.RPA.SAP.ApplicationContext context)
        {
            try
            {
                var textField =
                    ((GuiOkCodeField) ((GuiSession) context.session).FindById(context.path));
                // Writes context.opened exactly as given, so the caller has to set that flag on
                // the context before calling.
                textField.Opened = context.opened;
            }
            catch (System.Exception e)
            {
                // This reuses the message code of LabelAdapter.Perform, so the message alone does
                // not say which adapter failed.
                throw new System.Exception(Resources2.StringTable.twngEIxItv(16498), e);
            }
        }

        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // All zeros unless comp is a GuiOkCodeField.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiOkCodeField field)
                {
                    result.X = field.ScreenLeft;
                    result.Y = field.ScreenTop;
                    result.Width = field.Width;
                    result.Height = field.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17766), e);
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
                var textField =
                    (GuiOkCodeField) ((GuiSession) context.session).FindById(context.path);
                return textField.Text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17818), e);
            }
        }

        /// <summary>
        /// Reads Opened fresh from the field. On failure it uses the same message code as GetText,
        /// so the message alone does not tell the two apart.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsOpened(ApplicationContext context)
        {
            try
            {
                var MyField =
                    (GuiOkCodeField) ((GuiSession) context.session).FindById(context.path);
                return MyField.Opened;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17818), e);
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
                var textField =
                    ((GuiOkCodeField) ((GuiSession) context.session).FindById(context.path));
                // Writes txt to Text only and leaves the Opened state untouched.
                textField.Text = txt;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17882), e);
            }
        }
    }
}
