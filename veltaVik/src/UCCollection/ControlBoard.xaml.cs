/*
 * Backs a WPF panel that reads the hardware-control state of one device or a group of devices,
 * shows it in Telerik controls, and writes user edits back as DSP parameter changes and per-device
 * preset slots. The constructor calls InitData to build the fixed cutoff, phase and balance
 * tables. InitUI then labels the controls, sets their ranges and fills the combo boxes, and
 * UpdateUI loads values from DeviceList through UpdateUI_Common and chooses which panels show.
 * Property setters raise bSuppressNotifications while they move a control, so only user edits
 * reach the event handlers, which call the Set* methods. Those methods change the device model,
 * and UpdateAndSendHWPreset copies panel values into the nine-slot curr_asterisk_pos array and
 * sends it to online devices.
 */
using Shared;
using CommonDefLibrary;
using DSPComponent;
using NUCoreCommunication;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using System.Windows.Input;

namespace veltaVik.UCCollection
{
    /// <summary>
    /// Interaction logic for ControlBoard.xaml
    /// </summary>    
    public partial class ControlBoard : UserControl, INotifyPropertyChanged
    {

        #region Member Variables

        /// <summary>
        /// Raised by every property setter and by combo-box building, so the ValueChanged and
        /// SelectionChanged handlers return at once. Without it, loading device state into the
        /// controls would write the same values straight back to the devices and mark the project
        /// unsaved.
        /// </summary>
        bool bSuppressNotifications;
        /// <summary>
        /// Set at the end of the first SetShelvingRange call, so the gain ranges, steps and min/max
        /// labels are configured only once for each instance of the control.
        /// </summary>
        bool bShelvingRangeInit;

        /// <summary>
        /// Cutoff frequencies in Hz, in ascending order. Crossover and T40 shelving-frequency
        /// values are stored and sent as indices into this list, and the sliders move over those
        /// indices rather than over Hz.
        /// </summary>
        List<int> available_cutoff;
        /// <summary>
        /// Phase angles offered in CMB_phase. PhasePosVal is an index into this list, so index 2
        /// means -180 and index 3 means -270.
        /// </summary>
        List<int> available_phase;
        /// <summary>
        /// Text for each balance slider step. Index 6 is the centre "0 dB" entry, so BalancePos
        /// equals the balance plus 6 and the slider runs from 0 to Count - 1.
        /// </summary>
        List<string> balance_labels;
        public List<DeviceElemInfo> DeviceList { get; set; }
        const double SMALL_CHANGE = 0.01;

        /// <summary>
        /// False when any listed device has firmware older than the HEDDVOLUME_FLOAT revision.
        /// Volume is then rounded to whole steps, volume_onCB is cleared when the preset is sent,
        /// and the numeric box hides trailing zeros.
        /// </summary>
        bool bUseFloatVolume;
        int standbyval;
        int adgainval;
        /// <summary>
        /// Last index applied through the CutOffPos setter. The CutOffPos and T40BassTuningFreq
        /// getters compare the typed frequency with the entry at this index to decide whether to
        /// round up or down.
        /// </summary>
        int cutOffPos;
        int phasepos;
        /// <summary>
        /// 0 is shown as On and 1 as Off. UpdateAndSendHWPreset writes it to slot 1 of
        /// curr_asterisk_pos as the value + 1.
        /// </summary>
        public int lineariserval;
        int bassmodeval;
        int bassrangeval;
        int extquantity;
        int inswitchval;
        int desktopeqval;
        int copT40subval;
        int subsat;
        /// <summary>
        /// Sub/satellite balance in whole steps. Both balance setters keep it equal to balancePos -
        /// 6.
        /// </summary>
        public double balanceVal;
        public int balancePos;
        /// <summary>
        /// Model of the first bass device found by UpdateUI_Common, which resets it to NULL before
        /// searching. Panel visibility and SetBassRangeVal branch on it, and SetSubSatBalance
        /// passes it to GetNeutralVolumeForSOLNEREX.
        /// </summary>
        SOLNEREXModel sub_model;
        /// <summary>
        /// Assigned only in the group branch of UpdateUI_Common, so UpdateUI reads whatever that
        /// branch left. It picks which group panels show and which devices receive volume and AD
        /// mode changes.
        /// </summary>
        SysTypeEnum sys_type;
        #endregion
        /// <summary>
        /// InitData must run before InitUI, because SetRangeTextAndSlider and CreateComboBox index
        /// the cutoff, balance and phase lists that it builds.
        /// </summary>
        public ControlBoard()
        {
            InitializeComponent();
            DeviceList = new List<DeviceElemInfo>();
            InitData();
        }

        #region Member Functions

