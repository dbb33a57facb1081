/*
 * Parameter records for the crossover, virtual bass, spatializer, race, upmixer, noise-masking and
 * speaker-block processing stages. Several records hold filter coefficients (taps) that are not
 * copied from another record. Instead, DSPWrapper recomputes them from the frequencies, slopes and
 * types, at a sample rate SR supplied by the caller. For that reason, constructors and Copy
 * methods that take SR redesign the filter as part of the call. Composite records own their
 * sub-records and copy into them one at a time, and most SetLimits methods report through their
 * bool result whether any value had to be clamped.
 */
using System;
using System.Collections.Generic;

using CommonDefLibrary;
using DSPComponent;

namespace Shared
{
    /// <summary>
    /// One crossover band: one or two edge frequencies with their type, slope and shape, plus the
    /// mono coefficient array filled in by the DSP design call. nSez holds the section count the
    /// design call returns.
    /// </summary>
    public class XOVERBandParams
    {
        public Boolean bUpdate;
        public Double freq1;
        public Double freq2;
        public XoverProt prot1;
        public XoverProt prot2;
        public FilterShape shape;
        public FilterSlope slope1;
        public FilterSlope slope2;
        public Boolean phase_inv;
        public Boolean xolink;
        public int nSez;
        public float[] taps;

        /// <summary>
        /// Default band: band-pass with edges at 500 and 1000, and no coefficient design. The taps
        /// array is allocated but left all zero.
        /// </summary>
        public XOVERBandParams()
        {
            this.bUpdate = false;
            this.freq1 = 500;
            this.freq2 = 1000;
            this.phase_inv = false;
            this.slope1 = FilterSlope._12dBoct;
            this.slope2 = FilterSlope._12dBoct;
            this.prot1 = XoverProt.Linkwitz;
            this.prot2 = XoverProt.Linkwitz;
            this.xolink = false;
            this.shape = FilterShape.BP;
            this.nSez = 0;
            this.taps = new float[6 * CommonDef.XOVER_MAXSEZ];
        }

        /// <summary>
        /// Builds band iBand of an nBand crossover and designs its coefficients at sample rate SR.
        /// When bInitFreq is false, both edges are 0.
        /// </summary>
        public XOVERBandParams(Int32 iBand, Int32 nBand, Int32 SR, Boolean bInitFreq)
        {
            this.taps = new float[6 * CommonDef.XOVER_MAXSEZ];
            Double[] def_freqs = {

                  30.0,  80.0,  //iBand * 2 +0,  iBand * 2 +1,
                 110.0, 800.0,  //iBand * 2 +0,  iBand * 2 +1,
                1000.0,5000.0,  //iBand * 2 +0,  iBand * 2 +1,
                6000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,

                7000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
                8000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
                8500.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
                9000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               10000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               11000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               12000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               13000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               14000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               15000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               16000.0,  20E3,  //iBand * 2 +0,  iBand * 2 +1,
               17000.0,  20E3   //iBand * 2 +0,  iBand * 2 +1,
            };
            // taps is Mono taps table , so use only taps index [0..5]
            for (Int32 i = 0; i < CommonDef.XOVER_MAXSEZ; i++)
            {
                // Element 3 of every six-value section is set to 1 before the design call runs.
                this.taps[i * 6 + 3] = 1.0f;
            }
            this.bUpdate = false;
            if (bInitFreq)
            {
                // The table holds 32 values, which is 16 pairs, so mmb = 15 and any band above 15
                // reuses the last pair. For example, iBand = 2 gives 1000 and 5000, while iBand =
                // 20 gives 17000 and 20000.
                int mmb = def_freqs.Length / 2 - 1;
                int mmm = Math.Min(iBand, mmb);
                this.freq1 = def_freqs[(int)(mmm * 2)];
                this.freq2 = def_freqs[(int)(mmm * 2 + 1)];
            }
            else
            {
                this.freq1 = 0;
                this.freq2 = 0;
            }
            this.phase_inv = false;
            this.slope1 = FilterSlope._12dBoct;
            this.slope2 = FilterSlope._12dBoct;
            this.prot1 = XoverProt.Linkwitz;
            this.prot2 = XoverProt.Linkwitz;
            this.xolink = false;
            Int32 tmpSez;
            // The first band is high-pass and the last band is low-pass, and the first test wins.
            // A single-band crossover (nBand = 1) therefore gets HP, not LP.
            if (iBand == 0)
            {
                this.shape = FilterShape.HP;
                // The section estimate is the slope's integer value divided by 6. Band-pass adds
                // the estimates for both edges. The design call takes it by ref and can change it,
                // and the result is stored in nSez.
                tmpSez = (Int32)this.slope2 / 6;
            }
            else if (iBand == nBand - 1)
            {
                this.shape = FilterShape.LP;
                tmpSez = (Int32)this.slope1 / 6;
            }
            else
            {
                this.shape = FilterShape.BP;
                tmpSez = (Int32)this.slope1 / 6 + (Int32)this.slope2 / 6;
            }

            DSPWrapper.DesignXOVERFilter_Wrapper(
                this.shape,
                this.freq1,
                this.prot1,
                (Int32)this.slope1,
                this.freq2,
                this.prot2,
                (Int32)this.slope2,
                this.phase_inv,
                ref tmpSez,
                this.taps,
                (float)SR);
            this.nSez = tmpSez;
        }

