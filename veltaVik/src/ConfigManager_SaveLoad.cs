using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Telerik.Windows;
using Telerik.Windows.Controls;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.ListView;

namespace veltaVik {
    /*
     * The file jobs of the core. Every file starts with its header (Defines.*_HEADER, two bytes a
     * char as NUCoreApp.CheckFileHeader reads it),
     * the revision of the software that wrote it and the manufacturer id:
     *   .dev device file:  the devices' system setup (DeviceParams.SaveSystemSetup), the data of
     *                      every live memory and channel, the hardware presets, the link blocks,
     *                      the configuration date; then the groups the devices use.
     *   .nuc autosave:     the same content for every savable device, written every 30 s while
     *                      something changed, and offered back at the next start.
     *   .solnerex preset:  the groups, then per device the control board state (asterisk
     *                      positions, volumes, neutral flag, balance), the standby parameters, the
     *                      speaker position and the groups of the device's module.
     */
    public partial class NUCoreApp
    {
        /// <summary>
        /// The revision written in the files: the software's, never below the lowest one that the
        /// readers accept for the format.
        /// </summary>
        public int FileRevision
        {
            get { return Math.Max(SWRevision, SWCompVersion.GetSWRevChange(CompVersion.FILEDEVICE, man.ID_Whole)); }
        }

        #region headers
        private void WriteFileHeader(BinaryWriter bw, string header)
        {
            char[] head = null;
            Utility.String2TCHAR(header, header.Length, ref head);
            bw.Write(head);
            bw.Write(FileRevision);
            bw.Write(man.ID_Whole);
        }

        /// <summary>
        /// Checks header, revision and manufacturer; rev receives the file's revision.
        /// </summary>
        private ErrorLog ReadFileHeader(BinaryReader br, string header, CompVersion comp, out int rev)
        {
            rev = 0;
            string head = string.Empty;
            Utility.TCHAR2String(br.ReadChars(2 * header.Length), header.Length, ref head);
            if (head != header)
                return ErrorLog.OPENFILE_HEADER;
            rev = br.ReadInt32();
            int manid = br.ReadInt32();
            if (rev < SWCompVersion.GetSWRevChange(comp, man.ID_Whole) || rev > FileRevision)
                return ErrorLog.OPENFILE_VERSION;
            if (manid != man.ID_Whole)
                return ErrorLog.OPENFILE_MANID;
            return ErrorLog.SUCCESS;
        }
        #endregion

        #region device file
        private void SaveDevices(BinaryWriter bw, string header, List<DeviceParams> list)
        {
            int manid = man.ID_Whole;
            WriteFileHeader(bw, header);
            bw.Write(list.Count);
            List<int> groups = new List<int>();
            foreach (DeviceParams dev in list)
            {
                bw.Write(dev.SN_forSave);
                bw.Write(dev.configID_date.HasValue ? dev.configID_date.Value.Ticks : 0L);
                dev.SaveSystemSetup(bw, manid);
                for (int lv = 0; lv < dev.NumLiveMem; lv++)
                    for (int ch = 0; ch < dev.NumModMax; ch++)
                        dev.SaveLiveMemDataInFile(bw, lv, ch, manid);
                for (int ch = 0; ch < dev.NumModMax; ch++)
                    dev.SaveHWPresetDataInFile(bw, ch, manid);
                dev.SaveLinkBlockInFile(bw);
                for (int ch = 0; ch < dev.NumModIn; ch++)
                {
                    int[] gl = dev.GetGroupList(CurrLiveMem, ch);
                    if (gl != null)
                        groups.AddRange(gl.Where(g => g >= 0 && !groups.Contains(g)));
                }
            }
            List<GroupParams> used = GroupsList.Where(g => groups.Contains(g.ID)).ToList();
            bw.Write(used.Count);
            foreach (GroupParams g in used)
                g.SaveInFile(bw);
        }

        /// <summary>
        /// Reads one device of the file into dev (its setup and data follow the file).
        /// </summary>
        private void LoadDevice(BinaryReader br, int rev, DeviceParams dev)
        {
            int manid = man.ID_Whole;
            long ticks = br.ReadInt64();
            dev.configID_date = (ticks != 0) ? new DateTime(ticks) : (DateTime?)null;
            dev.LoadSystemSetup(br, rev, manid, CommonDef.NUMCHSW_MAX_DEPRECATED);
            for (int lv = 0; lv < dev.NumLiveMem; lv++)
                for (int ch = 0; ch < dev.NumModMax; ch++)
                    dev.LoadLiveMemDataFromFile(rev, manid, br, lv, ch, dev.NumModMax);
            for (int ch = 0; ch < dev.NumModMax; ch++)
                dev.LoadHWPresetDataFromFile(rev, manid, br, ch);
            dev.LoadLinkBlockFromFile(rev, br);
        }

