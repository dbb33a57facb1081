using System.ComponentModel;
using System.Windows;
using Shared;

namespace veltaVik
{
    /// <summary>
    /// A device's wait bar: every change is passed to the main window's NotifyWaitBar, which
    /// copies it to the device's rows in the list, the firmware manager and the board-swap wizard.
    /// </summary>
    public class WaitingParamsInterface : WaitingParams
    {
        private readonly MainWindow mainwin;
        private readonly DeviceParams device;

        public WaitingParamsInterface(MainWindow win, DeviceParams dev)
        {
            mainwin = win;
            device = dev;
            PropertyChanged += OnWaitBarChanged;
        }

        private void OnWaitBarChanged(object sender, PropertyChangedEventArgs e)
        {
            // A device made before the main window (the core's placeholder) reaches it later.
            MainWindow win = mainwin;
            if (win == null && Application.Current is App)
                win = (Application.Current as App).nucore.MainWin;
            if (win != null && device != null)
                win.NotifyWaitBar(device, this);
        }
    }
}
