/*
 * Reconnects a device that lost its link. Connect asks the core to open the socket. Connected
 * marks the device as demo or real and as compatible, and resumes the keep-alive. GetInitInfo may
 * re-read the device through a nested machine, and End refreshes the main window. Init sets
 * bFromUser and bCheckFWType, both passed to the connect call; bFromUser also decides whether a
 * failure is shown.
 */
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    /// <summary>
    /// A device whose connection was lost: the TCP connection is opened again, the keep-alive
    /// restarts and the device is identified again.
    /// </summary>
    public class StateMachine_ReconnectDevice : StateMachineManager
    {
        private enum ReconnectDevice
        {
            Connect,
            Connected,
            GetInitInfo,
            EndSuccess,
            NumState
        }

        private bool bFromUser;
        private bool bCheckFWType;

        public StateMachine_ReconnectDevice(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        public ErrorLog Init(bool _bFromUser, bool _bCheckFWType, StateMachineReturnState _state)
        {
            Init(null, _state, 150000);
            bFromUser = _bFromUser;
            bCheckFWType = _bCheckFWType;
            Process();
            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((ReconnectDevice)state)
            {
                case ReconnectDevice.Connect:
                    // the result comes back through OnConnectionResult to this opcode
                    nucore.DevMsg_ConnectDevice(device.SN, device.devinfo.comm_info.Address, device.devinfo.comm_info.port, device.Name,
                                                CommonDef.CONNECTSOCKET_MAXATTEMPT, device, opcode, bFromUser, bCheckFWType, true);
                    break;

                case ReconnectDevice.Connected:
                    // A software mock connection counts as a demo device; any other connection
                    // counts as a real one.
                    device.devinfo.Gender = device.devinfo.comm_info.isSWMock ? DeviceGender.DemoDev : DeviceGender.Real;
                    device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    device.DisableKeepAlive(false, opcode);
                    GoToNextStep();
                    break;

                case ReconnectDevice.GetInitInfo:
                    // The nested machine gets this opcode and EndSuccess as its return state, so
                    // when it finishes, control comes back straight to End.
                    if (bCheckFWType)
                        device.StateMachine_GetInitInfo_Init(false, true, false, 0, opcode, (int)ReconnectDevice.EndSuccess, device);
                    else
                        GoToNextStep();
                    break;

                case ReconnectDevice.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);
            device.waitbar.StopWaitBar();
            nucore.MainWin.OnConnectionStateChange(device);
            // A failed reconnect the user did not start only updates the connection state, with no
            // error shown.
            if (err != ErrorLog.SUCCESS && bFromUser)
                nucore.MainWin.UpdateUI_onDevConnectionError(device, err);
            // SUCCESS is returned whatever err was; the outcome reaches the user only through the
            // main window calls above.
            return ErrorLog.SUCCESS;
        }
    }
}
