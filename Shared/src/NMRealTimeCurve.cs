namespace Shared
{
    // noise-masking real-time curve selector, sent in 3 bits (Create_GetNoiseMaskingRealTimeCurve)
    public enum NMRealTimeCurve
    {
    }
}
