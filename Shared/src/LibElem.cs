namespace Shared
{
    /// <summary>
    /// The type of system library entries.
    /// </summary>
    public enum LibElem
    {
        /// <summary>
        /// An audio amplifier.
        /// </summary>
        Ampl,

        /// <summary>
        /// An analog-to-digital converter.
        /// </summary>
        ADC,

        /// <summary>
        /// A digital-to-analog converter.
        /// </summary>
        DAC,

        PREMIC,

    }
}
