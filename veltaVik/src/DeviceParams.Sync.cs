/*
 * Builds, queues and parses device messages for one DeviceParams: board-info decoding picked by
 * firmware revision, group lookup, master parameters, initial sync, async setup, IP address change
 * with TCP reconnect, streaming start/stop, disconnect, custom FIR filter download, and channel
 * gain/delay updates. Most senders first return early for Virtual and AdminDevice genders, then
 * compare FWRevision with CommonDef.GetFWRevChange thresholds to choose a message layout. They
 * build bytes through MsgFactory and hand them to nucore.EnqueueMsg, usually with an AsyncModeMan
 * built from devinfo.async, which DevMsg_InitAsyncMessage sets. Request and reply come as
 * _Req/_Return pairs, and DevMsg_SendNewAddress_Return stores bShowMessageBox_onRestartTCP for
 * RestartTCP_Return to read later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using veltaVik.DataBlocks;
using Shared;
using CommonDefLibrary;
using veltaVik.DataManager.StateMachine;

namespace veltaVik
{
    #region Device Communication Parameters

    public partial class DeviceParams : INotifyPropertyChanged
    {
        #region Load Messages

        /// <summary>
        /// Picks the BoardInfo decoder for the layout the given software revision wrote, testing
        /// thresholds in ascending order so the first one above swrev wins; for example a swrev at
        /// or above AMPLI_PINAUX but below PREMIC_LIB uses FromBytes_r515. Here swrev is compared
        /// directly with RevChange members, and only the r955 decoder also receives swrev. Returns
        /// false without touching info when swrev is at or above NUMCHSW_MAX_OPT.
        /// </summary>
        public bool LoadBoardInfoOldData(uint swrev, ref BoardInfo info, byte[] data, int offset)
        {
            if (swrev < RevChange._16CHANNEL)
                info.FromBytes_r323(data, offset);
            else if (swrev < RevChange.AMPLI_PINAUX)
                info.FromBytes_r434(data, offset);
            else if (swrev < RevChange.PREMIC_LIB)
                info.FromBytes_r515(data, offset);
            else if (swrev < RevChange.BTMODEL)
                info.FromBytes_r545(data, offset);
            else if (swrev < RevChange._32CHANNEL)
                info.FromBytes_r613(data, offset);
            else if (swrev < RevChange.NUMCHSW_MAX_OPT)
                info.FromBytes_r955(swrev, data, offset);
            else
                return false;
            return true;
        }
        #endregion Load Messages
       

        /// <summary>
        /// Fills grouplist slots 0..NUMDEVGROUP_MAX-1 with the GroupParams whose ID matches the IDs
        /// from GetGroupList(lv, idxmod). A slot ID of -1, or an ID with no match in
        /// group_paramslist, leaves that slot null, and with duplicate IDs the first match in the
        /// list wins. Both grouplist and the returned ID array must hold at least NUMDEVGROUP_MAX
        /// entries.
        /// </summary>
        public void CreateGroupList(int lv, int idxmod, object[] grouplist, List<GroupParams> group_paramslist)
        {
            int[] idgroup = GetGroupList(lv, idxmod);
            // If there is no group list, grouplist keeps whatever it held before; it is not
            // cleared.
            if (idgroup == null)
                return;

            for (int g = 0; g < CommonDef.NUMDEVGROUP_MAX; g++)
            {
                // Each slot is reset before searching so an entry from an earlier call cannot
                // survive when no match is found now.
                grouplist[g] = null;
                if (idgroup[g] != -1)
                {
                    foreach (GroupParams a in group_paramslist)
                    {
                        if (a.ID == idgroup[g])
                        {
                            grouplist[g] = a;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns MSGNOTQUEUED for Virtual and AdminDevice devices. Sends only when firmware
        /// supports MASTERGAIN. Otherwise, on a real device with bShowIncompWarning set, it shows
        /// the incompatibility dialog and returns ACKTIMEOUT; in every other case it returns
        /// MSGNOTQUEUED.
        /// </summary>
        public  CommonDefLibrary.ErrorLog DevMsg_SendMasterParams(Shared.MasterLiveParams param, bool bSlowlyUpdate, bool bShowIncompWarning, uint sm_opcode=0)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.MSGNOTQUEUED;

            // Don't manage msg for DM064/DM128
            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return err;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return err;


            if (FWRevision >= CommonDef.GetFWRevChange(RevChange.MASTERGAIN))
            {
                byte[] arrMsgFin = null;
                int totalbyte_msg = 0;
                int npkgs = 0;
                // The payload is built from nucore.master together with bSlowlyUpdate.
                MsgFactory.Create_SendMasterParams(Protocol, nucore.master, bSlowlyUpdate, ref arrMsgFin, ref totalbyte_msg, ref npkgs);
                // The async mode copies the current devinfo.async flags, so its behaviour depends
                // on whether DevMsg_InitAsyncMessage has run.
                nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.Standard, arrMsgFin, totalbyte_msg, npkgs, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false));
                err = CommonDefLibrary.ErrorLog.SUCCESS;
            }
            else if (IsReal && bShowIncompWarning)
            {
                nucore.ShowMessageBox(MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.INCOMPATIBLE_S2S));
                return CommonDefLibrary.ErrorLog.ACKTIMEOUT;
            }

            return err;
        }

        #region Synchronization

        /// <summary>
        /// Queues the initial sync message and, if the device was streaming when the call began,
        /// queues a start-streaming request after it. The result is always SUCCESS, and Virtual and
        /// AdminDevice devices skip everything.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_InitSync(LiveMemParams[] livemem, int curr_live)
        {
            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return CommonDefLibrary.ErrorLog.SUCCESS;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return CommonDefLibrary.ErrorLog.SUCCESS;

            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            // Streaming state is read before the sync message is queued, so the restart decision
            // reflects the state at entry.
            bool bRestartStreaming = false;
            if (IsStreaming)
                bRestartStreaming = true;
            
            // Only the first of the six parameter flags is set; the other five stay false, so the
            // factory receives a single selected item.
            bool[] b_send_message = new bool[6];  // Set to true all parameters to be sent
            b_send_message[0] = true;

            // Create the message
            byte[] arrMsgFin = null;
            int totalbyte_msg = 0;
            int npkgs = 0;
            // The message uses nucore.CurrLiveMem and the device firmware revision.
            MsgFactory.Create_InitSync(Protocol, this.FWRevision, b_send_message, nucore.CurrLiveMem, ref arrMsgFin, ref totalbyte_msg, ref npkgs);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.Standard, arrMsgFin, totalbyte_msg, npkgs, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false));


            // Re-Start Streaming, if previously streaming was active
            if (bRestartStreaming)
                this.DevMsg_StartStreaming();

            return err;
        }

        #endregion Synchronization


        #region Async Manager

        /// <summary>
        /// Switches the device to the newer async scheme by setting devinfo.async and sending those
        /// flags. Returns MSGNOTQUEUED when async is disabled in admin settings or the firmware
        /// predates NEWASYNCMANAGEMENT. Virtual and AdminDevice devices get SUCCESS with nothing
        /// sent.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_InitAsyncMessage(uint sm_opcode=0)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;
           
            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return err;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return err;

            if (nucore.admin.DisableAsync)
                return CommonDefLibrary.ErrorLog.MSGNOTQUEUED;

            if (FWRevision < CommonDef.GetFWRevChange(RevChange.NEWASYNCMANAGEMENT))
                return CommonDefLibrary.ErrorLog.MSGNOTQUEUED;
            
            // These flags are written before Create_EnableAsyncComm reads devinfo.async. Later
            // senders in this class copy bAllMsg=false and bMultiPkg=true from here.
            devinfo.async.bChangePage = true;
            devinfo.async.bMultiPkg = true;
            devinfo.async.bAllMsg = false;

            // Create the message
            byte[] arrMsgFin = null;
            int totalbyte_msg = 0;
            int npkgs = 0;
            MsgFactory.Create_EnableAsyncComm(Protocol, FWRevision, devinfo.async, out arrMsgFin, out totalbyte_msg, out npkgs);
            // This enabling message itself is queued with all async options off.
            nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.Standard, arrMsgFin, totalbyte_msg, npkgs, IDaddr, new AsyncModeMan(false, false, false));
            
            return err;
        }

        #endregion Async Manager
        

        #region Change Device IP Address

        /// <summary>
        /// Broadcasts a new IP, subnet mask, gateway and DHCP setting, addressed by board serial
        /// number. bChangeOnlyDHCP becomes true only when the DHCP flag differs from the stored one
        /// and all twelve address bytes match the stored values; if the flag is unchanged it stays
        /// false even when the addresses match. All three arrays need at least four bytes.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_SendNewAddress_Req(byte[] newIP, byte[] newSM, byte[] newGW, bool bDHCP, ref bool bChangeOnlyDHCP, ref bool bMultiCast, uint sm_opcode)
        {
            bChangeOnlyDHCP = false;

            if (devinfo.comm_info.bUseDHCP != bDHCP)
            {
                // The new DHCP flag goes into devinfo at once, before any reply confirms it.
                devinfo.comm_info.bUseDHCP = bDHCP;
                if (
                    newIP[0] == devinfo.comm_info.Address[0] &&
                    newIP[1] == devinfo.comm_info.Address[1] &&
                    newIP[2] == devinfo.comm_info.Address[2] &&
                    newIP[3] == devinfo.comm_info.Address[3] &&

                    newSM[0] == devinfo.comm_info.subnetmask[0] &&
                    newSM[1] == devinfo.comm_info.subnetmask[1] &&
                    newSM[2] == devinfo.comm_info.subnetmask[2] &&
                    newSM[3] == devinfo.comm_info.subnetmask[3] &&

                    newGW[0] == devinfo.comm_info.gateway[0] &&
                    newGW[1] == devinfo.comm_info.gateway[1] &&
                    newGW[2] == devinfo.comm_info.gateway[2] &&
                    newGW[3] == devinfo.comm_info.gateway[3])
                {
                    bChangeOnlyDHCP = true;
                }
            }

            byte[] arrMsg = null;
            int lenMsg = 0, npkg = 0;
            CommonDefLibrary.ErrorLog err = MsgFactory.Create_SendNewIP(devinfo.boardInfo.SN, newIP, newSM, newGW, bDHCP, false, ref arrMsg, ref lenMsg, ref npkg);


            // bMultiCast is true only when a message was queued; the caller passes it back to
            // DevMsg_SendNewAddress_Return, where it selects the serial-number offset in the
            // reply.
            bMultiCast = false;
            if (err == CommonDefLibrary.ErrorLog.SUCCESS)
            {
                bMultiCast = true;
                // A zero sm_opcode means a direct call and uses BROADCAST_SET_ETHINFO as the
                // opcode.
                uint opcode = sm_opcode == 0 ? DevOpcode.BROADCAST_SET_ETHINFO : sm_opcode;

                // Send a Unicast message if the device firmware is new and the device is on the same subnet of the pc
                if ((FWRevision >= CommonDef.GetFWRevChange(RevChange.UNICAST_MSG)) && (IMInSWSubnetwork()))
                    nucore.EnqueueMulticastMsg(GetHashCode(), opcode, devinfo.comm_info.Address, arrMsg, lenMsg, npkg);
                else
                    nucore.EnqueueMulticastMsg(GetHashCode(), opcode, null, arrMsg, lenMsg, npkg);
            }
            else
                err = CommonDefLibrary.ErrorLog.MSGNOTQUEUED;


            return err;
        }

        /// <summary>
        /// Handles the reply to an address change. It checks the sender serial, compares the
        /// reported IP with the IP before the change and with devinfo, and either reconnects TCP
        /// (returning NEEDTCPRESTART) or completes at once through RestartTCP_Return.
        /// bShowMessageBox is stored in a field because RestartTCP_Return may run later, after a
        /// reconnect.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_SendNewAddress_Return(bool bMulticast, byte[] msg, int len, byte[] currIP, bool bChangeOnlyDHCP, uint sm_opcode, bool bShowMessageBox)
        {
            byte[] newip = new byte[4];
            bool bDHCP = false;
            bShowMessageBox_onRestartTCP = bShowMessageBox;

            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.ACKTIMEOUT;

            // Ignore response about exit of the aggregator
            if ((len > 1) && (msg[0] == 0x00) && (msg[1] == 0x00))  
            {
                // Wait-bar and window notification cleanup happen here only for direct calls
                // (sm_opcode 0).
                if (sm_opcode == 0)
                {
                    waitbar.StopWaitBar();
                    nucore.MainWin.GenericChildUI_NotifyEndOperation();
                }

                err = CommonDefLibrary.ErrorLog.SUCCESS;
                return err;
            }
            // The parser fills newip and bDHCP and returns the status, cast to ErrorLog.
            err = (CommonDefLibrary.ErrorLog)MsgParser.Parse_SendNewIP(bMulticast, devinfo.boardInfo.SN, msg, len, newip, ref bDHCP);

            // The serial number starts at byte 6 in a multicast reply and byte 1 otherwise. The
            // check runs whatever the parse result was, so a reply from a different board returns
            // WRONGSENDER even when parsing reported another error.
            ulong newSN = BitConverter.ToUInt64(msg, (bMulticast == true) ? 6 : 1);
            if (newSN != devinfo.boardInfo.SN)
                return (CommonDefLibrary.ErrorLog)CommonDefLibrary.ErrorLog.WRONGSENDER;

            bool bRestart = false;
            if (err == CommonDefLibrary.ErrorLog.SUCCESS)
            {
                int dhcpOK = 1;

                // A reported IP that differs from the pre-change IP counts as failure, unless only
                // DHCP was toggled, where a new address is expected. Either way the reconnect path
                // is forced.
                if ((currIP[0] != newip[0]) || (currIP[1] != newip[1]) || (currIP[2] != newip[2]) || (currIP[3] != newip[3]))
                {
                    if (!bChangeOnlyDHCP)
                        err = CommonDefLibrary.ErrorLog.CHANGEIPFAILED;

                    bRestart = true;
                }

                // devinfo's address is updated when a restart is forced or when the reported IP
                // differs from the stored one.
                if (
                    bRestart ||
                    (devinfo.comm_info.Address[0] != newip[0]) || 
                    (devinfo.comm_info.Address[1] != newip[1]) ||
                    (devinfo.comm_info.Address[2] != newip[2]) || 
                    (devinfo.comm_info.Address[3] != newip[3]))
                {
                    devinfo.comm_info.Address = newip;
                    // Only non-Fast devices reconnect: keep-alive replies are disabled first, then
                    // the TCP connection is reopened at the new address with 0xE023 as the default
                    // opcode. A Fast device only stores the address.
                    if (!IsFast)
                    {
                        DisableKeepAlive(true, (uint)CommonDefLibrary.DevOpcode.BROADCAST_SET_ETHINFO);  // Don't response to any Keep Alive
                        bRestart = true;
                        RestartTCP(sm_opcode == 0 ? 0xE023 : sm_opcode);
                        err = CommonDefLibrary.ErrorLog.NEEDTCPRESTART;
                    }
                }

                if (dhcpOK == 0)
                    err = CommonDefLibrary.ErrorLog.CHANGEIPFAILED;
            }
            else if (err == CommonDefLibrary.ErrorLog.ACKTIMEOUT)
                err = CommonDefLibrary.ErrorLog.SUCCESS;
            
            // Without a reconnect the operation ends here, but only for a direct call or opcode
            // 0xE030; other opcodes skip RestartTCP_Return in this method.
            if (bRestart == false)
            {
                if ((sm_opcode == 0) || (sm_opcode == 0xE030))
                    RestartTCP_Return(err);
            }

            return err;
        }

        public void GetValidIP(NetworkInfoMan network_info, byte[] submask, byte[] gateway)
        {
            // Subnetmask
            Array.Copy(network_info.Submask, submask, 4);
            bool checkValidity = false;
            if ((submask[0] != 0) || (submask[1] != 0) || (submask[2] != 0) || (submask[3] != 0))
            {
                if ((submask[0] != 255) || (submask[1] != 255) || (submask[2] != 255) || (submask[3] != 255))
                    checkValidity = true;
            }
            if (checkValidity == false)
                Array.Copy(devinfo.comm_info.subnetmask, submask, 4);
            
            // gateway
            Array.Copy(network_info.Gateway, gateway, 4);
            checkValidity = false;
            if ((gateway[0] != 0) || (gateway[1] != 0) || (gateway[2] != 0) || (gateway[3] != 0))
            {
                if ((gateway[0] != 255) || (gateway[1] != 255) || (gateway[2] != 255) || (gateway[3] != 255))
                {
                    if ((gateway[0] != 127) || (gateway[1] != 0) || (gateway[2] != 0) || (gateway[3] != 1))
                        checkValidity = true;
                }
            }
            if (checkValidity == false)
                Array.Copy(devinfo.comm_info.gateway, gateway, 4);            
        }

        /// <summary>
        /// Reconnects to devinfo.comm_info.Address, which DevMsg_SendNewAddress_Return may just
        /// have updated, on the default device port with the configured maximum number of attempts,
        /// passing sm_opcode through.
        /// </summary>
        public void RestartTCP(uint sm_opcode)
        {
            nucore.DevMsg_ConnectDevice(SN, devinfo.comm_info.Address, CommonDef.DEFAULT_DEVPORT_COMM, devinfo.Name, CommonDef.CONNECTSOCKET_MAXATTEMPT, this, sm_opcode, true, true, true);
        }

        /// <summary>
        /// Finishes an address change: it stops the wait bar and notifies the window, then on
        /// SUCCESS marks the project unsaved and runs conflict detection (0 for Fast devices,
        /// ulong.MaxValue otherwise). Other results show a warning only if
        /// bShowMessageBox_onRestartTCP was set, using the DHCP-specific text when the change
        /// failed with DHCP on and the generic text carrying the numeric error code otherwise. The
        /// result is returned unchanged.
        /// </summary>
        public CommonDefLibrary.ErrorLog RestartTCP_Return(CommonDefLibrary.ErrorLog ret)
        {
            waitbar.StopWaitBar();
            nucore.MainWin.GenericChildUI_NotifyEndOperation();

          
            bool bWarning = false;
            if (ret == CommonDefLibrary.ErrorLog.SUCCESS)
            {
                nucore.SetUnsaved();
                nucore.FindConflicts(null, (IsFast == true ? 0 : ulong.MaxValue));
            }
            else
                bWarning = true;

            if ((bWarning == true) && (bShowMessageBox_onRestartTCP == true))
            {
                if ((ret == CommonDefLibrary.ErrorLog.CHANGEIPFAILED) && (devinfo.comm_info.bUseDHCP == true))
                    nucore.ShowMessageBox(MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.DHCPWRONG_ERR));
                else
                    nucore.ShowMessageBox(MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.S2S_ERROR), new int[] { (int)ret });
            }

            if (ret == CommonDefLibrary.ErrorLog.SUCCESS)
            {
                // After a successful change, an incompatible device with a model mismatch is
                // rediscovered by IP at its current address.
                if ((IsIncompatible == true) && (Inconsistent == InconsistentState.MODEL_MISMATCH))
                {
                    List<byte[]> arr2 = new List<byte[]>();
                    arr2.Add(devinfo.comm_info.Address);
                    object[] list2 = new object[] { DiscoveryByIPEnum.Single, arr2, false, null };
                    nucore.DiscoveryDevice(DiscoveryMode.byIP, list2, false);
                }
            }
            return ret;
        }

        #endregion Change Device IP Address


        #region Start/Stop Streaming

        /// <summary>
        /// Clears the local sync flags and logs the event with sm_opcode; nothing is sent to the
        /// device and the result is always SUCCESS.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_SetOffline(uint sm_opcode = 0)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            devinfo.IsSync = false;
           devinfo.bFirstChangeLive = false;

            nucore.logman.Log(0x8058u, SN, 0, 0, 0, 0, 0, (int)sm_opcode, null, null);

            return err;
        }

        /// <summary>
        /// Queues a start-streaming message. Virtual and AdminDevice devices, and direct calls
        /// while streaming is locked, return SUCCESS without sending, and the locked case shows a
        /// dialog. Calls with a non-zero sm_opcode skip the lock check.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_StartStreaming(uint sm_opcode = 0)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return err;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return err;

            // Verify if user can use this funciton
            if ((sm_opcode == 0) && (GetLockFuncts(false).features.streaming != 0))
            {
                nucore.ShowMessageBoxLockedFunction();
                return err;
            }

            // The current async flags are captured before the message is built.
            AsyncModeMan async = new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false);

            // create the message 
            byte[] arrMsgFin = null;
            int lenMsg = 0, npkg = 0;
            MsgFactory.Create_SetStartStreaming(Protocol, ref arrMsgFin, ref lenMsg, ref npkg);
            nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.Standard, arrMsgFin, lenMsg, npkg, IDaddr, async);

            return err;
        }

        /// <summary>
        /// Mirror of DevMsg_StartStreaming for stopping: same gender skip and lock check, with the
        /// factory returning through out parameters.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_StopStreaming(uint sm_opcode = 0)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return err;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return err;

            // Verify if user can use this funciton
            if ((sm_opcode == 0) && (GetLockFuncts(false).features.streaming != 0))
            {
                nucore.ShowMessageBoxLockedFunction();
                return err;
            }

            AsyncModeMan async = new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false);

            // create the message 
            byte[] arrMsgFin = null;
            int lenMsg = 0, npkg = 0;
            MsgFactory.Create_SetStopStreaming(Protocol, out arrMsgFin, out lenMsg, out npkg);
            nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.Standard, arrMsgFin, lenMsg, npkg, IDaddr, async);
            return err;
        }

        #endregion Start/Stop Streaming


        #region Disconnect

        /// <summary>
        /// Tears down the device connection: keep-alive is disabled, the disconnect is queued under
        /// this object's hash code, the event is logged, the handle is zeroed, and the device is
        /// marked offline. A null devinfo returns SUCCESS immediately. bPostEvent chooses which of
        /// two event codes is logged and passed to DisableKeepAlive.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_Disconnect(bool bPostEvent = false, bool bClearARP = false)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            if (devinfo == null)
                return err;

            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return err;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return err;

            uint eventN = bPostEvent ? 0x8041u : 0x8034u;
            DisableKeepAlive(true, eventN);  // Don't response to any Keep Alive
            nucore.EnqueueDisconnectDevice(GetHashCode());

            // The log is written before the handle is cleared so it records the handle being
            // released.
            nucore.logman.Log(eventN, SN, 0, 0, 0, 0, 0, (uint)devinfo.comm_info.handle, devinfo.Name, null);
            devinfo.comm_info.handle = UIntPtr.Zero;

            DevMsg_SetOffline();

            return err;
        }

        #endregion Disconnect


        #region FIR Filter
        
        /// <summary>
        /// Requests custom FIR taps for one channel of the input tab (firin, 0) or output tab (any
        /// other tab, 1). Before HWPRESET firmware, the channel index is split into a module and a
        /// channel within it; if NUMCHDSP_MAX were 8, ch 10 would give lvMod 1 and chMod 2. Virtual
        /// and AdminDevice devices get SUCCESS with nothing sent.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_GetFIRFIlterCustom_Req(CommonDefLibrary.ApplicationTab tab, int lv, int ch, int iPkg, uint sm_opcode)
        {
            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return CommonDefLibrary.ErrorLog.SUCCESS;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return CommonDefLibrary.ErrorLog.SUCCESS;

            int lvMod = 0, chMod = ch;
            if (FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET))
            {
                lvMod = ch / CommonDef.NUMCHDSP_MAX;
                chMod = ch % CommonDef.NUMCHDSP_MAX;
            }

            // Updating GUI
            byte[] arrMsg = null;
            int lenMsg = 0, npkg = 0;

            // HLMSG firmware uses the message-ID payload with count_msg and a package index iPkg
            // so taps can arrive in several packages, and puts lvMod in the message. Older
            // firmware puts lvMod in the EnqueueMsg call instead. Both use 10000 as the last
            // argument and turn off the all-messages async option.
            if (FWRevision >= CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                MsgFactory.Create_GetFIRFIlterCustom_HL(FWRevision, count_msg, false, (tab == ApplicationTab.firin ? 0 : 1), lv, chMod, lvMod, iPkg, ref arrMsg, ref lenMsg, ref npkg);
                nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.wMsgID, arrMsg, lenMsg, npkg, IDaddr, new AsyncModeMan(false, devinfo.async.bMultiPkg, false), -1, -1, default(DevicePauseStreaming), 10000);
            }
            else
            {
                MsgFactory.Create_GetFIRFIlterCustom(FWRevision, (tab == ApplicationTab.firin ? 0 : 1), lv, chMod, ref arrMsg, ref lenMsg, ref npkg);
                nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.Standard, arrMsg, lenMsg, npkg, IDaddr, new AsyncModeMan(false, devinfo.async.bMultiPkg, false), lvMod, -1, default(DevicePauseStreaming), 10000);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Parses a custom FIR reply into the first-stage (firin) and second-stage (firout)
        /// parameters for lv and ch. A non-null param_ext replaces both targets. With HLMSG
        /// firmware the parser sets iPkg, and any value of 0 or more returns FIRCUSTOM_NEEDNEXTPKG
        /// at once, so the tap copying below runs only once iPkg comes back negative.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_GetFIRFIlterCustom_Return(CommonDefLibrary.ApplicationTab tab, uint sm_opcode, int lv, int ch, byte[] msg, int len, ref int iPkg, ref FIRChannelParams param_ext, ref FIRChannelParams param_percept)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            // The device's real sample rate is passed to both parsers.
            int sample_rate = GetSampleRate((FSSRGet)((int)FSSRGet.RealVal));
            
            FIRChannelParams firstagefir = null;
            FIRChannelParams firsecondagefir = null;

            if (firin != null)
            {
                if (param_ext == null)
                    firstagefir = firin.GetParams(lv, ch) as FIRChannelParams;
                else
                    firstagefir = param_ext;
            }
            if (firout != null)
            {
                if (param_ext == null)
                    firsecondagefir = firout.GetParams(lv, ch) as FIRChannelParams;
                else
                    firsecondagefir = param_ext;
            }

            int chMod = ch;
            // Only the channel is reduced here; lv is used as given.
            if (FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET))
                chMod = ch % CommonDef.NUMCHDSP_MAX;

            if (FWRevision >= CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                iPkg = 0;
                err = MsgParser.Parse_GetFIRFilterCustom(FWRevision, chMod, sample_rate, msg, len, ref iPkg, ref firstagefir, ref firsecondagefir, ref param_percept, nucore.lang.GetLabel(LabelID.SP2HGG1_CUTOFF));
                if (iPkg >= 0)
                    return ErrorLog.FIRCUSTOM_NEEDNEXTPKG;
            }
            else
                err = MsgParser.Parse_GetFIRFilterCustom_deprecated(FWRevision, chMod, sample_rate, msg, len, ref firstagefir, ref firsecondagefir, ref param_percept, nucore.lang.GetLabel(LabelID.SP2HGG1_CUTOFF));

            // Copia i coefficienti dei taps customizzabile, nel momento in cui arrivano dalla scheda, in taps_dec, per mantenerli in memoria.
            // Serve ad inizializzare i valori di taps_dec altrimenti il custom dell'N-esima volta sporca l'N+1esima volta (che appare in grigio e quindi customizzabile)
            if (firstagefir != null && firstagefir.system.method != FIRFilterDesign.NOTHING)
            {
                // size is the shorter of the two lengths. taps_dec is cleared first so that a
                // shorter taps_loaded leaves zeros at the end; for example 100 loaded taps in a
                // 128-entry array give 100 copied values and 28 zeros. custom.taps_dec and
                // custom.taps_display must hold at least taps_dec.Length entries.
                int size = Math.Min(firstagefir.custom.taps_loaded.Length, firstagefir.system.taps_dec.Length);
                Array.Clear(firstagefir.system.taps_dec, 0, firstagefir.system.taps_dec.Length);
                Array.Copy(firstagefir.custom.taps_loaded, firstagefir.system.taps_dec, size);
                Array.Copy(firstagefir.system.taps_dec, firstagefir.custom.taps_dec, firstagefir.system.taps_dec.Length);
                Array.Copy(firstagefir.system.taps_dec, firstagefir.custom.taps_display, firstagefir.system.taps_dec.Length);
            }
            if (firsecondagefir != null && firsecondagefir.system.method != FIRFilterDesign.NOTHING)
            {
                // Same copying for the second stage.
                int size = Math.Min(firsecondagefir.custom.taps_loaded.Length, firsecondagefir.system.taps_dec.Length);
                Array.Clear(firsecondagefir.system.taps_dec, 0, firsecondagefir.system.taps_dec.Length);
                Array.Copy(firsecondagefir.custom.taps_loaded, firsecondagefir.system.taps_dec, size);
                Array.Copy(firsecondagefir.system.taps_dec, firsecondagefir.custom.taps_dec, firsecondagefir.system.taps_dec.Length);
                Array.Copy(firsecondagefir.system.taps_dec, firsecondagefir.custom.taps_display, firsecondagefir.system.taps_dec.Length);
            }

            return err;
        }

        #endregion FIR Filter


        #region DataExchange

        /// <summary>
        /// Sends one gain to every selected channel in vch. Nothing happens while either sync state
        /// machine is in a non-zero state. The HW preset copy happens before the gender check, so
        /// Virtual and AdminDevice devices still receive it. Channels are grouped in packages of
        /// NUMCHDSP_MAX, and a message goes out only for packages with at least one selected
        /// channel.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_SendChannelGain(int lv, bool[] vch, Shared.GainChannelParams val, CommonDefLibrary.ApplicationTab tab)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            if (this.sm_SyncDevPC.state != 0)
                return err;
            if (this.sm_SyncPcDev.state != 0)
                return err;
            
            bool copyLiveOff = false;

            if (nucore.MainWin.IsHWPresetAutoSave)
                copyLiveOff = CopyLiveOnHWPreset(tab, lv, vch);
      
            
            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return err;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return err;


            // Create the message
            int numpkg = (int)Math.Ceiling((double)NumModMax / CommonDefLibrary.CommonDef.NUMCHDSP_MAX);
            // numpkg = ceil(NumModMax / NUMCHDSP_MAX); with 20 and 8 that gives 3 packages
            // covering positions 0-7, 8-15 and 16-23, and positions past vch.Length are skipped.
            for (int i = 0; i < numpkg; i++)  // for each package
            {
                bool bsend = false;
                for (int j = 0; j < CommonDefLibrary.CommonDef.NUMCHDSP_MAX; j++)
                {
                    int pos = (i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX) + j;
                    if (pos >= vch.Length)
                        continue;
                    if (vch[pos])
                    {
                        bsend = true;
                        break;
                    }
                }

                if (bsend)
                {
                    bool[] b_send_message = new bool[CommonDefLibrary.CommonDef.NUMCHDSP_MAX];
                    // A package is only sent if one of its positions lies inside vch, so sizecpy
                    // is always positive here. With vch length 20 and i = 2 it copies 4 flags and
                    // leaves the rest false.
                    int sizecpy = Math.Min(vch.Length - (i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX), CommonDefLibrary.CommonDef.NUMCHDSP_MAX);
                    Array.Copy(vch, (i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX), b_send_message, 0, sizecpy);

                    // For speaker blocks, each selected channel's current parameters get the new
                    // gain and phase in place, and one full speaker-block message per channel is
                    // queued, each carrying the whole package mask. err keeps the last factory
                    // result.
                    if (tab == ApplicationTab.APP_SPKBLK_GAIN)
                    {
                        for (int j = 0; j < CommonDefLibrary.CommonDef.NUMCHDSP_MAX; j++)
                        {
                            if (b_send_message[j])
                            {
                                SpeakerBlockChannelParams temp = GetCurrentParams(lv, ((i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX) + j), ApplicationTab.speaker) as SpeakerBlockChannelParams;
                                temp.gain.gain = val.gain;
                                temp.gain.bPhaseInv = val.bPhaseInv;

                                bool shortlist = nucore.HasSpeakerBlockShortenedList(this, temp.speakerID);

                                byte[] arrMsgFin = null;
                                int totalbyte_msg = 0;
                                int npkgs = 0;
                                err = MsgFactory.Create_SendSpeakerBlockParams(Protocol, this.FWRevision, b_send_message, b_send_message.Length, temp, shortlist, ref arrMsgFin, ref totalbyte_msg, ref npkgs);
                                nucore.EnqueueMsg(this, 0, PayloadVerMan.Standard, arrMsgFin, totalbyte_msg, npkgs, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false), i, lv);
                            }

                        }
                    }
                    else
                    {
                        // Other tabs get a linear factor 10^(dB/20), negated for phase inversion:
                        // -6 dB gives about 0.501, or -0.501 when inverted, and 20 dB gives 10.
                        // The true flag marks a gain, and the tab selects input (gainin, 0) or
                        // output (1).
                        double myVal = Math.Pow(10, val.gain / 20f);
                        if (val.bPhaseInv == true)
                            myVal *= -1;

                        byte[] arrMsgFin = null;
                        int totalbyte_msg = 0;
                        int npkgs = 0;
                        MsgFactory.Create_SendGainDelay(Protocol, b_send_message, CommonDefLibrary.CommonDef.NUMCHDSP_MAX, (double)myVal, true, tab == ApplicationTab.gainin ? 0 : 1, out arrMsgFin, out totalbyte_msg, out npkgs);
                        nucore.EnqueueMsg(this, 0, PayloadVerMan.Standard, arrMsgFin, totalbyte_msg, npkgs, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false), i, lv);
                    }
                }
            }

            // A preset copy made above marks the external hardware control data unsaved.
            if (copyLiveOff == true)
                this.extHWctr.bUnsaved = true;

            SetUnfinalized(false);

            return err;
        }

        /// <summary>
        /// Sends one delay to the selected channels, with the same packaging, gender handling and
        /// preset copy as DevMsg_SendChannelGain, but without the sync state-machine guard. Speaker
        /// blocks get delay_time set in place; other tabs send val unconverted with the gain flag
        /// false, input for delayin (0) and output otherwise (1). Factory results are not stored,
        /// so the method returns SUCCESS.
        /// </summary>
        public CommonDefLibrary.ErrorLog DevMsg_SendChannelDelay(int lv, bool[] vch, double val, CommonDefLibrary.ApplicationTab tab)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;

            bool copyLiveOff = false;

            if (nucore.MainWin.IsHWPresetAutoSave)
                copyLiveOff = CopyLiveOnHWPreset(tab, lv, vch);
     
            if (devinfo.Gender == Shared.DeviceGender.Virtual)
                return err;
            if (devinfo.Gender == Shared.DeviceGender.AdminDevice)
                return err;


            // Create the message
            int numpkg = (int)Math.Ceiling((double)NumModMax / CommonDefLibrary.CommonDef.NUMCHDSP_MAX);
            for (int i = 0; i < numpkg; i++)  // for each package
            {
                bool bsend = false;
                for (int j = 0; j < CommonDefLibrary.CommonDef.NUMCHDSP_MAX; j++)
                {
                    int pos = (i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX) + j;
                    if (pos >= vch.Length)
                        continue;
                    if (vch[pos])
                    {
                        bsend = true;
                        break;
                    }
                }

                if (bsend)
                {
                    bool[] b_send_message = new bool[CommonDefLibrary.CommonDef.NUMCHDSP_MAX];
                    int sizecpy = Math.Min(vch.Length - (i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX), CommonDefLibrary.CommonDef.NUMCHDSP_MAX);
                    Array.Copy(vch, (i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX), b_send_message, 0, sizecpy);

                    if (tab == ApplicationTab.APP_SPKBLK_DELAY)
                    {
                        for (int j = 0; j < CommonDefLibrary.CommonDef.NUMCHDSP_MAX; j++)
                        {
                            if (b_send_message[j])
                            {
                                SpeakerBlockChannelParams temp = GetCurrentParams(lv, ((i * CommonDefLibrary.CommonDef.NUMCHDSP_MAX) + j), ApplicationTab.speaker) as SpeakerBlockChannelParams;
                                temp.delay.delay_time = val;

                                bool shortlist = nucore.HasSpeakerBlockShortenedList(this, temp.speakerID);

                                byte[] arrMsgFin = null;
                                int totalbyte_msg = 0;
                                int npkgs = 0;
                                MsgFactory.Create_SendSpeakerBlockParams(Protocol, this.FWRevision, b_send_message, b_send_message.Length, temp, shortlist, ref arrMsgFin, ref totalbyte_msg, ref npkgs);
                                nucore.EnqueueMsg(this, 0, PayloadVerMan.Standard, arrMsgFin, totalbyte_msg, npkgs, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false), i, lv);
                            }

                        }
                    }
                    else
                    {
                        byte[] arrMsgFin = null;
                        int totalbyte_msg = 0;
                        int npkgs = 0;
                        // The package index i and lv are passed to EnqueueMsg, as for gain
                        // messages.
                        MsgFactory.Create_SendGainDelay(Protocol, b_send_message, CommonDefLibrary.CommonDef.NUMCHDSP_MAX, (double)val, false, tab == ApplicationTab.delayin ? 0 : 1, out arrMsgFin, out totalbyte_msg, out npkgs);
                        nucore.EnqueueMsg(this, 0, PayloadVerMan.Standard, arrMsgFin, totalbyte_msg, npkgs, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false), i, lv);
                    }
                }
            }

            if (copyLiveOff == true)
                this.extHWctr.bUnsaved = true;

            SetUnfinalized(false);

            return err;
        }

        #endregion DataExchange
    }
    #endregion Device Communication Parameters    
}
