/*
 * The constructor calls Reset, so a new instance starts with zero gain and both flags false, and
 * Copy later overwrites all three fields from another instance.
 */
namespace Shared
{
    public class CodecOutInfo
    {
        public double gain;
        public bool bSPDIFtoslink;
        public bool bBalanced;

        public CodecOutInfo()
        {
            Reset();
        }
        public void Reset()
        {
            gain = 0.0;
            bSPDIFtoslink = false;
            bBalanced = false;
        }
        /// <summary>
        /// src must not be null; all three fields are value types, so later changes to src do not
        /// reach this instance.
        /// </summary>
        public void Copy(CodecOutInfo src)
        {
            gain = src.gain;
            bSPDIFtoslink = src.bSPDIFtoslink;
            bBalanced = src.bBalanced;
        }
    }
}
