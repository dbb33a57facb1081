namespace Shared
{
    /// <summary>
    /// MCU hosting the audio processing.
    /// </summary>
    public enum MCUModel
    {
        LinuxSO = 9,
    }
}
