using System;
using System.Collections.Generic;
using System.Numerics;
using CommonDefLibrary;

namespace DSPComponent
{
    /// <summary>
    /// Filter designs behind the DSPWrapper design members, the percept routines and the
    /// processing jobs. An IIR filter is a cascade of second-order sections laid out as the
    /// callers lay out their taps: six coefficients b0 b1 b2 a0 a1 a2 per section, a0 = 1, for
    /// H(z) = (b0 + b1 z^-1 + b2 z^-2) / (a0 + a1 z^-1 + a2 z^-2). Each section is an analog
    /// prototype normalised to 1 rad/s taken through the bilinear transform prewarped at the
    /// filter's frequency, so the analog response at the corner lands exactly on that frequency.
    /// </summary>
    internal static class FilterDesign
    {
        // Upper-half-plane poles (re, im) of the Bessel low-pass prototypes of order 1 to 8,
        // normalised to -3 dB at 1 rad/s; im = 0 is the real pole of an odd order.
        static readonly double[][] BesselPoles =
        {
            new double[] { -1.00000, 0.0 },
            new double[] { -1.10160, 0.63601 },
            new double[] { -1.04741, 0.99926, -1.32268, 0.0 },
            new double[] { -0.99521, 1.25711, -1.37007, 0.41025 },
            new double[] { -0.95768, 1.47112, -1.38088, 0.71791, -1.50232, 0.0 },
            new double[] { -0.93066, 1.66186, -1.38186, 0.97147, -1.57149, 0.32090 },
            new double[] { -0.90987, 1.83645, -1.37890, 1.19157, -1.61204, 0.58924, -1.68437, 0.0 },
            new double[] { -0.89287, 1.99833, -1.37384, 1.38836, -1.63694, 0.82280, -1.75741, 0.27287 },
        };

        /// <summary>
        /// Writes at section n the bilinear transform of the normalised analog section
        /// H(s) = (b2 s^2 + b1 s + b0) / (a2 s^2 + a1 s + a0), with K = tan(pi f / SR) for the
        /// frequency f the section is normalised to; a2 = b2 = 0 gives a first-order section.
        /// Returns the next section index, or n when sos has no room left.
        /// </summary>
        internal static int Section(double[] sos, int n, double K, double b2, double b1, double b0, double a2, double a1, double a0)
        {
            if (6 * n + 6 > sos.Length)
                return n;
            double[] c;
            if (a2 == 0.0 && b2 == 0.0)
                c = new double[] { b1 + b0 * K, b0 * K - b1, 0.0, a1 + a0 * K, a0 * K - a1, 0.0 };
            else
            {
                double K2 = K * K;
                c = new double[] { b2 + b1 * K + b0 * K2, 2.0 * (b0 * K2 - b2), b2 - b1 * K + b0 * K2,
                                   a2 + a1 * K + a0 * K2, 2.0 * (a0 * K2 - a2), a2 - a1 * K + a0 * K2 };
            }
            for (int i = 0; i < 6; i++)
                sos[6 * n + i] = c[i] / c[3];
            return n + 1;
        }

        /// <summary>
        /// Writes the plain section b0 / 1 at section n: 1 passes the signal, 0 mutes it.
        /// </summary>
        static int Gain(double[] sos, int n, double b0)
        {
            if (6 * n + 6 > sos.Length)
                return n;
            Array.Clear(sos, 6 * n, 6);
            sos[6 * n] = b0;
            sos[6 * n + 3] = 1.0;
            return n + 1;
        }

        /// <summary>
        /// Sections (w, Q) of the low-pass prototype of the given order; Q = 0 marks a first-order
        /// section w / (s + w). A Linkwitz-Riley prototype of even order is the Butterworth of half
        /// the order squared (its two first-order sections join into one with Q 0.5); an odd order
        /// has no Linkwitz-Riley form and takes the Butterworth.
        /// </summary>
        static List<double> Prototype(XoverProt prot, int order)
        {
            List<double> s = new List<double>();
            if (prot == XoverProt.Linkwitz && order % 2 == 0)
            {
                List<double> half = Prototype(XoverProt.Butterworth, order / 2);
                for (int i = 0; i < half.Count; i += 2)
                {
                    if (half[i + 1] == 0.0)
                        s.AddRange(new double[] { half[i], 0.5 });
                    else
                        s.AddRange(new double[] { half[i], half[i + 1], half[i], half[i + 1] });
                }
            }
            else if (prot == XoverProt.Bessel && order >= 1)
            {
                double[] p = BesselPoles[order - 1];
                for (int i = 0; i < p.Length; i += 2)
                {
                    double w = Math.Sqrt(p[i] * p[i] + p[i + 1] * p[i + 1]);
                    s.AddRange(new double[] { w, p[i + 1] == 0.0 ? 0.0 : w / (-2.0 * p[i]) });
                }
            }
            else
            {
                for (int k = 1; k <= order / 2; k++)
                    s.AddRange(new double[] { 1.0, 1.0 / (2.0 * Math.Sin(Math.PI * (2 * k - 1) / (2.0 * order))) });
                if (order % 2 == 1)
                    s.AddRange(new double[] { 1.0, 0.0 });
            }
            return s;
        }

