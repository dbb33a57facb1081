/*
 * Stand-in for Telerik UI for WPF input controls (RadNumericUpDown, RadMaskedTextInput,
 * RadMaskedNumericInput, MaskedInputExtensions). Each is a WPF TextBox that keeps its value,
 * keeps it in its limits and raises ValueChanged when it changes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    using Telerik.Windows;

    public class RadRangeBaseValueChangedEventArgs : RoutedEventArgs
    {
        public RadRangeBaseValueChangedEventArgs(RoutedEvent routedEvent, object source, double? oldValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
        }

        /// <summary>
        /// Telerik's RadRangeBaseValueChangedEventArgs carries NewValue as well as OldValue; this
        /// stub carries only OldValue, so a handler has to read the new value from the box.
        /// </summary>
        public double? OldValue { get; private set; }
    }

    /// <summary>
    /// A numeric box: the value is null when the box is empty, otherwise kept in
    /// [Minimum, Maximum] (whole when IsInteger), shown with two decimals or, with
    /// HideTrailingZeros, only those needed. Typed text is taken on Enter or when focus leaves;
    /// Up/Down and PageUp/PageDown step it by SmallChange and LargeChange.
    /// </summary>
    public class RadNumericUpDown : TextBox
    {
        /// <summary>
        /// Unlike Telerik's RadNumericUpDown, which has spin buttons for stepping the value, this
        /// stub is a plain text box, so the value can only be stepped from the keyboard.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(0.0, OnLimitChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(100.0, OnLimitChanged));
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(1.0));
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(10.0));
        public static readonly DependencyProperty IsIntegerProperty = DependencyProperty.Register("IsInteger", typeof(bool), typeof(RadNumericUpDown),
            new PropertyMetadata(false, OnLimitChanged));
        public static readonly DependencyProperty HideTrailingZerosProperty = DependencyProperty.Register("HideTrailingZeros", typeof(bool), typeof(RadNumericUpDown),
            new PropertyMetadata(false, (d, e) => ((RadNumericUpDown)d).ShowValue()));
        public static readonly DependencyProperty CustomUnitProperty = DependencyProperty.Register("CustomUnit", typeof(string), typeof(RadNumericUpDown),
            new PropertyMetadata("", (d, e) => ((RadNumericUpDown)d).ShowValue()));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRangeBaseValueChangedEventArgs>), typeof(RadNumericUpDown));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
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

        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        public bool IsInteger
        {
            get { return (bool)GetValue(IsIntegerProperty); }
            set { SetValue(IsIntegerProperty, value); }
        }

        public bool HideTrailingZeros
        {
            get { return (bool)GetValue(HideTrailingZerosProperty); }
            set { SetValue(HideTrailingZerosProperty, value); }
        }

        public string CustomUnit
        {
            get { return (string)GetValue(CustomUnitProperty); }
            set { SetValue(CustomUnitProperty, value); }
        }

        public string NumberDecimalSeparator
        {
            get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; }
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            RadNumericUpDown box = (RadNumericUpDown)d;
            double? value = (double?)baseValue;
            if (!value.HasValue)
                return null;
            double v = box.IsInteger ? Math.Round(value.Value) : value.Value;
            return Math.Max(box.Minimum, Math.Min(box.Maximum, v));
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadNumericUpDown box = (RadNumericUpDown)d;
            box.ShowValue();
            box.RaiseEvent(new RadRangeBaseValueChangedEventArgs(ValueChangedEvent, box, (double?)e.OldValue));
        }

        private void ShowValue()
        {
            double? value = Value;
            Text = !value.HasValue ? "" : value.Value.ToString(IsInteger ? "0" : HideTrailingZeros ? "0.##" : "0.00", CultureInfo.CurrentCulture)
                + (string.IsNullOrEmpty(CustomUnit) ? "" : " " + CustomUnit);
        }

        /// <summary>
        /// Takes the typed number; an empty box gives null, text that is no number restores the shown value.
        /// </summary>
        private void TakeText()
        {
            string text = Text.Trim();
            if (!string.IsNullOrEmpty(CustomUnit) && text.EndsWith(CustomUnit))
                text = text.Substring(0, text.Length - CustomUnit.Length).Trim();
            double parsed;
            if (text.Length == 0)
                SetCurrentValue(ValueProperty, null);
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed))
                SetCurrentValue(ValueProperty, parsed);
            ShowValue();
        }

        private void Step(double delta)
        {
            SetCurrentValue(ValueProperty, (Value ?? 0) + delta);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up: Step(SmallChange); e.Handled = true; break;
                case Key.Down: Step(-SmallChange); e.Handled = true; break;
                case Key.PageUp: Step(LargeChange); e.Handled = true; break;
                case Key.PageDown: Step(-LargeChange); e.Handled = true; break;
                case Key.Return: TakeText(); break;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TakeText();
            base.OnLostKeyboardFocus(e);
        }
    }

    /// <summary>
    /// A text box whose Value is its text. In a Mask such as "d6" or "TSTd3", dN allows N digits
    /// and nothing else; an empty mask allows any text.
    /// </summary>
    public class RadMaskedTextInput : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(RadMaskedTextInput),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(RadMaskedTextInput),
            new PropertyMetadata("", OnMaskChanged));
        /// <summary>
        /// This stub stores EmptyContent but never displays it, unlike Telerik's masked input,
        /// which shows it while the input is empty.
        /// </summary>
        public static readonly DependencyProperty EmptyContentProperty = DependencyProperty.Register("EmptyContent", typeof(object), typeof(RadMaskedTextInput));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMaskedTextInput));

        private int digits = -1;

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public object EmptyContent
        {
            get { return GetValue(EmptyContentProperty); }
            set { SetValue(EmptyContentProperty, value); }
        }

        public event RadRoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadMaskedTextInput box = (RadMaskedTextInput)d;
            if (box.Text != (string)e.NewValue)
                box.Text = (string)e.NewValue ?? "";
            box.RaiseEvent(new RadRoutedEventArgs(ValueChangedEvent, box));
        }

        private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadMaskedTextInput box = (RadMaskedTextInput)d;
            string mask = (string)e.NewValue ?? "";
            int at = mask.LastIndexOf('d');
            int count;
            box.digits = at >= 0 && int.TryParse(mask.Substring(at + 1), out count) ? count : -1;
            box.MaxLength = box.digits > 0 ? box.digits : 0;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (digits > 0)
            {
                foreach (char c in e.Text)
                    if (!char.IsDigit(c))
                        e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            SetCurrentValue(ValueProperty, Text);
        }
    }

    /// <summary>
    /// A text box holding a number: Value is null while the text is no number.
    /// </summary>
    public class RadMaskedNumericInput : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(RadMaskedNumericInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadMaskedNumericInput box = (RadMaskedNumericInput)d;
            double parsed;
            double? shown = double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed) ? parsed : (double?)null;
            if (shown != (double?)e.NewValue)
                box.Text = e.NewValue == null ? "" : ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double parsed;
            SetCurrentValue(ValueProperty, double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed) ? parsed : (double?)null);
        }
    }
}

namespace Telerik.Windows.Controls.MaskedInput
{
    public static class MaskedInputExtensions
    {
        /// <summary>
        /// Limits how many characters the input takes.
        /// </summary>
        public static void SetMaxTextLength(TextBox element, int value)
        {
            element.MaxLength = value;
        }
    }
}
