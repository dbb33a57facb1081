/*
 * Pin state records for inputs and outputs, each with matching Reset and Copy methods. PinInInfo
 * holds a CodecInInfo and PinOutInfo holds a CodecOutInfo plus a PinAmpliParams. Their
 * constructors create those owned objects before calling Reset, which resets them as well, and
 * Copy copies into the existing objects field by field rather than sharing references.
 * PinIndexList also writes and reads its values in a fixed binary layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using CommonDefLibrary;

namespace Shared
{
    /// <summary>
    /// Input codec settings. Reset sets both gains to 0 and clears every flag, and Copy takes each
    /// of the seven fields from src.
    /// </summary>
    public class CodecInInfo
    {
        public double gain;
        public bool bLineBoost;
        public double phGain;
        public bool bPhantom;
        public bool bPhReduction;
        public bool bSPDIFtoslink;
        public bool bBalanced;

        public void Reset()
        {
            gain = 0;
            bLineBoost = false;
            phGain = 0;
            bPhantom = false;
            bPhReduction = false;
            bSPDIFtoslink = false;
            bBalanced = false;
        }
        public void Copy(CodecInInfo src)
        {
            this.gain = src.gain;
            this.bLineBoost = src.bLineBoost;
            this.phGain = src.phGain;
            this.bPhantom = src.bPhantom;
            this.bPhReduction = src.bPhReduction;
            this.bSPDIFtoslink = src.bSPDIFtoslink;
            this.bBalanced = src.bBalanced;
        }
    }

    /// <summary>
    /// Distinct integer keys, 1 to 7, added to the ParamsToTable base type, one for each pin
    /// parameter named.
    /// </summary>
    public class PinParamsToTable : ParamsToTable
    {
        public const Int32 Label = 1;
        public const Int32 Enable = 2;
        public const Int32 Mute = 3;
        public const Int32 Solo = 4;
        public const Int32 SrcLabel = 5;
        public const Int32 SrcSide = 6;
        public const Int32 PassThrough = 7;
    }

    public class PinIndexList
    {
        public Int32 pin;
        public Int32 mod;
        public List<Int32> replies_list;
        /// <summary>
        /// Both indices start at -1 and the reply list starts empty.
        /// </summary>
        public PinIndexList()
        {
            this.pin = -1;
            this.mod = -1;
            this.replies_list = new List<Int32>();
        }
        /// <summary>
        /// Binary layout: pin, mod, the element count, then each element, all as Int32.
        /// LoadFromFile reads in exactly this order, so the two methods must change together.
        /// </summary>
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write(this.pin);
            bw.Write(this.mod);
            bw.Write(this.replies_list.Count);
            foreach (Int32 item in this.replies_list)
            {
                bw.Write(item);
            }
        }
        public void LoadFromFile(BinaryReader br)
        {
            this.pin = br.ReadInt32();
            this.mod = br.ReadInt32();
            // Clearing first makes a load replace the list rather than append to it. A count of
            // zero or less leaves the list empty.
            this.replies_list.Clear();
            Int32 numele = br.ReadInt32();
            for (Int32 i = 0; i < numele; i++)
            {
                Int32 num = br.ReadInt32();
                this.replies_list.Add(num);
            }
        }
        public void CopyFrom(PinIndexList src)
        {
            this.pin = src.pin;
            this.mod = src.mod;
            // Elements go into this object's own list, so later changes to src.replies_list do not
            // reach this one.
            this.replies_list.Clear();
            foreach (Int32 item in src.replies_list)
            {
                this.replies_list.Add(item);
            }
        }
    }

    public class PinInInfo
    {
        public Boolean enable;
        public Boolean mute;
        public Boolean solo;
        public String label;
        public Int32 source_idx;
        public ZoneSideType source_side;

        public CodecInInfo codec;

        public PinInInfo(Int32 ch)
        {
            // The codec must exist before Reset, because Reset also calls codec.Reset.
            this.codec = new CodecInInfo();
            this.Reset(ch);
        }
        public void Reset(Int32 ch)
        {
            this.enable = false;
            this.mute = false;
            this.solo = false;
            // ch is zero-based, so ch = 0 gives the label "IN 1".
            this.label = "IN " + (ch + 1).ToString();
            this.source_idx = -1;
            this.source_side = ZoneSideType.Unknown;
            this.codec.Reset();
        }
        public void Copy(PinInInfo src)
        {
            this.enable = src.enable;
            this.mute = src.mute;
            this.solo = src.solo;
            this.label = src.label;
            this.source_idx = src.source_idx;
            this.source_side = src.source_side;
            this.codec.Copy(src.codec);
        }
    }

    public class PinAmpliParams
    {
        public LimiterChannelParams limiter;
        public Boolean bLimiterEnable;

        public PinAmpliParams()
        {
            this.limiter = new LimiterChannelParams();
            this.Reset();
        }
        public void Reset()
        {
            // The limiter is reset first and then its two thresholds are overwritten, so these
            // defaults replace whatever limiter.Reset leaves there.
            this.limiter.Reset();
            this.limiter.thPeak = 7;
            this.limiter.thRMS = 3.5;
            this.bLimiterEnable = false;
        }
        public void Copy(UInt32 rev, PinAmpliParams src)
        {
            // rev is passed through unchanged to the limiter's own Copy.
            this.limiter.Copy(rev, src.limiter);
            this.bLimiterEnable = src.bLimiterEnable;
        }
    }

    public class PinOutInfo
    {
        public Boolean enable;
        public Boolean mute;
        public Boolean solo;
        public String label;
        public Int32 outmod;
        public Int32 pt_index;
        public CodecOutInfo codec;
        public PinAmpliParams ampl;

        public PinOutInfo(Int32 ch)
        {
            // codec and ampl must exist before Reset, which resets both of them.
            this.codec = new CodecOutInfo();
            this.ampl = new PinAmpliParams();
            this.Reset(ch);
            this.outmod = -1;
            this.pt_index = -1;
        }
        public void Reset(Int32 ch)
        {
            this.enable = false;
            this.mute = false;
            this.solo = false;
            // Same zero-based numbering as the input labels: ch = 2 gives "OUT 3".
            this.label = "OUT " + (ch + 1).ToString();
            this.codec.Reset();
            this.ampl.Reset();
            this.outmod = -1;
            this.pt_index = -1;
        }
        public void Copy(UInt32 rev, PinOutInfo src)
        {
            this.enable = src.enable;
            this.mute = src.mute;
            this.solo = src.solo;
            this.label = src.label;
            this.codec.Copy(src.codec);
            this.ampl.Copy(rev, src.ampl);
            this.outmod = src.outmod;
            this.pt_index = src.pt_index;
        }
    }

}
