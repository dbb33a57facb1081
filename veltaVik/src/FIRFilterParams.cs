/*
 * Holds FIR filter settings for each live memory and each channel of a device block, plus an
 * optional set of hardware-preset FIR settings per channel, and exposes them to a parameter table,
 * binary files and the DSP. Incoming settings go through LoadParams or LoadHWPreset, which call
 * SetLimits on the source, copy it into an owned FIRChannelParams using the current real sample
 * rate and the limit values, and then redesign the filter with Utility.DesignFIRFilter. The live
 * array is sized by NumLive in the constructor and rebuilt per memory by SetDefaultParams. The
 * hardware-preset store stays null until InitHWPreset or UpdateHWPreset builds it from a
 * per-channel bit mask. Live and preset files share one per-channel record layout, written by
 * SaveInFile and read by LoadFromFile, and the file revision decides tap precision and name field
 * size.
 */
using CommonDefLibrary;
using Shared;
using System;
using System.Collections.Generic;
using System.IO;

namespace veltaVik
{
    namespace DataBlocks
    {
        /// <summary>
        /// Stores one FIRChannelParams per channel for each live memory, plus an optional grid of
        /// hardware-preset FIR settings, and overrides the generic block hooks for table display,
        /// file I/O, preset handling and DSP sending.
        /// </summary>
        public class FIRFilterParams : GenericBlockParams
        {
            /// <summary>
            /// One live memory's settings: one FIRChannelParams per channel, each built with
            /// defaults for the given sample rate.
            /// </summary>
            class FIRPresetParams
            {
                public FIRChannelParams[] channel;

                public FIRPresetParams(int numch, int SR)
                {
                    channel = new FIRChannelParams[numch];
                    for (int ch = 0; ch < numch; ++ch)
                    {
                        channel[ch] = new FIRChannelParams(ch, SR);
                    }
                }
            }

            /// <summary>
            /// Indexed as live[lv].channel[ch]. The constructor creates NumLive entries, and
            /// SetDefaultParams(lv, ...) replaces one entry as a whole.
            /// </summary>
            private FIRPresetParams[] live;

            /// <summary>
            /// Per channel, one FIR setting for every combination of positions of the external
            /// hardware controls that the channel's mask selects, plus a record of which of the 8
            /// controls are selected.
            /// </summary>
            class FIRHWPresetParams
            {
                public FIRChannelParams[][] channel;
                /// <summary>
                /// preset_used[ch][i] is true when bit i of that channel's mask byte is set. Each
                /// channel always has 8 entries.
                /// </summary>
                public bool[][] preset_used;

