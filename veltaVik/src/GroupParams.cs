/*
 * Holds the settings of one channel group: its ID, label, display colour and six live preset
 * slots, each with a gain, a delay and a parametric EQ whose band count depends on the device
 * manufacturer ID. The GetParamsToTable methods work as a set that turns those settings into table
 * rows. GetParamsToTableList yields the row ids, and the label, unit, combo-box and value methods
 * decode each id the same way: the low four bits give the opcode and the higher bits give the EQ
 * band. SaveInFile and LoadFromFile write and read the same field order, with the colour read only
 * from newer file revisions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public class GroupParams
    {
        /// <summary>
        /// Number of PEQ bands per preset, fixed by the constructor from the manufacturer ID; it
        /// sizes every preset's band array and bounds the band loop in GetParamsToTableList.
        /// </summary>
        public int nPEQ;
        public int ID;
        public string label;
        /// <summary>
        /// One flag per live preset, set to true whenever CopyFrom or LoadFromFile overwrites that
        /// preset.
        /// </summary>
        public bool[] bSync;
        /// <summary>
        /// Six preset slots indexed 0..5; every method that takes an lv index uses it to pick one
        /// of these.
        /// </summary>
        public GroupPresetParams[] live;
        public uint color;

        /// <summary>
        /// Leaves ID at -1, the label empty and the colour at a fixed ARGB default until Init is
        /// called; every preset slot is built with the same nPEQ band count.
        /// </summary>
        public GroupParams(int manid)
        {
            ID = -1;
            nPEQ = GetNumPEQ(manid);
            label = string.Empty;
            color = 0xFF2D9948; //ARGB
            bSync = new bool[6];
            live = new GroupPresetParams[6];
            for (int p = 0; p < 6; p++)
            {
                live[p] = new GroupPresetParams(nPEQ);
            }
        }

        /// <summary>
        /// A null colour picks one from an eight-entry ARGB palette by ID, so consecutive group IDs
        /// get different colours; a non-null colour is used as given.
        /// </summary>
        public void Init(int _id, string _label, uint? _color)
        {
            ID = _id;
            label = _label;
            if (_color == null)
            {
                List<uint> col4Init = new List<uint>();
                col4Init.Add(0xFF00FFFF); //0
                col4Init.Add(0xFF00FF00); //1
                col4Init.Add(0xFFFFEB3B); //2
                col4Init.Add(0xFFFFA500); //3
                col4Init.Add(0xFFFF8888); //4
                col4Init.Add(0xFFF50057); //5
                col4Init.Add(0xFF9C27B0); //6
                col4Init.Add(0xFF2196F3); //7
                // The palette index is ID modulo 8, so the colours repeat every eight groups; for
                // example, ID 10 gives 10 % 8 = 2 and takes the third entry.
                color = col4Init[(int)(ID % col4Init.Count)];
            }
            else
                color = (uint)_color;
        }

        /// <summary>
        /// Only the bits under the 0xFF00 mask are compared, so any manid whose high byte matches
        /// MANID.SOLNEREX gets the SOLNEREX band count and every other ID gets the default count.
        /// </summary>
        static public int GetNumPEQ(int manid)
        {
            return ((manid & 0xFF00) == MANID.SOLNEREX) ? Defines.NUMBAND_PEQGROUP_SOLNEREX : Defines.NUMBAND_PEQGROUP_DEFAULT;
        }

        /// <summary>
        /// Builds the ordered row ids for the parameter table: nine group-wide opcodes, then five
        /// opcodes for each PEQ band. Each band's opcodes carry the band number shifted above the
        /// low four bits.
        /// </summary>
        public List<int> GetParamsToTableList()
        {
            List<int> list = new List<int>();
            list.Add((int)DevOpcode.GROUP_SET_BYPASS);
            list.Add((int)DevOpcode.GROUP_SET_LABEL);
            list.Add((int)DevOpcode.GROUP_SET_MUTE);

            list.Add((int)DevOpcode.GROUP_SET_GAIN_BYPASS);
            list.Add((int)DevOpcode.GROUP_SET_GAIN);
            list.Add((int)DevOpcode.GROUP_SET_GAIN_PH_INVERSION);

            list.Add((int)DevOpcode.GROUP_SET_DELAY_BYPASS);
            list.Add((int)DevOpcode.GROUP_SET_DELAY);

            list.Add((int)DevOpcode.GROUP_SET_PEQ_BYPASS);
            for (int p = 0; p < nPEQ; p++)
            {
                // The band index is packed into bits 4 and up, so band p's opcodes are opcode +
                // 16·p; for example, band 2's frequency row is GROUP_SET_PEQ_FREQ + 32. The
                // decoders split this back with id >> 4 and id & 0x0F, which recovers the opcode
                // only while it fits in the low four bits.
                list.Add((int)DevOpcode.GROUP_SET_PEQ_ENABLE + (p << 4));
                list.Add((int)DevOpcode.GROUP_SET_PEQ_TYPE + (p << 4));
                list.Add((int)DevOpcode.GROUP_SET_PEQ_FREQ + (p << 4));
                list.Add((int)DevOpcode.GROUP_SET_PEQ_GAIN + (p << 4));
                list.Add((int)DevOpcode.GROUP_SET_PEQ_Q + (p << 4));
            }
            return list;
        }

        /// <summary>
        /// Decodes a row id from GetParamsToTableList into display text, numbering PEQ bands from
        /// 1; an id whose opcode is not listed returns an empty string.
        /// </summary>
        public string GetParamsToTableLabel(int id)
        {
            // Band index from the upper bits, so GROUP_SET_PEQ_FREQ + 32 gives idx 2 and the label
            // "PEQ Band 3 - Freq"; for group-wide rows idx is 0 and unused.
            int idx = id >> 4;
            id = id & 0x0F;
            switch (id)
            {
                case (int)DevOpcode.GROUP_SET_BYPASS: return "Bypass";
                case (int)DevOpcode.GROUP_SET_LABEL: return "Label";
                case (int)DevOpcode.GROUP_SET_MUTE: return "Mute";

                case (int)DevOpcode.GROUP_SET_GAIN_BYPASS: return "Gain Bypass";
                case (int)DevOpcode.GROUP_SET_GAIN: return "Gain Value";
                case (int)DevOpcode.GROUP_SET_GAIN_PH_INVERSION: return "Gain Ph. Inversion";

                case (int)DevOpcode.GROUP_SET_DELAY_BYPASS: return "Delay Bypass";
                case (int)DevOpcode.GROUP_SET_DELAY: return "Delay Value";

                case (int)DevOpcode.GROUP_SET_PEQ_BYPASS: return "PEQ Bypass";

                case (int)DevOpcode.GROUP_SET_PEQ_ENABLE: return "PEQ Band " + (idx + 1).ToString() + " - Enable";
                case (int)DevOpcode.GROUP_SET_PEQ_TYPE: return "PEQ Band " + (idx + 1).ToString() + " - Shape";
                case (int)DevOpcode.GROUP_SET_PEQ_FREQ: return "PEQ Band " + (idx + 1).ToString() + " - Freq";
                case (int)DevOpcode.GROUP_SET_PEQ_GAIN: return "PEQ Band " + (idx + 1).ToString() + " - Gain";
                case (int)DevOpcode.GROUP_SET_PEQ_Q: return "PEQ Band " + (idx + 1).ToString() + " - Q";
                default: break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the unit suffix shown next to a row's value; the group gain and the band gain
        /// share "dB", and rows with no unit get an empty string.
        /// </summary>
        public string GetParamsToTableCustomUM(int id)
        {
            id = id & 0x0F;
            switch (id)
            {
                case (int)DevOpcode.GROUP_SET_PEQ_FREQ: return "Hz";
                case (int)DevOpcode.GROUP_SET_GAIN:
                case (int)DevOpcode.GROUP_SET_PEQ_GAIN: return "dB";
                case (int)DevOpcode.GROUP_SET_DELAY: return "ms";
                default: break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the PEQ shape row has options: one item per filter shape, each tagged with its
        /// EQFilterType value, so the value GetParamsToTable returns for that row can be matched to
        /// an item by tag. Every other id returns a new empty list.
        /// </summary>
        public List<ComboItem> GetParamsToTableComboboxList(int id)
        {
            id = id & 0x0F;
            switch (id)
            {
                case (int)DevOpcode.GROUP_SET_PEQ_TYPE:   //PEQ Type
                    {
                        List<ComboItem> combolist = new List<ComboItem>();
                        ComboItem ci; ;
                        ci = new ComboItem(); ci.label = "Bell Buttw"; ci.tag = (int)EQFilterType.Bell_Buttw; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "Bell Cheb"; ci.tag = (int)EQFilterType.Bell_Cheb1; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "Res.LP"; ci.tag = (int)EQFilterType.ResonantLP; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "Res.HP"; ci.tag = (int)EQFilterType.ResonantHP; combolist.Add(ci);

                        ci = new ComboItem(); ci.label = "LP 6dB Butt"; ci.tag = (int)EQFilterType.LowPass_Buttw_6dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "LP 12dB Butt"; ci.tag = (int)EQFilterType.LowPass_Buttw_12dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "LP 6dB Cheb"; ci.tag = (int)EQFilterType.LowPass_Cheb1_6dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "LP 12dB Cheb"; ci.tag = (int)EQFilterType.LowPass_Cheb1_12dB; combolist.Add(ci);

                        ci = new ComboItem(); ci.label = "HP 6dB Buttw"; ci.tag = (int)EQFilterType.HighPass_Buttw_6dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "HP 12dB Buttw"; ci.tag = (int)EQFilterType.HighPass_Buttw_12dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "HP 6dB Cheb"; ci.tag = (int)EQFilterType.HighPass_Cheb1_6dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "HP 12dB Cheb"; ci.tag = (int)EQFilterType.HighPass_Cheb1_12dB; combolist.Add(ci);

                        ci = new ComboItem(); ci.label = "LSH 6dB"; ci.tag = (int)EQFilterType.ShelvingLP_6dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "HSH 6dB"; ci.tag = (int)EQFilterType.ShelvingHP_6dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "LSH 12dB"; ci.tag = (int)EQFilterType.ShelvingLP_12dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "HSH 12dB"; ci.tag = (int)EQFilterType.ShelvingHP_12dB; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "LSH VariQ"; ci.tag = (int)EQFilterType.ShelvingLP_VariQ; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "HSH VariQ"; ci.tag = (int)EQFilterType.ShelvingHP_VariQ; combolist.Add(ci);

                        ci = new ComboItem(); ci.label = "BP 6dB Buttw"; ci.tag = (int)EQFilterType.BandPass_Buttw; combolist.Add(ci);
                        ci = new ComboItem(); ci.label = "BP 6dB Cheb"; ci.tag = (int)EQFilterType.BandPass_Cheb1; combolist.Add(ci);

                        ci = new ComboItem(); ci.label = "Notch"; ci.tag = (int)EQFilterType.Notch; combolist.Add(ci);

                        return combolist;
                    }
                default:
                    break;
            }
            return new List<ComboItem>();
        }
        /// <summary>
        /// Returns the current value of one table row for live preset lv, and sets type so the
        /// caller knows how to show it. An lv of 6 or more, or an unknown opcode, returns null and
        /// leaves type unchanged.
        /// </summary>
        public object GetParamsToTable(int lv, int id, ref ToTableDataType type)
        {
            if (lv >= 6)
                return null;
            int idx = id >> 4;
            id = id & 0x0F;
            switch (id)
            {
                case (int)DevOpcode.GROUP_SET_BYPASS:
                    type = ToTableDataType._bool; return live[lv].bBypass;
                case (int)DevOpcode.GROUP_SET_LABEL:
                    // The label is stored once for the group, so this row shows the same text
                    // whichever preset lv is asked for.
                    type = ToTableDataType._string; return label;
                case (int)DevOpcode.GROUP_SET_MUTE:
                    type = ToTableDataType._bool; return live[lv].bMute;

                case (int)DevOpcode.GROUP_SET_GAIN_BYPASS:
                    // Bypass rows are stored as enable flags, so the value is negated: enabled
                    // gain shows as bypass false.
                    type = ToTableDataType._bool; return !live[lv].bEnableGAIN;
                case (int)DevOpcode.GROUP_SET_GAIN:
                    type = ToTableDataType._double; return live[lv].group_gain.gain;
                case (int)DevOpcode.GROUP_SET_GAIN_PH_INVERSION:
                    type = ToTableDataType._bool; return live[lv].group_gain.bPhaseInv;

                case (int)DevOpcode.GROUP_SET_DELAY_BYPASS:
                    type = ToTableDataType._bool; return !live[lv].bEnableDELAY;
                case (int)DevOpcode.GROUP_SET_DELAY:
                    // The delay is stored in reference units and converted to milliseconds here,
                    // matching the "ms" unit given by GetParamsToTableCustomUM.
                    type = ToTableDataType._double; return Utility.ConvertDelay(UMType.reference, live[lv].group_delay.delay_time, UMType.msec);

                case (int)DevOpcode.GROUP_SET_PEQ_BYPASS:
                    type = ToTableDataType._bool; return !live[lv].bEnableEQ;

                case (int)DevOpcode.GROUP_SET_PEQ_ENABLE:
                    // idx comes from the id's upper bits and selects the band in group_peq, so it
                    // must be below nPEQ for an id built by GetParamsToTableList.
                    type = ToTableDataType._bool; return live[lv].group_peq[idx].enable;
                case (int)DevOpcode.GROUP_SET_PEQ_TYPE:
                    type = ToTableDataType._combobox; return live[lv].group_peq[idx].type;
                case (int)DevOpcode.GROUP_SET_PEQ_FREQ:
                    // Band values are cast to double so the row matches the _double type reported
                    // for it.
                    type = ToTableDataType._double; return (double)live[lv].group_peq[idx].freq;
                case (int)DevOpcode.GROUP_SET_PEQ_GAIN:
                    type = ToTableDataType._double; return (double)live[lv].group_peq[idx].gain;
                case (int)DevOpcode.GROUP_SET_PEQ_Q:
                    type = ToTableDataType._double; return (double)live[lv].group_peq[idx].Q;
                default: break;
            }
            return null;
        }
        /// <summary>
        /// Marks the preset in bSync before copying the whole source preset into slot lv.
        /// </summary>
        public void CopyFrom(int lv, GroupPresetParams src)
        {
            bSync[lv] = true;
            live[lv].Copy(src);
        }
        /// <summary>
        /// Copies only the filter block for band idx_band into slot lv; unlike CopyFrom, this
        /// leaves bSync unchanged.
        /// </summary>
        public void CopyBlockFilter(int lv, GroupPresetParams src, int idx_band)
        {
            live[lv].CopyBlockFilter(src, idx_band);
        }
        /// <summary>
        /// Record order is ID, label, colour, then the six presets; LoadFromFile must read the same
        /// order.
        /// </summary>
        public void SaveInFile(System.IO.BinaryWriter bw)
        {
            bw.Write(ID);
            // The label goes into a fixed buffer of twice DSPNAME_MAXLEN chars, so each record has
            // the same label size whatever the text length.
            char[] l = new char[2 * CommonDef.DSPNAME_MAXLEN];
            Utility.String2TCHAR(label, CommonDef.DSPNAME_MAXLEN, ref l);
            bw.Write(l);
            bw.Write(color);
            for (int l1 = 0; l1 < 6; l1++)
                live[l1].SaveInFile(bw);
        }
        public void LoadFromFile(System.IO.BinaryReader br, int rev)
        {
            ID = br.ReadInt32();
            // Reads the same fixed-length char buffer, then trims the '\0' padding so the label
            // compares and displays as plain text.
            Utility.TCHAR2String(br.ReadChars(2 * CommonDef.DSPNAME_MAXLEN), CommonDef.DSPNAME_MAXLEN, ref label); label = label.Trim('\0');
            // Files older than the GROUP_COLOR revision carry no colour field; for them, nothing
            // is read and the group keeps the colour it already had.
            if (rev >= RevChange.GROUP_COLOR)
                color = br.ReadUInt32();
            for (int l = 0; l < 6; l++)
            {
                // Every preset loaded from file is marked in bSync, the same as one set through
                // CopyFrom.
                bSync[l] = true;
                live[l].LoadFromFile(br, rev);
            }
        }
    }
}
