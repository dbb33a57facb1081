/*
 * Sends FIR filter settings to a device one channel at a time, walking the channels flagged in the
 * caller's mask. Init stores the request, can copy the live settings to a hardware preset, and
 * then drives Process. Process runs a state machine over the shared idx_ch cursor. For each
 * enabled channel it sends a custom FIR if one is set, either as one legacy message or, on newer
 * firmware, split into numbered packages. It then sends the standard FIR parameters unless only
 * custom data was asked for. End stops the wait bar, marks the preset unsaved if one was copied,
 * and tells the UI on success.
 */
using CommonDefLibrary;
using Shared;
using System;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_SendFIRCustom : StateMachineManager
    {
        /// <summary>
        /// States for Process, in enum order; the *_Return states come after their send states and
        /// are never assigned anywhere in this switch.
        /// </summary>
        enum SendFIRCustom
        {
            SwitchProtocol = 0,
            SendCustomParams,
            SendCustomParams_Return,
            SendCustomParams_HL,
            SendCustomParams_HL_Return,
            SendStandardParams,

            EndLoop,
            EndSuccess,
            NumState,
        }

        private ApplicationTab tab;
        private Shared.FIRChannelParams param = null;
        private bool bCopyRet;
        private bool[] vch;
        /// <summary>
        /// Last layer index sent in a message; -1 forces the next legacy message to carry its
        /// layer.
        /// </summary>
        private int old_iPg = -1;
        private bool bOnlyCustom;
        
        private int idx_pkg = 0;
        /// <summary>
        /// Number of packages needed for the current channel's custom taps on the HL path; set
        /// before the first package goes out.
        /// </summary>
        private int nPkg = 0;

        private CommonDefLibrary.ProtocolTypeMan protocol;

        public StateMachine_SendFIRCustom(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        { 
        }

        /// <summary>
        /// Sets up one run and starts it; returns SUCCESS on every path, and failures from the
        /// sends arrive later through End.
        /// </summary>
        public CommonDefLibrary.ErrorLog Init(CommonDefLibrary.ProtocolTypeMan _protocol, ApplicationTab _tab, int lv, bool[] _vch, bool _bOnlyCustom, Shared.FIRChannelParams _param, StateMachineReturnState _state)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            Init(null, _state, 16000u);

            tab = _tab;
            param = _param;
            bOnlyCustom = _bOnlyCustom;
            protocol = _protocol;
            this.idx_lv = lv;
            this.idx_ch = 0;
            this.idx_pkg = 0;
            this.nPkg = 0;
            this.old_iPg = -1;

            // Private copy of the mask, so the caller can change its array without affecting this
            // run.
            vch = new bool[_vch.Length];
            Array.Copy(_vch, vch, vch.Length);

            bCopyRet = false;
            // A preset copy only happens for a real level (lv >= 0) with auto-save on, and its
            // result later decides whether End marks the preset unsaved.
            if (nucore.MainWin.IsHWPresetAutoSave && lv >= 0)
            {
                bCopyRet = device.CopyLiveOnHWPreset(tab, lv, vch);
            }

            // The wait bar is shown only when no parent state machine is waiting on this one; End
            // stops it under the same test.
            if (retstate.opcode == 0)
            {
                device.waitbar.StartWaitBar();
            }

            // Virtual and admin devices get no messages; the run finishes at once as a success.
            if (device.Gender == DeviceGender.Virtual || device.Gender == DeviceGender.AdminDevice)
            {
                End(CommonDefLibrary.ErrorLog.SUCCESS);
                return err;
            }

            Process();
            return err;
        }

        public override void Process(byte[] rcvd = null, int _len = 0)
        {
            SendFIRCustom type = (SendFIRCustom)state;
            switch (type)
            {
                default: break;

                // Firmware is checked again for each channel, because EndLoop returns here rather
                // than to a send state.
                case SendFIRCustom.SwitchProtocol:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HLMSG))
                    {
                        state = (int)SendFIRCustom.SendCustomParams_HL;
                    }
                    else
                    {
                        state = (int)SendFIRCustom.SendCustomParams;
                    }
                    Process();
                    break;

                // Legacy path: the whole custom filter goes in one message; a disabled channel
                // skips straight to the next channel.
                case SendFIRCustom.SendCustomParams:
                    if (vch[idx_ch])
                    {
                        if (param.bUseCustom == true
                        && param.custom.taps_dec != null && param.custom.len > 0)
                        {
                            // A flat channel index splits into a layer and a position in that
                            // layer; for example, with NUMCHDSP_MAX of 8, channel 10 gives layer
                            // 1, position 2.
                            int idx_lay = (int)(idx_ch / CommonDef.NUMCHDSP_MAX);
                            int idx_ch_lay = (int)(idx_ch % CommonDef.NUMCHDSP_MAX);

                            DevicePauseStreaming stream_op = DevicePauseStreaming.Pause;

                            // Older firmware needs streaming paused around this message; newer
                            // firmware does not.
                            if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.RESTARTSTREAMING_DSPOPT))
                            {
                                stream_op = DevicePauseStreaming.Nope;
                            }

                            byte[] ret = null;
                            int len, size;

                            MsgFactory.Create_SendFIRCustom(device.FWRevision, device.GetDirectionFromTab(tab, false), idx_ch_lay, param, out ret, out len, out size);
                            // The layer is sent only when it differs from the previous message's
                            // layer; otherwise -1 is passed.
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, ret, len, size, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), (idx_lay == old_iPg) ? -1 : idx_lay, idx_lv, stream_op, 5000u);
                            old_iPg = idx_lay;
                        }
                        else
                        {
                            state = (int)SendFIRCustom.SendStandardParams;
                            Process();
                        }
                    }
                    else
                    {
                        state = (int)SendFIRCustom.EndLoop;
                        Process();
                    }
                    break;

                case SendFIRCustom.SendCustomParams_Return:
                    state = (int)SendFIRCustom.SendStandardParams;
                    Process();
                    break;

                case SendFIRCustom.SendCustomParams_HL:
                    if (vch[idx_ch])
                    {
                        if (param.bUseCustom == true
                        && param.custom.taps_dec != null && param.custom.len > 0)
                        {
                            int idx_lay = (int)(idx_ch / CommonDef.NUMCHDSP_MAX);
                            int idx_ch_lay = (int)(idx_ch % CommonDef.NUMCHDSP_MAX);
                            // Tap count after decimation, rounded up (the -1 + 1 cancels out); for
                            // example, len 100 with decf 3 gives ceil(33.3) = 34.
                            int taps_len = (int)Math.Ceiling(param.custom.len / (double)param.custom.decf) - 1 + 1;

                            // Ceiling division into packages: with 34 taps and a FIRPKG_LEN of 16,
                            // that is 2 full packages plus a remainder, so nPkg = 3.
                            nPkg = taps_len / CommonDef.FIRPKG_LEN;
                            if (taps_len % CommonDef.FIRPKG_LEN > 0)
                            {
                                nPkg++;
                            }

                            byte[] ret = null;
                            int len, size;

                            // idx_pkg selects the slice, and the flag marks the final package
                            // (idx_pkg == nPkg - 1) so the device knows the filter is complete.
                            MsgFactory.Create_SendFIRCustom_HL(device.FWRevision, device.count_msg, (tab == ApplicationTab.perceptout || tab == ApplicationTab.perceptin), device.GetDirectionFromTab(tab, false), idx_ch_lay, idx_lay, idx_pkg, (idx_pkg == nPkg-1), param, out ret, out len, out size);
                            // The HL message always passes -1 for the layer argument, since the
                            // layer is already inside the payload.
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.wMsgID, ret, len, size, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, idx_lv, DevicePauseStreaming.Nope, 5000u);
                            old_iPg = idx_lay;
                        }
                        else
                        {
                            state = (int)SendFIRCustom.SendStandardParams;
                            Process();
                        }
                    }
                    else
                    {
                        state = (int)SendFIRCustom.EndLoop;
                        Process();
                    }
                    break;

                // Sends the next package after each reply until all nPkg have gone out, then
                // resets idx_pkg for the next channel.
                case SendFIRCustom.SendCustomParams_HL_Return:
                    idx_pkg++;
                    if (idx_pkg < nPkg)
                    {
                        state = (int)SendFIRCustom.SendCustomParams_HL;
                        Process();
                    }
                    else
                    {
                        idx_pkg = 0;
                        GoToNextStep();
                    }
                    break;

                // Standard parameters follow any custom filter unless bOnlyCustom is set.
                case SendFIRCustom.SendStandardParams:
                    idx_pkg = 0;
                    if (vch[idx_ch] && !bOnlyCustom)
                    {
                        int idx_lay = (int)(idx_ch / CommonDef.NUMCHDSP_MAX);
                        int idx_ch_lay = (int)(idx_ch % CommonDef.NUMCHDSP_MAX);

                        // One-hot mask for this channel's position in its layer, so only that
                        // channel's standard parameters are sent.
                        bool[] ch = new bool[CommonDef.NUMCHDSP_MAX];
                        ch[idx_ch_lay] = true;

                        byte[] ret = null;
                        int len, size;

                        MsgFactory.Create_SendFIRFilter(device.Protocol ,device.FWRevision, device.GetDirectionFromTab(tab, false), ch, CommonDef.NUMCHDSP_MAX, param, out ret, out len, out size);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, ret, len, size, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), (idx_lay == old_iPg) ? -1 : idx_lay, idx_lv, DevicePauseStreaming.Nope, 5000u);
                        old_iPg = idx_lay;
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;

                // Advances to the next channel and restarts the protocol choice; after the last
                // one, control passes on through GoToNextStep.
                case SendFIRCustom.EndLoop:
                    idx_ch++;
                    if (idx_ch >= vch.Length)
                    {
                        GoToNextStep();
                    }
                    else
                    {
                        state = (int)SendFIRCustom.SwitchProtocol;
                        Process();
                    }
                    break;

                case SendFIRCustom.EndSuccess:
                    End(CommonDefLibrary.ErrorLog.SUCCESS);
                    break;
            }
        }

        /// <summary>
        /// Returns SUCCESS whatever err is; err only decides whether the UI gets the completion
        /// callback.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);

            if (retstate.opcode == 0)
            {
                device.waitbar.StopWaitBar();
            }

            if (bCopyRet) {
                device.extHWctr.bUnsaved = true;
            }
            // Cleared on every end, success or not.
            device.SetUnfinalized(false);

            if (err == CommonDefLibrary.ErrorLog.SUCCESS)
            {
                nucore.MainWin.UpdateUI_onSendFIRCustomDone(vch);
            }
            return CommonDefLibrary.ErrorLog.SUCCESS;
        }
    }
}
