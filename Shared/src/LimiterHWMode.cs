namespace Shared
{
    /// <summary>
    /// Values for the LimiterHW mode
    /// </summary>
    public enum LimiterHWMode
    {
        standard = 0,
        advanced = 1,
    }
}
