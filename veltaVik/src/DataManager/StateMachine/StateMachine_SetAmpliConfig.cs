/*
 * Rebuilds a device's amplifier and auxiliary pin map from a table of amplifier settings, then
 * pushes it to the hardware as a step-by-step state machine. Init clears every pin entry in the
 * board info and refills it from the table, disables keep-alive and starts Process. It stops early
 * for virtual devices, when the DSP finalize check fails, or for admin and demo devices. Process
 * sends a software log entry and one amplifier-config message per output channel, stops streaming,
 * then hands off to nested firmware-switch and board-info machines whose return states bring
 * control back here. End logs the outcome, undoes the wait bar and keep-alive changes and, on
 * success, refreshes the GUI or informs the user.
 */
using CommonDefLibrary;
using Shared;
using Telerik.Windows.Controls;
using Telerik;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace veltaVik.DataManager.StateMachine
{
    class StateMachine_SetAmpliConfig : StateMachineManager
    {
        /// <summary>
        /// States walked by Process. SetAmpliMode_inConfig and SetAmpliMode_inConfig_endLoop form a
        /// per-channel loop driven by idx_ch. SwitchBootloader and SendBoardInfo launch nested
        /// state machines that are told to resume at SendBoardInfo and EndSuccess respectively.
        /// </summary>
        enum SetAmpliConfig
        {
            SendLogDev = 0,
            SetAmpliMode_inConfig,
            SetAmpliMode_inConfig_endLoop,
            StopStreaming,
            SwitchBootloader,
            SendBoardInfo,
            EndSuccess,

            NumState

        }
        /// <summary>
        /// Holds the result of DisableKeepAlive in Init, so End re-enables keep-alive only if this
        /// run actually turned it off.
        /// </summary>
        private bool bRestartKeepAlive;
        /// <summary>
        /// Chooses which confirmation text End shows on a successful top-level run.
        /// </summary>
        private bool bOnlyParam;
    
        public StateMachine_SetAmpliConfig(NUCoreApp obj, DeviceParams dev, uint _opcode) :
            base(obj, dev, _opcode)
        {

        }

        /// <summary>
        /// Returns SUCCESS, INTERRUPTEDBYTHEUSER or NULLPOINTER. On SUCCESS the machine has already
        /// either ended (admin or demo device) or started Process. On INTERRUPTEDBYTHEUSER End is
        /// not called and no wait bar or keep-alive change is made.
        /// </summary>
        public ErrorLog Init(AmpliConfigInfo[] ampli_idx_matrix, bool _bOnlyParam, System.Windows.Window hWnd, StateMachineReturnState _state)
        {
            // Virtual devices have no pin hardware, so nothing is initialised or sent and the
            // machine is never started.
            if (device.Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            Init(hWnd, _state, 174000u);
            bRestartKeepAlive = false;
            this.bOnlyParam = _bOnlyParam;
            // idx_ch is the channel counter for the SetAmpliMode_inConfig loop and must start at 0
            // before Process runs.
            idx_pg = 0;
            idx_ch = 0;

            ErrorLog retcode = ErrorLog.SUCCESS;
            // The DSP finalize check applies only to non-admin devices running as a top-level
            // machine, where retstate.opcode is 0; nested runs and admin devices skip it.
            if (!device.IsAdminDevice && this.retstate.opcode == 0x00 && !nucore.CheckforFinalizeDSP(this.device) )
            {
                retcode = ErrorLog.INTERRUPTEDBYTHEUSER;
            }
            else
            {
                // pin_aux_out is not in this check, yet it is indexed below, so all four arrays
                // must exist for the reset to complete.
                if (device.devinfo.boardInfo.pin_amplifier == null ||
                    device.devinfo.boardInfo.pin_aux_in == null ||
                    device.devinfo.boardInfo.pin_aux_ad == null)
                {
                    retcode = ErrorLog.NULLPOINTER;
                    End(retcode);
                    return retcode;
                }

                // Every entry is replaced with a fresh object, so any pin that no table row maps
                // stays in its default, unassigned state.
                for (int i = 0; i < device.devinfo.boardInfo.pin_amplifier.Length; i++)
                    device.devinfo.boardInfo.pin_amplifier[i] = new LibraryElemInfo();
                for (int i = 0; i < device.devinfo.boardInfo.pin_aux_in.Length; i++)
                    device.devinfo.boardInfo.pin_aux_in[i] = new PinAuxInfo();
                for (int i = 0; i < device.devinfo.boardInfo.pin_aux_ad.Length; i++)
                    device.devinfo.boardInfo.pin_aux_ad[i] = new PinAuxInfo();
                for (int i = 0; i < device.devinfo.boardInfo.pin_aux_out.Length; i++)
                {
                    device.devinfo.boardInfo.pin_aux_out[i] = new PinAuxInfo();
                    // ch on aux-out pins is used as a bitmask that rows OR their output bits into,
                    // so it must start at 0.
                    device.devinfo.boardInfo.pin_aux_out[i].ch = 0;
                }



                // Rows are consumed in order; the first row with model 0 or less ends the table,
                // and any later rows are ignored.
                for (int i = 0; i < ampli_idx_matrix.Length; i++)
                {
                    if(ampli_idx_matrix[i].model <= 0)
                        break;
                    // pin_out picks which amplifier slot the row fills; rows whose pin_out falls
                    // outside pin_amplifier are skipped entirely, including their aux pins.
                    int idx = (int)ampli_idx_matrix[i].pin_out;
                    if(idx >= 0 && idx < device.devinfo.boardInfo.pin_amplifier.Length)
                    { 
                        device.devinfo.boardInfo.pin_amplifier[idx].IDtype = ampli_idx_matrix[i].model;
                        device.devinfo.boardInfo.pin_amplifier[idx].idx = ampli_idx_matrix[i].idx;
                        device.devinfo.boardInfo.pin_amplifier[idx].ch = ampli_idx_matrix[i].ch;
                        device.devinfo.boardInfo.pin_amplifier[idx].mode = ampli_idx_matrix[i].mode;

                        //AUXAD
                        //Volt Monitoring
                        if (ampli_idx_matrix[i].auxad_volt != -1 &&
                            nucore.IsFirstChLinked(device, ampli_idx_matrix, i, AmplParams.Volt) && ampli_idx_matrix[i].auxad_volt < device.devinfo.boardInfo.pin_aux_ad.Length)
                        {
                            // Each monitoring pin is assigned only when its index is not -1, is
                            // within the array, and IsFirstChLinked approves this row for that
                            // parameter. ch then records the amplifier output the pin monitors. If
                            // two qualifying rows name the same pin, the later row wins.
                            device.devinfo.boardInfo.pin_aux_ad[ampli_idx_matrix[i].auxad_volt].IDtype = (int)AUXADType.AUXAD_VOLT;
                            device.devinfo.boardInfo.pin_aux_ad[ampli_idx_matrix[i].auxad_volt].ch = idx;
                        }
                        //Current Monitoring
                        if (ampli_idx_matrix[i].auxad_curr != -1 &&
                            nucore.IsFirstChLinked(device, ampli_idx_matrix, i, AmplParams.Curr) && ampli_idx_matrix[i].auxad_curr < device.devinfo.boardInfo.pin_aux_ad.Length)
                        {
                            device.devinfo.boardInfo.pin_aux_ad[ampli_idx_matrix[i].auxad_curr].IDtype = (int)AUXADType.AUXAD_CURR;
                            device.devinfo.boardInfo.pin_aux_ad[ampli_idx_matrix[i].auxad_curr].ch = idx;
                        }
                        //Temperature Monitoring
                        if (ampli_idx_matrix[i].auxad_temp != -1 &&
                            nucore.IsFirstChLinked(device, ampli_idx_matrix, i, AmplParams.Temp) && ampli_idx_matrix[i].auxad_temp < device.devinfo.boardInfo.pin_aux_ad.Length)
                        {
                            device.devinfo.boardInfo.pin_aux_ad[ampli_idx_matrix[i].auxad_temp].IDtype = (int)AUXADType.AUXAD_TEMP;
                            device.devinfo.boardInfo.pin_aux_ad[ampli_idx_matrix[i].auxad_temp].ch = idx;
                        }

                        //AUXIN
                        //Clipping Monitoring
                        if (ampli_idx_matrix[i].auxin_clip != -1 &&
                            nucore.IsFirstChLinked(device, ampli_idx_matrix, i, AmplParams.Clip) && ampli_idx_matrix[i].auxin_clip < device.devinfo.boardInfo.pin_aux_in.Length)
                        {
                            // The active-low flag selects the ACTIVELOW variant of the same input
                            // type; ch still records the amplifier output.
                            if (ampli_idx_matrix[i].auxin_ALclip == true)
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_clip].IDtype = (int)AUXINType.AUXIN_CLIP_ACTIVELOW;
                            else
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_clip].IDtype = (int)AUXINType.AUXIN_CLIP;
                            device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_clip].ch = idx;
                        }
                        //Protection Monitoring
                        if (ampli_idx_matrix[i].auxin_prot != -1 &&
                            nucore.IsFirstChLinked(device, ampli_idx_matrix, i, AmplParams.Prot) && ampli_idx_matrix[i].auxin_prot < device.devinfo.boardInfo.pin_aux_in.Length)
                        {
                            if (ampli_idx_matrix[i].auxin_ALprot == true)
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_prot].IDtype = (int)AUXINType.AUXIN_PROT_ACTIVELOW;
                            else
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_prot].IDtype = (int)AUXINType.AUXIN_PROT;
                            device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_prot].ch = idx;
                        }
                        //OvercurrProtection Monitoring
                        if (ampli_idx_matrix[i].auxin_ocurr != -1 &&
                            nucore.IsFirstChLinked(device, ampli_idx_matrix, i, AmplParams.OverCurrent) && ampli_idx_matrix[i].auxin_ocurr < device.devinfo.boardInfo.pin_aux_in.Length)
                        {
                            if (ampli_idx_matrix[i].auxin_ALocurr == true)
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_ocurr].IDtype = (int)AUXINType.AUXIN_OCURR_ACTIVELOW;
                            else
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_ocurr].IDtype = (int)AUXINType.AUXIN_OCURR;
                            device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_ocurr].ch = idx;
                        }
                        //OvertempProtection Monitoring
                        if (ampli_idx_matrix[i].auxin_otemp != -1 &&
                            nucore.IsFirstChLinked(device, ampli_idx_matrix, i, AmplParams.OverTemp) && ampli_idx_matrix[i].auxin_otemp < device.devinfo.boardInfo.pin_aux_in.Length)
                        {
                            if (ampli_idx_matrix[i].auxin_ALotemp == true)
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_otemp].IDtype = (int)AUXINType.AUXIN_OTEMP_ACTIVELOW;
                            else
                                device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_otemp].IDtype = (int)AUXINType.AUXIN_OTEMP;
                            device.devinfo.boardInfo.pin_aux_in[ampli_idx_matrix[i].auxin_otemp].ch = idx;
                        }
                        //AUXOUT ActiveLow




                        if (ampli_idx_matrix[i].auxout_enable != -1 && ampli_idx_matrix[i].auxout_enable < device.devinfo.boardInfo.pin_aux_out.Length)
                        {
                            //Enable
                            if (ampli_idx_matrix[i].auxout_ALenable == true)
                                device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_enable].IDtype = (int)AUXOUTType.AUXOUT_EN_ACTIVELOW;
                            else
                                device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_enable].IDtype = (int)AUXOUTType.AUXOUT_EN;

                            // Unlike the input pins, aux-out pins have no IsFirstChLinked check
                            // and accumulate one bit per output. For example, if outputs 0 and 2
                            // share an enable pin, ch becomes 1 | 4 = 5, while IDtype is taken
                            // from the last row that set it.
                            device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_enable].ch |= (1 << idx);
                        }
                        if (ampli_idx_matrix[i].auxout_sleep != -1 && ampli_idx_matrix[i].auxout_sleep < device.devinfo.boardInfo.pin_aux_out.Length)
                        {
                            //Sleep
                            if (ampli_idx_matrix[i].auxout_ALsleep == true)
                                device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_sleep].IDtype = (int)AUXOUTType.AUXOUT_SLEEP_ACTIVELOW;
                            else
                                device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_sleep].IDtype = (int)AUXOUTType.AUXOUT_SLEEP;

                            device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_sleep].ch |= (1 << idx);
                        }
                        if (ampli_idx_matrix[i].auxout_pmute != -1 && ampli_idx_matrix[i].auxout_pmute < device.devinfo.boardInfo.pin_aux_out.Length)
                        {
                            //PMute
                            if (ampli_idx_matrix[i].auxout_ALpmute == true)
                                device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_pmute].IDtype = (int)AUXOUTType.AUXOUT_PMUTE_ACTIVELOW;
                            else
                                device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_pmute].IDtype = (int)AUXOUTType.AUXOUT_PMUTE;

                            device.devinfo.boardInfo.pin_aux_out[ampli_idx_matrix[i].auxout_pmute].ch |= (1 << idx);
                        }
                    }
                }
            }
            // Reached only when no early return happened; NULLPOINTER has already returned above.
            if (retcode == ErrorLog.SUCCESS)
            {
                device.waitbar.StartWaitBar();
                // The returned flag records whether keep-alive was actually disabled here, so End
                // can restore it.
                bRestartKeepAlive = device.DisableKeepAlive(true, this.opcode);

                // Admin and demo devices only need the in-memory pin map, so they end at once and
                // End refreshes the GUI instead of contacting hardware.
                if (device.IsAdminDevice || device.IsDemoDevice)
                    End(ErrorLog.SUCCESS);
                else
                { 
                    Process();
                }
            }
            return retcode;
        }
      
        /// <summary>
        /// Runs the action for the current state. Sending states enqueue a message and leave the
        /// state unchanged, while skipped states call GoToNextStep or set the state and re-enter
        /// Process directly. rcvd and len are not read here.
        /// </summary>
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((SetAmpliConfig)state)
            {
                
                case SetAmpliConfig.SendLogDev:
                    // The log entry is sent only to real devices outside rescue mode whose
                    // firmware is at least the SWLOGonDEVICE revision; otherwise this step is
                    // skipped.
                    if (this.device.IsReal && !this.device.IsInRescueMode && this.device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SWLOGonDEVICE))
                    {
                        byte[] payload = new byte[8];
                        // The logged opcode is the caller's opcode for a nested run, or this
                        // machine's own opcode when running top-level.
                        Utility.CreateSWLogData_forDSP((int)Opcode.SW_AMPLIFIERCHANGING, 0, (int)((this.retstate.opcode == 0) ? this.opcode : this.retstate.opcode), payload);
                        byte[] msg = null;
                        int len_msg = 0;
                        int ncount_msg = 0;
                        MsgFactory.Create_SendSWLog(this.device.Protocol, (int)Opcode.SW_AMPLIFIERCHANGING, payload, ref msg, ref len_msg, ref ncount_msg);
                        this.nucore.EnqueueMsg(this.device, this.opcode, 0, msg, len_msg, ncount_msg, this.device.IDaddr, new AsyncModeMan(this.device.devinfo.async.bAllMsg, this.device.devinfo.async.bMultiPkg));
                    }
                    else
                    {
                        GoToNextStep();
                    }

                    break;

                case SetAmpliConfig.SetAmpliMode_inConfig:
                    if (this.device.IsReal && !this.device.IsInRescueMode)
                    {
                        // ch_full is the absolute output index; ch_pg is its position within one
                        // DSP block of NUMCHDSP_MAX channels, so with NUMCHDSP_MAX of 8, channel
                        // 10 gives ch_pg 2.
                        int ch_pg = idx_ch % CommonDef.NUMCHDSP_MAX;
                        int ch_full = idx_ch;
                        byte[] msg = null;
                        int len_msg = 0;
                        int len_rcvd = 0;
                        PayloadVerMan PayVer = 0;

                        // From the AMPLIMODE_newMAN firmware revision onward the mode sent is
                        // always MultiBridge; older firmware gets the per-channel mode stored in
                        // board info during Init.
                        int modeOld = device.FWRevision >= CommonDef.GetFWRevChange(RevChange.AMPLIMODE_newMAN) ? ((int)AmpliMode.MultiBridge) : device.devinfo.boardInfo.pin_amplifier[ch_full].mode;
                        MsgFactory.Create_SendPinAmpliConfig(device.Protocol, device.FWRevision, device.count_msg, false, false, 
                            ch_full, ch_pg, device.pin_amplifier[ch_full], (byte)modeOld, ref msg, ref len_msg, ref len_rcvd, ref PayVer);
                        nucore.EnqueueMsg(device, opcode, 0, msg, len_msg, len_rcvd, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg));
                    }
                    else
                    {
                        // Devices that are not real or are in rescue mode skip the whole channel
                        // loop, including the end-of-loop step, and go straight to StopStreaming.
                        state = (int)SetAmpliConfig.StopStreaming;
                        Process();
                    }
                    break;
                case SetAmpliConfig.SetAmpliMode_inConfig_endLoop:
                    // Advances to the next output. With NumPinOut of 4, channels 0 to 3 are sent,
                    // and when idx_ch reaches 4 the loop ends.
                    idx_ch++;
                    if (idx_ch < device.NumPinOut)
                    {
                        state = (int)SetAmpliConfig.SetAmpliMode_inConfig;
                        Process();
                    }
                    else
                    {
                        // Counters are reset so a later use of idx_pg or idx_ch starts from zero.
                        idx_pg = idx_ch = 0;
                        GoToNextStep();
                    }
                    break;

                case SetAmpliConfig.StopStreaming:
                    if (device.IsReal)
                    {
                        // For real devices this step waits on the stop-streaming message; other
                        // devices move straight on.
                        device.DevMsg_StopStreaming(opcode);
                    }
                    else
                        GoToNextStep();
                    break;

                case SetAmpliConfig.SwitchBootloader:
                    // Starts a nested firmware-switch machine, passing this machine's opcode and
                    // SendBoardInfo as the state to continue at.
                    device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoBootloader, this.ref_hWnd, 
                        true, true, false, true, false, false, opcode, (int)SetAmpliConfig.SendBoardInfo, null);
                    break;
                
                case SetAmpliConfig.SendBoardInfo:
                    // Writes all board info, including the pin map built in Init, through a nested
                    // machine that continues at EndSuccess.
                    device.StateMachine_SetBoardInfo_Init(SetBoardInfoEnum.All, true, false, false, null, null, 
                        opcode, (int)SetAmpliConfig.EndSuccess, null);
                    break;

                case SetAmpliConfig.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }

        }
        /// <summary>
        /// Always returns SUCCESS regardless of err; err only drives the log entry and the success
        /// actions below.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);
            nucore.logman.Log((uint)Opcode.SW_AMPLIFIERCHANGING, device.SN, (uint)err, 0x00, 0, 0, 0, 0, device.devinfo.Name, null);
            // Only a top-level run owns the wait bar; for a nested run, retstate.opcode is
            // non-zero and the caller stops it.
            if (retstate.opcode == 0x00)
                device.waitbar.StopWaitBar();

            // Restores keep-alive only if Init actually disabled it.
            if(bRestartKeepAlive)
                device.DisableKeepAlive(false, this.opcode);

            if (err == ErrorLog.SUCCESS)
            {
                if (device.IsAdminDevice || device.IsDemoDevice)
                {
                    nucore.MainWin.UpdateMainGUI();
                }
                else 
                {
                    if (this.retstate.opcode == 0x00)
                    {
                        // The DSP command and the confirmation box are issued only for top-level
                        // runs, so a nested run leaves them to its caller.
                        nucore.DSPSendCommand(0, true, 65316, 0, 1, 0, 0, device);
                        // bOnlyParam selects the settings-changed message; otherwise the
                        // amplifier-changed message is shown.
                        if(bOnlyParam)
                            nucore.ShowMessageBox(this.ref_hWnd, MessageBoxType.Information, System.Windows.MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.MsgID_Modify_SettingOK));
                        else
                            nucore.ShowMessageBox(this.ref_hWnd, MessageBoxType.Information, System.Windows.MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.MsgID_Modify_AmpliOK));
                        
                    }
                }
            }
            return ErrorLog.SUCCESS;
        }
    }
}
