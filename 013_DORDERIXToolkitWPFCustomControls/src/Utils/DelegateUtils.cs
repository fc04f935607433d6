/*
 * Declares, nested in an empty class, the handler type for events raised with
 * ValueChangedEventArgs.
 */
using DORDERIX.Toolkit.WPF.CustomControls.CustomEventArgs;

namespace DORDERIX.Toolkit.WPF.CustomControls.Utils
{
    public class DelegateUtils
    {
        public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs args);
    }
}
