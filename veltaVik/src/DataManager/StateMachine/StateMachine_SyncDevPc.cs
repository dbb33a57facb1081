/*
 * Reads a device's configuration and live memory data into the PC's model of that device, one
 * request and one reply at a time. Init resets the indexes and scratch arrays, sizes the wait bar,
 * and then either starts Process or ends at once. Each call of Process handles the current state:
 * it sends a request, whose reply re-enters Process at the following state, or it moves on by
 * itself. The states run in enum order: power and locks, device configuration per live memory,
 * module data per live memory, sources, zones, groups and HW presets, and mode decides which of
 * these phases run. All states share the loop indexes and tmp_ arrays, and since Process jumps by
 * adding to or subtracting from state, the enum's order is part of the logic. End closes the sync
 * on success or on the first reply that fails to parse, and restores streaming, keep-alive and the
 * device's status.
 */
namespace veltaVik.DataManager.StateMachine
{
    using Shared;
    using System;
    using System.Collections.Generic;
    using CommonDefLibrary;

    /// <summary>
    /// Device -> PC synchronization
    /// </summary>
    public class StateMachine_SyncDevPc : StateMachineManager
    {
        #region Definitions

        /// <summary>
        /// Transmission states for sync SP2 to PC
        /// </summary>
        enum SyncDevPCState
        {
            /// <summary>
            /// Ask status
            /// </summary>
            ReqPowerStatus,

            /// <summary>
            /// Got status
            /// </summary>
            ReturnPowerStatus,

            /// <summary>
            /// HW has number of function limited
            /// </summary>
            ReqFWLockMapFunct,
            /// <summary>
            /// Every Return state must directly follow its Req state, and several blocks must keep
            /// their relative order. Process moves between states with state++, state -= 2, state
            /// += 4 and state += 8, and compares states against InModule_EndLoop and the HW preset
            /// loop entries. When the firmware predates CODECLOCK, the request is skipped and this
            /// state runs with no reply, so its handler parses only when rcvd is set.
            /// </summary>
            ReturnFWLockMapFunct,

            /// <summary>
            /// HW lock map functions
            /// </summary>
            ReqLockMapFunct,
            /// <summary>
            /// Reply of the password-level lock map. Its request is always sent, so the handler
            /// parses without first checking for a missing reply.
            /// </summary>
            ReturnLockMapFunct,

            /// <summary>
            /// HW lock map blocks
            /// </summary>
            ReqLockMapBlocks,
            /// <summary>
            /// Reply of the block locks, parsed into the same password-level lock structure as the
            /// function locks.
            /// </summary>
            ReturnLockMapBlocks,

            /// <summary>
            /// Restore live before proceeding to sync
            /// </summary>
            SendRestoreLive,

            /// <summary>
            /// Init device before syncing
            /// </summary>
            InitAll,

            /// <summary>
            /// Init sync config
            /// </summary>
            /// <remarks>Do no change state position!</remarks>
            InitSyncConfig,

            /// <summary>
            /// Request audio
            /// </summary>
            ReqAudioData,

            /// <summary>
            /// Got audio
            /// </summary>
            ReturnAudioData,

            /// <summary>
            /// Request amplimesh list
            /// </summary>
            ReqAmpliList,

            /// <summary>
            /// Got amplimesh
            /// </summary>
            ReturnAmpliList,

            /// <summary>
            /// Request master gain
            /// </summary>
            ReqMasterGain,
            /// <summary>
            /// Reply with the device's master gain and mute. On firmware older than DEVICEGAIN this
            /// state is reached with no reply and only moves on.
            /// </summary>
            ReturnMasterGain,

            /// <summary>
            /// Request selected HW preset indexes
            /// </summary>
            ReqHWPresetSel,
            /// <summary>
            /// Reply of the currently selected HW presets, written into device.extHWctr; it is
            /// reached with no reply when HW presets are not supported.
            /// </summary>
            ReturnHWPresetSel,

            /// <summary>
            /// Request HW preset block info
            /// </summary>
            ReqHWPresetBlockInfo,

            /// <summary>
            /// Return HW preset block info
            /// </summary>
            ReturnHWPresetBlockInfo,

            /// <summary>
            /// Request Asterisk pos
            /// </summary>
            ReqGetAsteriskPos,

            /// <summary>
            /// Return Asterisk pos
            /// </summary>
            ReturnGetAsteriskPos,

            /// <summary>
            /// Init loop per lv on sync config
            /// </summary>
            InitLoopLv_Config,

            /// <summary>
            /// Do things that go before loop per lv on sync config is entered
            /// </summary>
            FirstEntryLoopLv_Config,

            /// <summary>
            /// Request pin inputs
            /// </summary>
            ReqPinInput,

            /// <summary>
            /// Got pin inputs
            /// </summary>
            ReturnPinInput,

            /// <summary>
            /// Request input codec reference
            /// </summary>
            ReqInCodecReference,
            /// <summary>
            /// Reply of one input codec reference. The pair loops with state -= 2, once per entry
            /// of fwInfo.incodec_ref, and only on the first live memory of the range.
            /// </summary>
            ReturnInCodecReference,

            /// <summary>
            /// Request pin outputs
            /// </summary>
            ReqPinOutput,

            /// <summary>
            /// Got pin outputs
            /// </summary>
            ReturnPinOutput,

            /// <summary>
            /// Request output codec reference
            /// </summary>
            ReqOutCodecReference,
            /// <summary>
            /// Reply of one output codec reference, looping the same way over fwInfo.outcodec_ref.
            /// </summary>
            ReturnOutCodecReference,

            /// <summary>
            /// Request inputs modules config
            /// </summary>
            ReqInModConf,

            /// <summary>
            /// Got inputs modules config
            /// </summary>
            ReturnInModConf,

            /// <summary>
            /// Request outputs modules config
            /// </summary>
            ReqOutModConf,

            /// <summary>
            /// Got outputs modules config
            /// </summary>
            ReturnOutModConf,

            /// <summary>
            /// Request groups
            /// </summary>
            ReqGroupList,

            /// <summary>
            /// Return groups
            /// </summary>
            ReturnGroupList,

            /// <summary>
            /// Close loop per lv on sync config
            /// </summary>
            EndLoopLv_Config,

            /// <summary>
            /// Request bluetooth configuration
            /// </summary>
            ReqBluetooh,

            /// <summary>
            /// Receive bluetooth configuration
            /// </summary>
            ReturnBluetooh,

            /// <summary>
            /// Init Amplimesh user info
            /// </summary>
            InitAmpliUserInfo,

            /// <summary>
            /// Request ampli user info
            /// </summary>
            ReqAmpliUserInfo,

            /// <summary>
            /// Return ampli user info
            /// </summary>
            ReturnAmpliUserInfo,

            /// <summary>
            /// Request GPIO available function
            /// </summary>
            ReqGPIOavailable,

            /// <summary>
            /// Return GPIO available function
            /// </summary>
            ReturnGPIOavailable,

            /// <summary>
            /// Request GPIO configuration
            /// </summary>
            ReqGPIOInfo,

            /// <summary>
            /// Return GPIO configuration
            /// </summary>
            ReturnGPIOInfo,

            /// <summary>
            /// Request RGB led user params
            /// </summary>
            ReqRGBLedColor,

            /// <summary>
            /// Return RGB led user params
            /// </summary>
            ReturnRGBLedColor,

            /// <summary>
            /// Request modules - user defined labels
            /// </summary>
            ReqModuleUserLabel,

            /// <summary>
            /// Return modules - user defined labels
            /// </summary>
            ReturnModuleUserLabel,

            /// <summary>
            /// Not used, just for capturing problems on loops
            /// </summary>
            EndSyncConfig,

            /// <summary>
            /// Sync data (live memory)
            /// </summary>
            InitSyncData,

            /// <summary>
            /// One request per entry of devinfo.preset_info, indexed by idx_i. When the list is
            /// null or fully read, the pair is passed.
            /// </summary>
            ReqPresetInfo,
            /// <summary>
            /// Reply for preset idx_i; state -= 2 returns to the request, which then asks for the
            /// next index.
            /// </summary>
            ReturnPresetInfo,

            /// <summary>
            /// Init loop per lv on sync LiveMem
            /// </summary>
            InitLoopLv_Data,

            /// <summary>
            /// Do things that go before loop per lv on sync LiveMem is entered
            /// </summary>
            FirstEntryLoopLv_Data,

            /// <summary>
            /// Request LiveMem info
            /// </summary>
            ReqLiveMemInfo,
            
            /// <summary>
            /// Return LiveMem info
            /// </summary>
            ReturnLiveMemInfo,
            
            /// <summary>
            /// Request input modules
            /// </summary>
            ReqInModule,

            /// <summary>
            /// Return input modules
            /// </summary>
            ReturnInModule,

            /// <summary>
            /// Request Mixerz map
            /// </summary>
            ReqMixerMap,

            /// <summary>
            /// Return Mixerz map
            /// </summary>
            ReturnMixerMap,

            /// <summary>
            /// Request xover map
            /// </summary>
            ReqXoverMap,

            /// <summary>
            /// Return xover map
            /// </summary>
            ReturnXoverMap,

            /// <summary>
            /// Request perceptual input block
            /// </summary>
            ReqPerceptInBlock,

            /// <summary>
            /// Return perceptual input block
            /// </summary>
            ReturnPerceptInBlock,

            /// <summary>
            /// Request perceptual input EQ
            /// </summary>
            ReqPerceptInEQ,

            /// <summary>
            /// Return perceptual input EQ
            /// </summary>
            ReturnPerceptInEQ,

            /// <summary>
            /// Request perceptual input FIR
            /// </summary>
            ReqPerceptInFIR,

            /// <summary>
            /// Return perceptual input FIR
            /// </summary>
            ReturnPerceptInFIR,

            /// <summary>
            /// Request perceptual input phase EQ
            /// </summary>
            ReqPerceptInPhEQ,

            /// <summary>
            /// Return perceptual input phase EQ
            /// </summary>
            ReturnPerceptInPhEQ,

            /// <summary>
            /// Request EQ1 coeffs
            /// </summary>
            ReqEQIn1,

            /// <summary>
            /// Return EQ1 coeffs
            /// </summary>
            ReturnEQIn1,

            /// <summary>
            /// Request EQ2 coeffs
            /// </summary>
            ReqEQIn2,

            /// <summary>
            /// Return EQ2 coeffs
            /// </summary>
            ReturnEQIn2,

            /// <summary>
            /// Request FIR coeffs
            /// </summary>
            ReqFIRIn,

            /// <summary>
            /// Return FIR coeffs
            /// </summary>
            ReturnFIRIn,

            /// <summary>
            /// Request custom FIR for input
            /// </summary>
            ReqFIRInCustom,

            /// <summary>
            /// Receive custom FIR for input
            /// </summary>
            ReturnFIRInCustom,

            /// <summary>
            /// Input module ends here
            /// </summary>
            InModule_EndLoop,

            /// <summary>
            /// Request ANC path params
            /// </summary>
            ReqANCPath,
            /// <summary>
            /// None of the six ANC states sends a request: Process sends any of them straight to
            /// ReqOutModule with idx_ch back at 0.
            /// </summary>
            ReturnANCPath,

            /// <summary>
            /// Request ANC reference filter params
            /// </summary>
            ReqANCRefFilter,
            ReturnANCRefFilter,

            /// <summary>
            /// Request ANC adaptive filter params
            /// </summary>
            ReqANCAdaptFilter,
            ReturnANCAdaptFilter,

            /// <summary>
            /// Request output modules
            /// </summary>
            ReqOutModule,

            /// <summary>
            /// Return output modules
            /// </summary>
            ReturnOutModule,

            /// <summary>
            /// Request perceptual output block
            /// </summary>
            ReqPerceptOutBlock,

            /// <summary>
            /// Return perceptual output block
            /// </summary>
            ReturnPerceptOutBlock,

            /// <summary>
            /// Request perceptual output EQ
            /// </summary>
            ReqPerceptOutEQ,

            /// <summary>
            /// Return perceptual output EQ
            /// </summary>
            ReturnPerceptOutEQ,

            /// <summary>
            /// Request perceptual output FIR
            /// </summary>
            ReqPerceptOutFIR,

            /// <summary>
            /// Return perceptual output FIR
            /// </summary>
            ReturnPerceptOutFIR,

            /// <summary>
            /// Request perceptual output phase EQ
            /// </summary>
            ReqPerceptOutPhEQ,

            /// <summary>
            /// Return perceptual output phase EQ
            /// </summary>
            ReturnPerceptOutPhEQ,

            /// <summary>
            /// Request EQ1 coeffs
            /// </summary>
            ReqEQOut1,

            /// <summary>
            /// Return EQ1 coeffs
            /// </summary>
            ReturnEQOut1,

            /// <summary>
            /// Request EQ2 coeffs
            /// </summary>
            ReqEQOut2,

            /// <summary>
            /// Return EQ2 coeffs
            /// </summary>
            ReturnEQOut2,

            /// <summary>
            /// Request FIR coeffs
            /// </summary>
            ReqFIROut,

            /// <summary>
            /// Return FIR coeffs
            /// </summary>
            ReturnFIROut,

            /// <summary>
            /// Request custom FIR for output
            /// </summary>
            ReqFIROutCustom,

            /// <summary>
            /// Receive custom FIR for output
            /// </summary>
            ReturnFIROutCustom,

            /// <summary>
            /// Special case when FIR protection is CLOSED
            /// </summary>
            SendFIRProtection,

            /// <summary>
            /// Reached after the output FIR states, or straight from ReturnOutModule in
            /// mode_SpeakerBlock. It is asked only when the module's speaker params are
            /// SpeakerBlockChannelParams and the firmware has SPEAKERBLOCK.
            /// </summary>
            ReqSpeakerBlockParams,
            /// <summary>
            /// Parses into the module's speaker block params; it runs with no reply when the
            /// request was skipped.
            /// </summary>
            ReturnSpeakerBlockParams,
            /// <summary>
            /// Passes straight on to OutModule_EndLoop.
            /// </summary>
            EnableAdminSpeakerBlock,

            /// <summary>
            /// Output module ends here
            /// </summary>
            OutModule_EndLoop,

            /// <summary>
            /// Update XO object if needed (when old device version)
            /// </summary>
            UpdateXOAfterSynch,

