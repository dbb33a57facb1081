/*
 * Keeps the bindable state of one connected device and works out which controls a view may use
 * from the progress of its test steps. Plain setters store identity and firmware text, and most of
 * them raise PropertyChanged only when the value really changes. Each test step has an integer
 * state. NotifyNewUpdate resets those states at the start of an update, and SetOpLedState routes
 * later states to the matching property. Every step setter then recomputes CtrlEnabled,
 * CtrlFTEnabled and CtrlAirEnabled from the new value, the update state and the target model, so
 * those three flags follow the last step change.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Shared
{
    public class DeviceManElemInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Name, SN_String and DeviceModel are plain auto-properties that raise no PropertyChanged,
        /// so a bound view does not see later changes to them on its own.
        /// </summary>
        public string Name { get; set; }
        public string SN_String { get; set; }
        public string DeviceModel { get; set; }
        private string lic_list;
        private string fwver;
        private string fwtype;
        private string last_status;
        private string address;
        private ulong sn;
        private OpManagerState status;
        private bool ctrl_enabled;
        private bool ctrlFT_enabled;
        private bool ctrlAir_enabled;
        /// <summary>
        /// Step states start at 0. The code treats 1 as blocking the shared controls, and it checks
        /// the update step for 2 before allowing fine tuning.
        /// </summary>
        private int opstate_led;
        private int opstate_update;
        private int opstate_finalize;
        private int opstate_standby;
        private int opstate_airleakage;
        private int opstate_finetuning;
        private int opstate_speakersn;
        private bool bDoingAirLeakageTest;

        /// <summary>
        /// The constructor creates both of these, so a freshly built instance has them non-null.
        /// The protected setter lets subclasses replace them.
        /// </summary>
        public WaitingParams waitbarUPD { get; protected set; }
        public WaitingParams waitbarIP { get; protected set; }

        #region //INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Every notifying setter below
        /// passes its own property name through here.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
        #endregion
        public DeviceManElemInfo()
        {
            Name = string.Empty;
            // Address is set through its setter and raises PropertyChanged, while the other
            // strings are written straight to their fields. No handler can be attached yet during
            // construction.
            Address = string.Empty;
            SN_String = string.Empty;
            lic_list = string.Empty;
            fwver = string.Empty;
            fwtype = string.Empty;
            address = string.Empty;
            last_status = string.Empty;
            sn = 0;
            status = OpManagerState.Ready;
            waitbarUPD = new WaitingParams();
            waitbarIP = new WaitingParams();

            // TargetModel starts as Unknown, which keeps fine tuning disabled until
            // NotifyNewUpdate sets a model.
            TargetModel = SOLNEREXModel.Unknown;
            // The backing flags start false, so CtrlEnabled and CtrlAirEnabled change and notify
            // here. CtrlFTEnabled stays false and does not notify.
            CtrlEnabled = true;
            CtrlFTEnabled = false;
            CtrlAirEnabled = true;
        }
        #region // Common Properities
        /// <summary>
        /// Setting SN rebuilds SN_String through Utility.CreateSNString. Neither SN nor SN_String
        /// raises PropertyChanged.
        /// </summary>
        public ulong SN
        {
            get { return sn; }
            set
            {
                sn = value;
                string str = string.Empty;
                Utility.CreateSNString(sn, ref str, false);
                SN_String = str;
            }
        }

        public OpManagerState Status
        {
            get { return status; }
            set { if (status != value) { status = value; this.OnPropertyChanged(new PropertyChangedEventArgs("Status")); } }
        }

        public string Address
        {
            get { return address; }
            set { if (address != value) { address = value; this.OnPropertyChanged(new PropertyChangedEventArgs("Address")); } }
        }
        /// <summary>
        /// Joins the licence strings with "\n" between entries and none after the last, so ["A",
        /// "B"] becomes "A\nB". An empty list gives the localized no-licence label instead. The
        /// result goes through LicList so the change is notified.
        /// </summary>
        public void CreateLicList(List<string> all_licstring)
        {
            string str_all = string.Empty;
            int cnt = all_licstring.Count;
            if (cnt > 0)
            {
 
                for (int i = 0; i < cnt; i++)
                {
                    str_all += all_licstring[i];
                    if (i < cnt - 1) str_all += "\n";
                }
            }
            else
            {
                str_all = LanguageManager.Instance.GetLabel(LabelID.LICENCE_NOLICENCE);
            }
            LicList = str_all;
        }

        public string LicList
        {
            get { return lic_list; }
            set { if (lic_list != value) { lic_list = value; this.OnPropertyChanged(new PropertyChangedEventArgs("LicList")); } }
        }
        //---------------------------------------------------------------
        public void SetFWInfo(FirmwareInfo info)
        {
            FWVerString = info.version.Major.ToString() + "." + info.version.Minor.ToString() + "." + info.version.Build.ToString() + "." + info.version.Revision.ToString();
            fwtype = string.Empty;
            // A type with no case here leaves fwtype empty. NOSwFIRIN uses the same label as
            // NOS.
            switch ((CommonDefLibrary.FWType)info.type)
            {
                case CommonDefLibrary.FWType.NoProc: // FW進入NOPROCの場合FWInfoを取れないのでInvalid
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_NOPROC);
                    break;
                case CommonDefLibrary.FWType.Bootloader:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_RESCUE);
                    break;
                case CommonDefLibrary.FWType.NOS:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_NOS);
                    break;
                case CommonDefLibrary.FWType.NMA:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_NMA);
                    break;
                case CommonDefLibrary.FWType.ANC:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_ANC);
                    break;
                case CommonDefLibrary.FWType.BTAudio:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_BTAUDIO);
                    break;
                case CommonDefLibrary.FWType.Audio3D:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_AUDIO3D);
                    break;
                case CommonDefLibrary.FWType.Arch:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_ARCH);
                    break;
                case CommonDefLibrary.FWType.SOLNEREX_Spk:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_SOLNEREX_SPK);
                    break;
                case CommonDefLibrary.FWType.SOLNEREX_Sub:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_SOLNEREX_SUB);
                    break;
                case CommonDefLibrary.FWType.NOSwFIRIN:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_NOS);
                    break;
                case CommonDefLibrary.FWType.SOLNEREX_Spk_Adv:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_SOLNEREX_SPK_ADV);
                    break;
                case CommonDefLibrary.FWType.SOLNEREX_Sub_Adv:
                    fwtype = LanguageManager.Instance.GetLabel(LabelID.FWTYPE_SOLNEREX_SUB_ADV);
                    break;
            }
            FWTypeString = fwtype;
        }
        public string FWVerString
        {
            get { return fwver; }
            set { if (fwver != value) { fwver = value; this.OnPropertyChanged(new PropertyChangedEventArgs("FWVerString")); } }
        }

        public string FWTypeString
        {
            get { return fwtype; }
            set { if (fwtype != value) { fwtype = value; this.OnPropertyChanged(new PropertyChangedEventArgs("FWTypeString")); } }
        }
        public string LastStatusString
        {
            get { return last_status; }
            set { if (last_status != value) { last_status = value; this.OnPropertyChanged(new PropertyChangedEventArgs("LastStatusString")); } }
        }
        #endregion
        /// <summary>
        /// Set only in the constructor and in NotifyNewUpdate. UpdateFTEnable reads it to rule out
        /// fine tuning for Bass08 and Unknown.
        /// </summary>
        private SOLNEREXModel TargetModel { get; set; }
        /// <summary>
        /// Starts a new update cycle. The update step goes to 1 first, which clears CtrlEnabled,
        /// and then the other steps go back to 0.
        /// </summary>
        public void NotifyNewUpdate(SOLNEREXModel newmodel)
        {
            this.TargetModel = newmodel ;
            OpState_Update = 1;
            // Each setter acts only on a real change, so a step that was already 0 is skipped. A
            // step that was nonzero calls UpdateEnable(0), which sets CtrlEnabled back to true, so
            // the flags end as the last changed step leaves them.
            OpState_LED = 0;
            OpState_Standby = 0;
            OpState_AirLeakage = 0;
            OpState_Finalize = 0;
            OpState_SpeakerSN = 0;
            OpState_FineTuning = 0;
        }
        /// <summary>
        /// Routes a state to the step property that matches type, so the same side effects apply as
        /// when that property is set directly. A type with no branch is ignored.
        /// </summary>
        public void SetOpLedState(ManTestType type, int state)
        {
            if (type == ManTestType.LED)
            {
                this.OpState_LED = state;
            }
            else if (type == ManTestType.Update)
            {
                this.OpState_Update = state;
            }
            else if (type == ManTestType.Standby)
            {
                this.OpState_Standby = state;
            }
            else if (type == ManTestType.AirLeakage)
            {
                this.OpState_AirLeakage = state;
            }
            else if (type == ManTestType.Finalize)
            {
                this.OpState_Finalize = state;
            }
            else if (type == ManTestType.SpeakerSN)
            {
                this.OpState_SpeakerSN = state;
            }
            else if (type == ManTestType.FineTuning)
            {
                this.OpState_FineTuning = state;
            }
        }
        /// <summary>
        /// CtrlEnabled, CtrlFTEnabled and CtrlAirEnabled are normally driven by UpdateEnable and
        /// UpdateFTEnable. A direct set holds only until the next step change recomputes them.
        /// </summary>
        public bool CtrlEnabled
        {
            get { return ctrl_enabled; }
            set { if (ctrl_enabled != value) { ctrl_enabled = value; this.OnPropertyChanged(new PropertyChangedEventArgs("CtrlEnabled")); } }
        }
        public bool CtrlFTEnabled
        {
            get { return ctrlFT_enabled; }
            set
            {
                if (ctrlFT_enabled != value)
                {
                    ctrlFT_enabled = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("CtrlFTEnabled"));
                }
            }
        }

        public bool CtrlAirEnabled
        {
            get { return ctrlAir_enabled; }
            set
            {
                if (ctrlAir_enabled != value)
                {
                    ctrlAir_enabled = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("CtrlAirEnabled"));
                }
            }
        }

        /// <summary>
        /// As with the other step setters, an unchanged value does nothing. A change notifies first
        /// and then recomputes the control flags from the new value.
        /// </summary>
        public int OpState_LED
        {
            get { return opstate_led; }
            set { if (opstate_led != value) 
            { 
                opstate_led = value; 
                this.OnPropertyChanged(new PropertyChangedEventArgs("OpState_LED")); 
                UpdateEnable(value); 
            } }
        }

        public int OpState_Update
        {
            get { return opstate_update; }
            set { if (opstate_update != value) 
            { 
                opstate_update = value; 
                this.OnPropertyChanged(new PropertyChangedEventArgs("OpState_Update")); 
                UpdateEnable(value); 
            } }
        }

        public int OpState_Finalize
        {
            get { return opstate_finalize; }
            set { if (opstate_finalize != value) { opstate_finalize = value; this.OnPropertyChanged(new PropertyChangedEventArgs("OpState_Finalize")); UpdateEnable(value); } }
        }

        public int OpState_Standby
        {
            get { return opstate_standby; }
            set { if (opstate_standby != value) { opstate_standby = value; this.OnPropertyChanged(new PropertyChangedEventArgs("OpState_Standby")); UpdateEnable(value); } }
        }

        public int OpState_AirLeakage
        {
            get { return opstate_airleakage; }
            set { if (opstate_airleakage != value) 
            { 
                opstate_airleakage = value; 
                this.OnPropertyChanged(new PropertyChangedEventArgs("OpState_AirLeakage"));
                // DoingAirLeakageTest is true exactly while this step is 1. It is updated before
                // UpdateEnable, so both notifications reflect the same state.
                DoingAirLeakageTest = (value == 1) ? true : false;
                UpdateEnable(value); 
            } }
        }
        /// <summary>
        /// Unlike the other steps, fine tuning recomputes only CtrlFTEnabled, so its state never
        /// changes CtrlEnabled or CtrlAirEnabled.
        /// </summary>
        public int OpState_FineTuning
        {
            get { return opstate_finetuning; }
            set { if (opstate_finetuning != value) { opstate_finetuning = value; this.OnPropertyChanged(new PropertyChangedEventArgs("OpState_FineTuning")); UpdateFTEnable(); } }
        }
        public int OpState_SpeakerSN
        {
            get { return opstate_speakersn; }
            set { if (opstate_speakersn != value) { opstate_speakersn = value; this.OnPropertyChanged(new PropertyChangedEventArgs("OpState_SpeakerSN")); UpdateEnable(value); } }
        }

        public bool DoingAirLeakageTest
        {
            get { return bDoingAirLeakageTest; }
            set { if (bDoingAirLeakageTest != value) { bDoingAirLeakageTest = value; this.OnPropertyChanged(new PropertyChangedEventArgs("DoingAirLeakageTest")); } }
        }

        /// <summary>
        /// Both helpers read CtrlEnabled, so it must be set first. For example, setting the LED
        /// step to 1 makes CtrlEnabled false, which turns CtrlFTEnabled off and turns
        /// CtrlAirEnabled off unless the air leakage step is 1.
        /// </summary>
        void UpdateEnable(int newVal)
        {
            // Any value other than 1, including 0 and 2, enables the controls.
            this.CtrlEnabled = (newVal == 1) ? false : true;
            UpdateFTEnable();
            UpdateAirLeakeageEnable();
        }
        void UpdateFTEnable()
        {
            bool bSet = false;
            // Bass08 and Unknown never get fine tuning, whatever the step states are.
            if (TargetModel == SOLNEREXModel.Bass08 || TargetModel == SOLNEREXModel.Unknown)
            {
                bSet = false;
            }
            else
            {
                // For other models, fine tuning needs the update step at 2 and CtrlEnabled true.
                // For example, update at 2 with the LED step at 1 gives false.
                bSet = (this.OpState_Update == 2) ? this.CtrlEnabled : false;
            }
            this.CtrlFTEnabled = bSet;
        }
        void UpdateAirLeakeageEnable()
        {
            bool bSet = this.CtrlEnabled;
            // While the air leakage step is 1, this control stays enabled even though UpdateEnable
            // has just cleared CtrlEnabled. The check reads the field, which the setter has
            // already updated.
            if (opstate_airleakage == 1)
            {
                bSet = true;
            }
            this.CtrlAirEnabled = bSet ;
        }
    }
}
