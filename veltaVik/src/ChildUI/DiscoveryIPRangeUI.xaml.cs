/*
 * Runs a device-discovery dialog in three modes: one address, a start–stop range, or a hand-picked
 * list of up to six rows. The combo box selection decides which panels show and how Discovery
 * builds the target list. Discovery locks the inputs, passes the list to nucore.DiscoveryDevice
 * and saves the mode and list to settings. NotifyPingIp takes a pinged address and a progress
 * fraction, removes a matching target and moves the progress bar, and the dialog closes once
 * progress reaches 1.0. In the list mode, each row is an IPElemInfo bound to a template row, and
 * its address is read from the IPAddressControl attached when that row loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using veltaVik.UCCollection;
using Shared;
using CommonDefLibrary;

namespace veltaVik.ChildUI
{
    /// <summary>
    /// Interaction logic for DiscoveryIPRangeUI.xaml
    /// </summary>
    public partial class DiscoveryIPRangeUI : GenericChildUI
    {
        /// <summary>
        /// One row of the hand-picked list. It keeps its starting address until its
        /// IPAddressControl is attached, and after that CurrIP reads the control directly. CurrIP
        /// must not be read before SetIPControl, because ipctrl is only assigned there.
        /// </summary>
        public class IPElemInfo : INotifyPropertyChanged
        {
            bool isBtnAddVisible;
            bool isDeleteBtnVisible;
            /// <summary>
            /// Private four-byte copy, so later changes to the caller's array do not change the
            /// row's starting address.
            /// </summary>
            byte[] init_ip;
            IPAddressControl ipctrl;
            String descr;
            public int IDX;
            public IPElemInfo(int _idx, byte[] ip)
            {
                init_ip = new byte[4];
                Array.Copy(ip, init_ip, 4);
                // Only indexes 0 to 4 start with the add button, so a row created at index 5 (the
                // sixth, the limit in BTN_newip_Click) starts without it.
                isBtnAddVisible = _idx < 5;
                UpdateIdx(_idx);
            }

            /// <summary>
            /// Called again after a deletion to renumber the rows. The label is one-based, so index
            /// 2 becomes "IP 3".
            /// </summary>
            public void UpdateIdx(int _idx)
            {
                this.IDX = _idx;
                this.Description = "IP " + (this.IDX + 1).ToString();
            }

            public byte[] CurrIP
            {
                get
                {
                    return ipctrl.IP;
                }
            }

            /// <summary>
            /// Pushes the stored starting address into the control. IPAddressControl_Loaded calls
            /// this once the template row exists.
            /// </summary>
            public void SetIPControl(IPAddressControl ctrl)
            {
                ipctrl = ctrl;
                ipctrl.IP = init_ip;
            }

            public bool IsAddBtnVisible
            {
                get { return isBtnAddVisible; }
                set
                {
                    if (isBtnAddVisible != value)
                    {
                        isBtnAddVisible = value;
                        Raise(PropertyChanged, "IsAddBtnVisible");
                    }
                }
            }
            public bool IsDeleteBtnVisible
            {
                get { return isDeleteBtnVisible; }
                set
                {
                    if (isDeleteBtnVisible != value)
                    {
                        isDeleteBtnVisible = value;
                        Raise(PropertyChanged, "IsDeleteBtnVisible");
                    }
                }
            }
            public String Description
            {
                get { return descr; }
                set
                {
                    if (descr != value)
                    {
                        descr = value;
                        Raise(PropertyChanged, "Description");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void Raise(PropertyChangedEventHandler handler, string propertyName)
            {
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Mirrors the combo box selection; the setter keeps the two in step.
        /// </summary>
        private DiscoveryByIPEnum discovery_type;
        /// <summary>
        /// Set in Discovery and not cleared afterwards, so any later click on the main button
        /// closes the dialog instead of starting again.
        /// </summary>
        private bool bDoingDiscovery;
        /// <summary>
        /// Targets of the current scan. NotifyPingIp removes each matched address, so the entries
        /// left are targets not yet matched.
        /// </summary>
        private List<byte[]> discoveringIP_list;

        private ObservableCollection<IPElemInfo> ip_list;
        public ObservableCollection<IPElemInfo> IPList
        {
            get { return ip_list; }
            set
            {
                ip_list = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IPList"));
            }
        }

        /// <summary>
        /// Each combo item's Tag holds a DiscoveryByIPEnum, which DiscoveryType and
        /// CMB_type_SelectionChanged cast back. No item is selected here; UpdateUI sets the mode.
        /// </summary>
        public DiscoveryIPRangeUI(Window _owner) : base(_owner, null, ChildUIID.DISCOVERYIPRANGEUI)
        {
            InitializeComponent();

            bDoingDiscovery = false;
            discoveringIP_list = new List<byte[]>();
            App app = Application.Current as App;
            Header = app.nucore.lang.GetLabel(LabelID.LABEL_ID_NETWORK_DEVICE_DISCOVERY);

            this.CMB_type.Items.Clear();
            var cmb_item1 = new Telerik.Windows.Controls.RadComboBoxItem();
            cmb_item1.Content = app.nucore.lang.GetLabel(LabelID.LABEL_ID_SIMPLE); cmb_item1.Tag = DiscoveryByIPEnum.Single;
            this.CMB_type.Items.Add(cmb_item1);
            var cmb_item2 = new Telerik.Windows.Controls.RadComboBoxItem();
            cmb_item2.Content = app.nucore.lang.GetLabel(LabelID.LABEL_ID_RANGE); cmb_item2.Tag = DiscoveryByIPEnum.Range;
            this.CMB_type.Items.Add(cmb_item2);
            var cmb_item3 = new Telerik.Windows.Controls.RadComboBoxItem();
            cmb_item3.Content = app.nucore.lang.GetLabel(LabelID.LABEL_ID_DISCREATIONARY); cmb_item3.Tag = DiscoveryByIPEnum.List;
            this.CMB_type.Items.Add(cmb_item3);

            IPList = new ObservableCollection<IPElemInfo>();
        }

        /// <summary>
        /// Stores the mode and selects the item whose Tag matches. That selection raises
        /// CMB_type_SelectionChanged, which lays out the panels and writes the same value back
        /// here.
        /// </summary>
        public DiscoveryByIPEnum DiscoveryType
        {
            get { return this.discovery_type; }
            set
            {
                discovery_type = value;

                foreach (Telerik.Windows.Controls.RadComboBoxItem item in this.CMB_type.Items)
                {
                    var option = (DiscoveryByIPEnum)item.Tag;
                    if (option == this.discovery_type)
                    {
                        this.CMB_type.SelectedItem = item;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A dependency property, so the progress bar bound to it (Minimum 0, Maximum 100) follows
        /// changes. It starts at 0.
        /// </summary>
        public static readonly DependencyProperty WaitValueProperty =
           DependencyProperty.Register("WaitValue",
                                       typeof(double), typeof(DiscoveryIPRangeUI),
                                       new FrameworkPropertyMetadata((double)0.0));
        public double WaitValue
        {
            get { return (double)GetValue(WaitValueProperty); }
            set { SetValue(WaitValueProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        /// <summary>
        /// Autosave stays paused while the dialog is shown; HideWnd resumes it.
        /// </summary>
        public override void ShowWnd()
        {
            base.ShowWnd();
            (Application.Current as App).nucore.PauseAutosave(true);
        }
        public override void HideWnd()
        {
            base.HideWnd();
            App app = Application.Current as App;
            // Stopping the pings here means hiding the dialog also ends a scan that is still
            // running.
            app.nucore.StopPingIPs();
            app.nucore.PauseAutosave(false);
        }

        public override void UpdateUI()
        {
            App app = Application.Current as App;
            if (app.nucore.swsettings.IPDiscovery_List.Count > 0)
            {
                this.ipstart.IP = app.nucore.swsettings.IPDiscovery_List[0];
                this.ipstop.IP = app.nucore.swsettings.IPDiscovery_List[app.nucore.swsettings.IPDiscovery_List.Count - 1];
            }
            // Set after the IP fields, because selecting the list mode can seed a row from
            // ipstart.IP.
            DiscoveryType = app.nucore.swsettings.IPDiscovery_Mode;

           // Rebuilds the rows from the saved list, replacing any row the selection handler
           // seeded. Only the last row keeps the add button. If the saved list is empty, no rows
           // are left.
           if( this.DiscoveryType == DiscoveryByIPEnum.List)
            {
                IPList.Clear();
                int cnt = app.nucore.swsettings.IPDiscovery_List.Count;
                for (int i = 0; i < cnt; ++i)
                {
                    var byip = app.nucore.swsettings.IPDiscovery_List[i];
                    var newelem = new IPElemInfo(this.IPList.Count, byip);

                    if (i != cnt - 1)
                        newelem.IsAddBtnVisible = false;
                    IPList.Add(newelem);
                }
            }
        }

        /// <summary>
        /// One button serves both roles: it starts the scan, then, relabelled Cancel, closes the
        /// dialog. DoNextOP is set on both paths.
        /// </summary>
        private void MLT_discovery_Click(object sender, RoutedEventArgs e)
        {
            DoNextOP = true;

            if (this.bDoingDiscovery)
            {
                Close();
            }
            else
            {
                Discovery();
            }
        }

        public override void NextOP()
        {
        }

        /// <summary>
        /// Builds the target list for the current mode, starts discovery and saves the mode and
        /// list.
        /// </summary>
        private void Discovery()
        {
            this.bDoingDiscovery = true;
            SetEnableDuringDiscovery();

            discoveringIP_list.Clear();
            if (this.DiscoveryType == DiscoveryByIPEnum.Single)
            {
                this.discoveringIP_list.Add(this.ipstart.IP);
            }
            else if (this.DiscoveryType == DiscoveryByIPEnum.Range)
            {
                byte[] start_ip = this.ipstart.IP;
                byte[] stop_ip = this.ipstop.IP;
                long start_num = ((long)start_ip[0] << 24) | ((long)start_ip[1] << 16) | ((long)start_ip[2] << 8) | (long)start_ip[3];
                long stop_num = ((long)stop_ip[0] << 24) | ((long)stop_ip[1] << 16) | ((long)stop_ip[2] << 8) | (long)stop_ip[3];
                for (long ipn = start_num; ipn <= stop_num; ++ipn)
                {
                    byte[] tmp_ip = new byte[4] { (byte)((ipn >> 24) & 0xFF), (byte)((ipn >> 16) & 0xFF), (byte)((ipn >> 8) & 0xFF), (byte)(ipn & 0xFF) };
                    discoveringIP_list.Add(tmp_ip);
                }
            }
            else if (this.DiscoveryType == DiscoveryByIPEnum.List)
            {
                foreach (var elem in this.IPList)
                {
                    var ip = elem.CurrIP;
                    // An all-zero row (a new, unedited row) is skipped. Each kept address is
                    // copied, so the list holds its own arrays whatever the control returns.
                    if (ip[0] != 0 || ip[1] != 0 || ip[2] != 0 || ip[3] != 0)
                    {
                        var tmp_ip = new byte[4];
                        Array.Copy(ip, tmp_ip, 4);
                        discoveringIP_list.Add(tmp_ip);
                    }
                }
            }

            App app = Application.Current as App;
            Object[] op_param = new Object[] { this.DiscoveryType, this.discoveringIP_list, false, null };
            app.nucore.DiscoveryDevice(DiscoveryMode.byIP, op_param, refreshui: true, getdevparam_func: null);

            // Saved right after the scan starts; UpdateUI reads these settings the next time.
            app.nucore.swsettings.WriteIPDisscovery(this.DiscoveryType, this.discoveringIP_list);
        }

        /// <summary>
        /// val is a fraction from 0 to 1, scaled to percent. The bar only moves forward: 0.42 shows
        /// 42, and a later 0.40 is ignored. At 1.0 or more the dialog closes.
        /// </summary>
        public void UpdateWaitBarValue(double val)
        {
            var joined_val = (double)val * 100.0;
            if (joined_val > this.WaitValue)
                WaitValue = joined_val;
            if (val >= 1.0)
            {
                Close();
            }
        }

        /// <summary>
        /// Returns true only when ip matches a pending target. Addresses whose first or second
        /// octet is 0 never match but still move the progress bar.
        /// </summary>
        public bool NotifyPingIp(byte[] ip, double val)
        {
            bool check_discovered_dev = false;
            if (ip[0] != 0 && ip[1] != 0)
            {
                foreach (var target_ip in this.discoveringIP_list)
                {
                    if (target_ip[0] == ip[0] && target_ip[1] == ip[1] && target_ip[2] == ip[2] && target_ip[3] == ip[3])
                    {
                        check_discovered_dev = true;
                        // Only the first match is removed, so a target listed twice needs two
                        // reports. The break is required, because continuing the foreach after
                        // Remove would throw.
                        this.discoveringIP_list.Remove(target_ip);
                        break;
                    }
                }
            }
            UpdateWaitBarValue(val);
            return check_discovered_dev;
        }

        /// <summary>
        /// Locks the start/stop fields and the mode while a scan runs, and turns the start button
        /// into Cancel.
        /// </summary>
        private void SetEnableDuringDiscovery()
        {
            this.PNL_StartIP.IsEnabled = false;
            this.PNL_StopIP.IsEnabled = false;
            this.CMB_type.IsEnabled = false;
            this.MLT_discovery.Content = "Cancel";
        }

        private void CMB_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Telerik.Windows.Controls.RadComboBox item = sender as Telerik.Windows.Controls.RadComboBox;
            if (item == null) return;

            var selected_item = item.SelectedItem as Telerik.Windows.Controls.RadComboBoxItem;
            if (selected_item == null) return;

            this.DiscoveryType = (DiscoveryByIPEnum)selected_item.Tag;
            // SIMPLE shows only the start field, labelled "IP". RANGE shows start and stop.
            // DISCREATIONARY shows only the row list.
            this.PNL_StartIP.Visibility = this.DiscoveryType != DiscoveryByIPEnum.List ? Visibility.Visible : Visibility.Collapsed;
            this.PNL_StopIP.Visibility = this.DiscoveryType == DiscoveryByIPEnum.Range ? Visibility.Visible : Visibility.Collapsed;
            this.PNL_iplist.Visibility = this.DiscoveryType == DiscoveryByIPEnum.List ? Visibility.Visible : Visibility.Collapsed;
            if (this.DiscoveryType == DiscoveryByIPEnum.Single)
            {
                LBL_StartIP.Text = "IP";
            }
            else if (this.DiscoveryType == DiscoveryByIPEnum.Range)
            {
                LBL_StartIP.Text = "Start IP";
            }
            else if (this.DiscoveryType == DiscoveryByIPEnum.List)
            {
                // Entering list mode with no rows seeds one row from the current ipstart address.
                if(this.IPList.Count<=0)
                {
                    var new_elem = new IPElemInfo(IPList.Count, ipstart.IP);

                    IPList.Add(new_elem);
                }
            }

            if (this.DiscoveryType == DiscoveryByIPEnum.List)
            {
                // Taller window to make room for the rows.
                this.Height = 380.0;
            }
            else
            {
                this.Height = 300.0;
            }
        }

        private void BTN_newip_Click(object sender, RoutedEventArgs e)
        {
            if (this.IPList.Count >= 6)
                return;
            foreach (var temp_elem in IPList)
            {
                temp_elem.IsAddBtnVisible = false;
            }
            var new_elem = new IPElemInfo(this.IPList.Count, new byte[] { 0, 0, 0, 0 });
            this.IPList.Add(new_elem);
        }

        private void BTN_deleteip_Click(object sender, RoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadButton item = sender as Telerik.Windows.Controls.RadButton;
            if (item == null) return;
            var elem = item.DataContext as IPElemInfo;
            if (elem == null) return;
            // Row 0 can never be removed, so at least one row always remains and IPList[cnt - 1]
            // below is valid.
            if (elem.IDX == 0)
                return;
            IPList.Remove(elem);

            int cnt = IPList.Count;
            // Renumbering keeps IDX equal to each row's position and keeps the labels consecutive.
            for (int i=0;i< cnt; ++i)
            {
                IPList[i].UpdateIdx(i);
            }

            IPList[cnt - 1].IsAddBtnVisible = true;
        }

        /// <summary>
        /// Attaches the template's IPAddressControl to its row. This must happen before Discovery
        /// reads CurrIP.
        /// </summary>
        private void IPAddressControl_Loaded(object sender, RoutedEventArgs e)
        {
            IPAddressControl item = sender as IPAddressControl;
            if (item == null) return;
            var elem = item.DataContext as IPElemInfo;
            if (elem == null) return;

            elem.SetIPControl(item);
        }

        /// <summary>
        /// Shows the delete button on hover, except on row 0, which cannot be deleted.
        /// </summary>
        private void IPElement_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            if (item == null) return;
            var elem = item.DataContext as IPElemInfo;
            if (elem == null) return;
            if (elem.IDX == 0)
                return;

            elem.IsDeleteBtnVisible = true;
        }
        private void IPElement_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            if (item == null) return;
            var elem = item.DataContext as IPElemInfo;
            if (elem == null) return;
            if (elem.IDX == 0)
                return;
            elem.IsDeleteBtnVisible = false;
        }
    }
}