        /// <summary>
        /// Appends from section n a high-pass (or low-pass) edge at f with the prototype and slope
        /// given (dB/oct, 6 per order, at most 48) and returns the next section index. A slope
        /// under 6 adds nothing.
        /// </summary>
        internal static int Edge(double[] sos, int n, bool highpass, double f, XoverProt prot, int slope, double SR)
        {
            double K = Math.Tan(Math.PI * f / SR);
            List<double> p = Prototype(prot, Math.Min(slope / 6, 8));
            for (int i = 0; i < p.Count; i += 2)
            {
                double w = p[i], Q = p[i + 1];
                if (Q == 0.0)
                    n = highpass ? Section(sos, n, K, 0, 1, 0, 0, 1, 1 / w) : Section(sos, n, K, 0, 0, w, 0, 1, w);
                else
                    n = highpass ? Section(sos, n, K, 1, 0, 0, 1, 1 / (w * Q), 1 / (w * w)) : Section(sos, n, K, 0, 0, w * w, 1, w / Q, w * w);
            }
            return n;
        }

        /// <summary>
        /// Crossover and IIR band design. LP puts its edge at freq1 with slope1 and prot1, HP at
        /// freq2 with slope2 and prot2, as the bands hold them (an HP band counts its sections from
        /// slope2, the device messages carry an LP's prot1 and an HP's prot2); BP puts the
        /// high-pass edge at freq1 (slope1, prot1) and
        /// the low-pass edge at freq2 (slope2, prot2); AP is the all-pass the crossover at freq1
        /// sums to (for Linkwitz-Riley the Butterworth of half the order, otherwise the prototype's
        /// own poles); NO passes the signal and Mute silences it with one section. phase_inv
        /// negates the first section. Returns the number of sections written.
        /// </summary>
        internal static int Crossover(FilterShape shape, double freq1, XoverProt prot1, int slope1, double freq2, XoverProt prot2, int slope2, bool phase_inv, double[] sos, double SR)
        {
            int n = 0;
            switch (shape)
            {
                case FilterShape.HP:
                    n = Edge(sos, n, true, freq2, prot2, slope2, SR);
                    break;
                case FilterShape.LP:
                    n = Edge(sos, n, false, freq1, prot1, slope1, SR);
                    break;
                case FilterShape.BP:
                    n = Edge(sos, n, true, freq1, prot1, slope1, SR);
                    n = Edge(sos, n, false, freq2, prot2, slope2, SR);
                    break;
                case FilterShape.AP:
                    {
                        int order = Math.Min(slope1 / 6, 8);
                        List<double> p = prot1 == XoverProt.Linkwitz && order % 2 == 0 ? Prototype(XoverProt.Butterworth, order / 2) : Prototype(prot1, order);
                        double K = Math.Tan(Math.PI * freq1 / SR);
                        for (int i = 0; i < p.Count; i += 2)
                        {
                            double w = p[i], Q = p[i + 1];
                            n = Q == 0.0 ? Section(sos, n, K, 0, 1, -w, 0, 1, w) : Section(sos, n, K, 1, -w / Q, w * w, 1, w / Q, w * w);
                        }
                    }
                    break;
                case FilterShape.Mute:
                    n = Gain(sos, n, 0.0);
                    break;
            }
            if (n == 0)
                n = Gain(sos, n, 1.0);
            if (phase_inv)
                for (int i = 0; i < 3; i++)
                    sos[i] = -sos[i];
            return n;
        }

