/*
 * Edits one band of one group's parametric equalizer through a type combo box, three numeric spin
 * boxes and a clickable On/Off label. UpdateUI copies the stored band parameters from the live
 * memory into the controls. Suppression flags stop those programmatic writes from coming back
 * through the change handlers. A user edit goes from a handler to the matching Set method, which
 * clamps the value, writes it into the shared GroupPresetParams, redesigns the EQ bank when the
 * stored value changed, then refreshes the main window and marks the settings unsaved. Only the
 * type and enable paths call DSPSendCommand in this control.
 */
using CommonDefLibrary;
using DSPComponent;
using Shared;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace veltaVik.UCCollection
{
    /// <summary>
    /// Interaction logic for PEQFilterControl.xaml
    /// </summary>
    public partial class PEQFilterControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only for IsSelected and IsCtrlPntOn, and raised on every assignment even when the
        /// value did not change.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }

        /// <summary>
        /// Each flag is set only while the matching property setter writes its control, so the
        /// ValueChanged or SelectionChanged handler ignores that write. Without them, loading
        /// values in UpdateUI would run the Set methods, redesign the bank and mark the settings
        /// unsaved.
        /// </summary>
        bool bSuppressGainNotifications;
        bool bSuppressFreqNotifications;
        bool bSuppressQNotifications;
        bool bSuppressTypeNotifications;

        /// <summary>
        /// Together these pick the band this control edits: CurrGroupID is passed to GetGroupParams
        /// and CurrBand indexes group_peq.
        /// </summary>
        public int CurrGroupID;
        public int CurrBand;

        /// <summary>
        /// Filled only by UpdateDSPValue, as a snapshot of what the spin boxes show at that moment.
        /// </summary>
        public double GainVal_onDSP;    // as exist on DSP
        public double FreqVal_onDSP;    // as exist on DSP
        public double QVal_onDSP;       // as exist on DSP


        bool isSelected;
        bool isCtrlPntOn;
        bool bEnableVal;
        EQFilterType filtertype;

        /// <summary>
        /// InitializeComponent must run first because the following lines use the named XAML
        /// controls. The spin box limits come from the same Defines constants that the Set methods
        /// clamp to. No filter type is selected until UpdateUI or FilterType sets one.
        /// </summary>
        public PEQFilterControl(int _grID, int _iBand)
        {
            InitializeComponent();
            CurrGroupID = _grID;
            CurrBand = _iBand;
            // CurrBand is zero-based and the label is one-based, so band 0 shows as 1.
            BandLabel = _iBand + 1;

            IsCtrlPntOn = false;

            IsSelected = false;
            TXT_freq.Minimum = Defines.EQ_FREQ_MINVAL;
            TXT_freq.Maximum = Defines.EQ_FREQ_MAXVAL;

            TXT_gain.Minimum = Defines.EQ_GAIN_MINVAL;
            TXT_gain.Maximum = Defines.EQ_GAIN_MAXVAL;

            TXT_q.Minimum = Defines.EQ_QFACTOR_MINVAL;
            TXT_q.Maximum = Defines.EQ_QFACTOR_MAXVAL;

            CreateFilterTypeCombo();
        }

        public static readonly DependencyProperty BandLabelProperty = DependencyProperty.Register("BandLabel", typeof(int), typeof(PEQFilterControl), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty EqTypeProperty = DependencyProperty.Register("EqType", typeof(EQType), typeof(PEQFilterControl), new FrameworkPropertyMetadata());


        /// <summary>
        /// Each item's Tag holds the EQFilterType enum value. Both the FilterType setter and the
        /// SelectionChanged handler match on the Tag and never on the displayed text, so labels can
        /// be renamed freely. Items appear in the order they are added.
        /// </summary>
        private void CreateFilterTypeCombo()
        {
            App? CurrApp = Application.Current as App;
            RadComboBoxItem SelectedItem = new RadComboBoxItem();

            SelectedItem.Content = "Bell";
            SelectedItem.Tag = EQFilterType.Bell_Buttw;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "Res.LP";
            SelectedItem.Tag = EQFilterType.ResonantLP;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "Res.HP";
            SelectedItem.Tag = EQFilterType.ResonantHP;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "LP 6dB";
            SelectedItem.Tag = EQFilterType.LowPass_Buttw_6dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "LP 12dB";
            SelectedItem.Tag = EQFilterType.LowPass_Buttw_12dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "HP 6dB";
            SelectedItem.Tag = EQFilterType.HighPass_Buttw_6dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "HP 12dB";
            SelectedItem.Tag = EQFilterType.HighPass_Buttw_12dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "SH 6dB";
            SelectedItem.Tag = EQFilterType.ShelvingLP_6dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "HSH 6dB";
            SelectedItem.Tag = EQFilterType.ShelvingHP_6dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "LSH 12dB";
            SelectedItem.Tag = EQFilterType.ShelvingLP_12dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "HSH 12dB";
            SelectedItem.Tag = EQFilterType.ShelvingHP_12dB;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "LSH VariQ";
            SelectedItem.Tag = EQFilterType.ShelvingLP_VariQ;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "HSH VariQ";
            SelectedItem.Tag = EQFilterType.ShelvingHP_VariQ;
            CMB_peqtype.Items.Add(SelectedItem);


            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "BP 6dB";
            SelectedItem.Tag = EQFilterType.BandPass_Buttw;
            CMB_peqtype.Items.Add(SelectedItem);

            SelectedItem = new RadComboBoxItem();
            SelectedItem.Content = "Notch";
            SelectedItem.Tag = EQFilterType.Notch;
            CMB_peqtype.Items.Add(SelectedItem);
        }


        #region PROPERTIES

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }
        public bool IsCtrlPntOn
        {
            get { return isCtrlPntOn; }
            set
            {
                isCtrlPntOn = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsCtrlPntOn"));
            }
        }


        public int BandLabel
        {
            get { return (int)GetValue(BandLabelProperty); }
            set { SetValue(BandLabelProperty, value); }
        }

        public EQType EqType
        {
            get { return (EQType)GetValue(EqTypeProperty); }
            set { SetValue(EqTypeProperty, value); }
        }


        /// <summary>
        /// Switching the band also switches its control point through IsCtrlPntOn and sets the
        /// On/Off label text. This property does not write the stored parameters; SetEnableVal does
        /// that.
        /// </summary>
        public bool EnableVal
        {
            get {
                return bEnableVal;
            }
            set {
                App? CurrApp = Application.Current as App;

                bEnableVal = value;
                IsCtrlPntOn = value;

                if(bEnableVal)
                {
                    TXT_enable.Text = "On";
                }
                else
                {
                    TXT_enable.Text = "Off";
                }
            }
        }

        public EQFilterType FilterType
        {
            get
            {
                return filtertype;
            }

            // The field is assigned before the combo is searched. If no item's Tag matches, the
            // combo keeps its previous selection while FilterType already returns the new value.
            set
            {
                filtertype =  value;

                bSuppressTypeNotifications = true;
                App? CurrApp = Application.Current as App;
                foreach (RadComboBoxItem item in CMB_peqtype.Items)
                {
                    if ((EQFilterType)item.Tag == filtertype)
                    {
                        CMB_peqtype.SelectedItem = item;
                        break;
                    }
                }
                bSuppressTypeNotifications = false;
            }
        }

        /// <summary>
        /// An empty spin box reads as 0 here. The setter writes with the gain flag raised, so
        /// TXT_gain_ValueChanged does not react. FreqVal and QVal below follow the same pattern.
        /// </summary>
        public double GainVal
        {
            get
            {
                if (TXT_gain.Value == null)
                {
                    return 0;
                }

                return (double)TXT_gain.Value;
            }
            set
            {
                bSuppressGainNotifications = true;
                TXT_gain.Value = value;
                bSuppressGainNotifications = false;
            }

        }


        public double FreqVal
        {
            get
            {
                if (TXT_freq.Value == null)
                {
                    return 0;
                }

                return (double)TXT_freq.Value;
            }
            set
            {
                bSuppressFreqNotifications = true;
                TXT_freq.Value = value;
                bSuppressFreqNotifications = false;
            }

        }

        public double QVal
        {
            get
            {
                if (TXT_q.Value == null)
                {
                    return 0;
                }

                return (double)TXT_q.Value;
            }
            set
            {
                bSuppressQNotifications = true;
                TXT_q.Value = value;
                bSuppressQNotifications = false;
            }

        }


        public ApplicationTab MyTab
        {
            get
            {
                return ApplicationTab.group;
            }
        }

        int MyDirection
        {
            get 
            {
                return 0;
            }

        }

        #endregion


        #region Upadte Fcn

        /// <summary>
        /// Reads the band from the group's parameters in the current live memory and returns
        /// without changes if the group has no parameters or CurrBand is past the end of group_peq.
        /// All writes go through the suppressing setters, so nothing is redesigned, sent or marked
        /// unsaved.
        /// </summary>
        public void UpdateUI()
        {

            App? CurrApp = Application.Current as App;
            DeviceParams CurrDevice = CurrApp.nucore.CurrentDevice;
            int CurrMem = CurrApp.nucore.CurrLiveMem;

            ApplicationTab apptype = MyTab;


            PEQFilterParams peqdat = null;
            GroupPresetParams currparams = CurrApp.nucore.GetGroupParams(CurrMem,CurrGroupID);

            if (currparams == null) return;
            if (CurrBand >= currparams.group_peq.Length) return;


            peqdat = currparams.group_peq[CurrBand];
            if (peqdat != null)
            {
                FreqVal = peqdat.freq;
                GainVal = peqdat.gain;
                QVal = peqdat.Q;
                EnableVal = peqdat.enable;
                FilterType = peqdat.type;

                // Runs after EnableVal so a disabled band is also deselected.
                if (!EnableVal) IsSelected = false;
            }
        }

        public void UpdateDSPValue()
        {
            FreqVal_onDSP = FreqVal;
            GainVal_onDSP = GainVal;
            QVal_onDSP = QVal;
        }

        #endregion

        #region TEXT CHANGED

        /// <summary>
        /// Returns early for programmatic selections made by the FilterType setter and for an empty
        /// or foreign selection. Otherwise it applies the type with bUpdate true, which sends it to
        /// the device.
        /// </summary>
        private void CMB_peqtype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressTypeNotifications)
            {
                return;
            }

            if (CMB_peqtype.SelectedItem == null)
            {
                return;
            }

            if (!(CMB_peqtype.SelectedItem is RadComboBoxItem))
            {
                return;
            }

            EQFilterType eSelectedType = (EQFilterType)((RadComboBoxItem)CMB_peqtype.SelectedItem).Tag;
            SetPEQTypeVal(eSelectedType, true);
        }


        /// <summary>
        /// If the user clears the box, the previous value is put back and nothing is applied. A
        /// non-empty value is passed by ref to SetFreqVal, which clamps it. The gain and Q handlers
        /// below work the same way.
        /// </summary>
        private void TXT_freq_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressFreqNotifications)
            {
                return;
            }

            App? CurrApp = Application.Current as App;
            RadNumericUpDown? SelectedText = sender as RadNumericUpDown;

            if (SelectedText == null)
                return;


            if (SelectedText.Value == null)
            {
                SelectedText.Value = e.OldValue;
                return;
            }

            double newval = (double)TXT_freq.Value;
            SetFreqVal(ref newval, true);

        }

        private void TXT_gain_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressGainNotifications)
            {
                return;
            }

            App? CurrApp = Application.Current as App;
            RadNumericUpDown? SelectedText = sender as RadNumericUpDown;

            if (SelectedText == null)
                return;

            if (SelectedText.Value == null)
            {
                SelectedText.Value = e.OldValue;
                return;
            }

            double newval = (double)TXT_gain.Value;
            SetGainVal(ref newval, true);
        }


        private void TXT_Q_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if (bSuppressQNotifications)
            {
                return;
            }

            RadNumericUpDown? SelectedText = sender as RadNumericUpDown;

            if (SelectedText == null)
                return;

            if (SelectedText.Value == null)
            {
                SelectedText.Value = e.OldValue;
                return;
            }

            double newval = (double)TXT_q.Value;
            SetQVal(ref newval, true);
        }

        #endregion

        #region Key Down

        /// <summary>
        /// Hands key handling for all three spin boxes to the main window so they behave like the
        /// other numeric inputs there.
        /// </summary>
        public void RadMaskedTextInput_KeyDown(object sender, KeyEventArgs e)
        {
            App? CurrApp = Application.Current as App;
            CurrApp.nucore.MainWin.RadMaskedTextInput_KeyDown(sender, e);
        }

        #endregion

        #region PARAMS


        /// <summary>
        /// Clamps NewVal into the EQ frequency range and returns it through the ref parameter and
        /// the return value. For example, a value above EQ_FREQ_MAXVAL becomes that maximum. It
        /// assumes GetGroupParams returns parameters and that CurrBand is inside group_peq;
        /// UpdateUI is the only method here that checks this. With bUpdate false, only the stored
        /// value and the bank are updated.
        /// </summary>
        public double SetFreqVal(ref double NewVal, bool bUpdate)
        {

            App? CurrApp = Application.Current as App;
            int CurrLiveMem = CurrApp.nucore.CurrLiveMem;
            ApplicationTab apptype = MyTab;

            double min = Defines.EQ_FREQ_MINVAL;
            double max = Defines.EQ_FREQ_MAXVAL;

            if (NewVal > max) NewVal = max;
            if (NewVal < min) NewVal = min;

            FreqVal = NewVal;

            GroupPresetParams currparams = CurrApp.nucore.GetGroupParams(CurrLiveMem, CurrGroupID);
            // The comparison is made after converting to float, the storage type. A new value that
            // equals the stored one at float precision does not trigger a bank redesign.
            if (currparams.group_peq[CurrBand].freq != (float)NewVal)
            {
                currparams.group_peq[CurrBand].freq = (float)NewVal;
                Utility.DesignEqBank(currparams);
            }

            if(bUpdate)
            {
                CurrApp.nucore.MainWin.SupressMiniEQUpdate();
                CurrApp.nucore.MainWin.UpdateDisplay();
                CurrApp.nucore.SetUnsaved();

                if (apptype == ApplicationTab.preset && CurrBand == 1)
                    CurrApp.nucore.MainWin.UpdateUI_onHWPresetChanged();
            }

            return NewVal;

        }
        /// <summary>
        /// Clamps to the gain range and then rounds half up to one decimal. For example, 3.14 gives
        /// floor(31.9)/10 = 3.1, 3.16 gives floor(32.1)/10 = 3.2, and -2.46 gives floor(-24.1)/10 =
        /// -2.5. Rounding happens before GainVal is written, so the spin box shows the stored
        /// value.
        /// </summary>
        public double SetGainVal(ref double NewVal, bool bUpdate)
        {

            App? CurrApp = Application.Current as App;
            int CurrLiveMem = CurrApp.nucore.CurrLiveMem;
            ApplicationTab apptype = MyTab;

            double min = Defines.EQ_GAIN_MINVAL;
            double max = Defines.EQ_GAIN_MAXVAL;

            if (NewVal > max) NewVal = max;
            if (NewVal < min) NewVal = min;

            NewVal = Math.Floor((NewVal * 10.0) + 0.5) / 10.0;


            GainVal = NewVal;

            GroupPresetParams currparams = CurrApp.nucore.GetGroupParams(CurrLiveMem, CurrGroupID);
            if (currparams.group_peq[CurrBand].gain != (float)NewVal)
            {
                currparams.group_peq[CurrBand].gain = (float)NewVal;
                Utility.DesignEqBank(currparams);
            }



            if (bUpdate)
            {
                ResetFlat();

                CurrApp.nucore.MainWin.SupressMiniEQUpdate();
                CurrApp.nucore.MainWin.UpdateDisplay();
                CurrApp.nucore.SetUnsaved();

                if (apptype == ApplicationTab.preset && CurrBand == 1)
                    CurrApp.nucore.MainWin.UpdateUI_onHWPresetChanged();
            }

            return NewVal;
        }

        /// <summary>
        /// Nothing is clamped here. The FilterType setter moves the combo without re-entering the
        /// selection handler. With bUpdate true, the whole band parameter set is sent to the device
        /// with the GROUP_SET_PEQ opcode for the current live memory, group and band.
        /// </summary>
        public void SetPEQTypeVal(EQFilterType NewVal, bool bUpdate)
        {

            App? CurrApp = Application.Current as App;
            int CurrLiveMem = CurrApp.nucore.CurrLiveMem;

            FilterType = NewVal;

            GroupPresetParams currparams = CurrApp.nucore.GetGroupParams(CurrLiveMem, CurrGroupID);
            if (currparams.group_peq[CurrBand].type != NewVal)
            {
                currparams.group_peq[CurrBand].type = NewVal;
                Utility.DesignEqBank(currparams);
            }


            if (bUpdate)
            {
                CurrApp.nucore.DSPSendCommand(CurrGroupID + Defines.GROUPID_BASEIDX, false, (int)DevOpcode.GROUP_SET_PEQ, CurrLiveMem, CurrGroupID, CurrBand, currparams.group_peq[CurrBand], null);
                CurrApp.nucore.MainWin.UpdateDisplay();
                CurrApp.nucore.SetUnsaved();
            }

        }


        /// <summary>
        /// Clamps to the Q range the same way SetFreqVal clamps frequency, with no rounding. The
        /// stored Q changes, and the bank is redesigned, only when the float value differs.
        /// </summary>
        public double SetQVal(ref double NewVal, bool bUpdate)
        {

            App? CurrApp = Application.Current as App;
            MainWindow MyWin = CurrApp.nucore.MainWin;
            int CurrLiveMem = CurrApp.nucore.CurrLiveMem;
            ApplicationTab apptype = MyTab;
            Direction dir = (Direction)MyDirection;

            double min = Defines.EQ_QFACTOR_MINVAL;
            double max = Defines.EQ_QFACTOR_MAXVAL;

            if (NewVal > max) NewVal = max;
            if (NewVal < min) NewVal = min;

            QVal = NewVal;

            GroupPresetParams currparams = null;
            currparams = CurrApp.nucore.GetGroupParams(CurrLiveMem, CurrGroupID);
            if (currparams.group_peq[CurrBand].Q != (float)NewVal)
            {
                currparams.group_peq[CurrBand].Q = (float)NewVal;
                Utility.DesignEqBank(currparams);
            }

            if (bUpdate)
            {
                ResetFlat();

                CurrApp.nucore.MainWin.SupressMiniEQUpdate();
                CurrApp.nucore.MainWin.UpdateDisplay();
                CurrApp.nucore.SetUnsaved();

                if (apptype == ApplicationTab.preset && CurrBand == 1)
                    CurrApp.nucore.MainWin.UpdateUI_onHWPresetChanged();
            }

            return NewVal;
        }

        /// <summary>
        /// Toggles the stored enable flag of band CurrBand in the group given by ch, or in this
        /// control's own group when ch is -1. The new state is the inverse of what is stored: for
        /// example, a stored true becomes false. That state comes only from the stored flag.
        /// </summary>
        public void SetEnableVal(bool? NewVal, int ch = -1, DeviceParams dev = null)
        {

            App? CurrApp = Application.Current as App;
            int CurrLiveMem = CurrApp.nucore.CurrLiveMem;
            ApplicationTab apptype = MyTab;
            bool bOn;

            GroupPresetParams currparams = null;
            if (ch == -1)
            {
                ch = CurrGroupID;
            }
            int tch = (int)ch;

            currparams = CurrApp.nucore.GetGroupParams(CurrLiveMem, tch);
            bOn = !currparams.group_peq[CurrBand].enable;

            // When ch names another group, that group's band at the same index is toggled and
            // sent, but this control's label and selection are left alone.
            if (tch == CurrGroupID)
            {
                EnableVal = bOn;

                if (!bOn)
                    IsSelected = false;
            }

            // Unlike the other Set methods, this always redesigns the bank and sends the band,
            // because a toggle always changes the stored value.
            currparams.group_peq[CurrBand].enable = bOn;
            Utility.DesignEqBank(currparams);

            CurrApp.nucore.DSPSendCommand(tch + Defines.GROUPID_BASEIDX, false, (int)DevOpcode.GROUP_SET_PEQ, CurrLiveMem, tch, CurrBand, currparams.group_peq[CurrBand], null);


            ResetFlat();
            CurrApp.nucore.MainWin.UpdateDisplay();
            CurrApp.nucore.SetUnsaved();
        }

        #endregion

        private void ResetFlat()
        {
        }




        /// <summary>
        /// In the XAML, both the band name and the On/Off text call this handler, so clicking
        /// either one toggles the band of this control's own group.
        /// </summary>
        private void MLT_enable_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int tch = CurrGroupID;

            bool? bOn = null;
            SetEnableVal(bOn , tch) ;
        }

    }
}
