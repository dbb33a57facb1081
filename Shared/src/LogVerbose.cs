namespace Shared
{
    /// <summary>
    /// Verbosity level.
    /// </summary>
    public enum LogVerbose
    {
        High,
        Low,
    }
}
