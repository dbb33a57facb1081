namespace Shared
{
    /// <summary>
    /// Values for the wizard state
    /// <para/> Note: the values must be defined with a 0-base continuos numbers for accessing to the corresponding array.
    /// </summary>
    public enum LedIdentState
    {
        todo, 
        done,
        current,
        next,
    }
}
