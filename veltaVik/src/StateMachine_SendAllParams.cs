/*
 * Pushes a device's full parameter set to the hardware as a chain of request and reply steps,
 * handling one SendAllParamsState per Process call. Init picks the entry point: with bFromUpdaFW
 * set it first reads the input group list and reconciles group data, otherwise it starts at
 * SendAllParams_FirstEntry. Most states build a message with MsgFactory, enqueue it and return,
 * and the reply re-enters Process at the following state. States that only branch set state and
 * call Process recursively. idx_ch, idx_lv, idx_i, idx_j and hwpreset_curr_sel carry loop
 * positions between calls, so each stage resets them on entry or on exit. End stops the wait bar,
 * marks the device synced and, on the bFromUpdaFW path, reports completion.
 */
using Shared;
using System;
using System.Windows;
using CommonDefLibrary;
using veltaVik.DataBlocks;
using veltaVik.DataManager.StateMachine;

namespace veltaVik
{
    /// <summary>
    /// Holds its own loop cursors next to the inherited state, idx_ch and idx_lv. Init reallocates
    /// bNeedGainInc and, on the bFromUpdaFW path, the group tables; every other cursor is reset by
    /// the stage that uses it.
    /// </summary>
    public class StateMachine_SendAllParams : StateMachineManager
    {
        /// <summary>
        /// Set by Init. It chooses the group-reconciliation entry path, decides in SendFinalize
        /// whether the finalize sub-machine runs, and decides in End whether the device list is
        /// refreshed and the completion message is shown.
        /// </summary>
        bool bFromUpdaFW;
        /// <summary>
        /// Current position of the external hardware switches while a preset loop runs. Only
        /// entries 0 to 2 are read or stepped. Each loop replaces the array with a fresh zeroed one
        /// before and after use, so no stage inherits another stage's position.
        /// </summary>
        int[] hwpreset_curr_sel = new int[8];

        /// <summary>
        /// States in run order. Many are reached only by moving one value forward, either after a
        /// reply or through GoToNextStep, and InitGroupParamsLoop reaches GroupParams_LastEntry as
        /// EndGroupParamsLoop + 1. Inserting or reordering members therefore changes the control
        /// flow. Blocks are bracketed by FirstEntry and LastEntry states; a FirstEntry that finds
        /// its stage does not apply jumps straight to its LastEntry.
        /// </summary>
        private enum SendAllParamsState
        {
            /// <summary>
            /// Used only when bFromUpdaFW is set; ReturnGroupList is never assigned directly and
            /// follows this state once the request is answered.
            /// </summary>
            ReqGroupList,
            ReturnGroupList,
            InitGroupParamsLoop,
            ReqGroupData,
            ReturnGroupData,
            SendGroupData,
            EndGroupParamsLoop,
            GroupParams_LastEntry,

            /// <summary>
            /// Entry point when bFromUpdaFW is false, and where the group block ends up after
            /// GroupParams_LastEntry.
            /// </summary>
            SendAllParams_FirstEntry,
            SetHWFix,
            MuteUnused_SetMute,
            ConfigID_Check,
            SendStandby_Params,

            SendLimiter_FirstEntry,
            SendLimiter_SWBypass,
            SendLimiter_HWBypass,
            SendLimiter_ReqAmpliUserInfo,
            SendLimiter_SetLoadVal,
            SendLimiter_HWParams,
            SendLimiter_EndLoop,
            SendLimiter_LastEntry,

            OutCodec_FirstEntry,
            OutCodec_SetCodecGain,
            OutCodec_EndLoopCodec,
            OutCodec_GetOutModuleGain,
            OutCodec_SetOutModuleGain,
            OutCodec_EndLoopModule,
            OutCodec_LastEntry,

            OutCodecSat_FirstEntry,
            OutCodecSat_GetOutModuleGain,
            OutCodecSat_SetOutModuleGain,
            OutCodecSat_EndLoopModule,
            OutCodecSat_LastEntry,

            HWPresetFIR_FirstEntry,
            HWPresetFIR_SendFIRIn,
            HWPresetFIR_SendFIRInCustom,
            HWPresetFIR_Preset_Save,
            HWPresetFIR_Preset_EndLoop,
            HWPresetFIR_LastEntry,

            HWPresetGainIn_FirstEntry,
            HWPresetGainIn_InitLiveMem,
            HWPresetGainIn_InitLoop,
            HWPresetGainIn_ReqGainIn,
            HWPresetGainIn_ReturnGainIn,
            HWPresetGainIn_SetGainIn,
            HWPresetGainIn_Preset_Save,
            HWPresetGainIn_Preset_EndLoop,
            HWPresetGainIn_LastEntry,

            LinPolaraty_FirstEntry,
            LinPolaraty_ReqXoverPolarity,
            LinPolaraty_ReturnXoverPolarity,
            LinPolaraty_SetXoverPolarity_AudioLV,
            LinPolaraty_SetXoverPolarity_HWPreset_FirstEntry,
            LinPolaraty_SetXoverPolarity_HWPreset_Set,
            LinPolaraty_SetXoverPolarity_HWPreset_Save,
            LinPolaraty_SetXoverPolarity_HWPreset_EndLoop,
            LinPolaraty_XoverPolarity_EndLoop,

            LinPolaraty_HWPresetFIR_FirstEntry,
            LinPolaraty_HWPresetFIR_SendFIRIn,
            LinPolaraty_HWPresetFIR_SendFIRInCustom,
            LinPolaraty_HWPresetFIR_Preset_Save,
            LinPolaraty_HWPresetFIR_Preset_EndLoop,
            LinPolaraty_HWPresetFIR_LastEntry,
            LinPolaraty_LastEntry,

            /// <summary>
            /// Reached after the polarity stages. ConfigID_Check jumps past it to SendFinalize when
            /// the device's config ID is not older than the GUI's.
            /// </summary>
            ConfigID_Update,
            SendFinalize,
            EndSuccess,

            /// <summary>
            /// By enum rules its value equals the count of the states before it; no case handles
            /// it.
            /// </summary>
            NumState,
        }

        /// <summary>
        /// Slot index into the current input channel's group ID list during the group loop. It runs
        /// from 0 to NUMDEVGROUP_MAX - 1 and wraps to 0 whenever idx_ch advances.
        /// </summary>
        int idx_i = 0;
        /// <summary>
        /// Index of the first PEQ filter asked for in the current group-data read. It grows by 5
        /// per reply until it reaches the family's PEQ count.
        /// </summary>
        int idx_j = 0;
        /// <summary>
        /// Group ID list of the input channel being scanned, taken from device.GetGroupList; null
        /// means that channel has no list and is skipped.
        /// </summary>
        int[] group_IDs = null;

        /// <summary>
        /// Per-input-channel tables with NUMDEVGROUP_MAX slots each, allocated only on the
        /// bFromUpdaFW path. An ID of -1 marks an empty slot.
        /// </summary>
        int[][] tmp_IDs = null;
        string[][] tmp_groups_label = null;
        uint[][] tmp_groups_color = null;

        /// <summary>
        /// Model returned by device.SetSOLNEREXModel in Init. It is used by the codec, limiter and
        /// gain-in stages; the mute, config ID and polarity stages test device.HEDDdevModel
        /// instead.
        /// </summary>
        SOLNEREXModel model;
        /// <summary>
        /// One flag per output module. OutCodec_SetCodecGain sets it for each pin whose codec gain
        /// it lowered to -6 dB, and OutCodec_GetOutModuleGain reads back and raises only the module
        /// gain of flagged channels.
        /// </summary>
        bool[] bNeedGainInc;

        /// <summary>
        /// Crossover band of the channel being corrected. LinPolaraty_ReturnXoverPolarity parses
        /// it, and it is kept as a field because the AudioLV and HW preset send states run after
        /// later replies and reuse it.
        /// </summary>
        XOVERBandParams tmpXOBandParams;

        public StateMachine_SendAllParams(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode) { }

