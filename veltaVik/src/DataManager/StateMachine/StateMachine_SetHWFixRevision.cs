/*
 * Sets a device's HWFix_Revision and writes it to the hardware through a chain of steps. Init
 * stores the new value in boardInfo.HWFix_Revision, checks the device, starts the wait bar and
 * calls Process. Process finalizes the device if needed, switches to the bootloader, reads
 * advanced board page 1 and writes it back from devinfo, and can switch back to target firmware.
 * Finalizing and firmware switching are handed to other state machines started on the device, each
 * given this machine's opcode and a state number. End clears the production-test notification and
 * refreshes the GUI.
 */
using CommonDefLibrary;
using Shared;
using System.Windows;

namespace veltaVik.DataManager.StateMachine
{
    class StateMachine_SetHWFixRevision : StateMachineManager
    {
        bool bRestartKeepAlive;

        bool bReconnect;
        bool switchToTarget;

        public StateMachine_SetHWFixRevision(NUCoreApp obj, DeviceParams dev, uint _opcode)
            : base(obj, dev, _opcode)
        {

        }

        public ErrorLog Init(uint? new_val, bool _bReconnect, bool _switchToTarget, Window hWnd, StateMachineReturnState _state)
        {
            // The new revision is stored before the virtual-device check, so a virtual device
            // keeps the value locally and gets SUCCESS without any device traffic.
            if (new_val != null && new_val.HasValue)
                device.devinfo.boardInfo.HWFix_Revision = (int)new_val.Value;

            if (device.Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;
            
            Init(hWnd, _state, 182000u);

            bReconnect = _bReconnect;
            this.switchToTarget = _switchToTarget;

            bRestartKeepAlive = false;
            ErrorLog ret = ErrorLog.SUCCESS;
            // For a non-admin device with retstate.opcode 0, CheckforFinalizeDSP returning false
            // makes Init return INTERRUPTEDBYTHEUSER without starting the wait bar or any step.
            if (!device.IsAdminDevice && retstate.opcode == 0)
            {
                if (!nucore.CheckforFinalizeDSP(device))
                {
                    ret = ErrorLog.INTERRUPTEDBYTHEUSER;
                }
            }
            if (ret == ErrorLog.SUCCESS)
            {
                device.waitbar.StartWaitBar();
                bRestartKeepAlive = device.DisableKeepAlive(true, opcode);
                // Admin and demo devices end with SUCCESS at once, after the wait bar and
                // keep-alive change, so End still sends its GUI notifications.
                if (device.IsAdminDevice || device.IsDemoDevice)
                {
                    End(ErrorLog.SUCCESS);
                    return ret;
                }

                nucore.MainWin.ManProdTestUI_NotifySetHWFix(device.SN, true);
                Process();
            }
            return ret;
        }

        enum SetHWFixRevision
        {
            Finalize = 0,
            SwitchBootloader,
            ReqAdvPage1,
            SetAdvPage1,
            SwitchTarget,
            EndSuccess,
            NumState
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((SetHWFixRevision)state)
            {
                // The literal 1 equals SwitchBootloader's enum value, 2 below equals ReqAdvPage1
                // and 5 equals EndSuccess; renumbering the enum changes what these numbers line up
                // with.
                case SetHWFixRevision.Finalize:
                    if (!device.IsFinalized)
                        device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, 1, device);
                    else
                        GoToNextStep();
                    break;
                case SetHWFixRevision.SwitchBootloader:
                    device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoBootloader, ref_hWnd,
                        true, true, false, true, true, true, opcode, 2, null);
                    break;
                case SetHWFixRevision.ReqAdvPage1:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.PREMIC_LIB))
                    {
                        byte[] msg_payload = null; int len_payload = 0; int len_rcvd = 0;
                        MsgFactory.Create_GetDeviceAdvancedBoardInfo(1, ref msg_payload, ref len_payload, ref len_rcvd);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload, len_payload, len_rcvd,
                             device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                             -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetHWFixRevision.SetAdvPage1:
                    if (rcvd != null && len != 0)
                    {
                        byte[] msg_payload1 = null; int len_payload1 = 0; int len_rcvd1 = 0;
                        // devinfo already holds the new HWFix_Revision from Init, and the page is
                        // written only when the read returned bytes.
                        MsgFactory.Create_SetDeviceAdvancedBoardInfo(device.Protocol, (uint)nucore.SWRevision, device.devinfo, rcvd, 1,
                            ref msg_payload1, ref len_payload1, ref len_rcvd1);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload1, len_payload1, len_rcvd1,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetHWFixRevision.SwitchTarget:
                    // The target switch runs if either flag is set, and bReconnect is passed as
                    // its first two flags. The fourth flag is true only while the production-test
                    // UI is hidden.
                    if (switchToTarget || bReconnect)
                    {
                        device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoTarget, ref_hWnd,
                            bReconnect, bReconnect,
                            false, !nucore.MainWin.ManProdTestUI_IsVisible, true, true, opcode, 5, null);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetHWFixRevision.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Calls base.End, clears the notification Init set for this serial number and refreshes
        /// the GUI; returns SUCCESS whatever err was.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);
            nucore.MainWin.ManProdTestUI_NotifySetHWFix(device.SN, false);
            nucore.MainWin.UpdateGUI_onHWFixRevisionChanged();
            return ErrorLog.SUCCESS;
        }
    }
}
