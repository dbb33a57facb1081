/*
 * Clickable icon with a State (for example off = 0, on = 1) that callers bind or set. It raises
 * Click when clicked and MouseDoubleClick on a double click. No image is named for it, so it
 * shows as a blank placeholder of its size.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CustomControlLibrary
{
    public class MultiStateImage : ButtonBase
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(Int32),
            typeof(MultiStateImage),
            new FrameworkPropertyMetadata((Int32)0));

        static MultiStateImage()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiStateImage), new FrameworkPropertyMetadata(typeof(MultiStateImage)));
        }

        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
    }
}
