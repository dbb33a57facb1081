/*
 * Defines per-channel parameter containers for mixer, crossover, gain, delay, phase inversion and
 * module settings. Each constructor sets defaults, and each container has a copy method; the gain
 * and delay versions of SetLimits clamp values into range and report whether they changed
 * anything. ParamsToTable and its subclasses define integer parameter ids, sharing Bypass and
 * numbering their own ids from 1, while ToTableInfo bundles a tab, level, channel and parameter
 * id. ModuleUserLabelParams also writes itself to and reads itself from binary streams.
 */
using System;
using System.IO;

using CommonDefLibrary;
using DSPComponent;

namespace Shared
{
    public class ParamsToTable
    {
        public const int Bypass = 0;

    }

    public class ToTableInfo
    {
        public ApplicationTab tab;
        public int lv;
        public int ch;
        public ParamsToTable paramid;

        public ToTableInfo(ApplicationTab _tab, int _lv, int _ch, ParamsToTable _id)
        {
            tab = _tab;
            lv = _lv;
            ch = _ch;
            paramid = _id;
        }
    }

    /// <summary>
    /// The three arrays run in parallel, with one entry per channel at the same index.
    /// </summary>
    public class MixerMap
    {
        public bool[] input;
        public double[] mixer_val;
        public bool[] mixer_sub;

        /// <summary>
        /// Every mixer value starts at 100. defval supplies only its input flags and must have at
        /// least nch entries, or the loop throws IndexOutOfRangeException.
        /// </summary>
        public MixerMap(int nch, MixerMap defval = null)
        {
            input = new bool[nch];
            mixer_val = new double[nch];
            mixer_sub = new bool[nch];
            for (int i = 0; i < nch; i++)
                mixer_val[i] = 100;

            if(defval != null)
                for (int i = 0; i < nch; i++)
                    input[i] = defval.input[i];

        }

        public bool SetLimits()
        {
            bool res = false;

            return res;
        }

        /// <summary>
        /// Copies only as many entries as the shorter mixer_val array holds, so an 8-channel source
        /// copied into a 4-channel map copies 4. mixer_sub is copied even when bOnlyMixerVal is
        /// set, so that flag keeps only input unchanged.
        /// </summary>
        public void Copy(MixerMap src, bool bOnlyMixerVal)
        {
            int src_resource_size = Math.Min(src.mixer_val.Length, mixer_val.Length);

            Array.Copy(src.mixer_val, mixer_val, src_resource_size);
            Array.Copy(src.mixer_sub, mixer_sub, src_resource_size);
            if (!bOnlyMixerVal)
                Array.Copy(src.input, input, src_resource_size);
        }

    }

    public class XoverMap
    {
        public bool[] output;
        public int[] band_outch;

        /// <summary>
        /// band_outch starts at -1 for every channel. defval supplies both arrays and each must be
        /// at least numch long.
        /// </summary>
        public XoverMap(int numch, XoverMap defval = null)
        {
            output = new bool[numch];
            band_outch = new int[numch];
            for (int i = 0; i < numch; i++)
                band_outch[i] = -1;

            if (defval != null)
            {
                for (int i = 0; i < numch; i++)
                {
                    output[i] = defval.output[i];
                    band_outch[i] = defval.band_outch[i];
                }
            }
        }

        public bool SetLimits()
        {
            bool res = false;

            return res;
        }

        public void Copy(XoverMap src)
        {
            // The count comes from the output arrays and is reused for band_outch, so both arrays
            // must be at least that long.
            int src_resource_size = Math.Min(src.output.Length, output.Length);
            Array.Copy(src.output, output, src_resource_size);
            Array.Copy(src.band_outch, band_outch, src_resource_size);
        }
    }


    public class MixerParamsToTable : ParamsToTable
    {
        public const int Mixer_Value = 1;
        public const int Mixer_Subtraction = 2;
    }

    public class MixerChannelParams
    {
        public MixerMap map;   // mixer parameter

        public int[] group_list; // list of group id which this channel belongs to

        /// <summary>
        /// Every group slot starts at -1, and the mixer map starts with its own defaults.
        /// </summary>
        public MixerChannelParams(int nch)
        {
            map = new MixerMap(nch, null);
            group_list = new int[CommonDef.NUMDEVGROUP_MAX];
            for (int i = 0; i < CommonDef.NUMDEVGROUP_MAX; i++)
                group_list[i] = -1;
        }

        public bool SetLimits()
        {
            bool res = false;

            return res;
        }

        public void SetDefaultMixerVal()
        {
            for (int i = 0; i < map.mixer_val.Length; i++)
                map.mixer_val[i] = 100;
        }

        /// <summary>
        /// With bOnlyMixerVal, this channel keeps its inputs and group list. Otherwise all
        /// NUMDEVGROUP_MAX group entries are copied, so both group arrays must be at least that
        /// long.
        /// </summary>
        public void Copy(MixerChannelParams src, bool bOnlyMixerVal)
        {
            map.Copy(src.map, bOnlyMixerVal);
            if(!bOnlyMixerVal)
                Array.Copy(src.group_list, group_list, CommonDef.NUMDEVGROUP_MAX);
        }
    }


