/*
 * A ScrollViewer that only switches to its own default style key, so a theme style keyed on this
 * type applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class ScrollViewerEx : ScrollViewer
    {
        static ScrollViewerEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScrollViewerEx), new FrameworkPropertyMetadata(typeof(ScrollViewerEx)));
        }

    }
}
