/*
 * Drives the DSP routines through DSPWrapper and checks them by their numbers: sorting, vector
 * sums and arithmetic, hex parsing, FIR convolution, filter design, the asynchronous FIR design
 * job, the processing chain's curves, impulse-response helpers and log-entry parsing. Filter
 * designs are judged by GainDb, which runs a unit sine through the designed six-coefficient
 * sections at 48 kHz and measures its level. The design job and the processing chain live behind
 * handles from a Create call, are used across several calls and are released with the matching
 * Dispose call.
 */
using System;
using System.Diagnostics;
using CommonDefLibrary;
using DSPComponent;
using DSPComponent.DesignFIRProcessing;
using DSPComponent.ProcessingChain;
using Xunit;

namespace veltaVik.Tests
{
    public class DSPTests
    {
        /// <summary>
        /// Sample rate for every design and for GainDb, so one second is 48000 samples.
        /// </summary>
        const double SR = 48000.0;

        // Level in dB of a unit sine at f after the sections, from its RMS over the second half
        // of one second (a whole number of periods for the frequencies used).
        static double GainDb(float[] taps, int nSez, double f)
        {
            // One second of signal, so a whole-hertz frequency f fills exactly f periods.
            int n = (int)SR;
            double[] x = new double[n];
            for (int i = 0; i < n; i++)
                x[i] = Math.Sin(2 * Math.PI * f * i / SR);
            // GainDb reads the result back from x itself, so it relies on the sections' output
            // replacing the input.
            DSPWrapper.IIRFilter_Wrapper(x, n, taps, nSez);
            double acc = 0;
            // Only the second half is measured, after the filter's start-up transient has gone; at
            // 1000 Hz that is 24000 samples, or 500 whole periods.
            for (int i = n / 2; i < n; i++)
                acc += x[i] * x[i];
            // A unit sine has mean square 0.5, so 2 * acc / (n / 2) is the squared amplitude: an
            // untouched sine gives 0 dB, and amplitude 2 gives 6.02 dB.
            return 20 * Math.Log10(Math.Sqrt(2 * acc / (n / 2)));
        }

        static float[] ToFloat(double[] d)
        {
            // The designs fill double arrays while GainDb takes float taps, so the taps are
            // narrowed before measuring.
            return Array.ConvertAll(d, v => (float)v);
        }

        [Fact]
        public void SortsAscendingOnlyTheGivenLength()
        {
            int[] a = { 5, -2, 9, 0 };
            // Only the first three entries are sorted: 5, -2, 9 become -2, 5, 9, and the 0 at
            // index 3 stays put.
            DSPWrapper.SortAscend_32s_Wrapper(a, 3);
            Assert.Equal(new[] { -2, 5, 9, 0 }, a);
            double[] d = { 3.5, -1, 2, 0.25 };
            DSPWrapper.SortAscend_64f_Wrapper(d, d.Length);
            Assert.Equal(new[] { -1, 0.25, 2, 3.5 }, d);
        }

        [Fact]
        public void SumsAndVectorMaths()
        {
            Assert.Equal(2, DSPWrapper.SumVect_Wrapper(new[] { true, false, true }, 3));
            // Characters add as their codes: 65 + 66 = 131.
            Assert.Equal(131, DSPWrapper.SumVect_Wrapper(new[] { 'A', 'B' }, 2));
            // A length greater than the array gives 0, not 3.
            Assert.Equal(0, DSPWrapper.SumVect_Wrapper(new[] { 1, 2 }, 3));
            // The result is the largest magnitude, |-4| = 4.
            Assert.Equal(4.0, DSPWrapper.GetMagNormalization_Wrapper(new[] { 1.0, -4.0, 2.0 }, 3));
            double[] sd = { 10, 20 };
            // Adds the first vector into the second in place: {10, 20} + {1, 2} = {11, 22}.
            DSPWrapper.Add_64f_I_Wrapper(new double[] { 1, 2 }, sd, 2);
            Assert.Equal(new double[] { 11, 22 }, sd);
            DSPWrapper.MulC_64f_I_Wrapper(0.5, sd, 2);
            Assert.Equal(new double[] { 5.5, 11 }, sd);
            // The non-in-place form overwrites sd with {1, 2} * 3, discarding its old content.
            DSPWrapper.MulC_64f_Wrapper(new double[] { 1, 2 }, 3, sd, 2);
            Assert.Equal(new double[] { 3, 6 }, sd);
        }

