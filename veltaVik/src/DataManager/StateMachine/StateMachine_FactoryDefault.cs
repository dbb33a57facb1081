/*
 * Resets a device to factory defaults, either whole (memID -1) or one memory area, sending a
 * question first on whole resets when the firmware supports it. Demo devices are reset locally
 * without any message. When the reset starts from the UI and the device's board is remapped, the
 * device is removed and the user may be asked to allow a reconnect. After a one-second wait the
 * device is then rediscovered by its saved serial number. Init stores the options that Process
 * reads at each step and that End uses to clean up.
 */
using System;
using System.Windows;
using System.Timers;
using System.Windows.Threading;
using Shared;
using CommonDefLibrary;

namespace veltaVik.DataManager.StateMachine
{
   public class StateMachine_FactoryDefault : StateMachineManager
   {
      enum FactoryDefaultState
      {
         SendQuest,
         SendCmd,
         FactorySuccess,
         RemoveDevice,
         WaitRestart,
         NewDiscovery,
         EndSuccess,
         NumState,
      };

      /// <summary>
      /// bFromUI also decides whether End touches the wait bar, keep-alive and main UI.
      /// </summary>
      bool bFromUI;
      ReconnectDevEnum reconnect;
      int memID;
      ulong SN;
      protected DispatcherTimer timer_restart;
      /// <summary>
      /// True only when Init disabled keep-alive, so End re-enables it only in that case.
      /// </summary>
      bool bRestartKeepAlive;

      public StateMachine_FactoryDefault(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
      {
         this.bFromUI = false;
         this.bRestartKeepAlive = false;
         this.reconnect = ReconnectDevEnum.connect;
         this.SN = 0;
         this.timer_restart = null;
      }

      public ErrorLog Init(bool _bFromUI, int _memID, ReconnectDevEnum _reconnect, Window hWnd, StateMachineReturnState _state)
      {
         ErrorLog err = ErrorLog.SUCCESS;

         if (device.IsVirtual_or_Admin)
            return err;

         // A demo device gets the default parameters and connections in live memory directly, and
         // no step runs.
         if (device.IsDemoDevice)
         {
            device.SetDefaultParams(nucore.CurrLiveMem, false);
            device.SetDefaultConnections(nucore.CurrLiveMem, false);

            nucore.MainWin.UpdateMainGUI();
            return err;
         }

         Init(hWnd, _state, 74000);
         this.bFromUI = _bFromUI;
         this.memID = _memID;
         this.reconnect = _reconnect;
         this.SN = 0;

         if (this.bFromUI)
         {
            device.waitbar.StartWaitBar();
            this.bRestartKeepAlive = device.DisableKeepAlive(true, opcode);
         }

         Process();
         return err;
      }

      public override void Process(byte[] rcvd = null, int len = 0)
      {
         FactoryDefaultState _state = (FactoryDefaultState)state;

         switch (_state)
         {
            case FactoryDefaultState.SendQuest:
               // Only a whole reset (memID -1) on firmware at or above the DOUBLEFACTORYDEF
               // revision gets the question first; otherwise the machine moves straight to
               // SendCmd.
               if (memID == -1 && device.FWRevision >= CommonDef.GetFWRevChange(RevChange.DOUBLEFACTORYDEF))
               {
                  byte[] cmd = null;
                  int cmdlen = 0;
                  int bytes2snd = 0;
                  MsgFactory.Create_SendFanctoryResetQuest(device.Protocol, ref cmd, ref cmdlen, ref bytes2snd);
                  nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, cmd, cmdlen, bytes2snd, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, MAX_WAIT_RETURN);
               }
               else
                  GoToNextStep();
               break;

            case FactoryDefaultState.SendCmd:
               {
                  byte[] cmd = null;
                  int cmdlen = 0;
                  int bytes2snd = 0;
                  // memID -1 resets everything; any other value resets memory data, with the flag
                  // true only for memID 1.
                  if (memID == -1)
                     MsgFactory.Create_SendFanctoryReset(device.Protocol, ref cmd, ref cmdlen, ref bytes2snd);
                  else
                     MsgFactory.Create_SendMemDataFanctoryReset(device.Protocol, memID == 1, ref cmd, ref cmdlen, ref bytes2snd);

                  nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, cmd, cmdlen, bytes2snd, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, 60000);
               }
               break;

            case FactoryDefaultState.FactorySuccess:
               // Without the UI, on virtual or admin devices, or for memID 0, removal and
               // rediscovery are skipped.
               if (this.bFromUI == false || device.IsVirtual_or_Admin || this.memID == 0)
               {
                  state = (short)FactoryDefaultState.EndSuccess;
                  Process();
               }
               else
                  GoToNextStep();
               break;
            
            case FactoryDefaultState.RemoveDevice:
               {
                  // The SN is saved before removal because NewDiscovery searches by it.
                  this.SN = device.SN;

                  // A board with MCUModel above 0 counts as remapped and gets its own restart
                  // message.
                  bool bRemapped = device.devinfo.boardInfo.MCUModel > 0;
                  nucore.DSPSendCommand(0, false, (int)Opcode.DEVICE_REMOVE, 0, 0, 0, 0, device);
                  string strTmp = nucore.lang.GetMsg(MsgID.ASKFOR_RESTARTAPP);
                  if (bRemapped)
                     strTmp = nucore.lang.GetMsg(MsgID.FACTORYDEFAULT_RESTARTREMAP);

                  MessageBoxResult mbr = MessageBoxResult.No;
                  // connect proceeds without asking, ask_first shows OK/Cancel, and any other
                  // value cancels; only a remapped board with OK goes on to restart and
                  // rediscovery, and every other case ends with success after the device was
                  // removed.
                  if (reconnect == ReconnectDevEnum.connect)
                     mbr = MessageBoxResult.OK;
                  else 
                  if (reconnect == ReconnectDevEnum.ask_first)
                     mbr = nucore.ShowMessageBox(this.ref_hWnd, MessageBoxType.Question, MessageBoxButton.OKCancel, strTmp, null);
                  else
                     mbr = MessageBoxResult.Cancel;

                  if (bRemapped && mbr == MessageBoxResult.OK)
                     GoToNextStep();
                  else
                  {
                     state = (short)FactoryDefaultState.EndSuccess;
                     Process();
                  }
               }
               break;

            case FactoryDefaultState.WaitRestart:
               nucore.MainWin.SetWaitCursor();
               // Fires once after 1000 ms; the tick handler then moves on to NewDiscovery.
               timer_restart = new DispatcherTimer();
               timer_restart.Interval = new TimeSpan(0, 0, 0, 0, 1000);
               timer_restart.Tick += TimerRestart_Tick;
               timer_restart.Start();
               break;

            case FactoryDefaultState.NewDiscovery:
               // Discovery is started and the machine moves on at once, without waiting for the
               // device to be found.
               nucore.DiscoveryDevice(DiscoveryMode.bySN, SN);
               GoToNextStep();
               break;

            case FactoryDefaultState.EndSuccess:
               End(ErrorLog.SUCCESS);
               break;
         }
      }

