/*
 * Lets the user pick a speaker model and type a speaker serial, then checks that serial against a
 * server before mapping it to the current device. ShowWnd fills the model combo box, with each
 * item's Tag holding a SOLNEREXModel. UpdateUI then resets the serial field and selects the
 * device's model. CompleteSNConverter joins a per-model prefix with the typed digits to form the
 * complete serial. MLT_ok_Click validates that serial on the server and registers it. Afterwards
 * the dialog either reopens itself on error or sets DoNextOP so that NextOP continues the check
 * flow with the stored nextop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Shared;
using CommonDefLibrary;
using Telerik.Windows.Controls;
using System.Globalization;

namespace veltaVik.ChildUI
{
    /// <summary>
    /// One-way converter that shows an element only when the bound page state equals the
    /// PageStateEnum passed as the converter parameter.
    /// </summary>
    public class WizardPageVisibility : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            // The parameter must be a PageStateEnum. The value is compared to it as an int, so the
            // bound value must also be a boxed int or enum.
            PageStateEnum WindowState = (PageStateEnum)parameter;
            return ((int)value == (int)WindowState ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null, so any binding using this converter can only work one way.
            return null;
        }
    }

    /// <summary>
    /// EnterSpeakerSNUI.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EnterSpeakerSNUI : GenericChildUI
    {
        /// <summary>
        /// Set while the Model setter changes the selection programmatically, so
        /// CMB_model_SelectionChanged ignores that change and leaves the mask and value alone.
        /// </summary>
        private bool bSuppressNotification = false;

        /// <summary>
        /// Kept from construction and handed to ContinueAfterCheckSN, or to ShowEnterSpeakerSN when
        /// the dialog reopens after an error.
        /// </summary>
        private ContinueAfterCheckEnum nextop;

        public EnterSpeakerSNUI(DeviceParams dev, ContinueAfterCheckEnum op) : base(null, dev, ChildUIID.ENTERHEDDSPEAKERSNUI)
        {
            InitializeComponent();
            nextop = op;
        }

        public override void ShowWnd()
        {
            App curApp = Application.Current as App;

            base.ShowWnd();

            TXT_speakersn.Text = curApp.nucore.lang.GetLabel(LabelID.INPUT_SPEAKER_SN_LABEL);

            // The items are rebuilt on every show, so clearing first stops them from being added
            // twice.
            CMB_model.Items.Clear();

            RadComboBoxItem HD430Item = new RadComboBoxItem();
            HD430Item.Content = curApp.nucore.lang.GetLabel(LabelID.EN_HD430);
            // Both the Model property and CompleteSNConverter read the Tag, so each item's Tag
            // must be a SOLNEREXModel.
            HD430Item.Tag = SOLNEREXModel.SOLNEREX_430;

            CMB_model.Items.Add(HD430Item);

            RadComboBoxItem HD450Item = new RadComboBoxItem();
            HD450Item.Content = curApp.nucore.lang.GetLabel(LabelID.EN_HD450);
            HD450Item.Tag = SOLNEREXModel.SOLNEREX_450;

            CMB_model.Items.Add(HD450Item);

            RadComboBoxItem HDM20Item = new RadComboBoxItem();
            HDM20Item.Content = curApp.nucore.lang.GetLabel(LabelID.EN_HDM20);
            HDM20Item.Tag = SOLNEREXModel.SOLNEREX_M20;

            CMB_model.Items.Add(HDM20Item);

            RadComboBoxItem HD370SItem = new RadComboBoxItem();
            HD370SItem.Content = curApp.nucore.lang.GetLabel(LabelID.EN_HD370S);
            HD370SItem.Tag = SOLNEREXModel.SOLNEREX_370S;

            CMB_model.Items.Add(HD370SItem);

            RadComboBoxItem HD350Item = new RadComboBoxItem();
            HD350Item.Content = curApp.nucore.lang.GetLabel(LabelID.EN_HD350);
            HD350Item.Tag = SOLNEREXModel.SOLNEREX_350;

            CMB_model.Items.Add(HD350Item);            

            RadComboBoxItem HD370Item = new RadComboBoxItem();
            HD370Item.Content = curApp.nucore.lang.GetLabel(LabelID.EN_HD370);
            HD370Item.Tag = SOLNEREXModel.SOLNEREX_370;

            CMB_model.Items.Add(HD370Item);

            RadComboBoxItem TestItem = new RadComboBoxItem();
            TestItem.Content = "TEST";
            // The TEST entry maps to SOLNEREXModel.Unknown, which switches the serial mask to the
            // TST form and gives the HD-TST prefix in CompleteSNConverter.
            TestItem.Tag = SOLNEREXModel.Unknown;

            CMB_model.Items.Add(TestItem);

            UpdateUI();
        }

    /// <summary>
    /// Reads the selected item's Tag and returns Unknown when nothing is selected. The setter
    /// selects the first item whose Tag matches. If no item matches, the current selection stays as
    /// it is.
    /// </summary>
    private SOLNEREXModel Model
    {
        get
        {
            SOLNEREXModel dev = SOLNEREXModel.Unknown;
            RadComboBoxItem curItem = CMB_model.SelectedItem as RadComboBoxItem;
            if (curItem != null)
            {
                dev = (SOLNEREXModel)curItem.Tag;
            }
            return dev;
        }

        set
        {
            // The flag stays raised only while SelectedItem is assigned, so the SelectionChanged
            // event this fires returns early.
            bSuppressNotification = true;
            foreach (RadComboBoxItem item in CMB_model.Items)
            {
                if ((SOLNEREXModel)item.Tag == value)
                {
                    CMB_model.SelectedItem = item;
                    break;
                }
            }
            bSuppressNotification = false;
        }
    }

    public override void UpdateUI()
    {
        // Resets the field to six zeros before the model is chosen. Because that selection is
        // suppressed, the mask is not touched here.
        EDT_speakersn.Value = "000000";

        // The model comes from CurrDevice.SetSOLNEREXModel(false) and is applied through the Model
        // setter, so no user-change handling runs.
        Model = CurrDevice.SetSOLNEREXModel(false);
    }

    private void CMB_model_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CMB_model.SelectedItem == null)
            return;

        if ((CMB_model.SelectedItem is RadComboBoxItem) == false)
            return;

        // Only changes made by the user reach the mask logic below.
        if (bSuppressNotification)
            return;

        if (Model == SOLNEREXModel.Unknown)
        {
            // Picking the TEST entry switches to the TST mask and a three-digit value.
            EDT_speakersn.Mask = "TSTd3";
            EDT_speakersn.Value = "000";
        }
        else
        {
            EDT_speakersn.Mask = "d6";
            
            // Pads with leading zeros up to six characters. For example "123" becomes "000123",
            // and a value already six long is left unchanged.
            for (int i = EDT_speakersn.Value.Length; i < 6; i++)
            {
                EDT_speakersn.Value = "0" + EDT_speakersn.Value;
            }

        }

        // Reassigns the current model through the setter, which selects the same item again while
        // notifications are suppressed.
        Model = Model;

    }

    private void EDT_speakersn_GotFocus(object sender, RoutedEventArgs e)
    {
        EDT_speakersn.SelectionStart = 0;
        // Selects the whole six-character serial on focus so that typing replaces it.
        EDT_speakersn.SelectionLength = 6;
    }

    private void EDT_speakersn_Loaded(object sender, RoutedEventArgs e)
    {
        EDT_speakersn.Focus();
    }


    private void MLT_ok_Click(object sender, RoutedEventArgs e)
    {
        App curApp = Application.Current as App;

        Boolean bError = false;

        object[] arParam = null;

        // Every server check below runs only when this connection test passes. If it fails, bError
        // stays false and the dialog closes and continues as if it had succeeded.
        if (curApp.nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, null) == true)
        {
            Boolean bInRange = true;

            // The model is derived from the complete serial text, not from the combo selection,
            // and is then used for the range check.
            SOLNEREXModel prdModel = curApp.nucore.GetModelFromSpeakerSN(TXT_completesn.Text);
            bInRange = curApp.nucore.IsSpeakerSNinRange(prdModel, TXT_completesn.Text);

            if (bInRange)
            {
                byte[] bytLot = null;

                string strParam = string.Empty;

                arParam = new object[] { TXT_completesn.Text };

                // The reply is expected as product serial numbers joined by "&&". An empty reply
                // or "0" skips the status loop, so the speaker serial counts as valid.
                curApp.nucore.PostServer(null, true, ServerMsgType.GetSNfromSpeakerSN_Ext, arParam, ref strParam, ref bytLot);

                //WSAU에서 해당 스피커에 기록된 제품 SN으로 전표 생성 후 스캔컨펌으로 전표 Finish 되어있는지 점검한다.
                if ((strParam != string.Empty) && (strParam != "0"))
                {
                    string[] separator = new string[] { "&&" };

                    string[] arResults = strParam.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    
                    if (arResults.Length > 0)
                    {
                        foreach (string strSN in arResults)
                        {
                            string strStatus = string.Empty;

                            arParam = new object[] { strSN };

                            // A serial whose status request does not return SUCCESS is skipped
                            // rather than treated as a failure.
                            if (curApp.nucore.PostServer(null, true, ServerMsgType.GetLastStatus_Ext, arParam, ref strStatus, ref bytLot) == ErrorLog.SUCCESS)
                            {
                                int SOLNEREXStatus = 0;

                                string[] arData = strStatus.Split(';');

                                if (arData.Length > 0)
                                {
                                    int iBuf = 0;

                                    // Only the first ';'-separated field is parsed. If parsing
                                    // fails, the status stays 0 and is judged by
                                    // Utility.GetSOLNEREXStatus like any other code.
                                    if (int.TryParse(arData[0], out iBuf)) //결과
                                    {
                                        SOLNEREXStatus = iBuf;
                                    }
                                }

                                //Finish conform 상태가 아니면 실패한다.
                                if (Utility.GetSOLNEREXStatus(SOLNEREXStatus) != Shared.SOLNEREXStatus.QCPassed)
                                {
                                    // The first product serial that is not QCPassed marks the
                                    // speaker as not genuine and stops checking the rest.
                                    bInRange = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (bInRange)
                { 

                    //여기서 Speaker 시리얼을 제품 SN과 맵핑하여 WSAU에 등록한다.
                    string serial = string.Empty;
                    string strResult = string.Empty;
                    byte[] bytResult = null;

                    // Builds the device serial string from the current device's SN. It is sent
                    // with the complete speaker serial so the server can record the mapping.
                    Utility.CreateSNString(curApp.nucore.CurrentDevice.SN, ref serial, true);                    

                    arParam = new object[] { serial, TXT_completesn.Text };

                    // The result of this registration call is not checked, and the flow continues
                    // as a success.
                    curApp.nucore.PostServer(null, true, ServerMsgType.SetSpeakerSN_Ext, arParam, ref strResult, ref bytResult);

                    
                }
                else
                {
                    bError = true;
                    curApp.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Error, MessageBoxButton.OK, curApp.nucore.lang.GetMsg(MsgID.WIZARD_NOT_SEEM_AS_GENUINE));
                }
            }
            else
            {
                bError = true;
                curApp.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Error, MessageBoxButton.OK, curApp.nucore.lang.GetMsg(MsgID.WIZARD_INVALID_SPEAKER_SN_ERROR));
            }

        }

        // The window closes in every case. On error a new instance of the dialog is opened, and on
        // success DoNextOP is set so that NextOP continues.
        Close();

        if (bError)
        {
            curApp.nucore.MainWin.ShowEnterSpeakerSN(CurrDevice, nextop);
        }
        else
        {
            DoNextOP = true;
        }

    }

    private void MLT_canc_Click(object sender, RoutedEventArgs e)
    {
        // Cancel also sets DoNextOP, so the check flow continues without a speaker serial being
        // registered.
        DoNextOP = true;

        Close();
    }

    public override void NextOP()
    {
        // Continues only when OK succeeded or Cancel was pressed. Resetting the flag before
        // continuing makes one request continue only once.
        if (DoNextOP == false)
            return;

        DoNextOP = false;

        (Application.Current as App).nucore.MainWin.ContinueAfterCheckSN(nextop);
    }

    }

    /// <summary>
    /// Forms the complete speaker serial from the selected combo item and the typed digits by
    /// putting a model-specific prefix in front of the digits.
    /// </summary>
    public class CompleteSNConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || values[0] == System.Windows.DependencyProperty.UnsetValue || values[1] == System.Windows.DependencyProperty.UnsetValue)
            {
                // Unset or missing inputs give the boolean true instead of a string.
                return true;
            }
            
            
            // If the first value is not a RadComboBoxItem, or its Tag matches none of the cases,
            // the prefix stays empty and only the serial is returned.
            RadComboBoxItem model = values[0] as RadComboBoxItem;
            string serial = (string)values[1];

            string strFamilyID = string.Empty;

            if (model != null)
            {
                // This chain also maps models that ShowWnd never adds to the combo box.
                if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_350)
                {
                    strFamilyID = "B08-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_370)
                {
                    strFamilyID = "B12-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_430)
                {
                    strFamilyID = "05-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_450)
                {
                    strFamilyID = "07-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_M20)
                {
                    strFamilyID = "20-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_370S)
                {
                    strFamilyID = "30-";
                }                
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_430S)
                {
                    strFamilyID = "40-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_350S)
                {
                    strFamilyID = "40S-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.NSUB_ST10)
                {
                    strFamilyID = "ST10-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.NSUB_ST12)
                {
                    strFamilyID = "ST12-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.NSUB_true2100)
                {
                    strFamilyID = "T2100-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.NSUB_true3100)
                {
                    strFamilyID = "T3100-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_T)
                {
                    strFamilyID = "T-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.SOLNEREX_BASS)
                {
                    strFamilyID = "BASS-";
                }
                else if ((SOLNEREXModel)model.Tag == SOLNEREXModel.Unknown)
                {
                    strFamilyID = "HD-TST";
                }
                
            }

            // For example, SOLNEREX_430 with "000123" gives "05-000123", and TEST with "042" gives
            // "HD-TST042".
            return strFamilyID + serial;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Returns null, so the complete serial cannot be written back to its sources.
            return null;
        }
    }
}
