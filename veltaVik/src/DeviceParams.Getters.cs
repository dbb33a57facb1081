/*
 * Holds the read-side and dispatch half of a device's parameter model, all driven by the shared
 * devinfo record, the block_list of per-tab parameter blocks, extHWctr and the global nucore
 * services. Device counts and flags are derived from devinfo.fwInfo and fall back to zero, false
 * or NOTDEF while devinfo is null, so callers can query before a device is loaded. Requests keyed
 * by an ApplicationTab are forwarded to the first block in block_list whose my_tab matches. Four
 * generic tabs are answered locally instead. Bypass changes can also emit DSP commands and refresh
 * the main window. Hardware preset positions are packed into one index, and per-preset info is
 * allocated from firmware counts, so those counts must be filled in before InitAllocPresetInfo
 * runs.
 */
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using CommonDefLibrary;
using Shared;
using veltaVik.DataBlocks;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        #region public

        /// <summary>
        /// Builds the multi-line device description from devinfo. It returns an empty string when
        /// no device record exists or Gender casts to -1. Admin mode (nucore.admin.IsLoaded) adds
        /// the ID, manufacturer, protocol, keepalive period and DSP clock. Lines are appended in a
        /// fixed order, each starting with "\n", so the text reads top to bottom as board, model,
        /// serial, firmware, connection and then runtime state.
        /// </summary>
        public string GetDSPInfoString()
        {
            string info = string.Empty;
            if (devinfo == null || (int)this.Gender == -1)
            {
                info = string.Empty;
            }
            else
            {
                if (devinfo.StateIcon == DeviceStateIcon.DemoDev)
                {
                    info += "[DEMO DEVICE]\n";
                }
                info += "Board Name: " + devinfo.Name;
                if (nucore.admin.IsLoaded)
                {
                    // "X02" gives at least two uppercase hex digits, so IDaddr 5 shows as "0x05
                    // [5]" and IDaddr 26 as "0x1A [26]".
                    info += "\nID: 0x" + IDaddr.ToString("X02") + " [" + IDaddr.ToString() + "]";
                }
                info += "\n\nModel: " + devinfo.boardInfo.model_name;
                info += "\nIN-OUT: " + NumPinIn.ToString() + "-" + NumPinOut.ToString();
                // Virtual and admin devices have no firmware of their own, so the firmware version
                // is always "n/a", and the serial is shown only in admin mode.
                if (this.Gender == DeviceGender.Virtual || this.Gender == DeviceGender.AdminDevice)
                {
                    if (nucore.admin.IsLoaded)
                    {
                        string SN = string.Empty;
                        Shared.Utility.CreateSNString(this.SN, ref SN, false);
                        info += "\n\nSN: " + SN;
                    }
                    else
                    {
                        info += "\n\nSN: n/a";
                    }
                    info += "\nfw ver: n/a";
                }
                else
                {
                    string SN = string.Empty;
                    Shared.Utility.CreateSNString(this.SN, ref SN, false);
                    info += "\n\nSN: " + SN;
                    // The daughter-board serial is shown only when the board version is positive,
                    // and then only in admin mode or for one particular manufacturer family.
                    if (devinfo.boardInfo.BoardVer > 0)
                    {
                        if (nucore.admin.IsLoaded || nucore.man.ID_Family == MANID.NORBERIA)
                        {
                            SN = string.Empty;
                            Shared.Utility.CreateSNString(devinfo.boardInfo.daughterSN, ref SN, false);
                            info += "\nSN Daughter: " + SN;
                        }
                    }
                    info += "\nfw ver: " + Shared.Utility.GetVersionString(devinfo.fwInfo.version, devinfo.fwInfo.patch_rev);
                }

                if (nucore.admin.IsLoaded)
                {
                    string man = nucore.GetManDescriptor(devinfo.boardInfo.manufacturer_id);
                    info += "\nMan: " + (man == null ? "Unknown" : man);
                }

                if (devinfo.comm_info.Mode == Shared.CommunicationMode.TCP)
                {
                    // The IPv4 text is built from the first four bytes of Address joined with
                    // dots, so the Address array needs at least four entries in TCP mode.
                    info += "\nIP: " + devinfo.comm_info.Address[0].ToString() + "." + devinfo.comm_info.Address[1].ToString() + "." + devinfo.comm_info.Address[2].ToString() + "." + devinfo.comm_info.Address[3].ToString();
                    if (nucore.admin.IsLoaded)
                    {
                        info += devinfo.fwInfo.available_HLProtocol ? " - HL protocol" : " - Std protocol";
                    }
                    // Each of the six MAC bytes is printed as two uppercase hex digits, so byte 10
                    // becomes "0A" and the result looks like "00:1A:...".
                    info += "\nMAC: " + devinfo.comm_info.macaddress[0].ToString("X2") + ":"
                        + devinfo.comm_info.macaddress[1].ToString("X2") + ":"
                        + devinfo.comm_info.macaddress[2].ToString("X2") + ":"
                        + devinfo.comm_info.macaddress[3].ToString("X2") + ":"
                        + devinfo.comm_info.macaddress[4].ToString("X2") + ":"
                        + devinfo.comm_info.macaddress[5].ToString("X2");
                    if (nucore.admin.IsLoaded)
                    {
                        if (this.keepalive.DisableManager)
                        {
                            info += "\nKeepAlive Manager Disabled";
                        }
                        else
                        {
                            // The keepalive period is 20 ms times DIV_FACTOR, so a DIV_FACTOR of 5
                            // prints "100 [ms]".
                            info += "\nKeepAlive: " + (20u * this.keepalive.DIV_FACTOR).ToString() + " [ms]";
                        }
                    }
                }
                else if (devinfo.comm_info.Mode == Shared.CommunicationMode.COM)
                {
                    // Serial links get only a language-table label, with a separate label for
                    // admin devices.
                    if (this.Gender == DeviceGender.AdminDevice)
                    {
                        info += "\n" + nucore.lang.GetLabel(LabelID.COM_COMM_INFO_I_WITH_ERROR_CHECK);
                    }
                    else
                    {
                        info += "\n" + nucore.lang.GetLabel(LabelID.COM_COMM_INFO);
                    }
                }

                // Temperature and DSP clock are shown only for real hardware. The temperature line
                // appears only when GetDeviceTempString reports success, and a clock of 0 prints
                // "--" rather than "0 MHz".
                if (this.Gender == DeviceGender.Real)
                {
                    string tp = string.Empty;
                    double tmp = 0;
                    if (nucore.GetDeviceTempString(devinfo.state.curr_temp, ref tp, ref tmp))
                    {
                        info += "\n" + nucore.lang.GetLabel(LabelID.DSP_CURR_TEMP) + " " + tp;
                    }

                    if (nucore.admin.IsLoaded)
                    {
                        if (devinfo.fwInfo.dspclock == 0)
                        {
                            info += "\nDSP Clock: --";
                        }
                        else
                        {
                            info += "\nDSP Clock: " + devinfo.fwInfo.dspclock.ToString() + " MHz";
                        }
                    }

                }
            }

            return info;
        }


        /// <summary>
        /// Packs the positions of up to eight hardware controls into a single mixed-radix index.
        /// Each used control is one digit whose base is its num_pos, and the first used control is
        /// the least significant. Unused controls add nothing and leave the multiplier alone.
        /// Example: controls 0 and 2 used, with num_pos 3 and 4 and positions 2 and 1, give 2*1 +
        /// 1*3 = 5. Both arrays need at least eight entries.
        /// </summary>
        public int GetHWPresetIndex(bool[] bUsed, int[] pos)
        {
            int preset_index = 0;
            int multi = 1;
            for (int i = 0; i < 8; i++)
            {
                if (bUsed[i])
                {
                    preset_index += pos[i] * multi;
                    multi *= extHWctr.num_pos[i];
                }
            }
            return preset_index;
        }

        /// <summary>
        /// Inverse of GetHWPresetIndex. pos is zeroed first so unused controls read 0, then each
        /// used control takes idx modulo its base and idx is divided down. Example: idx 5 with
        /// bases 3 and 4 gives pos[0] = 5 % 3 = 2, leaves idx 1, and then pos[2] = 1 % 4 = 1.
        /// Controls whose num_pos is not positive are skipped, which keeps the modulo and division
        /// away from zero.
        /// </summary>
        public void GetHWPresetPos(int idx, bool[] bUsed, int[] pos)
        {
            Array.Clear(pos, 0, 8);
            for (int i = 0; i < 8; i++)
            {
                if (bUsed[i] && extHWctr.num_pos[i] > 0)
                {
                    pos[i] = idx % extHWctr.num_pos[i];
                    idx /= extHWctr.num_pos[i];
                }
            }
        }
        /// <summary>
        /// Returns null when no mixer exists; otherwise the mixer's list for that level and channel
        /// is returned as is.
        /// </summary>
        public int[] GetGroupList(int lv, int ch)
        {
            if (mixer == null)
            {
                return null;
            }
            return this.mixer.GetGroupList(lv, ch);
        }
        /// <summary>
        /// Returns the largest number of groups assigned to any one input module at level lv. Only
        /// the first NUMDEVGROUP_MAX slots of each list are counted, and negative entries count as
        /// empty. Example: lists {0,3,-1,...} and {1,-1,...} give 2. With no mixer, or no input
        /// modules, the result is 0.
        /// </summary>
        public int GetNumGroup(int lv)
        {
            if (mixer == null)
            {
                return 0;
            }
            int max_num_group = 0;
            for (int id = 0; id < this.NumModIn; id++)
            {
                int num_group = 0;
                int[] list = this.mixer.GetGroupList(lv, id);
                if (list != null)
                {
                    for (int i = 0; i < CommonDef.NUMDEVGROUP_MAX; ++i)
                    {
                        if (list[i] >= 0)
                        {
                            num_group++;
                        }
                    }
                }
                if (num_group > max_num_group)
                {
                    max_num_group = num_group;
                }
            }
            return max_num_group;
        }
        public SourceGeneralSettings GetSourcesGeneralSettings()
        {
            return this.sources.GeneralSettings;
        }
        #region get_device_properties
        /// <summary>
        /// The upper frequency limit follows half the real sample rate only when admin mode is
        /// loaded and MaxFreqwSR is set; 48000 Hz gives 24000. Otherwise the limit is fixed at
        /// 20000 Hz. With no devinfo, GetSampleRate yields 0, so the adaptive limit becomes 0.
        /// </summary>
        public double XOVER_FREQ_MAXVAL
        {
            get
            {
                if (nucore.admin.IsLoaded && nucore.admin.MaxFreqwSR)
                {
                    return this.GetSampleRate(FSSRGet.RealVal) / 2d;
                }
                else
                {
                    return 20000d;
                }
            }
        }
        /// <summary>
        /// Uses the same limit rule as XOVER_FREQ_MAXVAL, so the two limits change together.
        /// </summary>
        public double GENERATE_FREQ_MAXVAL
        {
            get
            {
                if (nucore.admin.IsLoaded && nucore.admin.MaxFreqwSR)
                {
                    return this.GetSampleRate(FSSRGet.RealVal) / 2d;
                }
                else
                {
                    return 20000d;
                }
            }
        }
        /// <summary>
        /// True for any of the four firmware types tested by the two properties below (two speaker
        /// variants and two sub variants).
        /// </summary>
        public bool IsFWHEDD
        {
            get
            {
                return IsSOLNEREXSpeaker || IsSOLNEREXBass;
            }
        }
        public bool IsSOLNEREXSpeaker
        {
            get
            {
                return FWType == FWType.SOLNEREX_Spk || FWType == FWType.SOLNEREX_Spk_Adv;
            }
        }
        public bool IsSOLNEREXBass
        {
            get
            {
                return FWType == FWType.SOLNEREX_Sub || FWType == FWType.SOLNEREX_Sub_Adv;
            }
        }
        /// <summary>
        /// Reads HEDDdevModel and treats the Type40 and DoubleSat model values alike.
        /// </summary>
        public bool IsHEDDT40Model
        {
            get
            {
                return HEDDdevModel == SOLNEREXModel.Type40 || HEDDdevModel == SOLNEREXModel.DoubleSat;
            }
        }
        /// <summary>
        /// Requires both the non-advanced speaker firmware type and a product ID of 6. Without a
        /// device record it is false.
        /// </summary>
        public bool IsSOLNEREXDoubleSat
        {
            get
            {
                if (devinfo == null)
                {
                    return false;
                }
                return devinfo.fwInfo.type == FWType.SOLNEREX_Spk && devinfo.man_prodID == 6;
            }
        }
        /// <summary>
        /// The three listed firmware types qualify directly. For multi-firmware devices only the
        /// currently selected target (multifw.fw_current) is checked, and only an ANC target counts
        /// there. An NMA target under multi-firmware yields false.
        /// </summary>
        public bool IsANCorNMAfw
        {
            get
            {
                if (devinfo == null)
                {
                    return false;
                }
                if (this.FWType == FWType.ANC || 
                    this.FWType == FWType.NMA_ANC || 
                    this.FWType == FWType.NMA)
                {
                    return true;
                }
                if (this.FWType == FWType.MultiFW)
                {
                    if (devinfo.fwInfo.target[devinfo.fwInfo.multifw.fw_current].type == FWType.ANC)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Returns NOTDEF while no device is loaded. The firmware-type checks above all go through
        /// this property, so they are false in that state.
        /// </summary>
        public FWType FWType
        {
            get
            {
                if (devinfo == null)
                {
                    return FWType.NOTDEF;
                }
                return devinfo.fwInfo.type;
            }
        }
        /// <summary>
        /// Each count below reads devinfo.fwInfo and returns 0 without a device, so loops over pins
        /// or modules simply do not run.
        /// </summary>
        public int NumPinIn
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_pinin;
            }
        }
        public int NumPinOut
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_pinout;
            }
        }
        public int NumModIn
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_inmod;
            }
        }
        public int NumModOut
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_outmod;
            }
        }
        /// <summary>
        /// Classic modules are the total minus the light ones, so 12 input modules with 4 light
        /// gives 8 classic. SetBypass uses this count for tabs outside the light list.
        /// </summary>
        public int NumModInClassic
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_inmod - devinfo.fwInfo.num_inmod_light;
            }
        }
        public int NumModOutClassic
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_outmod - devinfo.fwInfo.num_outmod_light;
            }
        }
        public int NumModInLight
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_inmod_light;
            }
        }
        public int NumModOutLight
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                return devinfo.fwInfo.num_outmod_light;
            }
        }
        /// <summary>
        /// The largest of the pin and module counts, used for sizing. It is 0 when no device is
        /// loaded.
        /// </summary>
        public int NumPinModMax
        {
            get
            {
                int num = Math.Max(this.NumPinIn, this.NumPinOut);
                num = Math.Max(this.NumModIn, num);
                num = Math.Max(this.NumModOut, num);

                return num;
            }
        }
        /// <summary>
        /// The smallest of the four counts. Since a null devinfo makes every count 0, the result is
        /// 0 then too.
        /// </summary>
        public int NumPinModMin
        {
            get
            {
                int num = Math.Min(this.NumPinIn, this.NumPinOut);
                num = Math.Min(this.NumModIn, num);
                num = Math.Min(this.NumModOut, num);

                return num;
            }
        }
        public int NumPinMax
        {
            get
            {
                return Math.Max(this.NumPinIn, this.NumPinOut);
            }
        }
        public int NumPinMin
        {
            get
            {
                return Math.Min(this.NumPinIn, this.NumPinOut);
            }
        }
        public int NumModMax
        {
            get
            {
                return Math.Max(this.NumModIn, this.NumModOut);
            }
        }
        /// <summary>
        /// True only when the perceptin block exists and returns PerceptChannelParams for level 0,
        /// channel 0. A missing block gives null, which fails the type test.
        /// </summary>
        public bool HasPerceptIN
        {
            get
            {
                return GetCurrentParams(0, 0, ApplicationTab.perceptin) is PerceptChannelParams;
            }
        }
        public bool HasARM
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// A device counts as connected only while its communication handle is non-zero.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (devinfo == null)
                {
                    return false;
                }
                return devinfo.comm_info.handle != UIntPtr.Zero;
            }
        }
        /// <summary>
        /// Maps the firmware's extra data memory to the number of user labels allowed. Exactly 256
        /// gives 10, exactly 512 gives 25, 1024 or more gives 50, and any other size, such as 300
        /// or 768, gives 0.
        /// </summary>
        public int Module_MaxUserLabel
        {
            get
            {
                if (devinfo == null)
                {
                    return 0;
                }
                if (devinfo.fwInfo.available_extraswdatamem == 256)
                {
                    return 10;
                }
                else if (devinfo.fwInfo.available_extraswdatamem == 512)
                {
                    return 25;
                }
                else if (devinfo.fwInfo.available_extraswdatamem >= 1024)
                {
                    return 50;
                }
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// RealVal returns the rate in Hz; any other request returns the raw enum value as an int.
        /// A real device with bSRDante set reports the rate measured by the device state instead of
        /// the configured enum. The result is 0 without a device.
        /// </summary>
        public int GetSampleRate(FSSRGet type)
        {
            if (this.devinfo == null)
            {
                return 0;
            }
            if (type == FSSRGet.RealVal)
            {
                if (devinfo != null && devinfo.audio_settings.bSRDante && this.Gender == DeviceGender.Real)
                {
                    return devinfo.state.dante_sample_rate;
                }
                return Shared.Utility.SRenum2SRval(this.devinfo.audio_settings.SampleRate);
            }
            else
            {
                return (int)(this.devinfo.audio_settings.SampleRate);
            }
        }
        /// <summary>
        /// Mirrors GetSampleRate for the frame size, but reads devinfo directly, so it needs a
        /// loaded device.
        /// </summary>
        public int GetFrameSize(FSSRGet type)
        {
            if (type == FSSRGet.RealVal)
            {
                return Shared.Utility.FSenum2FSval(this.devinfo.audio_settings.FrameSize);
            }
            else
            {
                return (int)(this.devinfo.audio_settings.FrameSize);
            }
        }
        /// <summary>
        /// Stores the enum first and then passes the value in Hz to every block. Storing first
        /// means a block that calls GetSampleRate during OnSampleRateChange already sees the new
        /// rate.
        /// </summary>
        public void SetSampleRate(Shared.SampleRateEnum SR)
        {
            this.devinfo.audio_settings.SampleRate = SR;
            int sr = Shared.Utility.SRenum2SRval(SR);
            foreach (GenericBlockParams gb in this.block_list)
            {
                gb.OnSampleRateChange(sr);
            }
        }
        /// <summary>
        /// Same order as SetSampleRate: store the enum, then notify every block with the numeric
        /// frame size.
        /// </summary>
        public void SetFrameSize(Shared.FrameSizeEnum FS)
        {
            this.devinfo.audio_settings.FrameSize = FS;
            int fs = Shared.Utility.FSenum2FSval(FS);
            foreach (GenericBlockParams gb in this.block_list)
            {
                gb.OnFrameSizeChange(fs);
            }
        }


        /// <summary>
        /// Only the first block matching the tab is asked. If no block matches, the answer is false
        /// (not bypassed).
        /// </summary>
        public bool GetBypass(ApplicationTab tab, int lv, int ch)
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetBypass(lv, ch);
                }
            }
            return false;
        }
        /// <summary>
        /// Applies a bypass state to one channel, or to all channels when ch is -1. The state goes
        /// into the first matching block, and each change is optionally sent to the DSP and shown
        /// in the UI. Rejected requests return false before the block is touched. The return value
        /// is true only when at least one channel went through the generic enable command at the
        /// end of the DSP branch.
        /// </summary>
        public bool SetBypass(ApplicationTab tab, int lv, int ch, bool bypass, bool bSendDSP = false, bool bUpdateUI = false, bool bCheckSpkBlk = false)
        {
            bool bSetfirin = false;
            // Speaker-block delay and gain are stored as enable flags on the speaker block, so
            // bypass is inverted here. If that block is missing, the call fails before anything
            // else changes.
            if (tab == ApplicationTab.APP_SPKBLK_DELAY || tab == ApplicationTab.APP_SPKBLK_GAIN)
            {
                SpeakerBlockChannelParams spkblk = this.GetCurrentParams(lv, ch, ApplicationTab.speaker) as SpeakerBlockChannelParams;
                if (spkblk == null)
                {
                    return false;
                }
                if (tab == ApplicationTab.APP_SPKBLK_DELAY)
                {
                    spkblk.bEnableDELAY = !bypass;
                }
                else
                {
                    spkblk.bEnableGAIN = !bypass;
                }
            }
            // For the speaker and sub firmware types tested by IsFWHEDD, only channel 0 accepts
            // input FIR and input EQ changes.
            if (this.IsFWHEDD && ch > 0)
            {
                if (tab == ApplicationTab.firin || tab == ApplicationTab.eqin1 || tab == ApplicationTab.eqin2)
                {
                    return false;
                }
            }
            // Limiter tabs need firmware at or above the MULTILIMITER revision. The information
            // box appears only when bUpdateUI is set, so background calls fail silently.
            if (tab == ApplicationTab.APP_DC_LIMITER || tab == ApplicationTab.multilim)
            {
				if (this.FWRevision < CommonDef.GetFWRevChange(RevChange.MULTILIMITER))
				{
					if (bUpdateUI)
					{
						nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.NOT_SUPPORT_IN_THIS_FW), null);
					}
					return false;
				}
			}
            // Only enabling noise masking is checked: a zone_id of -1 on the level's channel 0
            // blocks it, whatever ch is. Bypassing is always allowed.
            if (tab == ApplicationTab.nmasking)
                if (bypass == false)
                {
                    NMaskingChannelParams pm = this.GetCurrentParams(lv, 0, tab) as NMaskingChannelParams;
                    if (pm != null && pm.zone_id == -1)
                    {
                        if (bUpdateUI)
                        {
                            nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.NM_ACTIVATE_ERR), null);
                        }
                        return false;
                    }
                }

            // The loop ends with a break after the first matching block, so at most one block
            // changes per call.
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    int blk_start = ch;
                    int blk_end = ch + 1;
                    // A ch of -1 expands to every module in the block's direction. Direction 1
                    // uses output modules and anything else uses input modules. Tabs outside the
                    // light list are limited to classic modules, so 12 outputs with 4 light cover
                    // channels 0 to 7.
                    if (ch == -1)
                    {
                        int num_blk = 0;
                        if (pm.direction == 1)
                        {
                            num_blk = this.NumModOut;
                            if (!this.IsBlockTabInLightList(tab))
                            {
                                num_blk = this.NumModOutClassic;
                            }
                        }
                        else
                        {
                            num_blk = this.NumModIn;
                            if (!this.IsBlockTabInLightList(tab))
                            {
                                num_blk = this.NumModInClassic;
                            }
                        }
                        blk_start = 0;
                        blk_end = num_blk;
                    }
                    for (int ich = blk_start; ich < blk_end; ich++)
                    {
						// With bCheckSpkBlk set, channels where this tab belongs to a speaker
						// preset keep their state. Their UI is still refreshed below.
						bool bSetBypass = true;
						if (bCheckSpkBlk)
						{
                            bSetBypass = !nucore.IsTabInSpeakerPreset(this, lv, ich, tab);
						}
                        if (bSetBypass)
                        {
                            pm.SetBypass(lv, ich, bypass);
                            if (bSendDSP)
                            {
                                // Each listed tab has its own opcode constant and sends the new
                                // bypass value. The speaker-block tabs send the whole speaker
                                // block params, and the perceptin and aircraft-mask tabs also pass
                                // the tab as the extra argument.
                                if (tab == ApplicationTab.APP_SPKBLK_DELAY || tab == ApplicationTab.APP_SPKBLK_GAIN)
                                {
                                    SpeakerBlockChannelParams spkblk = this.GetCurrentParams(lv, ch, ApplicationTab.speaker) as SpeakerBlockChannelParams;
                                    nucore.DSPSendCommand(SN, false, 65365, lv, ich, 0, spkblk);
                                }
                                else if (tab == ApplicationTab.xover)
                                {
                                    nucore.DSPSendCommand(SN, false, 65289, lv, ich, 0, bypass);
                                }
                                else if (tab == ApplicationTab.mixer)
                                {
                                    nucore.DSPSendCommand(SN, false, 65342, lv, ich, 0, bypass);
                                }
                                else if (tab == ApplicationTab.anc)
                                {
                                    nucore.DSPSendCommand(SN, false, 65339, lv, ich, 0, bypass);
                                }
                                else if (tab == ApplicationTab.compressor)
                                {
                                    nucore.DSPSendCommand(SN, false, 65369, lv, ich, 0, bypass);
                                }
                                else if (tab == ApplicationTab.nmasking)
                                {
                                    nucore.DSPSendCommand(SN, false, 65340, lv, ich, 0, bypass);
                                }
                                else if (tab == ApplicationTab.APP_DUCKER)
                                {
                                    nucore.DSPSendCommand(SN, false, 65343, lv, ich, 0, bypass);
                                }
                                else if (tab == ApplicationTab.multilim)
                                {
                                    nucore.DSPSendCommand(SN, false, 65376, lv, ich, 0, bypass);
                                }
                                else if (tab == ApplicationTab.perceptin || tab == ApplicationTab.APP_AIRCRAFTMASK_IN)
                                {
                                    nucore.DSPSendCommand(SN, false, 65377, lv, ich, (int)tab, bypass);
                                }
                                else
                                {
                                    // Other tabs fall back to the module enable command, chosen by
                                    // direction, with a zero value. This path is the only one that
                                    // sets the returned flag.
                                    bSetfirin = true;
                                    nucore.DSPSendCommand(SN, false, pm.direction != (int)Shared.Direction.IN ? (int)DevOpcode.OUTMOD_SET_ENABLE : 65288, lv, ich, 0, 0);
                                }
                            }
                        }
                        // Each channel's table row and mute display are refreshed inside the loop,
                        // and the whole block display is refreshed once after the loop.
                        if (bUpdateUI)
                        {
                            nucore.MainWin.UpdateDataTable(this, tab, ich);
                            nucore.MainWin.UpdateGUI_onModuleMuteChange(this, tab, pm.direction, ich);
                        }
                    }
                    if (bUpdateUI)
                    {
                        nucore.MainWin.Update_BlockUI_and_Display();                        
                    }
                    break;
                }
            }
            return bSetfirin;
        }
        /// <summary>
        /// On firmware older than the EQIN2 revision the second input EQ is reported as absent,
        /// even if a block for it exists.
        /// </summary>
        public GenericBlockParams GetBlock(ApplicationTab tab)
        {
            if (tab == ApplicationTab.eqin2 && (long)this.FWRevision < RevChange.EQIN2)
            {
                return null;
            }
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm;
                }
            }
            return null;
        }
        /// <summary>
        /// Forwards to the first block with this tab, passing level and channel through. The result
        /// is null when the device has no such block.
        /// </summary>
        public Object GetCurrentParams(int lv, int ch, ApplicationTab tab)
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetParams(lv, ch);
                }
            }
            return null;
        }
        /// <summary>
        /// Like GetCurrentParams, but asks the block for the hardware preset matching the selected
        /// control positions in cur_sel.
        /// </summary>
        public Object GetCurrentHWPreset(int ch, int[] cur_sel, ApplicationTab tab)
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetHWPreset(ch, cur_sel);
                }
            }
            return null;
        }
        /// <summary>
        /// The general, speaker-setup, sources and zone tabs build their table rows here. Every
        /// other tab asks its block and gets null when no block exists. dir is used only by the
        /// local tabs, and lv and ch only by blocks.
        /// </summary>
        public List<int> GetParamsToTableList(
            ApplicationTab tab,
            int dir = -1,
            int lv = -1,
            int ch = -1)
        {
            if (tab == ApplicationTab.APP_GENERAL ||
                tab == ApplicationTab.APP_SPKSETUP ||
                tab == ApplicationTab.APP_SOURCES ||
                tab == ApplicationTab.zone)
            {
                return GetGenericParamsToTableList(tab, dir);
            }
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetParamsToTableList(lv, ch);
                }
            }
            return null;
        }
        /// <summary>
        /// Same routing as GetParamsToTableList, applied to row labels.
        /// </summary>
        public string GetParamsToTableLabel(ApplicationTab tab, int id, int lv, int ch)
        {
            if (tab == ApplicationTab.APP_GENERAL ||
                tab == ApplicationTab.APP_SPKSETUP ||
                tab == ApplicationTab.APP_SOURCES ||
                tab == ApplicationTab.zone)
            {
                return GetGenericParamsToTableLabel(tab, id);
            }
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetParamsToTableLabel(id, lv, ch);
                }
            }
            return null;
        }
        /// <summary>
        /// Same routing, applied to custom unit strings.
        /// </summary>
        public string GetParamsToTableCustomUM(ApplicationTab tab, int id)
        {
            if (tab == ApplicationTab.APP_GENERAL ||
                tab == ApplicationTab.APP_SPKSETUP ||
                tab == ApplicationTab.APP_SOURCES ||
                tab == ApplicationTab.zone)
            {
                return GetGenericParamsToTableCustomUM(tab, id);
            }
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetParamsToTableCustomUM(id);
                }
            }
            return null;
        }

        /// <summary>
        /// Same routing, applied to cell values. type is passed by ref so the handler can say how
        /// the returned object should be shown.
        /// </summary>
        public Object GetParamsToTable(ApplicationTab tab,
            int lv,
            int ch,
            int id,
            ref ToTableDataType type, int dir = -1)
        {
            if (tab == ApplicationTab.APP_GENERAL ||
                tab == ApplicationTab.APP_SPKSETUP ||
                tab == ApplicationTab.APP_SOURCES ||
                tab == ApplicationTab.zone)
            {
                return GetGenericParamsToTable(tab, dir, lv, ch, id, ref type);
            }
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetParamsToTable(lv, ch, id, ref type);
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike the other table methods, this one returns an empty list instead of null when no
        /// block matches, so callers can iterate without a check.
        /// </summary>
        public List<ComboItem> GetParamsToTableComboboxList(ApplicationTab tab, int id, int lv, int ch)
        {
            if (tab == ApplicationTab.APP_GENERAL ||
                tab == ApplicationTab.APP_SPKSETUP ||
                tab == ApplicationTab.APP_SOURCES ||
                tab == ApplicationTab.zone)
            {
                return GetGenericParamsToTableComboboxList(tab, id);
            }
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetParamsToTableComboboxList(id, lv, ch);
                }
            }
            return new List<ComboItem>();
        }

        /// <summary>
        /// The general tab always gets label, enable, mute and solo rows. An input direction adds
        /// the two source rows; any other direction, including the default -1, adds pass-through
        /// instead. Unknown tabs get an empty list.
        /// </summary>
        private List<int> GetGenericParamsToTableList(ApplicationTab tab, int dir)
        {
            List<int> IDlist = new List<int>();
            if (tab == ApplicationTab.APP_GENERAL)
            {
                IDlist.Add((int)TABLEID.GENERAL_LABEL);
                IDlist.Add((int)TABLEID.GENERAL_ENABLE);
                IDlist.Add((int)TABLEID.GENERAL_MUTE);
                IDlist.Add((int)TABLEID.GENERAL_SOLO);
                if (dir == (int)Shared.Direction.IN)
                {
                    IDlist.Add((int)TABLEID.GENERAL_SRC_LABEL);
                    IDlist.Add((int)TABLEID.GENERAL_SRC_SIDE);
                }
                else
                {
                    IDlist.Add((int)TABLEID.GENERAL_PASSTHRU);
                }
            }
            else if (tab == ApplicationTab.APP_SPKSETUP)
            {
                IDlist.Add((int)TABLEID.SPKSETUP_PRESET_MUTE);
                IDlist.Add((int)TABLEID.SPKSETUP_PRESET_ZONE);
                IDlist.Add((int)TABLEID.SPKSETUP_PRESET_GROUP);
            }
            else if (tab == ApplicationTab.zone)
            {
                IDlist.Add((int)TABLEID.ZONE_FMTMOD_MUTE);
                IDlist.Add((int)TABLEID.ZONE_FMTMOD_ZONE);

            }
            else if (tab == ApplicationTab.APP_SOURCES)
            {
                IDlist.Add((int)TABLEID.SRC_LABEL);
                IDlist.Add((int)TABLEID.SRC_MUTE);
                IDlist.Add((int)TABLEID.SRC_GAIN);
                IDlist.Add((int)TABLEID.SRC_COLOR);
                IDlist.Add((int)TABLEID.SRC_INFO);
            }
            return IDlist;
        }
        /// <summary>
        /// Returns fixed English captions. The zone tab looks up the same ID set as speaker setup,
        /// and an ID with no case gives an empty string.
        /// </summary>
        private string GetGenericParamsToTableLabel(ApplicationTab tab, int id)
        {
            if (tab == ApplicationTab.APP_GENERAL)
            {
                switch (id)
                {
                    case (int)TABLEID.GENERAL_LABEL: return "Label";
                    case (int)TABLEID.GENERAL_ENABLE: return "Enable";
                    case (int)TABLEID.GENERAL_MUTE: return "Mute";
                    case (int)TABLEID.GENERAL_SOLO: return "Solo";
                    case (int)TABLEID.GENERAL_SRC_LABEL: return "Source Label";
                    case (int)TABLEID.GENERAL_SRC_SIDE: return "Source Side";
                    case (int)TABLEID.GENERAL_PASSTHRU: return "Pass Through from";
                }
            }
            else if (tab == ApplicationTab.APP_SPKSETUP || tab == ApplicationTab.zone)
            {
                switch (id)
                {
                    case (int)TABLEID.SPKSETUP_PRESET_MUTE: return "Mute";
                    case (int)TABLEID.SPKSETUP_PRESET_ZONE: return "Zone";
                    case (int)TABLEID.SPKSETUP_PRESET_GROUP: return "Group";
                }
            }
            else if (tab == ApplicationTab.APP_SOURCES)
            {
                switch (id)
                {
                    case (int)TABLEID.SRC_MUTE: return "Mute";
                    case (int)TABLEID.SRC_GAIN: return "Gain";
                    case (int)TABLEID.SRC_LABEL: return "Label";
                    case (int)TABLEID.SRC_COLOR: return "Color";
                    case (int)TABLEID.SRC_INFO: return "Playing sources";
                }
            }
            return String.Empty;
        }
        private Object GetGenericParamsToTable(ApplicationTab tab,
            int dir,
            int lv, int ch,
            int id,
            ref ToTableDataType type)
        {
            int i = lv;
            int num_live_mem = this.NumLiveMem;
            return null;
        }
        private string GetGenericParamsToTableCustomUM(ApplicationTab tab, int id)
        {
            return String.Empty;
        }

        private List<ComboItem> GetGenericParamsToTableComboboxList(
            ApplicationTab tab,
            int id)
        {
            List<ComboItem> list = new List<ComboItem>();
            return list;
        }

        #region hw_preset
        /// <summary>
        /// Stops at the first module of any block that has a positive hardware preset count. It is
        /// false when no block has one, or when block_list is empty.
        /// </summary>
        public bool HasHWPreset()
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                for (int id = 0; id < pm.NumMod; id++)
                {
                    if (pm.GetNumHWPreset(id) > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns every hardware preset of one channel from the first matching block, or null when
        /// none matches.
        /// </summary>
        public Object GetAllHWPreset(int ch, ApplicationTab tab)
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetAllHWPreset(ch);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns 0 when no block matches, which callers can treat as "no hardware presets".
        /// </summary>
        public int GetNumHWPreset(int ch, ApplicationTab tab)
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetNumHWPreset(ch);
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns the block's per-control used flags for a channel, in the bool[] form that
        /// GetHWPresetIndex and GetHWPresetPos expect, or null when no block matches.
        /// </summary>
        public bool[] GetHWPresetUsedList(int ch, ApplicationTab tab)
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == tab)
                {
                    return pm.GetHWPresetUsedList(ch);
                }
            }
            return null;
        }
        /// <summary>
        /// Passes each of the eight supported tabs its own used mask from extHWctr, with the first
        /// input EQ taking the eqin mask. Blocks for any other tab are left unchanged.
        /// </summary>
        public void UpdateHWPreset()
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == ApplicationTab.firin)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.firin);
                }
                else if (pm.my_tab == ApplicationTab.eqin1)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.eqin);
                }
                else if (pm.my_tab == ApplicationTab.eqout1)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.eqout1);
                }
                else if (pm.my_tab == ApplicationTab.delayin)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.delayin);
                }
                else if (pm.my_tab == ApplicationTab.delayout)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.delayout);
                }
                else if (pm.my_tab == ApplicationTab.gainin)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.gainin);
                }
                else if (pm.my_tab == ApplicationTab.xover)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.xover);
                }
                else if (pm.my_tab == ApplicationTab.gainout)
                {
                    pm.UpdateHWPreset(this.extHWctr.used_mask.gainout);
                }
            }
        }
        /// <summary>
        /// Uses the same tab-to-mask mapping as UpdateHWPreset but calls InitHWPreset, so the two
        /// mappings must be kept in step when a tab is added.
        /// </summary>
        public void InitHWPreset()
        {
            foreach (GenericBlockParams pm in this.block_list)
            {
                if (pm.my_tab == ApplicationTab.firin)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.firin);
                }
                else if (pm.my_tab == ApplicationTab.eqin1)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.eqin);
                }
                else if (pm.my_tab == ApplicationTab.eqout1)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.eqout1);
                }
                else if (pm.my_tab == ApplicationTab.delayin)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.delayin);
                }
                else if (pm.my_tab == ApplicationTab.delayout)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.delayout);
                }
                else if (pm.my_tab == ApplicationTab.gainin)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.gainin);
                }
                else if (pm.my_tab == ApplicationTab.xover)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.xover);
                }
                else if (pm.my_tab == ApplicationTab.gainout)
                {
                    pm.InitHWPreset(this.extHWctr.used_mask.gainout);
                }
            }
        }
        #endregion
        #endregion

        #region allocation_presetinfo
        /// <summary>
        /// preset_info is set to null first, so a device reporting zero or fewer presets ends with
        /// null rather than a stale array. Otherwise one entry per preset is allocated and cleared.
        /// The module and pin counts must already be set, because each entry is sized from them.
        /// </summary>
        public void InitAllocPresetInfo()
        {
            if (this.devinfo == null)
            {
                return;
            }
            this.devinfo.preset_info = null;
            if (this.devinfo.fwInfo.num_preset <= 0)
            {
                return;
            }
            this.devinfo.preset_info = new PresetInfo[this.devinfo.fwInfo.num_preset];
            for (int i = 0; i < this.devinfo.fwInfo.num_preset; i++)
            {
                this.ClearPresetInfo(i);
            }
        }
        /// <summary>
        /// Indices at or past num_preset are ignored, while negative ones are not checked. A
        /// cleared slot has id UInt32.MaxValue, bEmpty true and no valid wizard data. Its
        /// connection map has one entry per module of the larger direction: 8 inputs and 12 outputs
        /// give 12 entries.
        /// </summary>
        private void ClearPresetInfo(int pr)
        {
            if (pr >= this.devinfo.fwInfo.num_preset)
            {
                return;
            }
            this.devinfo.preset_info[pr] = new PresetInfo();
            this.devinfo.preset_info[pr].id = UInt32.MaxValue;
            this.devinfo.preset_info[pr].bEmpty = true;
            this.devinfo.preset_info[pr].IsWizardDataValid = false;

            int num_mod = Math.Max(this.NumModIn, this.NumModOut);
            this.devinfo.preset_info[pr].map_size = num_mod;
            this.devinfo.preset_info[pr].map = new PresetConnectionInfo[this.devinfo.preset_info[pr].map_size];
            this.ClearPresetConnectionInfo(ref this.devinfo.preset_info[pr].map, this.devinfo.preset_info[pr].map_size);
        }
        private void ClearPresetConnectionInfo(ref PresetConnectionInfo[] info, int n)
        {
            for (int i = 0; i < n; i++)
            {
                // Each entry gets a new object sized from the current pin and module counts, and
                // the loops below use the dimensions it reports.
                info[i] = new PresetConnectionInfo(this.NumPinIn, this.NumModIn, this.NumModOut);
                for (int jj = 0; jj < info[i].xout_dim; jj++)
                {
                    // Crossover outputs start off, with no band routed, marked by -1.
                    info[i].xo_out.output[jj] = false;
                    info[i].xo_out.band_outch[jj] = -1;
                }
                for (int jj = 0; jj < info[i].xoin_dim; jj++)
                {
                    info[i].xo_in.input[jj] = false;
                    // Crossover inputs and mixer inputs start off, with a mix value of 100 and
                    // subtraction cleared.
                    info[i].xo_in.mixer_val[jj] = 100;
                    info[i].xo_in.mixer_sub[jj] = false;
                }
                for (int jj = 0; jj < info[i].mixer_dim; jj++)
                {
                    info[i].mixer.input[jj] = false;
                    info[i].mixer.mixer_val[jj] = 100;
                    info[i].mixer.mixer_sub[jj] = false;
                }
                // -1 leaves the output pin split unset.
                info[i].pinout_split = -1;
            }
        }
        #endregion
    }

}
