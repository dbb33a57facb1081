/*
 * Holds the observable state that a device row and a group row share: name, selection, virtual
 * flag, identify, mute and solo levels, info text and a warning flag. Each setter raises
 * PropertyChanged so that bound WPF views refresh. Only the name and the selection are saved, and
 * they are read back in the same order. Init builds a one-series SciChart collection. UpdateMiniEQ
 * fills its point buffer, either from a supplied series or, when the buffer is empty, from the
 * global curve a subclass computes in CalcMiniEQ. It then strokes the curve grey when the group's
 * EQ is disabled in the current live memory, red when the curve is flat and green otherwise.
 */
using System;
using System.ComponentModel;
using System.IO;
using EQChartLibrary;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Collections.ObjectModel;
using System.Windows.Media;
using CustomControlLibrary;
using System.Windows;
using Shared;

namespace veltaVik
{
    public class GeneralElementInfo : INotifyPropertyChanged
    {
        #region BASE CLASS

            //common variables for Devices and Groups

        private string description;
        private string numelemstring;
        private bool isStringWarningVisible = false;
        private bool bEditingName = false;

        /// <summary>
        /// These are plain integers with 0 as the idle value; the class never limits them to a
        /// range.
        /// </summary>
        private int ident_state = 0;
        private int mute_state = 0;
        private int solo_state = 0;
        private bool isSelected = false;

        private Color minieq_serieON_color;
        private Color minieq_serieOFF_color;
        private Color minieq_serieBYPASS_color;
        /// <summary>
        /// This buffer persists between repaints and is cleared only by ResetMiniEQ, so
        /// UpdateMiniEQ recomputes the curve only after a reset.
        /// </summary>
        private XyDataSeries<double, double> points;
        /// <summary>
        /// This is true when every Y value lies within 0.00001 of zero, and it selects the red
        /// stroke.
        /// </summary>
        private bool bCurveIsFlat;

        private bool isVirtual = false;

        private string info_state;


        /// <summary>
        /// UpdateMiniEQ always writes to index 0, so this collection must keep at least one series.
        /// </summary>
        private ObservableCollection<IRenderableSeries> renderableSeries;

        public GeneralElementInfo(string _name)
        {
            // Init is virtual and runs inside the base constructor, so an override runs before the
            // derived constructor body; it sees derived field initializers but not values the
            // derived constructor assigns.
            Init(_name);
            
            // These lines reset the states after Init, which undoes any value an override of Init
            // gives them.
            ident_state = 0;
            mute_state = 0;
            solo_state = 0;
            isSelected = false;
        }

        public bool EditingName_Event
        {
            get { return bEditingName; }
            set
            {
                if (bEditingName != value)
                {
                    bEditingName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("EditingName_Event"));
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
                }
            }

        }
        public bool IsVirtual
        {
            get { return isVirtual; }
            set
            {
                if (isVirtual != value)
                {
                    isVirtual = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsVirtual"));
                }
            }

        }


