/*
 * Stand-in for SciChart WPF: the series selection modifier and its mouse and key arguments. It
 * holds its surface and a canvas to draw on; subclasses override its On... members.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.Visuals;

namespace SciChart.Core.Utility.Mouse
{
    public class ModifierMouseArgs : EventArgs
    {
        public ModifierMouseArgs(Point mousePoint)
        {
            MousePoint = mousePoint;
        }

        public Point MousePoint { get; private set; }
        public bool Handled { get; set; }
    }

    public class ModifierKeyArgs : EventArgs
    {
        public ModifierKeyArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    using SciChart.Core.Utility.Mouse;

    /// <summary>
    /// Selects series on its surface; the On... members do nothing here.
    /// </summary>
    public class SeriesSelectionModifier : FrameworkElement
    {
        private readonly Canvas modifierSurface = new Canvas();

        public SciChartSurface ParentSurface { get; set; }

        public Canvas ModifierSurface
        {
            get { return modifierSurface; }
        }

        public virtual void OnModifierMouseDown(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseMove(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseUp(ModifierMouseArgs e) { }
        public virtual void OnMasterMouseLeave(ModifierMouseArgs e) { }
        public virtual void OnModifierKeyDown(ModifierKeyArgs e) { }
        public virtual void OnModifierKeyUp(ModifierKeyArgs e) { }

        /// <summary>
        /// Unselects every series of the surface.
        /// </summary>
        protected virtual void DeselectAll()
        {
            if (ParentSurface != null)
                foreach (var series in ParentSurface.RenderableSeries.Where(s => s.IsSelected))
                    series.IsSelected = false;
        }
    }
}
