/*
 * Lets the user drag the Y values of a selected control-point series. A mouse press hit-tests the
 * selected CntrlPointsRenderableSeries and records the point it hit. Each mouse move snaps the
 * cursor to the nearest X sample on a log scale and writes new Y values, and releasing the button
 * or leaving the chart ends the edit. Pressing F or L switches the ShortCutManager into flat or
 * straight-line mode, and any key release returns it to single-point mode, so a mode lasts only
 * while its key is held. A translucent ellipse on the modifier surface marks the edited point, and
 * the series is notified when a point is selected, changed and released.
 */
namespace EQChartLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using SciChart.Charting;
    using SciChart.Charting.ChartModifiers;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals.RenderableSeries;
    using SciChart.Core.Utility.Mouse;


    public class MagnitudePointEditModifier : SeriesSelectionModifier
    {
        private IRenderableSeries _selectedSeries;
        private ShortCutManager shortcut_manager;
        private Point _lastMousePoint;
        /// <summary>
        /// Set by a successful hit test in mouse down and cleared in ReleasePoint; mouse moves do
        /// nothing while it is null.
        /// </summary>
        private PointEditInfo? _pointBeingEdited;
        private Ellipse _markerEllipse;

        /// <summary>
        /// Data-series index of the grabbed point, passed together with index_ctrl to the series
        /// notifications; index_ctrl is only ever set to -1 here.
        /// </summary>
        private int index_ui;
        private int index_ctrl;

        readonly double markerSize = 15.0;



        public MagnitudePointEditModifier()
        {
            // set attr of _markerEllipse
            _markerEllipse = new Ellipse
            {
                Width = markerSize,
                Height = markerSize,
                Fill = new SolidColorBrush(Colors.White),
                Opacity = 1.0
            };

            // Keeps the marker drawn above the other children of the modifier surface.
            Panel.SetZIndex(_markerEllipse, 9999);

            shortcut_manager = new ShortCutManager();

            index_ui = -1;
            index_ctrl = -1;
        }



        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);

            // 현재 선택된 renderable serie의 선택 상태 초기화.(이전 점 선택 초기화)
            var selectedSeries = ParentSurface.RenderableSeries.FirstOrDefault(x => x.IsSelected);

            // A press starts an edit only when some series is already selected; otherwise the
            // event is left unhandled so other modifiers can use it.
            if (selectedSeries == null)
            {
                e.Handled = false;
                return;
            }

            selectedSeries.IsSelected = false;

            // check if the selectedSeries is null or if renderableSeries is not CntrlPointsRenderableSeries.
            if (selectedSeries == null || !(selectedSeries is CntrlPointsRenderableSeries))
            {
                e.Handled = false; // not handling left click event.
                return;
            }

            // perform hit test to determine if a point in the clicked series is hit.
            var hitTestInfo = selectedSeries.HitTestProvider.HitTest(e.MousePoint, 10, false);
            // The hit test uses a 10-pixel radius around the cursor; on a miss no point is
            // recorded, so the following moves are ignored.
            if(hitTestInfo.IsHit)
            {
                int indexOfDataSeries = hitTestInfo.DataSeriesIndex;

                _pointBeingEdited = new PointEditInfo
                {
                    HitTestInfo = hitTestInfo,
                    IndexOfDataSeries = indexOfDataSeries,
                    DataSeries = selectedSeries.DataSeries
                };

                if (_pointBeingEdited.HasValue)
                {
                    Color tmp = (selectedSeries as CntrlPointsRenderableSeries).Stroke;
                    // Alpha 64 out of 255 makes the marker a faint copy of the series stroke
                    // colour.
                    tmp.A = 64;
                    _markerEllipse.Fill = new SolidColorBrush(tmp);
                    // Subtracting half the marker size centres the ellipse on the hit point.
                    Canvas.SetLeft(_markerEllipse, hitTestInfo.HitTestPoint.X - markerSize * 0.5);
                    Canvas.SetTop(_markerEllipse, hitTestInfo.HitTestPoint.Y - markerSize * 0.5);
                    // The ellipse is added only when the surface is empty, so repeated presses
                    // never add it twice.
                    if (ModifierSurface.Children.Count == 0) ModifierSurface.Children.Add(_markerEllipse);

                    index_ui = _pointBeingEdited.Value.IndexOfDataSeries;
                    (selectedSeries as CntrlPointsRenderableSeries).NotifyControlPointSelectionEvent(this, index_ui, index_ctrl); // send the message to notify that a point has been selected.
                }
            }

            _selectedSeries = selectedSeries;
            _lastMousePoint = e.MousePoint;
        }



        public override void OnModifierKeyDown(ModifierKeyArgs e)
        {
            base.OnModifierKeyDown(e);
            // SetType resets the anchors only when the mode changes, so auto-repeated key-down
            // events keep the anchor set by the first move.
            if(e.Key == Key.F)
            {
                shortcut_manager.SetType(ShortCutEnum.Flat);
            }
            else if(e.Key == Key.L)
            {
                shortcut_manager.SetType(ShortCutEnum.Polyline);
            }
        }



        public override void OnModifierKeyUp(ModifierKeyArgs e)
        {
            base.OnModifierKeyUp(e);
            // Releasing any key returns to single-point mode and discards the flat level and the
            // polyline anchor.
            shortcut_manager.Reset();
        }



        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);

            if (!_pointBeingEdited.HasValue || !_pointBeingEdited.HasValue)
            {
                e.Handled = false;
                return;
            }

            // When the series has tracking turned off, dragging leaves the data unchanged.
            if(!(_selectedSeries as CntrlPointsRenderableSeries).TrackingEnabled)
            {
                e.Handled = false;
                return;
            }

            var series = _pointBeingEdited.Value.DataSeries;
            Point curr_pos = e.MousePoint;
            double X = _selectedSeries.XAxis.GetCurrentCoordinateCalculator().GetDataValue(curr_pos.X);
            double Y = _selectedSeries.YAxis.GetCurrentCoordinateCalculator().GetDataValue(curr_pos.Y);
            double Y_last = _selectedSeries.YAxis.GetCurrentCoordinateCalculator().GetDataValue(_lastMousePoint.Y);

            double max_y = (_selectedSeries as CntrlPointsRenderableSeries).MaxYValue;
            double min_y = (_selectedSeries as CntrlPointsRenderableSeries).MinYValue;

            // clamping:
            if (Y > max_y) { Y = max_y; }
            // Y is clamped into [MinYValue, MaxYValue] before any mode uses it, so flat levels,
            // polyline anchors and the points interpolated between them stay in range.
            if (Y < min_y) { Y = min_y; }

            // Defaults to the last sample when the cursor lies right of every X value; the loop
            // expects XValues to ascend and takes the first sample at or beyond the cursor.
            int idx_near = series.XValues.Count - 1;
            for (int i = 0; i < series.XValues.Count; i++)
            {
                if ((double)series.XValues[i] >= X)
                {
                    idx_near = i;
                    break;
                }
            }

            // decrease the index for the piecewise-linear feature.
            if (idx_near > 0) // decrease cond.
            {
                // check if it increases or decreases
                double f1 = Math.Log10((double)series.XValues[idx_near]);
                double f0 = Math.Log10((double)series.XValues[idx_near - 1]);
                double diff = f1 - f0;

                // Snaps to whichever neighbour is closer on the log axis: with samples at 100 and
                // 1000, a cursor at 200 gives (2.301 - 2) / 1 = 0.30 < 0.5 and moves to 100, while
                // a cursor at 500 gives 0.70 and stays at 1000.
                if ((Math.Log10((double)X) - Math.Log10((double)series.XValues[idx_near - 1])) / diff < 0.5) idx_near--;
            }

            // The first move in flat mode stores the current height, and every later move reuses
            // it, so dragging sideways sets each passed sample to the same level.
            if (shortcut_manager.type == ShortCutEnum.Flat) // Flat
            {
                // fix the height of mouse cursor
                if (!shortcut_manager.Yref.HasValue) { shortcut_manager.Yref = Y; }
                else { Y = shortcut_manager.Yref.Value; }

                SetPointAt(series, idx_near, Y);
            }
            else if (shortcut_manager.type == ShortCutEnum.Polyline) // Polyline
            {
                // The first move in line mode fixes the anchor: its sample index, its log10 X
                // position and its Y value.
                if (!shortcut_manager.X0.HasValue) // Setting a first point. just locate the point where mouse cursor points. set X0.
                {
                    shortcut_manager.X0_idx = idx_near;
                    shortcut_manager.X0 = Math.Log10((double)series.XValues[idx_near]);
                    shortcut_manager.Yref = Y;

                    SetPointAt(series, idx_near, Y);
                }
                else // A reference point X0 is already settled 
                {
                    // Calculating the slope.
                    double X1 = Math.Log10((double)series.XValues[idx_near]);
                    // Both X positions are log10 values, so the slope is in Y units per decade of
                    // X.
                    double deltaX = (X1 - shortcut_manager.X0).Value;

                    // Zero when the cursor snaps back onto the anchor sample; only that sample is
                    // moved, which avoids dividing by zero.
                    if(deltaX == 0)
                    {
                        SetPointAt(series, idx_near, Y);
                    }
                    else
                    {
                        double deltaY = (Y - shortcut_manager.Yref).Value;
                        double grad = deltaY / deltaX;

                        // update the data points
                        if (idx_near >= shortcut_manager.X0_idx)
                        {
                            for (int i = shortcut_manager.X0_idx; i <= idx_near; i++)
                            {
                                double x = Math.Log10((double)series.XValues[i]);
                                double y = grad * (x - shortcut_manager.X0.Value) + shortcut_manager.Yref.Value;

                                SetPointAt(series, i, y);
                            }
                        }
                        else
                        {
                            for (int i = idx_near; i <= shortcut_manager.X0_idx; i++)
                            {
                                double x = Math.Log10((double)series.XValues[i]);
                                double y = grad * (x - shortcut_manager.X0.Value) + shortcut_manager.Yref.Value;

                                SetPointAt(series, i, y);
                            }
                        }
                    }
                }
            }
            else // general case) moving a single point
            {


                // With no shortcut key held, only the snapped sample follows the cursor height.
                SetPointAt(series, idx_near, Y);
            }

            // update midmarker's position
            double posx = _selectedSeries.XAxis.GetCurrentCoordinateCalculator().GetCoordinate((double)series.XValues[idx_near]);
            // The marker's X snaps to the edited sample, while its Y follows the raw cursor rather
            // than the clamped or flat value.
            Canvas.SetLeft(_markerEllipse, posx - markerSize * 0.5);
            Canvas.SetTop(_markerEllipse, curr_pos.Y - markerSize * 0.5);

            // Stored so the next move starts from this position.
            _lastMousePoint = curr_pos;

            (_selectedSeries as CntrlPointsRenderableSeries).NotifyControlPointChangedEvent(this, index_ui, index_ctrl); // send the message to notify that a point has been moved.
        }



        /// <summary>
        /// Adds offset to the sample's current Y value instead of replacing it, then redraws like
        /// SetPointAt.
        /// </summary>
        public void OffsetPointAt(IDataSeries series, int index, double offset)
        {
            double original = (double)series.YValues[index];
            original += offset;
            series.YValues[index] = original;

            // RangeMode.None requests a redraw without changing the axis ranges.
            series.InvalidateParentSurface(RangeMode.None, true);
        }



        public void SetPointAt(IDataSeries series, int index, double yValue)
        {
            series.YValues[index] = yValue;

            series.InvalidateParentSurface(RangeMode.None, true);
        }



        private void ReleasePoint()
        {
            // Returns early when no edit is active, so a mouse-up after the pointer has left the
            // chart does nothing more.
            if (_selectedSeries == null) return;

            (_selectedSeries as CntrlPointsRenderableSeries).NotifyControlPointReleaseMouseEvent(this); // send the message to notify that left button is released even mouse is out of the chart surface.

            _selectedSeries = null;
            _pointBeingEdited = null;
            ModifierSurface.Children.Remove(_markerEllipse);

            DeselectAll();
        }



        /// <summary>
        /// Leaving the chart ends the edit in the same way as releasing the button.
        /// </summary>
        public override void OnMasterMouseLeave(ModifierMouseArgs e)
        {
            ReleasePoint();
            base.OnMasterMouseLeave(e);
        }



        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            ReleasePoint();
        }



        public enum ShortCutEnum
        {
            None,
            Flat,
            Polyline
        }

        /// <summary>
        /// Holds the active shortcut mode and its anchor: X0 is a log10 X position, X0_idx is its
        /// sample index, and Yref is the flat level or the line start. All of them stay null or
        /// zero until the first move in that mode.
        /// </summary>
        public class ShortCutManager
        {
            public ShortCutEnum type;
            public double? X0;
            public int X0_idx;
            public double? Yref;

            public ShortCutManager() { Reset(); }
            public void Reset()
            {
                type = ShortCutEnum.None;
                X0 = null;
                X0_idx = 0;
                Yref = null;
            }

            public void SetType(ShortCutEnum _type)
            {
                if (type != _type)
                {
                    Reset();
                    type = _type;
                }
            }
        }


        /// <summary>
        /// Keeps the hit result, the sample index and the data series for the length of one drag.
        /// </summary>
        private struct PointEditInfo
        {
            public HitTestInfo HitTestInfo;
            public int IndexOfDataSeries;
            public IDataSeries DataSeries;
        }



    }



}
