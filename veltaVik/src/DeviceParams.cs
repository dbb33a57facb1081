/*
 * Holds the full parameter set of one networked device and the communication state machines that
 * act on it. The constructor fills a DeviceInfo with placeholder capacities and registers one
 * state machine per opcode in sm_list, plus one machine shared through NUCoreApp. It then calls
 * InitAllocParams, which builds the processing blocks and resets them through DefaultParams to the
 * factory layout for the detected speaker or bass model. Incoming state changes reach the machines
 * through StateMachine_GoTo, which routes by opcode. Dispose unregisters the device and drops its
 * blocks and machines; after that DefaultParams does nothing, because devinfo is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net.NetworkInformation;
using CommonDefLibrary;
using Shared;
using veltaVik.DataManager.StateMachine;
using veltaVik.DataBlocks;
using veltaVik.DataManager;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given arguments and does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The delegate is copied to a local before the null check. A handler removed on
            // another thread between the check and the call therefore cannot leave a null delegate
            // to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion PropertyChanged

        private NUCoreApp nucore;
        private bool bCurrent;
        private bool bValidated;
        private bool bSelected;
        /// <summary>
        /// Set to 0 by the constructor; nothing else here writes it.
        /// </summary>
        public ulong virtual_from_realSN;
        /// <summary>
        /// Captured once in the constructor from GetHashCode. The create and delete notifications
        /// call GetHashCode again rather than reading this field.
        /// </summary>
        public int HashCode;
        public DiscoveryWith discovered_with;
        public DeviceInfo devinfo { get; protected set; }
        public KeepAliveErrorManager keepalive;
        private DeviceStateIcon stateincon_prev;
        public int count_msg;
        /// <summary>
        /// Every state machine that StateMachine_GoTo can reach by opcode, filled in the
        /// constructor. It also holds nucore.sm_ResolvesConflicts, which belongs to the application
        /// rather than to this device.
        /// </summary>
        public List<StateMachineManager> sm_list;
        public List<GenericBlockParams> block_list;
        private StateMachine_GetInitInfo sm_GetInfo;
        private StateMachine_Finalize sm_Finalize;
        private StateMachine_WaitForDSPReady sm_WaitForDSPReady;
        private StateMachine_SendInModuleMixerAndEnable sm_SendInModuleMixerAndEnable;
        private StateMachine_SyncDevPc sm_SyncDevPC;
        private StateMachine_SwitchFirmware sm_SwitchFW;
        private StateMachine_FactoryDefault sm_FactoryDef;
        private StateMachine_SetBoardInfo sm_SetBrdInfo;
        private StateMachine_UpdateFirmware sm_UpdateFW;
        private StateMachine_SendFIRCustom sm_SendFIRCustom;
        private StateMachine_ExportLog sm_ExportLog;
        private StateMachine_UpdateFirmware_wExport sm_UpdateFW_wExport;
        private StateMachine_SyncPcDev sm_SyncPcDev;
        private StateMachine_SetAmpliConfig sm_SetAmpliConfig;
        private StateMachine_SetHWFixRevision sm_SetHWFixRevision;
        private StateMachine_ManProductTest sm_ManProductTest;
        private StateMachine_SendGroupData sm_SendGroupData;
        private StateMachine_SetManufacturerModel sm_SetManufacturerModel;
        private StateMachine_SendCurrPot_forAsterisk sm_SendCurrPot_forAsterisk;
        private StateMachine_ManProduct_CleanSOLNEREX sm_ManProduct_CleanSOLNEREX;
        private StateMachine_SendAllParams sm_SendAllParams;
        private StateMachine_SyncAndExport sm_SyncAndExport;
        private StateMachine_ImportAndSync sm_ImportAndSync;
        private StateMachine_SyncAndUpload sm_SyncAndUpload;
        private StateMachine_SpeakerQCTest sm_SpeakerQCTest;
        private Statemachine_SendAllVCBParams sm_SendAllVCBParams;
        /// <summary>
        /// The only machine field that is public, and the only machine the constructor builds
        /// without a reference to this device.
        /// </summary>
        public StateMachine_ChangeDHCP sm_ChangeDHCP;
        private StateMachine_GoToStandby sm_GoToStandby;
        private StateMachine_FactoryAndRecovery sm_FactoryAndRecovery;
        private StateMachine_SetStandby sm_SetStandby;
        private StateMachine_SavePreset sm_SavePreset;
        private StateMachine_ReconnectDevice sm_ReconnectDevice;
        private StateMachine_FastDiscovery sm_FastDiscovery;
        private StateMachine_IOTest sm_IOTest;
        private StateMachine_IODiagnostics sm_IODiagnostics;
        private DelayParams delayin;
        private DelayParams delayout;
        private GainParams gainin;
        private GainParams gainout;
        private XoverFilterParams xover;
        private MixerParams mixer;
        private EQFilterParams eqin1;
        private EQFilterParams eqin2;
        private EQFilterParams eqout1;
        private EQFilterParams eqout2;
        private LimiterParams limiter;
        private FIRFilterParams firout;
        private FIRFilterParams firin;
        private OutputModuleParams outmodule;
        public DataPosition_inFile file_position;

        public bool bNUMCHSW_MAX_default;
        /// <summary>
        /// Indexed as [live memory][pin] by DefaultParams, with the memory index running up to
        /// NumLiveMem and the pin index up to NumPinIn.
        /// </summary>
        public PinInInfo[][] pin_input;
        public PinOutInfo[][] pin_output;
        public GenericModuleParam[][] module_input;
        public GenericModuleParam[][] module_output;
        public Shared.ExternalHWControl extHWctr;
        private bool bHWLimiterAlignment;
        public GPIOManager gpio;
        public BluetoothInfo bluetooth;
        /// <summary>
        /// DefaultParams resets one entry per output pin, so the array needs at least NumPinOut
        /// entries.
        /// </summary>
        public PinAmpliConfig[] pin_amplifier;
        public SourcesDataManager sources;
        public ZonesManager zones;
        public List<ModuleUserLabelParams> module_userlabel_list;
        public ProbeManager probe_manager;
        public LedRGBManager ledRGB;
        public DateTime? configID_date;

        private SOLNEREXModel solnerex_model;

        /// <summary>
        /// Both start at -1 in the constructor.
        /// </summary>
        private int pinInDante0;
        private int pinOutDante0;
        public GenericUsedParams genparams;
        public NewChangedParams new_params;
        public string CurrFWPath;
        /// <summary>
        /// Cleared to null by the constructor and stays null until a value is assigned.
        /// </summary>
        public uint? new_HWFixValue;

        /// <summary>
        /// Puts every live memory back to the factory layout: pins reset, modules set to their
        /// default bypass, mixer/xover/split maps reset, and amplifier pins reset. For
        /// IsSOLNEREXSpeaker or IsSOLNEREXBass devices it then sets model pins, labels, hardware
        /// selector positions and used masks, ending with InitHWPreset. InitAllocParams calls it
        /// after the FIR limits are set.
        /// </summary>
        private void DefaultParams()
        {
            // Returns before anything is touched when devinfo is null, which is the state Dispose
            // leaves behind.
            if (devinfo == null) return;

            // Each pass resets one live memory; i2 is the memory index handed to every SetBypass
            // and map call below.
            for (int i2 = 0; i2 < NumLiveMem; i2++)
            {
                // The outer length of the pin arrays is checked before use. A pin array shorter
                // than NumLiveMem then skips the missing memories instead of throwing, while the
                // module defaults still run for them.
                if (i2 < pin_input.Length)
                {
                    for (int i3 = 0; i3 < NumPinIn; i3++)
                        pin_input[i2][i3].Reset(i3);
                }
                if (i2 < pin_output.Length)
                {
                    for (int i3 = 0; i3 < NumPinOut; i3++)
                        pin_output[i2][i3].Reset(i3);
                }

                // Module bypass defaults apply only when the gender is known. A device of Unknown
                // gender gets its pins reset but keeps the bypass state its blocks already have.
                if (devinfo.Gender != DeviceGender.Fake)
                {
                    // Input chain default: delay, both EQs and FIR are bypassed, while gain and
                    // mixer pass signal. Any block that is null is skipped.
                    for (int i3 = 0; i3 < NumModIn; i3++)
                    {
                        if (delayin != null)
                            delayin.SetBypass(i2, i3, true);
                        if (gainin != null)
                            gainin.SetBypass(i2, i3, false);
                        if (mixer != null)
                            mixer.SetBypass(i2, i3, false);
                        if (eqin1 != null)
                            eqin1.SetBypass(i2, i3, true);
                        if (eqin2 != null)
                            eqin2.SetBypass(i2, i3, true);
                        if (firin != null)
                            firin.SetBypass(i2, i3, true);
                    }
                    // Runs once per memory, after the input modules and before the output modules.
                    ResetAllMixerXoverSplitMaps(i2);

                    // Output chain default: gain passes signal; delay, both EQs, limiter and FIR
                    // are bypassed.
                    for (int i3 = 0; i3 < NumModOut; i3++)
                    {
                        if (gainout != null)
                            gainout.SetBypass(i2, i3, false);
                        if (delayout != null)
                            delayout.SetBypass(i2, i3, true);
                        if (eqout1 != null)
                            eqout1.SetBypass(i2, i3, true);
                        if (eqout2 != null)
                            eqout2.SetBypass(i2, i3, true);
                        if (limiter != null)
                            limiter.SetBypass(i2, i3, true);
                        if (firout != null)
                            firout.SetBypass(i2, i3, true);
                    }
                }
            }
            // Runs once after all memories rather than per memory, since pin_amplifier is a
            // single-dimension array with no memory index.
            for (int i2 = 0; i2 < NumPinOut; i2++)
                pin_amplifier[i2].Reset();

            // The model defaults overwrite part of what the generic pass above set, so this block
            // must stay after it.
            if (IsSOLNEREXSpeaker)
            {
                // Same standby threshold and time as the bass branch below.
                devinfo.audio_settings.standby.threshold = -90.0;
                devinfo.audio_settings.standby.tostandby_time = 1800.0;

                for (int i2 = 0; i2 < NumLiveMem; i2++)
                {
                    // Takes FIR input module 0 out of the bypass the generic pass just set, in
                    // every memory.
                    firin.SetBypass(i2, 0, false);//FIR1 module 0
                    pin_input[i2][0].enable = true; //Analog - PAIR 1
                    // In the single layout the second input stays disabled and is labelled N/A.
                    pin_input[i2][1].enable = false;//N/A    - PAIR 1 (in single config)
                    pin_input[i2][2].enable = true; //AES L  - PAIR 2
                    pin_input[i2][3].enable = true; //AES R  - PAIR2
                    pin_input[i2][0].label = "Analog";
                    pin_input[i2][1].label = "N/A";
                    pin_input[i2][2].label = "AES L";
                    pin_input[i2][3].label = "AES R";
                    pin_output[i2][0].enable = true;//Out1   - PAIR 1
                    pin_output[i2][1].enable = true;//Out2   - PAIR 1
                    pin_output[i2][2].enable = true;//Out3   - PAIR 2
                    pin_output[i2][3].enable = true;//Out4   - PAIR 2
                    pin_output[i2][0].label = "Out 1";
                    pin_output[i2][1].label = "Out 2";
                    pin_output[i2][2].label = "Out 3";
                    pin_output[i2][3].label = "Out 4";

                    // Default Pin settings and Modules for Double Sat configuration
                    if (IsSOLNEREXDoubleSat == true)
                    {
                        // The double satellite layout also enables the second input pin and FIR
                        // module 1, and relabels the outputs as woofer and tweeter per side.
                        firin.SetBypass(i2, 1, false);//FIR1 module 1
                        pin_input[i2][1].enable = true; //Analog - PAIR 1
                        pin_input[i2][0].label = "Analog L";
                        pin_input[i2][1].label = "Analog R";
                        pin_output[i2][0].label = "Woofer L";
                        pin_output[i2][1].label = "Tweeter L";
                        pin_output[i2][2].label = "Woofer R";
                        pin_output[i2][3].label = "Tweeter R";
                    }
                    // Runs after ResetAllMixerXoverSplitMaps for the same memory, and after this
                    // memory's pins, labels and FIR bypass are final.
                    CustomizeMixerXoverSplitMaps(i2);
                }
                // num_pos entries are filled only while still 0, so counts already present are
                // kept. Example for entry 0: a T40 with FWRevision at or above the LINREDUCTION
                // change but below LINREVERT gets 2; the same model outside that window gets 3;
                // any other model gets 2.
                if (extHWctr.num_pos[0] == 0)
                    extHWctr.num_pos[0] = (FWRevision >= CommonDef.GetFWRevChange(RevChange.LINREDUCTION) && FWRevision < CommonDef.GetFWRevChange(RevChange.LINREVERT)) ? 2 : IsHEDDT40Model == true ? 3 : 2;
                if (extHWctr.num_pos[1] == 0)
                    extHWctr.num_pos[1] = IsHEDDT40Model ? 0 : 2;
                if (extHWctr.num_pos[2] == 0)
                    extHWctr.num_pos[2] = 3;
                if (extHWctr.num_pos[3] == 0)
                    extHWctr.num_pos[3] = 4;
                if (extHWctr.num_pos[4] == 0)
                    extHWctr.num_pos[4] = 4;
                if (extHWctr.num_pos[5] == 0)
                    extHWctr.num_pos[5] = 25;
                // Validation runs after the missing counts are filled in and before the current
                // positions are written.
                extHWctr.CheckIsValid();

                // Unlike num_pos, the current positions are overwritten unconditionally.
                extHWctr.curr_pos[0] = 0; //bypassed
                extHWctr.curr_pos[1] = 0; //bypassed
                extHWctr.curr_pos[2] = 0; //bypassed
                extHWctr.curr_pos[3] = 0; //bypassed
                extHWctr.curr_pos[4] = 2; //adjustind crossover model
                extHWctr.curr_pos[5] = 12; //50W

                // default selectors for asterisks
                extHWctr.curr_asterisk_pos[0] = 13;//default i.e. [0 0 0] third column
                extHWctr.curr_asterisk_pos[1] = 1; //L
                extHWctr.curr_asterisk_pos[2] = 1;
                extHWctr.curr_asterisk_pos[3] = 5; //Under 20Hz
                extHWctr.curr_asterisk_pos[4] = 5; //2-way flat - HPF_12 LPF_12
                extHWctr.curr_asterisk_pos[5] = 1;
                extHWctr.curr_asterisk_pos[6] = 1; //Smart Bass off
                extHWctr.curr_asterisk_pos[7] = 3; //0dB
                extHWctr.curr_asterisk_pos[8] = 1; //445W

                //---- No filters ----
                if (HEDDdevModel == SOLNEREXModel.Type40)
                {
                    extHWctr.used_mask.eqin[0] = 8;
                    extHWctr.used_mask.eqout1[0] = 0;
                    extHWctr.used_mask.firin[0] = 1;
                    extHWctr.used_mask.gainin[0] = 0;
                    extHWctr.used_mask.xover[0] = 4;
                    extHWctr.used_mask.gainout[0] = 0;//GainOut 0
                }
                else if (HEDDdevModel == SOLNEREXModel.T50)
                {
                    extHWctr.used_mask.eqin[0] = 0;
                    extHWctr.used_mask.delayin[0] = 8;
                    extHWctr.used_mask.eqout1[0] = 8;
                    extHWctr.used_mask.firin[0] = 9;
                    extHWctr.used_mask.gainin[0] = 8;
                    extHWctr.used_mask.xover[0] = 0;
                    extHWctr.used_mask.xover[1] = 0;
                    extHWctr.used_mask.xover[2] = 0;
                    extHWctr.used_mask.gainout[0] = 12;
                }
                else
                {
                    extHWctr.used_mask.eqin[0] = 8;
                    extHWctr.used_mask.eqout1[0] = 6;
                    extHWctr.used_mask.firin[0] = 7;
                    extHWctr.used_mask.gainin[0] = 7;
                    extHWctr.used_mask.xover[0] = 6;
                    extHWctr.used_mask.gainout[0] = 0;//GainOut 0
                    // Only models other than T40 and T50 get second-module masks for the double
                    // satellite layout.
                    if (IsSOLNEREXDoubleSat == true)
                    {
                        extHWctr.used_mask.eqin[1] = 8;
                        extHWctr.used_mask.eqout1[2] = 6;
                        extHWctr.used_mask.firin[1] = 7;
                        extHWctr.used_mask.gainin[1] = 7;
                        extHWctr.used_mask.xover[1] = 6;
                    }
                }
                // Last step of the branch, after the masks and positions are in place.
                InitHWPreset();
            }
            else if (IsSOLNEREXBass)
            {
                devinfo.audio_settings.standby.threshold = -90.0;
                devinfo.audio_settings.standby.tostandby_time = 1800.0;
                // The sample rate is read once before the loop and reused for every memory's EQ
                // design.
                double fs_value = GetSampleRate(FSSRGet.RealVal);

                for (int i2 = 0; i2 < NumLiveMem; i2++)
                {
                    // Only FIR module 0 and EQ1 input module 0 pass signal; the other two of each
                    // are bypassed.
                    firin.SetBypass(i2, 0, false); //FIR1 module 0
                    firin.SetBypass(i2, 1, true); //FIR2 module 0
                    firin.SetBypass(i2, 2, true); //FIR3 module 0
                    eqin1.SetBypass(i2, 0, false); //EQ1IN module 0
                    eqin1.SetBypass(i2, 1, true);  //EQ1IN module 1
                    eqin1.SetBypass(i2, 2, true);  //EQ1IN module 2
                    (eqin1.GetParams(i2, 0) as EQChannelParams).pheq[0].freq = (float)Shared.Defines.HEDDBASS_DEFAULT_CUTOFF;
                    // The default cutoff is written into band 0 of EQ1 module 0 just before
                    // DesignEqBank receives the same channel params. The LR2 bank is designed at
                    // fs_value.
                    Utility.DesignEqBank(EQType.PhEQ, (eqin1.GetParams(i2, 0) as EQChannelParams), (int)fs_value);

                    pin_input[i2][0].enable = true; //Analog - PAIR 1
                    pin_input[i2][1].enable = true; //Analog - PAIR 1
                    pin_input[i2][2].enable = true; //AES L  - PAIR 2
                    pin_input[i2][3].enable = true; //AES R  - PAIR2
                    // Analog inputs are labelled R then L, the opposite order from the double
                    // satellite speaker.
                    pin_input[i2][0].label = "Analog R";
                    pin_input[i2][1].label = "Analog L";
                    pin_input[i2][2].label = "AES L";
                    pin_input[i2][3].label = "AES R";
                    pin_output[i2][0].enable = true;//Out1   - PAIR 1
                    pin_output[i2][1].enable = true;//Out2   - PAIR 1
                    pin_output[i2][2].enable = true;//Out3   - PAIR 2
                    // Only three outputs are used; the fourth is disabled and labelled N/A.
                    pin_output[i2][3].enable = false;//Out4   - PAIR 2
                    pin_output[i2][0].label = "Sub-woofer";
                    pin_output[i2][1].label = "Sat R";
                    pin_output[i2][2].label = "Sat L";
                    pin_output[i2][3].label = "N/A";

                    CustomizeMixerXoverSplitMaps(i2);
                }
                // Only num_pos indices 0, 1, 2, 4 and 5 are filled here. Index 3 is left as it is,
                // and curr_pos also skips index 3.
                if (extHWctr.num_pos[0] == 0)
                    extHWctr.num_pos[0] = 2;
                if (extHWctr.num_pos[1] == 0)
                    extHWctr.num_pos[1] = 2;
                if (extHWctr.num_pos[2] == 0)
                    extHWctr.num_pos[2] = 3;
                if (extHWctr.num_pos[4] == 0)
                    extHWctr.num_pos[4] = 4;
                if (extHWctr.num_pos[5] == 0)
                    extHWctr.num_pos[5] = 25;
                extHWctr.CheckIsValid();

                extHWctr.curr_pos[0] = 0; //bypassed
                extHWctr.curr_pos[1] = 0; //bypassed
                extHWctr.curr_pos[2] = 0; //to bypass
                extHWctr.curr_pos[4] = 2; //adjustind crossover model
                extHWctr.curr_pos[5] = 12; //50W

                // default selectors for asterisks
                extHWctr.curr_asterisk_pos[0] = 13;//default i.e. [0 0 0]
                extHWctr.curr_asterisk_pos[1] = 1; //L
                extHWctr.curr_asterisk_pos[2] = 1;
                extHWctr.curr_asterisk_pos[3] = 5; //Under 20Hz
                extHWctr.curr_asterisk_pos[4] = 5; //2-way flat - HPF_12 LPF_12
                extHWctr.curr_asterisk_pos[5] = 1;
                extHWctr.curr_asterisk_pos[6] = 1; //Smart Bass off
                extHWctr.curr_asterisk_pos[7] = 3; //0dB
                extHWctr.curr_asterisk_pos[8] = 1; //445W

                //---- No filters ----
                extHWctr.used_mask.eqout1[0] = 6;
                // The bass masks include delayout modules 1 and 2, and no model check is made.
                extHWctr.used_mask.firin[0] = 7;
                extHWctr.used_mask.gainin[0] = 7;
                extHWctr.used_mask.delayout[1] = 3;
                extHWctr.used_mask.delayout[2] = 3;
                extHWctr.used_mask.xover[0] = 6;
                extHWctr.used_mask.gainout[0] = 0;

                // Last step of the bass branch, as in the speaker branch.
                InitHWPreset();
            }
        }

        //================================
        //   Modules alloc
        //================================
        public void InitAllocParams(bool bDiscardInit = false, bool bFromLoadDevice = false)
        {
            // Blocks and preset info are always allocated. With bDiscardInit the method stops
            // there, leaving FIR limits, defaults, sources and zones untouched. bFromLoadDevice is
            // only forwarded to CreateBlockList.
            CreateBlockList(FWType, bFromLoadDevice);
            InitAllocPresetInfo();

            if (bDiscardInit == true) return;

            // FIR order limits come from fir_ordermax and are set before DefaultParams runs. A
            // null FIR block is skipped.
            if (firin != null)
                firin.InitLimitVal(devinfo.fwInfo.fir_ordermax);
            if (firout != null)
                firout.InitLimitVal(devinfo.fwInfo.fir_ordermax);

            // Defaults come first, then sources and zones. Both managers must already exist; the
            // constructor creates them before its call here.
            DefaultParams();
            sources.InitParams();
            zones.InitParams();
        }
        private bool bShowMessageBox_onRestartTCP;
        private bool bMouseSelected;

        /// <summary>
        /// Unregisters the device from the main window (only when one exists) and from nucore, and
        /// removes its temporary speaker block file. It then drops machines and blocks. The calls
        /// that take SN run before devinfo is cleared; afterwards DefaultParams returns at once.
        /// </summary>
        public void Dispose()
        {
            if (nucore.MainWin != null)
                nucore.MainWin.RemoveDeviceFromChild(SN);
            nucore.NotifyDeviceParamsDelete(GetHashCode());
            nucore.RemoveSpeakerBlockTmpFile(SN);
            // Clearing removes only the references this list holds, including the one to the
            // shared nucore.sm_ResolvesConflicts. No machine is ended here.
            sm_list.Clear();
            block_list.Clear();
            devinfo = null;
            delayin = null;
            delayout = null;
            gainin = null;
            gainout = null;
            xover = null;
            mixer = null;
            eqin1 = null;
            eqin2 = null;
            eqout1 = null;
            eqout2 = null;
            limiter = null;
            firin = null;
            firout = null;
            outmodule = null;
        }

        /// <summary>
        /// Builds a device with placeholder capacities of 6 live memories and 8 pins and modules
        /// each way, registers its state machines, then allocates and defaults all parameters.
        /// Speaker and standby speaker genders are announced to nucore at the end.
        /// </summary>
        public DeviceParams(NUCoreApp obj, DeviceGender _gender, ulong SN)
        {
            nucore = obj;
            HashCode = GetHashCode();
            discovered_with = DiscoveryWith.TCP;
            devinfo = new DeviceInfo();
            devinfo.boardInfo.SN = SN;
            // For a device that is not physical, the firmware version copies the application's
            // software version, and both editor preset flags are set. The manufacturer id is taken
            // from nucore.man.
            if (IsNotPhysicalDev)
            {
                devinfo.fwInfo.version.Major = (uint)nucore.SWVersion.Major;
                devinfo.fwInfo.version.Minor = (uint)nucore.SWVersion.Minor;
                devinfo.fwInfo.version.Build = (uint)nucore.SWVersion.Build;
                devinfo.fwInfo.version.Revision = (uint)nucore.SWVersion.Revision;
                devinfo.fwInfo.bFirEditorPreset = true;
                devinfo.fwInfo.bLinkBlockManPreset = true;
                devinfo.boardInfo.manufacturer_id = nucore.man.ID_Whole;
            }
            devinfo.Gender = _gender;
            // IsSync is true only for NoComm and StandbyPairNoComm. bWaitFirstSync is always its
            // opposite, so every gender that communicates starts out waiting for its first sync.
            devinfo.IsSync = (devinfo.Gender == DeviceGender.Virtual || devinfo.Gender == DeviceGender.AdminDevice) ? true : false;
            devinfo.bWaitFirstSync = (devinfo.IsSync == false) ? true : false;
            devinfo.Inconsistent = InconsistentState.IsCompatible;
            devinfo.bBoardInfoDone = IsNotPhysicalDev;
            virtual_from_realSN = 0;
            // Placeholder capacities; InitAllocVect is called only after all of these counts are
            // set.
            devinfo.fwInfo.num_livemem = 6;
            devinfo.fwInfo.num_pinin = 8;
            devinfo.fwInfo.num_inmod = 8;
            devinfo.fwInfo.num_outmod = 8;
            devinfo.fwInfo.num_pinout = 8;
            devinfo.fwInfo.num_inmod_light = 0;
            devinfo.fwInfo.num_outmod_light = 0;
            devinfo.fwInfo.InitAllocVect();
            // The type starts as the out-of-range value -99 and becomes TST unless IsFake is true.
            // target[0] then takes whatever FWType reports.
            devinfo.fwInfo.type = (FWType)(-99);
            if (IsFake == false)
                devinfo.fwInfo.type = FWType.NOS;
            devinfo.fwInfo.target[0].type = FWType;
            devinfo.security.LCDpswd = -1;
            // Delay limits are converted from 100 m for inputs and 10 m for outputs into samples.
            devinfo.fwInfo.delaymax_in = Utility.ConvertDelay(UMType.meter, 100.0, UMType.samples, 0);
            devinfo.fwInfo.delaymax_out = Utility.ConvertDelay(UMType.meter, 10.0, UMType.samples, 0);

            // The manager is built with 3, and OnNotifyKeepAliveRestored is subscribed to its
            // restore notification.
            keepalive = new KeepAliveErrorManager(3);
            keepalive.onNotifyKeepAliveRestored += new KeepAliveErrorManager.OnNotifyKeepAliveRestored(OnNotifyKeepAliveRestored);
            stateincon_prev = DeviceStateIcon.Empty;
            // A four-byte address buffer is allocated, all zero. The communication mode is set
            // only for Speaker and StandbySpeaker.
            devinfo.comm_info.Address = new byte[4];
            if (_gender == DeviceGender.Real ||
                _gender == DeviceGender.DemoDev)
            {
                devinfo.comm_info.Mode = CommunicationMode.TCP;
            }
            solnerex_model = SOLNEREXModel.Unknown;
            pinInDante0 = -1;
            pinOutDante0 = -1;
            waitbar = new WaitingParamsInterface(nucore.MainWin, this);
            genparams = new GenericUsedParams();
            new_params = new NewChangedParams();
            CurrFWPath = string.Empty;
            new_HWFixValue = null;
            // Each machine is built with its opcode and added to sm_list. StateMachine_GoTo finds
            // a machine by that opcode, so a second machine with an opcode already in the list
            // would never be reached.
            sm_list = new List<StateMachineManager>();
            sm_GetInfo = new StateMachine_GetInitInfo(obj, this, 0xE001);
            sm_list.Add((StateMachineManager)sm_GetInfo);
            sm_Finalize = new StateMachine_Finalize(obj, this, 0xE00B);
            sm_list.Add((StateMachineManager)sm_Finalize);
            sm_WaitForDSPReady = new StateMachine_WaitForDSPReady(obj, this, 0xE017);
            sm_list.Add((StateMachineManager)sm_WaitForDSPReady);
            sm_SendInModuleMixerAndEnable = new StateMachine_SendInModuleMixerAndEnable(obj, this, 0xE041);
            sm_list.Add((StateMachineManager)sm_SendInModuleMixerAndEnable);
            sm_SyncDevPC = new StateMachine_SyncDevPc(obj, this, 0xE002);
            sm_list.Add((StateMachineManager)sm_SyncDevPC);
            sm_SwitchFW = new StateMachine_SwitchFirmware(obj, this, 0xE005);
            sm_list.Add((StateMachineManager)sm_SwitchFW);
            sm_FactoryDef = new StateMachine_FactoryDefault(obj, this, 0xE007);
            sm_list.Add((StateMachineManager)sm_FactoryDef);
            sm_SetBrdInfo = new StateMachine_SetBoardInfo(obj, this, 0xE006);
            sm_list.Add((StateMachineManager)sm_SetBrdInfo);
            sm_UpdateFW = new StateMachine_UpdateFirmware(obj, this, 0xE004);
            sm_list.Add((StateMachineManager)sm_UpdateFW);
            sm_SendFIRCustom = new StateMachine_SendFIRCustom(obj, this, 0xE02B);
            sm_list.Add((StateMachineManager)sm_SendFIRCustom);
            sm_ExportLog = new StateMachine_ExportLog(obj, this, 0xE012);
            sm_list.Add((StateMachineManager)sm_ExportLog);
            sm_UpdateFW_wExport = new StateMachine_UpdateFirmware_wExport(obj, this, 0xE02E);
            sm_list.Add((StateMachineManager)sm_UpdateFW_wExport);
            sm_SyncPcDev = new StateMachine_SyncPcDev(obj, this, 0xE003);
            sm_list.Add((StateMachineManager)sm_SyncPcDev);
            sm_SetAmpliConfig = new StateMachine_SetAmpliConfig(obj, this, 0xE015);
            sm_list.Add((StateMachineManager)sm_SetAmpliConfig);
            sm_SetHWFixRevision = new StateMachine_SetHWFixRevision(obj, this, 0xE039);
            sm_list.Add((StateMachineManager)sm_SetHWFixRevision);
            sm_ManProductTest = new StateMachine_ManProductTest(obj, this, 0xE031);
            sm_list.Add((StateMachineManager)sm_ManProductTest);
            sm_SendGroupData = new StateMachine_SendGroupData(obj, this, 0xE01F);
            sm_list.Add((StateMachineManager)sm_SendGroupData);
            sm_SetManufacturerModel = new StateMachine_SetManufacturerModel(obj, this, 0xE047);
            sm_list.Add((StateMachineManager)sm_SetManufacturerModel);
            sm_SendCurrPot_forAsterisk = new StateMachine_SendCurrPot_forAsterisk(obj, this, 0xE04B);
            sm_list.Add((StateMachineManager)sm_SendCurrPot_forAsterisk);
            sm_ManProduct_CleanSOLNEREX = new StateMachine_ManProduct_CleanSOLNEREX(obj, this, 0xE04D);
            sm_list.Add((StateMachineManager)sm_ManProduct_CleanSOLNEREX);
            sm_SendAllParams = new StateMachine_SendAllParams(obj, this, 0xE02F);
            sm_list.Add((StateMachineManager)sm_SendAllParams);
            sm_SyncAndExport = new StateMachine_SyncAndExport(obj, this, 0xE035);
            sm_list.Add((StateMachineManager)sm_SyncAndExport);
            sm_ImportAndSync = new StateMachine_ImportAndSync(obj, this, 0xE036);
            sm_list.Add((StateMachineManager)sm_ImportAndSync);
            sm_SyncAndUpload = new StateMachine_SyncAndUpload(obj, this, 0xE040);
            sm_list.Add((StateMachineManager)sm_SyncAndUpload);
            sm_SpeakerQCTest = new StateMachine_SpeakerQCTest(obj, this, 0xE03A);
            sm_list.Add((StateMachineManager)sm_SpeakerQCTest);
            sm_SendAllVCBParams = new Statemachine_SendAllVCBParams(obj, this, 0xE03D);
            sm_list.Add((StateMachineManager)sm_SendAllVCBParams);

            // Built from nucore and an opcode only, with no reference to this device.
            sm_ChangeDHCP = new StateMachine_ChangeDHCP(obj, 0xE030);
            sm_list.Add((StateMachineManager)sm_ChangeDHCP);

            sm_GoToStandby = new StateMachine_GoToStandby(obj, this, 0xE049);
            sm_list.Add((StateMachineManager)sm_GoToStandby);

            sm_FactoryAndRecovery = new StateMachine_FactoryAndRecovery(obj, this, 0xE04E);
            sm_list.Add((StateMachineManager)sm_FactoryAndRecovery);
            sm_SetStandby = new StateMachine_SetStandby(obj, this, 0xE011);
            sm_list.Add((StateMachineManager)sm_SetStandby);
            sm_SavePreset = new StateMachine_SavePreset(obj, this, 0xE00C);
            sm_list.Add((StateMachineManager)sm_SavePreset);
            sm_ReconnectDevice = new StateMachine_ReconnectDevice(obj, this, 0xE018);
            sm_list.Add((StateMachineManager)sm_ReconnectDevice);
            sm_FastDiscovery = new StateMachine_FastDiscovery(obj, this, 0xE019);
            sm_list.Add((StateMachineManager)sm_FastDiscovery);
            sm_IOTest = new StateMachine_IOTest(obj, this, 0xE025);
            sm_list.Add((StateMachineManager)sm_IOTest);
            sm_IODiagnostics = new StateMachine_IODiagnostics(obj, this, 0xE02C);
            sm_list.Add((StateMachineManager)sm_IODiagnostics);

            // The shared resolver is added last and is reached by opcode like the device's own
            // machines.
            sm_list.Add((StateMachineManager)nucore.sm_ResolvesConflicts);

            bluetooth = new BluetoothInfo();
            block_list = new List<GenericBlockParams>();
            sources = new SourcesDataManager(nucore, this);
            zones = new ZonesManager(nucore, this);
            file_position = new DataPosition_inFile();
            bHWLimiterAlignment = true;
            bCurrent = false;
            bValidated = false;
            probe_manager = new ProbeManager(nucore);
            ledRGB = new LedRGBManager(nucore);

            // Runs before InitAllocParams. Sources, zones, probe_manager and ledRGB already exist
            // above, so InitAllocParams can call sources.InitParams and zones.InitParams.
            InitAlloc_NUMCHSW_MAX_Depending();
            bNUMCHSW_MAX_default = true;
            InitAllocParams();

            // Only these two genders are announced; the flag passed tells nucore whether the
            // device is the standby one.
            if (_gender == DeviceGender.Real || _gender == DeviceGender.DemoDev)
            {
                nucore.NotifyDeviceParamsCreate(GetHashCode(), _gender == DeviceGender.DemoDev);
            }
        }

        /// <summary>
        /// Moves the state machine that owns the opcode to state, or ends it with err. 0xE0FF and
        /// 0xE048 go to machines held by nucore. Any other opcode is looked up in sm_list, and an
        /// opcode with no match is ignored.
        /// </summary>
        public void StateMachine_GoTo(uint opcode, int state, int err)
        {
            if (opcode == 0xE0FF)
            {
                // A nonzero err ends the log zip machine with err cast to ErrorLog. Otherwise the
                // state is set and Process runs with a null argument.
                if (err != 0)
                    nucore.sm_CreateLogZipFile.End((CommonDefLibrary.ErrorLog)err);
                else
                {
                    nucore.sm_CreateLogZipFile.state = state;
                    nucore.sm_CreateLogZipFile.Process(null, err);
                }
            }
            else if (opcode == 0xE048)
            {
                // For this opcode err is not checked: the state is set and err is passed to
                // Process as given.
                nucore.sm_DevOpAfterInitInfo.state = state;
                nucore.sm_DevOpAfterInitInfo.Process(null, err);
            }
            else
            {
                // Linear search where the first match wins. Example: StateMachine_GoTo(0xE002, 3,
                // 0) finds sm_SyncDevPC, sets its state to 3 and calls Process(null, 0). With err
                // 5 it calls End((ErrorLog)5) and leaves the state unchanged.
                for (int i = 0; i < sm_list.Count; ++i)
                {
                    if (sm_list[i].opcode == opcode)
                    {
                        if (err != 0)
                        {
                            sm_list[i].End((CommonDefLibrary.ErrorLog)err);
                        }
                        else
                        {
                            // The state is written before Process is called, so Process sees the
                            // requested state.
                            sm_list[i].state = state;
                            sm_list[i].Process(null, err);
                        }
                        // Stops after the first match, so later entries with the same opcode are
                        // never reached.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Created by the constructor with nucore.MainWin and this device; only this class or a
        /// derived one can replace it.
        /// </summary>
        public WaitingParamsInterface waitbar { get; protected set; }
        public bool ItsSyncing { get; set; }
    }
}
