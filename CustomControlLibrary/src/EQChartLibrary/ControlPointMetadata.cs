/*
 * Holds per-point state for a SciChart data point; listeners hear of changes only when
 * OnPropertyChanged is called, not when a property is set.
 */
using System.ComponentModel;
using SciChart.Charting.Model.DataSeries;

namespace EQChartLibrary
{
    public class ControlPointMetadata : IPointMetadata, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        //
        // Called when a property of the metadata changes
        //
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The event is null until a handler subscribes, so invoking it unchecked would throw.
            if (PropertyChanged != null)
        {
            PropertyChanged(this, e);
        }
    }

        /// <summary>
        /// New points start visible, not bypassed, unselected by default, with an empty label.
        /// </summary>
        public ControlPointMetadata(int idxref)
        {
            IdxRef = idxref;
            IsBypassed = false;
            IsVisible = true; ;
            Label = string.Empty;
        }

        public bool IsSelected { get; set; }

        public bool IsVisible { get; set; }

        public int IdxRef { get; set; }

        public bool IsBypassed { get; set; }    

        public  string Label { get; set; }
    }
}
