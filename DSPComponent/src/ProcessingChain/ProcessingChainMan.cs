/*
 * Holds the settings and results that ProcessingChainImpl.Processing reads and writes: filter
 * parameters per stage and channel, the routing maps between pins, crossovers and output channels,
 * and the curve slots that receive plotted responses. A caller fills ProcessingChainDataMan with
 * algo_params indexed [stage][channel], enables curves with the b* flags, chooses their slots with
 * the iData_* indices, and then calls Processing, which writes frequency and value pairs into
 * curve. OutputCurveDataMan.Copy duplicates one slot deeply. DisposeVect drops the block's array
 * references once the block is no longer needed.
 */
using CommonDefLibrary;
using System;


namespace DSPComponent.ProcessingChain
{
    /// <summary>
    /// One filter stage for one channel. Stage treats it as 1 when bBypass is set. Otherwise it
    /// multiplies the first nGain dB values of gain as linear factors, negates the result for
    /// bPhaseInv and, when taps is non-null, applies nSez sections of taps at the chain's sample
    /// rate. Example: gain {6.0}, nGain 1 and bPhaseInv give 10^(6/20) ≈ 1.995, then −1.995.
    /// </summary>
    public class AlgoDataMan
    {
        public bool      bBypass;
        /// <summary>
        /// Must not exceed gain.Length, since Stage reads gain[0] through gain[nGain-1]; with 0 the
        /// stage keeps unit gain before any taps are applied.
        /// </summary>
        public int      nGain;
        public double[] gain;
        public bool      bPhaseInv;
        /// <summary>
        /// Passed with taps to FilterDesign.Response; it has no effect while taps is null.
        /// </summary>
        public int      nSez;
        public double[] taps;

        /// <summary>
        /// With these defaults a stage contributes exactly 1 to the channel product.
        /// </summary>
        public AlgoDataMan()
        {
            bBypass   = false;
            nGain     = 0;
            gain      = null;
            bPhaseInv = false;
            nSez      = 0;
            taps      = null;
        }
    };

    /// <summary>
    /// One flag per source index, all false after construction, so nothing is routed until a flag
    /// is set.
    /// </summary>
    public class MixerMapMan
    {
        public bool[] input;

        public MixerMapMan(int nch)
        {
            input = new bool[nch];
        }
    };

    /// <summary>
    /// Processing's crossover sum adds the chain of every output channel ch whose output[ch] is
    /// true. It reads ch up to the chain's output module count, so output must be at least that
    /// long.
    /// </summary>
    public class XoverMapMan
    {
        public bool[] output;
        public int[] band_outch;

        public XoverMapMan(int nch)
        {
            output    = new bool[nch];
            band_outch = new int[nch];
        }
    };

    /// <summary>
    /// Processing picks an entry of the map array by curr_ch. The three maps inside an entry are
    /// sized independently, by pin count, input module count and output module count.
    /// </summary>
    public class PresetConnectionInfoMan
    {
        public MixerMapMan mixer;  // (IOPin x output channel)
        public MixerMapMan xo_in;  // (output channel x Xover Module)
        public XoverMapMan xo_out; // (Xover Module x output channel)
        public int pinout_split;                 // Pin-OUT Split Point

        public PresetConnectionInfoMan(int nPin, int nModIn, int nModOut)
        {
            mixer     = new MixerMapMan(nPin);   // (IOPin x output pin)
            xo_in     = new MixerMapMan(nModIn); // (output pin x Xover)
            xo_out    = new XoverMapMan(nModOut);// (Xover Module x output pin)
            pinout_split = -1;
        }
    };

    /// <summary>
    /// One plot slot. Curve stores n points as interleaved X (Hz) and Y pairs in points, so points
    /// holds at least 2 × len_curve floats. The grid is log-spaced from 20 Hz to min(20 kHz,
    /// SampleRate/2), and Curve marks the slot visible.
    /// </summary>
    public class OutputCurveDataMan
    {
        public float[]  points;
        /// <summary>
        /// Counts pairs, not floats. Curve keeps a value above 1 as the requested resolution; 0 or
        /// 1 falls back to 256 points.
        /// </summary>
        public int      len_curve;
        public bool     bVisible;
        public byte[]   plot_color;
        public byte[]   brush_color;
        public float    pen_width;
        public int      plot_style;
        public bool     bDashStyle;