        /// <summary>
        /// One section of parametric EQ at freq (RBJ cookbook forms): gain in dB for the bells and
        /// shelves, Q for the bells, resonant and band filters and the VariQ shelves (the 12 dB
        /// shelves and the Butterworth 12 dB passes use Q = 0.7071), ripple in dB for the Chebyshev
        /// passes (the Chebyshev bell and band-pass take the Butterworth section). AllPass_180 puts
        /// -180 degrees at freq; AllPass_angle takes its phase in degrees in gain and moves the
        /// all-pass of that Q so its phase at freq is minus that angle. LinkwitzTransform moves the
        /// speaker resonance freq2 with Q2 to freq with Q. Custom and any other type pass the
        /// signal.
        /// </summary>
        internal static void Parametric(EQFilterType type, double freq, double gain, double Q, double ripple, double freq2, double Q2, double[] sos, double SR)
        {
            double K = Math.Tan(Math.PI * freq / SR);
            double A = Math.Pow(10.0, gain / 40.0), sA = Math.Sqrt(A), Qb = Math.Sqrt(0.5);
            double eps = Math.Sqrt(Math.Pow(10.0, ripple / 10.0) - 1.0);
            // Second-order Chebyshev I pole: w, Q and the gain that puts the ripple peaks at 0 dB.
            double v = Math.Log(1.0 / eps + Math.Sqrt(1.0 / (eps * eps) + 1.0)) / 2.0;
            double re = Math.Sinh(v) * Math.Sin(Math.PI / 4.0), im = Math.Cosh(v) * Math.Cos(Math.PI / 4.0);
            double wc = Math.Sqrt(re * re + im * im), Qc = wc / (2.0 * re), gc = 1.0 / Math.Sqrt(1.0 + eps * eps);
            switch (type)
            {
                case EQFilterType.Bell_Buttw:
                case EQFilterType.Bell_Cheb1:
                case EQFilterType.BristowJohnson:
                    Section(sos, 0, K, 1, A / Q, 1, 1, 1 / (A * Q), 1);
                    break;
                case EQFilterType.ShelvingLP_6dB:
                    Section(sos, 0, K, 0, 1, A, 0, 1, 1 / A);
                    break;
                case EQFilterType.ShelvingHP_6dB:
                    Section(sos, 0, K, 0, A, 1, 0, 1 / A, 1);
                    break;
                case EQFilterType.ShelvingLP_12dB:
                case EQFilterType.ShelvingLP_VariQ:
                    if (type == EQFilterType.ShelvingLP_12dB) Q = Qb;
                    Section(sos, 0, K, A, A * sA / Q, A * A, A, sA / Q, 1);
                    break;
                case EQFilterType.ShelvingHP_12dB:
                case EQFilterType.ShelvingHP_VariQ:
                    if (type == EQFilterType.ShelvingHP_12dB) Q = Qb;
                    Section(sos, 0, K, A * A, A * sA / Q, A, 1, sA / Q, A);
                    break;
                case EQFilterType.LowPass_Buttw_6dB:
                    Section(sos, 0, K, 0, 0, 1, 0, 1, 1);
                    break;
                case EQFilterType.LowPass_Cheb1_6dB:
                    Section(sos, 0, K, 0, 0, 1 / eps, 0, 1, 1 / eps);
                    break;
                case EQFilterType.HighPass_Buttw_6dB:
                    Section(sos, 0, K, 0, 1, 0, 0, 1, 1);
                    break;
                case EQFilterType.HighPass_Cheb1_6dB:
                    Section(sos, 0, K, 0, 1, 0, 0, 1, eps);
                    break;
                case EQFilterType.LowPass_Buttw_12dB:
                    Section(sos, 0, K, 0, 0, 1, 1, 1 / Qb, 1);
                    break;
                case EQFilterType.LowPass_Cheb1_12dB:
                    Section(sos, 0, K, 0, 0, gc * wc * wc, 1, wc / Qc, wc * wc);
                    break;
                case EQFilterType.HighPass_Buttw_12dB:
                    Section(sos, 0, K, 1, 0, 0, 1, 1 / Qb, 1);
                    break;
                case EQFilterType.HighPass_Cheb1_12dB:
                    Section(sos, 0, K, gc, 0, 0, 1, 1 / (wc * Qc), 1 / (wc * wc));
                    break;
                case EQFilterType.BandPass_Buttw:
                case EQFilterType.BandPass_Cheb1:
                    Section(sos, 0, K, 0, 1 / Q, 0, 1, 1 / Q, 1);
                    break;
                case EQFilterType.ResonantLP:
                    Section(sos, 0, K, 0, 0, 1, 1, 1 / Q, 1);
                    break;
                case EQFilterType.ResonantHP:
                    Section(sos, 0, K, 1, 0, 0, 1, 1 / Q, 1);
                    break;
                case EQFilterType.Notch:
                    Section(sos, 0, K, 1, 0, 1, 1, 1 / Q, 1);
                    break;
                case EQFilterType.AllPass_180:
                    Section(sos, 0, K, 1, -1 / Q, 1, 1, 1 / Q, 1);
                    break;
                case EQFilterType.AllPass_angle:
                    {
                        // Phase -2 atan2(x / Q, 1 - x^2) at the prewarped ratio x of freq to the
                        // all-pass frequency: solve for x and normalise the section to K / x.
                        double t = Math.Tan(gain * Math.PI / 360.0), r = Math.Sqrt(1 / (Q * Q) + 4 * t * t);
                        double x = Math.Abs(t) > 1e12 ? 1.0 : t > 0 ? (r - 1 / Q) / (2 * t) : (1 / Q + r) / (-2 * t);
                        if (t == 0.0)
                            Gain(sos, 0, 1.0);
                        else
                            Section(sos, 0, K / x, 1, -1 / Q, 1, 1, 1 / Q, 1);
                    }
                    break;
                case EQFilterType.LinkwitzTransform:
                    if (freq2 > 0.0 && Q2 > 0.0)
                    {
                        double r0 = Math.Tan(Math.PI * freq2 / SR) / K;
                        Section(sos, 0, K, 1, r0 / Q2, r0 * r0, 1, 1 / Q, 1);
                    }
                    else
                        Gain(sos, 0, 1.0);
                    break;
                default:
                    Gain(sos, 0, 1.0);
                    break;
            }
        }

