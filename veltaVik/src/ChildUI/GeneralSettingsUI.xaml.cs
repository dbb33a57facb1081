/*
 * Lets the user pick a network adapter, one of its IP addresses and the DHCP flag, then stores the
 * choice in the shared settings and asks the adapter service to switch to it. ShowWnd refreshes
 * the adapter list and fills the adapter combo. Through its selection handler, that combo refills
 * the IP combo and the DHCP state. MLT_ok_Click first runs CheckChangeAdapter, which blocks a
 * change of adapter while a real device is listed. It then applies the selection only when it
 * differs from the saved settings. All state is read from and written to the App's nucore object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shared;
using System.ComponentModel;
using System.Windows.Threading;

using System.Windows.Ink;

using Telerik.Windows.Controls;


using Microsoft.Win32;

namespace veltaVik.ChildUI
{
    /// <summary>
    /// Logica di interazione per GeneralSettingsUI.xaml
    /// </summary>
    public partial class GeneralSettingsUI : GenericChildUI
    {
        public GeneralSettingsUI() : base(null, null, ChildUIID.GENERALSETTINGSUI)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set while the UseDHCP setter updates the text, so the click handler on that text returns
        /// early during the update.
        /// </summary>
        private bool bSuppressNotifications = false;

        public override void ShowWnd()
        {
            App app;

            app = (Application.Current as App)!;
            base.ShowWnd();

            LBL_UDPPort.Text = app.nucore.lang.GetLabel(LabelID.General_Settings_UDPPort);
            LBL_adapter.Text = app.nucore.lang.GetLabel(LabelID.General_Settings_Adapter);
            LBL_useDHCP.Text = app.nucore.lang.GetLabel(LabelID.General_Settings_DHCP);

            // Refreshed first because both combos are built from the core's adapter indexes and
            // UpdateUI reselects by SelectedAdapterIdx.
            app.nucore.adapter.UpdateAdapterList();
            UpdateComboAdapterAndIPList();
            UpdateUI();
        }
        /// <summary>
        /// Backing value for UseDHCP; writing it directly leaves the On/Off text unchanged.
        /// </summary>
        public bool useDHCP;

        public bool UseDHCP
        {
            get { return useDHCP; }
            set
            {
                bSuppressNotifications = true;
                useDHCP = value;

                TXT_useDHCP.Text = useDHCP ? "On" : "Off";
                bSuppressNotifications = false;
            }
        }

        public override void UpdateUI()
        {
            App app;

            app = (Application.Current as App)!;


            // The port is fixed, so it is only displayed and never saved.
            TXT_UDPPort.Text = 31000.ToString();
            // When this changes the index, CMB_adapter_SelectionChanged runs and rebuilds the IP
            // list and DHCP state.
            CMB_adapter.SelectedIndex = app.nucore.adapter.SelectedAdapterIdx;
        }

        /// <summary>
        /// Declared with new, so it hides the base class event; OnPropertyChanged raises only this
        /// one.
        /// </summary>
        public new event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        private void CMB_adapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CMB_adapter.SelectedItem == null)
                return;
            // The fill methods add only RadComboBoxItem entries, so a missing or foreign selection
            // is ignored.
            if (!(CMB_adapter.SelectedItem is Telerik.Windows.Controls.RadComboBoxItem))
                return;

            // Shows the info message if another adapter is picked while real devices exist; the
            // selection is kept, and MLT_ok_Click checks again before saving.
            CheckChangeAdapter();
            UpdateComboIPList();

            App app = Application.Current as App;
            PNL_useDHCP.IsEnabled = app.nucore.adapter.AdapterHasDHCP(CMB_adapter.SelectedIndex);
            // An adapter without DHCP forces UseDHCP to false, so OK passes false to SetNewAdapter
            // for it.
            UseDHCP = PNL_useDHCP.IsEnabled ? app.nucore.swsettings.AdapterUseDHCP : false;
        }

        private void CMB_IPlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }



        private void TAB_main_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Returns true, after showing an info message, only when the combo points at an adapter
        /// other than the active one and at least one entry in devices_list has IsReal set;
        /// reselecting the active adapter, or having only non-real devices, returns false.
        /// </summary>
        private bool CheckChangeAdapter()
        {
            App app = Application.Current as App;
            bool bRet = false;

            //Questo serve per mandare un messaggio perchè cambi adapter ORA!
            if (CMB_adapter.SelectedIndex != app.nucore.adapter.SelectedAdapterIdx)
            {
                bool bConnOrRes = false;
                foreach (var dev in app.nucore.devices_list)
                {
                    if (dev.IsReal == true)
                    {
                        bConnOrRes = true;
                        break;
                    }
                }
                if (bConnOrRes == true)
                {
                    app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Information, MessageBoxButton.OK,
                                              app.nucore.lang.GetMsg(MsgID.GenSet_ChangeAdapter_Message), null,
                                              DontShowEnum.NETWORK_CLEARALL, null);
                    bRet = true;
                }
            }
            return bRet;

        }

        private void MLT_ok_Click(object sender, RoutedEventArgs e)
        {
            App app;

            app = Application.Current as App;
            //Questo serve per mandare un messaggio perchè cambi adapter ORA!
            if (CheckChangeAdapter() == true)
                return;

            app.nucore.MainWin.SetWaitCursor();

            // Values as currently shown in the combos; when GetIP returns null, the IP is left out
            // of the comparison below.
            string netadptOld = app.nucore.adapter.GetAdapterDescription(CMB_adapter.SelectedIndex);
            byte[] ipadptOld = app.nucore.adapter.GetIP(CMB_adapter.SelectedIndex, CMB_IPlist.SelectedIndex);

                                      
            if (netadptOld != app.nucore.swsettings.NetAdapter ||
                app.nucore.swsettings.AdapterUseDHCP != UseDHCP ||
                (ipadptOld != null && (app.nucore.swsettings.IPAdapter == null ||
                                     ipadptOld[0] != app.nucore.swsettings.IPAdapter[0] ||
                                     ipadptOld[1] != app.nucore.swsettings.IPAdapter[1] ||
                                     ipadptOld[2] != app.nucore.swsettings.IPAdapter[2] ||
                                     ipadptOld[3] != app.nucore.swsettings.IPAdapter[3])))
            {
                app.nucore.swsettings.NetAdapter = netadptOld;
                app.nucore.swsettings.IPAdapter = ipadptOld;
                // When the adapter lacks DHCP the saved flag is kept, while SetNewAdapter still
                // receives the forced false.
                if (PNL_useDHCP.IsEnabled)
                    app.nucore.swsettings.AdapterUseDHCP = UseDHCP;

                app.nucore.adapter.SetNewAdapter(CMB_adapter.SelectedIndex, CMB_IPlist.SelectedIndex, UseDHCP);
            }
            // Logged on every OK that passes the adapter check, whether or not anything changed.
            app.nucore.logman.Log(32819, app.nucore.swsettings.CreateLogVal(), 0, 255, 0, null, 0, null, null, null);
            bool bChanges = false;
            bool bReset = false;

            if(bChanges |bReset)
            {
                app!.nucore.MainWin!.UpdateMainGUI(bReset, false);
            }
            // Pairs with SetWaitCursor above, before the dialog closes.
            app.nucore.MainWin.RestoreCursor();
            Close();
        }
        private void MLT_canc_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Rebuilds the IP combo for the adapter shown in CMB_adapter. The saved IP index is
        /// preselected only when that adapter is the active one; otherwise index 0 is chosen. Tag
        /// keeps each item's position.
        /// </summary>
        private void UpdateComboIPList()
        {
            App app = Application.Current as App;
            CMB_IPlist.Items.Clear();
            int adIPListSel = 0;
            if (CMB_adapter.SelectedIndex == app.nucore.adapter.SelectedAdapterIdx)
                adIPListSel = app.nucore.adapter.SelectedIPIdx;
            for (int ii = 0; ii < app.nucore.adapter.GetIPListCount(CMB_adapter.SelectedIndex); ii++)
            {
                string ipStr = app.nucore.adapter.GetIPString(CMB_adapter.SelectedIndex, ii);
                var radItem = new Telerik.Windows.Controls.RadComboBoxItem();
                radItem.Content = ipStr;
                radItem.Tag = ii;
                CMB_IPlist.Items.Add(radItem);
                if (adIPListSel == ii)
                    CMB_IPlist.SelectedIndex = ii;
            }
        }

        private void MLT_useDHCP_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bSuppressNotifications) return;
            
            // Goes through the setter so the On/Off text follows the value.
            UseDHCP = !UseDHCP;
        }
     
       

        /// <summary>
        /// Setting SelectedIndex inside the loop fires the adapter selection handler, which already
        /// refreshes the IP list and DHCP state; the call after the loop rebuilds the IP list once
        /// more for the final selection, including when no adapter matches the active index.
        /// </summary>
        private void UpdateComboAdapterAndIPList()
        {
            App app = Application.Current as App;
            CMB_adapter.Items.Clear();
            for (int ii = 0; ii < app.nucore.adapter.AdapterListCount; ii++)
            {
                string adDesc = app.nucore.adapter.GetAdapterDescription(ii);
                var radItem = new Telerik.Windows.Controls.RadComboBoxItem();
                radItem.Content = adDesc;
                radItem.Tag = ii;
                CMB_adapter.Items.Add(radItem);
                if (app.nucore.adapter.SelectedAdapterIdx == ii)
                {
                    PNL_useDHCP.IsEnabled = app.nucore.adapter.AdapterHasDHCP(ii);
                    UseDHCP = PNL_useDHCP.IsEnabled ? app.nucore.swsettings.AdapterUseDHCP : false;

                    CMB_adapter.SelectedIndex = ii;
                }
            }
            UpdateComboIPList();
        }
    }
}
