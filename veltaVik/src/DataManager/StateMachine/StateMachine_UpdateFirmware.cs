/*
 * Runs a firmware update of a device from a packed update file. Init reads and checks the file
 * (magic text, additive checksum, version and compatibility, board info, licence words, an
 * optional embedded admin device), decides whether the update is a plain upgrade or a customizing
 * change, records the offsets of up to two microcontroller and two DSP images, and then starts the
 * state machine. Process walks the states one call at a time, starting other device state machines
 * or queuing messages, and hands each sub-machine the state to resume in. ParseAndSendFirmwareData
 * turns each image region, held as Intel HEX text, into checksummed records that the
 * ReqSendRecords state queues. End logs the result, updates the operation status and, on success,
 * deletes the temporary recovery files; demo devices skip device traffic and fake the progress
 * with a timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonDefLibrary;
using Shared;
using System.Windows;

using System.Windows.Controls;

namespace veltaVik.DataManager.StateMachine
{
	using static CommonDef;
	using static Utility;

    /// <summary>
    /// All parsed file data sits in init_data, custom-firmware data in custom_data and the two-slot
    /// loop position in loop_fw; Init fills them and Process reads them, so Init must run first.
    /// </summary>
    public class StateMachine_UpdateFirmware : StateMachineManager
    {

        //local types ----------------------------

        public class InitData
        {
            public bool bHasMicro;
            /// <summary>
            /// Bootloader revision window; -1 on either side means that bound is not checked in
            /// GoneInBootloader.
            /// </summary>
            public int bootloaderrev_min;
            public int bootloaderrev_max;
            /// <summary>
            /// True when CreateNewBoardInfo reports that the board info must be rewritten; it
            /// drives SetDeviceBoardInfo and SetLicence.
            /// </summary>
            public bool bChangeBoardInfo;
            /// <summary>
            /// Indexed by firmware slot 0 and 1; lengths come from the file header and Init
            /// computes offsets in file order dsp0, micro0, dsp1, micro1.
            /// </summary>
            public int[] dsp_len;
            public int[] micro_len;
            public int[] dsp_offset;
            public int[] micro_offset;
            public FWType fwtype;
            public VersType fwver;
            /// <summary>
            /// Everything in the file after the magic text; ParseAndSendFirmwareData reorders its
            /// image regions in place, so after sending it no longer matches the raw file.
            /// </summary>
            public byte[] all_data;
            public string filename;
            /// <summary>
            /// Caller options, which Init also writes back (restore and reconnect flags, wait bar,
            /// bShowWarning).
            /// </summary>
            public UpdateFWFunctionFlagInterface flag;

            /// <summary>
            /// The four arrays are sized for exactly two firmware slots; the loops in Init and
            /// loop_fw.iFW rely on that size.
            /// </summary>
            public InitData()
            {
                dsp_len = new int[2];
                micro_len = new int[2];
                dsp_offset = new int[2];
                micro_offset = new int[2];
            }
        }
        public class CustomData
        {
            /// <summary>
            /// Set when the header flags adjust/custom firmware and its embedded device loads; it
            /// selects the CustomFW_ states.
            /// </summary>
            public bool bIsCustomFW;
            /// <summary>
            /// Reset-after-finish bit from the header, forced true for bFromAutoInit; it chooses
            /// FactoryDef over a switch to target in CustomFW_ResetMem and suppresses the streaming
            /// restart.
            /// </summary>
            public bool bResetMem;
            /// <summary>
            /// Virtual device loaded from the admin block of the file and copied onto the real
            /// device in CustomFW_CopyDevice.
            /// </summary>
            public DeviceParams device;
            /// <summary>
            /// Device FWRevision captured in StartSecondaryFW and compared with MULTIFW in
            /// CustomFW_StartStreaming.
            /// </summary>
            public int bl_rev;
            /// <summary>
            /// Live-memory slot that is synced and then saved as a preset.
            /// </summary>
            public int dsp_lv;
        }
        public class LoopFW
        {
            /// <summary>
            /// Current slot, 0 or 1; MultiFW_EndLoop increments it and leaves the loop at 2.
            /// </summary>
            public int iFW;
            /// <summary>
            /// Firmware index sent with the records: 0 for types below 1000, otherwise iFW + 1, so
            /// slot 0 sends 1 and slot 1 sends 2.
            /// </summary>
            public int tmp_idxFW;
            /// <summary>
            /// Tells the record queue whether the records belong to a DSP or a micro image.
            /// </summary>
            public bool bDSP;
            public bool bAsync;
        }
        /// <summary>
        /// Values are kept as int in the base state field and cast back in Process; sub-machines
        /// started from a state receive the int of the state to resume in.
        /// </summary>
        private enum UpdateFirmwareState : int
        {
            SendLogDev = 0,
            Finalize,
            DisableDHCP,
            GoToBootloader,
            GoneInBootloader,
            SetDeviceBoardInfo,
            SetLicence,
            SwitchUpdateMode,
            InitMultiFWLoop,
            SendMicro,
            SendDSP,
            ReqSendRecords,
            ReturnSendRecords,
            MultiFW_EndLoop,
            SwitchUpdateMode_End,
            ManualReset,
            StartSecondaryFW,
            StartTargetFW,
            CustomFW_CopyDevice,
            CustomFW_StopStreaming,
            CustomFW_EnableFactoryDef,
            CustomFW_SyncDevice,
            CustomFW_SendGenConf,
            CustomFW_SavePreset,
            CustomFW_DisableFactoryDef,
            CustomFW_ResetMem,
            CustomFW_StartStreaming,
            CustomFW_End,

            /// <summary>
            /// Branch that Init enters directly when filename is null; it restores an exported
            /// configuration after a memory reset.
            /// </summary>
            AfterMemReset_FirstEntry,
            AfterMemReset_MutePin,
            AfterMemReset_MutePin_Endloop,
            AfterMemReset_FinalizeMute,
            AfterMemReset_ImportDev,
            AfterMemReset_SyncDev,
            AfterMemReset_Finalize,
            AfterMemReset_ResetOPFlag,
            AfterMemReset_RestartStreaming,
            AfterMemReset_End,

            /// <summary>
            /// Reached when the device revision is outside the bootloader window; it shows an error
            /// and ends with UPDATEFW_FAILED.
            /// </summary>
            BootloaderMismatch,
            EndSuccess,

            NumState,
        }
        //------


        //construction ---------------------------
        public StateMachine_UpdateFirmware(NUCoreApp obj, DeviceParams dev, UInt32 _opcode) : base(obj, dev, _opcode)
        {
            // Init replaces init_data again, so these defaults only matter before the first Init.
            init_data = new InitData();
            custom_data = new CustomData();
            loop_fw = new LoopFW();
            curr_record_list = new List<FWRecordMan>();
            bStopWaitBar = false;
            count_record = 0;
            bUpdate_wARM = false;

            // In practice the demo timer fires once per start: every tick stops it first, and the
            // handler restarts it when needed.
            demodev_timer = new System.Windows.Threading.DispatcherTimer();
            demodev_timer.Tick += new EventHandler(Demodev_timer_Tick);
        }
        //-----


        //data member ----------------------------
        InitData init_data;
        CustomData custom_data;
        LoopFW loop_fw;
        /// <summary>
        /// State to resume in once all records of one image are sent; ReturnSendRecords jumps to
        /// it.
        /// </summary>
        int sendrecord_exitstate;
        /// <summary>
        /// Records of the image being sent; cleared before each image and filled by
        /// ParseAndSendFirmwareData.
        /// </summary>
        List<FWRecordMan> curr_record_list;
        double[] t_pre = new double[10000];
        /// <summary>
        /// True when the header carried the second magic text; it moves the current board-info
        /// offset by 8.
        /// </summary>
        bool bUpdate_wARM;
        System.Windows.Threading.DispatcherTimer demodev_timer;
        /// <summary>
        /// Set whenever this machine has enabled the wait bar, so later states know they must stop
        /// it.
        /// </summary>
        bool bStopWaitBar;
        /// <summary>
        /// Counts progress updates for the current image; reset at the start of each image.
        /// </summary>
        int count_record;
        /// <summary>
        /// Cleared by each Init and read in AfterMemReset_ImportDev to take the model-reset branch.
        /// </summary>
        public bool bUpdate_wChangeFW;
        //------


        //public function -------------------------

        public ErrorLog Init(UpdateFWFunctionFlagInterface flag, string filename, System.Windows.Window hWnd, StateMachineReturnState _state)
        {

            //make init_data
            //reset
            init_data = new InitData();

            //public functions
            bUpdate_wChangeFW = false;

            //if filename is null, go memory reset
            if (filename == null)
            {
                init_data.flag = flag;
                base.Init(hWnd, _state, 80000);
                device.DisableKeepAlive(true, opcode);
                //go memreset step
                state = (int)UpdateFirmwareState.AfterMemReset_FirstEntry;
                Process();
                return ErrorLog.SUCCESS;
            }

            // insert update fw in progress (used also during reconnect when target fw maintained)
            if (device.IsInRescueMode && (device.devinfo.fwInfo.target[0].rev == 0 || device.devinfo.fwInfo.target[0].type == FWType.Unknown))
            {
                // In rescue mode the device cannot report its target firmware, so the target info
                // saved before an earlier update is restored from the per-device file; otherwise
                // the current info is saved for that case.
                RecoveyPrevTmpUpdateFWFile(device);
            }
            else
            {
                CreateTmpUpdateFWFile(device);
            }

            //begin function
            ErrorLog ret_val = ErrorLog.UPDATEFW_FAILED;
            FileStream fswrite = null;
            // A file that cannot be opened becomes LOADINGFILE; the exception itself is discarded.
            try { fswrite = new FileStream(filename, FileMode.Open, FileAccess.Read); }
            catch { }
            if (fswrite == null) { ret_val = ErrorLog.LOADINGFILE; return ret_val; }
            init_data.filename = filename;
            init_data.flag = flag;
            // Falls back to the device's own wait bar so later states can always use hWaitBar.
            if (init_data.flag.hWaitBar == null) init_data.flag.hWaitBar = device.waitbar;

            //check the data
            int pos = 0;

            //read header
            nucore.logman.Log(0xff23, device.SN, 1, filename);
            // A nonzero MCU model means a microcontroller image may be sent, which gives four
            // progress phases instead of two.
            bool bHasMicro = (device.devinfo.boardInfo.MCUModel > 0);
            init_data.flag.hWaitBar.IsWaitBar = false;
            init_data.flag.hWaitBar.TotPhase = bHasMicro ? 4 : 2;
            init_data.flag.hWaitBar.CurrPhase = 1;
            count_record = 0;
            BinaryReader br = new BinaryReader(fswrite);
            // The magic text is compared as chars; BinaryReader's default UTF-8 decoding yields
            // one char per byte for this ASCII text.
            int size = "NUCOREOEMSPEAKER_FWFILE".Length;
            char[] c = new char[size + 1];
            c = br.ReadChars(size);
            bUpdate_wARM = false;
            // Two magic texts of the same length are accepted; only a match on the second one sets
            // bUpdate_wARM.
            bool bSame = Enumerable.SequenceEqual(c, "NUCOREOEMSPEAKER_FWFILE".ToCharArray());
            if (!bSame)
            {
                bSame = Enumerable.SequenceEqual(c, "NUCROEMSPEAKER_FWFILEv2".ToCharArray());
                bUpdate_wARM = true;
            }
            if (!bSame) { br.Close(); fswrite.Close(); ret_val = ErrorLog.LOADINGFILE; goto done; }
            // tmp_bytes holds everything after the magic text, so all later positions are relative
            // to that point, not to the file start.
            int filelen = (int)fswrite.Length; filelen -= size;
            byte[] tmp_bytes = new byte[filelen];
            tmp_bytes = br.ReadBytes(filelen);
            br.Close(); fswrite.Close();
            filelen = tmp_bytes.Length;
            if (filelen < 4) { ret_val = ErrorLog.OPENFILE_CHECKSUM; goto done; }

            //check CRC
            int add_data = 0;
            // The first Int32 must equal the plain sum of every later byte; for example, if the
            // following bytes are 0x10, 0x20 and 0x30, the first four bytes must decode to 96.
            for (int i = 4; i < filelen; i++) { add_data += tmp_bytes[i]; }
            int pktsum = 0; pktsum = BitConverter.ToInt32(tmp_bytes, 0);
            if (add_data != pktsum) { ret_val = ErrorLog.OPENFILE_CHECKSUM; goto done; }
            pos += 4;

            // From here the header holds version, minimum software revision, flag byte, image
            // lengths, version words, type and memory-map revision, module counts and bootloader
            // window; each field is read only when the version is new enough, so pos depends on
            // the version.
            int version = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
            if (version < RevChange.UPDATEFIRMWARE) { ret_val = ErrorLog.OPENFILE_VERSION; goto done; }
            //check compatibility
            if (version >= RevChange.UPDFW_COMPATIBILITYREV)
            {
                int min_rev = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                // Newer files name the minimum software revision they need; older files are
                // accepted only if their own version is not newer than this software.
                if (min_rev > nucore.SWRevision) { ret_val = ErrorLog.OPENFILE_VERSION; goto done; }
            }
            else
            {
                if (version > nucore.SWRevision) { ret_val = ErrorLog.OPENFILE_VERSION; goto done; }
            }

            bool bReset = false;
            bool bCustFW = false;
            if (version >= RevChange.ADMINMANLEVEL)
            {
                // Bit 0 marks adjust/custom firmware; bit 1 asks for a memory reset at the end and
                // is read only when bit 0 is set.
                bCustFW = ((tmp_bytes[pos] & 0x01) == 0x01); // decode adjust/custom firmware flag
                if (bCustFW)
                {
                    bReset = (((tmp_bytes[pos] >> 1) & 0x01) == 0x01); // decode reset after fin. flag, only valid for adjust/custom firmware

                    // rescue in remote doesn't have to reset memory or pin
                    if (init_data.flag.bFromAutoInit) { bReset = true; }

                    init_data.flag.bRestorOnTarget = true;  // to allow reconnect in rescue
                    init_data.flag.bReconnect = true;       // to allow reconnect in rescue
                }
                pos += 1;
            }
            // Without a switch back to target firmware, the micro path shows one phase instead of
            // two.
            if (!init_data.flag.bRestorOnTarget & bHasMicro) { init_data.flag.hWaitBar.TotPhase--; }  // one phase instead of two

            // Files older than MULTIFW carry a single micro/DSP length pair, so slot 1 stays 0 and
            // the send loop skips it. Example: a micro device with bRestorOnTarget starts at 4
            // phases, and nonzero slot-1 micro and DSP lengths raise it to 6.
            for (int i = 0; i < 2; i++)
            {
                init_data.micro_len[i] = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                init_data.dsp_len[i] = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                if (version < RevChange.MULTIFW) { break; }
                else
                {
                    if (i > 0)
                    {
                        if (init_data.micro_len[i] > 0) { init_data.flag.hWaitBar.TotPhase++; }
                        if (init_data.dsp_len[i] > 0) { init_data.flag.hWaitBar.TotPhase++; }
                    }
                }
            }

            VersType vers = new VersType();
            vers.Major = (uint)BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
            vers.Minor = (uint)BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
            vers.Build = (uint)BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
            vers.Revision = (uint)BitConverter.ToInt32(tmp_bytes, pos); pos += 4;

            bool isCustomized = false;
            // If the file predates FWREVCOMPATIBILITY, type stays 0 and isCustomized stays false.
            FWType type = 0;

            FWType[] target_fw = new FWType[2];
            int[] nModIn = new int[2];
            int[] nModOut = new int[2];
            // 0xffff marks a slot with no target; module counts default to 0 when the device has
            // such modules and to -1 (not compared) otherwise.
            for (int i = 0; i < 2; i++) { target_fw[i] = (FWType)0xffff; nModIn[i] = device.NumModInLight > 0 ? 0 : -1; nModOut[i] = device.NumModOutLight > 0 ? 0 : -1; }
            int memmap_rev = 0;
            if (version >= RevChange.FWREVCOMPATIBILITY)
            {
                type = (FWType)BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                memmap_rev = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                if (version >= RevChange.OUTMODULELIGHT)
                {
                    nModIn[0] = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                    nModOut[0] = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                    nModIn[1] = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                    nModOut[1] = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                }

                // Combined types expand into one type per core; any other type fills only slot 0.
                if (type == FWType.MINIDRIVERHEDD_DIMITE)
                {
                    target_fw[0] = FWType.MINIDRIVERHEDD;
                    target_fw[1] = FWType.DIMITE;
                }
                else if (type == FWType.MINIDRIVERHEDD_DIAMANTE)
                {
                    target_fw[0] = FWType.DIAMANTE;
                    target_fw[1] = FWType.DIMITE;
                }
                else
                {
                    target_fw[0] = type;
                }

                // isCustomized marks any change beyond a same-type upgrade: a type change, a
                // module-count change or a revision outside the memory-map compatible range.
                for (int i = 0; i < 2; i++)
                {
                    if (target_fw[i] != (FWType)0xffff)
                    {
                        // If the device has no memory-map revision, or the new revision predates
                        // FWDWNGRADECOMP, any downgrade counts. Otherwise the new revision must be
                        // at least the device's memory-map revision, and the file's memory-map
                        // revision at most the device's revision; e.g. device rev 500 with memmap
                        // 480 accepts file rev 490 with memmap 470 but not file rev 470.
                        if (device.devinfo.fwInfo.target[i].memmap_rev == 0 || vers.Revision < GetFWRevChange(RevChange.FWDWNGRADECOMP))
                        {
                            if (vers.Revision < device.devinfo.fwInfo.target[i].rev) { isCustomized = true; }
                        }
                        else
                        {
                            if (vers.Revision < device.devinfo.fwInfo.target[i].memmap_rev) { isCustomized = true; }
                            if (memmap_rev > device.devinfo.fwInfo.target[i].rev) { isCustomized = true; }
                        }
                        if (target_fw[i] != device.devinfo.fwInfo.target[i].type) { isCustomized = true; }
                    }
                    else if (device.devinfo.fwInfo.target[i].type != FWType.Unknown && target_fw[i] != device.devinfo.fwInfo.target[i].type)
                    {
                        isCustomized = true;
                    }
                    if (nModIn[i] != -1 && nModIn[i] != device.devinfo.fwInfo.target[i].nModIN) { isCustomized = true; }
                    if (nModOut[i] != -1 && nModOut[i] != device.devinfo.fwInfo.target[i].nModOUT) { isCustomized = true; }
                    if (isCustomized) { break; } // to break after both core checked
                }
            }

            int bootloaderrev_min = -1;
            int bootloaderrev_max = -1;
            if (version >= RevChange.UPDFW_COMPATIBILITYREV)
            {
                bootloaderrev_min = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
                bootloaderrev_max = BitConverter.ToInt32(tmp_bytes, pos); pos += 4;
            }
            else if (device.devinfo.boardInfo.CoreVer == 64 || device.devinfo.boardInfo.CoreVer == 65 || device.devinfo.boardInfo.CoreVer == 67 || device.devinfo.boardInfo.CoreVer == 70)
            {
                if (vers.Revision >= 445) bootloaderrev_min = 445;
                if (vers.Revision < 445) bootloaderrev_max = 445;
            }

            // With bExit_ifChangeFWType a type change returns UPDATEFW_NEEDCHANGEFW unless admin
            // mode is on.
            if (init_data.flag.bExit_ifChangeFWType && target_fw[0] != device.devinfo.fwInfo.target[0].type && !nucore.admin.IsManAdminON)
            {
                ret_val = ErrorLog.UPDATEFW_NEEDCHANGEFW; goto done;
            }
            // Also rejects the listed reference models when the target type belongs to the other
            // family in the checks below.
            if (init_data.flag.bExit_ifChangeFWType && init_data.flag.model_ref != (SOLNEREXModel)(-1))
            {
                if (target_fw[0] == FWType.HEDDF_FW || target_fw[0] == FWType.HEDDF_FW_90)
                {
                    if (init_data.flag.model_ref == SOLNEREXModel.SOLNEREX802 ||
                    init_data.flag.model_ref == SOLNEREXModel.SOLNEREX804 ||
                    init_data.flag.model_ref == SOLNEREXModel.SOLNEREX806 ||
                    init_data.flag.model_ref == SOLNEREXModel.SOLNEREX602 ||
                    init_data.flag.model_ref == SOLNEREXModel.SOLNEREX608 ||
                    init_data.flag.model_ref == SOLNEREXModel.SOLNEREX610)
                    {
                        ret_val = ErrorLog.UPDATEFW_NEEDCHANGEFW; goto done;
                    }
                }
                if (target_fw[0] == FWType.HEDDH_FW || target_fw[0] == FWType.HEDDH_FW_90)
                {
                    if (init_data.flag.model_ref == SOLNEREXModel.SOLNEREX800 ||
                    init_data.flag.model_ref == SOLNEREXModel.SOLNEREX600)
                    {
                        ret_val = ErrorLog.UPDATEFW_NEEDCHANGEFW; goto done;
                    }
                }
            }
            if (init_data.flag.bExit_ifReset && isCustomized)
            {
                ret_val = ErrorLog.UPDATEFW_NEEDRESET; goto done;
            }



            // Skip rules apply only to non-customizing updates on devices that are not in rescue.
            // Example: device at 450 with file at 450 is skipped by both rules; device at 460 with
            // file at 450 is skipped by OnlyUpgrade but updated by ifVerDifferent.
            if (init_data.flag.bOnlyUpgrade != UpdateFW_UpgradeRuleEnum.Nope && !isCustomized)
            {
                if (init_data.flag.bOnlyUpgrade == UpdateFW_UpgradeRuleEnum.OnlyUpgrade && !device.IsInRescueMode && device.devinfo.fwInfo.target[0].rev >= vers.Revision)
                {
                    ret_val = ErrorLog.SKIP; goto done;
                }
                if (init_data.flag.bOnlyUpgrade == UpdateFW_UpgradeRuleEnum.ifVerDifferent && !device.IsInRescueMode && device.devinfo.fwInfo.target[0].rev == vers.Revision)
                {
                    ret_val = ErrorLog.SKIP; goto done;
                }
            }

            // A customizing update needs confirmation: export/import mode 1 hands over to the
            // export-first update and this call returns SKIP, mode 2 goes on without asking, and
            // otherwise the user must press OK.
            if (isCustomized && init_data.flag.bShowWarning)
            {
                if (init_data.flag.autoExportImport > 0)
                {
                    if (init_data.flag.autoExportImport == 1) // export import from factory
                    {
                        // move ahead with the specific procedure
                        device.StateMachine_UpdateFirmware_wExport_Init(init_data.flag, init_data.filename, ref_hWnd, retstate.opcode, retstate.state, retstate.dev);
                        ret_val = ErrorLog.SKIP;
                        goto done;
                    }
                    else if (init_data.flag.autoExportImport == 2) // export import for rescue
                    {
                        // nothing to do, in any case verify will be done in MainWindowTabControl_DeviceInfo.refresh_SOLNEREXService
                    }
                }
                else
                {
                    if (nucore.ShowMessageBox(ref_hWnd, MessageBoxType.Warning, MessageBoxButton.OKCancel, nucore.lang.GetMsg(MsgID.UPDATE_fw_warn1), null, DontShowEnum.NONE, null) != MessageBoxResult.OK)
                    {
                        ret_val = ErrorLog.INTERRUPTEDBYTHEUSER; goto done;
                    }
                }
                // bShowWarning is cleared on the caller's flag object, so a later Init with the
                // same object does not ask again.
                if (flag != null) flag.bShowWarning = false;
            }
            else if (init_data.flag.autoExportImport == 1)  // export import for factory
            {
                // move out from export import for factory
                init_data.flag.autoExportImport = 0;
            }
            if (init_data.flag.bShowWaitBar)
            {
                init_data.flag.hWaitBar.IsEnabled = true;
                init_data.flag.hWaitBar.IsMarquee = true;
                bStopWaitBar = true;
            }


            //check new BoardInfo, check if has to change
            int len_bi = NUMCHSW_MAX_DEPRECATED;
            // Board-info channel count grows with the file version: 8, 16, 32, then
            // NUMCHSW_MAX_DEPRECATED.
            if (version < RevChange._16CHANNEL) { len_bi = 8; }
            else if (version < RevChange._32CHANNEL) { len_bi = 16; }
            else if (version < RevChange.NUMCHSW_MAX_OPT) { len_bi = 32; }
            ErrorUpdateFW retval = device.VerifyHeader(version, len_bi, tmp_bytes, pos);
            if (retval != ErrorUpdateFW.SUCCESS)
            {
                // VerifyHeader codes are shifted into the ErrorLog range that starts at 0x1100;
                // for example code 3 becomes 0x1103.
                ret_val = (ErrorLog)(0x1100 + (int)retval);
                // because device.VerifyHeader doesn't open any windows, then it returns an errors also if PAC file correct
                // we prevent that the subsequent refresh_service close the Update Firmware windows
                flag.bShowWarning = true;
                goto done;
            }

            // Board info sits at a fixed position, not at pos: 4100 for current files (plus 8 with
            // the second magic text), replaced by 304 or 604 for older layouts, whose block sizes
            // are 500 or 1000 instead of 4096.
            pos = 4100;
            if (bUpdate_wARM) pos += 8; // skip the word ARM attached at the end of the initial pkt
            if (version < RevChange._16CHANNEL) pos = 304; // patch to read right info
            else if (version < RevChange.AMPLI_PINAUX) pos = 604; // for DIMITE and old DIAMANTE
            int boardinfo_size = 4096;
            if (version < RevChange._16CHANNEL) boardinfo_size = 500;
            else if (version < RevChange.AMPLI_PINAUX) boardinfo_size = 1000;
            // The comparison is done in long, so a large position plus size cannot overflow before
            // the check.
            if ((long)pos + boardinfo_size > filelen) { ret_val = ErrorLog.LOADINGFILE; goto done; }
            // The block is reordered in place before parsing, the same treatment that
            // ParseAndSendFirmwareData gives to image regions.
            Utility.ForwardBytes(tmp_bytes, pos, boardinfo_size);
            Utility.ForwardBits(tmp_bytes, pos, boardinfo_size);

            BoardInfo new_boardinfo = new BoardInfo();

            //patch for avoid avaraging in BoardInfo
            ushort[] lic_array = new ushort[13];
            // The licence words keep this fill unless FromBytes parses a file from LICENCE or
            // later.
            for (int i = 0; i < 13; i++) { lic_array[i] = 0xaaaa; }

            // LoadBoardInfoOldData handles older board-info layouts; the current format is parsed
            // only when it declines.
            if (!device.LoadBoardInfoOldData((uint)version, ref new_boardinfo, tmp_bytes, pos))
            {
                new_boardinfo.FromBytes((uint)version, tmp_bytes, pos);
                if (version >= RevChange.LICENCE)
                {
                    //aggiunto licence
                    for (int i = 0; i < lic_array.Length; i++)
                    {
                        // The 13 licence words are the last 26 bytes of the block; with pos 4100
                        // and size 4096, word 0 is at 8170 and word 12 at 8194.
                        int tmp_iter = pos + boardinfo_size - 2 * lic_array.Length + 2 * i;
                        lic_array[i] = BitConverter.ToUInt16(tmp_bytes, tmp_iter);
                    }
                }
            }

            // HWFix_Revision: Check_n_setfix asks the server and takes its answer when it differs
            // from the device (an answer that cannot be parsed gives -1); Nope keeps the device's
            // value; any other setting keeps the value from the file.
            if (flag.CheckHWFix == UpdateFW_CheckHWFixEnum.Check_n_setfix)
            {
                if (nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, ref_hWnd, true))
                {
                    byte[] server_def_obj = null;

                    string SN_string = string.Empty;
                    CreateSNString(device.SN, ref SN_string, true);

                    string answ_str = string.Empty;
                    object[] search_obj = { SN_string };
                    nucore.PostServer(ref_hWnd, true, ServerMsgType.GetHWFix_Ext, search_obj, ref answ_str, ref server_def_obj);
                    int tmp_int = -1;
                    try { tmp_int = Convert.ToInt32(answ_str); }
                    catch { }
                    // A server answer equal to the device's value leaves the value read from the
                    // file unchanged.
                    if (tmp_int != device.devinfo.boardInfo.HWFix_Revision) { new_boardinfo.HWFix_Revision = tmp_int; }
                }
                else
                {
                    nucore.ShowMessageBox(ref_hWnd, MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.SERVER_NO_CONNECTION));
                }
            }
            else if (flag.CheckHWFix == UpdateFW_CheckHWFixEnum.Nope)
            {
                new_boardinfo.HWFix_Revision = device.devinfo.boardInfo.HWFix_Revision;
            }

            //check licence
            bool bChangeBoardInfo = false;

            // Decides from the new board info and the licence words whether the device board info
            // must be rewritten.
            bChangeBoardInfo = device.CreateNewBoardInfo(len_bi, new_boardinfo, lic_array);

            // Images follow the board-info block in the order dsp0, micro0, dsp1, micro1. Example:
            // pos 8196 with dsp0 1000 and micro0 500 gives dsp_offset[0] 8196, micro_offset[0]
            // 9196, and 9696 for both slot-1 offsets when slot 1 is empty.
            pos += boardinfo_size;
            long end_pos = pos;
            for (int i = 0; i < 2; i++)
            {
                // Negative lengths, and a total that runs past the buffer end, are rejected before
                // any offset is used; the sum is computed in long.
                if (init_data.dsp_len[i] < 0 || init_data.micro_len[i] < 0) { ret_val = ErrorLog.LOADINGFILE; goto done; }
                end_pos += (long)init_data.dsp_len[i] + init_data.micro_len[i];
            }
            if (end_pos > filelen) { ret_val = ErrorLog.LOADINGFILE; goto done; }
            int init_pos = pos;
            for (int i = 0; i < 2; i++)
            {
                init_data.dsp_offset[i] = init_pos; init_pos += init_data.dsp_len[i];
                init_data.micro_offset[i] = init_pos; init_pos += init_data.micro_len[i];
            }

            //extract device dedicated to admin
            if (bCustFW)
            {
                // For custom firmware, the bytes after the last image form an exported device;
                // they are written to a temp file behind a device text prefix so that
                // LoadDeviceFromFile can read them.
                string admindev_fname = Path.Combine(Path.GetTempPath(), "adev.dat");
                int dev_ofs = init_pos;
                try
                {
                    FileStream fs = new FileStream(admindev_fname, FileMode.Create, FileAccess.Write);
                    BinaryWriter bw = new BinaryWriter(fs);
                    char[] c_devstr = new char[2 * "NUCOREDEVICE".Length];
                    Utility.String2TCHAR("NUCOREDEVICE", "NUCOREDEVICE".Length, ref c_devstr);
                    bw.Write(c_devstr);
                    bw.Write(tmp_bytes, dev_ofs, filelen - dev_ofs);
                    bw.Close(); fs.Close();

                }
                catch (Exception excp)
                {
                    nucore.logman.OutDebugString(excp.Message, false);
                }

                // With bOnlyExtractAdminDev, Init returns through done with ret_val unchanged and
                // leaves the temp file in place.
                if (flag.bOnlyExtractAdminDev) { goto done; }

                custom_data.device = new DeviceParams(nucore, DeviceGender.Virtual, 0);
                // If the embedded device does not load, the update goes on as a plain one.
                if (nucore.LoadDeviceFromFile(admindev_fname, null, custom_data.device, null, null, 0, true) != ErrorLog.SUCCESS) { bCustFW = false; }
                try { if (File.Exists(admindev_fname)) { File.Delete(admindev_fname); } }
                catch (Exception excp) { nucore.logman.OutDebugString(excp.Message, false); }
                if (bCustFW)
                {
                    // Model name and aux/amplifier pin definitions come from the embedded device;
                    // each copy covers only the pins that both devices have.
                    device.devinfo.boardInfo.model_name = custom_data.device.devinfo.boardInfo.model_name;

                    int num_pins = Math.Min(device.devinfo.boardInfo.pin_aux_ad.Length, custom_data.device.devinfo.boardInfo.pin_aux_ad.Length);
                    for (int i = 0; i < num_pins; i++) { device.devinfo.boardInfo.pin_aux_ad[i].Copy(custom_data.device.devinfo.boardInfo.pin_aux_ad[i]); }
                    num_pins = Math.Min(device.devinfo.boardInfo.pin_aux_in.Length, custom_data.device.devinfo.boardInfo.pin_aux_in.Length);
                    for (int i = 0; i < num_pins; i++) { device.devinfo.boardInfo.pin_aux_in[i].Copy(custom_data.device.devinfo.boardInfo.pin_aux_in[i]); }
                    num_pins = Math.Min(device.devinfo.boardInfo.pin_aux_out.Length, custom_data.device.devinfo.boardInfo.pin_aux_out.Length);
                    for (int i = 0; i < num_pins; i++) { device.devinfo.boardInfo.pin_aux_out[i].Copy(custom_data.device.devinfo.boardInfo.pin_aux_out[i]); }
                    num_pins = Math.Min(device.devinfo.boardInfo.pin_amplifier.Length, custom_data.device.devinfo.boardInfo.pin_amplifier.Length);
                    for (int i = 0; i < num_pins; i++) { device.devinfo.boardInfo.pin_amplifier[i].Copy(custom_data.device.devinfo.boardInfo.pin_amplifier[i]); }

                    //lock functions
                    device.devinfo.security.lock_functions_manlvl.CopyFrom(custom_data.device.devinfo.security.lock_functions_pswdlvl);
                    device.devinfo.security.lock_functions_pswdlvl = new LockStruct();
                }
            }




            base.Init(hWnd, _state, 80000);

            // The remaining results are stored only after every check has passed.
            init_data.bHasMicro = bHasMicro;
            init_data.bootloaderrev_min = bootloaderrev_min;
            init_data.bootloaderrev_max = bootloaderrev_max;
            init_data.bChangeBoardInfo = bChangeBoardInfo;
            custom_data.bIsCustomFW = bCustFW;
            custom_data.bResetMem = bReset;
            init_data.fwtype = type;
            init_data.all_data = tmp_bytes;
            init_data.fwver = vers;


            //going to start
            if (init_data.flag.man_info != null) { init_data.flag.man_info.Status = OpManagerState.RUN; }
            // the firmware stays beside the update in progress until it ends well (recovery from rescue)
            try { if (Path.GetFullPath(filename) != Path.GetFullPath(device.GetTmpBinaryFWFileName())) { File.Copy(filename, device.GetTmpBinaryFWFileName(), true); } }
            catch (Exception excp) { nucore.logman.OutDebugString(excp.Message); }
            // The device is listed in updfw_list and keep-alive is disabled for the whole run; End
            // restores keep-alive only for directly started runs.
            nucore.updfw_list.Add(device);
            device.DisableKeepAlive(true, opcode);
            // Demo devices never reach Process; the timer drives their fake progress.
            if (device.IsDemoDevice) { Process_Demo(0); }
            else { Process(); }
            return ErrorLog.SUCCESS;

        done:
            if (ret_val != ErrorLog.SUCCESS && init_data.flag != null)
            {
                init_data.flag.hWaitBar.StopWaitBar();
            }
            return ret_val;
        }

        //-------
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            // Each call handles one state: it starts a sub-machine or queues a message and
            // returns, or it sets state and calls Process again to jump.
            UpdateFirmwareState nextstate = (UpdateFirmwareState)state;

            switch (nextstate)
            {
                case UpdateFirmwareState.SendLogDev: //send log to device
                    // Only real devices running target firmware new enough to accept the software
                    // log get it; others go straight on.
                    if (device.IsReal && device.FWType != FWType.Bootloader &&
                        device.FWRevision >= GetFWRevChange(RevChange.SWLOGonDEVICE))
                    {
                        byte[] params2 = new byte[8];
                        // The logged opcode is the caller's when this machine runs inside another
                        // one, and its own otherwise.
                        CreateSWLogData_forDSP((int)Opcode.SW_UPDATEFW_START, 0, (int)(retstate.opcode == 0 ? opcode : retstate.opcode), params2);

                        byte[] pktorigin = null;
                        int pktlen = 0;
                        int pktlen_notesc = 0;
                        MsgFactory.Create_SendSWLog(device.Protocol, (Int32)Opcode.SW_UPDATEFW_START, params2, ref pktorigin, ref pktlen, ref pktlen_notesc);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pktorigin, pktlen, pktlen_notesc, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                    {
                        GoToNextStep(null, 0);
                    }
                    break;

                case UpdateFirmwareState.Finalize:    //stop act, sync etc (WAIT_FINALIZE state)
                    // Finalize runs as a sub-machine and resumes at DisableDHCP.
                    if (init_data.flag.bFinlize_atStart) { device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, (int)UpdateFirmwareState.DisableDHCP, device); }
                    else { GoToNextStep(null, 0); }
                    break;

                case UpdateFirmwareState.DisableDHCP:
                    // DisableDHCP does no work in this machine; it only moves on.
                    GoToNextStep(null, 0);
                    break;

                case UpdateFirmwareState.GoToBootloader:  //100% 
                    // Without a microcontroller, the bootloader and board-info steps are skipped
                    // and the image loop starts directly.
                    if (init_data.bHasMicro)
                    {
                        if (init_data.flag.bRestorOnTarget) // switch firmware MINIDRIVER
                        {
                            bool bprev = true; bprev = false;

                            //manual park (the command is sent in SwitchFw)
                            ErrorLog err_log = device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoBootloader, ref_hWnd, true, true, false, true, false, bprev, opcode, (int)UpdateFirmwareState.GoneInBootloader, null);
                            // The switch machine resumes at GoneInBootloader; if it fails to
                            // start, the update ends with its error.
                            if (err_log != ErrorLog.SUCCESS) { End(err_log); break; }
                        }
                        else { GoToNextStep(null, 0); }
                    }
                    else { state = (int)UpdateFirmwareState.InitMultiFWLoop; Process(); }
                    break;

                case UpdateFirmwareState.GoneInBootloader:
                    {
                        bool useNewFw = true;
                        // The device revision is checked against the bootloader window; e.g. with
                        // min 445 and no max, a device reporting 440 is a mismatch.
                        if (init_data.bootloaderrev_min >= 0 && device.FWRevision < init_data.bootloaderrev_min) { useNewFw = false; }
                        if (useNewFw && init_data.bootloaderrev_max >= 0 && device.FWRevision > init_data.bootloaderrev_max) { useNewFw = false; }
                        if (!useNewFw)
                        {
                            // With restore-on-target the device is first switched back to target
                            // firmware, and BootloaderMismatch then reports the error.
                            if (init_data.flag.bRestorOnTarget)
                            {
                                device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoTarget, ref_hWnd, true, true, false, true, false, true, opcode, (int)UpdateFirmwareState.BootloaderMismatch);
                                if (bStopWaitBar) init_data.flag.hWaitBar.StopWaitBar();
                            }
                            else
                            {
                                state = (int)UpdateFirmwareState.BootloaderMismatch;
                                Process();
                            }
                        }
                        else { GoToNextStep(null, 0); }
                    }
                    break;

                case UpdateFirmwareState.SetDeviceBoardInfo:  //100%
                    // Custom firmware always rewrites the board info, because Init replaced the
                    // pins and model name.
                    if (init_data.bChangeBoardInfo || custom_data.bIsCustomFW)
                    {
                        device.StateMachine_SetBoardInfo_Init(SetBoardInfoEnum.All, init_data.bChangeBoardInfo, false, false, null, null, opcode, (int)UpdateFirmwareState.SetLicence);
                    }
                    else { GoToNextStep(null, 0); }
                    break;

                case UpdateFirmwareState.SetLicence:
                    // Licence words 1 to 12 of the device array are sent; word 0 is not.
                    if (init_data.bChangeBoardInfo && device.FWRevision >= GetFWRevChange(RevChange.LICENCE))
                    {
                        byte[] pktorigin = null;
                        int pktlen = 0; int pktlen_notesc = 0;
                        ulong[] licencearray = new ulong[12];
                        Array.Copy(device.devinfo.lic_array, 1, licencearray, 0, 12);
                        MsgFactory.Create_SendLicenceArray(device.Protocol, device.SN, licencearray, 12, ref pktorigin, ref pktlen, ref pktlen_notesc);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pktorigin, pktlen, pktlen_notesc, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else { GoToNextStep(null, 0); }
                    break;

                case UpdateFirmwareState.SwitchUpdateMode: // 100%
                    //init actual_loop
                    loop_fw = new LoopFW();

                    //change state
                    state = (int)UpdateFirmwareState.InitMultiFWLoop; Process();
                    break;

                case UpdateFirmwareState.InitMultiFWLoop: //100%
                    if (bStopWaitBar) init_data.flag.hWaitBar.StopWaitBar();
                    GoToNextStep(null, 0);
                    break;

                case UpdateFirmwareState.SendMicro:  //100%
                    loop_fw.tmp_idxFW = 0;
                    // Types numbered 1000 and above address firmware by index 1 or 2; lower types
                    // use 0.
                    if ((int)init_data.fwtype >= 1000) { loop_fw.tmp_idxFW = loop_fw.iFW + 1; }
                    curr_record_list.Clear();
                    loop_fw.bAsync = true;
                    // The slot's micro image goes first, then its DSP image; an empty part jumps
                    // straight to the next step.
                    if (init_data.bHasMicro && init_data.micro_len[loop_fw.iFW] > 0)
                    {
                        loop_fw.bDSP = false;
                        count_record = 0; init_data.flag.hWaitBar.CurrPhase++;
                        if (init_data.flag.bShowWaitBar)
                        {
                            init_data.flag.hWaitBar.IsWaitBar = false;
                            init_data.flag.hWaitBar.IsMarquee = false;
                            init_data.flag.hWaitBar.IsEnabled = true;
                            bStopWaitBar = true;
                        }
                        // Bad Intel HEX lines or checksums end the update before any record of
                        // this image is queued.
                        ErrorLog err = ParseAndSendFirmwareData(init_data.all_data, init_data.micro_offset[loop_fw.iFW], init_data.micro_len[loop_fw.iFW], device, false, loop_fw.tmp_idxFW, ref curr_record_list);
                        if (err != ErrorLog.SUCCESS) { End(err); break; }
                        // After the records, ReturnSendRecords resumes at SendDSP.
                        sendrecord_exitstate = (int)UpdateFirmwareState.SendDSP;
                        state = (int)UpdateFirmwareState.ReqSendRecords;
                        Process();
                    }
                    else { state = (int)UpdateFirmwareState.SendDSP; Process(); }
                    break;

                case UpdateFirmwareState.SendDSP:  //100%
                    curr_record_list.Clear();
                    if (init_data.dsp_len[loop_fw.iFW] > 0)
                    {
                        loop_fw.bDSP = true;
                        count_record = 0; init_data.flag.hWaitBar.CurrPhase++;
                        if (init_data.flag.bShowWaitBar)
                        {
                            init_data.flag.hWaitBar.IsWaitBar = false;
                            init_data.flag.hWaitBar.IsMarquee = false;
                            init_data.flag.hWaitBar.IsEnabled = true;
                            bStopWaitBar = true;
                        }
                        ErrorLog err = ParseAndSendFirmwareData(init_data.all_data, init_data.dsp_offset[loop_fw.iFW], init_data.dsp_len[loop_fw.iFW], device, true, loop_fw.tmp_idxFW, ref curr_record_list);

                        if (err != ErrorLog.SUCCESS) { End(err); break; }
                        // After the DSP records, ReturnSendRecords resumes at MultiFW_EndLoop.
                        sendrecord_exitstate = (int)UpdateFirmwareState.MultiFW_EndLoop;
                        state = (int)UpdateFirmwareState.ReqSendRecords;
                        Process();
                    }
                    else { state = (int)UpdateFirmwareState.MultiFW_EndLoop; Process(); }
                    break;

                case UpdateFirmwareState.ReqSendRecords: //100%
                    nucore.EnqueueUpdFWRecords(device, opcode, device.IDaddr, loop_fw.bDSP, loop_fw.tmp_idxFW, loop_fw.bAsync, curr_record_list);
                    // Progress is count_record over the record count; for example, with 200
                    // records the 50th run shows 24.5 percent.
                    if (init_data.flag.bShowWaitBar) { init_data.flag.hWaitBar.Value = (double)count_record / (double)curr_record_list.Count * 100; count_record++; }
                    break;

                case UpdateFirmwareState.ReturnSendRecords: //100%
                    // Returns to the exit state that SendMicro or SendDSP stored before queuing.
                    state = sendrecord_exitstate;
                    Process();
                    break;

                case UpdateFirmwareState.MultiFW_EndLoop: //100%
                    loop_fw.iFW++;
                    // At most two passes; after slot 1 the machine leaves the loop.
                    if (loop_fw.iFW < 2) { state = (int)UpdateFirmwareState.SendMicro; Process(); }
                    else { state = (int)UpdateFirmwareState.SwitchUpdateMode_End; Process(); }
                    break;

                case UpdateFirmwareState.SwitchUpdateMode_End: //100%
                    GoToNextStep(null, 0);
                    break;

                case UpdateFirmwareState.ManualReset:
                    // A manual reset restores factory defaults and then resumes at
                    // StartSecondaryFW.
                    if (init_data.flag.bManualReset)
                    {
                        init_data.flag.hWaitBar.CurrPhase++;
                        if (init_data.flag.bShowWaitBar) { init_data.flag.hWaitBar.StartWaitBar(); bStopWaitBar = true; }
                        device.StateMachine_FactoryDef_Init(false, -1, ref_hWnd, ReconnectDevEnum.no, opcode, (int)UpdateFirmwareState.StartSecondaryFW);
                        if (bStopWaitBar) init_data.flag.hWaitBar.StopWaitBar();
                    }
                    else { GoToNextStep(null, 0); }
                    break;

                case UpdateFirmwareState.StartSecondaryFW:
                    // Records the device revision at this point for the streaming decision in
                    // CustomFW_StartStreaming.
                    custom_data.bl_rev = (int)device.FWRevision;
                    // The firmware is switched only for micro devices with no manual reset that
                    // return to target; otherwise the update ends here and the custom steps are
                    // skipped.
                    if (init_data.bHasMicro && !init_data.flag.bManualReset && init_data.flag.bRestorOnTarget)
                    {
                        init_data.flag.hWaitBar.CurrPhase++;
                        if (init_data.flag.bShowWaitBar)
                        {
                            init_data.flag.hWaitBar.IsMarquee = true;
                            init_data.flag.hWaitBar.IsEnabled = true;
                            bStopWaitBar = true;
                        }
                        if (init_data.micro_len[1] > 0)
                        {
                            // With a slot-1 micro image, the device goes to the second firmware
                            // first and then to StartTargetFW.
                            device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoSecondFW, ref_hWnd, true, init_data.flag.bReconnect, true, true, false, true, opcode, (int)UpdateFirmwareState.StartTargetFW);
                        }
                        else
                        {
                            GoToNextStep(null, 0);
                        }
                    }
                    else { state = (int)UpdateFirmwareState.EndSuccess; Process(); }
                    break;

                case UpdateFirmwareState.StartTargetFW:
                    {
                        FWSwitch _fwswitch_type = FWSwitch.gotoTarget;
                        if (init_data.micro_len[1] > 0) { _fwswitch_type = FWSwitch.gotoTarget; }
                        int nextstep = (int)UpdateFirmwareState.CustomFW_CopyDevice;
                        device.StateMachine_SwitchFirmware_Init(
                            _fwswitch_type,
                            ref_hWnd, true, init_data.flag.bReconnect, custom_data.bIsCustomFW, !custom_data.bIsCustomFW, false, true, opcode, nextstep);
                    }
                    break;

                case UpdateFirmwareState.CustomFW_CopyDevice:
                    if (custom_data.bIsCustomFW)
                    {
                        // check modified MM status only for custom fw
                        if (device.devinfo.fwInfo.bFactoryDefaultPreset)
                        {
                            // Copies the embedded device into the real device's current live
                            // memory.
                            nucore.CopyDevice(custom_data.device, device, nucore.CurrLiveMem, false, false, false);
                            GoToNextStep(null, 0);
                        }
                        else
                        {
                            End(ErrorLog.FACTORYPRESET_NOTPRESENT);
                        }
                    }
                    else { state = (int)UpdateFirmwareState.CustomFW_End; Process(); }
                    break;

                case UpdateFirmwareState.CustomFW_StopStreaming:
                    device.DevMsg_StopStreaming(opcode);
                    break;

                case UpdateFirmwareState.CustomFW_EnableFactoryDef:
                    {
                        byte[] pktorigin = null;
                        int pktlen = 0; int pktlen_notesc = 0;
                        MsgFactory.Create_SendEnableCustomDeviceConf(device.Protocol, true, ref pktorigin, ref pktlen, ref pktlen_notesc);
                        // The message enables the custom device configuration before the sync and
                        // save that follow.
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pktorigin, pktlen, pktlen_notesc, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 30000);
                        break;
                    }

                case UpdateFirmwareState.CustomFW_SyncDevice:
                    // The preset target is the current live memory, or NumLiveMem when the
                    // firmware keeps a live-data preset.
                    custom_data.dsp_lv = nucore.CurrLiveMem;
                    if (device.devinfo.fwInfo.bLiveDataPreset) { custom_data.dsp_lv = device.NumLiveMem; }
                    device.StateMachine_SyncPCDev_Init(SyncDevPCMode.mode_Preset, nucore.CurrLiveMem, custom_data.dsp_lv, -1, -1, null, false, opcode, (int)UpdateFirmwareState.CustomFW_SavePreset);
                    break;
                case UpdateFirmwareState.CustomFW_SavePreset:
                    // Saves into preset index num_preset; factory-default configuration is then
                    // disabled again.
                    device.StateMachine_SavePreset_Init(custom_data.dsp_lv, device.devinfo.fwInfo.num_preset, null, null, opcode, (int)UpdateFirmwareState.CustomFW_DisableFactoryDef);
                    break;

                case UpdateFirmwareState.CustomFW_DisableFactoryDef:
                    {
                        byte[] pktorigin = null;
                        int pktlen = 0; int pktlen_notesc = 0;
                        MsgFactory.Create_SendEnableCustomDeviceConf(device.Protocol, false, ref pktorigin, ref pktlen, ref pktlen_notesc);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pktorigin, pktlen, pktlen_notesc, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 30000);
                    }
                    break;

                case UpdateFirmwareState.CustomFW_ResetMem:
                    // With the reset flag, factory defaults are restored; otherwise the device is
                    // switched to target again. Both paths resume at CustomFW_StartStreaming.
                    if (custom_data.bResetMem) { device.StateMachine_FactoryDef_Init(false, -1, ref_hWnd, ReconnectDevEnum.no, opcode, (int)UpdateFirmwareState.CustomFW_StartStreaming); }
                    else
                    {
                        FWSwitch _fwswitch_type = FWSwitch.gotoTarget;
                        if (init_data.micro_len[1] > 0) { _fwswitch_type = FWSwitch.gotoTarget; }
                        device.StateMachine_SwitchFirmware_Init(
                            _fwswitch_type, ref_hWnd, true, init_data.flag.bReconnect, custom_data.bIsCustomFW, true, false, true, opcode, (int)UpdateFirmwareState.CustomFW_StartStreaming);
                    }
                    break;

                case UpdateFirmwareState.CustomFW_StartStreaming:
                    // Streaming restarts only if the revision recorded in StartSecondaryFW was
                    // below MULTIFW and no memory reset was done; otherwise the update ends.
                    if (custom_data.bl_rev < GetFWRevChange(RevChange.MULTIFW) && !custom_data.bResetMem) { device.DevMsg_StartStreaming(opcode); }
                    else { state = (int)UpdateFirmwareState.EndSuccess; Process(); }
                    break;

                case UpdateFirmwareState.CustomFW_End:
                    GoToNextStep(null, 0);
                    break;

                case UpdateFirmwareState.AfterMemReset_FirstEntry:
                    //init
                    idx_pg = 0;

                    // Without export/import mode there is nothing to restore, so this branch ends
                    // with success.
                    if (init_data.flag.autoExportImport == 0) { state = (int)UpdateFirmwareState.AfterMemReset_End; Process(); }
                    else
                    {
                        GoToNextStep(null, 0);
                    }
                    break;

                case UpdateFirmwareState.AfterMemReset_MutePin:
                    if (device.FWRevision >= GetFWRevChange(RevChange.MUTEALLPIN))
                    {
                        byte[] pktorigin = null;
                        int pktlen = 0; int pktlen_notesc = 0;
                        PayloadVerMan subver = PayloadVerMan.Standard;

                        //mute
                        int num_out = 1; bool remute = true;
                        // Each message mutes one page of output pins, with page index idx_pg / 8.
                        MsgFactory.Create_SendAllPinMute(device.Protocol, device.FWRevision, device.count_msg, idx_pg / 8, num_out, remute, ref pktorigin, ref pktlen, ref pktlen_notesc, ref subver);
                        nucore.EnqueueMsg(device, opcode, subver, pktorigin, pktlen, pktlen_notesc, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else { state = (int)UpdateFirmwareState.AfterMemReset_ImportDev; Process(); }
                    break;

                case UpdateFirmwareState.AfterMemReset_MutePin_Endloop:
                    // Advances by NUMCHDSP_MAX_HL pins until all NumPinOut outputs are covered.
                    idx_pg += NUMCHDSP_MAX_HL;
                    if (idx_pg < device.NumPinOut) { state = (int)UpdateFirmwareState.AfterMemReset_MutePin; Process(); }
                    else
                    {
                        GoToNextStep(null, 0);
                    }
                    break;

                case UpdateFirmwareState.AfterMemReset_FinalizeMute:
                    device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, (int)UpdateFirmwareState.AfterMemReset_ImportDev, null);
                    break;

                case UpdateFirmwareState.AfterMemReset_ImportDev:
                    {
                        // Looks for the exported device file; if it is missing and the server is
                        // reachable, the last configuration stored for this serial number is
                        // downloaded into it.
                        string admindev_fname = device.GetTmpExportFileName();

                        //check if file exist otherwise search online
                        if (!File.Exists(admindev_fname))
                        {
                            bool b_server_avail = nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, ref_hWnd, true);
                            if (b_server_avail)
                            {
                                string SN_string = string.Empty;
                                Utility.CreateSNString(device.SN, ref SN_string, true);

                                string server_def_str = String.Empty;
                                byte[] server_def_data = null;

                                object[] search_obj = { SN_string };
                                // The download is tried only after the server confirms that a
                                // stored configuration exists.
                                if (nucore.PostServer(ref_hWnd, b_server_avail, ServerMsgType.ThereIs_ConfLast_Ext, search_obj, ref server_def_str, ref server_def_data) == ErrorLog.SUCCESS)
                                {
                                    if (nucore.PostServer(ref_hWnd, b_server_avail, ServerMsgType.GetDevice_ConfLast_Ext, search_obj, ref server_def_str, ref server_def_data) == ErrorLog.SUCCESS)
                                    {
                                        FileStream fs = null;
                                        BinaryWriter bw = null;
                                        try
                                        {
                                            fs = new FileStream(admindev_fname, FileMode.Create, FileAccess.Write);
                                            if (fs != null)
                                            {
                                                bw = new BinaryWriter(fs);
                                                if (bw != null) { bw.Write(server_def_data); }
                                            }


                                        }
                                        catch (Exception excp)
                                        {
                                            nucore.logman.OutDebugString(excp.Message);
                                        }
                                        try
                                        {
                                            if (bw != null) { bw.Close(); }
                                            if (fs != null) { fs.Close(); }
                                        }
                                        catch (Exception excp)
                                        {
                                            nucore.logman.OutDebugString(excp.Message);
                                        }
                                    }
                                }
                            }
                        }

                        // import from file
                        if (init_data.flag.autoExportImport >= 1 && File.Exists(admindev_fname))
                        {
                            // special workaround for WHI8/16
                            if (bUpdate_wChangeFW)
                            {
                                // With bUpdate_wChangeFW the model is reset, and import, sync and
                                // finalize are skipped, going straight to the name update.
                                device.SetSOLNEREXModel(false);
                                state = (int)UpdateFirmwareState.AfterMemReset_ResetOPFlag;
                                Process();
                            }
                            // the re-identification of the switch back rebuilds the model: the file goes into the rebuilt one
                            else if (device.StateMachine_GetInitInfo_ThenGoTo(opcode, state))
                                break;
                            else
                            {
                                // Reached when no re-identification is started: the device is
                                // marked synced, the file is loaded into it, and sync and finalize
                                // follow.
                                device.devinfo.IsSync = true;
                                List<DeviceParams> dev_list = new List<DeviceParams>();
                                dev_list.Add(device);
                                nucore.LoadDeviceFromFile(admindev_fname, dev_list);
                                GoToNextStep(null, 0);
                            }
                        }
                        else
                        {
                            //if fail jump to normal end
                            state = (int)UpdateFirmwareState.EndSuccess;
                            // With no export file and no download, the update ends as a success
                            // without restoring settings.
                            Process();
                        }
                        break;
                    }

                case UpdateFirmwareState.AfterMemReset_SyncDev:
                    device.SetUnfinalized(false);
                    // Sends the whole imported configuration to the device for the current live
                    // memory.
                    device.StateMachine_SyncPCDev_Init(SyncDevPCMode.mode_All, nucore.CurrLiveMem, nucore.CurrLiveMem, -1, -1, null, false, opcode, (int)UpdateFirmwareState.AfterMemReset_Finalize);
                    break;

                case UpdateFirmwareState.AfterMemReset_Finalize:
                    device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, (int)UpdateFirmwareState.AfterMemReset_ResetOPFlag, null);
                    break;

                case UpdateFirmwareState.AfterMemReset_ResetOPFlag:
                    {
                        byte[] pktorigin = null;
                        int pktlen = 0; int pktlen_notesc = 0;

                        //reset flag by modify the name
                        device.devinfo.Name = device.devinfo.Name.Trim(new char[] { '*' });
                        // The name is sent without leading or trailing '*' characters, and the
                        // stored name is changed as well.
                        MsgFactory.Create_SendBoardIDName(device.Protocol, device.SN, device.IDaddr, device.devinfo.Name.ToCharArray(), ref pktorigin, ref pktlen, ref pktlen_notesc);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, pktorigin, pktlen, pktlen_notesc, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    break;

                case UpdateFirmwareState.AfterMemReset_RestartStreaming:
                    device.DevMsg_StartStreaming(opcode);
                    break;

                case UpdateFirmwareState.AfterMemReset_End:
                    End(ErrorLog.SUCCESS);
                    break;

                case UpdateFirmwareState.BootloaderMismatch:
                    // Any wait bar this machine started is stopped before the modal message.
                    if (bStopWaitBar) init_data.flag.hWaitBar.StopWaitBar();
                    nucore.ShowMessageBox(ref_hWnd, MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.UPDATE_fw_bootloader_mismatch));
                    End(ErrorLog.UPDATEFW_FAILED);
                    break;

                case UpdateFirmwareState.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;

            }

        }

        //-----------

        //private function --------------------
        public override ErrorLog End(ErrorLog err)
        {
            // An opcode of 0 in retstate means the update was started directly rather than by
            // another machine, so only then are the wait bar stopped and keep-alive restored.
            if (retstate.opcode == 0) //user opcode
            {
                if (init_data.flag.hWaitBar != null) init_data.flag.hWaitBar.StopWaitBar();
                device.DisableKeepAlive(false, opcode);
            }
            // The debug line shows the serial number as eight hex digits together with the result.
            string str = "0x" + device.SN.ToString("X8") + " Update FW Exit with " + err.ToString();
            nucore.logman.OutDebugString(str);
            nucore.logman.Log(0x8021, device.SN, (uint)err, init_data.filename);

            if (init_data.flag.man_info != null)
            {
                if (err == ErrorLog.SUCCESS)
                {
                    init_data.flag.man_info.Status = OpManagerState.COMPLETED;
                    init_data.flag.man_info.SetFWInfo(device.devinfo.fwInfo);
                }
                else { init_data.flag.man_info.Status = OpManagerState.INTERRUPTED; }
            }

            //remove temporary update file
            if (err == ErrorLog.SUCCESS)
            {
                // Only a successful update removes the recovery info and the kept firmware and
                // export copies; after a failure they stay for a rescue.
                RemoveTmpUpdateFWFile(device);

                // rimozione del file temporaneo per follow me
                string tempFileName = device.GetTmpExportFileName();
                try { if (File.Exists(tempFileName)) { File.Delete(tempFileName); } }
                catch (Exception excp) { nucore.logman.OutDebugString(excp.Message); }

                // rimozione del file binario del follow me
                tempFileName = device.GetTmpBinaryFWFileName();
                try { if (File.Exists(tempFileName)) { File.Delete(tempFileName); } }
                catch (Exception excp) { nucore.logman.OutDebugString(excp.Message); }
            }
            // The final argument is true unless the caller's opcode is 0xe031.
            nucore.UpdateFirmware_EndOperations(device, err, init_data.flag, init_data.bHasMicro, (retstate.opcode != 0xe031));

            base.End(err);
            // Always returns SUCCESS; the real result goes to UpdateFirmware_EndOperations and
            // base.End.
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Fakes an update in steps driven by Demodev_timer_Tick: step 0 shows the device in rescue
        /// for 2 s, steps 1 and 2 tick every 200 ms for progress, step 3 applies the file's type
        /// and version and waits 2 s, and any other step restores the demo state and ends with
        /// SUCCESS.
        /// </summary>
        void Process_Demo(int step)
        {
            if (step == 0)
            {
                device.devinfo.fwInfo.type = FWType.Bootloader;
                device.devinfo.Gender = DeviceGender.Inconsistent;
                device.devinfo.Inconsistent = InconsistentState.RescueMode;

                demodev_timer.Interval = new System.TimeSpan(0, 0, 2);
                demodev_timer.Start();
            }
            else if (step == 1 || step == 2)
            {
                demodev_timer.Interval = new System.TimeSpan(0, 0, 0, 0, 200);
                demodev_timer.Start();
            }
            else if (step == 3)
            {
                device.devinfo.Gender = DeviceGender.DemoDev;
                device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                device.devinfo.fwInfo.type = init_data.fwtype;
                device.devinfo.fwInfo.version.Major = init_data.fwver.Major;
                device.devinfo.fwInfo.version.Minor = init_data.fwver.Minor;
                device.devinfo.fwInfo.version.Build = init_data.fwver.Build;
                device.devinfo.fwInfo.version.Revision = init_data.fwver.Revision;

                demodev_timer.Interval = new System.TimeSpan(0, 0, 2);
                demodev_timer.Start();
            }
            else
            {
                init_data.flag.bReconnect = false;
                init_data.flag.bRemoveDevice = false;
                device.devinfo.Gender = DeviceGender.DemoDev;
                device.devinfo.Inconsistent = InconsistentState.IsCompatible;
                End(ErrorLog.SUCCESS);
            }
        }
        /// <summary>
        /// Moves the fake phases on from the wait bar: phase 1 goes to 2; in phases 2 and 3 each
        /// tick reports Value + 10 until Value reaches 100 and then moves on; phase 4 finishes.
        /// </summary>
        void Demodev_timer_Tick(object sender, EventArgs e)
        {
            demodev_timer.Stop();
            if (init_data.flag.hWaitBar.CurrPhase == 1)
            {
                init_data.flag.hWaitBar.CurrPhase++;
                init_data.flag.hWaitBar.IsWaitBar = false;
                init_data.flag.hWaitBar.IsMarquee = false;
                init_data.flag.hWaitBar.IsEnabled = true;
                Process_Demo(1);
            }
            else if (init_data.flag.hWaitBar.CurrPhase == 2)
            {
                // Value is only read here; the +10 is sent through OnNotifyProcEvent, so progress
                // depends on that notification updating the bar.
                if (init_data.flag.hWaitBar.Value >= 100)
                {
                    init_data.flag.hWaitBar.CurrPhase++;
                    ProcEventMessage Msg = new ProcEventMessage(device.GetHashCode(), 0);
                    nucore.OnNotifyProcEvent(Msg);
                    Process_Demo(2);
                }
                else
                {
                    ProcEventMessage Msg = new ProcEventMessage(device.GetHashCode(), init_data.flag.hWaitBar.Value + 10);
                    nucore.OnNotifyProcEvent(Msg);
                    demodev_timer.Start();
                }
            }
            else if (init_data.flag.hWaitBar.CurrPhase == 3)
            {
                if (init_data.flag.hWaitBar.Value >= 100)
                {
                    init_data.flag.hWaitBar.CurrPhase++;
                    init_data.flag.hWaitBar.IsMarquee = true;
                    init_data.flag.hWaitBar.IsEnabled = true;
                    ProcEventMessage Msg = new ProcEventMessage(device.GetHashCode(), 0);
                    nucore.OnNotifyProcEvent(Msg);
                    Process_Demo(3);
                }
                else
                {
                    ProcEventMessage Msg = new ProcEventMessage(device.GetHashCode(), init_data.flag.hWaitBar.Value + 10);
                    nucore.OnNotifyProcEvent(Msg);
                    demodev_timer.Start();
                }
            }
            else if (init_data.flag.hWaitBar.CurrPhase == 4)
            {
                Process_Demo(4);
            }
        }

        /// <summary>
        /// Parses only; the records are queued later in ReqSendRecords. The region is reordered in
        /// place, written as text to a temp file, read back one char at a time and split into Intel
        /// HEX lines, and records with valid checksums are appended.
        /// </summary>
        ErrorLog ParseAndSendFirmwareData(byte[] data, int offset, int len, DeviceParams device, bool bDSP, int idxFW, ref List<FWRecordMan> record_list)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            // original data are forwarded in case of 24 bit data word because Target_Firmware_Update start from most significant byte (wrong)
            Utility.ForwardBytes(data, offset, len);
            Utility.ForwardBits(data, offset, len);

            // Each byte becomes one char of the temp text; the file is deleted after reading.
            string tmpFileName = Path.Combine(Path.GetTempPath(), "tmp.dat");
            TextWriter tw = new StreamWriter(tmpFileName);
            if (tw != null)
            {
                char[] c_d = new char[len];
                Array.Copy(data, offset, c_d, 0, len);
                tw.Write(c_d); tw.Close();
            }

            // c holds one line without spaces, nc is its length so far, and bRecord tells whether
            // the line starts with ':'.
            char[] c = new char[256]; int nc = 0, n = 0;
            bool eof = false;
            bool bRecord = false;

            TextReader tr = new StreamReader(tmpFileName);
            if (tr != null)
            {
                while (!eof)
                {
                    int n_read = tr.Read(c, nc, 1);
                    if (n_read <= 0) { eof = true; break; }
                    // Spaces are dropped by not advancing nc, so the next char overwrites them.
                    if (c[nc] != ' ')
                    {
                        if (nc == 0)
                        {
                            bRecord = (c[0] == ':');
                            nc++;
                        }
                        else
                        {
                            // A line ends at '\r' followed by '\n'; lines that do not start with
                            // ':' are discarded.
                            if (c[nc - 1] == '\r' && c[nc] == '\n')
                            {
                                if (bRecord)
                                {
                                    FWRecordMan record = new FWRecordMan();
                                    // Field positions in the line: length at 1, address at 3, type
                                    // at 7, data from 9, and the checksum just before the '\r'.
                                    record.len = Hex2Byte(c, 1);
                                    // A line too short for its declared length, or a length larger
                                    // than the record buffer, fails the whole image.
                                    if (nc < record.len * 2 + 11 || record.len > record.data.Length) { ret = ErrorLog.OPENFILE_CHECKSUM; break; }
                                    record.address = Hex2Short(c, 3);
                                    record.type = Hex2Byte(c, 7);
                                    record.checksum = Hex2Byte(c, nc - 3);

                                    ulong cksum = 0;
                                    // The checksum covers length, both address bytes, type and
                                    // data: the low byte of the two's complement of their sum must
                                    // equal the last byte. Example: :0100000055AA sums 0x01 + 0x55
                                    // = 0x56, and 0x100 - 0x56 = 0xAA.
                                    for (int d = 0; d < record.len + 4; d++)
                                    {
                                        byte b = Hex2Byte(c, d * 2 + 1);
                                        if (d >= 4) record.data[d - 4] = b;
                                        cksum += b;
                                    }
                                    cksum = (~cksum) + 1;
                                    // A bad checksum stops parsing at the end of that line.
                                    if ((cksum & 0xFF) == record.checksum) { record_list.Add(record); }
                                    else { ret = ErrorLog.OPENFILE_CHECKSUM; }
                                }
                                nc = 0; n++;
                                if (ret != ErrorLog.SUCCESS) break;
                            }
                            else
                            {
                                nc += n_read;
                                // A line that reaches 256 chars without an end fails with
                                // OPENFILE_CHECKSUM.
                                if (nc >= c.Length) { ret = ErrorLog.OPENFILE_CHECKSUM; break; }
                            }
                        }
                    }
                }
                tr.Close();
                File.Delete(tmpFileName);
            }

            return ret;
        }


        /// <summary>
        /// Restores type, revision and memory-map revision of both target slots from the per-device
        /// file named by the serial number in sixteen hex digits, and does nothing if the file is
        /// absent; the field order must match CreateTmpUpdateFWFile.
        /// </summary>
        void RecoveyPrevTmpUpdateFWFile(DeviceParams dev)
        {
            string startup_file = Path.Combine(nucore.logman.AppDataFolder, dev.SN.ToString("X16") + ".dat");
            if (!File.Exists(startup_file)) return;
            FileStream fswrite = new FileStream(startup_file, FileMode.Open);
            BinaryReader br = new BinaryReader(fswrite);
            dev.devinfo.fwInfo.target[0].type = (FWType)br.ReadInt32();
            dev.devinfo.fwInfo.target[0].rev = br.ReadUInt32();
            dev.devinfo.fwInfo.target[0].memmap_rev = br.ReadUInt32();
            dev.devinfo.fwInfo.target[1].type = (FWType)br.ReadInt32();
            dev.devinfo.fwInfo.target[1].rev = br.ReadUInt32();
            dev.devinfo.fwInfo.target[1].memmap_rev = br.ReadUInt32();
            br.Close(); fswrite.Close();
        }
        void CreateTmpUpdateFWFile(DeviceParams dev)
        {
            // Writes the same six fields, in the order RecoveyPrevTmpUpdateFWFile reads them,
            // replacing any earlier file.
            FileStream fs = new FileStream(Path.Combine(nucore.logman.AppDataFolder, dev.SN.ToString("X16") + ".dat"), FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write((int)dev.devinfo.fwInfo.target[0].type);
            bw.Write(dev.devinfo.fwInfo.target[0].rev);
            bw.Write(dev.devinfo.fwInfo.target[0].memmap_rev);
            bw.Write((int)dev.devinfo.fwInfo.target[1].type);
            bw.Write(dev.devinfo.fwInfo.target[1].rev);
            bw.Write(dev.devinfo.fwInfo.target[1].memmap_rev);
            bw.Close(); fs.Close();
        }
        // two (four) hex digits of an Intel HEX record from idx
        static byte Hex2Byte(char[] c, int idx)
        {
            // Reads two chars from idx as base 16; for example "7A" gives 122.
            return Convert.ToByte(new string(c, idx, 2), 16);
        }
        static ushort Hex2Short(char[] c, int idx)
        {
            // Reads four chars as base 16; for example "0030" gives 48.
            return Convert.ToUInt16(new string(c, idx, 4), 16);
        }
        void RemoveTmpUpdateFWFile(DeviceParams dev)
        {
            // Deletes the recovery file written by CreateTmpUpdateFWFile; a failed delete is
            // ignored.
            string startup_file = Path.Combine(nucore.logman.AppDataFolder, dev.SN.ToString("X16") + ".dat");
            if (File.Exists(startup_file))
            {
                try { File.Delete(startup_file); }
                catch { }
            }
        }
        //-------

    }
}