        public string Description
        {

            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Description"));
                }
            }
        }

        public string NumElemString
        {
            get { return numelemstring; }
            set
            {
                if(numelemstring != value)
                {
                    numelemstring = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("NumElemString"));
                }
            }
        }

        public bool IsStringWarningVisible
        {
            get { return isStringWarningVisible; }
            set
            {
                // Unlike the other setters, this one notifies even when the value is unchanged.
                isStringWarningVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsStringWarningVisible"));
            }
        }


        public int IdentState
        {

            get { return ident_state; }
            set
            {
                if(ident_state != value)
                {
                    ident_state = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IdentState"));
                }
            }
        }


        public int MuteState
        {
            get { return mute_state; }
            set
            {
                if(mute_state != value)
                {
                    mute_state = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MuteState"));
                }
            }
        }

        public int SoloState
        {
            get { return solo_state; }
            set
            {
                if(solo_state != value)
                {
                    solo_state = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SoloState"));
                }
            }
        }

        public string InfoState
        {
            get { return info_state; }
            set
            {
                if (info_state != value)
                {
                    info_state = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("InfoState"));
                }
            }
        }
        //
        //The save func  should be overloaded with call to base first. Some objects may not have sub elements (NumElem).
        //
        public void SaveInFile(BinaryWriter bw)
        {
            // The name is written as a length-prefixed string and the selection as an Int32 of 1
            // or 0; LoadFromFile must read the two in this same order.
            bw.Write(this.Description); //Name
            bw.Write(this.IsSelected ? 1 : 0);  
        }

        public void LoadFromFile(BinaryReader br)
        {
            this.Description = br.ReadString(); //Name
            // Any stored value other than 1 loads as not selected.
            this.IsSelected = br.ReadInt32() == 1;
        }

        public virtual void Init(string _name)
        {
            Description = _name;
            // The constructor calls Init, so the series and the point buffer exist before any
            // property can be bound.
            renderableSeries = new ObservableCollection<IRenderableSeries>()
            {
                new CustomRenderableSurfaceSeries ()
                {
                    AntiAliasing = true,
                    SnapsToDevicePixels = true,
                    IsVisible = true
                }
            };

            // Accepting unsorted data lets points be appended in whatever X order the source
            // gives.
            points = new XyDataSeries<double, double>
            {
                AcceptsUnsortedData = true
            };
            bCurveIsFlat = true;

            minieq_serieON_color = Color.FromRgb(45, 169, 73);
            minieq_serieOFF_color = Color.FromRgb(180, 34, 34);
            minieq_serieBYPASS_color = Color.FromRgb(89, 89, 89);
        }

        public void ResetMiniEQ()
        {
            points.Clear();
            bCurveIsFlat = true;
        }
        public void UpdateDataSeries(XyDataSeries<double, double> newseries)
        {
            // Clearing first means the copied pairs replace the old curve. If newseries is empty,
            // the buffer stays empty and UpdateMiniEQ falls back to CalcMiniEQ.
            ResetMiniEQ();
            for (int i = 0; i < newseries.Count; i++)
            {
                points.Append(newseries.XValues[i], newseries.YValues[i]);
            }
            bCurveIsFlat = CurveIsFlat(points);

            UpdateMiniEQ();
        }


        /// <summary>
        /// The base version leaves allcurve unfilled, so a plain element draws no points and stays
        /// flat.
        /// </summary>
        public virtual void CalcMiniEQ(int iData, ref DSPComponent.ProcessingChain.OutputCurveDataMan[] allcurve) { }
        public void UpdateMiniEQ()
        {

            // The curve is computed only when the buffer is empty; a filled buffer is just
            // re-stroked.
            if (this.points.Count <= 0)
            {

                // The array has one slot per EQ location, but only the global slot is read.
                DSPComponent.ProcessingChain.OutputCurveDataMan[] allcurve = new DSPComponent.ProcessingChain.OutputCurveDataMan[(int)DSPComponent.ProcessingChain.EQLocations.size];
                int iData = (int)DSPComponent.ProcessingChain.EQLocations.global;
                CalcMiniEQ(iData, ref allcurve);

                if(allcurve[iData] != null)
                { 
                    // Points are stored interleaved as X then Y; for example, i = 2 reads indices
                    // 4 and 5.
                    for (int i = 0; i < allcurve[iData].len_curve; i++)
                    {
                        Point chartpoint = new Point();
                        chartpoint.X = (double)allcurve[iData].points[2 * i + 0];
                        chartpoint.Y = (double)allcurve[iData].points[2 * i + 1];

                        points.Append(chartpoint.X, chartpoint.Y);
                    }
                    // When the global slot is null, bCurveIsFlat keeps its earlier value, which is
                    // true after a reset.
                    bCurveIsFlat = CurveIsFlat(points);
                }
            }

            renderableSeries[0].DataSeries = points;

            // The bypass check comes first, so a disabled EQ is drawn grey even when its curve has
            // gain.
            if (CurveIsBypassed())
                renderableSeries[0].Stroke = minieq_serieBYPASS_color;
            else
                renderableSeries[0].Stroke = this.bCurveIsFlat ? minieq_serieOFF_color : minieq_serieON_color;
            // Thickness and visibility are set again on every call, so a series swapped in through
            // EQChartSeries is styled too.
            renderableSeries[0].StrokeThickness = 2;
            renderableSeries[0].IsVisible = true;
           
        }

        private bool CurveIsBypassed()
        {
            int id = -1;
            // A device uses its default group index and a group uses its own ID. Any other
            // subclass keeps -1 and is never treated as bypassed.
            if(this is veltaVik.DeviceElemInfo)
                id = (this as veltaVik.DeviceElemInfo).device.GetSOLNEREXDefaultGroupIdx();
            else if(this is veltaVik.GroupElementInfo)
                id = (this as veltaVik.GroupElementInfo).ID;

            if(id >=0)
            { 
                veltaVik.App app = Application.Current as veltaVik.App;
                int  currmem = app.nucore.CurrLiveMem;
                // Parameters are looked up for the current live memory. A result that is not
                // GroupPresetParams becomes null and counts as not bypassed.
                GroupPresetParams gpp = app.nucore.GetGroupParams(currmem, id) as Shared.GroupPresetParams;
                if (gpp != null)
                    return !gpp.bEnableEQ;
            }
            return false;           
        }

        private bool CurveIsFlat(XyDataSeries<double, double> points)
        {
            // For example, with YMax at 0.5 the curve is not flat, so the stroke is green.
            if (Math.Abs(points.YMax) > 0.00001)
                return false;
            if (Math.Abs(points.YMin) > 0.00001)
                return false;
            return true;
        }

        public ObservableCollection<IRenderableSeries> EQChartSeries
        {
            get { return renderableSeries; }
            // A replacement collection must hold a series at index 0, because UpdateMiniEQ indexes
            // it directly.
            set
            {
                if(renderableSeries != value)
                {
                    renderableSeries = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("EQChartSeries"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Handlers run on the caller's thread; when nothing is subscribed, the call does
            // nothing.
            PropertyChanged?.Invoke(this, e);
        }
        #endregion
    }
}