        [Fact]
        public void HexTextToInt()
        {
            // Hex digits are read in either case: "1A2f" gives 0x1A2F = 6703.
            Assert.Equal(0x1A2F, DSPWrapper.HEX2INT_Wrapper("1A2f".ToCharArray(), 4));
            // A 0x prefix is accepted and ";1" after the digits is not taken in, so the result is
            // 0xff = 255.
            Assert.Equal(0xFF, DSPWrapper.HEX2INT_Wrapper("0xff;1".ToCharArray(), 6));
        }

        [Fact]
        public void FirOnAnImpulseGivesItsTaps()
        {
            double[] fir = { 0.5, 0.25, -0.125 };
            double[] src = new double[6], dst = new double[6];
            // A unit impulse at index 2 makes the output the taps delayed by two samples, with
            // zeros around them.
            src[2] = 1.0;
            DSPWrapper.FIR_64f_Wrapper(src, 6, fir, 3, dst);
            Assert.Equal(new[] { 0, 0, 0.5, 0.25, -0.125, 0 }, dst);
        }

        [Fact]
        public void ParametricSectionsHaveTheirGainAtTheCentreFrequency()
        {
            double[] taps = new double[6];
            // One section (six coefficients) for a 6 dB bell at 1000 Hz.
            DSPWrapper.DesignParametric_Wrapper(EQFilterType.Bell_Buttw, 1000, 6, 1.4, 1, 0, 0, taps, SR);
            // Full 6 dB at the centre, and flat at 50 Hz, far below it.
            Assert.Equal(6.0, GainDb(ToFloat(taps), 1, 1000), 1);
            Assert.Equal(0.0, GainDb(ToFloat(taps), 1, 50), 1);
            // A 12 dB shelf has half its gain at its frequency and all of it far below.
            DSPWrapper.DesignParametric_Wrapper(EQFilterType.ShelvingLP_12dB, 1000, 6, 0, 0, 0, 0, taps, SR);
            Assert.Equal(3.0, GainDb(ToFloat(taps), 1, 1000), 1);
            Assert.Equal(6.0, GainDb(ToFloat(taps), 1, 20), 1);
            DSPWrapper.DesignParametric_Wrapper(EQFilterType.Notch, 1000, 0, 2, 0, 0, 0, taps, SR);
            // The notch must cut its centre frequency by more than 40 dB.
            Assert.True(GainDb(ToFloat(taps), 1, 1000) < -40);
        }

