/*
 * Line series for the control-point curve that passes interaction notifications on to subscribers
 * and can colour values outside a low and high threshold. Callers report changes, selection, step
 * moves, double-clicks, mouse release and right-clicks through the Notify methods. Each of these
 * raises its matching event with this series as sender. Setting either threshold for the first
 * time binds the palette provider to this series. From then on, every threshold change redraws the
 * parent surface so the colouring follows.
 */
using System.Windows;
using System.Windows.Data;

using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace EQChartLibrary
{
    public class CntrlPointsRenderableSeries : FastLineRenderableSeries, IOverRangeSeries
    {
        public delegate void OnControlPointChangedEventDelegate(object sender, int iCtrl, int index);
        public event OnControlPointChangedEventDelegate OnControlPointChangedEvent;

        public delegate void OnNotifyControlPointReleaseMouseEventDelegate(object sender);
        public event OnNotifyControlPointReleaseMouseEventDelegate OnReleaseMouseEvent;

        public delegate void OnControlPointSelectionEventDelegate(object sender, int iCtrl, int index);
        public event OnControlPointSelectionEventDelegate OnControlPointSelectionEvent;

        public delegate void OnControlPointDeltaStepChangedEventDelegate(object sender, int dir, int iCtrl, int index);
        public event OnControlPointDeltaStepChangedEventDelegate OnControlPointDeltaStepChangedEvent;

        public delegate void OnControlPointDoubleClickEventDelegate(object sender, int index);
        public event OnControlPointDoubleClickEventDelegate OnControlPointDoubleClickEvent;

        public delegate void OnRightButtonEventDelegate(object sender, double xpos);
        public event OnRightButtonEventDelegate OnRightButtonEvent;

        /// <summary>
        /// Holds both thresholds; it is created in the constructor so the threshold getters work
        /// before any binding exists.
        /// </summary>
        OverRangePaletteProvider paletteProvider;
        /// <summary>
        /// Set once either threshold is first assigned, so the palette binding is made only once.
        /// </summary>
        bool bHasOverRangeColor;

        public CntrlPointsRenderableSeries()
        {
            paletteProvider = new OverRangePaletteProvider();
            bHasOverRangeColor = false;
            TrackingEnabled = true;
            Opacity = 1.0;
        }

        public bool TrackingEnabled
        {
            get; set;
        }

        public double MaxXValue { get; set; }
        public double MinXValue { get; set; }

        public double MaxYValue { get; set; }
        public double MinYValue { get; set; }

        public double ThresholdLow
        {
            get { return paletteProvider.ThresholdLow; }
            set
            {
                // Until a threshold is set, the series draws without this palette provider.
                if (!bHasOverRangeColor)
                {
                    bHasOverRangeColor = true;

                    Binding paletteBinding = new Binding();
                    paletteBinding.Source = paletteProvider;
                    this.SetBinding(PaletteProviderProperty, paletteBinding);
                }
                paletteProvider.ThresholdLow = value;
                // RangeMode.None redraws without changing axis ranges; before a data series is
                // assigned, only the stored value changes.
                if (DataSeries != null)
                    DataSeries.InvalidateParentSurface(RangeMode.None, true);
            }
        }

        public double ThresholdHigh
        {
            get { return paletteProvider.ThresholdHigh; }
            set
            {
                if (!bHasOverRangeColor)
                {
                    bHasOverRangeColor = true;

                    Binding paletteBinding = new Binding();
                    paletteBinding.Source = paletteProvider;
                    this.SetBinding(PaletteProviderProperty, paletteBinding);
                }
                paletteProvider.ThresholdHigh = value;
                if (DataSeries != null)
                    DataSeries.InvalidateParentSurface(RangeMode.None, true);
            }
        }

        /// <summary>
        /// Each Notify method ignores its sender argument and raises the event with this series
        /// instead; with no subscribers it does nothing.
        /// </summary>
        public void NotifyControlPointReleaseMouseEvent(object sender)
        {
            if (OnReleaseMouseEvent != null)
                OnReleaseMouseEvent.Invoke(this);
        }

        /// <summary>
        /// iCtrl and index are passed through unchanged to OnControlPointChangedEvent handlers.
        /// </summary>
        public void NotifyControlPointChangedEvent(object sender, int iCtrl, int index)
        {
            if (OnControlPointChangedEvent != null)
            {
                OnControlPointChangedEvent.Invoke(this, iCtrl, index);
            }
        }

        /// <summary>
        /// Raises OnControlPointSelectionEvent with the caller's iCtrl and index.
        /// </summary>
        public void NotifyControlPointSelectionEvent(object sender, int iCtrl, int index)
        {
            if (OnControlPointSelectionEvent != null)
            {
                OnControlPointSelectionEvent.Invoke(this, iCtrl, index);
            }
        }

        /// <summary>
        /// dir is forwarded as given, so handlers decide what each direction value means.
        /// </summary>
        public void NotifyControlPointDeltaStepChangedEvent(object sender, int dir, int iCtrl, int index)
        {
            if (OnControlPointDeltaStepChangedEvent != null)
            {
                OnControlPointDeltaStepChangedEvent.Invoke(this, dir, iCtrl, index);
            }
        }

        /// <summary>
        /// Only the point index is forwarded on a double-click.
        /// </summary>
        public void NotifyControlPointDoubleClickEvent(object sender, int index)
        {
            if (OnControlPointDoubleClickEvent != null)
            {
                OnControlPointDoubleClickEvent.Invoke(this, index);
            }
        }

        /// <summary>
        /// Forwards the x value the caller supplies; the parameter name differs from the delegate's
        /// xpos, but the value is the same.
        /// </summary>
        public void NotifyRightButtonEvent(object sender, double xValue)
        {
            if (OnRightButtonEvent != null)
            {
                OnRightButtonEvent.Invoke(this, xValue);
            }
        }

        public int Point_w_MouseOver(Point mouse)
        {
            int ptIdx = -1;

            var xData = this.DataSeries.XValues;
            foreach (var x in xData)
            {
                double pX = (double)x;
            }

            return ptIdx;
        }
    }
}
