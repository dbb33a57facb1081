/*
 * Reads the device's power status to learn whether the DSP is locked out. The machine ends with
 * SUCCESS when the reason is 0 and with PROTECTED otherwise. Init resets the reason and sends the
 * request, and the reply is parsed at ReturnPowerStatus. Another machine can instead hand the
 * reason over through SetValue while this one waits there, which jumps straight to the end.
 */
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    /// <summary>
    /// Checks the inputs and outputs of the power stage: the power status tells why the DSP is
    /// locked out (0: not locked). The value may also come from another machine reading the power
    /// status (SetValue, hooked by WaitForDSPReady).
    /// </summary>
    public class StateMachine_IOTest : StateMachineManager
    {
        private enum IOTest
        {
            ReqPowerStatus,
            ReturnPowerStatus,
            EndSuccess,
            NumState
        }

        public int lockoutreason;

        public StateMachine_IOTest(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        public ErrorLog Init(StateMachineReturnState _state)
        {
            Init(null, _state, 35000);
            // Cleared before the request, so a reason left from an earlier run cannot end this one
            // as PROTECTED.
            lockoutreason = 0;
            Process();
            return ErrorLog.SUCCESS;
        }

        public void SetValue(int _lockoutreason)
        {
            lockoutreason = _lockoutreason;
            // Only a machine waiting for its reply takes the shortcut; in any other state the
            // value is just stored.
            if ((IOTest)state == IOTest.ReturnPowerStatus)
            {
                state = (int)IOTest.EndSuccess;
                Process();
            }
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((IOTest)state)
            {
                case IOTest.ReqPowerStatus:
                    {
                        byte[] msg = null;
                        int len_send = 0, len_rcvd = 0;
                        MsgFactory.Create_GetDevicePowerStatus(ref msg, ref len_send, ref len_rcvd);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, len_send, len_rcvd, CommonDef.DEV_BROADCAST_ADDRESS,
                                          new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, 30000);
                    }
                    break;

                case IOTest.ReturnPowerStatus:
                    // A missing or empty reply leaves lockoutreason as it was, 0 after Init, so
                    // the machine then ends with SUCCESS.
                    if (rcvd != null && len != 0)
                    {
                        bool bReady = false, bStandby = false;
                        // The parse also refreshes the device's DSP clock; the ready and standby
                        // flags it fills are not kept.
                        MsgParser.Parse_GetDevicePowerStatus(device.FWRevision, rcvd, len, ref bReady, ref bStandby, ref device.devinfo.fwInfo.dspclock, ref lockoutreason);
                    }
                    GoToNextStep();
                    break;

                case IOTest.EndSuccess:
                    End(lockoutreason == 0 ? ErrorLog.SUCCESS : ErrorLog.PROTECTED);
                    break;
            }
        }
    }
}
