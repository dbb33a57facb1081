using System;
using System.Runtime.InteropServices;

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
