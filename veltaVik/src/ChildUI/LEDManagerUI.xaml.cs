/*
 * Lists the real devices known to the app core and starts an LED identification test on any of
 * them. ShowWnd either asks the main window to run a discovery, when no devices are known yet, or
 * rebuilds DevList from the core's device list. HideWnd stops discovery. Clicking a device's image
 * starts the test and sets its IdentState to 1, and OnTestLEDEnd sets it back to 0 when the test
 * for that serial number ends.
 */
using Shared;
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommonDefLibrary;
using CustomControlLibrary;

namespace veltaVik.ChildUI
{
    #region LEDManagerUI
    public partial class LEDManagerUI : GenericChildUI, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set true by ShowWnd and false by HideWnd, so it tells whether the window is currently
        /// shown.
        /// </summary>
        public bool IsReady;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }
        private ObservableCollection <DeviceElemInfo> dev_list;
        /// <summary>
        /// The ItemsControl binds this through ElementName. The setter raises PropertyChanged, so
        /// replacing the whole collection also refreshes the list.
        /// </summary>
        public ObservableCollection<DeviceElemInfo> DevList
        {
            get { return (this.dev_list); }
            set
            {
                this.dev_list = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("DevList"));
            }
        }
        public LEDManagerUI() : base(null, null, ChildUIID.LEDMANAGERUI)
        {
            InitializeComponent();
            DevList = new ObservableCollection<DeviceElemInfo>();

            App app = Application.Current as App;
            LBL_discoveryinfo.Text = app.nucore.lang.GetMsg(MsgID.PRODUCTRANGETEST);
            BTN_discovery.Content = app.nucore.lang.GetLabel(LabelID.BUTTON_DISCOVERY);
            BTN_close.Content = "CLOSE";
        }
        public bool IsWaitbarVisible
        {
            get { return (bool)GetValue(IsWaitbarVisibleProperty); }
            set { SetValue(IsWaitbarVisibleProperty, value); }
        }
        /// <summary>
        /// Drives the progress panel's Visibility through BoolToVis. The default is false, so the
        /// bar starts hidden.
        /// </summary>
        public static readonly DependencyProperty IsWaitbarVisibleProperty =
            DependencyProperty.Register("IsWaitbarVisible", typeof(bool), typeof(LEDManagerUI),
                new FrameworkPropertyMetadata()
                {
                });

        public override void ShowWnd()
        {
            IsReady = true;
            ShowDiscoveryProgressBar(false);
            App app = Application.Current as App;
            // With no known devices, a discovery is requested instead of showing an empty list.
            if (app.nucore.devices_list.Count == 0) app.nucore.MainWin.DoDiscoveryButton();
            else UpdateDeviceList();
            base.ShowWnd();
        }
        public override void HideWnd()
        {
            base.HideWnd();
            App app = Application.Current as App;
            app.nucore.StopDiscovery();
            IsReady = false;
        }

        public override void UpdateUI()
        {
        }
        /// <summary>
        /// Only the first entry with a matching serial number is reset.
        /// </summary>
        public void OnTestLEDEnd(ulong sn, ErrorLog err)
        {
            var app = Application.Current as App;
            foreach (var item in DevList)
            {
                if (item.SN == sn)
                {
                    item.IdentState = 0;
                    break;
                }
            }
        }
        /// <summary>
        /// Clears and refills the same collection instance, which notifies the bound list itself.
        /// Only devices whose IsReal is true are kept.
        /// </summary>
        public void UpdateDeviceList()
        {
            App app = Application.Current as App;
            DevList.Clear();
            foreach (var item in app.nucore.devices_list)
            {
                if (item.IsReal)
                {
                    DeviceElemInfo dev = new DeviceElemInfo(item);
                    DevList.Add(dev);
                }
            }
        }
        /// <summary>
        /// Returns true only when the visibility actually changed. For example, calling with false
        /// while the bar is already hidden returns false and does nothing.
        /// </summary>
        public bool ShowDiscoveryProgressBar(bool bShow)
        {
            if (this.IsWaitbarVisible != bShow)
            {
                this.IsWaitbarVisible = bShow;
                return (true);
            }
            return (false);
        }
        private void BTN_discovery_Click(object sender, RoutedEventArgs e)
        {
            // A click is ignored while the wait bar is shown.
            if (IsWaitbarVisible) return;
            App app = Application.Current as App;
            app.nucore.logman.Log(32988, 0, 0, 0, 0, 0, 1, 0, null, null);
            app.nucore.MainWin.DoDiscoveryButton();
        }

        private void BTN_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MLT_ledtest_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            var elem = sender as MultiStateImage;
            if (elem == null) return;
            // The image sits inside the item template's StackPanel, whose DataContext is the
            // DeviceElemInfo for that row.
            DeviceElemInfo info = (elem.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (info == null) return;
            if (!info.IsSelectable) return;

            // The serial number is looked up again in the core, and the test runs only if the
            // device is still known and real.
            var dev_radio = app.nucore.GetDeviceFromSN(info.SN);
            if (dev_radio == null) return;
            if (!dev_radio.IsReal) return;

            // IdentState becomes 1 only when the state machine accepts the LED test start.
            if (dev_radio.StateMachine_ManProductTest_Init(ManTestType.LED, null, null, Window.GetWindow(this)))
            {
                info.IdentState = 1;
            }
        }
    }
    #endregion
}