            /// <summary>
            /// Request sources info
            /// </summary>
            ReqSourcesInfo,

            /// <summary>
            /// Return sources info
            /// </summary>
            ReturnSourcesInfo,

            /// <summary>
            /// Request zone list
            /// </summary>
            /// <remarks>Once per module out</remarks>
            ReqZoneList,

            /// <summary>
            /// Return zone list
            /// </summary>
            /// <remarks>Once per module out</remarks>
            ReturnZoneList,

            /// <summary>
            /// Look throught zone xo, send out cmd
            /// </summary>
            /// <remarks>Once per module out</remarks>
            ReqZoneParam,
            /// <summary>
            /// Reply for the zone at tmp_zone_list_count. A NODATA reply is accepted and skips
            /// ReqZoneEQ.
            /// </summary>
            ReturnZoneParam,
            /// <summary>
            /// Asked only on ZONEEQ_SOURCEGAIN firmware whose fwInfo reports available_zoneeq.
            /// </summary>
            ReqZoneEQ,
            /// <summary>
            /// Moves to the next zone and returns to ReqZoneParam, whether or not a reply came.
            /// </summary>
            ReturnZoneEQ,
            /// <summary>
            /// Read once per live memory, and only on firmware older than SOURCEPARAMS_onZONE that
            /// reported at least one zone.
            /// </summary>
            ReqZoneParam_oldDevice,
            /// <summary>
            /// Reply parsed into device.zones; it is reached with no reply when the request was
            /// skipped.
            /// </summary>
            ReturnZoneParam_oldDevice,

            /// <summary>
            /// Init loop params groups
            /// </summary>
            InitGroupParamsLoop,

            /// <summary>
            /// Request param group values
            /// </summary>
            ReqGroupData,

            /// <summary>
            /// Return param group values
            /// </summary>
            ReturnGroupData,

            /// <summary>
            /// Now that we have obtained the parameter value, sync it to Lv>2
            /// </summary>
            SendGroupData,

            /// <summary>
            /// End loop params groups
            /// </summary>
            EndGroupParamsLoop,

            /// <summary>
            /// Close loop per lv on sync data
            /// </summary>
            EndLoopLv_Data,

            /// <summary>
            /// Request events
            /// </summary>
            ReqLastEvents,

            /// <summary>
            /// Return events
            /// </summary>
            ReturnLastEvents,

            /// <summary>
            /// Pseudo-state that marks the first in HW preset sync called once
            /// </summary>
            HWPreset_FirstEntry,

            // FIR
            HWPreset_FIRIn_InitLoop,
            /// <summary>
            /// FIR of the HW preset currently selected on the device, for channel idx_ch.
            /// </summary>
            HWPreset_ReqFIRIn,
            /// <summary>
            /// A reply with a custom filter goes on to the packet states; any other reply moves to
            /// the next preset.
            /// </summary>
            HWPreset_ReturnFIRIn,
            /// <summary>
            /// Asks for custom FIR packet idx_pkg of the HW preset's filter.
            /// </summary>
            HWPreset_ReqFIRInCustom,
            /// <summary>
            /// Loops back to HWPreset_ReqFIRInCustom until the last packet, then moves to the next
            /// preset.
            /// </summary>
            HWPreset_ReturnFIRInCustom,

            // EQ in
            HWPreset_EQIn1_InitLoop,
            /// <summary>
            /// First input EQ of the selected HW preset.
            /// </summary>
            HWPreset_ReqEQIn1,
            /// <summary>
            /// Parses into the preset's EQ params, then moves to the next preset.
            /// </summary>
            HWPreset_ReturnEQIn1,

            // EQ out
            HWPreset_EQOut_InitLoop,
            /// <summary>
            /// Output EQ of the selected HW preset, read through the eqout1 tab.
            /// </summary>
            HWPreset_ReqEQOut,
            /// <summary>
            /// Parses into the preset's output EQ params.
            /// </summary>
            HWPreset_ReturnEQOut,

            // Delay in
            HWPreset_DelayIn_InitLoop,
            /// <summary>
            /// Input delay, read through the full input module message.
            /// </summary>
            HWPreset_ReqDelayIn,
            /// <summary>
            /// Keeps only the delay of the parsed input module.
            /// </summary>
            HWPreset_ReturnDelayIn,

            // Delay out
            HWPreset_DelayOut_InitLoop,
            /// <summary>
            /// Output delay, read through the full output module message.
            /// </summary>
            HWPreset_ReqDelayOut,
            /// <summary>
            /// Keeps only the delay of the parsed output module.
            /// </summary>
            HWPreset_ReturnDelayOut,

            // Gain in
            HWPreset_GainIn_InitLoop,
            /// <summary>
            /// Input gain, read through the input module message like the delay.
            /// </summary>
            HWPreset_ReqGainIn,
            /// <summary>
            /// Keeps only the gain of the parsed input module.
            /// </summary>
            HWPreset_ReturnGainIn,

            // Gain out
            HWPreset_GainOut_InitLoop,
            /// <summary>
            /// Output gain, read through the output module message.
            /// </summary>
            HWPreset_ReqGainOut,
            /// <summary>
            /// Keeps only the gain of the parsed output module.
            /// </summary>
            HWPreset_ReturnGainOut,

            // Xover
            HWPreset_Xover_InitLoop,
            /// <summary>
            /// Crossover band idx_j, read from the output module that this band feeds.
            /// </summary>
            HWPreset_ReqXover,
            /// <summary>
            /// Copies the parsed band into band idx_j of the preset's crossover.
            /// </summary>
            HWPreset_ReturnXover,
            /// <summary>
            /// Steps to the next band of the same crossover; after the last band it moves to the
            /// next preset.
            /// </summary>
            HWPreset_Xover_EndLoop,

            /// <summary>
            /// Last entry of hwpreset_loops, with no tab of its own. It switches the device back to
            /// the PC's current live memory.
            /// </summary>
            HWPreset_EndLoop,

            /// <summary>
            /// Pseudo-state that marks the last in HW preset sync called once
            /// </summary>
            HWPreset_LastEntry,

            /// <summary>
            /// After collecting perceptual info, do a sampling rate
            /// </summary>
            Percept_SetSampleRate,

            /// <summary>
            /// End sync success
            /// </summary>
            EndSuccess,

            /// <summary>
            /// Count of states; Process has no case for it.
            /// </summary>
            NumState
        }

        /// <summary>
        /// Settings of one sync job. Init sets them from its arguments and the device,
        /// InitSyncConfig adds the live memory range, and End reads them once the states have run.
        /// </summary>
        public class InitData
        {
            /// <summary>
            /// Chooses which phases run. mode_OnlyConfig stops after EndSyncConfig. mode_OnlyData,
            /// mode_Preset and mode_SpeakerBlock skip to InitSyncData, and mode_SpeakerBlock reads
            /// only output modules. mode_HWPreset starts at HWPreset_FirstEntry and ends right
            /// after the HW presets.
            /// </summary>
            public SyncDevPCMode mode;

            /// <summary>
            /// Whether the device was streaming when Init ran. InitAll stops the streaming when
            /// set, and End starts it again whatever the result.
            /// </summary>
            public bool bRestartStreaming;

            public bool bCurrent;

            /// <summary>
            /// Software level
            /// </summary>
            public int swlv;

            /// <summary>
            /// DSP level
            /// </summary>
            public int dsplv;

            /// <summary>
            /// Loop should start from here
            /// </summary>
            public int lvStart;

            /// <summary>
            /// Loop should stop at this level
            /// </summary>
            public int lvStop;

            /// <summary>
            /// When set, EndSuccess refreshes the main GUI, but only if the device is the current
            /// one.
            /// </summary>
            public bool bUpdateGUI;

            /// <summary>
            /// In any, at the end of syncing, restore Live Memory
            /// </summary>
            public bool bRestoreLive;

            /// <summary>
            /// Mark device as synced (only once on a sync job)
            /// </summary>
            public bool bDoneInitSync;

            /// <summary>
            /// Show event in Event View (only once on a sync job)
            /// </summary>
            public bool bShowInEventView;

            /// <summary>
            /// Device in SyncDevPCMode.Config is init
            /// </summary>
            public bool oldInitDeviceConfig;
        }

        #endregion

        #region Private member variables

        /// <summary>
        /// Replaced by a new object in each Init, so no setting carries over from an earlier run.
        /// </summary>
        InitData init_data = new InitData();

        /// <summary>
        /// Useful for SyncDevPCState.ReqZoneParam*
        /// </summary>
        bool? bUseCustom = false;

        bool bGetUserGain = false;
        bool bGetUserMaxVolt = false;
        bool bGetUserImpedance = false;

        /// <summary>
        /// First loop index. Usually if for module index
        /// </summary>
        int idx_i = 0, idx_j = 0;

        /// <summary>
        /// Index in package
        /// </summary>
        int idx_pkg = 0;

        #endregion

        #region Temp variables

        /// <summary>
        /// Six rows indexed by live memory. Each row holds one mixer map per crossover module,
        /// filled by the input module replies and handed to UpdateDataAfterSynch.
        /// </summary>
        MixerMap[][] tmp_XOinMap = null;
        /// <summary>
        /// One pair per output module: the crossover index in [0] and its band in [1], negative for
        /// none. Each page of ReturnOutModConf rewrites its own modules.
        /// </summary>
        int[][] tmp_XOoutMap = null;
        /// <summary>
        /// Group IDs per live memory and input module, NUMDEVGROUP_MAX slots each, with -1 marking
        /// an empty slot. The label and colour arrays below run in parallel with it.
        /// </summary>
        int[][][] tmp_IDs = null;
        string[][][] tmp_groups_label = null;
        uint[][][] tmp_groups_color = null;
        /// <summary>
        /// Crossover band per live memory and output module, filled by ReturnOutModule and handed
        /// with tmp_XObypass to UpdateDataAfterSynch.
        /// </summary>
        XOVERBandParams[][] tmp_DSPxo = null;
        /// <summary>
        /// Perceptual output params per live memory and output module, filled through TmpPercept.
        /// </summary>
        PerceptChannelParams[][] tmp_perceptout = null;
        /// <summary>
        /// Perceptual input params per live memory and input module, filled through TmpPercept and
        /// handed to UpdateDataAfterSynch.
        /// </summary>
        PerceptChannelParams[][] tmp_perceptin = null;
        bool[][] tmp_XObypass = null;
        /// <summary>
        /// Group list of the module whose groups are being read. InitGroupParamsLoop sets it to
        /// null once no further group is found.
        /// </summary>
        int[] group_IDs = null;

        /// <summary>
        /// Home theater crossover frequency per input module, taken from each input module reply.
        /// </summary>
        double[] tmp_hometheaterxover;

        /// <summary>
        /// IDs of sources the PC holds but the device did not report. End creates each one on the
        /// device for every live memory in the range.
        /// </summary>
        List<int> src_tocreate;
        /// <summary>
        /// Input pins that had no source and were given their own. End sends each pin's source
        /// index and side to the device.
        /// </summary>
        List<int> pinsrc_toupdate;

        /// <summary>
        /// Zone IDs read for the live memory being synced, at most one per output module.
        /// </summary>
        uint[] tmp_zone_list = null;
        /// <summary>
        /// Number of valid entries in tmp_zone_list.
        /// </summary>
        int tmp_zone_list_len = 0;
        /// <summary>
        /// Index of the zone whose parameters are being read.
        /// </summary>
        int tmp_zone_list_count = 0;

        /// <summary>
        /// Preset selection that GetHWPresetPos fills and HWPreset_InitLoop sends to the device.
        /// GetCurrentHWPreset also uses it to find the preset's params.
        /// </summary>
        int[] hwpreset_curr_sel = new int[8];
        /// <summary>
        /// Params of the HW preset FIR being read, shared between its reply and the custom packet
        /// states.
        /// </summary>
        FIRChannelParams tmp_paramfir;
        /// <summary>
        /// Collects the packets of a perceptual FIR: created at the first packet and cleared after
        /// the last.
        /// </summary>
        FIRChannelParams tmp_parampercept;

        /// <summary>
        /// Data of the input module being read. ReturnInModule creates it, and the mixer and
        /// crossover map replies that follow complete it.
        /// </summary>
        ParseInMod_TmpData tmp_data_mixermap = null;

        #endregion

        #region Wait bar

        /// <summary>
        /// iStepWaitBar counts the replies received; nStepWaitBar is the total that Init expects.
        /// </summary>
        int nStepWaitBar, iStepWaitBar;
        /// <summary>
        /// Weight added once per live memory in use and once more at the end when sizing the wait
        /// bar.
        /// </summary>
        const int StepStandard = 10;

        #endregion

        #region Constructors / destructor equivalent

