/*
 * Lists the kinds of custom scale profile; piecewise linear is the only one.
 */
namespace CustomControlLibrary
{
    /// <summary>
    /// Defines the various kinds of available custom profiles.
    /// </summary>
    public enum CustomScaleProfileType
    {
        PiecewiseLinear,
    }
}
