// Stand-in: the percept room-correction computation lives in a separate native library that the
// program loads by name (Defines.FILENAME_PERCEPTNUTS, PerceptThreadParamsMan.nuts_path) and that
// is not rebuilt here. This class loads nothing: Processing completes at once and IsProcDone fills
// the result arrays from the same-named arrays of the input block.
using System;
using CommonDefLibrary;

using System.Runtime.InteropServices;

namespace DSPComponent.PerceptProcessing
{
    public class PerceptProcessingImpl
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct ProcessingPerceptClass
        {
            public int nPin;
            public int nModIn;
            public int nModOut;

            public IntPtr  ip_src;
        }

        unsafe private ProcessingPerceptClass* impl;

        PerceptThreadParamsMan data;

        public void Processing(PerceptThreadParamsMan _data)
        {
            data = _data;
        }

        public bool IsProcDone(ref int err, double[] _AP_forMain, double[] _AP_forLFE, double[] _xover_info, double[] _levelcheck, int[] _alignment, double[] _auto_curve, double[] _iircasc_fgq, ref double graph_offset)
        {
            if (data == null)
                return false;
            Fill(data.alignedAP_forMain, _AP_forMain);
            Fill(data.alignedAP_forLFE, _AP_forLFE);
            Fill(data.xoverinfo, _xover_info);
            Fill(data.levelcheck, _levelcheck);
            Fill(data.alignment, _alignment);
            Fill(data.autotargetcurve, _auto_curve);
            Fill(data.iircasc_fgq, _iircasc_fgq);
            graph_offset = data.graph_offset;
            err = (int)ErrorLog.SUCCESS;
            return true;
        }

        static void Fill(Array src, Array dst)
        {
            if (src != null && dst != null)
                Array.Copy(src, dst, Math.Min(src.Length, dst.Length));
        }

        public unsafe void DisposeImpl()
        {
            ProcessingPerceptClass* l = impl;
            if (l != null)
            {
                NativeMethods.ProcessingPerceptDestroy(l);
                NativeMethods.Delete(l, 4u);
            }
            System.GC.KeepAlive(this);
        }
    }
}