        /// <summary>
        /// Frequency response at f of the first nSez sections of sos.
        /// </summary>
        internal static Complex Response(double[] sos, int nSez, double f, double SR)
        {
            Complex z1 = Complex.FromPolarCoordinates(1.0, -2.0 * Math.PI * f / SR), z2 = z1 * z1, h = Complex.One;
            for (int i = 0; i < nSez && 6 * i + 6 <= sos.Length; i++)
                h *= (sos[6 * i] + sos[6 * i + 1] * z1 + sos[6 * i + 2] * z2) / (sos[6 * i + 3] + sos[6 * i + 4] * z1 + sos[6 * i + 5] * z2);
            return h;
        }

        /// <summary>
        /// Windowed-sinc FIR design with a Kaiser window of beta = pi * alpha. LP and HP cut at the
        /// midpoint of freq (pass edge) and freq_stop (stop edge), or at freq when freq_stop is 0;
        /// BP passes freq to freq_stop; AP and NO give a centred unit impulse (a pure delay). The
        /// length is len, cut to max_len: a low-pass whose band fits is designed at SR / decf,
        /// decf doubling up to 16, so that len / decf fits in max_len. HP, AP and NO take an odd
        /// length. The low-pass is scaled to unity gain at DC. Returns a FIRFilterError value.
        /// </summary>
        internal static int KaiserFIR(FilterShape shape, int len, int max_len, double freq, double freq_stop, double alpha, int SR, out float[] taps, out int decf)
        {
            taps = new float[0];
            decf = 1;
            if (SR <= 0)
                return (int)FIRFilterError.SampleRate;
            if (shape != FilterShape.LP && shape != FilterShape.HP && shape != FilterShape.BP && shape != FilterShape.AP && shape != FilterShape.NO)
                return (int)FIRFilterError.FilterType;
            double edge = Math.Max(freq, freq_stop);
            if (freq <= 0.0)
                return (int)FIRFilterError.FreqTooLow;
            if (edge >= SR / 2.0)
                return (int)FIRFilterError.FreqTooHigh;
            while (shape == FilterShape.LP && len / decf > max_len && decf < 16 && edge < SR / (4.0 * decf))
                decf *= 2;
            int L = Math.Min(len / decf, max_len);
            if (shape != FilterShape.LP && shape != FilterShape.BP && L % 2 == 0)
                L--;
            if (L < 1)
                return (int)FIRFilterError.OrderLow;
            double fs = (double)SR / decf, c = (L - 1) / 2.0, beta = Math.PI * alpha;
            double fcut = freq_stop > 0.0 ? (freq + freq_stop) / 2.0 : freq;
            double flow = 0.0, fhigh = fs / 2.0;
            if (shape == FilterShape.LP) fhigh = fcut;
            else if (shape == FilterShape.HP) flow = fcut;
            else if (shape == FilterShape.BP) { flow = freq; fhigh = freq_stop; }
            double[] h = new double[L];
            double sum = 0.0;
            for (int n = 0; n < L; n++)
            {
                double t = n - c, u = L > 1 ? 2.0 * t / (L - 1) : 0.0;
                double w = I0(beta * Math.Sqrt(Math.Max(0.0, 1.0 - u * u))) / I0(beta);
                h[n] = w * (Sinc(fhigh, t, fs) - Sinc(flow, t, fs));
                sum += h[n];
            }
            taps = new float[L];
            for (int n = 0; n < L; n++)
                taps[n] = (float)(shape == FilterShape.LP ? h[n] / sum : h[n]);
            return (int)FIRFilterError.Success;
        }

        // Ideal low-pass impulse response at cut-off f, sampled at offset t from the centre.
        static double Sinc(double f, double t, double fs)
        {
            double x = 2.0 * f / fs;
            return t == 0.0 ? x : Math.Sin(Math.PI * x * t) / (Math.PI * t);
        }

        // Modified Bessel function of the first kind, order 0 (power series).
        static double I0(double x)
        {
            double sum = 1.0, term = 1.0;
            for (int k = 1; k < 200 && term > 1e-14 * sum; k++)
            {
                term *= (x / (2.0 * k)) * (x / (2.0 * k));
                sum += term;
            }
            return sum;
        }
    }
}
