namespace Shared
{
    // values read from the device at init that the PC copy does not hold yet (DeviceParams.UpdateNewParams)
    public class NewChangedParams
    {
        public bool bValid = false;
        public bool bFIR_onDevice = true;
        public bool bStandbyDefParams_onDevice = true;
        public bool bLimiterSWBypass = false;
        public bool bOutCodecGainOK = false;
        public CodecOutInfo[] outcodec_onDevice = null;

        public void ResetFlag()
        {
            bValid = false;
        }
    }
}
