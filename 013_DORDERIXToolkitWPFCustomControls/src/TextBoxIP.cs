/*
 * An IPv4-style editor made of four template text boxes, one per dotted part, kept in sync with a
 * single dotted Value string. Setting Value splits it into First to Fourth, and any change to a
 * part rebuilds Value, so the two callbacks feed each other. The boxes accept only digits, cap
 * each part at 255 and move focus right on a dot, Enter, a digit typed into a full box or an
 * over-limit number. OnApplyTemplate must find all four parts before typing works, because the
 * handlers and ChangeFocus use the stored boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DORDERIX.Toolkit.WPF.CustomControls.Utils;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class TextBoxIP : Control
    {
        static TextBoxIP()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(TextBoxIP), new UIPropertyMetadata("", ValueChanged));
            FirstProperty = DependencyProperty.Register("First", typeof(string), typeof(TextBoxIP), new UIPropertyMetadata("", new PropertyChangedCallback(PartValueChanged)));
            SecondProperty = DependencyProperty.Register("Second", typeof(string), typeof(TextBoxIP), new UIPropertyMetadata("", new PropertyChangedCallback(PartValueChanged)));
            ThirdProperty = DependencyProperty.Register("Third", typeof(string), typeof(TextBoxIP), new UIPropertyMetadata("", new PropertyChangedCallback(PartValueChanged)));
            FourthProperty = DependencyProperty.Register("Fourth", typeof(string), typeof(TextBoxIP), new UIPropertyMetadata("", new PropertyChangedCallback(PartValueChanged)));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxIP), new FrameworkPropertyMetadata(typeof(TextBoxIP)));

        }

        /// <summary>
        /// Splits on dots and assigns at most four parts in order. Extra parts are ignored, and
        /// missing ones keep their old value, so "10.0.0" leaves Fourth unchanged. Each assignment
        /// can re-enter PartValueChanged. The cycle ends once a rebuilt string equals the stored
        /// Value, because an unchanged dependency property raises no further callback.
        /// </summary>
        private static void ValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ctr = obj as TextBoxIP;
            var tmp = (e.NewValue == null ? "" : e.NewValue.ToString());
            var args = tmp.Split('.');
            if (args.Length > 0) ctr.First = args[0];
            if (args.Length > 1) ctr.Second = args[1];
            if (args.Length > 2) ctr.Third = args[2];
            if (args.Length > 3) ctr.Fourth = args[3];
        }

        /// <summary>
        /// Rebuilds Value from all four parts in dotted form, even when some are empty. Empty parts
        /// give strings like "1...".
        /// </summary>
        private static void PartValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                var ctr = d as TextBoxIP;
                ctr.Value = String.Format("{0}.{1}.{2}.{3}", ctr.First, ctr.Second, ctr.Third, ctr.Fourth);
            }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The four parts hold the dotted segments as strings. They are protected, so only this
        /// class, subclasses and template bindings see them.
        /// </summary>
        protected string First
        {
            get { return (string)GetValue(FirstProperty); }
            set { SetValue(FirstProperty, value); }
        }
        protected string Second
        {
            get { return (string)GetValue(SecondProperty); }
            set { SetValue(SecondProperty, value); }
        }
        protected string Third
        {
            get { return (string)GetValue(ThirdProperty); }
            set { SetValue(ThirdProperty, value); }
        }
        protected string Fourth
        {
            get { return (string)GetValue(FourthProperty); }
            set { SetValue(FourthProperty, value); }
        }


        TextBox _tbFirst;
        TextBox _tbSecond;
        TextBox _tbThird;
        TextBox _tbFourth;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty FirstProperty;
        public static readonly DependencyProperty SecondProperty;
        public static readonly DependencyProperty ThirdProperty;
        public static readonly DependencyProperty FourthProperty;


        /// <summary>
        /// Upper limit for each part, applied while the user types.
        /// </summary>
        int _max = 255;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _tbFirst = FindTextBox("PART_First");
            _tbSecond = FindTextBox("PART_Second");
            _tbThird = FindTextBox("PART_Third");
            _tbFourth = FindTextBox("PART_Fourth");
        }

        /// <summary>
        /// A missing part throws. Every found box gets the same two handlers, and those handlers
        /// tell the boxes apart by Name.
        /// </summary>
        private TextBox FindTextBox(string name)
        {
            var tb = this.Template.FindName(name, this) as TextBox;
            if (tb == null)
            {
                throw new Exception(string.Format("{0} template is missing!", name));
            }

            tb.PreviewTextInput += new TextCompositionEventHandler(tb_PreviewTextInput);
            tb.TextChanged += new TextChangedEventHandler(tb_TextChanged);
            return tb;
        }

        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;
            int count = 0;
            // Text that does not parse counts as 0, so only a number above 255 is clamped.
            int.TryParse(tb.Text, out count);
            if (count > _max)
            {
                tb.Text = _max.ToString();

                // After clamping to 255, focus moves to the next box. The caret is placed at the
                // end only when this box still has focus, which happens in the fourth box, where
                // ChangeFocus moves nothing.
                ChangeFocus(tb.Name);
                if (tb.IsFocused)
                {
                    tb.SelectionStart = tb.Text.Length; //将光标定位到文本框的最后位置
                }
            }

            // Value is rebuilt from the part properties, not from the box texts.
            Value = String.Format("{0}.{1}.{2}.{3}", First, Second, Third, Fourth);
        }

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;
            // A dot or a line break moves to the next box and is swallowed, so it never appears in
            // the text.
            if (e.Text == "."
                || e.Text == "\r" || e.Text == "\n"
                || e.Text == "\r\n" || e.Text == "\n\r")
            {
                ChangeFocus(tb.Name);
                e.Handled = true;
                return;
            }
            if (DigitalVerificationUtils.IsNumber(e.Text))
            {

                // A digit typed into a box that already holds three characters with nothing
                // selected moves focus to the next box, and the digit itself is dropped.
                if (tb.Text.Length >= 3 && tb.SelectionLength == 0)
                {
                    ChangeFocus(tb.Name);
                    e.Handled = true;
                }
            }
            else//非数字内容不允许输入
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Focus moves only rightward, and the caret goes to the end of the next box. The fourth
        /// box and unknown names do nothing.
        /// </summary>
        private void ChangeFocus(string name)
        {
            switch (name)
            {
                case "PART_First":

                    _tbSecond.Focus();
                    _tbSecond.SelectionStart = _tbSecond.Text.Length;
                    break;
                case "PART_Second":
                    _tbThird.Focus();
                    _tbThird.SelectionStart = _tbThird.Text.Length;
                    break;
                case "PART_Third":
                    _tbFourth.Focus();
                    _tbFourth.SelectionStart = _tbFourth.Text.Length;
                    break;
            }
        }

        /// <summary>
        /// Inserts text at the caret, clamps the result to 255, then puts the caret one past its
        /// old position, or at the end when that would run past it. For example, "12" with the
        /// caret at 1 plus "5" gives "152" with the caret at 2, and "30" with the caret at 2 plus
        /// "0" becomes "255" with the caret at 3.
        /// </summary>
        private void HandleTbText(TextBox tb, string text)
        {
            var start = tb.SelectionStart;
            var tmp = tb.Text.Insert(tb.SelectionStart, text);
            int count = 0;
            int.TryParse(tmp, out count);
            if (count > _max)
            {
                tb.Text = _max.ToString();
            }
            else
            {
                tb.Text = tmp;
            }

            if (start + 1 < tb.Text.Length)
            {
                tb.SelectionStart = (start + 1);
            }
            else
            {
                tb.SelectionStart = tb.Text.Length;
            }
        }

    }
}
