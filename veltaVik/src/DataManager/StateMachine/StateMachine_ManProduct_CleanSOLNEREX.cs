/*
 * Runs a stepwise clean-up of a device over the message queue. It first sends an empty group list.
 * Then, on firmware at or above the SOLNEREX_VCB_phase3 revision that also reports IsFWHEDD, it
 * clears the virtual CB extra data, flag and volume. Finally it hands off to the device's finalize
 * routine and ends. Init resets the device's VB info, starts the base state machine and the wait
 * bar, and calls Process for the first step. Process acts only on the current state: each sending
 * case enqueues one message and returns without changing state, and End stops the wait bar before
 * handing back to the base class.
 */
using CommonDefLibrary;
using Shared;
using Shared.Model;
using System.Timers;

namespace veltaVik.DataManager.StateMachine
{
    class StateMachine_ManProduct_CleanSOLNEREX : StateMachineManager
    {
        /// <summary>
        /// Steps of the clean-up. Process casts the base state to this enum, so each case matches
        /// the state's numeric value, with RemoveAllGroup at 0.
        /// </summary>
        enum ManProduct_CleanSOLNEREX
        {
            RemoveAllGroup,
            CleanVB_ExtraData,
            CleanVB_Flag,
            CleanVB_Volume,
            Finalize,
            EndSuccess,
            /// <summary>
            /// Last member, so its value (6) equals the number of states above it.
            /// </summary>
            NumState
        }
        public StateMachine_ManProduct_CleanSOLNEREX(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }
        WaitingParamsInterface waitbar;
        /// <summary>
        /// Returns SUCCESS on every path, so the result cannot tell a caller whether the sequence
        /// ran, was skipped, or ended at once.
        /// </summary>
        public ErrorLog Init(WaitingParamsInterface _waitbar, StateMachineReturnState _state)
        {
            // The VB info reset comes before any early return, so virtual and admin devices get it
            // too.
            device.extHWctr.ResetVBInfo();

            // Virtual or admin devices return before base.Init, so no state is set, no wait bar
            // starts and Process is never called.
            if (device.IsVirtual_or_Admin)
            {
                return ErrorLog.SUCCESS;
            }

            base.Init(null, _state, 30000);

            // In rescue mode the machine is initialised and then ended straight away with SUCCESS.
            // The waitbar field is still unset at this point, so End has no bar to stop and none
            // is ever started.
            if (device.IsInRescueMode)
            {
                End(ErrorLog.SUCCESS);
                return ErrorLog.SUCCESS;
            }
            this.waitbar = _waitbar;
            if (this.waitbar != null)
            { 
                this.waitbar.IsMarquee = true;
                this.waitbar.StartWaitBar();
            }
            Process();

            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            ManProduct_CleanSOLNEREX state_CleanSOLNEREX = (ManProduct_CleanSOLNEREX)state;
            switch (state_CleanSOLNEREX)
            {
                case ManProduct_CleanSOLNEREX.RemoveAllGroup:
                    byte[] pOut_RemoveAllGroup = null;
                    int len_RemoveAllGroup = 0;
                    int outfilterSize_RemoveAllGroup = 0;
                    // The group list is built from null, that is, with no groups in it.
                    MsgFactory.Create_SendGroupList(device.Protocol, (int)TxRx.SEND, null, ref pOut_RemoveAllGroup, ref len_RemoveAllGroup, ref outfilterSize_RemoveAllGroup);
                 
                    // Each step's message carries its own 5000 ms timeout.
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pOut_RemoveAllGroup, 
                        len_RemoveAllGroup, outfilterSize_RemoveAllGroup, 
                        device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                        timeout_ms: 5000);
                    break;
                case ManProduct_CleanSOLNEREX.CleanVB_ExtraData:
                    // The three CleanVB steps share this firmware gate. A device below that
                    // revision, or without IsFWHEDD, skips each of them through GoToNextStep
                    // without sending anything.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                    {
                        byte[] pOut_ExtraData = null;
                        int len_ExtraData = 0;
                        int outfilterSize_ExtraData = 0;
                        // Extra data is written as false and 0.0.
                        MsgFactory.Create_SetVirtualCB_ExtraData(device.count_msg, false, 0.0, ref pOut_ExtraData, ref len_ExtraData, ref outfilterSize_ExtraData);

                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pOut_ExtraData,
                            len_ExtraData, outfilterSize_ExtraData,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            timeout_ms: 5000);
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;
                case ManProduct_CleanSOLNEREX.CleanVB_Flag:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                    {

                        byte[] pOut_CleanFlag = null;
                        int len_CleanFlag = 0;
                        int outfilterSize_CleanFlag = 0;
                        // The flag is written as false.
                        MsgFactory.Create_SetVirtualCB_Flag(device.count_msg, false, ref pOut_CleanFlag, ref len_CleanFlag, ref outfilterSize_CleanFlag);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pOut_CleanFlag,
                            len_CleanFlag, outfilterSize_CleanFlag,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            timeout_ms: 5000);
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;
                case ManProduct_CleanSOLNEREX.CleanVB_Volume:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                    {
                        byte[] pOut_CleanVol = null;
                        int len_CleanVol = 0;
                        int outfilterSize_CleanVol = 0;
                        // Volume is written as 0 and 0.
                        MsgFactory.Create_SetVirtualCB_Volume(device.count_msg, 0, 0, ref pOut_CleanVol, ref len_CleanVol, ref outfilterSize_CleanVol);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pOut_CleanVol,
                            len_CleanVol, outfilterSize_CleanVol,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            timeout_ms: 5000);
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;

                case ManProduct_CleanSOLNEREX.Finalize:
                    // Finalization is delegated to the device with all five flags false, passing
                    // this machine's opcode and the EndSuccess state as an int.
                    device.StateMachine_Finalize_Init(false,false,false,false,false, ref_hWnd, opcode, (int)ManProduct_CleanSOLNEREX.EndSuccess);
                    break;

                case ManProduct_CleanSOLNEREX.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        /// <summary>
        /// Stops the wait bar if Init started one, then calls base.End. Returns SUCCESS whatever
        /// err is; err is only passed on to the base.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            if (waitbar != null)
            {
                waitbar.StopWaitBar();
            }
            base.End(err);
            return ErrorLog.SUCCESS;
        }
  
    }
}
