/*
 * Connects a listed device by SN, address and port under this machine's opcode. Once it is
 * connected, its gender and compatibility are set and the init-info machine runs, resuming this
 * one at EndSuccess. End reports a failure in a warning box, or marks the device synced and
 * refreshes the lists.
 */
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    /// <summary>
    /// A device the discovery only listed (found fast, or held by another PC): it is connected and
    /// identified now. A device still held elsewhere stays as it is and the user is told.
    /// </summary>
    public class StateMachine_FastDiscovery : StateMachineManager
    {
        private enum FastDiscovery
        {
            Connect,
            Connected,
            EndSuccess,
            NumState
        }

        public StateMachine_FastDiscovery(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        public ErrorLog Init(StateMachineReturnState _state)
        {
            // The marquee wait bar runs for the whole connect and identification; End stops it.
            Init(null, _state, 150000);
            device.waitbar.IsMarquee = true;
            device.waitbar.StartWaitBar();
            Process();
            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((FastDiscovery)state)
            {
                case FastDiscovery.Connect:
                    nucore.DevMsg_ConnectDevice(device.SN, device.devinfo.comm_info.Address, device.devinfo.comm_info.port, device.Name,
                                                CommonDef.CONNECTSOCKET_MAXATTEMPT, device, opcode, true, true, true);
                    break;

                case FastDiscovery.Connected:
                    // A software mock is treated as a demo device, and anything else as a real
                    // one.
                    device.devinfo.Gender = device.devinfo.comm_info.isSWMock ? DeviceGender.DemoDev : DeviceGender.Real;
                    device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    device.StateMachine_GetInitInfo_Init(true, true, false, 0, opcode, (int)FastDiscovery.EndSuccess, device);
                    break;

                case FastDiscovery.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);
            device.waitbar.StopWaitBar();
            // A failure shows a generic error built from the SN, the fast-discovery opcode and the
            // error code.
            if (err != ErrorLog.SUCCESS)
                nucore.ShowMessageBox(MessageBoxType.Warning, System.Windows.MessageBoxButton.OK, Utility.GetGenericErrorString(device.SN, (int)Opcode.STATEMACHINE_FASTDISCOVERY, (int)err));
            else
            {
                // the device is marked in sync and read, as after an identification without parent
                if (nucore.MainWin.WizardBoardSwapUI_IsVisible == false)
                    device.devinfo.IsSync = true;
                // The sync flag is not set while the board swap wizard is visible, but the
                // discovery list is refreshed on every success.
                nucore.DiscoveryDevice_UpdateList(true);
            }
            // The device list is refreshed on failure too.
            nucore.MainWin.UpdateDeviceList();
            return ErrorLog.SUCCESS;
        }
    }
}