        /// <summary>
        /// Returns SUCCESS at once for virtual and admin devices, so no wait bar starts and End is
        /// never reached. Otherwise it prepares the per-run fields, starts the wait bar and runs
        /// Process once; everything after that runs as replies arrive. The return value is SUCCESS
        /// on every path and does not tell how the run ends.
        /// </summary>
        public ErrorLog Init(bool _bFromUpdaFW, Window hWnd, StateMachineReturnState _state)
        {
            if (device.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;
            if (device.Gender == DeviceGender.AdminDevice)    return ErrorLog.SUCCESS;

            Init(hWnd, _state, 254000);

            // Sized by NumModOut, so every flag starts false. OutCodec_SetCodecGain walks
            // NumPinOut and guards the index against this length.
            bNeedGainInc = new bool[device.NumModOut];

            bFromUpdaFW = _bFromUpdaFW;
            model = device.SetSOLNEREXModel(false);

            // Cleared at the start. The codec stages raise it on PS110C models, and End clears it
            // again.
            nucore.MainWin.NeedBassWarning = false;

            // Stopped in End.
            device.waitbar.StartWaitBar();

            // Later stages read and set flags on new_params, such as bStandbyDefParams_onDevice,
            // bFIR_onDevice and bOutCodecGainOK. When it is not valid, CopyNewParamsFromCurrent is
            // called first.
            if (!device.new_params.bValid)
                nucore.CopyNewParamsFromCurrent(device);

            if (bFromUpdaFW)
            {
                tmp_IDs          = new int[device.NumModIn][];
                tmp_groups_label = new string[device.NumModIn][];
                tmp_groups_color = new uint[device.NumModIn][];
                for (int i = 0; i < device.NumModIn; i++)
                {
                    tmp_IDs[i]          = new int[CommonDef.NUMDEVGROUP_MAX];
                    tmp_groups_label[i] = new string[CommonDef.NUMDEVGROUP_MAX];
                    tmp_groups_color[i] = new uint[CommonDef.NUMDEVGROUP_MAX];
                    for (int j = 0; j < CommonDef.NUMDEVGROUP_MAX; j++)
                    {
                        tmp_IDs[i][j]          = -1;
                        tmp_groups_label[i][j] = string.Empty;
                        // Parse_GetGroupList later fills IDs and labels but receives no colors, so
                        // every color stays at this default value when handed to AddGroups.
                        tmp_groups_color[i][j] = 0xFF2D9948;
                    }
                }
                // Group reconciliation runs first and reaches SendAllParams_FirstEntry through
                // GroupParams_LastEntry.
                state = (int)SendAllParamsState.ReqGroupList;
            }
            else
                state = (int)SendAllParamsState.SendAllParams_FirstEntry;


            // Runs the entry state synchronously. States that only branch chain on through
            // recursive Process calls until one enqueues a message or starts a sub-machine.
            Process();
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Handles the current state once. rcvd and len carry the reply to the message enqueued by
        /// the previous state; only the Return*, SetLoadVal and Set*ModuleGain states read them,
        /// and recursive calls pass none. Each case ends in one of three ways: enqueue and break to
        /// wait, hand over to a device sub-machine that returns at a given state, or change state
        /// and recurse.
        /// </summary>
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            SendAllParamsState curr_state = (SendAllParamsState)state;

            switch (curr_state)
            {
                // Asks for the group list of input channel idx_ch in bank idx_lv. Only this one
                // channel is requested before ReturnGroupList processes all channels.
                case SendAllParamsState.ReqGroupList:
                {
                    // Splits the flat channel index into a DSP number and a channel within that
                    // DSP. Example with NUMCHDSP_MAX = 4 and idx_ch = 5: DSP 1, channel 1.
                    int tmp_dsp = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh = idx_ch % CommonDef.NUMCHDSP_MAX;

                    byte[] req_payload = null; int req_size = 0; int req_paylen = 0;
                    MsgFactory.Create_GetGroupList(idx_lv, tmp_modCh, ref req_payload, ref req_size, ref req_paylen);
                    // Only channel 0 of a DSP addresses the message to that DSP; other channels
                    // pass -1. The per-channel requests below follow the same rule.
                    if (tmp_modCh != 0) tmp_dsp = -1;

                    // Requests whose reply is parsed in the next state all pass false as the first
                    // AsyncModeMan flag. Most writes pass device.devinfo.async.bAllMsg there
                    // instead.
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, req_payload, req_size, req_paylen, device.IDaddr,
                                      new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                                      tmp_dsp, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.ReturnGroupList:
                {
                    // The reply fills only the row of the channel that was requested. The other
                    // rows keep the -1 IDs set in Init.
                    int tmp_lv = idx_lv; int tmp_ch = idx_ch;
                    MsgParser.Parse_GetGroupList(rcvd, len, tmp_IDs[tmp_ch], tmp_groups_label[tmp_ch]);
                    // Copies the parsed IDs into the device's own list for this bank and channel
                    // when that list exists, so InitGroupParamsLoop, which reads
                    // device.GetGroupList, sees them.
                    if (device.GetGroupList(tmp_lv, tmp_ch) != null)
                    {
                        for (int j = 0; j < CommonDef.NUMDEVGROUP_MAX;  j++)
                            device.GetGroupList(tmp_lv, tmp_ch)[j] = tmp_IDs[tmp_ch][j];
                    }

                    // AddGroups is called for every input channel, and bOK becomes true if any
                    // call returns true. The loop never stops early, so each channel's groups are
                    // offered.
                    bool bOK = false;
                    for (int j = 0; j < device.NumModIn; j++) 
                        bOK |= nucore.AddGroups(device, j, tmp_IDs[j], tmp_groups_label[j], tmp_groups_color[j]);
                    
                    // Resets the cursors the group loop shares; idx_pg is only reset here.
                    idx_pg = 0; idx_ch = 0;
                    idx_i  = 0;
                    // Firmware below the SOLNEREX_VCB revision skips group data entirely, even
                    // when groups were added.
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
                    {
                        state = (int)SendAllParamsState.GroupParams_LastEntry;
                        Process(); return;
                    }

                    // With no groups added there is nothing to reconcile.
                    if (bOK)
                    {
                        state = (int)SendAllParamsState.InitGroupParamsLoop;
                        Process(); return;
                    }

                    state = (int)SendAllParamsState.GroupParams_LastEntry;
                    Process(); return;
                }

                case SendAllParamsState.InitGroupParamsLoop:
                {
                    // Finds the next non-empty group slot from the current idx_ch and idx_i
                    // onward. Example: a list [-1, 7, ...] with idx_i = 0 stops at idx_i = 1 with
                    // ID 7. A null list, or a run of negative IDs to the end, moves to the next
                    // channel. Past the last input channel the scan ends with idx_i =
                    // NUMDEVGROUP_MAX and bSkipState false.
                    group_IDs = device.GetGroupList(idx_lv, idx_ch);
                    // idx_j is reset so the read of the found group starts at filter 0.
                    bool bSkipState = true; idx_j = 0;
                    while (group_IDs == null || group_IDs[idx_i] < 0)
                    {
                        idx_i++;
                        if (idx_i >= CommonDef.NUMDEVGROUP_MAX)
                        {
                            idx_i = 0; idx_ch++;
                            if (idx_ch < device.NumModIn)
                                group_IDs = device.GetGroupList(idx_lv, idx_ch);
                            else
                            {
                                idx_i = CommonDef.NUMDEVGROUP_MAX; bSkipState = false; break;
                            }                                
                        }
                    }
                    // A group whose GroupParams entry is marked in sync for this bank is pushed to
                    // the device. Any other group is read back from the DSP instead, and a group
                    // with no matching GroupParams entry is read back too.
                    if (bSkipState)
                    {
                        bSkipState = false;
                        foreach (GroupParams td in nucore.GroupsList)
                        {
                            if (td.ID == group_IDs[idx_i] && td.bSync[idx_lv])
                            {
                                bSkipState = true; break;
                            }
                        }
                        if (bSkipState)
                        {
                            state = (int)SendAllParamsState.SendGroupData;
                            Process(); return;
                        }

                        state = (int)SendAllParamsState.ReqGroupData;
                        Process(); return;
                    }
                    
                    // EndGroupParamsLoop would advance idx_i once more, so it is not run; state
                    // goes one past it instead.
                    state = (int)SendAllParamsState.EndGroupParamsLoop;
                    state++; // GroupParams_LastEntry
                    Process();
                    break;
                }

                case SendAllParamsState.ReqGroupData:
                {
                    // Asks for one chunk of the group's data starting at filter idx_j. The factory
                    // also returns the payload version, which is passed on to EnqueueMsg.
                    byte[] request_payload = null; int request_payload_size = 0; int payload_length_of_request = 0; PayloadVerMan request_payload_version = 0;
                    MsgFactory.Create_GetGroupDataFromDSP(device.FWRevision, device.count_msg, 
                                                          idx_lv, group_IDs[idx_i], idx_j, 
                                                          ref request_payload, ref request_payload_size, ref payload_length_of_request, ref request_payload_version);
                    nucore.EnqueueMsg(device, opcode, request_payload_version, request_payload, request_payload_size, payload_length_of_request, device.IDaddr, 
                                      new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false), 
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.ReturnGroupData:
                {
                    // The PEQ count depends on the product family, not on the device model.
                    int numeq = GroupParams.GetNumPEQ(nucore.man.ID_Family);
                    GroupPresetParams tmp = new GroupPresetParams(numeq);

                    uint tmpColor = 0xFF2D9948;
                    MsgParser.Parse_GetGroupDataFromDSP(device.FWRevision, rcvd, len, ref tmp, ref tmpColor);

                    if (idx_j == 0) // For mute and bypass, we use the data sent by Go2Preset
                    {
                        tmp.bBypass      = false;
                        tmp.bEnableDELAY = true;
                    }

                    // Only the first GroupParams with the matching ID is updated. The first chunk
                    // (idx_j 0) replaces that group's whole parameter set for this bank; later
                    // chunks copy only the filter block starting at idx_j.
                    foreach (GroupParams td in nucore.GroupsList)
                    {
                        if (td.ID == group_IDs[idx_i])
                        {
                            if (idx_j == 0)
                            {
                                td.CopyFrom(idx_lv, tmp);
                                break;
                            }
                            else
                            {
                                td.CopyBlockFilter(idx_lv, tmp, idx_j);
                                break;
                            }
                        }
                    }

                    // Each reply carries five filters. Example with numeq = 12: reads start at 0,
                    // 5 and 10, then idx_j becomes 15 and the group is done. With numeq of 5 or
                    // less one read covers the group.
                    idx_j += 5;
                    if (idx_j < numeq)
                        state = (int)SendAllParamsState.ReqGroupData;
                    else
                        state = (int)SendAllParamsState.EndGroupParamsLoop;
                    Process();
                    break;
                }

                case SendAllParamsState.SendGroupData:
                    // Hands over to the device's SendGroupData sub-machine, which resumes this one
                    // at EndGroupParamsLoop; idx_lv is passed for both bank arguments.
                    device.StateMachine_SendGroupData_Init(idx_lv, idx_lv, idx_ch, group_IDs[idx_i], nucore.GroupsList, opcode, (int)SendAllParamsState.EndGroupParamsLoop, device);
                    break;

                case SendAllParamsState.EndGroupParamsLoop:
                    // Next slot on the same channel, then the next input channel, so every slot of
                    // every channel is visited once.
                    idx_i++;
                    if (idx_i < CommonDef.NUMDEVGROUP_MAX)
                    {
                        state = (int)SendAllParamsState.InitGroupParamsLoop;
                        Process(); return;
                    }
                    idx_i = 0; idx_ch ++;
                    if (idx_ch < device.NumModIn)
                    {
                        state = (int)SendAllParamsState.InitGroupParamsLoop;
                        Process(); return;
                    }
                    // idx_ch goes back to 0 for the stages that follow.
                    idx_ch = 0;
                    GoToNextStep();
                    break;

                // Pass-through marking the end of the group block; it is also the jump target when
                // group reconciliation is skipped.
                case SendAllParamsState.GroupParams_LastEntry:
                    GoToNextStep();
                    break;

                case SendAllParamsState.SendAllParams_FirstEntry:
                    GoToNextStep();
                    break;

                case SendAllParamsState.SetHWFix:
                {
                    // Acts only when a pending HW value exists and differs from the board's
                    // revision. The pending value is cleared right after the sub-machine starts,
                    // so a later run does not send it again. The sub-machine resumes this one at
                    // MuteUnused_SetMute.
                    bool bOK = true;
                    if (device.new_HWFixValue.HasValue && device.new_HWFixValue.Value != device.devinfo.boardInfo.HWFix_Revision)
                    {
                        bOK = false;
                        device.StateMachine_SetHWFixRevision_Init(device.new_HWFixValue, true, true, ref_hWnd, opcode, (int)SendAllParamsState.MuteUnused_SetMute, device);
                        device.new_HWFixValue = null;
                    }
                    if (bOK) GoToNextStep();
                    break;
                }

                case SendAllParamsState.MuteUnused_SetMute:
                {
                    bool bSendMsg = false;
                    // Sized to at least 4 because the model branches below write up to index 3
                    // even when the device has fewer outputs. STHAL firmware is tested before the
                    // models and takes precedence. A device that matches no branch ends with every
                    // output unmuted.
                    bool[] bMute = new bool[Math.Max(device.NumModOut, 4)];

                    if (device.FWType == FWType.STHAL)
                    {
                        bMute[0] = false; bMute[1] = false; bMute[2] = false;
                    }
                    else if (device.HEDDdevModel == SOLNEREXModel.PS115C || device.HEDDdevModel == SOLNEREXModel.PS115CBass)
                    {
                        bMute[0] = false; bMute[1] = false;
                        bMute[2] =  true; bMute[3] =  true;
                    }
                    else if (device.HEDDdevModel == SOLNEREXModel.PS118C || device.HEDDdevModel == SOLNEREXModel.PS128CBass || device.HEDDdevModel == SOLNEREXModel.PS128C)
                    {
                        bMute[0] = false; bMute[1] = false; bMute[2] = false;
                        bMute[3] =  true;
                    }
                    else if (device.HEDDdevModel == SOLNEREXModel.PS108C)
                    {
                        bMute[0] = false; bMute[1] =  true; bMute[2] =  true;
                        bMute[3] =  true;
                    }


                    // Compares against the output pins of bank idx_lv and updates their stored
                    // mute. A message is sent only when at least one output changed; otherwise the
                    // step moves on to ConfigID_Check.
                    for (int j = 0; j < device.NumModOut; j++)
                    {
                        if (device.pin_output[idx_lv][j].mute != bMute[j])
                        {
                            device.pin_output[idx_lv][j].mute = bMute[j];
                            bSendMsg = true;
                        }
                    }

                    if (bSendMsg)
                    {
                        device.SetUnfinalized(false);

                        byte[] tmp_payload = null; int tmp_payload_size = 0; int payload_length = 0; PayloadVerMan tmp_payload_version = 0;
                        // The whole bMute array is sent, including entries past NumModOut.
                        MsgFactory.Create_SendPinMute(device.Protocol, device.FWRevision, device.count_msg, 0, 1, bMute, ref tmp_payload, ref tmp_payload_size, ref payload_length, ref tmp_payload_version);
                        nucore.EnqueueMsg(device, opcode, tmp_payload_version, tmp_payload, tmp_payload_size, payload_length, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          -1, nucore.CurrLiveMem, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                        GoToNextStep();
                    break;
                }

                case SendAllParamsState.ConfigID_Check:
                {
                    // Compares config IDs as numbers derived from dates. If the device is older
                    // than the GUI and at or above its model's threshold, only the stages from
                    // LinPolaraty_FirstEntry run. If it is older and below the threshold, every
                    // stage from SendStandby_Params on runs. If it is equal or newer, control goes
                    // straight to SendFinalize and skips ConfigID_Update.
                    int value_device = Utility.ConfigID_Date2Value(device.configID_date);
                    int value_gui    = Utility.ConfigID_Date2Value(nucore.ConfigID_Date);
                    if (value_device < value_gui)
                    {
                        // The threshold helper returns 0 for models it does not list.
                        // ConfigID_Date2Value's result fits a ushort, since ConfigID_Update
                        // assigns it to one, so for those models value_device >= 0 always holds
                        // and the short path is taken.
                        int value_forFix = GetConfigID_forAllPreviousFix(device.HEDDdevModel);
                        if (value_device >= value_forFix)
                        {
                            state = (int)SendAllParamsState.LinPolaraty_FirstEntry;
                            Process(); return;
                        }
                        device.SetUnfinalized(false);
                        GoToNextStep();
                        break;
                    }

                    state = (int)SendAllParamsState.SendFinalize;
                    Process();
                    break;
                }

                case SendAllParamsState.SendStandby_Params:
                    // Sent at most once per new_params set, because the flag is raised before the
                    // message is queued. When it is already set the step moves on to the limiter
                    // stage.
                    if (!device.new_params.bStandbyDefParams_onDevice)
                    {
                        device.new_params.bStandbyDefParams_onDevice = true;

                        byte[] tmp_payload = null; int tmp_payload_size = 0; int payload_length = 0; PayloadVerMan tmp_payload_version = 0;
                        MsgFactory.Create_SendAudioSettings(device.Protocol, device.FWRevision, false, device.devinfo.audio_settings, device.genparams.bFIRAlign, device.genparams.bLimAlign, device.genparams.bLimHWAlign, device.genparams.source,
                                                            out tmp_payload, out tmp_payload_size, out payload_length);
                        nucore.EnqueueMsg(device, opcode, tmp_payload_version, tmp_payload, tmp_payload_size, payload_length, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          -1, nucore.CurrLiveMem, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                        GoToNextStep();
                    break;

                case SendAllParamsState.SendLimiter_FirstEntry:
                    // The limiter stage works on the live audio bank and starts from output 0.
                    idx_ch = 0; idx_lv = nucore.CurrLiveAudio;
                    GoToNextStep();
                    break;

                case SendAllParamsState.SendLimiter_SWBypass:
                {
                    byte[] tmp_payload_1 = null; int tmp_payload_size_1 = 0; int payload_length_1 = 0; PayloadVerMan tmp_payload_version_1 = 0;
                    // Software limiter bypass is set for every output in one message, before the
                    // per-channel hardware settings.
                    device.new_params.bLimiterSWBypass = true;
                    bool[] bLimiterSWBypass = new bool[device.NumModOut];
                    for (int i = 0; i < bLimiterSWBypass.Length; i++)
                        bLimiterSWBypass[i] = true;

                    MsgFactory.Create_SendLimiterBypass(device.Protocol, device.FWRevision, device.count_msg, 0, bLimiterSWBypass, true, ref tmp_payload_1, ref tmp_payload_size_1, ref payload_length_1, ref tmp_payload_version_1);
                    nucore.EnqueueMsg(device, opcode, tmp_payload_version_1, tmp_payload_1, tmp_payload_size_1, payload_length_1, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.SendLimiter_HWBypass:
                {
                    // Outputs whose amplifier IDtype is 0 or less get nothing in this stage and
                    // jump to SendLimiter_EndLoop. On bass models only output 0 keeps its limiter
                    // enabled; on other models every amplified output does.
                    bool bSkipThis = true; bool bSendHWBypass = false; bool bEnableHWbypass = false;
                    if (device.devinfo.boardInfo.pin_amplifier[idx_ch].IDtype > 0)
                    {
                        if (device.IsSOLNEREXBass)
                        {
                            bSendHWBypass = true;
                            bEnableHWbypass = (idx_ch == 0);
                        }
                        else
                        {
                            bSendHWBypass = true;
                            bEnableHWbypass = true;
                        }
                    }
                    if (bSendHWBypass)
                    {
                        int tmp_dsp_2 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_2 = idx_ch % CommonDef.NUMCHDSP_MAX;
                        byte[] tmp_payload_2 = null; int tmp_payload_size_2 = 0; int payload_length_2 = 0; PayloadVerMan tmp_payload_version_2 = 0;

                        // bLimiterEnable is set on the object taken from pin_output, and the
                        // settings message is built from that object.
                        PinOutInfo tmp_info = device.pin_output[idx_lv][idx_ch];
                        tmp_info.ampl.bLimiterEnable = bEnableHWbypass;
                        MsgFactory.Create_SendOutputPinSettings(device.Protocol, device.FWRevision, device.count_msg, idx_lv, tmp_modCh_2, idx_ch, tmp_info, device.pin_amplifier[idx_ch],
                                                                             ref tmp_payload_2, ref tmp_payload_size_2, ref payload_length_2, ref tmp_payload_version_2);
                        bSkipThis = false;
                        nucore.EnqueueMsg(device, opcode, tmp_payload_version_2, tmp_payload_2, tmp_payload_size_2, payload_length_2, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          tmp_dsp_2, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    
                    if (bSkipThis)
                    {
                        state = (int)SendAllParamsState.SendLimiter_EndLoop;
                        Process(); break;
                    }
                    break;
                }

                case SendAllParamsState.SendLimiter_ReqAmpliUserInfo:
                {
                    int tmp_dsp_3 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_3 = idx_ch % CommonDef.NUMCHDSP_MAX;

                    byte[] req_payload_1 = null; int req_size_1 = 0; int req_paylen_1 = 0;
                    PayloadVerMan req_payload_version_1 = 0;
                    // Reads the amplifier configuration so SetLoadVal can resend it with only the
                    // load value changed.
                    MsgFactory.Create_GetPinAmpliConfig(device.FWRevision, device.count_msg, tmp_modCh_3, idx_ch, ref req_payload_1, ref req_size_1, ref req_paylen_1, ref req_payload_version_1);

                    if (tmp_modCh_3 != 0) tmp_dsp_3 = -1;
                    nucore.EnqueueMsg(device, opcode, req_payload_version_1, req_payload_1, req_size_1, req_paylen_1, device.IDaddr,
                                      new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                                      tmp_dsp_3, -1, DevicePauseStreaming.Nope, 5000);

                    break;
                }

                case SendAllParamsState.SendLimiter_SetLoadVal:
                    // Without a reply there is nothing to rewrite, and the step moves on to
                    // SendLimiter_HWParams.
                    if (rcvd != null && len != 0)
                    {
                        int tmp_dsp_4 = idx_ch / CommonDef.NUMCHDSP_MAX;
                        int tmp_ch_4  = idx_ch % CommonDef.NUMCHDSP_MAX;

                        byte[] tmp_payload_4 = null;
                        int    tmp_payload_size_4 = 0; int payload_length_4 = 0;
                        PayloadVerMan tmp_payload_version_4 = 0;

                        PinAmpliConfig cfg = new PinAmpliConfig(); int mode = 0;
                        MsgParser.Parse_GetPinAmpliConfig(device.FWRevision, rcvd, len, ref cfg, ref mode);

                        int tmp_resistance = 0;
                        // The out value of GetHWLimiterParams is its load figure: 4 for PS115C
                        // output 0, and -1 for outputs the table lacks. That figure is what goes
                        // into cfg.resistance; mode is echoed back unchanged.
                        GetHWLimiterParams(model, idx_ch, out tmp_resistance);
                        cfg.resistance = tmp_resistance;
                        MsgFactory.Create_SendPinAmpliConfig(device.Protocol, device.FWRevision, device.count_msg, false, false, idx_ch, tmp_ch_4, cfg, (byte)mode,
                                                                          ref tmp_payload_4, ref tmp_payload_size_4, ref payload_length_4, ref tmp_payload_version_4);

                        nucore.EnqueueMsg(device, opcode, tmp_payload_version_4, tmp_payload_4, tmp_payload_size_4, payload_length_4, device.IDaddr, 
                                          new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false), 
                                          tmp_dsp_4, -1, DevicePauseStreaming.Nope, 30000);

                        break;
                    }
                    GoToNextStep();
                    break;

                case SendAllParamsState.SendLimiter_HWParams:
                {
                    int tmp_dsp_5 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_5 = idx_ch % CommonDef.NUMCHDSP_MAX;

                    byte[] tmp_payload_5 = null; int tmp_payload_size_5 = 0; int payload_length_5 = 0; PayloadVerMan tmp_payload_version_5 = 0;
                    // Lookahead, attack and release are the same for every model; only the
                    // thresholds come from the table.
                    LimiterChannelParams param = device.pin_output[idx_lv][idx_ch].ampl.limiter;
                    param.lookahead_time = 0.0005;  param.attack_time =  0.020;  param.release_time = 0.050;
                    int resistanceInParams = 0;
                    // The level is sqrt(resistance * 2 * load). Example for PS115C output 0:
                    // sqrt(100 * 8) ≈ 28.28, used for both the peak and RMS thresholds. A channel
                    // missing from the table gives -1, so no message is sent and the loop moves
                    // on.
                    double limiter_level = GetHWLimiterParams(model, idx_ch, out resistanceInParams);
                    if (limiter_level > 0.0)
                    {
                        param.thPeak = limiter_level;   param.thRMS = limiter_level;
                        MsgFactory.Create_SendOutputHWLimiter(device.Protocol, device.FWRevision, device.count_msg, idx_ch, param,
                                                              ref tmp_payload_5, ref tmp_payload_size_5, ref payload_length_5, ref tmp_payload_version_5);
                        nucore.EnqueueMsg(device, opcode, tmp_payload_version_5, tmp_payload_5, tmp_payload_size_5, payload_length_5, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          tmp_dsp_5, -1, DevicePauseStreaming.Nope, 5000);
                        break;
                    }
                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.SendLimiter_EndLoop:
                    // Loops over NumModOut and returns to SendLimiter_HWBypass for each output;
                    // SWBypass is not repeated.
                    idx_ch ++;
                    if (idx_ch < device.NumModOut)
                    {
                        state = (int)SendAllParamsState.SendLimiter_HWBypass;
                        Process(); break;
                    }
                    GoToNextStep();
                    break;

                case SendAllParamsState.SendLimiter_LastEntry:
                    GoToNextStep();
                    break;

                case SendAllParamsState.OutCodec_FirstEntry:
                    // Runs only while new_params.bOutCodecGainOK is false. No state in this class
                    // sets that flag.
                    if (!device.new_params.bOutCodecGainOK)
                    {
                        idx_ch = 0; idx_lv = nucore.CurrLiveAudio;
                        GoToNextStep();
                    }
                    else 
                    {
                        // Codec gains are already marked done, so the whole codec stage is
                        // skipped.
                        state = (int)SendAllParamsState.OutCodec_LastEntry;
                        Process();
                    }
                    break;
                case SendAllParamsState.OutCodec_SetCodecGain:
                {
                    bool bSkipped = true;
                    // This loop walks NumPinOut, unlike the module loops. tmp_ch is the channel
                    // within its DSP used in the message, and tmp_pin is the flat index.
                    int tmp_ch = idx_ch % CommonDef.NUMCHDSP_MAX; int tmp_lv = idx_lv; int tmp_pin = idx_ch;

                    if (nucore.GetDeviceDACParams(device, tmp_pin) != null)
                    {
                        byte[] tmp_payload = null; int tmp_payload_size = 0; int payload_length = 0;

                        // Pins already within 0.0001 of -6 dB are skipped. Others are set to -6 dB
                        // in both new_params and the live bank's codec settings, then sent.
                        if (Math.Abs(device.new_params.outcodec_onDevice[tmp_pin].gain + 6.0) > 0.0001)
                        {
                            device.new_params.outcodec_onDevice[tmp_pin].gain = -6.0;
                            device.pin_output[tmp_lv][tmp_pin].codec.Copy(device.new_params.outcodec_onDevice[tmp_pin]);

                            // Pins past NumModOut have no module flag. On PS110C models
                            // NeedBassWarning is raised, and an output with amplifier IDtype 0 is
                            // not flagged, so its module gain is left to the OutCodecSat stage.
                            if (tmp_pin < bNeedGainInc.Length)
                            {
                                bNeedGainInc[tmp_pin] = true;
                                if (model == SOLNEREXModel.PS110CBass || model == SOLNEREXModel.PS110C)
                                {
                                    nucore.MainWin.NeedBassWarning = true;
                                    if (device.devinfo.boardInfo.pin_amplifier[idx_ch].IDtype == 0)
                                        bNeedGainInc[tmp_pin] = false;
                                }
                            }

                            bSkipped = false;
                            MsgFactory.Create_SendOutputCodecData(device.Protocol, device.FWRevision, tmp_lv, tmp_ch, device.pin_output[tmp_lv][tmp_pin].codec,
                                                                  ref tmp_payload, ref tmp_payload_size, ref payload_length);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload, tmp_payload_size, payload_length, device.IDaddr,
                                              new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                              -1, -1, DevicePauseStreaming.Nope, 5000);
                        }
                    }
                    
                    if (bSkipped)
                    {
                        state = (int)SendAllParamsState.OutCodec_EndLoopCodec;
                        Process(); break;
                    }
                    break;
                }

                case SendAllParamsState.OutCodec_EndLoopCodec:
                    idx_ch ++;
                    if (idx_ch < device.NumPinOut)
                    {
                        state = (int)SendAllParamsState.OutCodec_SetCodecGain;
                        Process(); break;
                    }
                    // idx_ch goes back to 0 for the module loop that follows.
                    idx_ch = 0;
                    GoToNextStep();
                    break;

                case SendAllParamsState.OutCodec_GetOutModuleGain:
                    // Only modules whose codec was lowered in this run are read and raised; the
                    // length check skips indices beyond the flag array.
                    if (idx_ch < bNeedGainInc.Length && bNeedGainInc[idx_ch] == true)
                    {
                        int tmp_dsp_6 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_6 = idx_ch % CommonDef.NUMCHDSP_MAX;

                        byte[] request_payload_2 = null; int request_payload_size_2 = 0; int payload_length_req_2 = 0; PayloadVerMan request_payload_version_2 = 0;
                        MsgFactory.Create_GetOutModuleDataFromDSP(device.FWRevision, device.count_msg,
                                                                  idx_lv, idx_ch, tmp_modCh_6,
                                                                  device.FWType,
                                                                  ref request_payload_2, ref request_payload_size_2, ref payload_length_req_2, ref request_payload_version_2);
                        nucore.EnqueueMsg(device, opcode, request_payload_version_2, request_payload_2, request_payload_size_2, payload_length_req_2, device.IDaddr,
                                          new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                                          -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                    {
                        state = (int)SendAllParamsState.OutCodec_EndLoopModule;
                        Process();
                    }
                    break;

                case SendAllParamsState.OutCodec_SetOutModuleGain:
                {
                    int tmp_lv_6 = idx_lv; int tmp_ch_6 = idx_ch;
                    ParseOutMod_TmpData tmp_6 = new ParseOutMod_TmpData(device.GetSampleRate(FSSRGet.RealVal));
                    XOVERBandParams xBnd = new XOVERBandParams();  bool bInvert = false;
                    // Firmware below the HLMSG revision uses the deprecated parser; both parsers
                    // fill the same outputs.
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        MsgParser.Parse_GetOutModuleDataFromDSP_deprecated(device.FWRevision, device.FWType,
                                                            tmp_lv_6, tmp_ch_6,
                                                            rcvd, len,
                                                            ref tmp_6, ref xBnd, ref bInvert);
                    else
                        MsgParser.Parse_GetOutModuleDataFromDSP(device.FWRevision, device.FWType,
                                                            tmp_lv_6, tmp_ch_6,
                                                            rcvd, len,
                                                            ref tmp_6, ref xBnd, ref bInvert);

                    // The +6 dB on the module offsets the -6 dB codec setting. Example: a parsed 0
                    // dB becomes 6 dB, which is linear 10^(6/20) ≈ 1.995.
                    tmp_6.gain.param.gain += 6.0;

                    // The raised gain is stored into the gainout block only when the reply marks
                    // it in use. The value sent is then read back from the block, so a reply
                    // without bUse resends the block's existing gain.
                    GainParams blkParam = device.GetBlock(ApplicationTab.gainout) as GainParams;
                    if (blkParam != null)
                        if (((ParseModule_AtomicInfo)tmp_6.gain).bUse)
                            blkParam.LoadParams(tmp_lv_6, tmp_ch_6, 0, tmp_6.gain.param, false);


                    bool[] bUse = new bool[CommonDef.NUMCHDSP_MAX];
                    bUse[tmp_ch_6] = true;

                    GainChannelParams param6 = (GainChannelParams)blkParam.GetParams(tmp_lv_6, tmp_ch_6);
                    // dB to linear as 10^(gain/20), negated when the phase is inverted. Example:
                    // -6 dB gives about 0.501, or -0.501 when inverted.
                    double linearGain_6 = Math.Pow(10.0, param6.gain / 20.0);
                    if (param6.bPhaseInv) linearGain_6 *= -1.0;

                    byte[] tmp_payload_6 = null; int tmp_payload_size_6 = 0; int payload_length_6 = 0;
                    MsgFactory.Create_SendGainDelay(device.Protocol, bUse, CommonDef.NUMCHDSP_MAX, linearGain_6, true, blkParam.direction, out tmp_payload_6, out tmp_payload_size_6, out payload_length_6);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_6, tmp_payload_size_6, payload_length_6, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.OutCodec_EndLoopModule:
                    idx_ch ++;
                    if (idx_ch < device.NumModOut)
                    {
                        state = (int)SendAllParamsState.OutCodec_GetOutModuleGain;
                        Process(); break;
                    }

                    idx_ch = 0;
                    GoToNextStep();
                    break;

                case SendAllParamsState.OutCodec_LastEntry:
                    GoToNextStep();
                    break;

                case SendAllParamsState.OutCodecSat_FirstEntry:
                    // Only PS110C models have this stage.
                    if (model == SOLNEREXModel.PS110C || model == SOLNEREXModel.PS110CBass)
                    {
                        idx_ch = 0; idx_lv = nucore.CurrLiveAudio;
                        GoToNextStep();
                    }
                    else
                    {
                        state = (int)SendAllParamsState.OutCodecSat_LastEntry;
                        Process();
                    }
                    break;

                case SendAllParamsState.OutCodecSat_GetOutModuleGain:
                    if (device.devinfo.boardInfo.pin_amplifier[idx_ch].IDtype == 0) // Out ch is Satellite
                    {
                        int tmp_dsp_6 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_6 = idx_ch % CommonDef.NUMCHDSP_MAX;

                        byte[] request_payload_2 = null; int request_payload_size_2 = 0; int payload_length_req_2 = 0; PayloadVerMan request_payload_version_2 = 0;
                        MsgFactory.Create_GetOutModuleDataFromDSP(device.FWRevision, device.count_msg,
                                                                  idx_lv, idx_ch, tmp_modCh_6,
                                                                  device.FWType,
                                                                  ref request_payload_2, ref request_payload_size_2, ref payload_length_req_2, ref request_payload_version_2);
                        nucore.EnqueueMsg(device, opcode, request_payload_version_2, request_payload_2, request_payload_size_2, payload_length_req_2, device.IDaddr,
                                          new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                                          -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                    {
                        state = (int)SendAllParamsState.OutCodecSat_EndLoopModule;
                        Process();
                    }
                    break;

                case SendAllParamsState.OutCodecSat_SetOutModuleGain:
                {
                    int tmp_lv_6 = idx_lv; int tmp_ch_6 = idx_ch;

                    // Outputs with amplifier IDtype 0 are driven to 7 dB. One already within 0.001
                    // dB of that is left alone and raises no warning.
                    double gainTarget     = 7.0;

                    ParseOutMod_TmpData tmp_6 = new ParseOutMod_TmpData(device.GetSampleRate(FSSRGet.RealVal));
                    XOVERBandParams xBnd = new XOVERBandParams();  bool bInvert = false;
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        MsgParser.Parse_GetOutModuleDataFromDSP_deprecated(device.FWRevision, device.FWType,
                                                            tmp_lv_6, tmp_ch_6,
                                                            rcvd, len,
                                                            ref tmp_6, ref xBnd, ref bInvert);
                    else
                        MsgParser.Parse_GetOutModuleDataFromDSP(device.FWRevision, device.FWType,
                                                            tmp_lv_6, tmp_ch_6,
                                                            rcvd, len,
                                                            ref tmp_6, ref xBnd, ref bInvert);

                    double currGain = tmp_6.gain.param.gain;
                    // A change also raises NeedBassWarning. The send path and linear conversion
                    // match OutCodec_SetOutModuleGain; for example, 7 dB gives 10^(0.35) ≈ 2.239.
                    if (Math.Abs(currGain - gainTarget) > 0.001)
                    {
                        tmp_6.gain.param.gain = gainTarget;
                        nucore.MainWin.NeedBassWarning = true;

                        GainParams blkParam = device.GetBlock(ApplicationTab.gainout) as GainParams;
                        if (blkParam != null)
                            if (((ParseModule_AtomicInfo)tmp_6.gain).bUse)
                                blkParam.LoadParams(tmp_lv_6, tmp_ch_6, 0, tmp_6.gain.param, false);


                        bool[] bUse = new bool[CommonDef.NUMCHDSP_MAX];
                        bUse[tmp_ch_6] = true;

                        GainChannelParams param6 = (GainChannelParams)blkParam.GetParams(tmp_lv_6, tmp_ch_6);
                        double linearGain_6 = Math.Pow(10.0, param6.gain / 20.0);
                        if (param6.bPhaseInv) linearGain_6 *= -1.0;

                        byte[] tmp_payload_6 = null; int tmp_payload_size_6 = 0; int payload_length_6 = 0;
                        MsgFactory.Create_SendGainDelay(device.Protocol, bUse, CommonDef.NUMCHDSP_MAX, linearGain_6, true, blkParam.direction,
                                                        out tmp_payload_6, out tmp_payload_size_6, out payload_length_6);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_6, tmp_payload_size_6, payload_length_6, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                        GoToNextStep();
                    break;
                }

                case SendAllParamsState.OutCodecSat_EndLoopModule:
                    idx_ch ++;
                    if (idx_ch < device.NumModOut)
                    {
                        state = (int)SendAllParamsState.OutCodecSat_GetOutModuleGain;
                        Process(); break;
                    }

                    idx_ch = 0;
                    GoToNextStep();
                    break;

                case SendAllParamsState.OutCodecSat_LastEntry:
                    GoToNextStep();
                    break;

                case SendAllParamsState.HWPresetFIR_FirstEntry:
                    // Needs all four conditions: FIR not yet on the device, firmware with HW
                    // presets, live-data presets and a valid external control. If any fails it
                    // jumps to HWPresetFIR_LastEntry, which still marks FIR as on the device when
                    // the firmware has HW presets.
                    if (device.new_params.bFIR_onDevice == false &&
                        device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HWPRESET) &&
                        device.devinfo.fwInfo.bLiveDataPreset &&
                        device.extHWctr.IsValid)
                    {
                        idx_ch = 0;                    
                        hwpreset_curr_sel = new int[8];
                        // Switch 0 is held at 1 for this loop, and switches 1 and 2 start at 0.
                        hwpreset_curr_sel[0] = 1;   hwpreset_curr_sel[1]  = 0;   hwpreset_curr_sel[2] = 0;

                        // Writes go to bank NumLiveMem, which the message below selects together
                        // with CurrLiveAudio. HWPresetFIR_LastEntry selects CurrLiveMem again.
                        idx_lv = device.NumLiveMem;

                        byte[] tmp_payload = null; int tmp_payload_size = 0; int payload_length = 0;
                        MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, idx_lv, ref tmp_payload, ref tmp_payload_size, ref payload_length);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload, tmp_payload_size, payload_length, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          -1, -1, DevicePauseStreaming.Nope, 5000);
                        break;
                    }

                    state = (int)SendAllParamsState.HWPresetFIR_LastEntry;
                    Process();
                    break;

                case SendAllParamsState.HWPresetFIR_SendFIRIn:
                {
                    int tmp_ch_7 = idx_ch; int tmp_lv_7 = idx_lv;

                    int tmp_dsp_7 = tmp_ch_7 / CommonDef.NUMCHDSP_MAX;    int tmp_modCh_7 = tmp_ch_7 % CommonDef.NUMCHDSP_MAX;
                    bool[] outID_7 = new bool[CommonDef.NUMCHDSP_MAX];    outID_7[tmp_modCh_7] = true;
                    // GetNoDelayFIR(true, 1.0f) supplies the same FIR for every switch position.
                    // Without one, the step moves on to the custom check, which then also finds
                    // nothing.
                    FIRChannelParams param = device.GetNoDelayFIR(true, 1.0f);

                    if (param != null)
                    {
                        byte[] tmp_payload = null; int tmp_payload_size = 0; int payload_length = 0;
                        MsgFactory.Create_SendFIRFilter(device.Protocol, device.FWRevision, 0, outID_7, CommonDef.NUMCHDSP_MAX, param, out tmp_payload, out tmp_payload_size, out payload_length);

                        if (tmp_modCh_7 != 0) tmp_dsp_7 = -1;
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload, tmp_payload_size, payload_length, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          tmp_dsp_7, -1, DevicePauseStreaming.Nope, 5000);
                        break;
                    }

                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.HWPresetFIR_SendFIRInCustom:
                {
                    int tmp_ch_8 = idx_ch; int tmp_lv_8 = idx_lv;

                    int tmp_dsp_8 = tmp_ch_8 / CommonDef.NUMCHDSP_MAX;    int tmp_modCh_8 = tmp_ch_8 % CommonDef.NUMCHDSP_MAX;
                    FIRChannelParams param_8 = device.GetNoDelayFIR(true, 1.0f);

                    // Custom coefficients go through the device's SendFIRCustom sub-machine, which
                    // resumes this one at HWPresetFIR_Preset_Save. Otherwise the step moves on to
                    // Preset_Save directly.
                    if (param_8 != null && param_8.bUseCustom.HasValue && param_8.custom.len > 0)
                    {
                        // The mask has length idx_ch + 1, with only its last entry set.
                        bool[] outID_8 = new bool[(tmp_ch_8 + 1)];    outID_8[tmp_ch_8] = true;
                        device.StateMachine_SendFIRCustom_Init(device.Protocol, ApplicationTab.firin, -1, outID_8, true, param_8, opcode, (int)SendAllParamsState.HWPresetFIR_Preset_Save, device);
                        break;
                    }

                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.HWPresetFIR_Preset_Save:
                {
                    /// hw_preset[0] value always 1

                    bool[] outID_9 = new bool[CommonDef.NUMCHSW_MAX_DEPRECATED];    outID_9[idx_ch] = true;
                    // Saves the current bank into the HW preset at hwpreset_curr_sel for output
                    // idx_ch. The mask sits in the first mask argument; the gain-in save uses the
                    // fifth and the polarity save the sixth.
                    byte[] tmp_payload_9 = null; int tmp_payload_size_9 = 0; int payload_length_9 = 0;
                    MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision, hwpreset_curr_sel,
                                                       outID_9, null,
                                                       null, null, null, null, null, null,
                                                       out tmp_payload_9, out tmp_payload_size_9, out payload_length_9);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_9, tmp_payload_size_9, payload_length_9, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.HWPresetFIR_Preset_EndLoop:
                {
                    // Steps switches 1 and 2 like an odometer while switch 0 stays at 1; bDone
                    // true means another position remains. Example with num_pos[1] = 3 and
                    // num_pos[2] = 2: six positions from (1,0,0) to (1,2,1), each getting an FIR
                    // send and a save. idx_ch keeps the value set in FirstEntry throughout.
                    bool bDone = false;
                    hwpreset_curr_sel[0] = 1;
                    hwpreset_curr_sel[1] ++;
                    if (hwpreset_curr_sel[1] < device.extHWctr.num_pos[1]) bDone = true;
                    else
                    {
                        hwpreset_curr_sel[1] = 0;
                        hwpreset_curr_sel[2] ++;
                        if (hwpreset_curr_sel[2] < device.extHWctr.num_pos[2]) bDone = true;
                        else bDone = false;
                    }
                    if (bDone == true)
                    {
                        state = (int)SendAllParamsState.HWPresetFIR_SendFIRIn;
                        Process(); break;
                    }

                    idx_ch = 0;
                    hwpreset_curr_sel = new int[8];
                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.HWPresetFIR_LastEntry:
                {
                    // Older firmware has no HW preset stage to close.
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET))
                    {
                        GoToNextStep(); break;
                    }

                    // Set even when FirstEntry skipped the loop, so later runs skip the stage.
                    // Then CurrLiveMem is selected again, and the reply leads to
                    // HWPresetGainIn_FirstEntry.
                    device.new_params.bFIR_onDevice = true;
                    byte[] tmp_payload_cm2 = null; int tmp_payload_size_cm2 = 0; int payload_length_cm2 = 0;
                    MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, nucore.CurrLiveMem, ref tmp_payload_cm2, ref tmp_payload_size_cm2, ref payload_length_cm2);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_cm2, tmp_payload_size_cm2, payload_length_cm2, device.IDaddr,
                                        new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                        -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.HWPresetGainIn_FirstEntry:
                {
                    // PS110C models, and devices without HW preset support, skip to
                    // HWPresetGainIn_LastEntry. Unlike the FIR stage there is no once-only flag,
                    // so this stage runs on every qualifying pass.
                    if (model == SOLNEREXModel.PS110C     || model == SOLNEREXModel.PS110CBass    ||
                        device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET) ||
                        device.devinfo.fwInfo.bLiveDataPreset == false ||
                        device.extHWctr.IsValid == false)
                    {
                        state = (int)SendAllParamsState.HWPresetGainIn_LastEntry;
                        Process(); break;
                    }

                    idx_ch = 0;
                    hwpreset_curr_sel = new int[8];
                    hwpreset_curr_sel[0] = 0;   hwpreset_curr_sel[1] = 0;   hwpreset_curr_sel[2] = 0;

                    /// Go to gain inverse bypass first
                    byte[] tmp_payload_10 = null; int tmp_payload_size_10 = 0; int payload_length_10 = 0;
                    MsgFactory.Create_SendGainInBypass(device.Protocol, device.FWRevision, idx_ch, false, ref tmp_payload_10, ref tmp_payload_size_10, ref payload_length_10);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_10, tmp_payload_size_10, payload_length_10, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.HWPresetGainIn_InitLiveMem:
                {
                    // Uses the same bank, NumLiveMem, as the FIR stage.
                    idx_lv = device.NumLiveMem;

                    byte[] tmp_payload_11 = null; int tmp_payload_size_11 = 0; int payload_length_11 = 0;
                    MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, idx_lv, ref tmp_payload_11, ref tmp_payload_size_11, ref payload_length_11);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_11, tmp_payload_size_11, payload_length_11, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.HWPresetGainIn_InitLoop:
                {
                    byte[] tmp_payload_cm = null; int tmp_payload_size_cm = 0; int payload_length_cm = 0;
                    // Selects the switch position on the device before its gain is read back. The
                    // reply leads to HWPresetGainIn_ReqGainIn.
                    MsgFactory.Create_SendCurrSelHWPreset(device.Protocol, hwpreset_curr_sel, true, false, out tmp_payload_cm, out tmp_payload_size_cm, out payload_length_cm);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_cm, tmp_payload_size_cm, payload_length_cm, device.IDaddr,
                                      new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.HWPresetGainIn_ReqGainIn:
                    // Without a gainin block there is nothing to check, and the step moves on.
                    if (device.GetBlock(ApplicationTab.gainin) != null)
                    {
                        int tmp_dsp_9 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_9 = idx_ch % CommonDef.NUMCHDSP_MAX;

                        byte[] tmp_payload_9 = null; int tmp_payload_size_9 = 0; int payload_length_9 = 0; PayloadVerMan tmp_payload_version_9 = 0;
                        MsgFactory.Create_GetInModuleDataFromDSP(device.FWRevision, device.count_msg,
                                                                 idx_lv, idx_ch, tmp_modCh_9,
                                                                 device.FWType,
                                                                 ref tmp_payload_9, ref tmp_payload_size_9, ref payload_length_9, ref tmp_payload_version_9);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_9, tmp_payload_size_9, payload_length_9, device.IDaddr,
                                          new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                                          tmp_dsp_9, -1, DevicePauseStreaming.Nope, 5000);
                        break;
                    }

                    GoToNextStep();
                    break;

                case SendAllParamsState.HWPresetGainIn_ReturnGainIn:
                {
                    bool bNeedSet = false;
                    // A missing reply counts as needing no change.
                    if (rcvd != null && len != 0)
                    {
                        int tmp_lv_10 = idx_lv; int tmp_ch_10 = idx_ch;

                        ParseInMod_TmpData tmp_10 = new ParseInMod_TmpData(device.GetSampleRate(FSSRGet.RealVal), device.NumPinIn, device.NumModIn);
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        {
                            // The deprecated parser also needs routing maps, built here as one
                            // empty MixerMap per mixer module and dropped after parsing.
                            int num_module = device.GetNumModuleFromTab(ApplicationTab.mixer);
                            MixerMap[] routMap = new MixerMap[num_module];
                            for (int i = 0; i < num_module; i++)
                                routMap[i] = new MixerMap(device.NumModIn, (MixerMap)null);
                            MsgParser.Parse_GetInModuleDataFromDSP_deprecated(device.FWRevision, device.FWType,
                                                                              tmp_lv_10, tmp_ch_10,
                                                                              rcvd, len,
                                                                              ref tmp_10, routMap);
                        }
                        else
                            MsgParser.Parse_GetInModuleDataFromDSP(device.FWRevision, device.FWType,
                                                               tmp_lv_10, tmp_ch_10,
                                                               rcvd, len,
                                                               ref tmp_10);

                        if (device.GetBlock(ApplicationTab.gainin) != null && ((ParseModule_AtomicInfo)tmp_10.gain).bUse)
                        {
                            // The target is 6 dB when switch 2 is at position 2, and 0 dB
                            // otherwise. Only a gain more than 0.001 dB off target is rewritten;
                            // anything else goes straight to the loop end.
                            double targetGain = 0.0;
                            if (hwpreset_curr_sel[2] == 2)
                                targetGain = 6.0;

                            if (Math.Abs(tmp_10.gain.param.gain - targetGain) > 0.001)
                                bNeedSet = true;
                        }
                    }
                    if (bNeedSet)
                    {
                        // Mismatch, so the flow goes to HWPresetGainIn_SetGainIn, then
                        // Preset_Save, then the loop end.
                        GoToNextStep(); break;
                    }
                    state = (int)SendAllParamsState.HWPresetGainIn_Preset_EndLoop;
                    Process(); break;
                }

                case SendAllParamsState.HWPresetGainIn_SetGainIn:
                {
                    bool bSkipSetGainIn = true;
                    double targetGain_10 = 0.0;
                    if (hwpreset_curr_sel[2] == 2)
                        targetGain_10 = 6.0;

                    // The stored preset's gain parameters for the current switch position get the
                    // target gain and no phase inversion, so the linear value sent is positive:
                    // 1.0 for 0 dB and about 1.995 for 6 dB.
                    GainChannelParams param_10 = device.GetCurrentHWPreset(idx_ch, hwpreset_curr_sel, ApplicationTab.gainin) as GainChannelParams;
                    bool[] bUseCh = new bool[CommonDef.NUMCHDSP_MAX];
                    if (param_10 != null)
                    {
                        param_10.gain = targetGain_10;
                        param_10.bPhaseInv = false;

                        int tmp_dsp_10 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_10 = idx_ch % CommonDef.NUMCHDSP_MAX;
                        bool[] tmp_chID_10 = new bool[CommonDef.NUMCHDSP_MAX];  tmp_chID_10[tmp_modCh_10] = true;

                        double linearGain_10 = Math.Pow(10.0, (double)(param_10.gain / 20.0));
                        if (param_10.bPhaseInv) linearGain_10 *= -1.0;

                        byte[] tmp_payload_10 = null; int tmp_payload_size_10 = 0; int payload_length_10 = 0;
                        // Passes direction 0 here, where the output stages pass the block's
                        // direction.
                        MsgFactory.Create_SendGainDelay(device.Protocol, tmp_chID_10, bUseCh.Length, linearGain_10, true, 0,
                                                        out tmp_payload_10, out tmp_payload_size_10, out payload_length_10);
                        
                        bSkipSetGainIn = false;
                        if (tmp_modCh_10 != 0) tmp_dsp_10 = -1;
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_10, tmp_payload_size_10, payload_length_10, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          tmp_dsp_10, -1, DevicePauseStreaming.Nope, 5000);                   
                    }

                    // Without stored preset parameters nothing is sent, and the loop continues
                    // with the next position.
                    if (bSkipSetGainIn)
                    {
                        state = (int)SendAllParamsState.HWPresetGainIn_Preset_EndLoop;
                        Process(); break;
                    }
                    break;
                }

                case SendAllParamsState.HWPresetGainIn_Preset_Save:
                {
                    // The mask sits in the fifth mask argument, the gain-in slot of this save
                    // message.
                    bool[] outID_14 = new bool[CommonDef.NUMCHSW_MAX_DEPRECATED];    outID_14[idx_ch] = true;
                    byte[] tmp_payload_14 = null; int tmp_payload_size_14 = 0; int payload_length_14 = 0;
                    MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision,
                                                       hwpreset_curr_sel, null,
                                                       null, null, null, outID_14, null, null, null,
                                                       out tmp_payload_14, out tmp_payload_size_14, out payload_length_14);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_14, tmp_payload_size_14, payload_length_14, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.HWPresetGainIn_Preset_EndLoop:
                {
                    // Full odometer over switches 0, 1 and 2; unlike the FIR loops, switch 0 also
                    // steps. Example with num_pos = {2, 1, 3}: positions (0,0,0), (1,0,0),
                    // (0,0,1), (1,0,1), (0,0,2), (1,0,2), and the last two target 6 dB. Each
                    // continuation selects the position again through InitLoop.
                    bool bDone = false;
                    hwpreset_curr_sel[0] ++;
                    if (hwpreset_curr_sel[0] < device.extHWctr.num_pos[0]) bDone = true;
                    else
                    {
                        hwpreset_curr_sel[0] = 0;
                        hwpreset_curr_sel[1] ++;
                        if (hwpreset_curr_sel[1] < device.extHWctr.num_pos[1]) bDone = true;
                        else
                        {
                            hwpreset_curr_sel[1] = 0;
                            hwpreset_curr_sel[2] ++;
                            if (hwpreset_curr_sel[2] < device.extHWctr.num_pos[2]) bDone = true;
                            else bDone = false;
                        }
                    }
                    if (bDone == true)
                    {
                        state = (int)SendAllParamsState.HWPresetGainIn_InitLoop;
                        Process(); break;
                    }

                    idx_ch = 0;
                    hwpreset_curr_sel = new int[8];
                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.HWPresetGainIn_LastEntry:
                {
                    // Selects CurrLiveMem again; unlike HWPresetFIR_LastEntry, no flag is
                    // recorded.
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET))
                    {
                        GoToNextStep(); break;
                    }

                    byte[] tmp_payload_cm3 = null; int tmp_payload_size_cm3 = 0; int payload_length_cm3 = 0;
                    MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, nucore.CurrLiveMem, ref tmp_payload_cm3, ref tmp_payload_size_cm3, ref payload_length_cm3);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_cm3, tmp_payload_size_cm3, payload_length_cm3, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);


                    break;
                }

                case SendAllParamsState.LinPolaraty_FirstEntry:
                    // Reached either in sequence or directly from ConfigID_Check. Reads start from
                    // bank 0 and output 0.
                    idx_ch = 0; idx_lv = 0;
                    hwpreset_curr_sel = new int[8];

                    GoToNextStep();
                    break;

                case SendAllParamsState.LinPolaraty_ReqXoverPolarity:
                {
                    // GetTargetXoverIversion gives the required crossover phase inversion per
                    // model and output; null means the output is left as it is.
                    bool? eqTargetPolarity = GetTargetXoverIversion(device.HEDDdevModel, idx_ch);
                    if (eqTargetPolarity.HasValue == false)
                    {
                        state = (int)SendAllParamsState.LinPolaraty_XoverPolarity_EndLoop;
                        Process(); break;
                    }

                    int tmp_dsp_6 = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_6 = idx_ch % CommonDef.NUMCHDSP_MAX;

                    byte[] request_payload_2 = null; int request_payload_size_2 = 0; int payload_length_req_2 = 0; PayloadVerMan request_payload_version_2 = 0;
                    MsgFactory.Create_GetOutModuleDataFromDSP(device.FWRevision, device.count_msg,
                                                              idx_lv, idx_ch, tmp_modCh_6,
                                                              device.FWType,
                                                              ref request_payload_2, ref request_payload_size_2, ref payload_length_req_2, ref request_payload_version_2);
                    nucore.EnqueueMsg(device, opcode, request_payload_version_2, request_payload_2, request_payload_size_2, payload_length_req_2, device.IDaddr,
                                      new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false),
                                      tmp_dsp_6, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_ReturnXoverPolarity:
                {
                    int tmp_lv_6 = idx_lv; int tmp_ch_6 = idx_ch;

                    ParseOutMod_TmpData tmp_6 = new ParseOutMod_TmpData(device.GetSampleRate(FSSRGet.RealVal));
                         // Parsed into the field so the send states that run after later replies
                         // can reuse it.
                         tmpXOBandParams = new XOVERBandParams();  bool bInvert = false;
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        MsgParser.Parse_GetOutModuleDataFromDSP_deprecated(device.FWRevision, device.FWType,
                                                            tmp_lv_6, tmp_ch_6,
                                                            rcvd, len,
                                                            ref tmp_6, ref tmpXOBandParams, ref bInvert);
                    else
                        MsgParser.Parse_GetOutModuleDataFromDSP(device.FWRevision, device.FWType,
                                                            tmp_lv_6, tmp_ch_6,
                                                            rcvd, len,
                                                            ref tmp_6, ref tmpXOBandParams, ref bInvert);

                    bool? eqTargetPolarity_6 = GetTargetXoverIversion(device.HEDDdevModel, idx_ch);
                    // Only a mismatch leads to sending. The corrected band is then written through
                    // AudioLV and, where HW presets are supported, to every switch position.
                    if (eqTargetPolarity_6 != null && tmpXOBandParams.phase_inv != eqTargetPolarity_6)
                    {
                        tmpXOBandParams.phase_inv = (bool)eqTargetPolarity_6;
                        GoToNextStep();  break;
                    }

                    state = (int)SendAllParamsState.LinPolaraty_XoverPolarity_EndLoop;
                    Process(); break;
                }

                case SendAllParamsState.LinPolaraty_SetXoverPolarity_AudioLV:
                {
                    byte[] tmp_payload_6 = null; int tmp_payload_size_6 = 0; int payload_length_6 = 0;
                    int tmp_dsp  = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh = idx_ch % CommonDef.NUMCHDSP_MAX;
                    // The message has no bank argument. The HW preset part repeats it after
                    // selecting bank NumLiveMem.
                    MsgFactory.Create_SendXOVERFilter(device.Protocol, tmp_modCh, tmpXOBandParams,
                                                      ref tmp_payload_6, ref tmp_payload_size_6, ref payload_length_6);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_6, tmp_payload_size_6, payload_length_6, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      tmp_dsp, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_SetXoverPolarity_HWPreset_FirstEntry:
                {
                    // Without HW preset support the channel is done after the single AudioLV send.
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET) ||
                        device.devinfo.fwInfo.bLiveDataPreset == false ||
                        device.extHWctr.IsValid == false)
                    {
                        state = (int)SendAllParamsState.LinPolaraty_XoverPolarity_EndLoop;
                        Process(); break;
                    }

                    // All switches start at 0, and this loop steps only switches 1 and 2, so
                    // switch 0 stays 0.
                    hwpreset_curr_sel = new int[8];

                    idx_lv = device.NumLiveMem;
                    byte[] tmp_payload_10 = null; int tmp_payload_size_10 = 0; int payload_length_10 = 0;
                    MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, idx_lv, ref tmp_payload_10, ref tmp_payload_size_10, ref payload_length_10);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_10, tmp_payload_size_10, payload_length_10, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_SetXoverPolarity_HWPreset_Set:
                {
                    // Sends the same band as AudioLV, written for the current switch position.
                    byte[] tmp_payload_11 = null; int tmp_payload_size_11 = 0; int payload_length_11 = 0;
                    int tmp_dsp_11  = idx_ch / CommonDef.NUMCHDSP_MAX;  int tmp_modCh_11 = idx_ch % CommonDef.NUMCHDSP_MAX;
                    MsgFactory.Create_SendXOVERFilter(device.Protocol, tmp_modCh_11, tmpXOBandParams,
                                                      ref tmp_payload_11, ref tmp_payload_size_11, ref payload_length_11);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_11, tmp_payload_size_11, payload_length_11, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      tmp_dsp_11, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_SetXoverPolarity_HWPreset_Save:
                {
                    // The mask sits in the sixth mask argument.
                    bool[] outID_14 = new bool[CommonDef.NUMCHSW_MAX_DEPRECATED];    outID_14[idx_ch] = true;
                    byte[] tmp_payload_14 = null; int tmp_payload_size_14 = 0; int payload_length_14 = 0;
                    MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision,
                                                       hwpreset_curr_sel, null,
                                                       null, null, null, null, outID_14, null, null,
                                                       out tmp_payload_14, out tmp_payload_size_14, out payload_length_14);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_14, tmp_payload_size_14, payload_length_14, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_SetXoverPolarity_HWPreset_EndLoop:
                {
                    // Steps switch 1, then switch 2, as in the FIR loops; bDone_7 true means
                    // another position remains.
                    bool bDone_7 = false;
                    hwpreset_curr_sel[1]++;
                    if (hwpreset_curr_sel[1] < device.extHWctr.num_pos[1]) bDone_7 = true;
                    else
                    {
                        hwpreset_curr_sel[1] = 0;   hwpreset_curr_sel[2]++;
                        if (hwpreset_curr_sel[2] < device.extHWctr.num_pos[2]) bDone_7 = true;
                        else bDone_7 = false;
                    }
                    if (bDone_7 == true)
                    {
                        state = (int)SendAllParamsState.LinPolaraty_SetXoverPolarity_HWPreset_Set;
                        Process(); break;
                    }

                    /// Reset curr sel of HW switches and return the current audio (Main) LV bank.
                    hwpreset_curr_sel = new int[8];
                    byte[] tmp_payload_12 = null; int tmp_payload_size_12 = 0; int payload_length_12 = 0;
                    // idx_lv becomes CurrLiveAudio and is passed for both bank arguments, where
                    // the LastEntry states pass CurrLiveMem. Later channels of this loop read from
                    // that bank. The reply leads to LinPolaraty_XoverPolarity_EndLoop.
                    idx_lv = nucore.CurrLiveAudio;
                    MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, idx_lv, idx_lv, ref tmp_payload_12, ref tmp_payload_size_12, ref payload_length_12);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_12, tmp_payload_size_12, payload_length_12, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_XoverPolarity_EndLoop:
                    // Loops over NumModOut, returning to the read for each output.
                    idx_ch ++;
                    if (idx_ch < device.NumModOut)
                    {
                        state = (int)SendAllParamsState.LinPolaraty_ReqXoverPolarity;
                        Process(); break;
                    }
                    GoToNextStep();
                    break;

                case SendAllParamsState.LinPolaraty_HWPresetFIR_FirstEntry:
                {
                    // Runs only for models where NeedInverseDelay holds, and with the same HW
                    // preset support conditions as the other preset stages.
                    if (NeedInverseDelay(device.HEDDdevModel) == false                 ||
                        device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET) ||
                        device.devinfo.fwInfo.bLiveDataPreset == false                 ||
                        device.extHWctr.IsValid == false)
                    {
                        state = (int)SendAllParamsState.LinPolaraty_HWPresetFIR_LastEntry;
                        Process(); break;
                    }

                    idx_ch = 0;
                    hwpreset_curr_sel = new int[8];
                    // Switch 0 is held at 1, as in the HWPresetFIR stage.
                    hwpreset_curr_sel[0] = 1;   hwpreset_curr_sel[1]  = 0;   hwpreset_curr_sel[2] = 0;

                    idx_lv = device.NumLiveMem;

                    byte[] tmp_payload_13 = null; int tmp_payload_size_13 = 0; int payload_length_13 = 0;
                    MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, idx_lv, ref tmp_payload_13, ref tmp_payload_size_13, ref payload_length_13);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_13, tmp_payload_size_13, payload_length_13, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_HWPresetFIR_SendFIRIn:
                {
                    int tmp_ch_14 = idx_ch; int tmp_lv_14 = idx_lv;

                    int tmp_dsp_14 = tmp_ch_14 / CommonDef.NUMCHDSP_MAX;    int tmp_modCh_14 = tmp_ch_14 % CommonDef.NUMCHDSP_MAX;
                    bool[] outID_14 = new bool[CommonDef.NUMCHDSP_MAX];    outID_14[tmp_modCh_14] = true;
                    // Passes -1.0f where the HWPresetFIR stage passes 1.0f. The rest of this loop
                    // mirrors that stage, including the mask in the first save argument and idx_ch
                    // staying fixed.
                    FIRChannelParams param_14 = device.GetNoDelayFIR(true, -1.0f);

                    if (param_14 != null)
                    {
                        byte[] tmp_payload_14 = null; int tmp_payload_size_14 = 0; int payload_length_14 = 0; 
                        MsgFactory.Create_SendFIRFilter(device.Protocol, device.FWRevision, 0, outID_14, CommonDef.NUMCHDSP_MAX, param_14, out tmp_payload_14, out tmp_payload_size_14, out payload_length_14);

                        if (tmp_modCh_14 != 0) tmp_dsp_14 = -1;
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_14, tmp_payload_size_14, payload_length_14, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                          tmp_dsp_14, -1, DevicePauseStreaming.Nope, 5000);
                        break;
                    }

                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.LinPolaraty_HWPresetFIR_SendFIRInCustom:
                {
                    int tmp_ch_15 = idx_ch; int tmp_lv_15 = idx_lv;

                    int tmp_dsp_15 = tmp_ch_15 / CommonDef.NUMCHDSP_MAX;    int tmp_modCh_15 = tmp_ch_15 % CommonDef.NUMCHDSP_MAX;
                    FIRChannelParams param_15 = device.GetNoDelayFIR(true, -1.0f);

                    if (param_15 != null && param_15.bUseCustom.HasValue && param_15.custom.len > 0)
                    {
                        bool[] outID_15 = new bool[(tmp_ch_15 + 1)];    outID_15[tmp_ch_15] = true;
                        device.StateMachine_SendFIRCustom_Init(device.Protocol, ApplicationTab.firin, -1, outID_15, true, param_15, opcode, (int)SendAllParamsState.LinPolaraty_HWPresetFIR_Preset_Save, device);
                        break;
                    }

                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.LinPolaraty_HWPresetFIR_Preset_Save:
                {
                    bool[] outID_16 = new bool[CommonDef.NUMCHSW_MAX_DEPRECATED];    outID_16[idx_ch] = true;
                    byte[] tmp_payload_16 = null; int tmp_payload_size_16 = 0; int payload_length_16 = 0;
                    MsgFactory.Create_SendSaveHWPreset(device.Protocol, device.FWRevision,
                                                       hwpreset_curr_sel, outID_16,
                                                       null, null, null, null, null, null, null,
                                                       out tmp_payload_16, out tmp_payload_size_16, out payload_length_16);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_16, tmp_payload_size_16, payload_length_16, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;
                }

                case SendAllParamsState.LinPolaraty_HWPresetFIR_Preset_EndLoop:
                {
                    // Same stepping as HWPresetFIR_Preset_EndLoop, with switch 0 held at 1.
                    bool bDone_17 = false;
                    hwpreset_curr_sel[0] = 1;
                    hwpreset_curr_sel[1] ++;
                    if (hwpreset_curr_sel[1] < device.extHWctr.num_pos[1]) bDone_17 = true;
                    else
                    {
                        hwpreset_curr_sel[1] = 0;   hwpreset_curr_sel[2] ++;
                        if (hwpreset_curr_sel[2] < device.extHWctr.num_pos[2]) bDone_17 = true;
                        else bDone_17 = false;
                    }
                    if (bDone_17 == true)
                    {
                        state = (int)SendAllParamsState.LinPolaraty_HWPresetFIR_SendFIRIn;
                        Process(); break;
                    }

                    idx_ch = 0;
                    hwpreset_curr_sel = new int[8];
                    GoToNextStep();
                    break;
                }

                case SendAllParamsState.LinPolaraty_HWPresetFIR_LastEntry:
                {
                    // Selects CurrLiveMem again, without recording any flag.
                    if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET))
                    {
                        GoToNextStep(); break;
                    }

                    byte[] tmp_payload_cm4 = null; int tmp_payload_size_cm4 = 0; int payload_length_cm4 = 0;
                    MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, nucore.CurrLiveMem, ref tmp_payload_cm4, ref tmp_payload_size_cm4, ref payload_length_cm4);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_cm4, tmp_payload_size_cm4, payload_length_cm4, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                      -1, -1, DevicePauseStreaming.Nope, 5000);


                    break;
                }

                case SendAllParamsState.LinPolaraty_LastEntry:
                    GoToNextStep();
                    break;
                            
                case SendAllParamsState.ConfigID_Update:
                    // Copies the GUI's config date by ticks; the new DateTime has Kind Unspecified
                    // whatever the source Kind was. The device object is updated even when its
                    // firmware cannot store the ID.
                    device.configID_date = new DateTime(nucore.ConfigID_Date.Ticks);
                    // Only firmware at or above the SOLNEREX_VCB_phase3 revision receives the ID
                    // message; older firmware moves straight on to SendFinalize.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3))
                    {
                        byte[] tmp_payload_14 = null; int tmp_payload_size_14 = 0; int payload_length_14 = 0;
                        ushort configID_value = Utility.ConfigID_Date2Value(device.configID_date);
                        MsgFactory.Create_SetConfigDataID(device.count_msg, configID_value,
                                                          ref tmp_payload_14, ref tmp_payload_size_14, ref payload_length_14);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, tmp_payload_14, tmp_payload_size_14, payload_length_14, device.IDaddr,
                                            new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
                                            -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                        GoToNextStep();
                    break;

                case SendAllParamsState.SendFinalize:
                    // Only the bFromUpdaFW path runs the finalize sub-machine, which returns at
                    // EndSuccess; otherwise the next state is EndSuccess directly.
                    if (bFromUpdaFW)
                        device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, (int)SendAllParamsState.EndSuccess, device);
                    else
                        GoToNextStep();
                    break;

                case SendAllParamsState.EndSuccess:
                    // Ends through the overridden End below.
                    End(ErrorLog.SUCCESS);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Stops the wait bar started in Init and marks the device synced before calling the base
        /// End. When bFromUpdaFW is set, it refreshes the firmware manager device list and, unless
        /// the board-swap wizard is visible, shows the write-done message. That message does not
        /// depend on NeedBassWarning. The warning is cleared, except on the bFromUpdaFW path while
        /// the wizard is visible, and SUCCESS is returned whatever err was.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            device.waitbar.StopWaitBar();
            device.devinfo.IsSync = true;
            base.End(err);

            if (bFromUpdaFW)
            {
                nucore.MainWin.Update_FWManager_DeviceList();

                if (nucore.MainWin.WizardBoardSwapUI_IsVisible == false)
                {
                    string msg = nucore.lang.GetMsg(MsgID.MSG_WRITEDATAHEDD);
                    if (nucore.MainWin.NeedBassWarning)
                    {
                        nucore.MainWin.NeedBassWarning = false;
                    }
                    nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, msg);
                }
            }
            else
            {
                if (nucore.MainWin.NeedBassWarning)
                    nucore.MainWin.NeedBassWarning = false;
            }

            return ErrorLog.SUCCESS;
        }


        /// <summary>
        /// Required crossover phase inversion by model and output. PS115C models: outputs 0 and 1
        /// inverted. PS118C and PS128CBass: output 0 inverted, outputs 1 and 2 not. PS110C models:
        /// output 0 inverted. Any other model or output gives null, PS128C and PS108C included.
        /// </summary>
        bool? GetTargetXoverIversion(SOLNEREXModel model, int ch)
        {
            bool? ret = null;
            switch (model)
            {
                case SOLNEREXModel.PS115C:
                case SOLNEREXModel.PS115CBass:
                    if (ch == 0 || ch == 1)
                        ret = true;
                    break;

                case SOLNEREXModel.PS118C:
                case SOLNEREXModel.PS128CBass:
                    if (ch == 0)       ret = true;
                    if (ch == 1 || ch == 2) ret = false;
                    break;

                case SOLNEREXModel.PS110C:
                case SOLNEREXModel.PS110CBass:
                    if (ch == 0)
                        ret = true;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// True only for PS115C, PS115CBass and PS110CBass, which gates the LinPolaraty FIR preset
        /// loop; PS110C without Bass is not included.
        /// </summary>
        bool NeedInverseDelay(SOLNEREXModel model)
        {
            if (model == SOLNEREXModel.PS115C || model == SOLNEREXModel.PS115CBass || model == SOLNEREXModel.PS110CBass)
                return true;
            return false;
        }


        /// <summary>
        /// Per-model threshold, computed with ConfigID_Date2Value from a fixed date, that
        /// ConfigID_Check compares the device's ID against. Unlisted models get 0, which every
        /// device ID meets.
        /// </summary>
        ushort GetConfigID_forAllPreviousFix(SOLNEREXModel model)
        {
            ushort ret = 0;

            switch (model)
            {
                case SOLNEREXModel.PS110C:
                    ret = Utility.ConfigID_Date2Value(new DateTime(2025, 01, 14));
                    break;
                case SOLNEREXModel.PS110CBass:
                    ret = Utility.ConfigID_Date2Value(new DateTime(2025, 01, 14));
                    break;

                case SOLNEREXModel.PS115C:
                    ret = Utility.ConfigID_Date2Value(new DateTime(2023, 04, 20));
                    break;
                case SOLNEREXModel.PS115CBass:
                    ret = Utility.ConfigID_Date2Value(new DateTime(2023, 04, 20));
                    break;
                case SOLNEREXModel.PS118C:
                    ret = Utility.ConfigID_Date2Value(new DateTime(2023, 04, 28));
                    break;
                case SOLNEREXModel.PS128CBass:
                    ret = Utility.ConfigID_Date2Value(new DateTime(2023, 04, 21));
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Looks up two numbers per model and output and returns sqrt(resistance * 2 * load) as the
        /// hardware limiter level, with load passed back through the out parameter. Example for
        /// PS118C output 1: sqrt(300 * 8) ≈ 48.99; for PS110C output 0: sqrt(1000 * 12) ≈ 109.54.
        /// An unlisted model or output returns -1 with load -1, which SendLimiter_HWParams treats
        /// as no limiter.
        /// </summary>
        double GetHWLimiterParams(SOLNEREXModel model, int idx_ch, out int load)
        {
            double resistance = -1.0;
            load = -1;

            if (model == SOLNEREXModel.PS115C)
            {
                if (idx_ch == 0)
                {
                    resistance = 100.0; load = 4;
                }
                else if (idx_ch == 1)
                { 
                    resistance = 90.0;  load = 9;
                }
            }

            else if (model == SOLNEREXModel.PS115CBass)
            {
                if (idx_ch == 0)
                {
                    resistance = 170.0; load = 4;
                }
                else if (idx_ch == 1)
                {
                    resistance = 90.0;  load = 9;
                }
            }

            else if (model == SOLNEREXModel.PS118C)
            {
                if (idx_ch == 0)
                {
                    resistance = 200.0; load = 8;
                }
                else if (idx_ch == 1)
                {
                    resistance = 300.0; load = 4;
                }
                else if (idx_ch == 2)
                {
                    resistance = 50.0; load = 22;
                }
            }

            else if (model == SOLNEREXModel.PS128CBass)
            {
                if (idx_ch == 0)
                {
                    resistance = 450.0; load = 4;
                }
                else if (idx_ch == 1)
                {
                    resistance = 300.0; load = 4;
                }
                else if (idx_ch == 2)
                {
                    resistance = 50.0; load = 22;
                }
            }

            else if (model == SOLNEREXModel.PS110CBass)
            {
                if (idx_ch == 0)
                {
                    resistance = 300.0; load = 6;
                }
            }
            else if (model == SOLNEREXModel.PS110C)
            {
                if (idx_ch == 0)
                {
                    resistance = 1000.0; load = 6;
                }
            }

            // Both values must be set; otherwise the -1 default of resistance is returned.
            if (resistance > 0.0 && load >= 0)
                return Math.Sqrt(resistance * (2.0 * load));
            return resistance;
        }
    }
}
