/*
 * A templated two-thumb slider that selects a sub-range from MinValue to MaxValue inside the
 * bounds Minimum to Maximum. Dragging a thumb or clicking the bar moves a thumb on
 * PART_CanvasThumb. UpdateThumbStation then turns both thumb x positions into values through
 * ConvertStationToValue, and ChangeValueRange writes them to MinValue and MaxValue. Every change
 * to those four properties runs ValueChangedCallBack, which maps the values back to thumb
 * positions and redraws the highlighted range in PART_RangePath. Two text boxes set the range ends
 * directly when they lose focus. OnApplyTemplate must run first, because the handlers use the
 * template parts it stores.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class RangeSelection : Control
    {
        /// <summary>
        /// MinValue and MaxValue default to the full double range, and so do Minimum and Maximum.
        /// All four share one change callback and each has its own coercion, so the selected range
        /// is pulled back inside the bounds.
        /// </summary>
        static RangeSelection()
        {
            TextBoxWidthProperty = DependencyProperty.Register("TextBoxWidth", typeof(double), typeof(RangeSelection), new PropertyMetadata(42.00));
            MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(RangeSelection), new PropertyMetadata(double.MinValue, ValueChangedCallback, CoerceMinValue));
            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(RangeSelection), new PropertyMetadata(double.MaxValue, ValueChangedCallback, CoerceMaxValue));
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSelection), new PropertyMetadata(double.MinValue, ValueChangedCallback,CoerceMinimum));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSelection), new PropertyMetadata(double.MaxValue, ValueChangedCallback,CoerceMaximum));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeSelection), new FrameworkPropertyMetadata(typeof(RangeSelection)));

        }

        /// <summary>
        /// Cached canvas x positions of the lower and upper thumb, kept in the same coordinates as
        /// Canvas.Left. OnRenderSizeChanged reapplies them.
        /// </summary>
        private double _leftX;

        private double _rightX;

        /// <summary>
        /// _leftThumb and _rightThumb hold the role each thumb plays, lower end or upper end, and
        /// can point at either template part. They are set to null while a drag is in progress.
        /// </summary>
        private Thumb _leftThumb;

        private Thumb _rightThumb;

        /// <summary>
        /// The thumb that was dragged last. Once it is set, a bar click always moves this thumb.
        /// </summary>
        private Thumb _currentThumb;

        /// <summary>
        /// _leftThumbPART and _rightThumbPART are fixed references to the named template thumbs,
        /// whatever role each one currently plays.
        /// </summary>
        private Thumb _leftThumbPART;

        private Thumb _rightThumbPART;

        private Canvas _cavasThumb;

        private Path _rangePath;

        private TextBox _textBoxMax;

        private TextBox _textBoxMin;



        public static readonly DependencyProperty TextBoxWidthProperty;

        public static readonly DependencyProperty MinValueProperty;

        public static readonly DependencyProperty MaxValueProperty;

        public static readonly DependencyProperty MinimumProperty;

        public static readonly DependencyProperty MaximumProperty;


        /// <summary>
        /// Every part except PART_GridBar is required, and a missing one throws. Both thumbs share
        /// the same three drag handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _leftThumbPART = Template.FindName("PART_LeftThumb", this) as Thumb;
            if (_leftThumbPART == null)
            {
                throw new Exception("PART_LeftThumb template is missing!");
            }
            // Before any drag, the left template thumb acts as the lower end.
            _leftThumb = _leftThumbPART;
            _leftThumbPART.DragDelta += Thumb_DragDelta;
            _leftThumbPART.DragStarted += Thumb_DragStarted;
            _leftThumbPART.DragCompleted += Thumb_DragCompleted;


            _rightThumbPART = Template.FindName("PART_RightThumb", this) as Thumb;
            if (_rightThumbPART == null)
            {
                throw new Exception("PART_RightThumb template is missing!");
            }
            _rightThumb = _rightThumbPART;
            _rightThumbPART.DragDelta += Thumb_DragDelta;
            _rightThumbPART.DragStarted += Thumb_DragStarted;
            _rightThumbPART.DragCompleted += Thumb_DragCompleted;


            _cavasThumb = Template.FindName("PART_CanvasThumb", this) as Canvas;
            if (_cavasThumb == null)
            {
                throw new Exception("PART_CanvasThumb template is missing!");
            }

            _rangePath = Template.FindName("PART_RangePath", this) as Path;
            if (_rangePath == null)
            {
                throw new Exception("PART_RangePath template is missing!");
            }

            _textBoxMax = Template.FindName("PART_TextBoxMax", this) as TextBox;
            if (_textBoxMax == null)
            {
                throw new Exception("PART_TextBoxMax template is missing!");
            }
            _textBoxMax.LostFocus += TextBoxMax_LostFocus;

            _textBoxMin = Template.FindName("PART_TextBoxMin", this) as TextBox;
            if (_textBoxMin == null)
            {
                throw new Exception("PART_TextBoxMin template is missing!");
            }
            _textBoxMin.LostFocus += TextBoxMin_LostFocus;

            // The bar is optional, so clicking to jump a thumb only works when the template
            // provides it.
            var bar = Template.FindName("PART_GridBar", this) as Grid;
            if (bar != null) bar.MouseLeftButtonUp += Bar_MouseLeftButtonUp;
        }

        /// <summary>
        /// Recomputes thumb positions from the current values for the new canvas width, then places
        /// the thumbs at the refreshed cached positions.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ValueChangedCallBack();
            Canvas.SetLeft(_leftThumb, _leftX);
            Canvas.SetLeft(_rightThumb, _rightX);
        }



        private static void ValueChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var range = (RangeSelection)dependencyObject;
            range.ValueChangedCallBack();
        }

        /// <summary>
        /// A null thumb is skipped. During a drag both roles are null, so value changes made by the
        /// drag do not move the thumbs the user is holding.
        /// </summary>
        private static void ResetThumbStation(Thumb leftThumb, double leftX, Thumb rightThumb, double rightX)
        {
            if (leftThumb != null)
            {
                Canvas.SetLeft(leftThumb, leftX);
            }

            if (rightThumb != null)
            {
                Canvas.SetLeft(rightThumb, rightX);
            }
        }

        /// <summary>
        /// Clamps MinValue to MaxValue first and then to Minimum, so Minimum wins when the two
        /// conflict. For example, with Minimum 10 and MaxValue 5, a request for 20 ends at 10.
        /// </summary>
        private static object CoerceMinValue(DependencyObject d, object value)
        {
            var range = d as RangeSelection;
            var val = (double)value;

            if (val > range.MaxValue)
            {
                val = range.MaxValue;
            }
            if (val < range.Minimum)
            {
                val = range.Minimum;
            }

            return val;
        }

        /// <summary>
        /// Clamps MaxValue to MinValue first and then to Maximum, so Maximum wins on conflict.
        /// </summary>
        private static object CoerceMaxValue(DependencyObject d, object value)
        {
            var range = d as RangeSelection;
            var val = (double)value;

            if (val < range.MinValue)
            {
                val = range.MinValue;
            }
            if (val > range.Maximum)
            {
                val = range.Maximum;
            }

            return val;
        }

        /// <summary>
        /// Minimum is capped at Maximum. If MinValue is below the new Minimum, MinValue is raised
        /// to it as a side effect; for example, MinValue 10 with a new Minimum of 20 sets MinValue
        /// to 20.
        /// </summary>
        private static object CoerceMinimum(DependencyObject d, object value)
        {
            var range = d as RangeSelection;
            var val = (double)value;

            if (val > range.Maximum)
            {
                val = range.Maximum;
            }
            if (range.MinValue < val)
            {
                range.MinValue = val;
            }

            return val;
        }

        /// <summary>
        /// Maximum is kept at or above Minimum. If MaxValue is above the new Maximum, MaxValue is
        /// lowered to it.
        /// </summary>
        private static object CoerceMaximum(DependencyObject d, object value)
        {
            var range = d as RangeSelection;
            var val = (double)value;

            if (val < range.Minimum)
            {
                val = range.Minimum;
            }
            if (range.MaxValue > val)
            {
                range.MaxValue = val;
            }

            return val;
        }

        public double TextBoxWidth
        {
            get { return (double)GetValue(TextBoxWidthProperty); }
            set { SetValue(TextBoxWidthProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }


        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = e.Source as Thumb;

            var left = Canvas.GetLeft(thumb) + e.HorizontalChange;
            // Rejects a step that would put Canvas.Left below -5 or above the canvas width minus
            // 5. On a 200-wide canvas the allowed range is -5 to 195, which matches the 5-pixel
            // offset used in the value mapping.
            if (left < -5 || left > _cavasThumb.ActualWidth - 5) return;
            var changeX = Canvas.GetLeft(thumb) + e.HorizontalChange;
            UpdateThumbStation(thumb, changeX);
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Clearing both roles stops ValueChangedCallBack from repositioning thumbs or
            // overwriting _leftX and _rightX while the drag drives the values.
            _leftThumb = null;
            _rightThumb = null;
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Reassigns the roles by actual position, so after the thumbs cross, the right
            // template thumb becomes the lower end. A tie keeps the template order.
            if (Canvas.GetLeft(_leftThumbPART) <= Canvas.GetLeft(_rightThumbPART))
            {
                _leftThumb = _leftThumbPART;
                _rightThumb = _rightThumbPART;
            }
            else
            {
                _leftThumb = _rightThumbPART;
                _rightThumb = _leftThumbPART;
            }

            // Only the sender is recorded here, and later bar clicks move this thumb.
            _currentThumb = sender as Thumb;
        }

        private void Bar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(_cavasThumb);
            // Once any thumb has been dragged, the click moves that thumb. Before that, it moves
            // whichever thumb is nearer to the click.
            if (_currentThumb != null)
            {
                UpdateThumbStation(_currentThumb, point.X);
            }
            else
            {
                // On equal distances the left-role thumb moves.
                if (Math.Abs(point.X - Canvas.GetLeft(_leftThumb)) > Math.Abs(point.X - Canvas.GetLeft(_rightThumb)))
                {
                    UpdateThumbStation(_rightThumb, point.X);
                }
                else
                {
                    UpdateThumbStation(_leftThumb, point.X);
                }
            }
        }


        private void TextBoxMin_LostFocus(object sender, RoutedEventArgs e)
        {
            double value;
            // A value that parses is assigned and may be coerced. For example, with MaxValue 50,
            // typing 80 stores 50.
            if (double.TryParse(_textBoxMin.Text, out value))
            {
                MinValue = value;
            }
            // When the stored value differs from the typed one, the box is rewritten with the
            // actual value and the caret is moved to its end.
            if (MinValue != value)
            {
                _textBoxMin.Text = MinValue.ToString();
                _textBoxMin.SelectionStart = _textBoxMin.Text.Length;
            }
        }

        /// <summary>
        /// Same flow as the minimum box, but for MaxValue and its own coercion.
        /// </summary>
        private void TextBoxMax_LostFocus(object sender, RoutedEventArgs e)
        {
            double value;
            if (double.TryParse(_textBoxMax.Text, out value))
            {
                MaxValue = value;
            }
            if (MaxValue != value)
            {
                _textBoxMax.Text = MaxValue.ToString();
                _textBoxMax.SelectionStart = _textBoxMax.Text.Length;
            }
        }

        private void ChangeValueRange(double leftX, double rightX)
        {
            // Swapping keeps MinValue tied to the smaller x when the thumbs have crossed.
            if (leftX > rightX)
            {
                ChangeValueRange(rightX, leftX);
            }
            else
            {
                var valueMin = ConvertStationToValue(leftX);
                // Assignments are skipped when the value is unchanged, which avoids needless
                // coercion and redraws.
                if (valueMin != MinValue)
                {
                    MinValue = valueMin;
                }
                var valueMax = ConvertStationToValue(rightX);
                if (valueMax != MaxValue)
                {
                    MaxValue = valueMax;
                }
            }
        }

        private double ConvertStationToValue(double valueX)
        {
            var actualWidth = _cavasThumb.ActualWidth;
            if (actualWidth <= 0) return 0;

            // Maps a thumb position to a whole-number value, with the 5 undoing the thumb offset.
            // For example, Minimum 0, Maximum 100, width 200 and x 95 give 0 + 100 × 100 / 200 =
            // 50. A canvas not yet laid out yields 0.
            return Math.Round(Minimum + (Maximum - Minimum) * (valueX + 5) / actualWidth, 0);
        }

        private void UpdateThumbStation(Thumb thumb, double valueX)
        {
            if (thumb == null) return;
            Canvas.SetLeft(thumb, valueX);
            // The role is chosen by the thumb's name, not by its field. The other thumb's current
            // position is read back so both ends are recomputed together.
            if (thumb.Name == "PART_LeftThumb")
            {
                _rightX = Canvas.GetLeft(_rightThumbPART);
                _leftX = valueX;
                ChangeValueRange(_leftX, _rightX);
            }
            else if (thumb.Name == "PART_RightThumb")
            {
                _leftX = Canvas.GetLeft(_leftThumbPART);
                _rightX = valueX;
                ChangeValueRange(_leftX, _rightX);
            }
        }

        private void ValueChangedCallBack()
        {
            // Nothing is drawn until the template has supplied the canvas.
            if (_cavasThumb == null) return;

            double rangeWidth = 0.0;
            double rangeLeft = 0.0;

            var distanceX = Maximum - Minimum;
            // With empty or inverted bounds, both thumbs are centred on the canvas.
            if (distanceX <= 0)
            {
                rangeWidth = _cavasThumb.ActualWidth / 2;
                ResetThumbStation(_leftThumb, rangeWidth, _rightThumb, rangeWidth);
            }
            else
            {
                // This is the inverse of ConvertStationToValue. With Minimum 0, Maximum 100, width
                // 200, MinValue 50 and MaxValue 75, the width is 50 and the left edge is 200 × 50
                // / 100 − 5 = 95.
                rangeWidth = _cavasThumb.ActualWidth * (MaxValue - MinValue) / distanceX;
                rangeLeft = _cavasThumb.ActualWidth * (MinValue - Minimum) / distanceX - 5;

                // The cached positions are updated only when not dragging, because DragStarted
                // nulls this field.
                if (_leftThumb != null)
                {
                    _leftX = rangeLeft;
                    _rightX = rangeLeft + rangeWidth;
                }

                ResetThumbStation(_leftThumb, rangeLeft, _rightThumb, rangeLeft + rangeWidth);
            }

            // The highlight is a 6-high rectangle shifted back by the thumb offset. It is removed
            // when MinValue equals MaxValue.
            _rangePath.Data = rangeWidth == 0 ? null : new RectangleGeometry(new Rect(rangeLeft + 5, 0, rangeWidth, 6));
        }
    }
}