        /// <summary>
        /// On create
        /// </summary>
        public StateMachine_SyncDevPc(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Entry point: INit sync
        /// </summary>
        public ErrorLog Init(
            SyncDevPCMode mode,
            bool oldInitDeviceConfig,
            int swlv, int dsplv,
            bool bRestoreLive,
            bool bDoneInitSync,
            bool bUpdateGUI,
            bool bShowInEventView,
            StateMachineReturnState _state)
        {
            // Runs the base Init with the return state. Every index and scratch field below is
            // then reset, so nothing is left over from an earlier run.
            Init(null, _state, 328000u);

            init_data = new InitData();
            bGetUserGain = false;
            bGetUserMaxVolt = false;
            bGetUserImpedance = false;
            bUseCustom = false;
            idx_i = 0;
            idx_j = 0;
            idx_pkg = 0;
            tmp_paramfir = null;
            tmp_parampercept = null;

            // One entry per input module; both lists start empty and fill only during the live
            // memory phase.
            tmp_hometheaterxover = new double[device.NumModIn];
            src_tocreate = new List<int>();
            pinsrc_toupdate = new List<int>();

            init_data.bUpdateGUI = bUpdateGUI;
            init_data.mode = mode;
            // Streaming is captured here, before InitAll stops it.
            init_data.bRestartStreaming = device.IsStreaming;
            init_data.bCurrent = device.IsCurrent;
            init_data.swlv = swlv;
            init_data.dsplv = dsplv;
            init_data.bRestoreLive = bRestoreLive;
            init_data.bDoneInitSync = bDoneInitSync;
            init_data.bShowInEventView = bShowInEventView;
            init_data.oldInitDeviceConfig = oldInitDeviceConfig;

            // Allocates the tmp_ arrays; End releases them through FreeData.
            this.AllocData();

            // Any wait bar left showing is stopped; it starts again below only if the sync
            // actually runs.
            device.waitbar.StopWaitBar();

            // Keep-alive is turned off only for a sync started with no return state; End turns it
            // back on under the same test.
            if (retstate.opcode == (uint)Opcode.OP_NULL)
            {
                device.DisableKeepAlive(true, opcode);
            }

            // HW preset mode skips every state before HWPreset_FirstEntry; the other modes keep
            // their starting state.
            if (mode == SyncDevPCMode.mode_HWPreset)
            {
                state = (int)SyncDevPCState.HWPreset_FirstEntry;
            }

            // ItsSyncing stays set until End clears it.
            device.ItsSyncing = true;

            // Count the live memories in use
            int nLiveMemUsed = 0;
            // Live memories the PC holds as empty are skipped by both live memory loops, so the
            // wait bar counts only used ones.
            for (int lv = 0; lv < device.NumLiveMem; lv++)
            {
                if (!nucore.IsLiveMemEmpty(lv))
                    nLiveMemUsed++;
            }

            // The wait bar counts replies. The sum starts at 50, adds 80 when HW presets will be
            // read, then adds per-live-memory terms and a final StepStandard.
            iStepWaitBar = 0;
            nStepWaitBar = 50;

            // Same test HWPreset_FirstEntry uses to decide whether HW presets are read, so their
            // steps are counted only when they happen.
            if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HWPRESET) &&
                device.devinfo.fwInfo.bLiveDataPreset &&
                device.extHWctr.IsValid)
            {
                nStepWaitBar += 80;
            }

            // Per used live memory, it adds one step per input and output pin, one per page of
            // input and output module configuration, and one per input module group list.
            nStepWaitBar += nLiveMemUsed * (device.NumPinIn + device.NumPinOut
                + (int)Math.Ceiling((double)device.NumModIn / (double)CommonDef.NUMCHDSP_MAX)
                + (int)Math.Ceiling((double)device.NumModOut / (double)CommonDef.NUMCHDSP_MAX)
                + device.NumModIn);
            // Per used live memory, it also adds one step per input and output module plus
            // StepStandard. With one used live memory, 4 pins and 4 modules each way, and every
            // module set fitting in one page: 50 + (4+4+1+1+4) + (4+4+10) + 10 = 92, so after 46
            // replies the bar shows 50%.
            nStepWaitBar += nLiveMemUsed * (device.NumModIn + device.NumModOut + StepStandard);
            nStepWaitBar += StepStandard;

            // Only a real device is read, or one that is incompatible because its firmware is out
            // of date or its state is incompatible. Any other device ends at once with success,
            // and no state runs.
            if (device.IsReal ||
                device.IsIncompatible && (device.Inconsistent == InconsistentState.FWVerOutDate ||
                                          device.Inconsistent == InconsistentState.InconsistentState_Incompatible))
            {
                device.waitbar.StartWaitBar();
                // Handles the first state with no reply.
                Process(null, 0);
            }
            else
            {
                End(ErrorLog.SUCCESS);
            }

            // Always returns SUCCESS; failures are reported through End, not here.
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// On exit
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            // Cleared first, so the device stops being marked as syncing whatever the result.
            device.ItsSyncing = false;

            // Hide "wait"
            if (retstate.opcode == (uint)Opcode.OP_NULL)
            {
                device.waitbar.StopWaitBar();
            }

            if (retstate.opcode == (uint)Opcode.OP_NULL)
            {
                device.DisableKeepAlive(false, opcode);
            }

            // The device leaves the list of devices waiting to sync, on success and on failure
            // alike.
            nucore.initconfig_params.dev_tosync.Remove(device.SN);
            // Any error marks the last reconnection as failed; success clears the flag.
            device.devinfo.rcxn_flag.bLastReconnectionFailed = err != ErrorLog.SUCCESS;

            // Logs the result in the event view. The device's address is read as a 32-bit value
            // from the first four bytes of its comm address.
            if (init_data.bShowInEventView)
            {
                uint addr = BitConverter.ToUInt32(device.devinfo.comm_info.Address, 0);
                nucore.logman.Log(32834u, device.SN, (uint)err, 0, (int)addr, 0, 0, device.IDaddr, device.devinfo.Name, null);
            }

            // Restarts streaming only if it was running when Init was called.
            if (init_data.bRestartStreaming)
            {
                device.DevMsg_StartStreaming(opcode);
            }

            if (err == ErrorLog.SUCCESS)
            {
                // mode_OnlyConfig is not a full sync, so the device is neither marked synced nor
                // has its gender changed.
                if (init_data.mode != SyncDevPCMode.mode_OnlyConfig)
                {
                    device.devinfo.IsSync = true;
                    device.devinfo.bWaitFirstSync = false;
                    nucore.MainWin.UpdateCurrLiveMemUI();

                    // A device marked inconsistent that synced without error is taken as real and
                    // compatible.
                    if (device.Gender == DeviceGender.Inconsistent)
                    {
                        // but compatible ;)
                        device.devinfo.Gender = DeviceGender.Real;
                        device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    }
                }

                // Creates the sources the device lacked, and sends the new sources given to pins,
                // on each live memory of the range. When lvStart equals lvStop, as in
                // mode_HWPreset where InitSyncConfig never runs, nothing is sent.
                for(int lv = init_data.lvStart; lv < init_data.lvStop; lv++)
                {
                    foreach(int _tmp in src_tocreate)
                        nucore.DSPSendCommand(device.SN, true,
                            65352, lv, _tmp, 0, 0, null);

                    foreach (int _pin in pinsrc_toupdate)
                        nucore.DSPSendCommand(device.SN, false,
                            65350, lv, _pin,
                            device.pin_input[lv][_pin].source_idx, device.pin_input[lv][_pin].source_side, null);
                }
            }
            else
            {
                // An old HW preset version marks the device with its own inconsistent reason. Any
                // other error except a user interruption marks it incompatible, and every failure
                // sets the device offline.
                if (err == ErrorLog.AppErr_OldHWPresetVer)
                {
                    // Then is incompatible
                    device.devinfo.Gender = DeviceGender.Inconsistent;
                    device.devinfo.Inconsistent = InconsistentState.InconsistentState_IncompatibleHWPresetVer;
                }
                else if (err != ErrorLog.INTERRUPTEDBYTHEUSER)
                {
                    // Then is incompatible
                    device.devinfo.Gender = DeviceGender.Inconsistent;

                    // Show this device wasn't accepted because is incompatible
                    device.devinfo.Inconsistent = InconsistentState.InconsistentState_Incompatible;
                }

                device.DevMsg_SetOffline(opcode);
            }

            // Releases the scratch arrays before the base End runs.
            this.FreeData();

            base.End(err);

            // Returns SUCCESS even when err reports a failure; the error was recorded above.
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Each Req state asks the device, its reply comes back to the Return state that follows,
        /// which stores it in the device's parameters
        /// </summary>
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            // Only replies move the wait bar, and the value is capped at 100 in case more replies
            // arrive than Init counted.
            if (rcvd != null && nStepWaitBar > 0)
            {
                iStepWaitBar++;
                device.waitbar.Value = Math.Min(100.0, iStepWaitBar * 100.0 / nStepWaitBar);
            }

