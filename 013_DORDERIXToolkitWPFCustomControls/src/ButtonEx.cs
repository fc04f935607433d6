/*
 * Extends Button with dependency properties for a style variant, a corner radius and four icon
 * images, one each for the normal, hover, pressed and disabled states. The class has no behaviour
 * of its own. The static constructor points the default style key at ButtonEx, so these values
 * only reach the screen through the template that the default style for this type supplies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class ButtonEx : Button
    {
        #region 字段
        /// <summary>
        /// Defaults to ButtonType.Normal. No code in this class reads the value, so the other enum
        /// members only change anything through the style.
        /// </summary>
        public static readonly DependencyProperty ButtonTypeProperty =
           DependencyProperty.Register("ButtonType", typeof(ButtonType), typeof(ButtonEx), new PropertyMetadata(ButtonType.Normal));

        /// <summary>
        /// The default is a uniform radius of 2 on all four corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
           DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ButtonEx), new PropertyMetadata(new CornerRadius(2)));

        /// <summary>
        /// All four icon properties default to null.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ButtonEx), new PropertyMetadata(null));

        public static readonly DependencyProperty HoverIconProperty =
            DependencyProperty.Register("HoverIcon", typeof(ImageSource), typeof(ButtonEx), new PropertyMetadata(null));

        public static readonly DependencyProperty PressedIconProperty =
            DependencyProperty.Register("PressedIcon", typeof(ImageSource), typeof(ButtonEx), new PropertyMetadata(null));

        public static readonly DependencyProperty DisabledIconProperty =
            DependencyProperty.Register("DisabledIcon", typeof(ImageSource), typeof(ButtonEx), new PropertyMetadata(null));
        #endregion

        #region 构造函数
        static ButtonEx()
        {
            // Without this override the control keeps Button's default style, and the properties
            // above have no template to act on.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonEx), new FrameworkPropertyMetadata(typeof(ButtonEx)));
        }
        #endregion

        #region 属性
        /// <summary>
        /// The CLR wrappers only forward to GetValue and SetValue. XAML and bindings set the
        /// dependency property directly, so logic added to a setter would not run for them.
        /// </summary>
        public ButtonType ButtonType
        {
            get { return (ButtonType)this.GetValue(ButtonTypeProperty); }
            set { this.SetValue(ButtonTypeProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)this.GetValue(CornerRadiusProperty); }
            set { this.SetValue(CornerRadiusProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public ImageSource HoverIcon
        {
            get { return (ImageSource)this.GetValue(HoverIconProperty); }
            set { this.SetValue(HoverIconProperty, value); }
        }

        public ImageSource PressedIcon
        {
            get { return (ImageSource)this.GetValue(PressedIconProperty); }
            set { this.SetValue(PressedIconProperty, value); }
        }

        public ImageSource DisabledIcon
        {
            get { return (ImageSource)this.GetValue(DisabledIconProperty); }
            set { this.SetValue(DisabledIconProperty, value); }
        }
        #endregion
    }
}
