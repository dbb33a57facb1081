/*
 * Keeps crossover settings for every live memory and module channel, plus optional per-channel
 * hardware-switch presets, and moves them between memory, the parameter table, the DSP and saved
 * files. Each live memory holds one channel object per module, and each channel carries an input
 * mixer map, an output map of band-to-output assignments, and a band array. Loads from the UI,
 * from file or from a preset pass through the Copy-based loaders, which then re-derive the xolink
 * flag of each adjacent band pair; the live loaders can also send one OUTMOD_SET_XOVER per routed
 * band. Binary save and load must agree field for field, and load adapts its layout to the file
 * revision. The hardware preset store stays null until InitHWPreset or UpdateHWPreset builds it
 * from a bit mask.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;

using CommonDefLibrary;
using Shared;

namespace veltaVik.DataBlocks
{
    public class XoverFilterParams : GenericBlockParams
    {
        /// <summary>
        /// One live memory's crossover state, with one channel entry per module, each built at the
        /// given sample rate with fresh maps.
        /// </summary>
        private class XOVERPresetParams
        {
            public XOVERChannelParams[] channel;

            public XOVERPresetParams(int num_xo, int num_modin, int num_modout, int SR)
            {
                channel = new XOVERChannelParams[num_xo];
                for (int i = 0; i < num_xo; i++)
                {
                    channel[i] = new XOVERChannelParams(SR, num_modin, num_modout, null, null, true);
                }
            }
        }

        /// <summary>
        /// Per-channel hardware preset slots. Bit r of a channel's mask byte marks selector r as
        /// used, and the channel gets one slot for every combination of positions of its used
        /// selectors.
        /// </summary>
        private class XOVERHWPresetParams
        {
            public XOVERChannelParams[][] channel;
            /// <summary>
            /// Indexed [channel][selector 0..7]. Device code later uses it with the current
            /// selector positions to pick a slot.
            /// </summary>
            public bool[][] preset_used;
            
            public XOVERHWPresetParams(int num_xo, int num_modin, int num_modout, Byte[] prmask, ExternalHWControl hwctrl, int SR)
            {
                channel = new XOVERChannelParams[num_xo][];
                preset_used = new bool[num_xo][];
                for (int ch = 0; ch < num_xo; ch++)
                {
                    // This array is allocated for every channel, including those past the mask, so
                    // preset_used[ch] is never null even where channel[ch] is.
                    preset_used[ch] = new bool[8];
                    if (ch >= prmask.Length) continue;
                    // numpr stays null when no bit is set, which leaves channel[ch] null. That
                    // keeps "no presets" apart from a single-slot channel. Example: mask
                    // 0b00000101 with num_pos[0] = 3 and num_pos[2] = 2 gives 1 * 3 * 2 = 6 slots.
                    int? numpr = null;
                    for (int r = 0; r < 8; r++)
                    {
                        bool bUsed = false;
                        if (ch < prmask.Length) bUsed = ((prmask[ch] >> r) & 1) == 1;
                        preset_used[ch][r] = bUsed;
                        if (bUsed)
                        {
                            if (numpr == null) numpr = 1;
                            numpr *= hwctrl.num_pos[r];
                        }
                    }
                    if (numpr != null)
                    {
                        channel[ch] = new XOVERChannelParams[(int)numpr];
                        for (int i = 0; i < numpr; i++)
                        {
                            channel[ch][i] = new XOVERChannelParams(SR, num_modin, num_modout, null, null, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexed by live memory. Each entry is replaced whole by SetDefaultParams(lv, ...).
        /// </summary>
        private XOVERPresetParams[] live;

        /// <summary>
        /// Null until InitHWPreset or UpdateHWPreset runs, so most hardware-preset accessors check
        /// it first.
        /// </summary>
        private XOVERHWPresetParams hwpreset;
        
        
        public XoverFilterParams(NUCoreApp obj, DeviceParams dev, CommonDefLibrary.ApplicationTab _my_tab, int _dir)
          : base(obj, dev, _my_tab, _dir)
        {
          linkman.IsEnabled = false;
            // NumMod bounds every channel loop in this class. It follows the input module count on
            // FWHEDD firmware and the output module count otherwise.
            if (device.IsFWHEDD) NumMod = device.NumModIn;
            else NumMod = device.NumModOut;

            hwpreset = null;

            // SetDefaultParams(lv, false) has to run before InitAllXoverMaps, because it creates
            // the live[lv] object that the map setup reads. Nothing is sent to the DSP during
            // construction.
            live = new XOVERPresetParams[NumLive];
            for (int lv = 0; lv < NumLive; lv++)
            {
                SetDefaultParams(lv, false);
                InitAllXoverMaps(lv);
            }                
        }

        /// <summary>
        /// Routes input i to crossover channel i, up to the smaller of the channel count and the
        /// input count. Example: with 4 channels and 2 inputs, channels 0 and 1 get inputs 0 and 1,
        /// and channels 2 and 3 keep no input. HAEDD firmware keeps the maps as they were built.
        /// </summary>
        private void InitAllXoverMaps(int lv)
        {
            if (device.FWType == FWType.HAEDD) return;
            // Protects the channel[0] access below when there are no modules.
            if (live[lv].channel.Length == 0) return;
            int numins = Math.Min(live[lv].channel.Length, live[lv].channel[0].in_map.input.Length);
            for (int in_ch = 0; in_ch < numins; in_ch++)
            {
                live[lv].channel[in_ch].in_map.input[in_ch] = true;
            }
        }

        /// <summary>
        /// Throws away every channel of the live memory, filters and routing included, and restores
        /// the one-to-one input routing. Nothing reaches the DSP.
        /// </summary>
        public void ResetAllXoverMaps(int lv)
        {
            SetDefaultParams(lv, false);
            InitAllXoverMaps(lv);
        }



        /// <summary>
        /// Each table id packs an index in the bits above the low nibble (i &lt;&lt; 4) and a
        /// parameter kind in the low nibble. Kinds 10 and 11 are listed for each routed input.
        /// Kinds 1 to 9 are listed for each band that has an output, in the order shown here.
        /// Example: routed input 2 adds 42 and 43.
        /// </summary>
        public override List<int> GetParamsToTableList(int lv, int ch)
        {
            List<int> p = new List<int>();
            // Id 0 has no case in this class's switches. Its label and value are left to the base
            // overrides, which are consulted first.
            p.Add(0);
            int max;
            max = live[lv].channel[ch].in_map.input.Length;
            for (int i = 0; i < max; i++)
            {
                if (live[lv].channel[ch].in_map.input[i])
                {
                    p.Add((i << 4) + 10);
                    p.Add((i << 4) + 11);
                }
            }
            // The loop is bounded by bands.Length but reads band_outch[i], so band_outch must be
            // at least as long as bands.
            max = live[lv].channel[ch].bands.Length;
            for (int i = 0; i < max; i++)
            {
                if (live[lv].channel[ch].out_map.band_outch[i] >= 0)
                {
                    p.Add((i << 4) + 1);
                    p.Add((i << 4) + 8);//shape
                    p.Add((i << 4) + 2);
                    p.Add((i << 4) + 3);
                    p.Add((i << 4) + 4);
                    p.Add((i << 4) + 5);
                    p.Add((i << 4) + 6);
                    p.Add((i << 4) + 7);
                    p.Add((i << 4) + 9);
                }
            }
            return p;
        }

        /// <summary>
        /// Decodes a packed id. Example: id 35 gives 35 &gt;&gt; 4 = 2 and 35 &amp; 0xF = 3, which
        /// yields "Band 3 - Freq High". For kinds 10 and 11 the upper bits are an input index and
        /// are passed to the module caption.
        /// </summary>
        public override string GetParamsToTableLabel(int id, int lv, int ch)
        {
            string label = base.GetParamsToTableLabel(id, lv, ch);
            if (label != string.Empty) return label;
            int idx_band = id >> 4;
            id = id & 0xF;
            switch (id)
            {
                case 1: return "Band " + (idx_band + 1).ToString() + " - Connected to";
                case 8: return "Band " + (idx_band + 1).ToString() + " - Shape";
                case 2: return "Band " + (idx_band + 1).ToString() + " - Freq Low";
                case 3: return "Band " + (idx_band + 1).ToString() + " - Freq High";
                case 4: return "Band " + (idx_band + 1).ToString() + " - Slope Low";
                case 5: return "Band " + (idx_band + 1).ToString() + " - Slope High";
                case 6: return "Band " + (idx_band + 1).ToString() + " - Prototype Low";
                case 7: return "Band " + (idx_band + 1).ToString() + " - Prototype High";
                case 9: return "Band " + (idx_band + 1).ToString() + " - Ph. Inversion";
                case 10: return "Mixer " + Utility.GetModuleCaption(DSPType.Input, idx_band) + " - Value";
                case 11: return "Mixer " + Utility.GetModuleCaption(DSPType.Input, idx_band) + " - Is Subtracted";
            }
            return string.Empty;
        }
        /// <summary>
        /// Only the low nibble is checked, so the unit does not depend on the band or input index.
        /// </summary>
        public override string GetParamsToTableCustomUM(int id)
        {
            string s = base.GetParamsToTableCustomUM(id);
            if (s != string.Empty) return s;
            id = id & 0xF;
            switch (id)
            {
                case 2:
                case 3:
                    return "Hz";
                case 10:
                    return "%";
            }
            return string.Empty;
        }

        /// <summary>
        /// The tags are the enum values, so the enum that GetParamsToTable returns for kinds 4 to 8
        /// matches an item here. This method does not consult the base class. Unknown kinds get an
        /// empty list.
        /// </summary>
        public override List<ComboItem> GetParamsToTableComboboxList(int id, int lv, int ch)
        {
            id = id & 0xF;
            switch (id)
            {
                case 8:
                    List<ComboItem> list_shape = new List<ComboItem>();
                    ComboItem lp = new ComboItem();
                    lp.label = nucore.lang.GetLabel(LabelID.LPass); lp.tag = (int)FilterShape.LP;
                    list_shape.Add(lp);
                    // SOLNEREXBass devices offer only low pass and band pass. High pass and all
                    // pass are left out of the list.
                    if (!device.IsSOLNEREXBass)
                    {
                        ComboItem hp = new ComboItem();
                        hp.label = nucore.lang.GetLabel(LabelID.HPass); hp.tag = (int)FilterShape.HP;
                        list_shape.Add(hp);
                    }
                    ComboItem bp = new ComboItem();
                    bp.label = nucore.lang.GetLabel(LabelID.BPass); bp.tag = (int)FilterShape.BP;
                    list_shape.Add(bp);
                    if (!device.IsSOLNEREXBass)
                    {
                        ComboItem ap = new ComboItem();
                        ap.label = nucore.lang.GetLabel(LabelID.AllPass); ap.tag = (int)FilterShape.AP;
                        list_shape.Add(ap);
                    }

                    return list_shape;
                case 4:
                case 5:
                    List<ComboItem> list_slope = new List<ComboItem>();
                    ComboItem s6 = new ComboItem();
                    s6.label = "6 dB"; s6.tag = (int)FilterSlope._6dBoct;
                    list_slope.Add(s6);
                    ComboItem s12 = new ComboItem();
                    s12.label = "12 dB"; s12.tag = (int)FilterSlope._12dBoct;
                    list_slope.Add(s12);
                    ComboItem s18 = new ComboItem();
                    s18.label = "18 dB"; s18.tag = (int)FilterSlope._18dBoct;
                    list_slope.Add(s18);
                    ComboItem s24 = new ComboItem();
                    s24.label = "24 dB"; s24.tag = (int)FilterSlope._24dBoct;
                    list_slope.Add(s24);
                    ComboItem s36 = new ComboItem();
                    s36.label = "36 dB"; s36.tag = (int)FilterSlope._36dBoct;
                    list_slope.Add(s36);
                    ComboItem s48 = new ComboItem();
                    s48.label = "48 dB"; s48.tag = (int)FilterSlope._48dBoct;
                    list_slope.Add(s48);

                    return list_slope;
                case 6:
                case 7:
                    List<ComboItem> list_proto = new List<ComboItem>();
                    ComboItem but = new ComboItem();
                    but.label = nucore.lang.GetLabel(LabelID.Butter); but.tag = (int)XoverProt.Butterworth;
                    list_proto.Add(but);
                    ComboItem bes = new ComboItem();
                    bes.label = nucore.lang.GetLabel(LabelID.Bessel); bes.tag = (int)XoverProt.Bessel;
                    list_proto.Add(bes);
                    ComboItem lt = new ComboItem();
                    lt.label = nucore.lang.GetLabel(LabelID.LT); lt.tag = (int)XoverProt.Linkwitz;
                    list_proto.Add(lt);

                    return list_proto;
            }
            return new List<ComboItem>();
        }

        /// <summary>
        /// Only upper bounds are checked, so negative lv or ch values reach the array index. The
        /// type argument is set by ref so the caller knows how to show and edit each value.
        /// </summary>
        public override object GetParamsToTable(int lv, int ch, int id, ref ToTableDataType type)
        {
            if (lv >= NumLive) return null;
            if (ch >= NumMod) return null;
            object ret_obj = base.GetParamsToTable(lv, ch, id, ref type);
            if (ret_obj != null) return ret_obj;

            int idx_band = id >> 4;
            id = id & 0xF;
            switch (id)
            {
                // A band with a negative output assignment shows as "--". Otherwise the caption of
                // the output module it feeds is shown.
                case 1: type = ToTableDataType._string_readonly;
                    string s = "--";
                    if (live[lv].channel[ch].out_map.band_outch[idx_band] >= 0)
                    {
                        s = Utility.GetModuleCaption(DSPType.OutputMod, live[lv].channel[ch].out_map.band_outch[idx_band]);
                    }
                    return s;
                case 8: type = ToTableDataType._combobox;
                    return live[lv].channel[ch].bands[idx_band].shape;
                case 2: type = ToTableDataType._double;
                    return (double)live[lv].channel[ch].bands[idx_band].freq1;
                case 3: type = ToTableDataType._double;
                    return (double)live[lv].channel[ch].bands[idx_band].freq2;
                case 4: type = ToTableDataType._combobox;
                    return live[lv].channel[ch].bands[idx_band].slope1;
                case 5: type = ToTableDataType._combobox;
                    return live[lv].channel[ch].bands[idx_band].slope2;
                case 6: type = ToTableDataType._combobox;
                    return live[lv].channel[ch].bands[idx_band].prot1;
                case 7: type = ToTableDataType._combobox;
                    return live[lv].channel[ch].bands[idx_band].prot2;
                case 9: type = ToTableDataType._bool;
                    return live[lv].channel[ch].bands[idx_band].phase_inv;
                // For kinds 10 and 11, idx_band is an input index into the mixer arrays, not a
                // band index.
                case 10: type = ToTableDataType._double;
                    return live[lv].channel[ch].in_map.mixer_val[idx_band];
                case 11: type = ToTableDataType._bool;
                    return live[lv].channel[ch].in_map.mixer_sub[idx_band];
            }
            return null;
        }

        public override bool GetBypass(int lv, int ch)
        {
            if (lv >= NumLive) return true;
            if (ch >= NumMod) return true;
            // A channel counts as bypassed when the wrapper's sum over its output enable flags is
            // zero. Only after that check does the base bypass state apply.
            int active_outputs = DSPComponent.DSPWrapper.SumVect_Wrapper(live[lv].channel[ch].out_map.output, live[lv].channel[ch].out_map.output.Length);
            if (active_outputs == 0) return true;
            return base.GetBypass(lv, ch);
        }


        /// <summary>
        /// Reverse lookup from an output module to the first channel and band, in scan order, that
        /// feed it. Returns -1 and -1 when nothing matches.
        /// </summary>
        public void GetXoOutChBand(int lv, int out_ch, ref int xo_ch, ref int xo_band)
        {
            xo_ch = -1;
            xo_band = -1;
            // Without this check, a negative out_ch would match unassigned bands, which hold
            // negative values in band_outch.
            if (out_ch < 0) return;
            for (int ch = 0; ch < NumMod; ch++)
            {
                for (int band = 0; band < live[lv].channel[ch].out_map.band_outch.Length; band++)
                {
                    if (live[lv].channel[ch].out_map.band_outch[band] == out_ch)
                    {
                        xo_ch = ch;
                        xo_band = band;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first channel whose mixer routes in_ch, or -1. in_ch is not range-checked
        /// against the input array.
        /// </summary>
        public void GetXoInChBand(int lv, int in_ch, ref int inmod_ch)
        {
            inmod_ch = -1;
            for (int ch = 0; ch < NumMod; ch++)
            {
                if (live[lv].channel[ch].in_map.input[in_ch])
                {
                    inmod_ch = ch;
                    return;
                }
            }
        }

        public MixerMap GetInMap(int lv, int ch)
        {
            if (lv >= NumLive) return null;
            if (ch >= NumMod) return null;
            if (ch < 0) return null;
            return live[lv].channel[ch].in_map;
        }

        public XoverMap GetOutMap(int lv, int ch)
        {
            if (lv >= NumLive) return null;
            if (ch >= NumMod) return null;
            if (ch < 0) return null;
            return live[lv].channel[ch].out_map;
        }


        public override object GetParams(int lv, int ch)
        {
            if (lv >= NumLive) return null;
            if (ch >= NumMod) return null;
            if (ch < 0) return null;
            return live[lv].channel[ch];
        }

        /// <summary>
        /// Replaces the whole live memory with fresh channels and new, empty maps. It does not
        /// restore the one-to-one routing; ResetAllXoverMaps adds that step.
        /// </summary>
        public override void SetDefaultParams(int lv, bool bSendDSP)
        {
            if (lv >= NumLive) return;

            live[lv] = new XOVERPresetParams(NumMod, device.NumModIn, device.NumModOut, device.GetSampleRate(FSSRGet.RealVal));

            if (bSendDSP)
            {
                // With bSendDSP set, each channel is rebuilt again by the per-channel overload,
                // which keeps the maps just created and sends its routed bands.
                for (int ch = 0; ch < NumMod; ch++)
                {
                    SetDefaultParams(lv, ch, bSendDSP);
                }
            }
        }

        public override void SetDefaultParams(int lv, int ch, bool bSendDSP)
        {
            if (lv >= NumLive) return;
            if (ch >= NumMod) return;

            // The filter bands are reset, but the existing in_map and out_map are handed to the
            // new object, so routing survives a per-channel reset.
            live[lv].channel[ch] = new XOVERChannelParams(device.GetSampleRate(FSSRGet.RealVal), device.NumModIn, device.NumModOut, live[lv].channel[ch].in_map, live[lv].channel[ch].out_map, true);
            if (bSendDSP)
            {
                int max = live[lv].channel[ch].out_map.band_outch.Length;
                for (int j = 0; j < max; j++)
                {
                    int out_ch = live[lv].channel[ch].out_map.band_outch[j];
                    // One command goes out per band that has an output. The payload holds the band
                    // index j and that band's parameters, and bands with a negative assignment are
                    // skipped.
                    if (out_ch >= 0) nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.OUTMOD_SET_XOVER, lv, ch, out_ch, new object[] { j, live[lv].channel[ch].bands[j] });
                }
            }
        }

        public override void CopyParams(int dstlv, int dstch, object lParam, object p, bool bSendDSP)
        {
            if (p == null) return;
            // lParam must be a boxed bool, or the cast throws. The same flag is passed for both of
            // Copy's boolean options.
            bool bLink = (bool)lParam;
            live[dstlv].channel[dstch].Copy((XOVERChannelParams)p,
                bLink, bLink, -1, device.GetSampleRate(FSSRGet.RealVal));
            // The DSP is only updated when the device reports the destination channel as active
            // for this tab.
            if (bSendDSP && device.IsActiveIfLight(my_tab, dstch))
            {
                int max = live[dstlv].channel[dstch].out_map.band_outch.Length;
                for (int j = 0; j < max; j++)
                {
                    int out_ch = live[dstlv].channel[dstch].out_map.band_outch[j];
                    if (out_ch >= 0) nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.OUTMOD_SET_XOVER, dstlv, dstch, out_ch, new object[] { j, live[dstlv].channel[dstch].bands[j] });
                }
            }
        }

        public override void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP)
        {
            if (p == null) return;
            if (lv >= NumLive) return;
            if (ch >= NumMod) return;

            bool bLink = true;
            ((XOVERChannelParams)p).SetLimits();
            live[lv].channel[ch].Copy((XOVERChannelParams)p,
              bLink, true, wParam, device.GetSampleRate(FSSRGet.RealVal));

            // Marks band i as linked to band i + 1 when both have outputs, the upper edge of band
            // i equals the lower edge of band i + 1, band i is LP or BP, and band i + 1 is HP or
            // BP. Example: band 0 LP with freq2 = 100 and band 1 HP with freq1 = 100 gives band 0
            // xolink = true. Flags are only set here, never cleared.
            for (int i = 0; i < live[lv].channel[ch].out_map.band_outch.Length - 1; i++)
            {
                if (live[lv].channel[ch].out_map.band_outch[i] >= 0
                  && live[lv].channel[ch].out_map.band_outch[i + 1] >= 0
                  && live[lv].channel[ch].bands[i].freq2 == live[lv].channel[ch].bands[i + 1].freq1
                  && (live[lv].channel[ch].bands[i].shape == FilterShape.LP || live[lv].channel[ch].bands[i].shape == FilterShape.BP)
                  && (live[lv].channel[ch].bands[i + 1].shape == FilterShape.HP || live[lv].channel[ch].bands[i + 1].shape == FilterShape.BP))
                    live[lv].channel[ch].bands[i].xolink = true;
            }

            if (bSendDSP)
            {
                int max = live[lv].channel[ch].out_map.band_outch.Length;
                for (int j = 0; j < max; j++)
                {
                    int out_ch = live[lv].channel[ch].out_map.band_outch[j];
                    if (out_ch >= 0) nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.OUTMOD_SET_XOVER, lv, ch, out_ch, new object[] { j, live[lv].channel[ch].bands[j] });
                }
            }

        }

        /// <summary>
        /// Writes one Block element: an Input child for each routed input, then a Band child for
        /// each enabled output. Always returns true.
        /// </summary>
        public override bool SaveLiveMemDataInXML(XmlDocument xml, XmlNode pMain, int lv, int ch)
        {
            XmlNode bnode = xml.CreateElement("Block");

            WriteXMLHeader(xml, bnode, "Xover", lv, ch);
            for (int i = 0; i < live[lv].channel[ch].in_map.input.Length; i++)
            {
                WriteXMLXoverInput(xml, bnode, live[lv].channel[ch].in_map.input[i], i,
                    live[lv].channel[ch].in_map.mixer_val[i],
                    live[lv].channel[ch].in_map.mixer_sub[i]);                
            }
            for (int i = 0; i < live[lv].channel[ch].out_map.output.Length; i++)
            {
                // The idx_band argument receives band_outch[i], so the Idx attribute holds the
                // assigned output channel counted from 1, not the band's position.
                WriteXMLXoverParams(xml, bnode, live[lv].channel[ch].out_map.output[i], 
                    live[lv].channel[ch].out_map.band_outch[i],
                    live[lv].channel[ch].bands[i]);
            }
            pMain.AppendChild(bnode);
            return true;
        }

        private void WriteXMLXoverParams(XmlDocument xml, XmlNode pNode, bool bEnable, int idx_band, XOVERBandParams xo)
        {
            // Disabled outputs write no Band element at all.
            if (bEnable == false) return;

            XmlNode node = xml.CreateElement("Band");

            XmlAttribute attr;
            attr = xml.CreateAttribute("Idx");
            attr.Value = (idx_band + 1).ToString();
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("Shape");
            // The Shape attribute is appended whether or not a case matches.
            switch (xo.shape)
            {
                case FilterShape.HP: attr.Value = "HP"; break;
                case FilterShape.LP: attr.Value = "LP"; break;
                case FilterShape.BP: attr.Value = "BP"; break;
                case FilterShape.AP: attr.Value = "AP"; break;
            }
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("Freq1");
            // "N2" gives two decimals with culture-dependent group separators; in en-US, 1234.5
            // becomes "1,234.50". Slopes are written as their integer enum values.
            attr.Value = xo.freq1.ToString("N2");
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("Freq2");
            attr.Value = xo.freq2.ToString("N2");
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("Slope1");
            attr.Value = ((int)xo.slope1).ToString();
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("Slope2");
            attr.Value = ((int)xo.slope2).ToString();
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("PhaseInv");
            attr.Value = xo.phase_inv ? "ON" : "OFF";
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("XoverLink");
            attr.Value = xo.xolink ? "ON" : "OFF";
            node.Attributes.Append(attr);

            pNode.AppendChild(node);
        }

        private void WriteXMLXoverInput(XmlDocument xml, XmlNode pNode, bool bEnable, int ch, double val, bool bSub)
        {
            if (bEnable == false) return;

            XmlNode node = xml.CreateElement("Input");
            XmlAttribute attr;
            attr = xml.CreateAttribute("Ch");
            attr.Value = (ch + 1).ToString();
            node.Attributes.Append(attr);
            attr = xml.CreateAttribute("MixerVal");
            // Subtraction is stored in the value's sign. Example: 0.5 with bSub set is written as
            // "-0.500".
            if (bSub) val *= -1.0;
            attr.Value = val.ToString("N3");
            node.Attributes.Append(attr);
            pNode.AppendChild(node);
        }

        /// <summary>
        /// Layout: numins and numouts as int32, then for each channel its input flags (int32 0/1),
        /// mixer values (double), subtract flags (bool), output flags (int32 0/1), band_outch
        /// (int32), and one band record per output. ch == -1 saves every module.
        /// LoadLiveMemDataFromFile_Binary must read the same order.
        /// </summary>
        public override void SaveLiveMemDataInFile_Binary(BinaryWriter fp, int lv, int ch, int manid)
        {
            if (lv < 0) return;
            if (lv >= NumLive) return;
            
            int start = ch;
            int end = ch + 1;
            if (ch == -1) { start = 0; end = NumMod; }
            
            // Both counts come from the first channel in the range and are then used for every
            // channel, so all channels must share those sizes. When start is past the channel
            // array, both counts are written as 0.
            int numins = 0; if (start < live[lv].channel.Length) numins = live[lv].channel[start].in_map.input.Length;
            fp.Write(numins);
            int numouts = 0; if (start < live[lv].channel.Length) numouts = live[lv].channel[start].out_map.output.Length;
            fp.Write(numouts);

            for (int i = start; i < end; i++)
            {
                for (int j = 0; j < numins; j++) { int t = live[lv].channel[i].in_map.input[j] ? 1 : 0; fp.Write(t); }
                for (int j = 0; j < numins; j++) fp.Write(live[lv].channel[i].in_map.mixer_val[j]);
                for (int j = 0; j < numins; j++) fp.Write(live[lv].channel[i].in_map.mixer_sub[j]);

                for (int j = 0; j < numouts; j++) { int t = live[lv].channel[i].out_map.output[j] ? 1 : 0; fp.Write(t); }
                for (int j = 0; j < numouts; j++) { int t = live[lv].channel[i].out_map.band_outch[j]; fp.Write(t); }
                for (int j = 0; j < numouts; j++) SaveBandInFile(fp, live[lv].channel[i].bands[j]);                
            }
        }

        /// <summary>
        /// Record of seven int32-sized enum or flag fields after two doubles, in this exact order.
        /// LoadBandFromFile reads it back field for field.
        /// </summary>
        public void SaveBandInFile(BinaryWriter fp, XOVERBandParams band)
        {
            fp.Write(band.freq1);
            fp.Write(band.freq2);
            fp.Write((int)band.prot1);
            fp.Write((int)band.prot2);
            fp.Write((int)band.shape);
            fp.Write((int)band.slope1);
            fp.Write((int)band.slope2);
            int t = (band.phase_inv) ? 1 : 0; fp.Write(t);
            t = (band.xolink) ? 1 : 0; fp.Write(t);
        }

        /// <summary>
        /// Revision-aware reader that mirrors SaveLiveMemDataInFile_Binary. From BLOCK_NUMCHMAX on,
        /// an out-of-range lv returns at once without consuming data.
        /// </summary>
        public override bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
        {
            if (rev >= RevChange.BLOCK_NUMCHMAX)
            {
                if (lv >= NumLive) { return true; }
            }
            int start = ch;
            int end = ch + 1;

            // Sets how many channels the file holds when ch is -1. Files older than BLOCK_NUMCHMAX
            // hold NumChMax channels. Files before NUMXO_RED on non-FWHEDD firmware hold the
            // larger of the input and output module counts. Newer files hold NumMod.
            if (ch == -1) 
            { 
                start = 0; 
                end = NumMod;
                if (rev < RevChange.BLOCK_NUMCHMAX) end = NumChMax;
                else if (rev < RevChange.NUMXO_RED)
                {
                    if (!device.IsFWHEDD)
                        end = Math.Max(device.NumModIn, device.NumModOut);
                }
            }
            // Save writes both counts also for a block with no modules
            if (start == end && NumMod == 0) { if (rev >= RevChange.NUMCHSW_MAX_OPT) { fp.ReadInt32(); fp.ReadInt32(); } return true; }

            int max;
            // Files before NUMCHSW_MAX_OPT store no counts, so both default to NumChMax.
            int numins = NumChMax;
            if (rev >= RevChange.NUMCHSW_MAX_OPT) numins = fp.ReadInt32();
            int numouts = NumChMax;
            if (rev >= RevChange.NUMCHSW_MAX_OPT) numouts = fp.ReadInt32();

            for (int i = start; i < end; i++)
            {
                // Each channel is parsed into a fresh object, so the live data is only touched
                // once the whole record has been read.
                XOVERChannelParams xcp = new XOVERChannelParams(device.GetSampleRate(FSSRGet.RealVal), device.NumModIn, device.NumModOut, null, null, true);
                // Channels at or past NumChMax have no record in the file, so they are reset to
                // defaults instead.
                if (i < NumChMax)
                {
                    if (rev >= RevChange.MIXOVER)
                    {
                        // Values past the local array length are read and thrown away to keep the
                        // stream aligned. Example: a file with 16 inputs read by a device with 8
                        // stores 8 flags and skips 8 int32 values. The same pattern is used for
                        // every array below.
                        max = Math.Min(numins, xcp.in_map.input.Length);
                        for (int j = 0; j < max; j++)
                        {
                            int t = fp.ReadInt32();
                            xcp.in_map.input[j] = (t == 1) ? true : false;
                        }
                        for (int j = max; j < numins; j++) fp.ReadInt32();

                        max = Math.Min(numins, xcp.in_map.mixer_val.Length);
                        for (int j = 0; j < max; j++)
                        {
                            xcp.in_map.mixer_val[j] = fp.ReadDouble();
                        }
                        for (int j = max; j < numins; j++) fp.ReadDouble();

                        // Subtract flags are one-byte bools, matching the bool writes in the
                        // saver, and exist only from MIXER_SUBTRACT_andMORE on.
                        if (rev >= RevChange.MIXER_SUBTRACT_andMORE)
                        {
                            max = Math.Min(numins, xcp.in_map.mixer_sub.Length);
                            for (int j = 0; j < max; j++)
                            {
                                xcp.in_map.mixer_sub[j] = fp.ReadBoolean();
                            }
                            for (int j = max; j < numins; j++) fp.ReadBoolean();
                        }
                    }
                    else
                    {
                        // Files before MIXOVER store no routing, so channel i is routed from input
                        // i.
                        if (i < xcp.in_map.input.Length) xcp.in_map.input[i] = true;
                    }
                    max = Math.Min(numouts, xcp.out_map.output.Length);
                    for (int j = 0; j < max; j++)
                    {
                        int t = fp.ReadInt32();
                        xcp.out_map.output[j] = (t == 1) ? true : false;
                    }
                    for (int j = max; j < numouts; j++) fp.ReadInt32();

                    max = Math.Min(numouts, xcp.out_map.band_outch.Length);
                    for (int j = 0; j < max; j++) xcp.out_map.band_outch[j] = fp.ReadInt32();
                    for (int j = max; j < numouts; j++) fp.ReadInt32();

                    max = Math.Min(numouts, xcp.bands.Length);
                    for (int j = 0; j < max; j++)
                    {
                        LoadBandFromFile(rev, fp, xcp.bands[j]);
                        // A negative slope ends the load with false, partway through the stream.
                        // Channels already loaded keep their new values.
                        if ((int)xcp.bands[j].slope1 < 0) return false;
                        if ((int)xcp.bands[j].slope2 < 0) return false;
                    }
                    for (int j = max; j < numouts; j++)
                    {
                        XOVERBandParams t = new XOVERBandParams();
                        LoadBandFromFile(rev, fp, t);
                    }

                    // A negative lv parses the record only, to move past it. Channels beyond
                    // NumMod are also parsed and dropped.
                    if (lv >= 0)
                    {
                        // Goes through LoadParams without a DSP send, so limits and the xolink
                        // rule are applied the same way as for UI loads.
                        if (i < NumMod) LoadParams(lv, i, -1, xcp, false);
                    }
                }
                else if (lv >= 0)
                {
                    SetDefaultParams(lv, i, false);
                }
            }
            return true;
        }

        public void LoadBandFromFile(int rev, BinaryReader fp, XOVERBandParams band)
        {
            band.freq1 = fp.ReadDouble();
            band.freq2 = fp.ReadDouble();
            band.prot1 = (XoverProt)fp.ReadInt32();
            // Before BTAUDIO a single prototype was stored, and it is used for both band edges.
            if (rev >= RevChange.BTAUDIO)
            {
                band.prot2 = (XoverProt)fp.ReadInt32();
            }
            else band.prot2 = band.prot1;
            band.shape = (FilterShape)fp.ReadInt32();
            band.slope1 = (FilterSlope)fp.ReadInt32();
            band.slope2 = (FilterSlope)fp.ReadInt32();
            // Only a stored 1 counts as true.
            int t = fp.ReadInt32(); band.phase_inv = (t == 1) ? true : false;
            t = fp.ReadInt32(); band.xolink = (t == 1) ? true : false;
        }

        public override void OnSampleRateChange(int NewVal)
        {
            for (int lv = 0; lv < NumLive; lv++)
            {
                for (int ch = 0; ch < NumMod; ch++)
                {
                    int max = live[lv].channel[ch].bands.Length;
                    for (int j = 0; j < max; j++)
                    {
                        // Redesigns every band of every live channel at the device's current
                        // sample rate. The section count is updated by ref, and taps is passed for
                        // the wrapper to fill.
                        DSPComponent.DSPWrapper.DesignXOVERFilter_Wrapper(live[lv].channel[ch].bands[j].shape,
                            live[lv].channel[ch].bands[j].freq1, live[lv].channel[ch].bands[j].prot1, (int)live[lv].channel[ch].bands[j].slope1,
                            live[lv].channel[ch].bands[j].freq2, live[lv].channel[ch].bands[j].prot2, (int)live[lv].channel[ch].bands[j].slope2, live[lv].channel[ch].bands[j].phase_inv,
                            ref live[lv].channel[ch].bands[j].nSez, live[lv].channel[ch].bands[j].taps,device.GetSampleRate(FSSRGet.RealVal));
                    }
                }
            }
        }


        //---------------- HW PRESET --------

        public override void InitHWPreset(byte[] prmask)
        {
            // Builds the slot storage from the mask and fills every slot with defaults at once.
            hwpreset = new XOVERHWPresetParams(NumMod, device.NumModIn, device.NumModOut, prmask, device.extHWctr, device.GetSampleRate(FSSRGet.RealVal));
            SetDefaultHWPreset();
        }

        /// <summary>
        /// Re-reads the mask for each module and resizes only the channels whose slot count
        /// changed. A channel with an unchanged count keeps its presets.
        /// </summary>
        public override void UpdateHWPreset(byte[] prmask)
        {
            if (hwpreset == null) { InitHWPreset(prmask); return; }
            for (int ch = 0; ch < NumMod; ch++)
            {
                bool[] pu = new bool[8];
                int? numpr = null;
                for (int r = 0; r < 8; r++)
                {
                    bool bUsed = false;
                    if (ch < prmask.Length) bUsed = ((prmask[ch] >> r) & 1) == 1;
                    pu[r] = bUsed;
                    if (bUsed)
                    {
                        if (numpr == null) numpr = 1;
                        numpr *= device.extHWctr.num_pos[r];
                    }
                }
                // Copies into the existing per-channel flag array, which the constructor always
                // allocates with 8 entries.
                Array.Copy(pu, hwpreset.preset_used[ch], pu.Length);

                int SR = device.GetSampleRate(FSSRGet.RealVal);
                if (numpr == null)
                {
                    hwpreset.channel[ch] = null;
                }
                else if (hwpreset.channel[ch] == null
                    || numpr != hwpreset.channel[ch].Length)
                {
                    // The old slots are cloned before the array is replaced, then restored by
                    // index. Example: going from 4 to 6 slots keeps slots 0 to 3 and defaults
                    // slots 4 and 5; going from 6 to 2 keeps slots 0 and 1 only.
                    int old_num = (hwpreset.channel[ch] == null) ? 0 : hwpreset.channel[ch].Length;
                    XOVERChannelParams[] old_p = new XOVERChannelParams[old_num];

                    for (int j = 0; j < old_num; j++)
                    {
                        old_p[j] = new XOVERChannelParams(SR, device.NumModIn, device.NumModOut, null, null, true);
                        old_p[j].Copy(hwpreset.channel[ch][j], false, false, -1, SR);
                    }

                    hwpreset.channel[ch] = new XOVERChannelParams[(int)numpr];
                    for (int v = 0; v < numpr; v++)
                    {
                        hwpreset.channel[ch][v] = new XOVERChannelParams(SR, device.NumModIn, device.NumModOut, null, null, true);
                        if (v < old_num)
                        {
                            hwpreset.channel[ch][v].Copy(old_p[v], false, false, -1, SR);
                        }
                        else
                        {
                            SetDefaultHWPreset(ch, v);
                        }
                    }
                }
            }
        }

        public override object GetHWPreset(int ch, int[] curr_sel)
        {
            if (hwpreset == null) return null;
            if (ch >= hwpreset.channel.Length) return null;
            // The device turns the used-selector flags and current positions into a slot index.
            // The index overload below bounds-checks it and returns null when it is out of range.
            int hwpr = device.GetHWPresetIndex(hwpreset.preset_used[ch], curr_sel);
            return GetHWPreset(ch, hwpr);
        }

        public override object GetAllHWPreset(int ch)
        {
            if (hwpreset == null) return null;
            if (ch >= hwpreset.channel.Length) return null;
            // Returns the whole slot array, which is null when the channel has no used selectors.
            return hwpreset.channel[ch];
        }

        public override int GetNumHWPreset(int ch)
        {
            if (hwpreset == null) return 0;
            if (hwpreset.channel[ch] == null) return 0;
            return hwpreset.channel[ch].Length;
        }

        public override bool[] GetHWPresetUsedList(int ch)
        {
            if (hwpreset == null) return null;
            return hwpreset.preset_used[ch];
        }
        public override object GetHWPreset(int ch, int hwpr)
        {
            if (hwpreset == null) return null;
            if (hwpreset.channel[ch] == null) return null;
            if (hwpr < 0) return null;
            if (hwpr >= hwpreset.channel[ch].Length) return null;
            return hwpreset.channel[ch][hwpr];
        }

        /// <summary>
        /// Requires hwpreset to exist, since it is not checked here. Channels without slots are
        /// skipped.
        /// </summary>
        public override void SetDefaultHWPreset()
        {
            for (int ch = 0; ch < NumMod; ch++)
            {
                if (hwpreset.channel[ch] == null) continue;
                for (int v = 0; v < hwpreset.channel[ch].Length; v++)
                {
                    SetDefaultHWPreset(ch, v);
                }
            }
        }

        /// <summary>
        /// ch &gt;= 0 resets one slot. A negative ch resets slot hwpr on every channel in
        /// nucore.ChannelSelList, skipping -1 entries and channels without slots. hwpr is only
        /// checked against the upper bound.
        /// </summary>
        public override void SetDefaultHWPreset(int ch, int hwpr)
        {
            if (ch >= NumMod) return;
            if (ch >= 0 && hwpreset.channel[ch] == null) return;
            if (ch >= 0)
            {
                if (hwpr < hwpreset.channel[ch].Length)
                    hwpreset.channel[ch][hwpr] = new XOVERChannelParams(device.GetSampleRate(FSSRGet.RealVal), device.NumModIn, device.NumModOut, null, null, true);
            }
            else
            {
                for (int i = 0; i < nucore.ChannelSelList.Count; i++)
                {
                    if (nucore.ChannelSelList[i] == -1) continue;
                    if (hwpreset.channel[nucore.ChannelSelList[i]] == null) continue;
                    if (hwpr < hwpreset.channel[nucore.ChannelSelList[i]].Length)
                        hwpreset.channel[nucore.ChannelSelList[i]][hwpr] = new XOVERChannelParams(device.GetSampleRate(FSSRGet.RealVal), device.NumModIn, device.NumModOut, null, null, true);
                }
            }
        }

        /// <summary>
        /// p is expected to be an XOVERChannelParams array. Only as many slots as both sides hold
        /// are copied, each through LoadHWPreset so limits and xolink are applied.
        /// </summary>
        public override void CopyHWPreset(int dstch, object p)
        {
            if (p == null) return;
            if (hwpreset.channel[dstch] == null) return;
            int num = Math.Min(hwpreset.channel[dstch].Length, (p as XOVERChannelParams[]).Length);
            for (int i = 0; i < num; i++)
            {
                LoadHWPreset(dstch, i, -1, (p as XOVERChannelParams[])[i]);
            }
        }

        /// <summary>
        /// Mirrors LoadParams for one preset slot, but Copy is called with both flags false and
        /// nothing is sent to the DSP.
        /// </summary>
        public override void LoadHWPreset(int ch, int hwpr, int wParam, object p)
        {
            if (p == null) return;
            if (ch >= NumMod) return;
            if (hwpreset.channel[ch] == null) return;
            if (hwpr >= hwpreset.channel[ch].Length) return;
            ((XOVERChannelParams)p).SetLimits();
            hwpreset.channel[ch][hwpr].Copy(
                (XOVERChannelParams)p, false, false,
                wParam, device.GetSampleRate(FSSRGet.RealVal));
            // Same adjacent-band link rule as in LoadParams, applied to the preset slot.
            for (int i = 0; i < hwpreset.channel[ch][hwpr].out_map.band_outch.Length - 1; i++)
            {
                if (hwpreset.channel[ch][hwpr].out_map.band_outch[i] >= 0
                    && hwpreset.channel[ch][hwpr].out_map.band_outch[i + 1] >= 0
                    && hwpreset.channel[ch][hwpr].bands[i].freq2 == hwpreset.channel[ch][hwpr].bands[i + 1].freq1
                    && (hwpreset.channel[ch][hwpr].bands[i].shape == FilterShape.LP || hwpreset.channel[ch][hwpr].bands[i].shape == FilterShape.BP)
                    && (hwpreset.channel[ch][hwpr].bands[i + 1].shape == FilterShape.HP || hwpreset.channel[ch][hwpr].bands[i + 1].shape == FilterShape.BP))
                    hwpreset.channel[ch][hwpr].bands[i].xolink = true;
            }
        }

        /// <summary>
        /// Applies the slot chosen by the current selector positions to live memory, with ch == -1
        /// covering every module. Channels without a matching slot are left unchanged. No DSP
        /// command is sent here.
        /// </summary>
        public override void LoadHWPreset(int lv, int ch, int[] curr_sel)
        {
            int start = ch;
            int end = ch + 1;
            if (ch == -1) { start = 0; end = NumMod; }

            for (int v = start; v < end; v++)
            {
                XOVERChannelParams xcp = GetHWPreset(v, curr_sel) as XOVERChannelParams;
                if (xcp == null) continue;
                int num = live[lv].channel[v].bands.Length;
                // On SOLNEREXBass devices each band's upper frequency is saved before the copy and
                // restored after it, so it keeps its live value. The filter is then redesigned
                // with the restored edge.
                double [] freq2 = new double[num];
                for (int i = 0; i < num; i++) freq2[i] = live[lv].channel[v].bands[i].freq2;
                live[lv].channel[v].Copy(xcp,
                  false, false, -1, device.GetSampleRate(FSSRGet.RealVal));
                if (device.IsSOLNEREXBass)
                {
                    for(int i = 0; i < num; i++)
                    {
                        live[lv].channel[v].bands[i].freq2 = freq2[i];
                        live[lv].channel[v].bands[i].DesignFilter(device.GetSampleRate(FSSRGet.RealVal));
                    }
                }

                // The xolink flags are re-derived after the copy because the band edges and shapes
                // may have changed.
                for (int i = 0; i < num - 1; i++)
                {
                    if (live[lv].channel[v].out_map.band_outch[i] >= 0
                        && live[lv].channel[v].out_map.band_outch[i + 1] >= 0
                        && live[lv].channel[v].bands[i].freq2 == live[lv].channel[v].bands[i + 1].freq1
                        && (live[lv].channel[v].bands[i].shape == FilterShape.LP || live[lv].channel[v].bands[i].shape == FilterShape.BP)
                        && (live[lv].channel[v].bands[i + 1].shape == FilterShape.HP || live[lv].channel[v].bands[i + 1].shape == FilterShape.BP))
                        live[lv].channel[v].bands[i].xolink = true;
                }
            }
        }

        /// <summary>
        /// For each channel, writes the slot count (0 when there is no store or no slots), then for
        /// each slot its band count and band records. Routing maps are not part of this layout.
        /// </summary>
        public override void SaveHWPresetDataInFile_Binary(BinaryWriter fp, int ch, int manid)
        {
            int start = ch;
            int end = ch + 1;
            if (ch == -1) { start = 0; end = NumMod; }

            for (int v = start; v < end; v++)
            {
                int nump = 0;
                if (hwpreset != null && hwpreset.channel[v] != null)
                {
                    nump = hwpreset.channel[v].Length; 
                    fp.Write(nump);
                    for (int j = 0; j < nump; j++)
                    {
                        int band_num = hwpreset.channel[v][j].bands.Length;
                        fp.Write(band_num);
                        for (int i = 0; i < band_num; i++)
                        {
                            SaveBandInFile(fp, hwpreset.channel[v][j].bands[i]);
                        }
                    }
                }
                else fp.Write(nump);
            }
        }

        public override bool LoadHWPresetDataFromFile_Binary(int rev, int manid, BinaryReader fp, int ch)
        {
            // Files older than the XOVER_HWPRESET revision have no preset data, so nothing is read
            // and the load succeeds.
            if(rev < CommonDef.GetFWRevChange(RevChange.XOVER_HWPRESET)) return true;
            int start = ch;
            int end = ch + 1;
            // Channel count rules match the live-memory loader. Before NUMXO_RED on non-FWHEDD
            // firmware, the larger of the input and output module counts is read.
            if (ch == -1) 
            { 
                start = 0; end = NumMod;
                if (rev < RevChange.NUMXO_RED)
                {
                    if (!device.IsFWHEDD)
                        end = Math.Max(device.NumModIn, device.NumModOut);
                }
            }

            for (int v = start; v < end; v++)
            {
                int nump = fp.ReadInt32();
                for (int j = 0; j < nump; j++)
                {
                    XOVERChannelParams xcp = new XOVERChannelParams(device.GetSampleRate(FSSRGet.RealVal), device.NumModIn, device.NumModOut, null, null, true);
                    // Files before NUMCHSW_MAX_OPT store no band count, and 32 bands per slot is
                    // assumed. Extra bands are read into throwaway objects to keep the stream
                    // aligned.
                    int max = 32;
                    if (rev >= RevChange.NUMCHSW_MAX_OPT) max = fp.ReadInt32();
                    int band_num = Math.Min(max, xcp.bands.Length);
                    for (int i = 0; i < band_num; i++)
                    {
                        LoadBandFromFile(rev, fp, xcp.bands[i]);
                    }
                    for (int i = band_num; i < max; i++)
                    {
                        XOVERBandParams t = new XOVERBandParams();
                        LoadBandFromFile(rev, fp, t);
                    }

                    // A record is stored only when the channel has a slot array. Records for
                    // channels or slots that don't exist here are still read, so the following
                    // data stays in position.
                    if (hwpreset != null && v < hwpreset.channel.Length && hwpreset.channel[v] != null)
                    {
                        if (j < hwpreset.channel[v].Length) LoadHWPreset(v, j, -1, xcp);
                        else SetDefaultHWPreset(v, j);
                    }
                }
            }
            return true;
        }
    }
}
