/*
 * Edits the parametric EQ bands of one group in a WPF control. The constructor lays out one
 * equal-width grid column and one PEQFilterControl per band. Init binds the display and every band
 * control to a group ID, and UpdateUI refreshes them from the live memory and starts a 200 ms
 * timer. Chart edits arrive through the SetEQParams overloads, which write frequency, gain or Q
 * into the matching band control and mark the project unsaved; each timer tick then sends every
 * changed band to the DSP. Clicking the bypass label toggles the group's EQ enable flag and sends
 * it at once, and Dispose stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Shared;
using System.Windows.Threading;
using Shared.Model;
using CommonDefLibrary;

namespace veltaVik.UCCollection
{
    /// <summary>
    /// PEQUI.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PEQUI : UserControl
    {
        /// <summary>
        /// Holds the same band controls that are added to LIST_filterctrl, in band order.
        /// </summary>
        List<PEQFilterControl> peqcontrol_list;
        /// <summary>
        /// Stays -1 until Init runs. The band controls are also created with -1 and get the real ID
        /// only from Init.
        /// </summary>
        int groupID;
        /// <summary>
        /// Started only by UpdateUI and stopped by Dispose; each tick runs OnTimer.
        /// </summary>
        DispatcherTimer timer_updateval = new DispatcherTimer();
        public PEQUI()
        {
            InitializeComponent();
            App app = System.Windows.Application.Current as App;

            groupID = -1;

            LIST_filterctrl.ColumnDefinitions.Clear();
            // Every column gets width 1*, so the bands split the grid width evenly.
            for (int i = 0; i < Defines.NUMBAND_PEQGROUP_SOLNEREX_forUI; i++)
            {
                ColumnDefinition colDef = new ColumnDefinition();
                colDef.Width = new GridLength(1, GridUnitType.Star);
                LIST_filterctrl.ColumnDefinitions.Add(colDef);
            }

            peqcontrol_list = new List<PEQFilterControl>();
            for (int i = 0;i < Defines.NUMBAND_PEQGROUP_SOLNEREX_forUI;i++)
            {
                // Controls are built before any group is known, so they receive the placeholder -1
                // together with the index i.
                PEQFilterControl control = new PEQFilterControl(groupID, i);
                peqcontrol_list.Add(control);
                Grid.SetColumn(control, i);
                LIST_filterctrl.Children.Add(control);
            }

            LBL_bypass_header.Text = app.nucore.lang.GetLabel(LabelID.PARM_BYPASS);

            // At 200 ms, repeated edits reach the DSP at most once per band per tick, not on every
            // single edit.
            timer_updateval.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer_updateval.Tick += OnTimer;
        }
        /// <summary>
        /// Must run before UpdateUI or any SetEQParams call, because those read group params
        /// through groupID.
        /// </summary>
        public void Init(int grID)
        {
            groupID = grID;
            display.Init(this);
            display.CurrGroupID = groupID;

            foreach (PEQFilterControl ctrl in peqcontrol_list)
            {
                ctrl.CurrGroupID = groupID;
            }
        }

        public void Dispose()
        {
            timer_updateval.Stop();
        }

        int currCtrlPnt;
        public int CurrCtrlPnt
        {
            get { return currCtrlPnt; }
            // Selects each control whose CurrBand equals the value and deselects all others. A
            // value that matches no band, such as -1, leaves none selected.
            set 
            { 
                currCtrlPnt = value;

                foreach (PEQFilterControl pnt in peqcontrol_list)
                {
                    pnt.IsSelected = (pnt.CurrBand == currCtrlPnt);
                }
            }
        }

        public bool bypass;
        public bool Bypass
        {
            get { return bypass; }
            set 
            { 
                bypass = value;
                // The label reads "On" while the EQ is bypassed, which is when the group's
                // bEnableEQ is false.
                TXT_bypass.Text = bypass ? "On" : "Off";
            }
        }


        /// <summary>
        /// Reads from the live memory index that is current at the time of the call.
        /// </summary>
        public void UpdateUI()
        {
            App app = System.Windows.Application.Current as App;
            int lv = app.nucore.CurrLiveMem;
            foreach (PEQFilterControl pnt in peqcontrol_list)
            {
                pnt.UpdateUI();
                // UpdateDSPValue is the same call OnTimer makes for a changed band, and here it
                // runs for every band while loading.
                pnt.UpdateDSPValue();
            }

            GroupPresetParams grp_prm = app.nucore.GetGroupParams(lv, groupID);
            // If the group has no params, Bypass keeps its previous value.
            if (grp_prm != null)
            {
                Bypass = !grp_prm.bEnableEQ;
            }

            display.UpdateDisplay();
            // The timer starts after the controls are refreshed, so its first tick compares the
            // refreshed values.
            timer_updateval.Start();
        }

        public SciChart.Charting.Model.DataSeries.XyDataSeries<double, double> GetLastDataSerie()
        {
            return display.GetLastDataSerie();
        }

        /// <summary>
        /// xval goes to the band's frequency and yval to its gain. Both are ref, so the caller sees
        /// whatever this method and the control write back.
        /// </summary>
        public void SetEQParams(int lv, int iBand, ref double xval, ref double yval)
        {
            App app = System.Windows.Application.Current as App;

            GroupPresetParams prm = app.nucore.GetGroupParams(lv, groupID);
            if (prm == null) { return; }

            // With group gain enabled, the group gain is subtracted before the band gain is set.
            // For example, yval 5 with group gain 2 reaches SetGainVal as 3, and the caller's yval
            // is now 3 as well.
            if (prm.bEnableGAIN)
            {
                yval -= prm.group_gain.gain;
            }

            bool bFreqOnly = false;
            // High-pass, low-pass and all-pass types pass bFreqOnly as true to SetFreqVal.
            if (prm.group_peq[iBand].type == EQFilterType.HighPass_Buttw_12dB ||
                prm.group_peq[iBand].type == EQFilterType.LowPass_Buttw_12dB ||
                prm.group_peq[iBand].type == EQFilterType.HighPass_Buttw_6dB ||
                prm.group_peq[iBand].type == EQFilterType.HighPass_Cheb1_6dB ||
                prm.group_peq[iBand].type == EQFilterType.HighPass_Cheb1_12dB ||
                prm.group_peq[iBand].type == EQFilterType.ResonantHP ||
                prm.group_peq[iBand].type == EQFilterType.HighPass_Buttw_12dB ||
                prm.group_peq[iBand].type == EQFilterType.LowPass_Buttw_6dB ||
                prm.group_peq[iBand].type == EQFilterType.LowPass_Cheb1_6dB ||
                prm.group_peq[iBand].type == EQFilterType.LowPass_Cheb1_12dB ||
                prm.group_peq[iBand].type == EQFilterType.ResonantLP ||
                prm.group_peq[iBand].type == EQFilterType.LowPass_Buttw_12dB ||
                prm.group_peq[iBand].type == EQFilterType.AllPass_180 ||
                prm.group_peq[iBand].type == EQFilterType.AllPass_angle)
            {
                bFreqOnly = true;
            }

            // A band outside 0..nPEQ-1 sets no control. The search stops at the first control with
            // the matching band.
            if (iBand >= 0 && iBand < prm.nPEQ)
            {
                foreach (UIElement ctrl in LIST_filterctrl.Children)
                {
                    PEQFilterControl filctrl = ctrl as PEQFilterControl;
                    if (filctrl != null)
                    {
                        if (filctrl.CurrBand == iBand)
                        {
                            filctrl.SetFreqVal(ref xval, bFreqOnly);
                            break;
                        }
                    }
                }
            }

            // Only bell, shelving, band-pass and notch types take a gain. For other types yval may
            // be adjusted above but is never applied.
            if (prm.group_peq[iBand].type == EQFilterType.Bell_Buttw ||
                prm.group_peq[iBand].type == EQFilterType.ShelvingLP_VariQ ||
                prm.group_peq[iBand].type == EQFilterType.ShelvingHP_VariQ ||
                prm.group_peq[iBand].type == EQFilterType.ShelvingHP_12dB ||
                prm.group_peq[iBand].type == EQFilterType.ShelvingLP_12dB ||
                prm.group_peq[iBand].type == EQFilterType.BandPass_Buttw ||
                prm.group_peq[iBand].type == EQFilterType.ShelvingHP_6dB ||
                prm.group_peq[iBand].type == EQFilterType.ShelvingLP_6dB ||
                prm.group_peq[iBand].type == EQFilterType.Notch)
            {
                if (iBand >= 0 && iBand < prm.nPEQ)
                {
                    foreach (UIElement ctrl in LIST_filterctrl.Children)
                    {
                        PEQFilterControl filctrl = ctrl as PEQFilterControl;
                        if (filctrl != null)
                        {
                            if (filctrl.CurrBand == iBand)
                            {
                                filctrl.SetGainVal(ref yval, true);
                                break;
                            }
                        }
                    }
                }
            }
            // Runs even when no control matched, so any call that finds params marks the project
            // unsaved.
            app.nucore.SetUnsaved();
        }
        /// <summary>
        /// Sets the Q of one band from zval. The four fixed-slope shelving types (6 and 12 dB) are
        /// skipped, while the VariQ shelving types do take a Q.
        /// </summary>
        public void SetEQParams(int lv, int iBand, ref double zval)
        {
            App app = System.Windows.Application.Current as App;

            GroupPresetParams prm = app.nucore.GetGroupParams(lv, groupID);
            if (prm == null) { return; }
            
            if (prm.group_peq[iBand].type != EQFilterType.ShelvingLP_12dB &&
                prm.group_peq[iBand].type != EQFilterType.ShelvingLP_6dB &&
                prm.group_peq[iBand].type != EQFilterType.ShelvingHP_12dB &&
                prm.group_peq[iBand].type != EQFilterType.ShelvingHP_6dB)
            {
                if (iBand >= 0 && iBand < prm.nPEQ)
                {
                    foreach (UIElement ctrl in LIST_filterctrl.Children)
                    {
                        PEQFilterControl filctrl = ctrl as PEQFilterControl;
                        if (filctrl != null)
                        {
                            if (filctrl.CurrBand == iBand)
                            {
                                filctrl.SetQVal(ref zval, true);
                                break;
                            }
                        }
                    }
                }
            }
            app.nucore.SetUnsaved();
        }

        public void UpdateDisplay()
        {
            display.UpdateDisplay();
        }

        public void SetParams_fromTable(int lv, int idGR, int iBand, object NewVal, BlockSetParams type)
        {
        }
        #region DSP COMM
        /// <summary>
        /// Compares each band's frequency, gain and Q with its _onDSP copy. A band with any
        /// difference gets UpdateDSPValue and one GROUP_SET_PEQ command carrying that band's
        /// params; unchanged bands send nothing.
        /// </summary>
        void OnTimer(object sender, EventArgs e)
        {
            App app = System.Windows.Application.Current as App;
            int lv = app.nucore.CurrLiveMem;

            foreach (PEQFilterControl pnt in peqcontrol_list)
            {
                bool isChanged = false;
                if (pnt.FreqVal != pnt.FreqVal_onDSP)
                {
                    isChanged = true;
                }

                if (pnt.GainVal != pnt.GainVal_onDSP)
                {
                    isChanged = true;
                }

                if (pnt.QVal != pnt.QVal_onDSP)
                {
                    isChanged = true;
                }

                if (isChanged)
                {
                    pnt.UpdateDSPValue();

                    GroupPresetParams prm = app.nucore.GetGroupParams(lv, groupID);
                    // The target ID is the group index offset by GROUPID_BASEIDX. Because lv is
                    // read on each tick, edits go to whichever live memory is current at send
                    // time.
                    app.nucore.DSPSendCommand(groupID + Defines.GROUPID_BASEIDX, false, (int)DevOpcode.GROUP_SET_PEQ, lv, groupID, pnt.CurrBand, prm.group_peq[pnt.CurrBand]);
                }
            }
        }

        #endregion
        #region SET_PEQ_DSP_VAL

        /// <summary>
        /// Bypass is flipped first, so the label changes before the group params are touched.
        /// </summary>
        private void MLT_bypass_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Bypass = !Bypass;

            SetPEQBypas();
        }

        void SetPEQBypas()
        {
            App app = System.Windows.Application.Current as App;
            int lv = app.nucore.CurrLiveMem;

            GroupPresetParams prm = app.nucore.GetGroupParams(lv, groupID);
            // If the group has no params, the label has already flipped, but nothing is stored or
            // sent.
            if (prm == null) { return; }

            prm.bEnableEQ = !Bypass;
            // GROUP_SET_ENABLE is sent with band index 0 and the whole group params.
            app.nucore.DSPSendCommand(groupID + Defines.GROUPID_BASEIDX, false, (int)DevOpcode.GROUP_SET_ENABLE, lv, groupID, 0, prm);
            // The main window is then redrawn and the project marked unsaved.
            app.nucore.MainWin.UpdateDisplay();

            app.nucore.SetUnsaved();
        }
        #endregion
    }
}
