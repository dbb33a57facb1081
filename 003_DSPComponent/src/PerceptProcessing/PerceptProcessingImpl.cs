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
