/*
 * The factory-reset window of the Device menu. Shown, it starts the device's factory-and-recovery
 * machine (unless it is already running), which downloads the factory configuration, resets the device, reconnects, imports the
 * configuration, finalises and resyncs. The machine reports each step through
 * MainWindow.RestoreDeviceUIState, which calls SetState, or SetError when a step fails. The
 * window can be closed once the machine is done or has failed.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CommonDefLibrary;
using Shared;
using veltaVik.DataManager.StateMachine;

namespace veltaVik.ChildUI
{
    public partial class RestoreDeviceUI : GenericChildUI
    {
        static readonly string[] state_text = { "Downloading the factory configuration...", "Restoring factory settings...",
            "Reconnecting...", "Importing the factory configuration...", "Finalizing...", "Reading the device...", "Done" };

        public RestoreDeviceUI(DeviceParams dev) : base(null, dev, ChildUIID.AT_RESTOREDEVICEUI)
        {
            InitializeComponent();
            App app = Application.Current as App;
            Header = app.nucore.lang.GetLabel(LabelID.LBL_RESTOREROOT);
            TXT_state.Text = CurrDevice.Name;
        }

        /// <summary>
        /// The machine starts once the window is drawn: its first step waits on the server.
        /// </summary>
        public override void ShowWnd()
        {
            base.ShowWnd();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                foreach (StateMachineManager sm in CurrDevice.sm_list)
                {
                    StateMachine_FactoryAndRecovery factory = sm as StateMachine_FactoryAndRecovery;
                    if (factory == null)
                        continue;
                    ErrorLog err = factory.bProcess ? ErrorLog.STATEMACHINEBUSY : factory.Init(new StateMachineReturnState(0, 0, null));
                    if (err != ErrorLog.SUCCESS)
                        SetError(err);
                    break;
                }
            }));
        }

        public void SetState(RestoreDeviceState state)
        {
            TXT_state.Text = CurrDevice.Name + ":\n" + state_text[(int)state];
            PGB_progressbar.Value = (int)state;
            BTN_close.IsEnabled = (state == RestoreDeviceState.done);
        }

        public void SetError(ErrorLog err)
        {
            App app = Application.Current as App;
            TXT_state.Text = CurrDevice.Name + ":\n" + app.nucore.lang.GetMsg(MsgID.WRN_RESET_FAILED) + " (" + err.ToString() + ")";
            BTN_close.IsEnabled = true;
        }

        private void BTN_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
