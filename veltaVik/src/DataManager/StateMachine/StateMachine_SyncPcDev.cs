/*
 * Pushes the PC-side model of one device to the hardware as an ordered series of messages:
 * start-up handshakes, per-live-memory configuration, device-wide settings, per-live-memory DSP
 * block data, hardware presets, and then teardown. Init checks the request, fills InitData and
 * calls Process, which runs one step per call, chosen by state. Steps that enqueue a message or
 * start another device state machine leave state unchanged and rely on being moved on to the
 * following step. Steps that send nothing jump on by themselves. Loops share counters such as
 * idx_lv, idx_ch and idx_i, and the enum order is the step order that state++ and state += n
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using CommonDefLibrary;
using Shared;
using veltaVik.DataBlocks;

namespace veltaVik.DataManager.StateMachine
{
    /// <summary>
    /// Each instance drives sync runs for the device given to the constructor. Init must run before
    /// Process, because only Init builds timer_mock and computes the live-memory and channel ranges
    /// that Process reads through init_data.
    /// </summary>
    public class StateMachine_SyncPcDev : StateMachineManager
    {
        /// <summary>
        /// Members are listed in execution order. GoToNextStep, state++ and every state += n jump
        /// depend on which member sits next. Inserting, removing or moving a member changes where
        /// those jumps land. For example, SetZoneParams + 3 lands on PinInputSettings, and
        /// ANC_Params + 7 lands on ANCFilter_Params_EndLoop.
        /// </summary>
        enum SyncPCDevState
        {
            /// <summary>
            /// Waits for the DSP through a sub-machine. Init starts at InitAll instead, skipping
            /// this step and the next, when retstate carries an opcode.
            /// </summary>
            ReqPowerStatus,
            ReturnPowerStatus,
            /// <summary>
            /// For demo devices this arms the one-second end timer instead of sending anything;
            /// otherwise it stops streaming when needed.
            /// </summary>
            InitAll,
            FreezeDisplay,
            InitSync,
            SetLiveMemData,
            SetLiveMemDataInfo,
            EnableAsyncComm,
            /// <summary>
            /// Start of the configuration section, which is repeated once for each live memory from
            /// startLive up to, but not including, stopLive.
            /// </summary>
            InitLoopLv_Config,
            FirstEntryLoopLv_Config,
            SourceSettings,
            EndLoop_SourceSettings,
            RemoveAllZone,
            SetZoneParams,
            SetZoneEQ,
            SetZoneParams_EndLoop,
            PinInputSettings,
            PinInputLabel,
            InputCodecData,
            EndLoop_PinInput,
            InModuleSettings,
            EndLoop_InModule,
            InModuleConnection,
            EndLoop_InModuleConnection,
            OutModuleSettings,
            EndLoop_OutModule,
            PinOutputSettings,
            PinOutputLabel,
            OutputCodecData,
            OutputHWLimtier,
            EndLoop_PinOutput,
            /// <summary>
            /// Closes the configuration loop over live memories. OnlyData and OnlyConfig runs jump
            /// from here to EndSyncConfig, skipping the device-wide steps from AmpliConfig through
            /// ModuleUserLabel.
            /// </summary>
            EndLoopLv_Config,
            /// <summary>
            /// Device-wide steps start here and run once per sync, not per live memory.
            /// </summary>
            AmpliConfig,
            AmpliConfig_EndLoop,
            AudioSettings,
            BoardIDName,
            ManufacturerModel,
            VCB_ExtraData,
            VCB_Flag,
            VCB_Volume,
            VCB_SetAsteriskPos,
            ConfigID,
            DeviceGain,
            LCDPassword,
            Bluetooth,
            SetGPIO_InitLoop,
            SetGPIO,
            SetGPIO_EndLoop,
            SetRGBLedColor,
            ModuleUserLabel,
            /// <summary>
            /// OnlyConfig runs end their work here and jump to RestartStreaming.
            /// </summary>
            EndSyncConfig,
            /// <summary>
            /// Start of the live-data section, which writes DSP block parameters for each live
            /// memory.
            /// </summary>
            InitSyncData,
            InitLoopLv_Data,
            FirstEntryLoopLv_Data,
            ClearLiveMem,
            ClearLiveMem_Return,
            LiveMemInfo,
            SetCurrLiveMem,
            SourceLiveParams,
            EndLoop_SourceLiveParams,
            InModuleConfig,
            EndLoop_InModuleConfig,
            OutModuleConfig,
            SpeakerBlock_Params,
            EndLoop_OutModuleConfig,
            XOFilter,
            EndLoop_XOFilter,
            EqIn1_Params,
            EqIn1_Params_EndLoop,
            EqIn2_Params,
            EqIn2_Params_EndLoop,
            EqOut1_Params,
            EqOut1_Params_EndLoop,
            EqOut2_Params,
            EqOut2_Params_EndLoop,
            DelayIn_Params,
            DelayIn_Params_EndLoop,
            DelayOut_Params,
            DelayOut_Params_EndLoop,
            GainIn_Params,
            GainIn_Params_EndLoop,
            GainOut_Params,
            GainOut_Params_EndLoop,
            Compressor_Params,
            Compressor_Params_EndLoop,
            EqDyn_Params,
            EqDyn_Params_EndLoop,
            IIR_Params,
            IIR_Params_EndLoop,
            VirtualBass_Params,
            VirtualBass_Params_EndLoop,
            PhaseInv_Params,
            PhaseInv_Params_EndLoop,
            Limiter_Params,
            Limiter_Params_EndLoop,
            MultiLimiter_Params,
            MultiLimiter_Params_EndLoop,
            FIRIn_Params,
            FIRIn_Params_EndLoop,
            FIRCustomIn_Params,
            FIRCustomIn_Params_EndLoop,
            FIROut_Params,
            FIROut_Params_EndLoop,
            FIRCustomOut_Params,
            FIRCustomOut_Params_EndLoop,
            PerceptBlockIn_Params,
            PerceptBlockIn_Params_EndLoop,
            PerceptBlockInFilter_Params,
            PerceptBlockInFilter_Params_EndLoop,
            PerceptBlockMinimalOut_Params,
            PerceptBlockMinimalOut_AllPass,
            PerceptBlockMinimalOut_Params_EndLoop,
            PerceptBlockOut_Params,
            PerceptBlockOut_Params_EndLoop,
            PerceptBlockOutFilter_Params,
            PerceptBlockOutFilter_Params_EndLoop,
            PerceptBlockMinimalIn_Params,
            PerceptBlockMinimalIn_AllPass,
            PerceptBlockMinimalIn_Params_EndLoop,
            Percept_XoverforHT_Params,
            Percept_XoverforHT_Params_EndLoop,
            NoiseMasking_Params,
            NoiseMasking_Params_EndLoop,
            NMPath_Params,
            NMPath_Params_EndLoop,
            ANC_Params,
            ANC_Params_EndLoop,
            ANCPath_Params,
            ANCPath_Params_EndLoop,
            ANCPathREF_Params,
            ANCPathREF_Params_EndLoop,
            ANCFilter_Params,
            ANCFilter_Params_EndLoop,
            Audio3D_Params,
            Audio3D_Params_EndLoop,
            /// <summary>
            /// Last step of each live memory in the data section; the group sub-machine returns to
            /// EndLoopLv_Data.
            /// </summary>
            SendGroupData,
            EndLoopLv_Data,
            /// <summary>
            /// Reselects the current live memory after the data loops have selected other ones.
            /// </summary>
            RestoreCurrLiveMem,
            //SOLNEREX part
            HWPreset_FirstEntry,
            /// <summary>
            /// First of the hardware-preset blocks. Each block runs its send, save and end-of-loop
            /// steps for every preset of every channel in the block.
            /// </summary>
            HWPreset_SendFIRIn,
            HWPreset_SendFIRInCustom,
            HWPreset_FIRIn_Save,
            HWPreset_FIRIn_EndLoop,
            HWPreset_SendEQIn1,
            HWPreset_EQIn1_Save,
            HWPreset_EQIn1_EndLoop,
            HWPreset_SendEQOut,
            HWPreset_EQOut_Save,
            HWPreset_EQOut_EndLoop,
            HWPreset_SendDelayIn,
            HWPreset_DelayIn_Save,
            HWPreset_DelayIn_EndLoop,
            HWPreset_SendDelayOut,
            HWPreset_DelayOut_Save,
            HWPreset_DelayOut_EndLoop,
            HWPreset_SendGainIn,
            HWPreset_GainIn_Save,
            HWPreset_GainIn_EndLoop,
            HWPreset_SendGainOut,
            HWPreset_GainOut_Save,
            HWPreset_GainOut_EndLoop,
            HWPreset_SendXover_InitLoop,
            HWPreset_SendXover,
            HWPreset_XoverBand_EndLoop,
            HWPreset_Xover_Save,
            HWPreset_Xover_EndLoop,
            HWPreset_EndLoop,
            HWPreset_SendSelection,
            HWPreset_SendAsteriskPos,
            //final
            DisableAsyncComm,
            RestartStreaming,
            EndSuccess,
            /// <summary>
            /// Count of members, not a step; Process has no case for it.
            /// </summary>
            NumState
        }

        /// <summary>
        /// Request parameters fixed by Init for the whole run; Process and End only read them.
        /// </summary>
        public class InitData
        {
            /// <summary>
            /// Decides which sections run. OnlyData, OnlyConfig, All_butName and SpeakerBlock each
            /// reroute or skip steps, as noted at the steps that test them.
            /// </summary>
            public SyncDevPCMode mode;
            public bool bRestartStreaming;    /// < Restart video after sync
            public int swlv;    /// < Sw live mem index (-1 if current)
            public int dsplv;    /// < DSP live mem index (-1 if current)
            /// <summary>
            /// Turned into the first loop index by InitIdxChannel.
            /// </summary>
            public int startCh;   /// < Start channel (-1 if first one)
            /// <summary>
            /// Used by GetMaxChannel as an exclusive bound, so 6 stops each channel loop after
            /// channel 5.
            /// </summary>
            public int stopCh;    /// < Stop channel (-1 if last one)
            /// <summary>
            /// Computed by Init rather than passed in: 0 when swlv is CURR_LIVE, otherwise swlv
            /// itself.
            /// </summary>
            public int startLive;   /// < Start Live memory to sync
            public int stopLive;    /// < Stop Live memory to sync (excluded)
            /// <summary>
            /// Derived by Init from the mode; true only for mode_OnlyData.
            /// </summary>
            public bool bOnlyPrData;  /// < Sync only preset data (liveAudio...)
            /// <summary>
            /// When set, End writes an end-of-sync entry, with the device address, through
            /// nucore.logman.
            /// </summary>
            public bool bShowInEventView;
            /// <summary>
            /// Groups handed to the group-data sub-machine for each live memory. Init uses
            /// nucore.GroupsList when the caller passes null.
            /// </summary>
            public List<GroupParams> group_list;
        }

        /// <summary>
        /// Replaced by a fresh instance on every Init call, so values from an earlier run are not
        /// carried over.
        /// </summary>
        private InitData init_data;

        /// <summary>
        /// Holds what DisableKeepAlive returned in Init. End re-enables keep-alive only when this
        /// is true, so an End that runs before that call leaves keep-alive as it was.
        /// </summary>
        private bool bRestartKeepAlive = false;

        /// <summary>
        /// idx_i is a start offset into lists sent in chunks (GPIO channel lists, zone source
        /// lists) and the preset number in the hardware-preset loops. idx_iBand counts bands in the
        /// percept all-pass and crossover-preset loops. idx_out_ch holds the output channel fed by
        /// the current crossover band, or -1 when the band feeds none.
        /// </summary>
        int idx_i, idx_iBand, idx_out_ch;
        /// <summary>
        /// Channel selector for the hardware-preset save messages. It is rebuilt for each save for
        /// single-channel blocks, and collected across all bands for the crossover block.
        /// </summary>
        bool[] ch_sel;
        /// <summary>
        /// Current hardware-preset selection, read by GetCurrentHWPreset and by the save messages.
        /// HWPreset_UpdateIndex fills it through GetHWPresetPos, and it is reset to eight zeros
        /// when each preset block starts.
        /// </summary>
        int[] hwpreset_curr_sel;
        DispatcherTimer timer_mock; // it is used to reduce the "flickering" in the GUI giving some time to the draw method

        /// <summary>
        /// Built in Init with the device's real sample rate.
        /// </summary>
        FIRChannelParams tmpfir_param;
        /// <summary>
        /// Output-module percept parameters found by PerceptBlockMinimalIn_Params for the current
        /// channel; null means no module had a matching entry, and the all-pass steps then send
        /// nothing.
        /// </summary>
        PerceptChannelParams tmppercept_param;
        /// <summary>
        /// Index in coppioch_stdparams_list of the entry whose ch_ref matched idx_ch; it only has
        /// meaning while tmppercept_param is not null.
        /// </summary>
        int tmppercept_minparam_idx;

        /// <summary>
        /// Sets the loop counters to their start values and allocates the preset selection.
        /// timer_mock and the sync ranges are set up only by Init.
        /// </summary>
        public StateMachine_SyncPcDev(NUCoreApp obj, DeviceParams dev, uint _opcode) :
            base(obj, dev, _opcode)
        {
            init_data = new InitData();

            bRestartKeepAlive = false;

            idx_i = 0;
            idx_iBand = 0;
            // -1 means no crossover output channel has been found yet.
            idx_out_ch = -1;

            ch_sel = null;

            tmppercept_param = null;
            tmppercept_minparam_idx = 0;

            hwpreset_curr_sel = new int[8];
        }

        /// <summary>
        /// Starts a sync run and returns SUCCESS in every case, including the early exits; the real
        /// outcome goes through End. Virtual or admin devices return before anything is changed.
        /// The live range is every memory from 0 to NumLiveMem-1 when swlv is CURR_LIVE, otherwise
        /// only swlv; for example, swlv 2 gives startLive 2 and stopLive 3. The wait bar and the
        /// keep-alive change come after both range checks, so the early End paths leave keep-alive
        /// untouched.
        /// </summary>
        public ErrorLog Init(SyncDevPCMode mode, int swlv, int dsplv, int start_iCh, int stop_iCh, List<GroupParams> group_list, bool bShowInEventView, StateMachineReturnState _state)
        {
            if (device.IsVirtual_or_Admin)
                return ErrorLog.SUCCESS;

            // The base initialisation runs before the counters and init_data are set here, and
            // before retstate is tested below. Its numeric argument is passed as given.
            Init(null, _state, 344000u);

            // Counters are reset again here, so an instance that is initialised a second time
            // starts from the first channel and band.
            idx_i = 0;
            idx_iBand = 0;
            idx_out_ch = -1;

            init_data = new InitData();
            init_data.mode = mode;
            // Streaming state is captured at this point. InitAll stops streaming only when this is
            // true, and RestartStreaming starts it again only when it is true.
            init_data.bRestartStreaming = device.IsStreaming;
            init_data.bShowInEventView = bShowInEventView;
            init_data.swlv = swlv;
            init_data.dsplv = dsplv;
            init_data.startCh = start_iCh;
            init_data.stopCh = stop_iCh;

            // An inverted channel range ends the run at once. Because -1 stands for an open end, a
            // stopCh of -1 together with a startCh of 0 or more also counts as less and ends the
            // run here.
            if (init_data.stopCh < init_data.startCh)
                return End(ErrorLog.SUCCESS);

            if (swlv == CommonDef.CURR_LIVE)
            {
                init_data.startLive = 0;
                init_data.stopLive = device.NumLiveMem;
            }
            else
            {
                init_data.startLive = swlv;
                init_data.stopLive = swlv + 1;
            }

            // Ends when the computed live range is inverted. An equal start and stop passes this
            // check, and the configuration loop still runs its first pass for startLive.
            if (init_data.stopLive < init_data.startLive)
                return End(ErrorLog.SUCCESS);

            // A null list means every group known to nucore.
            if (group_list == null)
                init_data.group_list = nucore.GroupsList;
            else
                init_data.group_list = group_list;

            // OnlyData is the only mode that sets this flag. Several device-wide steps test it to
            // skip settings that are not preset data.
            init_data.bOnlyPrData = (mode == SyncDevPCMode.mode_OnlyData);

            // End stops the wait bar again only when this machine has no return opcode.
            device.waitbar.StartWaitBar();

            // Keep-alive is paused under this machine's opcode for the whole sync.
            bRestartKeepAlive = device.DisableKeepAlive(true, opcode);

            tmpfir_param = new FIRChannelParams(0, device.GetSampleRate(FSSRGet.RealVal));

            // A new timer is created on each Init. Only InitAll starts it, for demo devices, and
            // its first tick stops it and ends the run successfully.
            timer_mock = new DispatcherTimer();
            timer_mock.Interval = new TimeSpan(0, 0, 1);
            timer_mock.Tick += Timer_mock_Tick;

            // When retstate carries an opcode, the DSP-ready wait is skipped and the run begins at
            // InitAll. Otherwise state keeps the value left by the base Init.
            if (retstate.opcode > 0)
                state = (int)SyncPCDevState.InitAll;
            // SpeakerBlock mode enters directly at the output-module step of the live-data
            // section, skipping start-up, configuration and the earlier data steps. It takes
            // startCh directly as the first channel, not through InitIdxChannel.
            if (mode == SyncDevPCMode.mode_SpeakerBlock)
            {
                state = (int)SyncPCDevState.OutModuleConfig;
                idx_ch = init_data.startCh;
            }

            // Runs the first step now, inside Init.
            Process();

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// First index of every channel loop. -1 (no start given) maps to 0, and any other value is
        /// used as it is; for example, startCh 4 starts each loop at channel 4.
        /// </summary>
        private int InitIdxChannel()
        {
            if (init_data.startCh == -1)
                return 0;
            else
                return init_data.startCh;
        }
        /// <summary>
        /// Exclusive upper bound for channel loops. stopCh -1 gives the loop's natural count val,
        /// and any other stopCh replaces it. Loops test idx_ch &lt; bound, so stopCh 6 stops after
        /// channel 5. The same stopCh caps zone, pin, module and preset loops alike, whatever they
        /// count.
        /// </summary>
        private int GetMaxChannel(int val)
        {
            if (init_data.stopCh == -1)
                return val;
            else
                return init_data.stopCh;
        }

        /// <summary>
        /// Fires only for demo devices, after InitAll has marked them synced.
        /// </summary>
        private void Timer_mock_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer cannot fire a second End.
            timer_mock.Stop();
            End(ErrorLog.SUCCESS);
        }

        /// <summary>
        /// Runs the step named by state. rcvd and len are not read here. Each case either queues
        /// one device message or sub-machine and returns, or changes state and calls Process again,
        /// so a chain of skipped steps runs as nested calls within one invocation.
        /// </summary>
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            SyncPCDevState myretstate = (SyncPCDevState)state;

            switch (myretstate)
            {
                //----- initialization
                case SyncPCDevState.ReqPowerStatus:
                    {
                        // Hands over to the device's DSP-ready wait machine, which is given
                        // ReturnPowerStatus as the step to come back to. The numeric argument is
                        // passed as given.
                        device.StateMachine_WaitForDSPReady_Init(120000, opcode, (int)SyncPCDevState.ReturnPowerStatus);
                        break;
                    }

                case SyncPCDevState.ReturnPowerStatus:
                    {
                        // The DSP wait is over; continue with InitAll.
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.InitAll:
                    {
                        // Demo devices get no messages. They are marked synced, and the run ends
                        // when the timer ticks.
                        if (device.IsDemoDevice)
                        {
                            device.devinfo.IsSync = true;
                            timer_mock.Start();
                        }
                        else
                        {
                            // Streaming is stopped before any data is sent, but not for OnlyData
                            // runs. When nothing needs stopping, the run moves on directly.
                            if (init_data.bRestartStreaming && init_data.mode != SyncDevPCMode.mode_OnlyData)
                            {   //Restart must be done at the very beginning
                                device.DevMsg_StopStreaming(opcode);
                            }
                            else
                                GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.FreezeDisplay:
                    {
                        // MSGNOTQUEUED means no message went out, so no reply will come and the
                        // step advances by itself. When the freeze message is queued, the run
                        // waits at this step. End sends the matching unfreeze.
                        if (device.DevMsg_SendFreezeDisplay(true, opcode) == ErrorLog.MSGNOTQUEUED)
                        {
                            GoToNextStep();
                        }

                        break;
                    }

                case SyncPCDevState.InitSync:
                    {
                        // Only an offline device that is syncing the current live memory gets the
                        // InitSync message; every other case passes straight on.
                        if (!device.IsOnline && init_data.swlv == CommonDef.CURR_LIVE)
                        {
                            // If the current live memory lies outside the device's range, the
                            // device is flagged inconsistent and no message is sent. End resets
                            // the flag for every mode except OnlyConfig.
                            if (nucore.CurrLiveMem >= device.NumLiveMem)
                            {   //Is it an old compression?
                                device.devinfo.Gender = DeviceGender.Inconsistent;
                                device.devinfo.Inconsistent = InconsistentState.LiveMem;
                                GoToNextStep();
                                break;
                            }

                            // Six flags, with only the first one set.
                            bool[] status = new bool[6];
                            status[0] = true;

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // The message names nucore.CurrLiveMem as the live memory.
                            MsgFactory.Create_InitSync(device.Protocol, device.FWRevision, status, nucore.CurrLiveMem, ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.SetLiveMemData:
                    {
                        // Only OnlyData runs select the live memory up front. Other modes select
                        // it for each live memory inside the loops.
                        if (init_data.mode == SyncDevPCMode.mode_OnlyData)
                        {   //no preset data, live_dsp only
                            byte[] msg = null;
                            int length = 0, payload = 0;

                            // Target DSP slot. When dsplv is CURR_LIVE, the slot follows the
                            // software index idx_lv; otherwise every write goes to the fixed
                            // dsplv. For example, dsplv CURR_LIVE with idx_lv 2 gives 2, while
                            // dsplv 0 gives 0 for every live memory. The same rule comes back in
                            // later live-memory selections.
                            int dsplv = (init_data.dsplv == CommonDef.CURR_LIVE) ? idx_lv : init_data.dsplv;
                            // init_data.swlv is sent as the software live memory, exactly as
                            // passed to Init.
                            MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision,
                                                    init_data.swlv,
                                                    dsplv,
                                                    ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.SetLiveMemDataInfo:
                    {
                        if (init_data.mode == SyncDevPCMode.mode_OnlyData)
                        {   //no preset data, live_dsp only
                            // Works on a copy, so clearing IsWizardDataValid does not change the
                            // device's stored live info.
                            LiveInfo li = new LiveInfo();
                            // The copy is taken from nucore.CurrLiveMem, while the message goes to
                            // the dsplv slot.
                            li.Copy(device.devinfo.live_info[nucore.CurrLiveMem]);
                            li.IsWizardDataValid = false;
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            int dsplv = (init_data.dsplv == CommonDef.CURR_LIVE) ? idx_lv : init_data.dsplv;
                            MsgFactory.Create_SendCurrentLiveMemInfo(device.Protocol, device.FWRevision,
                                                    dsplv,
                                                    li,
                                                    out msg, out length, out payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }


                case SyncPCDevState.EnableAsyncComm:
                    {
                        // Same queued-or-advance rule as FreezeDisplay. DisableAsyncComm turns
                        // asynchronous communication off again near the end.
                        if (device.DevMsg_EnableAsyncComm(true, opcode) == ErrorLog.MSGNOTQUEUED)
                        {
                            GoToNextStep();
                        }

                        break;
                    }

                //----- LV config
                case SyncPCDevState.InitLoopLv_Config:
                    {
                        // The configuration loop over live memories starts at startLive.
                        idx_lv = init_data.startLive;
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.FirstEntryLoopLv_Config:
                    {
                        // Each live memory restarts its channel loops at the first channel.
                        idx_ch = InitIdxChannel();

                        // An empty live memory sends nothing and goes straight to the next live
                        // memory.
                        if (nucore.IsLiveMemEmpty(idx_lv))
                        {
                            state = (int)SyncPCDevState.EndLoopLv_Config;
                            Process();
                        }
                        else
                        {
                            // OnlyData has already selected its live memory in SetLiveMemData.
                            if (init_data.mode == SyncDevPCMode.mode_OnlyData)
                            { //live_dsp no need to set again
                                GoToNextStep();
                            }
                            else
                            { 
                                byte[] msg = null;
                                int length = 0, payload = 0;
                                // Selects the DSP slot for this live memory, with
                                // nucore.CurrLiveAudio, before any per-channel data for it is
                                // sent.
                                int dsplv = (init_data.dsplv == CommonDef.CURR_LIVE) ? idx_lv : init_data.dsplv;
                                MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision,
                                                                    nucore.CurrLiveAudio, dsplv,
                                                                    ref msg, ref length, ref payload);

                                nucore.EnqueueMsg(device, opcode, 0,
                                                  msg, length, payload,
                                                  device.IDaddr,
                                                  new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                                  -1, -1,
                                                  DevicePauseStreaming.Nope, DropDebugTime);
                            }
                        }

                        break;
                    }

                case SyncPCDevState.SourceSettings:
                    {
                        // Source settings exist only from the SOURCESnMORE revision on. This check
                        // reads fwInfo.version.Revision rather than FWRevision.
                        if (device.devinfo.fwInfo.version.Revision >= CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Source index; it may be folded below.
                            int ichsrc = idx_ch;
                            SourceParams sp = device.sources.GetParams(idx_lv, ichsrc);
                            PayloadVerMan msg_ver = PayloadVerMan.Standard;
                            int ch_ref = -1;
                            // Firmware older than ZONEEQ_SOURCEGAIN addresses sources in groups of
                            // NUMCHDSP_MAX_HL: the index is folded into its group, and ch_ref
                            // becomes the group number times four. For example, idx_ch
                            // NUMCHDSP_MAX_HL + 1 is sent as index 1 with ch_ref 4. Newer firmware
                            // gets the full index with ch_ref -1.
                            if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN))
                            {
                                ichsrc %= CommonDef.NUMCHDSP_MAX_HL;
                                ch_ref = 4 * (idx_ch / CommonDef.NUMCHDSP_MAX_HL);
                            }
                            MsgFactory.Create_SendSourceSettings(device.FWRevision, device.Protocol, device.count_msg,
                                                                 ichsrc, sp, false, out msg, out length, out payload, ref msg_ver);

                            nucore.EnqueueMsg(device, opcode, msg_ver,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1,
                                              DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            // Older firmware skips both the source step and its end-of-loop and
                            // lands directly on RemoveAllZone.
                            state = (int)SyncPCDevState.RemoveAllZone;
                            Process();
                        }

                        break;
                    }

                case SyncPCDevState.EndLoop_SourceSettings:
                    {
                        // This loop runs up to device.NumPinIn whatever stopCh is.
                        idx_ch++;

                        if (idx_ch < device.NumPinIn)
                        {
                            state = (int)SyncPCDevState.SourceSettings;
                            Process();
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.RemoveAllZone:
                    {
                        // The zone loop starts at the first channel index.
                        idx_ch = InitIdxChannel();

                        // When the return opcode is ZONE_SET_PARAMS, idx_ch is set to NumModMax
                        // before the end-of-loop step. That step's increment then compares
                        // NumModMax + 1 with the zone bound, which ends the zone loop whenever the
                        // zone count (or stopCh) does not exceed it.
                        if (retstate.opcode == DevOpcode.ZONE_SET_PARAMS)
                        {   //return from error
                            idx_ch = device.NumModMax;
                            state = (int)SyncPCDevState.SetZoneParams_EndLoop;
                            Process();
                            break;
                        }

                        // Firmware from REMOVEZONES on gets a remove-all-zones message before the
                        // per-zone parameters; older firmware skips it.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.REMOVEZONES))
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendRemoveAllZones(device.Protocol, out msg,
                                                                 out length, out payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.SetZoneParams:
                    {
                        // Zone messages need firmware from MATRIX_MOD on.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                        {
                            bool bSent = false;
                            // Here idx_ch indexes ZonesList. Only zones that belong to the live
                            // memory being synced are sent; a zone from another live memory, or an
                            // index past the end of the list, goes to the end-of-loop step.
                            if (idx_ch < device.zones.ZonesList.Count && device.zones.ZonesList[idx_ch].live == idx_lv)
                            {
                                byte[] msg = null;
                                int length = 0, payload = 0;
                                MsgFactory.Create_SendZoneParam(device.FWRevision, device.zones.ZonesList[idx_ch].ID, true, false, idx_lv, device.zones.ZonesList[idx_ch],
                                                                 out msg, out length, out payload);

                                nucore.EnqueueMsg(device, opcode, 0,
                                                  msg, length, payload,
                                                  device.IDaddr,
                                                  new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                                  -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                                bSent = true;
                            }

                            if (!bSent)
                            {
                                // Nothing was sent, so SetZoneEQ is skipped. That step indexes
                                // ZonesList[idx_ch] and must only run after a zone was sent.
                                state = (int)SyncPCDevState.SetZoneParams_EndLoop;
                                Process();
                            }
                        }
                        else
                        {
                            // Older firmware: +3 jumps over SetZoneEQ and the end-of-loop step to
                            // PinInputSettings.
                            state += 3;
                            Process();
                        }

                        break;
                    }

                case SyncPCDevState.SetZoneEQ:
                    {
                        // Zone EQ needs firmware from ZONEEQ_SOURCEGAIN on and the zone-EQ feature
                        // flag. It is queued with message-ID payload versioning.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN) && device.devinfo.fwInfo.available_zoneeq)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;

                            // The zone's own ID is the reference passed to the message factory.
                            uint ch_ref = device.zones.ZonesList[idx_ch].ID;
                            MsgFactory.Create_SendZoneEQ(device.count_msg, ch_ref, device.zones.ZonesList[idx_ch],
                                                             out msg, out length, out payload);

                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.wMsgID,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.SetZoneParams_EndLoop:
                    {
                        idx_ch++;
                        // The zone bound also honours stopCh.
                        if (idx_ch < GetMaxChannel(device.zones.ZonesList.Count))
                        {
                            state = (int)SyncPCDevState.SetZoneParams;
                            Process();
                        }
                        else
                        {
                            // Resets the channel for the pin-input loop that follows.
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }


                //----- preset data
                case SyncPCDevState.PinInputSettings:
                    {
                        int swlv = idx_lv;
                        int ch = idx_ch;
                        // The channel is split into a group (ch / NUMCHDSP_MAX) and a position in
                        // that group (ch % NUMCHDSP_MAX). Only position 0 of a group keeps the
                        // group as the reference passed to EnqueueMsg; every other position passes
                        // -1. For example, ch NUMCHDSP_MAX gives group 1, position 0, and keeps 1,
                        // while ch NUMCHDSP_MAX + 3 passes -1. Many steps below use the same rule.
                        int ref_addr = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        PayloadVerMan msg_ver = PayloadVerMan.Standard;

                        // Pin settings are stored per live memory and indexed as
                        // pin_input[swlv][ch]; the message also carries the full channel and its
                        // position in the group.
                        MsgFactory.Create_SendInputPinSettings(device.Protocol, device.FWRevision, device.count_msg,
                                                               swlv, ch, dsp_addr, device.pin_input[swlv][ch],
                                                               out msg, out length, out payload, ref msg_ver);

                        if (dsp_addr != 0)
                            ref_addr = -1;
                        nucore.EnqueueMsg(device, opcode, msg_ver,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          ref_addr, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.PinInputLabel:
                    {
                        // The label message carries the position in the group, while the label
                        // text is read at the full index.
                        int ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int swlv = idx_lv;
                        int lb_idx = idx_ch;
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The second argument is 0 here and 1 in PinOutputLabel, which tells the
                        // two pin-label calls apart.
                        MsgFactory.Create_SendPinLabel(device.Protocol, 0, swlv, ch, device.pin_input[swlv][lb_idx].label.ToCharArray(),
                                                       out msg, out length, out payload);

                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.InputCodecData:
                    {
                        int dsp_addr = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int swlv = idx_lv;
                        int ch = idx_ch;
                        int idx_device = -1;

                        // If the channel has no ADC parameters, no codec message is sent and the
                        // step passes on to the end of the loop.
                        ADCChannelParams adcpar = nucore.GetDeviceADCParams(device, ch, out idx_device);
                        if (adcpar != null)
                        {
                            // The second flag starts from the deprecated ADC field. It is replaced
                            // by the pre-mic value when the ADC is not a deprecated one with PRE
                            // and pre-mic parameters exist for the channel.
                            int phgain = adcpar.phgain_deprecated.UMsec;
                            if (!nucore.IsDeprecatedADCwPRE(idx_device))
                            {
                                PreMicChannelParams pm = nucore.GetDevicePreMicParams(device, ch);
                                if (pm != null)
                                    phgain = pm.phgain.UMsec;
                            }

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Each of the two flags is true only when its UMsec value is exactly
                            // 1.
                            MsgFactory.Create_SendInputCodecData(device.Protocol, device.FWRevision,
                                                                 swlv, dsp_addr, device.pin_input[swlv][ch].codec, (adcpar.gain.UMsec == 1), (phgain == 1),
                                                                 out msg, out length, out payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.EndLoop_PinInput:
                    {
                        idx_ch++;
                        // The pin loop bound is NumPinIn, capped by stopCh.
                        if (idx_ch < GetMaxChannel(device.NumPinIn))
                        {
                            state = (int)SyncPCDevState.PinInputSettings;
                            Process();
                        }
                        else
                        {
                            // Page counter reset for the input-module page loop that follows.
                            idx_pg = 0;
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.InModuleSettings:
                    {
                        int swlv = idx_lv;
                        // One map for each position of page idx_pg, each sized to NumPinIn.
                        // Channels with no device map keep a fresh default map, so every page
                        // message carries NUMCHDSP_MAX maps. For example, page 1, position 2 reads
                        // device channel NUMCHDSP_MAX + 2.
                        MixerMap[] obj_avm = new MixerMap[CommonDef.NUMCHDSP_MAX];
                        for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
                        {
                            int devch = idx_pg * CommonDef.NUMCHDSP_MAX + i;
                            obj_avm[i] = new MixerMap(device.NumPinIn);
                            MixerMap avm = device.GetMixerMap(swlv, devch);
                            if (avm != null)
                                obj_avm[i].Copy(avm, false);
                        }
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        MsgFactory.Create_SendInModuleSettings(device.Protocol, device.FWRevision, idx_pg,
                                                               obj_avm, device.module_input[swlv],
                                                               out msg, out length, out payload);

                        // The page number is the reference passed for every page message.
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          idx_pg, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.EndLoop_InModule:
                    {
                        idx_pg++;
                        // The number of pages is ceil(NumModIn / NUMCHDSP_MAX), so NumModIn of
                        // NUMCHDSP_MAX + 1 gives 2 pages. Firmware before _16CHANNEL counts 0
                        // pages, so only page 0, which has already been sent, goes out.
                        int npages = (int)Math.Ceiling((double)device.NumModIn / (double)CommonDef.NUMCHDSP_MAX);
                        if(device.FWRevision < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                            npages = 0;
                        if (idx_pg < npages)
                        {
                            state = (int)SyncPCDevState.InModuleSettings;
                            Process();
                        }
                        else
                        {
                            idx_pg = 0;
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.InModuleConnection:
                    {
                        // Module connections are sent here only in OnlyConfig runs; other modes
                        // build the same message per live memory in InModuleConfig. The +2 skips
                        // to OutModuleSettings.
                        if (init_data.mode != SyncDevPCMode.mode_OnlyConfig)
                        {
                            state += 2;
                            Process();
                            break;
                        }

                        int ch = idx_ch;
                        int swlv = idx_lv;
                        // Firmware before HLMSG takes one combined message per input channel.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        {
                            bool[] is_mod_byp = null;
                            device.GetInModuleBlockBypass(swlv, ch, ref is_mod_byp);

                            // mapfromto is sized NumModOut. Every entry starts unconnected, at
                            // 100.0 and not subtracted. Each xover-tab module whose input map
                            // includes ch is then marked connected, with that input's mix value
                            // and subtract flag.
                            MixerMap mapfromto = new MixerMap(device.NumModOut);
                            for (int i = 0; i < mapfromto.input.Length; i++)
                            {
                                mapfromto.input[i] = false;
                                mapfromto.mixer_val[i] = 100.0;
                                mapfromto.mixer_sub[i] = false;
                            }
                            int numOut = device.GetNumModuleFromTab(ApplicationTab.xover);
                            for (int i = 0; i < numOut; i++)
                            {
                                MixerMap map = device.GetXoInMap(swlv, i);
                                if (map != null && map.input[ch])
                                {
                                    mapfromto.input[i] = true;
                                    mapfromto.mixer_val[i] = map.mixer_val[ch];
                                    mapfromto.mixer_sub[i] = map.mixer_sub[ch];
                                }
                            }

                            // Link and hidden-block lists are requested with 0 for input modules
                            // here, and with 1 for output modules in OutModuleConfig.
                            List<int> linkblocks = new List<int>();
                            device.GetLinkBlocks(swlv, ch, 0, ref linkblocks);

                            List<bool> hiddenblocks = new List<bool>();
                            device.GetHiddenBlocks(0, ref hiddenblocks);

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            PayloadVerMan msg_ver = PayloadVerMan.Standard;
                            int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                            int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                            MsgFactory.Create_SendInModuleEnableAndConfig_deprecated(device.Protocol, device.FWRevision, ch, device.GetMixerMap(swlv, ch), mapfromto, device.module_input[swlv][ch],
                                                                        is_mod_byp, linkblocks, hiddenblocks,
                                                                        out msg, out length, out payload);

                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, msg_ver,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1,
                                              DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            // Newer firmware hands over to the mixer-and-enable sub-machine. The
                            // selector has length ch + 1 and marks only ch, and the sub-machine is
                            // given EndLoop_InModuleConnection as its return step.
                            bool[] switchChs = new bool[ch + 1];
                            switchChs[ch] = true;
                            device.StateMachine_SendInModuleMixerAndEnable_Init(idx_lv, false, switchChs, true, true, opcode, (int)SyncPCDevState.EndLoop_InModuleConnection, device);
                        }
                        break;
                    }

                case SyncPCDevState.EndLoop_InModuleConnection:
                    {
                        idx_ch++;
                        // The bound is NumModIn, capped by stopCh.
                        if (idx_ch < GetMaxChannel(device.NumModIn))
                        {
                            state = (int)SyncPCDevState.InModuleConnection;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.OutModuleSettings:
                    {
                        int swlv = idx_lv;
                        // One XoverMap for each xover-tab module, each sized NumModOut and copied
                        // from the device where a map exists. Every page gets the same maps; only
                        // the solo mask and the page number change.
                        int numOut = device.GetNumModuleFromTab(ApplicationTab.xover);
                        XoverMap[] maps = new XoverMap[numOut];
                        for (int i = 0; i < numOut; i++)
                        {
                            maps[i] = new XoverMap(device.NumModOut);
                            XoverMap map = device.GetXoOutMap(swlv, i);
                            if (map != null)
                            {
                                maps[i].Copy(map);
                            }
                        }
                        bool[] maskdueto_solo = new bool[CommonDef.NUMCHDSP_MAX];
                        // The mask covers the NUMCHDSP_MAX output modules of page idx_pg, starting
                        // at module idx_pg * NUMCHDSP_MAX.
                        device.GetOutModuleMuteDueToSolo(swlv, maskdueto_solo, CommonDef.NUMCHDSP_MAX, idx_pg * CommonDef.NUMCHDSP_MAX);
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        MsgFactory.Create_SendOutModuleSettings(device.Protocol, device.FWRevision, maps, maskdueto_solo, idx_pg,
                                                                out msg, out length, out payload);

                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          idx_pg, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.EndLoop_OutModule:
                    {
                        idx_pg++;
                        // Same paging as for the input modules, but counted over NumModOut.
                        int npages = (int)Math.Ceiling((double)device.NumModOut / (double)CommonDef.NUMCHDSP_MAX);
                        if(device.FWRevision < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                            npages = 0;
                        if (idx_pg < npages)
                        {
                            state = (int)SyncPCDevState.OutModuleSettings;
                            Process();
                        }
                        else
                        {
                            idx_pg = 0;
                            // Resets the channel for the pin-output loop.
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.PinOutputSettings:
                    {
                        // Same group and position split and reference rule as PinInputSettings.
                        int ref_addr = idx_ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int swlv = idx_lv;
                        int ch = idx_ch;
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        PayloadVerMan msg_ver = PayloadVerMan.Standard;
                        // pin_amplifier is indexed by channel only, not by live memory.
                        MsgFactory.Create_SendOutputPinSettings(device.Protocol, device.FWRevision, device.count_msg,
                                                                swlv, dsp_addr, ch, device.pin_output[swlv][ch], device.pin_amplifier[ch],
                                                                ref msg, ref length, ref payload, ref msg_ver);
                       
                        if (dsp_addr != 0)
                            ref_addr = -1;
                        nucore.EnqueueMsg(device, opcode, msg_ver,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          ref_addr, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.PinOutputLabel:
                    {
                        int dsp_addr = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int swlv = idx_lv;
                        int ch = idx_ch;
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The second argument is 1 here, versus 0 for input labels. The message
                        // gets the position in the group, and the text is read at the full index.
                        MsgFactory.Create_SendPinLabel(device.Protocol, 1, swlv, dsp_addr, device.pin_output[swlv][ch].label.ToCharArray(),
                                                       out msg, out length, out payload);



                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.OutputCodecData:
                    {
                        int dsp_addr = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int swlv = idx_lv;
                        int ch = idx_ch;

                        // If the channel has no DAC parameters, no codec message is sent.
                        if (nucore.GetDeviceDACParams(device, ch) != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendOutputCodecData(device.Protocol, device.FWRevision,
                                                                  swlv, dsp_addr, device.pin_output[swlv][ch].codec,
                                                                  ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.OutputHWLimtier:
                    {
                        int dsp_addr = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int swlv = idx_lv;
                        int ch = idx_ch;
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        PayloadVerMan msg_ver = PayloadVerMan.Standard;
                        // Unlike the codec and label steps, the limiter message takes the full
                        // channel index rather than the position in the group.
                        MsgFactory.Create_SendOutputHWLimiter(device.Protocol, device.FWRevision, device.count_msg, idx_ch, device.pin_output[swlv][ch].ampl.limiter,
                                                              ref msg, ref length, ref payload, ref msg_ver);

                        nucore.EnqueueMsg(device, opcode, msg_ver,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.EndLoop_PinOutput:
                    {
                        idx_ch++;
                        // The bound is NumPinOut, capped by stopCh.
                        if (idx_ch < GetMaxChannel(device.NumPinOut))
                        {
                            state = (int)SyncPCDevState.PinOutputSettings;
                            Process();
                        }
                        else
                        {
                            idx_pg = 0;
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.EndLoopLv_Config:
                    {
                        // Next live memory for the configuration section.
                        idx_lv++;
                        if (idx_lv < init_data.stopLive)
                        {
                            state = (int)SyncPCDevState.FirstEntryLoopLv_Config;
                            Process();
                        }
                        else
                        {
                            // OnlyData and OnlyConfig skip the device-wide settings. The
                            // pin-output loop has already reset idx_ch for whatever follows.
                            if (init_data.mode == SyncDevPCMode.mode_OnlyData ||
                                init_data.mode == SyncDevPCMode.mode_OnlyConfig)
                            {
                                state = (int)SyncPCDevState.EndSyncConfig;
                                Process();
                            }
                            else
                                GoToNextStep();
                        }
                        break;
                    }


                case SyncPCDevState.AmpliConfig:
                    {
                        // Same group rule written the other way round: the reference is set only
                        // for position 0 of a group.
                        int dsp_addr = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int ref_addr = -1;
                        int swlv = idx_lv;
                        int ch = idx_ch;
                        if (dsp_addr == 0)
                            ref_addr = idx_ch / CommonDef.NUMCHDSP_MAX;
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        PayloadVerMan msg_ver = PayloadVerMan.Standard;
                        // The amplifier mode comes from the board description, while the amplifier
                        // settings come from pin_amplifier.
                        byte amp_mode = (byte)device.devinfo.boardInfo.pin_amplifier[idx_ch].mode;
                        MsgFactory.Create_SendPinAmpliConfig(device.Protocol, device.FWRevision, device.count_msg,
                                                               false, false, ch, dsp_addr, device.pin_amplifier[ch],
                                                               amp_mode,
                                                               ref msg, ref length, ref payload, ref msg_ver);

                        nucore.EnqueueMsg(device, opcode, msg_ver,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          ref_addr, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.AmpliConfig_EndLoop:
                    {
                        idx_ch++;
                        // The bound is NumPinOut, capped by stopCh. After the last channel, idx_ch
                        // is reset for the remaining steps.
                        if (idx_ch < GetMaxChannel(device.NumPinOut))
                        {
                            state = (int)SyncPCDevState.AmpliConfig;
                            Process();
                        }
                        else
                        {
                            idx_pg = 0;
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.AudioSettings:
                    {
                        // Skipped when only preset data is synced.
                        if (!init_data.bOnlyPrData)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // One message carries the audio settings together with the FIR,
                            // limiter and hardware-limiter alignments and the general source
                            // settings.
                            MsgFactory.Create_SendAudioSettings(device.Protocol, device.FWRevision, false, device.devinfo.audio_settings,
                                                                device.GetFIRAlignment(), device.GetLimiterAlignment(), device.GetHWLimiterAlignment(), device.GetSourcesGeneralSettings(),
                                                                out msg, out length, out payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }


                case SyncPCDevState.BoardIDName:
                    {
                        // The name is skipped for OnlyData and for mode_All_butName, so those runs
                        // do not write the device name.
                        if (!init_data.bOnlyPrData && init_data.mode != SyncDevPCMode.mode_All_butName)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // The message carries the serial number and ID address together with
                            // the name.
                            MsgFactory.Create_SendBoardIDName(device.Protocol, device.SN, device.IDaddr,
                                                              device.devinfo.Name.ToCharArray(),
                                                              ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.ManufacturerModel:
                    {
                        // Starts the manufacturer and model sub-machine, which is given
                        // VCB_ExtraData as its return step. If it does not start with SUCCESS, the
                        // run advances to that same step directly.
                        if (device.StateMachine_SetManufacturerModel_Init(device.devinfo.man_prodID, opcode, (int)SyncPCDevState.VCB_ExtraData, device) != ErrorLog.SUCCESS)
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.VCB_ExtraData:
                    {
                        // The three VCB messages and the asterisk step need firmware from
                        // SOLNEREX_VCB_phase3 on and an IsFWHEDD device; otherwise each one passes
                        // straight on.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Sends bUserSetNeutral and subsat_balance from extHWctr.
                            MsgFactory.Create_SetVirtualCB_ExtraData(device.count_msg, device.extHWctr.bUserSetNeutral, device.extHWctr.subsat_balance, ref msg, ref length, ref payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                            msg, length, payload,
                                            device.IDaddr,
                                            new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                            -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.VCB_Flag:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Sends the bSys_wXLR flag from extHWctr.
                            MsgFactory.Create_SetVirtualCB_Flag(device.count_msg, device.extHWctr.bSys_wXLR, ref msg, ref length, ref payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                            msg, length, payload,
                                            device.IDaddr,
                                            new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                            -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.VCB_Volume:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Sends both the device volume and the group volume from extHWctr.
                            MsgFactory.Create_SetVirtualCB_Volume(device.count_msg, device.extHWctr.volume_device, device.extHWctr.volume_group, ref msg, ref length, ref payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                            msg, length, payload,
                                            device.IDaddr,
                                            new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                            -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }
                case SyncPCDevState.VCB_SetAsteriskPos:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                        {
                            // Hands over to the current-pot sub-machine, which is given ConfigID
                            // as its return step.
                            device.StateMachine_SendCurrPot_forAsterisk_Init(FinalizeOpEnum.nope, opcode, (int)SyncPCDevState.ConfigID, device);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.ConfigID:
                    {
                        // Only the firmware revision gates this step, not IsFWHEDD.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3))
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Utility.ConfigID_Date2Value packs the configuration date into a
                            // ushort before it is sent.
                            ushort configID = Utility.ConfigID_Date2Value(device.configID_date);
                            MsgFactory.Create_SetConfigDataID(device.count_msg, configID, ref msg, ref length, ref payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                            msg, length, payload,
                                            device.IDaddr,
                                            new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                            -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.DeviceGain:
                    {
                        // Master gain and master mute go out together and need firmware from
                        // DEVICEGAIN on.
                        if (!init_data.bOnlyPrData && device.FWRevision >= CommonDef.GetFWRevChange(RevChange.DEVICEGAIN))
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendDeviceMasterGain(device.Protocol, device.FWRevision, device.devinfo.master_gain, device.devinfo.master_mute,
                                                                   out msg, out length, out payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.LCDPassword:
                    {
                        // Only devices that report an LCD get this message.
                        if (!init_data.bOnlyPrData && device.devinfo.fwInfo.available_LCD)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendLCDPassword(device.Protocol, device.devinfo.security.LCDpswd,
                                                              out msg, out length, out payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.Bluetooth:
                    {
                        // Only devices with Bluetooth get this message; it takes the device's
                        // Bluetooth parameters as they are.
                        if (!init_data.bOnlyPrData && device.HasBluetooth)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendBluetothParams(device.Protocol, device.FWRevision, device.bluetooth, false,
                                                                 out msg, out length, out payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.SetGPIO_InitLoop:
                    {
                        // The GPIO loop always covers pins 0 to 31, starting from pin 0 and
                        // ignoring the channel range.
                        idx_ch = 0;
                        idx_pg = 0;
                        idx_i = 0;
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.GPIO_CONFIG))
                            GoToNextStep();
                        else
                        {
                            // Older firmware: +3 jumps over SetGPIO and its end-of-loop step to
                            // SetRGBLedColor.
                            state += 3;
                            Process();
                        }
                        break;
                    }


                case SyncPCDevState.SetGPIO:
                    {
                        // A pin is sent only when the board declares a GPIO type for it. idx_i is
                        // passed as the start offset into the pin's channel list, and
                        // SetGPIO_EndLoop steps that offset.
                        if (device.devinfo.boardInfo.pin_gpio[idx_ch] != GPIOType.None && idx_ch < 32)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            PayloadVerMan msg_ver = PayloadVerMan.Standard;
                            MsgFactory.Create_SendGPIOParams(device.Protocol, device.FWRevision, device.count_msg, idx_ch, idx_i, device.gpio.pin[idx_ch],
                                                            out msg, out length, out payload, out msg_ver);

                            // This message is queued with asynchronous all-message mode turned
                            // off.
                            nucore.EnqueueMsg(device, opcode, msg_ver,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else if (idx_ch < 31)
                        {
                            // Undeclared pin: move to the next pin in the same step without
                            // sending.
                            idx_i = 0;
                            idx_ch++;
                            Process();
                        }
                        else
                        {
                            // If the last pin, 31, is undeclared, the loop ends here directly and
                            // SetGPIO_EndLoop is skipped.
                            idx_ch = 0;
                            idx_pg = 0;
                            idx_i = 0;
                            state = (int)SyncPCDevState.SetRGBLedColor;
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.SetGPIO_EndLoop:
                    {
                        // A pin's channel list goes out in chunks of NUMCHDSP_MAX_HL entries. A
                        // list of NUMCHDSP_MAX_HL + 1 entries takes two messages, at offsets 0 and
                        // NUMCHDSP_MAX_HL.
                        idx_i += CommonDef.NUMCHDSP_MAX_HL;
                        if (idx_i < device.gpio.pin[idx_ch].ch_list.Length)
                        {
                            state = (int)SyncPCDevState.SetGPIO;
                            Process();
                        }
                        else
                        {
                            idx_i = 0;

                            // After a pin's last chunk, the loop moves to the next pin. After pin
                            // 31 it ends, and the run goes on to SetRGBLedColor.
                            idx_ch++;
                            if (idx_ch < 32)
                            {
                                state = (int)SyncPCDevState.SetGPIO;
                                Process();
                            }
                            else
                            {
                                idx_pg = 0;
                                idx_ch = 0;
                                GoToNextStep();
                            }
                        }

                        break;
                    }

                case SyncPCDevState.SetRGBLedColor:
                    {
                        // This step sends nothing.
                        GoToNextStep();

                        break;
                    }

                case SyncPCDevState.ModuleUserLabel:
                    {
                        // This step sends nothing either.
                        GoToNextStep();

                        break;
                    }

                case SyncPCDevState.EndSyncConfig:
                    {
                        // OnlyConfig jumps to RestartStreaming, skipping the whole data section,
                        // the hardware presets and DisableAsyncComm.
                        if (init_data.mode == SyncDevPCMode.mode_OnlyConfig)
                        {
                            state = (int)SyncPCDevState.RestartStreaming;
                            Process();
                        }
                        else
                            GoToNextStep();
                        break;
                    }
                //----- LIVE data (LV)
                case SyncPCDevState.InitSyncData:
                    {
                        // The data section starts on the first channel and page.
                        idx_pg = 0;
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.InitLoopLv_Data:
                    {
                        // The data loop over live memories starts again at startLive.
                        idx_lv = init_data.startLive;
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.FirstEntryLoopLv_Data:
                    {
                        // OnlyData goes to SetCurrLiveMem, which sends nothing in that mode, so
                        // the run continues into source and module data for the live memory
                        // already selected.
                        if (init_data.mode == SyncDevPCMode.mode_OnlyData)
                        {   //no preset data, live_dsp only
                            state = (int)SyncPCDevState.SetCurrLiveMem;
                            Process();
                        }
                        else if (nucore.IsLiveMemEmpty(idx_lv))
                            GoToNextStep();
                        else
                        {
                            // A used live memory skips ClearLiveMem and goes to LiveMemInfo. An
                            // empty one takes the next step, ClearLiveMem, which wipes it on the
                            // device and then goes straight to EndLoopLv_Data.
                            idx_ch = InitIdxChannel();
                            state = (int)SyncPCDevState.LiveMemInfo;
                            Process();
                        }

                        break;
                    }

                case SyncPCDevState.ClearLiveMem:
                    {
                        byte[] msg = null;
                        int length = 0, payload = 0;

                        // Clears slot idx_lv, the software index, without the dsplv mapping.
                        MsgFactory.Create_SendClearLiveMem(device.Protocol, idx_lv, out msg, out length, out payload);

                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.ClearLiveMem_Return:
                    {
                        // A cleared live memory has no data to send, so the loop moves on to the
                        // next live memory.
                        state = (int)SyncPCDevState.EndLoopLv_Data;
                        Process();
                        break;
                    }

                case SyncPCDevState.LiveMemInfo:
                    {
                        int swlv = idx_lv;
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The device's stored live info is marked modified before it is sent.
                        device.devinfo.live_info[swlv].bModified = true;
                        MsgFactory.Create_SendCurrentLiveMemInfo(device.Protocol, device.FWRevision, swlv, device.devinfo.live_info[swlv],
                                                                 out msg, out length, out payload);

                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.SetCurrLiveMem:
                    {
                        // idx_i is reset for the chunked source-list loop that follows.
                        idx_i = 0;
                        if (init_data.mode != SyncDevPCMode.mode_OnlyData)
                        {   //live_dsp no need to set currlivemem again
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Selects the live memory on the device before its block data is sent,
                            // using the same dsplv rule as the configuration section.
                            int dsplv = (init_data.dsplv == CommonDef.CURR_LIVE) ? idx_lv : init_data.dsplv;
                            MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision,
                                                                    nucore.CurrLiveAudio, dsplv,
                                                                    ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.SourceLiveParams:
                    {
                        // Zone source data needs firmware from SOURCEPARAMS_onZONE on, and here
                        // idx_ch indexes ZonesList. Past the last zone, or on older firmware, the
                        // loop is left for InModuleConfig without its end-of-loop step.
                        if (device.devinfo.fwInfo.version.Revision >= CommonDef.GetFWRevChange(RevChange.SOURCEPARAMS_onZONE) &&
                            idx_ch < device.zones.ZonesList.Count )
                        {
                            int ch = idx_ch;
                            int swlv = idx_lv;
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            PayloadVerMan msg_ver = PayloadVerMan.Standard;

                            // Sends the zone's source data starting at entry idx_i.
                            MsgFactory.Create_SendSourceParam(device.Protocol, device.FWRevision, device.count_msg,
                                                              device.zones.ZonesList[ch].ID, device.zones.ZonesList[ch].data, idx_i,
                                                              out msg, out length, out payload, ref msg_ver);

                            nucore.EnqueueMsg(device, opcode, msg_ver,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            state = (int)SyncPCDevState.InModuleConfig;
                            Process();
                        }

                        break;
                    }

                case SyncPCDevState.EndLoop_SourceLiveParams:
                    {
                        // Sources go out NUMCHDSP_MAX_HL per message, and the same zone is sent
                        // again until idx_i reaches its source_list count. A zone with no sources
                        // still gets one message, at offset 0, because the check comes after the
                        // send.
                        idx_i += CommonDef.NUMCHDSP_MAX_HL;
                        if (idx_i >= device.zones.ZonesList[idx_ch].data.source_list.Count)
                        {
                            idx_i = 0;
                            idx_ch++;
                            // The zone bound honours stopCh.
                            if (idx_ch < GetMaxChannel(device.zones.ZonesList.Count))
                            {
                                state = (int)SyncPCDevState.SourceLiveParams;
                                Process();
                                break;
                            }
                            else
                            {
                                idx_ch = InitIdxChannel();
                                GoToNextStep();
                                break;
                            }
                        }

                        state = (int)SyncPCDevState.SourceLiveParams;
                        Process();
                        break;
                    }

                case SyncPCDevState.InModuleConfig:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        // Builds the same message as InModuleConnection, but for every mode that
                        // reaches the data section and for each live memory. The newer path
                        // returns to EndLoop_InModuleConfig.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        {
                            bool[] is_mod_byp = null;
                            device.GetInModuleBlockBypass(swlv, ch, ref is_mod_byp);

                            MixerMap mapfromto = new MixerMap(device.NumModOut);
                            for (int i = 0; i < mapfromto.input.Length; i++)
                            {
                                mapfromto.input[i] = false;
                                mapfromto.mixer_val[i] = 100.0;
                                mapfromto.mixer_sub[i] = false;
                            }
                            int numOut = device.GetNumModuleFromTab(ApplicationTab.xover);
                            for (int i = 0; i < numOut; i++)
                            {
                                MixerMap map = device.GetXoInMap(swlv, i);
                                if (map != null && map.input[ch])
                                {
                                    mapfromto.input[i] = true;
                                    mapfromto.mixer_val[i] = map.mixer_val[ch];
                                    mapfromto.mixer_sub[i] = map.mixer_sub[ch];
                                }
                            }
                            List<int> linkblocks = new List<int>();
                            device.GetLinkBlocks(swlv, ch, 0, ref linkblocks);

                            List<bool> hiddenblocks = new List<bool>();
                            device.GetHiddenBlocks(0, ref hiddenblocks);

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            PayloadVerMan msg_ver = PayloadVerMan.Standard;
                            int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                            int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                            MsgFactory.Create_SendInModuleEnableAndConfig_deprecated(device.Protocol, device.FWRevision, ch, device.GetMixerMap(swlv, ch), mapfromto, device.module_input[swlv][ch],
                                                                        is_mod_byp, linkblocks, hiddenblocks,
                                                                        out msg, out length, out payload);

                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, msg_ver,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1,
                                              DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            bool[] switchChs = new bool[ch + 1];
                            switchChs[ch] = true;
                            device.StateMachine_SendInModuleMixerAndEnable_Init(idx_lv, false, switchChs, true, true, opcode, (int)SyncPCDevState.EndLoop_InModuleConfig, device);
                        }
                        break;
                    }

                case SyncPCDevState.EndLoop_InModuleConfig:
                    {
                        idx_ch++;
                        // The bound is NumModIn, capped by stopCh.
                        if (idx_ch < GetMaxChannel(device.NumModIn))
                        {
                            state = (int)SyncPCDevState.InModuleConfig;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.OutModuleConfig:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;

                        bool[] is_mod_byp = null;
                        // Gathers what the output-module message needs: bypass flags, the
                        // crossover channel and band that feed this output, and four block lists
                        // requested for output modules.
                        device.GetOutModuleBlockBypass(swlv, ch, ref is_mod_byp);

                        int xo_ch = -1;
                        int xo_band = -1;
                        device.GetXoOutChBand(swlv, ch, ref xo_ch, ref xo_band);

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        PayloadVerMan msg_ver = PayloadVerMan.Standard;

                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;

                        bool solo = false;
                        // Solo is sent only to firmware older than MATRIX_MOD, and only for
                        // channels that are also output pins; otherwise it stays false.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                        {   //for old compatibility send solo state
                            if (ch < device.NumPinOut)
                                solo = device.pin_output[swlv][ch].solo;
                        }

                        List<int> linkblocks = new List<int>();
                        device.GetLinkBlocks(swlv, ch, 1, ref linkblocks);

                        List<bool> hiddenblocks = new List<bool>();
                        device.GetHiddenBlocks(1, ref hiddenblocks);

                        List<bool> hiddenblocks_inInstance = new List<bool>();
                        device.GetHiddenBlocks_inApp(1, ch, ref hiddenblocks_inInstance);

                        List<bool> shownblocks_inOverview = new List<bool>();
                        device.GetShownBlocks_inOverview(1, ch, ref shownblocks_inOverview);

                        MsgFactory.Create_SendOutModuleEnable(device.Protocol, device.FWRevision, device.count_msg, dsp_addr, ch,
                                                              is_mod_byp, solo, device.module_output[swlv][ch],
                                                              xo_ch, xo_band,
                                                              linkblocks, hiddenblocks, hiddenblocks_inInstance, shownblocks_inOverview,
                                                              out msg, out length, out payload, out msg_ver);

                        // SpeakerBlock runs keep the group reference for every channel. Other
                        // modes apply the usual rule and keep it only for position 0.
                        if (dsp_addr != 0 && init_data.mode != SyncDevPCMode.mode_SpeakerBlock)
                            ch_ref = -1;
                        nucore.EnqueueMsg(device, opcode, msg_ver,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.SpeakerBlock_Params:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        // Parameters come from the speaker tab. If the result is not speaker-block
                        // parameters, or the firmware is older than SPEAKERBLOCK, the step passes
                        // on to the end of the loop.
                        SpeakerBlockChannelParams para = device.GetCurrentParams(swlv, ch, ApplicationTab.speaker) as SpeakerBlockChannelParams;
                        if (para != null && device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SPEAKERBLOCK))
                        {
                            bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                            // The selector marks only this channel's position in its group, and
                            // the group reference is passed for every channel.
                            int idx = idx_ch % CommonDef.NUMCHDSP_MAX;
                            int ch_ref = idx_ch / CommonDef.NUMCHDSP_MAX;
                            // Whether the shortened list is used is decided per speakerID.
                            bool bshortmsg = nucore.HasSpeakerBlockShortenedList(device, para.speakerID);
                            tmpsel[idx] = true;

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendSpeakerBlockParams(device.Protocol, device.FWRevision, tmpsel, tmpsel.Length, para, bshortmsg, ref msg, ref length, ref payload );

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1,
                                              DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.EndLoop_OutModuleConfig:
                    {
                        idx_ch++;
                        if (idx_ch < GetMaxChannel(device.NumModOut))
                        {
                            state = (int)SyncPCDevState.OutModuleConfig;
                            Process();
                        }
                        else
                        {
                            // Setting last_pg to -1 makes the first crossover filter carry its
                            // page.
                            last_pg = -1;
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.XOFilter:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int xo_ch = -1, xo_band = -1;
                        // Finds which crossover channel and band feed output ch. Outputs not fed
                        // by a crossover go straight to the end of the loop.
                        device.GetXoOutChBand(swlv, ch, ref xo_ch, ref xo_band);
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        int pg = ch / CommonDef.NUMCHDSP_MAX;
                        int ch_pz = ch % CommonDef.NUMCHDSP_MAX;

                        // Starts from a default band; if the crossover channel parameters are
                        // missing, the default band is what gets sent.
                        XOVERBandParams temppar = new XOVERBandParams();
                        if (xo_ch >= 0 && xo_band >= 0)
                        {
                            XOVERChannelParams par = (XOVERChannelParams)device.GetCurrentParams(swlv, xo_ch, ApplicationTab.xover);
                            // The band is copied with the device's real sample rate.
                            if (par != null)
                                temppar.Copy(par.bands[xo_band], device.GetSampleRate(FSSRGet.RealVal));

                            MsgFactory.Create_SendXOVERFilter(device.Protocol, ch_pz, temppar, ref msg, ref length, ref payload);
                            // The page reference is sent only when it changes. With last_pg at -1,
                            // the first crossover-fed output on page 0 sends 0, later ones on that
                            // page send -1, and the first on page 1 sends 1.
                            if (pg == last_pg)
                                pg = -1;
                            else
                                last_pg = pg;

                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              pg, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.EndLoop_XOFilter:
                    {
                        idx_ch++;
                        // The bound is NumModOut, capped by stopCh.
                        if (idx_ch < GetMaxChannel(device.NumModOut))
                        {
                            state = (int)SyncPCDevState.XOFilter;
                            Process();
                        }
                        else
                        {
                            idx_pg = 0;
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.EqIn1_Params:
                    {
                        // SyncBlockData returns true when it changed state without sending (no
                        // block, no channel parameters, or nothing to send for this tab), so the
                        // new step runs at once. It returns false when a message was queued. The
                        // blocks below use the same pattern.
                        if (SyncBlockData(ApplicationTab.eqin1))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.EqIn1_Params_EndLoop:
                    {
                        // SyncBlockData_EndLoop always sets the next state: either back to
                        // EqIn1_Params for the next channel, or one step past this end-of-loop.
                        // Process therefore always follows.
                        SyncBlockData_EndLoop(ApplicationTab.eqin1, SyncPCDevState.EqIn1_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.EqIn2_Params:
                    {
                        if (SyncBlockData(ApplicationTab.eqin2))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.EqIn2_Params_EndLoop:
                    {
                        // Second input EQ. It uses the same channel loop, with the bound taken
                        // from this block's direction.
                        SyncBlockData_EndLoop(ApplicationTab.eqin2, SyncPCDevState.EqIn2_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.EqOut1_Params:
                    {
                        if (SyncBlockData(ApplicationTab.eqout1))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.EqOut1_Params_EndLoop:
                    {
                        // First output EQ. Its loop bound follows the block's direction, so output
                        // module counts apply.
                        SyncBlockData_EndLoop(ApplicationTab.eqout1, SyncPCDevState.EqOut1_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.EqOut2_Params:
                    {
                        if (SyncBlockData(ApplicationTab.eqout2))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.EqOut2_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.eqout2, SyncPCDevState.EqOut2_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.DelayIn_Params:
                    {
                        if (SyncBlockData(ApplicationTab.delayin))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.DelayIn_Params_EndLoop:
                    {
                        // Delay loop; SyncBlockData also records the sent delay in the channel's
                        // dsp_value.
                        SyncBlockData_EndLoop(ApplicationTab.delayin, SyncPCDevState.DelayIn_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.DelayOut_Params:
                    {
                        if (SyncBlockData(ApplicationTab.delayout))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.DelayOut_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.delayout, SyncPCDevState.DelayOut_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.GainIn_Params:
                    {
                        if (SyncBlockData(ApplicationTab.gainin))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.GainIn_Params_EndLoop:
                    {
                        // Gain loop; SyncBlockData also records the sent dB gain in the channel's
                        // dsp_value.
                        SyncBlockData_EndLoop(ApplicationTab.gainin, SyncPCDevState.GainIn_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.GainOut_Params:
                    {
                        if (SyncBlockData(ApplicationTab.gainout))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.GainOut_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.gainout, SyncPCDevState.GainOut_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.Compressor_Params:
                    {
                        // For the compressor, SyncBlockData never sends. It moves two steps on to
                        // EqDyn_Params.
                        if (SyncBlockData(ApplicationTab.compressor))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.Compressor_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.compressor, SyncPCDevState.Compressor_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.EqDyn_Params:
                    {
                        // For dynamic EQ, SyncBlockData never sends. It moves two steps on to
                        // IIR_Params.
                        if (SyncBlockData(ApplicationTab.eqdyn))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.EqDyn_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.eqdyn, SyncPCDevState.EqDyn_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.IIR_Params:
                    {
                        // For IIR, SyncBlockData never sends. It moves two steps on to
                        // VirtualBass_Params.
                        if (SyncBlockData(ApplicationTab.iir))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.IIR_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.iir, SyncPCDevState.IIR_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.VirtualBass_Params:
                    {
                        // For virtual bass, SyncBlockData never sends. It moves two steps on to
                        // PhaseInv_Params.
                        if (SyncBlockData(ApplicationTab.vbass))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.VirtualBass_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.vbass, SyncPCDevState.VirtualBass_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.PhaseInv_Params:
                    {
                        if (SyncBlockData(ApplicationTab.phaseinv))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.PhaseInv_Params_EndLoop:
                    {
                        // Loops over pages instead of channels. SyncBlockData moves
                        // PhaseInv_Params into this step without sending, so the pages are counted
                        // through and no messages go out.
                        SyncBlockData_EndLoop(ApplicationTab.phaseinv, SyncPCDevState.PhaseInv_Params, true);
                        Process();
                        break;
                    }

                case SyncPCDevState.Limiter_Params:
                    {
                        // Limiter parameters are sent per channel, grouped differently depending
                        // on the firmware revision.
                        if (SyncBlockData(ApplicationTab.limiter))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.Limiter_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.limiter, SyncPCDevState.Limiter_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.MultiLimiter_Params:
                    {
                        // For the multi-band limiter, SyncBlockData never sends. It moves two
                        // steps on to FIRIn_Params.
                        if (SyncBlockData(ApplicationTab.multilim))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.MultiLimiter_Params_EndLoop:
                    {
                        // The channel bound is multiplied by NUMBAND_LIMITER.
                        SyncBlockData_EndLoop(ApplicationTab.multilim, SyncPCDevState.MultiLimiter_Params, false, CommonDef.NUMBAND_LIMITER);
                        Process();
                        break;
                    }

                case SyncPCDevState.FIRIn_Params:
                    {
                        if (SyncBlockData(ApplicationTab.firin))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.FIRIn_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.firin, SyncPCDevState.FIRIn_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.FIRCustomIn_Params:
                    {
                        // Custom FIR coefficients go through their own sub-machine, one channel at
                        // a time.
                        FIRFilterParams para = (FIRFilterParams)device.GetBlock(ApplicationTab.firin);
                        if (para != null)
                        {
                            int ch = idx_ch;
                            int swlv = idx_lv;
                            int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                            int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;

                            FIRChannelParams par = (FIRChannelParams)para.GetParams(swlv, ch);
                            if (par != null)
                            {
                                // Only channels whose bUseCustom is set and whose custom data has
                                // a non-zero length are sent; the others move to the end of the
                                // loop.
                                if (par.bUseCustom != null && (bool)par.bUseCustom == true && par.custom.len > 0)
                                {
                                    bool[] ch_selector = new bool[ch + 1];
                                    ch_selector[ch] = true;
                                    // The sub-machine is given FIRCustomIn_Params_EndLoop as its
                                    // return step. The break keeps this step from also advancing.
                                    device.StateMachine_SendFIRCustom_Init(device.Protocol, ApplicationTab.firin, -1, ch_selector, true, par, opcode, (int)SyncPCDevState.FIRCustomIn_Params_EndLoop, device);
                                    break;
                                }
                            }

                            GoToNextStep();
                        }
                        else
                        {
                            // No FIR-in block: +2 skips to FIROut_Params.
                            state += 2;
                            Process();
                        }

                        break;
                    }

                case SyncPCDevState.FIRCustomIn_Params_EndLoop:
                    {
                        FIRFilterParams para = (FIRFilterParams)device.GetBlock(ApplicationTab.firin);
                        if (para != null)
                        {
                            int maxch = 0;
                            // The bound is the classic module count for the block's direction,
                            // capped by stopCh; the light-list check used by SyncBlockData_EndLoop
                            // is not applied here. After the last channel, state++ lands on
                            // FIROut_Params.
                            if (para.direction == (int)FilterDirection.FILTER_INPUT)
                                maxch = device.NumModInClassic;
                            else
                                maxch = device.NumModOutClassic;

                            idx_ch++;
                            if (idx_ch < GetMaxChannel(maxch))
                            {
                                state = (int)SyncPCDevState.FIRCustomIn_Params;
                            }
                            else
                            {
                                idx_ch = InitIdxChannel();
                                state++;
                            }
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.FIROut_Params:
                    {
                        if (SyncBlockData(ApplicationTab.firout))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.FIROut_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.firout, SyncPCDevState.FIROut_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.FIRCustomOut_Params:
                    {
                        // Output counterpart of FIRCustomIn_Params. With no FIR-out block, +2
                        // reaches PerceptBlockIn_Params.
                        FIRFilterParams para = (FIRFilterParams)device.GetBlock(ApplicationTab.firout);
                        if (para != null)
                        {
                            int ch = idx_ch;
                            int swlv = idx_lv;
                            int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                            int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;

                            FIRChannelParams par = (FIRChannelParams)para.GetParams(swlv, ch);
                            if (par != null)
                            {
                                if (par.bUseCustom != null && (bool)par.bUseCustom == true && par.custom.len > 0)
                                {
                                    bool[] ch_selector = new bool[ch + 1];
                                    ch_selector[ch] = true;
                                    // The sub-machine is given FIRCustomOut_Params_EndLoop as its
                                    // return step.
                                    device.StateMachine_SendFIRCustom_Init(device.Protocol, ApplicationTab.firout, -1, ch_selector, true, par, opcode, (int)SyncPCDevState.FIRCustomOut_Params_EndLoop, device);
                                    break;
                                }
                            }

                            GoToNextStep();
                        }
                        else
                        {
                            state += 2;
                            Process();
                        }

                        break;
                    }

                case SyncPCDevState.FIRCustomOut_Params_EndLoop:
                    {
                        FIRFilterParams para = (FIRFilterParams)device.GetBlock(ApplicationTab.firout);
                        if (para != null)
                        {
                            int maxch = 0;
                            if (para.direction == (int)FilterDirection.FILTER_INPUT)
                                maxch = device.NumModInClassic;
                            else
                                maxch = device.NumModOutClassic;

                            idx_ch++;
                            if (idx_ch < GetMaxChannel(maxch))
                            {
                                state = (int)SyncPCDevState.FIRCustomOut_Params;
                            }
                            else
                            {
                                idx_ch = InitIdxChannel();
                                // After the last channel, state++ lands on PerceptBlockIn_Params.
                                state++;
                            }
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.PerceptBlockIn_Params:
                    {
                        // For both percept tabs, SyncBlockData never sends and always moves two
                        // steps on.
                        if (SyncBlockData(ApplicationTab.perceptin))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.PerceptBlockIn_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.perceptin, SyncPCDevState.PerceptBlockIn_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.PerceptBlockInFilter_Params:
                    {
                        // +2 goes past this block's end-of-loop to PerceptBlockMinimalOut_Params,
                        // so idx_i and idx_ch are not reset on this path.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.PerceptBlockInFilter_Params_EndLoop:
                    {
                        idx_i = 0;
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.PerceptBlockMinimalOut_Params:
                    {
                        // Runs only for devices with a percept input block on NOS-percept
                        // firmware; other devices jump to PerceptBlockOut_Params.
                        if (device.HasPerceptIN && nucore.IsNOSPerceptFW(device))
                        {
                            bool bNotFound = true;
                            // Searches the input modules for percept parameters with an entry
                            // whose ch_ref is this channel. The first module with a match ends the
                            // search, and each matching entry in that module is queued as a
                            // single-band message.
                            for (int v = 0; v < device.NumModIn; v++)
                            {
                                PerceptChannelParams parv = device.GetCurrentParams(idx_lv, v, ApplicationTab.perceptin) as PerceptChannelParams;
                                foreach (PerceptChannelMinimalParams perceptCh in parv.coppioch_stdparams_list)
                                {
                                    int ch = idx_ch;
                                    int swlv = idx_lv;
                                    int numBand = 1;

                                    if (perceptCh.ch_ref == ch)
                                    {
                                        // The bypass state of the matching percept input module is
                                        // sent with the parameters.
                                        bool is_ph_eq_bypassed = device.GetBypass(ApplicationTab.perceptin, swlv, v);
                                        int sampleRate = device.GetSampleRate(FSSRGet.RealVal);
                                        PerceptChannelParams tmpparam = new PerceptChannelParams(numBand);
                                        tmpparam.std_params.Copy(perceptCh);

                                        byte[] msg = null;
                                        int length = 0, payload = 0;
                                        // Channels are grouped by NUMCHDSP_MAX_HL, with the group
                                        // number times four as the reference, as in
                                        // SourceSettings.
                                        int ch_pr = idx_ch % CommonDef.NUMCHDSP_MAX_HL;
                                        int ref_addr = 4 * (idx_ch / CommonDef.NUMCHDSP_MAX_HL);
                                        MsgFactory.Create_SendPerceptBlockParams(device.Protocol, device.FWRevision, ch_pr, numBand, device.devinfo.fwInfo.available_perceptblock.HasAdvanced, tmpparam, is_ph_eq_bypassed,
                                                                               out msg, out length, out payload);

                                        bNotFound = false;
                                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                                          msg, length, payload,
                                                          device.IDaddr,
                                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                                          ref_addr, -1, DevicePauseStreaming.Nope, DropDebugTime);
                                    }
                                }

                                if (!bNotFound)
                                    break;
                            }

                            // No match means nothing was queued, so the run moves on to the
                            // all-pass step by itself.
                            if (bNotFound)
                            {
                                idx_iBand = 0;
                                GoToNextStep();
                            }
                        }
                        else
                        {
                            idx_iBand = 0;
                            state = (int)SyncPCDevState.PerceptBlockOut_Params;
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.PerceptBlockMinimalOut_AllPass:
                    {
                        bool bNotSent = true;
                        // Sends band idx_iBand of this channel's output percept phase EQ, with
                        // entry index 0, when the firmware is from WIZARDATMOS_phase2 on and
                        // parameters exist. Otherwise it passes on to the end of the loop.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS_phase2))
                        {
                            PerceptChannelParams par = device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.perceptout) as PerceptChannelParams;
                            if (par != null)
                            {
                                int ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                                int ref_addr = idx_ch / CommonDef.NUMCHDSP_MAX;
                                bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                                tmpsel[ch] = true;

                                byte[] msg = null;
                                int length = 0, payload = 0;
                                MsgFactory.Create_SendPerceptPhEQ(device.Protocol, device.FWRevision, tmpsel, CommonDef.NUMCHDSP_MAX, 
                                                                  idx_iBand, ApplicationTab.perceptout, 0, par,
                                                                  out msg, out length, out payload);

                                bNotSent = false;
                                nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                                  msg, length, payload,
                                                  device.IDaddr,
                                                  new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                                  ref_addr, -1, DevicePauseStreaming.Nope, DropDebugTime);
                            }
                        }

                        if(bNotSent)
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.PerceptBlockMinimalOut_Params_EndLoop:
                    {
                        // Three all-pass bands (0, 1 and 2) per channel, then the channel loop of
                        // the percept-out tab.
                        idx_iBand++;
                        if (idx_iBand < 3)
                        {
                            state = (int)SyncPCDevState.PerceptBlockMinimalOut_AllPass;
                            Process();
                        }
                        else
                        {
                            idx_iBand = 0;
                            // Goes back to PerceptBlockMinimalOut_Params for the next channel, or
                            // after the last one, state++ leads to PerceptBlockOut_Params.
                            SyncBlockData_EndLoop(ApplicationTab.perceptout, SyncPCDevState.PerceptBlockMinimalOut_Params);
                            Process();
                        }

                        break;
                    }

                case SyncPCDevState.PerceptBlockOut_Params:
                    {
                        if (SyncBlockData(ApplicationTab.perceptout))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.PerceptBlockOut_Params_EndLoop:
                    {
                        SyncBlockData_EndLoop(ApplicationTab.perceptout, SyncPCDevState.PerceptBlockOut_Params);
                        Process();
                        break;
                    }

                case SyncPCDevState.PerceptBlockOutFilter_Params:
                    {
                        // +2 goes past this block's end-of-loop to PerceptBlockMinimalIn_Params.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.PerceptBlockOutFilter_Params_EndLoop:
                    {
                        idx_i = 0;
                        idx_iBand = 0;
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.PerceptBlockMinimalIn_Params:
                    {
                        bool bNotSent = true;

                        idx_iBand = 0;
                        // Counterpart for devices without a percept input block on NOS-percept
                        // firmware that have phase EQ on the simple path. The output modules are
                        // searched for an entry whose ch_ref is this channel. The first match is
                        // kept in tmppercept_param and tmppercept_minparam_idx for the all-pass
                        // steps and sent with 0 bands. No match, or any other device, leads to
                        // Percept_XoverforHT_Params, so the first channel without a match also
                        // ends this channel loop.
                        if (!device.HasPerceptIN && nucore.IsNOSPerceptFW(device))
                        {
                            if (device.devinfo.fwInfo.available_perceptblock.bHasPhEQ_onSimple)
                            {
                                tmppercept_param = null;
                                bool is_ph_eq_bypassed = false;
                                for (int v = 0; v < device.NumModOutClassic; v++)
                                {
                                    PerceptChannelParams parv = device.GetCurrentParams(idx_lv, v, ApplicationTab.perceptout) as PerceptChannelParams;
                                    if (parv != null)
                                    {
                                        for (int ipar = 0; ipar < parv.coppioch_stdparams_list.Count; ipar++)
                                        {
                                            if (parv.coppioch_stdparams_list[ipar].ch_ref == idx_ch)
                                            {
                                                // The bypass state of the matching output module
                                                // goes with the message.
                                                is_ph_eq_bypassed = device.GetBypass(ApplicationTab.perceptout, idx_lv, v);
                                                tmppercept_param = parv;
                                                tmppercept_minparam_idx = ipar;
                                                break;
                                            }
                                        }
                                    }

                                    if (tmppercept_param != null)
                                        break;
                                }
                                if (tmppercept_param != null)
                                {
                                    byte[] msg = null;
                                    int length = 0, payload = 0;
                                    int ch_pr = idx_ch % CommonDef.NUMCHDSP_MAX_HL;
                                    int ref_addr = 4 * (idx_ch / CommonDef.NUMCHDSP_MAX_HL);
                                    MsgFactory.Create_SendPerceptBlockParams(device.Protocol, device.FWRevision, ch_pr, 0, device.devinfo.fwInfo.available_perceptblock.HasAdvanced, tmppercept_param, is_ph_eq_bypassed, out msg, out length, out payload);
                                    bNotSent = false;
                                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                                        msg, length, payload,
                                                        device.IDaddr,
                                                        new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                                        ref_addr, -1, DevicePauseStreaming.Nope, DropDebugTime);
                                }
                                else
                                {
                                    state = (int)SyncPCDevState.Percept_XoverforHT_Params;
                                }
                            }
                            else
                            {
                                state = (int)SyncPCDevState.Percept_XoverforHT_Params;
                            }
                        }
                        else
                        {
                            state = (int)SyncPCDevState.Percept_XoverforHT_Params;
                        }

                        // Only the paths that queued nothing continue at once.
                        if (bNotSent)
                            Process();

                        break;
                    }

                case SyncPCDevState.PerceptBlockMinimalIn_AllPass:
                    {
                        // Sends band idx_iBand of the matched module's phase EQ, using the saved
                        // entry index. It needs firmware from WIZARDATMOS_phase2 on.
                        if (tmppercept_param != null && device.FWRevision >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS_phase2))
                        {
                            int ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                            int ref_addr = idx_ch / CommonDef.NUMCHDSP_MAX;
                            bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                            tmpsel[ch] = true;

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendPerceptPhEQ(device.Protocol, device.FWRevision, tmpsel, CommonDef.NUMCHDSP_MAX,
                                                              idx_iBand, ApplicationTab.perceptin, tmppercept_minparam_idx, tmppercept_param,
                                                              out msg, out length, out payload);

                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ref_addr, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.PerceptBlockMinimalIn_Params_EndLoop:
                    {
                        idx_iBand++;
                        // Bands 0 to 2 run while a match exists; then the loop moves to the next
                        // channel, up to NumModIn capped by stopCh. After the last channel,
                        // state++ reaches Percept_XoverforHT_Params.
                        if(tmppercept_param != null && idx_iBand < 3)
                        { 
                            state = (int)SyncPCDevState.PerceptBlockMinimalIn_AllPass;
                        }
                        else
                        {
                            idx_iBand = 0;
                            idx_ch++;
                            if (idx_ch < GetMaxChannel(device.NumModIn))
                            {
                                state = (int)SyncPCDevState.PerceptBlockMinimalIn_Params;
                            }
                            else
                            {
                                idx_ch = InitIdxChannel();
                                state++;
                            }
                        }

                        Process();
                        break;
                    }

                case SyncPCDevState.Percept_XoverforHT_Params:
                    {
                        // +2 goes past this block's end-of-loop to NoiseMasking_Params.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.Percept_XoverforHT_Params_EndLoop:
                    {
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.NoiseMasking_Params:
                    {
                        // SyncBlockData moves noise masking two steps on, to NMPath_Params,
                        // without sending.
                        if (SyncBlockData(ApplicationTab.nmasking))
                        {
                            Process();
                        }
                        break;
                    }

                case SyncPCDevState.NoiseMasking_Params_EndLoop:
                    {
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.NMPath_Params:
                    {
                        // +2 reaches ANC_Params.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.NMPath_Params_EndLoop:
                    {
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.ANC_Params:
                    {
                        // +7 jumps over the ANC path, reference and filter steps to
                        // ANCFilter_Params_EndLoop, which resets idx_ch and continues to
                        // Audio3D_Params.
                        state += 7;
                        Process();
                        break;
                    }

                case SyncPCDevState.ANC_Params_EndLoop:
                    {
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.ANCPath_Params:
                    {
                        // +2 reaches ANCPathREF_Params.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.ANCPath_Params_EndLoop:
                    {
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.ANCPathREF_Params:
                    {
                        // +2 reaches ANCFilter_Params.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.ANCPathREF_Params_EndLoop:
                    {
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }
                case SyncPCDevState.ANCFilter_Params:
                    {
                        // +2 reaches Audio3D_Params.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.ANCFilter_Params_EndLoop:
                    {
                        idx_ch = InitIdxChannel();
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.Audio3D_Params:
                    {
                        // +2 goes past the 3D-audio end-of-loop to SendGroupData.
                        state += 2;
                        Process();
                        break;
                    }

                case SyncPCDevState.Audio3D_Params_EndLoop:
                    {
                        // The channel bound is multiplied by 5.
                        SyncBlockData_EndLoop(ApplicationTab.audio3D, SyncPCDevState.Audio3D_Params, false, 5);
                        Process();
                        break;
                    }

                case SyncPCDevState.SendGroupData:
                    {
                        int lv = idx_lv;
                        // Group data for live memory idx_lv, with onlylv set by the dsplv rule.
                        // The sub-machine is given EndLoopLv_Data as its return step.
                        int onlylv = (init_data.dsplv == CommonDef.CURR_LIVE) ? idx_lv : init_data.dsplv;
                        device.StateMachine_SendGroupData_Init(lv, onlylv, -1, -1, init_data.group_list, opcode, (int)SyncPCDevState.EndLoopLv_Data, device);
                        break;
                    }

                case SyncPCDevState.EndLoopLv_Data:
                    {
                        idx_lv++;
                        // OnlyData never repeats the loop; its single pass ends here. Other modes
                        // go back to FirstEntryLoopLv_Data until stopLive.
                        if (idx_lv < init_data.stopLive && init_data.mode != SyncDevPCMode.mode_OnlyData)
                        {
                            state = (int)SyncPCDevState.FirstEntryLoopLv_Data;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.RestoreCurrLiveMem:
                    {
                        // The data loops selected other live memories on the device, so the
                        // current one is selected again. OnlyData skips this.
                        if (init_data.mode != SyncDevPCMode.mode_OnlyData)
                        {   //live_dsp no need to set currlivemem again
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision,
                                                                    nucore.CurrLiveAudio, nucore.CurrLiveMem,
                                                                    ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }
                // SOLNEREX only       
                case SyncPCDevState.HWPreset_FirstEntry: // skip SOLNEREX stuff if this part of the FW is too old
                    {
                        // Also skipped when the firmware has no live-data presets or the external
                        // hardware control is not valid. The skip lands on HWPreset_EndLoop, which
                        // still reselects the current live memory when the firmware is from
                        // HWPRESET on.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET) || !device.devinfo.fwInfo.bLiveDataPreset || !device.extHWctr.IsValid)
                        {
                            state = (int)SyncPCDevState.HWPreset_EndLoop;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            // Each preset block starts on the first channel and preset, with a
                            // zeroed selection rather than one computed by GetHWPresetPos.
                            hwpreset_curr_sel = new int[8];

                            // Presets are written through live-memory slot NumLiveMem, just past
                            // the range used by the live-memory loops.
                            idx_lv = device.NumLiveMem;

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, idx_lv,
                                                        ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendFIRIn:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        // Parameters for this channel at the current preset selection. If there
                        // are none, no FIR message is sent, but the custom and save steps still
                        // run.
                        FIRChannelParams par = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.firin) as FIRChannelParams;
                        if (par != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // The direction argument is 0 for this preset FIR.
                            MsgFactory.Create_SendFIRFilter(device.Protocol, device.FWRevision, 0, tmpsel, CommonDef.NUMCHDSP_MAX, par,
                                                            out msg, out length, out payload);

                            if (dsp_addr != 0)
                                ch_ref = -1;

                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();

                        break;
                    }

                case SyncPCDevState.HWPreset_SendFIRInCustom:
                    {
                        FIRFilterParams para = (FIRFilterParams)device.GetBlock(ApplicationTab.firin);
                        if (para != null)
                        {
                            int ch = idx_ch;
                            int swlv = idx_lv;
                            int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                            int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;

                            FIRChannelParams par = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.firin) as FIRChannelParams;
                            if (par != null)
                            {
                                if (par.bUseCustom != null && (bool)par.bUseCustom == true && par.custom.len > 0)
                                {
                                    bool[] ch_selector = new bool[ch + 1];
                                    ch_selector[ch] = true;
                                    // Custom coefficients go through the sub-machine, which is
                                    // given HWPreset_FIRIn_Save as its return step.
                                    device.StateMachine_SendFIRCustom_Init(device.Protocol, ApplicationTab.firin, -1, ch_selector, true, par, opcode, (int)SyncPCDevState.HWPreset_FIRIn_Save, device);
                                    break;
                                }
                            }

                            GoToNextStep();
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_FIRIn_Save:
                    {
                        // The save selector marks only this channel and goes in the first selector
                        // position of the save message. Each block uses its own position: EQ-in
                        // second, EQ-out third, delay-out fourth, gain-in fifth, crossover sixth,
                        // gain-out seventh and delay-in eighth.
                        ch_sel = new bool[idx_ch + 1];
                        ch_sel[idx_ch] = true;

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, ch_sel,
                                                            null, null, null, null, null, null, null,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_FIRIn_EndLoop:
                    {

                        // Moves to the next preset of this channel, or to preset 0 of the next
                        // channel. It returns false after the last channel, and the next block
                        // then starts from a clean selection.
                        if (HWPreset_UpdateIndex(ApplicationTab.firin))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendFIRIn;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            hwpreset_curr_sel = new int[8];
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendEQIn1:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        // All EQ bands are selected.
                        bool[] bandsel = new bool[CommonDef.NUMBAND_EQDSP];
                        for (int i = 0; i < bandsel.Length; i++)
                            bandsel[i] = true;
                        // The preset EQ is sent as a multi-band filter of the preset's own EQ
                        // type.
                        EQChannelParams para = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.eqin1) as EQChannelParams;
                        if (para != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendMultiEQFilter(device.Protocol, device.FWRevision, tmpsel, CommonDef.NUMCHDSP_MAX, bandsel, CommonDef.NUMBAND_EQDSP, ApplicationTab.eqin1,
                                                                para.curr_eq, para,
                                                                out msg, out length, out payload);
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);

                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_EQIn1_Save:
                    {
                        ch_sel = new bool[idx_ch + 1];
                        ch_sel[idx_ch] = true;

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The selector goes in the second position, the one used for EQ-in saves.
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, null,
                                                            ch_sel, null, null, null, null, null, null,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_EQIn1_EndLoop:
                    {

                        // EQ-in preset loop; its bound comes from GetBlockNumCh for eqin1.
                        if (HWPreset_UpdateIndex(ApplicationTab.eqin1))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendEQIn1;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            hwpreset_curr_sel = new int[8];
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendEQOut:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        bool[] bandsel = new bool[CommonDef.NUMBAND_EQDSP];
                        for (int i = 0; i < bandsel.Length; i++)
                            bandsel[i] = true;
                        // Uses the eqout1 tab only; the output EQ presets have no second tab.
                        EQChannelParams para = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.eqout1) as EQChannelParams;
                        if (para != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendMultiEQFilter(device.Protocol, device.FWRevision, tmpsel, CommonDef.NUMCHDSP_MAX, bandsel, CommonDef.NUMBAND_EQDSP, ApplicationTab.eqout1,
                                                                para.curr_eq, para,
                                                                out msg, out length, out payload);
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);

                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_EQOut_Save:
                    {
                        ch_sel = new bool[idx_ch + 1];
                        ch_sel[idx_ch] = true;

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The selector goes in the third position.
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, null,
                                                            null, ch_sel, null, null, null, null, null,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_EQOut_EndLoop:
                    {

                        if (HWPreset_UpdateIndex(ApplicationTab.eqout1))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendEQOut;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            hwpreset_curr_sel = new int[8];
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendDelayIn:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        // The delay time goes through the gain/delay message with the gain flag
                        // false and the input direction.
                        DelayChannelParams par = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.delayin) as DelayChannelParams;
                        if (par != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendGainDelay(device.Protocol, tmpsel, CommonDef.NUMCHDSP_MAX, par.delay_time, false, (int)FilterDirection.FILTER_INPUT,
                                                            out msg, out length, out payload);
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            // With no delay-in preset, +2 goes to HWPreset_DelayIn_EndLoop and
                            // skips the save step too.
                            state += 2;
                            Process();
                            break;
                        }

                        break;
                    }

                case SyncPCDevState.HWPreset_DelayIn_Save:
                    {
                        ch_sel = new bool[idx_ch + 1];
                        ch_sel[idx_ch] = true;

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The selector goes in the eighth position.
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, null,
                                                            null, null, null, null, null, null, ch_sel,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_DelayIn_EndLoop:
                    {

                        if (HWPreset_UpdateIndex(ApplicationTab.delayin))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendDelayIn;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            hwpreset_curr_sel = new int[8];
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendDelayOut:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        DelayChannelParams par = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.delayout) as DelayChannelParams;
                        if (par != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // Same message as delay-in, but with the output direction. A missing
                            // preset passes on to the save step.
                            MsgFactory.Create_SendGainDelay(device.Protocol, tmpsel, CommonDef.NUMCHDSP_MAX, par.delay_time, false, (int)FilterDirection.FILTER_OUTPUT,
                                                            out msg, out length, out payload);
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_DelayOut_Save:
                    {
                        ch_sel = new bool[idx_ch + 1];
                        ch_sel[idx_ch] = true;

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The selector goes in the fourth position.
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, null,
                                                            null, null, ch_sel, null, null, null, null,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_DelayOut_EndLoop:
                    {

                        if (HWPreset_UpdateIndex(ApplicationTab.delayout))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendDelayOut;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            hwpreset_curr_sel = new int[8];
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendGainIn:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        GainChannelParams par = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.gainin) as GainChannelParams;
                        if (par != null)
                        {
                            // The gain in dB becomes a linear factor 10^(gain/20), negated for
                            // phase inversion. For example, -20 dB gives 0.1, or -0.1 when
                            // inverted.
                            double gain = Math.Pow(10.0, par.gain / 20.0);
                            if (par.bPhaseInv)
                                gain *= -1.0;

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // The gain flag is true, with the input direction.
                            MsgFactory.Create_SendGainDelay(device.Protocol, tmpsel, CommonDef.NUMCHDSP_MAX, gain, true, (int)FilterDirection.FILTER_INPUT,
                                                            out msg, out length, out payload);
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_GainIn_Save:
                    {
                        ch_sel = new bool[idx_ch + 1];
                        ch_sel[idx_ch] = true;

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The selector goes in the fifth position.
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, null,
                                                            null, null, null, ch_sel, null, null, null,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_GainIn_EndLoop:
                    {

                        if (HWPreset_UpdateIndex(ApplicationTab.gainin))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendGainIn;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            hwpreset_curr_sel = new int[8];
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendGainOut:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        GainChannelParams par = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.gainout) as GainChannelParams;
                        if (par != null)
                        {
                            // Same dB-to-linear conversion and sign rule as gain-in.
                            double gain = Math.Pow(10.0, par.gain / 20.0);
                            if (par.bPhaseInv)
                                gain *= -1.0;

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendGainDelay(device.Protocol, tmpsel, CommonDef.NUMCHDSP_MAX, gain, true, (int)FilterDirection.FILTER_OUTPUT,
                                                            out msg, out length, out payload);
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_GainOut_Save:
                    {
                        ch_sel = new bool[idx_ch + 1];
                        ch_sel[idx_ch] = true;

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The selector goes in the seventh position.
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, null,
                                                            null, null, null, null, null, ch_sel, null,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_GainOut_EndLoop:
                    {

                        if (HWPreset_UpdateIndex(ApplicationTab.gainout))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendGainOut;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            hwpreset_curr_sel = new int[8];
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendXover_InitLoop:
                    {   // initialize loop for bands
                        // Crossover presets collect every output channel fed by a band into
                        // ch_sel, which is sized NumModOut.
                        int numOut = device.NumModOut;
                        ch_sel = new bool[numOut];
                        idx_iBand = 0;
                        GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_SendXover:
                    {
                        int ch = idx_ch;
                        XoverFilterParams para = device.GetBlock(ApplicationTab.xover) as XoverFilterParams;
                        if (para != null)
                        {
                            // Output channel of band idx_iBand of crossover channel ch, read from
                            // the map of nucore.CurrLiveMem; a negative value means the band feeds
                            // nothing.
                            idx_out_ch = para.GetOutMap(nucore.CurrLiveMem, ch).band_outch[idx_iBand];
                            if (idx_out_ch >= 0)
                            {
                                int ch_ref = idx_out_ch / CommonDef.NUMCHDSP_MAX;
                                XOVERChannelParams xpar = device.GetCurrentHWPreset(ch, hwpreset_curr_sel, ApplicationTab.xover) as XOVERChannelParams;
                                if (xpar != null)
                                {
                                    byte[] msg = null;
                                    int length = 0, payload = 0;
                                    // The filter goes to the output's position in its group, and
                                    // the group reference is kept only for position 0.
                                    MsgFactory.Create_SendXOVERFilter(device.Protocol, idx_out_ch % CommonDef.NUMCHDSP_MAX, xpar.bands[idx_iBand],
                                                                      ref msg, ref length, ref payload);

                                    if (idx_out_ch % CommonDef.NUMCHDSP_MAX != 0)
                                        ch_ref = -1;
                                    nucore.EnqueueMsg(device, opcode, 0,
                                                      msg, length, payload,
                                                      device.IDaddr,
                                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                                      ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                                }
                                else
                                    GoToNextStep();
                            }
                            else
                                GoToNextStep();
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.HWPreset_XoverBand_EndLoop:
                    {
                        // Marks the output just sent for the save. Bands continue while the index
                        // is below NumModOut and the current band had an output, so the first band
                        // without one ends the band loop.
                        if (idx_out_ch >= 0)
                            ch_sel[idx_out_ch] = true;
                        idx_iBand++;
                        int numOut = device.NumModOut;
                        if (idx_iBand < numOut && idx_out_ch >= 0)
                        {
                            state = (int)SyncPCDevState.HWPreset_SendXover;
                            Process();
                        }
                        else
                        {
                            idx_iBand = 0;
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_Xover_Save:
                    {
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // The selector, holding every output touched by the bands, goes in the
                        // sixth position.
                        MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel, null,
                                                            null, null, null, null, ch_sel, null, null,
                                                            out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_Xover_EndLoop:
                    {
                        // The selector is cleared for the next preset round. The band loop starts
                        // again at SendXover, with idx_iBand already back at 0.
                        Array.Clear(ch_sel,0, ch_sel.Length);
                        if (HWPreset_UpdateIndex(ApplicationTab.xover))
                        {
                            state = (int)SyncPCDevState.HWPreset_SendXover;
                            Process();
                        }
                        else
                        {
                            idx_ch = InitIdxChannel();
                            idx_i = 0;
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_EndLoop:
                    {
                        // Reselects the current live memory after the preset slot was used.
                        // Firmware before HWPRESET sends nothing.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET))
                        {
                            GoToNextStep();
                        }
                        else
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, nucore.CurrLiveMem,
                                                        ref msg, ref length, ref payload);

                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        break;
                    }

                case SyncPCDevState.HWPreset_SendSelection:
                    {
                        // Needs firmware from HWPRESET on and a valid external hardware control.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET) || !device.extHWctr.IsValid)
                        {
                            GoToNextStep();
                            break;
                        }

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        // Sends the current preset position from extHWctr.curr_pos.
                        MsgFactory.Create_SendCurrSelHWPreset(device.Protocol, device.extHWctr.curr_pos, false, false, out msg, out length, out payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                          msg, length, payload,
                                          device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                          -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }

                case SyncPCDevState.HWPreset_SendAsteriskPos:
                    {
                        // Needs firmware from SOLNEREX_VCB_phase2 on and a valid external control.
                        // The message is queued with asynchronous all-message mode off.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase2) || !device.extHWctr.IsValid)
                        {
                            GoToNextStep();
                            break;
                        }

                        byte[] msg = null;
                        int length = 0, payload = 0;
                        MsgFactory.Create_SetAsteriskCBPos(device.count_msg, device.extHWctr.bAsteriskOn, ref msg, ref length, ref payload);
                        nucore.EnqueueMsg(device, opcode, 0,
                                            msg, length, payload,
                                            device.IDaddr,
                                              new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                            -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        break;
                    }


                case SyncPCDevState.DisableAsyncComm:
                    {
                        // Turns off what EnableAsyncComm turned on, using the same
                        // queued-or-advance rule.
                        if (device.DevMsg_EnableAsyncComm(false, opcode) == ErrorLog.MSGNOTQUEUED)
                        {
                            GoToNextStep();
                        }
                        break;
                    }

                case SyncPCDevState.RestartStreaming:
                    {
                        // Restarts only when streaming was on at Init.
                        if (init_data.bRestartStreaming)
                        {
                            device.DevMsg_StartStreaming(opcode);
                        }
                        else
                            GoToNextStep();
                        break;
                    }

                case SyncPCDevState.EndSuccess:
                    {
                        // release device from wizard-synchronized state
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.ENDSYNCMSG))
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // The connection-flag message is queued, and End runs at once without
                            // waiting for its reply.
                            MsgFactory.Create_SendConnectionFlag(device.Protocol, device.FWRevision, false, true, out msg, out length, out payload);
                            nucore.EnqueueMsg(device, opcode, 0,
                                                  msg, length, payload,
                                                  device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                                  -1, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        End(ErrorLog.SUCCESS);
                        break;
                    }
            }
        }

        /// <summary>
        /// Queues the parameter message for block tab at channel idx_ch of live memory idx_lv. It
        /// returns false after queueing, leaving state for the caller to wait on. It returns true
        /// after moving state itself: +2 past the end-of-loop when the block or the channel
        /// parameters are missing or the tab sends nothing here, or +1 into the end-of-loop for
        /// phaseinv. The caller must then call Process. Tabs that reach default return false
        /// without sending or moving.
        /// </summary>
        private bool SyncBlockData(ApplicationTab tab)
        {
            GenericBlockParams para = device.GetBlock(tab);
            if (para == null)
            {
                state += 2;
                return true;
            }

            switch (tab)
            {
                case ApplicationTab.eqin1:
                case ApplicationTab.eqout1:
                case ApplicationTab.eqout2:
                case ApplicationTab.eqin2:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        bool[] bandsel = new bool[CommonDef.NUMBAND_EQDSP];
                        for (int i = 0; i < bandsel.Length; i++)
                            bandsel[i] = true;
                        // Custom 15-band EQ types use the custom EQ message, which carries ch_ref
                        // itself. Every other type goes as a multi-band filter with all bands
                        // selected.
                        EQChannelParams para2 = (EQChannelParams)((EQFilterParams)para).GetParams(swlv, ch);
                        if (para2 != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            PayloadVerMan msg_ver = PayloadVerMan.Standard;
                            if (para2.curr_eq == EQType.Cust15_Cascade || para2.curr_eq == EQType.Cust15_Parallel)
                            {
                                MsgFactory.Create_SendEQCustom(device.Protocol, device.FWRevision, device.count_msg, tab, tmpsel, ch_ref, para2.customeq,
                                                               ref msg, ref length, ref payload, ref msg_ver);
                            }
                            else
                            {
                                MsgFactory.Create_SendMultiEQFilter(device.Protocol, device.FWRevision, tmpsel, CommonDef.NUMCHDSP_MAX, bandsel, CommonDef.NUMBAND_EQDSP, tab,
                                                                    para2.curr_eq, para2,
                                                                    out msg, out length, out payload);
                            }
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, msg_ver,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1,
                                              DevicePauseStreaming.Nope, DropDebugTime);

                        }
                        else
                        {
                            state += 2;
                            return true;
                        }

                        break;
                    }

                case ApplicationTab.delayin:
                case ApplicationTab.delayout:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        DelayChannelParams para2 = (DelayChannelParams)((DelayParams)para).GetParams(swlv, ch);
                        if (para2 != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            // The delay message uses the block's direction. After it is built, the
                            // sent delay is recorded in dsp_value.
                            MsgFactory.Create_SendGainDelay(device.Protocol, tmpsel, CommonDef.NUMCHDSP_MAX, para2.delay_time, false, para.direction,
                                                            out msg, out length, out payload);
                            para2.dsp_value = para2.delay_time;
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            state += 2;
                            return true;
                        }
                        break;
                    }

                case ApplicationTab.gainin:
                case ApplicationTab.gainout:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        GainChannelParams para2 = (GainChannelParams)((GainParams)para).GetParams(swlv, ch);
                        if (para2 != null)
                        {
                            // The dB gain becomes a linear factor, negated for phase inversion;
                            // for example, 0 dB gives 1.0, or -1.0 when inverted.
                            double gain = Math.Pow(10.0, para2.gain / 20.0);
                            if (para2.bPhaseInv)
                                gain *= -1.0;

                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendGainDelay(device.Protocol, tmpsel, CommonDef.NUMCHDSP_MAX, gain, true, para.direction,
                                                            out msg, out length, out payload);
                            // dsp_value records the dB gain, not the linear factor that was sent.
                            para2.dsp_value = para2.gain;
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            state += 2;
                            return true;
                        }
                        break;
                    }


                case ApplicationTab.perceptout:
                case ApplicationTab.perceptin:
                    {
                        //Nothing to do dynamic process
                        state += 2;
                        return true;
                    }
                case ApplicationTab.phaseinv:
                    {
                        state += 1;
                        return true;
                    }

                case ApplicationTab.limiter:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        int ch_ref = -1;
                        int dsp_ch = ch;
                        // Limiter grouping depends on firmware. Before ADVLIMITER the channel is
                        // split into group and position under the usual rule. From ADVLIMITER on,
                        // the full channel is sent and the reference is always -1.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.ADVLIMITER))
                        {
                            ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                            dsp_ch = ch % CommonDef.NUMCHDSP_MAX;
                        }
                        byte[] msg = null;
                        int length = 0, payload = 0;
                        PayloadVerMan msg_ver = PayloadVerMan.Standard;
                        LimiterChannelParams para2 = (LimiterChannelParams)((LimiterParams)para).GetParams(swlv, ch);
                        if (para2 != null)
                        {
                            MsgFactory.Create_SendSingleLimiter(device.Protocol, device.FWRevision, swlv, device.count_msg, dsp_ch, para2,
                                                                out msg, out length, out payload, out msg_ver);
                            if (dsp_ch != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, msg_ver,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            state += 2;
                            return true;
                        }
                        break;
                    }

                case ApplicationTab.multilim:
                    {
                        state += 2;
                        return true;
                    }

                case ApplicationTab.compressor:
                    {
                        state += 2;
                        return true;
                    }

                case ApplicationTab.eqdyn:
                    {
                        state += 2;
                        return true;
                    }

                case ApplicationTab.firout:
                case ApplicationTab.firin:
                    {
                        int ch = idx_ch;
                        int swlv = idx_lv;
                        // The FIR direction is taken from the tab.
                        int direction = device.GetDirectionFromTab(tab, false);
                        int ch_ref = ch / CommonDef.NUMCHDSP_MAX;
                        int dsp_addr = ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmpsel = new bool[CommonDef.NUMCHDSP_MAX];
                        tmpsel[dsp_addr] = true;
                        FIRChannelParams para2 = (FIRChannelParams)((FIRFilterParams)para).GetParams(swlv, ch);
                        if (para2 != null)
                        {
                            byte[] msg = null;
                            int length = 0, payload = 0;
                            MsgFactory.Create_SendFIRFilter(device.Protocol, device.FWRevision, direction, tmpsel, CommonDef.NUMCHDSP_MAX, para2,
                                                            out msg, out length, out payload);
                            if (dsp_addr != 0)
                                ch_ref = -1;
                            nucore.EnqueueMsg(device, opcode, 0,
                                              msg, length, payload,
                                              device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                              ch_ref, -1, DevicePauseStreaming.Nope, DropDebugTime);
                        }
                        else
                        {
                            state += 2;
                            return true;
                        }
                        break;
                    }

                case ApplicationTab.iir:
                    {
                        state += 2;
                        return true;
                    }

                case ApplicationTab.vbass:
                    {
                        state += 2;
                        return true;
                    }

                case ApplicationTab.nmasking:
                    {
                        state += 2;
                        return true;
                    }

                case ApplicationTab.anc:
                    {
                        state += 2;
                        return true;
                    }

                case ApplicationTab.audio3D:
                    {
                        state += 2;
                        return true;
                    }

                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Advances the channel or page loop of block tab, sets state and always returns true. The
        /// bound is NumModIn or NumModOut for tabs in the device's light list, otherwise the
        /// classic counts, chosen by the block's direction, multiplied by n_molt and capped by
        /// stopCh. On exit it resets idx_pg and idx_ch and steps state past the end-of-loop; a
        /// missing block exits at once. For example, 6 input modules with n_molt 1 and stopCh -1
        /// give channels 0 to 5, then state++.
        /// </summary>
        private bool SyncBlockData_EndLoop(ApplicationTab tab, SyncPCDevState loop_state,
                                           bool bLoopOnPages = false, int n_molt = 1)
        {
            int maxch = 0;

            GenericBlockParams para = this.device.GetBlock(tab);
            if (para != null)
            {
                if (device.IsBlockTabInLightList(tab))
                {
                    if (para.direction == (int)FilterDirection.FILTER_INPUT)
                        maxch = device.NumModIn;
                    else
                        maxch = device.NumModOut;
                }
                else
                {
                    if (para.direction == (int)FilterDirection.FILTER_INPUT)
                        maxch = device.NumModInClassic;
                    else
                        maxch = device.NumModOutClassic;
                }

                if (bLoopOnPages)
                {
                    // Page mode: there are ceil(maxch / NUMCHDSP_MAX) pages, or 0 on firmware
                    // before _16CHANNEL, and stopCh does not apply.
                    idx_pg++;
                    int pages = (int)Math.Ceiling((double)maxch / (double)CommonDef.NUMCHDSP_MAX);
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                        pages = 0;
                    if (idx_pg < pages)
                    {
                        state = (int)loop_state;
                    }
                    else
                    {
                        idx_pg = 0;
                        idx_ch = InitIdxChannel();
                        state++;
                    }
                }
                else
                {
                    idx_ch++;
                    // Channel mode: with n_molt 5 and 4 modules, the loop runs channels 0 to 19.
                    if (idx_ch < GetMaxChannel(maxch * n_molt))
                    {
                        state = (int)loop_state;
                    }
                    else
                    {
                        idx_pg = 0;
                        idx_ch = InitIdxChannel();
                        state++;
                    }
                }
            }
            else
            {
                idx_pg = 0;
                idx_ch = InitIdxChannel();
                state++;
            }
            return true;
        }

        /// <summary>
        /// Reports the outcome and undoes the run's side effects. It also runs for the early exits
        /// in Init. It always returns SUCCESS and passes err on to the base End.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            // Only a run without a return opcode stops the wait bar.
            if (retstate.opcode == 0)
                device.waitbar.StopWaitBar();

            // Any result other than SUCCESS marks the last reconnection as failed.
            device.devinfo.rcxn_flag.bLastReconnectionFailed = (err != ErrorLog.SUCCESS);
            if (init_data.mode != SyncDevPCMode.mode_OnlyConfig)
            {   //for speedup, no needed connection data is updated
                // Except in OnlyConfig, the device is marked synced, and an Inconsistent gender,
                // such as the one InitSync sets, goes back to Real.
                device.devinfo.IsSync = true;
                device.devinfo.bWaitFirstSync = false;
                if (device.Gender == DeviceGender.Inconsistent)
                {   //fix bad compression if it exists
                    device.devinfo.Gender = DeviceGender.Real;
                    device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                }
            }
            // The log carries the return opcode when there is one, otherwise this machine's
            // opcode.
            device.DevMsg_SendSWLog((int)Opcode.SW_SYNCDEVEVENT_END, (int)err, (int)((retstate.opcode == 0) ? opcode : retstate.opcode));
            // The display is always unfrozen, even when FreezeDisplay was never reached.
            device.DevMsg_SendFreezeDisplay(false, 0);
            // Keep-alive is only re-enabled when Init's call reported that it had been disabled.
            if (bRestartKeepAlive)
                device.DisableKeepAlive(false, opcode); //enable it again
            if (init_data.bShowInEventView)
            {
                // The first four bytes of the communication address are read as a 32-bit value for
                // the log entry.
                uint u32addr = BitConverter.ToUInt32(device.devinfo.comm_info.Address, 0);
                nucore.logman.Log((uint)Opcode.SW_SYNCDEVEVENT_END, device.SN, (uint)err, (byte)0, (int)u32addr, 0, 0, device.IDaddr, device.devinfo.Name, null);
            }

            if (device.IsCurrent)
                nucore.MainWin.UpdateMainGUI(true);

            // The sync-end notice goes to the main window for every result.
            nucore.MainWin.WizardIdent_SendSyncEnd();

            base.End(err);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Moves idx_i to the next preset of channel idx_ch. Past that channel's GetNumHWPreset
        /// count, it moves to preset 0 of the next channel, up to GetBlockNumCh(tab) capped by
        /// stopCh. When it continues, hwpreset_curr_sel is recomputed from the used list of the new
        /// position. For example, a channel with 2 presets goes from idx_i 0 to 1 and continues,
        /// then from 1 to 2, which wraps to the next channel at preset 0. A channel reached this
        /// way gets one round even if its count is 0.
        /// </summary>
        private bool HWPreset_UpdateIndex(ApplicationTab tab)
        {
            bool bret = false;

            idx_i++;
            int numHP = device.GetNumHWPreset(idx_ch, tab);
            if (idx_i >= numHP)
            {
                idx_i = 0;
                idx_ch++;
                if (idx_ch < GetMaxChannel(device.GetBlockNumCh(tab)))
                {
                    bret = true;
                }
                else
                {
                    bret = false; // No more hw presets
                }
            }
            else
                bret = true;

            if (bret)
            {
                // The selection is only recomputed when the loop continues; after the last channel
                // it keeps its old value.
                bool[] list = device.GetHWPresetUsedList(idx_ch, tab);
                device.GetHWPresetPos(idx_i, list, hwpreset_curr_sel);
            }

            return bret;
        }
    }
}
