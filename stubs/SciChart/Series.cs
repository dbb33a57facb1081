/*
 * Stand-in for SciChart WPF: data series, renderable series, hit testing and palette providers.
 * A data series keeps and returns its points; a renderable series holds its data series, axes,
 * colours and point marker; the surface that holds a series draws it (a plain line) and draws it
 * again when its points or colour change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IPointMetadata { }

    public enum RangeMode
    {
        None,
    }

    public interface IDataSeries
    {
        IList XValues { get; }
        IList YValues { get; }
        IList<IPointMetadata> Metadata { get; }
        void InvalidateParentSurface(RangeMode rangeMode, bool invalidate);
        event EventHandler DataSeriesChanged;
    }

    /// <summary>
    /// Points as parallel lists of X values, Y values and metadata (null where none was given).
    /// </summary>
    public class XyDataSeries<TX, TY> : IDataSeries where TY : IComparable
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();
        private readonly List<IPointMetadata> metadata = new List<IPointMetadata>();

        public bool AcceptsUnsortedData { get; set; }

        /// <summary>
        /// Raised when points are appended or cleared and when a redraw is asked.
        /// </summary>
        public event EventHandler DataSeriesChanged;

        public IList<TX> XValues { get { return xValues; } }
        public IList<TY> YValues { get { return yValues; } }
        public IList<IPointMetadata> Metadata { get { return metadata; } }
        IList IDataSeries.XValues { get { return xValues; } }
        IList IDataSeries.YValues { get { return yValues; } }

        public int Count { get { return xValues.Count; } }

        public TY YMax { get { return Extreme(1); } }
        public TY YMin { get { return Extreme(-1); } }

        private TY Extreme(int sign)
        {
            TY best = default(TY);
            for (int i = 0; i < yValues.Count; i++)
                if (i == 0 || yValues[i].CompareTo(best) * sign > 0)
                    best = yValues[i];
            return best;
        }

        public void Append(TX x, TY y)
        {
            Append(x, y, null);
        }

        public void Append(TX x, TY y, IPointMetadata pointMetadata)
        {
            xValues.Add(x);
            yValues.Add(y);
            metadata.Add(pointMetadata);
            InvalidateParentSurface(RangeMode.None, true);
        }

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
            metadata.Clear();
            InvalidateParentSurface(RangeMode.None, true);
        }

        /// <summary>
        /// Asks the chart to redraw the series: the renderable series that show it pass it on to their surface.
        /// </summary>
        public void InvalidateParentSurface(RangeMode rangeMode, bool invalidate)
        {
            if (DataSeriesChanged != null)
                DataSeriesChanged(this, EventArgs.Empty);
        }
    }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    public struct PointPaletteInfo
    {
        public Color? Fill { get; set; }
        public Color? Stroke { get; set; }
    }

    public interface IStrokePaletteProvider
    {
        Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata);
    }

    public interface IFillPaletteProvider
    {
        Brush OverrideFillBrush(IRenderableSeries series, int index, IPointMetadata metadata);
    }

    public interface IPointMarkerPaletteProvider
    {
        PointPaletteInfo? OverridePointMarker(IRenderableSeries series, int index, IPointMetadata metadata);
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        NumericAxis XAxis { get; set; }
        NumericAxis YAxis { get; set; }
        Color Stroke { get; set; }
        int StrokeThickness { get; set; }
        bool IsVisible { get; set; }
        bool IsSelected { get; set; }
        double Opacity { get; set; }
        HitTestProvider HitTestProvider { get; }
        IPointMarker GetPointMarker();
    }

    public struct HitTestInfo
    {
        public bool IsHit;
        public int DataSeriesIndex;
        public Point HitTestPoint;
    }

    /// <summary>
    /// Finds the point of a series nearest to a pixel position, through the series' axes.
    /// </summary>
    public class HitTestProvider
    {
        private readonly IRenderableSeries series;

        public HitTestProvider(IRenderableSeries series)
        {
            this.series = series;
        }

        /// <summary>
        /// Hits the nearest point within radius pixels; the flag is kept for callers and not used.
        /// </summary>
        public HitTestInfo HitTest(Point pixel, double radius, bool interpolate)
        {
            HitTestInfo result = new HitTestInfo();
            IDataSeries data = series.DataSeries;
            if (data == null || series.XAxis == null || series.YAxis == null)
                return result;
            var xCalc = series.XAxis.GetCurrentCoordinateCalculator();
            var yCalc = series.YAxis.GetCurrentCoordinateCalculator();
            double best = radius;
            for (int i = 0; i < data.XValues.Count; i++)
            {
                Point p = new Point(xCalc.GetCoordinate(Convert.ToDouble(data.XValues[i])), yCalc.GetCoordinate(Convert.ToDouble(data.YValues[i])));
                double distance = (p - pixel).Length;
                if (distance <= best)
                {
                    best = distance;
                    result = new HitTestInfo { IsHit = true, DataSeriesIndex = i, HitTestPoint = p };
                }
            }
            return result;
        }
    }

    /// <summary>
    /// A series on a chart: it holds its data series, axes, colours, palette provider and point marker.
    /// </summary>
    public class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register("DataSeries", typeof(IDataSeries), typeof(BaseRenderableSeries),
            new PropertyMetadata(null, OnDataSeriesChanged));
        public static readonly DependencyProperty PaletteProviderProperty = DependencyProperty.Register("PaletteProvider", typeof(object), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Color), typeof(BaseRenderableSeries),
            new PropertyMetadata(Colors.White, (d, e) => ((BaseRenderableSeries)d).InvalidateSurface(d, EventArgs.Empty)));

        public BaseRenderableSeries()
        {
            HitTestProvider = new HitTestProvider(this);
            IsVisible = true;
        }

        public IDataSeries DataSeries
        {
            get { return (IDataSeries)GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }

        public Color Stroke
        {
            get { return (Color)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public NumericAxis XAxis { get; set; }
        public NumericAxis YAxis { get; set; }
        public int StrokeThickness { get; set; }
        public new bool IsVisible { get; set; }
        public bool IsSelected { get; set; }
        public bool AntiAliasing { get; set; }
        public BasePointMarker PointMarker { get; set; }
        public HitTestProvider HitTestProvider { get; private set; }

        public IPointMarker GetPointMarker()
        {
            return PointMarker;
        }

        private static void OnDataSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseRenderableSeries series = (BaseRenderableSeries)d;
            if (e.OldValue != null)
                ((IDataSeries)e.OldValue).DataSeriesChanged -= series.InvalidateSurface;
            if (e.NewValue != null)
                ((IDataSeries)e.NewValue).DataSeriesChanged += series.InvalidateSurface;
            series.InvalidateSurface(series, EventArgs.Empty);
        }

        /// <summary>
        /// The surface that holds the series (its logical parent) draws it again.
        /// </summary>
        private void InvalidateSurface(object sender, EventArgs e)
        {
            UIElement surface = Parent as UIElement;
            if (surface != null)
                surface.InvalidateVisual();
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries { }

    public class BaseMountainRenderableSeries : BaseRenderableSeries
    {
        public Brush Fill { get; set; }
    }
}
