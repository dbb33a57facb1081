/*
 * Draws each visible control point of the series as an ellipse, filled by its bypass state, with
 * its label centred above it. SciChart calls BeginBatch, then MoveTo for every point, then Draw.
 * BeginBatch captures the series metadata and clears the index list. MoveTo records which data
 * indexes fall inside the viewport, and Draw walks the metadata, pairing each recorded index with
 * the next screen centre. Pens and brushes are created lazily for the current render context and
 * dropped whenever a colour or the context type changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Core.Extensions;
using SciChart.Drawing.Common;



namespace EQChartLibrary
{
    public class CustomPointMarker : BasePointMarker
    {
        private FontFamily TextFont;
        private float TextSize = 10;
        private double TextIndent = 3;
        private FontWeight TextWeight = FontWeights.Bold;
        private FontStyle TextStyle = FontStyles.Normal;

        /// <summary>
        /// Metadata of the rendered data series, captured in BeginBatch; Draw and GetIndexRef index
        /// it by data point index.
        /// </summary>
        private IList<SciChart.Charting.Model.DataSeries.IPointMetadata> _dataPointMetadata;
        /// <summary>
        /// Data indexes of in-bounds points in the order MoveTo saw them; the n-th entry pairs with
        /// the n-th centre that Draw receives.
        /// </summary>
        private IList<int> _dataPointIndexes;

        private IPen2D _strokePen;
        private IBrush2D _bypassFillBrush;        
        private IBrush2D _defaultFillBrush;
        private readonly TextBlock _textBlock;

        private Color bypassmarkerfill;
        private Color defaultmarkerfill;

        /// <summary>
        /// Setting the colour drops the cached bypass brush so that the next Draw rebuilds it in
        /// the new colour.
        /// </summary>
        public Color BypassMarkerFill { 
                get { return bypassmarkerfill; }
                set {
                    bypassmarkerfill = value;
                    _bypassFillBrush.SafeDispose();
                    _bypassFillBrush = null;
                }
            }

        public Color DefaultMarkerFill { 
                get { return defaultmarkerfill; }
                set {
                    defaultmarkerfill = value;
                    // The stroke pen is also built from the default fill colour, so it is dropped
                    // together with the default brush.
                    _strokePen.SafeDispose();
                    _strokePen = null;

                    _defaultFillBrush.SafeDispose();
                    _defaultFillBrush = null;
                }
            }

        public double MarkerWidth { get; set; }
        public double MarkerHeight { get; set; }


        public CustomPointMarker()
        {
            _dataPointIndexes = new List<int>();
            
            TextFont = new FontFamily("Palatino");
            _textBlock = new TextBlock();
            _textBlock.FontSize = TextSize;
            _textBlock.FontFamily = TextFont;
            _textBlock.FontWeight = TextWeight;
            _textBlock.FontStyle = TextStyle;

            // SetCurrentValue sets the batch strategy without replacing a binding or style that
            // targets the property.
            SetCurrentValue(BasePointMarker.PointMarkerBatchStrategyProperty, new DefaultPointMarkerBatchStrategy());
        }

        /// <summary>
        /// Returns the IdxRef of the metadata at a data index, or 0 when the index is past the end
        /// of the list. The list is only assigned in BeginBatch, so this reads the metadata
        /// captured at the last render.
        /// </summary>
        public int GetIndexRef(int idx)
        {
            if (idx < _dataPointMetadata.Count)
                return ((ControlPointMetadata)(_dataPointMetadata[idx])).IdxRef;
            else
                return 0;
        }

        private void TryCacheResources(IRenderContext2D context)
        {
            // Resources made by a different kind of render context cannot be reused, so everything
            // cached is disposed and rebuilt below.
            if (!context.IsCompatibleType<IPen2D>(_strokePen))
            {
                Dispose();
            }

            // Each resource is created only when it is null, so repeated Draw calls reuse the same
            // pen and brushes until a colour setter or Dispose clears them.
            _strokePen = _strokePen ?? context.CreatePen(DefaultMarkerFill, true, 0, Opacity, null, PenLineCap.Round);
            _bypassFillBrush = _bypassFillBrush ?? context.CreateBrush(BypassMarkerFill);
            _defaultFillBrush = _defaultFillBrush ?? context.CreateBrush(DefaultMarkerFill);
        }

        public override void BeginBatch(IRenderContext2D context, Color? strokeColor, Color? fillColor)
        {
            _dataPointMetadata = RenderableSeries.DataSeries.Metadata;
            // A fresh list each batch keeps indexes from the previous frame from pairing with this
            // frame's centres.
            _dataPointIndexes = new List<int>();

            base.BeginBatch(context, strokeColor, fillColor);
        }

        public override void MoveTo(IRenderContext2D context, double x, double y, int index)
        {
            // Only in-bounds points are recorded, so off-screen points consume no centre in Draw.
            if (IsInBounds(x, y))
            {
                _dataPointIndexes.Add(index);
            }

            base.MoveTo(context, x, y, index);
        }

        public override void Draw(IRenderContext2D context, System.Collections.Generic.IEnumerable<Point> centers)
        {
            TryCacheResources(context);

            Point[] centersArray = centers.ToArray();

            // Position in centersArray; it advances once per recorded index, in ascending data
            // order.
            int idx = 0;
            for (int i = 0; i < _dataPointMetadata.Count; i++)
            {
                if (_dataPointMetadata[i] is ControlPointMetadata)
                {
                    ControlPointMetadata meta = (ControlPointMetadata)_dataPointMetadata[i];

                    if (_dataPointIndexes.Contains(i))
                    {
                        // Round the point as PixelSnappingMode has no effect here
                        Point center = centersArray[idx];
                        // Adding 0.5 before truncating rounds to the nearest pixel, e.g. 12.6
                        // becomes 13 and 12.4 becomes 12.
                        center.X = (int)(center.X + 0.5);
                        center.Y = (int)(center.Y + 0.5);

                        if (meta.IsVisible)
                        {
                            IBrush2D fillBrush = meta.IsBypassed ? _bypassFillBrush : _defaultFillBrush;
                            ((IVxRenderContext)context).BeginFrame();
                            context.DrawEllipse(_strokePen, fillBrush, center, MarkerWidth, MarkerHeight);

                            if (meta.Label != string.Empty)
                            {
                                _textBlock.Text = meta.Label;
                                Size textSize = context.MeasureText(_textBlock.Text, TextSize, this.FontFamily, this.FontWeight, this.FontStyle);
                                
                                double textPosX, textPosY;

                                // The label is centred on the marker, then clamped into the
                                // viewport. With a text width of 40 and a centre X of 10, the left
                                // edge is -10, so it becomes 3. In a 500-pixel-wide viewport with
                                // a centre X of 490, the left edge is 470, which exceeds 500 - 40
                                // - 3 = 457, so it becomes 457.
                                textPosX = center.X - textSize.Width / 2;
                                textPosX = textPosX < 0 ? TextIndent : textPosX;
                                double tX = context.ViewportSize.Width - textSize.Width - TextIndent;
                                textPosX = textPosX > tX ? tX : textPosX;

                                // The label sits 15 pixels above the marker's top edge, e.g. a
                                // centre Y of 100 with a height of 8 gives 96 - 15 = 81.
                                textPosY = center.Y - MarkerHeight / 2;
                                textPosY -= 15;

                                Point textPos = new Point(textPosX, textPosY);
                                // Text takes the colour of the marker's fill brush, so bypassed
                                // points get labels in the bypass colour.
                                context.DrawText(textPos, meta.Label, TextSize, this.FontFamily, this.FontWeight, this.FontStyle, ((IPathColor)fillBrush).Color);
                            }
                        }

                        // This runs for hidden points too, which keeps later indexes aligned with
                        // their centres.
                        idx++;
                    }
                }
            }
        }

        /// <summary>
        /// Clears every cached resource as well as the base marker's, so TryCacheResources
        /// recreates all three on the next Draw.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _strokePen.SafeDispose();
            _strokePen = null;

            _bypassFillBrush.SafeDispose();
            _bypassFillBrush = null;
            _defaultFillBrush.SafeDispose();
            _defaultFillBrush = null;
        }
    }
}
