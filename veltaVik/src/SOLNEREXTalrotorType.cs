namespace veltaVik
{
    /// <summary>
    /// Speaker type ids of the database (0: none).
    /// </summary>
    public enum SOLNEREXTalrotorType
    {
        MTM = 1,
        MTW,
        LTW,
        XTW,
        SW,
        STM,
        DW,
        SP
    }
}