        public double[] irout;
        public int      len_irout;

        public OutputCurveDataMan()
        {
            points    = null; len_curve = 0;
            bVisible  = false;
            plot_color = new byte[4]; brush_color = new byte[4];
            pen_width  = (float)1.0;

            plot_style = (int)CurveStyle.TC_LINE;
            bDashStyle = false;

            irout       = null;
            len_irout  = 0;
        }

        /// <summary>
        /// Deep copy, so the two slots share no arrays. src and both of its colour arrays must be
        /// non-null and hold at least four bytes. points and irout are copied at their full array
        /// length, not at len_curve or len_irout: a 512-float points array with len_curve 200
        /// copies all 512 floats.
        /// </summary>
        public void Copy(OutputCurveDataMan src)
        {
            len_curve = src.len_curve;
            bVisible  = src.bVisible;
            pen_width = src.pen_width;
            plot_style = src.plot_style;
            bDashStyle = src.bDashStyle;

            // Fresh arrays, so later edits to src's colours do not reach this slot.
            plot_color = new byte[4];
            brush_color = new byte[4];

            int i = 0;
            do
            {
                plot_color[i] = src.plot_color[i];
                brush_color[i] = src.brush_color[i];

                i++;
            }
            while (i < 4);

            if (src.points != null)
            {
                int ln = src.points.Length;
                points = new float[ln];

                i = 0;
                if (0 < ln)
                {
                    do
                    {
                        points[i] = src.points[i];

                        i++;
                    }
                    while (i < ln);
                }
            }
            else
                points = null;

            len_irout = src.len_irout;
            if (src.irout != null)
            {
                int ln = src.irout.Length;
                irout = new double[ln];
                i = 0;
                if (0 < ln)
                {
                    do
                    {
                        irout[i] = src.irout[i];

                        i++;
                    }
                    while (i < ln);
                }
            }
            else
                irout = null;
        }
    };

    /// <summary>
    /// Management of Processing Chain Data
    /// </summary>
    public class ProcessingChainDataMan
    {
        /// <summary>
        /// Sets the top of the curve grid: at 48000 it is min(20000, 24000) = 20000 Hz, and at
        /// 32000 it drops to 16000 Hz.
        /// </summary>
        public double                        SampleRate;

        public int                          num_inmod;
        public int                          num_outmod;
        public int                          num_pinin;

        public bool                         bGroup;
        public bool                         bCurve;
        public bool                         bSumAll;
        public bool                         bSumXO;

        public bool                         bPhaseCurve;
        public bool                         phaseView;
        public bool                         bFIRAlignment;
        public bool						    bWithDelay;

        public CommonDefLibrary.GenerateType    source_type;
        public double[]								source_params;

        public int                          curr_ch;
        /// <summary>
        /// Processing draws the single-stage curve only when this lies in 0..nAlgo-1, so the
        /// default -1, or any other out-of-range value, skips that curve.
        /// </summary>
        public int                          curr_idx;
        public int                           curr_tab;

        /// <summary>
        /// Number of stages multiplied per channel. algo_params needs at least nAlgo rows, and each
        /// row must be at least as long as the chain's output module count.
        /// </summary>
        public int                          nAlgo;
        public int[]                        algo_list;

        /// <summary>
        /// Indexed [stage][channel]; a null element acts as a unity stage.
        /// </summary>
        public AlgoDataMan[][] algo_params;

        public PresetConnectionInfoMan[] map;

        /// <summary>
        /// Slot indices into curve; Curve silently skips an index outside the array. All start at
        /// 0, so enabling several curves without distinct indices makes each one overwrite curve[0]
        /// in Processing's order, and the last enabled curve wins.
        /// </summary>
        public int iData_XOCurve;
        public int iData_ChannelCurve;
        public int iData_SumCurve;
        public int iData_SumCurvePhase;

        public int iData_CurrFilter;
        public int iData_Phase;

        public OutputCurveDataMan[] curve;

        public bool bDelayWarning;

