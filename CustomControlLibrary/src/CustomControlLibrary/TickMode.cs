namespace CustomControlLibrary
{
    /// <summary>
    /// Defines the available methods for placing tick marks.
    /// </summary>
    public enum TickMode
    {
        /// <summary>
        /// Tick marks are placed uniformly.
        /// </summary>
        Auto,

        /// <summary>
        /// Tick marks are placed uniformly in pre-defined ranges, interpolated with ValueMapping.
        /// </summary>
        Ranges
    };
}
