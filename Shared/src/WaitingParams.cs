/*
 * Holds the state of a wait or progress indicator for binding: whether it is shown, its value, the
 * marquee and cancel options, and a current and total phase. StartWaitBar and StopWaitBar each set
 * several properties in one call. IsEnabled resets Value whenever it is written while already
 * enabled. Every property except IsEnabled raises PropertyChanged only when its value actually
 * changes.
 */
using System.ComponentModel;

namespace Shared
{
    public class WaitingParams : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        
        private bool enable;
        public bool IsEnabled
        {
            get { return enable; }
            // The old value is checked before assigning. If the bar was enabled, Value drops to 0
            // whether the new value is true or false, so calling StartWaitBar twice also restarts
            // the progress. The notification is raised on every write, even when the value does
            // not change.
            set
            {
                if (enable == true)
                    Value = 0;
                
                enable = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsEnabled"));
            }
        }

        private bool bMarquee;
        private bool bHasCancel;
        
        private double val;
        public bool bInfo;

        private int curr_phase;
        private int tot_phase;
        private bool bGenericWait;

        public WaitingParams()
        {
            enable = false;
            val = 0.0f;
            bInfo = false;
            curr_phase = 0;
            tot_phase = 0;
            // The indicator starts disabled, in generic wait-bar mode, with no phases.
            bGenericWait = true;
        }

        public int TotPhase
        {
            get { return tot_phase; }
            set { if (tot_phase != value) { tot_phase = value; OnPropertyChanged(new PropertyChangedEventArgs("TotPhase")); } }
        }

        public int CurrPhase
        {
            get { return curr_phase; }
            set { if (curr_phase != value) { curr_phase = value; OnPropertyChanged(new PropertyChangedEventArgs("CurrPhase")); } }
        }

        public bool IsWaitBar
        {
            get { return bGenericWait; }
            set { if (bGenericWait != value) { bGenericWait = value; OnPropertyChanged(new PropertyChangedEventArgs("IsWaitBar")); } }
        }

        public bool IsMarquee
        {
            get { return bMarquee; }
            set { if (bMarquee != value) { bMarquee = value; OnPropertyChanged(new PropertyChangedEventArgs("IsMarquee")); } }
        }

        public double Value
        {
            get { return val; }
            set { if (val != value) { val = value; OnPropertyChanged(new PropertyChangedEventArgs("Value")); } }
        }

        public bool HasCancel
        {
            get { return bHasCancel; }
            set { if (bHasCancel != value) { bHasCancel = value; OnPropertyChanged(new PropertyChangedEventArgs("HasCancel")); } }
        }

        public void StartWaitBar()
        {
            IsWaitBar = true;
            // If the bar is already enabled, this write also sets Value back to 0.
            IsEnabled = true;
            IsMarquee = true;
            HasCancel = false;
        }

        public void StopWaitBar()
        {
            // Disabling from the enabled state sets Value to 0. IsWaitBar and IsMarquee keep their
            // last values.
            IsEnabled = false;
            HasCancel = false;
        }
    }
}
