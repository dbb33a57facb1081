namespace DSPComponent.ProcessingChain
{
    /// <summary>
    /// How an output curve is drawn (OutputCurveDataMan.plot_style).
    /// </summary>
    public enum CurveStyle
    {
        TC_LINE = 0
    }

    /// <summary>
    /// Slots of the curve array a mini EQ chart is computed into: the global curve, and the slot count.
    /// </summary>
    public enum EQLocations
    {
        global = 0,
        size
    }
}
