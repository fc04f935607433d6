/*
 * Routed event arguments that carry the value before and after a change in two public fields. The
 * constructor without values leaves both fields null.
 */
using System.Windows;

namespace DORDERIX.Toolkit.WPF.CustomControls.CustomEventArgs
{
    public class ValueChangedEventArgs:RoutedEventArgs
    {
        public object OriginalValue;
        public object NewValue;

        public ValueChangedEventArgs(RoutedEvent id, object source):base(id, source)
	    {
	    }

        public ValueChangedEventArgs(RoutedEvent id, object source, object oldValue, object newValue)
            : base(id, source)
        {
            this.OriginalValue = oldValue;
            this.NewValue = newValue;
        }
    }
}
