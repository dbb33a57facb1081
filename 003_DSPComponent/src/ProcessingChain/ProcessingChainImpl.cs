using System;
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
