using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CommonDefLibrary;

namespace DSPComponent.DesignFIRProcessing
{
    public class ProcessingDesignFIRImpl
    {
        [StructLayout(LayoutKind.Sequential)]
       internal  struct ProcessingDesignFIRClass
        {
            public IntPtr DFIR_ctrl;

            public int Len_Anl;
            public int Len_Rev;
                      int Len_DS;
                      int Len_FDS;
        };

        unsafe private ProcessingDesignFIRClass* impl;

        public unsafe ProcessingDesignFIRImpl()
        {
            ProcessingDesignFIRClass* l = (ProcessingDesignFIRClass*)NativeMethods.New(8256u);
            bool flag = false;
            ProcessingDesignFIRClass* l2;

            try
            {
                if (l != null)
                    l2 = NativeMethods.ProcessingDesignFIRConstruct(l);
                else
                    l2 = null;
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    NativeMethods.Delete(l, 8256u);
                }
            }
            impl = l2;
            System.GC.KeepAlive(this);
        }

        // The design runs on a worker task; its results wait here until IsProcDone hands them over.
        Task job;
        int res_err, res_decf, res_len;
        float[] res_taps;

        /// <summary>
        /// Starts the design of the FIR that the shape, length, frequencies and Kaiser alpha ask
        /// for (FilterDesign.KaiserFIR) at _SampleRate and returns at once.
        /// </summary>
        public void Processing(FilterShape _shape, int len, int _max_len, double _freq, double _freq_stop, double _eigen_alpha, int _SampleRate)
        {
            job = Task.Run(() =>
            {
                res_err = FilterDesign.KaiserFIR(_shape, len, _max_len, _freq, _freq_stop, _eigen_alpha, _SampleRate, out res_taps, out res_decf);
                res_len = res_taps.Length;
            });
        }

        /// <summary>
        /// False with err = FIRFilterError.WaitThreadDone while the design runs; then true with
        /// the FIRFilterError code in err, the decimation factor in decf, the length in len and
        /// the taps copied into taps (as many as it holds).
        /// </summary>
        public bool IsProcDone(ref int err, ref int decf, ref int len, float[] taps)
        {
            if (job != null && !job.IsCompleted)
            {
                err = (int)FIRFilterError.WaitThreadDone;
                return false;
            }
            err = res_err;
            decf = res_decf;
            len = res_len;
            if (res_taps != null)
                Array.Copy(res_taps, taps, Math.Min(res_len, taps.Length));
            return true;
        }

        public unsafe void DisposeImpl()
        {
            ProcessingDesignFIRClass* l = impl;
            if (l != null)
            {
                NativeMethods.ProcessingDesignFIRDestroy(l);
                NativeMethods.Delete(l, 8256u);
            }
            System.GC.KeepAlive(this);
        }
    }
}