                public FIRHWPresetParams(int numch, byte[] prmask, ExternalHWControl hwctrl, int SR)
                {
                    channel = new FIRChannelParams[numch][];
                    preset_used = new bool[numch][];
                    for (int ch = 0; ch < numch; ++ch)
                    {
                        preset_used[ch] = new bool[8];
                        // Stays null when no mask bit is set, so channel[ch] is left null.
                        // Otherwise it becomes the product of the position counts of the selected
                        // controls. Example: bits 0 and 2 set, with num_pos[0] = 3 and num_pos[2]
                        // = 4, gives 3 * 4 = 12 preset entries.
                        int? num_pos_all = null;

                        for (int i = 0; i < 8; ++i)
                        {
                            bool bUsed = false;
                            // A channel with no byte in the mask counts as having no controls
                            // selected.
                            if (ch < prmask.Length)
                            {
                                bUsed = ((prmask[ch] >> i) & 0x1) == 0x1;
                            }
                            preset_used[ch][i] = bUsed;

                            if (bUsed)
                            {
                                if (num_pos_all == null) num_pos_all = 1;

                                int num_pos = hwctrl.num_pos[i];

                                num_pos_all = num_pos_all * num_pos;
                            }
                        }

                        // A null result leaves channel[ch] null, which the preset getters below
                        // report as zero presets or null.
                        if (num_pos_all != null)
                        {
                            channel[ch] = new FIRChannelParams[(int)num_pos_all];
                            for (int p = 0; p < num_pos_all; ++p)
                            {
                                channel[ch][p] = new FIRChannelParams(ch, SR);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Null until InitHWPreset or UpdateHWPreset runs. SetDefaultHWPreset, CopyHWPreset and
            /// the single-entry LoadHWPreset index it directly, so it must be built before they are
            /// called.
            /// </summary>
            private FIRHWPresetParams hwpreset;
            /// <summary>
            /// One alignment flag for the whole block, not one per channel. It is written after the
            /// channel records and changed by LoadParams (through wParam) or by SetFIRAlignment.
            /// </summary>
            private bool bAlignment;

            /// <summary>
            /// Bounds passed to every Copy into stored settings, built from the firmware's maximum
            /// FIR order.
            /// </summary>
            private FIRLimitVal limit_val;

            public FIRFilterParams(NUCoreApp obj, DeviceParams dev, ApplicationTab _my_tab, int _dir) : base(obj, dev, _my_tab, _dir)
            {
                bAlignment = false;

                // Built before any settings exist, so later copies already have limits to apply.
                InitLimitVal(device.devinfo.fwInfo.fir_ordermax);

                hwpreset = null;

                // Each memory is filled with defaults without sending anything to the device.
                live = new FIRPresetParams[NumLive];
                for (int lv = 0; lv < NumLive; ++lv)
                {
                    SetDefaultParams(lv, false);
                }

                SetHidden_inApp(-1, -1, true);
            }

            /// <summary>
            /// Returns the parameter ids 0 to 7 to show for a channel, or an empty list to hide the
            /// channel. On the firin tab, when IsFWHEDD is true and IsSOLNEREXDoubleSat is false,
            /// every channel above 0 is hidden. On either FIR tab, the channel is also hidden when
            /// the matching percept block is not bypassed and its type is a linear, minimum or
            /// mixed phase FIR.
            /// </summary>
            public override List<int> GetParamsToTableList(int lv, int ch)
            {
                List<int> pList = new List<int>();

                if (my_tab == ApplicationTab.firin)
                {
                    if (device.IsFWHEDD && device.IsSOLNEREXDoubleSat == false && ch > 0)
                    {
                        return pList;
                    }
                }

                if (my_tab == ApplicationTab.firout)
                {
                    PerceptChannelParams ptrPercept =
                        (device.GetCurrentParams(lv, ch, ApplicationTab.perceptout) as PerceptChannelParams);
                    if (ptrPercept != null)
                    {
                        if (device.GetBypass(ApplicationTab.perceptout, lv, ch) == false)
                        {
                            PerceptFilterTypeMan ptype = ptrPercept.type;
                            if (ptype == PerceptFilterTypeMan.LinPhFIR || ptype == PerceptFilterTypeMan.MinPhFIR ||
                                ptype == PerceptFilterTypeMan.MixedPhFIR)
                            {
                                return pList;
                            }
                        }
                    }
                }
                if (my_tab == ApplicationTab.firin)
                {
                    PerceptChannelParams ptrPercept =
                        (device.GetCurrentParams(lv, ch, ApplicationTab.perceptin) as PerceptChannelParams);
                    if (ptrPercept != null)
                    {
                        if (device.GetBypass(ApplicationTab.perceptin, lv, ch) == false)
                        {
                            PerceptFilterTypeMan ptype = ptrPercept.type;
                            if (ptype == PerceptFilterTypeMan.LinPhFIR || ptype == PerceptFilterTypeMan.MinPhFIR ||
                                ptype == PerceptFilterTypeMan.MixedPhFIR)
                            {
                                return pList;
                            }
                        }
                    }
                }

                // Ids 1 to 7 are labelled and filled in below. Id 0 gets only what the base class
                // provides.
                pList.Add(0);
                pList.Add(1);
                pList.Add(2);
                pList.Add(3);
                pList.Add(4);
                pList.Add(5);
                pList.Add(6);
                pList.Add(7);

                return pList;
            }
            /// <summary>
            /// A non-empty label from the base class takes precedence over the labels below.
            /// </summary>
            public override string GetParamsToTableLabel(int id, int lv, int ch)
            {
                string label = base.GetParamsToTableLabel(id, lv, ch);
                if (label != string.Empty)
                {
                    return label;
                }

                switch(id)
                {
                    case 1:
                        return "Cuistom Filter";
                    case 2:
                        return "Freq Low";
                    case 3:
                        return "Freq High";
                    case 4:
                        return "Window";
                    case 5:
                        return "Type";
                    case 6:
                        return "Filter Length";
                    case 7:
                        return "Decimation Filter";
                }
                return string.Empty;
            }
            public override string GetParamsToTableCustomUM(int id)
            {
                string custom_label = base.GetParamsToTableCustomUM(id);
                if (custom_label != string.Empty)
                {
                    return custom_label;
                }

                // Only the two frequency ids carry a unit.
                if (id == 2 || id == 3)
                {
                    return "Hz";
                }

                return string.Empty;
            }

            /// <summary>
            /// Returns a fresh empty list for every id, so the combobox-typed ids 4 to 7 get no
            /// option items from this class.
            /// </summary>
            public override List<ComboItem> GetParamsToTableComboboxList(int id, int lv, int ch)
            {
                return new List<ComboItem>();
            }
            /// <summary>
            /// Sets the display type through the ref argument and returns the value for one id. A
            /// non-null base result wins. Unknown ids, and memories or channels past the upper
            /// bounds, return null.
            /// </summary>
            public override object GetParamsToTable(int lv, int ch, int id, ref ToTableDataType type)
            {
                if (lv >= NumLive)
                {
                    return null;
                }
                if (ch >= NumMod)
                {
                    return null;
                }

                object ret = base.GetParamsToTable(lv, ch, id, ref type);
                if (ret != null)
                {
                    return ret;
                }

                switch(id)
                {
                    case 1:
                        type = ToTableDataType._string;
                        string str = string.Empty;
                        // Shows "loaded" only when bUseCustom is exactly true. False and null both
                        // show "not loaded".
                        if (live[lv].channel[ch].bUseCustom == true)
                        {
                            str = "loaded";
                        }
                        else
                        {
                            str = "not loaded";
                        }
                        return str;
                    case 2:
                        type = ToTableDataType._double;
                        return live[lv].channel[ch].system.freq1;
                    case 3:
                        type = ToTableDataType._double;
                        return live[lv].channel[ch].system.freq2;
                    case 4:
                        // The window, shape, length and decimation values are returned raw and
                        // marked as combobox cells.
                        type = ToTableDataType._combobox;
                        return live[lv].channel[ch].system.win_type;
                    case 5:
                        type = ToTableDataType._combobox;
                        return live[lv].channel[ch].system.shape;
                    case 6:
                        type = ToTableDataType._combobox;
                        return live[lv].channel[ch].system.len;
                    case 7:
                        type = ToTableDataType._combobox;
                        return live[lv].channel[ch].system.decf;
                }
                return null;
            }
            /// <summary>
            /// Returns the stored FIRChannelParams reference itself, so changes made through it
            /// alter the live settings directly.
            /// </summary>
            public override object GetParams(int lv, int ch)
            {
                if (lv >= NumLive)
                {
                    return null;
                }
                if (ch >= NumMod)
                {
                    return null;
                }

                return (live[lv].channel[ch]);
            }
            
            /// <summary>
            /// Replaces the limits used by later copies. Settings already stored are not
            /// re-clamped.
            /// </summary>
            public void InitLimitVal(int fir_ordermax)
            {
                limit_val = new FIRLimitVal(fir_ordermax);
            }

            public FIRLimitVal FirLimit { get { return limit_val; } }

            /// <summary>
            /// Replaces the whole memory with defaults at the current real sample rate. When
            /// sending, each channel is rebuilt again by the per-channel overload and sent
            /// individually.
            /// </summary>
            public override void SetDefaultParams(int lv, bool bSendDSP)
            {
                if (lv >= NumLive)
                {
                    return;
                }

                live[lv] = new FIRPresetParams(NumMod, device.GetSampleRate(FSSRGet.RealVal));
                if (bSendDSP == true)
                {
                    for (int ch = 0; ch < NumMod; ++ch)
                    {
                        SetDefaultParams(lv, ch, bSendDSP);
                    }
                }
            }
            /// <summary>
            /// A channel index of 0 or more resets that one channel. A negative index resets each
            /// channel in the application's channel selection list. Each reset channel is sent to
            /// the device when bSendDSP is true.
            /// </summary>
            public override void SetDefaultParams(int lv, int ch, bool bSendDSP)
            {
                if (lv >= NumLive)
                {
                    return;
                }
                if (ch >= NumMod)
                {
                    return;
                }

                if (ch >= 0)
                {
                    live[lv].channel[ch] = new FIRChannelParams(ch, device.GetSampleRate(FSSRGet.RealVal));
                    if (bSendDSP == true && ch < NumMod)
                    {
                        // Only this channel's flag is set, so the FIR init state machine targets a
                        // single channel.
                        bool[] bSendCHArrays = new bool[NumMod];
                        bSendCHArrays[ch] = true;
                        device.StateMachine_SendFIRCustom_Init(device.Protocol, my_tab, lv, bSendCHArrays, false, live[lv].channel[ch], 0,0, null);
                    }
                }
                else
                {
                    // Entries equal to -1 in the selection list are skipped.
                    List<int> chsellist = nucore.ChannelSelList;

                    for (int i = 0; i < chsellist.Count; ++i)
                    {
                        if (chsellist[i] == -1)
                        {
                            continue;
                        }

                        live[lv].channel[chsellist[i]] = new FIRChannelParams(chsellist[i], device.GetSampleRate(FSSRGet.RealVal));
                        if (bSendDSP == true && chsellist[i] < NumMod)
                        {
                            bool[] bSendCHArrays = new bool[NumMod];
                            bSendCHArrays[chsellist[i]] = true;
                            device.StateMachine_SendFIRCustom_Init(device.Protocol, my_tab, lv, bSendCHArrays, false, live[lv].channel[chsellist[i]], 0,0, null);
                        }
                    }
                }
            }
            /// <summary>
            /// A bool lParam becomes alignment 1 or 0. Any other lParam becomes -1, which
            /// LoadParams treats as leaving the alignment unchanged.
            /// </summary>
            public override void CopyParams(int dstlv, int dstch, object lParam, object p, bool bSendDSP)
            {
                if (p == null)
                {
                    return;
                }

                int alignment = -1;
                if (lParam is bool)
                {
                    alignment = ((bool)lParam == true) ? 1 : 0;
                }
                LoadParams(dstlv, dstch, alignment, p, bSendDSP);
            }
            /// <summary>
            /// Validates the target, takes the current real sample rate, copies the source into the
            /// stored channel, redesigns the filter and, if asked, sends it. The wParam value also
            /// drives the block alignment flag.
            /// </summary>
            public override void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP)
            {
                if (p == null)
                {
                    return;
                }
                if (lv >= NumLive)
                {
                    return;
                }
                if (ch >= NumMod)
                {
                    return;
                }

                int SR = device.GetSampleRate(FSSRGet.RealVal);

                ((FIRChannelParams)p).SetLimits();

                // Copies the source after SetLimits has been called on it, applying the sample
                // rate and limit values. The stored object keeps its identity.
                live[lv].channel[ch].Copy((FIRChannelParams)p, SR, limit_val);

                // The filter must be redesigned after the copy, so the design reflects the new
                // settings at this sample rate.
                Utility.DesignFIRFilter(live[lv].channel[ch], SR);

                // 1 sets alignment, 0 clears it, and a negative value keeps it. Example: the file
                // loader passes 0, so the flag is cleared here and then set again from the
                // trailing flag the loader reads after the channel records.
                if (wParam >= 0)
                {
                    bAlignment = (wParam == 1) ? true : false;
                }

                if(bSendDSP == true)
                {
                    // The channel is sent only when the device reports it active for this tab.
                    // Otherwise only the stored settings change.
                    if (device.IsActiveIfLight(my_tab, ch))
                    {
                        bool[] bSendCHArrays = new bool[NumMod];
                        bSendCHArrays[ch] = true;

                        device.StateMachine_SendFIRCustom_Init(device.Protocol, my_tab, lv, bSendCHArrays, false, live[lv].channel[ch], 0,0, null);
                    }
                }
            }

            /// <summary>
            /// Writes one channel record in this order: an int that is 1 only when bUseCustom is
            /// true, the system block, the custom tap count (0 when no taps are loaded), the custom
            /// decimation, the original decimation, the file name in a 520-size field, the filter
            /// name in a 2 * DSPNAME_MAXLEN field, and then the taps. LoadFromFile reads the fields
            /// in the same order.
            /// </summary>
            void SaveInFile(BinaryWriter fp, FIRChannelParams param)
            {
                int tmp = (param.bUseCustom == true) ? 1 : 0;
                fp.Write(tmp);

                param.system.SaveInFile(fp);

                // With no taps array a zero count is written, so the loader allocates no taps and
                // sets bUseCustom to null.
                if (param.custom.taps_loaded == null)
                {
                    tmp = 0;
                    fp.Write(tmp);
                }
                else
                {
                    fp.Write(param.custom.len);
                }
                fp.Write((int)param.custom.decf);
                fp.Write((int)param.custom.original_decf);
                Utility.SaveStringInFile(fp, param.custom.file_name, 520, true);
                Utility.SaveStringInFile(fp, param.custom.filter_name, 2*CommonDef.DSPNAME_MAXLEN, true);

                if (param.custom.taps_loaded != null)
                {
                    if (param.custom.len > 0)
                    {
                        for (int i = 0; i < param.custom.len; ++i)
                        {
                            // The taps are float, so each is written as a 4-byte single, matching
                            // what the loader expects from the FIRSIZEOF_MEMOPT revision onward.
                            fp.Write(param.custom.taps_loaded[i]);
                        }
                    }
                }
            }
            /// <summary>
            /// Writes one channel record, or every channel when ch is -1, followed by one alignment
            /// int. A memory index out of range writes nothing at all, not even the alignment int.
            /// </summary>
            public override void SaveLiveMemDataInFile_Binary(BinaryWriter fp, int lv, int ch, int manid)
            {
                if(lv < 0)
                {
                    return;
                }
                if (lv >= NumLive)
                {
                    return;
                }

                int sChannel = ch;
                int eChannel = ch + 1;
                if (ch == -1)
                {
                    sChannel = 0;
                    eChannel = NumMod;
                }

                for (int i = sChannel; i < eChannel; ++i)
                {
                    SaveInFile(fp, live[lv].channel[i]);
                }
                int tmp = (Alignment == true) ? 1 : 0;
                fp.Write(tmp);
            }

            /// <summary>
            /// Reads one channel record into tmp. It returns false on a negative system length or
            /// decimation, a negative custom length or decimation, or a custom length above
            /// FIR_SWMAXLEN_NODEC. On a false return the stream is left partway through the record.
            /// </summary>
            bool LoadFromFile(int rev, BinaryReader fp, FIRChannelParams tmp)
            {
                int bf = fp.ReadInt32();
                tmp.bUseCustom = (bf == 1) ? true : false;

                tmp.system.LoadFromFile(rev, fp);

                // These checks run right after the system block is read, before any custom fields.
                if (tmp.system.len < 0)
                {
                    return false;
                }
                if (tmp.system.decf < 0)
                {
                    return false;
                }
                tmp.custom.len = fp.ReadInt32();
                // A zero custom length sets bUseCustom to null, whatever flag was read above.
                if (tmp.custom.len == 0)
                {
                    tmp.bUseCustom = null;
                }
                tmp.custom.decf = (FIRFilterDec)fp.ReadInt32();
                tmp.custom.original_decf = (FIRFilterDec)fp.ReadInt32();
                Utility.LoadStringFromFile(fp, ref tmp.custom.file_name, 520, true);

                // Files before FIR_UPDATING have no filter name field. Before LOADSAVESTRING_FIX
                // the field is DSPNAME_MAXLEN in size; from then on it is twice that, matching
                // SaveInFile.
                if (rev >= RevChange.FIR_UPDATING)
                {
                    int size = 2 * CommonDef.DSPNAME_MAXLEN;
                    if (rev < RevChange.LOADSAVESTRING_FIX)
                    {
                        size = CommonDef.DSPNAME_MAXLEN;
                    }

                    Utility.LoadStringFromFile(fp, ref tmp.custom.filter_name, size, true);
                }


                if (tmp.custom.len < 0)
                {
                    return false;
                }
                if (tmp.custom.decf < 0)
                {
                    return false;
                }
                // The length is checked before allocation, so the taps array never exceeds
                // FIR_SWMAXLEN_NODEC entries.
                if (tmp.custom.len > CommonDef.FIR_SWMAXLEN_NODEC)
                {
                    return false;
                }
                if (tmp.custom.len > 0)
                {
                    tmp.custom.taps_loaded = new float[tmp.custom.len];
                    // Older files store taps as 8-byte doubles, which are narrowed to float. Newer
                    // files store 4-byte singles.
                    if (rev < RevChange.FIRSIZEOF_MEMOPT)
                    {
                        for (int i = 0; i < tmp.custom.len; ++i)
                        {
                            double dVal = fp.ReadDouble();
                            tmp.custom.taps_loaded[i] = (float)dVal;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < tmp.custom.len; ++i)
                        {
                            float fVal = fp.ReadSingle();
                            tmp.custom.taps_loaded[i] = fVal;
                        }
                    }
                }

                return true;
            }
            /// <summary>
            /// Loads live data for one channel, or all channels when ch is -1. From the
            /// BLOCK_NUMCHMAX revision, a memory index past NumLive returns true without reading
            /// anything. Older files with ch -1 hold NumChMax records instead of NumMod. Example:
            /// an old file with NumChMax 6 and NumMod 4 reads 6 records and applies the first 4. A
            /// new file with NumMod 8 and NumChMax 6 reads records for channels 0 to 5 and resets
            /// channels 6 and 7 to defaults.
            /// </summary>
            public override bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
            {
                if(rev >= RevChange.BLOCK_NUMCHMAX)
                {
                    if (lv >= NumLive)
                    {
                        return true;
                    }
                }

                int sChannel = ch;
                int eChannel = ch + 1;
                if (ch == -1)
                {
                    sChannel = 0;
                    eChannel = NumMod;
                    if (rev < RevChange.BLOCK_NUMCHMAX)
                    {
                        eChannel = NumChMax;
                    }
                }

                for (int i = sChannel; i < eChannel; ++i)
                {
                    FIRChannelParams tmp = new FIRChannelParams(i, device.GetSampleRate(FSSRGet.RealVal));
                    // Records are read only for channels that exist in the file. With a negative
                    // lv they are parsed and discarded, which keeps the stream position in step.
                    if (i < NumChMax)
                    {
                        if (LoadFromFile(rev, fp, tmp) == false)
                        {
                            return false;
                        }

                        if (lv >= 0 && i < NumMod)
                        {
                            // Passing 0 clears the alignment flag for now. The trailing flag read
                            // after the loop sets its final value.
                            LoadParams(lv, i, 0, tmp, false);
                        }
                    }
                    else if (lv >= 0)
                    {
                        // Channels beyond the file's channel count get defaults without any device
                        // send. Indexes past NumMod are ignored by SetDefaultParams.
                        SetDefaultParams(lv, i, false);                        
                    }
                }

                int bf = fp.ReadInt32();
                // Applied without a DSP send. SetFIRAlignment also does nothing when the value is
                // unchanged.
                SetFIRAlignment((bf == 1) ? true : false, false);

                return true;
            }
            /// <summary>
            /// Redesigns every live channel's filter at the new rate. Hardware-preset entries are
            /// not redesigned here.
            /// </summary>
            public override void OnSampleRateChange(int NewVal)
            {
                for (int lv = 0; lv < NumLive; ++lv)
                {
                    for (int ch = 0; ch < NumMod; ++ch)
                    {
                        Utility.DesignFIRFilter(live[lv].channel[ch], NewVal);
                    }
                }
            }

            public bool Alignment { get { return bAlignment; } }
            /// <summary>
            /// Updates the flag, and sends the device audio-data command only when the value
            /// actually changes and bSendDSP is true.
            /// </summary>
            public void SetFIRAlignment(bool value, bool bSendDSP)
            {
                if (value != bAlignment)
                {
                    bAlignment = value;
                    if(bSendDSP == true)
                    {
                        nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.DEVINFO_SET_AUDIODATA,
                            0, 0, 0, 0);
                    }
                }
            }

            /// <summary>
            /// Builds a fresh preset store from the mask, discarding any existing presets, and then
            /// resets every entry to defaults.
            /// </summary>
            public override void InitHWPreset(byte[] prmask)
            {
                hwpreset = new FIRHWPresetParams(NumMod, prmask, device.extHWctr, device.GetSampleRate(FSSRGet.RealVal));
                SetDefaultHWPreset();
            }
            /// <summary>
            /// Updates the preset store to a new mask while keeping existing entries where
            /// possible. A channel whose entry count is unchanged keeps its presets as they are. A
            /// changed count rebuilds the array. A mask with no bits set clears the channel to
            /// null.
            /// </summary>
            public override void UpdateHWPreset(byte[] prmask)
            {
                if (hwpreset == null)
                {
                    InitHWPreset(prmask);
                    return;
                }

                for(int ch = 0; ch < NumMod; ++ch)
                {
                    bool[] bUsed_chk = new bool[8];

                    int? num_pos_all = null;

                    for (int i = 0; i < 8; ++i)
                    {
                        bool bUsed = false;
                        if (ch < prmask.Length)
                        {
                            bUsed = ((prmask[ch] >> i) & 0x1) == 0x1;
                        }
                        bUsed_chk[i] = bUsed;

                        if (bUsed)
                        {
                            if (num_pos_all == null) num_pos_all = 1;

                            int num_pos = device.extHWctr.num_pos[i];

                            num_pos_all = num_pos_all * num_pos;
                        }
                    }

                    // The used-control list is refreshed even when the entry count is unchanged.
                    Array.Copy(bUsed_chk, hwpreset.preset_used[ch], bUsed_chk.Length);

                    int SR = device.GetSampleRate(FSSRGet.RealVal);

                    if (num_pos_all != null)
                    {
                        if (hwpreset.channel[ch] == null || num_pos_all != hwpreset.channel[ch].Length)
                        {
                            int old_num_pos_all = (hwpreset.channel[ch] == null) ? 0 : hwpreset.channel[ch].Length;
                            // The old entries are copied aside before the channel array is
                            // replaced. Example: growing from 6 to 12 entries keeps entries 0 to 5
                            // and defaults 6 to 11; shrinking from 12 to 6 keeps entries 0 to 5.
                            FIRChannelParams[] old_FIRs = new FIRChannelParams[old_num_pos_all];
                            for(int p = 0; p < old_num_pos_all; ++p)
                            {
                                old_FIRs[p] = new FIRChannelParams(ch, SR);
                                old_FIRs[p].Copy(hwpreset.channel[ch][p], SR, limit_val); 
                            }

                            hwpreset.channel[ch] = new FIRChannelParams[(int)num_pos_all];
                            for (int p = 0; p < num_pos_all; ++p)
                            {
                                hwpreset.channel[ch][p] = new FIRChannelParams(ch, SR);
                                if (p < old_num_pos_all)
                                {
                                    hwpreset.channel[ch][p].Copy(old_FIRs[p], SR, limit_val);
                                }
                                else
                                {
                                    // This works because the new array is already assigned to
                                    // hwpreset.channel[ch], so the default entry replaces the one
                                    // just created.
                                    SetDefaultHWPreset(ch, p);
                                }
                            }                            
                        }
                    }
                    else
                    {
                        hwpreset.channel[ch] = null;
                    }
                }
            }
            /// <summary>
            /// Converts the current control selections into an entry index through the device,
            /// using this channel's used-control list. An index outside the channel's entries
            /// yields null from the indexed overload.
            /// </summary>
            public override object GetHWPreset(int ch, int[] curr_sel)
            {
                if (hwpreset == null)
                {
                    return null;
                }
                if (ch >= hwpreset.channel.Length)
                {
                    return null;
                }

                int index = device.GetHWPresetIndex(hwpreset.preset_used[ch], curr_sel);

                return GetHWPreset(ch, index);
            }
            /// <summary>
            /// Returns the channel's preset array itself, or null when no store exists or the
            /// channel has no controls selected.
            /// </summary>
            public override object GetAllHWPreset(int ch)
            {
                if (hwpreset == null)
                {
                    return null;
                }
                if (ch >= hwpreset.channel.Length)
                {
                    return null;
                }

                return hwpreset.channel[ch];
            }
            /// <summary>
            /// Reports 0 both when no store exists and when the channel has no controls selected.
            /// </summary>
            public override int GetNumHWPreset(int ch)
            {
                if(hwpreset == null)
                {
                    return 0;
                }

                if(hwpreset.channel[ch] == null)
                {
                    return 0;
                }

                return hwpreset.channel[ch].Length;
            }
            public override bool[] GetHWPresetUsedList(int ch)
            {
                if(hwpreset == null)
                {
                    return null;
                }

                return hwpreset.preset_used[ch];
            }
            /// <summary>
            /// Returns the stored entry reference, or null when there is no store or channel array,
            /// or when the index is out of range.
            /// </summary>
            public override object GetHWPreset(int ch, int hwpr)
            {
                if (hwpreset == null)
                {
                    return null;
                }

                if (hwpreset.channel[ch] == null)
                {
                    return null;
                }

                if (hwpr < 0)
                {
                    return null;
                }
                if (hwpr >= hwpreset.channel[ch].Length)
                {
                    return null;
                }

                return (hwpreset.channel[ch][hwpr]);
            }
            /// <summary>
            /// Resets every entry of each channel that has presets. This requires hwpreset to be
            /// built.
            /// </summary>
            public override void SetDefaultHWPreset()
            {
                for (int ch = 0; ch < NumMod; ++ch)
                {
                    if (hwpreset.channel[ch] != null)
                    {
                        for (int hwpr = 0; hwpr < hwpreset.channel[ch].Length; ++hwpr)
                        {
                            SetDefaultHWPreset(ch, hwpr);
                        }
                    }
                }
            }
            /// <summary>
            /// A channel index of 0 or more resets that one entry if it exists. A negative index
            /// resets entry hwpr in each selected channel that has at least hwpr + 1 entries,
            /// skipping -1 slots. Nothing is sent to the device.
            /// </summary>
            public override void SetDefaultHWPreset(int ch, int hwpr)
            {
                if (ch >= NumMod)
                {
                    return;
                }

                if (ch >= 0 && hwpreset.channel[ch] == null)
                {
                    return;
                }

                bool[] bSendCHArrays = new bool[NumMod];

                if (ch >= 0)
                {
                    if (hwpr < hwpreset.channel[ch].Length)
                    {
                        hwpreset.channel[ch][hwpr] = new FIRChannelParams(ch, device.GetSampleRate(FSSRGet.RealVal));
                    }
                }
                else
                {
                    List<int> chsellist = nucore.ChannelSelList;

                    for (int i = 0; i < chsellist.Count; ++i)
                    {
                        if (chsellist[i] == -1)
                        {
                            continue;
                        }

                        if (hwpreset.channel[chsellist[i]] != null && hwpr < hwpreset.channel[chsellist[i]].Length)
                        {
                            hwpreset.channel[chsellist[i]][hwpr] = new FIRChannelParams(chsellist[i], device.GetSampleRate(FSSRGet.RealVal));
                            bSendCHArrays[chsellist[i]] = true;
                        }
                    }
                }
            }
            /// <summary>
            /// Copies a FIRChannelParams[] into a channel's presets via LoadHWPreset, one entry at
            /// a time. Nothing happens when the source is null or the channel has no preset array.
            /// </summary>
            public override void CopyHWPreset(int dstch, object p)
            {
                if (p == null)
                {
                    return;
                }

                if(hwpreset.channel[dstch] == null)
                {
                    return;
                }

                int lenhw = hwpreset.channel[dstch].Length;
                int lensrc = ((FIRChannelParams[])p).Length;

                // On firmware at or after the SOLNEREX_VCB_phase2 revision, a 12-entry target
                // taking an 18-entry source receives the first two of each group of three source
                // entries (0,1, 3,4, ... 15,16), skipping every third.
                if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase2) && lenhw == 12 && lensrc == 18)
                {
                    LoadHWPreset(dstch, 0, 0, ((FIRChannelParams[])p)[0]);
                    LoadHWPreset(dstch, 1, 0, ((FIRChannelParams[])p)[1]);
                    LoadHWPreset(dstch, 2, 0, ((FIRChannelParams[])p)[3]);
                    LoadHWPreset(dstch, 3, 0, ((FIRChannelParams[])p)[4]);
                    LoadHWPreset(dstch, 4, 0, ((FIRChannelParams[])p)[6]);
                    LoadHWPreset(dstch, 5, 0, ((FIRChannelParams[])p)[7]);
                    LoadHWPreset(dstch, 6, 0, ((FIRChannelParams[])p)[9]);
                    LoadHWPreset(dstch, 7, 0, ((FIRChannelParams[])p)[10]);
                    LoadHWPreset(dstch, 8, 0, ((FIRChannelParams[])p)[12]);
                    LoadHWPreset(dstch, 9, 0, ((FIRChannelParams[])p)[13]);
                    LoadHWPreset(dstch, 10, 0, ((FIRChannelParams[])p)[15]);
                    LoadHWPreset(dstch, 11, 0, ((FIRChannelParams[])p)[16]);
                    return;
                }

                // Otherwise entries are paired by index up to the shorter length. Example: a
                // 6-entry target with a 4-entry source copies entries 0 to 3 and leaves 4 and 5
                // untouched.
                int num = Math.Min(lenhw, lensrc);
                for (int i = 0; i < num; ++i)
                {
                    LoadHWPreset(dstch, i, 0, ((FIRChannelParams[])p)[i]);
                }
            }
            /// <summary>
            /// Calls SetLimits on the source, copies it into an existing preset entry at the
            /// current rate and limits, and redesigns that entry's filter. A missing channel array
            /// or an out-of-range index is ignored, and nothing is sent to the device.
            /// </summary>
            public override void LoadHWPreset(int ch, int hwpr, int wParam, object p)
            {
                if (p == null)
                {
                    return;
                }
                if (ch >= NumMod)
                {
                    return;
                }
                if (hwpreset.channel[ch] == null)
                {
                    return;
                }
                if (hwpr >= hwpreset.channel[ch].Length)
                {
                    return;
                }

                ((FIRChannelParams)p).SetLimits();

                int SR = device.GetSampleRate(FSSRGet.RealVal);

                hwpreset.channel[ch][hwpr].Copy((FIRChannelParams)p, SR, limit_val);

                Utility.DesignFIRFilter(hwpreset.channel[ch][hwpr], SR);
            }
            /// <summary>
            /// Copies the preset picked by the current control selection into live memory lv for
            /// one channel, or for all channels when ch is -1, and redesigns each copied channel.
            /// Channels with no matching preset keep their live settings. Nothing is sent to the
            /// device here.
            /// </summary>
            public override void LoadHWPreset(int lv, int ch, int[] curr_sel)
            {
                int sChannel = ch;
                int eChannel = ch + 1;
                if (ch == -1)
                {
                    sChannel = 0;
                    eChannel = NumMod;
                }

                int SR = device.GetSampleRate(FSSRGet.RealVal);

                for (int i = sChannel; i < eChannel; ++i)
                {
                    FIRChannelParams param = GetHWPreset(i, curr_sel) as FIRChannelParams;
                    if (param != null)
                    {
                        live[lv].channel[i].Copy(param, SR, limit_val);
                        Utility.DesignFIRFilter(live[lv].channel[i], SR);
                    }
                }
            }

