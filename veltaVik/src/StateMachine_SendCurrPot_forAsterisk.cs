/*
 * Drives a device through a short sequence of steps: send the current asterisk pot position, send
 * the virtual CB volume only on newer firmware, optionally hand off to the device's finalize state
 * machine, then end with success. Init stores the finalize choice and runs Process for the first
 * step. The inherited state value picks the case in Process, and each case either queues one
 * message or moves on through GoToNextStep. The finalize step is given EndSuccess as its return
 * state, so the chain closes in End.
 */
using System;
using System.Windows;
using Shared;
using CommonDefLibrary;
using veltaVik.DataManager.StateMachine;
using veltaVik.DataManager;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using veltaVik;


namespace veltaVik
{
    public class StateMachine_SendCurrPot_forAsterisk : veltaVik.DataManager.StateMachine.StateMachineManager
    {

        // Enum for state machines                      
        enum SendCurrPot_forAsterisk : int
        {
            SendCBPosition = 0,
            VCB_Volume,
            SendFinalize,
            EndSuccess,



        /// <summary>
        /// NumState equals 4, the number of real steps before it.
        /// </summary>
        NumState
        };



        /// <summary>
        /// Set in Init before Process runs. SendFinalize reads it to choose between skipping,
        /// finalizing, or finalizing and registering the device on the closing list.
        /// </summary>
        FinalizeOpEnum op;

        //---------------------------------------------------------------
        // Initialize
        //---------------------------------------------------------------
        public StateMachine_SendCurrPot_forAsterisk(NUCoreApp obj, DeviceParams dev, uint _opcode)
            : base(obj, dev, _opcode)

        {
        }


        //---------------------------------------------------------------
        // Initialize
        //---------------------------------------------------------------

        public ErrorLog Init(FinalizeOpEnum _op, StateMachineReturnState _state)
        {
            // Virtual and admin devices get SUCCESS without the machine starting, so no message is
            // queued and End is not reached.
            if (device.Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;
            if (device.Gender == DeviceGender.AdminDevice)
                return ErrorLog.SUCCESS;

            // The base initialization runs before op is stored and Process starts.
            Init(null, _state, 128000);

            op = _op;

            Process();
            return ErrorLog.SUCCESS;
        }


        //---------------------------------------------------------------
        // Process
        //---------------------------------------------------------------
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            SendCurrPot_forAsterisk itstate = (SendCurrPot_forAsterisk)state;

            switch (itstate)
            {
                case SendCurrPot_forAsterisk.SendCBPosition:
                    // The unfinalized flag is cleared before the pot message is built.
                    device.SetUnfinalized(false);

                    byte[] buf = null;
                    int buflen = 0;
                    int buf_capacity = 0;
                    // The factory sizes and fills buf through the ref parameters, using the
                    // firmware revision, message counter, asterisk position and CB volume.
                    MsgFactory.Create_SendAsteriskPotSel(device.FWRevision, device.count_msg, device.extHWctr.curr_asterisk_pos,
                                                                 device.extHWctr.volume_onCB,
                                                                 ref buf, ref buflen, ref buf_capacity);

                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, buf, buflen, buf_capacity, device.IDaddr,
                                      new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1,
                                      -1, DevicePauseStreaming.Pause, 5000);
                    break;

                case SendCurrPot_forAsterisk.VCB_Volume:
                    // A device below the phase3 revision, or one where IsFWHEDD is false, sends
                    // nothing here and moves straight on to SendFinalize.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD)
                    {
                        byte[] buf2 = null;
                        int buflen2 = 0;
                        int buf_capacity2 = 0;
                        MsgFactory.Create_SetVirtualCB_Volume(device.count_msg, device.extHWctr.volume_device, device.extHWctr.volume_group,
                                                          ref buf2, ref buflen2, ref buf_capacity2);

                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, buf2, buflen2, buf_capacity2, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1,
                                          -1, DevicePauseStreaming.Pause, 5000);
                        break;
                    }
                    else
                    {
                        GoToNextStep(null, 0);
                        break;
                    }

                case SendCurrPot_forAsterisk.SendFinalize:
                    // With nope, finalization is skipped and the machine proceeds to EndSuccess.
                    if (op == FinalizeOpEnum.nope)
                    {
                        GoToNextStep(null, 0);
                        break;
                    }
                    bool bFinalNeeded = (op == FinalizeOpEnum.todo_onClosing);
                    device.StateMachine_Finalize_Init(true, false, bFinalNeeded, false, false, null, opcode, (int)SendCurrPot_forAsterisk.EndSuccess, device);
                    // The device joins the closing list only when the final flag is set.
                    if (bFinalNeeded)
                        nucore.finalized_onclosing_list.Add(device);
                    break;

                case SendCurrPot_forAsterisk.EndSuccess:
                    End (ErrorLog.SUCCESS);
                    break;
            }
        }



        //---------------------------------------------------------------
        // End
        //---------------------------------------------------------------
        public override ErrorLog End(ErrorLog err)
        {
            // The wait bar stops only when retstate.opcode is zero. base.End runs in every case,
            // and the method returns SUCCESS whatever err was.
            if (retstate.opcode == 0)
                device.waitbar.StopWaitBar();

            base.End(err);
            return ErrorLog.SUCCESS;
        }



    }
}
