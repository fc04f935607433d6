/*
 * Subclasses ComboBox only to override its default style key, so the theme style keyed on
 * ComboBoxEx, not the stock ComboBox style, supplies its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class ComboBoxEx:ComboBox
    {
        #region 构造函数
        static ComboBoxEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxEx), new FrameworkPropertyMetadata(typeof(ComboBoxEx)));
        }
        #endregion
    }
}