        /// <summary>
        /// Reads the groups that follow the devices: into group_list when given, else into the
        /// group list (a group of the same id takes the file's live memories).
        /// </summary>
        private void LoadGroups(BinaryReader br, int rev, List<GroupParams> group_list)
        {
            int ngroups = br.ReadInt32();
            for (int g = 0; g < ngroups; g++)
            {
                GroupParams a = new GroupParams(man.ID_Whole);
                a.LoadFromFile(br, rev);
                if (group_list != null)
                    group_list.Add(a);
                else
                {
                    CreateGroup(a.ID, a.label, a.color);
                    GroupParams b = GroupsList.First(x => x.ID == a.ID);
                    for (int l = 0; l < a.live.Length && l < b.live.Length; l++)
                        b.CopyFrom(l, a.live[l]);
                }
            }
        }

        /// <summary>
        /// Exports the device with this serial number (.dev). False when it is not in the list or
        /// the file cannot be written.
        /// </summary>
        public bool SaveDeviceInFile(string filename, ulong sn)
        {
            DeviceParams dev = GetDeviceFromSN(sn);
            if (dev == null)
                return false;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    SaveDevices(bw, Defines.FILEDEVICE_HEADER, new List<DeviceParams> { dev });
                    bw.Flush();
                }
                logman.Log((uint)Opcode.SW_SAVEDEVICE, sn, 0, filename);
                return true;
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Imports a .dev file. Each device of the file goes to the device of targets with its
        /// serial number, or, when both hold one device, to that one; target, when given, receives
        /// the file's first device (bCheckSN: the file must name a serial number, the target's if
        /// it has one). The groups of the file join the group list, or group_list when given.
        /// The return is INVALIDMODEL when the file is of another speaker model (its data is
        /// loaded all the same).
        /// </summary>
        public ErrorLog LoadDeviceFromFile(string filename, List<DeviceParams> targets, DeviceParams target = null, Window hWnd = null,
                                           List<GroupParams> group_list = null, int lv = 0, bool bCheckSN = false)
        {
            if (!File.Exists(filename))
                return ErrorLog.FILENOTFOUND;
            ErrorLog ret = ErrorLog.SUCCESS;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fs);
                    int rev;
                    ErrorLog err = ReadFileHeader(br, Defines.FILEDEVICE_HEADER, CompVersion.FILEDEVICE, out rev);
                    if (err != ErrorLog.SUCCESS)
                        return err;
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        ulong sn = br.ReadUInt64();
                        DeviceParams dst = null;
                        if (target != null && i == 0)
                        {
                            if (bCheckSN && (sn == 0 || (target.SN != 0 && target.SN != sn)))
                                return ErrorLog.INVALIDSN;
                            dst = target;
                        }
                        else if (targets != null)
                        {
                            dst = targets.FirstOrDefault(d => d.SN == sn);
                            if (dst == null && targets.Count == 1 && count == 1)
                                dst = targets[0];
                        }
                        if (dst == null)
                            dst = new DeviceParams(this, DeviceGender.Virtual, sn);