        [Fact]
        public void CrossoverEdgesSitAtMinus3AndMinus6dB()
        {
            // Room for eight six-coefficient sections, the number the band-pass design below
            // returns.
            float[] lp = new float[6 * 8], hp = new float[6 * 8];
            int nSez = 0;
            DSPWrapper.DesignXOVERFilter_Wrapper(FilterShape.LP, 1000, XoverProt.Butterworth, 24, 0, XoverProt.Butterworth, 24, false, ref nSez, lp, SR);
            // A 24 dB/octave Butterworth low-pass comes back as two sections.
            Assert.Equal(2, nSez);
            Assert.Equal(-3.01, GainDb(lp, nSez, 1000), 1);
            // One octave above the cut-off the level is about -24 dB, the slope asked for.
            Assert.Equal(-24.0, GainDb(lp, nSez, 2000), 0);
            DSPWrapper.DesignIIRFilter_Wrapper(FilterShape.LP, 1000, XoverProt.Bessel, 24, 0, XoverProt.Bessel, 24, false, ref nSez, lp, SR);
            Assert.Equal(-3.01, GainDb(lp, nSez, 1000), 1);

            DSPWrapper.DesignXOVERFilter_Wrapper(FilterShape.LP, 1000, XoverProt.Linkwitz, 24, 0, XoverProt.Linkwitz, 24, false, ref nSez, lp, SR);
            int nHp = 0;
            // The high-pass gets its 1000 Hz edge from the second frequency and type,
            // Linkwitz-Riley at 24 dB, while the first frequency is 0.
            DSPWrapper.DesignXOVERFilter_Wrapper(FilterShape.HP, 0, XoverProt.Bessel, 6, 1000, XoverProt.Linkwitz, 24, false, ref nHp, hp, SR);
            Assert.Equal(2, nSez);
            // Linkwitz-Riley edges sit at -6.02 dB, half amplitude, so each output gives 0.5 at
            // the crossover.
            Assert.Equal(-6.02, GainDb(lp, nSez, 1000), 1);
            Assert.Equal(-6.02, GainDb(hp, nHp, 1000), 1);
            // The Linkwitz-Riley outputs sum to a flat all-pass.
            double[] a = new double[48000], b = new double[48000];
            for (int i = 0; i < a.Length; i++)
                a[i] = b[i] = Math.Sin(2 * Math.PI * 1000 * i / SR);
            // a and b start identical and are each processed in place with their own section count
            // and taps.
            DSPWrapper.ProcessWithXover_Wrapper(a, nSez, lp);
            DSPWrapper.ProcessWithXover_Wrapper(b, nHp, hp);
            double peak = 0;
            // The peak of the sum is taken over the second half, past the transient; a flat
            // all-pass keeps amplitude 1.
            for (int i = 24000; i < a.Length; i++)
                peak = Math.Max(peak, Math.Abs(a[i] + b[i]));
            Assert.Equal(1.0, peak, 2);

            DSPWrapper.DesignXOVERFilter_Wrapper(FilterShape.BP, 500, XoverProt.Linkwitz, 48, 4000, XoverProt.Linkwitz, 48, true, ref nSez, lp, SR);
            // Eight sections, for 48 dB/octave on both edges, fill the 6 * 8 buffer exactly.
            Assert.Equal(8, nSez);
            Assert.Equal(-6.02, GainDb(lp, nSez, 500), 1);
            Assert.Equal(-6.02, GainDb(lp, nSez, 4000), 1);
            // With the boolean argument true, the first coefficient is expected to be negative;
            // only its sign is checked.
            Assert.True(lp[0] < 0);
        }

        [Fact]
        public void VirtualBassFiltersSplitAtTheirFrequencies()
        {
            // taps holds two sets of up to four six-coefficient sections, and display holds one
            // set of four.
            double[] taps = new double[6 * 2 * 4], display = new double[6 * 4];
            int nLspk = 0, nTimbr = 0;
            DSPWrapper.DesignVBFilter_Wrapper(100, 18, 250, 18, ref nLspk, ref nTimbr, taps, display, SR);
            Assert.Equal(2, nLspk);
            Assert.Equal(4, nTimbr);
            // The first nLspk sections measure -3.01 dB at 100 Hz.
            Assert.Equal(-3.01, GainDb(ToFloat(taps), nLspk, 100), 1);
            // display[0] equals taps[24], the first value after four sections, so display starts
            // with the second set in taps.
            Assert.Equal(taps[6 * 4], display[0]);
        }

