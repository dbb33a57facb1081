/*
 * Reads per-block sections of a saved configuration, maps application tabs to block directions and
 * module counts, copies live memory slots, and drives the device's state machines. The binary
 * loads walk block_list in order and read from one shared stream, so sections must appear in the
 * file in block order. Replies to blocking messages go to ParseRcvdMessage, which classifies them,
 * lets the machine named by the sent message end or advance, and reports errors as connection
 * errors. Keepalive real-time replies go to HandleKeepAliveRTInfo, which updates devinfo.state and
 * the GUI. Each StateMachine_*_Init starts one machine held in a field and hands it a return state
 * for the parent machine it should go back to.
 */
using Shared;
using CommonDefLibrary;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using veltaVik.DataManager.StateMachine;
using System.ComponentModel;
using System.Windows.Controls;
using System.Security.Policy;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Net.Http.Headers;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        /// <summary>
        /// Reads each selected block's live-memory section from br in block_list order. With all,
        /// allinput or alloutput, every matching block reads in turn. With a single tab, only the
        /// first block whose my_tab matches reads, and the method returns at once. The first false
        /// from a block stops the loop and leaves br part-way through the data. A tab that matches
        /// no block reads nothing and returns true.
        /// </summary>
        public bool LoadLiveMemDataFromFile(int rev, int manid, BinaryReader br, int lv, int ch, int NumChMax, ApplicationTab tab = ApplicationTab.all)
        {
            foreach (GenericBlockParams block in block_list)
            {
                // The three group tabs select by block direction: all takes every block, allinput
                // only input blocks, alloutput only output blocks. Any other tab falls through to
                // the exact my_tab test below.
                if (tab == ApplicationTab.all ||
                    (tab == ApplicationTab.allinput && block.direction == HWBlockDirection.HW_DIRECTION_IN) ||
                    (tab == ApplicationTab.alloutput && block.direction == HWBlockDirection.HW_DIRECTION_OUT))
                {
                    if (block.LoadLiveMemDataFromFile_Binary(rev, manid, br, lv, ch, NumChMax) == false)
                        return false;
                }
                else if (block.my_tab == tab)
                {
                    if (block.LoadLiveMemDataFromFile_Binary(rev, manid, br, lv, ch, NumChMax) == false)
                        return false;
                    // A single tab names one block, so reading stops after it and the sections of
                    // later blocks are left unread in br.
                    return true;
                }
            }

            return true;
        }
       
        /// <summary>
        /// Reads each block's hardware-preset data for channel ch, with the same selection and stop
        /// rules as LoadLiveMemDataFromFile.
        /// </summary>
        public bool LoadHWPresetDataFromFile(int rev, int manid, BinaryReader br, int ch, ApplicationTab tab = ApplicationTab.all)
        {
            // Files with a revision below RevChange.HWPRESET hold no hardware-preset section.
            // Returning true here reads nothing, so the caller can go on with the next section of
            // the same stream.
            if (rev < RevChange.HWPRESET)
                return true;

            foreach (GenericBlockParams block in block_list)
            {
                if (tab == ApplicationTab.all ||
                    (tab == ApplicationTab.allinput && block.direction == HWBlockDirection.HW_DIRECTION_IN) ||
                    (tab == ApplicationTab.alloutput && block.direction == HWBlockDirection.HW_DIRECTION_OUT))
                {
                    if (block.LoadHWPresetDataFromFile_Binary(rev, manid, br, ch) == false)
                        return false;
                }
                else if (block.my_tab == tab)
                {
                    if (block.LoadHWPresetDataFromFile_Binary(rev, manid, br, ch) == false)
                        return false;
                    return true;
                }
            }

            return true;
        }
        /// <summary>
        /// Reads each selected block's link data through its linkman, passing the block's own tab.
        /// Selection, order and stop rules match LoadLiveMemDataFromFile.
        /// </summary>
        public bool LoadLinkBlockFromFile(int rev, BinaryReader br, ApplicationTab tab = ApplicationTab.all)
        {
            // Revisions below RevChange.LINKBLOCK have no link section, so nothing is read and
            // true lets loading continue.
            if (rev < RevChange.LINKBLOCK)
                return true;

            foreach (GenericBlockParams block in block_list)
            {
                if (tab == ApplicationTab.all ||
                    (tab == ApplicationTab.allinput && block.direction == HWBlockDirection.HW_DIRECTION_IN) ||
                    (tab == ApplicationTab.alloutput && block.direction == HWBlockDirection.HW_DIRECTION_OUT))
                {
                    if (block.linkman.LoadFromFile_Binary(rev, block.my_tab, br) == false)
                        return false;
                }
                else if (block.my_tab == tab)
                {
                    if (block.linkman.LoadFromFile_Binary(rev, block.my_tab, br) == false)
                        return false;
                    return true;
                }
            }

            return true;
        }
        /// <summary>
        /// Writes into list the tabs of the blocks that pass flag, in block_list order, and returns
        /// how many were written. Entries past that count are not touched, so a caller reusing an
        /// array must read only the first returned count. A null list is replaced through ref by a
        /// new array of 26 entries, all set to other. Any list must have room for every block that
        /// passes, since the index is not checked against its length.
        /// </summary>
        public int GetBlockTabList(int flag, ref ApplicationTab[] list)
        {
            int icurr;

            if (list == null)
            {
                list = new ApplicationTab[26];
                for (int i = 0; i < 26; i++)
                    list[i] = ApplicationTab.other;
            }

            icurr = 0;
            foreach (GenericBlockParams block in block_list)
            {
                // A block counts as active when some live memory slot below its NumLive is not
                // empty and, in that slot, at least one of its NumMod modules is not bypassed.
                // Example: NumLive 2, slot 0 empty, slot 1 in use with module 0 bypassed and
                // module 1 not; the scan skips slot 0, finds module 1 in slot 1 and adds the tab.
                if (flag == BlockListSearchFlag.INCLUDE_ONLY_ACTIVE)
                {
                    bool bFoundOne = false;
                    for (int fw = 0; fw < block.NumLive; fw++)
                    {
                        // Emptiness is asked of nucore by slot index only, not of this block.
                        if (!nucore.IsLiveMemEmpty(fw))
                        {
                            for (int ch = 0; ch < block.NumMod; ch++)
                            {
                                if (!block.GetBypass(fw, ch))
                                {
                                    bFoundOne = true;
                                    // This break leaves only the module loop; the bFoundOne test
                                    // below then leaves the slot loop.
                                    break;
                                }
                            }
                        }
                        if (bFoundOne)
                        {
                            break;
                        }
                    }
                    if (bFoundOne)
                    {
                        list[icurr] = block.my_tab;
                        icurr++;
                    }
                }
                else if (flag == BlockListSearchFlag.INCLUDE_ALL ||
                        block.direction == flag)
                {
                    // flag is compared directly with block.direction, so any flag other than
                    // INCLUDE_ALL and INCLUDE_ONLY_ACTIVE selects the blocks of that direction
                    // value.
                    list[icurr] = block.my_tab;
                    icurr++;
                }
            }

            return icurr;
        }
        /// <summary>
        /// Tells whether a tab on channel ch is active in the current firmware type. Any firmware
        /// type other than NOS gives true. Under NOS, input blocks and tabs in the light list give
        /// true, and an output tab is active only on channels below NumModOutClassic. With
        /// NumModOutClassic 4, channel 3 gives true and channel 4 gives false. Pin tabs, and tabs
        /// no block has, outside the light list give false.
        /// </summary>
        public bool IsActiveIfLight(ApplicationTab tab, int ch)
        {
            // The alternative view is not evaluated here, so INPUT_GROUP and MATRIX are looked up
            // only among the blocks.
            int dir = GetDirectionFromTab(tab);

            if (FWType != FWType.NOS)
            {
                return true;
            }

            if (dir == HWBlockDirection.HW_DIRECTION_IN) return true;
            if (IsBlockTabInLightList(tab)) return true;
            if (dir == HWBlockDirection.HW_DIRECTION_IN && ch < NumModInClassic)
            {
                return true;
            }
            if (dir == HWBlockDirection.HW_DIRECTION_OUT && ch < NumModOutClassic)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Fixed set of nine tabs treated as active on every channel under NOS; any other tab gives
        /// false.
        /// </summary>
        public bool IsBlockTabInLightList(ApplicationTab tab)
        {
            if (tab == ApplicationTab.xover) return true;
            if (tab == ApplicationTab.NETWORK) return true;
            if (tab == ApplicationTab.gainout) return true;
            if (tab == ApplicationTab.delayin) return true;
            if (tab == ApplicationTab.eqin1) return true;
            if (tab == ApplicationTab.eqout1) return true;
            if (tab == ApplicationTab.compressor) return true;
            if (tab == ApplicationTab.outmodule) return true;
            if (tab == ApplicationTab.inmodule) return true;

            return false;
        }
        /// <summary>
        /// Only NETWORK and VIEW give false; every other tab gives true, including tabs that no
        /// block uses.
        /// </summary>
        public bool IsBlockSelected(ApplicationTab tab)
        {
            if (tab == ApplicationTab.NETWORK) return false;
            if (tab == ApplicationTab.VIEW) return false;
            return true;
        }
        /// <summary>
        /// Module and pin tabs are answered from the device-wide counts before any block is
        /// searched. Other tabs take NumMod of the first block with that tab, and a tab no block
        /// has gives 0.
        /// </summary>
        public int GetNumModuleFromTab(ApplicationTab tab)
        {
            if (tab == ApplicationTab.inmodule) return NumModIn;
            if (tab == ApplicationTab.outmodule) return NumModOut;
            if (tab == ApplicationTab.pinin) return NumPinIn;
            if (tab == ApplicationTab.pinout) return NumPinOut;

            foreach (GenericBlockParams block in block_list)
            {
                if (block.my_tab == tab)
                    return block.NumMod;
            }

            return 0;
        }
        /// <summary>
        /// Module tabs map to input and output, and both pin tabs to the pin direction. With
        /// bEvaluateAltView set, MATRIX counts as a pin tab, and INPUT_GROUP counts as output only
        /// while the main window shows the alternative block diagram. Other tabs take the direction
        /// of the first block with that tab; 0 comes back when none has it.
        /// </summary>
        public int GetDirectionFromTab(ApplicationTab tab, bool bEvaluateAltView = false)
        {
            if (tab == ApplicationTab.inmodule) return HWBlockDirection.HW_DIRECTION_IN;
            if (tab == ApplicationTab.outmodule) return HWBlockDirection.HW_DIRECTION_OUT;
            if (tab == ApplicationTab.pinin) return HWBlockDirection.HW_DIRECTION_PIN;
            if (tab == ApplicationTab.pinout) return HWBlockDirection.HW_DIRECTION_PIN;
            if (nucore.MainWin.AlternativeBlockDiagram && bEvaluateAltView && tab == ApplicationTab.INPUT_GROUP) return HWBlockDirection.HW_DIRECTION_OUT;
            if (bEvaluateAltView && tab == ApplicationTab.MATRIX) return HWBlockDirection.HW_DIRECTION_PIN;

            foreach (GenericBlockParams block in block_list)
            {
                if (block.my_tab == tab)
                    return block.direction;
            }

            return 0;
        }
        /// <summary>
        /// Copies live memory slot srclv into dstlv: pins, modules, the slot's live info, and then
        /// every block's parameters through CopyParams for channels 0 to NumModMax-1. Copying a
        /// slot onto itself returns at once.
        /// </summary>
        public void CopyLiveMem(int srclv, int dstlv, bool bAllLiveInfo)
        {
            int i, bpass;

            if (srclv == dstlv) return;

            for (i = 0; i < NumPinIn; i++)
                pin_input[dstlv][i].Copy(pin_input[srclv][i]);
            // Output pins copy through an overload that also receives FWRevision, unlike input
            // pins.
            for (i = 0; i < NumPinOut; i++)
                pin_output[dstlv][i].Copy(FWRevision, pin_output[srclv][i]);
            for (i = 0; i < NumModIn; i++)
                module_input[dstlv][i].CopyFrom(module_input[srclv][i]);
            for (i = 0; i < NumModOut; i++)
                module_output[dstlv][i].CopyFrom(module_output[srclv][i]);
            bpass = 0;
            // When bAllLiveInfo is false, the destination keeps its own preset number: it is saved
            // before Copy overwrites live_info, put back afterwards, and the slot is flagged as
            // modified. Example: destination preset 5 and source preset 2 leave the destination
            // with preset 5 and every other live-info field from the source.
            if (!bAllLiveInfo)
                bpass = devinfo.live_info[dstlv].preset;
            devinfo.live_info[dstlv].Copy(devinfo.live_info[srclv]);
            if (!bAllLiveInfo)
            {
                devinfo.live_info[dstlv].preset = bpass;
                devinfo.live_info[dstlv].bModified = true;
            }
            for (int ch = 0; ch < NumModMax; ch++)
            {
                CopyParams(this, srclv, ch, ApplicationTab.all, dstlv, ch, ApplicationTab.all, false);
            }
        }
       
        /// <summary>
        /// Handles the reply, or failure, of one blocking message. It first decides whether the
        /// reply is an error to report (bRcvOK true) or a normal answer, and logs it. It then lets
        /// the state machine named by the sent statemachineref end or advance, or falls back to
        /// fixed handlers for a few machines and opcodes. On an error it marks the device
        /// inconsistent where needed and sends DEVICE_CONNECTIONERROR. It always returns 0.
        /// </summary>
        public int ParseRcvdMessage(BlockingMessage msg)
        {
            int stm = 0;
            bool bRcvOK = false;
            bool bSMResp;

            // For a high-level reply to a message sent with an ID payload, the IDs of both are
            // parsed and compared. A mismatch is only written to the debug log, and the reply is
            // still processed as the answer to the sent message.
            if ( msg.rcvmsg.protocol_type == ProtocolTypeMan.HighLevel &&
                 msg.sndmsg.payload_ver == PayloadVerMan.wMsgID)
            {
                ErrorLog err_msg_response = ErrorLog.SUCCESS, err_response_check = ErrorLog.SUCCESS;
                uint id_msg_response = uint.MaxValue, id_response_check = uint.MaxValue;
                err_response_check = MsgParser.Parse_GetIDMsg(msg.sndmsg.msg.data, msg.sndmsg.msg.len, ref id_response_check);
                err_msg_response = MsgParser.Parse_GetIDMsg(msg.rcvmsg.msg.data, msg.rcvmsg.msg.len, ref id_msg_response);
                if (err_response_check == ErrorLog.SUCCESS && err_msg_response == ErrorLog.SUCCESS)
                {
                    if (id_msg_response != id_response_check)
                    {
                        nucore.logman.OutDebugString("Il messaggio è giusto ma non è per lui (cit.) [0x" + msg.rcvmsg.msg.data[0].ToString("X2") + 
                            " from  0x" + msg.sndmsg.msg.data[0].ToString("X2")+ "]");
                    }
                }
            }

            // Any error leaves bRcvOK true, which below sends the message to
            // HandleStateMachineError and to the connection-error command. Only ACKWARNINGSTREAM
            // is kept out of that path; it shows the streaming warning instead.
            if (msg.rcvmsg.err != (int)ErrorLog.SUCCESS)
            {
                // An error other than a timeout or a disconnection, whose reply begins with a 0
                // byte, is rewritten as ACKNULL.
                if (msg.rcvmsg.err != (int)ErrorLog.ACKTIMEOUT &&
                    msg.rcvmsg.err != (int)ErrorLog.DSPDISCONNECTED &&
                    msg.rcvmsg.msg.data != null &&
                    msg.rcvmsg.msg.data.Length > 0 &&
                    msg.rcvmsg.msg.data[0] == 0)
                {
                    msg.rcvmsg.err = (int)ErrorLog.ACKNULL;
                }
                else
                {
                    if (msg.rcvmsg.protocol_type == ProtocolTypeMan.HighLevel)
                    {
                        byte msg_type = 0, sec_opcode = 0;
                        bool bAutoACK = false, bFromDSP = false;

                        MsgParser.Parse_ACK_HL(msg.rcvmsg.msg.data, msg.rcvmsg.msg.len, ref msg_type, ref sec_opcode, ref bAutoACK, ref bFromDSP);
                    }
                }

                if (msg.rcvmsg.err == (int)ErrorLog.ACKWARNINGSTREAM)
                {
                    nucore.MainWin.ShowStreamingParamsWarning();
                    bRcvOK = false;
                }
                else
                {
                    bRcvOK = true;
                }
            }
            else if ( msg.rcvmsg.msg.data != null && msg.rcvmsg.msg.len == 1 && 
                     (msg.rcvmsg.msg.data[0] != DevOpcode.MISC_RCVD_ACKOK))
            {
                // A reply with no error but a single byte other than MISC_RCVD_ACKOK is also
                // handled as an error reply. The asynchronous error byte also sets err to
                // ACKERROR_ASYNC, so the inconsistency check below picks it up.
                bRcvOK = true;

                if (msg.rcvmsg.msg.data[0] == DevOpcode.MISC_RCVD_ACKERR_ASYNC)
                {
                    msg.rcvmsg.err = (int)ErrorLog.ACKERROR_ASYNC;
                }
            }

            // stm is logged with the message: byte 1 of the sent data for DEVINFO_SET_AUDIODATA,
            // byte 9 of the received data for a high-level error reply, and 0 otherwise.
            stm = 0;
            if (msg.sndmsg.coderef == DevOpcode.DEVINFO_SET_AUDIODATA)
            {
                stm = msg.sndmsg.msg.data[1];
            }
            else if (bRcvOK && msg.rcvmsg.protocol_type == ProtocolTypeMan.HighLevel && msg.rcvmsg.msg.len >= 9)
            {                
                stm = msg.rcvmsg.msg.data[9];
            }

            nucore.logman.Log(msg.sndmsg.coderef, SN, (uint)msg.rcvmsg.err, 0, 
                msg.sndmsg.lv_curr, msg.sndmsg.ch_curr, stm);

            bSMResp = false;
            // On an error, HandleStateMachineError ends the matching running machine with that
            // error. It returns false in every case, so bSMResp stays false and the fallback
            // handlers below still run.
            if (bRcvOK)
            {
                bSMResp = HandleStateMachineError(msg.sndmsg.statemachineref, (ErrorLog)msg.rcvmsg.err);
            }
            else
            {
                // On a normal answer, the first machine in sm_list whose opcode equals
                // statemachineref takes the message. It counts as handled even when idle, and only
                // a running machine advances with the reply data.
                foreach (StateMachineManager state in sm_list)
                {
                    if (msg.sndmsg.statemachineref == state.opcode)
                    {
                        bSMResp = true;
                        if (state.bProcess)
                        {
                            state.GoToNextStep(msg.rcvmsg.msg.data, msg.rcvmsg.msg.len);
                        }
                        break;
                    }
                }
            }
            
            if (!bSMResp)
            {
                // These three refs are served here when no machine in sm_list took the message.
                // Clearing bRcvOK keeps an error reply to them from marking the device or sending
                // the connection-error command. SM_CHANGEPASSWORD is only marked as handled.
                if (msg.sndmsg.statemachineref == StateMachineManager.SM_CHECK_ASTERISKPOSITION)
                {
                    bSMResp = true;
                    nucore.StateMachine_CheckAsteriskPosition_RcvdMessage(msg.rcvmsg.msg.data, msg.rcvmsg.msg.len);
                    if (bRcvOK) bRcvOK = false;
                }
                else if (msg.sndmsg.statemachineref == StateMachineManager.SM_DEVOP_AFTERINITINFO)
                {
                    bSMResp = true;
                    nucore.StateMachine_DevOpAfterInitInfo_RcvdMessage(msg.rcvmsg.msg.data, msg.rcvmsg.msg.len);
                    if (bRcvOK) bRcvOK = false;
                }
                else if (msg.sndmsg.statemachineref == StateMachineManager.SM_CHANGEPASSWORD)
                {
                    bSMResp = true;
                    if (bRcvOK) bRcvOK = false;
                }
            }

            if (!bSMResp) 
            { 
                // A statemachineref with all of bits 8 to 15 set replaces coderef, so it selects
                // among the opcode handlers below. For example, 0xFF12 & 0xFF00 gives 0xFF00 and
                // counts, while 0x0F12 gives 0x0F00 and does not.
                if ((msg.sndmsg.statemachineref & 0xFF00) == 0xFF00)
                {
                    msg.sndmsg.coderef = msg.sndmsg.statemachineref;
                }

                if (msg.sndmsg.coderef == DevOpcode.MISC_SET_ASYNCMSG)
                {
                    devinfo.async = new AsyncFlagMan();
                }
                else if (msg.sndmsg.coderef == DevOpcode.BROADCAST_SET_ETHINFO)
                {
                    // The new address is bytes 9 to 12 of the sent message. The cast requires msg
                    // to be a GUIMessage at run time; its type tells whether it was sent as a
                    // multicast blocking message.
                    byte[] newaddr = { msg.sndmsg.msg.data[9], msg.sndmsg.msg.data[10], msg.sndmsg.msg.data[11], msg.sndmsg.msg.data[12] };
                    DevMsg_SendNewAddress_Return(((GUIMessage)msg).type == GUIEventTypeEnum.Return_SendMulticastBlockingMsg, 
                        msg.rcvmsg.msg.data, msg.rcvmsg.msg.len, newaddr, false, 0, true);
                }
                else if (msg.sndmsg.coderef == DevOpcode.SECURITY_SEND_LCDPASSWORD)
                {
                    // The text follows the password value now stored on the PC side: 0 or more
                    // reports it as changed, a negative value as removed.
                    if(devinfo.security.LCDpswd >= 0)
                        nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.DEVICE_PWD_MODIFIED));
                    else
                        nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.DEVICE_PWD_REMOVED));
                }
                else if ((msg.sndmsg.coderef == DevOpcode.BLUETOOTH_SET_VISIBILITY) ||
                        (msg.sndmsg.coderef == DevOpcode.BLUETOOTH_SET_PAIRMODE) ||
                        (msg.sndmsg.coderef == DevOpcode.BLUETOOTH_SET_CONNECTION))
                {
                    nucore.MainWin.UpdateGUI_onBTStateChange();
                }
                else if (msg.sndmsg.coderef == DevOpcode.BT_SET_PINRESET)
                {
                    // Same rule as the LCD password: a pincode of 0 or more reports a change, a
                    // negative one a removal.
                    if (bluetooth.pincode >= 0)
                        nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.DEVICE_PWD_MODIFIED));
                    else
                        nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.DEVICE_PWD_REMOVED));
                }
            }

            // Only error replies reach here. Overload, async error, generic error and send failure
            // mark the device Inconsistent, with the kind taken from Utility.MicroDSPError on the
            // sent opcode. With no sent data, Gender still turns Inconsistent and the kind stays
            // IsCompatible. Every error reply then sends DEVICE_CONNECTIONERROR with that state.
            if (bRcvOK)
            {
                InconsistentState inconsistentState = InconsistentState.IsCompatible;
                if (msg.rcvmsg.err == (int)ErrorLog.ACKOVERLOAD ||
                    msg.rcvmsg.err == (int)ErrorLog.ACKERROR_ASYNC ||
                    msg.rcvmsg.err == (int)ErrorLog.ACKERROR ||
                    msg.rcvmsg.err == (int)ErrorLog.SENDPKG_FAILED)
                {
                    if (msg.sndmsg.msg.data != null)
                    {
                        byte opcode = msg.sndmsg.msg.data[0];
                        // A secondary message carries its actual opcode in byte 1, so that byte is
                        // used instead.
                        if (opcode == DevOpcode.SECONDARY_MSG_SET)
                            opcode = msg.sndmsg.msg.data[1];

                        inconsistentState = Utility.MicroDSPError(opcode);
                    }

                    devinfo.Gender = DeviceGender.Inconsistent;
                    devinfo.Inconsistent = inconsistentState;
                }
                nucore.DSPSendCommand(0, true, (int)Opcode.DEVICE_CONNECTIONERROR, (int)0, (int)0, (int)inconsistentState, null, this);
            }

            // count_msg goes back to 0 once it exceeds 0x3FFFFFFF (1073741823).
            count_msg++;
            if (count_msg > 0x3FFFFFFF)
                count_msg = 0;

            return 0;
        }
        public int ParseRcvdAsyncMessage(RcvdMsg msg, bool bMultiCast)
        {
            return 0;
        }
        /// <summary>
        /// True while any machine in sm_list has bProcess set.
        /// </summary>
        public bool ThereIsAtLeastOneActiveStateMachine()
        {
            foreach (StateMachineManager state in sm_list)
            {
                if (state.bProcess) return true;
            }
            return false;
        }
        /// <summary>
        /// Ends the first machine in sm_list whose opcode matches, if it is running, passing err to
        /// End; a matching idle machine is left as it is. Returns false in every case, so
        /// ParseRcvdMessage still runs its fallbacks.
        /// </summary>
        public bool HandleStateMachineError(uint opcode, ErrorLog err)
        {
            foreach (StateMachineManager state in sm_list)
            {
                if (opcode == state.opcode)
                {
                    if (state.bProcess)
                    {
                        state.End(err);
                    }
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Restores the keepalive schedule: logs the error-manager event with value 1 and the
        /// current DIV_FACTOR, queues the keepalive again with the shared parameters, and refreshes
        /// the DSP info in the GUI. The ChangeInterval branch of HandleKeepAliveRTInfo runs the
        /// same steps with value 0.
        /// </summary>
        private void OnNotifyKeepAliveRestored()
        {
            nucore.logman.Log((uint)Opcode.SW_KEEPALIVE_ERRORMAN, SN, 1, (byte)keepalive.DIV_FACTOR);
            nucore.EnqueueMessageKeepAlive(this, nucore.keepalive_params);
            nucore.MainWin.UpdateGUI_onDSPInfoUIChanged(null);
        }
        /// <summary>
        /// Applies one real-time info reply from the keepalive poll and returns info.err, or 0 for
        /// the null-devinfo and busy exits. A failure goes to keepalive's attempt counter. A
        /// successful reply is copied into devinfo.state, after snapshots of the fields whose
        /// changes must be detected, and then drives identify end, diagnostics, standby, warnings,
        /// the alert icon and the GUI updates.
        /// </summary>
        public int HandleKeepAliveRTInfo(RealTimeInfoMan info)
        {
            if (devinfo == null) return 0;

            // A device marked inconsistent because of its firmware returns the error untouched and
            // skips all handling, attempt counting included.
            if (Gender == DeviceGender.Inconsistent &&
                Inconsistent == InconsistentState.InconsistentBecauseOfFirmware)
            {
                return info.err;
            }

            // A busy reply is neither a failed attempt nor a new state: nothing changes and 0 is
            // returned.
            if (info.err == (int)ErrorLog.ACKBUSY)
            {
                return 0;
            }

            bool[] v_bt;
            bool _bStreaming;
            byte _curr_temp;
            bool _bPreviousIdentifyEnd;
            int _pre_dante_sample_rate;
            WarningDelayFlagMan _pre_warning_delay;
            UnstableFilterFlagMan _warning_unstable;

            if (info.err != (int)ErrorLog.SUCCESS)
            {
                // NewAttempt counts the failure. Error and ChangeInterval are the two results
                // acted on here; any other result only returns the error.
                KeepAliveErrorManagerRet ret = keepalive.NewAttempt();
                if (ret == KeepAliveErrorManagerRet.Error)
                {
                    // A standby error on a device that is not the current one is not reported. For
                    // the current device, or for any other error, the loss is reported only while
                    // IsConnectionLost is false.
                    if (bCurrent == true ||
                        info.err != (int)ErrorLog.DSPSTANDBY)
                    {
                        if (IsConnectionLost == false)
                        {
                            nucore.logman.Log(DevOpcode.MISC_GET_REALTIMEINFO, SN, (uint)info.err, (byte)keepalive.Attempt);

                            // While the production test UI is shown, the connection-error command
                            // and the message box are skipped; only the log entry is written.
                            if (nucore.MainWin.ProductionTestUI_IsVisible == false)
                            {
                                nucore.DSPSendCommand(0, true, (int)Opcode.DEVICE_CONNECTIONERROR, 0, 0, 0, null, this);

                                if (nucore.admin.IsLoaded && nucore.admin.ShowDeviceError)
                                {
                                    string _msg = Utility.GetGenericErrorString(SN, (int)DevOpcode.MISC_GET_REALTIMEINFO, info.err);
                                    nucore.ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, _msg);
                                }
                            }
                        }
                    }
                }
                else if (ret == KeepAliveErrorManagerRet.ChangeInterval)
                {
                    nucore.logman.Log((uint)Opcode.SW_KEEPALIVE_ERRORMAN, SN, 0, (byte)keepalive.DIV_FACTOR);
                    nucore.EnqueueMessageKeepAlive(this, nucore.keepalive_params);
                    nucore.MainWin.UpdateGUI_onDSPInfoUIChanged(null);
                }
                return info.err;
            }

            // With all keepalive handling disabled, the reply is dropped: the flag is reset and
            // success is returned without updating the state.
            if (keepalive.DisableAll)
            {
                ResetKeepAliveFlag();
                return (int)ErrorLog.SUCCESS;
            }

            // Snapshots are taken before Copy(info) overwrites devinfo.state, and the checks below
            // compare them with the new values. The warning flags are copied into separate objects
            // before the overwrite.
            v_bt = new bool[2] { devinfo.state.bBTConnected , devinfo.state.bBTVisible };
            _bStreaming = devinfo.state.bStreaming;
            _curr_temp = devinfo.state.curr_temp;
            _bPreviousIdentifyEnd = devinfo.state.bIdentEnd;
            _pre_dante_sample_rate = devinfo.state.dante_sample_rate;

            _pre_warning_delay = new WarningDelayFlagMan();
            _pre_warning_delay.Copy(devinfo.state.warning_delay);

            _warning_unstable = new UnstableFilterFlagMan();
            _warning_unstable.Copy(devinfo.state.warning_unstable);


            devinfo.state.Copy(info);
            devinfo.state.bBusyInfo = true;

            if (devinfo.IsExtConnected != info.bExtConnected)
            {
                devinfo.IsExtConnected = info.bExtConnected;
                // Logged only when the external connection flag changes; SN is split into its high
                // and low 32 bits.
                nucore.logman.Log((uint)Opcode.SW_EXTERNALCONNECTION, (uint)(devinfo.IsExtConnected ? 1 : 0), 0, 0, 0, 0, (int)(SN >> 32), (int)SN, devinfo.Name);
            }

            if (devinfo.state.bIdentEnd_DSPNotify)
            {
                // bIdentEnd is put back to its pre-copy value because WizardIdent_SendEndIdent
                // acts only while it is false. This way the end actions run once: a later report
                // finds bIdentEnd already true.
                devinfo.state.bIdentEnd = _bPreviousIdentifyEnd;
                WizardIdent_SendEndIdent();
            }

            if (devinfo.state.bDiagnosticsRecEnd)
            {
                StateMachine_IODiagnostics_RecEnd();
            }
            
            if (devinfo.state.bStandBy != IsInStandBy && devinfo.state.count_standby_error == 0)
            {
                // The standby machine starts only when the device's standby flag differs from
                // IsInStandBy and no standby error is counted. If that machine is already running,
                // its Init returns busy and this reply does nothing more about standby.
                StateMachine_SetStandby_Init(devinfo.state.bStandBy, devinfo.state.bHighPowerState);
            }

            // The delay warning is reported on every reply while any delay is out of range. The
            // resets below run only on the reply where the input or output warning goes from set
            // to clear. Example: delay_in max set on one reply and clear on the next calls
            // ResetReportDelayWarning once.
            if (devinfo.state.warning_delay.delay_in.bMaxOutRange || devinfo.state.warning_delay.delay_in.bMinOutRange ||
                devinfo.state.warning_delay.delay_out.bMaxOutRange || devinfo.state.warning_delay.delay_out.bMinOutRange)
            {
                nucore.MainWin.ReportDelayWarning(IsCurrent, devinfo.state.warning_delay);
            }

            if (!devinfo.state.warning_delay.delay_in.bMaxOutRange && !devinfo.state.warning_delay.delay_in.bMinOutRange &&
                (_pre_warning_delay.delay_in.bMaxOutRange || _pre_warning_delay.delay_in.bMinOutRange))
            {
                nucore.MainWin.ResetReportDelayWarning();
            }
            if (!devinfo.state.warning_delay.delay_out.bMaxOutRange && !devinfo.state.warning_delay.delay_out.bMinOutRange &&
                (_pre_warning_delay.delay_out.bMaxOutRange || _pre_warning_delay.delay_out.bMinOutRange))
            {
                nucore.MainWin.ResetReportDelayWarning();
            }

            // Unstable filters follow the same pattern: reported while any EQ or percept flag is
            // set, and reset on the reply where all become stable after some were not.
            if (devinfo.state.warning_unstable.eq1_in || devinfo.state.warning_unstable.eq2_in || 
                devinfo.state.warning_unstable.eq1_out || devinfo.state.warning_unstable.eq2_out || 
                devinfo.state.warning_unstable.percept_in || devinfo.state.warning_unstable.percept_out)
            {
                nucore.MainWin.ReportUnstableFilterWarning(IsCurrent, devinfo.state.warning_unstable);
            }
            if (devinfo.state.warning_unstable.IsAllStable() && 
                !_warning_unstable.IsAllStable())
            {
                nucore.MainWin.ResetUnstableFilterWarning();
            }

            if (devinfo.state.bCPUOverload)
            {
                // The icon shown before the alert is saved in stateincon_prev only when switching
                // to Allert, so repeated overload replies do not overwrite it. Clearing the
                // overload puts that icon back.
                if (devinfo.StateIcon != DeviceStateIcon.Allert)
                {
                    stateincon_prev = devinfo.StateIcon;
                    devinfo.StateIcon = DeviceStateIcon.Allert;
                    nucore.MainWin.UpdateGUI_onDSPBarChange();
                }
            }
            else
            {
                if (devinfo.StateIcon == DeviceStateIcon.Allert)
                {
                    devinfo.StateIcon = stateincon_prev;
                    nucore.MainWin.UpdateGUI_onDSPBarChange();
                }
            }

            // A good reply clears the failure count kept by keepalive.
            keepalive.ResetAttempt();

            // In low-power mode the keepalive GUI update is skipped. Otherwise the temperature is
            // redrawn only when it changed since the snapshot.
            if (!devinfo.state.bRTInfo_LowPower)
            {
                bool _bProcessTempGUIUpdate = false;
                if (_curr_temp != devinfo.state.curr_temp)
                {
                    _bProcessTempGUIUpdate = true;
                }
                nucore.MainWin.UpdateGUI_onKeepAlive(SN, bCurrent, devinfo.state, _bProcessTempGUIUpdate, IsInStandBy, IsDemoDevice);
            }

            // Only the current device updates the global SPDIF state, the Bluetooth view and the
            // sample-rate display.
            if (bCurrent)
            {
                nucore.SPDIFDataPresent_State = info.bSPDIF_datapresent ? 1 : 0;

                if (devinfo.state.info_type == GetRTInfoMan.KeepAlive)
                {
                    // A Bluetooth change refreshes the GUI only on KeepAlive-type info, and only
                    // when it leaves the device disconnected.
                    if (v_bt[0] != devinfo.state.bBTConnected || v_bt[1] != devinfo.state.bBTVisible)
                    {
                        if (devinfo.state.bBTConnected == false)
                        {
                           nucore.MainWin.UpdateGUI_onBTStateChange();
                        }
                    }
                }
                if (devinfo.state.dante_sample_rate != _pre_dante_sample_rate)
                {
                    nucore.MainWin.UpodateGUI_onSampleRateFrameSizeChange();
                }
            }

            // On a synced device, any streaming change, on or off, updates the DSP bar.
            if (devinfo.IsSync)
            {
                if ((!_bStreaming &&  devinfo.state.bStreaming) ||
                    ( _bStreaming && !devinfo.state.bStreaming))
                    nucore.MainWin.UpdateGUI_onDSPBarChange();
            }

            return info.err;
        }

        /// <summary>
        /// True when, for each of the four octets, the PC address and the device address agree on
        /// the bits set in the PC's subnet mask. A mask octet of 255 needs equal octets, and 0
        /// ignores them. With a mask octet of 240, octets 17 and 30 both give 16 and match, while
        /// 17 and 33 give 16 and 32 and fail.
        /// </summary>
        public bool IMInSWSubnetwork()
        {
            bool subnet_ok = true;

            for (int i = 0; i < 4; i++)
            {
                if ((nucore.network_info.IP[i] & nucore.network_info.Submask[i]) != (devinfo.comm_info.Address[i] & nucore.network_info.Submask[i]))
                {
                    subnet_ok = false;
                    break;
                }
            }

            return subnet_ok;
        }
        /// <summary>
        /// Runs the end-of-identify actions once. bIdentEnd is set first, so later calls do nothing
        /// while it stays true. It then leaves keepalive loose mode and ends the production test
        /// when its UI is shown. Otherwise it hands the end to nucore only when the configuration
        /// wizard licence is active.
        /// </summary>
        public void WizardIdent_SendEndIdent()
        {
            if (devinfo.state.bIdentEnd == false)
            {
                devinfo.state.bIdentEnd = true;

                keepalive.KeepAliveLooseMode = false;

                if (nucore.MainWin.ProductionTestUI_IsVisible)
                {
                    nucore.MainWin.ProductionTest_SendEndTest();
                }
                else
                {
                    if (nucore.licence.IsConfWizardActivated(devinfo.lic_array, true))
                        nucore.WizardIdent_SendEndIdent();
                }
            }
        }
        /// <summary>
        /// Tells every running machine in sm_list that the user interrupted it; idle machines are
        /// not called.
        /// </summary>
        public void DeviceProcessInterruptedByTheUser()
        {
            foreach(StateMachineManager state in sm_list)
            {
                if (state.bProcess)
                {
                    state.ProcessInterruptedByTheUser();
                }
            }
        }

        /// <summary>
        /// Starts the init-info machine with a return state built from the parent arguments. While
        /// it is already running the call is ignored, and nothing tells the caller.
        /// </summary>
        public void StateMachine_GetInitInfo_Init(bool bInit, bool bShowInEventView, bool bShortPath = false,
                                                  int mockid = 0, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_GetInfo.state != 0) return;

            sm_GetInfo.Init(bInit, bShowInEventView, bShortPath, mockid, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        /// <summary>
        /// The IsActive properties read a machine's state, where 0 means idle.
        /// </summary>
        public bool StateMachine_GetInitInfo_IsActive
        {
            get { return sm_GetInfo.state != 0; }
        }
        /// <summary>
        /// A parent that must wait for the identification running without one (the switch back after
        /// a flash starts it) goes on at its state once it has ended; false when none runs so.
        /// </summary>
        public bool StateMachine_GetInitInfo_ThenGoTo(uint _parent_opcode, int _parent_retstate, DeviceParams _parent_dev = null)
        {
            // A retstate opcode of 0 means no parent is set, so an existing parent is never
            // replaced.
            if (!sm_GetInfo.bProcess || sm_GetInfo.retstate.opcode != 0) return false;

            sm_GetInfo.retstate = new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev);
            return true;
        }
        public bool StateMachine_UpdateFirmware_IsActive
        {
            get { return sm_UpdateFW.state != 0; }
        }
        public bool StateMachine_ManProductTest_IsActive
        {
            get { return sm_ManProductTest.state != 0; }
        }
        public bool StateMachine_AnySyncData_IsActive
        {
            get
            {
                // True while init info or the sm_SyncDevPC sync runs, or while the wait bar is
                // enabled.
                if (sm_GetInfo.state != 0) return true;
                if (sm_SyncDevPC.state != 0) return true;
                if (waitbar.IsEnabled) return true;
                return false;
            }
        }
        /// <summary>
        /// Every Init wrapper from here on follows one pattern: it returns STATEMACHINEBUSY when
        /// the machine's state is not 0. Otherwise it returns the machine's own Init result,
        /// passing the parent opcode, return state and device as a StateMachineReturnState.
        /// </summary>
        public ErrorLog StateMachine_Finalize_Init(bool bShowMsg, bool bRemoveAtEnd,
                                                   bool bOnClosing, bool bUseAutoSaveFinalize, bool bUploadFile, Window hWnd, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_Finalize.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_Finalize.Init(bShowMsg,	bRemoveAtEnd, 
                                    bOnClosing,	bUseAutoSaveFinalize, bUploadFile, 
                                    hWnd, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public bool StateMachine_Finalize_IsActive
        {
            get
            {
                // Only a positive state counts here, so a negative state reads as inactive, unlike
                // the != 0 tests used elsewhere.
                return (sm_Finalize.state > 0) ? true : false;
            }
        }
        public ErrorLog StateMachine_WaitForDSPReady_Init( uint timeout, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_WaitForDSPReady.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_WaitForDSPReady.Init(timeout, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SwitchFirmware_Init(FWSwitch mode, Window hWnd, bool bUpdateInfo = false, bool bReconnect = true, bool bStreamOff = false,
                                                          bool bDoInitDevConf = true, bool bFromRMA = false, bool bCheckFinalize = true,
                                                          uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SwitchFW.state != 0) return ErrorLog.STATEMACHINEBUSY;

            // The option flags reach Init in the same order, with hWnd moved after them and before
            // the return state.
            return sm_SwitchFW.Init(mode, bUpdateInfo, bReconnect, bStreamOff, bDoInitDevConf, bFromRMA, bCheckFinalize, hWnd, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_FactoryDef_Init(bool bFromUI, int memID, Window hWnd, ReconnectDevEnum reconnect,
                                                     uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_FactoryDef.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_FactoryDef.Init(bFromUI, memID, reconnect, hWnd, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SetBoardInfo_Init(SetBoardInfoEnum op_type, bool bIOInfo, bool bShowDone, bool bUpdateAtEnd, ulong[] new_licarray,
                                                       Window hWnd = null, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SetBrdInfo.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SetBrdInfo.Init(op_type, bIOInfo, bShowDone, bUpdateAtEnd, new_licarray, hWnd,
                                      new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        /// <summary>
        /// Receives the result of reconnecting during a firmware switch: success advances the
        /// machine with no data, and failure ends it with RECONNECTFAILED.
        /// </summary>
        public void StateMachine_SwitchFirmware_ConnectedDevice(bool bRet)
        {
            if (bRet)
            {
                sm_SwitchFW.GoToNextStep(null, 0);
            }
            else
            {
                sm_SwitchFW.End(ErrorLog.RECONNECTFAILED);
            }
        }
        public ErrorLog StateMachine_UpdateFirmware_Init(UpdateFWFunctionFlagInterface flag, string filename, Window hWnd = null,
                                                        uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_UpdateFW.state != 0) return ErrorLog.STATEMACHINEBUSY;

            // A null hWnd is replaced by the main window; the export, amplifier and
            // hardware-revision wrappers below do the same.
            return sm_UpdateFW.Init(flag, filename, (hWnd == null ? nucore.MainWin : hWnd), new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public void StateMachine_SyncPCDev_Init(SyncDevPCMode mode, int swlv, int dsplv, int start_iCh, int stop_iCh, List<GroupParams> group_list, bool bShowInEventView, 
                                                 uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            // Like the init-info start, this returns nothing and ignores a call while running. It
            // uses sm_SyncPcDev, a different field from the sm_SyncDevPC used below.
            if (sm_SyncPcDev.state != 0) return;

            sm_SyncPcDev.Init(mode, swlv, dsplv, start_iCh, stop_iCh, group_list, bShowInEventView, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SyncDevPC_Init(SyncDevPCMode mode, bool oldInitDeviceConfig, int swlv, int dsplv, bool bRestoreLive, bool bDoneInitSync, bool bUpdateGUI, bool bShowInEventView,
                                                    uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SyncDevPC.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SyncDevPC.Init(mode, oldInitDeviceConfig, swlv, dsplv, bRestoreLive, bDoneInitSync, bUpdateGUI, bShowInEventView, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SendInModuleMixerAndEnable_Init(int lv, bool bStopStreaming, bool[] vch, bool bMixer, bool bXover,
                                                                     uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SendInModuleMixerAndEnable.state != 0) return ErrorLog.STATEMACHINEBUSY;

            // Arguments reach Init in its own order: vch before bStopStreaming, with false fixed
            // in the fourth place.
            return sm_SendInModuleMixerAndEnable.Init(lv, vch, bStopStreaming, false, bMixer, bXover, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SendFIRCustom_Init(ProtocolTypeMan protocol, ApplicationTab tab, int lv, bool[] vch, bool bOnlyCustom, FIRChannelParams param,
                                                        uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SendFIRCustom.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SendFIRCustom.Init(protocol, tab, lv, vch, bOnlyCustom, param, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_ExportLog_Init(string filename, int iStart, int iStop, DevStatisticsInfo stat_info, Window hWnd,
                                                    uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_ExportLog.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_ExportLog.Init(filename, iStart, iStop, stat_info, hWnd, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_UpdateFirmware_wExport_Init(UpdateFWFunctionFlagInterface flag, string filename, Window hWnd = null,
                                                                 uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_UpdateFW_wExport.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_UpdateFW_wExport.Init(flag, filename, (hWnd == null ? nucore.MainWin : hWnd), new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SetAmpliConfig_Init(AmpliConfigInfo[] ampli_idx_matrix, bool bOnlyParam, Window hWnd = null,
                                                         uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SetAmpliConfig.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SetAmpliConfig.Init(ampli_idx_matrix, bOnlyParam, (hWnd == null ? nucore.MainWin : hWnd), new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SetHWFixRevision_Init(uint? new_val, bool bReconnect, bool bSwitchToTarget, Window hWnd = null,
                                                           uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SetHWFixRevision.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SetHWFixRevision.Init(new_val, bReconnect, bSwitchToTarget, (hWnd == null ? nucore.MainWin : hWnd), new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        // true when the test is started: callers mark the device as identifying only then
        public bool StateMachine_ManProductTest_Init(ManTestType type, object info, WaitingParamsInterface waitbar, Window hWnd,
                                                     uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            // A busy machine gives false, and so does any Init result other than SUCCESS.
            if (sm_ManProductTest.state != 0) return false;

            return sm_ManProductTest.Init(type, info, waitbar, hWnd, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev)) == ErrorLog.SUCCESS;
        }
        public ErrorLog StateMachine_SendGroupData_Init(int swlv, int dsplv, int idx_mod, int idx_group, List<GroupParams> group_list,
                                                        uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SendGroupData.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SendGroupData.Init(swlv, dsplv, idx_mod, idx_group, group_list, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SetManufacturerModel_Init(int new_val, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SetManufacturerModel.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SetManufacturerModel.Init(new_val, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SendCurrPot_forAsterisk_Init(FinalizeOpEnum op, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SendCurrPot_forAsterisk.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SendCurrPot_forAsterisk.Init(op, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_ManProduct_CleanSOLNEREX_Init(WaitingParamsInterface waitbar, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_ManProduct_CleanSOLNEREX.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_ManProduct_CleanSOLNEREX.Init(waitbar, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SendAllParams_Init(bool bFromUpdaFW, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SendAllParams.state != 0) return ErrorLog.STATEMACHINEBUSY;

            // SendAllParams, SyncAndUpload and SendAllVCBParams always receive the main window
            // rather than a caller's window.
            return sm_SendAllParams.Init(bFromUpdaFW, nucore.MainWin, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SyncAndExport_Init(string filename, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SyncAndExport.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SyncAndExport.Init(filename, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SyncAndUpload_Init(uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SyncAndUpload.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SyncAndUpload.Init(nucore.MainWin, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SpeakerQCTest_Init(int iCh, bool ledtest, Window hWnd, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SpeakerQCTest.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SpeakerQCTest.Init(iCh, ledtest, hWnd, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SendAllVCBParams_Init(bool bFinalizeAtEnd, bool bExtra, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SendAllVCBParams.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SendAllVCBParams.Init(bFinalizeAtEnd, bExtra, nucore.MainWin, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        // the machine is built for a list of devices (and without one): this device alone changes
        // its DHCP mode and is the one its parent goes on with
        public ErrorLog StateMachine_ChangeDHCP_Init(bool bDHCP, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_ChangeDHCP.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_ChangeDHCP.Init(new List<DeviceParams> { this }, new List<bool> { bDHCP }, nucore.MainWin, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev ?? this));
        }
        public ErrorLog StateMachine_GoToStandby_Init(uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_GoToStandby.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_GoToStandby.Init(new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SetStandby_Init(bool bStandBy, bool bHighPowerState, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            // HandleKeepAliveRTInfo calls this when the device's standby flag changes, and ignores
            // a busy result.
            if (sm_SetStandby.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SetStandby.Init(bStandBy, bHighPowerState, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_SavePreset_Init(int lv, int pr, uint? ID, string label, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_SavePreset.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_SavePreset.Init(lv, pr, ID, label, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_ReconnectDevice_Init(bool bFromUser, bool bCheckFWType, uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_ReconnectDevice.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_ReconnectDevice.Init(bFromUser, bCheckFWType, new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        public ErrorLog StateMachine_FastDiscovery_Init(uint _parent_opcode = 0, int _parent_retstate = 0, DeviceParams _parent_dev = null)
        {
            if (sm_FastDiscovery.state != 0) return ErrorLog.STATEMACHINEBUSY;

            return sm_FastDiscovery.Init(new StateMachineReturnState(_parent_opcode, _parent_retstate, _parent_dev));
        }
        // hooks of running machines: the power status read while waiting for the DSP and the
        // end of a diagnostics recording reported by the keepalive
        public void StateMachine_IOTest_SetValue(int lockoutreason)
        {
            // Values arriving while the machine is idle are dropped.
            if (sm_IOTest.state != 0) sm_IOTest.SetValue(lockoutreason);
        }
        public void StateMachine_IODiagnostics_RecEnd()
        {
            // Advances the diagnostics machine with no data, but only while it is running.
            // HandleKeepAliveRTInfo calls this on every reply with bDiagnosticsRecEnd set.
            if (sm_IODiagnostics.state != 0) sm_IODiagnostics.GoToNextStep(null, 0);
        }

    }//DeviceParams
}//Syvizo
