/*
 * Stand-in for SciChart WPF: the chart surface, its axes, DoubleRange and ThemeManager. It holds
 * what it is given; the surface paints its background (so that it takes the mouse) and each of its
 * series as a plain line through its points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]

namespace SciChart.Data.Model
{
    public class DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
    }
}

namespace SciChart.Charting
{
    /// <summary>
    /// Named themes: AddTheme registers one, SetTheme merges its resources into an element.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly Dictionary<string, ResourceDictionary> themes = new Dictionary<string, ResourceDictionary>();

        public static void AddTheme(string name, ResourceDictionary theme)
        {
            themes[name] = theme;
        }

        public static void SetTheme(DependencyObject element, string name)
        {
            FrameworkElement fe = element as FrameworkElement;
            ResourceDictionary theme;
            if (fe != null && themes.TryGetValue(name, out theme) && !fe.Resources.MergedDictionaries.Contains(theme))
                fe.Resources.MergedDictionaries.Add(theme);
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    using SciChart.Data.Model;

    /// <summary>
    /// An axis: it keeps its visible range and its limit, and converts between data values and
    /// pixels over its length on the surface (left to right for X, bottom to top for Y).
    /// </summary>
    public class NumericAxis : Control
    {
        public DoubleRange VisibleRange { get; set; }
        public DoubleRange VisibleRangeLimit { get; set; }
        internal bool IsXAxis { get; set; }

        /// <summary>
        /// The axis's data position for a value: the value itself (its log10 on a logarithmic axis).
        /// </summary>
        protected virtual double ToLinear(double value)
        {
            return value;
        }

        protected virtual double FromLinear(double value)
        {
            return value;
        }

        public CoordinateCalculator GetCurrentCoordinateCalculator()
        {
            FrameworkElement surface = Parent as FrameworkElement ?? this;
            DoubleRange range = VisibleRange ?? new DoubleRange(0, 10);
            return new CoordinateCalculator(this, IsXAxis ? surface.ActualWidth : surface.ActualHeight, range);
        }

        public class CoordinateCalculator
        {
            private readonly NumericAxis axis;
            private readonly double length, min, max;

            internal CoordinateCalculator(NumericAxis axis, double length, DoubleRange range)
            {
                this.axis = axis;
                this.length = length;
                min = axis.ToLinear(range.Min);
                max = axis.ToLinear(range.Max);
            }

            public double GetCoordinate(double dataValue)
            {
                double part = (axis.ToLinear(dataValue) - min) / (max - min);
                return axis.IsXAxis ? part * length : (1 - part) * length;
            }

            public double GetDataValue(double pixel)
            {
                double part = axis.IsXAxis ? pixel / length : 1 - pixel / length;
                return axis.FromLinear(min + part * (max - min));
            }
        }
    }

    public class LogarithmicNumericAxis : NumericAxis
    {
        protected override double ToLinear(double value)
        {
            return Math.Log10(value);
        }

        protected override double FromLinear(double value)
        {
            return Math.Pow(10, value);
        }
    }
}

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// The chart: it holds its axes and series, hands its axes to its series and makes both its
    /// logical children so that they take its DataContext. It paints its Background (transparent
    /// when none is set, so that the mouse finds it) and each visible series as a line through its
    /// points, through its own axes; it draws again when its series, their points or colours change.
    /// </summary>
    public class SciChartSurface : Control
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register("XAxis", typeof(NumericAxis), typeof(SciChartSurface),
            new PropertyMetadata(null, OnAxisChanged));
        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register("YAxis", typeof(NumericAxis), typeof(SciChartSurface),
            new PropertyMetadata(null, OnAxisChanged));

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register("RenderableSeries", typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface),
            new PropertyMetadata(null, OnRenderableSeriesChanged));

        private ObservableCollection<IRenderableSeries> renderableSeries = new ObservableCollection<IRenderableSeries>();

        public SciChartSurface()
        {
            renderableSeries.CollectionChanged += OnSeriesChanged;
        }

        public NumericAxis XAxis
        {
            get { return (NumericAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public NumericAxis YAxis
        {
            get { return (NumericAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        /// <summary>
        /// The series drawn; a bound collection takes the place of the surface's own.
        /// </summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return renderableSeries; }
            set { SetValue(RenderableSeriesProperty, value); }
        }

        private static void OnRenderableSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SciChartSurface surface = (SciChartSurface)d;
            surface.renderableSeries.CollectionChanged -= surface.OnSeriesChanged;
            surface.OnSeriesChanged(surface, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<IRenderableSeries>(surface.renderableSeries), 0));
            surface.renderableSeries = (ObservableCollection<IRenderableSeries>)e.NewValue ?? new ObservableCollection<IRenderableSeries>();
            surface.renderableSeries.CollectionChanged += surface.OnSeriesChanged;
            surface.OnSeriesChanged(surface, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IRenderableSeries>(surface.renderableSeries), 0));
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                List<object> children = new List<object>(renderableSeries);
                if (XAxis != null) children.Add(XAxis);
                if (YAxis != null) children.Add(YAxis);
                return children.GetEnumerator();
            }
        }

        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SciChartSurface surface = (SciChartSurface)d;
            surface.RemoveLogicalChild(e.OldValue);
            surface.AddLogicalChild(e.NewValue);
            if (e.NewValue != null)
                ((NumericAxis)e.NewValue).IsXAxis = e.Property == XAxisProperty;
            foreach (IRenderableSeries series in surface.renderableSeries)
                surface.GiveAxes(series);
            surface.InvalidateVisual();
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (object series in e.OldItems)
                    RemoveLogicalChild(series);
            if (e.NewItems != null)
                foreach (IRenderableSeries series in e.NewItems)
                {
                    // A series still held by another surface stays that surface's child.
                    if (((FrameworkElement)series).Parent == null)
                        AddLogicalChild(series);
                    GiveAxes(series);
                }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            if (XAxis == null || YAxis == null)
                return;
            var xCalc = XAxis.GetCurrentCoordinateCalculator();
            var yCalc = YAxis.GetCurrentCoordinateCalculator();
            foreach (IRenderableSeries series in renderableSeries)
            {
                IDataSeries data = series.DataSeries;
                if (data == null || !series.IsVisible || series.StrokeThickness <= 0 || data.XValues.Count < 2)
                    continue;
                StreamGeometry line = new StreamGeometry();
                using (StreamGeometryContext ctx = line.Open())
                    for (int i = 0; i < data.XValues.Count; i++)
                    {
                        Point p = new Point(xCalc.GetCoordinate(Convert.ToDouble(data.XValues[i])), yCalc.GetCoordinate(Convert.ToDouble(data.YValues[i])));
                        if (i == 0)
                            ctx.BeginFigure(p, false, false);
                        else
                            ctx.LineTo(p, true, false);
                    }
                dc.PushOpacity(series.Opacity);
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(series.Stroke), series.StrokeThickness), line);
                dc.Pop();
            }
        }

        private void GiveAxes(IRenderableSeries series)
        {
            series.XAxis = XAxis;
            series.YAxis = YAxis;
        }
    }
}
