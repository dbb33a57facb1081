/*
 * Walks nucore.devices_list one device at a time and asks each real device whose firmware supports
 * hardware presets for its currently selected hardware preset. It stops at the first device that
 * fails. A real device fails when its firmware is older than the HWPRESET revision, or when the
 * parsed curr_pos[0] is anything other than 2; non-real devices are passed over. idx_dev is the
 * cursor shared by the request state and the return state. bAsteriskOK carries the verdict,
 * because End is always called with SUCCESS and simply hands that flag to the main window.
 */
using System;
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_CheckAsteriskPosition : StateMachineManager
    {
        private enum CheckAsteriskPosition
        {
            GetInfo = 0,
            GetInfo_Return,
            EndSuccess,
            NumState
        }

        /// <summary>
        /// Cursor into nucore.devices_list. Init resets it, so a reused instance starts again at
        /// the first device.
        /// </summary>
        private int idx_dev = 0;
        /// <summary>
        /// Verdict passed to the main window in End. It starts true and is only ever cleared, so it
        /// stays true only if every real device passes.
        /// </summary>
        private bool bAsteriskOK = true;

        public StateMachine_CheckAsteriskPosition(NUCoreApp obj, UInt32 _opcode)
            : base(obj, null, _opcode)
        {
        }

        public ErrorLog Init(StateMachineReturnState _state)
        {
            this.Init(null, _state, 126000);

            this.idx_dev = 0;
            this.bAsteriskOK = true;

            this.Process();

            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            CheckAsteriskPosition state = (CheckAsteriskPosition)this.state;
            switch (state)
            {
                case CheckAsteriskPosition.GetInfo:
                    DeviceParams device = nucore.devices_list[idx_dev];

                    if (device.IsReal)   // -- 2016/06/02
                    {
                        // A real device below the HWPRESET firmware revision is never queried; it
                        // fails the check and ends the machine at once.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HWPRESET))
                        {
                            byte[] arr = null;
                            int fullLen = 0, nCntMsg2 = 0;

                            MsgFactory.Create_GetCurrSelHWPreset(ref arr, ref fullLen, ref nCntMsg2);

                            nucore.EnqueueMsg(device, this.opcode, PayloadVerMan.Standard, arr, fullLen, nCntMsg2, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                            break;
                        }

                        bAsteriskOK = false;
                        this.End(ErrorLog.SUCCESS);
                        return;
                    }

                    GoToNextStep();
                    break;
                case CheckAsteriskPosition.GetInfo_Return:
                    {
                        DeviceParams device2 = nucore.devices_list[idx_dev];
                        // A reply is parsed into the device's extHWctr only when bytes came in. A
                        // non-real device reaches this state without a reply and is not tested
                        // below.
                        if (rcvd != null && len != 0)
                        {
                            MsgParser.Parse_GetCurrSelHWPreset(rcvd, len, device2.extHWctr);
                        }

                        // Only position 2 is accepted. For example, a parsed curr_pos[0] of 1 on a
                        // real device clears bAsteriskOK and ends the run, leaving later devices
                        // unchecked.
                        if (device2.IsReal && device2.extHWctr.curr_pos[0] != 2)
                        {
                            bAsteriskOK = false;
                            this.End(ErrorLog.SUCCESS);
                            return;
                        }

                        idx_dev++;
                        if (idx_dev >= nucore.devices_list.Count)
                        {
                            GoToNextStep();
                            break;
                        }

                        // More devices remain, so the state is set back to GetInfo and Process is
                        // re-entered directly, which queues the next device's request within this
                        // same call.
                        this.state = (int)CheckAsteriskPosition.GetInfo;
                        this.Process();
                    }
                    break;
                case CheckAsteriskPosition.EndSuccess:
                    this.End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);

            // Runs after the base End on every finish path, including an early failure, so the
            // main window always receives the verdict.
            nucore.MainWin.OnCheckAsteriskEnd(bAsteriskOK);

            return ErrorLog.SUCCESS;
        }
    }
}
