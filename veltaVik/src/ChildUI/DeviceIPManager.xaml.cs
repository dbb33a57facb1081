/*
 * A WPF child window for viewing and changing a device's IP address, in either static or automatic
 * (DHCP) mode. The constructor fills the mode combo box, and ShowWnd loads the device's current
 * mode and address into the controls. The selection handler swaps the manual and automatic panels.
 * The OK handler builds the new address from four numeric fields. If the address or mode differs
 * from the device's current settings, it pings any new address and sends a change request, then
 * closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Shared;
using DSPComponent;

namespace veltaVik.ChildUI
{
    /// <summary>
    /// Interaction logic for DeviceIPManagerUI.xaml
    /// </summary>
    public partial class DeviceIPManagerUI : GenericChildUI
    {

        /// <summary>
        /// Tags 0 and 1 mark the static and automatic items. The selection handler decides by index
        /// while IsAutoIP decides by Tag, so the two agree only while items are added in this
        /// order.
        /// </summary>
        public DeviceIPManagerUI(DeviceParams dev) : base(null, dev, Shared.ChildUIID.CHANGEIPMANAGER)
        {
            App app = Application.Current as App;

            InitializeComponent();

            //Mode
            RadComboBoxItem item1 = new RadComboBoxItem();
            item1.Content = app.nucore.lang.GetLabel(LabelID.LBL_2224_IP_MODE_STATIC);
            item1.Tag = 0;
            this.CMB_IPmode.Items.Add(item1);

            RadComboBoxItem item2 = new RadComboBoxItem();
            item2.Content = app.nucore.lang.GetLabel(LabelID.LBL_2225_IP_MODE_AUTOMATIC);
            item2.Tag = 1;
            this.CMB_IPmode.Items.Add(item2);

            // Static is the default until ShowWnd applies the device's real mode.
            CMB_IPmode.SelectedIndex = 0;
        }

        public override void ShowWnd()
        {
            App app = Application.Current as App;
            base.ShowWnd();

            // Each of the four address bytes is shown in its own numeric field as a nullable
            // double, with the full address string shown separately for reference.
            CMB_IPmode.SelectedIndex = CurrDevice.devinfo.comm_info.bUseDHCP ? 1 : 0;
            TXT_currIP.Text = CurrDevice.devinfo.comm_info.AddressString;
            TXT_IPval1.Value = new double?( CurrDevice.devinfo.comm_info.Address[0]);
            TXT_IPval2.Value = new double?(CurrDevice.devinfo.comm_info.Address[1]);
            TXT_IPval3.Value = new double?(CurrDevice.devinfo.comm_info.Address[2]);
            TXT_IPval4.Value = new double?(CurrDevice.devinfo.comm_info.Address[3]);

            // Index 1 is the automatic item added by the constructor.
            RadComboBoxItem item = (RadComboBoxItem)CMB_IPmode.Items[1];
            item.IsEnabled = app.nucore.network_info.bUseDHCP;  //true = PC has automatic IP Address

            UpdateUI();
        }

        /// <summary>
        /// Raised while the IsAutoIP setter changes the selection, so the selection handler returns
        /// without touching the panels.
        /// </summary>
        bool bSuppressNotification = false;
        /// <summary>
        /// Reads false when nothing is selected; otherwise true only for the item tagged 1.
        /// </summary>
        private bool IsAutoIP
        {
            get
            {
                RadComboBoxItem item = CMB_IPmode.SelectedItem as RadComboBoxItem;
                if (item == null) return false;
                return ((int)item.Tag) == 1;
            }
            set
            {
                bSuppressNotification = true;
                int val = value ? 1 : 0;
                foreach (RadComboBoxItem cmbItem in CMB_IPmode.Items)
                {
                    if (((int)cmbItem.Tag) == val)
                    {
                        CMB_IPmode.SelectedItem = cmbItem;
                        break;
                    }
                }
                bSuppressNotification = false;
            }
        }
        public override void UpdateUI()
        {
         
        }

        private void CMB_IPmode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSuppressNotification) return;
            if (CMB_IPmode.SelectedItem == null) return;
            if (!(CMB_IPmode.SelectedItem is RadComboBoxItem)) return;

            // Index 0 is the static item, which shows the manual address panel; any other index
            // shows the automatic panel.
            if(CMB_IPmode.SelectedIndex == 0)
            {
                PNL_manualIP.Visibility = Visibility.Visible;
                PNL_autoIP.Visibility = Visibility.Collapsed;
            }
            else
            {
                PNL_manualIP.Visibility = Visibility.Collapsed;
                PNL_autoIP.Visibility = Visibility.Visible;
            }
        }

        private void MLT_ok_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // If any of the four fields is empty, the method returns early, leaving the window
            // open and sending nothing.
            byte[] newIP = new byte[4];

            if (TXT_IPval1.Value.HasValue)
                newIP[0] = (byte)TXT_IPval1.Value.Value;
            else
                return;
            if (TXT_IPval2.Value.HasValue)
                newIP[1] = (byte)TXT_IPval2.Value.Value;
            else
                return;
            if (TXT_IPval3.Value.HasValue)
                newIP[2] = (byte)TXT_IPval3.Value.Value;
            else
                return;
            if (TXT_IPval4.Value.HasValue)
                newIP[3] = (byte)TXT_IPval4.Value.Value;
            else
                return;

     

            bool bNewIP = CurrDevice.devinfo.comm_info.Address[0] != newIP[0] ||
                CurrDevice.devinfo.comm_info.Address[1] != newIP[1] ||
                CurrDevice.devinfo.comm_info.Address[2] != newIP[2] ||
                CurrDevice.devinfo.comm_info.Address[3] != newIP[3];
            // a change between static and automatic (DHCP) alone is sent too
            if (bNewIP || IsAutoIP != CurrDevice.devinfo.comm_info.bUseDHCP)
            {
                //Ping a new address to see if it is not being used (the current one is the device's own)
                if (bNewIP && NUCoreCommunication.NUCoreCommClass.PingIP_wrapper(newIP, true))
                {
                    app.nucore.ShowMessageBox(Window.GetWindow(this), Shared.MessageBoxType.Error, 
                         MessageBoxButton.OK, app.nucore.lang.GetMsg(MsgID.MSG_0213_IP_ALREADY_IN_USE), null, DontShowEnum.NONE, null);
                }
                else
                {
                    // Both flags are passed by ref, but their values after the call are not read
                    // here.
                    bool bChangeOnlyDHCP = false;
                    bool bMultiCast = false;
                    // The wait bar starts before the request; subnet mask and gateway are resent
                    // unchanged from the device's current info.
                    CurrDevice.waitbar.StartWaitBar();
                    CurrDevice.DevMsg_SendNewAddress_Req(newIP, 
                        CurrDevice.devinfo.comm_info.subnetmask, CurrDevice.devinfo.comm_info.gateway, IsAutoIP, ref bChangeOnlyDHCP, ref bMultiCast, 0u);
                }
            }

            // Reached after a request is sent, after the in-use error box, or when nothing
            // changed, so the window closes in each of those cases.
            this.Close();
        }

        private void MLT_canc_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RadMaskedTextInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Leaves the key event unhandled so it continues to route to other handlers.
            e.Handled = false;
        }
    }
}
