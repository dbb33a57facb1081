using System;
using System.IO;
using CommonDefLibrary;
using DSPComponent;

namespace Shared
{
    /// <summary>
    /// The utility class of parameters-to-tabledata.
    /// </summary>
    public class GroupParamsToTable : ParamsToTable
    {
        /// <summary>
        /// Label of GROUP
        /// </summary>
        public const int Label = 0x01;
        /// <summary>
        /// Mute/Unmute
        /// </summary>
        public const int Mute = 0x02;
        /// <summary>
        /// Go to bypass or not (Gain)
        /// </summary>
        public const int Gain_Bypass = 0x03;
        /// <summary>
        /// Degib gain
        /// </summary>
        public const int Gain_Value = 0x04;
        /// <summary>
        /// Phase invert
        /// </summary>
        public const int Gain_PhInv = 0x05;
        /// <summary>
        /// Go to bypass or not (Delay)
        /// </summary>
        public const int Delay_Bypass = 0x06;
        /// <summary>
        /// Delay value
        /// </summary>
        public const int Delay_Value = 0x07;
        /// <summary>
        /// Go to bypass or not (PEQ)
        /// </summary>
        public const int PEQ_Bypass = 0x08;
        /// <summary>
        /// PEQ is enabling or not
        /// </summary>
        public const int PEQ_Enable = 0x0A;
        /// <summary>
        /// Shape of PEQ filter
        /// </summary>
        public const int PEQ_FilterType = 0x0B;
        /// <summary>
        /// Central PEQ frequency
        /// </summary>
        public const int PEQ_Freq = 0x0C;
        /// <summary>
        /// PEQ gain
        /// </summary>
        public const int PEQ_Gain = 0x0D;
        /// <summary>
        /// PEQ Q (or bandwidth)
        /// </summary>
        public const int PEQ_Q = 0x0E;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GroupParamsToTable()
        {
        }
    }

    /// <summary>
    /// Class which store GROUPs' information
    /// </summary>
    public class GroupPresetParams
    {
        /// <summary>
        /// Enable Delay (Time alignment)
        /// </summary>
        public bool bEnableDELAY;
        /// <summary>
        /// Enable Gain
        /// </summary>
        public bool bEnableGAIN;
        /// <summary>
        /// Enable PEQ (Frequency/Phase alignment)
        /// </summary>
        public bool bEnableEQ;
        /// <summary>
        /// If we enable bypass all setting and use original status or not
        /// </summary>
        public bool bBypass;
        /// <summary>
        /// If this group is muting or not
        /// </summary>
        public bool bMute;

        /// <summary>
        /// Use Equalisation Flat quickbutton
        /// </summary>
        public bool bEqFlat;

        /// <summary>
        /// Group delay [ms]
        /// </summary>
        public DelayChannelParams group_delay;

        /// <summary>
        /// Group gain
        /// </summary>
        public GainChannelParams group_gain;

        /// <summary>
        /// Parametric EQ in GROUP
        /// </summary>
        public PEQFilterParams[] group_peq;

        /// <summary>
        /// Gain restore for PEQ Quick-button "boost"
        /// </summary>
        public float[] gain_restore;

        /// <summary>
        /// Processing mode
        /// </summary>
        public int nMod;

        /// <summary>
        /// Intermediate param for IIR PEQ (Internal)
        /// </summary>
        public double[] taps;

        /// <summary>
        /// Number of PEQ for each group
        /// </summary>
        private int num_peq;

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupPresetParams(int _nPEQ)
        {
            bEnableDELAY = true;
            bEnableEQ = true;
            bEnableGAIN = true;
            nMod = 0;

            /*
             * initialize each parameter.
             */
            num_peq = _nPEQ;
            group_delay = new DelayChannelParams();
            group_gain = new GainChannelParams(1);
            group_peq = new PEQFilterParams[num_peq];
            for (int i = 0; i < num_peq; i++)
            {
                bool bTmpON = (i == 0) ? (true) : (false);
                EQFilterType type = EQFilterType.Bell_Buttw;
                group_peq[i] = new PEQFilterParams(bTmpON, type, GetDefaultFreq(i));
            }
            gain_restore = new float[num_peq];

            /*
             * initilaize the IIR coeff.
             */
            taps = new double[6 * num_peq];
            for (int i = 0; i < num_peq; i++)
            {
                taps[i * 6 + 0] = 1.0;
                taps[i * 6 + 3] = 1.0;
            }//i (bands)
            for (int i = 0; i < num_peq; i++)
            {
                if (group_peq[i].enable)
                {
                    // The IIR design always uses 48kHz as the DSP sample rate
                    double[] tmp = new double[6];
                    DSPWrapper.DesignParametric_Wrapper(group_peq[i].type, group_peq[i].freq, group_peq[i].gain,
                        group_peq[i].Q, group_peq[i].ripple, 0, 0, tmp, Utility.SRenum2SRval(SampleRateEnum._48000));

                    Array.Copy(tmp, 0, taps, 6 * i, 6);
                }
            }//i bands
        }//func. constructor

        /// <summary>
        /// GETTER
        /// </summary>
        public int nPEQ
        {
            get { return num_peq; }
        }//property. nPEQ

        /// <summary>
        /// Calculate LOG scale and LOG scale traveling to get sekeletton of EQ frequency
        /// </summary>
        /// <returns></returns>
        private float GetDefaultFreq(int iBand)
        {
            double df_LOG = 2.0f / (nPEQ - 1);
            double log_tmp = 2.0f + iBand * df_LOG;
            return (float)(Math.Pow(10, log_tmp));
        }//func. GetDefaultFreq

