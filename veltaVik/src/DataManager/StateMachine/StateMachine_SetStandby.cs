/*
 * Reacts to a device report that it entered or left standby. Entering standby sets the device to
 * Inconsistent/StandBy and ends at once. Leaving standby starts a DSP-ready wait on the device,
 * which resumes this machine in ReturnDSPReady. That step restores the gender (Real, or DemoDev
 * for a software mock) and marks the device compatible. End finishes the base machine, logs the
 * event with both flags and refreshes the main window's standby view in both directions.
 */
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    /// <summary>
    /// The device reports (keep-alive) that it entered or left standby on its own. Entering, it is
    /// shown in standby; leaving, the PC waits until its DSP is ready, then shows it running again.
    /// </summary>
    public class StateMachine_SetStandby : StateMachineManager
    {
        private enum SetStandby
        {
            CheckState,
            WaitDSPReady,
            ReturnDSPReady,
            EndSuccess,
            NumState
        }

        /// <summary>
        /// True when the device reported entering standby; it chooses the branch in CheckState and
        /// is logged as 1 or 0.
        /// </summary>
        private bool bStandBy;
        /// <summary>
        /// Only logged, as 1 or 0, in End; it does not change the flow.
        /// </summary>
        private bool bHighPowerState;

        public StateMachine_SetStandby(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        public ErrorLog Init(bool _bStandBy, bool _bHighPowerState, StateMachineReturnState _state)
        {
            // The base timeout of 130000 is larger than the 120000 passed to the DSP-ready wait,
            // so the outer machine outlasts the inner wait.
            Init(null, _state, 130000);
            bStandBy = _bStandBy;
            bHighPowerState = _bHighPowerState;
            Process();
            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((SetStandby)state)
            {
                case SetStandby.CheckState:
                    if (bStandBy)
                    {
                        device.devinfo.Gender = DeviceGender.Inconsistent;
                        device.devinfo.Inconsistent = InconsistentState.StandBy;
                        // Jumps over both DSP-ready steps. The immediate Process call runs
                        // EndSuccess, so the whole machine finishes inside Init.
                        state = (int)SetStandby.EndSuccess;
                        Process();
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;

                case SetStandby.WaitDSPReady:
                    // ReturnDSPReady is passed as the state this machine resumes in once the
                    // DSP-ready wait completes.
                    device.StateMachine_WaitForDSPReady_Init(120000, opcode, (int)SetStandby.ReturnDSPReady, device);
                    break;

                case SetStandby.ReturnDSPReady:
                    // A software-mock device goes back to DemoDev, any other to Real, and
                    // Inconsistent is cleared so the device is usable again.
                    device.devinfo.Gender = device.devinfo.comm_info.isSWMock ? DeviceGender.DemoDev : DeviceGender.Real;
                    device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    GoToNextStep();
                    break;

                case SetStandby.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            // The base End runs first. The log entry and UI refresh follow for every outcome, and
            // SUCCESS is returned whatever err was.
            base.End(err);
            nucore.logman.Log((uint)Opcode.SW_STANDBYDEVICE_EVENT, device.SN, (uint)err, (byte)(bStandBy ? 1 : 0), 0, 0, bHighPowerState ? 1 : 0);
            nucore.MainWin.UpdateUI_OnDeviceStandby(device);
            return ErrorLog.SUCCESS;
        }
    }
}