                        bool bReal = dst.IsReal;
                        SOLNEREXModel model_before = bReal ? dst.HEDDdevModel : SOLNEREXModel.Unknown;
                        DeviceInfo own = new DeviceInfo();
                        if (bReal)
                            own.CopyIdentityFrom(dst.devinfo);
                        LoadDevice(br, rev, dst);
                        if (bReal)
                        {
                            // the board keeps its own identity (serial number, address, gender, firmware,
                            // licence, locks), the configuration follows the file
                            dst.devinfo.CopyIdentityFrom(own);
                            if (model_before != SOLNEREXModel.Unknown && dst.SetSOLNEREXModel(false) != model_before)
                                ret = ErrorLog.INVALIDMODEL;
                        }
                    }
                    LoadGroups(br, rev, group_list);
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
                return ErrorLog.OPENFILE_LOADDATA;
            }
            logman.Log((uint)Opcode.SW_LOADDEVICE, 0, (uint)ret, filename);
            SetUnsaved();
            if (MainWin != null)
            {
                MainWin.UpdateDeviceList();
                MainWin.UpdateGroupList();
            }
            return ret;
        }

        /// <summary>
        /// The configuration date of the first device of a .dev file (DateTime.MinValue when the
        /// file has none or cannot be read).
        /// </summary>
        public DateTime ReadConfigIDFromFile(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fs);
                    int rev;
                    if (ReadFileHeader(br, Defines.FILEDEVICE_HEADER, CompVersion.FILEDEVICE, out rev) != ErrorLog.SUCCESS || br.ReadInt32() < 1)
                        return DateTime.MinValue;
                    br.ReadUInt64();
                    long ticks = br.ReadInt64();
                    return (ticks != 0) ? new DateTime(ticks) : DateTime.MinValue;
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
                return DateTime.MinValue;
            }
        }
        #endregion

        #region autosave
        /// <summary>
        /// Something changed that the autosave has not written yet.
        /// </summary>
        public void SetUnsaved()
        {
            bUnsaved = true;
        }

        public void PauseAutosave(bool bPause)
        {
            bAutosavePaused = bPause;
        }

        /// <summary>
        /// Every 30 s, on the UI thread: the savable devices and their groups go to autosave.nuc
        /// when something changed.
        /// </summary>
        private void OnAutosaveTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (ui_dispatcher != null && !ui_dispatcher.CheckAccess())
            {
                ui_dispatcher.BeginInvoke(new Action(() => OnAutosaveTimer(sender, e)));
                return;
            }
            if (!bUnsaved || bAutosavePaused || !swsettings.AutoSaveRecovery)
                return;
            List<DeviceParams> list = devices_list.Where(d => d.IsSavable).ToList();
            if (list.Count == 0)
                return;
            try
            {
                using (FileStream fs = new FileStream(autosavefile, FileMode.Create, FileAccess.Write))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    SaveDevices(bw, Defines.FILESETUP_HEADER, list);
                    bw.Flush();
                }
                bUnsaved = false;
            }
            catch (Exception ex)
            {
                logman.OutDebugString(ex.Message);
            }
        }

        /// <summary>
        /// At the first render: an autosave left by a session that did not close offers its
        /// devices back. They come back as they were saved, offline, until a transfer or a new
        /// discovery; declined or restored, the file goes.
        /// </summary>
        public void CheckForAutosaveFile()
        {
            if (!File.Exists(autosavefile))
                return;
            if (swsettings.AutoSaveRecovery &&
                ShowMessageBox(MessageBoxType.Question, MessageBoxButton.YesNo, lang.GetMsg(MsgID.AUTOSAVE_RESTORE)) == MessageBoxResult.Yes)
            {
                ErrorLog err = LoadSetupFile(autosavefile);
                if (err != ErrorLog.SUCCESS)
                    ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, lang.GetMsg(MsgID.ERR_GENERIC_CL), new int[] { (int)err });
            }
            try
            {
                File.Delete(autosavefile);
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
            }
        }

        /// <summary>
        /// Loads a setup (.nuc): every device comes back with its saved gender, offline (not in
        /// sync), and the main window goes offline.
        /// </summary>
        private ErrorLog LoadSetupFile(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fs);
                    int rev;
                    ErrorLog err = ReadFileHeader(br, Defines.FILESETUP_HEADER, CompVersion.FILESETUP, out rev);
                    if (err != ErrorLog.SUCCESS)
                        return err;
                    ClearDevicesList(true);
                    RemoveGroup(-1);
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        ulong sn = br.ReadUInt64();
                        DeviceParams dev = new DeviceParams(this, DeviceGender.Virtual, sn);
                        LoadDevice(br, rev, dev);
                        dev.devinfo.IsSync = false;
                        devices_list.Add(dev);
                    }
                    LoadGroups(br, rev, null);
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
                return ErrorLog.OPENFILE_LOADDATA;
            }
            if (MainWin != null)
            {
                MainWin.SetMainOffline(true);
                MainWin.UpdateDeviceList();
                MainWin.UpdateGroupList();
            }
            SetCurrentDevice(devices_list.FirstOrDefault(d => d.IsSelectable));
            return ErrorLog.SUCCESS;
        }
        #endregion

        #region presets
        /// <summary>
        /// Saves the control board state of every device of the list and the groups (.solnerex).
        /// </summary>
        public ErrorLog SavePresetFile(string filename)
        {
            int manid = man.ID_Whole;
            List<DeviceParams> list = devices_list.Where(d => d.IsSavable).ToList();
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    WriteFileHeader(bw, Defines.FILEVCBPRESET_HEADER);
                    groups_manager.SaveInFile(bw);
                    bw.Write(list.Count);
                    foreach (DeviceParams dev in list)
                    {
                        bw.Write(dev.SN_forSave);
                        Utility.SaveStringInFile(bw, dev.Name, CommonDef.DSPNAME_MAXLEN, false);
                        bw.Write(dev.devinfo.man_prodID);
                        dev.extHWctr.SaveInFile(bw, manid);
                        dev.devinfo.audio_settings.standby.SaveInFile(bw);
                        GenericModuleParam mod = dev.module_input[CurrLiveMem][0];
                        bw.Write(mod.zone_id);
                        bw.Write((int)mod.zone_type);
                        bw.Write((int)mod.zone_xotype);
                        int[] gl = dev.GetGroupList(CurrLiveMem, 0) ?? new int[0];
                        bw.Write(gl.Length);
                        foreach (int g in gl)
                            bw.Write(g);
                    }
                    bw.Flush();
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
                ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, lang.GetMsg(MsgID.EXPORT_FAILED));
                return ErrorLog.SAVINGFILE;
            }
            logman.Log((uint)Opcode.SW_SAVEVCBPRESET, 0, 0, filename);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Loads a preset: mode 1 appends its groups to the list (a group with the same id is
        /// replaced), mode 2 replaces the list. Each device of the preset found in the list by its
        /// serial number takes the control board state, standby, speaker position and groups; the
        /// transfer then sends them. Devices not in the list are skipped.
        /// </summary>
        public ErrorLog LoadPresetFile(int mode, string filename)
        {
            int manid = man.ID_Whole;
            ErrorLog ret = ErrorLog.SUCCESS;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fs);
                    int rev;
                    ret = ReadFileHeader(br, Defines.FILEVCBPRESET_HEADER, CompVersion.FILEPRESET, out rev);
                    if (ret == ErrorLog.SUCCESS)
                    {
                        if (mode == 2)
                            RemoveGroup(-1);
                        groups_manager.LoadFromFile(br, rev, manid);
                        int count = br.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ulong sn = br.ReadUInt64();
                            string name = string.Empty;
                            Utility.LoadStringFromFile(br, ref name, CommonDef.DSPNAME_MAXLEN, false);
                            int model = br.ReadInt32();
                            DeviceParams dev = GetDeviceFromSN(sn);
                            DeviceParams dst = dev ?? new DeviceParams(this, DeviceGender.Virtual, sn);
                            dst.extHWctr.LoadFromFile(br, rev, manid);
                            dst.devinfo.audio_settings.standby.LoadFromFile(br, rev);
                            GenericModuleParam mod = dst.module_input[CurrLiveMem][0];
                            mod.zone_id = br.ReadUInt32();
                            mod.zone_type = (ZoneSideType)br.ReadInt32();
                            mod.zone_xotype = (ZoneXoverType)br.ReadInt32();
                            int ng = br.ReadInt32();
                            int[] gl = dst.GetGroupList(CurrLiveMem, 0);
                            for (int g = 0; g < ng; g++)
                            {
                                int id = br.ReadInt32();
                                if (gl != null && g < gl.Length)
                                    gl[g] = id;
                            }
                            if (dev == null)
                            {
                                dst.Dispose();
                                logman.OutDebugString("Preset: device " + sn.ToString("X16") + " not in the list");
                                continue;
                            }
                            dev.devinfo.Name = name;
                            dev.devinfo.man_prodID = model;
                            dev.extHWctr.bUnsaved = true;
                            dev.devinfo.IsSync = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
                ret = ErrorLog.OPENFILE_LOADDATA;
            }
            if (ret != ErrorLog.SUCCESS)
            {
                ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, lang.GetMsg(MsgID.ERR_GENERIC_CL), new int[] { (int)ret });
                return ret;
            }
            logman.Log((uint)Opcode.SW_LOADVCBPRESET, (uint)mode, 0, filename);
            SetUnsaved();
            if (MainWin != null)
            {
                MainWin.SetMainOffline(true);
                MainWin.UpdateDeviceList();
                MainWin.UpdateGroupList();
                MainWin.UpdateControlBoard();
            }
            return ErrorLog.SUCCESS;
        }
        #endregion
    }
}
