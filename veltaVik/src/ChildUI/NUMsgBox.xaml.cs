/*
 * Shows a modal message box with a text, a caption, a chosen set of OK, Yes, No and Cancel buttons
 * and an optional "do not show again" box, and returns the button the user picked. ShowMessage is
 * the entry point. It first asks the software settings for a remembered answer and, if there is
 * one, returns it without opening any window. Otherwise it builds the dialog, shows it modally and
 * stores the answer when the box was ticked and a button was pressed. The constructor sets the
 * bindable text and visibility properties that the XAML reads, and each button handler records its
 * result before closing.
 */
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Shared;

namespace veltaVik.ChildUI
{
    #region NUMsgBox
    public partial class NUMsgBox : GenericChildUI, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }
        /// <summary>
        /// A dontShowID of 0 turns the remember feature off. When defres is given, it picks the
        /// button that gets focus.
        /// </summary>
        public static MessageBoxResult ShowMessage(Window hWnd, MessageBoxType type,
            MessageBoxButton button, string text, string caption = null,
            DontShowEnum dontShowID = 0, MessageBoxResult? defres = null)
        {
            App app = Application.Current as App;
            MessageBoxResult reso = MessageBoxResult.None;
            MessageBoxResult savedres = MessageBoxResult.None;
            bool dontShowEnabled = (dontShowID != 0);

            // Settings hold the answer as an int. A stored 0 maps to MessageBoxResult.None, which
            // means nothing is remembered, so the dialog is shown.
            if (dontShowEnabled)
                savedres = (MessageBoxResult)app.nucore.swsettings.GetDontShowAgain((int)dontShowID);

            if (savedres == MessageBoxResult.None)
            {
                var wnd = new NUMsgBox(type, button, text, caption, dontShowEnabled, defres);
                // The caller's window becomes owner only while it is visible.
                if (hWnd.IsVisible) wnd.Owner = hWnd;
                // ShowDialog blocks until the dialog closes. Closing it without pressing a button
                // leaves ResultValue at None.
                wnd.ShowDialog();
                reso = wnd.ResultValue;

                // Example: with dontShowID set, the user ticks the box and presses Yes, so 6
                // (MessageBoxResult.Yes) is stored, and later calls return Yes without showing
                // anything. Closing without a button stores nothing, even if the box was ticked.
                if (dontShowEnabled && wnd.CheckDontShow)
                {
                    if (reso != MessageBoxResult.None)
                    {
                        app.nucore.swsettings.SetDontShowAgain((int)dontShowID, (int)reso);
                    }
                }
            }
            else
            {
                reso = savedres;
            }
            return (reso);
        }

        public NUMsgBox(MessageBoxType type, MessageBoxButton button, string text, string caption,
            bool bDontShowAgain, MessageBoxResult? defres)
        {
            InitializeComponent();
            // The result stays None unless a button handler replaces it.
            ResultValue = MessageBoxResult.None;

            this.Header = caption;
            ContentText = text;
            // The MessageBoxType value is passed on as an int for the icon state.
            MsgBoxIconState = (int)type;
            MsgBoxIcon_IsVisible = true;
            CheckDontShow_IsVisible = bDontShowAgain;
            // Each button set makes only its own buttons visible. When no default result is given,
            // focus goes to OK for OK, to Cancel for OKCancel and YesNoCancel, and to No for
            // YesNo.
            switch (button)
            {
                case MessageBoxButton.OK:
                    {
                        OkBtn_IsVisible = true;
                        YesBtn_IsVisible = false;
                        NoBtn_IsVisible = false;
                        CancelBtn_IsVisible = false;
                        if (!defres.HasValue) this.BTN_ok.Focus();
                        break;
                    }
                case MessageBoxButton.OKCancel:
                    {
                        OkBtn_IsVisible = true;
                        YesBtn_IsVisible = false;
                        NoBtn_IsVisible = false;
                        CancelBtn_IsVisible = true;
                        if (!defres.HasValue) this.BTN_cancel.Focus();
                        break;
                    }
                case MessageBoxButton.YesNo:
                    {
                        OkBtn_IsVisible = false;
                        YesBtn_IsVisible = true;
                        NoBtn_IsVisible = true;
                        CancelBtn_IsVisible = false;
                        if (!defres.HasValue) this.BTN_no.Focus();
                        break;
                    }
                case MessageBoxButton.YesNoCancel:
                    {
                        OkBtn_IsVisible = false;
                        YesBtn_IsVisible = true;
                        NoBtn_IsVisible = true;
                        CancelBtn_IsVisible = true;
                        if (!defres.HasValue) this.BTN_cancel.Focus();
                        break;
                    }
                // Any other button value hides all four buttons.
                default:
                    {
                        OkBtn_IsVisible = false;
                        YesBtn_IsVisible = false;
                        NoBtn_IsVisible = false;
                        CancelBtn_IsVisible = false;
                        break;
                    }
            }
            // A given default result overrides the per-set focus above. Values other than OK,
            // Cancel, Yes and No fall back to the OK button, so a defres of None focuses BTN_ok.
            if (defres.HasValue)
            {
                switch (defres.Value)
                {
                    case MessageBoxResult.OK: this.BTN_ok.Focus(); break;
                    case MessageBoxResult.Cancel: this.BTN_cancel.Focus(); break;
                    case MessageBoxResult.Yes: this.BTN_yes.Focus(); break;
                    case MessageBoxResult.No: this.BTN_no.Focus(); break;
                    default: this.BTN_ok.Focus(); break;
                }
            }
            // The system beep plays every time a dialog is constructed.
            SystemSounds.Beep.Play();

        }

        /// <summary>
        /// ShowMessage reads this after ShowDialog returns.
        /// </summary>
        public MessageBoxResult ResultValue { get; set; }
        /// <summary>
        /// True only when the box is checked. An indeterminate (null) state counts as unchecked.
        /// </summary>
        public bool CheckDontShow { get { return (CHK_dontshow.IsChecked == true); } }
        private int msgboxiconstate;
        /// <summary>
        /// This and the setter-based properties below raise PropertyChanged with their own name, so
        /// the ElementName bindings in the XAML update.
        /// </summary>
        public int MsgBoxIconState
        {
            get
            {
                return (this.msgboxiconstate);
            }
            set
            {
                this.msgboxiconstate = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("MsgBoxIconState"));
            }
        }
        private bool msgboxicon_isvisible;
        public bool MsgBoxIcon_IsVisible
        {
            get
            {
                return (this.msgboxicon_isvisible);
            }
            set
            {
                this.msgboxicon_isvisible = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("MsgBoxIcon_IsVisible"));
            }
        }
        private string contenttext;
        /// <summary>
        /// Bound to the message TextBlock, which wraps long text.
        /// </summary>
        public string ContentText
        {
            get
            {
                return (this.contenttext);
            }
            set
            {
                this.contenttext = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("ContentText"));
            }
        }
        private bool okbtn_isvisible;
        /// <summary>
        /// The four button flags are bound through BoolToVis, so false collapses the button and
        /// removes it from the row.
        /// </summary>
        public bool OkBtn_IsVisible
        {
            get
            {
                return (this.okbtn_isvisible);
            }
            set
            {
                this.okbtn_isvisible = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("OkBtn_IsVisible"));
            }
        }
        private bool yesbtn_isvisible;
        public bool YesBtn_IsVisible
        {
            get
            {
                return (this.yesbtn_isvisible);
            }
            set
            {
                this.yesbtn_isvisible = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("YesBtn_IsVisible"));
            }
        }
        private bool nobtn_isvisible;
        public bool NoBtn_IsVisible
        {
            get
            {
                return (this.nobtn_isvisible);
            }
            set
            {
                this.nobtn_isvisible = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("NoBtn_IsVisible"));
            }
        }
        private bool cancelbtn_isvisible;
        public bool CancelBtn_IsVisible
        {
            get
            {
                return (this.cancelbtn_isvisible);
            }
            set
            {
                this.cancelbtn_isvisible = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("CancelBtn_IsVisible"));
            }
        }
        private bool checkdontshow_isvisible;
        /// <summary>
        /// True only when ShowMessage was called with a nonzero dontShowID.
        /// </summary>
        public bool CheckDontShow_IsVisible
        {
            get
            {
                return (this.checkdontshow_isvisible);
            }
            set
            {
                this.checkdontshow_isvisible = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged(new PropertyChangedEventArgs("CheckDontShow_IsVisible"));
            }
        }
        /// <summary>
        /// Each handler stores its result first and then closes the window, which ends ShowDialog
        /// in ShowMessage.
        /// </summary>
        private void MLT_ok_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = MessageBoxResult.OK; Close();
        }

        private void MLT_yes_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = MessageBoxResult.Yes; Close();
        }

        private void MLT_no_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = MessageBoxResult.No; Close();
        }

        private void MLT_cancel_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = MessageBoxResult.Cancel; Close();
        }
    }
    #endregion
}