        /// <summary>
        /// Needs the lists from InitData. Run it before UpdateUI: the value setters select combo
        /// items by Tag and find nothing in empty boxes, so the loaded values would not show.
        /// </summary>
        public void InitUI()
        {
            App app = ((App)Application.Current);

            LBL_DAgain_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_Volume);
            LBL_lineariser_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_UI_OFFSET);
            LBL_cop_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_CoP);
            LBL_bassrange_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_BassRange);
            LBL_ExtQuantity_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_ExtQuantity);
            LBL_desktopeq_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_de_EQ);
            LBL_CoP_T40Sub_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_CoP_T40Sub);
            LBL_T40SubImage_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_CoP_T40Sub);
            LBL_phase_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_Phase);
            LBL_delay_header_group.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_Delay);
            LBL_delay_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_Delay);
            LBL_subsat_header_group.Text = app.nucore.lang.GetLabel(LabelID.LBL_UC_SUBSATBAL);
            LBL_balance_header_group.Text = app.nucore.lang.GetLabel(LabelID.LBL_GR_PRESET_REM2_BALANCE);
            LBL_cutoff_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_CutOff);
            LBL_cutoff_header_group.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_CutOff);
            LBL_ADmode_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_ADmode);
            LBL_inswitch_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_INswitch);
            LBL_HIshelving_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_U1_HI_SHELVING);
            LBL_HIshelving_header_group.Text = app.nucore.lang.GetLabel(LabelID.LBL_U1_HI_SHELVING_GR);
            LBL_LOshelving_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_U1_LO_SHELVING);
            LBL_T40ShGain_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_U1_LO_SHELVING);
            LBL_T40ShGain_header_group.Text = app.nucore.lang.GetLabel(LabelID.LBL_U1_LO_SHELVING_GR);
            LBL_T40ShFreq_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_U1_HPF);
            LBL_T40ShFreq_header_group.Text = app.nucore.lang.GetLabel(LabelID.LBL_U1_HPF_GR);
            LBL_latency.Text = app.nucore.lang.GetLabel(LabelID.ID_LATENCY);

            BTN_peq.Content = app.nucore.lang.GetLabel(LabelID.ID_LC_PEQ); ;

            LBL_standby.Text = app.nucore.lang.GetLabel(LabelID.LBL_GR_STANDBY);
            BTN_gotostandby.Content = app.nucore.lang.GetLabel(LabelID.LBL_GR_STANDBY);
            LBL_standby_tostandby.Text = app.nucore.lang.GetLabel(LabelID.LBL_GR_STANDBY_TO_STANDBY);
            // Ranges are set before CreateComboBox. Neither step depends on DeviceList, so both
            // can run before any device is chosen.
            SetRangeTextAndSlider();

            CreateComboBox();
        }

        /// <summary>
        /// Applies the shelving gain limits and step from Defines to the low, high and T40 gain
        /// boxes and sliders, and copies them to the group boxes. UpdateUI calls it only for a
        /// single non-bass device, and the flag turns later calls into no-ops.
        /// </summary>
        void SetShelvingRange()
        {
            if (bShelvingRangeInit)
                return;

            SLD_gainlow.Minimum = Defines.HEDDPRESET_GAIN_MINVAL;
            SLD_gainlow.Maximum = Defines.HEDDPRESET_GAIN_MAXVAL;
            SLD_gainlow.LargeChange = Defines.HEDDPRESET_GAIN_STEP;
            SLD_gainlow.SmallChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_gainlow.Minimum = Defines.HEDDPRESET_GAIN_MINVAL;
            TXT_gainlow.Maximum = Defines.HEDDPRESET_GAIN_MAXVAL;
            TXT_gainlow.LargeChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_gainlow.SmallChange = Defines.HEDDPRESET_GAIN_STEP;
            SLD_T40ShGain.Minimum = Defines.HEDDPRESET_GAIN_MINVAL;
            SLD_T40ShGain.Maximum = Defines.HEDDPRESET_GAIN_MAXVAL;
            SLD_T40ShGain.LargeChange = Defines.HEDDPRESET_GAIN_STEP;
            SLD_T40ShGain.SmallChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_T40ShGain.Minimum = Defines.HEDDPRESET_GAIN_MINVAL;
            TXT_T40ShGain.Maximum = Defines.HEDDPRESET_GAIN_MAXVAL;
            TXT_T40ShGain.LargeChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_T40ShGain.SmallChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_T40ShGain_group.Minimum = TXT_T40ShGain.Minimum;
            TXT_T40ShGain_group.Maximum = TXT_T40ShGain.Maximum;
            TXT_T40ShGain_group.LargeChange = TXT_T40ShGain.LargeChange;
            TXT_T40ShGain_group.SmallChange = TXT_T40ShGain.SmallChange;
            SLD_gainhigh.Minimum = Defines.HEDDPRESET_GAIN_MINVAL;
            SLD_gainhigh.Maximum = Defines.HEDDPRESET_GAIN_MAXVAL;
            SLD_gainhigh.LargeChange = Defines.HEDDPRESET_GAIN_STEP;
            SLD_gainhigh.SmallChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_gainhigh.Minimum = Defines.HEDDPRESET_GAIN_MINVAL;
            TXT_gainhigh.Maximum = Defines.HEDDPRESET_GAIN_MAXVAL;
            TXT_gainhigh.LargeChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_gainhigh.SmallChange = Defines.HEDDPRESET_GAIN_STEP;
            TXT_gainhigh_group.Minimum = TXT_gainhigh.Minimum;
            TXT_gainhigh_group.Maximum = TXT_gainhigh.Maximum;
            TXT_gainhigh_group.LargeChange = TXT_gainhigh.LargeChange;
            TXT_gainhigh_group.SmallChange = TXT_gainhigh.SmallChange;
            // The format "+#;-#;0" prints a sign on positive and negative numbers and prints zero
            // as 0. For example, a maximum of 6 would read "+6 dB" and a minimum of -6 would read
            // "-6 dB".
            LBL_gainlow_maxval.Text = TXT_gainlow.Maximum.ToString("+#;-#;0") + " " + TXT_gainlow.CustomUnit;
            LBL_gainlow_minval.Text = TXT_gainlow.Minimum.ToString("+#;-#;0") + " " + TXT_gainlow.CustomUnit;
            LBL_gainhigh_maxval.Text = TXT_gainhigh.Maximum.ToString("+#;-#;0") + " " + TXT_gainhigh.CustomUnit;
            LBL_gainhigh_minval.Text = TXT_gainhigh.Minimum.ToString("+#;-#;0") + " " + TXT_gainhigh.CustomUnit;
            LBL_T40ShGain_maxval.Text = TXT_T40ShGain.Maximum.ToString("+#;-#;0") + " " + TXT_T40ShGain.CustomUnit;
            LBL_T40ShGain_minval.Text = TXT_T40ShGain.Minimum.ToString("+#;-#;0") + " " + TXT_T40ShGain.CustomUnit;

            // Forces a layout pass so the sliders redraw at their new range straight away.
            SLD_gainlow.UpdateLayout();
            SLD_gainhigh.UpdateLayout();
            SLD_T40ShGain.UpdateLayout();
            bShelvingRangeInit = true;
        }

        /// <summary>
        /// Sets the latency box maximum from the smallest delaymax_in among the listed devices,
        /// starting from 100 samples. For example, devices reporting 80 and 120 give 80 samples,
        /// which is then converted to milliseconds for the box.
        /// </summary>
        void SetLatencyRange()
        {
            double maxdelay_in_samples = 100;

            foreach (DeviceElemInfo dev in DeviceList)
            {
                // The smallest value wins, so one device with a shorter delay line limits the
                // whole group. UpdateUI returns before calling this when DeviceList is empty.
                if (dev.device.devinfo.fwInfo.delaymax_in < maxdelay_in_samples)
                {
                    maxdelay_in_samples = dev.device.devinfo.fwInfo.delaymax_in;
                }
            }

            TXT_latency_msec.Minimum = 0.0;

            TXT_latency_msec.Maximum = Utility.ConvertDelay(UMType.samples, maxdelay_in_samples, UMType.msec, 0.0);
        }

        /// <summary>
        /// Configures the fader, delay, cutoff, T40 frequency and balance controls. The single and
        /// group delay controls share the same Defines range.
        /// </summary>
        void SetRangeTextAndSlider()
        {
            //Fader
            SLD_DAgain.Minimum = Defines.HEDDPRESET_DAGAIN_MINVAL;
            SLD_DAgain.Maximum = Defines.HEDDPRESET_DAGAIN_MAXVAL;
            TXT_DAgain.Minimum = Defines.HEDDPRESET_DAGAIN_MINVAL;
            TXT_DAgain.Maximum = Defines.HEDDPRESET_DAGAIN_MAXVAL;

            LBL_DAgain_maxval.Text = TXT_DAgain.Maximum.ToString("+#;-#;0") + " " + TXT_DAgain.CustomUnit;
            LBL_DAgain_minval.Text = TXT_DAgain.Minimum.ToString("+#;-#;0") + " " + TXT_DAgain.CustomUnit;

            //Delay
            SLD_delay.Minimum = Defines.HEDDPRESET_DELAY_MINVAL;
            SLD_delay.Maximum = Defines.HEDDPRESET_DELAY_MAXVAL;
            TXT_delay.Minimum = Defines.HEDDPRESET_DELAY_MINVAL;
            TXT_delay.Maximum = Defines.HEDDPRESET_DELAY_MAXVAL;
            SLD_delay_group.Minimum = Defines.HEDDPRESET_DELAY_MINVAL;
            SLD_delay_group.Maximum = Defines.HEDDPRESET_DELAY_MAXVAL;
            TXT_delay_group.Minimum = Defines.HEDDPRESET_DELAY_MINVAL;
            TXT_delay_group.Maximum = Defines.HEDDPRESET_DELAY_MAXVAL;

            LBL_delay_maxval.Text = TXT_delay.Maximum.ToString("+#;-#;0") + " " + TXT_delay.CustomUnit;
            LBL_delay_minval.Text = TXT_delay.Minimum.ToString("+#;-#;0") + " " + TXT_delay.CustomUnit;
            LBL_delay_group_maxval.Text = TXT_delay_group.Maximum.ToString("+#;-#;0") + " " + TXT_delay_group.CustomUnit;
            LBL_delay_group_minval.Text = TXT_delay_group.Minimum.ToString("+#;-#;0") + " " + TXT_delay_group.CustomUnit;

            //CutOff
            SLD_cutoff.Minimum = 0;
            // The cutoff slider runs over list indices 0 to 8 while the box shows 40 to 200 Hz.
            // SLD_cutoff has no binding to TXT_cutoff, so the CutOffPos setter writes both of
            // them.
            SLD_cutoff.Maximum = available_cutoff.Count - 1;
            TXT_cutoff.Minimum = available_cutoff[0];
            TXT_cutoff.Maximum = available_cutoff[available_cutoff.Count - 1];
            TXT_cutoff_group.Minimum = TXT_cutoff.Minimum;
            TXT_cutoff_group.Maximum = TXT_cutoff.Maximum;

            LBL_cutoff_maxval.Text = available_cutoff[available_cutoff.Count - 1].ToString("+#;-#;0") + " " + TXT_cutoff.CustomUnit;
            LBL_cutoff_minval.Text = available_cutoff[0].ToString("+#;-#;0") + " " + TXT_cutoff.CustomUnit;

            // Shares available_cutoff with the crossover controls, so both T40 frequency boxes get
            // the same 40 to 200 Hz range and the slider gets indices 0 to 8.
            SLD_T40ShFreq.Minimum = 0;
            SLD_T40ShFreq.Maximum = available_cutoff.Count - 1;
            TXT_T40ShFreq.Minimum = available_cutoff[0];
            TXT_T40ShFreq.Maximum = available_cutoff[available_cutoff.Count - 1];
            TXT_T40ShFreq_group.Minimum = TXT_T40ShFreq.Minimum;
            TXT_T40ShFreq_group.Maximum = TXT_T40ShFreq.Maximum;

            LBL_T40ShFreq_maxval.Text = available_cutoff[available_cutoff.Count - 1].ToString("+#;-#;0") + " " + TXT_T40ShFreq.CustomUnit;
            LBL_T40ShFreq_minval.Text = available_cutoff[0].ToString("+#;-#;0") + " " + TXT_T40ShFreq.CustomUnit;

            //Balance
            SLD_balance_group.Minimum = 0;
            // Thirteen labels give slider positions 0 to 12, with position 6 shown as "0 dB".
            SLD_balance_group.Maximum = balance_labels.Count - 1;

            LBL_balance_group_maxval.Text = balance_labels[balance_labels.Count - 1];
            LBL_balance_group_minval.Text = balance_labels[0];
        }

        /// <summary>
        /// Each item's Tag holds the value the device uses, not the item's position. Setters such
        /// as ADGainVal select by Tag, so reordering items here does not change what is sent.
        /// </summary>
        void CreateComboBox()
        {
            App app = ((App)Application.Current);

            // Clearing and refilling the items can change a selection, which would otherwise fire
            // the SelectionChanged handlers and send values to the devices.
            bSuppressNotifications = true;

            CMB_cop.Items.Clear();
            RadComboBoxItem copbass_item_0 = new RadComboBoxItem();
            copbass_item_0.Content = app.nucore.lang.GetLabel(LabelID.LBL_U1_SUB_MODE);
            // Sub mode is listed first but carries Tag 1. Passive bass mode carries Tag 0, which
            // slot 2 stores as 1.
            copbass_item_0.Tag = 1;
            CMB_cop.Items.Add(copbass_item_0);
            RadComboBoxItem copbass_item_1 = new RadComboBoxItem();
            copbass_item_1.Content = app.nucore.lang.GetLabel(LabelID.LBL_U1_PASSIVE_BASS_MODE);
            copbass_item_1.Tag = 0;
            CMB_cop.Items.Add(copbass_item_1);

            CMB_bassrange.Items.Clear();
            RadComboBoxItem bassrange_item_0 = new RadComboBoxItem();
            bassrange_item_0.Content = app.nucore.lang.GetLabel(LabelID.LBL_WIDE);
            bassrange_item_0.Tag = 0;
            CMB_bassrange.Items.Add(bassrange_item_0);
            RadComboBoxItem bassrange_item_1 = new RadComboBoxItem();
            bassrange_item_1.Content = app.nucore.lang.GetLabel(LabelID.LBL_MEDIUM);
            bassrange_item_1.Tag = 1;
            CMB_bassrange.Items.Add(bassrange_item_1);
            RadComboBoxItem bassrange_item_2 = new RadComboBoxItem();
            bassrange_item_2.Content = app.nucore.lang.GetLabel(LabelID.LBL_NARROW);
            bassrange_item_2.Tag = 2;
            CMB_bassrange.Items.Add(bassrange_item_2);

            CMB_ExtQuantity.Items.Clear();

            CMB_inswitch.Items.Clear();
            RadComboBoxItem inswitch_item_0 = new RadComboBoxItem();
            inswitch_item_0.Content = app.nucore.lang.GetLabel(LabelID.LBL_INPUT_1);
            inswitch_item_0.Tag = 0;
            CMB_inswitch.Items.Add(inswitch_item_0);
            RadComboBoxItem inswitch_item_1 = new RadComboBoxItem();
            inswitch_item_1.Content = app.nucore.lang.GetLabel(LabelID.LBL_INPUT_2);
            inswitch_item_1.Tag = 1;
            CMB_inswitch.Items.Add(inswitch_item_1);
            RadComboBoxItem inswitch_item_2 = new RadComboBoxItem();
            inswitch_item_2.Content = app.nucore.lang.GetLabel(LabelID.LBL_INPUT_3);
            inswitch_item_2.Tag = 2;
            CMB_inswitch.Items.Add(inswitch_item_2);
            RadComboBoxItem inswitch_item_3 = new RadComboBoxItem();
            inswitch_item_3.Content = app.nucore.lang.GetLabel(LabelID.LBL_INPUT_4);
            inswitch_item_3.Tag = 3;
            CMB_inswitch.Items.Add(inswitch_item_3);

            CMB_ADmode.Items.Clear();

            // Front and rear inputs come first with Tags 2 and 3, auto is Tag 0 and no input is
            // Tag 1. RestoreToDefault sets ADGainVal to 2, which selects the front input.
            RadComboBoxItem admode_item_0 = new RadComboBoxItem();
            admode_item_0.Content = app.nucore.lang.GetLabel(LabelID.LBL_FRONT_INPUT);
            admode_item_0.Tag = 2;
            CMB_ADmode.Items.Add(admode_item_0);
            RadComboBoxItem admode_item_1 = new RadComboBoxItem();
            admode_item_1.Content = app.nucore.lang.GetLabel(LabelID.LBL_REAR_INPUT);
            admode_item_1.Tag = 3;
            CMB_ADmode.Items.Add(admode_item_1);
            RadComboBoxItem admode_item_2 = new RadComboBoxItem();
            admode_item_2.Content = app.nucore.lang.GetLabel(LabelID.LBL_AUTO_INPUT);
            admode_item_2.Tag = 0;
            CMB_ADmode.Items.Add(admode_item_2);
            RadComboBoxItem admode_item_3 = new RadComboBoxItem();
            admode_item_3.Content = app.nucore.lang.GetLabel(LabelID.LBL_NO_INPUT);
            admode_item_3.Tag = 1;
            CMB_ADmode.Items.Add(admode_item_3);

            CMB_desktopeq.Items.Clear();
            RadComboBoxItem desktopEQ_item_0 = new RadComboBoxItem();
            desktopEQ_item_0.Content = app.nucore.lang.GetLabel(LabelID.LBL_DESKTOP_EQ0);
            desktopEQ_item_0.Tag = 0;
            CMB_desktopeq.Items.Add(desktopEQ_item_0);
            RadComboBoxItem desktopEQ_item_1 = new RadComboBoxItem();
            desktopEQ_item_1.Content = app.nucore.lang.GetLabel(LabelID.LBL_DESKTOP_EQ1);
            desktopEQ_item_1.Tag = 1;
            CMB_desktopeq.Items.Add(desktopEQ_item_1);
            RadComboBoxItem desktopEQ_item_2 = new RadComboBoxItem();
            desktopEQ_item_2.Content = app.nucore.lang.GetLabel(LabelID.LBL_DESKTOP_EQ2);
            desktopEQ_item_2.Tag = 2;
            CMB_desktopeq.Items.Add(desktopEQ_item_2);
            RadComboBoxItem desktopEQ_item_3 = new RadComboBoxItem();
            desktopEQ_item_3.Content = app.nucore.lang.GetLabel(LabelID.LBL_DESKTOP_EQ3);
            desktopEQ_item_3.Tag = 3;
            CMB_desktopeq.Items.Add(desktopEQ_item_3);

            CMB_phase.Items.Clear();

            // Phase items come from available_phase, so each Tag is the angle itself; for example
            // -90 is shown as "-90°". PhasePosVal maps its index to an angle before searching
            // these Tags.
            foreach(int val in available_phase)
            {
                RadComboBoxItem phase_item = new RadComboBoxItem();
                phase_item.Content = val.ToString("N0") + "°";
                phase_item.Tag = val;
                CMB_phase.Items.Add(phase_item);
            }

            CMB_subsat_group.Items.Clear();
            RadComboBoxItem subsat_item_0 = new RadComboBoxItem();
            subsat_item_0.Content = app.nucore.lang.GetLabel(LabelID.LBL_REMOTE_SUB);
            subsat_item_0.Tag = 0;
            CMB_subsat_group.Items.Add(subsat_item_0);
            RadComboBoxItem subsat_item_1 = new RadComboBoxItem();
            subsat_item_1.Content = app.nucore.lang.GetLabel(LabelID.LBL_REMOTE_SATELLITE);
            subsat_item_1.Tag = 1;
            CMB_subsat_group.Items.Add(subsat_item_1);

            CMB_lineariser_T40.Items.Clear();
            RadComboBoxItem lineariser_item_0 = new RadComboBoxItem();
            lineariser_item_0.Content = "Zero phase";
            lineariser_item_0.Tag = (int)SOLNEREXLineariser.on_or_zeroph;
            CMB_lineariser_T40.Items.Add(lineariser_item_0);
            RadComboBoxItem lineariser_item_1 = new RadComboBoxItem();
            lineariser_item_1.Content = "Flat";
            lineariser_item_1.Tag = (int)SOLNEREXLineariser.off_or_flat;
            CMB_lineariser_T40.Items.Add(lineariser_item_1);
            RadComboBoxItem lineariser_item_2 = new RadComboBoxItem();
            lineariser_item_2.Content = "Off";
            lineariser_item_2.Tag = (int)SOLNEREXLineariser.asterisk_or_off;
            CMB_lineariser_T40.Items.Add(lineariser_item_2);

            CMB_standby_tostandby.Items.Clear();

            // Tags are minutes (10, 30, 60). StandbyTime multiplies the selected Tag by 60, so "30
            // min" yields 1800.
            RadComboBoxItem coptsub_item_0 = new RadComboBoxItem();
            coptsub_item_0.Content = "10 min";
            coptsub_item_0.Tag = 10;
            CMB_standby_tostandby.Items.Add(coptsub_item_0);
            RadComboBoxItem coptsub_item_1 = new RadComboBoxItem();
            coptsub_item_1.Content = "30 min";
            coptsub_item_1.Tag = 30;
            CMB_standby_tostandby.Items.Add(coptsub_item_1);
            RadComboBoxItem coptsub_item_2 = new RadComboBoxItem();
            coptsub_item_2.Content = "1 hour";
            coptsub_item_2.Tag = 60;
            CMB_standby_tostandby.Items.Add(coptsub_item_2);

            bSuppressNotifications = false;
        }

        /// <summary>
        /// Fills one per-device CoP combo in the T40SubList template. Items are added in Tag order
        /// 0 to 3, so SelectedIndex equals the Tag, which CMB_CoP_T40Sub_group_SelectionChanged
        /// relies on when it sends the index.
        /// </summary>
        void CreateCoPT40SubCombo(RadComboBox cmb)
        {
            App app = ((App)Application.Current);

            cmb.Items.Clear();
            RadComboBoxItem item_0 = new RadComboBoxItem();
            item_0.Content = app.nucore.lang.GetLabel(LabelID.ID_U1_SMOOTH_TRANSITION);
            item_0.Tag = 0;
            cmb.Items.Add(item_0);
            RadComboBoxItem item_1 = new RadComboBoxItem();
            item_1.Content = app.nucore.lang.GetLabel(LabelID.ID_U1_MONO_SUB);
            item_1.Tag = 1;
            cmb.Items.Add(item_1);
            RadComboBoxItem item_2 = new RadComboBoxItem();
            item_2.Content = app.nucore.lang.GetLabel(LabelID.ID_U1_STEREO_SUB);
            item_2.Tag = 2;
            cmb.Items.Add(item_2);
            RadComboBoxItem item_3 = new RadComboBoxItem();
            item_3.Content = app.nucore.lang.GetLabel(LabelID.ID_U1_UMP);
            item_3.Tag = 3;
            cmb.Items.Add(item_3);
        }

        /// <summary>
        /// Relabels the three existing bass-range items without touching their Tags 0 to 2, so the
        /// stored BassRangeVal keeps its selection. Every model value other than sub uses the
        /// wide/medium/narrow texts. CreateComboBox must already have created the three items, or
        /// the indexers throw.
        /// </summary>
        void UpdateCmbBassRangeString(ModelLFRange model)
        {
            App app = ((App)Application.Current);

            if (model == ModelLFRange.sub)
            {
                ((RadComboBoxItem)CMB_bassrange.Items[0]).Content = app.nucore.lang.GetLabel(LabelID.LBL_LOW_CUTOFF_FREQ);
                ((RadComboBoxItem)CMB_bassrange.Items[1]).Content = app.nucore.lang.GetLabel(LabelID.LBL_MID_CUTOFF_FREQ);
                ((RadComboBoxItem)CMB_bassrange.Items[2]).Content = app.nucore.lang.GetLabel(LabelID.LBL_UMP);
            }
            else
            {
                ((RadComboBoxItem)CMB_bassrange.Items[0]).Content = app.nucore.lang.GetLabel(LabelID.LBL_WIDE);
                ((RadComboBoxItem)CMB_bassrange.Items[1]).Content = app.nucore.lang.GetLabel(LabelID.LBL_MEDIUM);
                ((RadComboBoxItem)CMB_bassrange.Items[2]).Content = app.nucore.lang.GetLabel(LabelID.LBL_NARROW);
            }
        }

        /// <summary>
        /// Collapses the whole panel when DeviceList is empty. Otherwise it loads values first and
        /// sets visibility afterwards, because UpdateUI_Common fills sub_model and sys_type, which
        /// the visibility rules read.
        /// </summary>
        public void UpdateUI(bool isGroup)
        {
            App app = ((App)System.Windows.Application.Current);
            int mem = app.nucore.CurrLiveMem;

            if (DeviceList.Count == 0)
            {
                PNL_main.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            else
            {
                PNL_main.Visibility = System.Windows.Visibility.Visible;
            }

            UpdateUI_Common(isGroup);

            //Standby - AllOnOff
            BTN_gotostandby.IsEnabled = DeviceList[0].device.IsReal;
            
            // Any list of more than one device uses the group layout, whatever isGroup says.
            if (DeviceList.Count > 1)
            {
                // Counts bass devices and devices that are neither bass nor T40 models. Non-bass
                // T40 devices fall into neither counter.
                int bhedd_grp_bass_cnt = 0;
                int bhedd_grp_non_bass_cnt = 0;
                foreach(DeviceElemInfo dev in DeviceList)
                {
                    if (dev.device.IsSOLNEREXBass)
                    {
                        bhedd_grp_bass_cnt++;
                        continue;
                    }
                    else if(!dev.device.IsHEDDT40Model)
                    {
                        bhedd_grp_non_bass_cnt++;
                        continue;
                    }
                }

                // True only when every listed device is a non-bass, non-T40 model. For example,
                // two such speakers give 2 == 2, but adding one T40 device makes the test false.
                bool bhedd_non_bass_T40_grp = (bhedd_grp_non_bass_cnt == DeviceList.Count);
                
                LBL_settings_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_UI_SETTINGS);

                UpdateCmbBassRangeString(ModelLFRange.spekaer);

                // In groups, shelving shows only when sub_model's integer value is -1 and the
                // system type is not T40. Balance, cutoff and sub/sat panels are tied to MK2_wXLR,
                // and the T40 panels to T40.
                PNL_shelving.Visibility = ((int)sub_model == -1 && sys_type != SysTypeEnum.T40) ? Visibility.Visible : Visibility.Collapsed;
                PNL_SatOffsetBalance_group.Visibility = (sys_type == SysTypeEnum.MK2_wXLR) ? Visibility.Visible : Visibility.Collapsed;
                PNL_desktopEQ.Visibility = ((sys_type != SysTypeEnum.MK2_wXLR) || bhedd_non_bass_T40_grp) ? Visibility.Visible : Visibility.Collapsed;
                PNL_ADmode.Visibility = Visibility.Visible;
                PNL_cutoff_group.Visibility = (sys_type == SysTypeEnum.MK2_wXLR) ? Visibility.Visible : Visibility.Collapsed;
                PNL_bassrange.Visibility = (bhedd_non_bass_T40_grp || bhedd_grp_bass_cnt == DeviceList.Count) ? Visibility.Visible : Visibility.Collapsed;
                PNL_phase.Visibility = (sys_type == SysTypeEnum.MK2_wXLR || (bhedd_grp_bass_cnt == DeviceList.Count)) ? Visibility.Visible : Visibility.Collapsed;
                PNL_subsat_group.Visibility = (sys_type == SysTypeEnum.MK2_wXLR) ? Visibility.Visible : Visibility.Collapsed;
                PNL_T40Ctrl_onGroup.Visibility = (sys_type == SysTypeEnum.T40) ? Visibility.Visible : Visibility.Collapsed;
                PNL_T40SubImage.Visibility = (sys_type == SysTypeEnum.T40) ? Visibility.Visible : Visibility.Collapsed;

                //invisible items
                PNL_inswitch.Visibility = Visibility.Hidden;
                // These are Hidden rather than Collapsed, so they keep their space in the
                // StackPanel.
                PNL_SatOffsetXover.Visibility = Visibility.Hidden;
                PNL_T40BassTuning.Visibility = Visibility.Hidden;
                PNL_cop.Visibility = Visibility.Hidden;
                PNL_CoP_T40Sub.Visibility = Visibility.Hidden;
                PNL_ExtQuantity.Visibility = Visibility.Hidden;
            }
            else
            {
                // Single bass device: shows the crossover, delay, phase, input and CoP panels and
                // hides the speaker-only shelving and desktop EQ panels.
                if (DeviceList[0].device.IsSOLNEREXBass)//SOLNEREX sub mode
                {
                    LBL_settings_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_SUB_SETTINGS);
                    UpdateCmbBassRangeString(ModelLFRange.sub);

                    PNL_shelving.Visibility = Visibility.Hidden;
                    PNL_desktopEQ.Visibility = Visibility.Hidden;
                    PNL_phase.Visibility = Visibility.Visible;
                    PNL_SatOffsetXover.Visibility = Visibility.Visible;
                    PNL_ADmode.Visibility = Visibility.Visible;
                    PNL_inswitch.Visibility = Visibility.Visible;
                    PNL_bassrange.Visibility = Visibility.Visible;
                    PNL_cop.Visibility = Visibility.Visible;
                    PNL_cutoff_group.Visibility = Visibility.Hidden;
                    PNL_SatOffsetBalance_group.Visibility = Visibility.Hidden;
                    PNL_subsat_group.Visibility = Visibility.Hidden;
                    PNL_CoP_T40Sub.Visibility = Visibility.Hidden;
                    PNL_ExtQuantity.Visibility = Visibility.Hidden;
                    PNL_T40BassTuning.Visibility = Visibility.Hidden;
                    PNL_T40Ctrl_onGroup.Visibility = Visibility.Hidden;
                    PNL_T40SubImage.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Single non-bass device: T40 models get the T40 bass-range texts and the
                    // lineariser combo with no CoP panel; other models get the CoP panel and the
                    // clickable lineariser text.
                    LBL_settings_header.Text = app.nucore.lang.GetLabel(LabelID.ID_U1_SUB_SETTINGS);

                    UpdateCmbBassRangeString((DeviceList[0].device.HEDDdevModel == SOLNEREXModel.Type40) ? ModelLFRange.T40 : ModelLFRange.spekaer);

                    PNL_shelving.Visibility = Visibility.Visible;
                    PNL_desktopEQ.Visibility = Visibility.Visible;
                    PNL_phase.Visibility = Visibility.Hidden;
                    PNL_SatOffsetXover.Visibility = Visibility.Hidden;
                    PNL_ADmode.Visibility = Visibility.Visible;
                    PNL_inswitch.Visibility = Visibility.Visible;
                    PNL_bassrange.Visibility = Visibility.Visible;
                    PNL_cop.Visibility = (DeviceList[0].device.HEDDdevModel == SOLNEREXModel.Type40) ? Visibility.Collapsed : Visibility.Visible;
                    PNL_cutoff_group.Visibility = Visibility.Hidden;
                    CMB_lineariser_T40.Visibility = (DeviceList[0].device.HEDDdevModel == SOLNEREXModel.Type40) ? Visibility.Visible : Visibility.Collapsed;
                    TXT_lineariser.Visibility = (DeviceList[0].device.HEDDdevModel == SOLNEREXModel.Type40) ? Visibility.Collapsed : Visibility.Visible;
                    PNL_SatOffsetBalance_group.Visibility = Visibility.Hidden;
                    PNL_subsat_group.Visibility = Visibility.Hidden;
                    PNL_CoP_T40Sub.Visibility = Visibility.Hidden;
                    PNL_ExtQuantity.Visibility = Visibility.Hidden;
                    PNL_T40BassTuning.Visibility = Visibility.Hidden;
                    PNL_T40Ctrl_onGroup.Visibility = Visibility.Hidden;
                    PNL_T40SubImage.Visibility = Visibility.Hidden;

                    // Only this path configures the shelving ranges; the flag in SetShelvingRange
                    // stops later calls from repeating the work.
                    SetShelvingRange();
                }
            }
            // Runs for both group and single layouts, after UpdateUI_Common has set LatencyVal.
            SetLatencyRange();
            TXT_DAgain.HideTrailingZeros = !bUseFloatVolume;
        }

        /// <summary>
        /// Standby delay in seconds, built from the selected minutes Tag. With nothing selected it
        /// is 0.
        /// </summary>
        public double StandbyTime
        {
            get
            {
                double hour = 0;
                double min = 0;
                var selItem = ((RadComboBoxItem)CMB_standby_tostandby.SelectedItem);

                if (selItem != null)
                    hour = (int)selItem.Tag;

                return (hour * 60) + min;
            }

            set
            {
                bSuppressNotifications = true;

                // Converts seconds to minutes and picks the first item whose Tag is at least that.
                // For example, 1200 s gives 20 and selects "30 min"; anything above 3600 s matches
                // nothing and falls back to the first item.
                double time_new = (int)(value / 60); //hour

                bool bSet = false;
                foreach (RadComboBoxItem cbItem in CMB_standby_tostandby.Items)
                {
                    if ((int)cbItem.Tag >= time_new)
                    {
                        CMB_standby_tostandby.SelectedItem = cbItem;
                        bSet = true;
                        break;
                    }
                }
                if (!bSet)
                {
                    CMB_standby_tostandby.SelectedIndex = 0;
                }
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// 1 is shown as On and anything else as Off. The setter only updates the text;
        /// StandByClick sends the change.
        /// </summary>
        public int StandbyVal
        {
            get
            {
                return standbyval;
            }
            set
            {
                bSuppressNotifications = true;
                standbyval = value;

                if (standbyval == 1)
                    TXT_standby.Text = "On";
                else
                    TXT_standby.Text = "Off";
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Selects the CMB_ADmode item whose Tag equals the value. An unmatched value leaves the
        /// previous selection in place while adgainval still changes.
        /// </summary>
        public int ADGainVal
        {
            get
            {
                return adgainval;
            }
            set
            {
                bSuppressNotifications = true; 
                adgainval = value;
                foreach (RadComboBoxItem cbItem in CMB_ADmode.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_ADmode.SelectedItem = cbItem;
                        break;
                    }
                }
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Returns the available_cutoff index for the frequency typed in the group box when the
        /// balance group panel is visible, otherwise in the single box. An empty box counts as the
        /// lowest entry.
        /// </summary>
        public int CutOffPos
        {
            get
            {
                int new_hz = 0;

                if (PNL_SatOffsetBalance_group.IsVisible)
                {
                    new_hz = (int)(TXT_cutoff_group.Value.HasValue ? TXT_cutoff_group.Value.Value : available_cutoff[0]);
                }
                else
                {
                    new_hz = (int)(TXT_cutoff.Value.HasValue ? TXT_cutoff.Value.Value : available_cutoff[0]);
                }

                // When the typed value is above the entry at the stored position, the value rounds
                // up to the next listed entry, scanning down from the second-last entry. For
                // example, position 4 (80) with 85 typed returns 5 (90); a value above 120 returns
                // the last index.
                if (available_cutoff[cutOffPos] < new_hz)
                {
                    //search ascending
                    for (int i = (available_cutoff.Count - 2); i >= 0; --i)
                    {
                        if (new_hz == available_cutoff[i])
                        {
                            return i;
                        }
                        else if (new_hz > available_cutoff[i])
                        {
                            return (i + 1);
                        }
                    }
                    return (available_cutoff.Count - 1);
                }

                //search descending
                for (int i = (available_cutoff.Count - 1); i >= 0; --i)
                {
                    // Otherwise the value rounds down to the largest entry not above it. For
                    // example, 75 returns 3 (70), and anything below 40 returns 0.
                    if (new_hz >= available_cutoff[i])
                    {
                        return i;
                    }
                }
                return 0;
            }

            set
            {
                bSuppressNotifications = true;

                // Out-of-range indices fall back to 0 rather than being clamped, so -1 or 9 both
                // show 40 Hz.
                int list_num = 0;
                if (value >= 0 && value < available_cutoff.Count)
                    list_num = value;

                TXT_cutoff.Value = available_cutoff[list_num];
                SLD_cutoff.Value = list_num;

                TXT_cutoff_group.Value = available_cutoff[list_num];

                // Stored only here, under suppression, so later getter calls round relative to the
                // last applied position.
                cutOffPos = list_num;
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Maps the T40 shelving frequency box to an available_cutoff index with the same round-up
        /// and round-down search as CutOffPos. It reads the group box when PNL_T40Ctrl_onGroup is
        /// visible.
        /// </summary>
        public int T40BassTuningFreq
        {
            get
            {
                int new_hz = 0;

                if (PNL_T40Ctrl_onGroup.IsVisible)
                {
                    new_hz = (int)(TXT_T40ShFreq_group.Value.HasValue ? TXT_T40ShFreq_group.Value.Value : available_cutoff[0]);
                }
                else
                {
                    new_hz = (int)(TXT_T40ShFreq.Value.HasValue ? TXT_T40ShFreq.Value.Value : available_cutoff[0]);
                }

                if (available_cutoff[cutOffPos] < new_hz)
                {
                    //search ascending
                    for (int i = (available_cutoff.Count - 2); i >= 0; --i)
                    {
                        if (new_hz == available_cutoff[i])
                        {
                            return i;
                        }
                        else if (new_hz > available_cutoff[i])
                        {
                            return (i + 1);
                        }
                    }
                    return (available_cutoff.Count - 1);
                }

                //search descending
                for (int i = (available_cutoff.Count - 1); i >= 0; --i)
                {
                    if (new_hz >= available_cutoff[i])
                    {
                        return i;
                    }
                }
                return 0;
            }

            set
            {
                bSuppressNotifications = true;

                // As in CutOffPos, an out-of-range index selects 40 Hz. The slider gets the index
                // and both boxes get the Hz value.
                int list_num = 0;
                if (value >= 0 && value < available_cutoff.Count)
                    list_num = value;

                TXT_T40ShFreq.Value = available_cutoff[list_num];
                TXT_T40ShFreq_group.Value = available_cutoff[list_num];
                SLD_T40ShFreq.Value = list_num;
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Stores the index and selects the combo item whose Tag is the matching angle. An index at
        /// or past the end of the list selects the 0° item; for example, 5 shows 0°.
        /// </summary>
        public int PhasePosVal
        {
            get
            {
                return phasepos;
            }
            set
            {
                bSuppressNotifications = true;
                phasepos = value;

                int phase_angle = 0;

                if (phasepos < available_phase.Count)
                    phase_angle = available_phase[phasepos];

                foreach (RadComboBoxItem cbItem in CMB_phase.Items)
                {
                    if ((int)cbItem.Tag == phase_angle)
                    {
                        CMB_phase.SelectedItem = cbItem;
                        break;
                    }
                }

                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// An empty box reads as 0 dB. The setter writes only the box, and SLD_gainlow follows it
        /// through its two-way binding.
        /// </summary>
        public double ShelvGainLowVal
        {
            get
            {
                if (!TXT_gainlow.Value.HasValue)
                    return 0;

                return TXT_gainlow.Value.Value;
            }
            set
            {
                bSuppressNotifications = true;
                TXT_gainlow.Value = value;
                bSuppressNotifications = false;
            }
        }

        public double ShelvGainHighVal
        {
            get
            {
                if (!TXT_gainhigh.Value.HasValue)
                    return 0;

                return TXT_gainhigh.Value.Value;
            }
            set
            {
                bSuppressNotifications = true;
                TXT_gainhigh.Value = value;
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Writes only the display text and the T40 combo's selection; SetLineariser is what sends
        /// the value.
        /// </summary>
        public int LineariserVal
        {
            get
            {
                return lineariserval;
            }
            set
            {
                bSuppressNotifications = true;

                lineariserval = value;
                if (lineariserval == 0)
                    TXT_lineariser.Text = "On";
                else
                    TXT_lineariser.Text = "Off";
                foreach (RadComboBoxItem cbItem in CMB_lineariser_T40.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_lineariser_T40.SelectedItem = cbItem;
                        break;
                    }
                }

                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Only updates the combo selection. SetBassModeVal reads the old value before it assigns
        /// the new one, to pick its message.
        /// </summary>
        public int BassModeVal
        {
            get
            {
                return bassmodeval;
            }
            set
            {
                bSuppressNotifications = true;
                bassmodeval = value;
                foreach (RadComboBoxItem cbItem in CMB_cop.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_cop.SelectedItem = cbItem;
                        break;
                    }
                }
                bSuppressNotifications = false;
            }
        }

        public int BassRangeVal
        {
            get
            {
                return bassrangeval;
            }
            set
            {
                bSuppressNotifications = true;
                bassrangeval = value;
                foreach (RadComboBoxItem cbItem in CMB_bassrange.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_bassrange.SelectedItem = cbItem;
                        break;
                    }
                }
                bSuppressNotifications = false;
            }
        }

        public int ExtQuantityVal
        {
            get
            {
                return extquantity;
            }
            set
            {
                bSuppressNotifications = true;
                extquantity = value;
                foreach (RadComboBoxItem cbItem in CMB_ExtQuantity.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_ExtQuantity.SelectedItem = cbItem;
                        break;
                    }
                }
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Tags 0 to 3 match inputs 1 to 4, and slot 6 of curr_asterisk_pos stores the value + 1.
        /// </summary>
        public int INSwitchVal
        {
            get
            {
                return inswitchval;
            }
            set
            {
                bSuppressNotifications = true;
                inswitchval = value;
                foreach (RadComboBoxItem cbItem in CMB_inswitch.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_inswitch.SelectedItem = cbItem;
                        break;
                    }
                }
                bSuppressNotifications = false;
            }
        }

        public int DesktopEQVal
        {
            get
            {
                return desktopeqval;
            }
            set
            {
                bSuppressNotifications = true;
                desktopeqval = value;
                foreach (RadComboBoxItem cbItem in CMB_desktopeq.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_desktopeq.SelectedItem = cbItem;
                        break;
                    }
                }
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Selects in the single-device CMB_CoP_T40Sub; the per-device combos in T40SubList are set
        /// separately.
        /// </summary>
        public int CoPT40SubVal
        {
            get
            {
                return copT40subval;
            }
            set
            {
                bSuppressNotifications = true;
                copT40subval = value;

                foreach (RadComboBoxItem cbItem in CMB_CoP_T40Sub.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_CoP_T40Sub.SelectedItem = cbItem;
                        break;
                    }
                }

                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Rounds Volume, clamps it to -12..12 and shifts it to 0..24 for slot 0. For example, -3.4
        /// gives -3 and index 9, stored as 10, which UpdateUI_Common reads back as 10 - 1 - 12 =
        /// -3.
        /// </summary>
        public int VolumeIdx
        {
            get
            {
                int volume = (int)Math.Round(Volume);
                if (volume > 12)
                    volume = 12;
                if (volume < -12)
                    volume = -12;
                return (volume + 12);
            }
        }

        /// <summary>
        /// The fader slider is bound two-way to TXT_DAgain, so setting the box moves the slider. An
        /// empty box reads as 0.
        /// </summary>
        public double Volume
        {
            get
            {
                if (!TXT_DAgain.Value.HasValue)
                    return 0;

                return TXT_DAgain.Value.Value;
            }
            set
            {

                bSuppressNotifications = true;
                TXT_DAgain.Value = value;
                bSuppressNotifications = false;
            }
        }

        public double DelayVal
        {
            get
            {
                if (!TXT_delay.Value.HasValue)
                    return 0;

                return TXT_delay.Value.Value;
            }
            set
            {
                bSuppressNotifications = true;
                TXT_delay.Value = value;
                bSuppressNotifications = false;
            }
        }

        public int SubSat
        {
            get
            {
                return subsat;
            }
            set
            {
                bSuppressNotifications = true;
                subsat = value;
                foreach (RadComboBoxItem cbItem in CMB_subsat_group.Items)
                {
                    if ((int)cbItem.Tag == value)
                    {
                        CMB_subsat_group.SelectedItem = cbItem;
                        break;
                    }
                }
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// Setting the value recomputes the position; for example, -2 gives position 4. The cast
        /// truncates toward zero, so -2.7 also gives 4.
        /// </summary>
        public double BalanceVal
        {
            get
            {
                return balanceVal;
            }
            set
            {
                balanceVal = value;
                BalancePos = (int)value + 6;
            }
        }

        /// <summary>
        /// Updates the label text and slider from balance_labels. A position outside 0 to 12 throws
        /// from the list indexer, so callers clamp first, as SetSubSatBalance does.
        /// </summary>
        public int BalancePos
        {
            get
            {
                return balancePos;
            }
            set
            {
                bSuppressNotifications = true;

                balancePos = value;

                balanceVal = value - 6.0;

                TXT_balance_group.Text = balance_labels[balancePos];

                SLD_balance_group.Value = balancePos;

                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// The getter converts the box's milliseconds to samples. The setter converts samples to
        /// milliseconds using the current device's real sample rate.
        /// </summary>
        public double LatencyVal
        {
            get
            {
                return Utility.ConvertDelay(UMType.msec, (TXT_latency_msec.Value.HasValue ? TXT_latency_msec.Value.Value : 0), UMType.samples, 0);
            }
            set
            {
                bSuppressNotifications = true;
                int sample_rate = ((App)Application.Current).nucore.CurrentDevice.GetSampleRate(FSSRGet.RealVal);
                TXT_latency_msec.Value = Utility.ConvertDelay(UMType.samples, value, UMType.msec, sample_rate);
                bSuppressNotifications = false;
            }
        }

        /// <summary>
        /// An empty box is reverted to its previous value and the change is not applied here.
        /// </summary>
        void TXT_latency_msec_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            SetLatencyVal(TXT_latency_msec.Value.Value, UMType.msec);
        }

        private void TXT_gainlow_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            // Used by both TXT_gainlow and TXT_T40ShGain, so either box writes the low shelf of
            // every non-bass device.
            SetShelvGainVal(m.Value.Value, bLow: true);
        }

        private void TXT_T40ShGain_group_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            // Group T40 box: only T40_Sub devices receive the low shelf.
            SetShelvGainVal(m.Value.Value, bLow: true, target_model: SOLNEREXModel.Type40Sub);
        }

        private void TXT_gainhigh_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            SetShelvGainVal(m.Value.Value, bLow: false);
        }

        private void TXT_gainhigh_group_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            // Only devices whose model is T40 receive the high shelf from this box.
            SetShelvGainVal(ShelvGainHighVal, bLow: false, target_model: SOLNEREXModel.Type40);
        }

        private void TXT_DAgain_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            // SetVolumeVal reads Volume, which already holds the box's new value.
            SetVolumeVal();
        }

        private void TXT_delay_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            // Shared by TXT_delay and TXT_delay_group through the XAML.
            SetDelay(DelayVal);
        }

        private void TXT_balance_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            SetSubSatBalance(m.Value.Value);
        }

        private void TXT_cutoff_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            // Converts the typed Hz to a list index through CutOffPos before sending, so a typed
            // value rounds to an available frequency.
            SetCutOffFreq(CutOffPos);
        }

        private void SLD_cutoff_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (bSuppressNotifications)
                return;

            CustomControlLibrary.CustomSlider m = sender as CustomControlLibrary.CustomSlider;

            if (m == null)
                return;

            // The slider value is already an index into available_cutoff.
            SetCutOffFreq((int)m.Value);
        }


        private void TXT_T40ShFreq_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadNumericUpDown m = sender as RadNumericUpDown;

            if (m == null)
                return;

            if (m.Value.HasValue == false)
            {
                m.Value = e.OldValue;
                return;
            }

            SetT40ShFreq(T40BassTuningFreq);
        }

        private void SLD_T40ShFreq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (bSuppressNotifications)
                return;

            CustomControlLibrary.CustomSlider m = sender as CustomControlLibrary.CustomSlider;

            if (m == null)
                return;

            SetT40ShFreq((int)m.Value);
        }

        private void SLD_balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (bSuppressNotifications)
                return;

            CustomControlLibrary.CustomSlider m = sender as CustomControlLibrary.CustomSlider;

            if (m == null)
                return;

            // Rounds the slider to the nearest step and re-centres it; for example, 3.6 becomes 4,
            // which is a balance of -2.
            int newVal = (int)Math.Floor(0.5 + m.Value);
            SetSubSatBalance(newVal - 6.0);
        }

        private void BTN_gotostandby_Click(object sender, RoutedEventArgs e)
        {
            GoToStandbyClick();
        }

        /// <summary>
        /// Opens the group PEQ view for the first listed device only.
        /// </summary>
        private void BTN_peq_Click(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).nucore.MainWin.DoShowGroupPEqButton(DeviceList[0]);
        }

        #region EventHandlers
        /// <summary>
        /// Clicking the lineariser text toggles between 0 and 1.
        /// </summary>
        private void MLT_linearise_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            LineariserClick();
        }

        private void CMB_lineariser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            if (CMB_lineariser_T40.SelectedItem == null)
                return;

            var comboItem = CMB_lineariser_T40.SelectedItem as RadComboBoxItem;

            if (comboItem == null)
                return;

            SetLineariser((int)comboItem.Tag);
        }

        private void CMB_standby_tostandby_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            if (CMB_standby_tostandby.SelectedItem == null)
                return;

            var comboItem = CMB_standby_tostandby.SelectedItem as RadComboBoxItem;

            if (comboItem == null)
                return;

            // Passes seconds, the unit that SetStandbyTimeVal compares with tostandby_time.
            SetStandbyTimeVal(StandbyTime);
        }

        private void MLT_standby_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            StandByClick();
        }       

        private void CMB_cop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            var item = cmb.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;

            int newVal = (int)item.Tag;

            SetBassModeVal(newVal);
        }

		private void CMB_bassrange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (bSuppressNotifications)
				return;

			RadComboBox cmb = sender as RadComboBox;
			if (cmb == null)
				return;

			var item = cmb.SelectedItem as RadComboBoxItem;
			if (item == null)
				return;

			int newVal = (int)item.Tag;
            SetBassRangeVal(newVal);
		}

		private void CMB_ExtQuantity_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (bSuppressNotifications)
				return;

			RadComboBox cmb = sender as RadComboBox;
			if (cmb == null)
				return;

			var item = cmb.SelectedItem as RadComboBoxItem;
			if (item == null)
				return;

			int newVal = (int)item.Tag;
			SetExtQuantityVal(newVal);
		}

		private void CMB_inswitch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            var item = cmb.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;

            int newVal = (int)item.Tag;

            SetInputSwitchVal(newVal);
        }

        private void CMB_ADmode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            var item = cmb.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;

            int newVal = (int)item.Tag;

            SetADmode(newVal);
        }

        private void CMB_desktopeq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            var item = cmb.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;

            int newVal = (int)item.Tag;

            SetDesktopEQVal(newVal);
        }

        private void CMB_CoP_T40Sub_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            var item = cmb.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;

            int newVal = (int)item.Tag;

            SetCoPT40SubVal(newVal);
        }

        /// <summary>
        /// Each templated combo is filled when it loads, under suppression so that filling does not
        /// send a value. Its selection is not set here.
        /// </summary>
        private void CMB_CoP_T40Sub_group_Loaded(object sender, RoutedEventArgs e)
        {
            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            bSuppressNotifications = true;
            CreateCoPT40SubCombo(cmb);
            bSuppressNotifications = false;
        }

        private void CMB_CoP_T40Sub_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            // The template's DataContext is the T40SubElem row, so the choice goes straight to
            // that one device rather than to the whole list.
            var t40sub = cmb.DataContext as T40SubElem;
            if (t40sub == null)
                return;

            t40sub.CoPIndex = cmb.SelectedIndex;

            SetDeviceCoPT40SubVal(t40sub.device, cmb.SelectedIndex);
        }

        private void CMB_phase_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            var item = cmb.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;

            int newVal = (int)item.Tag;

            SetPhase(newVal);
        }

        private void CMB_subsat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;

            var item = cmb.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;

            int newVal = (int)item.Tag;

            SetSubSatVal(newVal);
            // SetSubSatVal muted the master output; this timer lifts the mute after 500 ms. A new
            // timer is created for each selection.
            System.Timers.Timer mutetimer = new System.Timers.Timer();
            mutetimer.Interval = 500;
            mutetimer.Elapsed += RemoveMuteTimer;
            mutetimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread. It stops the timer so it fires once, then posts the unmute to
        /// the WPF dispatcher so that it runs on the UI thread.
        /// </summary>
        private void RemoveMuteTimer(Object sender, EventArgs e)
        {
            System.Timers.Timer t = (System.Timers.Timer)sender;
            t.Stop();

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => { OnRemoveMuteTimerElapsed(); }));
        }

        /// <summary>
        /// Delegates key handling for every numeric box to the main window.
        /// </summary>
        public void RadMaskedTextInput_KeyDown(object sender, KeyEventArgs e)
        {
            ((App)Application.Current).nucore.MainWin.RadMaskedTextInput_KeyDown(sender, e);
        }

        private void RadMaskedTextInput_LostFocus(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).nucore.MainWin.RadMaskedTextInput_LostFocus(sender, e);        
        }

        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        private ObservableCollection<T40SubElem> t40sub_list;
        /// <summary>
        /// Bound by the T40SubImage ItemsControl. UpdateUI_Common clears it but keeps the same
        /// collection, so the binding sees the change through the collection's own notifications.
        /// </summary>
        public ObservableCollection<T40SubElem> T40SubList
        {
            get { return t40sub_list; }
            set { t40sub_list = value; OnPropertyChanged(new PropertyChangedEventArgs("T40SubList")); }
        }

        #endregion

        /// <summary>
        /// Resets the model and system type and builds the fixed lookup tables. The cutoff list
        /// must stay ascending, because the CutOffPos search assumes that order.
        /// </summary>
        public void InitData()
        {
            sub_model = SOLNEREXModel.Unknown;
            sys_type = SysTypeEnum.other;
            
            T40SubList = new ObservableCollection<T40SubElem>();

            available_cutoff = new List<int>();
            available_cutoff.Add(40);
            available_cutoff.Add(50);
            available_cutoff.Add(60);
            available_cutoff.Add(70);
            available_cutoff.Add(80);
            available_cutoff.Add(90);
            available_cutoff.Add(100);
            available_cutoff.Add(120);
            available_cutoff.Add(200);

            balance_labels = new List<string>();
            balance_labels.Add("-6 dB Sub");
            balance_labels.Add("-5 dB Sub");
            balance_labels.Add("-4 dB Sub");
            balance_labels.Add("-3 dB Sub");
            balance_labels.Add("-2 dB Sub");
            balance_labels.Add("-1 dB Sub");
            balance_labels.Add("0 dB");
            balance_labels.Add("-1 db Sat");
            balance_labels.Add("-2 db Sat");
            balance_labels.Add("-3 db Sat");
            balance_labels.Add("-4 db Sat");
            balance_labels.Add("-5 db Sat");
            balance_labels.Add("-6 db Sat");

            available_phase = new List<int>();
            available_phase.Add(0);
            available_phase.Add(-90);
            available_phase.Add(-180);
            available_phase.Add(-270);
            
        }

        /// <summary>
        /// Reads device state into the controls: sub_model from the first bass device, float-volume
        /// support, latency from a group, and standby. It then loads either one device's values or
        /// a group's values taken from representative devices.
        /// </summary>
        void UpdateUI_Common(bool isGroup)
        {
            App app = ((App)Application.Current);

            sub_model = SOLNEREXModel.Unknown;

            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (dev.device.IsSOLNEREXBass)
                {
                    sub_model = dev.device.HEDDdevModel;
                    break;
                }
            }

            // One older device is enough to switch the whole panel to whole-step volume.
            bUseFloatVolume = true;
            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (dev.device.FWRevision < CommonDef.GetFWRevChange(RevChange.HEDDVOLUME_FLOAT))
                {
                    bUseFloatVolume = false;
                    break;
                }
            }

            //Latency
            int invalid_grp_id = -1;
            // The group returned for the first device supplies the shown latency. A null group
            // leaves the box unchanged.
            GroupPresetParams bottom_grp = app.nucore.GetGroupParams(DeviceList[0].device, true, ref invalid_grp_id);
            if (bottom_grp != null)
            {
                LatencyVal = bottom_grp.group_delay.delay_time;
            }


            //Standby
            StandbyTime = DeviceList[0].device.devinfo.audio_settings.standby.tostandby_time;
            StandbyVal = (app.nucore.CurrentDevice.devinfo.audio_settings.standby.bEnable) ? 1 : 0;

            // Single device, not in group mode: each slot of curr_asterisk_pos is read back as
            // value - 1, gains as value - 5, and volume as value - 13.
            if (!isGroup && DeviceList.Count == 1)
            {
                DeviceParams dev = DeviceList[0].device;
                int orderFromBottom = DeviceList[0].device.GetSOLNEREXSystemGroupIdx();
                if (dev.extHWctr.volume_onCB.HasValue == true)
                {
                    // Whole-step firmware rounds the stored value. With float volume, a device
                    // whose GetSOLNEREXSystemGroupIdx is not 0 shows its own volume_device instead
                    // of the combined volume_onCB.
                    double volVal = dev.extHWctr.volume_onCB.Value; //Round if FW ver < 1.3.3
                    if (!bUseFloatVolume)
                        volVal = Math.Round(volVal);
                    else
                    {
                        if (orderFromBottom != 0)
                            volVal = dev.extHWctr.volume_device;
                    }
                    Volume = volVal;
                }
                else
                {
                    // Without a stored float volume, slot 0 holds the index + 1; for example, 10
                    // gives -3.
                    Volume = dev.extHWctr.curr_asterisk_pos[0] - 1 - 12;
                }
                LineariserVal = dev.extHWctr.curr_asterisk_pos[1] - 1;
                BassModeVal = dev.extHWctr.curr_asterisk_pos[2] - 1;
                INSwitchVal = dev.extHWctr.curr_asterisk_pos[6] - 1;
                ADGainVal = dev.extHWctr.curr_asterisk_pos[7] - 1;
                ExtQuantityVal = dev.extHWctr.curr_asterisk_pos[5] - 1;
                // Slot 5 feeds both ExtQuantityVal and BassRangeVal. UpdateAndSendHWPreset writes
                // it back from ExtQuantityVal for T40_Sub devices and from BassRangeVal otherwise.
                BassRangeVal = dev.extHWctr.curr_asterisk_pos[5] - 1;

                if (dev.IsSOLNEREXBass)//SOLNEREX sub mode
                {
                    // Bass devices keep the delay in slot 3 as half-millisecond steps offset by 5;
                    // for example, 8 gives 1.5 ms.
                    DelayVal = (dev.extHWctr.curr_asterisk_pos[3] - 5) / 2.0;
                    // Slot 4 is 1-based. A 0 is treated as the first entry and values past the
                    // list clamp to the last; for example, 5 gives index 4 (80 Hz).
                    if (dev.extHWctr.curr_asterisk_pos[4] >= available_cutoff.Count)
                        CutOffPos = (available_cutoff.Count - 1);
                    else if (dev.extHWctr.curr_asterisk_pos[4] == 0)
                        CutOffPos = 0;
                    else
                        CutOffPos = dev.extHWctr.curr_asterisk_pos[4] - 1;
                    // Slot 8 holds the phase index + 1 for bass devices.
                    PhasePosVal = dev.extHWctr.curr_asterisk_pos[8] - 1;
                }
                else
                {
                    // Non-bass devices keep the low shelf gain in slot 3 offset by 5; for example,
                    // 3 gives -2 dB.
                    ShelvGainLowVal = dev.extHWctr.curr_asterisk_pos[3] - 5;

                    if (dev.HEDDdevModel == SOLNEREXModel.Type40Sub)
                    {
                        // T40_Sub devices keep their CoP choice in slot 8 and the tuning index in
                        // slot 4, clamped the same way as the cutoff.
                        this.CoPT40SubVal = dev.extHWctr.curr_asterisk_pos[8] - 1;

                        if (dev.extHWctr.curr_asterisk_pos[4] >= available_cutoff.Count)
                            T40BassTuningFreq = (available_cutoff.Count - 1);
                        else if (dev.extHWctr.curr_asterisk_pos[4] == 0)
                            T40BassTuningFreq = 0;
                        else
                            T40BassTuningFreq = dev.extHWctr.curr_asterisk_pos[4] - 1;
                    }
                    else 
                    {
                        // Other speakers keep desktop EQ in slot 8 and the high shelf gain in slot
                        // 4, offset by 5.
                        DesktopEQVal = dev.extHWctr.curr_asterisk_pos[8] - 1;
                        ShelvGainHighVal = dev.extHWctr.curr_asterisk_pos[4] - 5;
                    }
                }
            }
            else if (isGroup && DeviceList.Count > 0)
            {
                // back ends as the last bass device in the list and up as the first non-bass
                // device. With no bass device, up serves as both, and an empty choice stops
                // loading.
                DeviceParams back = null;
                DeviceParams up = null;
                T40SubList.Clear();

                foreach (var dev in DeviceList)
                {
                    if (dev.device.IsSOLNEREXBass) back = dev.device;
                    else if (up == null) up = dev.device;
                }
                if (back == null) back = up;
                if (back == null) return;

                // bSys_wXLR on the representative device decides between MK2_wXLR and other, which
                // UpdateUI then uses to choose the group panels.
                if (back.extHWctr.bSys_wXLR)
                    sys_type = SysTypeEnum.MK2_wXLR;
                else
                    sys_type = SysTypeEnum.other;

                if (back.extHWctr.volume_onCB.HasValue == true)
                {
                    double volVal = back.extHWctr.volume_onCB.Value; //Round if FW ver < 1.3.3
                    if (!bUseFloatVolume)
                        volVal = Math.Round(volVal);
                    else
                    {
                        // With float volume the group shows the shared volume_group, not the
                        // device's combined volume.
                        volVal = back.extHWctr.volume_group;
                    }
                    Volume = volVal;
                }
                else
                {
                    Volume = back.extHWctr.curr_asterisk_pos[0] - 1 - 12;
                }

                LineariserVal = back.extHWctr.curr_asterisk_pos[1] - 1;
                BassModeVal = back.extHWctr.curr_asterisk_pos[2] - 1;
                ADGainVal = back.extHWctr.curr_asterisk_pos[7] - 1;
                DelayVal = (back.extHWctr.curr_asterisk_pos[3] - 5) / 2.0;

                if (sys_type == SysTypeEnum.T40)
                {
                    T40BassTuningFreq = back.extHWctr.curr_asterisk_pos[4] - 1;
                    this.CoPT40SubVal = back.extHWctr.curr_asterisk_pos[8] - 1;
                    ShelvGainLowVal = back.extHWctr.curr_asterisk_pos[3] - 5;
                }
                else
                {
                    CutOffPos = back.extHWctr.curr_asterisk_pos[4] - 1;
                    PhasePosVal = back.extHWctr.curr_asterisk_pos[8] - 1;
                }
                // SubSat comes from the representative device's back-panel state, through its own
                // mapping.
                this.SubSat = back.BackPanelhedd_SubSat2Pos();
                BassRangeVal = back.extHWctr.curr_asterisk_pos[5] - 1;
                ExtQuantityVal = back.extHWctr.curr_asterisk_pos[5] - 1;
                // The cast drops the fraction before BalanceVal recomputes the slider position.
                BalanceVal = (int)back.extHWctr.subsat_balance;

                // Shelving and desktop EQ come from the first non-bass device. When no bass device
                // exists, up and back are the same device.
                if (up != null)
                {
                    if (sys_type != SysTypeEnum.T40)
                        ShelvGainLowVal = up.extHWctr.curr_asterisk_pos[3] - 5;
                    ShelvGainHighVal = up.extHWctr.curr_asterisk_pos[4] - 5;
                    DesktopEQVal = up.extHWctr.curr_asterisk_pos[8] - 1;
                }
            }
        }

        /// <summary>
        /// After a Yes/No confirmation that lists the device descriptions, resets the panel values,
        /// then rewrites each device's EQ, crossover, delay, input, preset slots and group PEQ.
        /// </summary>
        public void RestoreToDefault()
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;

            if (DeviceList.Count == 0)
                return;

            string devStr = string.Empty;
            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (devStr != string.Empty)
                    devStr += "\n";

                devStr += dev.Description;
            }

            devStr += ":\n" + app.nucore.lang.GetMsg(MsgID.MSG_SNAPSHOT_RESET);
            MessageBoxResult result = app.nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.YesNo, devStr);

            if (result != MessageBoxResult.Yes)
                return;

            // Panel values are reset first because the per-device writes and UpdateAndSendHWPreset
            // read them. For example, CutOffPos 4 selects 80 Hz and ADGainVal 2 selects the front
            // input.
            Volume = 0;
            LineariserVal = 0;
            BassModeVal = 0;
            ShelvGainLowVal = 0;
            ShelvGainHighVal = 0;
            BassRangeVal = 0;
            ExtQuantityVal = 0;
            ADGainVal = 2;
            DesktopEQVal = 0;
            CoPT40SubVal = 0;
            DelayVal = 0;
            CutOffPos = 4;
            T40BassTuningFreq = 4;

            foreach (DeviceElemInfo info in DeviceList)
            {
                // The device volume goes to 0 while the group part is kept, so volume_onCB ends up
                // equal to volume_group.
                info.device.extHWctr.volume_device = 0.0;
                info.device.extHWctr.volume_onCB = info.device.extHWctr.volume_device + info.device.extHWctr.volume_group;

                // Each block runs only when the device has parameters of that kind in the live
                // memory. Bass devices get phase 0, T40_Sub devices a 0 dB low shelf and the
                // default tuning frequency, and other devices both shelves at 0 dB.
                if (info.device.GetCurrentParams(mem, 0, ApplicationTab.eqout1) is EQChannelParams)
                {
                    if (info.device.IsSOLNEREXBass)
                    {
                        SetDevicePhase(info.device, 0);
                    }
                    else
                    {
                        SetDeviceShelvGainVal(info.device, 0, true);
                        if (info.device.HEDDdevModel == SOLNEREXModel.Type40Sub)
                            SetDeviceShelvFreqVal(info.device, T40BassTuningFreq);
                        else
                            SetDeviceShelvGainVal(info.device, 0, false);

                    }
                }

                if (info.device.GetCurrentParams(mem, 0, ApplicationTab.xover) is XOVERChannelParams)
                {
                    SetDeviceCutOffFreq(info.device, CutOffPos);
                }

                DelayChannelParams delayCH1 = info.device.GetCurrentParams(mem, 0, ApplicationTab.delayin) as DelayChannelParams;
                DelayChannelParams delayCH2 = info.device.GetCurrentParams(mem, 1, ApplicationTab.delayin) as DelayChannelParams;
                DelayChannelParams delayCH3 = info.device.GetCurrentParams(mem, 2, ApplicationTab.delayin) as DelayChannelParams;
                // Delay is reset only when all three delay channels exist, because SetDeviceDelay
                // writes channels 0 to 2.
                if ((delayCH1 != null) && (delayCH2 != null) && (delayCH3 != null))
                {
                    SetDeviceDelay(info.device, 0);
                }

                SetDeviceInputSwitchVal(info.device, 0);

                if (info.device.IsSOLNEREXBass)
                    SetDeviceSubSatVal(info.device, 0);

                // Undef rewrites all nine slots from the reset panel values and sends them to
                // online devices.
                UpdateAndSendHWPreset(info.device, SOLNEREXAsteriskCtrlID.ALL);

                // Enables EQ on the device's default group and sends that state before the PEQ
                // bands are cleared.
                int group_idx = info.GetDefaultGroupIdx();
                GroupPresetParams group = app.nucore.GetGroupParams(mem, group_idx);
                group.bEnableEQ = true;
                app.nucore.DSPSendCommand(group_idx + Defines.GROUPID_BASEIDX, false,//sendtoHW
                    (int)DevOpcode.GROUP_SET_ENABLE, mem, group_idx, 0, group, null);

                // Each of the group's nPEQ bands gets type 0 and gain 0 and is sent separately;
                // DesignEqBank then recomputes the group's filters.
                for (int band_id = 0; band_id < group.nPEQ; band_id++)
                {
                    group.group_peq[band_id].type = 0;
                    group.group_peq[band_id].gain = 0;
                    app.nucore.DSPSendCommand(group_idx + Defines.GROUPID_BASEIDX, false,//sendtoHW
                        (int)DevOpcode.GROUP_SET_PEQ, mem, group_idx, band_id, group.group_peq[band_id], null);
                }

                Utility.DesignEqBank(group);

                // Latency is cleared once per device through SetLatencyVal, which acts on the
                // current device or, for groups, on the devices that share its group.
                SetLatencyVal(0.0, UMType.msec);                    
                app.nucore.MainWin.UpdatePEQUI();
                app.nucore.SetUnsaved();
            }
        }

        /// <summary>
        /// Matches by serial number and renames only the first matching T40 sub row.
        /// </summary>
        public void UpdateUI_onDeviceNameChange(DeviceParams dev)
        {
            foreach (T40SubElem t40sub in T40SubList)
            {
                if (t40sub.device.SN == dev.SN)
                {
                    t40sub.Description = dev.Name;
                    return;
                }
            }
        }
        #region SetValues
        /// <summary>
        /// Copies panel values into the device's nine curr_asterisk_pos slots and sends them if the
        /// device is online. id selects one slot, and Undef writes all of them. Values are stored
        /// 1-based, with gains and delay offset by 5, so 0 dB is stored as 5.
        /// </summary>
        void UpdateAndSendHWPreset(DeviceParams dev, SOLNEREXAsteriskCtrlID id)
        {
            if (id == SOLNEREXAsteriskCtrlID.Volume || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                // Slot 0 holds VolumeIdx + 1, from 1 to 25. Whole-step firmware clears
                // volume_onCB, so the slot is the only record of the volume.
                dev.extHWctr.curr_asterisk_pos[0] = VolumeIdx + 1;
                if (!bUseFloatVolume) 
                    dev.extHWctr.volume_onCB = null;
            }

            if (id == SOLNEREXAsteriskCtrlID.Lineariser || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                dev.extHWctr.curr_asterisk_pos[1] = LineariserVal + 1;
            }

            if (id == SOLNEREXAsteriskCtrlID.BassMode || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                dev.extHWctr.curr_asterisk_pos[2] = BassModeVal + 1;
            }

            if (id == SOLNEREXAsteriskCtrlID.ShelvLow_or_Delay || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                // Slot 3 holds the delay for bass devices (1.5 ms becomes 8) and the low shelf
                // gain for others (-2 dB becomes 3). The cast truncates toward zero.
                if (dev.IsSOLNEREXBass)
                    dev.extHWctr.curr_asterisk_pos[3] = ((int)(DelayVal * 2)) + 5;
                else
                    dev.extHWctr.curr_asterisk_pos[3] = (int)ShelvGainLowVal + 5;
            }

            // Slot 4 means the cutoff index on bass devices, the T40 tuning index on T40_Sub
            // devices and the high shelf gain elsewhere, so the right id depends on the device
            // type.
            if (id == SOLNEREXAsteriskCtrlID.ShelvHigh_or_XoverFreq || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                if (dev.IsSOLNEREXBass)
                    dev.extHWctr.curr_asterisk_pos[4] = (int)(CutOffPos + 1);
                else if (dev.HEDDdevModel == SOLNEREXModel.Type40Sub)
                    dev.extHWctr.curr_asterisk_pos[4] = (int)(T40BassTuningFreq + 1);
                else
                    dev.extHWctr.curr_asterisk_pos[4] = ((int)ShelvGainHighVal + 5);
            }

            // Slot 5 is ExtQuantity on T40_Sub devices and bass range elsewhere.
            if (id == SOLNEREXAsteriskCtrlID.BassRange || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                if (dev.HEDDdevModel == SOLNEREXModel.Type40Sub)
                    dev.extHWctr.curr_asterisk_pos[5] = ExtQuantityVal + 1;
                else
                    dev.extHWctr.curr_asterisk_pos[5] = BassRangeVal + 1;
            }

            if (id == SOLNEREXAsteriskCtrlID.INSwitch || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                dev.extHWctr.curr_asterisk_pos[6] = INSwitchVal + 1;
            }

            if (id == SOLNEREXAsteriskCtrlID.ADGain || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                dev.extHWctr.curr_asterisk_pos[7] = ADGainVal + 1;
            }

            // Slot 8 carries phase on bass devices, CoP on T40_Sub devices and desktop EQ
            // elsewhere. SetPhase and SetCoPT40SubVal therefore pass DesktopEQ as their id.
            if (id == SOLNEREXAsteriskCtrlID.DesktopEQ_or_Phase || id == SOLNEREXAsteriskCtrlID.ALL)
            {
                if (dev.IsSOLNEREXBass)
                    dev.extHWctr.curr_asterisk_pos[8] = (int)(PhasePosVal + 1);
                else if (dev.HEDDdevModel == SOLNEREXModel.Type40Sub)
                    dev.extHWctr.curr_asterisk_pos[8] = (int)(CoPT40SubVal + 1);
                else
                    dev.extHWctr.curr_asterisk_pos[8] = DesktopEQVal + 1;
            }

            // Offline devices keep the new slot values in memory only.
            if (dev.IsOnline)
            {
                dev.StateMachine_SendCurrPot_forAsterisk_Init(FinalizeOpEnum.todo, 0, 0, null);
            }
        }

        /// <summary>
        /// A single device is always updated. In an MK2_wXLR group only bass devices receive the AD
        /// mode; in other groups every device does.
        /// </summary>
        private void SetADmode(int NewVal)
        {
            ADGainVal = NewVal;

            if (DeviceList.Count == 1)
            {
                UpdateAndSendHWPreset(DeviceList[0].device, SOLNEREXAsteriskCtrlID.ADGain);
            }
            else
            {
                foreach (DeviceElemInfo dev in DeviceList)
                {
                    if (sys_type == SysTypeEnum.MK2_wXLR)
                    {
                        if (dev.device.IsSOLNEREXBass)
                        {
                            UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.ADGain);
                        }
                    }
                    else
                    {
                        UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.ADGain);
                    }
                }
            }
            ((App)Application.Current).nucore.SetUnsaved();
        }

        /// <summary>
        /// Desktop EQ goes only to devices that are neither bass nor T40_Sub, because those use
        /// slot 8 for phase or CoP.
        /// </summary>
        private void SetDesktopEQVal(int NewVal)
        {
            DesktopEQVal = NewVal;
            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (!dev.device.IsSOLNEREXBass && dev.device.HEDDdevModel != SOLNEREXModel.Type40Sub)
                {
                    UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.DesktopEQ_or_Phase);
                }
            }
            ((App)Application.Current).nucore.SetUnsaved();
        }

        /// <summary>
        /// CoP goes through slot 8 to T40_Sub devices only.
        /// </summary>
        private void SetCoPT40SubVal(int NewVal)
        {
            this.CoPT40SubVal = NewVal;

            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (dev.device.HEDDdevModel == SOLNEREXModel.Type40Sub)
                {
                    UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.DesktopEQ_or_Phase);
                }
            }
            ((App)Application.Current).nucore.SetUnsaved();
        }

        /// <summary>
        /// Writes one device's CoP choice directly to slot 8 and sends it, leaving the shared
        /// CoPT40SubVal unchanged.
        /// </summary>
        private void SetDeviceCoPT40SubVal(DeviceParams dev, int NewVal)
        {
            dev.extHWctr.curr_asterisk_pos[8] = NewVal + 1;
            dev.StateMachine_SendCurrPot_forAsterisk_Init(FinalizeOpEnum.todo, 0, 0, null);
            ((App)Application.Current).nucore.SetUnsaved();
        }

        /// <summary>
        /// For a single device at group index 0, volume_group is also reset to 0. In every
        /// single-device case volume_onCB becomes group + device; for example, group -3 and device
        /// 2 give -1. Groups write Volume as volume_group, to bass devices only in MK2_wXLR.
        /// </summary>
        private void SetVolumeVal()
        {
            App app = ((App)Application.Current);

            // Rounding goes through the setter under suppression, so the box shows the whole value
            // without firing this handler again.
            if (!bUseFloatVolume)
                Volume = Math.Round(Volume);

            if (DeviceList.Count == 1)
            {
                int order = DeviceList[0].device.GetSOLNEREXSystemGroupIdx();

                if (order != 0)
                    DeviceList[0].device.extHWctr.volume_device = Volume;
                else
                {
                    DeviceList[0].device.extHWctr.volume_device = Volume;
                    DeviceList[0].device.extHWctr.volume_group = 0.0;
                }
                DeviceList[0].device.extHWctr.volume_onCB = DeviceList[0].device.extHWctr.volume_group + DeviceList[0].device.extHWctr.volume_device;
                UpdateAndSendHWPreset(DeviceList[0].device, SOLNEREXAsteriskCtrlID.Volume);

                // For an online non-bass device flagged bUserSetNeutral, the stored balance is
                // sent again with neutral turned off after the volume change.
                if(DeviceList[0].device.IsOnline && !DeviceList[0].device.IsSOLNEREXBass 
                    && DeviceList[0].device.extHWctr.bUserSetNeutral)
                {
                    DeviceList[0].device.DevMsg_SetVirtualCB_ExtraData(false,
                        DeviceList[0].device.extHWctr.subsat_balance);
                }
            }
            else
            {
                foreach (DeviceElemInfo dev in DeviceList)
                {
                    if (sys_type == SysTypeEnum.MK2_wXLR)
                    {
                        if (dev.device.IsSOLNEREXBass)
                        {
                            dev.device.extHWctr.volume_group = Volume;
                            dev.device.extHWctr.volume_onCB = dev.device.extHWctr.volume_group + dev.device.extHWctr.volume_device;
                            UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.Volume);
                        }
                    }
                    else
                    {
                        dev.device.extHWctr.volume_group = Volume;
                        dev.device.extHWctr.volume_onCB = dev.device.extHWctr.volume_group + dev.device.extHWctr.volume_device;
                        UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.Volume);
                    }
                }
            }

            app.nucore.SetUnsaved();
        }

        /// <summary>
        /// Clamps the seconds to 0..3600 and stores them on each device only when the value differs
        /// from the current device's stored time. SetUnsaved runs either way.
        /// </summary>
        private void SetStandbyTimeVal(double NewVal)
        {
            App app = ((App)Application.Current);
            double min = 0;
            double max = 3600.0;
            if (NewVal != app.nucore.CurrentDevice.devinfo.audio_settings.standby.tostandby_time)
            {
                if (NewVal < min)
                    NewVal = min;
                if (NewVal > max)
                    NewVal = max;

                StandbyTime = NewVal;
                foreach (DeviceElemInfo info in DeviceList)
                {
                    info.device.devinfo.audio_settings.standby.tostandby_time = NewVal;
                    app.nucore.DSPSendCommand(info.device.SN, false, 65351, 0, 0, 0, 0, null);
                }
            }
            app.nucore.SetUnsaved();
        }

        /// <summary>
        /// Converts to samples at a fixed 48000 rate, clamps to ±100 ms and writes the current
        /// device's group delay. In a group it also writes every listed device whose group list
        /// holds the same index at position 3.
        /// </summary>
        private void SetLatencyVal(double NewVal, UMType um, int ch = -1)
        {
            App app = ((App)Application.Current);
            DeviceParams dev = app.nucore.CurrentDevice;
            int mem = app.nucore.CurrLiveMem;

            int focusedSampleRate = 48000;

            NewVal = Utility.ConvertDelay(um, NewVal, UMType.samples, focusedSampleRate);

            double min = -100.0;
            double max = 100.0;

            min = Utility.ConvertDelay(UMType.msec, min, UMType.samples, focusedSampleRate);
            max = Utility.ConvertDelay(UMType.msec, max, UMType.samples, focusedSampleRate);

            if (NewVal < min)
                NewVal = min;
            if (NewVal > max)
                NewVal = max;

            int invalid_grp_id = -1;
            GroupPresetParams bottom_grp = app.nucore.GetGroupParams(dev, true, ref invalid_grp_id);
            if (bottom_grp == null)
                return;

            bottom_grp.group_delay.delay_time = NewVal;

            LatencyVal = bottom_grp.group_delay.delay_time;

            if (DeviceList.Count == 1)
            {
                // invalid_grp_id is filled by GetGroupParams and passed to the command as the
                // group identifier.
                app.nucore.DSPSendCommand(dev.SN, false, 65304, mem, invalid_grp_id, 0, bottom_grp.group_delay.delay_time, null);
            }
            else
            {
                int device_min_grp_idx = dev.GetGroupList(mem, 0)[3];

                // A negative index means the current device has no such group, and nothing is sent
                // to the other devices.
                if(device_min_grp_idx >= 0)
                { 
                    foreach(DeviceElemInfo grp_dev in DeviceList)
                    {
                        if (grp_dev.device != null)
                        {
                            if (grp_dev.device.GetGroupList(mem, 0)[3] == device_min_grp_idx)
                            {
                                bottom_grp = app.nucore.GetGroupParams(grp_dev.device, 
                                    true, ref invalid_grp_id);

                                bottom_grp.group_delay.delay_time = NewVal;

                                app.nucore.DSPSendCommand(grp_dev.device.SN, false, 
                                    65304, mem, invalid_grp_id, 0, bottom_grp.group_delay.delay_time, null);
                            } 
                        }                       
                    }
                }
            }
            app.nucore.SetUnsaved();
        }

        /// <summary>
        /// Acts on non-bass devices only. A target_model of -1 selects all of them, and any other
        /// value selects only that model. Each device gets the EQ change first and then its
        /// shelving slot.
        /// </summary>
        private void SetShelvGainVal(double NewVal, bool bLow, SOLNEREXModel target_model = SOLNEREXModel.Unknown)
        {
            
            foreach (DeviceElemInfo dev in DeviceList)
            {
                bool bCh = false;
                if (!dev.device.IsSOLNEREXBass)
                {
                    if ((int)target_model == -1)
                        bCh = true;
                    else
                        bCh = (dev.device.HEDDdevModel == target_model);
                }

                if (bCh)
                {
                    SetDeviceShelvGainVal(dev.device, NewVal, bLow);
                    UpdateAndSendHWPreset(dev.device, bLow ? SOLNEREXAsteriskCtrlID.ShelvLow_or_Delay : SOLNEREXAsteriskCtrlID.ShelvHigh_or_XoverFreq);
                }
            }

            ((App)Application.Current).nucore.SetUnsaved();
        }

        /// <summary>
        /// Clamps to the Defines gain range and rounds to the gain step. It then writes band 0 for
        /// the low shelf or the last PEQ5 band for the high shelf, and redesigns the bank only if
        /// the gain changed. A band at 0 dB is disabled.
        /// </summary>
        private void SetDeviceShelvGainVal(DeviceParams dev, double NewVal, bool bLow)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;

            double minval = Defines.HEDDPRESET_GAIN_MINVAL;
            double maxval = Defines.HEDDPRESET_GAIN_MAXVAL;

            if (NewVal > maxval)
                NewVal = maxval;

            if (NewVal < minval)
                NewVal = minval;

            // Rounds to the nearest step; for example, with a step of 0.5, 1.3 becomes floor(0.5 +
            // 2.6) * 0.5 = 1.5.
            NewVal = Math.Floor(0.5 + (NewVal / Defines.HEDDPRESET_GAIN_STEP)) * Defines.HEDDPRESET_GAIN_STEP;

            ApplicationTab tab = ApplicationTab.eqout1;
            int ch_idx = 0, peq_idx = 0;            

            if (bLow)
            {
                peq_idx = 0;
                // Writing the panel property puts the rounded value back in the box under
                // suppression.
                ShelvGainLowVal = NewVal;
            }
                
            else
            {
                peq_idx = CommonDef.NUMBAND_PEQ5 - 1;
                ShelvGainHighVal = NewVal;
            }
            

            EQChannelParams param = dev.GetCurrentParams(mem, ch_idx, tab) as EQChannelParams;
            if (param.peq5[peq_idx].gain != (float)NewVal)
            {
                param.peq5[peq_idx].gain = (float)NewVal;
                if (NewVal != 0)
                    param.peq5[peq_idx].enable = true;
                else
                    param.peq5[peq_idx].enable = false;

                Utility.DesignEqBank(EQType.PEQ5p2, param, dev.GetSampleRate(FSSRGet.RealVal));
            }
        }
        /// <summary>
        /// Only bass devices get the crossover change and their slot 4 update.
        /// </summary>
        private void SetCutOffFreq(int NewPos)
        {
            App app = ((App)Application.Current);

            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (dev.device.IsSOLNEREXBass)
                {
                    SetDeviceCutOffFreq(dev.device, NewPos);
                    UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.ShelvHigh_or_XoverFreq);
                }
            }
            app.nucore.SetUnsaved();
        }
        /// <summary>
        /// Clamps the index, records it as CutOffPos and applies the Hz value to band 0. On channel
        /// 0 it sets the upper band edge; on other channels it sets the lower edge.
        /// </summary>
        private void SetDeviceCutOffFreq(DeviceParams dev, int NewPos)
        {
            int ch = ((App)Application.Current).nucore.CurrChannel;
            int IDx = 0;

            if (NewPos < 0)
                NewPos = 0;

            if (NewPos >= available_cutoff.Count)
                NewPos = available_cutoff.Count - 1;

            CutOffPos = NewPos;

            double val = available_cutoff[NewPos];

            if (ch == 0)
            {
                SetXoverFreq2Val(dev, ch, IDx, val);
            }
            else
            {
                SetXoverFreq1Val(dev, ch, IDx, val);
            }
        }

        /// <summary>
        /// Only T40_Sub devices receive the tuning frequency.
        /// </summary>
        private void SetT40ShFreq(int NewPos)
        {
            App app = ((App)Application.Current);

            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (dev.device.HEDDdevModel == SOLNEREXModel.Type40Sub)
                {
                    SetDeviceShelvFreqVal(dev.device, NewPos);
                    UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.ShelvHigh_or_XoverFreq);
                }
            }
            app.nucore.SetUnsaved();
        }

        /// <summary>
        /// Clamps the index and sets the frequency of PEQ5 band 0, the same band that carries the
        /// low shelf gain. It redesigns only when the frequency changed.
        /// </summary>
        private void SetDeviceShelvFreqVal(DeviceParams dev, int NewPos)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;

            ApplicationTab tabType = ApplicationTab.eqout1;
            int ch_idx = 0, peq_idx = 0;

            if (NewPos < 0)
                NewPos = 0;

            if (NewPos >= available_cutoff.Count)
                NewPos = available_cutoff.Count - 1;

            double val = available_cutoff[NewPos];
            T40BassTuningFreq = NewPos;
            peq_idx = 0;
            EQChannelParams param = dev.GetCurrentParams(mem, ch_idx, tabType) as EQChannelParams;
            if (param.peq5[peq_idx].freq != (float)val)
            {
                param.peq5[peq_idx].freq = (float)val;

                Utility.DesignEqBank(EQType.PEQ5p2, param, dev.GetSampleRate(FSSRGet.RealVal));
            }
        }

        /// <summary>
        /// Only bass devices receive the delay and their slot 3 update.
        /// </summary>
        private void SetDelay(double NewVal)
        {
            App app = ((App)Application.Current);

            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (dev.device.IsSOLNEREXBass)
                {
                    SetDeviceDelay(dev.device, DelayVal);
                    UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.ShelvLow_or_Delay);
                }
            }
            app.nucore.SetUnsaved();
        }

        /// <summary>
        /// Rounds to 0.5 ms; for example, 1.3 becomes 1.5. Positive values delay channels 1 and 2
        /// and zero channel 0. Negative values delay channel 0 by the magnitude; for example, -1.5
        /// gives 1.5 ms on channel 0. Only one side is delayed at a time.
        /// </summary>
        private void SetDeviceDelay(DeviceParams dev, double NewVal)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;
            int ch = app.nucore.CurrChannel;

            NewVal = Math.Floor(0.5 + (NewVal / 0.5)) * 0.5;
            DelayVal = NewVal;

            if (DelayVal >= 0)
            {
                SetDelayVal(dev, 0, 0, UMType.msec);
                SetDelayVal(dev, 1, DelayVal, UMType.msec);
                SetDelayVal(dev, 2, DelayVal, UMType.msec);
            }
            else
            {
                SetDelayVal(dev, 0, -DelayVal, UMType.msec);
                SetDelayVal(dev, 1, 0, UMType.msec);
                SetDelayVal(dev, 2, 0, UMType.msec);
            }
        }

        /// <summary>
        /// Only bass devices get the phase, and slot 8 is refreshed through the DesktopEQ id.
        /// </summary>
        private void SetPhase(int NewVal)
        {
            foreach (DeviceElemInfo dev in DeviceList)
            {
                if (dev.device.IsSOLNEREXBass)
                {
                    SetDevicePhase(dev.device, NewVal);
                    UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.DesktopEQ_or_Phase);
                }
            }
            ((App)Application.Current).nucore.SetUnsaved();
        }

        /// <summary>
        /// Finds the angle's index for PhasePosVal, leaving it unchanged if the angle is not
        /// listed. It then applies the angle to phase EQ band 0 of the current channel.
        /// </summary>
        private void SetDevicePhase(DeviceParams dev, int NewVal)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;
            int ch = app.nucore.CurrChannel;
            int iBand = 0; //phase 0                     

            for (int i = 0; i < available_phase.Count; ++i)
            {
                if (available_phase[i] == NewVal)
                {
                    this.PhasePosVal = i;
                    break;
                }
            }

            SetPhEQAngleVal(dev, ApplicationTab.eqout1, mem, ch, iBand, NewVal, true);
        }

        private void SetInputSwitchVal(int NewVal)
        {
            foreach (DeviceElemInfo dev in DeviceList)
            {
                SetDeviceInputSwitchVal(dev.device, NewVal);
                UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.INSwitch);
            }
            ((App)Application.Current).nucore.SetUnsaved();
        }

        /// <summary>
        /// Records the input and lets the device map the position to its input switch settings.
        /// </summary>
        private void SetDeviceInputSwitchVal(DeviceParams dev, int NewPos)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;

            INSwitchVal = NewPos;

            dev.BackPanelhedd_Pos2INSwitch(INSwitchVal);
        }

        /// <summary>
        /// Toggles based on the first device's standby flag and applies the same new flag to every
        /// device, so devices in mixed states all end up equal.
        /// </summary>
        private void StandByClick()
        {
            App app = ((App)Application.Current);

            bool bEn = !DeviceList[0].device.devinfo.audio_settings.standby.bEnable;

            StandbyVal = (bEn) ? 1 : 0;

            foreach (DeviceElemInfo dev in DeviceList)
            {
                dev.device.devinfo.audio_settings.standby.bEnable = bEn;
                app.nucore.DSPSendCommand(dev.device.SN, false, (int)DevOpcode.DEVINFO_SET_AUDIODATA, 0, 0, 0, 0, null);
            }

            app.nucore.SetUnsaved();
        }

        /// <summary>
        /// The message is chosen by the mode before the change. Only a single device is sent the
        /// new mode; groups just store it.
        /// </summary>
        private void SetBassModeVal(int NewVal)
        {
            App app = ((App)Application.Current);

            string msg = string.Empty;
            if (BassModeVal == 0)
                msg = app.nucore.lang.GetMsg(MsgID.MSG_SUB_SPEAKER);
            else
                msg = app.nucore.lang.GetMsg(MsgID.MSG_SUB);

            app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Information, MessageBoxButton.OK, msg);

            BassModeVal = NewVal;

            if (DeviceList.Count == 1)
                UpdateAndSendHWPreset(DeviceList[0].device, SOLNEREXAsteriskCtrlID.BassMode);
            app.nucore.SetUnsaved();

            
        }

		/// <summary>
		/// Single non-bass device: any range other than 2 also resends the balance data with
		/// neutral turned off. Groups: every device is written when sub_model's integer value is
		/// -1, otherwise only bass devices.
		/// </summary>
		private void SetBassRangeVal(int NewVal)
		{
			BassRangeVal = NewVal;

			if (DeviceList.Count == 1)
			{
				UpdateAndSendHWPreset(DeviceList[0].device, SOLNEREXAsteriskCtrlID.BassRange);
				if (!DeviceList[0].device.IsSOLNEREXBass)
				{
					if (BassRangeVal != 2)                    
						DeviceList[0].device.DevMsg_SetVirtualCB_ExtraData(false, DeviceList[0].device.extHWctr.subsat_balance);
				}
			}
			else
			{
				foreach (DeviceElemInfo dev in DeviceList)
				{
					if ((int)sub_model == -1)
						UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.BassRange);
					else if (dev.device.IsSOLNEREXBass)
						UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.BassRange);
				}
			}
			((App)Application.Current).nucore.SetUnsaved();
		}

        /// <summary>
        /// Slot 5 is written for a single device only. The BassRange id is used because ExtQuantity
        /// shares that slot.
        /// </summary>
        private void SetExtQuantityVal(int NewVal)
        {
            ExtQuantityVal = NewVal;

            if (DeviceList.Count == 1)
                UpdateAndSendHWPreset(DeviceList[0].device, SOLNEREXAsteriskCtrlID.BassRange);
            ((App)Application.Current).nucore.SetUnsaved();
        }


        /// <summary>
        /// Mutes the live master gain before changing the sub/sat mode. CMB_subsat_SelectionChanged
        /// starts the timer that unmutes it.
        /// </summary>
        private void SetSubSatVal(int NewPos)
        {
            App app = ((App)Application.Current);

            app.nucore.master.bMute = true;
            app.nucore.DSPSendCommand(-1, true, (int)DevOpcode.MISC_SET_LIVEMASTERGAIN, 0, 0, 0, 0, null);

            foreach (DeviceElemInfo dev in DeviceList)
            {
                SetDeviceSubSatVal(dev.device, NewPos);
            }

            app.nucore.SetUnsaved();
            
        }

        /// <summary>
        /// Bass devices take the mode through the back-panel mapping and then have the balance
        /// reapplied, because the gain offset depends on SubSat. Other devices store 1 in slot 5
        /// when SubSat is 1, otherwise 3, and are sent.
        /// </summary>
        private void SetDeviceSubSatVal(DeviceParams dev, int NewPos)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;
            SubSat = NewPos;

            if (dev.IsSOLNEREXBass)
            {
                dev.BackPanelhedd_Pos2SubSat(SubSat);
                // SetSubSatBalance loops over the whole DeviceList, so this runs once for each
                // bass device.
                SetSubSatBalance(BalanceVal);
            }
            else
            {
                if (SubSat == 1)
                    dev.extHWctr.curr_asterisk_pos[5] = 1;
                else
                    dev.extHWctr.curr_asterisk_pos[5] = 3;

                dev.StateMachine_SendCurrPot_forAsterisk_Init(FinalizeOpEnum.todo, 0, 0, null);
            }
        }

        /// <summary>
        /// Sets the lower edge of a crossover band. The minimum is 1 Hz when admin.IsLoaded, else
        /// 10 Hz; the maximum is freq2 or half the sample rate, or the device maximum for low-pass
        /// bands. Linked bands and paired channels are updated without being redesigned one by one.
        /// </summary>
        private void SetXoverFreq1Val(DeviceParams dev, int ch, int iBand, double NewVal, bool bUpdateNow = true, bool bCheckXOLink = true)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;            
            ApplicationTab tab = ApplicationTab.xover;
            double minval = (app.nucore.admin.IsLoaded) ? 1.0 : 10.0;
            double maxval = dev.XOVER_FREQ_MAXVAL;            
            XOVERChannelParams param_xover = dev.GetCurrentParams(mem, ch, tab) as XOVERChannelParams;
            double low_limit_freq = minval;

            //solnerex limit
            double up_limit_freq = Math.Min(param_xover.bands[iBand].freq2, dev.GetSampleRate(FSSRGet.RealVal) / 2.0);

            if (dev.FWType == FWType.SOLNEREX_Sub || dev.FWType == FWType.SOLNEREX_Sub_Adv)
            {
                if (param_xover.bands[iBand].shape == FilterShape.BP)
                {
                    up_limit_freq = 39;
                }
                   
            }

            // An unchanged value does nothing, which also ends the chains of calls between
            // SetXoverFreq1Val and SetXoverFreq2Val.
            if (NewVal != param_xover.bands[iBand].freq1)
            {                
                param_xover.bands[iBand].bUpdate = true;

                if (param_xover.bands[iBand].shape == FilterShape.LP)
                {
                    up_limit_freq = Math.Min(dev.GetSampleRate(FSSRGet.RealVal) / 2.0, maxval);
                }

                if (NewVal > up_limit_freq)
                    NewVal = up_limit_freq;

                if (NewVal < low_limit_freq)
                    NewVal = low_limit_freq;

                param_xover.bands[iBand].freq1 = NewVal;

                // In a separate band the lower edge may not pass the upper edge, so the upper edge
                // is raised to the same value without an immediate redesign.
                if (param_xover.bands[iBand].shape == FilterShape.BP &&
                   param_xover.bands[iBand].freq1 > param_xover.bands[iBand].freq2)
                {
                    SetXoverFreq2Val(dev, ch, iBand, NewVal, false);//ch = 0
                }

                // When the previous band is linked, its upper edge follows this lower edge.
                // Passing bCheckXOLink as false stops the link from bouncing back.
                if (bCheckXOLink && iBand > 0 && param_xover.bands[iBand - 1].xolink == true)
                {
                    SetXoverFreq2Val(dev, ch, iBand - 1, param_xover.bands[iBand].freq1, false, false);
                }

                // On bass firmware a low-pass lower edge is copied to the matching band of the
                // other channels, as the upper edge of high-pass bands and the lower edge of
                // low-pass ones. It is also copied to the frequency of phase EQ band 0, so the
                // crossover and the phase stay aligned.
                if (dev.FWType == FWType.SOLNEREX_Sub || dev.FWType == FWType.SOLNEREX_Sub_Adv)
                {
                    if (param_xover.bands[iBand].shape == FilterShape.LP)
                    {
                        int totalch = dev.GetBlockNumCh(ApplicationTab.xover);
                        for (int i = 0; i < totalch; ++i)
                        {
                            if (i != ch)
                            {
                                XOVERChannelParams param_xover_other = dev.GetCurrentParams(mem, i, tab) as XOVERChannelParams;
                                if (param_xover_other.bands[iBand].shape == FilterShape.HP)
                                {
                                    param_xover_other.bands[iBand].freq2 = param_xover.bands[iBand].freq1;
                                    param_xover_other.bands[iBand].bUpdate = true;
                                    DesignXoverFilter(dev, mem, i, false);
                                }
                                else if (param_xover_other.bands[iBand].shape == FilterShape.LP)
                                {
                                    param_xover_other.bands[iBand].freq1 = param_xover.bands[iBand].freq1;
                                    param_xover_other.bands[iBand].bUpdate = true;
                                    DesignXoverFilter(dev, mem, i, false);
                                }
                            }
                        }

                        EQChannelParams param = dev.GetCurrentParams(mem, 0, ApplicationTab.eqout1) as EQChannelParams;
                        if (param != null)
                        {
                            param.pheq[0].freq = (float)param_xover.bands[iBand].freq1;
                            Utility.DesignEqBank(EQType.PhEQ, param, dev.GetSampleRate(FSSRGet.RealVal));
                        }
                    }
                }

                // Callers that chain edits pass false and leave the redesign to the outer call.
                // DesignXoverFilter redesigns every band flagged bUpdate.
                if (bUpdateNow == true)
                    DesignXoverFilter(dev, mem, ch, false);
            }
        }
        /// <summary>
        /// Mirror of SetXoverFreq1Val for the upper edge. The lower limit is freq1 except for
        /// high-pass bands, and the upper limit is half the sample rate or the device maximum.
        /// </summary>
        private void SetXoverFreq2Val(DeviceParams dev, int ch, int iBand, double NewVal, bool bUpdateNow = true, bool bCheckXOLink = true)
        {
            App app = ((App)Application.Current);
            ApplicationTab tab = ApplicationTab.xover;
            int mem = app.nucore.CurrLiveMem;            
            double minval = (app.nucore.admin.IsLoaded) ? 1.0 : 10.0;
            double maxval = dev.XOVER_FREQ_MAXVAL;
            XOVERChannelParams param_xover = dev.GetCurrentParams(mem, ch, tab) as XOVERChannelParams;

            double low_limit_freq = Math.Max(minval, param_xover.bands[iBand].freq1);
            double up_limit_freq = Math.Min(dev.GetSampleRate(FSSRGet.RealVal) / 2.0, maxval);

            // An unchanged value returns here too, which ends chains started by SetXoverFreq1Val.
            if (NewVal != param_xover.bands[iBand].freq2)
            {
                param_xover.bands[iBand].bUpdate = true;

                // High-pass bands have no lower edge to respect, so only the global minimum
                // applies.
                if (param_xover.bands[iBand].shape == FilterShape.HP)
                {
                    low_limit_freq = minval;
                }

                if (NewVal > up_limit_freq)
                    NewVal = up_limit_freq;

                if (NewVal < low_limit_freq)
                    NewVal = low_limit_freq;

                param_xover.bands[iBand].freq2 = NewVal;

                // In a separate band, an upper edge that falls below the lower edge pulls the
                // lower edge down to match.
                if (param_xover.bands[iBand].shape == FilterShape.BP &&
                   param_xover.bands[iBand].freq2 < param_xover.bands[iBand].freq1)
                {
                    SetXoverFreq1Val(dev, ch, iBand, NewVal, false);//ch = 0
                }

                // A link on this band ties its upper edge to the next band's lower edge.
                if (bCheckXOLink && iBand < (param_xover.bands.Length - 1) && param_xover.bands[iBand].xolink == true)
                {
                    SetXoverFreq1Val(dev, ch, iBand + 1, param_xover.bands[iBand].freq2, false, false);
                }

                // On bass firmware, high-pass and separate upper edges are mirrored to the other
                // channels and to phase EQ band 0, as in the low-pass case of SetXoverFreq1Val.
                if (dev.FWType == FWType.SOLNEREX_Sub || dev.FWType == FWType.SOLNEREX_Sub_Adv)
                {
                    if (param_xover.bands[iBand].shape == FilterShape.HP || param_xover.bands[iBand].shape == FilterShape.BP)
                    {
                        int totalch = dev.GetBlockNumCh(ApplicationTab.xover);
                        for (int i = 0; i < totalch; ++i)
                        {
                            if (i != ch)
                            {
                                XOVERChannelParams param_xover_other = dev.GetCurrentParams(mem, i, tab) as XOVERChannelParams;
                                if (param_xover_other.bands[iBand].shape == FilterShape.LP)
                                {
                                    param_xover_other.bands[iBand].freq1 = param_xover.bands[iBand].freq2;
                                    param_xover_other.bands[iBand].bUpdate = true;
                                    DesignXoverFilter(dev, mem, i, false);
                                }
                                else if (param_xover_other.bands[iBand].shape == FilterShape.HP)
                                {
                                    param_xover_other.bands[iBand].freq2 = param_xover.bands[iBand].freq2;
                                    param_xover_other.bands[iBand].bUpdate = true;
                                    DesignXoverFilter(dev, mem, i, false);
                                }
                            }
                        }

                        EQChannelParams param = dev.GetCurrentParams(mem, 0, ApplicationTab.eqout1) as EQChannelParams;
                        if (param != null)
                        {
                            param.pheq[0].freq = (float)param_xover.bands[iBand].freq2;
                            Utility.DesignEqBank(EQType.PhEQ, param, dev.GetSampleRate(FSSRGet.RealVal));
                        }
                    }
                }

                if (bUpdateNow == true)
                    DesignXoverFilter(dev, mem, ch, false);
            }
        }

        /// <summary>
        /// Redesigns each band flagged bUpdate, clearing the flag first, and sends to the DSP only
        /// when bSendDSP is true.
        /// </summary>
        void DesignXoverFilter(DeviceParams dev, int lv, int ch, bool bSendDSP = true)
        {
            XOVERChannelParams param_xover = dev.GetCurrentParams(lv, ch, ApplicationTab.xover) as XOVERChannelParams;

            for (int iBand = 0; iBand < param_xover.bands.Length; ++iBand)
            {
                if (param_xover.bands[iBand].bUpdate == true)
                {
                    param_xover.bands[iBand].bUpdate = false;

                    DSPWrapper.DesignXOVERFilter_Wrapper(param_xover.bands[iBand].shape,
                        param_xover.bands[iBand].freq1,
                        param_xover.bands[iBand].prot1,
                        (int)(param_xover.bands[iBand].slope1),
                        param_xover.bands[iBand].freq2,
                        param_xover.bands[iBand].prot2,
                        (int)(param_xover.bands[iBand].slope2),
                        param_xover.bands[iBand].phase_inv,
                        ref param_xover.bands[iBand].nSez,
                        param_xover.bands[iBand].taps,
                        dev.GetSampleRate(FSSRGet.RealVal));

                    if (bSendDSP)
                        SendXoverToDSP(dev, lv, ch, iBand);
                }
            }
        }

        /// <summary>
        /// Sends one band to the DSP output mapped by GetXoOutMap, skipping bands whose output is
        /// negative, then refreshes the slot 4 preset.
        /// </summary>
        void SendXoverToDSP(DeviceParams dev, int lv, int xo_ch, int iBand)
        {
            App app = ((App)Application.Current);
            XoverMap param_map = dev.GetXoOutMap(lv, xo_ch);
            XOVERChannelParams param_xover = dev.GetCurrentParams(lv, xo_ch, ApplicationTab.xover) as XOVERChannelParams;

            if (param_map == null || param_xover == null)
                return;

            int ch_out = param_map.band_outch[iBand];
            if (ch_out >= 0)
            {
                app.nucore.DSPSendCommand(dev.SN, false, (int)DevOpcode.OUTMOD_SET_XOVER, lv, xo_ch, ch_out, new object[] { (int)iBand, param_xover.bands[iBand] }, null);

                UpdateAndSendHWPreset(dev, SOLNEREXAsteriskCtrlID.ShelvHigh_or_XoverFreq);
            }
        }

        /// <summary>
        /// Converts milliseconds to samples at the device's real rate, clamps to 0..100 ms and to
        /// the device's maximum delay, and writes both delay_time and dsp_value.
        /// </summary>
        void SetDelayVal(DeviceParams dev, int ch, double NewVal, UMType um)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;

            ApplicationTab tab = ApplicationTab.delayin;

            int focusedSampleRate = dev.GetSampleRate(FSSRGet.RealVal);            

            NewVal = Utility.ConvertDelay(um, NewVal, UMType.samples, focusedSampleRate);

            double min = 0.0;
            double max = 100.0;
                
            if (tab == ApplicationTab.delayout || tab == ApplicationTab.delayoverlay)
                max = 10;
            else if (tab == ApplicationTab.delayout)
                max = 1;

            min = Utility.ConvertDelay(UMType.msec, min, UMType.samples, focusedSampleRate);
            max = Utility.ConvertDelay(UMType.msec, max, UMType.samples, focusedSampleRate);            

            // The device's own maximum in samples can lower the cap further.
            if (max > dev.GetMaxDelay(UMType.samples, tab))
                max = dev.GetMaxDelay(UMType.samples, tab);

            DelayChannelParams param = dev.GetCurrentParams(mem, ch, tab) as DelayChannelParams;

            if (NewVal < min)
                NewVal = min;

            if (NewVal > max)
                NewVal = max;

            param.delay_time = NewVal;

            param.dsp_value = param.delay_time;
        }

        /// <summary>
        /// Wraps positive angles by -360 and rounds to the nearest multiple of -90. For example, 90
        /// becomes -270, -100 becomes -90 and -150 becomes -180. It returns the rounded angle even
        /// when the EQ parameters are missing.
        /// </summary>
        int SetPhEQAngleVal(DeviceParams dev, ApplicationTab tab, int lv, int ch, int iBand, int NewVal, bool bUpdate = true)
        {
            if (NewVal > 0)
            {
                NewVal -= 360;
            }

            if (NewVal <= -225)
            {
                NewVal = -270;
            }
            else if (NewVal <= -135)
            {
                NewVal = -180;
            }
            else if (NewVal <= -45)
            {
                NewVal = -90;
            }
            else
            {
                NewVal = 0;
            }

            EQChannelParams param = dev.GetCurrentParams(lv, ch, tab) as EQChannelParams;
            if (param == null)
                return NewVal;

            param.pheq[iBand].angle = NewVal;

            Utility.DesignEqBank(EQType.PhEQ, param, dev.GetSampleRate(FSSRGet.RealVal));

            return NewVal;
        }

        /// <summary>
        /// Rounds to whole steps, clamps to the Defines balance range and sends the result to every
        /// device. Bass devices also get their input gains, neutral volume and slot 0 updated.
        /// </summary>
        void SetSubSatBalance(double NewVal)
        {
            App app = ((App)Application.Current);
            int mem = app.nucore.CurrLiveMem;

            NewVal = Math.Floor(0.5 + NewVal);

            if (NewVal > Defines.HEDDPRESET_BALANCE_MAXVAL)
                NewVal = Defines.HEDDPRESET_BALANCE_MAXVAL;

            if (NewVal < Defines.HEDDPRESET_BALANCE_MINVAL)
                NewVal = Defines.HEDDPRESET_BALANCE_MINVAL;

            BalanceVal = NewVal;

            foreach (DeviceElemInfo dev in DeviceList)
            {
                dev.device.DevMsg_SetVirtualCB_ExtraData(dev.device.extHWctr.bUserSetNeutral, NewVal);

                if (dev.device.IsSOLNEREXBass)
                {
                    // Channels 1 and 2 get the negated balance, plus 6 when SubSat is 1. For
                    // example, a balance of 2 gives 4 with SubSat 1 and -2 with SubSat 0.
                    double subsat_offset = 0;

                    if (SubSat == 1)
                        subsat_offset = 6;

                    bool[] bSend = new bool[dev.device.NumModIn];
                    GainChannelParams gainch = dev.device.GetCurrentParams(mem, 1, ApplicationTab.gainin) as GainChannelParams;
                    gainch.gain = (-NewVal) + subsat_offset;
                    gainch.dsp_value = gainch.gain;
                    bSend[1] = true;
                    dev.device.DevMsg_SendChannelGain(mem, bSend, gainch, ApplicationTab.gainin);
                    bSend = new bool[dev.device.NumModIn];
                    gainch = dev.device.GetCurrentParams(mem, 2, ApplicationTab.gainin) as GainChannelParams;
                    gainch.gain = (-NewVal) + subsat_offset;
                    gainch.dsp_value = gainch.gain;
                    bSend[2] = true;
                    dev.device.DevMsg_SendChannelGain(mem, bSend, gainch, ApplicationTab.gainin);

                    // Only a negative balance lowers the neutral volume. For example, a neutral of
                    // -2 and a balance of -3 give -5, stored in slot 0 as (int)(-5 + 12) + 1 = 8.
                    double IDDefx = dev.device.GetNeutralVolumeForSOLNEREX(sub_model);
                    if(NewVal < 0)
                    {
                        IDDefx += NewVal;
                    }

                    dev.device.extHWctr.curr_asterisk_pos[0] = (int)(IDDefx + 12) + 1;
                    
                    // Float-volume firmware also stores the new device volume and recombines
                    // volume_onCB with the group part.
                    if(dev.device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HEDDVOLUME_FLOAT))
                    {
                        dev.device.extHWctr.volume_device = IDDefx;
                        dev.device.extHWctr.volume_onCB = dev.device.extHWctr.volume_device + dev.device.extHWctr.volume_group;
                    }

                    dev.device.StateMachine_SendCurrPot_forAsterisk_Init(FinalizeOpEnum.todo, 0, 0, null);
                }
            }

            app.nucore.SetUnsaved();
        }

        /// <summary>
        /// Collects the real, online devices before starting standby on each of them, then starts
        /// auto reconnect once.
        /// </summary>
        void GoToStandbyClick()
        {
            App app = ((App)Application.Current);

            List<DeviceParams> devList = new List<DeviceParams>();
            foreach(var dev in DeviceList)
            {
                if (dev.device.IsReal && dev.device.IsOnline)
                {
                    devList.Add(dev.device);
                }
            }

            foreach(var dev in devList)
            {
                dev.StateMachine_GoToStandby_Init(0, 0, null);
            }
            app.nucore.StartAutoReconnectStandby();
        }

        void LineariserClick()
        {
            int newVal = (LineariserVal != 0) ? 0 : 1;
            SetLineariser(newVal);
        }

        /// <summary>
        /// Sends slot 1 to every listed device.
        /// </summary>
        void SetLineariser(int newVal)
        {
            LineariserVal = newVal;

            foreach (DeviceElemInfo dev in DeviceList)
            {
                UpdateAndSendHWPreset(dev.device, SOLNEREXAsteriskCtrlID.Lineariser);
            }
            ((App)Application.Current).nucore.SetUnsaved();
        }


        /// <summary>
        /// Unmutes the master gain on the UI thread and sends the live master gain.
        /// </summary>
        void OnRemoveMuteTimerElapsed()
        {
            App app = ((App)Application.Current);
            app.nucore.master.bMute = false;
            app.nucore.DSPSendCommand(-1, true, (int)DevOpcode.MISC_SET_LIVEMASTERGAIN, 0, 0, 0, 0, null);
        }
        #endregion
        #endregion
    }
}
