using System;
using System.Numerics;
using System.Runtime.InteropServices;
using CommonDefLibrary;

namespace DSPComponent.ProcessingChain
{
    public class ProcessingChainImpl
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct ProcessingChainClass
        {
            public int num_inmod;
            public int num_outmod;
            public int num_pinin;
            public int num_outch;

            public IntPtr   rev_xin_indices;

            public IntPtr   int_in;
            public IntPtr   int_out;
            public IntPtr   imap;
            public IntPtr   obuf;
            public IntPtr   xout;
        };

        unsafe private ProcessingChainClass* impl;

        // Points per curve when the caller has not sized one; the grid runs from 20 Hz to 20 kHz
        // (or Nyquist) in log steps.
        const int DefaultCurveLen = 256;

        public unsafe ProcessingChainImpl()
        {
            impl = (ProcessingChainClass*)NativeMethods.New(176u);
        }

        /// <summary>
        /// Computes the chain's curves into _data.curve. Each output channel's response is the
        /// product of its stages (algo_params[stage][channel]): 1 when bypassed, otherwise the
        /// stage's nGain gains in dB, a sign flip for bPhaseInv and its nSez sections of taps at
        /// _data.SampleRate. It writes, in dB: curr_ch's whole chain at iData_ChannelCurve (when
        /// bCurve), its stage curr_idx at iData_CurrFilter (when curr_idx is a stage), the sum of
        /// the channels curr_ch's crossover feeds (map[curr_ch].xo_out) at iData_XOCurve (when
        /// bSumXO) and the sum of all output channels at iData_SumCurve (when bSumAll); with
        /// bPhaseCurve, the phases in degrees of the chain and of the sum at iData_Phase and
        /// iData_SumCurvePhase. Points are X (Hz), Y pairs.
        /// </summary>
        public unsafe void Processing(ProcessingChainDataMan _data)
        {
            double SR = _data.SampleRate;
            int nch = impl->num_outmod;
            Func<int, double, Complex> chain = (ch, f) =>
            {
                Complex h = Complex.One;
                for (int a = 0; a < _data.nAlgo; a++)
                    h *= Stage(_data.algo_params[a][ch], f, SR);
                return h;
            };
            Func<Func<int, bool>, Func<double, Complex>> sum = use => f =>
            {
                Complex h = Complex.Zero;
                for (int ch = 0; ch < nch; ch++)
                    if (use(ch))
                        h += chain(ch, f);
                return h;
            };
            int curr = _data.curr_ch;
            if (_data.bCurve)
                Curve(_data, _data.iData_ChannelCurve, f => chain(curr, f), false);
            if (_data.bPhaseCurve)
                Curve(_data, _data.iData_Phase, f => chain(curr, f), true);
            if (_data.curr_idx >= 0 && _data.curr_idx < _data.nAlgo)
                Curve(_data, _data.iData_CurrFilter, f => Stage(_data.algo_params[_data.curr_idx][curr], f, SR), false);
            if (_data.bSumXO && _data.map != null)
                Curve(_data, _data.iData_XOCurve, sum(ch => _data.map[curr].xo_out.output[ch]), false);
            if (_data.bSumAll)
            {
                Curve(_data, _data.iData_SumCurve, sum(ch => true), false);
                if (_data.bPhaseCurve)
                    Curve(_data, _data.iData_SumCurvePhase, sum(ch => true), true);
            }
            System.GC.KeepAlive(this);
        }

        static Complex Stage(AlgoDataMan p, double f, double SR)
        {
            if (p == null || p.bBypass)
                return Complex.One;
            double g = p.bPhaseInv ? -1.0 : 1.0;
            for (int i = 0; i < p.nGain; i++)
                g *= Math.Pow(10.0, p.gain[i] / 20.0);
            return p.taps == null ? g : g * FilterDesign.Response(p.taps, p.nSez, f, SR);
        }

        static void Curve(ProcessingChainDataMan _data, int idx, Func<double, Complex> h, bool phase)
        {
            if (_data.curve == null || idx < 0 || idx >= _data.curve.Length)
                return;
            if (_data.curve[idx] == null)
                _data.curve[idx] = new OutputCurveDataMan();
            OutputCurveDataMan c = _data.curve[idx];
            int n = c.len_curve > 1 ? c.len_curve : DefaultCurveLen;
            if (c.points == null || c.points.Length < 2 * n)
                c.points = new float[2 * n];
            double fmin = 20.0, fmax = Math.Min(20000.0, _data.SampleRate / 2.0);
            for (int i = 0; i < n; i++)
            {
                double f = fmin * Math.Pow(fmax / fmin, (double)i / (n - 1));
                Complex v = h(f);
                c.points[2 * i] = (float)f;
                c.points[2 * i + 1] = (float)(phase ? v.Phase * 180.0 / Math.PI : 20.0 * Math.Log10(Math.Max(v.Magnitude, 1e-10)));
            }
            c.len_curve = n;
            c.bVisible = true;
        }

        public unsafe void DisposeImpl()
        {
            ProcessingChainClass* l = impl;
            if (l != null)
            {
                NativeMethods.ProcessingChainDestroy(l);
                NativeMethods.Delete(l, 176u);
            }
            System.GC.KeepAlive(this);
        }

        public unsafe void InitAllocVect(CommonDefLibrary.GraphEngineMan _graph_engine, int _nModIn, int _nModOut)
        {
            NativeMethods.ProcessingChainInitAllocVect(impl, _graph_engine, _nModIn, _nModOut);
            System.GC.KeepAlive(this);
        }
    }
}
