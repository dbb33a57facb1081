/*
 * Identifies one discovered device by running a switch-driven state machine. Init snapshots the
 * device's known serial and pin counts, starts a wait bar if none is running, registers the serial
 * in the shared discovery list and then calls Process. Each Req state builds a message with
 * MsgFactory and enqueues it, and the paired Return state parses the reply into the device model.
 * States also chain by setting state and calling Process in the same call, or by handing control
 * to another device state machine along with a state to return to; index fields carry loop
 * positions between replies. End logs the result, marks devices that could not be identified as
 * inconsistent, and starts the post-identification wrap-up once the discovery list is empty and
 * manufacturer admin mode is off.
 */
using System;
using System.Collections.Generic;
using CommonDefLibrary;
using Shared;
using veltaVik.DataBlocks;
using NUCoreCommunication;

namespace veltaVik.DataManager.StateMachine
{
    // device discovery
    public class StateMachine_GetInitInfo : StateMachineManager
    {
        /// <summary>
        /// Holds the device values captured at the start of a run, which later steps compare
        /// against, plus the flags the caller chose; Init replaces it with a new instance on every
        /// run.
        /// </summary>
        public class InitData
        {
            // Device info
            public ulong SN;
            public FWType fw_type;
            public int num_preset;

            // Control
            public bool bInit;
            /// <summary>
            /// When true, ReqNameID jumps to ReqVCB_ExtraData, ReqAdvInfoPg0 jumps to page 1, and
            /// the page 1 reply ends the run with success. The name, manufacturer model, Ethernet,
            /// DHCP, audio, module, group and hardware preset reads are therefore all skipped.
            /// </summary>
            public bool bShortPath;
            /// <summary>
            /// When set, End writes a device-event log entry in addition to the connect entry it
            /// always writes.
            /// </summary>
            public bool bShowInEventView;

            /// <summary>
            /// Pin counts as they stood at Init. ReturnBoardInfo compares them with the counts
            /// after board parsing and forces bInit plus a reallocation if either one differs.
            /// </summary>
            public int num_pinin;
            public int num_pinout;
        }
        /// <summary>
        /// Replaced in Init, so flags from an earlier run never leak into the next one.
        /// </summary>
        private InitData init_data;
        /// <summary>
        /// Set true by both the constructor and Init. End reads it on success or INVALIDMODEL to
        /// decide whether to disable the keep-alive.
        /// </summary>
        private bool bStartKeepAlive;
        /// <summary>
        /// Hardware preset selection, one entry per HWSEL position. The FIR scan steps through it
        /// like an odometer: SPEAKERS advances on every step, and BALANCE advances each time
        /// SPEAKERS wraps.
        /// </summary>
        private int[] hwpreset_curr_sel;
        /// <summary>
        /// Package number inside a multi-package custom FIR read. It is set to 0 after each FIR-in
        /// reply and increased each time the device answers FIRCUSTOM_NEEDNEXTPKG.
        /// </summary>
        private int idx_pkg;
        /// <summary>
        /// Slot position, from 0 to NUMDEVGROUP_MAX-1, inside the group list of input module idx_ch
        /// during the group parameter loop.
        /// </summary>
        private int idx_i;
        /// <summary>
        /// First block of the group data chunk currently being read. It starts at 0 for each group
        /// and grows by 5 per reply until it reaches the preset's block count.
        /// </summary>
        private int idx_j;
        /// <summary>
        /// Custom FIR parameters assembled across packages. They are loaded from the current
        /// hardware preset when idx_pkg is 0 and validated once the read finishes.
        /// </summary>
        private FIRChannelParams firin_param;

        // #479
        private int[] group_IDs;
        /// <summary>
        /// Group IDs reported per input module, with -1 marking an empty slot. Init fills every
        /// slot with -1, so slots no reply has filled stay -1.
        /// </summary>
        private int[][] tmp_IDs;
        /// <summary>
        /// Group labels per input module. They start as empty strings and are passed to
        /// nucore.AddGroups together with the IDs and colors of the same module.
        /// </summary>
        private string[][] tmp_groups_label;
        /// <summary>
        /// Group colors per input module. This machine writes each slot only in Init, with
        /// 0xFF2D9948, so AddGroups receives that value for every slot.
        /// </summary>
        private uint[][] tmp_groups_color;

        /// <summary>
        /// True only when Init started the wait bar itself. End then stops the bar it owns and
        /// leaves a bar started elsewhere running.
        /// </summary>
        private bool bStopWaitBar;

        /// <summary>
        /// The declaration order is the run order for states that finish with GoToNextStep, which
        /// is why each Req state sits right before the Return state that handles its reply.
        /// InitGroupParamsLoop also relies on GroupParams_LastEntry directly following
        /// EndGroupParamsLoop, so inserting or moving a member changes which code runs next.
        /// </summary>
        enum GetInitInfoState
        {
            /// <summary>
            /// Numbered from zero because the value is cast to and from the inherited int state
            /// field.
            /// </summary>
            ReqFWInfo = 0,
            ReturnFWInfo,

            ReqBoardInfo,
            ReturnBoardInfo,

            ReqNameID,
            ReturnNameID,

            ReqManModel,
            ReturnManModel,

            ReqVCB_ExtraData,          
            ReturnVCB_ExtraData,

            ReqVCB_Flag,
            ReturnVCB_Flag,

            ReqVCB_Volume,
            ReturnVCB_Volume,

            ReqConfigDataID,
            ReturnConfigDataID,

            ReqAdvInfoPg0,
            ReturnAdvInfoPg0,
            ReqAdvInfoPg1,
            ReturnAdvInfoPg1,

            ReqEthernetInfo,
            ReturnEthernetInfo,
            SetDHCP,
            ReturnDHCP,                                 

            /// <summary>
            /// Gate placed after the network steps: a device whose firmware type is Unknown ends
            /// here with success, before any audio parameter is read.
            /// </summary>
            Bootloeader_ExitPath,

            // not changed in init
            ReqPowerStatus,
            ReturnPowerStatus,

            ReqAudioData,
            ReturnAudioData,

            ReqLimiterBypass,
            ReturnLimiterBypass,
            // not changed in init

            ReqPinOutput,           // parse PEQ length from here
            ReturnPinOutput,

            /// <summary>
            /// These three states first send a position set, then request the position, then parse
            /// the reply. Both sending states fall through for firmware below SOLNEREX_VCB or an
            /// Unknown firmware type.
            /// </summary>
            SetAsteriskPos,
            ReqAsteriskPos,
            ReqAsteriskPos_Return,

            ReqMasterGain,
            ReturnMasterGain,

            ReqEQIn1,
            ReturnEQIn1,

            ReqInModule,
            ReturnInModule,

            ReqMixerMap,
            ReturnMixerMap,

            ReqOutModule,
            ReturnOutModule,

            ReqOutModConf,
            ReturnOutModConf,

            // #479
            ReqGroupList,
            ReturnGroupList,

            /// <summary>
            /// Entered only when ReturnGroupList reports added groups on firmware at SOLNEREX_VCB
            /// or later. It walks every input module and every group slot, and for each group
            /// either reads the data from the device or sends it.
            /// </summary>
            InitGroupParamsLoop,
            ReqGroupData,
            ReturnGroupData,
            SendGroupData,
            EndGroupParamsLoop,

            /// <summary>
            /// Must stay directly after EndGroupParamsLoop: when no group slot is left,
            /// InitGroupParamsLoop sets EndGroupParamsLoop and increments it to land here.
            /// </summary>
            GroupParams_LastEntry,
            
            ReqHWPresetSel,         // Basic Lv3 Demo Mode
            ReturnHWPresetSel,

            ReqHWPresetBlockInfo,
            ReturnHWPresetBlockInfo,
            
            /// <summary>
            /// Start of the hardware preset FIR scan. It sends each speaker/balance selection,
            /// reads that selection's input FIR, and restores the live memory at HWPreset_EndLoop.
            /// </summary>
            HWPreset_FirstEntry,
            HWPreset_FIRIn_InitLoop,
            HWPreset_ReqFIRIn,
            HWPreset_ReturnFIRIn,
            HWPreset_ReqFIRInCustom,
            HWPreset_ReturnFIRInCustom,
            HWPreset_EndLoop,
            HWPreset_LastEntry,

            // Finish
            EndSuccess,

            /// <summary>
            /// Count marker only; no case handles it.
            /// </summary>
            NumState,
        }

        /// <summary>
        /// Sets starting values only. The tmp group arrays stay null until Init sizes them to the
        /// input module count, so ReturnGroupList cannot run before Init has run.
        /// </summary>
        public StateMachine_GetInitInfo(NUCoreApp obj, DeviceParams dev, uint _opcode)
            : base(obj, dev, _opcode)
        {
            init_data = new InitData();
            bStartKeepAlive = true;
            idx_pkg = 0;
            idx_i = 0;
            idx_j = 0;

            group_IDs = null;

            // #479
            tmp_IDs = null;
            tmp_groups_label = null;
            tmp_groups_color = null;

            // One entry per HWSEL position; HWPreset_FirstEntry replaces the array again before
            // each scan.
            hwpreset_curr_sel = new int[(int)HWSEL.NUM_SEL];
        }

