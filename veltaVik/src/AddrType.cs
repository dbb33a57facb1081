namespace veltaVik
{
    /// <summary>
    /// The kinds of device DeviceListGraphConverter tells apart; SOLNEREX carries its board
    /// family's number.
    /// </summary>
    public enum AddrType
    {
        SOLNEREX = (int)Shared.BoardFamily.SOLNEREX,
        SHEDD
    }
}
