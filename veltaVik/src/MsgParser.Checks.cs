/*
 * Decodes lock-map bytes from the device into per-block lock states, and cleans up values read
 * from device replies. InitLockBlocksFromMemory unpacks seven bytes, starting at an offset the
 * caller gives, into a LockBlocks instance, with four 2-bit fields per byte. The Check helpers
 * replace NaN or infinite floats and doubles, negative ints and all-ones placeholder fields with
 * fallback values. The numeric Check helpers return whether they replaced anything and log the
 * opcode through OutDebugInvalidData, so a parser can turn a replacement into an error code.
 */
using Shared;

namespace veltaVik
{
    public partial class MsgParser
    {
        /// <summary>
        /// Reads data[offset] through data[offset+6]. The seventh byte carries only three fields,
        /// so its top two bits are ignored. Each field is (byte &gt;&gt; 2k) &amp; 3; for example,
        /// a first byte of 0xB4 gives eqin1 0, xover 1, eqout1 3 and eqout2 2.
        /// </summary>
        public static void InitLockBlocksFromMemory(LockBlocks blocks, byte[] data, int offset)
        {
            blocks.eqin1 = (LockType)(data[0 + offset] & 3);
            blocks.xover = (LockType)((data[0 + offset] >> 2) & 3);
            blocks.eqout1 = (LockType)((data[0 + offset] >> 4) & 3);
            blocks.eqout2 = (LockType)((data[0 + offset] >> 6) & 3);

            blocks.delayin = (LockType)(data[1 + offset] & 3);
            blocks.gainin = (LockType)((data[1 + offset] >> 2) & 3);
            blocks.delayout = (LockType)((data[1 + offset] >> 4) & 3);
            blocks.gainout = (LockType)((data[1 + offset] >> 6) & 3);

            blocks.limiter = (LockType)(data[2 + offset] & 3);
            blocks.compressor = (LockType)((data[2 + offset] >> 2) & 3);
            blocks.firout = (LockType)((data[2 + offset] >> 4) & 3);
            blocks.mixer = (LockType)((data[2 + offset] >> 6) & 3);

            blocks.vbass = (LockType)(data[3 + offset] & 3);
            blocks.nmasking = (LockType)((data[3 + offset] >> 2) & 3);
            blocks.iir = (LockType)((data[3 + offset] >> 4) & 3);
            blocks.anc = (LockType)((data[3 + offset] >> 6) & 3);

            blocks.phaseinv = (LockType)(data[4 + offset] & 3);
            blocks.eqdyn = (LockType)((data[4 + offset] >> 2) & 3);
            blocks.speakerblock = (LockType)((data[4 + offset] >> 4) & 3);
            blocks.audio3D = (LockType)((data[4 + offset] >> 6) & 3);

            blocks.delayoverlay = (LockType)(data[5 + offset] & 3);
            blocks.gainoverlay = (LockType)((data[5 + offset] >> 2) & 3);
            blocks.multilim = (LockType)((data[5 + offset] >> 4) & 3);
            blocks.firin = (LockType)((data[5 + offset] >> 6) & 3);

            blocks.eqin2 = (LockType)(data[6 + offset] & 3);         
            blocks.perceptout = (LockType)((data[6 + offset] >> 2) & 3);
            blocks.perceptin = (LockType)((data[6 + offset] >> 4) & 3);
        }

        /// <summary>
        /// A NaN or infinite value is overwritten with def_val and logged. A finite value passes
        /// through untouched and the method returns false.
        /// </summary>
        private static bool CheckDoubleData(ref double val, double def_val, int opcode)
        {
            bool bRet = false;
            if(double.IsNaN(val) || double.IsInfinity(val) || double.IsNegativeInfinity(val) || double.IsPositiveInfinity(val))
            {
                val = def_val;
                bRet = true;
                OutDebugInvalidData(opcode);
            }
            return bRet;
        }

        private static bool CheckFloatData(ref float val, float def_val, int opcode)
        {
            bool bRet = false;
            if (float.IsNaN(val) || float.IsInfinity(val) || float.IsNegativeInfinity(val) || float.IsPositiveInfinity(val))
            {
                val = def_val;
                bRet = true;
                OutDebugInvalidData(opcode);
            }
            return bRet;
        }

        /// <summary>
        /// Negative values are clamped to 0, not to a default the caller chooses.
        /// </summary>
        private static bool CheckSignedIntData(ref int val, int opcode)
        {
            bool bRet = false;
            if (val < 0)
            {
                val = 0;
                bRet = true;
                OutDebugInvalidData(opcode);
            }
            return bRet;
        }

        /// <summary>
        /// All-ones markers (65535 for IDtype, 255 for ch and idx) become 0. Any other value is
        /// kept.
        /// </summary>
        private static void CheckLibrary_NOTDEF_Val(ref LibraryElemInfo elem)
        {
            if (elem.IDtype == 65535)
            {
                elem.IDtype = 0;
            }
            if (elem.ch == 255)
            {
                elem.ch = 0;
            }
            if (elem.idx == 255)
            {
                elem.idx = 0;
            }
        }

        /// <summary>
        /// With bWithMask, a ch of -1 is reset only when IDtype is 0 after the 255 reset above, so
        /// -1 stays on a typed element. Without the mask, 255 in ch is the marker value instead.
        /// </summary>
        private static void CheckLibrary_NOTDEF_Val(ref PinAuxInfo elem, bool bWithMask)
        {
            if (elem.IDtype == 255)
            {
                elem.IDtype = 0;
            }
            if (bWithMask)
            {
                if(elem.IDtype == 0 &&  elem.ch == -1)
                    elem.ch = 0;
            }
            else
            {
                if (elem.ch == 255)
                {
                    elem.ch = 0;
                }
            }
        }

        private static void OutDebugInvalidData(int opcode)
        {
            // Does nothing when no LogManager instance exists. The opcode is printed as at least
            // two hex digits.
            if (LogManager.Instance != null) LogManager.Instance.OutDebugString("\nWARNING: Ripristinato dato invalido in [0x" + opcode.ToString("X2") + "]", false);
        }
    }
}