            /// <summary>
            /// Per channel, writes an int entry count followed by that many records in the
            /// SaveInFile layout. The count is 0 when the store or the channel's array is missing.
            /// </summary>
            public override void SaveHWPresetDataInFile_Binary(BinaryWriter fp, int ch, int manid)
            {
                int sChannel = ch;
                int eChannel = ch + 1;
                if (ch == -1)
                {
                    sChannel = 0;
                    eChannel = NumMod;
                }
                for (int c = sChannel; c < eChannel; ++c)
                {
                    int len = 0;
                    if (hwpreset != null)
                    {
                        if (hwpreset.channel[c] != null)
                        {
                            len = hwpreset.channel[c].Length;
                            fp.Write(len);

                            for (int i = 0; i < len; ++i)
                            {
                                SaveInFile(fp, hwpreset.channel[c][i]);
                            }
                        }
                        else
                        {
                            fp.Write(len);
                        }
                    }
                    else
                    {
                        fp.Write(len); // empty
                    }
                }
            }
            /// <summary>
            /// Per channel, reads an entry count and then that many records. Every record is parsed
            /// even when it is not stored, so the stream stays in step. Records that fit the
            /// current entry count are loaded through LoadHWPreset; others are not stored. A
            /// malformed record returns false immediately.
            /// </summary>
            public override bool LoadHWPresetDataFromFile_Binary(int rev, int manid, BinaryReader fp, int ch)
            {
                int sChannel = ch;
                int eChannel = ch + 1;
                if (ch == -1)
                {
                    sChannel = 0;
                    eChannel = NumMod;
                }

                for (int c = sChannel; c < eChannel; ++c)
                {
                    int len = fp.ReadInt32();
                    for (int i = 0; i < len; ++i)
                    {
                        FIRChannelParams tmp = new FIRChannelParams(c, device.GetSampleRate(FSSRGet.RealVal));
                        if (LoadFromFile(rev, fp, tmp) == false)
                        {
                            return false;
                        }

                        if (hwpreset != null)
                        {
                            if (hwpreset.channel[c] != null)
                            {
                                if (i < hwpreset.channel[c].Length)
                                {
                                    LoadHWPreset(c, i, 0, tmp);
                                }
                                else
                                {
                                    SetDefaultHWPreset(c, i);
                                }
                            }
                        }
                    }
                }

                return true;
            }
        }

    }
}
