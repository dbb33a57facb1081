namespace CustomControlLibrary
{
    /// <summary>
    /// Defines the basic members of a custom profile descriptor.
    /// </summary>
    public interface ICustomScaleProfileDescriptor
    {
        /// <summary>
        /// Gets the <see cref="CustomControlLibrary.CustomScaleProfileType"/> value.
        /// </summary>
        CustomScaleProfileType Type { get; }
    }
}
