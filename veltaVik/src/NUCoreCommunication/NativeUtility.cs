using System;
using System.Diagnostics;

/// <summary>
/// Time helpers of the communication layer, called without a namespace by the state machines.
/// </summary>
public static class NativeUtility
{
    private static readonly DateTime NTP_EPOCH = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The current time as an NTP timestamp: seconds since 1900 (UTC) in the high 32 bits, the
    /// fraction of a second in the low 32 bits.
    /// </summary>
    public static ulong GetNTPTimeStamp_Wrapper()
    {
        TimeSpan t = DateTime.UtcNow - NTP_EPOCH;
        ulong seconds = (ulong)(t.Ticks / TimeSpan.TicksPerSecond);
        ulong fraction = (ulong)(t.Ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
        return (seconds << 32) | fraction;
    }

    /// <summary>
    /// Microseconds of a monotonic clock, for measuring elapsed time.
    /// </summary>
    public static double GetMicroSec_Wrapper()
    {
        return Stopwatch.GetTimestamp() * 1000000.0 / Stopwatch.Frequency;
    }
}
