/*
 * Walks a list of devices one at a time. Each device is asked to keep its own address, mask and
 * gateway but switch DHCP to the flag paired with it, and its answer is read before the next
 * device starts. Init pauses keepalive on every listed device and starts Process. The EndLoop step
 * advances idx_dev. End either skips a failed device and carries on with the next one or, after
 * the last device, turns keepalive back on, tells the main window and lists the devices that
 * failed.
 */
using CommonDefLibrary;
using Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_ChangeDHCP : StateMachineManager
    {
        /// <summary>
        /// Parallel to bDHCP: entry i is sent the DHCP flag bDHCP[i]. Init refuses to start when
        /// the two counts differ.
        /// </summary>
        List<DeviceParams> dev_list;
        List<bool> bDHCP;

        /// <summary>
        /// Indexes into dev_list of devices whose step ended in an error; they are listed in a
        /// message box once the run is over.
        /// </summary>
        List<int> device_witherror;

        /// <summary>
        /// Index of the device being handled; it only grows, from 0 up to dev_list.Count.
        /// </summary>
        int idx_dev;

        private enum ChangeDHCPState
        {
            SendDHCP,
            RetrurnDHCP,
            DeviceConnected,
            DeviceInitialized,
            EndLoop,
            NumState
        }

        /// <summary>
        /// The device's address at the moment its request goes out, copied so the reply can be
        /// checked against it.
        /// </summary>
        byte[] targetIP;

        /// <summary>
        /// Filled by the request call through ref and handed back to the reply parser for the same
        /// device.
        /// </summary>
        bool bMultiCast;

        public StateMachine_ChangeDHCP(NUCoreApp obj, uint _opcode) : base(obj, null, _opcode)
        {
            device_witherror = new List<int>();
            targetIP = new byte[4];
        }

        #region PUBLIC METHODS
        public ErrorLog Init(List<DeviceParams> _dev_list, List<bool> _bDHCP, Window hWnd, StateMachineReturnState _state)
        {
            ErrorLog e = ErrorLog.SUCCESS;
            dev_list = _dev_list;
            bDHCP = _bDHCP;
            bMultiCast = false;
            device_witherror = new List<int>();

            // Each early return reports SUCCESS without starting the machine or touching
            // keepalive.
            if (nucore.devices_list.Count == 0)
                return e;
            if (dev_list.Count == 0)
                return e;
            if (dev_list.Count != bDHCP.Count)
                return e;


            Init(hWnd, _state, 10000);
            idx_dev = 0;

            // disable keeplive
            foreach (DeviceParams dev in dev_list)
            {
                // Keepalive stays off for every listed device until End turns it back on for all
                // of them.
                dev.DisableKeepAlive(true, opcode);
            }

            Process();

            return e;
        }
        #endregion
        #region PRIVATE METHODS
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((ChangeDHCPState)state)
            {
                case ChangeDHCPState.SendDHCP:
                    // IP request (send/wait for return CMD REQUEST_NEW_ADDRESS/RETURN_NEW_ADDRESS)
                    Array.Copy(dev_list[idx_dev].devinfo.comm_info.Address, targetIP, 4);
                    bool bChangeOnlyDHCP = false;
                    // The request reuses the device's current address, mask and gateway, so only
                    // the DHCP choice differs. When the call reports MSGNOTQUEUED the machine
                    // steps on by itself; otherwise it stays in SendDHCP here.
                    if (dev_list[idx_dev].DevMsg_SendNewAddress_Req(
                                        dev_list[idx_dev].devinfo.comm_info.Address,
                                        dev_list[idx_dev].devinfo.comm_info.subnetmask,
                                        dev_list[idx_dev].devinfo.comm_info.gateway,
                                        bDHCP[idx_dev],
                                        ref bChangeOnlyDHCP,
                                        ref bMultiCast,
                                        opcode) == ErrorLog.MSGNOTQUEUED)
                    {
                        GoToNextStep();
                    }
                    break;

                case ChangeDHCPState.RetrurnDHCP:
                    {
                        // No reply, or a reply whose first three bytes are zero, is not checked:
                        // the device is passed on to EndLoop. The len of 1 given there is not
                        // read.
                        if (rcvd == null || (rcvd[0] == 0 && rcvd[1] == 0 && rcvd[2] == 0))
                        {
                            state = (int)ChangeDHCPState.EndLoop;
                            Process(null, 1);
                            break;
                        }

                        ErrorLog e = ErrorLog.SUCCESS;
                        e = dev_list[idx_dev].DevMsg_SendNewAddress_Return(bMultiCast, rcvd, len, targetIP, false, opcode, false);

                        switch (e)
                        {
                            // These two results leave the state unchanged, so this device is not
                            // advanced here.
                            case ErrorLog.NEEDTCPRESTART:
                            case ErrorLog.CHANGEIPFAILED:
                                break;

                            default:
                                {
                                    // IP changed, so re-enable the keepalive
                                    if (dev_list[idx_dev].keepalive.DisableAll)
                                    {
                                        // A 200 ms pause comes before keepalive is switched back
                                        // on, for this device alone.
                                        System.Threading.Thread.Sleep(200);
                                        dev_list[idx_dev].DisableKeepAlive(false, opcode);
                                    }
                                    state = (int)ChangeDHCPState.EndLoop;
                                    Process(null, 0);
                                }
                                break;

                        }
                    }
                    break;
                case ChangeDHCPState.DeviceConnected:
                    state = (int)ChangeDHCPState.EndLoop;
                    Process(null, 0);
                    break;

                case ChangeDHCPState.DeviceInitialized:
                    // Here len carries an ErrorLog code, not a byte count.
                    dev_list[idx_dev].RestartTCP_Return((ErrorLog)len);
                    GoToNextStep();
                    break;

                case ChangeDHCPState.EndLoop:
                    {
                        // next loop
                        idx_dev++;
                        // Example: with three devices, finishing index 2 makes idx_dev 3, which
                        // ends the run with SUCCESS.
                        if (idx_dev >= dev_list.Count)
                        {
                            End(ErrorLog.SUCCESS);
                        }
                        else
                        {
                            state = (int)ChangeDHCPState.SendDHCP;
                            Process();
                        }

                    }
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {

            // A failure is recorded and skipped rather than ending the run. If device 1 of 3
            // fails, idx_dev becomes 2, index 1 is stored, device 2 starts at SendDHCP, and End
            // returns SUCCESS. A failure on the last device is still stored and then falls through
            // to the shut-down below.
            if(err != ErrorLog.SUCCESS)
            {
                idx_dev++;
                device_witherror.Add(idx_dev - 1);

                if (idx_dev < dev_list.Count)
                {
                    state = (int)ChangeDHCPState.SendDHCP;
                    Process();

                    return ErrorLog.SUCCESS;
                }
            }

            // reactivate KeepAlive
            foreach (DeviceParams dev in dev_list)
            {
                dev.DisableKeepAlive(false, opcode);
            }

            // The main window is told before base.End runs and before any error list is shown.
            nucore.MainWin.GenericChildUI_SetDHCPEnd();

            base.End(err); 

            if(device_witherror.Count>0)
            {
                // Each failed device adds one line with its name and address.
                string strDev = "Error changing DHCP for:";
                foreach(int i in device_witherror)
                {
                    if(i>=0)
                    {
                        strDev += "\n" + dev_list[i].devinfo.Name + " (" + dev_list[i].devinfo.comm_info.AddressString + ")";
                    }
                }
                nucore.ShowMessageBox(ref_hWnd, MessageBoxType.Information, MessageBoxButton.OK, strDev);
            }

            return ErrorLog.SUCCESS;
        }


        #endregion
    }
}
