/*
 * Holds the parameter sets for one channel's processing blocks: equalizer bands, adaptive noise
 * control (ANC), compressor/expander, dynamic EQ and custom FIR. Each class clamps its values with
 * SetLimits, which reports whether anything was changed. Each class takes another instance's
 * values with Copy. EQChannelParams and EQDynFilterParams pass their own object to Utility design
 * routines, which compute filter coefficients from the copied values. Only PEQFilterParams and
 * CustomEQParams read and write themselves to binary streams, and the stream revision and
 * manufacturer id decide which record layout is read. The *ToTable classes only declare integer
 * ids on top of ParamsToTable.
 */
using System;
using System.Linq;
using System.IO;
using CommonDefLibrary;

namespace Shared
{
    /// <summary>
    /// One graphic-EQ band, which holds only a gain; dsp_gain is a second copy of it.
    /// </summary>
    public class GEQFilterParams
    {
        public float gain;
        /// <summary>
        /// Zero after construction; Copy then sets it from the copied gain, never from the source's
        /// dsp_gain.
        /// </summary>
        public float dsp_gain;

        public GEQFilterParams()
        {
            this.gain = 0.0f;
            this.dsp_gain = 0.0f;
        }

        /// <summary>
        /// Clamps gain into [EQ_GAIN_MINVAL, EQ_GAIN_MAXVAL] and returns true only if it had to
        /// move it. For example, if the maximum were 12, a gain of 15 becomes 12 and the result is
        /// true.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            if (this.gain < Defines.EQ_GAIN_MINVAL)
            {
                this.gain = Defines.EQ_GAIN_MINVAL;
                bOVL = true;
            }
            if (this.gain > Defines.EQ_GAIN_MAXVAL)
            {
                this.gain = Defines.EQ_GAIN_MAXVAL;
                bOVL = true;
            }
            return bOVL;
        }

