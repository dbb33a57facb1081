namespace veltaVik
{
    public class SWInfo
    {
        public const Shared.SWType swcode = Shared.SWType.SolnerexController;
        public const Shared.SWOS swos = Shared.SWOS.Windows;
        public const string oslabel = "win";
    }
}