      public override ErrorLog End(ErrorLog err)
      {
         base.End(err);

         if (this.bFromUI)
         {
            if (err == ErrorLog.SUCCESS)
               nucore.MainWin.UpdateMainGUI(true, false);

            // The wait bar, keep-alive, UI and error message are handled only when retstate.opcode
            // is 0.
            if (base.retstate.opcode == 0)
            {
               device.waitbar.StopWaitBar();
               if (this.bRestartKeepAlive)
                  device.DisableKeepAlive(false, opcode);

               nucore.MainWin.UpdateUI_PerceptStandAlone_onSystemHighOpEnd();

               // The error text uses MISC_SEND_MEMDATAFACTORYRESET as the opcode for whole and
               // memory resets alike.
               if (err != ErrorLog.SUCCESS)
                  nucore.ShowMessageBox(this.ref_hWnd, MessageBoxType.Error, MessageBoxButton.OK, (Utility.GetGenericErrorString(device.SN, (int)Opcode.MISC_SEND_MEMDATAFACTORYRESET, (int)err)), null);
            }
         }

         return ErrorLog.SUCCESS;
      }

      /// <summary>
      /// Also restores the cursor set in WaitRestart; if the state changed in the meantime, the run
      /// ends as RECONNECTFAILED.
      /// </summary>
      private void TimerRestart_Tick(object sender, EventArgs e)
      {
         timer_restart.Stop();
         timer_restart = null;
         nucore.MainWin.RestoreCursor();

         if (state == (short)FactoryDefaultState.WaitRestart)
            GoToNextStep();
         else
            End(ErrorLog.RECONNECTFAILED);
      }
   }
}
