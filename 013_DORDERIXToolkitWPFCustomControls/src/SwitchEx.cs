/*
 * A CheckBox that only switches to its own default style key, so a theme can draw it as a switch.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class SwitchEx : CheckBox
    {
        static SwitchEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SwitchEx), new FrameworkPropertyMetadata(typeof(SwitchEx)));
        }

    }
}
