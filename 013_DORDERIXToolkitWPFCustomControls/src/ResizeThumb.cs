/*
 * A thumb that reads its target control from DataContext. When the thumb is right-aligned, it
 * marks a drag as handled if the step would bring the control to its MinWidth or below.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            DragDelta += ResizeThumb_DragDelta;
        }

        void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var designerItem = this.DataContext as Control;
            if (designerItem != null)
            {
                if (this.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    // The step is capped at the room left above MinWidth. For example, width 100,
                    // MinWidth 80 and a change of -30 give min(30, 20) = 20, so 100 − 20 = 80
                    // reaches the limit and the event is marked handled.
                    double deltaHorizontal = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                    if (designerItem.ActualWidth - deltaHorizontal <= designerItem.MinWidth)
                    {
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
