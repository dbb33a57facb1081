/*
 * Drives a paged wizard that carries a speaker's configuration from a replaced control board to
 * its new one, then restores firmware and runs quality checks. CurrPage picks the visible panel
 * through the XAML DataTriggers, and UpdateUI runs each page's work on entry, often advancing
 * again by itself. Discovery and the device state machines started here do not return results
 * inline: the outcome re-enters through UpdateOnDiscovery, onDevSyncAndExportEnds, EndUpdateFW,
 * NotifyWaitBar, OnNotifyProcEvent and OnTestLEDEnd. Fields carry state across pages. They record
 * whether a configuration for the old board exists at path_conf, the speaker serial, the serials
 * seen before the swap, and the rescue and retry flags. Temporary files written along the way are
 * queued and deleted when the window hides.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;
using CommonDefLibrary;
using Shared;

namespace veltaVik.ChildUI
{
    public partial class BoardSwapWizardUI : GenericChildUI, INotifyPropertyChanged
    {
        /// <summary>
        /// Progress source for the firmware update in progress. A new instance is made for every
        /// update start, so NotifyWaitBar can tell current reports from those of an earlier run.
        /// </summary>
        public WaitingParamsInterface waitbar { get; protected set; }


        /// <summary>
        /// Backing field of CurrPage; MLT_next_Click reads it directly rather than through the
        /// property.
        /// </summary>
        private int curr_page;
        /// <summary>
        /// Serials of the real devices listed on entry to page 5, taken before the device list is
        /// cleared. On page 6 a device whose serial is missing from this list is treated as the new
        /// board.
        /// </summary>
        private List<UInt64> prevdev_snlist;
        /// <summary>
        /// True once a configuration for the old board is stored at path_conf. It can come from the
        /// server, from the device export, or from a file the server creates on page 4. Page 4
        /// decides on it whether to ask for a configuration, and page 7 whether it can restore from
        /// path_conf.
        /// </summary>
        private bool bThereIsOld;
        /// <summary>
        /// Set on the welcome page's Next when the device's bFIR_onDevice is false; when true, page
        /// 2 does not fall back to exporting from the device.
        /// </summary>
        private bool bDevIsInFactory;
        /// <summary>
        /// Set once the current device is seen in rescue mode. Continue then goes to the firmware
        /// page, the firmware type comes from the device, and EndUpdateFW takes its rescue branch.
        /// A successful rescue update clears it.
        /// </summary>
        private bool bRecoveryFromRescue;
        /// <summary>
        /// Set by the retry button so that the next discovery on page 9 restarts the firmware
        /// update instead of changing page; cleared as soon as it is consumed.
        /// </summary>
        private bool bUpdateFWRetry;
        /// <summary>
        /// Speaker serial bound to the board; empty means unknown, and page 4 then skips asking the
        /// server to create a configuration.
        /// </summary>
        private string curr_speakerSN;
        /// <summary>
        /// Board serial string shown in the page 4 text and sent along with the configuration
        /// request.
        /// </summary>
        private string reqconf_snstring;
        /// <summary>
        /// True after page 7 could not restore a configuration. Page 3 then skips the server lookup
        /// and takes the typed serial without validation, and Next jumps to the import page 8
        /// instead of page 4.
        /// </summary>
        private bool PageSpeakerSN_fromContinue;

        /// <summary>
        /// Scratch device: configuration files are loaded through it, and its model, firmware type
        /// and factory state are read afterwards to check and use them.
        /// </summary>
        private DeviceParams vdevice;        
        /// <summary>
        /// Configuration the firmware update restores. It starts as export.dev in the app data
        /// folder but may be replaced by a user-chosen file or by the file EndUpdateFW receives,
        /// and those paths are not queued for deletion.
        /// </summary>
        private string path_conf;
        /// <summary>
        /// Firmware file of the last update start, kept so a retry after rediscovery can reuse it.
        /// </summary>
        private string path_fwbin;
        /// <summary>
        /// Temporary files deleted in HideWnd; the same path may be queued more than once.
        /// </summary>
        private List<string> files_to_remove;

        /// <summary>
        /// Raised while the Model setter changes the selection, so CMB_model_SelectionChanged
        /// ignores selections made by code.
        /// </summary>
        private bool bSuppressNotification;
        /// <summary>
        /// Backing fields of the properties below, which the XAML binds to through
        /// ElementName=ucWizard.
        /// </summary>
        private bool bBtnCancel;
        private bool bBtnNext;
        private bool bBtnFinish;
        private bool waitbar_ismarquee;
        private double waitbar_value;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises for example
        /// "CurrPage", the name the panel DataTriggers and button Visibility bindings listen to.
        /// </summary>
        private void Raise(PropertyChangedEventHandler handler, [CallerMemberName] string propertyName = null)
        {
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Page index from 0 to 10. Setting it only switches the visible panel; the page's work
        /// runs in UpdateUI, so every change in this class is followed by a call to it. No panel is
        /// bound to 7, so all panels collapse while page 7 redirects.
        /// </summary>
        public int CurrPage
        {
            get { return curr_page; }
            set { if (curr_page != value) { curr_page = value; Raise(PropertyChanged); } }
        }
        /// <summary>
        /// Each setter raises only on an actual change, so assigning the same value repeatedly in
        /// UpdateUI causes no binding updates.
        /// </summary>
        public bool BtnCancel
        {
            get { return bBtnCancel; }
            set { if (bBtnCancel != value) { bBtnCancel = value; Raise(PropertyChanged); } }
        }
        public bool BtnNext
        {
            get { return bBtnNext; }
            set { if (bBtnNext != value) { bBtnNext = value; Raise(PropertyChanged); } }
        }
        public bool BtnFinish
        {
            get { return bBtnFinish; }
            set { if (bBtnFinish != value) { bBtnFinish = value; Raise(PropertyChanged); } }
        }
        /// <summary>
        /// Mirror the active waitbar and drive the firmware progress bar inside PGB_updatefw.
        /// </summary>
        public bool Waitbar_IsMarquee
        {
            get { return waitbar_ismarquee; }
            set { if (waitbar_ismarquee != value) { waitbar_ismarquee = value; Raise(PropertyChanged); } }
        }
        public double Waitbar_Value
        {
            get { return waitbar_value; }
            set { if (waitbar_value != value) { waitbar_value = value; Raise(PropertyChanged); } }
        }


        /// <summary>
        /// Model of the selected combo item, taken from its Tag; UNKNOWN when nothing is selected.
        /// </summary>
        private SOLNEREXModel Model
        {
            get
            {
                SOLNEREXModel model = SOLNEREXModel.Unknown;
                var cbi = CMB_model.SelectedItem as RadComboBoxItem;
                if (cbi != null) model = (SOLNEREXModel)cbi.Tag;
                return model;
            }
            // Selects the first item whose Tag equals the value, with the change handler
            // suppressed; if no item matches, the selection stays as it was.
            set
            {
                bSuppressNotification = true;  foreach (RadComboBoxItem x in CMB_model.Items)
                    if ((SOLNEREXModel)x.Tag == value) { CMB_model.SelectedItem = x; break; }
                bSuppressNotification = false;
            }
        }

        /// <summary>
        /// Starts on page 1 when the current device is real, otherwise on page 0 so the old board
        /// can be found first. The per-run state is reset, while bRecoveryFromRescue,
        /// bDevIsInFactory, bUpdateFWRetry and reqconf_snstring are left as they are.
        /// </summary>
        public override void ShowWnd()
        {
            if ((Application.Current as App).nucore.CurrentDevice.IsReal)
                CurrPage = 1;
            else CurrPage = 0;

            prevdev_snlist.Clear();
            MLT_next.IsEnabled = true;
            bThereIsOld = false;
            curr_speakerSN = String.Empty;
            path_conf = String.Empty;
            path_fwbin = String.Empty;
            PageSpeakerSN_fromContinue = false;
            files_to_remove.Clear();
            base.ShowWnd();
        }
        /// <summary>
        /// After the base hides the window, the main device list is refreshed and queued temporary
        /// files are deleted. A failure on one file is swallowed so the remaining files are still
        /// tried.
        /// </summary>
        public override void HideWnd()
        {
            base.HideWnd();
            App app = Application.Current as App;
            app.nucore.MainWin.UpdateDeviceList();

            foreach (var elem in files_to_remove)
            {
                try
                {
                    if (File.Exists(elem))
                        File.Delete(elem);
                }
                catch { }
            }
        }

        /// <summary>
        /// Fills the localized texts and the model list. Each combo item's Tag holds the
        /// SOLNEREXModel that the Model property reads back, and the "TEST" item carries UNKNOWN.
        /// </summary>
        public BoardSwapWizardUI() : base(null, null, ChildUIID.RMATEAMHWUI)
        {
            App app = Application.Current as App;
            InitializeComponent();

            files_to_remove = new List<string>();
            prevdev_snlist = new List<UInt64>();
            LBL_welcome.Text = app.nucore.lang.GetMsg(352);
            LBL_waitexport.Text = app.nucore.lang.GetMsg(353);
            BTN_discoverynew.Content = app.nucore.lang.GetLabel(132);
            BTN_discoveryold.Content = app.nucore.lang.GetLabel(132);
            BTN_import.Content = app.nucore.lang.GetLabel(730);
            BTN_loadfw.Content = app.nucore.lang.GetLabel(730);
            LBL_congratulation.Text = app.nucore.lang.GetMsg(361);
            LBL_QCCheck.Text = app.nucore.lang.GetMsg(371);
            BTN_discoveryrescue.Content = app.nucore.lang.GetLabel(132);
            BTN_retryimport.Content = app.nucore.lang.GetLabel(673);
            TXT_speakersn.Text = app.nucore.lang.GetLabel(678);
            BTN_sendreport.Content = app.nucore.lang.GetLabel(746);

            CMB_model.Items.Clear();
            var x0 = new RadComboBoxItem();
            x0.Content = app.nucore.lang.GetLabel(606);
            x0.Tag = SOLNEREXModel.NSUB_ST10;
            CMB_model.Items.Add(x0);

            var x1 = new RadComboBoxItem();
            x1.Content = app.nucore.lang.GetLabel(607);
            x1.Tag = SOLNEREXModel.NSUB_ST12;
            CMB_model.Items.Add(x1);

            var x2 = new RadComboBoxItem();
            x2.Content = app.nucore.lang.GetLabel(608);
            x2.Tag = SOLNEREXModel.NSUB_true2100;
            CMB_model.Items.Add(x2);

            var x3 = new RadComboBoxItem();
            x3.Content = app.nucore.lang.GetLabel(609);
            x3.Tag = SOLNEREXModel.NSUB_true3100;
            CMB_model.Items.Add(x3);

            var x4 = new RadComboBoxItem();
            x4.Content = app.nucore.lang.GetLabel(604);
            x4.Tag = SOLNEREXModel.SOLNEREX_T;
            CMB_model.Items.Add(x4);

            var x5 = new RadComboBoxItem();
            x5.Content = app.nucore.lang.GetLabel(605);
            x5.Tag = SOLNEREXModel.SOLNEREX_BASS;
            CMB_model.Items.Add(x5);

            var x6 = new RadComboBoxItem();
            x6.Content = "TEST";
            x6.Tag = SOLNEREXModel.Unknown;
            CMB_model.Items.Add(x6);

           
            // Created once and reused for every run of the wizard, so a file loaded in one run
            // stays in it until the next load.
            vdevice = new DeviceParams(app.nucore, DeviceGender.Virtual, 0);
        }

        /// <summary>
        /// Because several pages call this from inside UpdateUI, one call can cascade. For example,
        /// a successful page 2 moves to 3; a stored speaker serial moves on to 4; an existing
        /// configuration moves on to 5, where it stops.
        /// </summary>
        private void GoToNextPage()
        {
            CurrPage++;
            UpdateUI();
        }

        /// <summary>
        /// First sets the navigation buttons for the page, then runs the page's entry work; several
        /// branches change the page again and re-enter this method.
        /// </summary>
        public override void UpdateUI()
        {
            App app = Application.Current as App;


            // Pages 0 and 10 offer only Finish. Page 4 shows no navigation buttons, leaving
            // BTN_sendreport as its way out. Every other page offers Cancel and Next.
            switch (CurrPage)
            {
                case 0:
                case 10:
                    BtnFinish = true;
                    BtnCancel = false;
                    BtnNext = false;
                    break;
                case 4:
                    BtnFinish = false;
                    BtnCancel = false;
                    BtnNext = false;
                    break;

                case 1:
                case 2:
                case 3:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    BtnFinish = false;
                    BtnCancel = true;
                    BtnNext = true;
                    break;
            }

            // Page 0 waits for the old board. The progress bar shows only after a discovery click,
            // and UpdateOnDiscovery handles the result.
            if (CurrPage == 0)
            {
                BTN_discoveryold.Content = app.nucore.lang.GetLabel(132);
                PGB_connectionold.Visibility = System.Windows.Visibility.Hidden;

                // A board already in rescue mode cannot be discovered again. Its discovery
                // controls are hidden and the flag routes Continue to the firmware page.
                if (app.nucore.CurrentDevice.IsInRescueMode)
                {
                    bRecoveryFromRescue = true;
                    LBL_infodisconnect.Text = app.nucore.lang.GetMsg(362);
                    BTN_discoveryold.Visibility = System.Windows.Visibility.Collapsed;
                    LBL_infoforcontinue.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    LBL_infodisconnect.Text = app.nucore.lang.GetMsg(351);
                    LBL_infoforcontinue.Text = app.nucore.lang.GetMsg(363);
                    BTN_discoveryold.Visibility = System.Windows.Visibility.Visible;
                    LBL_infoforcontinue.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else if (CurrPage == 1)
            {
                MLT_next.IsEnabled = true;
                MLT_cancel.IsEnabled = true;
            }
            else if (CurrPage == 2)    //export vecchia configurazione
            {
                // Page 2 tries the server first and falls back to the device export; isokexport
                // tells which path succeeded.
                bool isokexport = false;
                LBL_waitexport.Text = app.nucore.lang.GetMsg(353);
                PGB_exportconf.IsIndeterminate = true;
                MLT_next.IsEnabled = false;
                PGB_exportconf.Visibility = System.Windows.Visibility.Visible;
                // Fixed location, so every run overwrites the same export file.
                path_conf = app.nucore.logman.AppDataFolder + "\\export.dev";

                string evalsn = String.Empty;
                // The board serial in the string form that the server calls and the
                // firmware-library file name use.
                Utility.CreateSNString(app.nucore.CurrentDevice.SN, ref evalsn);

                //recupero file conf
                string answer = String.Empty;
                byte[] answer_buffer = null;
                object[] vpars = { evalsn };
                bool isOnline = app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, Window.GetWindow(this));
                // Both requests must succeed. They share answer and answer_buffer, so the bytes
                // written are what answer_buffer holds after the second call.
                if (app.nucore.PostServer(Window.GetWindow(this), isOnline, ServerMsgType.ThereIs_ConfLast_Ext, vpars, ref answer, ref answer_buffer) == ErrorLog.SUCCESS)
                    if (app.nucore.PostServer(Window.GetWindow(this), isOnline, ServerMsgType.GetDevice_ConfLast_Ext, vpars, ref answer, ref answer_buffer) == ErrorLog.SUCCESS)
                    {
                        FileStream fileStream = null;
                        BinaryWriter br = null;

                        try
                        {
                            // FileMode.Create truncates any export.dev left by an earlier run.
                            fileStream = new FileStream(path_conf, FileMode.Create, FileAccess.Write);
                            if (fileStream != null)
                            {
                                br = new BinaryWriter(fileStream as Stream);
                                if (br != null)
                                {
                                    br.Write(answer_buffer);  //buffer con il file di configurazione

                                    //speriamo che il device formatti correttamente la SN => [SSSS-PP-PPPP]
                                    var loc_path = Path.Combine(app.nucore.fwlib_path, evalsn + ".dev");
                                    // A copy goes into the firmware-library folder under the board
                                    // serial, overwriting an older one. A failed copy is ignored
                                    // and does not change isokexport.
                                    try { File.Copy(path_conf, loc_path, true); } catch { };

                                    isokexport = true;
                                }
                            }
                        }
                        catch (Exception ex) //show a generic message
                        {
                            app.nucore.logman.OutDebugString(ex.Message, false);
                            app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Error, MessageBoxButton.OK, app.nucore.lang.GetMsg(0));  //error
                        }

                        // Closing sits in its own try so the streams are closed even after a
                        // failed write; close errors are only logged.
                        try
                        {
                            if (br != null) br.Close();
                            if (fileStream != null) fileStream.Close();
                        }
                        catch (Exception ex) //show a generic message
                        {
                            app.nucore.logman.OutDebugString(ex.Message, false);
                        }
                    }

                // Queued whatever the outcome; deletion checks that the file exists.
                files_to_remove.Add(path_conf);

                // Without a server copy, only a real board that is not in factory state is
                // exported from the device. That starts a state machine and leaves page 2 with
                // Next disabled until onDevSyncAndExportEnds; any other board moves on without an
                // old configuration.
                if (isokexport)
                {
                    bThereIsOld = true;
                    GoToNextPage();
                }
                else
                {
                    //export conf vecchia in caso di backup
                    if (app.nucore.CurrentDevice.IsReal && !bDevIsInFactory)
                    {
                        app.nucore.CurrentDevice.StateMachine_SyncAndExport_Init(path_conf);
                    }
                    else GoToNextPage();
                }
            }
            else if (CurrPage == 3)
            {
                // Page 3 finds the speaker serial, from the server when possible, otherwise from
                // the user.
                string curr_stored_speakerSN = String.Empty;

                //qualcosa è cambiato, preaggiorno
                if (!PageSpeakerSN_fromContinue)
                {
                    // Logs board event 7 for this board when online; the result is not checked.
                    bool ok = app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, Window.GetWindow(this));
                    if (ok)
                    {
                        string evalsn = String.Empty;
                        Utility.CreateSNString(app.nucore.CurrentDevice.SN, ref evalsn);
                        string valanswer = String.Empty;
                        byte[] answer_buffer = null;
                        object[] vpars = { evalsn, 7, string.Empty };
                        app.nucore.PostServer(Window.GetWindow(this), ok, ServerMsgType.SetStatus_Ext, vpars, ref valanswer, ref answer_buffer);
                    }

                    // Empty when offline, so offline use always falls through to manual entry.
                    curr_stored_speakerSN = GetSpeakerSN(app.nucore.CurrentDevice.SN);
                }

                // A known serial skips the entry step entirely and goes on to page 4.
                if (curr_stored_speakerSN != String.Empty)
                {
                    curr_speakerSN = curr_stored_speakerSN;
                    GoToNextPage();
                }
                else  //inserisci SN speaker
                {
                    // Manual entry: the field is reset to six zeros and the model preset from the
                    // current device without firing the combo handler.
                    EDT_speakersn.Value = "000000";
                    EDT_speakersn.Focus();
                    Model = app.nucore.CurrentDevice.SetSOLNEREXModel();
                    // Disabled last: setting the value above can fire EDT_speakersn_ValueChanged,
                    // which enables Next, so Next stays disabled until the user edits.
                    MLT_next.IsEnabled = false;
                }
            }
            else if (CurrPage == 4)
            {
                // Page 4 makes sure a configuration exists; with no old one, the server is asked
                // to create one from the board model and speaker serial.
                if (!bThereIsOld)  //creiamo una configurazione fake
                {
                    string evalsn = String.Empty;
                    Utility.CreateSNString(app.nucore.CurrentDevice.SN, ref evalsn);

                    //recupero file conf
                    string answer = String.Empty;
                    byte[] answer_buffer = null;
                    object[] vpars = { app.nucore.CurrentDevice.HEDDdevModel, curr_speakerSN };
                    bool isOnline = app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, Window.GetWindow(this));
                    ErrorLog err = ErrorLog.ERROR;
                    // With no speaker serial the request is skipped and err stays GENERIC_ERROR,
                    // which leads to the manual request text below.
                    if (curr_speakerSN != String.Empty)
                    {
                        err = app.nucore.PostServer(Window.GetWindow(this), isOnline,
                                                ServerMsgType.GetGenericConf_Ext, vpars, ref answer, ref answer_buffer);
                    }

           
                    // Same write as on page 2, except the success flag is set inside the try, so a
                    // failed write leaves bThereIsOld false. The path may be queued a second time,
                    // which is harmless.
                    if (err == ErrorLog.SUCCESS)
                    {
                        FileStream fileStream = null;
                        BinaryWriter br = null;

                        try
                        {
                            fileStream = new FileStream(path_conf, FileMode.Create, FileAccess.Write);
                            if (fileStream != null)
                            {
                                br = new BinaryWriter(fileStream as Stream);
                                if (br != null)
                                {
                                    br.Write(answer_buffer);  //buffer con il file di configurazione

                                    //speriamo che il device formatti correttamente la SN => [SSSS-PP-PPPP]
                                    var loc_path = Path.Combine(app.nucore.fwlib_path, evalsn + ".dev");
                                    try { File.Copy(path_conf, loc_path, true); } catch { };

                                    bThereIsOld = true;
                                    files_to_remove.Add(path_conf);
                                }
                            }
                        }
                        catch (Exception ex) //show a generic message
                        {
                            app.nucore.logman.OutDebugString(ex.Message, false);
                            app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Error, MessageBoxButton.OK, app.nucore.lang.GetMsg(0));  //error
                        }

                        try
                        {
                            if (br != null) br.Close();
                            if (fileStream != null) fileStream.Close();
                        }
                        catch (Exception ex) //show a generic message
                        {
                            app.nucore.logman.OutDebugString(ex.Message, false);
                        }
                    }
                }

                // With a configuration the wizard moves on to the swap; otherwise it stays here
                // with only the send-report button.
                if (bThereIsOld)
                {
                    GoToNextPage();
                }
                else
                {
                    // The message has a '$' placeholder for the board serial. For example "Send $
                    // now" with serial S gives "Send " + S + " now"; with no '$' the serial is
                    // appended at the end.
                    reqconf_snstring = String.Empty;
                    Utility.CreateSNString(app.nucore.CurrentDevice.SN, ref reqconf_snstring);
                    String tmsg;
                    if (app.nucore.CurrentDevice.IsInRescueMode)
                        tmsg = app.nucore.lang.GetMsg(366);
                    else tmsg = app.nucore.lang.GetMsg(365);
                    var tmsg2 = tmsg.Split(new char[] { '$' });
                    if (tmsg2.Length != 0)
                        tmsg = tmsg2[0];
                    tmsg += reqconf_snstring;
                    if (tmsg2.Length > 1)
                        tmsg += tmsg2[1];
                    LBL_reqconf_info.Text = tmsg;
                }
            }
            else if (CurrPage == 5)
            {
                // Page 5 prepares the swap. Serials of the real devices are captured before the
                // list is cleared, so page 6 can tell the new board from boards that were already
                // there.
                MLT_next.IsEnabled = true;
                prevdev_snlist.Clear();
                foreach (var dev in app.nucore.MainWin.DevList)
                    if (dev.device.IsReal)
                        prevdev_snlist.Add(dev.SN);

                if (bThereIsOld)
                    LBL_swapinfo.Text = app.nucore.lang.GetMsg(356);
                else LBL_swapinfo.Text = app.nucore.lang.GetMsg(369);

                // The device list is cleared and a fake device is made current, so the board
                // swapped out is no longer current when page 6 discovers.
                app.nucore.ClearDevicesList(true);
                app.nucore.SetFakeAsCurrentDevice();

            }
            else if (CurrPage == 6)
            {
                // Next stays disabled until UpdateOnDiscovery on page 6 accepts a new board.
                MLT_next.IsEnabled = false;
                BTN_discoverynew.Visibility = System.Windows.Visibility.Collapsed;
                LBL_waitconnection.Text = app.nucore.lang.GetLabel(203);
                PGB_connectionnew.Visibility = System.Windows.Visibility.Visible;
                app.nucore.DiscoveryDevice(DiscoveryMode.ALL, null, true);
            }
            else if (CurrPage == 7)
            {
                // Page 7 has no panel of its own and only routes: a restorable configuration jumps
                // to firmware page 9, otherwise the speaker serial is asked for again.
                bool ok = false;
                if (bThereIsOld)
                {
                    List<DeviceParams> par = new List<DeviceParams>();
                    par.Add(vdevice);
                    // vdevice serves both as the list entry and as the target of the load.
                    if (app.nucore.LoadDeviceFromFile(path_conf, par, vdevice) == ErrorLog.SUCCESS) ok = true;
                }

                if (ok)
                {
                    CurrPage = 9;
                    UpdateUI();
                }
                else
                {
                    // Continue mode makes page 3 skip the server and makes Next go to import page
                    // 8.
                    PageSpeakerSN_fromContinue = true;
                    CurrPage = 3;
                    UpdateUI();
                }
            }
            else if (CurrPage == 8)
            {
                // Page 8 waits for BTN_import_Click, which advances only when a configuration of
                // the matching model is loaded.
                LBL_importinfo.Text = app.nucore.lang.GetMsg(359);
                MLT_next.IsEnabled = false;
            }
            else if (CurrPage == 9)
            {
                // Rescue and retry controls start hidden; EndUpdateFW shows them when they apply.
                MLT_next.IsEnabled = false;
                PGB_updatefw.Visibility = Visibility.Collapsed;
                BTN_retryimport.Visibility = Visibility.Collapsed;
                BTN_discoveryrescue.Visibility = Visibility.Collapsed;
                PGB_connectionrescue.Visibility = Visibility.Collapsed;


                // The firmware type normally comes from the loaded configuration.
                FWType target_type = vdevice.FWType;
                if (bRecoveryFromRescue)
                {
                    // In rescue the loaded configuration is not used; the type comes from the
                    // device's first firmware target. When that is neither tweeter nor woofer it
                    // is guessed from the device name, so a name containing "SOLNEREX-BASS" gives
                    // WOOFER.
                    target_type = app.nucore.CurrentDevice.devinfo.fwInfo.target[0].type;

                    if (target_type != FWType.SOLNEREX_Spk && target_type != FWType.SOLNEREX_Sub)
                    {
                        if (app.nucore.CurrentDevice.Name.Contains("SOLNEREX-T"))
                            target_type = FWType.SOLNEREX_Spk;
                        else if (app.nucore.CurrentDevice.Name.Contains("SOLNEREX-BASS"))
                            target_type = FWType.SOLNEREX_Sub;
                    }
                    
                }

                ErrorLog err = ErrorLog.ERROR;
                byte[] answer_buffer = null;
                // Only woofer and tweeter firmware is requested, with argument 2 for woofer and 1
                // for tweeter; any other type leaves err at GENERIC_ERROR.
                if (target_type == FWType.SOLNEREX_Sub || target_type == FWType.SOLNEREX_Spk)
                {
                    string answer = String.Empty;
                    object[] vpars =
                    {
                            target_type == FWType.SOLNEREX_Sub? 2 : 1
                        };

                    err = app.nucore.PostServer(ServerOpcode_VerManager.GetLastFW, vpars[0], ref answer, ref answer_buffer);
                }
                if (err == ErrorLog.SUCCESS)
                {
                    // The downloaded firmware goes to a fixed temporary file that is queued for
                    // deletion, and the update starts from it.
                    string tmp_filename = app.nucore.logman.AppDataFolder + "\\tmpfw.bin";
                    FileStream fileStream = new FileStream(tmp_filename, FileMode.Create);
                    BinaryWriter br = new BinaryWriter(fileStream as Stream);
                    br.Write(answer_buffer);
                    br.Close();
                    fileStream.Close();
                    files_to_remove.Add(tmp_filename);
                    BTN_loadfw.Visibility = Visibility.Collapsed;
                    UpdateDevice(tmp_filename);
                }
                else
                {
                    // In rescue a missing firmware goes straight to EndUpdateFW's failure branch;
                    // otherwise the user is asked to pick a firmware file.
                    if (bRecoveryFromRescue)
                    {
                        EndUpdateFW(app.nucore.CurrentDevice, ErrorLog.ERROR, String.Empty);
                    }
                    else
                    {
                        LBL_waitfw.Text = app.nucore.lang.GetMsg(360);
                        BTN_loadfw.Visibility = Visibility.Visible;
                    }
                }
            }
            else if (CurrPage == 10)
            {
                // Each driver button's Tag is the channel index passed to the speaker QC test, and
                // hidden buttons get -1. The LED button is always -1, which BTN_qualitycheck_Click
                // takes as the LED test. For a NSUB_true2100, woofer is 0, mid 1 and tweeter 2.
                // The model is the one of the configuration flashed (vdevice), as UpdateDevice takes it.
                BTN_qcheck_led.Tag = -1;
                var model = vdevice.SetSOLNEREXModel();
                if (model == SOLNEREXModel.NSUB_ST10 || model == SOLNEREXModel.NSUB_ST12)
                {
                    BTN_qcheck_sub.Visibility = Visibility.Collapsed;
                    BTN_qcheck_sub.Tag = -1;
                    BTN_qcheck_wf.Visibility = Visibility.Visible;
                    BTN_qcheck_wf.Tag = 0;
                    BTN_qcheck_md.Visibility = Visibility.Collapsed;
                    BTN_qcheck_md.Tag = -1;
                    BTN_qcheck_tw.Visibility = Visibility.Visible;
                    BTN_qcheck_tw.Tag = 1;
                }
                else if (model == SOLNEREXModel.NSUB_true2100 || model == SOLNEREXModel.NSUB_true3100 || model == SOLNEREXModel.NSUB_h385_76_ND19)
                {
                    BTN_qcheck_sub.Visibility = Visibility.Collapsed;
                    BTN_qcheck_sub.Tag = -1;
                    BTN_qcheck_wf.Visibility = Visibility.Visible;
                    BTN_qcheck_wf.Tag = 0;
                    BTN_qcheck_md.Visibility = Visibility.Visible;
                    BTN_qcheck_md.Tag = 1;
                    BTN_qcheck_tw.Visibility = Visibility.Visible;
                    BTN_qcheck_tw.Tag = 2;
                }
                else if (model == SOLNEREXModel.SOLNEREX_T || model == SOLNEREXModel.SOLNEREX_BASS || model == SOLNEREXModel.SOLNEREX_T_plus)
                {
                    BTN_qcheck_sub.Visibility = Visibility.Visible;
                    BTN_qcheck_sub.Tag = 0;
                    BTN_qcheck_wf.Visibility = Visibility.Collapsed;
                    BTN_qcheck_wf.Tag = -1;
                    BTN_qcheck_md.Visibility = Visibility.Collapsed;
                    BTN_qcheck_md.Tag = -1;
                    BTN_qcheck_tw.Visibility = Visibility.Collapsed;
                    BTN_qcheck_tw.Tag = -1;
                }
            }
        }

        /// <summary>
        /// Starts the firmware update on the current device with the given firmware and path_conf;
        /// the result comes back in EndUpdateFW, and navigation stays disabled until then.
        /// </summary>
        private void UpdateDevice(string filename)
        {
            App app = Application.Current as App;

            MLT_next.IsEnabled = false;
            MLT_cancel.IsEnabled = false;
            LBL_waitfw.Text = app.nucore.lang.GetLabel(203);
            PGB_updatefw.Visibility = Visibility.Visible;
            BTN_loadfw.Visibility = Visibility.Collapsed;


            // Kept so a retry after rediscovery reuses the same firmware file.
            path_fwbin = filename;
            // A new waitbar per start lets NotifyWaitBar drop reports from an earlier update.
            waitbar = new WaitingParamsInterface(app.nucore.MainWin, app.nucore.CurrentDevice);
            ManProdTest_FileInfo f_info = new ManProdTest_FileInfo();
            // The model comes from vdevice, meaning from the configuration loaded last, not from
            // the combo box.
            f_info.model = vdevice.SetSOLNEREXModel();
            f_info.path_fw = path_fwbin; f_info.path_conf = path_conf;
            app.nucore.CurrentDevice.StateMachine_ManProductTest_Init(ManTestType.Update, f_info, waitbar, Window.GetWindow(this));
        }

        /// <summary>
        /// Handles a finished discovery according to the page that started it: 0 for the old board,
        /// 6 for the new board, 9 for rescue and retry.
        /// </summary>
        public void UpdateOnDiscovery()
        {
            App app = Application.Current as App;

            if (CurrPage == 0)
            {
                // The first device with the matching manufacturer id that is real or in rescue
                // becomes current; other devices are ignored.
                PGB_connectionold.Visibility = System.Windows.Visibility.Hidden;
                bool thereIsReal = false;
                
                foreach (DeviceParams dev in app.nucore.devices_list)
                    if (dev.devinfo.boardInfo.manufacturer_id == app.nucore.man.ID_Whole)
                    {
                        if (dev.IsReal || dev.IsInRescueMode)  //faccio il mix tra lato dolby e giunone
                        {
                            thereIsReal = true;
                            app.nucore.SetCurrentDevice(dev);
                            break;
                        }
                    }

                // A real board advances to the welcome page. A rescue board stays on page 0 with
                // Continue, and no board turns the button into a retry.
                if (thereIsReal)
                {
                    if (app.nucore.CurrentDevice.IsInRescueMode)
                    {
                        bRecoveryFromRescue = true;
                        LBL_infodisconnect.Text = app.nucore.lang.GetMsg(362);
                        BTN_discoveryold.Visibility = System.Windows.Visibility.Collapsed;
                        LBL_infoforcontinue.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else GoToNextPage();
                }
                else
                {
                    LBL_infodisconnect.Text = app.nucore.lang.GetMsg(364);
                    BTN_discoveryold.Content = app.nucore.lang.GetLabel(673);
                }
            }
            else if (CurrPage == 6)
            {
                // Page 6 looks for the new board and checks whether it can be used.
                bool isOnline = app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, Window.GetWindow(this));
                bool phantomNewDev = false;
                bool deviceisrescue = false;
                bool deviceisprod02 = false;
                foreach (DeviceParams dev in app.nucore.devices_list)
                {
                    //CHECK stato del device
                    SOLNEREXStatus devstatus = SOLNEREXStatus.QCPassed;

                    // Status defaults to OPERATIONAL and is replaced only when online and the
                    // first ';'-separated field of the server answer parses. For example "3;..."
                    // gives GetSOLNEREXStatus(3).
                    UInt64 sn = dev.SN;
                    if (isOnline)
                    {
                        string EvalSn = String.Empty;
                        Utility.CreateSNString(sn, ref EvalSn);

                        byte[] answer_buffer = null;
                        string answer_string = String.Empty;
                        object[] vpars = { EvalSn };
                        if (app.nucore.PostServer(Window.GetWindow(this), isOnline,
                                                ServerMsgType.GetLastStatus_Ext, vpars, ref answer_string, ref answer_buffer) == ErrorLog.SUCCESS)
                        {
                            var tmp = answer_string.Split(new char[] { ';' });
                            if (tmp.Length != 0)
                            {
                                int val;
                                if (int.TryParse(tmp[0], out val))
                                {
                                    devstatus = Utility.GetSOLNEREXStatus(val);
                                }
                            }
                        }
                    }

                    // isnew is true when the serial is in the snapshot, that is a board that was
                    // present before the swap. deviceisprod02 is taken from each such board in
                    // turn, so the last one seen wins unless a new board follows.
                    bool isnew = false;
                    foreach (UInt64 val in prevdev_snlist)
                        if (val == sn)
                        {
                            isnew = true;
                            deviceisprod02 = devstatus == SOLNEREXStatus.Defect;
                            break;
                        }

                    // A board missing from the snapshot and carrying the matching manufacturer id
                    // is the new board. The first one found becomes current and ends the loop.
                    if (!isnew)
                    {
                        if (dev.devinfo.boardInfo.manufacturer_id == app.nucore.man.ID_Whole)
                        {
                            phantomNewDev = true;
                            deviceisprod02 = devstatus == SOLNEREXStatus.Defect;

                            //check fix richiesti
                            byte CoreVer = dev.devinfo.boardInfo.CoreVer;
                            // Only boards with one of these CoreVer values are checked for
                            // hardware fixes.
                            if (CoreVer == (byte)'O' || CoreVer == (byte)'Q' || CoreVer == (byte)'S' || CoreVer == (byte)'T')
                            {
                                int hwfix_vl = dev.devinfo.boardInfo.HWFix_Revision;

                                if (isOnline)
                                {
                                    string EvalSn = String.Empty;
                                    Utility.CreateSNString(dev.SN, ref EvalSn);

                                    byte[] answer_buffer = null;
                                    string answer_string = String.Empty;
                                    object[] vpars = { EvalSn };
                                    app.nucore.PostServer(null, true, ServerMsgType.GetHWFix_Ext, vpars, ref answer_string, ref answer_buffer);

                                    // A server value that parses to a non-negative integer
                                    // replaces the board's fix revision, and a differing value is
                                    // staged in new_HWFixValue. An empty or non-numeric answer
                                    // leaves vv at -1, and the board's own value is kept.
                                    int vv = -1;
                                    try { vv = Convert.ToInt32(answer_string); }
                                    catch { }
                                    if (vv >= 0)
                                    {
                                        dev.new_HWFixValue = null;
                                        hwfix_vl = vv;
                                        if ((uint)vv != dev.devinfo.boardInfo.HWFix_Revision)
                                            dev.new_HWFixValue = (uint)vv;
                                    }
                                }

                                // deviceisrescue is true when the bit of the first fix whose name
                                // contains "FA-9" is clear. With bit 2, a revision of 5 (binary
                                // 101) gives (5 >> 2) & 1 = 1, so no rescue, while 3 gives 0, so
                                // rescue. With no such fix the flag stays false.
                                List<HWFixItem> hwlist = app.nucore.GetHWList(CoreVer, Window.GetWindow(this));
                                foreach (HWFixItem it in hwlist)
                                    if (it.name.Contains("FA-9"))   //PezzoBugioAlert
                                    {
                                        deviceisrescue = (hwfix_vl >> it.bit & 1) != 1;
                                        break;
                                    }
                            }

                            app.nucore.SetCurrentDevice(dev);
                            break;
                        }
                    }
                }

                PGB_connectionnew.Visibility = System.Windows.Visibility.Hidden;

                // Next is enabled only for a new board that is neither PROTO2 nor flagged for
                // rescue. A PROTO2 board also enables Next but with the warning text, and a rescue
                // board keeps Next disabled.
                if (phantomNewDev && !deviceisprod02 && !deviceisrescue)
                {
                    LBL_waitconnection.Text = app.nucore.lang.GetMsg(357);
                    MLT_next.IsEnabled = true;
                    BTN_discoverynew.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    if (deviceisrescue)
                    {
                        MLT_next.IsEnabled = false;
                        // The text is rebuilt from its '\r'-separated pieces, each but the last
                        // followed by "\n". For example "A\rB\rC" becomes "A\nB\n", dropping the
                        // last piece.
                        string tmp = app.nucore.lang.GetMsg(367);
                        var tmp1 = tmp.Split(new char[] { '\r' });
                        tmp = String.Empty;
                        for (int k = 0; k < tmp1.Length - 1; k++)
                        {
                            tmp += tmp1[k] + "\n";
                        }
                        LBL_waitconnection.Text = tmp;
                    }
                    else if (deviceisprod02)
                    {
                        MLT_next.IsEnabled = true;
                        LBL_waitconnection.Text = app.nucore.lang.GetMsg(367);
                    }
                    else LBL_waitconnection.Text = app.nucore.lang.GetMsg(358);
                    BTN_discoverynew.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else if (CurrPage == 9)
            {
                // Page 9 is reached after the rescue discovery button or the retry button; the
                // same device pick as page 0 applies.
                PGB_connectionrescue.Visibility = Visibility.Collapsed;

                bool thereIsReal = false;
                foreach (DeviceParams dev in app.nucore.devices_list)
                    if (dev.devinfo.boardInfo.manufacturer_id == app.nucore.man.ID_Whole)
                    {
                        if (dev.IsReal || dev.IsInRescueMode)  //faccio il mix tra lato dolby e giunone
                        {
                            thereIsReal = true;
                            app.nucore.SetCurrentDevice(dev);
                            break;
                        }
                    }

                // Retry restarts the update on the rediscovered device with the same firmware and
                // configuration paths.
                if (bUpdateFWRetry)
                {
                    bUpdateFWRetry = false;
                    waitbar = new WaitingParamsInterface(app.nucore.MainWin, app.nucore.CurrentDevice);
                    ManProdTest_FileInfo fileinfos = new ManProdTest_FileInfo();
                    fileinfos.model = vdevice.SetSOLNEREXModel();
                    fileinfos.path_fw = path_fwbin; fileinfos.path_conf = path_conf;
                    app.nucore.CurrentDevice.StateMachine_ManProductTest_Init(ManTestType.Update, fileinfos, waitbar, Window.GetWindow(this));
                }
                else
                {
                    //possibile che sia uscito dalla rescue
                    if (thereIsReal && !app.nucore.CurrentDevice.IsInRescueMode)
                    {
                        // If the board left rescue mode, the wizard restarts from the welcome
                        // page; if it is still in rescue or no board was found, it goes to the
                        // speaker serial page.
                        CurrPage = 1;
                        UpdateUI();
                    }
                    else
                    {
                        CurrPage = 3;
                        UpdateUI();
                    }
                }
            }
        }

        /// <summary>
        /// Result of the device export started on page 2. Success enables Next and records the old
        /// configuration as present. On failure Next is not re-enabled here.
        /// </summary>
        public void onDevSyncAndExportEnds(ErrorLog err)
        {
            App app = Application.Current as App;

            PGB_exportconf.IsIndeterminate = false;
            // The bar is filled, then hidden, so it does not stay in marquee mode.
            PGB_exportconf.Value = PGB_exportconf.Maximum;
            PGB_exportconf.Visibility = Visibility.Hidden;

            if (err == ErrorLog.SUCCESS)
            {
                LBL_waitexport.Text = app.nucore.lang.GetMsg(354);
                MLT_next.IsEnabled = true;
                bThereIsOld = true;

                //aggiorno database con conf
                bool isOnline = app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, Window.GetWindow(this));
                if (isOnline)
                {
                    string evalsn = String.Empty;
                    string answer_string = String.Empty;
                    string answer = String.Empty;
                    byte[] answer_buffer = null;
                    Utility.CreateSNString(app.nucore.CurrentDevice.SN, ref evalsn);

                    // When online, the export is logged as board event 5.
                    object[] vpars = { evalsn, 5, answer };  //aggiungiamo la last conf
                    app.nucore.PostServer(Window.GetWindow(this), isOnline, ServerMsgType.SetStatus_Ext, vpars, ref answer_string, ref answer_buffer);
                }
            }
            else
            {
                LBL_waitexport.Text = app.nucore.lang.GetMsg(355);
                bThereIsOld = false;
            }
        }

        /// <summary>
        /// Result of the firmware update started by UpdateDevice or the retry. The rescue path
        /// restarts or reroutes the wizard; the normal path records the result on the server and
        /// moves to the checks page.
        /// </summary>
        public void EndUpdateFW(DeviceParams dev, ErrorLog err, String file_toimport)
        {
            App app = Application.Current as App;

            MLT_cancel.IsEnabled = true;

            // Null when the failure path is entered from page 9 without an update having started
            // in this run.
            if (waitbar != null)
            {
                waitbar.StopWaitBar();
            }

            if (bRecoveryFromRescue)
            {
                // A successful rescue update restarts the wizard at the welcome page, now with a
                // normal board.
                if (err == ErrorLog.SUCCESS)
                {
                    bRecoveryFromRescue = false;
                    MLT_next.IsEnabled = true;
                    CurrPage = 1;
                    UpdateUI();
                }
                else
                {
                    MLT_next.IsEnabled = false;
                    MLT_cancel.IsEnabled = true;
                    UInt64 sn = app.nucore.CurrentDevice.SN;
                    // The cast keeps bits 16 to 31 of the serial. For example 0x12345678 >> 16
                    // gives 0x1234.
                    ushort sn_prefix = (ushort)(sn >> 16);
                    string str = String.Empty;
                    Utility.CreateSNString(sn, ref str);
                    // For these two serial prefixes the list is cleared and the board serial is
                    // put into message 370 at its '$' placeholder, with the rescue discovery
                    // button offered; other failures go to the speaker serial page.
                    if (sn_prefix == 0x4F14 || sn_prefix == 0x5115)
                    {
                        //puo' darsi l'utente abbia attaccato il cavo sbagliato
                        app.nucore.ClearDevicesList(true);
                        string tmp = app.nucore.lang.GetMsg(370);
                        var tmp2 = tmp.Split(new char[] { '$' });
                        if (tmp2.Length != 0)
                            tmp = tmp2[0];
                        tmp += str;
                        if (tmp2.Length > 1)
                            tmp += tmp2[1];
                        LBL_waitfw.Text = tmp;
                        PGB_updatefw.Visibility = Visibility.Hidden;
                        BTN_retryimport.Visibility = Visibility.Collapsed;
                        BTN_discoveryrescue.Visibility = Visibility.Visible;
                        BTN_loadfw.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        CurrPage = 3;
                        UpdateUI();
                    }
                }
            }
            else
            {
                // Server steps run only when online and their results are not checked. Board event
                // 8 is logged, the board is bound to the speaker serial, and the firmware info is
                // updated.
                if (err == ErrorLog.SUCCESS)
                {
                    bool isOnline = app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, Window.GetWindow(this));
                    if (isOnline)
                    {
                        string evalsn = String.Empty;
                        string answer_string = String.Empty;
                        string answer = String.Empty;
                        byte[] answer_buffer = null;
                        Utility.CreateSNString(app.nucore.CurrentDevice.SN, ref evalsn);

                        object[] vpars = { evalsn, 8, answer };  //aggiungiamo la eolog
                        app.nucore.PostServer(Window.GetWindow(this), isOnline, ServerMsgType.SetStatus_Ext, vpars, ref answer_string, ref answer_buffer);
                        
                        vpars = new object[2] { evalsn, curr_speakerSN };
                        app.nucore.PostServer(Window.GetWindow(this), isOnline, ServerMsgType.SetSpeakerSN_Ext, vpars, ref answer_string, ref answer_buffer);

                        app.nucore.UpdateFWInfo_onExtDataBase(Window.GetWindow(this), app.nucore.CurrentDevice);

                        //aggiornamento file conf
                        if (!app.nucore.CurrentDevice.IsInFactory() && File.Exists(path_conf))
                        {
                            //ULTIMA CORREZIONE, DATE USARE NELLE QUERY DIRETTAMENTE IL CONF_ID contenuto nel file di conf
                            DateTime confid = app.nucore.ReadConfigIDFromFile(path_conf);
                            // The configuration id date from the file is turned into a number by
                            // Utility.ConfigID_Date2Value, and the same value goes with both
                            // uploads of the same file. Factory configurations are not uploaded.
                            vpars = new object[] { evalsn, (int)Utility.ConfigID_Date2Value(confid) };
                            _ = app.nucore.UploadFileServerAsync(ServerMsgType.UploadFile_ConfLast_Ext, path_conf, vpars);
                            vpars = new object[] { evalsn, (int)Utility.ConfigID_Date2Value(confid) };
                            _ = app.nucore.UploadFileServerAsync(ServerMsgType.UploadFile_Conf0_Ext, path_conf, vpars);
                        }
                    }

                    // Page 10 follows even when offline; only the server records are skipped.
                    MLT_next.IsEnabled = true;
                    GoToNextPage();
                }
                else
                {
                    MLT_next.IsEnabled = false;
                    MLT_cancel.IsEnabled = true;
                    // The error code is appended in four hex digits, for example 300 gives "012C";
                    // repeated failures add further lines.
                    LBL_waitfw.Text += String.Format("\nError during update firmware - error code: {0}", ((int)err).ToString("X4"));
                    PGB_updatefw.Visibility = Visibility.Hidden;

                    // Retry is offered only when the update named a file to import, which then
                    // becomes the configuration used by the retry.
                    if (file_toimport != String.Empty)
                    {
                        path_conf = file_toimport;
                        BTN_retryimport.IsEnabled = true;
                        BTN_retryimport.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Reports from any other waitbar, for example one from an earlier update, are ignored.
        /// </summary>
        public void NotifyWaitBar(WaitingParamsInterface src)
        {
            if (src == waitbar)
            {
                Waitbar_IsMarquee = src.IsMarquee;
                Waitbar_Value = src.Value;
            }
        }
        /// <summary>
        /// Every event updates the bar value, whatever its source; the marquee state is left
        /// unchanged.
        /// </summary>
        public void OnNotifyProcEvent(ProcEventMessage e)
        {
            Waitbar_Value = e.value;
        }

        /// <summary>
        /// Returns an empty string when the external database is offline; otherwise whatever
        /// GetDataBaseInfo stores for this board serial.
        /// </summary>
        private String GetSpeakerSN(UInt64 sn)
        {
            App app = Application.Current as App;

            string curr_sn = String.Empty;
            bool isOnline = app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, Window.GetWindow(this));
            if (!isOnline)
                return curr_sn;

            app.nucore.GetDataBaseInfo(null, isOnline, sn, ref curr_sn);
            return curr_sn;
        }


        private void MLT_next_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            bool onError = false;

            if (curr_page == 1)    //richiesta export
            {
                // Read here so page 2 knows whether the device export fallback applies.
                bDevIsInFactory = !app.nucore.CurrentDevice.new_params.bFIR_onDevice;
            }
            else if (curr_page == 3)
            {
                //Analisi campo ometro            
                if (PageSpeakerSN_fromContinue)
                {
                    // In continue mode the typed serial is accepted without any server check.
                    curr_speakerSN = TXT_completesn.Text;
                }
                else
                {
                    object[] vpars = { curr_speakerSN };

                    // Offline there is no validation, and curr_speakerSN keeps its earlier value.
                    if (app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External))
                    {
                        // The serial must first fall in the range of the board model; otherwise
                        // message 302 is shown and the page stays.
                        bool exist = app.nucore.IsSpeakerSNinRange(app.nucore.CurrentDevice.HEDDdevModel, TXT_completesn.Text);
                        if (exist)
                        {
                            byte[] answer_buffer = null;
                            string answer_string = String.Empty;
                            vpars = new object[] { TXT_completesn.Text };
                            app.nucore.PostServer(null, true, ServerMsgType.GetSNfromSpeakerSN_Ext, vpars, ref answer_string, ref answer_buffer);
                            // The answer lists boards with this speaker serial, joined by "&&";
                            // empty or "0" means none. For "A&&B" each board's status is read, and
                            // any status other than PROTO2 marks the serial as taken. Boards whose
                            // status read fails are skipped, and an unparsable status counts as 0.
                            if (answer_string != String.Empty && answer_string != "0")
                            {
                                string[] tmp = { "&&" };
                                var tmp2 = answer_string.Split(tmp, StringSplitOptions.RemoveEmptyEntries);
                                if (tmp2.Length != 0)
                                {
                                    foreach (var ctsn in tmp2)
                                    {
                                        //LEGGO STATUS
                                        string EvalSN = ctsn;
                                        string tmp_answer = String.Empty;
                                        vpars = new object[] { EvalSN };
                                        if (app.nucore.PostServer(null, true, ServerMsgType.GetLastStatus_Ext, vpars, ref tmp_answer, ref answer_buffer) == ErrorLog.SUCCESS)
                                        {
                                            int status = 0;
                                            var tmp4 = tmp_answer.Split(new char[] { ';' });
                                            if (tmp4.Length != 0)
                                            {
                                                int valret;
                                                if (int.TryParse(tmp4[0], out valret))
                                                    status = valret;
                                            }
                                            //ENDOF LEGGO STATUS


                                            if (Utility.GetSOLNEREXStatus(status) != SOLNEREXStatus.Defect)  //se e' operativo lo sn e' occupato, anche se ci sono righe con lo stesso sn exp non utilizzate
                                            {
                                                exist = false; break;
                                            }
                                        }
                                    }
                                }
                            }

                            // A free serial is bound to this board on the server and stored for
                            // the later pages.
                            if (exist)
                            {
                                //risistemo il remoto
                                string EvalSn = String.Empty;
                                string tmp_answer = String.Empty; ;
                                Utility.CreateSNString(app.nucore.CurrentDevice.SN, ref EvalSn);
                                curr_speakerSN = TXT_completesn.Text;
                                vpars = new object[] { EvalSn, curr_speakerSN };
                                app.nucore.PostServer(null, true, ServerMsgType.SetSpeakerSN_Ext, vpars, ref tmp_answer, ref answer_buffer);
                            }
                            else
                            {
                                onError = true;
                                app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Warning, MessageBoxButton.OK, app.nucore.lang.GetMsg(305));
                            }
                        }
                        else
                        {
                            onError = true;
                            app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Warning, MessageBoxButton.OK, app.nucore.lang.GetMsg(302));
                        }
                    }
                }
            }

            // On error the user stays on page 3 to correct the serial.
            if (onError)
                return;

            // In continue mode the configuration must come from the user, so page 8 follows
            // instead of page 4.
            if (PageSpeakerSN_fromContinue)
            {
                CurrPage = 8;
                UpdateUI();
            }
            else GoToNextPage();

        }

        /// <summary>
        /// Starts a fresh discovery with bUpdateFWRetry set, so UpdateOnDiscovery on page 9
        /// restarts the update instead of changing page.
        /// </summary>
        private void BTN_retryimport_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            MLT_next.IsEnabled = false;
            LBL_waitfw.Text = app.nucore.lang.GetLabel(203);
            PGB_updatefw.Visibility = Visibility.Visible;
            BTN_loadfw.Visibility = Visibility.Collapsed;
            BTN_retryimport.IsEnabled = false;
            bUpdateFWRetry = true;
            app.nucore.ClearDevicesList(true);
            app.nucore.DiscoveryDevice(DiscoveryMode.ALL, null, true);
        }

        /// <summary>
        /// Continue without a discovered board: a rescue board goes to the firmware page, otherwise
        /// the old configuration is skipped and the swap starts.
        /// </summary>
        private void BTN_continue_nodev_Click(object sender, RoutedEventArgs e)
        {
            if (bRecoveryFromRescue)
            {
                CurrPage = 9;
                UpdateUI();
            }
            else
            {
                CurrPage = 5;
                UpdateUI();
            }
        }
        /// <summary>
        /// Manual firmware choice when the server gave none; cancelling the dialog leaves the page
        /// unchanged.
        /// </summary>
        private void BTN_loadfw_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Load File (*.bin)|*.bin";
            dlg.Title = "Open firmware";
            dlg.Multiselect = false;

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                UpdateDevice(dlg.FileName);
            }
        }
        /// <summary>
        /// Loads a user-chosen configuration into vdevice and accepts it only when its model
        /// matches the model known for the speaker serial.
        /// </summary>
        private void BTN_import_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Configuration File (*.dev)|*.dev";
            dlg.Title = "Import Configuration";
            dlg.Multiselect = false;

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                string str = dlg.FileName;

                List<DeviceParams> par = new List<DeviceParams>();
                par.Add(vdevice);
                ErrorLog ris2 = app.nucore.LoadDeviceFromFile(str, par, vdevice);
                // A factory configuration is rejected with PRODTEST_ERROR even when it loaded.
                if (vdevice.IsInFactory())      //no scenari test
                    ris2 = ErrorLog.PRESETDEFAULT;
                
                if (ris2 == ErrorLog.SUCCESS)
                {
                    SOLNEREXModel richmod = vdevice.SetSOLNEREXModel();
                    // Comparing with the model from the speaker serial prevents restoring a
                    // configuration meant for another speaker model; a mismatch shows message 368
                    // and stays on page 8.
                    SOLNEREXModel oldone = app.nucore.GetModelFromSpeakerSN(curr_speakerSN);

                    if (richmod == oldone)
                    {
                        path_conf = str;
                        GoToNextPage();
                    }
                    else LBL_importinfo.Text = app.nucore.lang.GetMsg(368);
                }
                else
                {
                    LBL_importinfo.Text = app.nucore.lang.GetMsg(359);
                    // The code is shown in four hex digits, for example 26 gives "001A".
                    LBL_importinfo.Text += String.Format("\n\nCorrupted file - error code: {0}", ((int)ris2).ToString("X4"));
                }
            }
        }

        /// <summary>
        /// Shared by the discovery buttons of pages 0, 6 and 9. All three progress bars are made
        /// visible, but only the one on the current panel shows.
        /// </summary>
        private void BTN_discovery_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            app.nucore.DiscoveryDevice(DiscoveryMode.ALL, null, true);

            PGB_connectionold.Visibility = System.Windows.Visibility.Visible;
            PGB_connectionnew.Visibility = System.Windows.Visibility.Visible;
            PGB_connectionrescue.Visibility = System.Windows.Visibility.Visible;

        }

        private void BTN_qualitycheck_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            int vtype = -1;

            var pbtn = sender as RadToggleButton;
            // The Tag set on entry to page 10 gives the channel, or -1 for the LED button.
            vtype = (int)pbtn.Tag;

            // The LED button first checks for a running driver test. If one was running, this
            // click only sends the stop with ledtest set; otherwise it starts the LED test. All
            // check buttons stay disabled until OnTestLEDEnd.
            if (vtype == -1)  //ledtest
            {
                bool needstop = NeedStopGenerate();

                BTN_qcheck_sub.IsEnabled = false;
                BTN_qcheck_wf.IsEnabled = false;
                BTN_qcheck_md.IsEnabled = false;
                BTN_qcheck_tw.IsEnabled = false;
                BTN_qcheck_led.IsEnabled = false;

                if (needstop)
                {
                    app.nucore.CurrentDevice.StateMachine_SpeakerQCTest_Init(-1, ledtest:true, Window.GetWindow(this));
                }
                else //inizio led test vero e proprio
                {
                    app.nucore.CurrentDevice.StateMachine_ManProductTest_Init(ManTestType.LED, null, null, Window.GetWindow(this));
                }
            }
            else  //non ledtest
            {
                // Driver toggles act as a group: every other driver and the LED toggle are
                // unchecked before the clicked one is applied.
                if (BTN_qcheck_sub != pbtn)
                    BTN_qcheck_sub.IsChecked = false;

                if (BTN_qcheck_wf != pbtn)
                    BTN_qcheck_wf.IsChecked = false;

                if (BTN_qcheck_md != pbtn)
                    BTN_qcheck_md.IsChecked = false;

                if (BTN_qcheck_tw != pbtn)
                    BTN_qcheck_tw.IsChecked = false;

                BTN_qcheck_led.IsChecked = false;

                // Checking starts the test on this channel and unchecking sends -1 to stop it.
                if (pbtn.IsChecked == true)
                {
                    app.nucore.CurrentDevice.StateMachine_SpeakerQCTest_Init(vtype, ledtest: false, Window.GetWindow(this));
                }
                else
                {
                    app.nucore.CurrentDevice.StateMachine_SpeakerQCTest_Init(-1, ledtest: false, Window.GetWindow(this));
                }
            }
        }



        //ritorna true se gli altri erano selezionati
        private bool NeedStopGenerate()
        {
            // Unchecks every checked driver toggle and reports whether any was checked; the LED
            // toggle is not examined.
            bool ret = false;
            if (BTN_qcheck_sub.IsChecked == true)
            {
                BTN_qcheck_sub.IsChecked = false;
                ret = true;
            }

            if (BTN_qcheck_wf.IsChecked == true)
            {
                BTN_qcheck_wf.IsChecked = false;
                ret = true;
            }

            if (BTN_qcheck_md.IsChecked == true)
            {
                BTN_qcheck_md.IsChecked = false;
                ret = true;
            }

            if (BTN_qcheck_tw.IsChecked == true)
            {
                BTN_qcheck_tw.IsChecked = false;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Unchecks the LED toggle and re-enables all the check buttons that the LED click
        /// disabled.
        /// </summary>
        public void OnTestLEDEnd()
        {
            BTN_qcheck_led.IsChecked = false;
            BTN_qcheck_sub.IsEnabled = true;
            BTN_qcheck_wf.IsEnabled = true;
            BTN_qcheck_md.IsEnabled = true;
            BTN_qcheck_tw.IsEnabled = true;
            BTN_qcheck_led.IsEnabled = true;
        }

        /// <summary>
        /// A running driver test is stopped before the window closes.
        /// </summary>
        private void MLT_finish_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            if (NeedStopGenerate())
                app.nucore.CurrentDevice.StateMachine_SpeakerQCTest_Init(-1, ledtest: false, Window.GetWindow(this));

            Close();
        }
        /// <summary>
        /// Stops any discovery in progress and clears the device list before closing.
        /// </summary>
        private void MLT_canc_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            app.nucore.StopDiscovery();
            app.nucore.ClearDevicesList(true);
            Close();
        }

        /// <summary>
        /// Sends the configuration request only when online, with the board serial prepared on page
        /// 4; the wizard closes either way.
        /// </summary>
        private void BTN_sendreport_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            if (app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External))
            {
                string answer_string = String.Empty;
                byte[] answer_buffer = null;
                object[] vpars = { reqconf_snstring, curr_speakerSN };
                app.nucore.PostServer(null, true, ServerMsgType.SendInquiryDevEmail_Ext, vpars, ref answer_string, ref answer_buffer);
            }

            Close();
        }

        /// <summary>
        /// Selections made by the Model setter return early through bSuppressNotification.
        /// </summary>
        private void CMB_model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CMB_model.SelectedItem == null) return;
            var x = CMB_model.SelectedItem as RadComboBoxItem;
            if (x == null) return;
            if (bSuppressNotification) return;

            // A model value of -1 switches the field to the "TSTd3" mask with value "000".
            if ((int)Model == -1)
            {
                EDT_speakersn.Mask = "TSTd3";
                EDT_speakersn.Value = "000";
            }
            else
            {
                EDT_speakersn.Mask = "d6";
                // Back on the six-digit mask the value is left-padded with zeros, so "42" becomes
                // "000042".
                for (int k = EDT_speakersn.Value.Length; k < 6; k++)
                    EDT_speakersn.Value = "0" + EDT_speakersn.Value;
            }
            // Assigns the current model back through the setter, which re-selects the first item
            // with that Tag while this handler is suppressed.
            Model = Model;
        }

        private void EDT_speakersn_GotFocus(object sender, RoutedEventArgs e)
        {
            // On focus the first six characters are selected, so typing replaces the whole serial.
            EDT_speakersn.SelectionStart = 0;
            EDT_speakersn.SelectionLength = 6;
        }

        private void EDT_speakersn_ValueChanged(object sender, RadRoutedEventArgs e)
        {
            // Any edit enables Next; MLT_next_Click on page 3 then validates the serial.
            MLT_next.IsEnabled = true;
        }
    }
}
