/*
 * Writes, reads and measures a SAP GUI password field. There are two write paths: Perform takes
 * its value from context.text and SetText from its txt argument, and both resolve the element by
 * context.path inside context.session on each call. GetBounds only reports a rectangle for a
 * GuiPasswordField and returns all zeros otherwise. Failures are rethrown as a System.Exception
 * with a message code and the original as the inner exception.
 */
using sapfewse;

namespace Sap.Controls.PasswordField
{
    /// <summary>
    /// Adapter for password fields; Perform writes context.text, while SetText writes its argument.
    /// </summary>
    class PasswordFieldAdapter : Sap.Controls.ControlAdapterBase
    {
        /// <summary>
        /// The element is cast to GuiTextField here, while the other methods cast to
        /// GuiPasswordField; the element at the path must support this cast or Perform throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Perform(CYVARO.RPA.SAP.ApplicationContext context)
        {
            try
            {
                var passwordField =
                    ((GuiTextField)
                        ((GuiSession) context.session).FindById(context.path));
                // Copies context.text as it is; the adapter neither checks nor changes the value.
                passwordField.Text = context.text;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17946), e);
            }
        }

        /// <summary>
        ///     根据获取的组件创建
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Drawing.Rectangle GetBounds(sapfewse.GuiComponent comp)
        {
            // Returns a zero rectangle for a null component or one that is not a GuiPasswordField.
            var result = new System.Drawing.Rectangle();
            try
            {
                if (comp is sapfewse.GuiPasswordField field)
                {
                    // Position and size come straight from the field's screen properties; for
                    // example ScreenLeft 300, ScreenTop 220, Width 150 and Height 20 give Right
                    // 450 and Bottom 240.
                    result.X = field.ScreenLeft;
                    result.Y = field.ScreenTop;
                    result.Width = field.Width;
                    result.Height = field.Height;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18024), e);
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
                var passwordField =
                    ((GuiPasswordField) ((GuiSession) context.session).FindById(context.path));
                return passwordField.Text;
            }
            catch (System.Exception e)
            {
                // GetText shares its failure message code with Perform, so a wrapped error from
                // either method reads the same.
                throw new System.Exception(Resources2.StringTable.twngEIxItv(17946), e);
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
                var passwordField =
                    ((GuiPasswordField)
                        ((GuiSession) context.session).FindById(context.path));
                // Unlike Perform, the value comes from txt, and context.text is ignored here.
                passwordField.Text = txt;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(Resources2.StringTable.twngEIxItv(18090), e);
            }
        }
    }
}