        /// <summary>
        /// Copy from Input
        /// </summary>
        /// <param name="src"></param>
        public void Copy(GroupPresetParams src)
        {
            group_delay.Copy(src.group_delay);
            group_gain.Copy(src.group_gain);

            int cpy_num = Math.Min(src.nPEQ, nPEQ);
            for (int i = 0; i < cpy_num; i++)
            {
                group_peq[i].Copy(src.group_peq[i]);
            }

            bEnableDELAY = src.bEnableDELAY;
            bEnableGAIN = src.bEnableGAIN;
            bEnableEQ = src.bEnableEQ;
            bBypass = src.bBypass;
            bMute = src.bMute;
            bEqFlat = src.bEqFlat;

            nMod = src.nMod;

            Array.Copy(src.gain_restore, gain_restore, cpy_num);

            for (int i = 0; i < nPEQ; i++)
            {
                if (group_peq[i].enable)
                {
                    double[] tmp = new double[6];
                    DSPWrapper.DesignParametric_Wrapper(group_peq[i].type,
                        group_peq[i].freq, group_peq[i].gain, group_peq[i].Q,
                        group_peq[i].ripple, 0, 0, tmp, Utility.SRenum2SRval(SampleRateEnum._48000));

                    Array.Copy(tmp, 0, taps, 6 * i, 6);
                }
            }//i bands
        }//func. Copy

        /// <summary>
        /// COpy PEQ param band by band
        /// </summary>
        /// <param name="src"></param>
        /// <param name="idx_band"></param>
        public void CopyBlockFilter(GroupPresetParams src, int idx_band)
        {
            int min_band = idx_band;
            int max_band = Math.Min(nPEQ, (min_band + 5));

            for (int i = min_band; i < max_band; i++)
            {
                group_peq[i].Copy(src.group_peq[i]);

                if (group_peq[i].enable)
                {
                    double[] tmp = new double[6];
                    DSPWrapper.DesignParametric_Wrapper(group_peq[i].type,
                        group_peq[i].freq, group_peq[i].gain, group_peq[i].Q,
                        group_peq[i].ripple, 0, 0, tmp, Utility.SRenum2SRval(SampleRateEnum._48000));

                    Array.Copy(tmp, 0, taps, 6 * i, 6);
                }
            }//i band                        
        }//func. CopyBlockFilter

        /// <summary>
        /// Save GROUP status in the preset file
        /// </summary>
        /// <param name="bw"></param>
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write((int)(bBypass ? 1 : 0));

            bw.Write((int)(bEnableDELAY ? 1 : 0));
            bw.Write((int)(bEnableGAIN ? 1 : 0));
            bw.Write((int)(bEnableEQ ? 1 : 0));

            bw.Write(nMod);

            bw.Write(group_delay.delay_time);

            bw.Write(group_gain.gain);
            bw.Write((int)(group_gain.bPhaseInv ? 1 : 0));
            bw.Write((int)(bMute ? 1 : 0));

            bw.Write(nPEQ);
            for (int i = 0; i < nPEQ; i++)
            {
                group_peq[i].SaveInFile(bw);
            }//i peq
        }//func. SaveInFile

        /// <summary>
        /// Load GROUP state from the preset file
        /// </summary>
        /// <param name="br"></param>
        public void LoadFromFile(BinaryReader br, int rev)
        {
            bBypass = ((br.ReadInt32() == 1) ? 1 : 0) == 1;

            bEnableDELAY = ((br.ReadInt32() == 1) ? 1 : 0) == 1;
            bEnableGAIN = ((br.ReadInt32() == 1) ? 1 : 0) == 1;
            bEnableEQ = ((br.ReadInt32() == 1) ? 1 : 0) == 1;

            if (rev >= RevChange.SOLNEREX_VCB)
            {
                nMod = br.ReadInt32();
            }

            group_delay.delay_time = br.ReadDouble();

            group_gain.gain = br.ReadDouble();
            if (rev >= RevChange.INVPHASE_onGAIN)
            {
                group_gain.bPhaseInv = ((br.ReadInt32() == 1) ? 1 : 0) == 1;
            }
            else
            {
                group_gain.bPhaseInv = false;
            }

            if (rev >= RevChange.MUTEGROUP)
            {
                bMute = ((br.ReadInt32() == 1) ? 1 : 0) == 1;
            }
            else
            {
                bMute = false;
            }

            int nPEQ_saved = Defines.NUMBAND_PEQGROUP_DEFAULT;
            if (rev >= RevChange.EXTENDEDPEQGROUP)
            {
                nPEQ_saved = br.ReadInt32();
            }
            else
            {
                nPEQ_saved = 5;
            }

            int loop_len = Math.Min(nPEQ, nPEQ_saved);
            for (int i = 0; i < loop_len; i++)
            {
                group_peq[i].LoadFromFile(rev, br);

                if (group_peq[i].enable)
                {
                    double[] tmp = new double[6];
                    DSPWrapper.DesignParametric_Wrapper(group_peq[i].type,
                        group_peq[i].freq, group_peq[i].gain, group_peq[i].Q,
                        group_peq[i].ripple, 0, 0, tmp, Utility.SRenum2SRval(SampleRateEnum._48000));
                    Array.Copy(tmp, 0, taps, 6 * i, 6);
                }
            }//i peq
            for (int i = loop_len; i < nPEQ_saved; i++)
            {
                PEQFilterParams skipped = new PEQFilterParams(false, EQFilterType.Bell_Buttw, GetDefaultFreq(i));
                skipped.LoadFromFile(rev, br);
            }//i extra saved peq
        }//func. LoadFromFile
    }
}
