/*
 * Filled series for the small EQ curves of the device and group rows; its Fill is the brush that
 * OverRangePaletteProvider greys outside the thresholds.
 */
using SciChart.Charting.Visuals.RenderableSeries;

namespace EQChartLibrary
{
    public class CustomRenderableSurfaceSeries : BaseMountainRenderableSeries
    {
    }
}