        /// <summary>
        /// Takes only the source gain, then sets dsp_gain to the same value, so both fields are
        /// equal after the call.
        /// </summary>
        public void Copy(GEQFilterParams src)
        {
            this.gain = src.gain;
            this.dsp_gain = this.gain;
        }
    }

    /// <summary>
    /// One parametric band: filter type, on/off, centre frequency, gain, Q and a ripple value.
    /// </summary>
    public class PEQFilterParams
    {
        public EQFilterType type;
        public bool enable;
        public float freq;
        public float gain;      // dB
        public float Q;
        public float ripple;    // for chebyshev filter

        /// <summary>
        /// Q, gain and ripple start at 2, 0 dB and 1 for every filter type; only enable, type and
        /// freq come from the caller.
        /// </summary>
        public PEQFilterParams(bool _enable, EQFilterType _type, float _freq)
        {
            this.enable = _enable;
            this.freq = _freq;
            this.Q = 2.0f;
            this.type = _type;
            this.gain = 0.0f;
            this.ripple = 1;
        }

        /// <summary>
        /// Each of the four fields is checked against its own min/max pair independently, so one
        /// call corrects every out-of-range field; the result is true if any of them was clamped.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            if (this.freq < Defines.EQ_FREQ_MINVAL)
            {
                this.freq = Defines.EQ_FREQ_MINVAL;
                bOVL = true;
            }
            if (this.freq > Defines.EQ_FREQ_MAXVAL)
            {
                this.freq = Defines.EQ_FREQ_MAXVAL;
                bOVL = true;
            }

            if (this.gain < Defines.EQ_GAIN_MINVAL)
            {
                this.gain = Defines.EQ_GAIN_MINVAL;
                bOVL = true;
            }
            if (this.gain > Defines.EQ_GAIN_MAXVAL)
            {
                this.gain = Defines.EQ_GAIN_MAXVAL;
                bOVL = true;
            }

            if (this.Q < Defines.EQ_QFACTOR_MINVAL)
            {
                this.Q = Defines.EQ_QFACTOR_MINVAL;
                bOVL = true;
            }
            if (this.Q > Defines.EQ_QFACTOR_MAXVAL)
            {
                this.Q = Defines.EQ_QFACTOR_MAXVAL;
                bOVL = true;
            }

            if (this.ripple < Defines.EQ_RIPPLE_MINVAL)
            {
                this.ripple = Defines.EQ_RIPPLE_MINVAL;
                bOVL = true;
            }
            if (this.ripple > Defines.EQ_RIPPLE_MAXVAL)
            {
                this.ripple = Defines.EQ_RIPPLE_MAXVAL;
                bOVL = true;
            }

            return bOVL;
        }

        /// <summary>
        /// Copies all six fields, so the two bands are equal afterwards.
        /// </summary>
        public void Copy(PEQFilterParams src)
        {
            this.enable = src.enable;
            this.freq = src.freq;
            this.Q = src.Q;
            this.type = src.type;
            this.gain = src.gain;
            this.ripple = src.ripple;
        }

        /// <summary>
        /// Writes the current layout: int32 type, int32 enable as 1 or 0, then four singles in the
        /// order freq, gain, Q, ripple, giving 24 bytes. The order must match the newest branch of
        /// LoadFromFile.
        /// </summary>
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write((int)this.type);
            bw.Write(this.enable ? 1 : 0);
            bw.Write(this.freq);
            bw.Write(this.gain);
            bw.Write(this.Q);

            bw.Write(this.ripple);
        }
        /// <summary>
        /// Reads one record written for file revision rev; the layout depends on rev, so the caller
        /// must pass the revision of the stream being read.
        /// </summary>
        public void LoadFromFile(int rev, BinaryReader br)
        {
            this.type = (EQFilterType)br.ReadInt32();
            // Only a stored 1 is read as enabled; any other value gives false.
            this.enable = (br.ReadInt32() == 1) ? true : false;

            // Older revisions stored the four values as doubles of 8 bytes each, so their record
            // is 40 bytes before any extra field; the values are narrowed to float on reading.
            if (rev < RevChange.EQPARAMS_MEMOPT)
            {
                this.freq = (float)br.ReadDouble();
                this.gain = (float)br.ReadDouble();
                this.Q = (float)br.ReadDouble();
                this.ripple = (float)br.ReadDouble();
            }
            else
            {
                this.freq = br.ReadSingle();
                this.gain = br.ReadSingle();
                this.Q = br.ReadSingle();
                this.ripple = br.ReadSingle();
            }

            // Revisions from PROTnRIPPLE up to, but not including, PROT_DEPRECATED carry one more
            // int32 after ripple. It is passed together with type by ref, so
            // AdjustTypeAndPrototype can rewrite the band type. Skipping this read would leave the
            // stream four bytes behind for the next record. SaveInFile never writes this field.
            if (rev < RevChange.PROT_DEPRECATED && rev >= RevChange.PROTnRIPPLE)
            {
                Utility.AdjustTypeAndPrototype((EQProt)(br.ReadInt32()), ref this.type);
            }
        }
    }

    /// <summary>
    /// One section of a custom EQ given directly as six coefficients, with an enable flag and a
    /// link-with-previous flag.
    /// </summary>
    public class CustomEQParams
    {
        public bool enable;
        public bool bLinkWithPrev;
        /// <summary>
        /// Always six entries; Copy, SaveInFile and LoadFromFile all loop over taps.Length.
        /// </summary>
        public double[] taps;

        public CustomEQParams(bool _enable)
        {
            this.enable = _enable;
            this.bLinkWithPrev = false;
            this.taps = new double[6];
        }
        /// <summary>
        /// Zeroes every tap and clears both flags, so IsUsed is false afterwards.
        /// </summary>
        public void ResetFilter()
        {
            this.enable = false;
            this.bLinkWithPrev = false;
            Array.Clear(this.taps, 0, this.taps.Length);
        }
        /// <summary>
        /// Looks only at the first three taps: {0,0,0,1,0,0} counts as unused, and {0,0.5,0,0,0,0}
        /// counts as used.
        /// </summary>
        public bool IsUsed
        {
            get
            {
                bool ok = (this.taps[0] != 0.0) || (this.taps[1] != 0.0) || (this.taps[2] != 0.0);
                return ok;
            }
        }

        /// <summary>
        /// Coefficients are not range-checked; always returns false.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            return bOVL;
        }

        public void Copy(CustomEQParams src)
        {
            this.enable = src.enable;
            this.bLinkWithPrev = src.bLinkWithPrev;
            // Copies this.taps.Length values, so the source array must be at least that long.
            Array.Copy(src.taps, this.taps, this.taps.Length);
        }

        /// <summary>
        /// Nothing is written when the high byte of manid matches MANID.SOLNEREX; LoadFromFile
        /// makes the same test, so writing and reading stay paired. For example, manid 0x1234 is
        /// compared as 0x1200. Otherwise the record is two int32 flags plus six doubles, 56 bytes.
        /// </summary>
        public void SaveInFile(BinaryWriter bw, int manid)
        {
            if ((manid & 0xff00) == MANID.SOLNEREX) return;

            bw.Write((this.enable) ? 1 : 0);
            bw.Write((this.bLinkWithPrev) ? 1 : 0);
            for (int i = 0; i < this.taps.Length; i++)
            {
                bw.Write(this.taps[i]);
            }
        }
        public void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            if ((manid & 0xff00) == MANID.SOLNEREX) return;

            // Files older than the CUSTOMEQ revision contain no such record, so nothing is read
            // and the fields keep their current values.
            if (rev >= RevChange.CUSTOMEQ)
            {
                this.enable = (br.ReadInt32() == 1) ? true : false;
                this.bLinkWithPrev = (br.ReadInt32() == 1) ? true : false;
                for (int i = 0; i < this.taps.Length; i++)
                {
                    this.taps[i] = br.ReadDouble();
                }
            }
        }
    }

    /// <summary>
    /// One phase (all-pass) band: frequency, phase angle in degrees and Q. Its type is always
    /// AllPass_angle at construction.
    /// </summary>
    public class PhaseEQParams
    {
        public EQFilterType type;
        public bool enable;
        public float freq;
        public float angle;      // Phase, degree
        public float Q;

        public PhaseEQParams(bool _enable, float _freq)
        {
            this.enable = _enable;
            this.freq = _freq;
            this.Q = 2.0f;
            this.type = EQFilterType.AllPass_angle;
            this.angle = 0.0f;
        }

        /// <summary>
        /// Clamps freq, angle and Q to their Defines ranges in the same way as PEQFilterParams;
        /// returns true if any of them moved.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            if (this.freq < Defines.EQ_FREQ_MINVAL)
            {
                this.freq = Defines.EQ_FREQ_MINVAL;
                bOVL = true;
            }
            if (this.freq > Defines.EQ_FREQ_MAXVAL)
            {
                this.freq = Defines.EQ_FREQ_MAXVAL;
                bOVL = true;
            }

            if (this.angle < Defines.EQ_ANGLE_MINVAL)
            {
                this.angle = Defines.EQ_ANGLE_MINVAL;
                bOVL = true;
            }
            if (this.angle > Defines.EQ_ANGLE_MAXVAL)
            {
                this.angle = Defines.EQ_ANGLE_MAXVAL;
                bOVL = true;
            }

            if (this.Q < Defines.EQ_QFACTOR_MINVAL)
            {
                this.Q = Defines.EQ_QFACTOR_MINVAL;
                bOVL = true;
            }
            if (this.Q > Defines.EQ_QFACTOR_MAXVAL)
            {
                this.Q = Defines.EQ_QFACTOR_MAXVAL;
                bOVL = true;
            }

            return bOVL;
        }

        /// <summary>
        /// Copies every field; this class has no file read or write of its own.
        /// </summary>
        public void Copy(PhaseEQParams src)
        {
            this.enable = src.enable;
            this.freq = src.freq;
            this.Q = src.Q;
            this.type = src.type;
            this.angle = src.angle;
        }
    }

    /// <summary>
    /// Integer ids for the EQ parameters, added on top of ParamsToTable.
    /// </summary>
    public class EQParamsToTable : ParamsToTable
    {
        public const int EQType = 1;
        public const int Enable = 3;
        public const int FilterType = 4;
        public const int Freq = 5;
        public const int Gain = 6;
        public const int Q = 7;
        public const int Angle = 8;
    }

    /// <summary>
    /// Holds every EQ bank for one channel at the same time (graphic, two parametric, phase and
    /// custom), while curr_eq records which one is in use. The fields after the bank arrays hold
    /// results produced by Utility.DesignEqBank.
    /// </summary>
    public class EQChannelParams
    {
        public EQType curr_eq;
        public GEQFilterParams[] geq30;
        public PEQFilterParams[] peq5;
        public PEQFilterParams[] peq10;
        public PhaseEQParams[] pheq;
        public CustomEQParams[] customeq;

        public float speaker_freq;
        public float speaker_q;

        // Calculated 
        public double[] taps;
        /// <summary>
        /// nSez and bFlat start at 0 and false, and Copy takes them from the source.
        /// </summary>
        public int nSez;
        public bool bFlat;
        /// <summary>
        /// One entry per graphic-EQ band; Copy copies it in full.
        /// </summary>
        public float[] gain_restore;

        /// <summary>
        /// Builds every bank with defaults regardless of eqtype, then calls DesignEqBank once, so
        /// all banks exist before the design step reads this object.
        /// </summary>
        public EQChannelParams(int SR, EQType eqtype)
        {
            // Six coefficients per graphic band: with N bands the array has 6·N entries.
            this.taps = new double[6 * CommonDef.NUMBAND_GEQ30];
            this.nSez = 0;
            this.bFlat = false;

            this.curr_eq = eqtype;

            this.gain_restore = new float[CommonDef.NUMBAND_GEQ30];

            this.speaker_freq = 50.0f;
            this.speaker_q = 2.0f;

            // Default frequencies. The loops below index these tables directly, so NUMBAND_PEQ10
            // must be at most 10, NUMBAND_PEQ5 at most 7 and NUMBAND_PhEQ at most 6 (pheq reads
            // i+1); larger counts throw IndexOutOfRangeException.
            float[] freq_common10 = new float[10] { 31.25f, 62.5f, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };
            float[] freq_common7 = new float[7] { 50, 100, 278.2f, 774.3f, 2154.4f, 5994.8f, 16681 };

            this.geq30 = new GEQFilterParams[CommonDef.NUMBAND_GEQ30];
            for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++) { this.geq30[i] = new GEQFilterParams(); this.geq30[i].gain = 0.0f; }

            this.peq5 = new PEQFilterParams[CommonDef.NUMBAND_PEQ5];
            for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
            {
                // Only band 1 starts enabled. Band 0 is a low shelf, the last band a high shelf
                // and the rest bells. With seven bands this gives a low shelf at 50, an enabled
                // bell at 100, and so on up to a high shelf at 16681.
                bool bEnable = (i == 1) ? true : false;
                EQFilterType type = EQFilterType.Bell_Buttw;
                if (i == 0) type = EQFilterType.ShelvingLP_12dB;
                else if (i == CommonDef.NUMBAND_PEQ5-1) type = EQFilterType.ShelvingHP_12dB;

                this.peq5[i] = new PEQFilterParams(bEnable, type, freq_common7[i]);
            }

            this.peq10 = new PEQFilterParams[CommonDef.NUMBAND_PEQ10];
            for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
            {
                // Only the first band is enabled; all ten are bells on the octave grid, from 31.25
                // to 16000.
                bool bEnable = (i == 0) ? true : false;
                EQFilterType type = EQFilterType.Bell_Buttw;
                this.peq10[i] = new PEQFilterParams(bEnable, type, freq_common10[i]);
            }

            this.pheq = new PhaseEQParams[CommonDef.NUMBAND_PhEQ];
            for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++)
            {
                bool bEnable = (i == 0) ? true : false;
                // Shifted by one, so phase band 0 sits at 100 and band 1 at 278.2.
                this.pheq[i] = new PhaseEQParams(bEnable, freq_common7[i+1]);
            }
            this.customeq = new CustomEQParams[CommonDef.NUMBAND_CustomEQ];
            for (int i = 0; i < CommonDef.NUMBAND_CustomEQ; i++)
            {
                this.customeq[i] = new CustomEQParams(false);
            }

            // Coefficients are computed from the defaults just set and for the requested eqtype
            // only.
            Utility.DesignEqBank(eqtype, this,  SR);

        }

        /// <summary>
        /// Uses |= rather than ||, so every band's SetLimits runs and is clamped even after an
        /// earlier band has reported an overflow.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++) bOVL |= this.geq30[i].SetLimits();
            for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++) bOVL |= this.peq5[i].SetLimits();
            for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++) bOVL |= this.peq10[i].SetLimits();
            for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++) bOVL |= this.pheq[i].SetLimits();
            for (int i = 0; i < CommonDef.NUMBAND_CustomEQ; i++) bOVL |= this.customeq[i].SetLimits();
            return bOVL;
        }

        /// <summary>
        /// Always copies the shared scalar state, then only the bank chosen by eqtype; Unknown
        /// copies all five. curr_eq is not changed. DesignEqBank then recomputes for eqtype from
        /// the copied values. Both objects must have the standard array sizes.
        /// </summary>
        public void Copy(EQChannelParams src, int SR, EQType eqtype)
        {
            // A new zeroed array replaces the old one, so any coefficient that DesignEqBank does
            // not write stays zero instead of keeping this object's previous value.
            this.taps = new double[6 * CommonDef.NUMBAND_GEQ30];
            this.nSez = src.nSez;
            this.bFlat = src.bFlat;
            Array.Copy(src.gain_restore, this.gain_restore, CommonDef.NUMBAND_GEQ30);

            this.speaker_freq = src.speaker_freq;
            this.speaker_q = src.speaker_q;

            if (eqtype == EQType.GEQ30 || eqtype == EQType.Unknown)
            {
                for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++) { this.geq30[i].Copy(src.geq30[i]); }
            }
            if (eqtype == EQType.PEQ5p2 || eqtype == EQType.Unknown)
            {
                for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++) { this.peq5[i].Copy(src.peq5[i]); }
            }
            if (eqtype == EQType.PEQ10 || eqtype == EQType.Unknown)
            {
                for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++) { this.peq10[i].Copy(src.peq10[i]); }
            }
            if (eqtype == EQType.PhEQ || eqtype == EQType.Unknown)
            {
                for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++) { this.pheq[i].Copy(src.pheq[i]); }
            }
            if (eqtype == EQType.Cust15_Cascade || eqtype == EQType.Unknown)
            {
                for (int i = 0; i < CommonDef.NUMBAND_CustomEQ; i++) { this.customeq[i].Copy(src.customeq[i]); }
            }

            Utility.DesignEqBank(eqtype, this, SR);
        }
    }

    /// <summary>
    /// An identified path: a delay and a fixed 1024-sample impulse response.
    /// </summary>
    public class ANCPathIdentData
    {
        public int delay;
        public double[] IR;

        public ANCPathIdentData()
        {
            this.delay = 0;
            this.IR = new double[1024];
        }
    }

    /// <summary>
    /// Adaptive noise control settings for a channel. The user values are mirrored into the dsp_
    /// fields, and the channel also holds the identified paths and any adapted filters.
    /// </summary>
    public class ANCChannelParams
    {
        public int FIRlen;
        public int IRlen;
        public double mu_anc;
        public bool bMute1;
        public bool bMute2;
        public bool bFeedBack;
        public bool bFBackNeutralization;
        public bool bLockUpdate;
        public bool bEvalWMode;
        public bool bDisableCrossIR;

        public double input_th;
        /// <summary>
        /// Kept, reset and copied like the other fields, although nothing shown here reads them.
        /// </summary>
        public bool bMixerOnMute_deprecated;
        public ANCMixerChannelType[] mixer_map_deprecated;

        /// <summary>
        /// A 6×4 grid of paths, each created with its own 1024-sample IR.
        /// </summary>
        public ANCPathIdentData[][] pathIR;
        /// <summary>
        /// A 4×4 grid of filters whose inner arrays stay null until Copy fills them.
        /// </summary>
        public double[][][] adaptFilter;

        //dsp
        public double dsp_mu_anc;
        /// <summary>
        /// Zeroed by ResetParams; Copy sets both dsp fields from the source's user values.
        /// </summary>
        public double dsp_input_th;
        public int numANC;
        public int numIN;
        public int numOUT;
        public bool bEnableFN;

        /// <summary>
        /// ResetParams runs first. Channel counts, bEnableFN, pathIR and adaptFilter are set after
        /// it and ResetParams never touches them, so a later ResetParams keeps the counts and
        /// identified paths.
        /// </summary>
        public ANCChannelParams()
        {
            ResetParams();

            this.numANC = 1;
            this.numIN = 2;
            this.numOUT = 2;
            this.bEnableFN = true;

            this.pathIR = new ANCPathIdentData[6][];
            for (int i = 0; i < 6; i++)
            {
                this.pathIR[i] = new ANCPathIdentData[4];
                for (int j = 0; j < 4; j++)
                {
                    this.pathIR[i][j] = new ANCPathIdentData();
                }
            }

            // Only the outer two levels are allocated; every filter slot starts null.
            adaptFilter = new double[4][][];
            for (int i = 0; i < 4; i++)
            {
                adaptFilter[i] = new double[4][];
            }
        }

        /// <summary>
        /// Restores the default settings and replaces mixer_map_deprecated with a new four-entry
        /// array of None.
        /// </summary>
        public void ResetParams()
        {
            this.FIRlen = 128;
            this.IRlen = 128;
            this.mu_anc = 1.0;
            this.input_th = -100.0;
            this.bMute1 = true;
            this.bMute2 = true;
            this.bFeedBack = true;
            this.bFBackNeutralization = false;
            this.bLockUpdate = false;
            this.bEvalWMode = false;
            this.bMixerOnMute_deprecated = false;
            this.bDisableCrossIR = false;
            this.mixer_map_deprecated = new ANCMixerChannelType[4];
            for (int i = 0; i < 4; i++)
            {
                this.mixer_map_deprecated[i] = ANCMixerChannelType.None;
            }

            this.dsp_mu_anc = 0.0;
            this.dsp_input_th = 0.0;
        }

        /// <summary>
        /// Nothing is range-checked; always returns false.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            return bOVL;
        }

        /// <summary>
        /// Copies settings, path data and, when updates are locked, adapted filters. The
        /// destination's pathIR arrays must already exist, as the constructor makes them.
        /// </summary>
        public void Copy(ANCChannelParams src)
        {
            this.FIRlen = src.FIRlen;
            this.IRlen = src.IRlen;
            this.mu_anc = src.mu_anc;
            this.bMute1 = src.bMute1;
            this.bMute2 = src.bMute2;
            this.bFeedBack = src.bFeedBack;
            this.bFBackNeutralization = src.bFBackNeutralization;
            this.bLockUpdate = src.bLockUpdate;
            this.bEvalWMode = src.bEvalWMode;
            this.input_th = src.input_th;

            // Taken from src.mu_anc and src.input_th, the user values, not from the source's dsp_
            // fields.
            this.dsp_mu_anc = src.mu_anc;
            this.dsp_input_th = src.input_th;

            this.bMixerOnMute_deprecated = src.bMixerOnMute_deprecated;
            Array.Copy(src.mixer_map_deprecated, this.mixer_map_deprecated, 4);

            this.numANC = src.numANC;
            this.numIN = src.numIN;
            this.numOUT = src.numOUT;
            this.bEnableFN = src.bEnableFN;
            this.bDisableCrossIR = src.bDisableCrossIR;

            // The delay is always copied. The IR is copied only from a non-null source, and the
            // 1024-sample copy needs both arrays at least that long.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    this.pathIR[i][j].delay = src.pathIR[i][j].delay;
                    if (src.pathIR[i][j].IR != null)
                        Array.Copy(src.pathIR[i][j].IR, this.pathIR[i][j].IR, 1024);
                }
            }

            // All slots are cleared first, so no earlier filter survives when updates are unlocked
            // or a source slot is null.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    adaptFilter[i][j] = null;
                }
            }

            // bLockUpdate here is the value just copied from src. Each non-null source filter is
            // copied into a new 512-entry array, so the source array must hold at least 512
            // values.
            if (bLockUpdate)
            {
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (src.adaptFilter[i][j] != null)
                        {
                            adaptFilter[i][j] = new double[512];
                            Array.Copy(src.adaptFilter[i][j], adaptFilter[i][j], 512);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Integer ids for the compressor parameters.
    /// </summary>
    public class CompressorParamsToTable : ParamsToTable
    {
        public const int ComprRatio = 1;
        public const int ComprTh = 2;            // threshold in dB
        public const int ExpanderRatio = 3;
        public const int ExpanderTh = 4;
        public const int Attack = 5;
        public const int Release = 6;
    }

    /// <summary>
    /// Compressor and expander/gate settings sharing one attack and one release time.
    /// </summary>
    public class CompressorChannelParams
    {
        // Compressor
        public bool bCompressor;
        public double compRatio;
        public double compThreshold;    // in dB

        // Expander/Gate
        public bool bExpander;
        public double expRatio;
        public double expThreshold; // in dB

        // common
        public double attack_time;  // in samples, ConvertDelay((UMType.msec, x, UMType.reference,0.0)
        /// <summary>
        /// Created with the same ConvertDelay call as attack_time, but with 100 ms.
        /// </summary>
        public double release_time;

        /// <summary>
        /// Defaults are a 2:1 compressor at -10 dB and an expander at ratio 1.0 with a -40 dB
        /// threshold, both enabled. Times come from ConvertDelay with 0.0 as the last argument,
        /// while EQDynamicChannelParams passes the sample rate there.
        /// </summary>
        public CompressorChannelParams()
        {
            this.bCompressor = true;
            this.compRatio = 2.0;
            this.compThreshold = -10.0;
            this.bExpander = true;
            this.expRatio = 1.0;
            this.expThreshold = -40.0;

            this.attack_time = Utility.ConvertDelay(UMType.msec, 10.0, UMType.reference, 0.0);
            this.release_time = Utility.ConvertDelay(UMType.msec, 100.0, UMType.reference, 0.0);
        }

        /// <summary>
        /// No limits are applied; always returns false.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            return bOVL;
        }

        public void Copy(CompressorChannelParams src)
        {
            this.bCompressor = src.bCompressor;
            this.compRatio = src.compRatio;
            this.compThreshold = src.compThreshold;

            this.bExpander = src.bExpander;
            this.expRatio = src.expRatio;
            this.expThreshold = src.expThreshold;

            this.attack_time = src.attack_time;
            this.release_time = src.release_time;
        }
    }

    /// <summary>
    /// One dynamic-EQ band. It holds three six-entry coefficient sets: taps_peq and taps_target are
    /// designed from the band values, and taps_current is set only here.
    /// </summary>
    public class EQDynFilterParams
    {
        public bool enable;
        public EQFilterType type;
        public float freq;
        public float gain;          // dB         
        public float Q;
        public float gain_target;   // dB

        public double[] taps_peq;
        public double[] taps_target;
        public double[] taps_current;

        /// <summary>
        /// iBand indexes a seven-entry table, so it must be below 7. Band 1 is enabled, band 0 is a
        /// low shelf, the last band (NUMBAND_EQDYN-1) a high shelf and the rest bells.
        /// </summary>
        public EQDynFilterParams(int iBand, int SR)
        {
            float[] freq_common7 = new float[7] { 50, 100, 278.2f, 774.3f, 2154.4f, 5994.8f, 16681 };            

            this.enable = (iBand == 1) ? true : false;
            if (iBand == 0) this.type = EQFilterType.ShelvingLP_12dB;
            else if (iBand == CommonDef.NUMBAND_EQDYN-1) this.type = EQFilterType.ShelvingHP_12dB;
            else this.type = EQFilterType.Bell_Buttw;

            this.freq = freq_common7[iBand];
            this.Q = 2.0f;
            this.gain = 0.0f;
            this.gain_target = 0.0f;

            this.taps_peq = new double[6];
            // Each set starts all zero except index 3, which is 1.0; taps_current keeps this value
            // because neither design call below writes it.
            this.taps_peq[3] = 1.0;

            this.taps_target = new double[6];
            this.taps_target[3] = 1.0;

            this.taps_current = new double[6];
            this.taps_current[3] = 1.0;

            // Designs the peq curve and then the target curve from the values above, both with 0.0
            // as the last argument.
            Utility.DesignEQDyn(EQDynCurve.peq, this, SR, 0.0f);
            Utility.DesignEQDyn(EQDynCurve.target, this, SR, 0.0f);
        }

        /// <summary>
        /// No limits are applied; always returns false.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            return bOVL;
        }

        /// <summary>
        /// Copies the band values but not the coefficient arrays. The peq and target sets are
        /// redesigned at the given SR, and taps_current stays unchanged.
        /// </summary>
        public void Copy(EQDynFilterParams src, int SR)
        {
            this.enable = src.enable;
            this.type = src.type;
            this.freq = src.freq;
            this.gain = src.gain;            
            this.Q = src.Q;
            this.gain_target = src.gain_target;

            Utility.DesignEQDyn(EQDynCurve.peq, this, SR, 0.0f);
            Utility.DesignEQDyn(EQDynCurve.target, this, SR, 0.0f);
        }
    }

    /// <summary>
    /// Side-chain source and crossover settings. The defaults are ModOUT on ch 0 with a band-pass
    /// from 100 to 5000 and 6 dB/oct slopes.
    /// </summary>
    public class EQDynSideChannel
    {
        public EQDynSideChType type;        // Side Chain Type
        public int ch;                      // Ch#
        public FilterShape shape;           // Cross-over shape
        public double freq1;                // Cross-over frequency
        public double freq2;                // Cross-over frequency
        public FilterSlope slope1;
        public FilterSlope slope2;

        public EQDynSideChannel()
        {
            this.type = EQDynSideChType.ModOUT;
            this.ch = 0;
            this.shape = FilterShape.BP;
            this.freq1 = 100;
            this.freq2 = 5000;
            this.slope1 = FilterSlope._6dBoct;
            this.slope2 = FilterSlope._6dBoct;
        }

        /// <summary>
        /// No limits are applied; always returns false.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            return bOVL;
        }

        /// <summary>
        /// Copies every field.
        /// </summary>
        public void Copy(EQDynSideChannel src)
        {
            this.type = src.type;
            this.ch = src.ch;
            this.shape = src.shape;
            this.freq1 = src.freq1;
            this.freq2 = src.freq2;
            this.slope1 = src.slope1;
            this.slope2 = src.slope2;
        }
    }

    /// <summary>
    /// Ids 1–6 are detector settings and 7–10 the low-shelf band, which has no Q. Each bell band
    /// then takes five ids starting at 11, so Enable_Bn = 11 + 5·(n−1): B4 gives 26, and Q_B4 is
    /// 30. The high-shelf band takes 36–39.
    /// </summary>
    public class EQDynamicParamsToTable : ParamsToTable
    {
        public const int Threshold = 1;
        public const int Dynamics = 2;
        public const int Attack = 3;
        public const int Release = 4;
        public const int DetectPeak = 5;
        public const int TriggerBelow = 6;
        public const int Enable_LP = 7;
        public const int Freq_LP = 8;
        public const int Gain_LP = 9;
        public const int Target_LP = 10;
        public const int Enable_B1 = 11;
        public const int Freq_B1 = 12;
        public const int Gain_B1 = 13;
        public const int Target_B1 = 14;
        public const int Q_B1 = 15;
        public const int Enable_B2 = 16;
        public const int Freq_B2 = 17;
        public const int Gain_B2 = 18;
        public const int Target_B2 = 19;
        public const int Q_B2 = 20;
        public const int Enable_B3 = 21;
        public const int Freq_B3 = 22;
        public const int Gain_B3 = 23;
        public const int Target_B3 = 24;
        public const int Q_B3 = 25;
        public const int Enable_B4 = 26;
        public const int Freq_B4 = 27;
        public const int Gain_B4 = 28;
        public const int Target_B4 = 29;
        public const int Q_B4 = 30;
        public const int Enable_B5 = 31;
        public const int Freq_B5 = 32;
        public const int Gain_B5 = 33;
        public const int Target_B5 = 34;
        public const int Q_B5 = 35;
        public const int Enable_HP = 36;
        public const int Freq_HP = 37;
        public const int Gain_HP = 38;
        public const int Target_HP = 39;
    }

    /// <summary>
    /// Dynamic-EQ settings for a channel: the detector and times, the side chain and NUMBAND_EQDYN
    /// filter bands.
    /// </summary>
    public class EQDynamicChannelParams
    {
        public EQDynFilterParams[] peq;
        public double threshold;                // in db
        public double dynamics;                 // in db
        public double attack_time;              // in samples, samples = ConvertDelay(UMType.msec, x, UMType.reference, 0.0)
        public double release_time;                   
        public double lookahead_time;
        public EQDynDetect detect;              // Peak or RMS
        public EQDynTrigger trigger;            // Above or Below

        public EQDynSideChannel sidech;         // Side Chain

        /// <summary>
        /// Times are converted from milliseconds with the sample rate, and lookahead from 0 ms.
        /// Each band is built and designed at the same SR, so NUMBAND_EQDYN must not exceed the
        /// seven default frequencies.
        /// </summary>
        public EQDynamicChannelParams(int SR)
        {
            this.threshold = -20.0;
            this.dynamics = 10.0;
            this.attack_time = Utility.ConvertDelay(UMType.msec, 10.0, UMType.reference, SR);
            this.release_time = Utility.ConvertDelay(UMType.msec, 100.0, UMType.reference, SR);
            this.lookahead_time = Utility.ConvertDelay(UMType.msec, 0.0, UMType.reference, SR);
            this.detect = EQDynDetect.RMS;
            this.trigger = EQDynTrigger.Above;

            this.sidech = new EQDynSideChannel();

            this.peq = new EQDynFilterParams[CommonDef.NUMBAND_EQDYN];
            for (int i = 0; i < CommonDef.NUMBAND_EQDYN; i++) this.peq[i] = new EQDynFilterParams(i, SR);
        }

        /// <summary>
        /// The side chain and every band are asked in turn; all of these return false, so the
        /// result is false as well.
        /// </summary>
        public bool SetLimits()
        {
            bool bOVL = false;
            bOVL |= this.sidech.SetLimits();
            for (int i = 0; i < CommonDef.NUMBAND_EQDYN; i++) bOVL |= this.peq[i].SetLimits();

            return bOVL;
        }

        /// <summary>
        /// Copies the detector settings and the side chain, then copies each band, which redesigns
        /// its coefficients at SR.
        /// </summary>
        public void Copy(EQDynamicChannelParams src, int SR)
        {
            this.threshold = src.threshold;
            this.dynamics = src.dynamics;
            this.attack_time = src.attack_time;
            this.release_time = src.release_time;
            this.lookahead_time = src.lookahead_time;
            this.detect = src.detect;
            this.trigger = src.trigger;

            this.sidech.Copy(src.sidech);

            for (int i = 0; i < CommonDef.NUMBAND_EQDYN; i++)
                this.peq[i].Copy(src.peq[i], SR);
        }
    }

    /// <summary>
    /// Integer ids for the FIR parameters.
    /// </summary>
    public class FIRParamsToTable : ParamsToTable
    {
        public const int Custom = 1;
        public const int Freq_low = 2;
        public const int Freq_high = 3;
        public const int WinType = 4;
        public const int Shape = 5;
        public const int Len = 6;
        public const int DecLen = 7;
    }

    /// <summary>
    /// Length limits derived from the device's maximum FIR order.
    /// </summary>
    public class FIRLimitVal
    {
        public int MINLEN;
        public int MAXLEN_DEC;
        public int LENLIMIT_DEC1;
        public int LENLIMIT_DEC2;
        public int LENLIMIT_DEC4;
        public int LENLIMIT_DEC8;
        public int LENLIMIT_DEC16;

        public int CUSTOM_MAXLEN;
        public int CUSTOM_USERMAXLEN;
        public int CUSTOM_DEC_USERMAXLEN;

        /// <summary>
        /// Every limit scales the order plus one. For example, dev_firordermax 255 gives MAXLEN_DEC
        /// and LENLIMIT_DEC1 256, DEC2 512, DEC4 1024, DEC8 2048 and DEC16 4096.
        /// </summary>
        public FIRLimitVal(int dev_firordermax)
        {
            this.MINLEN = 4;
            this.MAXLEN_DEC = dev_firordermax + 1;
            this.LENLIMIT_DEC1 = dev_firordermax + 1;
            this.LENLIMIT_DEC2 = 2 * (dev_firordermax + 1);
            this.LENLIMIT_DEC4 = 4 * (dev_firordermax + 1);
            this.LENLIMIT_DEC8 = 8 * (dev_firordermax + 1);
            this.LENLIMIT_DEC16 = 16 * (dev_firordermax + 1);

            // A custom filter may reach the ×16 limit before decimation, but after decimation it
            // is held to MAXLEN_DEC.
            this.CUSTOM_MAXLEN = this.LENLIMIT_DEC16;
            this.CUSTOM_USERMAXLEN = this.LENLIMIT_DEC16;
            this.CUSTOM_DEC_USERMAXLEN = this.MAXLEN_DEC;
        }
    }

    /// <summary>
    /// A FIR filter loaded by the user: the taps as loaded, fixed-size arrays for decimated and
    /// display taps, the decimation factor and the names.
    /// </summary>
    public class FIRFilterCustom
    {
        public float[] taps_loaded;
        public float[] taps_dec;
        public float[] taps_display;
        public int len;
        public FIRFilterDec decf;

        public FIRFilterDec original_decf;

        public string file_name;
        public string filter_name;
        public bool bUpdate;

        /// <summary>
        /// Starts with no loaded taps and len 0; taps_dec and taps_display are allocated at
        /// FIR_SWMAXLEN_DEC and are not touched by Copy.
        /// </summary>
        public FIRFilterCustom()
        {
            taps_loaded = null;
            len = 0;
            taps_dec = new float[CommonDef.FIR_SWMAXLEN_DEC];
            taps_display = new float[CommonDef.FIR_SWMAXLEN_DEC];
            file_name = string.Empty;
            filter_name = string.Empty;
            decf = FIRFilterDec._1;
            original_decf = FIRFilterDec._1;
            bUpdate = false;
        }

        public bool SetLimits()
        {
            bool bOVL = false;
            return bOVL;
        }

        /// <summary>
        /// Takes the decimation factors first, since the length cap depends on decf. When the
        /// lengths differ, len is capped and the names cleared. Any nonzero len then reallocates
        /// taps_loaded, copies from the source when it has taps, restores the names and sets
        /// bUpdate. The names therefore stay cleared only when len ends at 0.
        /// </summary>
        public void Copy(FIRFilterCustom src, FIRLimitVal limitVal)
        {
            this.decf = src.decf;
            this.original_decf = src.original_decf;
            if (this.len != src.len)
            {
                // The cap is CUSTOM_DEC_USERMAXLEN times the numeric value of decf. For example,
                // with a cap of 256 and (int)decf equal to 4, a source len of 3000 becomes 1024.
                // Because len never exceeds src.len, the copy below stays inside a source array of
                // src.len entries.
                this.len = Math.Min(src.len, limitVal.CUSTOM_DEC_USERMAXLEN * (int)this.decf);
                this.taps_loaded = null;
                this.file_name = string.Empty;
                this.filter_name = string.Empty;
            }

            // A new array is made even when len did not change, so this object never shares the
            // source's array.
            if (this.len > 0)
            {
                this.bUpdate = true;
                this.taps_loaded = new float[this.len];
                if (src.taps_loaded != null)
                    Array.Copy(src.taps_loaded, this.taps_loaded, this.len);
                this.file_name = src.file_name;
                this.filter_name = src.filter_name;
            }
            else
            {
                this.bUpdate = false;
            }
        }
    }
}
