/*
 * Holds the plain data objects behind zone, source, output, identification, generator,
 * firmware-update, live-memory and network-adapter settings, with value-copy methods and, for zone
 * and source presets, binary persistence. A zone is a ZoneParams whose data field is a
 * ZonePresetParams, which owns lists of source, output, module and input-pin entries. Saving walks
 * down this tree through each SaveInFile with a BinaryWriter, and loading walks it in the same
 * order with a BinaryReader. Each LoadFromFile takes the stored revision and reads a gated field
 * only when that revision is at or past the RevChange constant tested for it, so fields absent
 * from older data keep their current values. Some fields are written and read only when the
 * manufacturer id's high byte differs from MANID.SOLNEREX, so writer and reader must get the same
 * manid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using CommonDefLibrary;
using System.Windows.Controls;

namespace Shared
{
    /// <summary>
    /// Parameters for Output Zone settings in Zone preset file
    /// </summary>
    public class OutputZonePresetParams
    {
        public int pin_idx;
        public List<int> repetition_list;
        public double gain;
        public ZoneSideType type;
        public ZoneXoverType xotype;
        public ZoneSideType source_type;
        public FilterShape customxo_shape;
        public FilterSlope customxo_slope1;
        public FilterSlope customxo_slope2;
        public double customxo_freq1;
        public double customxo_freq2;
        public bool customxo_phase;
        public uint spkpreset_idx;
        public int spkpreset_wayidx;
        /// <summary>
        /// Defaults describe an unassigned output: pin index -1, all side and crossover types
        /// Unknown, speaker preset index UInt32.MaxValue and way index -1. The custom crossover
        /// defaults to a band-pass with 12 dB/oct slopes between 100 and 5000.
        /// </summary>
        public OutputZonePresetParams()
        {
            pin_idx = -1;
            type = ZoneSideType.Unknown;
            xotype = ZoneXoverType.Unknown;
            source_type = ZoneSideType.Unknown;

            repetition_list = new List<int>();
            gain = 0.0;
            customxo_shape = FilterShape.BP;
            customxo_slope1 = FilterSlope._12dBoct;
            customxo_slope2 = FilterSlope._12dBoct;
            customxo_freq1 = 100;
            customxo_freq2 = 5000;
            customxo_phase = false;
            spkpreset_idx = UInt32.MaxValue;
            spkpreset_wayidx = -1;
        }
        /// <summary>
        /// Copies every field by value. repetition_list is cleared and refilled rather than shared,
        /// so later edits to src's list do not reach this object.
        /// </summary>
        public void Copy(OutputZonePresetParams src)
        {
            pin_idx = src.pin_idx;
            type = src.type;
            xotype = src.xotype;
            source_type = src.source_type;
            gain = src.gain;
            repetition_list.Clear();
            foreach (int rep in src.repetition_list)
            {
                repetition_list.Add(rep);
            }
            customxo_shape = src.customxo_shape;
            customxo_slope1 = src.customxo_slope1;
            customxo_slope2 = src.customxo_slope2; ;
            customxo_freq1 = src.customxo_freq1;
            customxo_freq2 = src.customxo_freq2;
            customxo_phase = src.customxo_phase;
            spkpreset_idx = src.spkpreset_idx;
            spkpreset_wayidx = src.spkpreset_wayidx;
        }

        /// <summary>
        /// Writes one fixed order with no revision checks: pin index, three enums as ints, gain,
        /// the repetition count followed by each entry, custom crossover shape, slopes, frequencies
        /// and phase, then speaker preset index and way. The output reads back correctly only with
        /// a rev that passes every gate in LoadFromFile.
        /// </summary>
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write(pin_idx);
            bw.Write((int)type);
            bw.Write((int)xotype);
            bw.Write((int)source_type);
            bw.Write(gain);
            bw.Write(repetition_list.Count);
            foreach (var rep in repetition_list)
                bw.Write(rep);
            bw.Write((int)customxo_shape);
            bw.Write((int)customxo_slope1);
            bw.Write((int)customxo_slope2);
            bw.Write(customxo_freq1);
            bw.Write(customxo_freq2);
            bw.Write(customxo_phase);
            bw.Write(spkpreset_idx);
            bw.Write(spkpreset_wayidx);    
        }
        /// <summary>
        /// Reads in the order SaveInFile writes. Fields gated on rev are skipped for older data and
        /// keep the value the object already holds, which is the constructor default for a fresh
        /// instance. Reading a gated field that the data does not contain, or skipping one it does,
        /// would shift every later read.
        /// </summary>
        public void LoadFromFile(BinaryReader br, int rev)
        {
            pin_idx = br.ReadInt32();
            type = (ZoneSideType)br.ReadInt32();
            xotype = (ZoneXoverType)br.ReadInt32();
            if (rev >= RevChange.WIZARD_SAVESOURCEIDX)
                source_type = (ZoneSideType)br.ReadInt32();
            if (rev >= RevChange.GAIN_inZONEROW)
                gain = br.ReadDouble();
            // The stored count decides how many entries follow; a count of zero leaves the list
            // empty.
            repetition_list.Clear();
            int ctr = br.ReadInt32();
            for (int j = 0; j < ctr; j++)
            {
                int id = br.ReadInt32();
                repetition_list.Add(id);
            }
            if (rev >= RevChange.MIXER_SUBTRACT_andMORE)
            {
                customxo_shape = (FilterShape)br.ReadInt32();
                customxo_slope1 = (FilterSlope)br.ReadInt32();
                customxo_slope2 = (FilterSlope)br.ReadInt32();
                customxo_freq1 = br.ReadDouble();
                customxo_freq2 = br.ReadDouble();
            }
            if (rev >= RevChange.PHASE_CUSTOMXO)
                customxo_phase = br.ReadBoolean();
            if (rev >= RevChange.SPEAKERBLOCK_UPD )
            {
                spkpreset_idx = br.ReadUInt32();
                spkpreset_wayidx = br.ReadInt32();
            }
        }
    }
    /// <summary>
    /// Identification Widget Param
    /// </summary>
    public class ANCIdentParams
    {
        public bool bCheckMic;
        public bool bCheckNoisyEnv;
        public int thNoisyEnv;
        public int thMic;
        public int[] idx_mic;
        public int[] idx_spk;
        public int idx_ref;
        public int iANC;
        public int numIN;
        public int numOUT;
        /// <summary>
        /// Both index arrays are fixed at four slots filled with -1. idx_ref also starts at -1, and
        /// the noise and mic thresholds start at -40 and 22.
        /// </summary>
        public ANCIdentParams()
        {
            thNoisyEnv = -40;
            thMic = 22;
            bCheckMic = true;
            bCheckNoisyEnv = true;
            idx_mic = new int[4];
            idx_spk = new int[4];
            idx_ref = -1;
            iANC = 0;
            numIN = 0;
            numOUT = 0;
            for (int i = 0; i < 4; i++)
            {
                idx_mic[i] = -1;
                idx_spk[i] = -1;

            }
        }
        /// <summary>
        /// Copies the scalars, then copies the arrays element by element into this object's own
        /// arrays. The number of elements copied is this object's array length, so src's arrays
        /// must be at least that long.
        /// </summary>
        public void Copy(ANCIdentParams src)
        {
            thNoisyEnv = src.thNoisyEnv;
            thMic = src.thMic;
            bCheckMic = src.bCheckMic;
            bCheckNoisyEnv = src.bCheckNoisyEnv;
            idx_ref = src.idx_ref;
            iANC = src.iANC;
            numIN = src.numIN;
            numOUT = src.numOUT;
            Array.Copy(src.idx_mic, idx_mic, idx_mic.Length);
            Array.Copy(src.idx_spk, idx_spk, idx_spk.Length);
        }
    }

    /// <summary>
    /// Zone Tab to be shown in graphic user interface table
    /// Store data from:
    /// (1) ParamsClass.ANCIdentParams
    /// (2) ParamsClass.SourceZonePresetParams
    /// (3) HostParams (masterlive)
    /// (4) ZonePresetParams
    /// </summary>
    public class ZoneParamsToTable:ParamsToTable
    {
        /// <summary>
        /// Integer keys 1 to 5 naming the zone fields this table type handles.
        /// </summary>
        public const int Mute = 1;
        public const int Gain = 2;
        public const int Label = 3;
        public const int Color = 4;
        public const int SourcesPlaying = 5;

    }
    /// <summary>
    /// Zono preset for user's mapping, storing information for a zone
    /// </summary>
    public class ZoneParams
    {
        public uint ID;
        public string label;
        public ZonePresetParams data;
         // live 
        public int live;
        public uint file_id;
        /// <summary>
        /// Uses new_id when given, otherwise a fresh id from Utility.CreatePresetID, and falls back
        /// to the label "New Zone". The id argument is passed only to ZonePresetParams, where it
        /// picks the default colour, and is not stored as ID.
        /// </summary>
        public ZoneParams(int lv, int id, uint? new_id = null, string new_label = null)
        {
            if (new_id.HasValue)
                ID = (uint)new_id;
            else
                ID = Utility.CreatePresetID();
            if (new_label != null)
                label = new_label;
            else
                label = "New Zone";
            live = lv;
            file_id = 0;
            data = new ZonePresetParams(id);
        }
        /// <summary>
        /// Overwrites the identity and live fields, then deep-copies data into the existing
        /// ZonePresetParams instance instead of replacing the reference.
        /// </summary>
        public void CopyFrom(ZoneParams src)
        {
            ID = src.ID;
            label = src.label;
            live = src.live;
            file_id = src.file_id;
            data.Copy(src.data);
        }
        /// <summary>
        /// The label goes out as a fixed block of DSPNAME_MAXLEN * 2 chars filled by
        /// Utility.String2TCHAR, so every record has the same name width whatever the label length.
        /// LoadFromFile reads back exactly that many chars.
        /// </summary>
        public void SaveInFile(BinaryWriter bw, int manid)
        {
            bw.Write(ID);
            char[] name = new char[CommonDef.DSPNAME_MAXLEN * 2];
            Utility.String2TCHAR(label, CommonDef.DSPNAME_MAXLEN, ref name);
            bw.Write(name);
            bw.Write(live);

            bw.Write(file_id);

            data.SaveInFile(bw, manid);
        }
        /// <summary>
        /// Reads fields in SaveInFile's order. Data older than ZONE_ALLinPRESET has a different
        /// layout: the colour sits in this record, and six zone preset records follow, of which
        /// only the first is kept.
        /// </summary>
        public void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            ID = br.ReadUInt32();
            char[] name = br.ReadChars(CommonDef.DSPNAME_MAXLEN * 2);
            Utility.TCHAR2String(name, CommonDef.DSPNAME_MAXLEN, ref label);
            // Drops the NUL padding left over from the fixed-width name block.
            label = label.Trim('\0');
            // Data older than ZONE_ALLinPRESET stores the colour here, followed by two integers
            // that are read and discarded to keep the stream aligned.
            if (rev < RevChange.ZONE_ALLinPRESET)
            {
                data.color = br.ReadUInt32();
                br.ReadInt32();
                br.ReadInt32();
            }
            live = br.ReadInt32();
            // That older data still carries a live value, but it is overridden with 0.
            if (rev < RevChange.ZONE_ALLinPRESET)
                live = 0;

            // file_id exists only from TABPERCEPT on; older data gets 0.
            if (rev >= RevChange.TABPERCEPT)
                file_id = br.ReadUInt32();
            else
                file_id = 0;

            data.LoadFromFile(br, rev, manid);

            // The older layout stores five further ZonePresetParams records after the first, since
            // j runs from 1 to 5. Each is parsed into a throwaway object only to move the reader
            // past it.
            if (rev < RevChange.ZONE_ALLinPRESET)
            {
                for (int j = 1; j < 6; j++)
                {
                    ZonePresetParams tmp = new ZonePresetParams(0);
                    tmp.LoadFromFile(br, rev, manid);
                }
            }
        }
        /// <summary>
        /// Removes the first source whose id matches, then closes the gap in priorities. With
        /// priorities 0, 1, 2 and the removed source at 1, the source at 2 becomes 1. Remove is
        /// followed at once by break, so the enumeration never resumes after the list changes. If
        /// no id matches, priority stays -1 and nothing is renumbered.
        /// </summary>
        public void RemoveSource(int src_id)
        {
            int priority = -1;
            foreach (var source in data.source_list)
            {
                if (source.id == src_id)
                {
                    priority = source.priority;
                    data.source_list.Remove(source);
                    break;
                }
            }
            if (priority >= 0)
            {
                // 현재 선택된 Source의 priority보다 높은 Source의 priority
                // 하나 줄임
                foreach (var source in data.source_list)
                {
                    if (source.priority > priority)
                        source.priority--;
                }
            }
        }
    }

    /// <summary>
    /// Zono preset for user's mapping, storing information for a zone
    /// </summary>
    public class ZonePresetParams
    {
        /// <summary>
        /// Addition width and height for Zone wider or higher
        /// </summary>
        public static int DEFAULT_WIDTH = 750;
        public static int DEFAULT_HEIGHT = 380;
        /// <summary>
        /// Only its gain value is persisted by SaveInFile and LoadFromFile, while Copy copies it
        /// through GainChannelParams.Copy.
        /// </summary>
        public GainChannelParams zone_gain;
        public bool isHomeTheaterZone;
        public bool bMute;
        public bool bLinkLR;
        public int thNoisyEnv;
        public bool bManualOutLvl;
        public int outLvl;
        public double micLvl;
        public int thMic;
        public int gainmax;
        public int mic_idx;
        public bool bUseLight;
        public bool bCheckMic;
        public bool bCheckNoisyEnv;
        public int percept_preset;
        public PerceptRange percept_range;
        public PerceptModeEnum percept_mode;
        public List<SourceZonePresetParams> source_list;
        public List<OutputZonePresetParams> output_list;
        public List<ModuleZonePresetParams> module_list;
        public List<PinInZonePresetParams> pinin_list;
        // source settings
        public bool bSrcAutoSel;
        public bool bSrcMultiSel;
        public bool bSrcSelectAll;
        public int idx_dsp;
        public UInt32 color;
        public bool isMinimized;
        /// <summary>
        /// Fixed palette of eight ARGB colours, read only by the constructor to choose the default
        /// colour.
        /// </summary>
        private List<UInt32> color_list;
        // EQ settings
        public PEQFilterParams[] peq;
        public bool bBypassEQ;
        /// <summary>
        /// Sets every flag and level to a default, builds the three EQ filters through ResetPEQ and
        /// starts the four entry lists empty.
        /// </summary>
        public ZonePresetParams(int id)
        {
            zone_gain = new GainChannelParams(1); // from label Gain
            isHomeTheaterZone = false;
            bMute = false;
            bLinkLR = false;
            thNoisyEnv = -40;
            bManualOutLvl = false;
            thMic = 30;
            outLvl = -20; // from label Gain
            micLvl = 0.0;
            gainmax = 24;
            mic_idx = 0;
            bUseLight = false;

            bCheckMic = true;
            bCheckNoisyEnv = true;
            percept_range = PerceptRange.Large;
            percept_preset = 0;
            percept_mode = PerceptModeEnum.Stereo;
            bSrcAutoSel = false;
            bSrcMultiSel = false;
            bSrcSelectAll = false;
            idx_dsp = 0;
            // Sized to three before ResetPEQ fills it, because ResetPEQ and SetMiddlePEQParams
            // index slots 0 to 2 directly.
            peq = new PEQFilterParams[3];
            ResetPEQ();
            color_list = new List<uint>();
            color_list.Add((UInt32)0xff9c27b0); // purple
            color_list.Add((UInt32)0xff2196f3); // blue
            color_list.Add((UInt32)0xff00ffff); // cyan
            color_list.Add((UInt32)0xff00ff00); // green
            color_list.Add((UInt32)0xffffeb3b); // yellow
            color_list.Add((UInt32)0xffffa500); // orange
            color_list.Add((UInt32)0xffff8888); // light red
            color_list.Add((UInt32)0xfff50057); // pink
            // The colour is id modulo the palette size, so id 10 gives index 2 and the colours
            // repeat every eight zones.
            color = color_list[ id%(color_list.Count)];
            isMinimized = false;
            // user data
            source_list = new List<SourceZonePresetParams>();
            output_list = new List<OutputZonePresetParams>();
            module_list = new List<ModuleZonePresetParams>();
            pinin_list = new List<PinInZonePresetParams>();
        }
        /// <summary>
        /// The middle filter's frequency is the geometric mean of the outer two, and its Q is that
        /// frequency divided by their spacing. With the defaults 500 and 5000: sqrt(500 * 5000) ≈
        /// 1581.1 and Q ≈ 1581.1 / 4500 ≈ 0.351.
        /// </summary>
        public void SetMiddlePEQParams()
        {
            // calculate frequeny and Q
            peq[1].freq = (float)Math.Sqrt(peq[0].freq * peq[2].freq);
            peq[1].Q = peq[1].freq / (peq[2].freq - peq[0].freq);
        }
        /// <summary>
        /// Turns EQ bypass on and rebuilds all three filters from fixed defaults, a high-pass at
        /// 500 and a notch at 5000, before deriving the middle one. The 1000 given for slot 1 is
        /// replaced at once by SetMiddlePEQParams.
        /// </summary>
        public void ResetPEQ()
        {
            bBypassEQ = true;
            peq[0] = new PEQFilterParams(true,EQFilterType.HighPass_Buttw_12dB, 500);
            peq[1] = new PEQFilterParams(true,EQFilterType.LowPass_Buttw_12dB, 1000);
            peq[2] = new PEQFilterParams(true,EQFilterType.Notch, 5000);
            SetMiddlePEQParams();
        }
        /// <summary>
        /// An id_src of -1 applies to every source entry; any other value applies only to entries
        /// with that id. A null priority resets each matched entry's priority to its own id, and
        /// every matched entry is switched on.
        /// </summary>
        public void ResetSourceZoneParams(int id_src, int? priority)
        {
            foreach (var src_zone in source_list)
            {
                if ((id_src == -1) || (src_zone.id == id_src))
                {
                    if (priority == null)
                        src_zone.priority = src_zone.id;
                    else
                        src_zone.priority = (int)priority;
                    src_zone.bON = true;
                }
            }
        }
        // return SourceZonePresetParams which src_id is same with id
        public SourceZonePresetParams GetSrcParams(int id)
        {
            // Linear search that returns the first entry with a matching id, or null when none
            // matches.
            foreach (var src_zone in source_list)
            {
                if (src_zone.id == id)
                    return src_zone;
            }
            return null;
        }
        // deep copy
        public void Copy(ZonePresetParams src)
        {
            // Scalars are copied by value, and the four entry lists are replaced by new lists of
            // fresh copies, so the result shares no entries with src. zone_gain and the PEQ
            // filters are copied into existing objects, and only the first min(peq.Length,
            // src.peq.Length) filters are copied.
            zone_gain.Copy(src.zone_gain);
            bMute = src.bMute;
            bLinkLR = src.bLinkLR;
            thNoisyEnv = src.thNoisyEnv;
            thMic = src.thMic;
            bManualOutLvl = src.bManualOutLvl;
            outLvl = src.outLvl;
            micLvl = src.micLvl;
            gainmax = src.gainmax;
            mic_idx = src.mic_idx;
            bCheckMic = src.bCheckMic;
            bUseLight = src.bUseLight;
            isHomeTheaterZone = src.isHomeTheaterZone;
            bCheckNoisyEnv = src.bCheckNoisyEnv;
            percept_range = src.percept_range;
            percept_preset = src.percept_preset;
            percept_mode = src.percept_mode;
            bSrcAutoSel = src.bSrcAutoSel;
            bSrcMultiSel = src.bSrcMultiSel;
            bSrcSelectAll = src.bSrcSelectAll;
            idx_dsp = src.idx_dsp;
            color = src.color;
            isMinimized = src.isMinimized;
            source_list = new List<SourceZonePresetParams>();
            foreach (var src_params in src.source_list)
            {
                SourceZonePresetParams dst_params = new SourceZonePresetParams();
                dst_params.Copy(src_params);
                source_list.Add(dst_params);
            }
            output_list = new List<OutputZonePresetParams>();
            foreach (var out_params in src.output_list)
            {
                OutputZonePresetParams zone_params = new OutputZonePresetParams();
                zone_params.Copy(out_params);
                output_list.Add(zone_params);
            }
            module_list = new List<ModuleZonePresetParams>();
            foreach (var mod_params in src.module_list)
            {
                ModuleZonePresetParams zone_params = new ModuleZonePresetParams();
                zone_params.Copy(mod_params);
                module_list.Add(zone_params);
            }
            pinin_list = new List<PinInZonePresetParams>();
            foreach (var in_params in src.pinin_list)
            {
                PinInZonePresetParams zone_params = new PinInZonePresetParams();
                zone_params.Copy(in_params);
                pinin_list.Add(zone_params);
            }
            bBypassEQ = src.bBypassEQ;
            int len = Math.Min(peq.Length, src.peq.Length);
            for (int i = 0; i < len; i++)
            {
                peq[i].Copy(src.peq[i]);
            }
        }
        /// <summary>
        /// Booleans are written as 32-bit 1 or 0, and each list as a count followed by its entries.
        /// Nothing here depends on a revision, so the output reads back correctly only with a rev
        /// that passes every gate in LoadFromFile.
        /// </summary>
        public void SaveInFile(BinaryWriter bw, int manid)
        {
            // Color
            bw.Write(color);
            bw.Write(isMinimized ? 1 : 0);
            bw.Write(zone_gain.gain);
            bw.Write(bMute ? 1 : 0);
            bw.Write(bLinkLR ? 1 : 0);
            bw.Write(thNoisyEnv);
            bw.Write(thMic);
            bw.Write(bManualOutLvl ? 1 : 0);
            bw.Write(outLvl);
            bw.Write(gainmax);
            bw.Write(mic_idx);
            bw.Write(bUseLight ? 1 : 0);
            bw.Write(bCheckMic ? 1 : 0);
            bw.Write(bCheckNoisyEnv ? 1 : 0);
            bw.Write((int)percept_range);
            bw.Write(percept_preset);
            bw.Write((int)percept_mode);
            bw.Write(bSrcAutoSel ? 1 : 0);
            bw.Write(bSrcMultiSel ? 1 : 0);
            bw.Write(bSrcSelectAll ? 1 : 0);
            bw.Write( idx_dsp );
            // For the MANID.SOLNEREX family, the home-theatre flag, mic level and EQ block are
            // left out. LoadFromFile skips them under the same test.
            if ((manid & 0xFF00) != MANID.SOLNEREX )
            {
                bw.Write(isHomeTheaterZone ? 1 : 0);
                bw.Write(micLvl);
                bw.Write(bBypassEQ ? 1 : 0);
                // The filter count is stored so that a reader with fewer filter slots can parse
                // and drop the extra ones.
                bw.Write(peq.Length);
                for (int i = 0; i < peq.Length; i++)
                {
                    peq[i].SaveInFile(bw);
                }
            }
            // zone
            bw.Write(source_list.Count);
            foreach (var source in source_list)
                source.SaveInFile(bw);
            bw.Write(output_list.Count);
            foreach (var output in output_list)
                output.SaveInFile(bw);
            bw.Write(module_list.Count);
            foreach (var module in module_list)
                module.SaveInFile(bw);
            bw.Write(pinin_list.Count);
            foreach (var pin_in in pinin_list)
                pin_in.SaveInFile(bw);
        }
        /// <summary>
        /// Mirrors SaveInFile with each field gated on rev, and a field missing from older data
        /// keeps its current value. The four lists are then read in the order sources, outputs,
        /// modules, input pins.
        /// </summary>
        public void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            // Holds values from older layouts that are read only to advance the stream and are
            // then dropped.
            int oldmicLevel; // to temp store after

            // Color
            if (rev >= RevChange.ZONEWORKSPACE_LAYOUTREVIEW)
                color = br.ReadUInt32();
            else if (rev >= RevChange.ZONE_ALLinPRESET)
            {
                // Between ZONE_ALLinPRESET and ZONEWORKSPACE_LAYOUTREVIEW, the colour is followed
                // by two discarded integers. Before ZONE_ALLinPRESET, one discarded integer sits
                // here, and the colour is read by ZoneParams instead.
                color = br.ReadUInt32();
                oldmicLevel = br.ReadInt32();
                oldmicLevel = br.ReadInt32();
            }
            else
                oldmicLevel = br.ReadInt32();
            // isMinimized exists from ZONE_newDATA on. Between ZONE_newDATA and
            // ZONEWORKSPACE_LAYOUTREVIEW it is preceded by two more discarded integers, and data
            // older than ZONE_newDATA has none of these.
            if (rev >= RevChange.ZONEWORKSPACE_LAYOUTREVIEW)
                isMinimized = (br.ReadInt32() == 1 ? true : false);
            else if (rev >= RevChange.ZONE_newDATA)
            {
                oldmicLevel = br.ReadInt32();
                oldmicLevel = br.ReadInt32();
                isMinimized = (br.ReadInt32() == 1 ? true : false);
            }
            zone_gain.gain = br.ReadDouble();
            // Flags stored as integers count as true only when exactly 1; any other value reads as
            // false.
            bMute = (br.ReadInt32() == 1 ? true : false);
            bLinkLR = (br.ReadInt32() == 1 ? true : false);
            thNoisyEnv = br.ReadInt32();
            thMic = br.ReadInt32();
            if (rev >= RevChange.PERCPET_IDENTwMANUALLVL)
            {
                bManualOutLvl = (br.ReadInt32() == 1 ? true : false);
                outLvl = br.ReadInt32();
            }
            gainmax = br.ReadInt32(); ;
            mic_idx = br.ReadInt32(); ;
            if (rev >= RevChange.OUTMODULELIGHT)
                bUseLight = (br.ReadInt32() == 1 ? true : false);
            bCheckMic = (br.ReadInt32() == 1 ? true : false);
            bCheckNoisyEnv = (br.ReadInt32() == 1 ? true : false);
            percept_range = (PerceptRange)br.ReadInt32();
            percept_preset = br.ReadInt32();
            if (rev >= RevChange.PERCPETMANAGER)
                percept_mode = (PerceptModeEnum)br.ReadInt32();
            // source
            if (rev >= RevChange.SOURCEPARAMS_onZONE)
            {
                bSrcAutoSel = (br.ReadInt32() == 1 ? true : false);
                bSrcMultiSel = (br.ReadInt32() == 1 ? true : false);
                bSrcSelectAll = (br.ReadInt32() == 1 ? true : false);
                idx_dsp = br.ReadInt32();
            }
            // Must use the same manid test as SaveInFile, or every later read would be misaligned.
            if ( (manid & 0xFF00) != MANID.SOLNEREX  )
            {
                if (rev >= RevChange.WIZARDATMOS)
                    isHomeTheaterZone = (br.ReadInt32() == 1 ? true : false);
                if (rev >= RevChange.ZONEMICLVL)
                    micLvl = br.ReadDouble();
                if (rev >= RevChange.ZONEEQ_SOURCEGAIN)
                {
                    // Filter PEQ
                    bBypassEQ = (br.ReadInt32() == 1 ? true : false);
                    // Only the first peq.Length stored filters are kept. Any extra ones are parsed
                    // into a temporary object so the stream stays aligned, and if fewer are stored
                    // the remaining slots keep their values. The middle filter is then recomputed
                    // from the outer two, overriding what was loaded into it.
                    int length = br.ReadInt32();
                    // error checking
                    for (int i = 0; i < length; i++)
                    {
                        if (i < peq.Length)
                            peq[i].LoadFromFile(rev, br);
                        else
                        {
                            PEQFilterParams tmp = new PEQFilterParams(false, EQFilterType.LowPass_Buttw_12dB, 1000);
                            tmp.LoadFromFile(rev, br);
                        }
                    }
                    SetMiddlePEQParams();
                }
                else
                {
                    // default PEQ
                    bBypassEQ = true;
                    // Data before ZONEEQ_SOURCEGAIN carries no EQ, so the default filters are
                    // rebuilt.
                    ResetPEQ();
                }
            }
            // zone
            int count;
            // temp store loading
            List<SourceZonePresetParams> sources = new List<SourceZonePresetParams>();
            // Sources are first read into a temporary list, and the highest priority seen is
            // tracked upward from 0.
            count = br.ReadInt32();
            int max_priority = 0;
            for (int i = 0; i < count; i++)
            {
                SourceZonePresetParams input = new SourceZonePresetParams();
                input.LoadFromFile(br, rev);
                sources.Add(input);
                if (input.priority > max_priority)
                    max_priority = input.priority;
            }
            // arrange source list with priority order
            // (exception: TONE and PINK see at SourceType)
            max_priority++;
            count = sources.Count;
            int ctr = 0;
            // Walks priority values from 0 up to the highest one and moves sources into
            // source_list in that order, renumbering them consecutively with ctr. With stored
            // priorities 2, 0, 2, the source at 0 becomes 0 and the two at 2 become 1 and 2 in
            // their stored order. After a move, break leaves the foreach before the changed list
            // is enumerated again, and i-- repeats the same priority to catch duplicates.
            for (int i = 0; i < max_priority; i++)
            {
                foreach (var input in sources)
                {
                    if (input.priority == i)
                    {
                        input.priority = ctr++;
                        source_list.Add(input);
                        sources.Remove(input);
                        i--; // check again for other sources with the same priority
                        break;
                    }
                }
            }

            // The other three lists are replaced outright, each built from a count followed by
            // that many records.
            output_list = new List<OutputZonePresetParams>();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                OutputZonePresetParams output = new OutputZonePresetParams();
                output.LoadFromFile(br, rev);
                output_list.Add(output);
            }
            module_list = new List<ModuleZonePresetParams>();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ModuleZonePresetParams module = new ModuleZonePresetParams();
                module.LoadFromFile(br, rev);
                module_list.Add(module);
            }
            // pinin
            pinin_list = new List<PinInZonePresetParams>();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                PinInZonePresetParams pin_in = new PinInZonePresetParams();
                pin_in.LoadFromFile(br, rev);
                pinin_list.Add(pin_in);
            }
        }
    }

    /// <summary>
    /// Source preset structure
    /// </summary>
    public class SourceParams
    {
        public int ID;
        public string label;
        // Live settings
        public int live;
        public int type_icon;
        // Source settings
        public bool bMute;
        public double gain;

        /// <summary>
        /// The label defaults to "Source " plus the id, so id 3 gives "Source 3". Icon, mute and
        /// gain start at zero or off.
        /// </summary>
        public SourceParams(int lv, int id)
        {
            ID = id;
            label = "Source " + id.ToString();
            live = lv;
            type_icon = 0;
            bMute = false;
            gain = 0.0;

        }
        public void CopyFrom(SourceParams src)
        {
            ID = src.ID;
            label = src.label;
            live = src.live;
            type_icon = src.type_icon;
            bMute = src.bMute;
            gain = src.gain;
        }
        /// <summary>
        /// The label is written through Utility.SaveStringInFile with length DSPNAME_MAXLEN. Icon,
        /// mute and gain are written only outside the MANID.SOLNEREX family, matching the test in
        /// LoadFromFile.
        /// </summary>
        public void SaveInFile(BinaryWriter bw, int manid)
        {
            bw.Write(ID);
            Utility.SaveStringInFile(bw, label, CommonDef.DSPNAME_MAXLEN, false);
            bw.Write(live);
            if ((manid & 0xFF00) != MANID.SOLNEREX)
            {
                bw.Write(type_icon);
                bw.Write(bMute ? 1 : 0);
                bw.Write(gain);
            }
        }
        public void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            ID = br.ReadInt32();
            // Reads DSPNAME_MAXLEN chars, then strips the NUL padding.
            char[] name = br.ReadChars(CommonDef.DSPNAME_MAXLEN);
            label = new string(name);
            label = label.Trim('\0');
            // Data before SOURCEPARAMS_onZONE holds six banks of integer pairs per channel: 16
            // channels per bank before _32CHANNEL, 32 from then on. They are read and discarded,
            // which skips 6 × 32 × 2 = 384 integers in the 32-channel case.
            if (rev < RevChange.SOURCEPARAMS_onZONE)
            {
                int bank_channels = 32;
                if (rev < RevChange._32CHANNEL)
                    bank_channels = 16;
                for (int j = 0; j < 6; j++)
                    for (int k = 0; k < bank_channels; k++)
                    {
                        br.ReadInt32();
                        br.ReadInt32();
                    }
            }
            // live exists from ZONE_ALLinPRESET on; older data gets 0.
            if (rev >= RevChange.ZONE_ALLinPRESET)
                live = br.ReadInt32();
            else
                live = 0;

            // hied master does not have following
            if ((manid & 0xFF00) != MANID.SOLNEREX)
            {
                // For older revisions these three fields are reset explicitly rather than kept.
                // For the MANID.SOLNEREX family the whole block is skipped, and the fields keep
                // their current values.
                if (rev >= RevChange.ZONEEQ_SOURCEGAIN)
                {
                    type_icon = br.ReadInt32();
                    bMute = (br.ReadInt32() == 1);
                    gain = br.ReadDouble();
                }
                else
                {
                    type_icon = 0;
                    bMute = false;
                    gain = 0;
                }
            }
        }
    }

    /// <summary>
    /// Information of bluetooth.
    /// </summary>
    public class BluetoothInfo
    {
        public bool bEnable;
        public bool bAutoVisible;
        public int pincode;
        public BluetoothInfo()
        {
            bEnable = false;
            bAutoVisible = false;
            pincode = 0;
        }

        /// <summary>
        /// Copy member to src
        /// </summary>
        /// <param name="src">Source</param>
        public void Copy(BluetoothInfo src)
        {
            bEnable = src.bEnable;
            bAutoVisible = src.bAutoVisible;
            pincode = src.pincode;
        }
    }

    /// <summary>
    /// Holds attack, release and threshold, defaulting to 0.5, 5.0 and -80.0. CopyFrom copies all
    /// three by value.
    /// </summary>
    public class SourceGeneralSettings
    {
        public double attack;
        public double release;
        public double threshold;

        // initialize
        public SourceGeneralSettings()
        {
            attack    = 0.5;
            release   = 5.0;
            threshold = -80.0;
        }

        public void CopyFrom(SourceGeneralSettings src)
        {
            attack = src.attack;
            release = src.release;
            threshold = src.threshold;

        }
    }

    /// <summary>
    /// Has no constructor, so every field starts at 0 or false until assigned.
    /// </summary>
    public class LicenceFileFlag
    {
        public int man_ID;
        public bool bAddLicence;            // if its FALSE, it will remove licence for selected zone
        public bool bRemoveAll;
        public bool bAllDevices;
    }
    public class LicenceInfo
    {
        public LicenceEnum ID;
        public ulong mask;
        public int block;
        public int pos_bytearray;
        public bool hasConfWizard;
        public string caption;
        /// <summary>
        /// Sets only ID and caption. mask, block, pos_bytearray and hasConfWizard keep their zero
        /// or false defaults until assigned.
        /// </summary>
        public LicenceInfo(LicenceEnum _ID, string _caption)
        {
            ID = _ID;
            caption = _caption;
        }
    }


    /// <summary>
    /// Generator parameters
    /// <param name="type">Generator type</param>
    /// <param name="gain">Generator gain</param>
    /// <param name="freq_tone">Generator tone frequency</param>
    /// <param name="typech">Generator Channel Type</param>
    /// </summary>
    public class GenerateParams
    {
        public GenerateType type;
        public double gain;
        public double freq_tone;
        public int pulse_len;
        public GenerateChannelType[] typech;

        /// <summary>
        /// numch fixes the length of typech, and every channel is set to Codec. Type, gain, tone
        /// frequency and pulse length start at PureTone, -60, 1000 and 8192.
        /// </summary>
        public GenerateParams(int numch)
        {
            type = GenerateType.PureTone;
            gain = -60.0;
            freq_tone = 1000.0;
            pulse_len = 8192;
            typech = new GenerateChannelType[numch];
            for (int i = 0; i < typech.Length; i++)
            {
                typech[i] = GenerateChannelType.Codec;
            }
        }
        /// <summary>
        /// Copies the scalars, then copies typech element by element over this object's length, so
        /// src.typech must be at least as long. The array itself is never replaced.
        /// </summary>
        public void Copy(GenerateParams src)
        {
            type = src.type;
            gain = src.gain;
            freq_tone = src.freq_tone;
            pulse_len = src.pulse_len;
            for (int i = 0; i < typech.Length; i++)
            {
                typech[i] = src.typech[i];
            }
        }
    }

    #region UpdateFW
    /// <summary>
    /// Flags what functions in UpdateFW should do Also what source should do!
    /// </summary>
    public class UpdateFWFunctionFlag
    {
        public bool bShowWaitBar;
        public bool bManualReset;
        public bool bRestorOnTarget;
        public bool bReconnect;
        public bool bShowWarning;
        public bool bFromAutoInit;
        public bool bRemoveDevice;
        public bool bOnlyExtractAdminDev;
        public bool bExit_ifReset;
        public bool bExit_ifChangeFWType;
        public bool bFinlize_atStart;
        public int autoExportImport;
        public UpdateFW_UpgradeRuleEnum bOnlyUpgrade;
        public UpdateFW_CheckHWFixEnum CheckHWFix;
        public DeviceManElemInfo man_info;
        public WaitingParams hWaitBar;
        /// <summary>
        /// Wait bar, warnings, restore on target, reconnect and device removal start on, and every
        /// other flag starts off. Both rule enums start at Nope, autoExportImport at 0, and
        /// man_info and hWaitBar at null.
        /// </summary>
        public UpdateFWFunctionFlag()
        {
            // set as default
            bShowWaitBar = true;

            bManualReset = false;
            bRestorOnTarget = true; // UpdateFW has auto recovery especially use when FW upgrade/downgrade
            bReconnect = true;
            bShowWarning = true;
            bFromAutoInit = false;
            bRemoveDevice = true;
            bExit_ifReset = false;
            bExit_ifChangeFWType = false;
            bFinlize_atStart = false;
            man_info = null;
            bOnlyExtractAdminDev = false;
            autoExportImport = 0; // set "manual"
            bOnlyUpgrade = UpdateFW_UpgradeRuleEnum.Nope;
            CheckHWFix = UpdateFW_CheckHWFixEnum.Nope;
            hWaitBar = null; // on default create new WaitingParams

        }
    }
    #endregion

    /// <summary>
    /// LiveMemory information
    /// </summary>
    public class LiveMemParams
    {
        public bool bUsed;
        public string name;
        /// <summary>
        /// The name is the localized MENU_LIVE label followed by the one-based slot number, so i =
        /// 0 yields that label plus " 1".
        /// </summary>
        public LiveMemParams(int i)
        {
            bUsed = false;
            name = LanguageManager.Instance.GetLabel(LabelID.MENU_LIVE) + " " + (i + 1).ToString();
        }
    }

    /// <summary>
    /// Master Live speficications
    /// </summary>
    public class MasterLiveParams
    {
        public int livemem_audio;
        public int livemem_data;
        public bool bLinkLiveMem;
        public bool bLinkLiveMem_Enable;
        public double gain;
        public bool bMute;
        public bool? bGainSet;
        /// <summary>
        /// bGainSet is nullable, which gives it a third state beside true and false; it starts as
        /// false.
        /// </summary>
        public MasterLiveParams()
        {
            livemem_audio = 0;
            livemem_data = 0;
            bLinkLiveMem = true;
            bLinkLiveMem_Enable = true;
            gain = 0.0;
            bMute = false;
            bGainSet = false;
        }
    }
    #region NetworkAdapter
    /// <summary>
    /// Explorer and Adapter information
    /// </summary>
    public class AdapterInfo
    {
        /// <summary>
        /// The explicit -1 for unknown makes ethernet 0 and wireless 1.
        /// </summary>
        public enum TypeEnum { unknown = -1, ethernet, wireless };

        public string description;
        public bool bStatus_atStartup;
        public List<Byte[]> address_list;
        public List<Byte[]> submask_list;
        public Byte[] macaddr;
        public Byte[] gateway;
        public Byte[] dhcp;
        public TypeEnum type;
        /// <summary>
        /// The MAC is six bytes and gateway and DHCP are four each, all zero at first. The address
        /// and mask lists start empty, and the type starts unknown.
        /// </summary>
        public AdapterInfo()
        {
            address_list = new List<Byte[]>();
            submask_list = new List<Byte[]>();
            macaddr = new Byte[6];
            gateway = new Byte[4];
            dhcp = new Byte[4];
            type = TypeEnum.unknown; // default (at this time)
            bStatus_atStartup = false;
        }
        /// <summary>
        /// An all-zero DHCP address, as left by the constructor, reports no DHCP server; any
        /// nonzero byte counts as having one.
        /// </summary>
        public bool HasServerDHCP
        {
            get
            {
                if (dhcp[0] == 0 && dhcp[1] == 0 && dhcp[2] == 0 && dhcp[3] == 0)
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        /// Builds independent copies. Each address and mask entry goes into a new four-byte array,
        /// and the MAC, gateway and DHCP bytes are copied into this object's existing arrays. Each
        /// source entry must hold at least four bytes, and only the first four are kept.
        /// </summary>
        public void Copy(AdapterInfo src)
        {
            description = src.description;
            bStatus_atStartup = src.bStatus_atStartup;
            type = src.type;
            address_list.Clear();
            foreach (var val in src.address_list)
            {
                Byte[] tmp = new Byte[4];
                Array.Copy(val, tmp, 4);
                address_list.Add(tmp);
            }
            submask_list.Clear();
            foreach (var val in src.submask_list)
            {
                Byte[] tmp = new Byte[4];
                Array.Copy(val, tmp, 4);
                submask_list.Add(tmp);
            }
            Array.Copy(src.macaddr, macaddr, 6);
            Array.Copy(src.gateway, gateway, 4);
            Array.Copy(src.dhcp, dhcp, 4);
        }
        /// <summary>
        /// Returns true only when the description, the address count, the first four bytes of each
        /// address, each submask by index, and the MAC, gateway and DHCP bytes all match. type and
        /// bStatus_atStartup play no part. The submask loop runs over this object's list count, and
        /// the first mismatch leaves bres false.
        /// </summary>
        public bool CompareWith(AdapterInfo src)
        {
            bool bres = false;
            if (description == src.description)
            {
                if (address_list.Count == src.address_list.Count)
                {
                    bool bdevP = false;
                    for (int i = 0; i < address_list.Count; i++)
                    {
                        if (address_list[i][0] != src.address_list[i][0] ||
                            address_list[i][1] != src.address_list[i][1] ||
                            address_list[i][2] != src.address_list[i][2] ||
                            address_list[i][3] != src.address_list[i][3])
                        {
                            bdevP = true;
                            break;
                        }
                    }
                    if (bdevP == false)
                    {
                        for (int i = 0; i < submask_list.Count; i++)
                        {
                            if (submask_list[i][0] != src.submask_list[i][0] ||
                                submask_list[i][1] != src.submask_list[i][1] ||
                                submask_list[i][2] != src.submask_list[i][2] ||
                                submask_list[i][3] != src.submask_list[i][3])
                            {
                                bdevP = true;
                                break;
                            }
                        }
                        if (bdevP == false)
                        {
                            if (macaddr[0] == src.macaddr[0] &&
                               macaddr[1] == src.macaddr[1] &&
                               macaddr[2] == src.macaddr[2] &&
                               macaddr[3] == src.macaddr[3] &&
                               macaddr[4] == src.macaddr[4] &&
                               macaddr[5] == src.macaddr[5] &&
                                gateway[0] == src.gateway[0] &&
                                gateway[1] == src.gateway[1] &&
                                gateway[2] == src.gateway[2] &&
                                gateway[3] == src.gateway[3] &&
                               dhcp[0] == src.dhcp[0] &&
                               dhcp[1] == src.dhcp[1] &&
                               dhcp[2] == src.dhcp[2] &&
                               dhcp[3] == src.dhcp[3])
                                bres = true;
                        }
                    }
                }
            }
            return bres;
        }

    }
    #endregion
}
