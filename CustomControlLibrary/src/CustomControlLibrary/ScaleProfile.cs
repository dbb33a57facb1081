namespace CustomControlLibrary
{
    /// <summary>
    /// Defines the logarithmic scaling types.
    /// </summary>
    public enum ScaleProfile
    {
        /// <summary>
        /// Scaling to values is linear.
        /// </summary>
        Linear,

        /// <summary>
        /// Logarithmic scaling.
        /// </summary>
        Logarithmic,

        /// <summary>
        /// Custom scaling.
        /// </summary>
        Custom,
    }
}
