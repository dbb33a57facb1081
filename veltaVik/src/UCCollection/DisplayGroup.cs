/*
 * The chart of the group PEQ editor: the group's EQ curve and one control point per enabled band
 * at its frequency and gain (plus the group gain when that is on). Dragging a point moves the
 * band's frequency and gain, the mouse wheel over the chart changes the Q of the selected band;
 * both go through MainWindow.SetGROUPParams_fromUI to the editor, which redraws this chart through
 * UpdateDisplay. A press on a point selects its band in the editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EQChartLibrary;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using Shared;

namespace veltaVik.UCCollection
{
    public class DisplayGroup : UserControl
    {
        /// <summary>
        /// Stays -1 until the owner sets it. UpdateDisplay and the wheel handler pass it to the
        /// core to pick the group.
        /// </summary>
        public int CurrGroupID;

        private PEQUI peqUI;
        private SciChartSurface chart;
        private FastLineRenderableSeries curve_series;
        private CntrlPointsRenderableSeries points_series;
        /// <summary>
        /// The curve from the latest UpdateDisplay, returned by GetLastDataSerie. It is empty until
        /// the first update.
        /// </summary>
        private XyDataSeries<double, double> last_dataserie;
        /// <summary>
        /// The band being dragged, or -1 when no drag is active. MouseMove and MouseUp do nothing
        /// while it is -1.
        /// </summary>
        private int drag_band;

        public DisplayGroup()
        {
            CurrGroupID = -1;
            drag_band = -1;
            last_dataserie = new XyDataSeries<double, double>();

            chart = new SciChartSurface();
            // Fixed log axis from 10 Hz to 24 kHz and a ±24 dB axis. VisibleRangeLimit stops zoom
            // and pan from going past these ranges.
            chart.XAxis = new LogarithmicNumericAxis { VisibleRange = new DoubleRange(10, 24000), VisibleRangeLimit = new DoubleRange(10, 24000) };
            chart.YAxis = new NumericAxis { VisibleRange = new DoubleRange(-24, 24), VisibleRangeLimit = new DoubleRange(-24, 24) };

            curve_series = new FastLineRenderableSeries { Stroke = Color.FromRgb(45, 169, 73), StrokeThickness = 2, AntiAliasing = true };
            points_series = new CntrlPointsRenderableSeries
            {
                StrokeThickness = 0,
                MinXValue = Defines.EQ_FREQ_MINVAL,
                MaxXValue = Defines.EQ_FREQ_MAXVAL,
                MinYValue = -24,
                MaxYValue = 24,
                PointMarker = new CustomPointMarker
                {
                    MarkerWidth = 12,
                    MarkerHeight = 12,
                    DefaultMarkerFill = Colors.White,
                    BypassMarkerFill = Colors.Gray
                }
            };
            chart.RenderableSeries.Add(curve_series);
            chart.RenderableSeries.Add(points_series);
            Content = chart;

            chart.Loaded += (s, e) => SciChart.Charting.ThemeManager.SetTheme(chart, "Transparent");
            // Preview (tunnelling) events reach this control before the chart's own handlers.
            // MouseDown and the wheel handler set Handled when they act.
            PreviewMouseLeftButtonDown += DisplayGroup_MouseDown;
            PreviewMouseMove += DisplayGroup_MouseMove;
            PreviewMouseLeftButtonUp += DisplayGroup_MouseUp;
            PreviewMouseWheel += DisplayGroup_MouseWheel;
        }

        public void Init(PEQUI ui)
        {
            peqUI = ui;
        }

        /// <summary>
        /// Recomputes the group curve of the current live memory and places the band points.
        /// </summary>
        public void UpdateDisplay()
        {
            App app = Application.Current as App;
            int lv = app.nucore.CurrLiveMem;

            // Accepts points in whatever order the core returns them.
            XyDataSeries<double, double> curve = new XyDataSeries<double, double> { AcceptsUnsortedData = true };
            // Sized for every EQ location, but only the global slot is read afterwards.
            DSPComponent.ProcessingChain.OutputCurveDataMan[] allcurve = new DSPComponent.ProcessingChain.OutputCurveDataMan[(int)DSPComponent.ProcessingChain.EQLocations.size];
            int iData = (int)DSPComponent.ProcessingChain.EQLocations.global;
            app.nucore.CalcCurveForDisplayGroup(lv, null, CurrGroupID, 0, iData, 2, -1, ref allcurve);
            if (allcurve[iData] != null)
            {
                // Points are interleaved x, y: with len_curve 3, points[0..5] give three pairs.
                for (int i = 0; i < allcurve[iData].len_curve; i++)
                    curve.Append(allcurve[iData].points[2 * i + 0], allcurve[iData].points[2 * i + 1]);
            }
            last_dataserie = curve;
            curve_series.DataSeries = curve;

            XyDataSeries<double, double> pnts = new XyDataSeries<double, double> { AcceptsUnsortedData = true };
            GroupPresetParams prm = app.nucore.GetGroupParams(lv, CurrGroupID);
            if (prm != null)
            {
                curve_series.Stroke = prm.bEnableEQ ? Color.FromRgb(45, 169, 73) : Color.FromRgb(89, 89, 89);
                // With the group gain on, each point sits at band gain plus group gain, e.g. 3 dB
                // and -2 dB give a point at 1 dB.
                double offset = prm.bEnableGAIN ? prm.group_gain.gain : 0;
                for (int i = 0; i < prm.nPEQ && i < Defines.NUMBAND_PEQGROUP_SOLNEREX_forUI; i++)
                {
                    // IdxRef keeps the band index that MouseDown reads back. The label is 1-based,
                    // a disabled band is hidden, and every point looks bypassed while the group EQ
                    // is off.
                    ControlPointMetadata meta = new ControlPointMetadata(i);
                    meta.Label = (i + 1).ToString();
                    meta.IsVisible = prm.group_peq[i].enable;
                    meta.IsBypassed = !prm.bEnableEQ;
                    pnts.Append(prm.group_peq[i].freq, prm.group_peq[i].gain + offset, meta);
                }
            }
            points_series.DataSeries = pnts;
        }

        public XyDataSeries<double, double> GetLastDataSerie()
        {
            return last_dataserie;
        }

        private void DisplayGroup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IDataSeries pnts = points_series.DataSeries;
            if (pnts == null)
                return;
            // A hit counts within 10 pixels of a point.
            HitTestInfo hit = points_series.HitTestProvider.HitTest(e.GetPosition(chart), 10, false);
            // Hidden points (disabled bands) cannot be picked.
            if (!hit.IsHit || !((ControlPointMetadata)pnts.Metadata[hit.DataSeriesIndex]).IsVisible)
                return;

            drag_band = ((ControlPointMetadata)pnts.Metadata[hit.DataSeriesIndex]).IdxRef;
            if (peqUI != null)
                peqUI.CurrCtrlPnt = drag_band;
            // Capturing the mouse keeps move and up events coming when the pointer leaves the
            // control, so the drag ends cleanly in MouseUp.
            CaptureMouse();
            e.Handled = true;
        }

        private void DisplayGroup_MouseMove(object sender, MouseEventArgs e)
        {
            if (drag_band < 0)
                return;
            App app = Application.Current as App;
            Point pos = e.GetPosition(chart);
            // Pixels are converted to frequency and dB and handed over by ref. This handler does
            // not move the point itself.
            double xval = chart.XAxis.GetCurrentCoordinateCalculator().GetDataValue(pos.X);
            double yval = chart.YAxis.GetCurrentCoordinateCalculator().GetDataValue(pos.Y);
            app.nucore.MainWin.SetGROUPParams_fromUI(app.nucore.CurrLiveMem, drag_band, ref xval, ref yval);
        }

        private void DisplayGroup_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (drag_band < 0)
                return;
            // Reset before releasing the capture, so no later move event can drag the band.
            drag_band = -1;
            ReleaseMouseCapture();
        }

        /// <summary>
        /// One wheel notch changes the selected band's Q by 0.1.
        /// </summary>
        private void DisplayGroup_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            App app = Application.Current as App;
            int lv = app.nucore.CurrLiveMem;
            GroupPresetParams prm = app.nucore.GetGroupParams(lv, CurrGroupID);
            if (peqUI == null || prm == null || peqUI.CurrCtrlPnt < 0 || peqUI.CurrCtrlPnt >= prm.nPEQ)
                return;

            // Only the sign of Delta is used, so each wheel event moves Q by exactly 0.1 (e.g. 0.7
            // becomes 0.8), whatever the wheel's step size. No limit is applied here.
            double zval = prm.group_peq[peqUI.CurrCtrlPnt].Q + (e.Delta > 0 ? 0.1 : -0.1);
            app.nucore.MainWin.SetGROUPParams_fromUI(lv, peqUI.CurrCtrlPnt, ref zval);
            e.Handled = true;
        }
    }
}
