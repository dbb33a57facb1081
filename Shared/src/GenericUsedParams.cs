namespace Shared
{
    // audio-data flags read with the audio settings and sent back with them
    public class GenericUsedParams
    {
        public bool bFIRAlign = false;
        public bool bLimAlign = false;
        public bool bLimHWAlign = false;
        public SourceGeneralSettings source = new SourceGeneralSettings();
    }
}