    public class ModuleParamsToTable : ParamsToTable
    {
        public const int Mute = 1;
        public const int ZoneLabel = 2;
        public const int GroupList = 3;
    }

    public class GenericModuleParam
    {
        public bool bMute;
        public uint zone_id;
        public ZoneSideType zone_type;
        public ZoneXoverType zone_xotype;

        public GenericModuleParam()
        {
            bMute = false;
            zone_id = 0xFFFFFFFF;
            zone_type = ZoneSideType.Unknown;
            zone_xotype = ZoneXoverType.Unknown;
        }

        public bool SetLimits()
        {
            bool res = false;

            return res;
        }

        public void CopyFrom(GenericModuleParam src)
        {
            bMute = src.bMute;
            zone_id = src.zone_id;
            zone_type = src.zone_type;
            zone_xotype = src.zone_xotype;
        }

    }

    public class ModuleUserLabelParams
    {
        public ApplicationTab tab;
        public int ch;
        public string name;

        public ModuleUserLabelParams()
        {
            tab = (ApplicationTab)(-1);
            ch = (-1);
            name = string.Empty;
        }

        public void CopyFrom(ModuleUserLabelParams src)
        {
            this.tab = src.tab;
            this.ch = src.ch;
            this.name = src.name;
        }

        /// <summary>
        /// Writes tab and ch as 32-bit ints, then the name through Utility with 12. LoadFromFile
        /// must read in the same order and pass the same 12 to stay aligned with the stream.
        /// </summary>
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write((int)tab);
            bw.Write(ch);
            Utility.SaveStringInFile(bw, name, 12);
        }

        public void LoadFromFile(int rev, BinaryReader br)
        {
            tab = (ApplicationTab)br.ReadInt32();
            ch = br.ReadInt32();
            Utility.LoadStringFromFile(br, ref name, 12);
        }

    }


    public class GainParamsToTable : ParamsToTable
    {
        public const int GainVal = 1;
        public const int PhInversion = 2;
    }

    public class GainChannelParams
    {
        public bool bPhaseInv;
        public double gain;   // dB

        public double dsp_value;   // gain

        /// <summary>
        /// An RX channel starts with gain and dsp_value both at -20; any other dir value starts
        /// them at 0.
        /// </summary>
        public GainChannelParams(int dir) //direction: 0=rx 1=tx
        {
            bPhaseInv = false;
            if (dir == (int)IR_DIR.RX)
            {
                gain = -20;
                dsp_value = -20;
            }
            else
            {
                gain = 0;
                dsp_value = 0;
            }
        }

        /// <summary>
        /// Clamps gain to the range -72..18 and returns true when it changed the value, so 25
        /// becomes 18 and -80 becomes -72. dsp_value is left unchanged.
        /// </summary>
        public bool SetLimits()
        {
            bool res = false;

            double top_gain_db = 18;
            double btm_gain_db = -72;

            if (gain > top_gain_db)
            {
                gain = top_gain_db;
                res = true;
            }

            if (gain < btm_gain_db)
            {
                gain = btm_gain_db;
                res = true;
            }

            return res;
        }

        public void Copy(GainChannelParams src)
        {
            bPhaseInv = src.bPhaseInv;
            gain = src.gain;
            dsp_value = src.dsp_value;
        }
    }

    public class DelayParamsToTable : ParamsToTable
    {
        public const int DelayVal = 1;
    }


    public class DelayChannelParams
    {
        public double delay_time;   // meter

        // for DSP
        public double dsp_value;   // sample

        public DelayChannelParams()
        {
            this.delay_time = 0;
        }

        /// <summary>
        /// The upper bound is 100 m, lowered to 10 m for delayout and 1 m for perceptout. Both
        /// bounds are converted from meters to the reference unit before the comparison, so
        /// delay_time is checked in that unit. Returns true when a value was clamped.
        /// </summary>
        public bool SetLimits(ApplicationTab tab)
        {
            bool res = false;

            double btm_time = 0; //0m
            double top_time = 100;    //100m

            if (tab == ApplicationTab.delayout)
                top_time = 10; //10m

            if (tab == ApplicationTab.perceptout)
                top_time = 1;  //1000mm

            btm_time = Utility.ConvertDelay(UMType.meter, btm_time, UMType.reference, 0);
            top_time = Utility.ConvertDelay(UMType.meter, top_time, UMType.reference, 0);

            if (delay_time > top_time)
            {
                delay_time = top_time;
                res = true;
            }

            if (delay_time < btm_time)
            {
                delay_time = btm_time;
                res = true;
            }

            return res;
        }


        public void Copy(DelayChannelParams src)
        {
            delay_time = src.delay_time;
            dsp_value = delay_time;
        }
    }


    public class PhaseInvChannelParams
    {
        public bool bInv;

        public PhaseInvChannelParams()
        {
            bInv = false;
        }

        public bool SetLimits()
        {
            bool res = false;

            return res;
        }

        public void Copy(PhaseInvChannelParams src)
        {
            bInv = src.bInv;
        }
    }
}
