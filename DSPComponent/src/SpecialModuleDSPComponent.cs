using System;
using System.IO;
using System.Runtime.InteropServices;
using CommonDefLibrary;

namespace DSPComponent
{
    /// <summary>
    /// The DSP routines that DSPWrapper calls over the unmanaged buffers it gets from kw and
    /// hands back to kv. Second-order sections are six values b0 b1 b2 a0 a1 a2 each (see
    /// FilterDesign). The FIR shaping routines (jg, jj, jh, jk) change the magnitude of the
    /// buffer's spectrum without changing its phase. The int status they return is 0 when done.
    /// </summary>
    internal static unsafe class SpecialModuleDSPComponent
    {
        // Memory: kw allocates size bytes of unmanaged memory, kv frees it (null is ignored).
        internal static void* kw(uint size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
        }

        internal static void kv(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        // Ascending in-place sorts (Shell sort).
        internal static void ht(int* v, int len) { Sort(v, len); }
        internal static void hu(uint* v, int len) { Sort(v, len); }
        internal static void hw(ulong* v, int len) { Sort(v, len); }
        internal static void hv(double* v, int len) { Sort(v, len); }

        static void Sort<T>(T* v, int len) where T : unmanaged, IComparable<T>
        {
            for (int gap = len / 2; gap > 0; gap /= 2)
                for (int i = gap; i < len; i++)
                {
                    T t = v[i];
                    int j = i;
                    for (; j >= gap && v[j - gap].CompareTo(t) > 0; j -= gap)
                        v[j] = v[j - gap];
                    v[j] = t;
                }
        }

        // Sum of the values.
        internal static int hx(int* v, int len)
        {
            int sum = 0;
            for (int i = 0; i < len; i++)
                sum += v[i];
            return sum;
        }

        // Magnitude normalisation factor: the largest absolute value, which scales the vector to
        // a peak of 1 when divided by.
        internal static double hy(double* v, int len)
        {
            double peak = 0.0;
            for (int i = 0; i < len; i++)
                peak = Math.Max(peak, Math.Abs(v[i]));
            return peak;
        }

        // Vector maths in the forms of the Intel IPP calls they are named after.
        internal static void ippsAdd_64f_I(double* src, double* srcDst, int len)
        {
            for (int i = 0; i < len; i++)
                srcDst[i] += src[i];
        }

        internal static void ippsMulC_64f_I(double val, double* srcDst, int len)
        {
            for (int i = 0; i < len; i++)
                srcDst[i] *= val;
        }

        internal static void ippsMulC_64f(double* src, double val, double* dst, int len)
        {
            for (int i = 0; i < len; i++)
                dst[i] = src[i] * val;
        }

        // FIR filtering: dst[n] = sum of fir[k] * src[n - k], the first len output samples.
        internal static void ia(double* src, int len, double* fir, int firlen, double* dst)
        {
            for (int n = 0; n < len; n++)
            {
                double acc = 0.0;
                for (int k = 0; k < firlen && k <= n; k++)
                    acc += fir[k] * src[n - k];
                dst[n] = acc;
            }
        }

        // Length of the anti-alias FIR for decimation by dec: the Kaiser estimate for 80 dB of
        // stop-band attenuation over a transition band of a tenth of the input rate divided by
        // dec, made odd; 1 (no filter) for dec 1.
        internal static int iw(int dec)
        {
            if (dec <= 1)
                return 1;
            return (int)Math.Ceiling((80.0 - 7.95) / (14.36 * 0.1 / dec)) | 1;
        }

        // Hexadecimal text to int; an optional 0x prefix is skipped and the first character that
        // is not a hex digit ends the number.
        internal static int ie(sbyte* str, int len)
        {
            int i = 0, val = 0;
            if (len >= 2 && str[0] == '0' && (str[1] == 'x' || str[1] == 'X'))
                i = 2;
            for (; i < len; i++)
            {
                int c = str[i], d;
                if (c >= '0' && c <= '9') d = c - '0';
                else if (c >= 'a' && c <= 'f') d = c - 'a' + 10;
                else if (c >= 'A' && c <= 'F') d = c - 'A' + 10;
                else break;
                val = val * 16 + d;
            }
            return val;
        }

        // Impulse-response check: 0 for a usable IR, -1 when it is silent, -2 when it holds a
        // value that is not finite.
        internal static int jn(double* ir, int len)
        {
            bool silent = true;
            for (int i = 0; i < len; i++)
            {
                if (double.IsNaN(ir[i]) || double.IsInfinity(ir[i]))
                    return -2;
                silent &= ir[i] == 0.0;
            }
            return silent ? -1 : 0;
        }

        // Post-filtering of an identified IR: 24 dB/oct Butterworth high-pass at freq_low and
        // low-pass at freq_high, in place; a frequency of 0 (or at Nyquist and above for the
        // low-pass) leaves that side open.
        internal static int jt(double* ir, int len, double freq_low, double freq_high, int SR)
        {
            double[] sos = new double[6 * 8];
            int n = Band(sos, freq_low, freq_high, SR);
            fixed (double* s = sos)
                Sos(ir, len, s, n);
            return 0;
        }

        // IR normalisation to a peak of 1; -1 for a silent IR.
        internal static int jm(double* ir, int len)
        {
            double peak = hy(ir, len);
            if (peak == 0.0)
                return -1;
            ippsMulC_64f_I(1.0 / peak, ir, len);
            return 0;
        }

        // Band-limits the FIR with the magnitude of 24 dB/oct Butterworth edges: shape 1 (HP) at
        // freq_low, 2 (LP) at freq_low, 3 (BP) from freq_low to freq_high; other shapes leave it.
        internal static int jg(int shape, double freq_low, double freq_high, int SR, double* FIR, int len)
        {
            double lo = shape == 1 || shape == 3 ? freq_low : 0.0;
            double hi = shape == 2 ? freq_low : shape == 3 ? freq_high : 0.0;
            double[] sos = new double[6 * 8];
            int n = Band(sos, lo, hi, SR);
            Shape(FIR, len, SR, f => FilterDesign.Response(sos, n, f, SR).Magnitude);
            return 0;
        }

        // Gain in dB over the band freq_low to freq_high of the FIR (0 leaves that side open, so
        // 0 and 0 apply the gain to the whole band).
        internal static int jj(double gain, double freq_low, double freq_high, int SR, double* FIR, int len)
        {
            double g = Math.Pow(10.0, gain / 20.0);
            Shape(FIR, len, SR, f => f >= freq_low && (freq_high <= 0.0 || f <= freq_high) ? g : 1.0);
            return 0;
        }

        // Shelving EQ of the FIR: gain_low (dB) below freq_low and gain_high above freq_high,
        // with the magnitudes of 12 dB shelving sections.
        internal static int jh(double gain_low, double freq_low, double gain_high, double freq_high, int SR, double* FIR, int len)
        {
            double[] sos = new double[12];
            double[] hs = new double[6];
            FilterDesign.Parametric(EQFilterType.ShelvingLP_12dB, freq_low, gain_low, 0.0, 0.0, 0.0, 0.0, sos, SR);
            FilterDesign.Parametric(EQFilterType.ShelvingHP_12dB, freq_high, gain_high, 0.0, 0.0, 0.0, 0.0, hs, SR);
            Array.Copy(hs, 0, sos, 6, 6);
            Shape(FIR, len, SR, f => FilterDesign.Response(sos, 2, f, SR).Magnitude);
            return 0;
        }

        // Block filtering by the percept output type in proc (PerceptFilterTypeMan): FIR types
        // convolve with the FIR taps, IIRCascade runs the nSez sections in series, IIRParallel
        // sums their outputs, FIRpIIRCombo runs the sections and then the FIR; NotUsed leaves
        // the block.
        internal static void jl(double* vect, int len, double* taps, int nSez, double* fir, int firlen, int proc)
        {
            PerceptFilterTypeMan type = (PerceptFilterTypeMan)proc;
            if (type == PerceptFilterTypeMan.IIRCascade || type == PerceptFilterTypeMan.FIRpIIRCombo)
                Sos(vect, len, taps, nSez);
            if (type == PerceptFilterTypeMan.IIRParallel)
            {
                double[] x = new double[len], sum = new double[len];
                for (int s = 0; s < nSez; s++)
                    fixed (double* px = x)
                    {
                        for (int i = 0; i < len; i++) px[i] = vect[i];
                        Sos(px, len, taps + 6 * s, 1);
                        for (int i = 0; i < len; i++) sum[i] += px[i];
                    }
                for (int i = 0; i < len; i++)
                    vect[i] = sum[i];
            }
            if (fir != null && (type == PerceptFilterTypeMan.LinPhFIR || type == PerceptFilterTypeMan.MinPhFIR
                || type == PerceptFilterTypeMan.MixedPhFIR || type == PerceptFilterTypeMan.FIRpIIRCombo))
            {
                double[] x = new double[len];
                for (int i = 0; i < len; i++)
                    x[i] = vect[i];
                fixed (double* px = x)
                    ia(px, len, fir, firlen, vect);
            }
        }

        // Microphone compensation: the IR's spectrum is divided by the microphone response
        // (micfreq in Hz, ascending, micmag in dB), interpolated over log frequency and held
        // beyond both ends.
        internal static void jk(double* micfreq, double* micmag, int nmic, double* ir, int len, int SR)
        {
            double[] fr = new double[nmic], mag = new double[nmic];
            for (int i = 0; i < nmic; i++)
            {
                fr[i] = micfreq[i];
                mag[i] = micmag[i];
            }
            Shape(ir, len, SR, f =>
            {
                double db = 0.0;
                if (nmic > 0)
                {
                    db = f <= fr[0] ? mag[0] : mag[nmic - 1];
                    for (int i = 1; i < nmic; i++)
                        if (f > fr[i - 1] && f <= fr[i])
                        {
                            db = mag[i - 1] + (mag[i] - mag[i - 1]) * Math.Log(f / fr[i - 1]) / Math.Log(fr[i] / fr[i - 1]);
                            break;
                        }
                }
                return Math.Pow(10.0, -db / 20.0);
            });
        }

        // Dry/wet mix: drywet (0 to 1) of the FIR plus the rest as a unit impulse delayed by
        // delay samples; -1 when the delay falls outside the FIR.
        internal static int ji(double drywet, int delay, double* FIR, int len)
        {
            if (delay < 0 || delay >= len)
                return -1;
            ippsMulC_64f_I(drywet, FIR, len);
            FIR[delay] += 1.0 - drywet;
            return 0;
        }

        // IIR filtering by nSez second-order sections, in place.
        internal static void jr(double* ir, int len, double* taps, int nSez) { Sos(ir, len, taps, nSez); }
        internal static void it(double* ir, int len, int nSez, double* taps) { Sos(ir, len, taps, nSez); }

        // Upmixer values from their device byte: the angle is a 256th of a full turn per step
        // (degrees), the speed is the byte in degrees per second.
        internal static double ic(byte dsp_val) { return dsp_val * 360.0 / 256.0; }
        internal static double id(byte dsp_val) { return dsp_val; }

        // Removable drives as a bit mask, bit 0 for drive A:.
        internal static uint ke()
        {
            uint mask = 0;
            foreach (DriveInfo d in DriveInfo.GetDrives())
                if (d.DriveType == DriveType.Removable && d.Name.Length >= 2 && d.Name[1] == ':' && char.IsLetter(d.Name[0]))
                    mask |= 1u << (char.ToUpperInvariant(d.Name[0]) - 'A');
            return mask;
        }

        // Direct form II transposed, section by section, normalised by each a0.
        static void Sos(double* x, int len, double* sos, int nSez)
        {
            for (int s = 0; s < nSez; s++)
            {
                double* c = sos + 6 * s;
                double b0 = c[0] / c[3], b1 = c[1] / c[3], b2 = c[2] / c[3], a1 = c[4] / c[3], a2 = c[5] / c[3];
                double z1 = 0.0, z2 = 0.0;
                for (int i = 0; i < len; i++)
                {
                    double y = b0 * x[i] + z1;
                    z1 = b1 * x[i] - a1 * y + z2;
                    z2 = b2 * x[i] - a2 * y;
                    x[i] = y;
                }
            }
        }

        // 24 dB/oct Butterworth edges: high-pass at lo when lo > 0, low-pass at hi when hi is
        // between 0 and Nyquist. Returns the section count.
        static int Band(double[] sos, double lo, double hi, int SR)
        {
            int n = 0;
            if (lo > 0.0)
                n = FilterDesign.Edge(sos, n, true, lo, XoverProt.Butterworth, 24, SR);
            if (hi > 0.0 && hi < SR / 2.0)
                n = FilterDesign.Edge(sos, n, false, hi, XoverProt.Butterworth, 24, SR);
            return n;
        }

        // Multiplies the spectrum of x (zero-padded to a power of two) by gain(f), f in Hz, and
        // keeps the first len samples; the shaping is circular, so what the zero-phase gain
        // spreads before the first sample lands at the end of the block.
        static void Shape(double* x, int len, int SR, Func<double, double> gain)
        {
            int n = 1;
            while (n < len)
                n <<= 1;
            double[] re = new double[n], im = new double[n];
            for (int i = 0; i < len; i++)
                re[i] = x[i];
            Fft(re, im, false);
            for (int k = 0; k <= n / 2; k++)
            {
                double g = gain((double)k * SR / n);
                re[k] *= g; im[k] *= g;
                if (k > 0 && k < n / 2)
                {
                    re[n - k] *= g; im[n - k] *= g;
                }
            }
            Fft(re, im, true);
            for (int i = 0; i < len; i++)
                x[i] = re[i] / n;
        }

        // In-place radix-2 FFT (unscaled; the inverse uses the positive exponent).
        static void Fft(double[] re, double[] im, bool inverse)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int size = 2; size <= n; size <<= 1)
            {
                double ang = (inverse ? 2.0 : -2.0) * Math.PI / size, wr = Math.Cos(ang), wi = Math.Sin(ang);
                for (int i = 0; i < n; i += size)
                {
                    double cr = 1.0, ci = 0.0;
                    for (int k = 0; k < size / 2; k++)
                    {
                        int a = i + k, b = a + size / 2;
                        double tr = re[b] * cr - im[b] * ci, ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                        double t = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = t;
                    }
                }
            }
        }
    }
}
