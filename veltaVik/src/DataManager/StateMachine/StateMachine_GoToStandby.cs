/*
 * Puts a device into standby: it is finalized first if needed, and then the auto power-on command
 * is sent. End then disconnects the device, marks it offline and in standby, and moves the current
 * selection away from it.
 */
using CommonDefLibrary;
using Shared;
using System.Windows.Threading;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_GoToStandby : StateMachineManager
    {
        private enum GoToStandby
        {
            /// <summary>
            /// Finalize runs as a child machine that resumes this one at SendStandby; a device that
            /// is already finalized moves straight on.
            /// </summary>
            Finalize,
            SendStandby,
            EndSuccess,
            NumState
        }

        public StateMachine_GoToStandby(NUCoreApp  obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        #region PUBLIC METHODS

        public ErrorLog Init(StateMachineReturnState _state)
        {
            Init(null, _state, 6000);
            Process();
            return ErrorLog.SUCCESS;
        }

        #endregion

        #region PRIVATE METHODS
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((GoToStandby)state)
            {
                case GoToStandby.Finalize:
                    {
                        if (!device.IsFinalized)
                        {
                            device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, (int)GoToStandby.SendStandby, device);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;

                case GoToStandby.SendStandby:
                    {
                        byte[] bBuf = null;
                        int outlen = 0;
                        int len_rcvd = 0;

                        MsgFactory.Create_StartAutoPowerOn(true, false, ref bBuf, ref outlen, ref len_rcvd);

                        // Sent to the device's own address with 5000 as the wait value.
                        nucore.EnqueueMsg(device,
                            opcode,
                            default(PayloadVerMan),
                            bBuf,
                            outlen,
                            len_rcvd,
                            device.IDaddr,
                            new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1,
                            -1,
                            DevicePauseStreaming.Nope,
                            5000);


                    }
                    break;

                case GoToStandby.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }

        }

        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);

            device.waitbar.StopWaitBar();
            // Only a successful standby tears down the connection; on failure the device is left
            // as it was.
            if (err == ErrorLog.SUCCESS)
            {
                // The opcode is the sum of 40960 and DEVICE_SET_AUTOPOWERONTEST, and it is used
                // both to disable keep-alive and to set the device offline.
                uint target_opcode = (40960 + DevOpcode.DEVICE_SET_AUTOPOWERONTEST);
                device.DisableKeepAlive(true, target_opcode);
                device.DevMsg_Disconnect(true, false);
                device.DevMsg_SetOffline(target_opcode);
                // Gender Inconsistent together with StandBy is how the device is marked as being
                // in standby.
                device.devinfo.Gender = DeviceGender.Inconsistent;
                device.devinfo.Inconsistent = InconsistentState.StandBy;
                nucore.MainWin.UpdateUI_OnDeviceStandby(device);

               //  reposition momentarily CURRENT device to next available device on the list
               if(device.IsCurrent)
                {
                    bool bfound = false;
                    // The first real device in devices_list becomes current; if none is found, the
                    // fake device is set as current instead.
                    foreach(DeviceParams dev in nucore.devices_list)
                    {
                        if(dev.IsReal)
                        {
                            nucore.SetCurrentDevice(dev, true);
                            bfound = true;
                            break;
                        }
                    }
                    if(!bfound)
                    {
                        nucore.SetFakeAsCurrentDevice();
                    }
                }
            }
            return ErrorLog.SUCCESS;
        }

        #endregion


    }
}
