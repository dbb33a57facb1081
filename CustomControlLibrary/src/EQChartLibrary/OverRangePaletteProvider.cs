/*
 * Greys out chart data whose X value lies outside ThresholdLow to ThresholdHigh, serving as the
 * stroke, fill and point-marker palette provider for a series. OnBeginSeriesDraw caches the
 * series' X values, so it must run before the override methods index into them. Each override
 * turns the series' own colour into a grey from a weighted sum of R, G and B, with alpha capped at
 * 160, and in-range points get no override.
 */
using System;
using System.Collections;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;

namespace EQChartLibrary
{
    public class OverRangePaletteProvider : IStrokePaletteProvider, IFillPaletteProvider, IPointMarkerPaletteProvider
    {
        public double ThresholdLow { get; set; }
        public double ThresholdHigh { get; set; }

        /// <summary>
        /// Upper bound on the alpha of greyed colours.
        /// </summary>
        private readonly byte _overriddenColorAlpha;
        /// <summary>
        /// Holds boxed doubles; the (double) unboxing casts below throw for any other X type.
        /// </summary>
        private IList _xValues;

        public OverRangePaletteProvider()
        {
            this._overriddenColorAlpha = 160;
        }

        public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            // A segment's low test uses the previous point's X, so with X values 4, 5, 6 and
            // ThresholdLow 5, index 1 is grey because 4 < 5; index 0 tests itself.
            if ((index == 0 ? (double) this._xValues[index] : (double) this._xValues[index - 1]) < ThresholdLow ||
                (double) this._xValues[index] > ThresholdHigh)
            {
                Color stroke = series.Stroke;
                // Grey level, e.g. R=200, G=100, B=0 gives 60 + 60 + 0 = 120.
                byte num = (byte) (0.3 * (double) stroke.R + 0.6 * (double) stroke.G + 0.1 * (double) stroke.B);
                // Math.Min keeps the original alpha when it is already lower than 160.
                return new Color?(Color.FromArgb(Math.Min(_overriddenColorAlpha, stroke.A), num, num, num));
            }

            return new Color?();
        }

        public PointPaletteInfo? OverridePointMarker(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            if ((double) this._xValues[index] < ThresholdLow || (double) this._xValues[index] > ThresholdHigh)
            {
                IPointMarker pointMarker = series.GetPointMarker();
                // Without a marker, nothing is overridden.
                if (pointMarker != null)
                {
                    byte A = (byte) (0.3 * (double) pointMarker.Stroke.R + 0.6 * (double) pointMarker.Stroke.G +
                                     0.1 * (double) pointMarker.Stroke.B);
                    Color color1 = Color.FromArgb(Math.Min(_overriddenColorAlpha, pointMarker.Stroke.A), A, A, A);
                    PointPaletteInfo pointPaletteInfo = new PointPaletteInfo();
                    Color color2 = color1;
                    pointPaletteInfo.Fill = new Color?(color2);
                    Color color3 = color1;
                    pointPaletteInfo.Stroke = new Color?(color3);
                    return new PointPaletteInfo?(pointPaletteInfo);
                }
            }

            return new PointPaletteInfo?();
        }

        public Brush OverrideFillBrush(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            if ((double) this._xValues[index] < ThresholdLow || (double) this._xValues[index] > ThresholdHigh)
            {
                Color color;
                if (series is CustomSpreadSeries)
                    color = (series as CustomSpreadSeries).Fill;
                else
                    color = ((((BaseMountainRenderableSeries) (series as CustomRenderableSurfaceSeries)).Fill as SolidColorBrush).Color);
                byte A = (byte) (0.3 * (double) color.R + 0.6 * (double) color.G + 0.1 * (double) color.B);
                return new SolidColorBrush(Color.FromArgb(Math.Min(_overriddenColorAlpha, color.A), A, A, A))
                    {Opacity = series.Opacity};
            }

            // Null leaves the default fill in place.
            return null;
        }

        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
            this._xValues = series.DataSeries.XValues;
        }
    }
}
