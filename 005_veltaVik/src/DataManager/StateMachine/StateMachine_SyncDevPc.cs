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
            ReturnFWLockMapFunct,

            /// <summary>
            /// HW lock map functions
            /// </summary>
            ReqLockMapFunct,
            ReturnLockMapFunct,

            /// <summary>
            /// HW lock map blocks
            /// </summary>
            ReqLockMapBlocks,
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
            ReturnMasterGain,

            /// <summary>
            /// Request selected HW preset indexes
            /// </summary>
            ReqHWPresetSel,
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

            ReqPresetInfo,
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

            ReqSpeakerBlockParams,
            ReturnSpeakerBlockParams,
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
            ReturnZoneParam,
            ReqZoneEQ,
            ReturnZoneEQ,
            ReqZoneParam_oldDevice,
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
            HWPreset_ReqFIRIn,
            HWPreset_ReturnFIRIn,
            HWPreset_ReqFIRInCustom,
            HWPreset_ReturnFIRInCustom,

            // EQ in
            HWPreset_EQIn1_InitLoop,
            HWPreset_ReqEQIn1,
            HWPreset_ReturnEQIn1,

            // EQ out
            HWPreset_EQOut_InitLoop,
            HWPreset_ReqEQOut,
            HWPreset_ReturnEQOut,

            // Delay in
            HWPreset_DelayIn_InitLoop,
            HWPreset_ReqDelayIn,
            HWPreset_ReturnDelayIn,

            // Delay out
            HWPreset_DelayOut_InitLoop,
            HWPreset_ReqDelayOut,
            HWPreset_ReturnDelayOut,

            // Gain in
            HWPreset_GainIn_InitLoop,
            HWPreset_ReqGainIn,
            HWPreset_ReturnGainIn,

            // Gain out
            HWPreset_GainOut_InitLoop,
            HWPreset_ReqGainOut,
            HWPreset_ReturnGainOut,

            // Xover
            HWPreset_Xover_InitLoop,
            HWPreset_ReqXover,
            HWPreset_ReturnXover,
            HWPreset_Xover_EndLoop,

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

            NumState
        }

        public class InitData
        {
            public SyncDevPCMode mode;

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

        MixerMap[][] tmp_XOinMap = null;
        int[][] tmp_XOoutMap = null;
        int[][][] tmp_IDs = null;
        string[][][] tmp_groups_label = null;
        uint[][][] tmp_groups_color = null;
        XOVERBandParams[][] tmp_DSPxo = null;
        PerceptChannelParams[][] tmp_perceptout = null;
        PerceptChannelParams[][] tmp_perceptin = null;
        bool[][] tmp_XObypass = null;
        int[] group_IDs = null;

        double[] tmp_hometheaterxover;

        List<int> src_tocreate;
        List<int> pinsrc_toupdate;

        uint[] tmp_zone_list = null;
        int tmp_zone_list_len = 0;
        int tmp_zone_list_count = 0;

        int[] hwpreset_curr_sel = new int[8];
        FIRChannelParams tmp_paramfir;
        FIRChannelParams tmp_parampercept;

        ParseInMod_TmpData tmp_data_mixermap = null;

        #endregion

        #region Wait bar

        int nStepWaitBar, iStepWaitBar;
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

            tmp_hometheaterxover = new double[device.NumModIn];
            src_tocreate = new List<int>();
            pinsrc_toupdate = new List<int>();

            init_data.bUpdateGUI = bUpdateGUI;
            init_data.mode = mode;
            init_data.bRestartStreaming = device.IsStreaming;
            init_data.bCurrent = device.IsCurrent;
            init_data.swlv = swlv;
            init_data.dsplv = dsplv;
            init_data.bRestoreLive = bRestoreLive;
            init_data.bDoneInitSync = bDoneInitSync;
            init_data.bShowInEventView = bShowInEventView;
            init_data.oldInitDeviceConfig = oldInitDeviceConfig;

            this.AllocData();

            device.waitbar.StopWaitBar();

            if (retstate.opcode == (uint)Opcode.OP_NULL)
            {
                device.DisableKeepAlive(true, opcode);
            }

            if (mode == SyncDevPCMode.mode_HWPreset)
            {
                state = (int)SyncDevPCState.HWPreset_FirstEntry;
            }

            device.ItsSyncing = true;

            // Count the live memories in use
            int nLiveMemUsed = 0;
            for (int lv = 0; lv < device.NumLiveMem; lv++)
            {
                if (!nucore.IsLiveMemEmpty(lv))
                    nLiveMemUsed++;
            }

            iStepWaitBar = 0;
            nStepWaitBar = 50;

            if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HWPRESET) &&
                device.devinfo.fwInfo.bLiveDataPreset &&
                device.extHWctr.IsValid)
            {
                nStepWaitBar += 80;
            }

            nStepWaitBar += nLiveMemUsed * (device.NumPinIn + device.NumPinOut
                + (int)Math.Ceiling((double)device.NumModIn / (double)CommonDef.NUMCHDSP_MAX)
                + (int)Math.Ceiling((double)device.NumModOut / (double)CommonDef.NUMCHDSP_MAX)
                + device.NumModIn);
            nStepWaitBar += nLiveMemUsed * (device.NumModIn + device.NumModOut + StepStandard);
            nStepWaitBar += StepStandard;

            if (device.IsReal ||
                device.IsIncompatible && (device.Inconsistent == InconsistentState.FWVerOutDate ||
                                          device.Inconsistent == InconsistentState.InconsistentState_Incompatible))
            {
                device.waitbar.StartWaitBar();
                Process(null, 0);
            }
            else
            {
                End(ErrorLog.SUCCESS);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// On exit
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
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

            nucore.initconfig_params.dev_tosync.Remove(device.SN);
            device.devinfo.rcxn_flag.bLastReconnectionFailed = err != ErrorLog.SUCCESS;

            if (init_data.bShowInEventView)
            {
                uint addr = BitConverter.ToUInt32(device.devinfo.comm_info.Address, 0);
                nucore.logman.Log(32834u, device.SN, (uint)err, 0, (int)addr, 0, 0, device.IDaddr, device.devinfo.Name, null);
            }

            if (init_data.bRestartStreaming)
            {
                device.DevMsg_StartStreaming(opcode);
            }

            if (err == ErrorLog.SUCCESS)
            {
                if (init_data.mode != SyncDevPCMode.mode_OnlyConfig)
                {
                    device.devinfo.IsSync = true;
                    device.devinfo.bWaitFirstSync = false;
                    nucore.MainWin.UpdateCurrLiveMemUI();

                    if (device.Gender == DeviceGender.Inconsistent)
                    {
                        // but compatible ;)
                        device.devinfo.Gender = DeviceGender.Real;
                        device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    }
                }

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

            this.FreeData();

            base.End(err);

            return ErrorLog.SUCCESS;
        }

        public void AllocData()
        {
            int nblock = device.GetNumModuleFromTab(ApplicationTab.xover);

            tmp_XOinMap = new MixerMap[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_XOinMap[j] = new MixerMap[nblock];
                for (int i = 0; i < nblock; i++)
                    tmp_XOinMap[j][i] = new MixerMap(device.NumModIn, null);
            }

            tmp_XOoutMap = new int[device.NumModOut][];
            for (int i = 0; i < device.NumModOut; i++)
                tmp_XOoutMap[i] = new int[2];

            tmp_perceptout = new PerceptChannelParams[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_perceptout[j] = new PerceptChannelParams[device.NumModOut];
                for (int i = 0; i < device.NumModOut; i++)
                    tmp_perceptout[j][i] = new PerceptChannelParams(1);
            }

            tmp_perceptin = new PerceptChannelParams[6][];
            for (int j = 0; j < 6; j++)
            {
                tmp_perceptin[j] = new PerceptChannelParams[device.NumModIn];
                for (int i = 0; i < device.NumModIn; i++)
                    tmp_perceptin[j][i] = new PerceptChannelParams(1);
            }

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
                        tmp_IDs[j][i][k] = -1;
                        tmp_groups_label[j][i][k] = string.Empty;
                        tmp_groups_color[j][i][k] = 0xFF333333;
                    }
                }
            }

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

            tmp_zone_list = new uint[device.NumModOut];
        }

        public void FreeData()
        {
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
            bool[] b_exist = device.GetHWPresetUsedList(idx_ch, tab);

            if (b_exist == null)
                return false; // Done

            device.GetHWPresetPos(idx_i, b_exist, hwpreset_curr_sel);

            bool bUsed = false;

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

            idx_i++;
            int nblock = device.GetNumHWPreset(idx_ch, tab);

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
