/*
 * Series filled with one colour, Fill, which OverRangePaletteProvider greys outside the
 * thresholds.
 */
using System.Windows.Media;
using SciChart.Charting.Visuals.RenderableSeries;

namespace EQChartLibrary
{
    public class CustomSpreadSeries : BaseRenderableSeries
    {
        public Color Fill { get; set; }
    }
}
