/*
 * Registers the chart themes of this library with the chart library. "Transparent" lets the
 * background behind a chart show through it: no background and no border.
 */
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals;

namespace EQChartLibrary
{
    public static class ThemeManager
    {
        public static void AddCustomTheme()
        {
            Style surfaceStyle = new Style(typeof(SciChartSurface));
            surfaceStyle.Setters.Add(new Setter(SciChartSurface.BackgroundProperty, Brushes.Transparent));
            surfaceStyle.Setters.Add(new Setter(SciChartSurface.BorderBrushProperty, Brushes.Transparent));

            ResourceDictionary transparent = new ResourceDictionary();
            transparent.Add(typeof(SciChartSurface), surfaceStyle);
            SciChart.Charting.ThemeManager.AddTheme("Transparent", transparent);
        }
    }
}
