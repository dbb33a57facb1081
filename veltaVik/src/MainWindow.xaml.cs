/*
 * Drives the main window of the speaker tool. It copies the core's device and group lists into the
 * bound DevList and GroupList collections, turns clicks, menus and context menus into core
 * commands, and passes core callbacks on to whichever child dialog is open. Selection drives most
 * of the screen: SelectDevice or SelectGroup marks one row, UpdateControlBoard fills the control
 * board from it, and the PEQ editor and the small per-row charts follow. Modal children are kept
 * in child_list while they are open, and PrewShowChild and CloseChild share one shadow overlay
 * among them. Mute and solo clicks become per-group mute flags, which are sent to the devices only
 * when they change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Data.Model;
using System.Windows.Threading;
using CommonDefLibrary;
using CustomControlLibrary;
using Shared;
using Telerik.Windows.Controls;
using veltaVik.ChildUI;
using veltaVik.UCCollection;

namespace veltaVik
{
    // **************************************************************
    // Class: MainWindow
    // Word: MAIN
    // Description: Main UI class
    // **************************************************************
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
	    // ------------------------
	    // resources
	    public static readonly DependencyProperty IsWaitbarVisibleProperty = DependencyProperty.Register("IsWaitbarVisible", typeof(bool), typeof(MainWindow), new FrameworkPropertyMetadata());
	    /// <summary>
	    /// Backs the wait bar that the XAML lays over the speaker list. ShowDiscoveryProgressBar
	    /// writes it, and DoDiscoveryButton refuses to start a new discovery while it is true.
	    /// </summary>
	    public bool IsWaitbarVisible
        {
            get { return (bool)GetValue(IsWaitbarVisibleProperty); }
            set { SetValue(IsWaitbarVisibleProperty, value); }
        }

        /// <summary>
        /// Holds the value computed from the text of the message box now on screen, or 0 when none
        /// is up. ShowMessageBox compares against it so that the same text, asked for again while
        /// its box is still open, is not shown a second time.
        /// </summary>
        private int msgbox_chksum;
        /// <summary>
        /// Every child window the main window can reach. fwmanUI and textlogUI are added once in
        /// the constructor and stay for the window's lifetime. Modal dialogs are added by
        /// PrewShowChild and removed by CloseChild. The *_IsVisible and *_Handle lookups and the
        /// callback routers search this list by type and take the first match.
        /// </summary>
        public List<GenericChildUI> child_list;
        /// <summary>
        /// Shared guard for UI-driven handlers: while it is true, the speaker-type combo ignores
        /// selection changes and both name editors drop their text on lost focus.
        /// UpdateControlBoard and the combo handler set it around their own edits, and
        /// EDT_editbox_KeyDown sets it on Escape to cancel a rename.
        /// </summary>
        private bool bSuppressNotifications;
        /// <summary>
        /// While true, UpdateSelectedMiniEQ returns at once. SupressMiniEQUpdate raises it and the
        /// 200 ms miniequpd_timer lowers it.
        /// </summary>
        public bool bSupressMiniEQUpdate; 
        /// <summary>
        /// Row whose context menu was opened last. MENU_Device_Opening sets it, and the device
        /// context-menu click handlers act on this row rather than on the current selection.
        /// </summary>
        private DeviceElemInfo device_menu;
        /// <summary>
        /// Group row whose context menu was opened last. MENU_Group_Opening sets it, and the group
        /// menu handlers act on it.
        /// </summary>
        private GroupElementInfo group_menu;
        /// <summary>
        /// ID of the group whose identify run was started last, or -1 when none is pending.
        /// OnIdentifyEnd uses it to clear that group's icon and then sets it back to -1.
        /// </summary>
        private int currIdent_ID;
        /// <summary>
        /// Lets MainWindow_ContentRendered do its work only on the first ContentRendered event.
        /// </summary>
        private bool bFirstRender;


        /// <summary>
        /// Back PEQView and PEQView_fromDevice, which the XAML styles read. PEQView shows the PEQ
        /// editor and hides the control board. The pair also decides whether the close button
        /// appears in the speaker header (fromDevice true) or in the group header (false).
        /// </summary>
        private bool peqView;
        private bool peqView_fromdevice;

        // mini eq
        private DispatcherTimer updateminieq_timer;
        /// <summary>
        /// updateminieq_timer (500 ms) delays the selected row's mini EQ refresh after PEQ edits,
        /// and miniequpd_timer (200 ms) ends a mini EQ suppression window. Both act as one-shot
        /// timers because each Tick handler stops its own timer.
        /// </summary>
        private DispatcherTimer miniequpd_timer;

        /// <summary>
        /// A single firmware-manager window, reused by every ShowUpdateFirmwareManager call instead
        /// of being created again. The firmware callbacks below forward to it whether or not it is
        /// visible.
        /// </summary>
        private FirmawareManagerUI fwmanUI;
        private TextLogUI textlogUI;

        private List<MenuBase> openedmenu_list;
        private ObservableCollection<DeviceElemInfo> dev_list;
        private ObservableCollection<GroupElementInfo> group_list;

        public bool NeedBassWarning { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Rows bound to the speaker ItemsControl. The setter raises PropertyChanged so that
        /// replacing the whole collection rebinds the list. Adds and removes inside it are reported
        /// by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<DeviceElemInfo> DevList
        {
            get { return dev_list; }
            set
            {
                dev_list = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DevList"));
            }
        }

        public ObservableCollection<GroupElementInfo> GroupList
        {
            get { return group_list; }
            set
            {
                group_list = value;
                OnPropertyChanged(new PropertyChangedEventArgs("GroupList"));
            }
        }


        // * Main Form constructors **************
        public MainWindow()
        {
            // InitializeComponent has to run first: every statement below writes to named XAML
            // elements, and those do not exist until it has built the tree.
            InitializeComponent();
            msgbox_chksum = 0;
            child_list = new List<GenericChildUI>();
            DevList = new ObservableCollection<DeviceElemInfo>();
            GroupList = new ObservableCollection<GroupElementInfo>();
            openedmenu_list = new List<MenuBase>();
            ContentRendered += MainWindow_ContentRendered;
            currIdent_ID = -1;
            device_menu = null;
            group_menu = null;
            // Starts true so that, when the PEQ editor is first opened, the close button defaults
            // to the speaker header.
            PEQView_fromDevice = true;
            App thisapp = Application.Current as App;

            // Manufacturer admin mode decides the layout. It extends the title, shows the Admin
            // menu, the board-swap button and the alternate logo state, and it hides Connect and
            // disables Load preset.
            bool bisAdminON = thisapp.nucore.admin.IsManAdminON_regardlessSuperAdmin;
            Title = thisapp.nucore.lang.GetLabel(LabelID.LBL_SOLNEREX);
            if (bisAdminON) Title += " for Distributors";


            // UIlabel
            MENU_File_Preferences.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_PREFERENCES);
            MENU_File_Feedback.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_SENDFEEDBACK);
            MENU_File_ViewLog.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_SHOWLOG);
            MENU_File_Exit.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_EXIT);

            MENU_Admin_BoardSwap.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_BOARDSWAPWIZARD);
            MENU_Admin_LEDTest.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_LEDMANAGER);

            MENU_Admin.Visibility = (bisAdminON == true) ? Visibility.Visible : Visibility.Collapsed;

            MENU_File_Language.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_LANGUAGE);
            MENU_File_Credits.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_CREDITS);

            MENU_Update.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_UPDATE);
            MENU_Update_Device.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_FW_MANAGER);
            MENU_Device.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_DEVICE);
            MENU_Device_DefaultParams.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_DEFAULTPARAMS);
            MENU_Device_FactoryReset.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_RESTOREROOT);
            MENU_Device_SortList.Header = thisapp.nucore.lang.GetLabel(LabelID.LBL_SORTLIST);

            // speaker group
            LBL_pnlspeaker_header.Text = thisapp.nucore.lang.GetLabel(LabelID.LBL_SPEAKER);

            // button
            BTN_discovery.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_CONNECT);
            BTN_discovery.Visibility = (bisAdminON == true) ? Visibility.Collapsed : Visibility.Visible;
            BTN_boardswap.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_BOARDSWAPWIZARD);
            BTN_boardswap.Visibility = (bisAdminON == true) ? Visibility.Visible : Visibility.Collapsed;

            // group panel
            LBL_pnlgroup_header.Text = thisapp.nucore.lang.GetLabel(LabelID.LBL_GROUP);

            // preset
            TXT_pnlpreset_header.Text = thisapp.nucore.lang.GetLabel(LabelID.LBL_PRESETS);
            BTN_loadpreset.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_LOAD);
            BTN_loadpreset.IsEnabled = !bisAdminON;
            BTN_savepreset.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_SAVE);
            TXT_upload.Text = thisapp.nucore.lang.GetLabel(LabelID.LBL_TRANSFER);

            // peq UI
            BTN_close_devpeq.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_CLOSE);
            BTN_close_grpeq.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_CLOSE);

            // group button manager
            BTN_creategroup.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_CREATEGROUP);
            BTN_managegroup.Content = thisapp.nucore.lang.GetLabel(LabelID.LBL_EDITGROUPS);

            // waitbar
            LBL_progressbar.Text = thisapp.nucore.lang.GetLabel(LabelID.LBL_IMPORTFILE);

            // swlogo
            MTL_swlogo.State = (bisAdminON == true) ? 1 : 0;

            // asterisk
            TXT_warning_asterisk.Text = thisapp.nucore.lang.GetLabel(LabelID.LBL_WARNINGASTERISK);

            // ALIVE for spectrum
            updateminieq_timer = new DispatcherTimer();
            // Both timers are created stopped. UpdateDisplay and SupressMiniEQUpdate start them
            // when needed.
            updateminieq_timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            updateminieq_timer.Tick += Updateminieq_timer_Tick;


            // ALIVE for suppress miniequpdate
            miniequpd_timer = new DispatcherTimer();
            miniequpd_timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            miniequpd_timer.Tick += MiniEqUpdater_timer_Tick;

            // Created once and kept in child_list for the window's lifetime, so routing code can
            // reach these windows even while they are hidden.
            fwmanUI = new FirmawareManagerUI();
            fwmanUI.HideOnClose = true;
            child_list.Add(fwmanUI);

            textlogUI = new TextLogUI();
            textlogUI.HideOnClose = true;
            child_list.Add(textlogUI);


            // subUI
            VCB.InitUI();

            // close waitdlg
            thisapp.CloseWait();

            // Topmost is kept only until the first render. MainWindow_ContentRendered clears it,
            // so the window comes to the front at startup without staying above other windows.
            Topmost = true;


            // on render end do theses
            ContentRendered += MainWindow_ContentRendered;

            // chart library theme
            EQChartLibrary.ThemeManager.AddCustomTheme();
        }


        // * Miniequpdate Supress timer **************
        private void Updateminieq_timer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();

            // The timer stops itself, so each start gives one tick. UpdateDisplay restarts it only
            // when it is idle, so a burst of PEQ edits gives one mini EQ refresh 500 ms after the
            // first edit.
            UpdateSelectedMiniEQ();
        }
        /// <summary>
        /// Redraws the mini EQ of one row: the first selected device, or, if no device is selected,
        /// the first selected group. ResetMiniEQ clears the old curve before UpdateMiniEQ
        /// recomputes it. Nothing happens while bSupressMiniEQUpdate is set or when nothing is
        /// selected.
        /// </summary>
        private void UpdateSelectedMiniEQ()
        {
            if (bSupressMiniEQUpdate == true)
                return;

            bool okdev = false;
            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.IsSelected == true)
                {
                    dev.ResetMiniEQ();
                    dev.UpdateMiniEQ();
                    okdev = true;
                    break;
                }
            }
            if (okdev == false)
            {
                foreach (GroupElementInfo gr in GroupList)
                {
                    if (gr.IsSelected == true)
                    {
                        gr.ResetMiniEQ();
                        gr.UpdateMiniEQ();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Schedules one refresh of every device row's mini EQ one second later, on a new timer.
        /// Each call creates its own timer, so three calls give three refreshes. Unlike
        /// UpdateSelectedMiniEQ, this path ignores bSupressMiniEQUpdate and does not touch group
        /// rows.
        /// </summary>
        public void UpdateAllMiniEQ_Patch()
        {
            DispatcherTimer ALIVE_BeforeBlockCalmDown = new DispatcherTimer();
            ALIVE_BeforeBlockCalmDown.Interval = new TimeSpan(0, 0, 1);
            ALIVE_BeforeBlockCalmDown.Tick += UpdateAllMiniEQTimer_Tick;
            ALIVE_BeforeBlockCalmDown.Start();
        }

        private void UpdateAllMiniEQTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            foreach (DeviceElemInfo dev in DevList)
            {
                dev.ResetMiniEQ();
                dev.UpdateMiniEQ();
            }
        }


        public bool PEQView
        {
            get { return peqView; }
            set
            {
                peqView = value;

                OnPropertyChanged(new PropertyChangedEventArgs("PEQView"));
            }
        }
        public bool PEQView_fromDevice
        {
            get { return peqView_fromdevice; }
            set
            {
                peqView_fromdevice = value;

                OnPropertyChanged(new PropertyChangedEventArgs("PEQView_fromDevice"));
            }
        }

        #region PUBLIC METHODS


        /// <summary>
        /// Only the first call gets past bFirstRender, so later ContentRendered events do nothing
        /// here. Dropping Topmost ends the startup bring-to-front. Only after that does the core
        /// check for a newer software version and for an autosave file.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            if (bFirstRender == true)
                return;
            bFirstRender = true;

            // ------------------
            Topmost = false;
            App appl = Application.Current as App;


            // ------------------


            appl.nucore.CheckNewSWVersion();
            appl.nucore.CheckForAutosaveFile();
        }







        /// <summary>
        /// The core can veto closing: if OnFormClosing returns false, the close is cancelled and
        /// nothing is logged. Otherwise the exit is logged before the window goes away.
        /// </summary>
        private void Main_OnClosing(object sender, CancelEventArgs e)
        {
            App apl = Application.Current as App;
            if (apl.nucore.OnFormClosing() == false)
            {
                e.Cancel = true;
                return;
            }


            apl.nucore.logman.Log(0x8001, 0, 0, 0xff, 0, null, 0, null, null, null);

        }


        public bool IsUpdatingDevice()
        {
            return fwmanUI.IsUpdatingDevice();
        }

        #endregion

        #region MENU Events

        /// <summary>
        /// SubmenuOpened is a routed event, so it can also come from nested items. Comparing the
        /// source's name with MENU_File makes the rebuild run only when the File menu itself opens.
        /// The Update, Device and Admin handlers below use the same filter.
        /// </summary>
        private void MENU_File_ShowMenu(object sender, RoutedEventArgs rea)
        {
            if (rea == null)
                return;
            Telerik.Windows.Controls.RadMenuItem source = rea.Source as Telerik.Windows.Controls.RadMenuItem;
            if (source == null)
                return;
            if (source.Name != MENU_File.Name)
                return;

            ShowMenuFile();
        }

        /// <summary>
        /// Rebuilds the language list every time the menu opens, so the check mark follows the
        /// saved language. Discovery by IP is shown only when the admin data is loaded.
        /// </summary>
        private void ShowMenuFile()
        {
            App apl = Application.Current as App;

            // language
            AddMenuLanguage_Items(MENU_File_Language);          // language

            MENU_File_DiscoveryByIP.Visibility = (apl.nucore.admin.IsLoaded == true) ? Visibility.Visible : Visibility.Collapsed;
        }


        private void MENU_Update_ShowMenu(object sender, RoutedEventArgs rea)
        {
            if (rea == null)
                return;
            Telerik.Windows.Controls.RadMenuItem source = rea.Source as Telerik.Windows.Controls.RadMenuItem;
            if (source == null)
                return;
            if (source.Name != MENU_Update.Name)
                return;

            ShowMenuUpdate();
        }

        /// <summary>
        /// The firmware manager entry needs at least one device in the core's device list; DevList
        /// is not consulted.
        /// </summary>
        private void ShowMenuUpdate()
        {
            App app = Application.Current as App;

            // enable (+device)
            MENU_Update_Device.IsEnabled = (app.nucore.devices_list.Count > 0) ? true : false;
        }


        private void MENU_Device_ShowMenu(object sender, RoutedEventArgs rea)
        {
            if (rea == null)
                return;
            Telerik.Windows.Controls.RadMenuItem source = rea.Source as Telerik.Windows.Controls.RadMenuItem;
            if (source == null)
                return;
            if (source.Name != MENU_Device.Name)
                return;

            ShowMenuDevice();
        }

        /// <summary>
        /// Default parameters and factory reset need a selected row that is a real device, so a
        /// list with only virtual or unselected rows disables them. Sorting needs at least one row
        /// of any kind.
        /// </summary>
        private void ShowMenuDevice()
        {
            // minireset
            bool okselect = false;
            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.IsSelected == true && dev.device.IsReal == true)
                {
                    okselect = true;
                    break;
                }
            }

            MENU_Device_DefaultParams.IsEnabled = (okselect == true) ? true : false;
            MENU_Device_FactoryReset.IsEnabled = (okselect == true) ? true : false;

            // SortList
            MENU_Device_SortList.IsEnabled = (DevList.Count > 0) ? true : false;
        }

        private void MENU_Admin_ShowMenu(object sender, RoutedEventArgs rea)
        {
            if (rea == null)
                return;
            Telerik.Windows.Controls.RadMenuItem source = rea.Source as Telerik.Windows.Controls.RadMenuItem;
            if (source == null)
                return;
            if (source.Name != MENU_Admin.Name)
                return;

            ShowMenuAdmin();
        }

        private void ShowMenuAdmin()
        {
            // ok. nothing
        }

        /// <summary>
        /// Fills the version line and, in admin mode, a service note, then opens the credits popup.
        /// The popup takes focus and mouse capture, and any click on its image or its texts closes
        /// it through CreditsUI_Click.
        /// </summary>
        public void ShowCredits()
        {
            App apl = Application.Current as App;

            // version
            TXT_credits_version.Text = "2026  v" + apl.nucore.SWVersion.GetVersionString(VERSION.VERSION_ONLY);


            bool bisAdminON = apl.nucore.admin.IsManAdminON_regardlessSuperAdmin;
            if (bisAdminON == true)
                TXT_credits_forservice.Text = "FOR SERVICE ONLY";



            CreditsUI.IsOpen = true;
            CreditsUI.Focus();
            CreditsUI.CaptureMouse();
        }

        private void CreditsUI_Click(object sender, RoutedEventArgs e)
        {
            CreditsUI.IsOpen = false;
        }

        /// <summary>
        /// Clears the menu and refills it from the language manager. Each item shows the caption,
        /// keeps the language ID in Tag for MENU_Language_Click, and is checked when that ID equals
        /// the saved setting. With no languages the menu stays empty.
        /// </summary>
        private void AddMenuLanguage_Items(Telerik.Windows.Controls.RadMenuItem hmenu)
        {
            App app = Application.Current as App;
            LanguageManager langmng = app.nucore.lang;

            hmenu.Items.Clear();

            if (langmng.Count > 0)
            {
                for (int iter = 0; iter < langmng.Count; iter++)
                {
                    Telerik.Windows.Controls.RadMenuItem item = new Telerik.Windows.Controls.RadMenuItem();
                    item.Header = langmng.GetLanguageInfo(iter).caption;
                    item.Tag = langmng.GetLanguageInfo(iter).ID;
                    item.IsCheckable = true;
                    item.Click += MENU_Language_Click;

                    if (langmng.GetLanguageInfo(iter).ID == app.nucore.swsettings.Lang)
                        item.IsChecked = true;
                    hmenu.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Choosing a different language stores it in the settings, logs it and tells the user a
        /// restart is needed; labels already set in the constructor are not applied again here.
        /// Choosing the language already saved only shows a warning message.
        /// </summary>
        private void MENU_Language_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadMenuItem item = sender as Telerik.Windows.Controls.RadMenuItem;
            if (item == null)
                return;
            App app = Application.Current as App;
            LanguageManager langmng = app.nucore.lang;

            int selected = (int)item.Tag;
            if (selected != GeneralSWSettingsManager.Instance.Lang)
            {
                ShowMessageBox(this, MessageBoxType.Information, MessageBoxButton.OK, langmng.GetMsg(MsgID.MGS_RESTART));
                app.nucore.logman.Log(0x800A, (uint)selected, 0, 0xff, 0, null, 0, null, null, null);
                GeneralSWSettingsManager.Instance.Lang = selected;
                return;
            }

            ShowMessageBox(this, MessageBoxType.Information, MessageBoxButton.OK, langmng.GetMsg(MsgID.MGS_WARNINGLANG));
        }

        private void MENU_Update_Device_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            App app = Application.Current as App;
            ShowUpdateFirmwareManager(app.nucore.CurrentDevice);
        }

        private void MENU_Device_DefaultParams_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            VCB.RestoreToDefault();
        }

        /// <summary>
        /// The confirmation text is the device name, a newline, then the message. Only OK opens the
        /// restore dialog; Cancel leaves the device untouched.
        /// </summary>
        private void MENU_Device_FactoryReset_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            App app = Application.Current as App;
            string msg = app.nucore.CurrentDevice.Name;
            msg += ":\n";
            msg += app.nucore.lang.GetMsg(MsgID.MSG_FACTORYRESET);

            if (app.nucore.ShowMessageBox(MessageBoxType.Question, MessageBoxButton.OKCancel, msg) == MessageBoxResult.OK)
            {
                ShowRestoreDeviceUI(app.nucore.CurrentDevice);
            }
        }

        /// <summary>
        /// Reorders rows by the speaker-type order in list_alltype, which is read from the first
        /// row before the list is cleared. For each type it moves one row with that type, searching
        /// from the end of the list. Rows left over keep their order at the end. Example: rows
        /// A(type X), B(type Y), C(type X) with order [X, Y] become C, B, A: C is the last X, B is
        /// the only Y, and A is left over.
        /// </summary>
        private void MENU_Device_SortList_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (DevList.Count == 0)
                return;
            List<DeviceElemInfo> template = new List<DeviceElemInfo>();
            foreach (DeviceElemInfo elem in DevList)
            {
                template.Add(elem);
            }

            ZoneSideType[] list_type = DevList[0].list_alltype;
            DevList.Clear();

            foreach (ZoneSideType one_type in list_type)
            {
                for (int iter = template.Count - 1; iter >= 0; iter--)
                {
                    if (template[iter].device.SpeakerIDType == one_type)
                    {
                        DevList.Add(template[iter]);
                        template.RemoveAt(iter);
                        break;
                    }
                }
            }

            foreach (DeviceElemInfo remelem in template)
            {
                DevList.Add(remelem);
            }
        }
        #endregion

        #region BUTTON Events

        private void BTN_discovery_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).nucore.logman.Log(0x80DC, 0, 0, 0, 0, 0, 0, 0, null, null);
            DoDiscoveryButton();
        }

        private void BTN_boardswap_Click(object sender, RoutedEventArgs e)
        {
            ShowBoardSwapWizard();
        }


        /// <summary>
        /// Starts a fresh discovery unless the wait bar already shows one running. An offline
        /// session is left first: its groups are removed, the window switches back to online, and
        /// Notify_AsteriskPosChange(0, false) hides the position warning, because a serial number
        /// of 0 leaves every device counted as in position. The core's device list is emptied
        /// before discovery starts.
        /// </summary>
        public void DoDiscoveryButton()
        {
            App app = Application.Current as App;
            if (IsWaitbarVisible == true)
                return;

            if (app.nucore.OfflineSystem == true)
                app.nucore.groups_manager.RemoveGroup(-1);

            SetMainOffline(false);
            Notify_AsteriskPosChange(0, false);

            app.nucore.ClearDevicesList();
            app.nucore.DiscoveryDevice(DiscoveryMode.ALL, null);
        }


        private void BTN_creategroup_Click(object sender, RoutedEventArgs e)
        {
            ShowGroupManagerUI(null);
        }

        /// <summary>
        /// Passes the ID of the first selected group, or -1 when none is selected. Both values are
        /// non-null, while BTN_creategroup_Click passes null.
        /// </summary>
        private void BTN_managegroup_Click(object sender, RoutedEventArgs e)
        {
            int update_id = -1;
            foreach (GroupElementInfo grinfo in GroupList)
            {
                if (grinfo.IsSelected == true)
                {
                    update_id = grinfo.ID;
                    break;
                }
            }
            ShowGroupManagerUI(update_id);
        }

        /// <summary>
        /// Registers a child and raises the shared shadow overlay if it is not already up. The
        /// result says whether this caller raised the shadow, and the caller must pass it to
        /// CloseChild. Example: a first child gets true and the shadow appears. A second child
        /// opened while the first is up gets false. Closing the second leaves the shadow; closing
        /// the first hides it.
        /// </summary>
        public bool PrewShowChild(GenericChildUI ui)
        {
            bool bShow = false;
            child_list.Add(ui);
            if (PNL_childshadow.IsVisible == false)
            {
                PNL_childshadow.Visibility = Visibility.Visible;
                bShow = true;
            }
            return bShow;
        }

        /// <summary>
        /// Hides the shadow only for the caller that raised it. It then drops the child from
        /// child_list so the type lookups stop finding it.
        /// </summary>
        public void CloseChild(GenericChildUI ui, bool bHideShadow)
        {
            if (bHideShadow == true)
                PNL_childshadow.Visibility = Visibility.Collapsed;

            child_list.Remove(ui);
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes. The child is unregistered and the shadow
        /// lowered before NextOP, so whatever NextOP starts runs with the dialog already out of
        /// child_list. grID is null to create a group, or an ID (-1 when none is selected) to
        /// manage one.
        /// </summary>
        private void ShowGroupManagerUI(int? grID)
        {
            GroupManagerUI dlg = new GroupManagerUI(DevList, grID);
            bool bShow = PrewShowChild(dlg);

            // strange behaviour
            dlg.ShowDialog();
            CloseChild(dlg, bShow);

            dlg.NextOP();
        }

        /// <summary>
        /// Same show, unregister, NextOP order as ShowGroupManagerUI, here for the restore dialog
        /// that RestoreDeviceUIState reports to.
        /// </summary>
        private void ShowRestoreDeviceUI(DeviceParams dev)
        {            
            RestoreDeviceUI ui = new RestoreDeviceUI(dev);
            bool bShow = PrewShowChild(ui);

            ui.ShowDialog();
            CloseChild(ui, bShow);
            ui.NextOP();
        }

        private void ShowDeviceIPManagerUI(DeviceParams dev)
        {
            DeviceIPManagerUI ui = new DeviceIPManagerUI(dev);
            bool bShow = PrewShowChild(ui);

            ui.ShowDialog();
            CloseChild(ui, bShow);
            ui.NextOP();
        }

        /// <summary>
        /// Forwards to the first RestoreDeviceUI in child_list, so it has an effect only while
        /// ShowRestoreDeviceUI's dialog is open. ERR_NOERROR moves the dialog to the given state.
        /// Any other value reports the error, and the state is ignored.
        /// </summary>
        public void RestoreDeviceUIState(RestoreDeviceState state, ErrorLog err)
        {
            foreach (GenericChildUI elem in child_list)
            {
                RestoreDeviceUI elemtoupd = elem as RestoreDeviceUI;
                if (elemtoupd != null)
                {
                    if (err == ErrorLog.SUCCESS)
                        elemtoupd.SetState(state);
                    else
                        elemtoupd.SetError(err);
                    break;
                }                
            }
        }

        /// <summary>
        /// Reuses the one firmware manager. Owner and device are set on every call, and recovery
        /// and bNeedHWFix handling run before the visibility check. A window that is already open
        /// is only brought forward. Otherwise it is shown modally, with the shadow raised directly
        /// instead of through PrewShowChild, because fwmanUI is already permanently in child_list.
        /// </summary>
        public void ShowUpdateFirmwareManager(DeviceParams dev, bool bDoRecovery = false, bool bNeedHWFix = false)
        {
            fwmanUI.Owner = this;
            fwmanUI.CurrDevice = dev;
            if (bDoRecovery == true)
            {
                fwmanUI.DoRecoveryProcedure(dev);
            }
            if (bNeedHWFix == true)
                fwmanUI.UpdateGUI_onCheckHWFix(dev, bNeedHWFix);

            if (fwmanUI.IsVisible == true)
            {
                fwmanUI.BringToFront();
                return;
            }

            PNL_childshadow.Visibility = Visibility.Visible;
            _ = fwmanUI.ShowDialog();
            PNL_childshadow.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Both PEQ close buttons end up here. A null group ID takes ShowGroupPEq's close path.
        /// </summary>
        private void BTN_closepeq_Click(object sender, RoutedEventArgs e)
        {
            ShowGroupPEq(null, true);
        }




        #endregion

        #region MENUITEM Events

        private void MENU_File_Preferences_Click(object sender, RoutedEventArgs e)
        {
            ShowGeneralSettings();
        }

        private void MENU_File_Feedback_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            app.nucore.CreateLogFile(DateTime.Now);
        }

        private void MENU_File_ViewLog_Click(object sender, RoutedEventArgs e)
        {
            ShowTextLogUI();
        }

        private void MENU_File_DiscoveryByIP_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            app.nucore.MainWin.ShowDiscoveryDevice_byIPRange();
        }

        private void MENU_File_Credits_Click(object sender, RoutedEventArgs e)
        {
            ShowCredits();
        }

        private void MENU_File_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MENU_Admin_BoardSwap_Click(object sender, RoutedEventArgs e)
        {
            ShowBoardSwapWizard();
        }

        private void MENU_Admin_LEDTest_Click(object sender, RoutedEventArgs e)
        {
            ShowLEDManagerUI();
        }
        #endregion

        #region IMAGE Events

        /// <summary>
        /// A double click on a selectable row's name sets EditingName_Event. The XAML styles use
        /// that flag to hide the name text and show the editor in its place, and
        /// EDT_dspname_LostFocus clears the flag again.
        /// </summary>
        private void TXT_dspname_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                App app = Application.Current as App;
                TextBlock source = sender as TextBlock;
                if (source == null)
                    return;
                DeviceElemInfo dev = (source.Parent as FrameworkElement).DataContext as DeviceElemInfo;
                if (dev == null)
                    return;
                if (dev.IsSelectable == false)
                    return;
                dev.EditingName_Event = true;
            }
        }
        /// <summary>
        /// Sends the working settings to every real device. The window first switches back to
        /// online, so that every request is sent. Online devices start the asterisk state
        /// machine with FOP_EXPORTPRESET. Devices that are not online are marked synced and sent
        /// all control-board parameters.
        /// </summary>
        private void BTN_upload_Click(object sender, RoutedEventArgs e)
        {
            SetMainOffline(false);
            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.device.IsReal == false)
                    continue;
                
                if (dev.device.IsOnline == true)
                {
                    dev.device.StateMachine_SendCurrPot_forAsterisk_Init(FinalizeOpEnum.todo, 0, 0, null);
                }
                else
                {
                    dev.device.devinfo.IsSync = true;
                    dev.device.StateMachine_SendAllVCBParams_Init(true, true, 0);
                }
            }
        }

        /// <summary>
        /// Acts only when the state changes. It stores the state in the core, disables the Device
        /// and Update menus while offline, and swaps the Transfer button's background between the
        /// offlineBackground and darkBackground app resources.
        /// </summary>
        public void SetMainOffline(bool bOffline)
        {
            App app = Application.Current as App;
            if (app.nucore.OfflineSystem != bOffline)
            {
                app.nucore.OfflineSystem = bOffline;
                MENU_Device.IsEnabled = !bOffline;
                MENU_Update.IsEnabled = !bOffline;

                BTN_upload.Background = bOffline ? app.Resources["offlineBackground"] as SolidColorBrush : app.Resources["darkBackground"] as SolidColorBrush;
            }            
        }


        /// <summary>
        /// Opens one .solnerex file and loads it in mode 2, the value chosen when doAppend is false
        /// (1 is the doAppend choice). doAppend is fixed at false here.
        /// </summary>
        private void BTN_loadpreset_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Preset File (*.solnerex)|*.solnerex";
            dlg.Title = "Open Preset";
            dlg.Multiselect = false;

            if (dlg.ShowDialog() == true)
            {
                App app = Application.Current as App;               

                string filename = dlg.FileName;

                bool doAppend = false;

                app.nucore.LoadPresetFile((doAppend == true) ? 1 : 2, filename);
            }
        }

        #endregion






        /// <summary>
        /// The dialog can return a name with another extension, so the name is rebuilt to end in
        /// .solnerex. The check is case-sensitive: mix.txt and mix.SOLNEREX both become mix.solnerex
        /// in the same folder.
        /// </summary>
        private void BTN_savepreset_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Preset File (*.solnerex)|*.solnerex";
            dlg.Title = "Save Preset";

            if (dlg.ShowDialog() == true)
            {
                App app = Application.Current as App;

                string filename = dlg.FileName;

                if (System.IO.Path.GetExtension(filename) != ".solnerex")                {
                    filename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filename), System.IO.Path.GetFileNameWithoutExtension(filename));
                    filename += ".solnerex";
                }

                app.nucore.SavePresetFile(filename);
            }
        }


        #region RADBUTTON Events

        /// <summary>
        /// Shared by device and group rows. The row's DataContext decides which kind it is, and any
        /// other context is ignored. Visible range and range limit are set to the same values (X 10
        /// to 24000 on the log axis, Y -24 to 24), so the small chart cannot be zoomed or panned
        /// away from that window. The curve is drawn once setup is done.
        /// </summary>
        private void chart_Loaded(object sender, RoutedEventArgs e)
        {
            SciChart.Charting.Visuals.SciChartSurface chart = sender as SciChart.Charting.Visuals.SciChartSurface;
            if (chart == null)
                return;
            FrameworkElement parent = chart.Parent as FrameworkElement;
            if (parent == null)
                return;
            object dataContex = parent.DataContext;
            if (dataContex == null)
                return;

            GeneralElementInfo geninfo = null;
            if (dataContex is GroupElementInfo)
                geninfo = (dataContex as GroupElementInfo);
            else if (dataContex is DeviceElemInfo)
                geninfo = (dataContex as DeviceElemInfo);

            if (geninfo == null)
                return;

            SciChart.Charting.ThemeManager.SetTheme(chart, "Transparent");

            // setting chart
            chart.XAxis.VisibleRange = new DoubleRange(10, 24000);
            chart.XAxis.VisibleRangeLimit = new DoubleRange(10, 24000);
            chart.YAxis.VisibleRange = new DoubleRange(-24, 24);
            chart.YAxis.VisibleRangeLimit = new DoubleRange(-24, 24);



            geninfo.UpdateMiniEQ();
        }


        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            app.nucore.StopDiscovery();
        }



        /// <summary>
        /// OverrideCursor applies to the whole application until RestoreCursor runs. RestoreCursor
        /// clears the override so each control shows its own cursor again.
        /// </summary>
        public void SetWaitCursor()
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
        }
        public void RestoreCursor()
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        // ***************
        // Progress Bar
        public bool ShowDiscoveryProgressBar(bool bShow)
        {
            // Decides where discovery progress shows. With the board-swap wizard open, nothing is
            // shown and true is returned. With the LED manager open, its own bar is used and its
            // result is returned. Otherwise the main wait bar is set: true means it changed, false
            // that it already had that state.
            if (WizardBoardSwapUI_IsVisible == true)
            {
                return true;
            }

            if (LEDManagerUI_IsVisible == true)
            {
                return LEDMAnagerUI_Handle.ShowDiscoveryProgressBar(bShow);
            }

            if (IsWaitbarVisible != bShow)
            {
                IsWaitbarVisible = bShow;
                return true;
            }


            return false;
        }
        #endregion

        #region MUTE/SOLO
        /// <summary>
        /// A null value toggles the current state; true or false forces it. Muting clears solo, and
        /// SetDeviceSolo does the reverse, so a row is never both. DeviceMuteSoloManager then works
        /// out what every device actually sends.
        /// </summary>
        private void SetDeviceMute(DeviceElemInfo dev, bool? val)
        {
            bool bmute;
            if (val == null)
            {
                bmute = (dev.MuteState == 1) ? false : true;
            }
            else
            {
                bmute = (bool)val;
            }

            dev.MuteState = bmute ? 1 : 0;
            if (bmute == true && dev.SoloState == 1)
                dev.SoloState = 0;

            DeviceMuteSoloManager();
        }
        private void SetDeviceSolo(DeviceElemInfo dev, bool? val)
        {
            bool bsolo;
            if (val == null)
            {
                bsolo = (dev.SoloState == 1) ? false : true;
            }
            else
            {
                bsolo = (bool)val;
            }

            dev.SoloState = bsolo ? 1 : 0;
            if (bsolo == true && dev.MuteState == 1)
                dev.MuteState = 0;

            DeviceMuteSoloManager();
        }

        /// <summary>
        /// First checks whether all rows share one solo state. If they do (all soloed, or none),
        /// each device is muted only by its own mute flag. If they do not, a device is muted unless
        /// it is soloed and not muted. Example: solo 1,0,0 with mute 0,0,1 is mixed, so the first
        /// device plays and the other two are muted. Solo 1,1,1 behaves like no solo at all. An
        /// empty list does nothing.
        /// </summary>
        private void DeviceMuteSoloManager()
        {
            App app = Application.Current as App;
            int imem = app.nucore.CurrLiveMem;

            bool? Mastersolo = null;
            bool bSAMESTATE = true;

            // 1. MASTER
            foreach (DeviceElemInfo dev in DevList)
            {
                if (Mastersolo == null)
                    Mastersolo = (dev.SoloState == 1);
                else
                {
                    bool iterval = (dev.SoloState == 1);
                    if (iterval != (bool)Mastersolo)
                    {
                        bSAMESTATE = false;
                        break;
                    }
                }
            }

            foreach (DeviceElemInfo dev in DevList)
            {
                bool mymute = false;
                if (bSAMESTATE == true)
                    mymute = (dev.MuteState == 1); //OK!!
                else
                {
                    if (dev.MuteState == 1)
                        mymute = true;
                    else
                        mymute = (dev.SoloState == 0);
                }

                // Each device's mute is held in its default group's live parameters. Rows without
                // a default group (negative index) are skipped. A command is sent only when the
                // stored flag differs, so running this again with nothing changed sends nothing.
                int grp_id = dev.GetDefaultGroupIdx();
                if (grp_id < 0)
                    continue;

                GroupPresetParams gppar = app.nucore.GetGroupParams(imem, grp_id);
                if (gppar != null && gppar.bMute != mymute)
                {                 
                    gppar.bMute = mymute;                    
                    // The command key is the group ID plus GROUPID_BASEIDX, the same form
                    // GroupMuteSoloManager and the clear-missing handler use.
                    app.nucore.DSPSendCommand(grp_id + Defines.GROUPID_BASEIDX, true, (int)DevOpcode.GROUP_SET_ENABLE, imem, grp_id, 0, gppar);
                }
            }
        }

        /// <summary>
        /// Applies the rule of DeviceMuteSoloManager to group rows and their own group parameters.
        /// A group is muted if it is muted itself, or if solo states are mixed and it is not
        /// soloed. A command is sent only on a change.
        /// </summary>
        private void GroupMuteSoloManager()
        {
            App app = Application.Current as App;
            int imem = app.nucore.CurrLiveMem;

            bool? Mastersolo = null;
            bool bSAMESTATE = true;

            // 1. MASTER
            foreach (GroupElementInfo gr in GroupList)
            {
                if (Mastersolo == null)
                    Mastersolo = (gr.SoloState == 1);
                else
                {
                    bool iterval = (gr.SoloState == 1);
                    if (iterval != (bool)Mastersolo)
                    {
                        bSAMESTATE = false;
                        break;
                    }
                }
            }

            foreach (GroupElementInfo gr in GroupList)
            {
                bool mymute = false;
                if (bSAMESTATE == true)
                    mymute = (gr.MuteState == 1); //OK!!
                else
                {
                    if (gr.MuteState == 1)
                        mymute = true;
                    else
                        mymute = (gr.SoloState == 0);
                }
                GroupPresetParams gppar = app.nucore.GetGroupParams(imem, gr.ID);
                if (gppar != null && gppar.bMute != mymute)
                {
                    gppar.bMute = mymute;
                    app.nucore.DSPSendCommand(gr.ID + Defines.GROUPID_BASEIDX, true, (int)DevOpcode.GROUP_SET_ENABLE, imem, gr.ID, 0, gppar);
                }
            }
        }


        /// <summary>
        /// For each group row, compares the member count the core expects (nMod in the live memory,
        /// 0 if the group is not found) with the number of listed devices whose group list holds
        /// the group. Example: nMod 3 with two members found gives SetMissedDevice(2, 3); three or
        /// more found clears the warning with (0, 0).
        /// </summary>
        private void CheckDeviceAndGroup()
        {
            App app = Application.Current as App;
            int imem = app.nucore.CurrLiveMem;
            foreach (GroupElementInfo elem in GroupList)
            {
                int numMod = 0;
                foreach (GroupParams gr in app.nucore.GroupsList)
                    if (gr.ID == elem.ID)
                    {
                        numMod = gr.live[imem].nMod;
                        break;
                    }

                int numdev = 0;
                foreach (DeviceElemInfo dev in DevList)
                {
                    DeviceParams devpar = app.nucore.GetDeviceFromSN(dev.SN, null);
                    if (devpar == null)
                        continue;

                    if (devpar.GetGroupList(imem, 0).Contains(elem.ID) == true)
                        numdev++;
                }
                if (numdev < numMod)
                    elem.SetMissedDevice(numdev, numMod);
                else
                    elem.SetMissedDevice(0, 0);
            }
            
        }

        /// <summary>
        /// Selects the row with dev's serial number if that row is selectable and clears every
        /// other row, so at most one device row is selected. With bUpdateSel, all group selections
        /// are cleared too. A real or virtual device becomes the core's current device, and the
        /// control board is rebuilt here when SetCurrentDevice returns false or the board is still
        /// empty.
        /// </summary>
        private void SelectDevice(DeviceElemInfo dev, bool bUpdateSel)
        {
            App app = Application.Current as App;
            DeviceParams devparam = null;
            foreach (var def in DevList)
            {
                def.IsSelected = (def.SN == dev.SN && def.IsSelectable == true) ? true : false;
                if (def.IsSelected == true)
                {
                    devparam = app.nucore.GetDeviceFromSN(def.SN);
                }
            }
            if (bUpdateSel == true)
            {
                foreach (var grp in GroupList)
                {
                    grp.IsSelected = false;
                }
            }

            if (devparam != null && devparam.IsReal_or_Virtual == true)
            {
                if (app.nucore.SetCurrentDevice(devparam) == false || VCB.DeviceList.Count == 0)
                    UpdateControlBoard();
            }
        }
        /// <summary>
        /// Offline, both group buttons are disabled. Online, Create needs at least one row and no
        /// admin mode, and Manage needs a selected group.
        /// </summary>
        private void UpdateGroupBtn()
        {
            App app = Application.Current as App;
            if (app.nucore.OfflineSystem == true)
            {
                BTN_creategroup.IsEnabled = false;
                BTN_managegroup.IsEnabled = false;
                return;
            }

            bool bisAdminON = app.nucore.admin.IsManAdminON_regardlessSuperAdmin;

            if (bisAdminON == true)
            {
                BTN_creategroup.IsEnabled = false;
            }
            else
            {
                BTN_creategroup.IsEnabled = (DevList.Count > 0) ? true : false;
            }
            bool bselected = false;
            foreach (var gr in GroupList)
            {
                if (gr.IsSelected == true)
                {
                    bselected = true;
                    break;
                }
            }

            BTN_managegroup.IsEnabled = bselected;
        }



        /// <summary>
        /// The firmware manager is told first that the operation ended with err. The reset-failed
        /// warning is skipped while the board-swap wizard is open.
        /// </summary>
        public void UpdateUI_onDevConnectionError(DeviceParams dev, ErrorLog err)
        {
            UpdateGUI_onUpdateFirmwareEnd(dev, err);

            // do Other stuff
            if (WizardBoardSwapUI_IsVisible == false)
            {
                App app = Application.Current as App;
                app.nucore.ShowMessageBox(MessageBoxType.Warning, MessageBoxButton.OK, app.nucore.lang.GetMsg(MsgID.WRN_RESET_FAILED));
            }
        }

        /// <summary>
        /// Forwards to the board-swap wizard only while it is open. With no wizard registered, or
        /// with it hidden, the result is dropped.
        /// </summary>
        public void UpdateUI_onDevSyncAndExportEnds(ErrorLog err)
        {
            foreach(GenericChildUI elem in child_list)
            {
                BoardSwapWizardUI wizelem = elem as BoardSwapWizardUI;
                if (wizelem != null && wizelem.IsVisible == true)
                {
                    wizelem.onDevSyncAndExportEnds(err);
                    break;
                }
            }
        }

        /// <summary>
        /// Same rule: process events reach the wizard only while it is visible.
        /// </summary>
        public void OnNotifyProcEvent(ProcEventMessage e)
        {
            foreach (GenericChildUI elem in child_list)
            {
                BoardSwapWizardUI wizelem = elem as BoardSwapWizardUI;
                if (wizelem != null && wizelem.IsVisible == true)
                {
                    wizelem.OnNotifyProcEvent(e);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the row with the device's serial number, refreshes the state icon by serial
        /// number and sends core command 65316 for the device.
        /// </summary>
        public void OnConnectionError(DeviceParams dev)
        {
            {
                foreach (DeviceElemInfo elem in DevList)
                {
                    if (elem.SN == dev.SN)
                    {
                        DevList.Remove(elem);
                        break;
                    }
                }
            }
            OnConnectionStateChange(dev);
            (Application.Current as App).nucore.DSPSendCommand(0, true, 65316, 0, 0, 0, 0, dev);
        }

        public void UpdateUI_OnDeviceStandby(DeviceParams dev)
        {

            OnConnectionStateChange(dev);
        }

        /// <summary>
        /// The control panel is shown only for firmware at or above the SOLNEREX_VCB revision. Older
        /// firmware hides it, and the board is not rebuilt.
        /// </summary>
        public void UpdateGUI_onSetCurrDevice()
        {
            App apl = Application.Current as App;
            if (apl.nucore.CurrentDevice.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
            {
                PNL_control.Visibility = Visibility.Visible;
                UpdateControlBoard();
            }
            else
            {
                PNL_control.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// The firmware manager always receives the progress. While it is hidden, the values are
        /// also copied to the matching row's own wait bar so progress shows in the list. An open
        /// board-swap wizard receives them as well.
        /// </summary>
        public void NotifyWaitBar(DeviceParams dev, WaitingParamsInterface src)
        {
            fwmanUI.NotifyWaitBar(dev, src);

            if (fwmanUI.IsVisible == false)
            {
                foreach (var elem in DevList)
                {
                    if (elem.SN == dev.SN)
                    {
                        elem.waitbar.IsEnabled = src.IsEnabled;
                        elem.waitbar.TotPhase = src.TotPhase;
                        elem.waitbar.CurrPhase = src.CurrPhase;
                        elem.waitbar.IsWaitBar = src.IsWaitBar;
                        elem.waitbar.IsMarquee = src.IsMarquee;                        
                        elem.waitbar.Value = src.Value;

                        break;
                    }
                }
            }

            foreach (GenericChildUI elem in child_list)
            {
                BoardSwapWizardUI ui = elem as BoardSwapWizardUI;
                if (ui != null && ui.IsVisible == true)
                {
                    ui.NotifyWaitBar(src);
                    break;
                }
            }
        }

        public void NewEvent(DateTime time, string txt, string color)
        {
            textlogUI.NewEvent(time, txt, color);
        }

        /// <summary>
        /// The caption follows the message type unless one is given, and null text becomes empty. A
        /// value computed by SumVect_Wrapper over the characters is kept in msgbox_chksum while the
        /// box is up. If the same text is asked for again before it closes, for example from code
        /// running inside the modal loop, the call returns Cancel without a second box. Different
        /// texts that give an equal value are held back too. The answer is logged with the text
        /// flattened to one line.
        /// </summary>
        public MessageBoxResult ShowMessageBox(Window hWnd, MessageBoxType type, MessageBoxButton button, string text,
            string caption = null, DontShowEnum dontShowID = DontShowEnum.NONE, MessageBoxResult? defres = null)
        {
            MessageBoxResult res = MessageBoxResult.Cancel;
            App app = Application.Current as App;

            if (hWnd == null)
                hWnd = this;

            string strcap = String.Empty;
            switch (type)
            {
                case MessageBoxType.Question:
                    strcap = app.nucore.lang.GetLabel(LabelID.LBL_QUESTION);
                    break;
                case MessageBoxType.Warning:
                    strcap = app.nucore.lang.GetLabel(LabelID.LBL_WARNING);
                    break;
                case MessageBoxType.Information:
                    strcap = app.nucore.lang.GetLabel(LabelID.LBL_SOLNEREX);
                    break;
                case MessageBoxType.Monitor:
                    strcap = app.nucore.lang.GetLabel(LabelID.LBL_SOLNEREX);
                    break;
            }
            if (caption != null)
                strcap = caption;

            if (text == null)
                text = String.Empty;


            char[] chtext = text.ToCharArray();
            int chksum = DSPComponent.DSPWrapper.SumVect_Wrapper(chtext, chtext.Length);
            if (chksum != msgbox_chksum)
            {
                msgbox_chksum = chksum;
                res = NUMsgBox.ShowMessage(hWnd, type, button, text, strcap, dontShowID, defres);

                string txt = text.Replace("\n", " ");
                txt = txt.Replace("\r", " ");
                app.nucore.logman.Log(0x8027, 0, (uint)res, txt);
                msgbox_chksum = 0;
            }
            return res;
        }


        public bool ProductionTestUI_IsVisible
        {
            get { return false; }
        }

        public bool IsHWPresetAutoSave
        {
            get { return false; }
        }

        public void EnableConnectBtn(bool bEnable)
        {
            BTN_discovery.IsEnabled = bEnable;
        }

        /// <summary>
        /// Removes the first row with that serial number and stops at once, so the foreach ends
        /// before the changed collection could be enumerated again.
        /// </summary>
        public void RemoveDevice(ulong sn)
        {
            foreach (DeviceElemInfo item in DevList)
            {
                if (item.SN == sn)
                {
                    DevList.Remove(item);
                    break;
                }
            }
        }
        /// <summary>
        /// Matches DevList to the core's device list and keeps rows that already exist, so their
        /// bindings and state survive. It does nothing while the board-swap wizard or
        /// factory/recovery is running, hands the work to the LED manager when that is open, and
        /// leaves the list alone in admin mode. Afterwards it refreshes groups, missing-member
        /// warnings, the preset buttons and the firmware manager's list.
        /// </summary>
        public void UpdateDeviceList()
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;

            if (WizardBoardSwapUI_IsVisible == true)
                return;

            if (app.nucore.StateMachine_FactoryAndRecovery_IsActive == true)
                return;

            if (LEDManagerUI_IsVisible == true)
            {
                LEDMAnagerUI_Handle.UpdateDeviceList();
                return;
            }

            bool bisAdminON = app.nucore.admin.IsManAdminON_regardlessSuperAdmin;
            if (bisAdminON == true)
                return;

            bool bATLeastOneSelected = false;
            List<ulong> usedSN = new List<ulong>();
            foreach (DeviceParams elem in app.nucore.devices_list)
            {
                DeviceElemInfo dev = null;
                foreach (DeviceElemInfo c in DevList)
                {
                    // Rows match on serial number and gender together, so the same serial number
                    // with a different gender gets a row of its own.
                    if (c.SN == elem.SN && c.device.Gender == elem.Gender)
                    {
                        dev = c;
                        break;
                    }
                }
                if (dev == null)
                {
                    dev = new DeviceElemInfo(elem);
                    DevList.Add(dev);
                }
                else
                    dev.SetDevice(elem);

                dev.ModelString = app.nucore.GetDeviceModel(elem.HEDDdevModel, dev.Description);

                if (bisAdminON == true)
                {
                    dev.IsFWOutdate = elem.IsInNeedUpdateState;
                }
                else
                {
                    // A device counts as outdated when it is real and runs firmware older than the
                    // SOLNEREX_VCB revision, or when the core flags it as needing an update.
                    // IsHEDDT40Model devices are always marked outdated. Example: a real unit
                    // below that revision is outdated even if the core does not flag it.
                    dev.IsFWOutdate = ((elem.IsReal == true && elem.FWRevision < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB)) || elem.IsInNeedUpdateState == true);
                }


                if (elem.IsHEDDT40Model == true)
                    dev.IsFWOutdate = true;


                dev.DeviceStateIconManager();

                // An outdated device is switched to CONT gender and the critical need-update state
                // on the core's own device info, not only on the row.
                if (dev.IsFWOutdate == true)
                {
                    elem.devinfo.Gender = DeviceGender.Inconsistent;
                    elem.devinfo.Inconsistent = InconsistentState.FWVerOutDate;
                }

                // SPEAKERMUTE MANAGER
                if (elem.IsConnectionLost == true)
                {
                    // Mute is read back from the default group's live bMute, so the icon matches
                    // what the group parameters hold. A lost connection, or no default group,
                    // shows unmuted. Solo is not stored in the group parameters, so it always
                    // starts cleared.
                    dev.MuteState = 0;
                    dev.SoloState = 0;
                }
                else
                {
                    dev.UpdateMiniEQ();
                    int grp_id = dev.GetDefaultGroupIdx();
                    if (grp_id >= 0)
                    {
                        GroupPresetParams gppar = app.nucore.GetGroupParams(iMem, grp_id);
                        dev.MuteState = gppar.bMute ? 1 : 0;
                    }
                    else
                    {
                        dev.MuteState = 0;
                    }

                    // Solo state empty: intentionally
                    dev.SoloState = 0;
                }
                usedSN.Add(dev.SN);

                // The core's current device gets selected. If none is current, the first row is
                // selected after the loop, so a non-empty list always has a selection.
                if (elem.IsCurrent == true)
                {
                    bATLeastOneSelected = true;
                    SelectDevice(dev, true);
                }
            }


            if (bATLeastOneSelected == false && DevList.Count > 0)
                SelectDevice(DevList[0], true);

            // Rows whose serial number the core no longer lists are removed. The loop walks
            // backwards so removals do not shift the indices still to visit.
            for (int iter = DevList.Count - 1; iter >= 0; iter--)
            {
                if (usedSN.Contains(DevList[iter].SN) == false)
                    DevList.Remove(DevList[iter]);
            }
            UpdateGroupList();
            CheckDeviceAndGroup();

            // Admin mode disables all three preset buttons. Otherwise Load is always enabled, and
            // Save and Transfer need at least one row.
            if (bisAdminON == true)
            {
                BTN_loadpreset.IsEnabled = false;
                BTN_savepreset.IsEnabled = false;
                BTN_upload.IsEnabled = false;
            }
            else
            {
                BTN_loadpreset.IsEnabled = true;
                BTN_savepreset.IsEnabled = (DevList.Count > 0) ? true : false;
                BTN_upload.IsEnabled = (DevList.Count > 0) ? true : false;
            }

            Update_FWManager_DeviceList();
        }


        public void Update_FWManager_DeviceList()
        {
            if (fwmanUI.IsVisible == true)
                fwmanUI.UpdateDeviceList();
        }

        /// <summary>
        /// Rebuilds the group rows from scratch each time, so state held only on the old rows, such
        /// as selection or identify, is not copied over. Admin mode leaves the list empty. The
        /// group labelled VCB_DefGrp is never listed. Each row's mute comes from the live memory's
        /// bMute.
        /// </summary>
        public void UpdateGroupList()
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;

            GroupList.Clear();
            bool bisAdminON = app.nucore.admin.IsManAdminON_regardlessSuperAdmin;
            if (bisAdminON == true)
                return;


            foreach (GroupParams elem in app.nucore.GroupsList)
            {
                if (elem.label == "VCB_DefGrp")
                    continue;

                GroupElementInfo info = new GroupElementInfo(elem.label, elem.ID);
                info.MuteState = elem.live[iMem].bMute ? 1 : 0;
                GroupList.Add(info);
            }
        }

        private void UpdateDeviceName(DeviceParams dev)
        {
            foreach (DeviceElemInfo elem in DevList)
            {
                if (elem.SN == dev.SN)
                {
                    elem.Description = dev.Name;
                    break;
                }
            }
        }
        public void UpdateGroupDeviceList()
        {
            foreach (GroupElementInfo gr in GroupList)
            {
                gr.UpdateDeviceListString();
            }
        }

        /// <summary>
        /// Rebuilds the control board's device list from the selection. With a selected group,
        /// every selectable row in that group for the live memory is added. Otherwise the current
        /// device's row is selected and added, and every other row is deselected.
        /// bSuppressNotifications is held for the duration so these selection changes do not run
        /// the combo and rename handlers. In admin mode the board stays empty.
        /// </summary>
        public void UpdateControlBoard()
        {
            App app = Application.Current as App;
            DeviceParams dev = app.nucore.CurrentDevice;
            int imem = app.nucore.CurrLiveMem;

            VCB.DeviceList.Clear();
            GroupElementInfo group = null;

            if (app.nucore.admin.IsManAdminON_regardlessSuperAdmin == false)
            {
                bSuppressNotifications = true;

                // for group:
                foreach (GroupElementInfo gr in GroupList)
                {
                    if (gr.IsSelected == true)
                    {
                        group = gr;
                        break;
                    }
                }

                if (group != null)
                {
                    foreach (DeviceElemInfo elem in DevList)
                    {
                        if (elem.device != null && elem.IsSelectable == true)
                        {
                            foreach (int grID in elem.device.GetGroupList(imem, 0))
                            {
                                if (grID == group.ID)
                                {
                                    VCB.DeviceList.Add(elem);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (DeviceElemInfo elem in DevList)
                    {
                        if (elem.SN == dev.SN)
                        {
                            if (elem.IsSelected == false && elem.IsSelectable == true)
                                elem.IsSelected = true;
                            if (elem.IsSelected == true && VCB.DeviceList.Count == 0)
                                VCB.DeviceList.Add(elem);
                        }
                        else
                            elem.IsSelected = false;
                    }
                }

                // update string
                if (group != null)
                {
                    // A group with no members on the board is flagged empty, which drops identify
                    // and solo from its context menu. The Transfer label switches to its group
                    // wording.
                    group.IsEmpty = (VCB.DeviceList.Count == 0) ? true : false;
                    TXT_upload.Text = app.nucore.lang.GetLabel(LabelID.LBL_TRANSFERGROUP);
                }
                else
                {
                    TXT_upload.Text = app.nucore.lang.GetLabel(LabelID.LBL_TRANSFER);
                }
                bSuppressNotifications = false;
            }

            // VCB is told whether it is showing a group. An open PEQ editor is pointed at the
            // first board device so it follows the new selection.
            VCB.UpdateUI(group != null);

            // is PEQ visible:
            if (PeqUI.IsVisible == true && VCB.DeviceList.Count > 0)
            {
                DoShowGroupPEqButton(VCB.DeviceList[0]);
            }

            UpdateGroupBtn();
        }

        /// <summary>
        /// Without a result (a device found in rescue mode) an update is due.
        /// </summary>
        public void UpdateGUI_onCheckNewFW(DeviceParams dev, bool? bUpdAvailable = true)
        {
            fwmanUI.UpdateGUI_onCheckNewFW(dev, bUpdAvailable);
        }

        public void UpdateGUI_onUpdateFirmwareEnd(DeviceParams dev, ErrorLog err)
        {
            fwmanUI.UpdateGUI_onUpdateFirmwareEnd(dev, err);
        }

        public void UpdateGUI_onIncompleteStatus(DeviceParams dev)
        {
            fwmanUI.UpdateGUI_onIncompleteStatus(dev);
        }

        public void UpdateGUI_onUpdateFirmwareStart(DeviceParams dev)
        {
            fwmanUI.UpdateGUI_onUpdateFirmwareStart(dev);
        }

        /// <summary>
        /// Only a true bNeedHWFix opens the firmware manager, with that flag passed on. False does
        /// nothing.
        /// </summary>
        public void UpdateGUI_onCheckHWFix(DeviceParams dev, bool bNeedHWFix)
        {
            if (bNeedHWFix == true)
                ShowUpdateFirmwareManager(dev, false, true);
        }

        #endregion

        #region ChildUI

        /// <summary>
        /// While open, the dialog stays in child_list, so UpdateDiscoveryIP_WaitBarValue can reach
        /// it.
        /// </summary>
        public void ShowDiscoveryDevice_byIPRange()
        {
            DiscoveryIPRangeUI ui = new DiscoveryIPRangeUI(this);
            bool bShow = PrewShowChild(ui);

            ui.ShowDialog();
            CloseChild(ui, bShow);
            ui.NextOP();
        }
        
        /// <summary>
        /// Works only in manufacturer admin mode. While the LED manager is ready, it takes over
        /// UpdateDeviceList, discovery progress and identify results through
        /// LEDManagerUI_IsVisible.
        /// </summary>
        public void ShowLEDManagerUI()
        {
            App app = Application.Current as App;
            bool bAdMan = app.nucore.admin.IsManAdminON_regardlessSuperAdmin;
            if (bAdMan == false)
                return;

            LEDManagerUI ui = new LEDManagerUI();
            bool bShow = PrewShowChild(ui);

            ui.ShowDialog();
            CloseChild(ui, bShow);
        }
        
        /// <summary>
        /// Admin only. When the core is not connected to the server, an asynchronous server check
        /// starts and is not waited for. The wizard is not opened if the core refuses to clear its
        /// device list. While the wizard is open, UpdateDeviceList does nothing and discovery,
        /// progress and test results are routed to it.
        /// </summary>
        public void ShowBoardSwapWizard()
        {
            App app = Application.Current as App;
            bool bAdMan = app.nucore.admin.IsManAdminON_regardlessSuperAdmin;
            if (bAdMan == false)
                return;

            if (app.nucore.ServerON == false)
                app.nucore.CheckServerConnectionAsync();

            if (app.nucore.ClearDevicesList() == false)
                return;
            BoardSwapWizardUI ui = new BoardSwapWizardUI();
            bool bShow = PrewShowChild(ui);

            ui.ShowDialog();
            CloseChild(ui, bShow);            
            app.nucore.DiscoveryDevice_UpdateList(true);   // reads the boards held back while the wizard was open
        }

        /// <summary>
        /// Chooses the group the PEQ edits. With any device row selected, it is elem's default
        /// group. With none, it is the active group the core reports for elem's device. A negative
        /// result leaves the editor as it is.
        /// </summary>
        public void DoShowGroupPEqButton(DeviceElemInfo elem)
        {
            App app = Application.Current as App;
            int grID = -1;

            bool bAtLeastOneDeviceSelected = false;
            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.IsSelected == true)
                {
                    bAtLeastOneDeviceSelected = true;
                    break;
                }
            }

            if (bAtLeastOneDeviceSelected == true)
            {
                grID = elem.GetDefaultGroupIdx();                
            }
            else
            {
                int iMem = app.nucore.CurrLiveMem;

                int iDefActGr_Res = -1;
                GroupPresetParams gpres = app.nucore.GetGroupParams(elem.device, false, ref iDefActGr_Res);
                if (gpres != null && iDefActGr_Res >= 0)
                    grID = iDefActGr_Res;
            }


            if (grID >= 0)
                ShowGroupPEq(grID, bAtLeastOneDeviceSelected);
        }

        /// <summary>
        /// Redraws the editor if it is open, then the selected row's mini EQ, which is still
        /// subject to the suppression flag.
        /// </summary>
        public void UpdatePEQUI()
        {
            if (PeqUI.IsVisible == true)
                PeqUI.UpdateUI();
            UpdateSelectedMiniEQ();
        }
        /// <summary>
        /// A group ID opens the editor on that group, pushes its current curve to the matching rows
        /// and switches both list headers to their selected-item wording; bDevice picks the header
        /// that shows the close button. Null disposes the editor, restores the headers and resets
        /// PEQView_fromDevice to true before hiding the editor.
        /// </summary>
        public void ShowGroupPEq(int? grID, bool bDevice = true )
        {
            App app = Application.Current as App;            
            if (grID != null)
            {
                PeqUI.Init((int)grID);
                PeqUI.UpdateUI();

                UpdateLastDataSeries((int)grID, PeqUI.GetLastDataSerie());

                LBL_pnlspeaker_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_SELECTED_INSPEAKERSLIST);
                LBL_pnlgroup_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_SELECTED_INGROUPSLIST);
                PEQView_fromDevice = bDevice;
                PEQView = true;
            }
            else
            {
                LBL_pnlspeaker_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_SPEAKER);
                LBL_pnlgroup_header.Text = app.nucore.lang.GetLabel(LabelID.LBL_GROUP);

                PeqUI.Dispose();
                PEQView_fromDevice = true;                
                PEQView = false;

            }
        }


        /// <summary>
        /// Hands the editor's curve to the group row with grID and to every device whose default
        /// group is grID, so their mini charts show what the editor shows.
        /// </summary>
        public void UpdateLastDataSeries(int grID, SciChart.Charting.Model.DataSeries.XyDataSeries<double, double> dataseries)
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;

            foreach (GroupElementInfo gr in GroupList)
            {
                if (gr.ID == grID)
                    gr.UpdateDataSeries(dataseries);
            }
            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.GetDefaultGroupIdx() == grID)
                    dev.UpdateDataSeries(dataseries);
            }
        }



        public void ShowGeneralSettings()
        {
            GeneralSettingsUI ui = new GeneralSettingsUI();
            bool bShow = PrewShowChild(ui);

            ui.ShowDialog();
            CloseChild(ui, bShow);
        }
        public void ShowEnterSpeakerSN(DeviceParams dev, ContinueAfterCheckEnum op)
        {
            EnterSpeakerSNUI ui = new EnterSpeakerSNUI(dev, op);
            bool bShow = PrewShowChild(ui);

            ui.ShowDialog();
            CloseChild(ui, bShow);
            ui.NextOP();
        }
        /// <summary>
        /// Lets the firmware manager continue op after a serial number is entered, but only while
        /// it is open; otherwise the call is dropped.
        /// </summary>
        public void ContinueAfterCheckSN(ContinueAfterCheckEnum op)
        {
            if (fwmanUI.IsVisible == true)
                fwmanUI.ContinueAfterCheckSN(op);
        }

        /// <summary>
        /// Same single-window pattern as ShowUpdateFirmwareManager: an open log window is brought
        /// forward, otherwise it is shown modally with the shadow raised directly.
        /// </summary>
        public void ShowTextLogUI()
        {
            textlogUI.Owner = this;

            if (textlogUI.IsVisible == true)
            {
                textlogUI.BringToFront();
                return;
            }

            PNL_childshadow.Visibility = Visibility.Visible;
            textlogUI.ShowDialog();
            PNL_childshadow.Visibility = Visibility.Collapsed;
        }




        /// <summary>
        /// Forwards discovery results to the board-swap wizard only while it is visible.
        /// </summary>
        public void UpdateBoardSwapUI_onDiscovery()
        {
            foreach (GenericChildUI elem in child_list)
            {
                BoardSwapWizardUI ui = elem as BoardSwapWizardUI;
                if (ui != null && ui.IsVisible == true)
                {
                    ui.UpdateOnDiscovery();
                    break;
                }
            }
        }
        #endregion

        #region "callback"
        /// <summary>
        /// Looks only at the first BoardSwapWizardUI in child_list and reports whether it is
        /// visible, or false when none is registered. WizardBoardSwapUI_Handle returns that same
        /// first instance, or null.
        /// </summary>
        public bool WizardBoardSwapUI_IsVisible
        {
            get
            {
                foreach (GenericChildUI elem in child_list)
                {
                    BoardSwapWizardUI ui = elem as BoardSwapWizardUI;
                    if (ui != null)
                    {
                        return ui.IsVisible;                        
                    }
                }
                return false;
            }
        }

        public BoardSwapWizardUI WizardBoardSwapUI_Handle
        {
            get
            {
                foreach (GenericChildUI elem in child_list)
                {
                    BoardSwapWizardUI ui = elem as BoardSwapWizardUI;
                    if (ui != null)
                    {
                        return ui;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Reports the LED manager's IsReady instead of IsVisible, so a registered window takes
        /// over device updates and progress only once it reports ready.
        /// </summary>
        public bool LEDManagerUI_IsVisible
        {
            get
            {
                foreach (GenericChildUI elem in child_list)
                {
                    LEDManagerUI ui = elem as LEDManagerUI;
                    if (ui != null)
                    {
                        return ui.IsReady;
                    }
                }
                return false;
            }
        }

        public LEDManagerUI LEDMAnagerUI_Handle
        {
            get
            {
                foreach (GenericChildUI elem in child_list)
                {
                    LEDManagerUI ui = elem as LEDManagerUI;
                    if (ui != null)
                    {
                        return ui;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Window to own firmware-update messages. The board-swap wizard takes precedence over the
        /// firmware manager, and null means neither is open.
        /// </summary>
        public Window FWUpdateUI_hWnd
        {
            get
            {
                if (WizardBoardSwapUI_IsVisible == true)
                {
                    return Window.GetWindow(WizardBoardSwapUI_Handle);
                }
                else if (fwmanUI.IsVisible == true)
                {
                    return Window.GetWindow(fwmanUI);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Maps the numpad decimal, comma and period keys to the control's own
        /// NumberDecimalSeparator and appends it at the end of the text, not at the caret. The key
        /// is marked handled so the pressed character itself is never typed. Example: with
        /// separator ',' and text 12, pressing period gives 12, with the caret at the end; a second
        /// press changes nothing because a separator is already there.
        /// </summary>
        public void RadMaskedTextInput_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            RadNumericUpDown num = sender as RadNumericUpDown;

            if (e.Key == Key.Decimal || e.Key == Key.OemComma || e.Key == Key.OemPeriod)
            {
                TextBox text = e.OriginalSource as TextBox;
                if (!text.Text.Contains(num.NumberDecimalSeparator))
                {
                    text.Text = text.Text + num.NumberDecimalSeparator;
                    text.CaretIndex = text.Text.Length;    // set editor focus at the end
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Return ends editing by clearing keyboard focus, for numeric and masked inputs only.
        /// </summary>
        public void RadMaskedTextInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender is RadNumericUpDown)
                {
                    System.Windows.Input.Keyboard.ClearFocus();                    
                }
                else if (sender is RadMaskedTextInput)
                {
                    System.Windows.Input.Keyboard.ClearFocus();                    
                }
            }
        }

        /// <summary>
        /// When a numeric or masked input loses focus, keyboard focus is cleared as well, so focus
        /// is not left on another element.
        /// </summary>
        public void RadMaskedTextInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is RadNumericUpDown)
            {
                System.Windows.Input.Keyboard.ClearFocus();                
            }
            else if (sender is RadMaskedTextInput)
            {
                System.Windows.Input.Keyboard.ClearFocus();                
            }
        }
        /// <summary>
        /// Routes the end of a production-test step. A TEST_LND result, which the identify handlers
        /// start, goes to the wizard, otherwise to the LED manager with the serial number and
        /// error, otherwise to OnIdentifyEnd to clear the row's icon. REFRESH_CONNECTION only
        /// refreshes the state icon. Any other type is handed to an open wizard as a firmware step
        /// that ended, with the file to import.
        /// </summary>
        public void ManProdTestUI_SendEndTest(DeviceParams dev, ManTestType type, ErrorLog err, string file_toimport)
        {
            if (type == ManTestType.LED)
            {
                App apl = Application.Current as App;
                if (WizardBoardSwapUI_IsVisible == true)
                {
                    WizardBoardSwapUI_Handle.OnTestLEDEnd();
                }
                else if (LEDManagerUI_IsVisible == true)
                {
                    LEDMAnagerUI_Handle.OnTestLEDEnd(dev.SN, err);
                }
                else
                {
                    OnIdentifyEnd(dev.SN);
                }
                return;
            }
            // update connection
            else if (type == ManTestType.Standby)
            {
                OnConnectionStateChange(dev);
                return;
            }
            else
            {
                foreach (GenericChildUI elem in child_list)
                {
                    BoardSwapWizardUI ui = elem as BoardSwapWizardUI;
                    if (ui != null && ui.IsVisible == true)
                    {
                        ui.EndUpdateFW(dev, err, file_toimport);
                        break;
                    }
                }
                return;
            }
        }


        /// <summary>
        /// A failed check shows the asterisk-problem message. A passed check shows nothing.
        /// </summary>
        public void OnCheckAsteriskEnd(bool bAsteriskOK)
        {
            if (bAsteriskOK == false)
            {
                App app = Application.Current as App;
                app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Question, MessageBoxButton.OK, app.nucore.lang.GetMsg(MsgID.WRN_PROBLEM_ASTERISK));
            }
        }

        public void OnConnectionStateChange(DeviceParams dev)
        {
            foreach (DeviceElemInfo elem in DevList)
            {
                if (elem.SN == dev.SN)
                {
                    elem.DeviceStateIconManager();
                    break;
                }
            }
        }

        /// <summary>
        /// Stores one device's in-position flag and shows the warning when any real device is out
        /// of position. Only devices whose firmware reaches the SOLNEREX_CURRHWPOS revision take the
        /// new flag. Offline, or with serial number 0, nothing is stored and the warning is hidden.
        /// Hidden instead of Collapsed keeps the text's space once it has been shown. Example: real
        /// rows A (in) and B (out); a report that B is in leaves every real row in and hides the
        /// warning.
        /// </summary>
        public void Notify_AsteriskPosChange(ulong SN, bool inAsterisk)
        {
            App app = Application.Current as App;
            bool bEveryOne = true;

            if (app.nucore.OfflineSystem == false && SN > 0)
            {
                foreach (DeviceElemInfo dev in DevList)
                {
                    if (dev.SN == SN && dev.device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_CURRHWPOS))
                    {
                        if (dev.AsteriskPos != inAsterisk)
                            dev.AsteriskPos = inAsterisk;
                    }

                    if (dev.device.IsReal == true && bEveryOne == true)                    
                        if (dev.AsteriskPos == false)
                            bEveryOne = false;
                }
            }

            if (bEveryOne == true)
            {
                if (TXT_warning_asterisk.IsVisible == true)
                    TXT_warning_asterisk.Visibility = Visibility.Hidden;
            }
            else
            {
                if (TXT_warning_asterisk.IsVisible == false)
                    TXT_warning_asterisk.Visibility = Visibility.Visible;
            }
        }

        public void UpdateUI_onVirtualControlBoardChange()
        {
            UpdateControlBoard();
        }

        /// <summary>
        /// The group list is rebuilt first so UpdateControlBoard works on the new rows.
        /// </summary>
        public void UpdateUI_onGroupChanged()
        {
            UpdateGroupList();
            UpdateControlBoard();
        }
        #endregion






        #region DEVICE_MANAGER

        /// <summary>
        /// A click on a selectable row selects it, clears the group selection and ends any rename
        /// in progress on other rows. The clicked row's editor stays open.
        /// </summary>
        private void BorderDevice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            FrameworkElement obj = sender as FrameworkElement;
            if (obj == null)
                return;
            DeviceElemInfo devinfo = (obj.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (devinfo == null)
                return;
            if (devinfo.IsSelectable == false)
                return;

            SelectDevice(devinfo, true);

            // reset rename event
            foreach (DeviceElemInfo elem in DevList)
            {
                if (elem.IsSelected == false)
                    elem.EditingName_Event = false;
            }
        }

        #region SPEAKERID

        /// <summary>
        /// Fills the row's speaker-type combo each time it loads: first the types from list_alltype
        /// that the core allows for this model, then VIRTUAL last. The device's current type is
        /// checked. The combo is stored on the row so that clicking the label can open it.
        /// </summary>
        private void CMB_SpkID_Loaded(object sender, RoutedEventArgs e)
        {
            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;
            DeviceElemInfo devinfo = cmb.DataContext as DeviceElemInfo;
            if (devinfo == null)
                return;
            App app = Application.Current as App;
            cmb.Items.Clear();
            devinfo.SpkCombo = cmb;

            foreach (ZoneSideType item in devinfo.list_alltype)
            {
                if (app.nucore.SpkType_forModel(item, devinfo.device.HEDDdevModel))
                {
                    RadComboBoxItem itm = new RadComboBoxItem();
                    itm.Content = new ComboBoxItem_wCheck(item.GetZoneSideTypeLabel());
                    itm.Tag = (int)item;
                    if (devinfo.device.SpeakerIDType == item)
                        (itm.Content as ComboBoxItem_wCheck).IsChecked = true;

                    cmb.Items.Add(itm);
                }
            }

            // virtual
            ZoneSideType zone = ZoneSideType.Unknown;
            {
                RadComboBoxItem itm = new RadComboBoxItem();
                itm.Content = new ComboBoxItem_wCheck(app.nucore.lang.GetLabel(LabelID.LBL_VIRTUALCONTROLBOARD));
                itm.Tag = (int)zone;
                if (devinfo.device.SpeakerIDType == zone)
                    (itm.Content as ComboBoxItem_wCheck).IsChecked = true;
                cmb.Items.Add(itm);
            }
        }

        /// <summary>
        /// Gives the chosen type to this device and turns any other row with the same type into
        /// VIRTUAL, so each type except VIRTUAL is held by one device at most. The suppression flag
        /// keeps the combos changed by SetSpeakerType from re-entering here. Example: A is X and B
        /// is Y; choosing Y on A makes A Y and B VIRTUAL.
        /// </summary>
        private void CMB_SpkID_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (bSuppressNotifications == true)
                return;
            RadComboBox src = sender as RadComboBox;
            if (src == null)
                return;
            DeviceElemInfo devel = src.DataContext as DeviceElemInfo;
            if (devel == null)
                return;

            App apl = Application.Current as App;
            RadComboBoxItem item = src.SelectedItem as RadComboBoxItem;
            if (item == null)
                return;
            bSuppressNotifications = true;

            ZoneSideType nextspeakerID = (ZoneSideType)item.Tag;
            foreach (DeviceElemInfo devinlst in DevList)
            {
                if (devinlst == devel)
                {
                    devinlst.SetSpeakerType(nextspeakerID);
                    continue;
                }

                if (devinlst.device.SpeakerIDType == nextspeakerID)
                    devinlst.SetSpeakerType(ZoneSideType.Unknown);
            }


            bSuppressNotifications = false;
        }

        /// <summary>
        /// Re-syncs check marks and the selected item with the device's type every time the list
        /// opens, because a change on another row may have moved this device to VIRTUAL.
        /// </summary>
        private void CMB_SpkID_DropDownOpened(object sender, EventArgs e)
        {
            RadComboBox cmb = sender as RadComboBox;
            if (cmb == null)
                return;
            DeviceElemInfo devinfo = cmb.DataContext as DeviceElemInfo;
            if (devinfo == null)
                return;

            //list updated
            foreach (RadComboBoxItem item in cmb.Items)
            {
                ComboBoxItem_wCheck content = item.Content as ComboBoxItem_wCheck;
                content.IsChecked = ((int)devinfo.device.SpeakerIDType == (int)item.Tag);
                if (content.IsChecked == true)
                    cmb.SelectedItem = item;
            }
        }

        /// <summary>
        /// Works for real and virtual devices only. It opens the combo that CMB_SpkID_Loaded stored
        /// on the row.
        /// </summary>
        private void LBL_SpkID_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement src = sender as FrameworkElement;
            if (src == null)
                return;
            DeviceElemInfo devinfo = src.DataContext as DeviceElemInfo;
            if (devinfo == null)
                return;
            if (devinfo.device.IsReal_or_Virtual == false)
                return;

            if (devinfo.SpkCombo.IsDropDownOpen == false)
                devinfo.SpkCombo.IsDropDownOpen = true;
        }

        private void MENU_SpkID_SetModuleSide_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadMenuItem selmenu = sender as Telerik.Windows.Controls.RadMenuItem;
            if (selmenu == null)
                return;

            DeviceElemInfo devel = selmenu.DataContext as DeviceElemInfo;
        }
        #endregion

        #region DSPNAME


        /// <summary>
        /// Leaving the name editor ends editing and, unless Escape suppressed it, sends the new
        /// name. A device whose man_prodID is -1 first gets command 65312 with its model, then the
        /// name goes out with 65311. Afterwards the row, the group member strings and the control
        /// board are updated from the device's name.
        /// </summary>
        private void EDT_dspname_LostFocus(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            RadMaskedTextInput text = sender as RadMaskedTextInput;
            if (text == null)
                return;
            DeviceElemInfo devel = (text.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (devel == null)
                return;
            if (devel.IsSelectable == false)
                return;

            var focusmanager = Keyboard.FocusedElement;

            devel.EditingName_Event = false;
            if (bSuppressNotifications == false)
            {
                DeviceParams dev = app.nucore.GetDeviceFromSN(devel.SN);
                if (dev != null)
                {
                    if (dev.devinfo.man_prodID == -1)
                        app.nucore.DSPSendCommand(0, true, 65312, 0, 0, (int)dev.HEDDdevModel, 0, dev);
                    app.nucore.DSPSendCommand(0, true, 65311, 0, 0, 0, text.Value, dev);

                    UpdateDeviceName(dev);
                    UpdateGroupDeviceList();
                    VCB.UpdateUI_onDeviceNameChange(dev);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shared by the device and group name editors. Every key clears the suppression flag.
        /// Return or Escape moves focus to the nearest focusable ancestor, which raises LostFocus
        /// and commits the edit. Escape sets the flag first, so the LostFocus handler drops the
        /// text and only closes the editor.
        /// </summary>
        private void EDT_editbox_KeyDown(object sender, KeyEventArgs e)
        {
            bSuppressNotifications = false;
            RadMaskedTextInput text = sender as RadMaskedTextInput;
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                if (e.Key == Key.Escape)
                    bSuppressNotifications = true; //disable change

                // force focus to parent                                
                DependencyObject obj = text.Parent;
                while (obj != null)
                {
                    UIElement elem = obj as UIElement;
                    if (elem != null && elem.Focusable == true)
                    {
                        elem.Focus();
                        break;
                    }
                    obj = VisualTreeHelper.GetParent(obj);
                }            
                e.Handled = true;
            }
        }
        #endregion

        #region EQ

        /// <summary>
        /// Selects the row, then opens the PEQ for its default group with the close button in the
        /// speaker header. Admin mode does nothing. If the selected row has no default group, the
        /// editor stays closed.
        /// </summary>
        private void chart_eqdev_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;
            SciChart.Charting.Visuals.SciChartSurface chart = sender as SciChart.Charting.Visuals.SciChartSurface;
            if (chart == null)
                return;
            DeviceElemInfo devel = (chart.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (devel == null)
                return;


            bool bisAdminON = app.nucore.admin.IsManAdminON_regardlessSuperAdmin;
            if (bisAdminON == true)
                return;

            SelectDevice(devel, true);

            int grID = -1;
            string grName = String.Empty;

            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.IsSelected == true)
                {
                    grID = dev.GetDefaultGroupIdx();
                    grName = dev.Description;
                    if (grID >= 0)
                        break;
                }
            }
            if (grID >= 0)
                app.nucore.MainWin.ShowGroupPEq(grID, true);
        }

        #endregion


        /// <summary>
        /// Leaves the state icon's double click to the device's own state manager. Rows marked not
        /// found are ignored.
        /// </summary>
        private void MLT_dspstate_DoubleClick(object sender, EventArgs e)
        {
            App app = Application.Current as App;
            MultiStateImage src = sender as MultiStateImage;
            if (src == null)
                return;
            DeviceElemInfo devel = (src.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (devel == null)
                return;
            if (devel.IsNotFound == true)
                return;

            DeviceParams dev = app.nucore.GetDeviceFromSN(devel.SN);
            if (dev == null)
                return;
            dev.DoubleClickStateManager();
        }

        /// <summary>
        /// Starts identify on a real, selectable device. The icon turns on only if the test
        /// actually starts, and OnIdentifyEnd clears it when the end report arrives.
        /// </summary>
        private void MLT_deviceident_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            MultiStateImage src = sender as MultiStateImage;
            if (src == null)
                return;
            DeviceElemInfo devel = (src.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (devel == null)
                return;
            if (devel.IsSelectable == false)
                return;

            DeviceParams dev = app.nucore.GetDeviceFromSN(devel.SN);
            if (dev == null)
                return;
            if (dev.IsReal == false)
                return;

            if (dev.StateMachine_ManProductTest_Init(ManTestType.LED, null, null, Window.GetWindow(this), 0, 0, null) == true)
            {
                devel.IdentState = 1;
            }
        }


        /// <summary>
        /// The mute and solo icons act only on real, selectable devices. Virtual rows are ignored.
        /// </summary>
        private void MLT_devicemute_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            MultiStateImage src = sender as MultiStateImage;
            if (src == null)
                return;
            DeviceElemInfo devel = (src.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (devel == null)
                return;
            if (devel.IsSelectable == false)
                return;

            DeviceParams dev = app.nucore.GetDeviceFromSN(devel.SN);
            if (dev == null)
                return;
            if (dev.IsReal == false)
                return;
            SetDeviceMute(devel, null);
        }

        private void MLT_devicesolo_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            MultiStateImage src = sender as MultiStateImage;
            if (src == null)
                return;
            DeviceElemInfo devel = (src.Parent as FrameworkElement).DataContext as DeviceElemInfo;
            if (devel == null)
                return;
            if (devel.IsSelectable == false)
                return;

            DeviceParams dev = app.nucore.GetDeviceFromSN(devel.SN);
            if (dev == null)
                return;
            if (dev.IsReal == false)
                return;
            SetDeviceSolo(devel, null);
        }

        /// <summary>
        /// Builds the row's context menu every time it opens and keeps the row in device_menu. A
        /// virtual device gets only the assign-to submenu. A found device outside rescue mode gets
        /// rename, set IP, identify, mute and solo, with checks taken from the row. A device in
        /// rescue mode closes the menu. A row marked not found gets no items.
        /// </summary>
        private void MENU_Device_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            App app = Application.Current as App;
            device_menu = null;
            RadContextMenu widget = sender as RadContextMenu;
            if (widget == null)
                return;
            DeviceElemInfo info = widget.DataContext as DeviceElemInfo;
            if (info == null)
                return;
            device_menu = info;

            DeviceParams dev = device_menu.device;
            widget.Items.Clear();
            if (dev == null)
            {
                widget.IsOpen = false;
                return;
            }

            if (info.device.IsVirtual == true)
            {
                RadMenuItem submenu_assignTo = new RadMenuItem();
                submenu_assignTo.Header = app.nucore.lang.GetLabel(LabelID.LBL_ASSIGNTOVIRTUALDEVICE);
                AddAssignToVirtualMenu(submenu_assignTo, dev.SpeakerIDType);
                widget.Items.Add(submenu_assignTo);
                return;
            }

            if (info.IsNotFound == false)
            {
                if (dev.IsInRescueMode == false)
                {
                    RadMenuItem submenu_rename = new RadMenuItem();
                    submenu_rename.Header = app.nucore.lang.GetLabel(LabelID.LBL_RENAME);
                    submenu_rename.Click += MENU_Device_Rename_Click;
                    widget.Items.Add(submenu_rename);

                    RadMenuItem submenu_addip = new RadMenuItem();
                    submenu_addip.Header = app.nucore.lang.GetLabel(LabelID.LBL_SETIP);
                    submenu_addip.Click += MENU_Device_SetIP_Click;
                    widget.Items.Add(submenu_addip);

                    RadMenuSeparatorItem sep1 = new RadMenuSeparatorItem();
                    widget.Items.Add(sep1);

                    RadMenuItem submenu_id = new RadMenuItem();
                    submenu_id.Header = app.nucore.lang.GetLabel(LabelID.LBL_IDENTIFY);
                    submenu_id.IsCheckable = true;
                    submenu_id.IsChecked = (info.IdentState == 1);
                    submenu_id.Click += MENU_Device_Identify_Click;
                    widget.Items.Add(submenu_id);


                    RadMenuItem submenu_mute = new RadMenuItem();
                    submenu_mute.Header = app.nucore.lang.GetLabel(LabelID.LBL_MUTE);
                    submenu_mute.IsCheckable = true;
                    submenu_mute.IsChecked = (info.MuteState == 1);
                    submenu_mute.Click += MENU_Device_Mute_Click;
                    widget.Items.Add(submenu_mute);


                    RadMenuItem submenu_solo = new RadMenuItem();
                    submenu_solo.Header = app.nucore.lang.GetLabel(LabelID.LBL_SOLO);
                    submenu_solo.IsCheckable = true;
                    submenu_solo.IsChecked = (info.SoloState == 1);
                    submenu_solo.Click += MENU_Device_Solo_Click;
                    widget.Items.Add(submenu_solo);
                    return;
                }
                else
                {
                    widget.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Offers each row marked not found as a target. An item is enabled only when the core
        /// allows the virtual device's speaker type for that row's model.
        /// </summary>
        private void AddAssignToVirtualMenu(RadMenuItem hmenu, ZoneSideType vtype)
        {
            App app = Application.Current as App;

            hmenu.Items.Clear();            
            foreach (DeviceElemInfo elem in DevList)
            {
                if (elem.IsNotFound == true)
                { 
                    var submenu_phyname = new RadMenuItem();
                    submenu_phyname.Header = elem.device.devinfo.Name;
                    submenu_phyname.Tag = elem;
                    submenu_phyname.Click += MENU_Device_AssignTo_Click;
                    submenu_phyname.IsEnabled = app.nucore.SpkType_forModel(vtype, elem.device.HEDDdevModel);
                    hmenu.Items.Add(submenu_phyname);
                }
            }
        }

        /// <summary>
        /// Moves a virtual device's settings onto a physical device that was not found. The group
        /// data is copied, the device is marked found and unsynced, and other non-virtual rows with
        /// the same speaker type become VIRTUAL so the type stays unique. Command 65316 is then
        /// sent for the virtual device, its row is removed, and the list is rebuilt.
        /// </summary>
        private void MENU_Device_AssignTo_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            App app = Application.Current as App;

            RadMenuItem selmenu = sender as RadMenuItem;
            DeviceElemInfo selecteddev = (DeviceElemInfo)selmenu.Tag;
            selecteddev.device.CopySOLNEREXGroupData(device_menu.device, true, false);
            selecteddev.IsNotFound = false;
            selecteddev.device.devinfo.IsSync = false;


            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.IsVirtual == true)
                    continue;
                if (dev == selecteddev)
                    continue;

                // set virtual elements with the same spk type: the previous one
                if (dev.device.SpeakerIDType == selecteddev.device.SpeakerIDType)
                {
                    dev.SetSpeakerType(ZoneSideType.Unknown);
                }
            }

            app.nucore.DSPSendCommand(0, false, 65316, 0, 0, 0, 0, device_menu.device);
            DevList.Remove(device_menu);
            UpdateDeviceList();
        }

        /// <summary>
        /// Same start-then-flag rule as the identify icon, applied to the context-menu row.
        /// </summary>
        private void MENU_Device_Identify_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (device_menu == null)
                return;
            if (device_menu.IsSelectable == false)
                return;

            DeviceParams dev = app.nucore.GetDeviceFromSN(device_menu.SN);
            if (dev == null)
                return;

            if (dev.StateMachine_ManProductTest_Init(ManTestType.LED, null, null, Window.GetWindow(this), 0, 0, null) == true)
            {
                device_menu.IdentState = 1;
            }
        }

        private void MENU_Device_Mute_Click(object sender, RoutedEventArgs e)
        {
            if (device_menu == null)
                return;
            if (device_menu.IsSelectable == false)
                return;
            SetDeviceMute(device_menu, null);
        }

        private void MENU_Device_Solo_Click(object sender, RoutedEventArgs e)
        {
            if (device_menu == null)
                return;
            if (device_menu.IsSelectable == false)
                return;
            SetDeviceSolo(device_menu, null);
        }

        private void MENU_Device_Rename_Click(object sender, RoutedEventArgs e)
        {
            if (device_menu == null)
                return;
            if (device_menu.IsSelectable == false)
                return;
            device_menu.EditingName_Event = true;
        }
        /// <summary>
        /// device_menu is set by MENU_Device_Opening, which adds this item only for a found device
        /// outside rescue mode.
        /// </summary>
        private void MENU_Device_SetIP_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            ShowDeviceIPManagerUI(device_menu.device);
        }







        /// <summary>
        /// Clears the device's identify icon and, when a group identify is pending, that group's
        /// icon too. currIdent_ID goes back to -1, so later end reports from other members leave
        /// the group alone. With several members, the first member's end clears the group icon.
        /// </summary>
        public void OnIdentifyEnd(ulong SN)
        {
            foreach (DeviceElemInfo dev in DevList)
            {
                if (dev.SN == SN)
                {
                    dev.IdentState = 0;
                    break;
                }
            }
            foreach (GroupElementInfo gr in GroupList)
            {
                if (gr.ID == currIdent_ID)
                {
                    gr.IdentState = 0;
                    currIdent_ID = -1;
                    break;
                }
            }
        }
        #endregion


        #region GROUP_MANAGER

        /// <summary>
        /// Selects the clicked group and deselects the rest in one pass. SelectGroup runs inside
        /// the loop, but the groups before the clicked one are already cleared and
        /// UpdateControlBoard takes the first selected group, so the board shows the clicked group.
        /// Groups after it are cleared right after.
        /// </summary>
        private void BorderGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;

            FrameworkElement obj = sender as FrameworkElement;
            if (obj == null)
                return;
            GroupElementInfo group = (obj.Parent as FrameworkElement).DataContext as GroupElementInfo;
            if (group == null)
                return;

            foreach (GroupElementInfo gr in GroupList)
            {
                if (gr.ID == group.ID)
                {
                    gr.IsSelected = true;
                    SelectGroup(gr, false);
                }
                else
                    gr.IsSelected = false;
            }

            // set to false all rename operation of unselected
            foreach (GroupElementInfo gr in GroupList)
            {
                if (gr.IsSelected == false)
                    gr.EditingName_Event = false;
            }
            UpdateGroupBtn();
        }






        private void TXT_groupname_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                App app = Application.Current as App;
                TextBlock source = sender as TextBlock;
                if (source == null)
                    return;
                GroupElementInfo gr = (source.Parent as FrameworkElement).DataContext as GroupElementInfo;
                if (gr == null)
                    return;
                gr.EditingName_Event = true;
            }
        }


        /// <summary>
        /// Same commit rule as the device name editor: after Escape the text is dropped, otherwise
        /// the core renames the group.
        /// </summary>
        private void EDT_groupname_LostFocus(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            RadMaskedTextInput text = sender as RadMaskedTextInput;
            if (text == null)
                return;

            GroupElementInfo gr = (text.Parent as FrameworkElement).DataContext as GroupElementInfo;
            if (gr == null)
                return;

            var focusmanager = Keyboard.FocusedElement;

            gr.EditingName_Event = false;
            if (bSuppressNotifications == false)            
                app.nucore.RenameGroup(gr.ID, text.Value);
            e.Handled = true;
        }


        /// <summary>
        /// A double click selects only this group and opens its PEQ with the close button in the
        /// group header.
        /// </summary>
        private void chart_eqgroup_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SciChart.Charting.Visuals.SciChartSurface chart = sender as SciChart.Charting.Visuals.SciChartSurface;
            if (chart == null)
                return;
            GroupElementInfo gr = (chart.Parent as FrameworkElement).DataContext as GroupElementInfo;
            if (gr == null)
                return;
            SelectGroup(gr, true);
            ShowGroupPEq(gr.ID, false);
        }


        /// <summary>
        /// Starts identify on every core device whose group list for the live memory holds the
        /// group. The group icon and currIdent_ID are set as soon as any of them starts.
        /// </summary>
        private void MLT_groupident_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;

            MultiStateImage src = sender as MultiStateImage;
            if (src == null)
                return;
            GroupElementInfo gr = (src.Parent as FrameworkElement).DataContext as GroupElementInfo;
            if (gr == null)
                return;

            foreach (DeviceParams dev in app.nucore.devices_list)
            {
                if (dev.GetGroupList(iMem, 0).Contains(gr.ID) == true)
                {
                    if (dev.StateMachine_ManProductTest_Init(ManTestType.LED, null, null, Window.GetWindow(this), 0, 0, null) == true)
                    {
                        gr.IdentState = 1;
                        currIdent_ID = gr.ID;
                    }
                }
            }
            
        }


        /// <summary>
        /// Toggles mute and clears solo when muting; unmuting leaves solo as it is.
        /// GroupMuteSoloManager then sends the group mutes that changed.
        /// </summary>
        private void MLT_groupemute_Click(object sender, RoutedEventArgs e)
        {
            MultiStateImage src = sender as MultiStateImage;
            if (src == null)
                return;
            GroupElementInfo group = (src.Parent as FrameworkElement).DataContext as GroupElementInfo;
            if (group == null)
                return;

            group.MuteState = (group.MuteState == 1) ? 0 : 1;
            if (group.MuteState == 1)
                group.SoloState = 0;
            GroupMuteSoloManager();
        }

        /// <summary>
        /// Toggles solo and clears mute when soloing, then lets GroupMuteSoloManager work out and
        /// send the resulting mutes.
        /// </summary>
        private void MLT_groupsolo_Click(object sender, RoutedEventArgs e)
        {
            MultiStateImage src = sender as MultiStateImage;
            if (src == null)
                return;
            GroupElementInfo group = (src.Parent as FrameworkElement).DataContext as GroupElementInfo;
            if (group == null)
                return;

            group.SoloState = (group.SoloState == 1) ? 0 : 1;
            if (group.SoloState == 1)
                group.MuteState = 0;
            GroupMuteSoloManager();
        }




        /// <summary>
        /// Rebuilt every time it opens. Rename and delete are always present. Identify and solo
        /// appear only when the group has board members (IsEmpty false). Clear-missing appears only
        /// while the missing warning is shown. The group is kept in group_menu for the click
        /// handlers.
        /// </summary>
        private void MENU_Group_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            App app = Application.Current as App;
            group_menu = null;
            RadContextMenu widget = sender as RadContextMenu;
            if (widget == null)
                return;
            GroupElementInfo info = widget.DataContext as GroupElementInfo;
            if (info == null)
                return;

            group_menu = info;



            widget.Items.Clear();
            RadMenuItem submenu_rename = new RadMenuItem();
            submenu_rename.Header = app.nucore.lang.GetLabel(LabelID.LBL_RENAME);
            submenu_rename.Click += MENU_Group_Rename_Click;
            widget.Items.Add(submenu_rename);

            RadMenuSeparatorItem sep1 = new RadMenuSeparatorItem();
            widget.Items.Add(sep1);

            if (group_menu.IsEmpty == false)
            {
                RadMenuItem submenu_id = new RadMenuItem();
                submenu_id.Header = app.nucore.lang.GetLabel(LabelID.LBL_IDENTIFY);
                submenu_id.IsCheckable = true;
                submenu_id.IsChecked = (info.IdentState == 1);
                submenu_id.Click += MENU_Group_Identify_Click;
                widget.Items.Add(submenu_id);

                
                RadMenuItem submenu_solo = new RadMenuItem();
                submenu_solo.Header = app.nucore.lang.GetLabel(LabelID.LBL_SOLO);
                submenu_solo.IsCheckable = true;
                submenu_solo.IsChecked = (info.SoloState == 1);
                submenu_solo.Click += MENU_Group_Solo_Click;
                widget.Items.Add(submenu_solo);

                RadMenuSeparatorItem sep2 = new RadMenuSeparatorItem();
                widget.Items.Add(sep2);
            }

            if (group_menu.IsStringWarningVisible == true)
            {
                RadMenuItem submenu_clearmissing = new RadMenuItem();
                submenu_clearmissing.Header = app.nucore.lang.GetLabel(LabelID.LBL_CLEARMISSING);
                submenu_clearmissing.Click += MENU_Group_ClearMissing_Click;
                widget.Items.Add(submenu_clearmissing);

            }
            
            RadMenuItem submenu_remove = new RadMenuItem();
            submenu_remove.Header = app.nucore.lang.GetLabel(LabelID.LBL_DELETEGROUP);
            submenu_remove.Click += MENU_Group_Remove_Click;
            widget.Items.Add(submenu_remove);

            
        }
        private void MENU_Group_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (group_menu == null)
                return;
            App app = Application.Current as App;
            // The group is removed only after OK.
            MessageBoxResult res = ShowMessageBox(Window.GetWindow(this), MessageBoxType.Question, MessageBoxButton.OKCancel, app.nucore.lang.GetMsg(MsgID.MSG_REMOVEGROUP));
            if (res == MessageBoxResult.OK)
            {     
                app.nucore.GroupList_RemoveElement(true, group_menu.ID, 0);
            }
        }
        /// <summary>
        /// Lowers the group's expected member count once for each missing device, sends the group
        /// enable command, then rebuilds the rows and warnings. Example: with two members found,
        /// nMod 3 and one missing becomes 2, and the next CheckDeviceAndGroup sees no shortfall.
        /// </summary>
        private void MENU_Group_ClearMissing_Click(object sender, RoutedEventArgs e)
        {
            if (group_menu == null)
                return;
            App app = Application.Current as App;

            int iMem = app.nucore.CurrLiveMem;


            MessageBoxResult res = app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Question, MessageBoxButton.YesNo, app.nucore.lang.GetMsg(MsgID.MSG_CLEARMISSING));
            if (res == MessageBoxResult.Yes)
            {               
                for (int iter = 0; iter < group_menu.nDevMissing; iter++)
                {
                    app.nucore.GroupList_DecreaseNumMod(iMem, group_menu.ID);
                }
                app.nucore.DSPSendCommand(group_menu.ID + Defines.GROUPID_BASEIDX, false, (int)DevOpcode.GROUP_SET_ENABLE, iMem, group_menu.ID, 0, 0);
                UpdateDeviceList();
                CheckDeviceAndGroup();
            }
        }
        private void MENU_Group_Rename_Click(object sender, RoutedEventArgs e)
        {
            if (group_menu == null)
                return;
            group_menu.EditingName_Event = true;
        }
        private void MENU_Group_Identify_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;

            if (group_menu == null)
                return;

            foreach (DeviceParams dev in app.nucore.devices_list)
            {
                if (dev.GetGroupList(iMem, 0).Contains(group_menu.ID) == true)
                {
                    if (dev.StateMachine_ManProductTest_Init(ManTestType.LED, null, null, Window.GetWindow(this), 0, 0, null) == true)
                    {
                        group_menu.IdentState = 1;
                        currIdent_ID = group_menu.ID;
                    }
                }
            }
        }
        private void MENU_Group_Solo_Click(object sender, RoutedEventArgs e)
        {
            if (group_menu == null)
                return;

            group_menu.SoloState = (group_menu.SoloState == 1) ? 0 : 1;
            if (group_menu.SoloState == 1)
                group_menu.MuteState = 0;
            GroupMuteSoloManager();
        }

        /// <summary>
        /// Clears every device selection. With bUpdateSel, gr becomes the only selected group;
        /// without it, gr is only marked selected. UpdateControlBoard then loads that group's
        /// members.
        /// </summary>
        private void SelectGroup(GroupElementInfo gr, bool bUpdateSel)
        {
            App app = Application.Current as App;
            int iMem = app.nucore.CurrLiveMem;

            foreach (var def in DevList)
            {
                def.IsSelected = false;
            }

            if (bUpdateSel == true)
            {
                foreach (var grp in GroupList)
                {
                    grp.IsSelected = (grp.ID == gr.ID);
                }
            }
            else
                gr.IsSelected = true;

            UpdateControlBoard();


        }




        #endregion

        #region NEW_GENERAL

        public void ShowDeviceGeneralSettings(DeviceParams dev, bool bStartFromNetwork = false)
        {
        }


        #endregion

        #region Set/Get

        /// <summary>
        /// These overloads pass edits on to the PEQ editor only while it is visible. Otherwise the
        /// call has no effect.
        /// </summary>
        public void SetGROUPParams_fromUI(int lv, int iBand, ref double xval, ref double yval, DeviceParams dev = null)
        {
            if (PeqUI != null && PeqUI.IsVisible == true)
                PeqUI.SetEQParams(lv, iBand, ref xval, ref yval);
        }
        public void SetGROUPParams_fromUI(int lv, int iBand, ref double zval, DeviceParams dev = null)
        {
            if (PeqUI != null && PeqUI.IsVisible == true)
                PeqUI.SetEQParams(lv, iBand, ref zval);
        }
        public void SetGROUPParams_fromUI(int lv, int idGR, int iBand, object val, BlockSetParams type)
        {
            if (PeqUI != null && PeqUI.IsVisible == true)
                PeqUI.SetParams_fromTable(lv, idGR, iBand, val, type);
        }


        /// <summary>
        /// With the editor open, it redraws the editor and leaves the row's mini EQ to the 500 ms
        /// timer. The timer is started only when idle, so a stream of updates gives one refresh.
        /// Without the editor, the mini EQ is redrawn at once.
        /// </summary>
        public void UpdateDisplay()
        {
            if (PeqUI != null && PeqUI.IsVisible == true)
            {
                PeqUI.UpdateDisplay();
                if (updateminieq_timer.IsEnabled == false)
                    updateminieq_timer.Start();
            }
            else
            {

                UpdateSelectedMiniEQ();
            }
        }

        /// <summary>
        /// Raises the suppression flag and starts the 200 ms timer if it is idle, so suppression
        /// ends 200 ms after the first call of a burst, not after the last. Example: calls at 0,
        /// 150 and 300 ms clear the flag at 200 ms; the 300 ms call raises it again and it clears
        /// at 500 ms.
        /// </summary>
        public void SupressMiniEQUpdate()
        {
            bSupressMiniEQUpdate = true;
            if (miniequpd_timer.IsEnabled == false)
                miniequpd_timer.Start();
        }



        private void MiniEqUpdater_timer_Tick(object sender, EventArgs e)
        {
            miniequpd_timer.Stop();
            bSupressMiniEQUpdate = false;
        }

        public bool IsOnModuleHighlighting { get; set; }

        public void UpdateAdapterInfo()
        {
        }
        #endregion

        #region GENERIC
        #region COMMON
        // COMMON; 
        public void UpdateGUI_onModuleMuteChange(ApplicationTab tab, int dir, int ch)
        {
        }
        public void AddWorkspaceItem(DeviceParams dev, bool bAdd = true)
        {
        }
        public void UpdateCurrLiveMemUI()
        {
        }
        public void Update_BlockUI_and_Display()
        {
        }
        public void UpdateGUI_onLockChanged()
        {
        }
        public void ResetReportDelayWarning()
        {
        }
        public void ReportUnstableFilterWarning(bool bCurrent, UnstableFilterFlagMan flag)
        {
        }
        public void ResetUnstableFilterWarning()
        {
        }
        public bool GetSpeakerBlockView(int ch, ApplicationTab tab)
        {
            return false;
        }
        public void UpdateGUI_onPinMuteChange(int ch, int dir)
        {
        }
        public void ShowAdminSettings(DeviceParams dev)
        {
        }
        public void ShowStreamingParamsWarning()
        {
        }
        public void UpdateGUI_onBTStateChange()
        {
        }
        public void ReportDelayWarning(bool bCurrent, WarningDelayFlagMan flag)
        {
        }

        public void UpdateGUI_onDSPBarChange()
        {
        }

        /// <summary>
        /// Of each keep-alive report, only the asterisk-position flag is used here.
        /// </summary>
        public void UpdateGUI_onKeepAlive(ulong SN, bool bCurrent, RealTimeInfoMan state, bool bUpdateTemp, bool bStandBy, bool bDemoDev)
        {
            Notify_AsteriskPosChange(SN, state.bSOLNEREXAsteriskPos);
        }

        public void UpdateGUI_onSampleRateChange()
        {
        }


        public void ProductionTest_SendEndTest()
        {
        }

        /// <summary>
        /// Sends the value to the first visible DiscoveryIPRangeUI in child_list. The result is
        /// false whether or not one was found.
        /// </summary>
        public bool UpdateDiscoveryIP_WaitBarValue(double val)
        {
            foreach (GenericChildUI elem in child_list)
            {
                if (elem.IsVisible == true)
                {
                    DiscoveryIPRangeUI ui = elem as DiscoveryIPRangeUI;
                    if (ui != null)
                    {
                        ui.UpdateWaitBarValue(val);
                        break;
                    }
                }
            }
            return false;
        }
        public void Workspace_RemoveDevice(DeviceParams dev)
        {
        }
        public void NotifyNetworkElement(NetworkListeningParamMsgMan elem)
        {
        }
        public void UpdateMainGUI(bool bCreateGrafo = false, bool bUpdateTreeView = false)
        {
        }

        public void CloseAllChild(DeviceParams dev = null, bool bFromRMA = false)
        {
        }
        public void UpdateGUI_onBoardSettingsChanged()
        {
        }
        public void SetMasterGainIncVal(int inc)
        {
        }
        public void RemoveFromChildList(GenericChildUI ui)
        {
        }

        public void DisableTopMost()
        {
        }
        public void RestoreTopMost()
        {
        }


        public void UpodateGUI_onSampleRateFrameSizeChange()
        {
        }
        public void ManProdTestUI_StopAllWaitBar()
        {
        }

        public void UpdateGUI_onDSPInfoUIChanged(bool? bStreamingState = null)
        {
        }

        public void WizardIdent_SendSyncEnd()
        {
        }

        public void ManProdTestUI_NotifySetHWFix(ulong SN, bool bStart)
        {
        }

        public void ManProdTestUI_SetDHCPEnd()
        {
        }
        #endregion
        public bool ManProdTestUI_IsVisible
        {
            get { return false; }
        }

        public void UpdateGUI_onHWFixRevisionChanged()
        {
        }
        #endregion

        public void UpdateServerStatus(bool bStatus)
        {
        }

        public void UpdateUI_onHWPresetChanged()
        {
        }

        public void UpdateGUI_onGroupNameChanged(int idx)
        {
        }

        public void UpdateGUI_onDeviceMasterGainChange()
        {
        }

        public void UpdateDataTable(DeviceParams dev, ApplicationTab tab, int ch, bool bDelayed = false)
        {
        }

        public void Workspace_AddItem(DeviceParams dev, bool bAdd = true)
        {
        }

        public void UpdateUI_onSendFIRCustomDone(bool[] vch)
        {
        }

        public void InsertGroup(int idx, string label)
        {
        }

        public void GenericChildUI_SetDHCPEnd()
        {
        }

        public void GenericChildUI_NotifyEndOperation()
        {
        }

        public void UpdateUI_PerceptStandAlone_onSystemHighOpEnd()
        {
        }

        public void GetANCDisplay_Index(int[] idx)
        {
        }

        public int GetEQCurrBandtoShow(int lv, int ch, ApplicationTab tab)
        {
            return -1;
        }

        public int XOVERCurrBand { get => 0; set { } }
        public bool AlternativeBlockDiagram { get => false; }

        public void UpdateGUI_onModuleMuteChange(DeviceParams dev, ApplicationTab tab, int dir, int ch)
        {
        }

        public void RemoveDeviceFromChild(ulong sn)
        {
        }

        public bool GetModuleHighlightingState(ApplicationTab tab, int ch)
        {
            return false;
        }

        public bool BlockDiagram_IsRowsHidden(BlockRowType type)
        {
            return false;
        }
    }
}