        /// <summary>
        /// Resets the per-run state and ends by calling Process, so the current state's request is
        /// enqueued during this call. err is never changed from SUCCESS, so failures reach the
        /// caller only through End.
        /// </summary>
        public ErrorLog Init(bool bInit, bool bShowInEventView, bool bShortPath, int mockid, StateMachineReturnState _state)
        {
            var err = ErrorLog.SUCCESS;
            Init(null, _state, 138000);

            // Sleep
            if (device.waitbar.IsEnabled == false)
            {
                // Only a wait bar that was idle is started here. bStopWaitBar records that, so End
                // stops exactly this bar and no other.
                device.waitbar.StartWaitBar();
                bStopWaitBar = true;
            }
            else
            {
                bStopWaitBar = false;
            }

            // Init
            init_data = new InitData();
            // Flags from the caller; ReturnBoardInfo may later force bInit to true if the pin
            // counts change.
            init_data.bInit = bInit;
            init_data.bShortPath = bShortPath;
            init_data.bShowInEventView = bShowInEventView;

            // init tmp variable
            tmp_IDs = new int[device.NumModIn][];
            tmp_groups_label = new string[device.NumModIn][];
            tmp_groups_color = new uint[device.NumModIn][];
            // Each input module gets NUMDEVGROUP_MAX slots with ID -1, an empty label and the
            // default color. InitGroupParamsLoop treats negative IDs as empty slots and skips
            // them.
            for (int i = 0; i < device.NumModIn; i++)
            {
                tmp_IDs[i] = new int[CommonDef.NUMDEVGROUP_MAX];
                tmp_groups_label[i] = new string[CommonDef.NUMDEVGROUP_MAX];
                tmp_groups_color[i] = new uint[CommonDef.NUMDEVGROUP_MAX];
                for (int j = 0; j < CommonDef.NUMDEVGROUP_MAX; j++)
                {
                    tmp_IDs[i][j] = -1;
                    tmp_groups_label[i][j] = string.Empty;
                    tmp_groups_color[i][j] = 0xFF2D9948;
                }
            }

            bStartKeepAlive = true;

            // Taken before any reply arrives, so these are the values the device object held when
            // discovery found it. ReturnBoardInfo checks the serial and the pin counts against
            // them.
            init_data.SN = device.SN;
            init_data.fw_type = device.FWType;
            init_data.num_preset = device.devinfo.fwInfo.num_preset;
            init_data.num_pinin = device.NumPinIn;
            init_data.num_pinout = device.NumPinOut;

            // #501
            if (nucore.DiscoveryParams_SNList.Contains(device.SN) == false)
            {
                // The list holds the serials still being identified, and the Contains check keeps
                // one entry per serial. End removes the serial, and an empty list combined with
                // admin mode off triggers the wrap-up.
                nucore.DiscoveryParams_SNList.Add(device.SN);
            }

            // Process
            Process();

            // Always SUCCESS; the outcome of the run is reported by End, not by this value.
            return err;
        }

