// Stand-in for Fluent.Ribbon's Fluent.dll: RibbonWindow, TextBox, ComboBox, CheckBox and RadioButton as
// the plain WPF window and controls, with the Header that 011 sets and reads on the check and radio
// buttons shown as their content. XAML reaches them through "urn:fluent-ribbon".
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    public class RibbonWindow : System.Windows.Window
    {
    }

    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }

    public class CheckBox : System.Windows.Controls.CheckBox
    {
        public object Header
        {
            get { return Content; }
            set { Content = value; }
        }
    }

    public class RadioButton : System.Windows.Controls.RadioButton
    {
        public object Header
        {
            get { return Content; }
            set { Content = value; }
        }
    }
}
