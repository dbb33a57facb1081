/*
 * Compile-time constants naming this build's software type and Windows target label.
 */
namespace veltaVik
{
    public class SWInfo
    {
        public const Shared.SWType swcode = Shared.SWType.renleRel;
        public const Shared.SWOS swos = Shared.SWOS.win;
        public const string oslabel = "win";
    }
}