        [Fact]
        public void FirDesignJobReturnsSymmetricTapsOfTheAskedLength()
        {
            // The design runs behind this handle and is polled with DesignFIRProcessing_IsDone
            // until it reports done.
            ProcessingDesignFIRImpl h = DSPWrapper.CreateDesignFIRProcessing();
            float[] taps = new float[1024];
            int err = 0, decf = 0, len = 0;
            // Each not-done poll must report WaitThreadDone in err; after 10 s the wait returns
            // false so the test fails.
            Func<bool> wait = () =>
            {
                Stopwatch sw = Stopwatch.StartNew();
                while (!DSPWrapper.DesignFIRProcessing_IsDone(h, ref err, ref decf, ref len, taps))
                {
                    Assert.Equal((int)FIRFilterError.WaitThreadDone, err);
                    if (sw.ElapsedMilliseconds > 10000) return false;
                }
                return true;
            };
            DSPWrapper.DesignFIRProcessing_Wrapper(h, FilterShape.LP, 255, 1024, 1000, 1200, 2.0, 48000);
            Assert.True(wait());
            Assert.Equal(0, err);
            // 255 taps fit within the 1024 maximum, so there is no decimation: factor 1 and the
            // length asked for.
            Assert.Equal(1, decf);
            Assert.Equal(255, len);
            double sum = 0;
            for (int i = 0; i < len; i++)
            {
                // The taps are symmetric, tap i equal to tap len - 1 - i.
                Assert.Equal(taps[i], taps[len - 1 - i]);
                sum += taps[i];
            }
            // The taps sum to 1, a gain of one at DC.
            Assert.Equal(1.0, sum, 4);

            // A long low-pass is designed at a decimated rate to fit the maximum length.
            DSPWrapper.DesignFIRProcessing_Wrapper(h, FilterShape.LP, 4096, 1024, 100, 150, 2.0, 48000);
            Assert.True(wait());
            // 4096 taps against a 1024 maximum gives a decimation factor of 4 and 4096 / 4 = 1024
            // taps.
            Assert.Equal(4, decf);
            Assert.Equal(1024, len);

            DSPWrapper.DesignFIRProcessing_Wrapper(h, FilterShape.HP, 256, 1024, 1000, 24000, 2.0, 48000);
            Assert.True(wait());
            // An edge at 24000 Hz, half the 48000 Hz rate, is rejected with FreqTooHigh.
            Assert.Equal((int)FIRFilterError.FreqTooHigh, err);
            DSPWrapper.DisposeDesignFIRProcessing(h);
        }

        [Fact]
        public void ProcessingChainComputesChannelAndSumCurves()
        {
            ProcessingChainImpl h = DSPWrapper.CreateProcessingChain();
            DSPWrapper.ProcessingChain_InitAllocVect(GraphEngineMan.SciChart, h, 1, 2);
            double[] bell = new double[6];
            DSPWrapper.DesignParametric_Wrapper(EQFilterType.Bell_Buttw, 1000, 6, 1, 1, 0, 0, bell, SR);
            ProcessingChainDataMan data = new ProcessingChainDataMan();
            // Two stages, each holding one AlgoDataMan per channel for two channels.
            data.nAlgo = 2;
            data.algo_params = new AlgoDataMan[2][];
            for (int a = 0; a < 2; a++)
                data.algo_params[a] = new[] { new AlgoDataMan(), new AlgoDataMan() };
            // Stage 0 gives both channels a single gain of 6 dB.
            data.algo_params[0][0].nGain = data.algo_params[0][1].nGain = 1;
            data.algo_params[0][0].gain = data.algo_params[0][1].gain = new double[] { 6 };
            // Stage 1 puts the 6 dB bell on channel 0 and bypasses it on channel 1.
            data.algo_params[1][0].nSez = 1;
            data.algo_params[1][0].taps = bell;
            data.algo_params[1][1].bBypass = true;
            data.curve = new OutputCurveDataMan[2];
            data.bCurve = true;
            data.bSumAll = true;
            // Curves are requested, and the sum of all channels goes to curve index 1.
            data.iData_SumCurve = 1;
            DSPWrapper.ProcessingChain_Wrapper(h, data);

            OutputCurveDataMan c = data.curve[0];
            // 256 points stored as frequency and level pairs, from 20 Hz at points[0] to 20000 Hz
            // at points[510].
            Assert.Equal(256, c.len_curve);
            Assert.Equal(20f, c.points[0], 3);
            Assert.Equal(20000f, c.points[2 * 255], 0);
            double peak = double.MinValue;
            for (int i = 0; i < c.len_curve; i++)
                peak = Math.Max(peak, c.points[2 * i + 1]);
            // At 20 Hz channel 0 has only the 6 dB gain; at the bell's centre the bell adds its
            // own 6 dB, so the peak is 12 dB.
            Assert.Equal(6.0, c.points[1], 1);
            Assert.Equal(12.0, peak, 1);
            // Both channels have 6 dB at 20 Hz, so their sum has twice the amplitude.
            Assert.Equal(12.04, data.curve[1].points[1], 1);
            DSPWrapper.DisposeProcessingChain(h);
        }