        /// <summary>
        /// Called once by Init and then with each received payload. rcvd and len only mean
        /// something in Return states, and a Return state reached without a reply sees null or 0.
        /// Many states set state and call Process again within the same call, so one call can run
        /// several states before the next message is enqueued.
        /// </summary>
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            // The inherited int state is read as the enum; values outside the enum match no case
            // and do nothing.
            GetInitInfoState curr_state = (GetInitInfoState)this.state;
            switch (curr_state)
            {
                // FW info
                case GetInitInfoState.ReqFWInfo:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetDeviceFWInfo(ref data, ref data_len, ref _len);
                        // Up to ReqConfigDataID, requests go to DEV_BROADCAST_ADDRESS with a 10000
                        // or 5000 ms timeout. From ReqAdvInfoPg0 on, they are addressed to
                        // device.IDaddr.
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), timeout_ms: 10000);
                    }
                    break;
                case GetInitInfoState.ReturnFWInfo:
                    {
                        MsgParser.Parse_GetDeviceFWInfo(rcvd, len, ref device.devinfo.fwInfo);
                        // The firmware info parsed here fills device.devinfo.fwInfo, whose
                        // num_preset, pin counts and availableSR are used by the steps after it.
                        GoToNextStep();
                    }
                    break;

                // Board info
                case GetInitInfoState.ReqBoardInfo:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // The request carries the device firmware revision together with this
                        // software's revision, manufacturer ID and level, plus an NTP timestamp
                        // from the native helper.
                        MsgFactory.Create_GetDeviceBoardInfo(device.FWRevision, nucore.SWRevision, nucore.man.ID_Whole, nucore.SWLevel, NativeUtility.GetNTPTimeStamp_Wrapper(), ref data, ref data_len, ref _len);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), timeout_ms: 10000);
                    }
                    break;
                case GetInitInfoState.ReturnBoardInfo:
                    {
                        // Also fills the first licence entry. bBoardInfoDone is set before any of
                        // the checks below, so it is true even when the run ends on a manufacturer
                        // or serial mismatch.
                        MsgParser.Parse_GetDeviceBoardInfo(device.FWRevision, rcvd, len, ref device.devinfo.boardInfo, ref device.devinfo.lic_array[0]);
                        device.devinfo.bBoardInfoDone = true;

                        // Firmware older than the FRAMESIZE change that runs on the 96K clock gets
                        // entry 1 of availableSR set to true.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.FRAMESIZE) && device.devinfo.boardInfo.clock == (uint)Clock.CLK_96K)
                        {
                            device.devinfo.fwInfo.availableSR[1] = true;
                        }

                        // A zero pin count from the firmware info is replaced by the board's
                        // hardware count, capped at NUMCHSW_MAX_DEPRECATED. A board reporting more
                        // hardware inputs than the cap therefore gets the cap as its count.
                        if (device.NumPinIn == 0)
                        {
                            device.devinfo.fwInfo.num_pinin = Math.Min(CommonDef.NUMCHSW_MAX_DEPRECATED, device.devinfo.boardInfo.num_HW_in);
                        }
                        if (device.NumPinOut == 0)
                        {
                            device.devinfo.fwInfo.num_pinout = Math.Min(CommonDef.NUMCHSW_MAX_DEPRECATED, device.devinfo.boardInfo.num_HW_out);
                        }
                        // If either count now differs from the value captured in Init, the
                        // channel-dependent arrays are reallocated and bInit is forced to true.
                        // This later makes ReturnPowerStatus call InitAllocParams with false.
                        if (init_data.num_pinin != device.NumPinIn || init_data.num_pinout != device.NumPinOut)
                        {
                            init_data.bInit = true;
                            device.InitAlloc_NUMCHSW_MAX_Depending();
                        }

                        // Runs on every pass, after any reallocation above, so the firmware info
                        // vectors match the final pin counts.
                        device.devinfo.fwInfo.InitAllocVect();

                        // Below the IsDMAT_FLAG revision, the flag is derived from the core
                        // version: a 32-bit core sets IsDMAT32 and any other core clears it. Newer
                        // firmware keeps the value it reported.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.IsDMAT_FLAG))
                        {
                            if (device.devinfo.boardInfo.CoreVer == Versions.CORE_32_BIT)
                            {
                                device.devinfo.fwInfo.IsDMAT32 = true;
                            }
                            else
                            {
                                device.devinfo.fwInfo.IsDMAT32 = false;
                            }
                        }

                        // A failed compatibility check ends the run with MANUFACTURERID. End then
                        // renames the device to its serial string and marks it inconsistent by
                        // manufacturer.
                        if (Utility.IsDeviceIDCompatible(device.FWType, device.devinfo.boardInfo.manufacturer_id, nucore.man.ID_Whole, false) == false)
                        {
                            End(ErrorLog.MANUFACTURERID);
                            // Returning right after End keeps GoToNextStep from advancing a
                            // machine that has already ended.
                            return;
                        }

                        // A serial of 0 means none was known beforehand, and both the check and
                        // the prelist are skipped. A known serial that differs from the board's
                        // ends the run with INVALIDSN, which End treats as questionable.
                        if (init_data.SN > 0)
                        {
                            if (init_data.SN != device.devinfo.boardInfo.SN)
                            {
                                End(ErrorLog.INVALIDSN);
                                return;
                            }

                            // Only a device whose expected serial matched is added to
                            // discovery_prelist.
                            nucore.discovery_prelist.Add(device.devinfo);
                        }

                        GoToNextStep();
                    }
                    break;

                // Name & type
                case GetInitInfoState.ReqNameID:
                    {
                        // The jump runs ReqVCB_ExtraData within this same call, skipping the name
                        // and manufacturer model reads.
                        if (init_data.bShortPath == true)
                        {
                            state = (int)GetInitInfoState.ReqVCB_ExtraData;
                            Process();
                            return;
                        }

                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetDeviceNameAndID(ref data, ref data_len, ref _len);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), timeout_ms: 10000);
                    }
                    break;
                case GetInitInfoState.ReturnNameID:
                    {
                        MsgParser.Parse_GetDeviceNameAndID(rcvd, len, device.devinfo);
                        device.SetSOLNEREXModel();

                        // SetSOLNEREXModel runs after the name parse and again after a
                        // manufacturer model reply, so the chosen model reflects the latest data.
                        GoToNextStep();
                    }
                    break;
                
                // man model
                case GetInitInfoState.ReqManModel:
                    {
                        // Firmware older than SOLNEREX_VCB sends no request here. ReturnManModel
                        // then runs with no payload, and its guard leaves man_prodID unchanged.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetManufacturerModel(device.count_msg, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS, 
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 5000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnManModel:
                    {
                        // jump if condition do-not-met
                        if (rcvd != null && len > 0)
                        {
                            var model = new byte[2];
                            int man_prodID = 0;
                            // Only a non-empty reply stores the product ID and re-runs the model
                            // selection.
                            MsgParser.Parse_GetManufacturerModel(rcvd, len, ref man_prodID);
                            device.devinfo.man_prodID = man_prodID;
                            device.SetSOLNEREXModel();
                        }                      

                        GoToNextStep();
                    }
                    break;

                // VCB_ExtraData        [GetVBoxExtraData]
                case GetInitInfoState.ReqVCB_ExtraData:
                    {
                        // ExtraData, Flag, Volume and ConfigDataID are all gated on
                        // SOLNEREX_VCB_phase3 and all use a 5000 ms timeout to the broadcast
                        // address; older firmware passes through each Return state without data.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetVirtualCB_ExtraData(device.count_msg, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS,
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 5000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnVCB_ExtraData:
                    {
                        // jump if condition do-not-met
                        if (rcvd != null && len > 0)
                        {
                            bool use_zone_neutral = false;
                            double subsat_balance = 0;
                            // The neutral-zone flag and subsat_balance go directly into extHWctr,
                            // so after a reply they replace whatever extHWctr held.
                            MsgParser.Parse_GetVirtualCB_ExtraData(rcvd, len, ref use_zone_neutral, ref subsat_balance);
                            device.extHWctr.bUserSetNeutral = use_zone_neutral;
                            device.extHWctr.subsat_balance = subsat_balance;
                        }                              

                        GoToNextStep();
                    }
                    break;

                // VCB_Flag
                case GetInitInfoState.ReqVCB_Flag:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetVirtualCB_Flag(device.count_msg, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS,
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 5000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnVCB_Flag:
                    {
                        // jump if condition do-not-met
                        if (rcvd != null && len > 0)
                        {
                            bool bUseWXLR = false;
                            MsgParser.Parse_GetVirtualCB_Flag(rcvd, len, ref bUseWXLR);
                            // Without a reply, bSys_wXLR keeps its previous value instead of being
                            // reset to false.
                            device.extHWctr.bSys_wXLR = bUseWXLR;
                        }

                        GoToNextStep();
                    }
                    break;

                // VCB_Volume
                case GetInitInfoState.ReqVCB_Volume:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetVirtualCB_Volume(device.count_msg, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS,
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 5000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnVCB_Volume:
                    {
                        // jump if condition do-not-met
                        if (rcvd != null && len > 0)
                        {
                            double volume = 0, group_volume = 0;
                            // Device volume and group volume are stored in separate extHWctr
                            // fields.
                            MsgParser.Parse_GetVirtualCB_Volume(rcvd, len, ref volume, ref group_volume);
                            device.extHWctr.volume_device = volume;
                            device.extHWctr.volume_group = group_volume;
                        }

                        GoToNextStep();
                    }
                    break;

                case GetInitInfoState.ReqConfigDataID:
                    {
                        // Older firmware sends no request and gets the reference day itself as
                        // configID_date.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetConfigDataID(device.count_msg, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, CommonDef.DEV_BROADCAST_ADDRESS,
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 5000);
                        }
                        else
                        {
                            // Initialize reference time by year 2020
                            device.configID_date = new DateTime(2020, 1, 1);

                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnConfigDataID:
                    {
                        if (rcvd != null && len > 0)
                        {
                            ushort ID = 0;
                            // ID counts days from the reference day: ID 0 gives the reference day
                            // and ID 10 the tenth day after it. With no reply, configID_date keeps
                            // the value it already had.
                            MsgParser.Parse_GetConfigDataID(rcvd, len, ref ID);

                            // Initialize reference time by year 2020
                            device.configID_date = new DateTime(2020, 1, 1);

                            // Update the date in 2 bytes from the reference time 
                            device.configID_date = device.configID_date.Value.AddDays(ID);
                        }

                        GoToNextStep();
                    }
                    break;

                // Adv info
                case GetInitInfoState.ReqAdvInfoPg0:
                    {
                        // On the short path, page 0 is skipped but page 1 is still requested, and
                        // its Return state ends the run.
                        if (init_data.bShortPath == true)
                        {
                            state = (int)GetInitInfoState.ReqAdvInfoPg1;
                            Process();
                            return;
                        }

                        // Page 0 requires the AMPLI_PINAUX revision and page 1 the PREMIC_LIB
                        // revision. Both pages go through the same parser, which is given the page
                        // number.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.AMPLI_PINAUX))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetDeviceAdvancedBoardInfo(0, ref data, ref data_len, ref _len);
                            // Positional -1, -1 and DevicePauseStreaming.Nope come before the
                            // 10000 ms timeout, unlike the earlier calls, which pass the timeout
                            // by name.
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1, Shared.DevicePauseStreaming.Nope, 10000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnAdvInfoPg0:
                    {
                        if (rcvd != null && len != 0)
                        {
                            MsgParser.Parse_GetDeviceAdvancedBoardInfo(device.FWRevision, rcvd, len, 0, device.devinfo);
                        }
                        
                        // An empty reply leaves devinfo untouched and the run continues to page 1.
                        GoToNextStep();
                    }
                    break;
                case GetInitInfoState.ReqAdvInfoPg1:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.PREMIC_LIB))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetDeviceAdvancedBoardInfo(1, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1, Shared.DevicePauseStreaming.Nope, 10000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnAdvInfoPg1:
                    {
                        if (rcvd != null && len != 0)
                        {
                            MsgParser.Parse_GetDeviceAdvancedBoardInfo(device.FWRevision, rcvd, len, 1, device.devinfo);
                        }

                        // This is where the short path finishes: EndSuccess runs inside this same
                        // call.
                        if (init_data.bShortPath == true)
                        {
                            state = (int)GetInitInfoState.EndSuccess;
                            Process();
                            return;
                        }

                        GoToNextStep();
                    }
                    break;

                case GetInitInfoState.ReqEthernetInfo:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetEthernetInfo(ref data, ref data_len, ref _len);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1, Shared.DevicePauseStreaming.Nope, 10000);
                    }
                    break;
                case GetInitInfoState.ReturnEthernetInfo:
                    {
                        // Fills comm_info. Its bUseDHCP flag decides the next step, and End logs
                        // its Address.
                        MsgParser.Parse_GetEthernetInfo(rcvd, len, device.devinfo.comm_info);
                        GoToNextStep();
                    }
                    break;

                // Set DHCP
                case GetInitInfoState.SetDHCP:
                    {
                        // The DHCP change starts only when the device uses DHCP and the selected
                        // adapter has none. The sub-machine receives this opcode and ReturnDHCP as
                        // its return state.
                        if (device.devinfo.comm_info.bUseDHCP && nucore.adapter.AdapterHasDHCP(nucore.adapter.SelectedAdapterIdx) == false)
                        {
                            device.StateMachine_ChangeDHCP_Init(false, opcode, (int)GetInitInfoState.ReturnDHCP, device);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnDHCP:
                    {
                        // Reached either from the DHCP sub-machine or directly from SetDHCP; there
                        // is nothing to parse.
                        GoToNextStep();
                    }
                    break;

                // ExitBootloader
                case GetInitInfoState.Bootloeader_ExitPath:
                    {
                        // Exit from the process of getting device's information
                        // and then end insofar as the device is in Bootloader state
                        if (device.FWType == FWType.Unknown)
                        {
                            // A device with Unknown firmware type ends here with success, so End
                            // treats it like a fully identified device.
                            End(ErrorLog.SUCCESS);
                            Process();
                            return;
                        }

                        GoToNextStep();
                    }
                    break;

                // Power status        [DSPReady]
                case GetInitInfoState.ReqPowerStatus:
                    {
                        // Waiting for DSP ready is handed to another state machine, given 120000
                        // and ReturnPowerStatus as the state to come back to.
                        device.StateMachine_WaitForDSPReady_Init(120000, opcode, (int)GetInitInfoState.ReturnPowerStatus, device);                        
                    }
                    break;
                case GetInitInfoState.ReturnPowerStatus:
                    {
                        // The argument is the negation of bInit, so a run that needed a fresh
                        // allocation, including one forced by changed pin counts, passes false.
                        device.InitAllocParams((init_data.bInit == false));
                        // the rebuilt model holds defaults: the device waits for its read (list update)
                        device.devinfo.bWaitFirstSync = true;

                        GoToNextStep();
                    }
                    break;

                // Get audio data
                case GetInitInfoState.ReqAudioData:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetAudioDataInfo(device.FWRevision, ref data, ref data_len, ref _len);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg));
                    }
                    break;
                case GetInitInfoState.ReturnAudioData:
                    {
                        // bValid is set before parsing. The parse fills the audio settings and the
                        // FIR, limiter and hardware limiter alignment flags in genparams.
                        device.new_params.bValid = true;
                        MsgParser.Parse_GetAudioDataInfo(device.FWRevision, rcvd, len, device.devinfo.audio_settings,
                            ref device.genparams.bFIRAlign, ref device.genparams.bLimAlign, ref device.genparams.bLimHWAlign, device.genparams.source);

                        // Records whether the device currently holds the default standby
                        // parameters, as judged by nucore.
                        device.new_params.bStandbyDefParams_onDevice = nucore.CheckForDefaultStandbyParams(device);

                        idx_ch = 0;
                        // idx_ch starts at 0 for the loops that follow.
                        GoToNextStep();
                    }
                    break;

                // Get limiter bypass state
                case GetInitInfoState.ReqLimiterBypass:
                    {
                        // These locals hide the inherited idx_lv and idx_ch, so the limiter bypass
                        // is always requested for channel 0 and enqueued with 0.
                        int idx_lv = 0, idx_ch = 0;
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan verPayload = PayloadVerMan.Standard;
                        MsgFactory.Create_GetOutModuleExternalChange(device.FWRevision, device.count_msg, idx_ch, out data, out data_len, out _len, out verPayload);
                        nucore.EnqueueMsg(device, opcode, verPayload, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), idx_lv);
                    }
                    break;
                case GetInitInfoState.ReturnLimiterBypass:
                    {
                        // jump if condition do-not-met
                        if(rcvd != null && len > 0)
                        {
                            // The parser needs the real sample rate. Of the parsed output module
                            // data, only the limiter bypass is kept.
                            var tmp = new ParseOutMod_TmpData(device.GetSampleRate(FSSRGet.RealVal));
                            MsgParser.Parse_GetOutModuleExternalChange(device.FWRevision, rcvd, len, ref tmp);

                            device.new_params.bLimiterSWBypass = tmp.limiter.bBypass;
                        }

                        // Resets the channel so the pin output loop starts at channel 0.
                        idx_ch = 0;

                        GoToNextStep();
                    }
                    break;

                // Set amplifier
                case GetInitInfoState.ReqPinOutput:
                    {
                        // idx_ch is split into a DSP group and a channel inside it: with a group
                        // size of 8, idx_ch 10 gives ch 1 and sub_ch 2. Only the first channel of
                        // a group passes its group number to EnqueueMsg; the others pass -1.
                        var ch = idx_ch / CommonDef.NUMCHDSP_MAX;
                        var sub_ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan verPayload = PayloadVerMan.Standard;
                        MsgFactory.Create_GetPinOutputDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, sub_ch, ref data, ref data_len, ref _len, ref verPayload);
                        if (sub_ch != 0)
                            ch = -1;
                        nucore.EnqueueMsg(device, opcode, verPayload, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), ch);
                    }
                    break;
                case GetInitInfoState.ReturnPinOutput:
                    {
                        // Each reply fills one channel's pin output at level idx_lv and its
                        // amplifier entry. The state loops back to ReqPinOutput until all
                        // NumPinOut channels are done.
                        MsgParser.Parse_GetPinOutputDataFromDSP(device.FWRevision, idx_ch, rcvd, len, ref device.pin_output[idx_lv][idx_ch], ref device.pin_amplifier[idx_ch]);

                        // Check available codec gain range
                        if(idx_ch == 0)
                        {
                            // Channel 0 resets the flag and rebuilds the per-pin codec array, so
                            // each run records codec settings from scratch.
                            device.new_params.bOutCodecGainOK = true;
                            device.new_params.outcodec_onDevice = new CodecOutInfo[device.NumPinOut];
                            for (int i = 0; i < device.NumPinOut; i++)
                                device.new_params.outcodec_onDevice[i] = new CodecOutInfo();
                        }
                        device.new_params.outcodec_onDevice[idx_ch].Copy(device.pin_output[idx_lv][idx_ch].codec);
                        // Any channel whose codec gain differs from -6.0 by more than 0.001 clears
                        // the flag. For example, -6.0005 keeps it and -5.5 clears it, and no later
                        // channel sets it back.
                        if (Math.Abs(device.pin_output[idx_lv][idx_ch].codec.gain - (-6.0)) > 0.001)
                            device.new_params.bOutCodecGainOK = false;

                        idx_ch++;
                        if (idx_ch < device.NumPinOut)
                        {
                            // Loops within this same call; the next channel's request is enqueued
                            // before Process returns.
                            state = (int)GetInitInfoState.ReqPinOutput;
                            Process();
                        }
                        else
                        {
                            // Both indices are cleared before the asterisk and master gain steps.
                            idx_pg = 0;
                            idx_ch = 0;
                            GoToNextStep();
                        }
                    }
                    break;

                // Set asterisk pot
                case GetInitInfoState.SetAsteriskPos:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB) &&
                            device.FWType != FWType.Unknown)
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            // The position is set with true before being read back; both steps
                            // need SOLNEREX_VCB firmware and a known firmware type.
                            MsgFactory.Create_SetAsteriskCBPos(device.count_msg, true, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg));
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReqAsteriskPos:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB) &&
                            device.FWType != FWType.Unknown)
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetAsteriskPotSel(device.FWRevision, device.count_msg, false, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr,
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 5000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReqAsteriskPos_Return:
                    {
                        // jump if condition do-not-met
                        if (rcvd != null && len != 0)
                        {
                            bool bTmp = false;
                            // Fills curr_asterisk_pos and volume_onCB; the extra flag is parsed
                            // into a local and discarded.
                            MsgParser.Parse_GetAsteriskPotSel(device.FWRevision, rcvd, len, device.extHWctr.curr_asterisk_pos, ref device.extHWctr.volume_onCB, ref bTmp, null);
                        }

                        // jump if condition do-met
                        GoToNextStep();
                    }
                    break;

                // Get Master Gain
                case GetInitInfoState.ReqMasterGain:
                    {
                        // Firmware below DEVICEGAIN, or an empty reply, leaves master_gain at 0. A
                        // reply also updates master_mute.
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.DEVICEGAIN))
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_GetDeviceMasterGain(ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg));
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnMasterGain:
                    {
                        // jump if condition do-not-met
                        if (rcvd != null && len != 0)
                        {
                            MsgParser.Parse_GetDeviceMasterGain(rcvd, len, ref device.devinfo.master_gain, ref device.devinfo.master_mute);
                        }
                        else
                        {
                            device.devinfo.master_gain = 0f;
                        }

                        GoToNextStep();
                    }
                    break;

                    // Input EQ 1
                case GetInitInfoState.ReqEQIn1:
                    {
                        // Only channel 0 of the first input EQ is read. If the block is inactive
                        // for that channel, the firmware predates EQIN2, or the block is missing,
                        // control jumps to ReqInModule and ReturnEQIn1 never runs.
                        idx_ch = 0;

                        EQFilterParams param = (EQFilterParams)device.GetBlock(ApplicationTab.eqin1);
                        if (device.IsActiveIfLight(ApplicationTab.eqin1, idx_ch) &&
                           device.FWRevision >= CommonDef.GetFWRevChange(RevChange.EQIN2) &&
                           param != null)
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            PayloadVerMan verPayload = PayloadVerMan.Standard;
                            MsgFactory.Create_GetEQParams(device.FWRevision, device.count_msg, ApplicationTab.eqin1, false, idx_lv, idx_ch, out data, out data_len, out _len, out verPayload);
                            nucore.EnqueueMsg(
                                device, opcode, verPayload, data, data_len, _len, device.IDaddr,
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                0,
                                timeout_ms: 5000);
                        }
                        else
                        {
                            state = (int)GetInitInfoState.ReqInModule;
                            Process();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnEQIn1:
                    {
                        // jump if condition do-not-met
                        if (rcvd != null && len != 0)
                        {
                            EQFilterParams param = (EQFilterParams)device.GetBlock(ApplicationTab.eqin1);
                            if(param != null)
                            {
                                // The current parameters at idx_lv/idx_ch are passed by reference
                                // for the parser to update, and the parsed bypass is then written
                                // to the EQ block.
                                var par = device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.eqin1) as EQChannelParams;
                                EQChannelParams param_out = null;
                                bool bBypass = false;
                                MsgParser.Parse_GetEQParams(device.FWRevision, idx_lv, idx_ch, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref par, ref param_out, ref bBypass);

                                //  Update Bypass of EQ GUI
                                param.SetBypass(idx_lv, idx_ch, bBypass);
                            }
                        }

                        // Resets the channel so the input module loop starts at module 0.
                        idx_ch = 0;

                        GoToNextStep();
                    }
                    break;

                case GetInitInfoState.ReqInModule:
                    {
                        // Send request for Input Module Type
                        int ch = idx_ch / CommonDef.NUMCHDSP_MAX;
                        // Uses the same group split as ReqPinOutput, but here ch is passed
                        // unchanged for every channel.
                        int sub_ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan verPayload = PayloadVerMan.Standard;
                        MsgFactory.Create_GetInModuleDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, sub_ch, device.FWType, ref data, ref data_len, ref _len, ref verPayload);
                        nucore.EnqueueMsg(
                            device, opcode, verPayload, data, data_len, _len, device.IDaddr,
                            new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            ch,
                            timeout_ms: 5000);
                    }
                    break;
                case GetInitInfoState.ReturnInModule:
                    {
                        // Fill data for Input Module Type
                        var tmp = new ParseInMod_TmpData(device.GetSampleRate(FSSRGet.RealVal), device.NumPinIn, device.NumModIn);
                        // Firmware before HLMSG and the AMPLI and VCB types use the deprecated
                        // parser. That parser also needs scratch mixer maps, one per xover module,
                        // each sized to NumModIn, and the maps are discarded afterwards.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG) || device.FWType == FWType.AMPLI || device.FWType == FWType.VCB)
                        {
                            int numchsw_groups = device.GetNumModuleFromTab(ApplicationTab.xover);
                            MixerMap[] tmpchsw = new MixerMap[numchsw_groups];

                            for (int i = 0; i < numchsw_groups; i++)
                            {
                                tmpchsw[i] = new MixerMap(device.NumModIn);
                            }

                            MsgParser.Parse_GetInModuleDataFromDSP_deprecated(device.FWRevision, device.FWType, idx_lv, idx_ch, rcvd, len, ref tmp, tmpchsw);    // #deprecated
                        }
                        else
                        {
                            MsgParser.Parse_GetInModuleDataFromDSP(device.FWRevision, device.FWType, idx_lv, idx_ch, rcvd, len, ref tmp);
                        }

                        // 1. Update data of Mixer
                        if (device.IsSOLNEREXBass || device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        {
                            // Mixer and delay blocks are loaded from this reply only for SOLNEREX
                            // bass devices or pre-HLMSG firmware, and only when the parsed block
                            // is marked in use.
                            var mixer_param = (MixerParams)device.GetBlock(ApplicationTab.mixer);

                            if (mixer_param != null &&
                                tmp.mixer.bUse)
                            {
                                mixer_param.SetBypass(idx_lv, idx_ch, tmp.mixer.bBypass);
                                mixer_param.LoadParams(idx_lv, idx_ch, (int)MixerCSVColHeaders.Gain__dB, tmp.mixer.param, false);
                            }

                            // 3. Update data of Delay
                            var delay_param = (DelayParams)device.GetBlock(ApplicationTab.delayin);
                            if (delay_param != null &&
                                tmp.delay.bUse)
                            {
                                delay_param.SetBypass(idx_lv, idx_ch, tmp.delay.bBypass);
                                delay_param.LoadParams(idx_lv, idx_ch, (int)DelayCSVColHeaders.Delay__ms, tmp.delay.param, false);
                            }
                        }

                        // Fill data for Input Module Type
                        device.module_input[idx_lv][idx_ch].zone_id = tmp.module_param.param.zone_id;
                        // Zone ID, zone type and crossover zone type are copied for every input
                        // module, whatever the firmware.
                        device.module_input[idx_lv][idx_ch].zone_type = tmp.module_param.param.zone_type;
                        device.module_input[idx_lv][idx_ch].zone_xotype = tmp.module_param.param.zone_xotype;

                        idx_ch++;
                        // Loops over all NumModIn input modules, then clears idx_pg and idx_ch
                        // before the mixer map step.
                        if (idx_ch < device.NumModIn)
                        {
                            state = (int)GetInitInfoState.ReqInModule;
                            Process();
                        }
                        else
                        {
                            idx_pg = 0;
                            idx_ch = 0;
                            GoToNextStep();
                        }
                    }
                    break;

                case GetInitInfoState.ReqMixerMap:
                    {
                        // The same condition that picked the deprecated parser skips the mixer
                        // map: control jumps directly to ReqOutModule, and ReturnMixerMap does not
                        // run.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG) || device.FWType == FWType.AMPLI || device.FWType == FWType.VCB)
                        {
                            state = (int)GetInitInfoState.ReqOutModule;
                            Process();
                            return;
                        }

                        var ch = idx_ch / CommonDef.NUMCHDSP_MAX;
                        var sub_ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan verPayload = PayloadVerMan.Standard;
                        // idx_ch is 0 here, so only the first input module's map is requested, in
                        // normal map state.
                        MsgFactory.Create_GetInModuleMixerXoMap(device.FWRevision, device.count_msg, idx_lv, idx_ch, (int)MixerMapState.normal, false, ref data, ref data_len, ref _len, ref verPayload);
                        nucore.EnqueueMsg(device, opcode, verPayload, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg));
                    }
                    break;
                case GetInitInfoState.ReturnMixerMap:
                    {
                        // Mirrors the skip condition of ReqMixerMap, so a call reaching this state
                        // on a skipped path only clears idx_ch and advances.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG) || device.FWType == FWType.AMPLI || device.FWType == FWType.VCB)
                        {
                            idx_ch = 0;
                            GoToNextStep();
                            return;
                        }

                        // Fill data for Input Module Type
                        var tmp = new ParseInMod_TmpData(device.GetSampleRate(FSSRGet.RealVal), device.NumPinIn, device.NumModIn);
                        int numchsw_groups = device.GetNumModuleFromTab(ApplicationTab.xover);
                        MixerMap[] tmpchsw = new MixerMap[numchsw_groups];
                        for (int i = 0; i < numchsw_groups; i++)
                        {
                            tmpchsw[i] = new MixerMap(device.NumModIn);
                        }

                        // HLMSG
                        {
                            MsgParser.Parse_GetInModuleMixerXoMap(device.FWRevision, device.FWType, idx_lv, idx_ch, rcvd, len, ref tmp, tmpchsw);
                        }

                        // 1. Update data of Mixer
                        var mixer_param = (MixerParams)device.GetBlock(ApplicationTab.mixer);

                        if (mixer_param != null &&
                            tmp.mixer.bUse)
                        {
                            // The current group_list is copied over the parsed one before loading,
                            // so LoadParams keeps the channel's existing group membership while
                            // everything else comes from the device.
                            var curr_mixer_param = (device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.mixer) as MixerChannelParams);
                            Array.Copy(curr_mixer_param.group_list, tmp.mixer.param.group_list, curr_mixer_param.group_list.Length);
                            mixer_param.LoadParams(idx_lv, idx_ch, 0, tmp.mixer.param, false);
                        }

                        idx_ch = 0;

                        GoToNextStep();
                    }
                    break;

                case GetInitInfoState.ReqOutModule:
                    {
                        // Output module reads apply only to SOLNEREX bass devices. Other devices
                        // jump to ReqOutModConf, which skips again to ReqGroupList.
                        if (device.IsSOLNEREXBass)
                        {
                            var ch = idx_ch / CommonDef.NUMCHDSP_MAX;
                            var sub_ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            PayloadVerMan verPayload = PayloadVerMan.Standard;
                            MsgFactory.Create_GetOutModuleDataFromDSP(device.FWRevision, device.count_msg, idx_lv, idx_ch, sub_ch, device.FWType, ref data, ref data_len, ref _len, ref verPayload);
                            nucore.EnqueueMsg(
                                device, opcode, verPayload, data, data_len, _len, device.IDaddr, 
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg), 
                                ch,
                                timeout_ms: 5000);
                        }
                        else
                        {
                            state = (int)GetInitInfoState.ReqOutModConf;
                            Process();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnOutModule:
                    {
                        // Fill data for Output Module Type
                        var tmp = new ParseOutMod_TmpData(device.GetSampleRate(FSSRGet.RealVal));
                        // Band 0 of the current xover parameters is passed by reference. The parse
                        // also reports whether an external crossover is in use, and that result is
                        // stored as the xover bypass.
                        var xover_band = (device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.xover) as XOVERChannelParams).bands[0];
                        bool bUseExtXO = false;

                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HLMSG))
                        {
                            MsgParser.Parse_GetOutModuleDataFromDSP_deprecated(device.FWRevision, device.FWType, idx_lv, idx_ch, rcvd, len, ref tmp, ref xover_band, ref bUseExtXO);    // #deprecated
                        }
                        else
                        {
                            MsgParser.Parse_GetOutModuleDataFromDSP(device.FWRevision, device.FWType, idx_lv, idx_ch, rcvd, len, ref tmp, ref xover_band, ref bUseExtXO);
                        }

                        // 1. Update data of Gain, Delay and Limiter
                        if (device.IsSOLNEREXBass)
                        {
                            // The gain, delay and limiter bypasses are applied with every extra
                            // SetBypass flag false.
                            device.SetBypass(ApplicationTab.gainout, idx_lv, idx_ch, tmp.gain.bBypass, false, false, false);
                            device.SetBypass(ApplicationTab.delayout, idx_lv, idx_ch, tmp.delay.bBypass, false, false, false);
                            device.SetBypass(ApplicationTab.limiter, idx_lv, idx_ch, tmp.limiter.bBypass, false, false, false);
                            device.SetBypass(ApplicationTab.xover, idx_lv, idx_ch, bUseExtXO, false, false, false);
                        }

                        idx_ch++;
                        // Loops over NumModOut output modules; the IsSOLNEREXBass condition keeps
                        // other devices from looping.
                        if (idx_ch < device.NumModOut && device.IsSOLNEREXBass)
                        {
                            state = (int)GetInitInfoState.ReqOutModule;
                            Process();
                        }
                        else
                        {
                            idx_ch = 0;
                            GoToNextStep();
                        }
                    }
                    break;

                case GetInitInfoState.ReqOutModConf:
                    {
                        if (device.IsSOLNEREXBass)
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            // A single request covers every output module at idx_lv, with idx_pg
                            // passed as the channel argument.
                            MsgFactory.Create_GetOutModuleConfigFromDSP(device.FWRevision, idx_lv, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, 
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg), 
                                idx_pg,
                                timeout_ms: 5000);
                        }
                        else
                        {
                            state = (int)GetInitInfoState.ReqGroupList;
                            Process();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnOutModConf:
                    {
                        bool[] tmp_module_use = null;
                        // module_index gives each output module a two-entry scratch array. The
                        // parse writes the configuration into module_output at idx_lv.
                        var module_index = new int[device.NumModOut][];
                        for (int i = 0; i < device.NumModOut; i++)
                            module_index[i] = new int[2];

                        MsgParser.Parse_GetOutModuleConfigFromDSP(device.FWRevision, idx_pg, rcvd, len, device.module_output[idx_lv], tmp_module_use, module_index);

                        idx_ch = 0;
                        GoToNextStep();
                    }
                    break;

                // #479
                case GetInitInfoState.ReqGroupList:
                    {
                        // Same group split as before. idx_ch is 0 on every route into this state,
                        // so the group list of the first input module is requested.
                        var ch = idx_ch / CommonDef.NUMCHDSP_MAX;
                        var sub_ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        MsgFactory.Create_GetGroupList(idx_lv, sub_ch, ref data, ref data_len, ref _len);
                        if(sub_ch != 0)
                            ch = -1;
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), ch);
                    }
                    break;
                case GetInitInfoState.ReturnGroupList:
                    {
                        // The reply fills only the slot arrays at idx_ch. When the device keeps
                        // its own list, that list is overwritten entry by entry.
                        MsgParser.Parse_GetGroupList(rcvd, len, tmp_IDs[idx_ch], tmp_groups_label[idx_ch]);
                        if(device.GetGroupList(idx_lv, idx_ch) != null)
                        {
                            for (int i = 0; i < CommonDef.NUMDEVGROUP_MAX; i++)
                                device.GetGroupList(idx_lv, idx_ch)[i] = tmp_IDs[idx_ch][i];
                        }

                        // Update group - Do not update if only SN is matched, update id, label, color
                        bool bAdded = false;
                        // Every input module's arrays are passed to nucore.AddGroups, and bAdded
                        // becomes true if any call returns true. Modules that no reply has filled
                        // pass their Init values.
                        for(int i=0;i<device.NumModIn;i++)
                        {
                            bAdded |= nucore.AddGroups(device, i, tmp_IDs[i], tmp_groups_label[i], tmp_groups_color[i]);
                        }

                        // Loop indices are cleared first. Firmware below SOLNEREX_VCB, or no added
                        // group, skips to GroupParams_LastEntry; otherwise the group parameter
                        // loop starts.
                        idx_pg = 0;
                        idx_ch = 0;
                        idx_i = 0;

                        // SOLNEREX: get preset later
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
                        {
                            state = (int)GetInitInfoState.GroupParams_LastEntry;
                            Process();
                        }
                        else if (bAdded == true)
                        {
                            // Read All Preset and Send as Saved
                            state = (int)GetInitInfoState.InitGroupParamsLoop;
                            Process();
                        }
                        else
                        {
                            state = (int)GetInitInfoState.GroupParams_LastEntry;
                            Process();
                        }
                    }
                    break;

                case GetInitInfoState.InitGroupParamsLoop:
                    {
                        // Skips null lists and negative IDs, moving idx_i forward and idx_ch
                        // forward whenever a module's slots run out. Once every module is
                        // exhausted, idx_i is parked at NUMDEVGROUP_MAX and bExit becomes false.
                        group_IDs = device.GetGroupList(idx_lv, idx_ch);
                        var bExit = true;
                        // Each group is read starting from block 0.
                        idx_j = 0;

                        // Skip -1
                        while (group_IDs == null || group_IDs[idx_i] < 0)
                        {
                            idx_i++;
                            if (idx_i >= CommonDef.NUMDEVGROUP_MAX)
                            {
                                idx_i = 0;
                                idx_ch++;
                                if (idx_ch < device.NumModIn)
                                    group_IDs = device.GetGroupList(idx_lv, idx_ch);
                                else
                                {
                                    idx_i = CommonDef.NUMDEVGROUP_MAX;
                                    bExit = false;
                                    break;
                                }
                            }
                        }

                        if (bExit)
                        {
                            // request to send only when one of the available group sync list flag is set
                            bExit = false;
                            // A group that nucore.GroupsList marks as synchronised for this level
                            // is pushed to the device; any other group ID is read from the device
                            // instead.
                            foreach (var g in nucore.GroupsList)
                            {
                                if (g.ID == group_IDs[idx_i] && g.bSync[idx_lv] == true)
                                {
                                    bExit = true;
                                    break;
                                }
                            }

                            if (bExit)
                            {
                                state = (int)GetInitInfoState.SendGroupData;
                                Process();
                            }
                            else
                            {
                                state = (int)GetInitInfoState.ReqGroupData;
                                Process();
                            }
                        }
                        else
                        {
                            // Send direct
                            state = (int)GetInitInfoState.EndGroupParamsLoop;
                            // Incrementing EndGroupParamsLoop lands on GroupParams_LastEntry,
                            // which only advances. The loop therefore ends without running
                            // EndGroupParamsLoop's index updates.
                            state++;
                            Process();
                        }
                    }
                    break;
                case GetInitInfoState.ReqGroupData:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        PayloadVerMan verPayload = PayloadVerMan.Standard;
                        // Reads group group_IDs[idx_i] at level idx_lv, starting at block idx_j.
                        MsgFactory.Create_GetGroupDataFromDSP(device.FWRevision, device.count_msg, idx_lv, group_IDs[idx_i], idx_j, ref data, ref data_len, ref _len, ref verPayload);
                        nucore.EnqueueMsg(device, opcode, verPayload, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg));
                    }
                    break;
                case GetInitInfoState.ReturnGroupData:
                    {
                        // The block count depends on the manufacturer family. The color starts at
                        // the default and is passed to the parser by reference.
                        var numBlock_preset = GroupParams.GetNumPEQ(nucore.man.ID_Family);
                        var param = new GroupPresetParams(numBlock_preset);
                        uint color = 0xFF2D9948;
                        MsgParser.Parse_GetGroupDataFromDSP(device.FWRevision, rcvd, len, ref param, ref color);

                        // 1. #479 - parse bypass
                        if (idx_j == 0)
                        {
                            // The first chunk forces bypass off and delay on before its values are
                            // copied.
                            param.bBypass = false;
                            param.bEnableDELAY = true;
                        }

                        // find match
                        foreach (var g in nucore.GroupsList)
                        {
                            if (g.ID == group_IDs[idx_i])
                            {
                                // The first chunk replaces the level's whole preset through
                                // CopyFrom; later chunks copy only the filter blocks from idx_j
                                // on.
                                if (idx_j == 0)     // fulfill only first time
                                    g.CopyFrom(idx_lv, param);
                                else
                                    g.CopyBlockFilter(idx_lv, param, idx_j);
                                break;
                            }
                        }

                        // Each reply covers five blocks. With 12 blocks, requests start at 0, 5
                        // and 10; after the third reply idx_j is 15, and the group moves on to
                        // EndGroupParamsLoop.
                        idx_j += 5;
                        if (idx_j < numBlock_preset)
                        {
                            state = (int)GetInitInfoState.ReqGroupData;                 // same i
                        }
                        else
                        {
                            state = (int)GetInitInfoState.EndGroupParamsLoop;           // next i
                        }

                        Process();
                    }
                    break;
                case GetInitInfoState.SendGroupData:
                    {
                        // Pushing the group is handed to a sub-machine, with EndGroupParamsLoop as
                        // the state it returns to.
                        device.StateMachine_SendGroupData_Init(idx_lv, idx_lv, idx_ch, group_IDs[idx_i], nucore.GroupsList, opcode, (int)GetInitInfoState.EndGroupParamsLoop, device);
                    }
                    break;
                case GetInitInfoState.EndGroupParamsLoop:
                    {
                        // Moves to the next slot, wraps to the next input module after
                        // NUMDEVGROUP_MAX slots, and leaves the loop with idx_ch at 0 once idx_ch
                        // reaches NumModIn.
                        idx_i++;
                        if (idx_i < CommonDef.NUMDEVGROUP_MAX)
                        {
                            state = (int)GetInitInfoState.InitGroupParamsLoop;
                            Process();
                        }
                        else
                        {
                            idx_i = 0;
                            idx_ch++;
                            if (idx_ch < device.NumModIn)
                            {
                                state = (int)GetInitInfoState.InitGroupParamsLoop;
                                Process();
                            }
                            else
                            {
                                idx_ch = 0;

                                GoToNextStep();
                            }
                        }
                    }
                    break;
                case GetInitInfoState.GroupParams_LastEntry:
                    // Shared exit of the group section, reached by every path that skips or
                    // finishes the group loop.
                    GoToNextStep();
                    break;

                case GetInitInfoState.ReqHWPresetSel:
                    {
                        // #HLMSG: Note that here 'curr_preset_id' is retrieved from a device
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HWPRESET) &&
                            device.FWType != FWType.Unknown)
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            // The current hardware preset selection is read only from HWPRESET
                            // firmware with a known type.
                            MsgFactory.Create_GetCurrSelHWPreset(ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, 
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 10000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnHWPresetSel:
                    {
                        if (rcvd != null && len != 0)
                        {
                            // Only a reply updates the current selection stored in extHWctr.
                            MsgParser.Parse_GetCurrSelHWPreset(rcvd, len, device.extHWctr);
                        }   

                        GoToNextStep();
                    }
                    break;

                case GetInitInfoState.ReqHWPresetBlockInfo:
                    {
                        if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.HWPRESET) &&
                            device.FWType != FWType.Unknown)
                        {
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            // Block info is requested under the same revision and firmware type
                            // gate as the selection.
                            MsgFactory.Create_GetBlockInfoHWPreset(device.FWRevision, ref data, ref data_len, ref _len);
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, 
                                new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                                timeout_ms: 10000);
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.ReturnHWPresetBlockInfo:
                    {
                        if (rcvd != null && len != 0)
                        {
                            // InitHWPreset runs only after a block info reply. The scan below
                            // requires extHWctr.IsValid.
                            MsgParser.Parse_GetBlockInfoHWPreset(device.FWRevision, rcvd, len, device.extHWctr);
                            device.InitHWPreset();
                        }

                        GoToNextStep();
                    }
                    break;

                // #HLMSG
                case GetInitInfoState.HWPreset_FirstEntry:
                    {
                        // Init
                        device.new_params.bFIR_onDevice = false;
                        // The scan starts at the default MDMT mode, SOLNEREX_EIGHTPOINTONE
                        // speakers and the ASTERISK balance memory. bFIR_onDevice stays false
                        // until every combination has passed.
                        hwpreset_curr_sel = new int[(int)HWSEL.NUM_SEL];
                        hwpreset_curr_sel[(int)HWSEL.MDMT_RX_LSB] = (int)DefValue_HWPreset.MDMT_MODE;
                        hwpreset_curr_sel[(int)HWSEL.SPEAKERS] = (int)SpeakerType.SOLNEREX_EIGHTPOINTONE;
                        hwpreset_curr_sel[(int)HWSEL.BALANCE] = (int)MemoryIndex.ASTERISK;
                        // Firmware below HWPRESET, no live-data preset support, or an invalid
                        // extHWctr skips to HWPreset_LastEntry without touching the live memory.
                        if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.HWPRESET) ||
                             device.devinfo.fwInfo.bLiveDataPreset == false ||
                             device.extHWctr.IsValid == false)
                        {
                            state = (int)GetInitInfoState.HWPreset_LastEntry;
                            Process();
                        }
                        else
                        {
                            // 0. Init
                            idx_ch = 0;
                            // The FIR reads use level NumLiveMem, which is first sent to the
                            // device as the current live memory. HWPreset_EndLoop sends
                            // nucore.CurrLiveMem back afterwards.
                            idx_lv = device.NumLiveMem;

                            // 1. Update global var from a device for concurrentability
                            // Note that 1. 'curr_live_audio' and 'curr_mem' are retrieved from a device
                            // 2. 'curr_mem' was mistyped as 'curr_preset_id'
                            byte[] data = null;
                            int data_len = 0, _len = 0;
                            MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, idx_lv, ref data, ref data_len, ref _len);  // #small_packet
                            nucore.EnqueueMsg(
                                device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, 
                                new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg),
                                timeout_ms: 5000);
                        }
                    }
                    break;
                case GetInitInfoState.HWPreset_FIRIn_InitLoop:
                    {
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // Sends the selection currently being scanned; the reply leads on to that
                        // selection's FIR read.
                        MsgFactory.Create_SendCurrSelHWPreset(device.Protocol, hwpreset_curr_sel, true, false, out data, out data_len, out _len);  // #small_packet
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg));
                    }
                    break;
                case GetInitInfoState.HWPreset_ReqFIRIn:
                    {
                        // Read FIRIn Params
                        var ch = idx_ch / CommonDef.NUMCHDSP_MAX;
                        var sub_ch = idx_ch % CommonDef.NUMCHDSP_MAX;
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // idx_ch is 0 throughout the scan, so the normal FIR group of channel 0 at
                        // level idx_lv is read each time.
                        MsgFactory.Create_GetFIRFilter(device.FWRevision, (int)FIRGroup.Normal, idx_lv, sub_ch, ref data, ref data_len, ref _len);
                        nucore.EnqueueMsg(
                            device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr,
                            new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            ch,
                            timeout_ms: 5000);
                    }
                    break;
                case GetInitInfoState.HWPreset_ReturnFIRIn:
                    {
                        bool bReqCustom = false;
                        idx_pkg = 0;
                        if (rcvd != null && len != 0)
                        {
                            FIRChannelParams par = new FIRChannelParams(idx_ch, device.GetSampleRate(FSSRGet.RealVal)), param_out = null;
                            bool bBypass = false;
                            MsgParser.Parse_GetFIRFilter(device.FWRevision, idx_ch, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref par, ref param_out, ref bBypass);
                            // A reply whose parsed parameters exist and use a custom filter, or no
                            // reply at all, leads to the custom FIR read. Any other reply ends the
                            // scan at HWPreset_EndLoop with bFIR_onDevice still false.
                            if (par != null && par.bUseCustom == true)
                                bReqCustom = false;
                            else
                                bReqCustom = true;
                        }

                        if (bReqCustom)
                        {
                            state = (int)GetInitInfoState.HWPreset_EndLoop;
                            Process();
                        }
                        else
                        {                            
                            GoToNextStep();
                        }
                    }
                    break;
                case GetInitInfoState.HWPreset_ReqFIRInCustom:
                    {
                        // On the first package, the target parameters come from the current
                        // hardware preset for hwpreset_curr_sel.
                        if (idx_pkg == 0)
                            firin_param = device.GetCurrentHWPreset(idx_ch, hwpreset_curr_sel, ApplicationTab.firin) as FIRChannelParams;

                        device.DevMsg_GetFIRFIlterCustom_Req(ApplicationTab.firin, idx_lv, idx_ch, idx_pkg, opcode);
                    }
                    break;
                case GetInitInfoState.HWPreset_ReturnFIRInCustom:
                    {
                        // jump if condition do-not-met
                        bool bSave = true;
                        bool bReqNext = false;
                        if (rcvd != null && len != 0)
                        {
                            // NEEDNEXTPKG loops back for package idx_pkg + 1. SUCCESS, CHECKSUM
                            // and index mismatch end the read and validate the result, while any
                            // other code abandons the scan. With no reply at all, bSave stays true
                            // and the scan moves on.
                            ErrorLog ret = device.DevMsg_GetFIRFIlterCustom_Return(ApplicationTab.firin, opcode, idx_lv, idx_ch, rcvd, len, ref idx_pkg, ref firin_param, ref firin_param);      // need to do this in a single msg communication
                            switch (ret)
                            {
                                case ErrorLog.FIRCUSTOM_NEEDNEXTPKG:
                                    idx_pkg++;
                                    bReqNext = true;
                                    break;
                                case ErrorLog.SUCCESS:
                                case ErrorLog.CHECKSUM:     // then last pkt is a part of latter params in general logic of FW
                                case ErrorLog.GETPARAMS_IDXMISMATCH:   // then last pkt is a part of latter params in general logic of FW
                                    // Check value
                                    if (firin_param != null && firin_param.custom.len >= (int)ConstValueFIR.NORM_MIN_SAMPLES &&
                                        Math.Abs(firin_param.custom.taps_dec[0]) == 1 && firin_param.custom.taps_dec[1] == 0)
                                        bSave = true;
                                    else
                                        bSave = false;
                                    break;
                                default:
                                    bSave = false;
                                    break;
                            }
                        }

                        // jump if condition met
                        if (bReqNext)
                        {
                            state = (int)GetInitInfoState.HWPreset_ReqFIRInCustom;
                            Process();
                            return;
                        }

                        // jump until condition is false
                        if (bSave)
                        {
                            // find next set
                            bool bNext = false;
                            // Odometer step: MDMT is reset, then SPEAKERS advances. When SPEAKERS
                            // reaches its num_pos it wraps to SOLNEREX_EIGHTPOINTONE and BALANCE
                            // advances, and once BALANCE also reaches its num_pos the scan is
                            // complete.
                            hwpreset_curr_sel[(int)HWSEL.MDMT_RX_LSB] = (int)DefValue_HWPreset.MDMT_MODE;

                            hwpreset_curr_sel[(int)HWSEL.SPEAKERS]++;
                            if (hwpreset_curr_sel[(int)HWSEL.SPEAKERS] < device.extHWctr.num_pos[(int)HWSEL.SPEAKERS])
                                bNext = true;
                            else
                            {
                                hwpreset_curr_sel[(int)HWSEL.SPEAKERS] = (int)SpeakerType.SOLNEREX_EIGHTPOINTONE;

                                hwpreset_curr_sel[(int)HWSEL.BALANCE]++;
                                if (hwpreset_curr_sel[(int)HWSEL.BALANCE] < device.extHWctr.num_pos[(int)HWSEL.BALANCE])
                                    bNext = true;
                                else
                                    bNext = false;
                            }                               

                            if (bNext)
                            {
                                // The next combination is sent by HWPreset_FIRIn_InitLoop, and the
                                // FIR read follows from there.
                                state = (int)GetInitInfoState.HWPreset_FIRIn_InitLoop;
                            }
                            else
                            {
                                // Every combination passed, so bFIR_onDevice becomes true.
                                // GoToNextStep leads to HWPreset_EndLoop, which restores the live
                                // memory on this path as well.
                                device.new_params.bFIR_onDevice = true;
                                idx_ch = 0;
                                GoToNextStep();
                                return;
                            }
                            Process();
                        }
                        else
                        {
                            // A rejected or failed read ends the scan, still restoring the live
                            // memory.
                            state = (int)GetInitInfoState.HWPreset_EndLoop;
                            Process();
                        }
                    }
                    break;

                case GetInitInfoState.HWPreset_EndLoop:
                    {
                        // Restore current value
                        byte[] data = null;
                        int data_len = 0, _len = 0;
                        // Restores nucore.CurrLiveMem with the current live audio, whether the
                        // scan completed or was abandoned.
                        MsgFactory.Create_SendCurrLiveMem(device.Protocol, device.FWRevision, nucore.CurrLiveAudio, nucore.CurrLiveMem, ref data, ref data_len, ref _len);    // #small_packet
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, data, data_len, _len, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg));
                    }
                    break;
                case GetInitInfoState.HWPreset_LastEntry:
                    // Shared exit of the preset section, reached both from the skip and from the
                    // restore step.
                    GoToNextStep();
                    break;

                case GetInitInfoState.EndSuccess:
                    // Ends with success; every successful path passes through here except the
                    // Unknown firmware exit.
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        /// <summary>
        /// Runs for every outcome: success, MANUFACTURERID, INVALIDSN and the Unknown firmware
        /// exit. It calls base.End after the logging and before the GUI updates, and always returns
        /// SUCCESS.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            nucore.MainWin.ShowDiscoveryProgressBar(false);

            // Stops only a wait bar that Init started itself.
            if (bStopWaitBar)
                device.waitbar.StopWaitBar();

            // INVALIDMODEL is handled like success here, but it still falls into the default
            // naming case below, so the device is also marked questionable.
            if (err == ErrorLog.SUCCESS || err == ErrorLog.INVALIDMODEL)
            {
                if (bStartKeepAlive)
                {
                    device.keepalive.DisableAll = true;
                    // DisableAll is set before the call that receives this opcode.
                    device.DisableKeepAlive(false, opcode);
                }

                // #[PH3_OK] - from here
                if (!nucore.CurrentDevice.IsSelectable)
                {
                    // The current device is replaced only when the existing one is not selectable.
                    nucore.SetCurrentDevice(device);
                }

                // Only a run with no return opcode and a SUCCESS result marks the device synced,
                // stops and refreshes the list. IsSync is left unset while the board swap wizard
                // is visible.
                if (retstate.opcode == 0 && err == ErrorLog.SUCCESS)
                {
                    if (nucore.MainWin.WizardBoardSwapUI_IsVisible == false)
                        device.devinfo.IsSync = true;

                    // the identification is over: the read of the device (SyncDevPC) that the list starts may begin
                    Stop();
                    nucore.DiscoveryDevice_UpdateList(true);
                }
            }

            switch (err)
            {
                // SUCCESS and SN_WARNING keep the parsed name. Every other code renames the device
                // to its serial string and marks it inconsistent: by manufacturer for
                // MANUFACTURERID, and as questionable otherwise.
                case ErrorLog.SUCCESS:
                case ErrorLog.SN_WARNING:               // just warning
                    break;
                case ErrorLog.MANUFACTURERID:
                    {
                        string str = string.Empty;
                        Utility.CreateSNString(device.SN, ref str);
                        device.devinfo.Name = str;
                        device.devinfo.Gender = DeviceGender.Inconsistent;
                        device.devinfo.Inconsistent = InconsistentState.Manufacturer;
                    }
                    break;
                default:
                    {
                        string str = string.Empty;
                        Utility.CreateSNString(device.SN, ref str);
                        device.devinfo.Name = str;
                        device.devinfo.Gender = DeviceGender.Inconsistent;
                        device.devinfo.Inconsistent = InconsistentState.questionable;
                    }
                    break;
            }

            var sn = device.SN;
            var fw_rev = device.FWRevision;
            // The IP is read from the first four address bytes in machine byte order. The upper 32
            // bits of the serial go into their own field; this entry uses device.Name, while the
            // event entry uses devinfo.Name.
            var ip = BitConverter.ToUInt32(device.devinfo.comm_info.Address, 0);
            nucore.logman.Log((uint)Opcode.SW_CONNECTDEVICE, device.SN, (uint)err, 0, (int)ip, (int)fw_rev, (int)(sn >> 32), device.IDaddr, device.Name);

            // The serial is printed with at least eight hex digits and the error code with at
            // least two, so error 5 appears as 0x05.
            string log = "0x" + device.SN.ToString("X8") + " GetInfo Exit with 0x" + ((int)err).ToString("X2")
                            + " -> " + device.Gender.ToString() + "-" + device.Inconsistent.ToString() ;
            nucore.logman.OutDebugString(log, false);

            if (init_data.bShowInEventView)
            {
                // Written only when the caller asked for the event view; it reuses the IP computed
                // above.
                nucore.logman.Log((uint)Opcode.SW_DEVICEEVENT, device.SN, (uint)err, 0, (int)ip, 0, 0, device.IDaddr, device.devinfo.Name);
            }

            base.End(err);

            // update GUI
            nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.done, err);
            // On success, a rescue-mode device only refreshes the firmware GUI, and any other
            // device gets a background firmware check. The serial leaves the discovery list here
            // only when CheckforIncompleteUpdate returns true.
            if(err == ErrorLog.SUCCESS)
            {
                if(device.IsInRescueMode == true)
                    nucore.MainWin.UpdateGUI_onCheckNewFW(device);
                else
                    nucore.CheckNewFWVersion(device, isBackground: true);

                if (nucore.CheckforIncompleteUpdate(device))
                {
                    // just warning
                    nucore.CheckForHWFixMismatch(device);

                    nucore.MainWin.UpdateGUI_onSetCurrDevice();

                    nucore.DiscoveryParams_SNList.Remove(device.SN);
                    // The wrap-up starts when this was the last serial in the list and
                    // manufacturer admin mode is off.
                    if (nucore.DiscoveryParams_SNList.Count == 0 && nucore.admin.IsManAdminON_regardlessSuperAdmin == false)
                    {
                        // Wrap-up
                        nucore.StateMachine_DevOpAfterInitInfo_Init();
                    }
                }
            }
            else
            {
                // a device that could not be identified does not hold back the others' wrap-up
                nucore.DiscoveryParams_SNList.Remove(device.SN);
                // The device list is refreshed so the renamed, inconsistent entry appears before
                // the wrap-up check.
                nucore.MainWin.UpdateDeviceList();
                if (nucore.DiscoveryParams_SNList.Count == 0 && nucore.admin.IsManAdminON_regardlessSuperAdmin == false)
                {
                    nucore.StateMachine_DevOpAfterInitInfo_Init();
                }
            }

            // The caller sees SUCCESS whatever err was; the real outcome is carried by the device
            // state and the logs.
            return ErrorLog.SUCCESS;
        }
    }
}