            // A state that skips its request calls GoToNextStep and lands on its Return state with
            // rcvd null. Such Return states check rcvd before parsing, and states whose request is
            // always sent do not.
            switch ((SyncDevPCState)state)
            {
                case SyncDevPCState.ReqPowerStatus:
                    // Starts a separate wait for the DSP to be ready, which comes back to
                    // ReturnPowerStatus.
                    device.StateMachine_WaitForDSPReady_Init(120000, opcode, (int)SyncDevPCState.ReturnPowerStatus, device);
                    break;

                // Moves on without parsing anything.
                case SyncDevPCState.ReturnPowerStatus:
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqFWLockMapFunct:
                case SyncDevPCState.ReqLockMapFunct:
                    // Both states build the same message, and the flag passed to the factory
                    // chooses the map. The firmware lock map is asked only on CODECLOCK firmware;
                    // the password-level map is always asked.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.CODECLOCK) || state == (int)SyncDevPCState.ReqLockMapFunct)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetLockMapFunctions(device.FWRevision, state == (int)SyncDevPCState.ReqFWLockMapFunct, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnFWLockMapFunct:
                    // A null rcvd here means the firmware lock map request was skipped.
                    if (rcvd != null && !Parsed(MsgParser.Parse_GetLockMapFunctions(rcvd, len, device.devinfo.fwInfo.lock_features)))
                        break;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReturnLockMapFunct:
                    if (!Parsed(MsgParser.Parse_GetLockMapFunctions(rcvd, len, device.devinfo.security.lock_functions_pswdlvl.features)))
                        break;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqLockMapBlocks:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetLockMapBlocks(device.FWRevision, false, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    break;

                case SyncDevPCState.ReturnLockMapBlocks:
                    // The parser is given a fresh array of 12 LockType entries that is not kept
                    // afterward.
                    if (!Parsed(MsgParser.Parse_GetLockMapBlocks(device.FWRevision, rcvd, len, device.devinfo.security.lock_functions_pswdlvl, new LockType[12])))
                        break;
                    GoToNextStep();
                    break;

                case SyncDevPCState.SendRestoreLive:
                    // With bRestoreLive set, the device is switched back to the PC's current live
                    // memory, and that reply leads to InitAll.
                    if (init_data.bRestoreLive)
                        RequestCurrLiveMem(nucore.CurrLiveMem);
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.InitAll:
                    // Streaming is stopped before any data is read; End restarts it.
                    if (init_data.bRestartStreaming)
                        device.DevMsg_StopStreaming(opcode);
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.InitSyncConfig:
                    // CURR_LIVE reads every live memory; otherwise only swlv is read. For example,
                    // swlv 3 gives lvStart 3 and lvStop 4, so each live memory loop runs once.
                    if (init_data.swlv == CommonDef.CURR_LIVE)
                    {
                        init_data.lvStart = 0;
                        init_data.lvStop = device.NumLiveMem;
                    }
                    else
                    {
                        init_data.lvStart = init_data.swlv;
                        init_data.lvStop = init_data.swlv + 1;
                    }
                    // Channel and page indexes start at 0 for the first configuration loops.
                    idx_ch = 0;
                    idx_pg = 0;
                    // The data-only modes skip the configuration phase. State is set one before
                    // InitSyncData so the step that follows lands on it.
                    if (init_data.mode == SyncDevPCMode.mode_OnlyData || init_data.mode == SyncDevPCMode.mode_Preset || init_data.mode == SyncDevPCMode.mode_SpeakerBlock)
                        state = (int)SyncDevPCState.InitSyncData - 1;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqAudioData:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetAudioDataInfo(device.FWRevision, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    break;

                case SyncDevPCState.ReturnAudioData:
                    if (!Parsed(MsgParser.Parse_GetAudioDataInfo(device.FWRevision, rcvd, len, device.devinfo.audio_settings,
                            ref device.genparams.bFIRAlign, ref device.genparams.bLimAlign, ref device.genparams.bLimHWAlign, device.genparams.source)))
                        break;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqAmpliList:
                    // The amplifier list is asked only on AMPLAVAILABLELIST firmware with at least
                    // one output pin.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.AMPLAVAILABLELIST) && device.NumPinOut > 0)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetAmplifierListInfo(ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnAmpliList:
                    // The single reply is parsed into the available list of every amplifier, and
                    // the first failure ends the sync.
                    if (rcvd != null)
                    {
                        // the list holds for every amplified output
                        foreach (PinAmpliConfig ampli in device.pin_amplifier)
                        {
                            if (!Parsed(MsgParser.Parse_GetAmplifierListInfo(rcvd, len, ampli.available_ampli)))
                                return;
                        }
                    }
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqMasterGain:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.DEVICEGAIN))
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetDeviceMasterGain(ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnMasterGain:
                    if (rcvd != null && !Parsed(MsgParser.Parse_GetDeviceMasterGain(rcvd, len, ref device.devinfo.master_gain, ref device.devinfo.master_mute)))
                        break;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqHWPresetSel:
                case SyncDevPCState.ReqHWPresetBlockInfo:
                    // Both HW preset requests need HWPRESET firmware and a known firmware type;
                    // otherwise their replies are skipped.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HWPRESET) && device.FWType != FWType.Unknown)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        if (state == (int)SyncDevPCState.ReqHWPresetSel)
                            MsgFactory.Create_GetCurrSelHWPreset(ref data, ref data_len, ref _len);
                        else
                            MsgFactory.Create_GetBlockInfoHWPreset(device.FWRevision, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnHWPresetSel:
                    if (rcvd != null && !Parsed(MsgParser.Parse_GetCurrSelHWPreset(rcvd, len, device.extHWctr)))
                        break;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReturnHWPresetBlockInfo:
                    // InitHWPreset runs only after a block info reply has parsed.
                    if (rcvd != null)
                    {
                        if (!Parsed(MsgParser.Parse_GetBlockInfoHWPreset(device.FWRevision, rcvd, len, device.extHWctr)))
                            break;
                        device.InitHWPreset();
                    }
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqGetAsteriskPos:
                    // The asterisk position is asked only on SOLNEREX_VCB firmware with a known
                    // firmware type.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB) && device.FWType != FWType.Unknown)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetAsteriskPotSel(device.FWRevision, device.count_msg, false, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnGetAsteriskPos:
                    if (rcvd != null && !Parsed(MsgParser.Parse_GetAsteriskPotSel(device.FWRevision, rcvd, len, device.extHWctr.curr_asterisk_pos,
                                                                                 ref device.extHWctr.volume_onCB, ref device.extHWctr.bAsteriskOn, null)))
                        break;
                    GoToNextStep();
                    break;

                //----- config per live memory
                case SyncDevPCState.InitLoopLv_Config:
                    // The configuration loop starts at the range set in InitSyncConfig.
                    idx_lv = init_data.lvStart;
                    GoToNextStep();
                    break;

                case SyncDevPCState.FirstEntryLoopLv_Config:
                    // An empty live memory jumps to EndLoopLv_Config. Otherwise the device is
                    // switched to DspLv, and that reply reaches ReqPinInput.
                    FirstEntryLoopLv(SyncDevPCState.EndLoopLv_Config);
                    break;

                case SyncDevPCState.ReqPinInput:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // A pin is addressed both by its absolute index and by its index within
                        // its page of NUMCHDSP_MAX.
                        MsgFactory.Create_GetPinInputDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, idx_ch % CommonDef.NUMCHDSP_MAX, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.ReturnPinInput:
                    {
                        int idx_device;
                        // The pin's ADC and pre-mic params are fetched so the parser fills them
                        // along with the pin.
                        ADCChannelParams adc = nucore.GetDeviceADCParams(device, idx_ch, out idx_device);
                        PreMicChannelParams premic = nucore.GetDevicePreMicParams(device, idx_ch);
                        if (!Parsed(MsgParser.Parse_GetPinInputDataFromDSP(device.FWType, rcvd, len, ref device.pin_input[idx_lv][idx_ch], ref adc, ref premic)))
                            break;

                        // a pin without source gets its own one
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOURCESnMORE) && device.pin_input[idx_lv][idx_ch].source_idx < 0)
                        {
                            device.pin_input[idx_lv][idx_ch].source_idx = idx_ch;
                            pinsrc_toupdate.Add(idx_ch);
                        }

                        // While pins remain, state is set one before ReqPinInput so the step asks
                        // for the next pin. After the last pin, idx_ch returns to 0 for the codec
                        // references.
                        if (++idx_ch < device.NumPinIn)
                            state = (int)SyncDevPCState.ReqPinInput - 1;
                        else
                            idx_ch = 0;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqInCodecReference:
                case SyncDevPCState.ReqOutCodecReference:
                    // Codec references belong to the device, so they are read only on the first
                    // live memory of the range, one request per entry of the matching reference
                    // array.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.CODEC_REFfromDEVICE) && idx_lv == init_data.lvStart &&
                        idx_ch < (state == (int)SyncDevPCState.ReqInCodecReference ? device.devinfo.fwInfo.incodec_ref : device.devinfo.fwInfo.outcodec_ref).Length)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        if (state == (int)SyncDevPCState.ReqInCodecReference)
                            MsgFactory.Create_GetInputHWRefLevel(device.FWRevision, idx_ch, ref data, ref data_len, ref _len);
                        else
                            MsgFactory.Create_GetOutputHWRefLevel(device.FWRevision, idx_ch, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                    {
                        // state++ moves onto the Return state, so the step lands past the pair
                        // with idx_ch reset.
                        idx_ch = 0;
                        state++;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReturnInCodecReference:
                case SyncDevPCState.ReturnOutCodecReference:
                    {
                        // The parser works on a copy of the channel index, so idx_ch is advanced
                        // only below.
                        int ch = idx_ch;
                        ErrorLog err;
                        if (state == (int)SyncDevPCState.ReturnInCodecReference)
                            err = MsgParser.Parse_GetInputHWRefLevel(device.FWRevision, rcvd, len, new double[device.NumPinIn], ref ch, device.devinfo.fwInfo.incodec_ref[idx_ch]);
                        else
                            err = MsgParser.Parse_GetOutputHWRefLevel(device.FWRevision, rcvd, len, new double[device.NumPinOut], new double[device.NumPinOut], ref ch, device.devinfo.fwInfo.outcodec_ref[idx_ch]);
                        if (!Parsed(err))
                            break;

                        idx_ch++;
                        // Back two states, so the step returns to the matching request for the
                        // next entry.
                        state -= 2;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqPinOutput:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // Output pins use the same absolute and in-page addressing as input pins.
                        MsgFactory.Create_GetPinOutputDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, idx_ch % CommonDef.NUMCHDSP_MAX, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.ReturnPinOutput:
                    // The output pin and its amplifier config are parsed from the same reply.
                    if (!Parsed(MsgParser.Parse_GetPinOutputDataFromDSP(device.FWRevision, idx_ch, rcvd, len, ref device.pin_output[idx_lv][idx_ch], ref device.pin_amplifier[idx_ch])))
                        break;
                    if (++idx_ch < device.NumPinOut)
                        state = (int)SyncDevPCState.ReqPinOutput - 1;
                    else
                        idx_ch = 0;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqInModConf:
                case SyncDevPCState.ReqOutModConf:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // Module configuration is asked one page at a time; idx_pg is the page
                        // number.
                        if (state == (int)SyncDevPCState.ReqInModConf)
                            MsgFactory.Create_GetInModuleConfFromDSP(device.FWRevision, idx_lv, ref data, ref data_len, ref _len);
                        else
                            MsgFactory.Create_GetOutModuleConfigFromDSP(device.FWRevision, idx_lv, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    break;

                case SyncDevPCState.ReturnInModConf:
                    {
                        // Every input module gets a mixer map target for the parse: the device's
                        // own map, or a new one sized for the input pins.
                        MixerMap[] mixermap = new MixerMap[device.NumModIn];
                        for (int i = 0; i < device.NumModIn; i++)
                            mixermap[i] = device.GetMixerMap(idx_lv, i) ?? new MixerMap(device.NumPinIn);
                        // Fills page idx_pg of the input modules and this live memory's crossover
                        // input maps.
                        if (!Parsed(MsgParser.Parse_GetInModuleConfFromDSP(device.FWRevision, idx_pg, rcvd, len, device.module_input[idx_lv], mixermap, tmp_XOinMap[idx_lv])))
                            break;
                        // Asks for the next page or, after the last one, moves to the output
                        // configuration.
                        NextModulePage(device.NumModIn);
                    }
                    break;

                case SyncDevPCState.ReturnOutModConf:
                    {
                        // Solo flags come with the output config, but only firmware before
                        // MATRIX_MOD keeps them on the output pins.
                        bool[] solo = new bool[device.NumModOut];
                        if (!Parsed(MsgParser.Parse_GetOutModuleConfigFromDSP(device.FWRevision, idx_pg, rcvd, len, device.module_output[idx_lv], solo, tmp_XOoutMap)))
                            break;
                        // Covers only the modules in this page. With a page size of 4, page 1
                        // covers modules 4 to 7, capped at NumModOut.
                        for (int i = idx_pg * CommonDef.NUMCHDSP_MAX; i < Math.Min(device.NumModOut, (idx_pg + 1) * CommonDef.NUMCHDSP_MAX); i++)
                        {
                            if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD) && i < device.NumPinOut)
                                device.pin_output[idx_lv][i].solo = solo[i];

                            // band of the crossover that feeds the output
                            XoverMap map = (tmp_XOoutMap[i][0] >= 0) ? device.GetXoOutMap(idx_lv, tmp_XOoutMap[i][0]) : null;
                            // A band index outside band_outch leaves the map unchanged.
                            if (map != null && tmp_XOoutMap[i][1] >= 0 && tmp_XOoutMap[i][1] < map.band_outch.Length)
                            {
                                map.band_outch[tmp_XOoutMap[i][1]] = i;
                                map.output[i] = true;
                            }
                        }
                        NextModulePage(device.NumModOut);
                    }
                    break;

                case SyncDevPCState.ReqGroupList:
                    // A module with a null group list ends the group reads for this live memory;
                    // later modules are not asked.
                    if (device.GetGroupList(idx_lv, idx_ch) != null)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // The module is addressed by its index within its page.
                        MsgFactory.Create_GetGroupList(idx_lv, idx_ch % CommonDef.NUMCHDSP_MAX, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                    {
                        state = (int)SyncDevPCState.EndLoopLv_Config;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReturnGroupList:
                    {
                        if (!Parsed(MsgParser.Parse_GetGroupList(rcvd, len, tmp_IDs[idx_lv][idx_ch], tmp_groups_label[idx_lv][idx_ch])))
                            break;
                        // The parsed IDs replace the module's device list, NUMDEVGROUP_MAX
                        // entries. AddGroups then registers the IDs, labels and colours with the
                        // PC.
                        Array.Copy(tmp_IDs[idx_lv][idx_ch], device.GetGroupList(idx_lv, idx_ch), CommonDef.NUMDEVGROUP_MAX);
                        nucore.AddGroups(device, idx_ch, tmp_IDs[idx_lv][idx_ch], tmp_groups_label[idx_lv][idx_ch], tmp_groups_color[idx_lv][idx_ch]);

                        // Loops over every input module, each reply followed by the next request.
                        if (++idx_ch < device.NumModIn)
                            state = (int)SyncDevPCState.ReqGroupList - 1;
                        else
                            idx_ch = 0;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.EndLoopLv_Config:
                    // Indexes are reset for the next live memory; if one remains,
                    // FirstEntryLoopLv_Config runs directly.
                    idx_ch = 0;
                    idx_pg = 0;
                    if (++idx_lv < init_data.lvStop)
                    {
                        state = (int)SyncDevPCState.FirstEntryLoopLv_Config;
                        Process();
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReqBluetooh:
                    // Bluetooth settings are asked only when the device has Bluetooth.
                    if (device.HasBluetooth)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetBluetoothParams(device.FWRevision, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnBluetooh:
                    if (rcvd != null && !Parsed(MsgParser.Parse_GetBluetoothParams(device.FWRevision, rcvd, len, ref device.bluetooth)))
                        break;
                    GoToNextStep();
                    break;

                // With no output pins, the amplifier user info is skipped and Process goes
                // straight to the GPIO states.
                case SyncDevPCState.InitAmpliUserInfo:
                    idx_ch = 0;
                    if (device.NumPinOut > 0)
                        GoToNextStep();
                    else
                    {
                        state = (int)SyncDevPCState.ReqGPIOavailable;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReqAmpliUserInfo:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // One request per output pin, addressed by in-page and absolute index.
                        MsgFactory.Create_GetPinAmpliConfig(device.FWRevision, device.count_msg, idx_ch % CommonDef.NUMCHDSP_MAX, idx_ch, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.ReturnAmpliUserInfo:
                    {
                        // the values the user locked stay
                        PinAmpliConfig ampli = new PinAmpliConfig();
                        // Stays -1 unless the reply carries a mode. Only a non-negative mode
                        // within the board's amplifier list is stored.
                        int mode = -1;
                        if (!Parsed(MsgParser.Parse_GetPinAmpliConfig(device.FWRevision, rcvd, len, ref ampli, ref mode)))
                            break;
                        // The parsed config is copied into the device's entry for this output pin.
                        device.pin_amplifier[idx_ch].Copy(ampli);
                        if (mode >= 0 && idx_ch < device.devinfo.boardInfo.pin_amplifier.Length)
                            device.devinfo.boardInfo.pin_amplifier[idx_ch].mode = mode;
                        if (++idx_ch < device.NumPinOut)
                            state = (int)SyncDevPCState.ReqAmpliUserInfo - 1;
                        else
                            idx_ch = 0;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqGPIOavailable:
                    // The GPIO states are skipped, going on to ReqRGBLedColor, unless the firmware
                    // has GPIO_CONFIG and the device has GPIO.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.GPIO_CONFIG) && device.HasGPIO)
                    {
                        byte[] data;
                        int data_len, _len;
                        MsgFactory.Create_GetAvailableGPIO(out data, out data_len, out _len);
                        Request(data, data_len, _len);
                    }
                    else
                    {
                        state = (int)SyncDevPCState.ReqRGBLedColor;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReturnGPIOavailable:
                    // The available functions go into device.gpio. From here idx_ch is the pin and
                    // idx_i is the offset in its channel list.
                    if (!Parsed(MsgParser.Parse_GetAvailableGPIO(rcvd, len, device.gpio)))
                        break;
                    idx_ch = 0;
                    idx_i = 0;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqGPIOInfo:
                    // the pins the board has, each in pages of its channel list
                    while (idx_ch < 32 && (device.devinfo.boardInfo.pin_gpio[idx_ch] == GPIOType.None || device.devinfo.boardInfo.pin_gpio[idx_ch] == GPIOType.NotDef))
                        idx_ch++;
                    // Only a pin the board defines among the first 32 is asked, starting at offset
                    // idx_i.
                    if (idx_ch < 32)
                    {
                        byte[] data;
                        int data_len, _len;
                        PayloadVerMan ver;
                        MsgFactory.Create_GetGPIOParams(device.FWRevision, device.count_msg, idx_i, idx_ch, out data, out data_len, out _len, out ver);
                        Request(data, data_len, _len, ver);
                    }
                    else
                    {
                        // After the 32nd pin, state++ moves onto the Return state, so the step
                        // lands on ReqRGBLedColor.
                        idx_ch = 0;
                        idx_i = 0;
                        state++;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReturnGPIOInfo:
                    if (!Parsed(MsgParser.Parse_GetGPIOParams(device.FWRevision, rcvd, len, device.gpio.pin[idx_ch])))
                        break;
                    // Channel lists come in pages of NUMCHDSP_MAX_HL. With pages of 8, a list of
                    // 20 is read at offsets 0, 8 and 16. Before HLMSG, each pin takes a single
                    // reply.
                    idx_i += CommonDef.NUMCHDSP_MAX_HL;
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG) || idx_i >= device.gpio.pin[idx_ch].ch_list.Length)
                    {
                        idx_i = 0;
                        idx_ch++;
                    }
                    // Goes straight back to the request, which passes over undefined pins to the
                    // next configured one.
                    state = (int)SyncDevPCState.ReqGPIOInfo;
                    Process();
                    break;

                case SyncDevPCState.ReqRGBLedColor:
                    // The RGB LED colour is asked only on RGBLED firmware whose fwInfo reports an
                    // RGB LED.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.RGBLED) && device.devinfo.fwInfo.available_ledRGB)
                    {
                        byte[] data;
                        int data_len, _len;
                        MsgFactory.Create_GetRGBLedColor(device.count_msg, out data, out data_len, out _len);
                        Request(data, data_len, _len, PayloadVerMan.wMsgID);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnRGBLedColor:
                    if (rcvd != null)
                    {
                        // the LEDs the device reports take its colours
                        LedRGBManager leds = new LedRGBManager(nucore);
                        if (!Parsed(MsgParser.Parse_GetRGBColor(rcvd, len, ref leds.LedList)))
                            break;
                        device.ledRGB.Copy(leds);
                    }
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqModuleUserLabel:
                case SyncDevPCState.ReturnModuleUserLabel:
                    // the labels are the PC's own: the device is not asked (as the PC -> device sync does not send them)
                    GoToNextStep();
                    break;

                case SyncDevPCState.EndSyncConfig:
                    // mode_OnlyConfig jumps to EndSuccess; the other modes go on to the live
                    // memory data.
                    if (init_data.mode == SyncDevPCMode.mode_OnlyConfig)
                        state = (int)SyncDevPCState.EndSuccess - 1;
                    GoToNextStep();
                    break;

                //----- live memory data
                case SyncDevPCState.InitSyncData:
                    // Here idx_i indexes devinfo.preset_info.
                    idx_i = 0;
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqPresetInfo:
                    // With a null or fully read list, state++ moves onto the Return state so the
                    // step passes the pair.
                    if (device.devinfo.preset_info != null && idx_i < device.devinfo.preset_info.Length)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetPresetInfo(device.FWRevision, idx_i, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                    {
                        idx_i = 0;
                        state++;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReturnPresetInfo:
                    // Parses preset idx_i with its own map size from preset_info.
                    if (!Parsed(MsgParser.Parse_GetPresetInfo(device.FWRevision, 0, device.devinfo.preset_info[idx_i].map_size, rcvd, len, ref device.devinfo.preset_info[idx_i])))
                        break;
                    idx_i++;
                    state -= 2;
                    GoToNextStep();
                    break;

                case SyncDevPCState.InitLoopLv_Data:
                    // The data loop covers the same range as the configuration loop.
                    idx_lv = init_data.lvStart;
                    GoToNextStep();
                    break;

                case SyncDevPCState.FirstEntryLoopLv_Data:
                    FirstEntryLoopLv(SyncDevPCState.EndLoopLv_Data);
                    break;

                case SyncDevPCState.ReqLiveMemInfo:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // Asks for the params of the DSP live memory chosen by DspLv.
                        MsgFactory.Create_GetLiveMemParams(device.FWRevision, device.FWType, DspLv, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    break;

                case SyncDevPCState.ReturnLiveMemInfo:
                    if (!Parsed(MsgParser.Parse_GetLiveMemParams(device.FWRevision, device.FWType, rcvd, len, ref device.devinfo.live_info[idx_lv])))
                        break;
                    // Speaker block mode reads only output modules: state is set one before
                    // ReqOutModule.
                    if (init_data.mode == SyncDevPCMode.mode_SpeakerBlock)
                        state = (int)SyncDevPCState.ReqOutModule - 1;
                    GoToNextStep();
                    break;

                //----- input modules, one by one
                case SyncDevPCState.ReqInModule:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        MsgFactory.Create_GetInModuleDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, idx_ch % CommonDef.NUMCHDSP_MAX, device.FWType, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.ReturnInModule:
                    {
                        // A fresh temp is made for each module and kept in the field, because the
                        // map replies of the same module complete it.
                        tmp_data_mixermap = new ParseInMod_TmpData(device.GetSampleRate(FSSRGet.RealVal), device.NumPinIn, device.NumModIn);
                        if (!Parsed(ParseInModule(rcvd, len, idx_ch, tmp_data_mixermap, tmp_XOinMap[idx_lv])))
                            break;

                        // the module's groups are kept with its mixer
                        ParseInMod_TmpData tmp = tmp_data_mixermap;
                        MixerChannelParams mixer = device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.mixer) as MixerChannelParams;
                        if (mixer != null)
                            Array.Copy(mixer.group_list, tmp.mixer.param.group_list, mixer.group_list.Length);
                        // Each block is loaded only if the reply carried it and the device has
                        // that block (see LoadBlock).
                        LoadBlock(ApplicationTab.gainin, tmp.gain, tmp.gain.param);
                        LoadBlock(ApplicationTab.delayin, tmp.delay, tmp.delay.param);
                        LoadBlock(ApplicationTab.mixer, tmp.mixer, tmp.mixer.param);
                        // The zone ID, type and crossover type go straight into the module.
                        device.module_input[idx_lv][idx_ch].zone_id = tmp.module_param.param.zone_id;
                        device.module_input[idx_lv][idx_ch].zone_type = tmp.module_param.param.zone_type;
                        device.module_input[idx_lv][idx_ch].zone_xotype = tmp.module_param.param.zone_xotype;
                        // Link lists: direction 0 here is for inputs, and ReturnOutModule passes 1
                        // for outputs.
                        device.SetLinkBlocks(idx_lv, idx_ch, 0, tmp.link_list);
                        // The hidden and shown lists are set only when the reply has entries, so
                        // an empty list keeps the current setting.
                        if (tmp.apphidden_list.Count > 0)
                            device.SetHiddenBlocks_inApp(0, idx_ch, tmp.apphidden_list);
                        if (tmp.overviewshown_list.Count > 0)
                            device.SetShownBlocks_inOverview(0, idx_ch, tmp.overviewshown_list);
                        tmp_hometheaterxover[idx_ch] = tmp.hometheater_xofreq;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqMixerMap:
                case SyncDevPCState.ReqXoverMap:
                    // Separate map messages exist only on HLMSG firmware, and not for AMPLI or
                    // VCB, whose module reply already fills the crossover map (ParseInModule).
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HLMSG) && device.FWType != FWType.AMPLI && device.FWType != FWType.VCB)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // The flag chooses the crossover map in ReqXoverMap and the mixer map in
                        // ReqMixerMap.
                        MsgFactory.Create_GetInModuleMixerXoMap(device.FWRevision, device.count_msg, idx_lv, idx_ch, (int)MixerMapState.normal,
                                                                state == (int)SyncDevPCState.ReqXoverMap, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnMixerMap:
                case SyncDevPCState.ReturnXoverMap:
                    if (rcvd != null)
                    {
                        // the mixer map comes in the module's data, the crossover map in the crossover inputs
                        if (!Parsed(MsgParser.Parse_GetInModuleMixerXoMap(device.FWRevision, device.FWType, idx_lv, idx_ch, rcvd, len, ref tmp_data_mixermap, tmp_XOinMap[idx_lv])))
                            break;
                        // Only the mixer map reloads the mixer block; the crossover map stays in
                        // tmp_XOinMap until UpdateXOAfterSynch.
                        if (state == (int)SyncDevPCState.ReturnMixerMap)
                            LoadBlock(ApplicationTab.mixer, tmp_data_mixermap.mixer, tmp_data_mixermap.mixer.param);
                    }
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqPerceptInBlock:
                case SyncDevPCState.ReqPerceptOutBlock:
                    // The perceptual states run only when the device has the perceptual block for
                    // this direction.
                    if (device.GetBlock(PerceptTab) != null)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetPerceptBlockParams(idx_lv, idx_ch, device.GetDirectionFromTab(PerceptTab), ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                    {
                        // no perceptual block: on to the EQ
                        state += 8;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReturnPerceptInBlock:
                case SyncDevPCState.ReturnPerceptOutBlock:
                    {
                        bool bypass = false;
                        // TmpPercept picks the input or output array from the current state.
                        PerceptChannelParams par = TmpPercept;
                        if (!Parsed(MsgParser.Parse_GetPerceptBlockParams(device.FWRevision, idx_lv, idx_ch, rcvd, len, ref par, ref bypass)))
                            break;
                        device.SetBypass(PerceptTab, idx_lv, idx_ch, bypass);
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqPerceptInEQ:
                case SyncDevPCState.ReqPerceptOutEQ:
                case SyncDevPCState.ReqPerceptInPhEQ:
                case SyncDevPCState.ReqPerceptOutPhEQ:
                    {
                        byte[] data;
                        int data_len, _len;
                        PayloadVerMan ver;
                        // The phase EQ states ask for the all-pass EQ of the perceptual block; the
                        // other two ask for the normal EQ.
                        bool bAllPass = state == (int)SyncDevPCState.ReqPerceptInPhEQ || state == (int)SyncDevPCState.ReqPerceptOutPhEQ;
                        MsgFactory.Create_GetEQParams(device.FWRevision, device.count_msg, PerceptTab, bAllPass, idx_lv, idx_ch, out data, out data_len, out _len, out ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.ReturnPerceptInEQ:
                case SyncDevPCState.ReturnPerceptOutEQ:
                    {
                        bool bypass = false;
                        // The perceptual EQ goes into TmpPercept, and idx_pkg is reset so the FIR
                        // packets start at 0.
                        if (!Parsed(MsgParser.Parse_GetEQParamsCustom(device.FWRevision, PerceptTab, idx_lv, idx_ch, rcvd, len, TmpPercept, null, ref bypass)))
                            break;
                        idx_pkg = 0;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqPerceptInFIR:
                case SyncDevPCState.ReqPerceptOutFIR:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // Sends the channel within its page, the page index and the packet number
                        // idx_pkg.
                        MsgFactory.Create_GetFIRFIlterCustom_HL(device.FWRevision, device.count_msg, true, device.GetDirectionFromTab(PerceptTab), idx_lv,
                                                                idx_ch % CommonDef.NUMCHDSP_MAX, idx_ch / CommonDef.NUMCHDSP_MAX, idx_pkg, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len, PayloadVerMan.wMsgID);
                    }
                    break;

                case SyncDevPCState.ReturnPerceptInFIR:
                case SyncDevPCState.ReturnPerceptOutFIR:
                    {
                        FIRChannelParams none = null;
                        // Created at the first packet of a filter and reused for the following
                        // ones.
                        tmp_parampercept = tmp_parampercept ?? new FIRChannelParams(idx_ch, device.GetSampleRate(FSSRGet.RealVal));
                        int iPkg = idx_pkg;
                        if (!Parsed(MsgParser.Parse_GetFIRFilterCustom(device.FWRevision, idx_ch, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref iPkg,
                                                                       ref none, ref none, ref tmp_parampercept, string.Empty)))
                            break;
                        // The parser sets iPkg negative after the last packet; otherwise the same
                        // filter continues.
                        if (iPkg >= 0)
                        {
                            // more packets of the same filter
                            idx_pkg++;
                            state -= 2;
                        }
                        else
                        {
                            // The collected taps and length move into the perceptual params, and
                            // the collector is cleared for the next module.
                            TmpPercept.taps_fir = tmp_parampercept.custom.taps_loaded;
                            TmpPercept.len_fir = tmp_parampercept.custom.len;
                            tmp_parampercept = null;
                            idx_pkg = 0;
                        }
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReturnPerceptInPhEQ:
                case SyncDevPCState.ReturnPerceptOutPhEQ:
                    {
                        PerceptChannelParams par = TmpPercept;
                        // The phase EQ goes into TmpPercept, which UpdateDataAfterSynch later
                        // hands to the device.
                        if (!Parsed(MsgParser.Parse_GetPerceptPhEQParams(device.FWRevision, idx_lv, idx_ch, device.GetDirectionFromTab(PerceptTab), 0, rcvd, len, ref par)))
                            break;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqEQIn1:
                case SyncDevPCState.ReqEQIn2:
                case SyncDevPCState.ReqEQOut1:
                case SyncDevPCState.ReqEQOut2:
                    // The EQ or FIR is asked only when the device has the block and it is active
                    // on this module (IsActiveIfLight); otherwise the Return state gets no reply.
                    if (device.GetBlock(BlockTab) != null && device.IsActiveIfLight(BlockTab, idx_ch))
                    {
                        byte[] data;
                        int data_len, _len;
                        PayloadVerMan ver;
                        MsgFactory.Create_GetEQParams(device.FWRevision, device.count_msg, BlockTab, false, idx_lv, idx_ch, out data, out data_len, out _len, out ver);
                        Request(data, data_len, _len, ver);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnEQIn1:
                case SyncDevPCState.ReturnEQIn2:
                case SyncDevPCState.ReturnEQOut1:
                case SyncDevPCState.ReturnEQOut2:
                    if (rcvd != null)
                    {
                        // the reply names which of the two EQs it carries
                        EQChannelParams par = device.GetCurrentParams(idx_lv, idx_ch, BlockTab) as EQChannelParams;
                        bool bypass = false;
                        // The same par is passed for both EQ outputs. When the reply holds a
                        // custom EQ, the parser reports GETPARAMS_ISEQCUSTOM and the reply is
                        // parsed again into par.customeq.
                        ErrorLog err = MsgParser.Parse_GetEQParams(device.FWRevision, idx_lv, idx_ch, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref par, ref par, ref bypass);
                        if (err == ErrorLog.GETPARAMS_ISEQCUSTOM)
                            err = MsgParser.Parse_GetEQParamsCustom(device.FWRevision, BlockTab, idx_lv, idx_ch, rcvd, len, null, par.customeq, ref bypass);
                        if (!Parsed(err))
                            break;
                        // The bypass from the reply is applied to this module's block.
                        device.SetBypass(BlockTab, idx_lv, idx_ch, bypass);
                    }
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqFIRIn:
                case SyncDevPCState.ReqFIROut:
                    // Same block and activity test as the EQ states.
                    if (device.GetBlock(BlockTab) != null && device.IsActiveIfLight(BlockTab, idx_ch))
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetFIRFilter(device.FWRevision, device.GetDirectionFromTab(BlockTab), idx_lv, idx_ch, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                    {
                        // Adding 4 passes the FIR and custom FIR pairs, landing on
                        // InModule_EndLoop for inputs and SendFIRProtection for outputs.
                        state += 4;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReturnFIRIn:
                case SyncDevPCState.ReturnFIROut:
                    {
                        FIRChannelParams par = device.GetCurrentParams(idx_lv, idx_ch, BlockTab) as FIRChannelParams;
                        bool bypass = false;
                        // The current FIR params are filled in place by the parser.
                        if (!Parsed(MsgParser.Parse_GetFIRFilter(device.FWRevision, idx_ch, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref par, ref par, ref bypass)))
                            break;
                        device.SetBypass(BlockTab, idx_lv, idx_ch, bypass);

                        // a custom filter's taps follow
                        idx_pkg = 0;
                        // bUseCustom is nullable, and only true leads to the custom packets.
                        // Otherwise +2 lands on the custom Return state, so the step passes it.
                        if (par.bUseCustom != true)
                            state += 2;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqFIRInCustom:
                case SyncDevPCState.ReqFIROutCustom:
                    // The device helper asks for packet idx_pkg of the custom filter.
                    device.DevMsg_GetFIRFIlterCustom_Req(BlockTab, idx_lv, idx_ch, idx_pkg, opcode);
                    break;

                case SyncDevPCState.ReturnFIRInCustom:
                case SyncDevPCState.ReturnFIROutCustom:
                    {
                        FIRChannelParams none = null;
                        ErrorLog err = device.DevMsg_GetFIRFIlterCustom_Return(BlockTab, opcode, idx_lv, idx_ch, rcvd, len, ref idx_pkg, ref none, ref none);
                        if (!FIRCustomPkg(err))
                            break;
                        // On NEEDNEXTPKG, FIRCustomPkg has already advanced idx_pkg, so going back
                        // two states asks for that packet.
                        if (err == ErrorLog.FIRCUSTOM_NEEDNEXTPKG)
                            state -= 2;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.InModule_EndLoop:
                    // Another input module jumps straight to ReqInModule; after the last one,
                    // state++ lands on ReqANCPath.
                    if (++idx_ch < device.NumModIn)
                        state = (int)SyncDevPCState.ReqInModule;
                    else
                    {
                        idx_ch = 0;
                        state++;
                    }
                    Process();
                    break;

                case SyncDevPCState.ReqANCPath:
                case SyncDevPCState.ReturnANCPath:
                case SyncDevPCState.ReqANCRefFilter:
                case SyncDevPCState.ReturnANCRefFilter:
                case SyncDevPCState.ReqANCAdaptFilter:
                case SyncDevPCState.ReturnANCAdaptFilter:
                    // the ANC paths and filters are identified again on the device, not kept here
                    // (the PC -> device sync skips them too)
                    idx_ch = 0;
                    state = (int)SyncDevPCState.ReqOutModule;
                    Process();
                    break;

                //----- output modules, one by one
                case SyncDevPCState.ReqOutModule:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // Output modules use the same absolute and in-page addressing as inputs.
                        MsgFactory.Create_GetOutModuleDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, idx_ch % CommonDef.NUMCHDSP_MAX, device.FWType, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.ReturnOutModule:
                    {
                        // A fresh temp is made for each output module.
                        ParseOutMod_TmpData tmp = new ParseOutMod_TmpData(device.GetSampleRate(FSSRGet.RealVal));
                        // The module's crossover band and bypass go into the tmp arrays for
                        // UpdateDataAfterSynch.
                        if (!Parsed(ParseOutModule(rcvd, len, idx_ch, tmp, ref tmp_DSPxo[idx_lv][idx_ch], ref tmp_XObypass[idx_lv][idx_ch])))
                            break;

                        // Gain, delay and limiter load only if the reply carried them and the
                        // device has the block.
                        LoadBlock(ApplicationTab.gainout, tmp.gain, tmp.gain.param);
                        LoadBlock(ApplicationTab.delayout, tmp.delay, tmp.delay.param);
                        LoadBlock(ApplicationTab.limiter, tmp.limiter, tmp.limiter.param);
                        device.module_output[idx_lv][idx_ch].zone_id = tmp.module_param.param.zone_id;
                        device.module_output[idx_lv][idx_ch].zone_type = tmp.module_param.param.zone_type;
                        device.module_output[idx_lv][idx_ch].zone_xotype = tmp.module_param.param.zone_xotype;
                        device.SetLinkBlocks(idx_lv, idx_ch, 1, tmp.link_list);
                        if (tmp.apphidden_list.Count > 0)
                            device.SetHiddenBlocks_inApp(1, idx_ch, tmp.apphidden_list);
                        if (tmp.overviewshown_list.Count > 0)
                            device.SetShownBlocks_inOverview(1, idx_ch, tmp.overviewshown_list);
                        // Speaker block mode skips the perceptual, EQ and FIR output states by
                        // setting state one before ReqSpeakerBlockParams.
                        if (init_data.mode == SyncDevPCMode.mode_SpeakerBlock)
                            state = (int)SyncDevPCState.ReqSpeakerBlockParams - 1;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.SendFIRProtection:
                // Neither state sends anything; both pass on to the next state.
                case SyncDevPCState.EnableAdminSpeakerBlock:
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqSpeakerBlockParams:
                    // The speaker block is asked only when the module's speaker params are
                    // SpeakerBlockChannelParams and the firmware has SPEAKERBLOCK.
                    if (device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.speaker) is SpeakerBlockChannelParams &&
                        device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SPEAKERBLOCK))
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetSpeakerBlockParams(idx_lv, idx_ch, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnSpeakerBlockParams:
                    if (rcvd != null)
                    {
                        // The short-list flag from the parser is not kept.
                        bool bShortList = false;
                        if (!Parsed(MsgParser.Parse_GetSpeakerBlockParams(device.FWRevision, rcvd, len, device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.speaker) as SpeakerBlockChannelParams, ref bShortList)))
                            break;
                    }
                    GoToNextStep();
                    break;

                case SyncDevPCState.OutModule_EndLoop:
                    // Another output module jumps straight to ReqOutModule.
                    if (++idx_ch < device.NumModOut)
                        state = (int)SyncDevPCState.ReqOutModule;
                    else
                    {
                        idx_ch = 0;
                        // After the last output module, speaker block mode ends the live memory;
                        // other modes update the crossovers.
                        state = (int)((init_data.mode == SyncDevPCMode.mode_SpeakerBlock) ? SyncDevPCState.EndLoopLv_Data : SyncDevPCState.UpdateXOAfterSynch);
                    }
                    Process();
                    break;

                case SyncDevPCState.UpdateXOAfterSynch:
                    // Hands the crossover bands, input maps, bypasses and perceptual params
                    // gathered so far to the device for live memory idx_lv.
                    device.UpdateDataAfterSynch(idx_lv, tmp_DSPxo, tmp_XOinMap, tmp_XObypass, tmp_perceptin, tmp_perceptout);
                    GoToNextStep();
                    break;

                case SyncDevPCState.ReqSourcesInfo:
                    // Sources are read in pages of NUMCHDSP_MAX_HL while the page start is below
                    // NumPinIn, with idx_pg starting at 0 from FirstEntryLoopLv.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOURCESnMORE) && idx_pg * CommonDef.NUMCHDSP_MAX_HL < device.NumPinIn)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        MsgFactory.Create_GetSourcesSettings(device.FWRevision, device.count_msg, idx_lv, idx_pg, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    else
                    {
                        idx_pg = 0;
                        state++;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReturnSourcesInfo:
                    {
                        // One slot per page entry, each preset with its live memory and absolute
                        // source ID.
                        bool[] flag = new bool[CommonDef.NUMCHDSP_MAX_HL];
                        SourceParams[] src = new SourceParams[CommonDef.NUMCHDSP_MAX_HL];
                        for (int i = 0; i < src.Length; i++)
                            src[i] = new SourceParams(idx_lv, idx_pg * CommonDef.NUMCHDSP_MAX_HL + i);
                        if (!Parsed(MsgParser.Parse_GetSourcesSettings(device.FWRevision, rcvd, len, flag, src)))
                            break;

                        // the device's sources are taken, the PC's others are created on the device at the end
                        for (int i = 0; i < src.Length; i++)
                        {
                            // A flagged entry overwrites the PC's source. An unflagged one is
                            // queued once for creation in End, and an ID the PC does not hold is
                            // ignored.
                            SourceParams sp = device.sources.GetParams(idx_lv, src[i].ID);
                            if (sp != null && flag[i])
                                sp.CopyFrom(src[i]);
                            else if (sp != null && !src_tocreate.Contains(sp.ID))
                                src_tocreate.Add(sp.ID);
                        }
                        // The next page is asked through the request state.
                        idx_pg++;
                        state -= 2;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqZoneList:
                    // The zone counters restart for each live memory.
                    tmp_zone_list_len = 0;
                    tmp_zone_list_count = 0;
                    // Zone lists exist only on MATRIX_MOD firmware; older firmware goes straight
                    // to the groups.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        MsgFactory.Create_GetZoneList(device.FWRevision, device.count_msg, 0, idx_lv, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    else
                    {
                        state = (int)SyncDevPCState.InitGroupParamsLoop;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReturnZoneList:
                    {
                        // The buffer is sized as tmp_zone_list, one slot per output module.
                        uint[] ids = new uint[tmp_zone_list.Length];
                        if (!Parsed(MsgParser.Parse_GetZoneList(device.FWRevision, rcvd, len, ids)))
                            break;

                        // no zone: 0 or all ones
                        foreach (uint id in ids)
                        {
                            if (id != 0 && id != uint.MaxValue)
                                tmp_zone_list[tmp_zone_list_len++] = id;
                        }
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqZoneParam:
                    // One parameter request per valid zone; after the last one, Process jumps to
                    // the old-device sources step.
                    if (tmp_zone_list_count < tmp_zone_list_len)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        MsgFactory.Create_GetZoneParam(device.FWRevision, device.count_msg, tmp_zone_list[tmp_zone_list_count], idx_lv, 0, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    else
                    {
                        state = (int)SyncDevPCState.ReqZoneParam_oldDevice;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReturnZoneParam:
                    {
                        // Fills the PC's zone with this ID, or a new one (see CurrentZone).
                        ZoneParams zone = CurrentZone;
                        ErrorLog err = MsgParser.Parse_GetZoneParam(device.FWRevision, rcvd, len, ref zone);
                        // NODATA is accepted here even though Parsed would end the sync on it.
                        if (err != ErrorLog.NODATA && !Parsed(err))
                            break;
                        if (err == ErrorLog.NODATA)
                            state++;    // the device keeps nothing for the zone, nor its EQ
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqZoneEQ:
                    // The zone EQ needs ZONEEQ_SOURCEGAIN firmware and fwInfo's available_zoneeq;
                    // otherwise the Return state gets no reply.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN) && device.devinfo.fwInfo.available_zoneeq)
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetZoneEQ(device.count_msg, tmp_zone_list[tmp_zone_list_count], idx_lv, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len, PayloadVerMan.wMsgID);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnZoneEQ:
                    if (rcvd != null)
                    {
                        ZoneParams zone = CurrentZone;
                        if (!Parsed(MsgParser.Parse_GetZoneEQ(rcvd, len, ref zone)))
                            break;
                    }
                    // Moves to the next zone whether or not an EQ reply came.
                    tmp_zone_list_count++;
                    state = (int)SyncDevPCState.ReqZoneParam;
                    Process();
                    break;

                case SyncDevPCState.ReqZoneParam_oldDevice:
                    // before the sources' settings moved to the zones, the device keeps which sources each zone plays
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.SOURCEPARAMS_onZONE) && tmp_zone_list_len > 0)
                    {
                        byte[] data;
                        int data_len, _len;
                        PayloadVerMan ver;
                        MsgFactory.Create_GetSelSources(device.FWRevision, device.count_msg, idx_lv, 0, 0, out data, out data_len, out _len, out ver);
                        Request(data, data_len, _len, ver);
                    }
                    else
                        GoToNextStep();
                    break;

                case SyncDevPCState.ReturnZoneParam_oldDevice:
                    // Parses only when the request was sent.
                    if (rcvd != null && !Parsed(MsgParser.Parse_GetSelSources(device.FWRevision, idx_lv, rcvd, len, device.zones)))
                        break;
                    GoToNextStep();
                    break;

                //----- groups' parameters (their presets on the device)
                case SyncDevPCState.InitGroupParamsLoop:
                    {
                        // next group of a module that is not yet synced on this live memory
                        group_IDs = null;
                        for (; idx_ch < device.NumModIn; idx_ch++, idx_i = 0)
                        {
                            int[] ids = device.GetGroupList(idx_lv, idx_ch);
                            for (; ids != null && idx_i < ids.Length; idx_i++)
                            {
                                if (ids[idx_i] >= 0)
                                {
                                    group_IDs = ids;
                                    break;
                                }
                            }
                            if (group_IDs != null)
                                break;
                        }

                        idx_j = 0;
                        // With no group left, or firmware older than SOLNEREX_VCB, the live memory
                        // ends. A group the PC already marks as synced on this live memory is sent
                        // to this device; any other group is read from it.
                        if (group_IDs == null || device.FWRevision < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
                            state = (int)SyncDevPCState.EndLoopLv_Data;
                        else if (nucore.GroupsList.Exists(g => g.ID == group_IDs[idx_i] && g.bSync[idx_lv]))
                            state = (int)SyncDevPCState.SendGroupData;
                        else
                            state = (int)SyncDevPCState.ReqGroupData;
                        Process();
                    }
                    break;

                case SyncDevPCState.ReqGroupData:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // Asks for the group's preset starting at filter block offset idx_j.
                        MsgFactory.Create_GetGroupDataFromDSP(device.FWRevision, device.count_msg, idx_lv, group_IDs[idx_i], idx_j, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.ReturnGroupData:
                    {
                        // Number of filter blocks in a group preset for the application's family.
                        int numBlock_preset = GroupParams.GetNumPEQ(nucore.man.ID_Family);
                        GroupPresetParams param = new GroupPresetParams(numBlock_preset);
                        // Colour used when the reply does not change it.
                        uint color = 0xFF2D9948;
                        if (!Parsed(MsgParser.Parse_GetGroupDataFromDSP(device.FWRevision, rcvd, len, ref param, ref color)))
                            break;

                        // A group the PC does not know is read but not stored, and the loop goes
                        // on.
                        GroupParams group = nucore.GroupsList.Find(g => g.ID == group_IDs[idx_i]);
                        if (group != null)
                        {
                            // The first reply copies the whole preset; later replies copy only the
                            // filter blocks from idx_j.
                            if (idx_j == 0)
                                group.CopyFrom(idx_lv, param);
                            else
                                group.CopyBlockFilter(idx_lv, param, idx_j);
                        }

                        // The offset advances by five per reply. With 12 blocks, offsets 0, 5 and
                        // 10 are asked, and then the loop moves to EndGroupParamsLoop.
                        idx_j += 5;
                        state = (int)((idx_j < numBlock_preset) ? SyncDevPCState.ReqGroupData : SyncDevPCState.EndGroupParamsLoop);
                        Process();
                    }
                    break;

                case SyncDevPCState.SendGroupData:
                    // a group already read from another device is the same on this one
                    if (device.StateMachine_SendGroupData_Init(idx_lv, idx_lv, idx_ch, group_IDs[idx_i], nucore.GroupsList, opcode, (int)SyncDevPCState.EndGroupParamsLoop, device) != ErrorLog.SUCCESS)
                        GoToNextStep();
                    break;

                case SyncDevPCState.EndGroupParamsLoop:
                    // Moves past this slot so the scan finds the next group.
                    idx_i++;
                    state = (int)SyncDevPCState.InitGroupParamsLoop;
                    Process();
                    break;

                case SyncDevPCState.EndLoopLv_Data:
                    // The next live memory starts again at FirstEntryLoopLv_Data; after the last
                    // one, the indexes are cleared for the HW preset states.
                    if (++idx_lv < init_data.lvStop)
                    {
                        state = (int)SyncDevPCState.FirstEntryLoopLv_Data;
                        Process();
                    }
                    else
                    {
                        idx_ch = 0;
                        idx_i = 0;
                        GoToNextStep();
                    }
                    break;

                case SyncDevPCState.ReqLastEvents:
                case SyncDevPCState.ReturnLastEvents:
                    // the device's event log is read by its export (ExportLog), not kept with the parameters
                    state = (int)SyncDevPCState.HWPreset_FirstEntry;
                    Process();
                    break;

                //----- HW presets: each one is selected on the device, then its blocks are read
                case SyncDevPCState.HWPreset_FirstEntry:
                    // HW presets are read only on HWPRESET firmware with the live data preset flag
                    // and a valid extHWctr, the same test Init uses to size the wait bar.
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET) || !device.devinfo.fwInfo.bLiveDataPreset || !device.extHWctr.IsValid)
                    {
                        state = (int)SyncDevPCState.HWPreset_LastEntry;
                        Process();
                    }
                    else
                    {
                        idx_ch = 0;
                        idx_i = 0;
                        idx_j = 0;
                        // idx_lv is set one past the last live memory and the device is switched
                        // to it; that reply reaches HWPreset_FIRIn_InitLoop.
                        idx_lv = device.NumLiveMem;
                        RequestCurrLiveMem(idx_lv);
                    }
                    break;

                case SyncDevPCState.HWPreset_FIRIn_InitLoop:
                case SyncDevPCState.HWPreset_EQIn1_InitLoop:
                case SyncDevPCState.HWPreset_EQOut_InitLoop:
                case SyncDevPCState.HWPreset_DelayIn_InitLoop:
                case SyncDevPCState.HWPreset_DelayOut_InitLoop:
                case SyncDevPCState.HWPreset_GainIn_InitLoop:
                case SyncDevPCState.HWPreset_GainOut_InitLoop:
                case SyncDevPCState.HWPreset_Xover_InitLoop:
                    // The band index restarts for each preset. When no preset of the block is used
                    // on this channel, HWPreset_Next moves on.
                    idx_j = 0;
                    // When HWPreset_InitLoop selects a preset on the device, its reply leads to
                    // the request state that follows.
                    if (!HWPreset_InitLoop(hwpreset_tabs[HWPresetBlock]))
                        HWPreset_Next();
                    break;

                case SyncDevPCState.HWPreset_ReqFIRIn:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // FIR of the normal group, addressed by the channel within its page.
                        MsgFactory.Create_GetFIRFilter(device.FWRevision, (int)FIRGroup.Normal, idx_lv, idx_ch % CommonDef.NUMCHDSP_MAX, ref data, ref data_len, ref _len);
                        Request(data, data_len, _len);
                    }
                    break;

                case SyncDevPCState.HWPreset_ReturnFIRIn:
                    {
                        // The target is the preset's FIR params for this channel and selection,
                        // which the parser fills.
                        tmp_paramfir = device.GetCurrentHWPreset(idx_ch, hwpreset_curr_sel, ApplicationTab.firin) as FIRChannelParams;
                        bool bypass = false;
                        if (!Parsed(MsgParser.Parse_GetFIRFilter(device.FWRevision, idx_ch % CommonDef.NUMCHDSP_MAX, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref tmp_paramfir, ref tmp_paramfir, ref bypass)))
                            break;
                        idx_pkg = 0;
                        // Only a custom filter goes on to the packet request; any other filter
                        // ends this preset.
                        if (tmp_paramfir != null && tmp_paramfir.bUseCustom == true)
                            GoToNextStep();
                        else
                            HWPreset_Next();
                    }
                    break;

                case SyncDevPCState.HWPreset_ReqFIRInCustom:
                    // Packets are assembled into tmp_paramfir through the device helper.
                    device.DevMsg_GetFIRFIlterCustom_Req(ApplicationTab.firin, idx_lv, idx_ch, idx_pkg, opcode);
                    break;

                case SyncDevPCState.HWPreset_ReturnFIRInCustom:
                    {
                        ErrorLog err = device.DevMsg_GetFIRFIlterCustom_Return(ApplicationTab.firin, opcode, idx_lv, idx_ch, rcvd, len, ref idx_pkg, ref tmp_paramfir, ref tmp_paramfir);
                        if (!FIRCustomPkg(err))
                            break;
                        // Another packet asks again at the advanced idx_pkg; the last one moves to
                        // the next preset.
                        if (err == ErrorLog.FIRCUSTOM_NEEDNEXTPKG)
                        {
                            state = (int)SyncDevPCState.HWPreset_ReqFIRInCustom;
                            Process();
                        }
                        else
                            HWPreset_Next();
                    }
                    break;

                case SyncDevPCState.HWPreset_ReqEQIn1:
                case SyncDevPCState.HWPreset_ReqEQOut:
                    {
                        byte[] data;
                        int data_len, _len;
                        PayloadVerMan ver;
                        // The tab comes from hwpreset_tabs, chosen by the block the current state
                        // belongs to.
                        MsgFactory.Create_GetEQParams(device.FWRevision, device.count_msg, hwpreset_tabs[HWPresetBlock], false, idx_lv, idx_ch, out data, out data_len, out _len, out ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.HWPreset_ReturnEQIn1:
                case SyncDevPCState.HWPreset_ReturnEQOut:
                    {
                        EQChannelParams par = device.GetCurrentHWPreset(idx_ch, hwpreset_curr_sel, hwpreset_tabs[HWPresetBlock]) as EQChannelParams;
                        bool bypass = false;
                        if (!Parsed(MsgParser.Parse_GetEQParams(device.FWRevision, idx_lv, idx_ch, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref par, ref par, ref bypass)))
                            break;
                        HWPreset_Next();
                    }
                    break;

                case SyncDevPCState.HWPreset_ReqDelayIn:
                case SyncDevPCState.HWPreset_ReqGainIn:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // Input delay and gain come from the full input module message.
                        MsgFactory.Create_GetInModuleDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, idx_ch % CommonDef.NUMCHDSP_MAX, device.FWType, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.HWPreset_ReturnDelayIn:
                case SyncDevPCState.HWPreset_ReturnGainIn:
                    {
                        // A throwaway crossover map array, sized like one live memory's, keeps the
                        // parse away from tmp_XOinMap.
                        ParseInMod_TmpData tmp = new ParseInMod_TmpData(device.GetSampleRate(FSSRGet.RealVal), device.NumPinIn, device.NumModIn);
                        MixerMap[] xoinmap = new MixerMap[tmp_XOinMap[0].Length];
                        for (int i = 0; i < xoinmap.Length; i++)
                            xoinmap[i] = new MixerMap(device.NumModIn);
                        if (!Parsed(ParseInModule(rcvd, len, idx_ch, tmp, xoinmap)))
                            break;
                        // Only the value that matches the preset's params type is copied.
                        object par = device.GetCurrentHWPreset(idx_ch, hwpreset_curr_sel, hwpreset_tabs[HWPresetBlock]);
                        if (par is DelayChannelParams)
                            (par as DelayChannelParams).Copy(tmp.delay.param);
                        if (par is GainChannelParams)
                            (par as GainChannelParams).Copy(tmp.gain.param);
                        HWPreset_Next();
                    }
                    break;

                case SyncDevPCState.HWPreset_ReqDelayOut:
                case SyncDevPCState.HWPreset_ReqGainOut:
                case SyncDevPCState.HWPreset_ReqXover:
                    {
                        // a crossover's band is read from the output it feeds (idx_pg)
                        idx_pg = idx_ch;
                        if (state == (int)SyncDevPCState.HWPreset_ReqXover)
                        {
                            // The PC's current live memory maps band idx_j of crossover idx_ch to
                            // its output. A missing map or an unmapped band skips to the next
                            // preset.
                            XoverMap map = device.GetXoOutMap(nucore.CurrLiveMem, idx_ch);
                            idx_pg = (map != null && idx_j < map.band_outch.Length) ? map.band_outch[idx_j] : -1;
                            if (idx_pg < 0)
                            {
                                HWPreset_Next();
                                break;
                            }
                        }
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        // Asks for the output module idx_pg, which is the channel itself for delay
                        // and gain.
                        MsgFactory.Create_GetOutModuleDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_pg, idx_pg % CommonDef.NUMCHDSP_MAX, device.FWType, ref data, ref data_len, ref _len, ref ver);
                        Request(data, data_len, _len, ver);
                    }
                    break;

                case SyncDevPCState.HWPreset_ReturnDelayOut:
                case SyncDevPCState.HWPreset_ReturnGainOut:
                case SyncDevPCState.HWPreset_ReturnXover:
                    {
                        ParseOutMod_TmpData tmp = new ParseOutMod_TmpData(device.GetSampleRate(FSSRGet.RealVal));
                        // The band and bypass are scratch values for this reply.
                        XOVERBandParams band = new XOVERBandParams();
                        bool bypass_xo = false;
                        if (!Parsed(ParseOutModule(rcvd, len, idx_pg, tmp, ref band, ref bypass_xo)))
                            break;
                        object par = device.GetCurrentHWPreset(idx_ch, hwpreset_curr_sel, hwpreset_tabs[HWPresetBlock]);
                        if (par is DelayChannelParams)
                            (par as DelayChannelParams).Copy(tmp.delay.param);
                        if (par is GainChannelParams)
                            (par as GainChannelParams).Copy(tmp.gain.param);
                        // Band idx_j of the preset's crossover takes the parsed band at the
                        // device's sample rate.
                        if (par is XOVERChannelParams)
                            (par as XOVERChannelParams).bands[idx_j].Copy(band, device.GetSampleRate(FSSRGet.RealVal));
                        // A crossover goes on to HWPreset_Xover_EndLoop for its next band; delay
                        // and gain go to the next preset.
                        if (par is XOVERChannelParams)
                            GoToNextStep();
                        else
                            HWPreset_Next();
                    }
                    break;

                case SyncDevPCState.HWPreset_Xover_EndLoop:
                    {
                        XOVERChannelParams par = device.GetCurrentHWPreset(idx_ch, hwpreset_curr_sel, ApplicationTab.xover) as XOVERChannelParams;
                        // Reads the next band while bands remain; otherwise moves to the next
                        // preset.
                        if (par != null && ++idx_j < par.bands.Length)
                        {
                            state = (int)SyncDevPCState.HWPreset_ReqXover;
                            Process();
                        }
                        else
                            HWPreset_Next();
                    }
                    break;

                case SyncDevPCState.HWPreset_EndLoop:
                    {
                        // back to the live memory in use
                        idx_ch = 0;
                        idx_i = 0;
                        idx_pg = 0;
                        idx_lv = nucore.CurrLiveMem;
                        RequestCurrLiveMem(nucore.CurrLiveMem);
                    }
                    break;

                case SyncDevPCState.HWPreset_LastEntry:
                    // mode_HWPreset ends here; the other modes pass through Percept_SetSampleRate
                    // first.
                    if (init_data.mode == SyncDevPCMode.mode_HWPreset)
                        state = (int)SyncDevPCState.EndSuccess - 1;
                    GoToNextStep();
                    break;

                case SyncDevPCState.Percept_SetSampleRate:
                    // the perceptual filters read above are at the device's sample rate already
                    GoToNextStep();
                    break;

                case SyncDevPCState.EndSuccess:
                    // The main GUI is refreshed only when asked and only for the current device,
                    // before End closes the sync.
                    if (init_data.bUpdateGUI && device.IsCurrent)
                        nucore.MainWin.UpdateMainGUI(true);
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        /// <summary>
        /// Read request of this machine: its reply comes back to the next state
        /// </summary>
        void Request(byte[] data, int data_len, int _len, PayloadVerMan ver = PayloadVerMan.Standard)
        {
            // Every read goes out with this machine's opcode and the device's multi-packet
            // setting. Callers pass the payload version the factory chose, or the standard version
            // by default.
            nucore.EnqueueMsg(device, opcode, ver, data, data_len, _len, device.IDaddr,
                              new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
        }

        /// <summary>
        /// The device works on live memory lv (audio stays on the current one)
        /// </summary>
        void RequestCurrLiveMem(int lv)
        {
            byte[] data = null;
            int data_len = 0, _len = 0;
            // Keeps nucore.CurrLiveAudio as the audio live memory while lv becomes the one the
            // device works on.
            MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, lv, ref data, ref data_len, ref _len);
            Request(data, data_len, _len);
        }

        /// <summary>
        /// Each live memory in use is read from its first module, on the device switched to it; an
        /// empty one goes to the loop's end
        /// </summary>
        void FirstEntryLoopLv(SyncDevPCState end_loop)
        {
            // Channel, page and idx_i restart for each live memory.
            idx_ch = 0;
            idx_pg = 0;
            idx_i = 0;
            if (nucore.IsLiveMemEmpty(idx_lv))
            {
                state = (int)end_loop;
                Process();
            }
            else
                RequestCurrLiveMem(DspLv);
        }

        /// <summary>
        /// A reply that does not hold what was asked ends the sync with its error; invalid values the
        /// parser restored to their defaults do not
        /// </summary>
        bool Parsed(ErrorLog err)
        {
            // After a false result, callers stop handling the reply, since End has already run.
            if (err == ErrorLog.SUCCESS || err == ErrorLog.DSPINVALIDDATA)
                return true;
            End(err);
            return false;
        }

        /// <summary>
        /// Custom FIR taps come in packets: the next one is asked on FIRCUSTOM_NEEDNEXTPKG, the last one
        /// ends the filter, another error the sync
        /// </summary>
        bool FIRCustomPkg(ErrorLog err)
        {
            switch (err)
            {
                case ErrorLog.FIRCUSTOM_NEEDNEXTPKG:
                    idx_pkg++;
                    return true;
                // CHECKSUM and GETPARAMS_IDXMISMATCH close the filter like SUCCESS, so a bad
                // packet ends only that filter. idx_pkg goes back to 0 for the next one.
                case ErrorLog.SUCCESS:
                case ErrorLog.CHECKSUM:
                case ErrorLog.GETPARAMS_IDXMISMATCH:
                    idx_pkg = 0;
                    return true;
            }
            End(err);
            return false;
        }

        /// <summary>
        /// Input module's data in the layout of the device's firmware
        /// </summary>
        ErrorLog ParseInModule(byte[] rcvd, int len, int ch, ParseInMod_TmpData tmp, MixerMap[] xoinmap)
        {
            // Firmware before HLMSG, and AMPLI or VCB firmware, use the older layout, which also
            // fills xoinmap. Otherwise the crossover map comes from ReqXoverMap.
            if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG) || device.FWType == FWType.AMPLI || device.FWType == FWType.VCB)
                return MsgParser.Parse_GetInModuleDataFromDSP_deprecated(device.FWRevision, device.FWType, idx_lv, ch, rcvd, len, ref tmp, xoinmap);
            return MsgParser.Parse_GetInModuleDataFromDSP(device.FWRevision, device.FWType, idx_lv, ch, rcvd, len, ref tmp);
        }

        /// <summary>
        /// Output module's data in the layout of the device's firmware
        /// </summary>
        ErrorLog ParseOutModule(byte[] rcvd, int len, int ch, ParseOutMod_TmpData tmp, ref XOVERBandParams xo, ref bool bypass_xo)
        {
            // Firmware before HLMSG uses the older layout; both layouts fill the crossover band
            // and its bypass.
            if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                return MsgParser.Parse_GetOutModuleDataFromDSP_deprecated(device.FWRevision, device.FWType, idx_lv, ch, rcvd, len, ref tmp, ref xo, ref bypass_xo);
            return MsgParser.Parse_GetOutModuleDataFromDSP(device.FWRevision, device.FWType, idx_lv, ch, rcvd, len, ref tmp, ref xo, ref bypass_xo);
        }

        /// <summary>
        /// DSP live memory of the live memory on sync
        /// </summary>
        int DspLv
        {
            // A fixed dsplv makes every PC live memory in the range read from the same DSP live
            // memory. For example, swlv 2 with dsplv 0 fills PC live memory 2 from DSP live memory
            // 0.
            get { return (init_data.dsplv == CommonDef.CURR_LIVE) ? idx_lv : init_data.dsplv; }
        }

        /// <summary>
        /// Modules' configuration comes in pages of NUMCHDSP_MAX modules
        /// </summary>
        void NextModulePage(int nmod)
        {
            // The page count is the module count divided by NUMCHDSP_MAX, rounded up. With 10
            // modules and a page size of 4, (10+3)/4 gives 3 pages, so state goes back two states
            // after pages 0 and 1 and moves on after page 2.
            if (++idx_pg < (nmod + CommonDef.NUMCHDSP_MAX - 1) / CommonDef.NUMCHDSP_MAX)
                state -= 2;
            else
                idx_pg = 0;
            GoToNextStep();
        }

        /// <summary>
        /// A block's parameters of the module on sync, when the reply carries them
        /// </summary>
        void LoadBlock(ApplicationTab tab, ParseModule_AtomicInfo info, object param)
        {
            // A block the reply did not carry, or that the device does not have, keeps its current
            // params and bypass.
            if (info.bUse && device.GetBlock(tab) != null)
            {
                device.SetBypass(tab, idx_lv, idx_ch, info.bBypass);
                device.LoadParams(idx_lv, idx_ch, 0, param, false, tab);
            }
        }

        /// <summary>
        /// Block of the EQ/FIR state on sync
        /// </summary>
        ApplicationTab BlockTab
        {
            get
            {
                switch ((SyncDevPCState)state)
                {
                    case SyncDevPCState.ReqEQIn1: case SyncDevPCState.ReturnEQIn1: return ApplicationTab.eqin1;
                    case SyncDevPCState.ReqEQIn2: case SyncDevPCState.ReturnEQIn2: return ApplicationTab.eqin2;
                    case SyncDevPCState.ReqEQOut1: case SyncDevPCState.ReturnEQOut1: return ApplicationTab.eqout1;
                    case SyncDevPCState.ReqEQOut2: case SyncDevPCState.ReturnEQOut2: return ApplicationTab.eqout2;
                }
                // The FIR states fall through the switch: states before InModule_EndLoop belong to
                // inputs, all later ones to outputs.
                return (state < (int)SyncDevPCState.InModule_EndLoop) ? ApplicationTab.firin : ApplicationTab.firout;
            }
        }

        /// <summary>
        /// Perceptual block of the input or output module on sync
        /// </summary>
        ApplicationTab PerceptTab
        {
            // Decided by state position, like the FIR tab in BlockTab.
            get { return (state < (int)SyncDevPCState.InModule_EndLoop) ? ApplicationTab.perceptin : ApplicationTab.perceptout; }
        }

        /// <summary>
        /// Perceptual params of the live memory and module being read, in the array PerceptTab
        /// chooses.
        /// </summary>
        PerceptChannelParams TmpPercept
        {
            get { return ((PerceptTab == ApplicationTab.perceptin) ? tmp_perceptin : tmp_perceptout)[idx_lv][idx_ch]; }
        }

        /// <summary>
        /// Zone on sync: the one the PC holds with its ID, else a new one
        /// </summary>
        ZoneParams CurrentZone
        {
            get
            {
                // Matches on both ID and live memory; when no zone matches, a new one is created
                // with this ID.
                uint id = tmp_zone_list[tmp_zone_list_count];
                return device.zones.ZonesList.Find(z => z.ID == id && z.live == idx_lv) ?? device.zones.CreateNewZone(idx_lv, true, false, id);
            }
        }

        /// <summary>
        /// One InitLoop per block, in the same order as hwpreset_tabs, then HWPreset_EndLoop, so
        /// hwpreset_loops[block + 1] exists for the last block too.
        /// </summary>
        static readonly SyncDevPCState[] hwpreset_loops = {
            SyncDevPCState.HWPreset_FIRIn_InitLoop, SyncDevPCState.HWPreset_EQIn1_InitLoop, SyncDevPCState.HWPreset_EQOut_InitLoop,
            SyncDevPCState.HWPreset_DelayIn_InitLoop, SyncDevPCState.HWPreset_DelayOut_InitLoop, SyncDevPCState.HWPreset_GainIn_InitLoop,
            SyncDevPCState.HWPreset_GainOut_InitLoop, SyncDevPCState.HWPreset_Xover_InitLoop, SyncDevPCState.HWPreset_EndLoop };

        /// <summary>
        /// Tab of each HW preset block, indexed like hwpreset_loops.
        /// </summary>
        static readonly ApplicationTab[] hwpreset_tabs = {
            ApplicationTab.firin, ApplicationTab.eqin1, ApplicationTab.eqout1, ApplicationTab.delayin, ApplicationTab.delayout,
            ApplicationTab.gainin, ApplicationTab.gainout, ApplicationTab.xover };

        /// <summary>
        /// Index of the HW preset block on sync
        /// </summary>
        int HWPresetBlock
        {
            get
            {
                int i = 0;
                // Finds the last loop entry not after the current state, capped at the last tab.
                // For example, HWPreset_ReturnEQOut is past EQIn1_InitLoop and EQOut_InitLoop but
                // before DelayIn_InitLoop, so it gives 2, which is eqout1.
                while (i + 2 < hwpreset_loops.Length && state >= (int)hwpreset_loops[i + 1])
                    i++;
                return i;
            }
        }

        /// <summary>
        /// Next HW preset of the block, else the next block
        /// </summary>
        void HWPreset_Next()
        {
            int block = HWPresetBlock;
            // Another preset or channel of the same block restarts at the block's InitLoop state.
            // Otherwise the indexes reset and the next block's InitLoop, or HWPreset_EndLoop after
            // the crossover, runs.
            if (HWPreset_UpdateIndex(hwpreset_tabs[block]))
                state = (int)hwpreset_loops[block];
            else
            {
                idx_ch = 0;
                idx_i = 0;
                state = (int)hwpreset_loops[block + 1];
            }
            Process();
        }

        public void AllocData()
        {
            // Number of crossover modules, which sizes each row of tmp_XOinMap.
            int nblock = device.GetNumModuleFromTab(ApplicationTab.xover);

            // Every per-live-memory array has six rows, indexed by idx_lv.
            tmp_XOinMap = new MixerMap[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_XOinMap[j] = new MixerMap[nblock];
                for (int i = 0; i < nblock; i++)
                    tmp_XOinMap[j][i] = new MixerMap(device.NumModIn, null);
            }

            // Two entries per output module: the crossover index and its band.
            tmp_XOoutMap = new int[device.NumModOut][];
            for (int i = 0; i < device.NumModOut; i++)
                tmp_XOoutMap[i] = new int[2];

            // One perceptual params object per live memory and output module.
            tmp_perceptout = new PerceptChannelParams[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_perceptout[j] = new PerceptChannelParams[device.NumModOut];
                for (int i = 0; i < device.NumModOut; i++)
                    tmp_perceptout[j][i] = new PerceptChannelParams(1);
            }

            // One perceptual params object per live memory and input module.
            tmp_perceptin = new PerceptChannelParams[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_perceptin[j] = new PerceptChannelParams[device.NumModIn];
                for (int i = 0; i < device.NumModIn; i++)
                    tmp_perceptin[j][i] = new PerceptChannelParams(1);
            }

            // Group temps have one NUMDEVGROUP_MAX list per live memory and input module.
            tmp_IDs = new int[6][][];
            tmp_groups_label = new string[6][][];
            tmp_groups_color = new uint[6][][];

            for (int j = 0; j < 6; j++)
            {
                tmp_IDs[j] = new int[device.NumModIn][];
                tmp_groups_label[j] = new string[device.NumModIn][];
                tmp_groups_color[j] = new uint[device.NumModIn][];

                for (int i = 0; i < device.NumModIn; i++)
                {
                    tmp_IDs[j][i] = new int[CommonDef.NUMDEVGROUP_MAX];
                    tmp_groups_label[j][i] = new string[CommonDef.NUMDEVGROUP_MAX];
                    tmp_groups_color[j][i] = new uint[CommonDef.NUMDEVGROUP_MAX];

                    for (int k = 0; k < CommonDef.NUMDEVGROUP_MAX; k++)
                    {
                        // -1 marks an empty slot, with an empty label and a default colour.
                        tmp_IDs[j][i][k] = -1;
                        tmp_groups_label[j][i][k] = string.Empty;
                        tmp_groups_color[j][i][k] = 0xFF333333;
                    }
                }
            }

            // One crossover band per live memory and output module.
            tmp_DSPxo = new XOVERBandParams[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_DSPxo[j] = new XOVERBandParams[device.NumModOut];
                for (int ch = 0; ch < device.NumModOut; ch++)
                    tmp_DSPxo[j][ch] = new XOVERBandParams();
            }

            tmp_XObypass = new bool[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_XObypass[j] = new bool[device.NumModOut];
            }

            // At most one zone per output module; ReturnZoneList sizes its reply buffer from this
            // array.
            tmp_zone_list = new uint[device.NumModOut];
        }

        public void FreeData()
        {
            // Releases the per-sync arrays, so AllocData must run again before another sync, as
            // Init does.
            tmp_XOinMap = null;
            tmp_XOoutMap = null;
            tmp_perceptout = null;
            tmp_perceptin = null;
            tmp_IDs = null;
            tmp_groups_label = null;
            tmp_groups_color = null;
            tmp_DSPxo = null;
            tmp_XObypass = null;
        }

        /// <summary>
        /// Init HW preset sync loop
        /// </summary>
        /// <remarks>
        /// <para>Can also send IPC msg</para>
        /// </remarks>
        /// <param name="tab">Application tab</param>
        /// <returns>True if someone is used</returns>
        bool HWPreset_InitLoop(ApplicationTab tab)
        {
            // Which HW presets of this channel and tab are in use; null ends the block.
            bool[] b_exist = device.GetHWPresetUsedList(idx_ch, tab);

            if (b_exist == null)
                return false; // Done

            // Fills hwpreset_curr_sel with the selection of preset idx_i.
            device.GetHWPresetPos(idx_i, b_exist, hwpreset_curr_sel);

            bool bUsed = false;

            // True if any preset of the list is used.
            foreach (bool b_used in b_exist)
            {
                if (b_used)
                {
                    bUsed = true;
                    break;
                }
            }

            if (bUsed)
            {
                byte[] udp_packet = null;
                int ini_byte_indx = 0, num_byte_tx = 0;

                // Selects the preset on the device; the reply of this message leads into the
                // request state that follows the InitLoop.
                MsgFactory.Create_SendCurrSelHWPreset(device.Protocol,
                    hwpreset_curr_sel,
                    true, false,
                    out udp_packet,
                    out ini_byte_indx,
                    out num_byte_tx);

                nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, udp_packet, ini_byte_indx,
                        num_byte_tx, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                        -1, -1, DevicePauseStreaming.Nope, 5000u);
            }

            return bUsed;
        }


        bool HWPreset_UpdateIndex(ApplicationTab tab)
        {
            bool bRepeat = false;

            // Moves to the next preset, then to the next channel once the channel's presets run
            // out.
            idx_i++;
            int nblock = device.GetNumHWPreset(idx_ch, tab);

            // With 2 channels of 3 presets each, the order is (0,0), (0,1), (0,2), (1,0), (1,1),
            // (1,2), and then false, so six presets are read.
            if (idx_i >= nblock)
            {
                idx_i = 0; // 0count HWPreset Blocks
                idx_ch++;
                if (idx_ch < device.GetBlockNumCh(tab))
                {
                    // Do more
                    bRepeat = true;
                }
                else
                {
                    // Done: Do FIR
                    bRepeat = false;
                }
            }
            else
            {
                bRepeat = true;
            }

            return bRepeat;
        }

        #endregion
    }
}
