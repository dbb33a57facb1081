using System.ComponentModel;

namespace veltaVik.UCCollection
{
    /// <summary>
    /// One T40 sub of a group on the control board: its device, the name shown and the CoP
    /// position chosen in its combo.
    /// </summary>
    public class T40SubElem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DeviceParams device;
        public int CoPIndex;

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Description"));
            }
        }
    }
}