        /// <summary>
        /// Changes nothing and always returns false, so it never adds to a caller's clamped result.
        /// </summary>
        public Boolean SetLimits()
        {
            return false;
        }
        public void Copy(XOVERBandParams src, Int32 SR)
        {
            // A source with either edge at 0 or below, such as a band built with bInitFreq false,
            // is skipped completely. This band then keeps all of its previous values and
            // coefficients.
            if (src.freq1 > 0 && src.freq2 > 0)
            {
                this.bUpdate = false;
                this.freq1 = src.freq1;
                this.freq2 = src.freq2;
                this.prot1 = src.prot1;
                this.prot2 = src.prot2;
                this.shape = src.shape;
                this.slope1 = src.slope1;
                this.slope2 = src.slope2;
                this.phase_inv = src.phase_inv;
                this.nSez = src.nSez;
                this.xolink = src.xolink;

                // Coefficients are redesigned at this caller's SR rather than copied, so the
                // result follows the target sample rate.
                DSPWrapper.DesignXOVERFilter_Wrapper(
                    this.shape,
                    this.freq1,
                    this.prot1,
                    (Int32)this.slope1,
                    this.freq2,
                    this.prot2,
                    (Int32)this.slope2,
                    this.phase_inv,
                    ref this.nSez,
                    this.taps,
                    (float)SR);
            }
        }
        /// <summary>
        /// Takes the shape and edges from a default crossover band but does not redesign. Call
        /// DesignFilter afterwards to update taps and nSez.
        /// </summary>
        public void CopyFromDefaultXo(XOVERBandParams src)
        {
            this.shape = src.shape;
            if (this.shape == FilterShape.HP)
            {
                // For a high-pass band, the first and second edges are swapped, and freq1 sits
                // just below src.freq1 with a floor of 10. For example, src.freq1 = 80 gives freq1
                // = 79 and freq2 = 80, while src.freq1 = 5 gives freq1 = 10.
                this.freq1 = Math.Max(10, src.freq1 - 1);
                this.freq2 = src.freq1;
                this.slope1 = src.slope2; // slope1 for LF drv is slope2 of default XO
                this.slope2 = src.slope1; // slop2 = slope1 of default Xo
                this.prot1 = src.prot2;
                this.prot2 = src.prot1;
            }
            else
            {
                this.freq1 = src.freq1;
                this.freq2 = src.freq2;
                this.slope1 = src.slope1;
                this.slope2 = src.slope2;
                this.prot1 = src.prot1;
                this.prot2 = src.prot2;
            }
        }
        /// <summary>
        /// Recomputes taps and nSez from the current fields at sample rate SR.
        /// </summary>
        public void DesignFilter(int SR)
        {
            DSPWrapper.DesignXOVERFilter_Wrapper(
                    this.shape,
                    this.freq1,
                    this.prot1,
                    (Int32)this.slope1,
                    this.freq2,
                    this.prot2,
                    (Int32)this.slope2,
                    this.phase_inv,
                    ref this.nSez,
                    this.taps,
                    (float)SR);
        }