        /// <summary>
        /// No curve flag is set by default, so Processing writes nothing until the caller enables
        /// one.
        /// </summary>
        public ProcessingChainDataMan()
        {
            bGroup  = false;
            bCurve = false;
            bSumAll = false;
            bSumXO = false;
            bPhaseCurve = false;
            phaseView = false;
            bFIRAlignment = false;
            bWithDelay = false;

            SampleRate = 48000.0;

            num_inmod = 0;
            num_outmod = 0;
            num_pinin = 0;

            source_type = CommonDefLibrary.GenerateType.WhiteNoise;
            source_params = null;

            map         = null;

            curr_idx   = -1;
            curr_ch    = 0;
            curr_tab   = 0;

            nAlgo      = 0;

            algo_list = null;
            algo_params = null;

            iData_XOCurve = 0;
            iData_ChannelCurve = 0;
            iData_SumCurve = 0;
            iData_SumCurvePhase = 0;

            iData_Phase     = 0;
            iData_CurrFilter     = 0;

            curve    = null;
        }

        /// <summary>
        /// Free managed data vector
        /// </summary>
        public void DisposeVect()
        {
            // Only references are dropped; scalars such as nAlgo keep their values. algo_params
            // must therefore be refilled, or nAlgo set to 0, before the next Processing call.
            if (algo_list != null)
                algo_list = null;

            if (source_params != null)
                source_params = null;

            // The inner loops dereference each algo_params[n][m], curve[n] and map[n], so every
            // non-null row must hold only non-null entries when this runs.
            if (algo_params != null)
            {
                if (algo_params.Length > 0)
                {
                    for (int n = 0; n < algo_params.Length; n++)
                    {
                        if (algo_params[n] != null)
                        {
                            if (algo_params[n].Length > 0)
                            {
                                for (int m = 0; m < algo_params[n].Length; m++)
                                {
                                    if(algo_params[n][m].gain != null)
                                    {
                                        algo_params[n][m].gain = null;
                                        algo_params[n][m].gain = null;
                                    }
                                    if (algo_params[n][m].taps != null)
                                    {
                                        algo_params[n][m].taps = null;
                                        algo_params[n][m].taps = null;
                                    }
                                }
                            }

                            algo_params[n] = null;
                            algo_params[n]   = null;
                        }
                    }
                }
                algo_params = null;
            }

            if (curve != null)
            {
                if(curve.Length > 0)
                {
                    for(int n=0; n < curve.Length; n++)
                    {
                        if (curve[n].points != null)
                        {
                            curve[n].points = null;
                            curve[n].points = null;
                        }

                        if (curve[n].irout != null)
                        {
                            curve[n].irout = null;
                            curve[n].irout = null;
                        }

                        if (curve[n].plot_color != null)
                        {
                            curve[n].plot_color = null;
                            curve[n].plot_color = null;
                        }

                        if (curve[n].brush_color != null)
                        {
                            curve[n].brush_color = null;
                            curve[n].brush_color = null;
                        }
                    }
                }
                // With curve null, Curve returns at once, so a later Processing call writes no
                // points.
                curve = null;
            }

            if (map != null)
            {
                if (map.Length > 0)
                {
                    for (int n = 0; n < map.Length; n++)
                    {
                        if (map[n].mixer != null)
                        {
                            if(map[n].mixer.input != null)
                            {
                                map[n].mixer.input = null;
                                map[n].mixer.input = null;
                            }
                            if (map[n].mixer as IDisposable != null)
                            {
                                (map[n].mixer as IDisposable).Dispose();
                            }
                            map[n].mixer = null;
                        }
                        if (map[n].xo_in != null)
                        {
                            if (map[n].xo_in.input != null)
                            {
                                map[n].xo_in.input = null;
                                map[n].xo_in.input = null;
                            }
                            if (map[n].xo_in as IDisposable != null)
                            {
                                (map[n].xo_in as IDisposable).Dispose();
                            }
                            map[n].xo_in = null;
                        }
                        if (map[n].xo_out != null)
                        {
                            if (map[n].xo_out.output != null)
                            {
                                map[n].xo_out.output = null;
                                map[n].xo_out.output = null;
                            }
                            if (map[n].xo_out.band_outch != null)
                            {
                                map[n].xo_out.band_outch = null;
                                map[n].xo_out.band_outch = null;
                            }
                            if (map[n].xo_out as IDisposable != null)
                            {
                                (map[n].xo_out as IDisposable).Dispose();
                            }
                            map[n].xo_out = null;
                        }
                    }
                }
                map = null;
            }
        }
    };
}
