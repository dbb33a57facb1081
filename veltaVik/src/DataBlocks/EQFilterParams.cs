/*
 * Keeps the equalizer settings for one EQ tab of a device, one set per live memory and channel,
 * plus an optional bank of hardware presets per channel. They are shown in a parameter table, sent
 * to the DSP, and saved to binary files and XML. Table ids pack the band index above the low four
 * bits and a field code in those bits; every table method splits the id this way. When settings
 * change, the new values are copied into `live`, `DesignEqBank` recomputes the filter bank at the
 * device sample rate, and command 65291 goes out through `nucore.DSPSendCommand` with a
 * band-enable vector and the channel parameters. `SaveInFile` and `LoadFromFile` share one record
 * layout, which the file revision gates, for both live memories and hardware presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace veltaVik.DataBlocks
{
    /// <summary>
    /// Keeps equalizer state for the tab held in `my_tab` (eqin1, eqin2, eqout1 or eqout2 in the
    /// checks below). Live memory is indexed `live[lv].channel[ch]`, with `lv` below `NumLive` and
    /// `ch` below `NumMod`; hardware presets are indexed `hwpreset.channel[ch][preset]`.
    /// </summary>
    public class EQFilterParams : GenericBlockParams
    {
        /// <summary>
        /// Holds one live memory: a channel array whose entries each carry all the EQ variants
        /// (GEQ30, PEQ5, PEQ10, phase EQ, custom) and the `curr_eq` selector that says which one is
        /// active.
        /// </summary>
        class EQPresetParams
        {
            public Shared.EQChannelParams[] channel;
            /// <summary>
            /// Every channel starts from the same sample rate and EQ type, so a new live memory is
            /// uniform until channels are loaded one by one.
            /// </summary>
            public EQPresetParams(int numch, int SR, CommonDefLibrary.EQType eqtype)
            {
                channel = new Shared.EQChannelParams[numch];
                for (int i=0; i<numch; i++)
                {
                    channel[i] = new Shared.EQChannelParams(SR, eqtype);
                }
            }
        }
        /// <summary>
        /// Has one entry per live memory (`NumLive` entries); each entry is built or replaced whole
        /// by `SetDefaultParams(lv, bSendDSP)`.
        /// </summary>
        private EQPresetParams[] live;

        /// <summary>
        /// Holds the hardware presets of every channel. The number of presets for a channel is the
        /// product of `num_pos` over the selector bits set in that channel's mask byte;
        /// `preset_used` keeps those bits so a preset index can later be worked out from the
        /// selector positions.
        /// </summary>
        class EQHWPresetParams
        {
            public Shared.EQChannelParams[][] channel;
            public bool[][] preset_used;
            /// <summary>
            /// Example: `prmask[i] = 0x05` sets bits 0 and 2; with `num_pos[0] = 2` and `num_pos[2]
            /// = 3`, `hwpr` becomes 1*2*3 = 6, so channel `i` gets 6 presets. A channel with no
            /// bits set, or with no mask byte at all, keeps a null preset array.
            /// </summary>
            public EQHWPresetParams(int numch, byte[] prmask, Shared.ExternalHWControl hwctrl, int SR, CommonDefLibrary.EQType eqtype)
            {
                channel = new Shared.EQChannelParams[numch][];
                preset_used = new bool[numch][];
                for (int i = 0; i < numch; i++)
                {
                    // Each mask byte covers eight selectors, one per bit, and these eight flags
                    // mirror the bits.
                    preset_used[i] = new bool[8];
                    // Null means "no selector used". It is kept apart from a product, so a channel
                    // without selectors gets a null array, not an array of one preset.
                    int? hwpr = null;
                    for (int j = 0; j < 8; j++)
                    {
                        bool used = false;
                        if (i < prmask.Length)
                        {
                            used = ((prmask[i] >> j) & 0x01) == 0x01;
                        }
                        preset_used[i][j] = used;
                        if (used)
                        {
                            if (!hwpr.HasValue)
                            {
                                hwpr = 1;
                            }
                            hwpr *= hwctrl.num_pos[j];
                        }
                    }
                    // Every other method checks `channel[i]` for null before use, because channels
                    // without selectors are left unallocated here.
                    if (hwpr.HasValue)
                    {
                        channel[i] = new Shared.EQChannelParams[hwpr.Value];
                        for (int j = 0; j < hwpr.Value; j++)
                        {
                            channel[i][j] = new Shared.EQChannelParams(SR, eqtype);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stays null until `InitHWPreset` (or `UpdateHWPreset` on its first call) builds the
        /// preset bank; the getters return null or 0 while it is null.
        /// </summary>
        private EQHWPresetParams hwpreset;

        #region FUNCTION
        /// <summary>
        /// Fills every live memory with defaults without contacting the DSP, then hides both
        /// second-stage EQ tabs (eqin2, eqout2) across all live memories and channels by passing
        /// -1, -1.
        /// </summary>
        public EQFilterParams(NUCoreApp obj, DeviceParams dev, CommonDefLibrary.ApplicationTab _my_tab, int _dir)
            : base(obj, dev, _my_tab, _dir)
        {
            this.hwpreset = null;
            // The array must exist before the loop, because `SetDefaultParams` assigns into
            // `live[i]` and returns early only when `i` is out of range.
            this.live = new EQPresetParams[NumLive];
            for (int i = 0; i < NumLive; i++)
            {
                this.SetDefaultParams(i, false);
            }

            if (my_tab == CommonDefLibrary.ApplicationTab.eqin2 || my_tab == CommonDefLibrary.ApplicationTab.eqout2)
            {
                this.SetHidden_inApp(-1, -1, true);
            }
        }
        /// <summary>
        /// Builds the ordered list of table ids for one channel. Each id is `(band &lt;&lt; 4) +
        /// field`, with fields 1 type, 3 enable, 4 shape, 5 freq, 6 gain, 7 Q and 8 angle. For
        /// example, PEQ10 band 2 gain is (2 &lt;&lt; 4) + 6 = 38. An empty list hides the channel
        /// from the table.
        /// </summary>
        public override List<int> GetParamsToTableList(int lv, int ch)
        {
            List<int> list = new List<int>();

            // On FWHEDD devices other than the double-sat variant, the eqout1 and eqin2 tables
            // show rows only for channel 0.
            if (my_tab == CommonDefLibrary.ApplicationTab.eqout1 || my_tab == CommonDefLibrary.ApplicationTab.eqin2)
            {
                if (device.IsFWHEDD && (!device.IsSOLNEREXDoubleSat) && (ch > 0))
                {
                    return list;
                }
            }

            // The eqout2 table is emptied while the perceptin block of the same live memory and
            // channel is active (not bypassed) and set to an IIR cascade or IIR parallel type. The
            // eqout1 block below does the same against perceptout.
            if (my_tab == CommonDefLibrary.ApplicationTab.eqout2)
            {
                Shared.PerceptChannelParams ppctch = device.GetCurrentParams(lv, ch, CommonDefLibrary.ApplicationTab.perceptin) as Shared.PerceptChannelParams;
                if (ppctch != null)
                {
                    if (!device.GetBypass(CommonDefLibrary.ApplicationTab.perceptin, lv, ch))
                    {
                        if (ppctch.type == CommonDefLibrary.PerceptFilterTypeMan.IIRCascade || ppctch.type == CommonDefLibrary.PerceptFilterTypeMan.IIRParallel)
                        {
                            return list;
                        }
                    }
                }
            }

            if (my_tab == CommonDefLibrary.ApplicationTab.eqout1)
            {
                Shared.PerceptChannelParams ppctch = device.GetCurrentParams(lv, ch, CommonDefLibrary.ApplicationTab.perceptout) as Shared.PerceptChannelParams;
                if (ppctch != null)
                {
                    if (!device.GetBypass(CommonDefLibrary.ApplicationTab.perceptout, lv, ch))
                    {
                        if (ppctch.type == CommonDefLibrary.PerceptFilterTypeMan.IIRCascade || ppctch.type == CommonDefLibrary.PerceptFilterTypeMan.IIRParallel)
                        {
                            return list;
                        }
                    }
                }
            }

            // Neither `GetParamsToTableLabel` nor `GetParamsToTable` in this class has a case for
            // id 0; whatever the table shows for it comes from their base versions.
            list.Add(0);    //Num of Params
            int ch1 = ch;

            // Only the active EQ variant contributes rows, so changing `curr_eq` changes the
            // table's length and layout.
            CommonDefLibrary.EQType eqtype = this.live[lv].channel[ch1].curr_eq;
            list.Add(1);    //EQMode
            // GEQ30 bands have only a fixed-frequency gain, so each band gives a single id: band
            // 29 gives (29 << 4) + 6 = 470.
            if (eqtype == CommonDefLibrary.EQType.GEQ30)
            {
                for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_GEQ30; i++)
                {
                    list.Add((i << 4) + 6);    //gain
                }
            }
            else if (eqtype == CommonDefLibrary.EQType.PEQ5p2)
            {
                // In PEQ5p2 the two shelf bands expose only frequency and gain. The low shelf uses
                // band 0, which gives ids 5 and 6 directly. The bell bands follow at band indices
                // 1 to `NUMBAND_PEQ5_NOSH`, and the high shelf sits at `NUMBAND_PEQ5_NOSH + 1`.
                list.Add(5); list.Add(6);    //Hz, dB
                for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ5_NOSH; i++)
                {
                    list.Add(((i + 1) << 4) + 3);    //enable
                    list.Add(((i + 1) << 4) + 4);    //type
                    list.Add(((i + 1) << 4) + 5);    //freq
                    list.Add(((i + 1) << 4) + 6);    //gain
                    list.Add(((i + 1) << 4) + 7);    //q
                }
                list.Add(((CommonDefLibrary.CommonDef.NUMBAND_PEQ5_NOSH + 1) << 4) + 5);    //freq
                list.Add(((CommonDefLibrary.CommonDef.NUMBAND_PEQ5_NOSH + 1) << 4) + 6);    //gain
            }
            else if (eqtype == CommonDefLibrary.EQType.PEQ10)
            {
                for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ10; i++)
                {
                    list.Add((i << 4) + 3);    //enable
                    list.Add((i << 4) + 4);    //type
                    list.Add((i << 4) + 5);    //freq
                    list.Add((i << 4) + 6);    //gain
                    list.Add((i << 4) + 7);    //q
                    list.Add((i << 4) + 8);    //angle
                }
            }
            else if (eqtype == CommonDefLibrary.EQType.PhEQ)
            {
                // A SOLNEREX bass device shows only the first phase-EQ band on the eqout1 tab; the
                // other bands stay in memory but get no rows.
                int numband = CommonDefLibrary.CommonDef.NUMBAND_PhEQ;
                if (device.IsSOLNEREXBass && my_tab == CommonDefLibrary.ApplicationTab.eqout1)
                {
                    numband = 1;
                }

                // Phase-EQ bands have no gain, so field 6 is skipped and each band gives five ids.
                for (int i = 0; i < numband; i++)
                {
                    list.Add((i << 4) + 3);    //enable
                    list.Add((i << 4) + 4);    //type
                    list.Add((i << 4) + 5);    //freq
                    list.Add((i << 4) + 7);    //q
                    list.Add((i << 4) + 8);    //angle
                }
            }
            return list;
        }
        /// <summary>
        /// Asks the base class first and uses its label when it is not empty; otherwise it builds
        /// the label from the packed id. Bands are numbered from 1, except in PEQ5p2. Example: id
        /// 0x25 gives band 2, field 5, which is "Band 3 - Freq" under PEQ10 but "Band 2 - Freq"
        /// under PEQ5p2.
        /// </summary>
        public override string GetParamsToTableLabel(int id, int lv, int ch)
        {
            string ret = base.GetParamsToTableLabel(id, lv, ch);
            if (ret != string.Empty)
            {
                return ret;
            }

            int band = id >> 4;
            id &= 0xf;
            string label_band = "Band " + ((int)(band + 1)).ToString();
            // In PEQ5p2, band 0 is named LoSh, band `NUMBAND_PEQ5 - 1` is named HiSh, and the bell
            // bands keep their raw index, so that the numbering of the visible bell bands starts
            // at 1.
            if (live[lv].channel[ch].curr_eq == CommonDefLibrary.EQType.PEQ5p2)
            {
                if (band == 0)
                {
                    label_band = "Band LoSh";
                }
                else if (band == (CommonDefLibrary.CommonDef.NUMBAND_PEQ5 - 1))
                {
                    label_band = "Band HiSh";
                }
                else
                {
                    label_band = "Band " + ((int)(band)).ToString();
                }
            }

            // Field codes with no case here (0, 2 and any above 8) give an empty label.
            switch (id)
            {
                case 1:
                    return "EQ Type";
                case 3:
                    return label_band + " - Enable";
                case 4:
                    return label_band + " - Shape";
                case 5:
                    return label_band + " - Freq";
                case 6:
                    return label_band + " - Gain";
                case 7:
                    return label_band + " - Q";
                case 8:
                    return label_band + " - Angle";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// The unit depends only on the field code: the band bits are masked off, so every band of
        /// every EQ type shares the same units. Fields without a unit return empty.
        /// </summary>
        public override string GetParamsToTableCustomUM(int id)
        {
            string ret = base.GetParamsToTableCustomUM(id);
            if (ret != string.Empty)
            {
                return ret;
            }
            id &= 0xf;
            switch (id)
            {
                case 5:
                    return "Hz";
                case 6:
                    return "dB";
                case 8:
                    return "°";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Offers choices only for the shape field (code 4), and only for PEQ5p2, PEQ10 and PhEQ;
        /// GEQ30 and every other field get an empty list. Each item's `tag` is the filter-type
        /// value to store, and the tags are not in list order: "Res.LP", the third item, has tag
        /// 16.
        /// </summary>
        public override List<Shared.ComboItem> GetParamsToTableComboboxList(int id, int lv, int ch)
        {
            id &= 0xf;
            CommonDefLibrary.EQType eqtype = this.live[lv].channel[ch].curr_eq;
            if (id == 4)
            {
                List<Shared.ComboItem> list = new List<Shared.ComboItem>();
                if (eqtype == CommonDefLibrary.EQType.PEQ5p2 || eqtype == CommonDefLibrary.EQType.PEQ10)
                {
                    Shared.ComboItem it = null;

                    it = new Shared.ComboItem();    //0
                    it.label = "Bell Buttw";
                    it.tag = 0;
                    list.Add(it);

                    it = new Shared.ComboItem();    //1
                    it.label = "Bell Cheb";
                    it.tag = 1;
                    list.Add(it);

                    it = new Shared.ComboItem();    //2
                    it.label = "Res.LP";
                    it.tag = 16;
                    list.Add(it);

                    it = new Shared.ComboItem();    //3
                    it.label = "Res.HP";
                    it.tag = 17;
                    list.Add(it);

                    it = new Shared.ComboItem();    //4
                    it.label = "LP 6dB Butt";
                    it.tag = 6;
                    list.Add(it);

                    it = new Shared.ComboItem();    //5
                    it.label = "LP 12dB Butt";
                    it.tag = 10;
                    list.Add(it);

                    it = new Shared.ComboItem();    //6
                    it.label = "LP 6dB Cheb";
                    it.tag = 7;
                    list.Add(it);

                    it = new Shared.ComboItem();    //7
                    it.label = "LP 12dB Cheb";
                    it.tag = 11;
                    list.Add(it);

                    it = new Shared.ComboItem();    //8
                    it.label = "HP 6dB Buttw";
                    it.tag = 8;
                    list.Add(it);

                    it = new Shared.ComboItem();    //9
                    it.label = "HP 12dB Buttw";
                    it.tag = 12;
                    list.Add(it);

                    it = new Shared.ComboItem();    //10
                    it.label = "HP 6dB Cheb";
                    it.tag = 9;
                    list.Add(it);

                    it = new Shared.ComboItem();    //11
                    it.label = "HP 12dB Cheb";
                    it.tag = 13;
                    list.Add(it);

                    Shared.ComboItem it2 = null;

                    it2 = new Shared.ComboItem();    //12
                    it2.label = "LSH 6dB";
                    it2.tag = 2;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //13
                    it2.label = "HSH 6dB";
                    it2.tag = 3;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //14
                    it2.label = "LSH 12dB";
                    it2.tag = 4;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //15
                    it2.label = "HSH 12dB";
                    it2.tag = 5;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //16
                    it2.label = "LSH VariQ";
                    it2.tag = 22;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //17
                    it2.label = "HSH VariQ";
                    it2.tag = 23;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //18
                    it2.label = "BP 6dB Buttw";
                    it2.tag = 14;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //19
                    it2.label = "BP 6dB Cheb";
                    it2.tag = 15;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //20
                    it2.label = "Notch";
                    it2.tag = 18;
                    list.Add(it2);

                    //SOLNEREX, Input PEQ에서만 사용가능.
                    if (device.IsFWHEDD && my_tab == CommonDefLibrary.ApplicationTab.eqin1)
                    {
                        // The Linkwitz transform choice is added only on FWHEDD devices and only
                        // for the eqin1 tab, so the other tabs cannot select tag 24 from this
                        // list.
                        Shared.ComboItem it21 = null;

                        it21 = new Shared.ComboItem();    //21
                        it21.label = "LinkwitzTransform";
                        it21.tag = 24;
                        list.Add(it21);
                    }
                }
                else if (eqtype == CommonDefLibrary.EQType.PhEQ)
                {
                    // Phase EQ offers only its two all-pass shapes, and their labels come from the
                    // app's language table, not from fixed strings.
                    Shared.ComboItem it2 = null;

                    it2 = new Shared.ComboItem();    //0
                    it2.label = nucore.lang.GetLabel(Shared.LabelID.PHASEEQ_ALLPASS_180);
                    it2.tag = 20;
                    list.Add(it2);

                    it2 = new Shared.ComboItem();    //1
                    it2.label = nucore.lang.GetLabel(Shared.LabelID.PHASEEQ_ALLPASS_ANGLE);
                    it2.tag = 19;
                    list.Add(it2);
                }
                return list;
            }
            return new List<Shared.ComboItem>();
        }
        /// <summary>
        /// Checks only the upper bounds of `lv` and `ch`, then defers to the base class, which wins
        /// when it returns a non-null value. Otherwise it unpacks band and field and sets `type` so
        /// the table knows how to edit the value. When the active EQ type has no such field, it
        /// returns the default for that field instead of failing: for example, freq on GEQ30 gives
        /// 1000, and gain on PhEQ gives 0.
        /// </summary>
        public override object GetParamsToTable(int lv, int ch, int id, ref Shared.ToTableDataType type)
        {
            if (lv >= NumLive)
                return null;
            if (ch >= NumMod)
                return null;

            object ret = base.GetParamsToTable(lv, ch, id, ref type);
            if (ret != null)
                return ret;

            int band = id >> 4;
            id &= 0xf;

            CommonDefLibrary.EQType eqtype = this.live[lv].channel[ch].curr_eq;

            switch (id)
            {
                // The type name is read-only, so it can be changed only through `SetEQType` or
                // `CopyParams`, not through the table.
                case 1:     //EQType
                    type = Shared.ToTableDataType._string_readonly;
                    string eqname = string.Empty;
                    if (eqtype == CommonDefLibrary.EQType.GEQ30)
                    {
                        eqname = "GEQ30";
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PEQ5p2)
                    {
                        eqname = "PEQ5";
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PEQ10)
                    {
                        eqname = "PEQ10";
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PhEQ)
                    {
                        eqname = "PhEQ";
                    }

                    return eqname;
                // GEQ30 bands have no enable flag, so they report enabled.
                case 3:     //Band Enable
                    type = Shared.ToTableDataType._bool;
                    bool b_enable = true;
                    if (eqtype == CommonDefLibrary.EQType.PEQ5p2)
                    {
                        b_enable = this.live[lv].channel[ch].peq5[band].enable;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PEQ10)
                    {
                        b_enable = this.live[lv].channel[ch].peq10[band].enable;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PhEQ)
                    {
                        b_enable = this.live[lv].channel[ch].pheq[band].enable;
                    }
                    return b_enable;
                // Gives the band's filter type to a combobox cell; for GEQ30 the Bell_Buttw
                // default is returned.
                case 4:     //EQ Type
                    type = Shared.ToTableDataType._combobox;
                    CommonDefLibrary.EQFilterType eftype = CommonDefLibrary.EQFilterType.Bell_Buttw;
                    if (eqtype == CommonDefLibrary.EQType.PEQ5p2)
                    {
                        eftype = this.live[lv].channel[ch].peq5[band].type;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PEQ10)
                    {
                        eftype = this.live[lv].channel[ch].peq10[band].type;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PhEQ)
                    {
                        eftype = this.live[lv].channel[ch].pheq[band].type;
                    }
                    return eftype;
                case 5:     //Freq
                    type = Shared.ToTableDataType._double;
                    double freq = 1000;
                    if (eqtype == CommonDefLibrary.EQType.PEQ5p2)
                    {
                        freq = this.live[lv].channel[ch].peq5[band].freq;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PEQ10)
                    {
                        freq = this.live[lv].channel[ch].peq10[band].freq;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PhEQ)
                    {
                        freq = this.live[lv].channel[ch].pheq[band].freq;
                    }
                    return freq;
                // Phase-EQ bands carry no gain, so PhEQ falls through to 0 here, while GEQ30,
                // which has no freq or Q, gets its own gain branch.
                case 6:     //Gain
                    type = Shared.ToTableDataType._double;
                    double gain = 0;
                    if (eqtype == CommonDefLibrary.EQType.PEQ5p2)
                    {
                        gain = this.live[lv].channel[ch].peq5[band].gain;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PEQ10)
                    {
                        gain = this.live[lv].channel[ch].peq10[band].gain;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.GEQ30)
                    {
                        gain = this.live[lv].channel[ch].geq30[band].gain;
                    }
                    return gain;
                case 7:     //Q
                    type = Shared.ToTableDataType._double;
                    double q = 2;
                    if (eqtype == CommonDefLibrary.EQType.PEQ5p2)
                    {
                        q = this.live[lv].channel[ch].peq5[band].Q;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PEQ10)
                    {
                        q = this.live[lv].channel[ch].peq10[band].Q;
                    }
                    else if (eqtype == CommonDefLibrary.EQType.PhEQ)
                    {
                        q = this.live[lv].channel[ch].pheq[band].Q;
                    }
                    return q;
                // Only phase-EQ bands have an angle; every other type reports 0.
                case 8:     //Angle
                    type = Shared.ToTableDataType._double;
                    double angle = 0;
                    if (eqtype == CommonDefLibrary.EQType.PhEQ)
                    {
                        angle = this.live[lv].channel[ch].pheq[band].angle;
                    }
                    return angle;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the stored channel object of the live memory itself, so callers see the current
        /// values of `live` and not a separate snapshot built here.
        /// </summary>
        public override object GetParams(int lv, int ch)
        {
            if (lv >= NumLive)
                return null;
            if (ch >= NumMod)
                return null;

            return live[lv].channel[ch];
        }
        /// <summary>
        /// A channel outside 0 to `NumMod - 1` gives `(EQType)(-1)` rather than an exception; `lv`
        /// is not checked and must be a valid live memory index.
        /// </summary>
        public CommonDefLibrary.EQType GetEQType(int lv, int ch)
        {
            if (ch < 0)
                return (CommonDefLibrary.EQType)(-1);
            if (ch >= NumMod)
                return (CommonDefLibrary.EQType)(-1);

            return this.live[lv].channel[ch].curr_eq;
        }

        /// <summary>
        /// Replaces a whole live memory with default channels built from the device's current
        /// sample rate and firmware type. When `bSendDSP` is set it then sends one command with
        /// every channel's mask bit set and channel 0's parameters as the payload. Channel 0 can
        /// stand for all of them because every channel was just reset to the same defaults.
        /// </summary>
        public override void SetDefaultParams(int lv, bool bSendDSP)
        {
            if (lv >= NumLive)
                return;

            CommonDefLibrary.EQType eqtype = GetDefaultEQType(device.FWType);
            this.live[lv] = new EQPresetParams(NumMod, device.GetSampleRate(Shared.FSSRGet.RealVal), eqtype);
            if (bSendDSP)
            {
                for (int i = 0; i < NumMod; i++)
                {
                    SetDefaultParams(lv, i, false);
                }

                bool[] chmask = new bool[NumMod];
                for (int i = 0; i < NumMod; i++)
                {
                    chmask[i] = true;
                }
                // The band-enable vector is filled by `EnableBandVector` from the EQ type, so only
                // the bands that type uses are flagged in the payload.
                bool[] benable = new bool[CommonDefLibrary.CommonDef.NUMBAND_EQDSP];
                Shared.Utility.EnableBandVector(live[lv].channel[0].curr_eq, ref benable);
                object[] list = new object[2];
                list[0] = benable;
                list[1] = this.live[lv].channel[0];
                this.nucore.DSPSendCommand(device.SN, false, 65291, lv, chmask, (int)my_tab, list, null);
            }
        }

        /// <summary>
        /// Chooses the starting EQ type from firmware family and tab. SOLNEREX LS uses PEQ5p2 on
        /// eqout1 and PEQ10 elsewhere. SOLNEREX ST uses phase EQ on eqout1 and PEQ10 elsewhere. Any
        /// other firmware maps eqout1 and eqin1 to PEQ5p2, eqin2 to PEQ10, eqout2 to phase EQ, and
        /// falls back to PEQ5p2.
        /// </summary>
        public CommonDefLibrary.EQType GetDefaultEQType(CommonDefLibrary.FWType fw_type)
        {
            if (fw_type == CommonDefLibrary.FWType.FW_SOLNEREX_LS || fw_type == CommonDefLibrary.FWType.FW_SOLNEREX_LS_SAT)
            {
                if (my_tab == CommonDefLibrary.ApplicationTab.eqout1)
                {
                    return CommonDefLibrary.EQType.PEQ5p2;
                }
                else
                {
                    return CommonDefLibrary.EQType.PEQ10;
                }
            }
            else if (fw_type == CommonDefLibrary.FWType.FW_SOLNEREX_ST || fw_type == CommonDefLibrary.FWType.FW_SOLNEREX_ST_SAT)
            {
                if (my_tab == CommonDefLibrary.ApplicationTab.eqout1)
                {
                    return CommonDefLibrary.EQType.PhEQ;
                }
                else
                {
                    return CommonDefLibrary.EQType.PEQ10;
                }
            }
            else
            {
                if (my_tab == CommonDefLibrary.ApplicationTab.eqout1)
                {
                    return CommonDefLibrary.EQType.PEQ5p2;
                }
                else if (my_tab == CommonDefLibrary.ApplicationTab.eqin2)
                {
                    return CommonDefLibrary.EQType.PEQ10;
                }
                else if (my_tab == CommonDefLibrary.ApplicationTab.eqin1)
                {
                    return CommonDefLibrary.EQType.PEQ5p2;
                }
                else if (my_tab == CommonDefLibrary.ApplicationTab.eqout2)
                {
                    return CommonDefLibrary.EQType.PhEQ;
                }
                else
                {    //etc
                    return CommonDefLibrary.EQType.PEQ5p2;
                }
            }
        }

        /// <summary>
        /// Resets channels of one live memory to defaults. For `ch &gt;= 0` it resets that channel
        /// and, if asked, sends it alone. For a negative `ch` it resets every channel in
        /// `nucore.ChannelSelList`, skipping -1 entries, marks them in one mask and sends one
        /// command whose payload is the first listed channel, since all reset channels hold the
        /// same defaults.
        /// </summary>
        public override void SetDefaultParams(int lv, int ch, bool bSendDSP)
        {
            if (lv >= NumLive)
                return;
            if (ch >= NumMod)
                return;

            bool[] chmask = new bool[NumMod];
            if (ch >= 0)
            {
                this.live[lv].channel[ch] = new Shared.EQChannelParams(device.GetSampleRate(Shared.FSSRGet.RealVal), GetDefaultEQType(device.FWType));
                if (bSendDSP)
                {
                    if (ch >= NumMod)
                        return;

                    chmask[ch] = true;
                    bool[] benable = new bool[CommonDefLibrary.CommonDef.NUMBAND_EQDSP];
                    Shared.Utility.EnableBandVector(live[lv].channel[ch].curr_eq, ref benable);
                    object[] list = new object[2];
                    list[0] = benable;
                    list[1] = this.live[lv].channel[ch];
                    this.nucore.DSPSendCommand(device.SN, false, 65291, lv, chmask, (int)my_tab, list, null);
                }
            }
            else
            {
                // Entries of -1 in the selection list mark empty slots and are skipped, so they
                // neither touch `live` nor set a mask bit.
                List<int> chlist = nucore.ChannelSelList;
                foreach (var com in chlist)
                {
                    if (com != -1)
                    {
                        this.live[lv].channel[com] = new Shared.EQChannelParams(device.GetSampleRate(Shared.FSSRGet.RealVal), GetDefaultEQType(device.FWType));
                        chmask[com] = true;
                    }
                }
                if (bSendDSP)
                {
                    bool[] benable = new bool[CommonDefLibrary.CommonDef.NUMBAND_EQDSP];
                    Shared.Utility.EnableBandVector(live[lv].channel[chlist[0]].curr_eq, ref benable);
                    object[] list = new object[2];
                    list[0] = benable;
                    list[1] = this.live[lv].channel[chlist[0]];
                    this.nucore.DSPSendCommand(device.SN, false, 65291, lv, chmask, (int)my_tab, list, null);
                }
            }
        }

        /// <summary>
        /// Sets the destination's EQ type first, so its `curr_eq`, `nSez` and filter bank match
        /// `lParam`. It then loads the source values under that same type by passing the new
        /// `curr_eq` as the type argument of `LoadParams`.
        /// </summary>
        public override void CopyParams(int dstlv, int dstch, object lParam, object p, bool bSendDSP)
        {
            if (p == null)
                return;

            this.SetEQType(dstlv, dstch, (CommonDefLibrary.EQType)lParam);
            this.LoadParams(dstlv, dstch, (int)this.live[dstlv].channel[dstch].curr_eq, p, bSendDSP);
        }

        /// <summary>
        /// Copies an `EQChannelParams` into one live channel under the EQ type given in `wParam`,
        /// then recomputes its filter bank for the current sample rate. The DSP is updated only
        /// when `bSendDSP` is set and `device.IsActiveIfLight` accepts this tab and channel.
        /// `SetLimits` is called on the incoming object itself, so the caller's instance is clamped
        /// as a side effect.
        /// </summary>
        public override void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP)
        {
            if (p == null)
                return;

            if (lv >= NumLive)
                return;
            if (ch >= NumMod)
                return;

            int paramscp = 0;

            ((Shared.EQChannelParams)p).SetLimits();
            this.live[lv].channel[ch].curr_eq = (CommonDefLibrary.EQType)wParam;
            int sampleRate = device.GetSampleRate(Shared.FSSRGet.RealVal);
            CommonDefLibrary.EQType eqtype = (CommonDefLibrary.EQType)(-1);
            // With `paramscp` at 0, `Copy` receives the type just taken from `wParam`, so the copy
            // follows the new type and not the one the channel had before.
            if (paramscp == 0)
            {
                eqtype = this.live[lv].channel[ch].curr_eq;
            }
            this.live[lv].channel[ch].Copy((Shared.EQChannelParams)p, sampleRate, eqtype);

            // The bank is redesigned after the copy, so the filter data stored with the channel
            // match the new frequencies, gains, Q values and sample rate before anything is sent.
            Shared.Utility.DesignEqBank(this.live[lv].channel[ch].curr_eq, this.live[lv].channel[ch], sampleRate);

            if (bSendDSP && device.IsActiveIfLight(my_tab, ch))
            {
                //1. Send EQ Data to Link Channels
                bool[] chmask = new bool[NumMod];
                for (int i = 0; i < NumMod; i++)
                {
                    chmask[i] = true;
                }

                // The all-true mask and the tab and channel are handed to
                // `CreateMultiSelChannelList` before sending; the command then carries whatever
                // mask that call leaves.
                nucore.CreateMultiSelChannelList(chmask, my_tab, ch);

                //2. Send EQ Data
                bool[] benable = new bool[CommonDefLibrary.CommonDef.NUMBAND_EQDSP];
                // Unlike the default path, which flags only the bands its EQ type uses, every band
                // is flagged here, so the DSP gets all bands of the channel's data.
                for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_EQDSP; i++)
                    benable[i] = true;

                object[] list = new object[2];
                list[0] = benable;
                list[1] = this.live[lv].channel[ch];
                this.nucore.DSPSendCommand(device.SN, false, 65291, lv, chmask, (int)my_tab, list, null);
            }
        }

        /// <summary>
        /// Writes one channel record in a fixed order: the EQ type as int, the GEQ30 gains as
        /// floats, the PEQ5 bands, the PEQ10 bands, each phase band as type, enable (1 or 0), freq,
        /// angle and Q, the custom bands unless `manid`'s high byte is SOLNEREX, two zero ints, and
        /// then the speaker frequency and Q. `LoadFromFile` must read exactly this order for a
        /// current-revision file, or every later field in the stream shifts.
        /// </summary>
        private void SaveInFile(BinaryWriter fp, Shared.EQChannelParams param, int manid)
        {
            fp.Write((int)param.curr_eq);
            for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_GEQ30; i++)
            {
                fp.Write((float)param.geq30[i].gain);
            }
            for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ5; i++)
            {
                param.peq5[i].SaveInFile(fp);
            }
            for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ10; i++)
            {
                param.peq10[i].SaveInFile(fp);
            }
            for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PhEQ; i++)
            {
                fp.Write((int)param.pheq[i].type);
                int b_enable = (param.pheq[i].enable == false) ? 0 : 1;
                fp.Write(b_enable);
                fp.Write((float)param.pheq[i].freq);
                fp.Write((float)param.pheq[i].angle);
                fp.Write((float)param.pheq[i].Q);
            }
            //HEDD는 CustomEQ 없으니 패스
            if ((manid & 0xff00) != CommonDefLibrary.MANID.SOLNEREX)
            {
                for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_CustomEQ; i++)
                {
                    param.customeq[i].SaveInFile(fp, manid);
                }
            }

            // These two zero ints fill the slot that `LoadFromFile` reads and discards for
            // revisions from BTAUDIO on.
            fp.Write((int)0);
            fp.Write((int)0);

            fp.Write((float)param.speaker_freq);
            fp.Write((float)param.speaker_q);
        }

        /// <summary>
        /// Writes one channel, or all `NumMod` channels when `ch` is -1, one record after another
        /// with no count prefix. The reader therefore has to know the channel count itself. A
        /// negative or too-large `lv` writes nothing.
        /// </summary>
        public override void SaveLiveMemDataInFile_Binary(BinaryWriter fp, int lv, int ch, int manid)
        {
            if (lv < 0)
                return;
            if (lv >= NumLive)
                return;

            int start = ch, end = ch + 1;
            if (ch == -1)
            {
                start = 0;
                end = NumMod;
            }

            for (int i = start; i < end; i++)
            {
                SaveInFile(fp, this.live[lv].channel[i], manid);
            }
        }

        /// <summary>
        /// Appends one "Equalizer" block for a live channel holding only the bands of its active EQ
        /// type; other types add no child element. Values use the "N1" format, which rounds to one
        /// decimal and adds group separators under the current culture: 1000 Hz becomes "1,000.0"
        /// under en-US. The method does not check `lv` or `ch` and returns true whenever it
        /// completes.
        /// </summary>
        public override bool SaveLiveMemDataInXML(XmlDocument xml, XmlNode pMain, int lv, int ch)
        {
            XmlNode siNode = xml.CreateElement("Block");
            WriteXMLHeader(xml, siNode, "Equalizer", lv, ch);

            if (this.live[lv].channel[ch].curr_eq == CommonDefLibrary.EQType.GEQ30)
            {
                XmlNode eqNode = xml.CreateElement("GEQ30");
                if (eqNode != null)
                {
                    for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_GEQ30; i++)
                    {
                        XmlNode bandNode = xml.CreateElement("Band");
                        XmlAttribute newAttr;

                        newAttr = xml.CreateAttribute("Gain");
                        newAttr.Value = this.live[lv].channel[ch].geq30[i].gain.ToString("N1");
 
                        bandNode.Attributes.Append(newAttr);
                        eqNode.AppendChild(bandNode);
                    }
                    siNode.AppendChild(eqNode);
                }
            }

            if (this.live[lv].channel[ch].curr_eq == CommonDefLibrary.EQType.PEQ5p2)
            {
                XmlNode eqNode = xml.CreateElement("PEQ5_2");
                if (eqNode != null)
                {
                    for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ5; i++)
                    {
                        WriteXMLPEQFilterParams(xml, eqNode, this.live[lv].channel[ch].peq5[i]);
                    }
                    siNode.AppendChild(eqNode);
                }
            }

            if (this.live[lv].channel[ch].curr_eq == CommonDefLibrary.EQType.PEQ10)
            {
                XmlNode eqNode = xml.CreateElement("PEQ10");
                if (eqNode != null)
                {
                    for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ10; i++)
                    {
                        WriteXMLPEQFilterParams(xml, eqNode, this.live[lv].channel[ch].peq10[i]);
                    }
                    siNode.AppendChild(eqNode);
                }
            }

            if (this.live[lv].channel[ch].curr_eq == CommonDefLibrary.EQType.Cust15_Cascade)
            {
                XmlNode eqNode = xml.CreateElement("CustomEQ");
                if (eqNode != null)
                {
                    for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_CustomEQ; i++)
                    {
                        WriteXMLPEQFilterParams(xml, eqNode, this.live[lv].channel[ch].customeq[i]);
                    }
                    siNode.AppendChild(eqNode);
                }
            }

            if (this.live[lv].channel[ch].curr_eq == CommonDefLibrary.EQType.PhEQ)
            {
                XmlNode eqNode = xml.CreateElement("PhaseEQ");
                if (eqNode != null)
                {
                    for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PhEQ; i++)
                    {
                        WriteXMLPEQFilterParams(xml, eqNode, this.live[lv].channel[ch].pheq[i]);
                    }
                    siNode.AppendChild(eqNode);
                }
            }

            pMain.AppendChild(siNode);

            return true;
        }

        /// <summary>
        /// Writes one PEQ band as attributes: Value is ON or OFF, then Type, Freq, Gain, Q and
        /// Ripple. A filter type missing from the switch still gets a Type attribute, but its value
        /// is never set.
        /// </summary>
        private void WriteXMLPEQFilterParams(XmlDocument xml, XmlNode pNode, Shared.PEQFilterParams peq)
        {
            XmlNode bandNode = xml.CreateElement("Band");
            if (bandNode == null)
                return;

            XmlAttribute newAttr;

            newAttr = xml.CreateAttribute("Value");
            newAttr.Value = (peq.enable == true) ? "ON" : "OFF";
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Type");
            switch (peq.type)
            {
                case CommonDefLibrary.EQFilterType.Bell_Buttw:
                    newAttr.Value = "Bell Buttw";
                    break;
                case CommonDefLibrary.EQFilterType.Bell_Cheb1:
                    newAttr.Value = "Bell Cheb";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingLP_6dB:
                    newAttr.Value = "ShelvingLP 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingHP_6dB:
                    newAttr.Value = "ShelvingHP 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingLP_12dB:
                    newAttr.Value = "ShelvingLP 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingHP_12dB:
                    newAttr.Value = "ShelvingHP 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Buttw_6dB:
                    newAttr.Value = "LowPass Buttw 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Cheb1_6dB:
                    newAttr.Value = "LowPass Cheb 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Buttw_6dB:
                    newAttr.Value = "HighPass Buttw 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Cheb1_6dB:
                    newAttr.Value = "HighPass Cheb 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Buttw_12dB:
                    newAttr.Value = "LowPass Buttw 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Cheb1_12dB:
                    newAttr.Value = "LowPass Cheb 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Buttw_12dB:
                    newAttr.Value = "HighPass Buttw 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Cheb1_12dB:
                    newAttr.Value = "HighPass Cheb 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.BandPass_Buttw:
                    newAttr.Value = "BandPass Buttw";
                    break;
                case CommonDefLibrary.EQFilterType.BandPass_Cheb1:
                    newAttr.Value = "BandPass Cheb";
                    break;
                case CommonDefLibrary.EQFilterType.ResonantLP:
                    newAttr.Value = "Resonant LP";
                    break;
                case CommonDefLibrary.EQFilterType.ResonantHP:
                    newAttr.Value = "Resonant HP";
                    break;
                case CommonDefLibrary.EQFilterType.Notch:
                    newAttr.Value = "Notch";
                    break;
                case CommonDefLibrary.EQFilterType.AllPass_angle:
                    newAttr.Value = "AllPass angle";
                    break;
                case CommonDefLibrary.EQFilterType.AllPass_180:
                    newAttr.Value = "AllPass 180°";
                    break;
                case CommonDefLibrary.EQFilterType.BristowJohnson:
                    newAttr.Value = "BristowJohnson";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingLP_VariQ:
                    newAttr.Value = "ShelvingLP VariQ";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingHP_VariQ:
                    newAttr.Value = "ShelvingHP VariQ";
                    break;
                case CommonDefLibrary.EQFilterType.LinkwitzTransform:
                    newAttr.Value = "Linkwitz Transform";
                    break;
                default:
                    break;
            }
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Freq");
            newAttr.Value = peq.freq.ToString("N1");
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Gain");
            newAttr.Value = peq.gain.ToString("N1");
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Q");
            newAttr.Value = peq.Q.ToString("N1");
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Ripple");
            newAttr.Value = peq.ripple.ToString("N1");
            bandNode.Attributes.Append(newAttr);

            pNode.AppendChild(bandNode);
        }

        /// <summary>
        /// Phase-EQ version: the band has an Angle attribute instead of Gain and no Ripple; the
        /// type names are the same as in the PEQ version.
        /// </summary>
        private void WriteXMLPEQFilterParams(XmlDocument xml, XmlNode pNode, Shared.PhaseEQParams pheq)
        {
            XmlNode bandNode = xml.CreateElement("Band");
            if (bandNode == null)
                return;

            XmlAttribute newAttr;

            newAttr = xml.CreateAttribute("Value");
            newAttr.Value = (pheq.enable == true) ? "ON" : "OFF";
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Type");
            switch (pheq.type)
            {
                case CommonDefLibrary.EQFilterType.Bell_Buttw:
                    newAttr.Value = "Bell Buttw";
                    break;
                case CommonDefLibrary.EQFilterType.Bell_Cheb1:
                    newAttr.Value = "Bell Cheb";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingLP_6dB:
                    newAttr.Value = "ShelvingLP 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingHP_6dB:
                    newAttr.Value = "ShelvingHP 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingLP_12dB:
                    newAttr.Value = "ShelvingLP 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingHP_12dB:
                    newAttr.Value = "ShelvingHP 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Buttw_6dB:
                    newAttr.Value = "LowPass Buttw 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Cheb1_6dB:
                    newAttr.Value = "LowPass Cheb 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Buttw_6dB:
                    newAttr.Value = "HighPass Buttw 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Cheb1_6dB:
                    newAttr.Value = "HighPass Cheb 6dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Buttw_12dB:
                    newAttr.Value = "LowPass Buttw 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.LowPass_Cheb1_12dB:
                    newAttr.Value = "LowPass Cheb 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Buttw_12dB:
                    newAttr.Value = "HighPass Buttw 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.HighPass_Cheb1_12dB:
                    newAttr.Value = "HighPass Cheb 12dB";
                    break;
                case CommonDefLibrary.EQFilterType.BandPass_Buttw:
                    newAttr.Value = "BandPass Buttw";
                    break;
                case CommonDefLibrary.EQFilterType.BandPass_Cheb1:
                    newAttr.Value = "BandPass Cheb";
                    break;
                case CommonDefLibrary.EQFilterType.ResonantLP:
                    newAttr.Value = "Resonant LP";
                    break;
                case CommonDefLibrary.EQFilterType.ResonantHP:
                    newAttr.Value = "Resonant HP";
                    break;
                case CommonDefLibrary.EQFilterType.Notch:
                    newAttr.Value = "Notch";
                    break;
                case CommonDefLibrary.EQFilterType.AllPass_angle:
                    newAttr.Value = "AllPass angle";
                    break;
                case CommonDefLibrary.EQFilterType.AllPass_180:
                    newAttr.Value = "AllPass 180°";
                    break;
                case CommonDefLibrary.EQFilterType.BristowJohnson:
                    newAttr.Value = "BristowJohnson";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingLP_VariQ:
                    newAttr.Value = "ShelvingLP VariQ";
                    break;
                case CommonDefLibrary.EQFilterType.ShelvingHP_VariQ:
                    newAttr.Value = "ShelvingHP VariQ";
                    break;
                case CommonDefLibrary.EQFilterType.LinkwitzTransform:
                    newAttr.Value = "Linkwitz Transform";
                    break;
                default:
                    break;
            }
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Freq");
            newAttr.Value = pheq.freq.ToString("N1");
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Angle");
            newAttr.Value = pheq.angle.ToString("N1");
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("Q");
            newAttr.Value = pheq.Q.ToString("N1");
            bandNode.Attributes.Append(newAttr);

            pNode.AppendChild(bandNode);
        }

        //Custom EQ의 Taps 계수를 XML에 저장함.
        private void WriteXMLPEQFilterParams(XmlDocument xml, XmlNode pNode, Shared.CustomEQParams eq)
        {
            // Writes one custom band's raw coefficients. `taps[3..5]` go out as a0 to a2 and
            // `taps[0..2]` as b0 to b2, using default `ToString`, so they are not rounded the way
            // the "N1" fields are.
            XmlNode bandNode = xml.CreateElement("Band");
            if (bandNode == null)
                return;

            XmlAttribute newAttr;

            newAttr = xml.CreateAttribute("Value");
            newAttr.Value = (eq.enable == true) ? "ON" : "OFF";
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("a0");
            newAttr.Value = eq.taps[3].ToString();
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("a1");
            newAttr.Value = eq.taps[4].ToString();
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("a2");
            newAttr.Value = eq.taps[5].ToString();
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("b0");
            newAttr.Value = eq.taps[0].ToString();
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("b1");
            newAttr.Value = eq.taps[1].ToString();
            bandNode.Attributes.Append(newAttr);

            newAttr = xml.CreateAttribute("b2");
            newAttr.Value = eq.taps[2].ToString();
            bandNode.Attributes.Append(newAttr);

            pNode.AppendChild(bandNode);
        }

        /// <summary>
        /// Reads one channel record into `tmp` following `SaveInFile`'s order, with each part gated
        /// by the file revision. `eqtype` is passed by ref because only files from SPLITEQTYPE on
        /// store a type per record; for older files it keeps the value the caller read once for the
        /// whole block. On the eqin2 tab, files older than EQIN2 return before any byte is read.
        /// </summary>
        private void LoadFromFile(int rev, int manid, BinaryReader fp, Shared.EQChannelParams tmp, ref CommonDefLibrary.EQType eqtype)
        {
            if (my_tab == CommonDefLibrary.ApplicationTab.eqin2)
            {
                if (rev < CommonDefLibrary.RevChange.EQIN2)  //Rev = EQIN2 ~ EQIN6 => Support, otherwise No support
                    return;
            }

            if (rev >= CommonDefLibrary.RevChange.SPLITEQTYPE)
            {
                eqtype = (CommonDefLibrary.EQType)fp.ReadInt32();
            }

            // Files older than EQPARAMS_MEMOPT store these values as 8-byte doubles, which are
            // narrowed to float; newer files store 4-byte floats. Reading the wrong width would
            // misalign every field that follows.
            if (rev < CommonDefLibrary.RevChange.EQPARAMS_MEMOPT)
            {
                double tmp_d;
                for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_GEQ30; i++)
                {
                    tmp_d = fp.ReadDouble();
                    tmp.geq30[i].gain = (float)tmp_d;
                }
            }
            else
            {
                for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_GEQ30; i++)
                {
                    tmp.geq30[i].gain = fp.ReadSingle();
                }
            }

            for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ5; i++)
            {
                tmp.peq5[i].LoadFromFile(rev, fp);
            }

            for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PEQ10; i++)
            {
                tmp.peq10[i].LoadFromFile(rev, fp);
            }

            for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_PhEQ; i++)
            {
                tmp.pheq[i].type = (CommonDefLibrary.EQFilterType)fp.ReadInt32();
                int b_enable = fp.ReadInt32();
                tmp.pheq[i].enable = (b_enable == 1) ? true : false;
                if (rev < CommonDefLibrary.RevChange.EQPARAMS_MEMOPT)
                {
                    double tmp_d;
                    tmp_d = fp.ReadDouble();
                    tmp.pheq[i].freq = (float)tmp_d;
                    tmp_d = fp.ReadDouble();
                    tmp.pheq[i].angle = (float)tmp_d;
                    tmp_d = fp.ReadDouble();
                    tmp.pheq[i].Q = (float)tmp_d;
                }
                else
                {
                    tmp.pheq[i].freq = fp.ReadSingle();
                    tmp.pheq[i].angle = fp.ReadSingle();
                    tmp.pheq[i].Q = fp.ReadSingle();
                }
            }

            //HEDD는 CustomEQ 없으니 패스
            if ((manid & 0xff00) != CommonDefLibrary.MANID.SOLNEREX)
            {
                if (rev >= CommonDefLibrary.RevChange.CUSTOMEQ)
                {
                    for (int i = 0; i < CommonDefLibrary.CommonDef.NUMBAND_CustomEQ; i++)
                    {
                        tmp.customeq[i].LoadFromFile(fp, rev, manid);
                    }
                }
            }

            // These two ints are read only to move past them; they match the two zeros that
            // `SaveInFile` writes.
            if (rev >= CommonDefLibrary.RevChange.BTAUDIO)
            {
                int dummy = fp.ReadInt32();
                dummy = fp.ReadInt32();
            }

            // Files older than LINKWITZTRANSFORM have no speaker values, so `tmp` keeps the
            // defaults from its constructor.
            if (rev >= CommonDefLibrary.RevChange.LINKWITZTRANSFORM)      //Linkwitz Transform
            {
                tmp.speaker_freq = fp.ReadSingle();
                tmp.speaker_q = fp.ReadSingle();
            }
        }

        /// <summary>
        /// Loads one block of live-memory records and returns true in every path shown. From
        /// BLOCK_NUMCHMAX on, a block for a live memory index beyond `NumLive` returns before
        /// reading anything. On the eqin2 tab, files older than EQIN2 are skipped the same way.
        /// </summary>
        public override bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
        {
            //Rev 15 이하의 경우, lv dir 둘다 0, 0임. 이부분은 불러들일 필요 없으니 패스
            if (rev >= CommonDefLibrary.RevChange.BLOCK_NUMCHMAX)
            {
                if (lv >= NumLive)
                    return true;
            }

            if (my_tab == CommonDefLibrary.ApplicationTab.eqin2)
            {
                if (rev < CommonDefLibrary.RevChange.EQIN2)  //Rev = EQIN2 ~ EQIN6 => Support, otherwise No support
                    return true;
            }

            // Files older than SPLITEQTYPE carry one EQ type for the whole block, read here before
            // the channel records; newer files carry it inside each record and leave this 0 until
            // `LoadFromFile` reads it.
            CommonDefLibrary.EQType eqtype = 0;
            if (rev < CommonDefLibrary.RevChange.SPLITEQTYPE)
            {
                eqtype = (CommonDefLibrary.EQType)fp.ReadInt32();
            }

            // With `ch` = -1 the block holds `NumMod` records, or `NumChMax` records for files
            // older than BLOCK_NUMCHMAX. Example: an old file with `NumChMax` 4 and `NumMod` 2
            // reads all 4 records, so the stream stays aligned, but stores only channels 0 and 1.
            int start = ch, end = ch + 1;
            if (ch == -1)
            {
                start = 0;
                end = NumMod;

                //v13에서는 ch not -1일때만 동작하지만, v14에서는 -1인 경우에도 동작.. 근데 ch = 0으로 정해졌기때문에, 
                //ch=1부터 end=2로 잡으면 fp.offset만 넘겨버리고 실제 값은 저장 안해버림. 14에서 ch가 2인 경우가 만들어 지지도 않았고
                //지원도 안했다고 하니 그냥 13일때만 호환되는 코드로 추가함.
                if (rev < CommonDefLibrary.RevChange.BLOCK_NUMCHMAX)
                {
                    end = NumChMax;
                }

            }
            for (int i = start; i < end; i++)
            {
                // Each record is read into fresh defaults, so any field that an older revision
                // lacks keeps its default value and not the value of the previous channel.
                Shared.EQChannelParams tmp = new Shared.EQChannelParams(device.GetSampleRate(Shared.FSSRGet.RealVal), GetDefaultEQType(device.FWType));

                LoadFromFile(rev, manid, fp, tmp, ref eqtype);
                // Because `eqtype` carries over between records of an old file, once it is
                // switched to PEQ10 here, the following records of the same block also load as
                // PEQ10.
                if (rev < CommonDefLibrary.RevChange.LINKWITZTRANSFORM)
                {
                    if (device.IsFWHEDD && my_tab == CommonDefLibrary.ApplicationTab.eqin1
                    && eqtype == CommonDefLibrary.EQType.PEQ5p2)
                    {
                        //PEQ5 -> PEQ10로 Input PEQ의 타입을 변경시켜놓음.
                        eqtype = CommonDefLibrary.EQType.PEQ10;
                    }
                }
                
                // A record is read even when it will not be stored. Records at `NumChMax` or
                // beyond reset their channel to defaults instead, and a negative `lv` reads
                // records only to move past them.
                if (i < NumChMax)
                {
                    if (lv >= 0)
                    {
                        if (i < NumMod)
                            LoadParams(lv, i, (int)eqtype, tmp, false);
                    }
                }
                else if (lv >= 0)
                {    //이전 버전에는 ChMax 4였는데(EQ는) 일반화 과정에서 12로 변경되었음.. 그대로 저장/로드 코드는 유지하고, 버전 비교시에만 12 넘어가면 default 로드하도록 동작하도록 수정
                    SetDefaultParams(lv, i, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the EQ type and its section count, then redesigns the bank for each affected
        /// channel. Firmware older than the SPLITEQTYPE revision keeps one EQ type shared by paired
        /// channels, so there the change is applied to every channel of the live memory. A channel
        /// outside 0 to `NumMod - 1` is ignored.
        /// </summary>
        public void SetEQType(int lv, int ch, CommonDefLibrary.EQType type)
        {
            if (ch < 0)
                return;
            if (ch >= NumMod)
                return;

            bool[] benable = null;
            // `EnableBandVector` returns the section count stored in `nSez`; the band flags it
            // writes into `benable` are not used by this method.
            int nSEZ = Shared.Utility.EnableBandVector(type, ref benable);
            int start = ch, end = ch + 1;
            if (device.FWRevision < CommonDefLibrary.CommonDef.GetFWRevChange(CommonDefLibrary.RevChange.SPLITEQTYPE))
            {
                //13이하의 파라미터에서는 eqins1, 2/ eqins3, 4... 이런 식으로 되있으니 ch1, 2에 대한 설정값이 필요함.
                start = 0;
                end = NumMod;
            }
            for (int i = start; i < end; i++)
            {
                this.live[lv].channel[i].curr_eq = type;
                this.live[lv].channel[i].nSez = nSEZ;

                Shared.Utility.DesignEqBank(type, this.live[lv].channel[i], device.GetSampleRate(Shared.FSSRGet.RealVal));
            }
        }
        /// <summary>
        /// Redesigns every live channel's bank at the new rate so the stored filter data stay
        /// valid. Hardware presets are not redesigned here; they are redesigned when loaded through
        /// `LoadHWPreset`.
        /// </summary>
        public override void OnSampleRateChange(int NewVal)
        {
            for (int i = 0; i < NumLive; i++)
            {
                for (int j = 0; j < NumMod; j++)
                {
                    Shared.Utility.DesignEqBank(this.live[i].channel[j].curr_eq, this.live[i].channel[j], NewVal);
                }
            }
        }
#endregion
#region HW_PRESET

        /// <summary>
        /// Builds the preset bank from the per-channel selector masks and the device's
        /// hardware-control positions, then resets every allocated preset to the default EQ type.
        /// </summary>
        public override void InitHWPreset(byte[] prmask)
        {
            CommonDefLibrary.EQType eqtype = GetDefaultEQType(device.FWType);
            this.hwpreset = new EQHWPresetParams(NumMod, prmask, device.extHWctr, device.GetSampleRate(Shared.FSSRGet.RealVal), eqtype);
            SetDefaultHWPreset();
        }
        /// <summary>
        /// Re-applies a new selector mask without losing presets that still fit. On the first call
        /// it builds the bank through `InitHWPreset`. Otherwise, for each channel it recounts the
        /// presets as the constructor does and stores the new used flags. When the count changes,
        /// the first min(old, new) presets are kept and the added slots get defaults: going from 4
        /// to 6 presets keeps 0 to 3 and resets 4 and 5. A channel that now has no bits set loses
        /// its presets.
        /// </summary>
        public override void UpdateHWPreset(byte[] prmask)
        {
            if (this.hwpreset == null)
            {
                this.InitHWPreset(prmask);
                return;
            }

            for (int i = 0; i < NumMod; i++)
            {
                int? hwpr = null;
                bool[] preset_used = new bool[8];
                for (int j = 0; j < 8; j++)
                {
                    bool used = false;
                    if (i < prmask.Length)
                    {
                        used = ((prmask[i] >> j) & 0x01) == 0x01;
                    }
                    preset_used[j] = used;
                    if (used)
                    {
                        if (!hwpr.HasValue)
                        {
                            hwpr = 1;
                        }
                        hwpr *= this.device.extHWctr.num_pos[j];
                    }
                }
                // Copies into the existing flag array rather than replacing it, so references that
                // `GetHWPresetUsedList` handed out earlier see the new flags.
                Array.Copy(preset_used, hwpreset.preset_used[i], preset_used.Length);

                CommonDefLibrary.EQType eqtype = GetDefaultEQType(device.FWType);
                int sampleRate = device.GetSampleRate(Shared.FSSRGet.RealVal);
                if (hwpr.HasValue)
                {
                    // If the count is unchanged the presets are left exactly as they are, with no
                    // copy and no reset.
                    if (this.hwpreset.channel[i] == null || hwpr.Value != this.hwpreset.channel[i].Length)
                    {
                        int oldnum = (this.hwpreset.channel[i] == null) ? 0 : this.hwpreset.channel[i].Length;
                        // The old presets are copied out before `channel[i]` is replaced, because
                        // the new array starts empty and would otherwise lose them.
                        Shared.EQChannelParams[] tmp = new Shared.EQChannelParams[oldnum];
                        for (int j = 0; j < oldnum; j++)
                        {
                            tmp[j] = new Shared.EQChannelParams(sampleRate, eqtype);
                            tmp[j].Copy(this.hwpreset.channel[i][j], sampleRate, eqtype);
                        }
                        this.hwpreset.channel[i] = new Shared.EQChannelParams[hwpr.Value];
                        for (int j = 0; j < hwpr.Value; j++)
                        {
                            this.hwpreset.channel[i][j] = new Shared.EQChannelParams(sampleRate, eqtype);
                            if (j < oldnum)
                                this.hwpreset.channel[i][j].Copy(tmp[j], sampleRate, eqtype);
                            else
                            {
                                this.SetDefaultHWPreset(i, j);
                            }
                        }
                    }
                }
                else
                {
                    this.hwpreset.channel[i] = null;
                }
            }
        }
        /// <summary>
        /// Turns the current selector positions into a preset index through the device, using this
        /// channel's used flags, and then fetches that preset; the other overload returns null when
        /// the index is out of range.
        /// </summary>
        public override object GetHWPreset(int ch, int[] curr_sel)
        {
            if (this.hwpreset == null)
                return null;
            if (ch >= hwpreset.channel.Length)
                return null;

            int hwpr = device.GetHWPresetIndex(this.hwpreset.preset_used[ch], curr_sel);
            return this.GetHWPreset(ch, hwpr);
        }
        /// <summary>
        /// Returns the channel's whole preset array, or null when no bank exists or the channel has
        /// no selectors; the channel index must not be negative.
        /// </summary>
        public override object GetAllHWPreset(int ch)
        {
            if (this.hwpreset == null)
                return null;
            if (ch >= hwpreset.channel.Length)
                return null;

            return this.hwpreset.channel[ch];
        }
        /// <summary>
        /// 0 means either no bank yet or no selectors for this channel; `ch` must be a valid index
        /// into the bank.
        /// </summary>
        public override int GetNumHWPreset(int ch)
        {
            if (this.hwpreset == null)
                return 0;
            if (this.hwpreset.channel[ch] == null)
                return 0;

            return this.hwpreset.channel[ch].Length;
        }
        public override bool[] GetHWPresetUsedList(int ch)
        {
            if (this.hwpreset == null)
                return null;

            return this.hwpreset.preset_used[ch];
        }
        /// <summary>
        /// Returns null rather than throwing when the bank, the channel's array or the index is
        /// missing or out of range.
        /// </summary>
        public override object GetHWPreset(int ch, int hwpr)
        {
            if (this.hwpreset == null)
                return null;
            if (this.hwpreset.channel[ch] == null)
                return null;
            if (hwpr < 0)
                return null;
            if (hwpr >= this.hwpreset.channel[ch].Length)
                return null;

            return this.hwpreset.channel[ch][hwpr];
        }

        /// <summary>
        /// Resets every preset of every channel that has presets; channels without selectors are
        /// skipped because their arrays are null.
        /// </summary>
        public override void SetDefaultHWPreset()
        {
            CommonDefLibrary.EQType eqtype = GetDefaultEQType(device.FWType);            
            for (int i = 0; i < NumMod; i++)
            {
                if (hwpreset.channel[i] != null)
                {
                    for (int j = 0; j < hwpreset.channel[i].Length; j++)
                    {
                        this.SetDefaultHWPreset(i, j);
                    }
                }
            }
        }
        /// <summary>
        /// Resets one preset slot to defaults, for one channel or, with a negative `ch`, for each
        /// channel in `nucore.ChannelSelList`. Indexes past a channel's preset count are ignored.
        /// It reads `hwpreset` without a null check, so it needs `InitHWPreset` to have run first.
        /// </summary>
        public override void SetDefaultHWPreset(int ch, int hwpr)
        {
            if (ch >= NumMod)
                return;
            if (ch >= 0 && hwpreset.channel[ch] == null)
                return;
            bool[] chmask = new bool[NumMod];
            if (ch >= 0)
            {
                if (hwpr < this.hwpreset.channel[ch].Length)
                {
                    this.hwpreset.channel[ch][hwpr] = new Shared.EQChannelParams(device.GetSampleRate(Shared.FSSRGet.RealVal), GetDefaultEQType(device.FWType));
                }
            }
            else
            {
                List<int> chlist = nucore.ChannelSelList;
                foreach (var com in chlist)
                {
                    if (com != -1 && this.hwpreset.channel[com] != null)
                    {
                        if (hwpr < this.hwpreset.channel[com].Length)
                        {
                            this.hwpreset.channel[com][hwpr] = new Shared.EQChannelParams(device.GetSampleRate(Shared.FSSRGet.RealVal), GetDefaultEQType(device.FWType));
                            chmask[com] = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// `p` must be an `EQChannelParams` array. Only the first min(destination count, source
        /// count) presets are copied: with 6 destination presets and 4 in the source, presets 0 to
        /// 3 are loaded and 4 and 5 stay as they were. Each copied preset keeps the destination's
        /// own EQ type.
        /// </summary>
        public override void CopyHWPreset(int dstch, object p)
        {
            if (p == null)
                return;
            if (hwpreset.channel[dstch] == null)
                return;

            int numpr = Math.Min(hwpreset.channel[dstch].Length, (p as Shared.EQChannelParams[]).Length);
            for (int i = 0; i < numpr; i++)
            {
                this.LoadHWPreset(dstch, i, (int)hwpreset.channel[dstch][i].curr_eq, (p as Shared.EQChannelParams[])[i]);
            }
        }
        /// <summary>
        /// Does what `LoadParams` does, for one hardware preset: it clamps the source, sets the
        /// type from `wParam`, copies under that type and redesigns the bank. Nothing is sent to
        /// the DSP.
        /// </summary>
        public override void LoadHWPreset(int ch, int hwpr, int wParam, object p)
        {
            if (p == null)
                return;
            if (ch >= NumMod)
                return;
            if (hwpreset.channel[ch] == null)
                return;
            if (hwpr >= this.hwpreset.channel[ch].Length)
                return;

            int paramscp = 0;

            ((Shared.EQChannelParams)p).SetLimits();
            this.hwpreset.channel[ch][hwpr].curr_eq = (CommonDefLibrary.EQType)wParam;
            int sampleRate = device.GetSampleRate(Shared.FSSRGet.RealVal);
            CommonDefLibrary.EQType eqtype = (CommonDefLibrary.EQType)(-1);
            if (paramscp == 0)
            {
                eqtype = this.hwpreset.channel[ch][hwpr].curr_eq;
            }
            this.hwpreset.channel[ch][hwpr].Copy((Shared.EQChannelParams)p, sampleRate, eqtype);
            Shared.Utility.DesignEqBank(this.hwpreset.channel[ch][hwpr].curr_eq, this.hwpreset.channel[ch][hwpr], sampleRate);

        }
        /// <summary>
        /// Applies the preset picked by the current selector positions to each affected live
        /// channel, or to all channels when `ch` is -1, while keeping the channel's current EQ
        /// type. Channels with no matching preset are left unchanged.
        /// </summary>
        public override void LoadHWPreset(int lv, int ch, int[] curr_sel)
        {
            int start = ch, end = ch + 1;
            if (ch == -1)
            {
                start = 0;
                end = NumMod;
            }
            for (int i = start; i < end; i++)
            {
                Shared.EQChannelParams tmpPresetData = this.GetHWPreset(i, curr_sel) as Shared.EQChannelParams;
                if (tmpPresetData != null)
                {
                    // The first and last PEQ5 bands are saved before the copy because, on SOLNEREX
                    // speakers in the eqout1 tab, these two bands keep the user's live values.
                    // Only those fields are restored, and the bank is then redesigned so the
                    // filter data match the restored values.
                    bool b_highshelf_enable = live[lv].channel[i].peq5[0].enable;
                    bool b_lowshelf_enable = live[lv].channel[i].peq5[CommonDefLibrary.CommonDef.NUMBAND_PEQ5 - 1].enable;
                    float f_highshelf_gain = live[lv].channel[i].peq5[0].gain;
                    float f_lowshelf_gain = live[lv].channel[i].peq5[CommonDefLibrary.CommonDef.NUMBAND_PEQ5 - 1].gain;
                    float f_highshelf_freq = live[lv].channel[i].peq5[0].freq;
                    float f_lowshelf_freq = live[lv].channel[i].peq5[CommonDefLibrary.CommonDef.NUMBAND_PEQ5 - 1].freq;
                    this.live[lv].channel[i].Copy(tmpPresetData, device.GetSampleRate(Shared.FSSRGet.RealVal), GetEQType(lv, i));

                    if (device.IsSOLNEREXSpeaker && my_tab == CommonDefLibrary.ApplicationTab.eqout1)
                    {
                        live[lv].channel[i].peq5[0].enable = b_highshelf_enable;
                        live[lv].channel[i].peq5[CommonDefLibrary.CommonDef.NUMBAND_PEQ5 - 1].enable = b_lowshelf_enable;
                        live[lv].channel[i].peq5[0].gain = f_highshelf_gain;
                        live[lv].channel[i].peq5[CommonDefLibrary.CommonDef.NUMBAND_PEQ5 - 1].gain = f_lowshelf_gain;
                        live[lv].channel[i].peq5[0].freq = f_highshelf_freq;
                        live[lv].channel[i].peq5[CommonDefLibrary.CommonDef.NUMBAND_PEQ5 - 1].freq = f_lowshelf_freq;
                        Shared.Utility.DesignEqBank(GetEQType(lv, i), live[lv].channel[i], device.GetSampleRate(Shared.FSSRGet.RealVal));
                    }
                }
            }
        }
        /// <summary>
        /// Writes, for each channel, an int count followed by that many `SaveInFile` records; a
        /// channel with no presets, or a missing bank, writes a count of 0 so the reader can still
        /// step through.
        /// </summary>
        public override void SaveHWPresetDataInFile_Binary(BinaryWriter fp, int ch, int manid)
        {
            int start = ch, end = ch + 1;
            if (ch == -1)
            {
                start = 0;
                end = NumMod;
            }

            for (int i = start; i < end; i++)
            {
                int len = 0;
                if (this.hwpreset != null && this.hwpreset.channel[i] != null)
                {
                    len = this.hwpreset.channel[i].Length;
                    fp.Write((int)len);
                    for (int j = 0; j < len; j++)
                    {
                        SaveInFile(fp, this.hwpreset.channel[i][j], manid);
                    }
                }
                else
                {
                    fp.Write((int)len);
                }
            }
        }
        /// <summary>
        /// Reads each channel's count and then that many records, so the stream stays aligned even
        /// when the current bank is smaller or missing. Records that fit the bank are loaded
        /// through `LoadHWPreset`; the others are read and dropped. For files older than
        /// SPLITEQTYPE, no type is stored per record, so `eqtype` keeps the enum's zero value.
        /// </summary>
        public override bool LoadHWPresetDataFromFile_Binary(int rev, int manid, BinaryReader fp, int ch)
        {
            if (my_tab == CommonDefLibrary.ApplicationTab.eqin2)
            {
                if (rev < CommonDefLibrary.RevChange.EQIN2)  //Rev = EQIN2 ~ EQIN6 => Support, otherwise No support
                    return true;
            }
            CommonDefLibrary.EQType eqtype = 0;

            int start = ch, end = ch + 1;
            if (ch == -1)
            {
                start = 0;
                end = NumMod;
            }
            for (int i = start; i < end; i++)
            {
                //불러들인 HW Preset 첫번째 정보(개수)에 따라 ch 개수가 달라질수 있음.
                int num = fp.ReadInt32();
                for (int j = 0; j < num; j++)
                {
                    Shared.EQChannelParams tmp = new Shared.EQChannelParams(device.GetSampleRate(Shared.FSSRGet.RealVal), GetDefaultEQType(device.FWType));
                    LoadFromFile(rev, manid, fp, tmp, ref eqtype);
                    if (this.hwpreset != null && this.hwpreset.channel[i] != null)
                    {
                        if (j < this.hwpreset.channel[i].Length)
                        {
                            this.LoadHWPreset(i, j, (int)eqtype, tmp);
                        }
                        else
                        {
                            this.SetDefaultHWPreset(i, j);
                        }
                    }
                }

            }
            return true;
        }

        #endregion
    }
}