        /// <summary>
        /// Equal only when the shapes match. For LP, BP and HP the first edge must match (frequency
        /// within 0.001, plus slope and type), and BP must also match on the second edge. Any other
        /// shape counts as equal on shape alone.
        /// </summary>
        public bool CompareXOWith_Default(XOVERBandParams src)
        {
            if (src.shape == this.shape)
            {
                if (
                    (src.shape == FilterShape.LP || src.shape == FilterShape.BP || src.shape == FilterShape.HP ) &&
                    (Math.Abs(src.freq1-this.freq1) > 0.001 ||
                    src.slope1 != this.slope1 ||
                    src.prot1 != this.prot1)
                   )
                {
                    return false;
                }
                if (src.shape == FilterShape.BP &&
                    (Math.Abs(src.freq2-this.freq2) > 0.001 ||
                    src.slope2 != this.slope2 ||
                    src.prot2 != this.prot2)
                   )
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        public bool CompareXOWith(XOVERBandParams src)
        {
            if (src.shape == this.shape)
            {
                // For high-pass, src's second edge is compared against this band's first edge
                // rather than first against first.
                if (src.shape == FilterShape.HP &&
                    (Math.Abs(src.freq2-this.freq1) > 0.001 ||
                    src.slope2 != this.slope1 ||
                    src.prot2 != this.prot1))
                {
                    return false;
                }
                if ((src.shape == FilterShape.LP || src.shape == FilterShape.BP) &&
                    (Math.Abs(src.freq1-this.freq1) > 0.001 ||
                    src.slope1 != this.slope1 ||
                    src.prot1 != this.prot1)
                   )
                {
                    return false;
                }
                if (src.shape == FilterShape.BP &&
                    (Math.Abs(src.freq2-this.freq2) > 0.001 ||
                    src.slope2 != this.slope2 ||
                    src.prot2 != this.prot2)
                   )
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// One crossover channel: an input map, an output map, and one band per output module.
    /// </summary>
    public class XOVERChannelParams
    {
        public MixerMap in_map;
        public XoverMap out_map;
        public XOVERBandParams[] bands;

        public XOVERChannelParams(
            Int32 SR, 
            Int32 num_modin, 
            Int32 num_modout, 
            MixerMap _inmap = null,
            XoverMap _out_map = null,
            bool bInitFreq = true)
        {
            this.in_map = new MixerMap(num_modin,_inmap);
            this.out_map = new XoverMap(num_modout,_out_map);
            // Band count equals num_modout, and each band learns its position so that the first
            // becomes HP, the last LP and the rest BP.
            this.bands = new XOVERBandParams[num_modout];
            for(Int32 i=0; i<num_modout; i++)
            {
                this.bands[i] = new XOVERBandParams(i,num_modout,SR,bInitFreq);
            }
        }
        /// <summary>
        /// Ors together the results of both maps and every band, so it is true if any part reported
        /// clamping.
        /// </summary>
        public Boolean SetLimits()
        {
            Boolean bOut = false;
            bOut |= this.in_map.SetLimits();
            bOut |= this.out_map.SetLimits();
            for (Int32 i = 0; i < this.bands.Length; i++)
            {
                bOut |= this.bands[i].SetLimits();
            }

            return bOut;
        }
        public void Copy(
            XOVERChannelParams src, 
            Boolean bInMap, 
            Boolean bOutMap, 
            Int32 iBand, 
            Int32 SR)
        {
            if (bInMap)
            {
                this.in_map.Copy(src.in_map,false);
            }
            if (bOutMap)
            {
                this.out_map.Copy(src.out_map);
            }
            Int32 start_i = 0;
            // A negative iBand copies every band up to the shorter of the two arrays. A
            // non-negative iBand copies only that single band, and that index must exist in both
            // arrays.
            Int32 end_i = Math.Min(src.bands.Length, this.bands.Length);
            if (iBand >= 0)
            {
                start_i = iBand;
                end_i = iBand + 1;
            }
            for (Int32 i = start_i; i < end_i; i++)
            {
                this.bands[i].Copy(src.bands[i],SR);
            }
        }
        
        /// <summary>
        /// Checks the link between two neighbouring bands. If bPrev is true, it looks at bands
        /// iBand-1 and iBand, otherwise at iBand and iBand+1. The link counts as inverted if the
        /// lower band is LP or the upper band is HP, and a neighbour that does not exist gives
        /// false.
        /// </summary>
        public Boolean IsInvertedLink(Int32 iBand,Boolean bPrev)
        {
            if (iBand > 0 & bPrev) // iBand != 0 && bPrev
            {
                if (this.bands[iBand - 1].shape == FilterShape.LP ||
                    this.bands[iBand].shape == FilterShape.HP)
                {
                    return true;
                }
            }
            else if (iBand < bands.Length - 1 && !bPrev)
            {
                if (this.bands[iBand].shape == FilterShape.LP ||
                    this.bands[iBand + 1].shape == FilterShape.HP)
                {
                    return true;
                }
            }
            return false;
        }
    }
    
    public class SpatializerChannelParams
    {
        public Double delay;
        public Double alpha;
        public Double beta;

        public SpatializerChannelParams()
        {
            this.delay = 0.05;
            this.alpha = 0.5;
            this.beta = 0.5;
        }
        public void Copy(SpatializerChannelParams src)
        {
            this.delay = src.delay;
            this.alpha = src.alpha;
            this.beta = src.beta;
        }
    }

    public class RaceChannelParams
    {
        public Double delay;
        public Double angle;
        public Double attenuation;
        public Double headradius;
        public Double gain;
        public Double wet;
        public Boolean bEnableHeadShadow;
        public Boolean bEnableXo;

        public XOVERBandParams xo;

        public RaceChannelParams(Int32 SR)
        {
            // Fixed starting values: the delay of 0.00007, the 90 angle, the 0.0775 head radius,
            // the 2 attenuation, the 0 gain and the wet value of 1.
            this.delay = 0.00007;
            this.angle = 90;
            this.attenuation = 2;
            this.headradius = 0.0775;
            this.gain = 0;
            this.wet = 1;
            this.bEnableHeadShadow = true;
            this.bEnableXo = true;
            // Starts from the default band and then overrides it as a band-pass from 250 to 5000.
            // A fresh taps array replaces the one the default constructor allocated, and it is
            // designed at SR.
            this.xo = new XOVERBandParams();
            this.xo.bUpdate = true;
            this.xo.freq1 = 250f;
            this.xo.freq2 = 5000f;
            this.xo.shape = FilterShape.BP;
            this.xo.nSez = (Int32)this.xo.slope1/6 + (Int32)this.xo.slope2/6;
            this.xo.taps = new float[6 * CommonDef.XOVER_MAXSEZ];// xo filter only mono
            DSPWrapper.DesignXOVERFilter_Wrapper(
                this.xo.shape,
                this.xo.freq1,
                this.xo.prot1,
                (Int32)this.xo.slope1,
                this.xo.freq2,
                this.xo.prot2,
                (Int32)this.xo.slope2,
                this.xo.phase_inv,
                ref this.xo.nSez,
                this.xo.taps,
                (float)SR);

        }
        public void Copy(RaceChannelParams src, Int32 SR)
        {
            this.delay = src.delay;
            this.angle = src.angle;
            this.attenuation = src.attenuation;
            this.headradius = src.headradius;
            this.gain = src.gain;
            this.wet = src.wet;
            this.bEnableHeadShadow = src.bEnableHeadShadow;
            this.bEnableXo = src.bEnableXo;
            // The band is redesigned at SR, unless src.xo has an edge at 0 or below, in which case
            // the band is left as it was.
            this.xo.Copy(src.xo, SR);
        }
    }

    public class FixedUpmixParams
    {
        public Double angle;
        public FixedUpmixParams()
        {
            this.angle = 0;
        }
        public void Copy(FixedUpmixParams src)
        {
            this.angle = src.angle;
        }
    }
    
    public class CircularUpmixParams
    {
        public Double speed;
        public Boolean bCounterClockwise;

        public CircularUpmixParams()
        {
            this.speed = 45;
            this.bCounterClockwise = false;
        }
        public void Copy(CircularUpmixParams src)
        {
            this.speed = src.speed;
            this.bCounterClockwise = src.bCounterClockwise;
        }
    }

    public class RandomUpmixParams
    {
        public Double speed;
        public Double lockpos;
        public Int32 numpos;

        public RandomUpmixParams()
        {
            this.speed = 45;
            this.lockpos = 0;
            this.numpos = 8;
        }
        public void Copy(RandomUpmixParams src)
        {
            this.speed = src.speed;
            this.lockpos = src.lockpos;
            this.numpos = src.numpos;
        }
    }

    public class SurroundParams
    {
        public Double gain;
        public Double delay;
        public Double freq;
        public Boolean bEnable;
        public Boolean bRearOutOfPhase;

        public SurroundParams()
        {
            this.gain = -10;
            this.delay = 0.015;
            this.freq = 7000;
            this.bEnable = false;
            this.bRearOutOfPhase = true;
        }
        public void Copy(SurroundParams src)
        {
            this.gain = src.gain;
            this.delay = src.delay;
            this.freq = src.freq;
            this.bEnable = src.bEnable;
            this.bRearOutOfPhase = src.bRearOutOfPhase;
        }
    }

    public class GeometryParams
    {
        public Double width;
        public Double length;
         public UpmixerSpkConfig config;
       
        public GeometryParams()
        {
            this.width = 2;
            this.length = 2;
            this.config = UpmixerSpkConfig.FLFRRLRR;
        }
        public void Copy(GeometryParams src)
        {
            this.width = src.width;
            this.length = src.length;
            this.config = src.config;
        }
    }

 
    public class CenterChannelParams
    {
        public Double gain;

        public CenterChannelParams()
        {
            this.gain = 3;
        }
        public void Copy(CenterChannelParams src)
        {
            this.gain = src.gain;
        }
    }
    
    /// <summary>
    /// The upmixer type and moving signal, plus one parameter record for each mode, all of which
    /// are kept whether or not that mode is selected.
    /// </summary>
    public class UpmixerChannelParams
    {
        public UpmixerType type;
        public UpmixerMovingSignal moving_signal;

        public FixedUpmixParams fixedupmix;
        public CircularUpmixParams circular;
        public RandomUpmixParams random;
        public SurroundParams surround;
        public GeometryParams geometry;
        public CenterChannelParams center;

        public UpmixerChannelParams()
        {
            this.type = UpmixerType.Fixed;
            this.moving_signal = UpmixerMovingSignal.All;

            this.fixedupmix = new FixedUpmixParams();
            this.circular = new CircularUpmixParams();
            this.random = new RandomUpmixParams();
            this.surround = new SurroundParams();
            this.geometry = new GeometryParams();
            this.center = new CenterChannelParams();
        }
        public void Copy(UpmixerChannelParams src)
        {
            this.type = src.type;
            this.moving_signal = src.moving_signal;

            this.fixedupmix.Copy(src.fixedupmix);
            this.circular.Copy(src.circular);
            this.random.Copy(src.random);
            this.surround.Copy(src.surround);
            this.geometry.Copy(src.geometry);
            this.center.Copy(src.center);
        }
    }

    
    
    public class Audio3DChannelParams
    {
        public VBassChannelParams VBleft;
        public VBassChannelParams VBright;
        public Boolean bLinkVB;
        public SpatializerChannelParams spatLeft;
        public SpatializerChannelParams spatRight;
        public RaceChannelParams race;
        public UpmixerChannelParams upmixer;
        public Boolean bRace;
        public Boolean bSpat;
        public Boolean bVBLeft;
        public Boolean bVBRight;
        public Boolean bUPMIXER;

        /// <summary>
        /// SR is passed to the two virtual-bass records and the race record so their filters are
        /// designed at construction.
        /// </summary>
        public Audio3DChannelParams(Int32 SR)
        {
            this.bLinkVB = false;
            this.bVBLeft = true;
            this.VBleft = new VBassChannelParams(SR);
            this.bVBRight = true;
            this.VBright = new VBassChannelParams(SR);
            this.bSpat = true;
            this.spatLeft = new SpatializerChannelParams();
            this.spatRight = new SpatializerChannelParams();
            this.bRace = true;
            this.race = new RaceChannelParams(SR);
            this.bUPMIXER = false;
            this.upmixer = new UpmixerChannelParams();
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public Boolean SetLimits()
        {
            Boolean bOut = false;
            return bOut;
        }
        public void Copy(Audio3DChannelParams src, Int32 SR)
        {
            this.bLinkVB = src.bLinkVB;
            this.bVBLeft = src.bVBLeft;
            // Both virtual-bass records and the race band are redesigned at the SR given here.
            this.VBleft.Copy(src.VBleft, SR);
            this.bVBRight = src.bVBRight;
            this.VBright.Copy(src.VBright, SR);
            this.bSpat = src.bSpat;
            this.spatLeft.Copy(src.spatLeft);
            this.spatRight.Copy(src.spatRight);
            this.bRace = src.bRace;
            this.race.Copy(src.race, SR);
            this.bUPMIXER = src.bUPMIXER;
            this.upmixer.Copy(src.upmixer);
        }
    }

    /// <summary>
    /// Noise-masking settings. path_IR and path_delay have one entry for each of numch channels,
    /// and each impulse row and the output curve have BARKCURVE_LEN values.
    /// </summary>
    public class NMaskingChannelParams
    {
        public Double[][] path_IR;
        public Double[] path_delay;
        public Double[] out_curve_bark;
        public NoiseMaskingAlgo algo;
        public bool enableATH;
        public Double ATHval;// dB
        public Double timeavg; //float 0.9996
        public Double rationMN;//float 33/100 n zwicker on bark 1.3638 0/22
        public Double musicTH;//float level limit to enable masking (in dB)
        public Double maxgain_banda;//gain increment when tone and normal zones are enabled(dB)
        public Double maxgain_oscura;//gain increment when mask zone  is enabled (dB)
        public Double freqrange_min;
        public Double freqrange_max;
        public Double smooth_attack;
        public Double smooth_release;
        public Double smooth_inc;
        public Int32 zone_id;
        public TriState[] enableCH_deprecated;
        public NMaskingChannelParams(int numch)
        {
            this.algo = NoiseMaskingAlgo.masking;
            this.enableATH = true;
            this.ATHval = -65;// dB
            this.timeavg = 0.9995; //float 0.9996
            this.rationMN = 0.0f;//float 33/100 n zwicker on bark 1.3638 0/22
            this.musicTH = -60f;//float level limit to enable masking (in dB)
            this.maxgain_banda = 15f;//gain increment when tone and normal zones are enabled(dB)
            this.maxgain_oscura = 3f;//gain increment when mask zone  is enabled (dB)
            this.freqrange_min = 200f;
            this.freqrange_max = 10e3f;
            this.smooth_attack = 3f;
            this.smooth_release = -12f;
            this.smooth_inc = 1f;
            this.out_curve_bark = new Double[CommonDef.BARKCURVE_LEN];
            this.path_IR = new Double[numch][];
            for (int ch = 0; ch < numch; ch++)
            {
                this.path_IR[ch] = new Double[CommonDef.BARKCURVE_LEN];
            }
            this.path_delay = new Double[numch];
            this.zone_id = -1;
            // Always sized for 8 channels, whatever numch is.
            this.enableCH_deprecated = new TriState[8];
            for (int ch = 0; ch < 8; ch++)
            {
                this.enableCH_deprecated[ch] = TriState.Disable;
            }
        }

        public Boolean SetLimits()
        {
            Boolean bOut = false;
            return bOut;
        }
        public void Copy(NMaskingChannelParams src)
        {
            this.algo = src.algo;
            this.enableATH = src.enableATH;
            this.ATHval = src.ATHval;
            this.timeavg = src.timeavg;
            this.rationMN = src.rationMN;
            this.musicTH = src.musicTH;
            this.maxgain_banda = src.maxgain_banda;
            this.maxgain_oscura = src.maxgain_oscura;
            this.freqrange_min = src.freqrange_min;
            this.freqrange_max = src.freqrange_max;
            this.smooth_attack = src.smooth_attack;
            this.smooth_release = src.smooth_release;
            this.smooth_inc = src.smooth_inc;
            this.zone_id = src.zone_id;
            // Both arrays have fixed lengths set by this constructor, so CopyTo fits between two
            // instances.
            src.out_curve_bark.CopyTo(this.out_curve_bark,0);
            src.enableCH_deprecated.CopyTo(this.enableCH_deprecated,0);
            // Only channels present in both records are copied. Extra channels in this record keep
            // their previous delay and impulse values. For example, a 2-channel source copied into
            // a 4-channel target changes channels 0 and 1 only.
            Int32 numch = Math.Min(src.path_delay.Length, this.path_delay.Length);
            Array.Copy(src.path_delay, this.path_delay, numch);
            numch = Math.Min(src.path_IR.Length, this.path_IR.Length);
            for (int ch = 0; ch < numch; ch++)
            {
                src.path_IR[ch].CopyTo(this.path_IR[ch], 0);
            }
        }
    }

    /// <summary>
    /// Virtual-bass settings. The band edges and slopes drive a DSP design call that fills taps
    /// (NUMBAND_VBASS sets of sections) and taps_display (one set), and it returns both section
    /// counts by ref.
    /// </summary>
    public class VBassChannelParams
    {
        public Double gain;
        public Double freqlow;
        public Double freqhigh;
        public FilterSlope slopelow;
        public FilterSlope slopehigh;

        public Double alpha;
        public Double beta;
        public Double[] taps;
        public Double[] taps_display;
        public Int32 nsez_lspk;
        public Int32 nsez_timbr;

        public Boolean bOut_VirtualBass;
        public Boolean bOut_LowSignal;
        public Boolean bOut_HighSignal;
        public Boolean bOut_Original;

        public VBassChannelParams(Int32 SR)
        {
            this.gain = 0.0;
            this.freqlow = 100;
            this.freqhigh = 250;
            this.slopelow = FilterSlope._18dBoct;
            this.slopehigh = FilterSlope._18dBoct;

            this.alpha = 0.7344;
            this.beta = 0.3125;// 5 / 16;

            this.bOut_VirtualBass = true;
            this.bOut_LowSignal = false;
            this.bOut_HighSignal = false;
            this.bOut_Original = true;

            this.taps = new Double[6 * CommonDef.NUMBAND_VBASS * CommonDef.VBFILTER_MAXSEZ];
            this.taps_display = new Double[6 * CommonDef.VBFILTER_MAXSEZ];

            this.nsez_lspk = 0;
            this.nsez_timbr = 0;

            DSPWrapper.DesignVBFilter_Wrapper(
                this.freqlow,
                (Int32)this.slopelow,
                this.freqhigh,
                (Int32)this.slopehigh,
                ref this.nsez_lspk,
                ref this.nsez_timbr,
                this.taps,
                this.taps_display,
                (float)SR);

        }

        public Boolean SetLimits()
        {
            Boolean bOut = false;
            return bOut;
        }
        /// <summary>
        /// taps, taps_display and the section counts are not taken from src. They are recomputed
        /// from the copied edges and slopes at sample rate SR.
        /// </summary>
        public void Copy(VBassChannelParams src, Int32 SR)
        {
            this.gain = src.gain;
            this.freqlow = src.freqlow;
            this.freqhigh = src.freqhigh;
            this.slopelow = src.slopelow;
            this.slopehigh = src.slopehigh;
            
            this.alpha = src.alpha;
            this.beta = src.beta;

            this.bOut_VirtualBass = src.bOut_VirtualBass;
            this.bOut_LowSignal = src.bOut_LowSignal;
            this.bOut_HighSignal = src.bOut_HighSignal;
            this.bOut_Original = src.bOut_Original;

            DSPWrapper.DesignVBFilter_Wrapper(
                this.freqlow,
                (Int32)this.slopelow,
                this.freqhigh,
                (Int32)this.slopehigh,
                ref this.nsez_lspk,
                ref this.nsez_timbr,
                this.taps,
                this.taps_display,
                (float)SR);

        }
    }
}

namespace Shared
{
    /// <summary>
    /// Per-speaker overlay: gain and delay records with enable flags, tagged by speaker ID, way and
    /// name.
    /// </summary>
    public class SpeakerBlockChannelParams
    {
        public GainChannelParams gain;
        public DelayChannelParams delay;
        public UInt32 speakerID;
        public Int32 speakerWay;
        public String name;
        public Boolean bEnableDELAY;
        public Boolean bEnableGAIN;
        
        public SpeakerBlockChannelParams()
        {
            this.ResetAll();
		}

        public void ResetAll()
        {
            // The ID starts with all 32 bits set.
            this.speakerID = 0xFFFFFFFF;
            this.speakerWay = 0;
            this.name = String.Empty;
            this.ResetOverlay();
        }
        /// <summary>
        /// Replaces gain and delay with new objects rather than resetting them in place. Anything
        /// holding the old references keeps the old values.
        /// </summary>
        public void ResetOverlay()
        {
            this.gain = new GainChannelParams(1);
            this.delay = new DelayChannelParams();
            this.bEnableDELAY = false;
            this.bEnableGAIN = false;
        }
        /// <summary>
        /// Clamps delay_time to [-100, 100] and gain to [-72, 12] and returns true if either was
        /// changed. For example, a gain of 15 becomes 12 and the method returns true.
        /// </summary>
        public Boolean SetLimits()
        {
            Boolean bOut = false;
            if (this.delay.delay_time < -100)
            {
                this.delay.delay_time = -100;
                bOut = true;
            }
            if (this.delay.delay_time > 100)
            {
                this.delay.delay_time = 100;
                bOut = true;
            }

            if (this.gain.gain < -72)
            {
                this.gain.gain = -72;
                bOut = true;
            }
            if (this.gain.gain > 12)
            {
                this.gain.gain = 12;
                bOut = true;
            }

            return bOut;
        }

        public void Copy(SpeakerBlockChannelParams src)
        {
            // gain and delay are copied into this record's own objects, unlike ResetOverlay, which
            // replaces them.
            this.gain.Copy(src.gain);
            this.delay.Copy(src.delay);
            this.speakerID = src.speakerID;
            this.speakerWay = src.speakerWay;
            this.name = src.name;
            this.bEnableDELAY = src.bEnableDELAY;
            this.bEnableGAIN = src.bEnableGAIN;
        }
    }
}