        [Fact]
        public void ImpulseResponseRoutines()
        {
            double[] ir = { 0.5, -2, 1 };
            // Normalising divides by the largest magnitude, 2, and returns 0.
            Assert.Equal(0, DSPWrapper.Percept_NormalizeIR_Wrapper(ir, 3));
            Assert.Equal(new[] { 0.25, -1, 0.5 }, ir);
            Assert.Equal(0, DSPWrapper.Percept_CheckIR_Wrapper(ir, 3));
            // All zeros is reported as -1, and a NaN as -2.
            Assert.Equal(-1, DSPWrapper.Percept_CheckIR_Wrapper(new double[3], 3));
            Assert.Equal(-2, DSPWrapper.Percept_CheckIR_Wrapper(new[] { 0, double.NaN }, 2));

            // A microphone reading 3 dB low everywhere is compensated by 3 dB of gain.
            double[] meas = { 1, 0.5, -0.25, 0 };
            // A two-point calibration at 20 Hz and 20 kHz, both -3 dB, applied to a four-sample
            // measurement.
            DSPWrapper.Percept_MicComp_Wrapper(new double[] { 20, 20000 }, new double[] { -3, -3 }, 2, meas, 4, 48000);
            // 3 dB is an amplitude factor of 10^(3/20), about 1.413, expected on every sample.
            double g = Math.Pow(10, 3 / 20.0);
            for (int i = 0; i < 4; i++)
                Assert.Equal(new[] { 1, 0.5, -0.25, 0 }[i] * g, meas[i], 9);

            double[] fir = { 1, 1, 1, 1 };
            // With 0.25 and 2, every tap but index 2 is scaled to 0.25 while tap 2 keeps 1, and
            // the call returns 0.
            Assert.Equal(0, DSPWrapper.Percept_DryWet_Wrapper(0.25, 2, fir, 4));
            Assert.Equal(new[] { 0.25, 0.25, 1, 0.25 }, fir);
        }

        [Fact]
        public void ParseLogDataReadsIdValueAndDeviceTime()
        {
            DateTime t = new DateTime(2024, 3, 5, 6, 7, 8, DateTimeKind.Utc);
            // Device time is NTP seconds since 1 January 1900 UTC, held in 32 bits.
            uint ntp = (uint)(t - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            byte[] entry = new byte[16];
            // The id is little-endian in bytes 0 and 1: 0x03 + 0x02 * 256 = 0x0203. Byte 2 holds
            // the value 7.
            entry[0] = 0x03; entry[1] = 0x02; entry[2] = 7;
            // The NTP seconds fill bytes 4 to 7 in the machine's byte order.
            BitConverter.GetBytes(ntp).CopyTo(entry, 4);
            int id = 0, value = 0;
            NtpTimeMan time = new NtpTimeMan();
            DSPWrapper.ParseLogData_Wrapper(entry, ref id, ref value, time);
            Assert.Equal(0x0203, id);
            Assert.Equal(7, value);
            Assert.Equal(new[] { 2024, 3, 5, 6, 7, 8 }, new[] { (int)time.year, time.month, time.day, time.hour, time.min, time.sec });
        }
    }
}
