/*
 * Writes a device's board information to the hardware and can then read it back, as a chain of
 * steps run by Process. Init stores the options in init_data, copies any new licence words into
 * device.devinfo.lic_array, picks the first state from the SetBoardInfoEnum value and calls
 * Process once. Each later call either enqueues one request through MsgFactory and
 * nucore.EnqueueMsg, or handles the bytes passed in rcvd. It then moves on with GoToNextStep, or
 * sets state and calls Process again. Write steps build payloads from device.devinfo and read-back
 * steps parse replies into the same object. The inherited idx_pg counts IO pages in both loops,
 * and End refreshes the GUI and shows a message according to the flags.
 */
using CommonDefLibrary;
using Shared;
using System;
using System.Linq;
using System.Windows;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_SetBoardInfo : StateMachineManager
    {
        /// <summary>
        /// Options captured by Init and read by Process and End for the rest of the run.
        /// </summary>
        public class InitData
        {
            public SetBoardInfoEnum op;
            /// <summary>
            /// Enables the paged IO info write in SetDeviceIO.
            /// </summary>
            public bool bIOInfo;
            /// <summary>
            /// When set, End shows a Done message box, but only if it receives SUCCESS.
            /// </summary>
            public bool bShowDone;
            /// <summary>
            /// Turns on the read-back steps from ReqBoardInfo onward and a GUI refresh in End.
            /// </summary>
            public bool bUpdateAtEnd;
            /// <summary>
            /// Set only when Init gets a licence array; Init never sets it back to false.
            /// </summary>
            public bool bSendLicence;
        }

        /// <summary>
        /// Created once in the constructor and overwritten field by field on each Init.
        /// </summary>
        InitData init_data;

        public StateMachine_SetBoardInfo(NUCoreApp obj, DeviceParams dev, uint _opcode)
            : base(obj, dev, _opcode)
        {
            init_data = new InitData();
        }

        /// <summary>
        /// Returns SUCCESS at once for virtual, admin or demo devices, without starting any step or
        /// calling End. Otherwise the start state depends on op: OnlyDaughter starts at
        /// ReqDaughter, Daughter_n_CoreBrdInfo at ReqAdvPage0, and None at EndSuccess, so End runs
        /// immediately. Any other op keeps the state left by the base Init. The return value is
        /// SUCCESS in every path; the outcome of the steps reaches End as its err argument.
        /// </summary>
        public ErrorLog Init(SetBoardInfoEnum _op, bool bIOInfo, bool bShowDone, bool bUpdateAtEnd, ulong[] new_licarray, Window hWnd, StateMachineReturnState _state)
        {
            if (device.IsVirtual_or_Admin)
                return ErrorLog.SUCCESS;
            if (device.IsDemoDevice)
                return ErrorLog.SUCCESS;

            Init(hWnd, _state, 54000u);

            init_data.op = _op;
            init_data.bIOInfo = bIOInfo;
            init_data.bShowDone = bShowDone;
            init_data.bUpdateAtEnd = bUpdateAtEnd;

            // new_licarray is copied from index 0 for its own length, so it overwrites
            // lic_array[0] (sent with the board info) and then the entries SetLicence sends.
            // Array.Copy throws if it is longer than lic_array.
            if (new_licarray != null)
            {
                init_data.bSendLicence = true;
                Array.Copy(new_licarray, device.devinfo.lic_array, new_licarray.Length);
            }

            if (init_data.op == SetBoardInfoEnum.OnlyDaughter)
                state = (int)SetBoardInfoState.ReqDaughter;

            if (init_data.op == SetBoardInfoEnum.Daughter_n_CoreBrdInfo)
                state = (int)SetBoardInfoState.ReqAdvPage0;
            if (init_data.op == SetBoardInfoEnum.None)
                state = (int)SetBoardInfoState.EndSuccess;
            Process();
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Req/Set and Req/Return states come in pairs: the first enqueues a request and the second
        /// handles the bytes passed to Process. SetBrdInfo to SetLicence write to the device, and
        /// ReqBoardInfo to ReturnLicenceArray read the values back.
        /// </summary>
        enum SetBoardInfoState
        {
            SetBrdInfo = 0,
            ReqAdvPage0,
            SetAdvPage0,
            ReqAdvPage1,
            SetAdvPage1,
            ReqAdvPage2,
            SetAdvPage2,
            ReqDaughter,
            SetDaughterInfo,
            SetDeviceIO,
            SetDeviceIO_EndLoop,
            SetLicence,
            ReqBoardInfo,
            ReturnBoardInfo,
            ReqIOInfo,
            ReturnIOInfo,
            ReqAdvInfoPg0,
            ReturnAdvInfoPg0,
            ReqAdvInfoPg1,
            ReturnAdvInfoPg1,
            ReqAdvInfoPg2,
            ReturnAdvInfoPg2,
            ReqDaughterInfo,
            ReturnDaughterInfo,
            ReqLicenceArray,
            ReturnLicenceArray,
            EndSuccess,
            NumState
        }

        /// <summary>
        /// Called with no arguments to run a request step, and with rcvd/len to handle a reply. A
        /// step with nothing to send calls GoToNextStep, or sets state and calls Process
        /// recursively, so several steps can run in one call before anything is enqueued.
        /// </summary>
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            nucore.logman.OutDebugString("SetBoardInfo Enter state " + (SetBoardInfoState)state);

            switch ((SetBoardInfoState)state)
            {
                // Sends boardInfo together with lic_array[0], the licence word that travels with
                // the board info rather than in SetLicence's block of twelve.
                case SetBoardInfoState.SetBrdInfo:
                    byte[] msg_payload = null; int len_payload = 0; int len_rcvd = 0;
                    MsgFactory.Create_SetDeviceBoardInfo(device.Protocol, device.devinfo.boardInfo, device.devinfo.lic_array[0],
                        ref msg_payload, ref len_payload, ref len_rcvd);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload, len_payload, len_rcvd,
                        device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                        -1, -1, DevicePauseStreaming.Nope, 5000u);
                    break;
                case SetBoardInfoState.ReqAdvPage0:
                    // idx_pg starts at 1 here, so the IO page loop in SetDeviceIO begins with page
                    // 1.
                    idx_pg = 1;
                    // Firmware older than the AMPLI_PINAUX change gets no advanced page 0 request,
                    // and the step is skipped.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.AMPLI_PINAUX))
                    {
                        byte[] msg_payload1 = null; int len_payload1 = 0; int len_rcvd1 = 0;
                        MsgFactory.Create_GetDeviceAdvancedBoardInfo(0, ref msg_payload1, ref len_payload1, ref len_rcvd1);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload1, len_payload1, len_rcvd1,
                                device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.SetAdvPage0:
                    // The page is written only when the read returned bytes; those bytes are
                    // passed to the factory together with devinfo and page index 0.
                    if (rcvd != null && len != 0)
                    {
                        byte[] msg_payload0 = null; int len_payload0 = 0; int len_rcvd0 = 0;
                        MsgFactory.Create_SetDeviceAdvancedBoardInfo(device.Protocol, (uint)nucore.SWRevision, device.devinfo, rcvd, 0,
                            ref msg_payload0, ref len_payload0, ref len_rcvd0);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload0, len_payload0, len_rcvd0,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReqAdvPage1:
                    // For Daughter_n_CoreBrdInfo only advanced page 0 is written: jumping to
                    // ReqDaughter skips the page 1 and page 2 states.
                    if (init_data.op == SetBoardInfoEnum.Daughter_n_CoreBrdInfo)
                    {
                        state = (int)SetBoardInfoState.ReqDaughter;
                        Process();
                        break;
                    }

                    // Advanced pages 1 and 2 are requested only from the PREMIC_LIB firmware
                    // change onward.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.PREMIC_LIB))
                    {
                        byte[] msg_payload1 = null; int len_payload1 = 0; int len_rcvd1 = 0;
                        MsgFactory.Create_GetDeviceAdvancedBoardInfo(1, ref msg_payload1, ref len_payload1, ref len_rcvd1);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload1, len_payload1, len_rcvd1,
                             device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                             -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.SetAdvPage1:
                    if (rcvd != null && len != 0)
                    {
                        byte[] msg_payload1 = null; int len_payload1 = 0; int len_rcvd1 = 0;
                        MsgFactory.Create_SetDeviceAdvancedBoardInfo(device.Protocol, (uint)nucore.SWRevision, device.devinfo, rcvd, 1,
                            ref msg_payload1, ref len_payload1, ref len_rcvd1);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload1, len_payload1, len_rcvd1,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReqAdvPage2:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.PREMIC_LIB))
                    {
                        byte[] msg_payload2 = null; int len_payload2 = 0; int len_rcvd2 = 0;
                        MsgFactory.Create_GetDeviceAdvancedBoardInfo(2, ref msg_payload2, ref len_payload2, ref len_rcvd2);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload2, len_payload2, len_rcvd2,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.SetAdvPage2:
                    if (rcvd != null && len != 0)
                    {
                        byte[] msg_payload2 = null; int len_payload2 = 0; int len_rcvd2 = 0;
                        MsgFactory.Create_SetDeviceAdvancedBoardInfo(device.Protocol, (uint)nucore.SWRevision, device.devinfo, rcvd, 2,
                            ref msg_payload2, ref len_payload2, ref len_rcvd2);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload2, len_payload2, len_rcvd2,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReqDaughter:
                    // Requested only when op is not OnlyMother, the firmware has the DAUGHTERSN
                    // change and the device reports a daughter board. If any condition fails, the
                    // request is skipped.
                    if (init_data.op != SetBoardInfoEnum.OnlyMother
                        && device.FWRevision >= CommonDef.GetFWRevChange(RevChange.DAUGHTERSN)
                        && device.HasDaughterBoard)
                    {
                        byte[] msg_payload3 = null; int len_payload3 = 0; int len_rcvd3 = 0;
                        MsgFactory.Create_GetDaughterBoardInfo(ref msg_payload3, ref len_payload3, ref len_rcvd3);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload3, len_payload3, len_rcvd3,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.SetDaughterInfo:
                    if (rcvd != null && len != 0)
                    {
                        // daughterInfo is first overwritten with the mother boardInfo, so the
                        // daughter write carries the board values just set, combined with the
                        // daughter bytes in rcvd.
                        device.devinfo.daughterInfo.CopyFrom(device.devinfo.boardInfo);
                        byte[] msg_payload4 = null; int len_payload4 = 0; int len_rcvd4 = 0;
                        MsgFactory.Create_SetDaughterBoardInfo(device.Protocol, (uint)nucore.SWRevision, device.devinfo.daughterInfo, rcvd,
                            ref msg_payload4, ref len_payload4, ref len_rcvd4);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload4, len_payload4, len_rcvd4,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.SetDeviceIO:
                    // Daughter-only runs skip the IO, licence and board-info read-back steps and
                    // continue at the daughter read-back.
                    if (init_data.op == SetBoardInfoEnum.OnlyDaughter ||
                        init_data.op == SetBoardInfoEnum.Daughter_n_CoreBrdInfo)
                    {
                        state = (int)SetBoardInfoState.ReqDaughterInfo;
                        Process();
                        break;
                    }
                    // IO info pages are sent only when a channel count exceeds NUMCHDSP_MAX.
                    // Without bIOInfo, with fewer channels or on older firmware, this jumps to
                    // ReqBoardInfo, which also skips SetLicence.
                    if (init_data.bIOInfo
                        && device.FWRevision >= CommonDef.GetFWRevChange(RevChange._16CHANNEL)
                        && (device.devinfo.boardInfo.num_HW_in > CommonDef.NUMCHDSP_MAX || device.devinfo.boardInfo.num_HW_out > CommonDef.NUMCHDSP_MAX))
                    {
                        byte[] msg_payload5 = null; int len_payload5 = 0; int len_rcvd5 = 0;
                        // The high-level protocol puts idx_pg and device.count_msg inside the
                        // payload and uses PayloadVerMan.wMsgID. The standard protocol passes
                        // idx_pg as an EnqueueMsg argument instead.
                        if (device.Protocol == ProtocolTypeMan.HighLevel)
                        {
                            MsgFactory.Create_SetDeviceIOInfo_HL(device.count_msg, device.devinfo.boardInfo, idx_pg,
                            ref msg_payload5, ref len_payload5, ref len_rcvd5);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.wMsgID, msg_payload5, len_payload5, len_rcvd5,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 5000u);
                        }
                        else
                        {
                            MsgFactory.Create_SetDeviceIOInfo(device.devinfo.boardInfo, idx_pg,
                            ref msg_payload5, ref len_payload5, ref len_rcvd5);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload5, len_payload5, len_rcvd5,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), idx_pg,
                            -1, DevicePauseStreaming.Nope, 5000u);
                        }
                    }
                    else
                    {
                        state = (int)SetBoardInfoState.ReqBoardInfo;
                        Process();
                    }
                    break;
                case SetBoardInfoState.SetDeviceIO_EndLoop:
                    {
                        // Page count is ceil(max(in, out) / NUMCHDSP_MAX). For example, with
                        // NUMCHDSP_MAX 8 and 20 outputs, num_idx is ceil(2.5) = 3: idx_pg sends
                        // page 1, becomes 2 and loops, sends page 2, then reaches 3 here and the
                        // loop ends.
                        int num_idx = (int)Math.Ceiling(Math.Max(device.devinfo.boardInfo.num_HW_in, device.devinfo.boardInfo.num_HW_out) / (double)CommonDef.NUMCHDSP_MAX);
                        idx_pg++;
                        // Firmware before the _16CHANNEL change has no paged IO, so num_idx 0
                        // always ends the loop.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                            num_idx = 0;
                        if (idx_pg < num_idx)
                        {
                            state = (int)SetBoardInfoState.SetDeviceIO;
                            Process();
                        }
                        else
                        {
                            // Cleared after the write loop; ReturnBoardInfo sets it back to 1 for
                            // the read loop.
                            idx_pg = 0;
                            GoToNextStep();
                        }
                    }
                    break;
                case SetBoardInfoState.SetLicence:
                    // Sends only when Init received a licence array and the firmware has the
                    // LICENCE change.
                    if (init_data.bSendLicence && device.FWRevision >= CommonDef.GetFWRevChange(RevChange.LICENCE))
                    {
                        byte[] msg_payload6 = null; int len_payload6 = 0; int len_rcvd6 = 0;
                        ulong[] dm = new ulong[12];
                        // Sends entries 1 to 12 of lic_array, because entry 0 went with
                        // SetBrdInfo. lic_array must hold at least 13 entries or Array.Copy
                        // throws.
                        Array.Copy(device.devinfo.lic_array, 1, dm, 0, 12);
                        MsgFactory.Create_SendLicenceArray(device.Protocol, device.SN, dm, 12,
                            ref msg_payload6, ref len_payload6, ref len_rcvd6);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload6, len_payload6, len_rcvd6,
                            device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReqBoardInfo:
                    // The read-back runs only when bUpdateAtEnd is set; otherwise the run finishes
                    // here with SUCCESS. The request goes to the broadcast address with
                    // all-message async mode off, unlike the write steps, which use the device's
                    // bAllMsg setting.
                    if (init_data.bUpdateAtEnd)
                    {
                        byte[] msg_payload7 = null; int len_payload7 = 0; int len_rcvd7 = 0;
                        MsgFactory.Create_GetDeviceBoardInfo(device.FWRevision, nucore.SWRevision, nucore.man.ID_Whole, nucore.SWLevel, NativeUtility.GetNTPTimeStamp_Wrapper(),
                            ref msg_payload7, ref len_payload7, ref len_rcvd7);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload7, len_payload7, len_rcvd7,
                            CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        End(ErrorLog.SUCCESS);
                    break;
                case SetBoardInfoState.ReturnBoardInfo:
                    // Parses the reply into boardInfo and lic_array[0] and marks board info as
                    // done. On firmware before FRAMESIZE, a clock value of 2 also enables
                    // availableSR[1] before InitAllocVect is called.
                    if (rcvd != null && len > 0)
                    {
                        MsgParser.Parse_GetDeviceBoardInfo(device.FWRevision, rcvd, len,
                            ref device.devinfo.boardInfo, ref device.devinfo.lic_array[0]);
                        device.devinfo.bBoardInfoDone = true;
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.FRAMESIZE) && device.devinfo.boardInfo.clock == 2)
                            device.devinfo.fwInfo.availableSR[1] = true;

                        device.devinfo.fwInfo.InitAllocVect();

                        // A manufacturer id rejected by IsDeviceIDCompatible ends the run with
                        // MANUFACTURERID, and no later read takes place.
                        if (!Shared.Utility.IsDeviceIDCompatible(device.FWType, device.devinfo.boardInfo.manufacturer_id, nucore.man.ID_Whole, false))
                        {
                            End(ErrorLog.MANUFACTURERID);
                            break;
                        }
                    }
                    // Reached with or without a reply; idx_pg = 1 starts the IO read loop at page
                    // 1.
                    idx_pg = 1;
                    GoToNextStep();
                    break;
                case SetBoardInfoState.ReqIOInfo:
                    // Reads IO pages only on _16CHANNEL firmware when a channel count exceeds 8.
                    // As with the write side, only the high-level protocol puts idx_pg in the
                    // payload.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange._16CHANNEL)
                        && (device.devinfo.boardInfo.num_HW_in > 8 || device.devinfo.boardInfo.num_HW_out > 8))
                    {
                        byte[] msg_payload7 = null; int len_payload7 = 0; int len_rcvd7 = 0;
                        if (device.Protocol == ProtocolTypeMan.HighLevel)
                        {
                            MsgFactory.Create_GetDeviceIOInfo_HL(device.count_msg, idx_pg,
                              ref msg_payload7, ref len_payload7, ref len_rcvd7);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.wMsgID, msg_payload7, len_payload7, len_rcvd7,
                             device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                             -1, -1, DevicePauseStreaming.Nope, 10000u);
                        }
                        else
                        {
                            MsgFactory.Create_GetDeviceIOInfo(ref msg_payload7, ref len_payload7, ref len_rcvd7);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload7, len_payload7, len_rcvd7,
                            device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), idx_pg,
                            -1, DevicePauseStreaming.Nope, 10000u);
                        }
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReturnIOInfo:
                    {
                        // next stays true unless another page is requested, so GoToNextStep runs
                        // once the last page is parsed or when no bytes came back. The page count
                        // uses the same ceil(max / NUMCHDSP_MAX) rule as SetDeviceIO_EndLoop,
                        // applied to the counts just parsed.
                        bool next = true;
                        if (rcvd != null && len != 0)
                        {
                            if (device.Protocol == ProtocolTypeMan.HighLevel)
                                MsgParser.Parse_GetDeviceIOInfo_HL(rcvd, len, ref device.devinfo.boardInfo);
                            else
                                MsgParser.Parse_GetDeviceIOInfo(rcvd, len, idx_pg, ref device.devinfo.boardInfo);

                            idx_pg++;
                            int indexMax = (int)Math.Ceiling(Math.Max(device.devinfo.boardInfo.num_HW_in, device.devinfo.boardInfo.num_HW_out) / (double)CommonDef.NUMCHDSP_MAX);
                            if (idx_pg < indexMax)
                            {
                                state = (int)SetBoardInfoState.ReqIOInfo;
                                next = false;
                                Process();
                            }
                        }
                        if (next)
                            GoToNextStep();
                        break;
                    }
                case SetBoardInfoState.ReqAdvInfoPg0:
                    // Advanced pages are read back behind the same firmware gates as the writes:
                    // page 0 from AMPLI_PINAUX, pages 1 and 2 from PREMIC_LIB.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.AMPLI_PINAUX))
                    {
                        byte[] msg_payload7 = null; int len_payload7 = 0; int len_rcvd7 = 0;
                        MsgFactory.Create_GetDeviceAdvancedBoardInfo(0, ref msg_payload7, ref len_payload7, ref len_rcvd7);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload7, len_payload7, len_rcvd7,
                              device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                              -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReturnAdvInfoPg0:
                    // A missing or empty reply is ignored and the step moves on, leaving devinfo
                    // as it was.
                    if (rcvd != null && len != 0)
                    {
                        MsgParser.Parse_GetDeviceAdvancedBoardInfo(device.FWRevision, rcvd, len, 0, device.devinfo);
                    }
                    GoToNextStep();
                    break;
                case SetBoardInfoState.ReqAdvInfoPg1:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.PREMIC_LIB))
                    {
                        byte[] msg_payload7 = null; int len_payload7 = 0; int len_rcvd7 = 0;
                        MsgFactory.Create_GetDeviceAdvancedBoardInfo(1, ref msg_payload7, ref len_payload7, ref len_rcvd7);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload7, len_payload7, len_rcvd7,
                            device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReturnAdvInfoPg1:
                    if (rcvd != null && len != 0)
                    {
                        MsgParser.Parse_GetDeviceAdvancedBoardInfo(device.FWRevision, rcvd, len, 1, device.devinfo);
                    }
                    GoToNextStep();
                    break;
                case SetBoardInfoState.ReqAdvInfoPg2:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.PREMIC_LIB))
                    {
                        byte[] msg_payload7 = null; int len_payload7 = 0; int len_rcvd7 = 0;
                        MsgFactory.Create_GetDeviceAdvancedBoardInfo(2, ref msg_payload7, ref len_payload7, ref len_rcvd7);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload7, len_payload7, len_rcvd7,
                            device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReturnAdvInfoPg2:
                    if (rcvd != null && len != 0)
                    {
                        MsgParser.Parse_GetDeviceAdvancedBoardInfo(device.FWRevision, rcvd, len, 2, device.devinfo);
                        // Once page 2 is parsed, GPIO types are initialised from
                        // boardInfo.pin_gpio.
                        device.gpio.InitType(device.devinfo.boardInfo.pin_gpio);
                    }
                    GoToNextStep();
                    break;
                case SetBoardInfoState.ReqDaughterInfo:
                    if (init_data.op != SetBoardInfoEnum.OnlyMother
                        && device.FWRevision >= CommonDef.GetFWRevChange(RevChange.DAUGHTERSN)
                        && device.HasDaughterBoard)
                    {
                        byte[] msg_payload7 = null; int len_payload7 = 0; int len_rcvd7 = 0;
                        MsgFactory.Create_GetDaughterBoardInfo(ref msg_payload7, ref len_payload7, ref len_rcvd7);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload7, len_payload7, len_rcvd7,
                            device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReturnDaughterInfo:
                    if (rcvd != null && len != 0)
                    {
                        // Parsed straight into daughterInfo, replacing the copy of boardInfo made
                        // in SetDaughterInfo.
                        MsgParser.Parse_GetDaughterBoardInfo(device.FWRevision, rcvd, len, device.devinfo.daughterInfo);
                    }
                    GoToNextStep();
                    break;
                case SetBoardInfoState.ReqLicenceArray:
                    // Daughter-only runs finish here without reading the licence array.
                    if (init_data.op == SetBoardInfoEnum.OnlyDaughter ||
                        init_data.op == SetBoardInfoEnum.Daughter_n_CoreBrdInfo)
                    {
                        state = (int)SetBoardInfoState.EndSuccess;
                        Process();
                        break;
                    }
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.LICENCE))
                    {
                        byte[] msg_payload7 = null; int len_payload7 = 0; int len_rcvd7 = 0;
                        MsgFactory.Create_GetLicenceArray(ref msg_payload7, ref len_payload7, ref len_rcvd7);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg_payload7, len_payload7, len_rcvd7,
                            device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            -1, -1, DevicePauseStreaming.Nope, 10000u);
                    }
                    else
                        GoToNextStep();
                    break;
                case SetBoardInfoState.ReturnLicenceArray:
                    if (rcvd != null && len != 0)
                    {
                        // Twelve parsed words go to lic_array[1..12], the same slots SetLicence
                        // sends; lic_array[0] is left to the board info.
                        ulong[] lic = new ulong[12];
                        MsgParser.Parse_GetLicenceArray(rcvd, len, device.SN, lic, 12);
                        Array.Copy(lic, 0, device.devinfo.lic_array, 1, 12);
                    }
                    GoToNextStep();
                    break;
                case SetBoardInfoState.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Calls base.End first, then refreshes board settings in the GUI when bUpdateAtEnd is set,
        /// and shows Done only for SUCCESS. Returns SUCCESS whatever err was, so the return value
        /// does not carry err.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);
            if (init_data.bUpdateAtEnd)
                nucore.MainWin.UpdateGUI_onBoardSettingsChanged();
            if (init_data.bShowDone && err == ErrorLog.SUCCESS)
                nucore.ShowMessageBox(ref_hWnd, MessageBoxType.Information, MessageBoxButton.OK, "Done");
            return ErrorLog.SUCCESS;
        }
    }
}
