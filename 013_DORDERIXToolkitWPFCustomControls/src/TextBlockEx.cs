/*
 * A TextBlock with one extra styling property, TextBlockType. It is held as a dependency property
 * so style triggers can read it, and it defaults to Normal.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class TextBlockEx : TextBlock
    {
        static TextBlockEx()
        {
            // Defaults to Normal, and no change callback is registered, so it takes effect only
            // through styles or templates that read it.
            TextBlockTypeProperty = DependencyProperty.Register("TextBlockType", typeof(TextBlockType), typeof(TextBlockEx), new PropertyMetadata(TextBlockType.Normal));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBlockEx), new FrameworkPropertyMetadata(typeof(TextBlockEx)));


        }

        public TextBlockType TextBlockType
        {
            get { return (TextBlockType)GetValue(TextBlockTypeProperty); }
            set { SetValue(TextBlockTypeProperty, value); }
        }

        public static readonly DependencyProperty TextBlockTypeProperty;
    }
}
