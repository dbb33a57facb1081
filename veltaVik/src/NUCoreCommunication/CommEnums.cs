namespace NUCoreCommunication
{
    /// <summary>
    /// States shared by every state machine: Init is the first, where a machine is set up and idle.
    /// </summary>
    public enum GeneralBroadcastState
    {
        Init = 0
    };

    /// <summary>
    /// Production finalisation steps reported to the database server as a test status.
    /// </summary>
    public enum FinalizationStep
    {
        CONSISTENTID = 0
    };
}
