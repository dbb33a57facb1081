/*
 * Keeps delay settings for each live memory and channel, plus a table of hardware-preset delay
 * settings for each channel. It moves these settings between the UI table, the DSP, XML and binary
 * files. Live settings are created for every live memory in the constructor, but the
 * hardware-preset table stays null until InitHWPreset or UpdateHWPreset is given a mask byte per
 * channel. Each set bit in a channel's byte enables one of eight external controls, and the
 * channel gets one preset slot for each combination of the enabled controls' positions. Incoming
 * values pass through SetLimits before being copied in, and in this block only live-memory changes
 * are sent to the DSP.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Shared;
using System.Xml;
using System.IO;

using CommonDefLibrary;

namespace veltaVik.DataBlocks
{
    public class DelayParams : GenericBlockParams
    {
        /// <summary>
        /// Command code passed to every DSPSendCommand call made by this block.
        /// </summary>
        private const int CMD_REQ_BLOCKPARAMS = 65286;

        /// <summary>
        /// Settings for one live memory, one entry per channel; the constructor fills every slot so
        /// no entry is left null.
        /// </summary>
        private class DelayPresetParams
        {
            public Shared.DelayChannelParams[] channel;

            public DelayPresetParams(int numch)
            {
                channel = new DelayChannelParams[numch];
                for (int i = 0; i < numch; i++)
                {
                    channel[i] = new DelayChannelParams();
                }
            }
        }

        /// <summary>
        /// For each channel, preset_used flags which of the eight controls are enabled, and channel
        /// holds one settings entry per combination of their positions.
        /// </summary>
        private class DelayHWPresetParams
        {
            public DelayChannelParams[][] channel;
            public bool[][] preset_used;

            public DelayHWPresetParams(int numch, byte[] prmask, Shared.ExternalHWControl hwctrl)
            {
                channel = new DelayChannelParams[numch][];
                preset_used = new bool[numch][];

                for (int j = 0; j < numch; j++)
                {
                    preset_used[j] = new bool[8];
                    // Null means no control is enabled yet, which is kept apart from a product of
                    // 1 so that the channel's slot array stays null.
                    int? _len = null;

                    for (int i = 0; i < 8; i++)
                    {
                        bool used = false;
                        // Channels past the end of the mask count as having no controls enabled.
                        if (j < prmask.Length)
                        {
                            used = ((prmask[j] >> i) & 0x01) == 1;
                        }

                        preset_used[j][i] = used;

                        if (used)
                        {
                            if (_len == null) _len = 1;
                            // Example: a mask byte of 0b00000101 with num_pos[0] = 3 and
                            // num_pos[2] = 4 gives 3 * 4 = 12 slots.
                            _len *= hwctrl.num_pos[i];
                        }
                    }

                    if (_len != null)
                    {
                        channel[j] = new DelayChannelParams[_len.Value];

                        for (int i = 0; i < _len.Value; i++)
                        {
                            channel[j][i] = new DelayChannelParams();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexed by live memory, then by channel.
        /// </summary>
        DelayPresetParams[] live;
        /// <summary>
        /// Null until InitHWPreset runs; most hardware-preset getters return null or 0 while it is
        /// null.
        /// </summary>
        DelayHWPresetParams hwpreset;

        public DelayParams(NUCoreApp obj, DeviceParams dev, ApplicationTab _my_tab, int _dir) 
            : base(obj, dev, _my_tab, _dir)
        {
            hwpreset = null;

            // Filled with bSendDSP false, so construction sends nothing to the DSP.
            live = new DelayPresetParams[NumLive];

            for ( int i = 0; i < NumLive; i++ )
            {
                SetDefaultParams(i, false);
            }
        }
        
        /// <summary>
        /// Rows shown in the table, in this order; the same list is returned for every lv and ch.
        /// </summary>
        public override List<int> GetParamsToTableList(int lv, int ch)
        {
            return new List<int>()
                {
                    (int)GenericParam.ID.SAMPLE_RATE,   // 0 Hz
                    (int)GenericParam.ID.DELAY,         // 1 sec
                };
        }
        
        /// <summary>
        /// The base class answers first, and DELAY is labelled here only when the base returns an
        /// empty string.
        /// </summary>
        public override string GetParamsToTableLabel(int id, int lv, int ch)
        {
            string ret = base.GetParamsToTableLabel(id, lv, ch);
            if (ret != String.Empty) return ret;

            if (id == (int)GenericParam.ID.DELAY)
                return "Delay";

            return String.Empty;
        }

        /// <summary>
        /// Same fallback order as the label: the unit is given here only when the base has none.
        /// </summary>
        public override string GetParamsToTableCustomUM(int id)
        {
            string ret = base.GetParamsToTableCustomUM(id);
            if (ret != String.Empty) return ret;

            if (id == (int)GenericParam.ID.DELAY)
                return "ms";

            return String.Empty;
        }

        /// <summary>
        /// The stored delay is converted from the reference unit to milliseconds for display; lv or
        /// ch at or above their counts yields null.
        /// </summary>
        public override object GetParamsToTable(int lv, int ch, int id, ref ToTableDataType type)
        {
            if (lv >= NumLive) return null;
            if (ch >= NumMod) return null;

            object ret = base.GetParamsToTable(lv, ch, id, ref type);
            if (ret != null) return ret;

            if (id == (int)GenericParam.ID.DELAY)
            {
                type = ToTableDataType._double;
                return Utility.ConvertDelay(UMType.reference, live[lv].channel[ch].delay_time, UMType.msec, 0);
            }

            return null;
        }

        public override object GetParams(int lv, int ch)
        {
            if (lv >= NumLive)
                return null;
            if (ch >= NumMod)
                return null;

            return live[lv].channel[ch];
        }

        /// <summary>
        /// Replaces the whole live memory with defaults. When bSendDSP is set, each channel is
        /// reset again through the per-channel overload so that one command goes out per channel.
        /// </summary>
        public override void SetDefaultParams(int lv, bool bSendDSP)
        {
            if ( lv >= NumLive)
                return;

            live[lv] = new DelayPresetParams(NumMod);

            if (bSendDSP)
            {
                for (int ch = 0; ch < NumMod; ch++)
                {
                    SetDefaultParams(lv, ch, bSendDSP);
                }
            }
        }

        /// <summary>
        /// A channel of 0 or more resets just that channel. A negative channel resets every entry
        /// in nucore.ChannelSelList except -1.
        /// </summary>
        public override void SetDefaultParams(int lv, int ch, bool bSendDSP)
        {
            if (lv >= NumLive)
                return;

            if (ch >= NumMod)
                return;

            bool[] ch_list = new bool[NumMod];

            if (ch >= 0)
            {
                live[lv].channel[ch] = new DelayChannelParams();

                if (bSendDSP)
                {
                    if (ch < NumMod)
                    {
                        ch_list[ch] = true;

                        nucore.DSPSendCommand(device.SN, false, CMD_REQ_BLOCKPARAMS, lv, ch_list, (int)my_tab, live[lv].channel[ch].delay_time, null);
                    }
                }
            }
            else
            {
                List<int> ch_sel = nucore.ChannelSelList;

                foreach (int chsel in ch_sel)
                {
                    if (chsel != -1)
                    {
                        live[lv].channel[chsel] = new DelayChannelParams();
                        ch_list[chsel] = true;
                    }
                }

                if (bSendDSP)
                {
                    // One command covers all reset channels through ch_list; it carries the delay
                    // of the first real selection, which equals the others since all were just
                    // reset to defaults.
                    if (ch < NumMod && ch_sel.Any(c => c != -1))
                    {
                        nucore.DSPSendCommand(device.SN, false, CMD_REQ_BLOCKPARAMS, lv, ch_list, (int)my_tab, live[lv].channel[ch_sel.First(c => c != -1)].delay_time, null);
                    }
                }
            }
        }

        /// <summary>
        /// lParam must be a boxed int; it becomes wParam, which LoadParams here does not read.
        /// </summary>
        public override void CopyParams(int dstlv, int dstch, object lParam, object p, bool bSendDSP)
        {
            if (p == null)
                return;

            LoadParams(dstlv, dstch, (int)lParam, p, bSendDSP);
        }

        public override void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP)
        {
            if (p == null)
                return;

            if (lv >= NumLive)
                return;

            if (ch >= NumMod)
                return;

            // Limits for this tab are applied to the incoming object itself before its values are
            // copied into live memory.
            Shared.DelayChannelParams param = p as Shared.DelayChannelParams;
            param.SetLimits(my_tab);

            live[lv].channel[ch].Copy(param);

            if (bSendDSP)
            {
                // The DSP is updated only if the device reports this channel as active for this
                // tab.
                if (device.IsActiveIfLight(my_tab, ch))
                {
                    bool[] ch_list = new bool[NumMod];
                    ch_list[ch] = true;

                    nucore.DSPSendCommand(device.SN, false, CMD_REQ_BLOCKPARAMS, lv, ch_list, (int)my_tab, live[lv].channel[ch].delay_time, null);
                }
            }
        }

        /// <summary>
        /// The block is named DelayIn for the delayin tab and DelayOut for any other tab. The delay
        /// is written with format N5 and unit "sec", and the method always returns true.
        /// </summary>
        public override bool SaveLiveMemDataInXML(XmlDocument xml, XmlNode pMain, int lv, int ch)
        {
            XmlNode block = xml.CreateElement("Block");
            WriteXMLHeader(xml, block, my_tab == ApplicationTab.delayin ? "DelayIn" : "DelayOut", lv, ch);

            WriteXMLParams(xml, block, "Delay", "N5", live[lv].channel[ch].delay_time, "sec");

            pMain.AppendChild(block);
            return true;
        }

        private void SaveInFile(BinaryWriter fp, DelayChannelParams param)
        {
            fp.Write(param.delay_time);
        }

        /// <summary>
        /// A channel of -1 writes every channel in order, otherwise one channel; a negative or
        /// out-of-range lv writes nothing.
        /// </summary>
        public override void SaveLiveMemDataInFile_Binary(System.IO.BinaryWriter fp, int lv, int ch, int manid)
        {
            if (lv < 0) return;
            if (lv >= NumLive) return;

            int stch = ch;
            int edch = ch + 1;

            if (ch == -1)
            {
                stch = 0;
                edch = NumMod;
            }

            for (int i = stch; i < edch; i++)
            {
                SaveInFile(fp, live[lv].channel[i]);
            }
        }

        private bool LoadFromFile(int rev, BinaryReader fp, DelayChannelParams tmp)
        {
            tmp.delay_time = fp.ReadDouble();

            return true;
        }

        /// <summary>
        /// Must read exactly what the writer produced. From revision BLOCK_NUMCHMAX on, an lv past
        /// NumLive returns at once; for older revisions an all-channel record holds NumChMax values
        /// instead of NumMod.
        /// </summary>
        public override bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
        {
            if (rev >= RevChange.BLOCK_NUMCHMAX && lv >= NumLive)
                return true;

            int stch = ch;
            int edch = ch + 1;

            if (ch == -1)
            {
                stch = 0;
                edch = NumMod;

                if (rev < RevChange.BLOCK_NUMCHMAX)
                    edch = NumChMax;
            }

            for (int i = stch; i < edch; i++)
            {
                Shared.DelayChannelParams tmp = new Shared.DelayChannelParams();

                // Channels stored in the file are always read, even when lv is negative or the
                // channel is past NumMod, so the stream stays aligned; they are stored only when
                // in range. Example: NumChMax 4, NumMod 6, newer revision, ch -1 gives four reads,
                // then defaults for channels 4 and 5.
                if (i < NumChMax)
                {
                    LoadFromFile(rev, fp, tmp);

                    if (lv >= 0 && i < NumMod)
                        LoadParams(lv, i, 0, tmp, false);
                }
                else if (lv >= 0)
                {
                    SetDefaultParams(lv, i, false);
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the whole table from the mask and resets every slot to defaults.
        /// </summary>
        public override void InitHWPreset(byte[] prmask)
        {
            hwpreset = new DelayHWPresetParams(NumMod, prmask, device.extHWctr);
            SetDefaultHWPreset();
        }

        /// <summary>
        /// Later calls keep the table but resize it per channel, keeping existing slots by index. A
        /// channel with no enabled control loses its slots.
        /// </summary>
        public override void UpdateHWPreset(byte[] prmask)
        {
            if (hwpreset == null)
            {
                InitHWPreset(prmask);
                return;
            }

            for (int j = 0; j < NumMod; j++)
            {
                bool[] _used = new bool[8];
                int? _len = null;

                for (int i = 0; i < 8; i++)
                {
                    bool used = false;
                    if (j < prmask.Length)
                    {
                        used = ((prmask[j] >> i) & 0x01) == 1;
                    }

                    _used[i] = used;

                    if (used)
                    {
                        if (_len == null) _len = 1;
                        _len *= device.extHWctr.num_pos[i];
                    }
                }

                // The flags are copied into the existing array, so references handed out by
                // GetHWPresetUsedList see the change.
                Array.Copy(_used, hwpreset.preset_used[j], _used.Length);

                if (_len == null)
                {
                    hwpreset.channel[j] = null;
                }

                if (_len != null)
                {
                    // When the length is unchanged, the values are left untouched. Example:
                    // growing from 3 to 6 keeps slots 0–2 and defaults slots 3–5; shrinking from 6
                    // to 4 keeps slots 0–3.
                    if (hwpreset.channel[j] == null || _len != hwpreset.channel[j].Length)
                    {
                        int _old = (hwpreset.channel[j] == null) ? 0 : hwpreset.channel[j].Length;
                        // The old values are snapshotted because the slot array is replaced before
                        // they are copied back.
                        Shared.DelayChannelParams[] _params = new DelayChannelParams[_old];

                        for (int i = 0; i < _old; i++)
                        {
                            _params[i] = new DelayChannelParams();
                            _params[i].Copy(hwpreset.channel[j][i]);
                        }

                        hwpreset.channel[j] = new DelayChannelParams[_len.Value];

                        for (int i = 0; i < _len.Value; i++)
                        {
                            hwpreset.channel[j][i] = new DelayChannelParams();

                            if (i < _old)
                            {
                                hwpreset.channel[j][i].Copy(_params[i]);
                            }
                            else
                            {
                                SetDefaultHWPreset(j, i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The current control positions are turned into a slot index by the device, using this
        /// channel's enabled controls; the index overload then range-checks it.
        /// </summary>
        public override object GetHWPreset(int ch, int[] curr_sel)
        {
            if (hwpreset == null)
                return null;

            if (ch >= hwpreset.channel.Length)
                return null;

            int hwpr = device.GetHWPresetIndex(hwpreset.preset_used[ch], curr_sel);

            return GetHWPreset(ch, hwpr);
        }

        /// <summary>
        /// Returns the channel's live slot array itself, or null.
        /// </summary>
        public override object GetAllHWPreset(int ch)
        {
            if (hwpreset == null)
                return null;

            if (ch >= hwpreset.channel.Length)
                return null;

            return hwpreset.channel[ch];
        }

        /// <summary>
        /// 0 when there is no table or the channel has no enabled controls.
        /// </summary>
        public override int GetNumHWPreset(int ch)
        {
            if (hwpreset == null)
                return 0;

            if (hwpreset.channel[ch] == null)
                return 0;

            return hwpreset.channel[ch].Length;
        }
        
        public override bool[] GetHWPresetUsedList(int ch)
        {
            if (hwpreset == null)
                return null;

            return hwpreset.preset_used[ch];
        }
        
        /// <summary>
        /// Null for any index outside the channel's slots, including negative ones.
        /// </summary>
        public override object GetHWPreset(int ch, int hwpr)
        {
            if (hwpreset == null)
                return null;

            if (hwpreset.channel[ch] == null)
                return null;

            if (hwpr < 0)
                return null;
            
            if (hwpr >= hwpreset.channel[ch].Length)
                return null;
            
            return hwpreset.channel[ch][hwpr];
        }

        /// <summary>
        /// Needs hwpreset to be built already; InitHWPreset calls it right after construction.
        /// </summary>
        public override void SetDefaultHWPreset()
        {
            for (int ch = 0; ch < NumMod; ch++)
            {
                if (hwpreset.channel[ch] != null)
                {
                    for (int hwpr = 0; hwpr < hwpreset.channel[ch].Length; hwpr++)
                    {
                        SetDefaultHWPreset(ch, hwpr);
                    }
                }
            }
        }
        
        /// <summary>
        /// A negative channel applies to every entry in nucore.ChannelSelList except -1, skipping
        /// channels with no slot hwpr. An hwpr past the table leaves everything as it is.
        /// </summary>
        public override void SetDefaultHWPreset(int ch, int hwpr)
        {
            if (ch >= NumMod)
                return;

            if (ch >= 0 && hwpreset.channel[ch] == null)
                return;

            bool[] ch_list = new bool[NumMod];

            if (ch >= 0)
            {
                if (hwpr < hwpreset.channel[ch].Length)
                {
                    hwpreset.channel[ch][hwpr] = new DelayChannelParams();
                }
            }
            else
            {
                List<int> ch_sel = nucore.ChannelSelList;

                foreach (int chsel in ch_sel)
                {
                    if (chsel != -1)
                    {
                        if (hwpreset.channel[chsel] != null && hwpr < hwpreset.channel[chsel].Length)
                        {
                            hwpreset.channel[chsel][hwpr] = new DelayChannelParams();
                            ch_list[chsel] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// p must be a DelayChannelParams array; only as many slots as both arrays hold are copied.
        /// For example, 4 destination slots and 6 source slots copy 4.
        /// </summary>
        public override void CopyHWPreset(int dstch, object p)
        {
            if (p == null)
                return;
            
            if (hwpreset.channel[dstch] == null)
                return;
            
            int cpylen = Math.Min(hwpreset.channel[dstch].Length, (p as Shared.DelayChannelParams[]).Length);
            
            for (int i = 0; i < cpylen; i++)
            {
                LoadHWPreset(dstch, i, 0, (p as Shared.DelayChannelParams[])[i]);
            }
        }
        
        /// <summary>
        /// Like LoadParams but for a preset slot, and nothing is sent to the DSP; out-of-range ch
        /// or hwpr is ignored.
        /// </summary>
        public override void LoadHWPreset(int ch, int hwpr, int wParam, object p)
        {
            if (p == null)
                return;
            
            if (ch >= NumMod)
                return;
            
            if (hwpreset.channel[ch] == null)
                return;
            
            if (hwpr >= hwpreset.channel[ch].Length)
                return;

            Shared.DelayChannelParams param = p as Shared.DelayChannelParams;
            param.SetLimits(my_tab);

            device.GetSampleRate(FSSRGet.RealVal);

            hwpreset.channel[ch][hwpr].Copy(param);
        }

        /// <summary>
        /// Copies the preset slot picked by the current control positions into live memory lv, for
        /// one channel or all channels (-1); channels with no matching slot keep their live values.
        /// </summary>
        public override void LoadHWPreset(int lv, int ch, int[] curr_sel)
        {
            int stch = ch;
            int edch = ch + 1;

            if (ch == -1)
            {
                stch = 0;
                edch = NumMod;
            }

            DelayChannelParams param;

            for (int i = stch; i < edch; i++)
            {
                param = GetHWPreset(i, curr_sel) as DelayChannelParams;

                if (param != null)
                {
                    live[lv].channel[i].Copy(param);
                    // dsp_value is set to the loaded delay so that both fields agree after the
                    // copy.
                    live[lv].channel[i].dsp_value = live[lv].channel[i].delay_time;
                }
            }
        }

        /// <summary>
        /// Each channel writes an int count followed by that many values; the count is 0 when there
        /// is no table or no slots, so the loader can always read a count.
        /// </summary>
        public override void SaveHWPresetDataInFile_Binary(System.IO.BinaryWriter fp, int ch, int manid)
        {
            int stch = ch;
            int edch = ch + 1;

            if (ch == -1)
            {
                stch = 0;
                edch = NumMod;
            }

            for (int a = stch; a < edch; a++)
            {
                int num = 0;

                if (hwpreset != null && hwpreset.channel[a] != null)
                {
                    num = hwpreset.channel[a].Length;

                    fp.Write(num);

                    for (int hw = 0; hw < num; hw++)
                    {
                        SaveInFile(fp, hwpreset.channel[a][hw]);
                    }
                }
                else
                {
                    fp.Write(num);
                }
            }
        }

        /// <summary>
        /// Every stored value is read even when the table is missing or shorter, keeping the stream
        /// aligned. Entries past the current length go to SetDefaultHWPreset, which does nothing
        /// for such an index. Slots past the stored count keep their values.
        /// </summary>
        public override bool LoadHWPresetDataFromFile_Binary(int rev, int manid, System.IO.BinaryReader fp, int ch)
        {
            int stch = ch;
            int edch = ch + 1;

            if (ch == -1)
            {
                stch = 0;
                edch = NumMod;
            }

            for (int a = stch; a < edch; a++)
            {
                int num = fp.ReadInt32();
                DelayChannelParams tmp;

                for (int hw = 0; hw < num; hw++)
                {
                    tmp = new DelayChannelParams();
                    LoadFromFile(rev, fp, tmp);

                    if (hwpreset != null && hwpreset.channel[a] != null)
                    {
                        if (hw < hwpreset.channel[a].Length)
                            LoadHWPreset(a, hw, 0, tmp);
                        else
                            SetDefaultHWPreset(a, hw);
                    }
                }
            }

            return true;
        }
    }
}
