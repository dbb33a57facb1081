using System;
using System.Runtime.InteropServices;
using CommonDefLibrary;
using DSPComponent.DesignFIRProcessing;
using DSPComponent.PerceptProcessing;
using DSPComponent.ProcessingChain;

namespace DSPComponent
{
    /// <summary>
    /// Allocation, construction and release of the state blocks the processing-job classes
    /// point to. New returns zeroed memory; Delete frees it whatever size it is given.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        internal static void* New(uint size)
        {
            IntPtr p = Marshal.AllocHGlobal((IntPtr)(long)size);
            byte* b = (byte*)p;
            for (uint i = 0; i < size; i++)
                b[i] = 0;
            return (void*)p;
        }

        internal static void Delete(void* p, uint size)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        // New has zeroed the block, which is the constructed state; the blocks hold no further
        // allocation, so the Destroy calls have nothing to release.
        internal static ProcessingDesignFIRImpl.ProcessingDesignFIRClass* ProcessingDesignFIRConstruct(ProcessingDesignFIRImpl.ProcessingDesignFIRClass* p)
        {
            return p;
        }

        internal static void ProcessingDesignFIRDestroy(ProcessingDesignFIRImpl.ProcessingDesignFIRClass* p)
        {
        }

        internal static void ProcessingPerceptDestroy(PerceptProcessingImpl.ProcessingPerceptClass* p)
        {
        }

        internal static void ProcessingChainDestroy(ProcessingChainImpl.ProcessingChainClass* p)
        {
        }

        /// <summary>
        /// Records the module counts of the chain; the curves themselves are computed in managed
        /// arrays by ProcessingChainImpl.Processing, whatever the graph engine.
        /// </summary>
        internal static void ProcessingChainInitAllocVect(ProcessingChainImpl.ProcessingChainClass* p, GraphEngineMan graph_engine, int nModIn, int nModOut)
        {
            p->num_inmod = nModIn;
            p->num_outmod = nModOut;
        }
    }
}
