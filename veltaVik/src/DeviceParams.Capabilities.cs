/*
 * Derived views of one device for the rest of the program: serial numbers, firmware revision,
 * protocol and hardware capabilities read from devinfo. Most of these fall back to a fixed value
 * when devinfo is null. A family of predicates classifies the device from Gender and Inconsistent;
 * because Gender falls back to Fake without devinfo, such a device fails every test except IsFake.
 * Operations that act on that state are also here. SetModuleMute and DoubleClickStateManager, with
 * ResolveInconsistentDev, choose what to send or show for the current state. CopyHWPreset,
 * CopyLiveOnHWPreset and CopyParamsFrom copy settings between devices or into hardware presets,
 * clipping every count to what both sides have.
 */
using CommonDefLibrary;
using Shared;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        /// <summary>
        /// dir 0 reads the input codec table and dir 1 the output one. The method returns -1
        /// without devinfo, on firmware older than the CODEC_VOLTREF revision, for any other dir,
        /// or when ch is not below the pin count.
        /// </summary>
        public double GetCodecReferenceLevel(int ch, int dir)
        {
            if (devinfo == null) return -1;
            if (devinfo.fwInfo.version.Revision < CommonDef.GetFWRevChange(RevChange.CODEC_VOLTREF)) return -1;
            if (dir == 0 && ch < NumPinIn)
                return devinfo.fwInfo.incodec_ref[ch].volt_ref;
            else if (dir == 1 && ch < NumPinOut)
                return devinfo.fwInfo.outcodec_ref[ch].volt_ref;
            return -1;
        }

        public ulong SN
        {
            get
            {
                if (devinfo == null) return 0;
                return devinfo.boardInfo.SN;
            }
        }

        /// <summary>
        /// A virtual device made from a real one saves under that real serial number;
        /// virtual_from_realSN = 0 means there is no such origin, so the device's own board serial
        /// is used.
        /// </summary>
        public ulong SN_forSave
        {
            get
            {
                if (devinfo == null) return 0;
                if (IsVirtual && virtual_from_realSN!=0)
                    return virtual_from_realSN;
                else
                    return devinfo.boardInfo.SN;
            }
        }

        /// <summary>
        /// Any board version above 0 counts as a daughter board; 0 or less means there is none.
        /// </summary>
        public bool HasDaughterBoard
        {
            get
            {
                if (devinfo == null) return false;
                return devinfo.boardInfo.BoardVer > 0;
            }
        }
        public uint FWRevision
        {
            get
            {
                if (devinfo == null) return 0;
                return devinfo.fwInfo.version.Revision;
            }
        }
        public int NumLiveMem
        {
            get
            {
                if (devinfo == null) return 0;
                return devinfo.fwInfo.num_livemem;
            }
        }

        public bool IsCurrent
        {
            get
            {
                return bCurrent;
            }
            set
            {
                if (bCurrent != value)
                {
                    bCurrent = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsCurrent"));
                }
            }
        }

        public bool IsMouseSelected
        {
            get { return bMouseSelected; }
            set
            {
                if (bMouseSelected != value)
                {
                    bMouseSelected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsMouseSelected"));
                }
            }
        }

        public bool IsValidated
        {
            get
            {
                return bValidated;
            }
            set
            {
                if (bValidated != value)
                {
                    bValidated = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsValidated"));
                }
            }
        }

        public bool IsStreaming
        {
            get
            {
                if (devinfo == null) return false;
                return devinfo.state.bStreaming;
            }
        }

        public bool HasBluetooth
        {
            get
            {
                if (devinfo == null) return false;
                // Both a Bluetooth model above 0 and the nullable bBluetooth flag set to true are
                // required; a null flag counts as no Bluetooth.
                if (devinfo.boardInfo.BTModel > 0 &&
                    devinfo.boardInfo.comm_interface.bBluetooth != null && devinfo.boardInfo.comm_interface.bBluetooth == true)
                    return true;
                return false;
            }
        }

        public bool HasGPIO
        {
            get
            {
                if (devinfo == null) return false;
                // Scans a fixed 32 entries, so pin_gpio must hold at least 32. Any pin not None or
                // NotDef is enough.
                for (int i = 0; i < 32; i++)
                {
                    if (devinfo.boardInfo.pin_gpio[i] != GPIOType.None && devinfo.boardInfo.pin_gpio[i] != GPIOType.NotDef)
                        return true;
                }
                return false;
            }
        }

        public bool HasDante
        {
            get
            {

                // Has no devinfo check. It asks nucore about each input pin, then each output pin,
                // and stops at the first Dante channel.
                for (int i = 0; i < NumPinIn; i++)
                    if (nucore.IsDanteChannel(this, 0, i))
                        return true;

                for (int i = 0; i < NumPinOut; i++)
                    if (nucore.IsDanteChannel(this, 1, i))
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Returns the first Dante pin for dir 0 (input) or 1 (output) and caches it. The cache
        /// stays -1 until a Dante pin is found, so a device without one is rescanned on every call.
        /// Any other dir returns NumPinMax. Example: if only input pin 4 is Dante, the first call
        /// returns 4 and later calls return 4 without scanning.
        /// </summary>
        public int PinDante0(int dir)
        {
            if (dir == 0)
            {
                if (pinInDante0 == -1)
                {
                    for (int i = 0; i < NumPinIn; i++)
                    {
                        if (nucore.IsDanteChannel(this, dir, i))
                        {
                            pinInDante0 = i;
                            break;
                        }
                    }
                }
                return pinInDante0;
            }
            else if (dir == 1)
            {
                if (pinOutDante0 == -1)
                {
                    for (int i = 0; i < NumPinOut; i++)
                    {
                        if (nucore.IsDanteChannel(this, dir, i))
                        {
                            pinOutDante0 = i;
                            break;
                        }
                    }
                }
                return pinOutDante0;
            }
            else
                return NumPinMax;
        }

        public bool HasThermalMonitor
        {
            get
            {
                if (devinfo == null) return false;
                bool b = devinfo.fwInfo.available_thermalMonitor;

                // Firmware that lacks the flag still counts as having the monitor when its
                // revision is older than the AVTHERMMALMONITOR change and the board is DMAT32.
                if (!b && FWRevision < CommonDef.GetFWRevChange(RevChange.AVTHERMMALMONITOR) &&
                    devinfo.fwInfo.IsDMAT32)
                    b = true;

                return b;
            }
        }

        public bool CanUseSpeakerPreset()
        {
            return false;
        }

        public bool HasSpeakerBlock(int ch)
        {
            // With ch = -1 it reports whether any output module has a speaker assigned (speakerID
            // other than UInt32.MaxValue). These params are read from nucore.CurrentDevice at the
            // current live memory.
            if (ch == -1)
            {
                for (int i = 0; i < NumModOut; i++)
                {
                    SpeakerBlockChannelParams sp_params = nucore.CurrentDevice.GetCurrentParams(nucore.CurrLiveMem, i, ApplicationTab.speaker) as SpeakerBlockChannelParams;
                    if (sp_params != null && sp_params.speakerID != UInt32.MaxValue)
                        return true;
                }
                return false;
            }

            // For one channel the answer comes from the main window's speaker block view on the
            // speaker tab.
            return nucore.MainWin.GetSpeakerBlockView(ch, ApplicationTab.speaker);
        }

        /// <summary>
        /// Returns false when the crossover map is missing, when band 0 has no output, or when any
        /// assigned band's output lacks a speaker block view on the xover tab. Unassigned bands
        /// after the first are skipped. Example: band_outch {2, -1, 5} checks outputs 2 and 5 only.
        /// </summary>
        public bool HasAllBand_wSpeakerBlock(int lv, int xo_ch)
        {
            XoverMap xo_params = GetXoOutMap(lv, xo_ch);
            if (xo_params == null)
                return false;

            bool b = true;

            for (int i = 0; i < xo_params.band_outch.Length; i++)
            {
                int out_ch = xo_params.band_outch[i];

                if (i == 0 && out_ch < 0)
                {
                    b = false;
                    break;
                }

                if (out_ch >= 0 && !nucore.MainWin.GetSpeakerBlockView(out_ch, ApplicationTab.xover))
                {
                    b = false;
                    break;
                }
            }
            return b;
        }

        public ProtocolTypeMan Protocol
        {
            get
            {
                if (devinfo == null) return ProtocolTypeMan.Standard;
                // The high-level protocol is used only when the firmware reports support for it;
                // otherwise, and without devinfo, Standard is used.
                if (devinfo.fwInfo.available_HLProtocol)
                    return ProtocolTypeMan.HighLevel;
                return ProtocolTypeMan.Standard;
            }
        }

        public DeviceGender Gender
        {
            get
            {
                if (devinfo == null) return DeviceGender.Fake;
                return devinfo.Gender;
            }
        }

        public InconsistentState Inconsistent
        {
            get
            {
                if (devinfo == null) return InconsistentState.IsCompatible;
                return devinfo.Inconsistent;
            }
        }

        public bool IsReal
        {
            get
            {
                // Demo devices count as real here, so IsReal_or_Virtual, IsSavable and
                // IsPhysicalDev include them.
                if (Gender != DeviceGender.Real && Gender != DeviceGender.DemoDev)
                    return false;
                return true;
            }
        }

        public bool IsPhysicalDev
        {
            get
            {
                return IsReal || IsInStandBy || IsInRescueMode;
            }
        }

        public bool IsVirtual
        {
            get
            {
                if (Gender != DeviceGender.Virtual)
                    return false;
                return true;
            }
        }

        public bool IsFake
        {
            get
            {
                if (Gender != DeviceGender.Fake)
                    return false;
                return true;
            }
        }

        public bool IsAdminDevice
        {
            get
            {
                if (Gender != DeviceGender.AdminDevice)
                    return false;
                return true;
            }
        }

        public bool IsDemoDevice
        {
            get
            {
                if (Gender != DeviceGender.DemoDev)
                    return false;
                return true;
            }
        }

        public bool IsReal_or_Fast
        {
            get
            {
                // True for a Real device (not a demo) or for one that is inconsistent only because
                // it was found by fast discovery.
                if (Gender != DeviceGender.Real &&
                    !(Gender == DeviceGender.Inconsistent && Inconsistent == InconsistentState.FastDiscovery)
                    )
                    return false;
                return true;
            }
        }

        public bool IsFast
        {
            get
            {
                if (Gender != DeviceGender.Inconsistent || Inconsistent != InconsistentState.FastDiscovery)
                    return false;
                return true;
            }
        }

        public bool IsReal_or_Virtual
        {
            get { return IsVirtual || IsReal; }
        }

        public bool IsReal_or_Admin
        {
            get { return IsAdminDevice || IsReal; }
        }

        public bool IsVirtual_or_Admin
        {
            get { return IsAdminDevice || IsVirtual; }
        }

        public bool IsNotPhysicalDev
        {
            // A demo device is true here and also in IsPhysicalDev, so the two are not opposites.
            get { return IsAdminDevice || IsVirtual || IsDemoDevice; }
        }

        public bool IsIncompatible
        {
            get
            {
                if (Gender != DeviceGender.Inconsistent)
                    return false;
                return true;
            }
        }

        public bool IsOnline
        {
            get
            {
                // Virtual and admin devices always count as online; any other device needs devinfo
                // and its IsSync flag.
                return Gender == DeviceGender.Virtual ||
                        Gender == DeviceGender.AdminDevice ||
                        (devinfo != null && devinfo.IsSync);
            }
        }

        public bool IsSavable
        {
            get { return IsReal || IsVirtual || IsConnectionLost; }
        }

        public bool IsInRescueMode
        {
            get
            {
                // A Bootloader firmware type counts as rescue mode whatever Gender and
                // Inconsistent hold. Otherwise the device must be Inconsistent/RescueMode.
                if (Gender != DeviceGender.Inconsistent || Inconsistent != InconsistentState.RescueMode)
                    if (FWType != FWType.Bootloader)
                        return false;
                return true;
            }
        }

        public bool IsInNeedUpdateState
        {
            get
            {
                if (Gender != DeviceGender.Inconsistent || (Inconsistent != InconsistentState.UPDATE_BOOT && Inconsistent != InconsistentState.FWVerOutDate))
                    return false;
                return true;
            }
        }

        public bool IsInStandBy
        {
            get
            {
                if (Gender != DeviceGender.Inconsistent || Inconsistent != InconsistentState.StandBy)
                    return false;
                return true;
            }
        }

        public bool IsInProtection
        {
            get
            {
                if (Gender != DeviceGender.Inconsistent || Inconsistent != InconsistentState.Protection)
                    return false;
                return true;
            }
        }

        public bool IsConnectionLost
        {
            get
            {
                if (Gender != DeviceGender.Inconsistent || Inconsistent != InconsistentState.ConnectionLost)
                    return false;
                return true;
            }
        }

        public bool HasZonesMan(bool bEvalLock = true)
        {
            // With bEvalLock, a fully locked zone manager hides the feature. Otherwise only the
            // FWTYPE_2626, 2727, 2727_42 and 3131 firmware types have it.
            if (bEvalLock && GetLockFuncts(false).features.zoneManager == LockType.FullLocked)
                return false;
            if (FWType != FWType.FWTYPE_2626 && FWType != FWType.FWTYPE_2727 && FWType != FWType.FWTYPE_2727_42 &&
                FWType !=FWType.FWTYPE_3131)
                return false;
            return true;
        }

        public bool IsSelectable
        {
            get
            {
                // Real, demo, virtual, rescue-mode and standby devices are selectable. So are
                // inconsistent ones whose problem is firmware, boot loader or hardware, presumably
                // so they can be repaired.
                return IsReal_or_Virtual || IsInRescueMode || IsInStandBy ||
                    (IsIncompatible && (Inconsistent == InconsistentState.UPDATE_BOOT || Inconsistent == InconsistentState.FWVerOutDate ||
                            Inconsistent == InconsistentState.WRONG_BOOT || Inconsistent == InconsistentState.WRONG_FW || // 29/01/2019 - Possiamo selezionare anche dispositivi non connessi se wrong
                            Inconsistent == InconsistentState.WRONG_HW));
            }
        }

        /// <summary>
        /// Plain backing field; unlike IsCurrent it raises no PropertyChanged.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return bSelected;
            }
            set
            {
                bSelected = value;
            }
        }

        public bool IsFinalized
        {
            get
            {
                return IsVirtual_or_Admin || (devinfo != null && devinfo.bFinalized);
            }
        }

        public bool IsBusy
        {
            get
            {
                if (Gender != DeviceGender.Inconsistent || Inconsistent != InconsistentState.TCPBusy)
                    return false;
                return true;
            }
        }

        public int IDaddr
        {
            get
            {
                if (devinfo == null) return 0;
                return devinfo.comm_info.ID;
            }
        }

        public bool ThereIsStateMachineON
        {
            get
            {
                bool b = false;

                // Any state machine in sm_list with an opcode above 0 counts as running.
                foreach (DataManager.StateMachine.StateMachineManager sm in sm_list)
                    if (sm.opcode > 0)
                    {
                        b = true;
                        break;
                    }
                return b;
            }
        }

        public int PERCEPT_FIRLEN  //numero puntini di grafica per la Fir
        {
            get
            {
                // One point per filter tap: fir_ordermax 1023 gives 1024, the same value used when
                // devinfo is null.
                if (devinfo == null) return 1024;
                return devinfo.fwInfo.fir_ordermax + 1;
            }
        }

        public void SetDefaultWorkspacePosition()
        {
            if (devinfo == null) return;

            // A stored position is kept only if both coordinates are nonzero; a 0 in either one
            // makes the device get a default position.
            if (devinfo.PositionLeft != 0 && devinfo.PositionTop != 0)
                return;

            double w1 = 250;
            double h1 = 200;
            double space = 10;
            double zero = 10;
            const int COLUMNS = 8;

            double[] width = new double[COLUMNS];
            int i = 0;
            foreach (DeviceParams dp in nucore.devices_list)
            {
                // Devices are laid out in 8 columns by their index in nucore.devices_list.
                int row = i / COLUMNS; //where i get to new line
                int col = i % COLUMNS; //where i get to new column

                if (dp == this)
                {
                    double height = h1;
                    // Each cell is 260 wide and 210 high, starting at 10. Example: index 9 gives
                    // row 1, column 1, so left 270 and top 220. A device missing from the list
                    // gets no position.
                    devinfo.PositionLeft = zero + col * (w1 + space);
                    devinfo.PositionTop = zero + row * (height + zero);
                    return;
                }
                else
                {
                    double height = 0;
                    Utility.GetWorkspaceElementDim(dp.NumPinModMax, ref height, ref width[col]);
                }
                i++;
            }
        }

        public void SetModuleMute(int direction, int ch, bool bMute)
        {
            // A locked mute shows the locked-function message. A failed rights check returns
            // silently. Both return before anything is changed.
            if (GetLockFuncts(false).features.muteCh != LockType.Unlocked)
            {
                nucore.ShowMessageBoxLockedFunction(null);
                return;
            }
            if (CheckDeviceRights() != RightsCheckEnum.OK)
                return;

            int lv = nucore.CurrLiveMem;
            // The current live memory is used. Input modules take direction 0 with ch below
            // NumModIn; every other call goes to the output branch if ch is below NumModOut.
            if (direction == 0 && ch < NumModIn)
            {
                if (bMute != module_input[lv][ch].bMute)
                {
                    module_input[lv][ch].bMute = bMute;
                    DevMsg_SendCurrentInModuleSettings(lv, ch);
                }
            }
            else if (ch < NumModOut)
            {
                if (bMute != module_output[lv][ch].bMute)
                {
                    module_output[lv][ch].bMute = bMute;
                    DevMsg_SendCurrentOutModuleSettings(lv, false);
                }
            }

            nucore.MainWin.UpdateDataTable(this, direction == 0 ? ApplicationTab.allinput : ApplicationTab.alloutput, ch);
            
            nucore.MainWin.UpdateGUI_onModuleMuteChange(this, nucore.CurrTab, direction, ch);
        }

        public void DoubleClickStateManager()
        {
            if (devinfo == null) return;
            // A lost connection triggers a reconnect on the default port. Any state other than
            // inconsistent or rescue shows a marquee wait bar and rediscovers the device by serial
            // number. Inconsistent and rescue devices go to ResolveInconsistentDev.
            if (devinfo.StateIcon == DeviceStateIcon.ConnectionLost || devinfo.StateIcon == DeviceStateIcon.ConnectionLost)
            {
                nucore.DevMsg_ConnectDevice(SN, devinfo.comm_info.Address, CommonDef.DEFAULT_DEVPORT_COMM, Name, 1, this, 0, false, true, true);
            }
            else if (devinfo.StateIcon != DeviceStateIcon.Inconsistent && devinfo.StateIcon != DeviceStateIcon.RescueMode)
            {
                WaitingParamsInterface w = new WaitingParamsInterface(nucore.MainWin, this);
                w.IsEnabled = true;
                w.IsMarquee = true;
                nucore.MainWin.NotifyWaitBar(this, w);
                nucore.DiscoveryDevice(DiscoveryMode.bySN, SN, false/*SyncGUI*/);
            }
            else
                ResolveInconsistentDev();
        }

        /// <summary>
        /// Picks an action for the current Inconsistent value and returns true if one applied.
        /// StandBy, Protection, IsCompatible and any state not listed return false with nothing
        /// done.
        /// </summary>
        public bool ResolveInconsistentDev()
        {
            if (Inconsistent == InconsistentState.UPDATE_BOOT || Inconsistent == InconsistentState.FWVerOutDate ||
                Inconsistent == InconsistentState.WRONG_FW || Inconsistent == InconsistentState.RescueMode)
            {
                // Firmware and rescue states open the admin settings when admin data is loaded,
                // and the firmware updater otherwise.
                if (nucore.admin.IsLoaded)
                    nucore.MainWin.ShowAdminSettings(this);
                else
                    nucore.UpdateFirmware(nucore.MainWin, this);
                
                return true;
            }
            else if (Inconsistent == InconsistentState.ID) //FIRMWARE CHECKREV
            {
                //automatic resolve firmware-conflict
                nucore.sm_ResolvesConflicts.Init(null, new DataManager.StateMachine.StateMachineReturnState(0, 0, null));
                return true;
            }
            else if (Inconsistent == InconsistentState.IPduplicate) //HARDWARE CHECKREV
            {
                nucore.MainWin.ShowDeviceGeneralSettings(this, true);
                return true;
            }
            else if (Inconsistent == InconsistentState.ConnectionLost)
            {
                StateMachine_ReconnectDevice_Init(true, false, 0, 0, null);
                return true;
            }
            else if (Inconsistent == InconsistentState.PENDING_PASSWORD)
            {
                nucore.MainWin.ShowDeviceGeneralSettings(this, true);
                return true;
            }
            else if (Inconsistent == InconsistentState.FastDiscovery || Inconsistent == InconsistentState.TCPBusy)
            {
                StateMachine_FastDiscovery_Init(0, 0, null);
                return true;
            }
            else if (Inconsistent == InconsistentState.WRONG_HW || Inconsistent == InconsistentState.WRONG_BOOT)
            {
                // Only after the user answers Yes, the standby command is sent for this device,
                // with the serial argument 0.
                if (nucore.ShowMessageBox(MessageBoxType.Question, MessageBoxButton.YesNo, nucore.lang.GetMsg(MsgID.STANDBY_EXITQUESTION)) == MessageBoxResult.Yes)
                    nucore.DSPSendCommand(0, false, (int)Opcode.STATEMACHINE_GOTOSTANDBY, 0, 0, 2, 0, this);
                return true;
            }
            return false;
        }

        //24/10/2019 - MAPPING Copy to others devices the HW (in this case) preset on the current occupied position
        public void CopyHWPreset(DeviceParams srcdev, int srcch, ApplicationTab srctab, int dstch, ApplicationTab dsttab)
        {
            foreach (GenericBlockParams b in block_list)
            {
                // A specific dsttab copies into the first matching block only and returns.
                // ApplicationTab.all copies into every block, each from the source's preset for
                // the same tab when srctab is also all.
                if (b.my_tab == dsttab || dsttab == ApplicationTab.all)
                {
                    ApplicationTab t = srctab;
                    if (t == ApplicationTab.all)
                        t = b.my_tab;
                    b.CopyHWPreset(dstch, srcdev.GetAllHWPreset(srcch, t));
                    if (dsttab != ApplicationTab.all)
                        return;
                }
            }
        }

        //20/12/2019 - MAPPING Copy (Only LIVE ONLY) the current parameter to the hw preset associated, used only in Wizzard
        public bool CopyLiveOnHWPreset(ApplicationTab tab, int lv, bool[] vch)
        {
            // For every channel flagged true in vch, copies the live parameters of lv into the
            // hardware preset at the current external selector position. The tabs covered are
            // input and output gain and delay, the first input and output EQ, the input FIR and
            // the crossover. Delays copy only delay_time. Returns true if at least one copy
            // happened.
            bool b = false;
            for (int ch = 0; ch < vch.Length; ch++)
            {
                if (vch[ch])
                {
                    //GAIN
                    if (tab == ApplicationTab.gainin || tab == ApplicationTab.all)
                    {
                        GainChannelParams p1 = GetCurrentParams(lv, ch, ApplicationTab.gainin) as GainChannelParams;
                        GainChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.gainin) as GainChannelParams;
                        if (p2 != null && p1 != null)
                        {
                            p2.Copy(p1);
                            b = true;
                        }
                    }
                    if (tab == ApplicationTab.gainout || tab == ApplicationTab.all)
                    {
                        GainChannelParams p1 = GetCurrentParams(lv, ch, ApplicationTab.gainout) as GainChannelParams;
                        GainChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.gainout) as GainChannelParams;
                        if (p2 != null && p1 != null)
                        {
                            p2.Copy(p1);
                            b = true;
                        }
                    }

                    //DELAY
                    if (tab == ApplicationTab.delayin || tab == ApplicationTab.all)
                    {
                        DelayChannelParams p1 = GetCurrentParams(lv, ch, ApplicationTab.delayin) as DelayChannelParams;
                        DelayChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.delayin) as DelayChannelParams;
                        if (p2 != null && p1 != null)
                        {
                            p2.delay_time = p1.delay_time;
                            b = true;
                        }
                    }
                    if (tab == ApplicationTab.delayout || tab == ApplicationTab.all)
                    {
                        DelayChannelParams p1 = GetCurrentParams(lv, ch, ApplicationTab.delayout) as DelayChannelParams;
                        DelayChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.delayout) as DelayChannelParams;
                        if (p2 != null && p1 != null)
                        {
                            p2.delay_time = p1.delay_time;
                            b = true;
                        }
                    }

                    //EQ
                    if (tab == ApplicationTab.eqin1 || tab == ApplicationTab.all)
                    {
                        EQChannelParams cp = GetCurrentParams(lv, ch, ApplicationTab.eqin1) as EQChannelParams;
                        EQChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.eqin1) as EQChannelParams;
                        if (p2 != null && cp != null)
                        {
                            // The EQ copy takes the real sample rate and the live channel's EQ
                            // type, so the preset is converted to match that EQ type and sample
                            // rate.
                            p2.Copy(cp, GetSampleRate(FSSRGet.RealVal), GetEQType(lv, ch, ApplicationTab.eqin1));
                            b = true;
                        }
                    }
                    if (tab == ApplicationTab.eqout1 || tab == ApplicationTab.all)
                    {
                        EQChannelParams cp = GetCurrentParams(lv, ch, ApplicationTab.eqout1) as EQChannelParams;
                        EQChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.eqout1) as EQChannelParams;
                        if (p2 != null && cp != null)
                        {
                            p2.Copy(cp, GetSampleRate(FSSRGet.RealVal), GetEQType(lv, ch, ApplicationTab.eqout1));
                            b = true;
                        }
                    }

                    //FIR
                    if (tab == ApplicationTab.firin || tab == ApplicationTab.all)
                    {
                        FIRChannelParams cp = GetCurrentParams(lv, ch, ApplicationTab.firin) as FIRChannelParams;
                        FIRChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.firin) as FIRChannelParams;
                        if (p2 != null && cp != null)
                        {
                            p2.Copy(cp, GetSampleRate(FSSRGet.RealVal), GetFIRLimit(ApplicationTab.firin));
                            b = true;
                        }
                    }

                    //XOVER
                    if (tab == ApplicationTab.xover || tab == ApplicationTab.all)
                    {
                        XOVERChannelParams xcp = GetCurrentParams(lv, ch, ApplicationTab.xover) as XOVERChannelParams;
                        XOVERChannelParams p2 = GetCurrentHWPreset(ch, extHWctr.curr_pos, ApplicationTab.xover) as XOVERChannelParams;
                        if (p2 != null && xcp != null)
                        {
                            p2.Copy(xcp, false, false, -1, GetSampleRate(FSSRGet.RealVal));
                            b = true;
                        }
                    }
                }
            }
            return b;
        }

        public void CopyParamsFrom(DeviceParams srcdev, int lv)
        {
            int nLiveMemStart = 0;
            int nLiveMemEnd = NumLiveMem;
            // lv = -1 copies every live memory from 0 to NumLiveMem-1; any other value copies only
            // that one, for example lv = 2 copies live memory 2.
            if (lv != -1)
            {
                nLiveMemStart = lv;
                nLiveMemEnd = lv + 1;
            }

            configID_date = srcdev.configID_date;

            CopyUserDSPInfo(srcdev);

            // After each amplifier copy, every parameter this device does not present is set back
            // to a neutral value: no power mute, no power-down, enabled.
            int j = Math.Min(pin_amplifier.Length, srcdev.pin_amplifier.Length);
            for (int i = 0; i < j; i++)
            {
                pin_amplifier[i].Copy(srcdev.pin_amplifier[i]);

                if (!nucore.IsCurrAmplParamsPresent(this, i, AmplParams.PMute))
                    pin_amplifier[i].powermute = false;
                if (!nucore.IsCurrAmplParamsPresent(this, i, AmplParams.Power))
                    pin_amplifier[i].powerdown = false;
                if (!nucore.IsCurrAmplParamsPresent(this, i, AmplParams.Enable))
                    pin_amplifier[i].enable = true;
            }

            j = Math.Min(gpio.pin.Length, srcdev.gpio.pin.Length);
            for (int i = 0; i < j; i++)
            {
                gpio.pin[i].Copy(srcdev.gpio.pin[i]);
            }

            // The external hardware control settings are copied only into a virtual or admin
            // device.
            if (IsVirtual_or_Admin)
            {
                extHWctr.Copy(srcdev.extHWctr);
            }

            // A virtual target keeps the real serial number it descends from. It takes the
            // source's own origin if the source is also virtual, so a chain of virtual copies
            // keeps the first real serial.
            if (IsVirtual)
            {
                if (srcdev.IsVirtual)
                    virtual_from_realSN = srcdev.virtual_from_realSN;
                else
                    virtual_from_realSN = srcdev.devinfo.boardInfo.SN;
            }

            for (int live = nLiveMemStart; live < nLiveMemEnd; live++)
            {
                j = Math.Min(NumPinIn, srcdev.NumPinIn);
                for (int ch = 0; ch < j; ch++)
                {
                    pin_input[live][ch].Copy(srcdev.pin_input[live][ch]);
                }

                j = Math.Min(NumPinOut, srcdev.NumPinOut);
                for (int ch = 0; ch < j; ch++)
                {
                    pin_output[live][ch].Copy(FWRevision, srcdev.pin_output[live][ch]);
                    // Routing indexes outside this device's counts become -1. Example: outmod 6
                    // copied into a device with 4 output modules becomes -1, and the same applies
                    // to pt_index against NumPinIn.
                    if (pin_output[live][ch].outmod >= NumModOut)
                        pin_output[live][ch].outmod = -1;
                    if (pin_output[live][ch].pt_index >= NumPinIn)
                        pin_output[live][ch].pt_index = -1;
                }

                j = Math.Min(NumModIn, srcdev.NumModIn);
                for (int ch = 0; ch < j; ch++)
                {
                    module_input[live][ch].CopyFrom(srcdev.module_input[live][ch]);
                }

                j = Math.Min(NumModOut, srcdev.NumModOut);
                for (int ch = 0; ch < j; ch++)
                {
                    module_output[live][ch].CopyFrom(srcdev.module_output[live][ch]);
                }

                j = Math.Min(NumModIn, srcdev.NumModIn);
                for (int ch = 0; ch < j; ch++)
                {
                    if (mixer != null)
                    {
                        MixerMap mx1 = srcdev.GetMixerMap(live, ch);
                        MixerMap mx2 = mixer.GetMap(live, ch);
                        if (mx1 != null && mx2 != null)
                            mx2.Copy(mx1, false);

                        int[] gi1 = srcdev.mixer.GetGroupList(live, ch);
                        int[] gi2 = mixer.GetGroupList(live, ch);
                        // Copies a fixed NUMDEVGROUP_MAX entries, so both group lists must be at
                        // least that long.
                        if (gi1 != null && gi2 != null)
                            Array.Copy(gi1, gi2, CommonDefLibrary.CommonDef.NUMDEVGROUP_MAX);
                    }
                }

                j = Math.Min(GetNumModuleFromTab(ApplicationTab.xover), srcdev.GetNumModuleFromTab(ApplicationTab.xover));
                for (int ch = 0; ch < j; ch ++)
                {
                    if (xover != null)
                    {
                        MixerMap mx1 = srcdev.GetXoInMap(live, ch);
                        MixerMap mx2 = xover.GetInMap(live, ch);
                        if (mx1 != null && mx2 != null)
                            mx2.Copy(mx1, false);

                        XoverMap xo1 = srcdev.GetXoOutMap(live, ch);
                        XoverMap xo2 = xover.GetOutMap(live, ch);
                        if (xo1 != null && xo2 != null)
                            xo2.Copy(xo1);
                    }
                }
                // The wizard data of each copied live memory is marked invalid, since the copied
                // mapping no longer matches it.
                devinfo.live_info[live].IsWizardDataValid = false; //24/05/2019 - MAPPING il nuovo mapping necessita di aggiornare la validità dei dati, ad oggi non vale la pena salvarli se esplicitamente richiesto
                
                // These copies run once per copied live memory. Only the probe copy depends on
                // live; the LED, LCD password and Bluetooth copies repeat the same work.
                probe_manager.CopyFrom(live, srcdev.probe_manager);
                ledRGB.Copy(srcdev.ledRGB);
                devinfo.security.LCDpswd = srcdev.devinfo.security.LCDpswd;
                bluetooth.Copy(srcdev.bluetooth);

                foreach (GenericBlockParams b in block_list)
                {
                    // A block is copied only when this device's lock level for the tab is at most
                    // the source's, or when the source is an admin device.
                    if (GetBlockLock(b.my_tab) <= srcdev.GetBlockLock(b.my_tab) || srcdev.IsAdminDevice)
                    {
                        // mode is -1 for the crossover and 0 for most blocks. EQ tabs use the
                        // source's EQ type per channel, and FIR and limiter tabs use 1 or 0 from
                        // the source's alignment.
                        int mode = 0;
                        if (b.my_tab == ApplicationTab.xover)
                            mode = -1;

                        j = b.NumMod;
                        for (int ch = 0; ch < j; ch++)
                        {
                            if (b.my_tab == ApplicationTab.eqin1 || b.my_tab == ApplicationTab.eqin2 || b.my_tab == ApplicationTab.eqout1 || b.my_tab == ApplicationTab.eqout2)
                                mode = (int)srcdev.GetEQType(live, ch, b.my_tab);
                            if (b.my_tab == ApplicationTab.firin || b.my_tab == ApplicationTab.firout)
                                mode = srcdev.GetFIRAlignment() ? 1 : 0;
                            if (b.my_tab == ApplicationTab.limiter)
                                mode = srcdev.GetLimiterAlignment() ? 1 : 0;

                            object p = srcdev.GetCurrentParams(live, ch, b.my_tab);
                            // When the source has no parameters for a channel, that channel's
                            // bypass, hidden flags, UI lock and hardware presets are not copied
                            // either.
                            if (p != null)
                            {
                                b.LoadParams(live, ch, mode, p, false);
                                b.SetBypass(live, ch, srcdev.GetBypass(b.my_tab, live, ch));
                                b.SetHidden(live, ch, srcdev.GetHiddenBlocks(b.my_tab, live, ch));
                                b.SetHidden_inApp(live, ch, srcdev.GetHiddenBlocks_inApp(b.my_tab, live, ch));
                                b.SetShown_inOverview(live, ch, srcdev.GetShownBlocks_inOverview(b.my_tab, live, ch));
                                b.SetLockUI(live, ch, srcdev.GetBlockLockUI(b.my_tab, live, ch));

                                p = srcdev.GetAllHWPreset(ch, b.my_tab);
                                b.CopyHWPreset(ch, p);
                            }
                        }
                    }
                }
            }
        }

        public void CopyUserDSPInfo(DeviceParams srcdev)
        {
			// Copies only the name, master gain, master mute and audio settings; callers such as
			// CopyParamsFrom handle the rest.
			devinfo.Name = srcdev.devinfo.Name;
			devinfo.master_gain = srcdev.devinfo.master_gain;
			devinfo.master_mute = srcdev.devinfo.master_mute;

            devinfo.audio_settings.Copy(srcdev.devinfo.audio_settings);
        }

        public int GetSOLNEREXDefaultGroupIdx()
        {
            // Reads the group list of module 0 in the current live memory: entry 0 is the default
            // group, and -1 is returned when there is no list.
            int[] gl = GetGroupList(nucore.CurrLiveMem, 0);
            if (gl == null)
                return -1;
            return gl[0];
        }

        public int GetSOLNEREXSystemGroupIdx()
        {
            // Same group list as the default group, but it returns entry 3, so the list must have
            // at least four entries.
            int[] gl = GetGroupList(nucore.CurrLiveMem, 0);
            if (gl == null)
                return -1;
            return gl[3];
        }
    }
}
