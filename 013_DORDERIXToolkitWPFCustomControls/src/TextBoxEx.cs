/*
 * A TextBox that adds watermark text and watermark opacity as dependency properties for its
 * default style to use. Both are registered as attached properties, so they can also be set on
 * other elements, though the instance wrappers read them from this box.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class TextBoxEx : TextBox
    {
        static TextBoxEx()
        {
            // The watermark defaults to an empty string and its opacity to 0.5. No change
            // callbacks are registered, so both only affect whatever in the style binds to them.
            WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxEx), new FrameworkPropertyMetadata(""));
            WatermarkOpacityProperty = DependencyProperty.RegisterAttached("WatermarkOpacity", typeof(double), typeof(TextBoxEx), new FrameworkPropertyMetadata(0.5));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxEx), new FrameworkPropertyMetadata(typeof(TextBoxEx)));
        }
        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
        public double WatermarkOpacity
        {
            get { return (double)GetValue(WatermarkOpacityProperty); }
            set { SetValue(WatermarkOpacityProperty, value); }
        }
        public static readonly DependencyProperty WatermarkProperty;
        public static readonly DependencyProperty WatermarkOpacityProperty;

    }
}
