/*
 * Sends the finalize command to a device, marking it unfinalized first. In End it can show a
 * message, remove the device, or take it off the on-closing list and close the main window once
 * that list is empty. Virtual and admin devices are skipped, and devices in rescue mode end at
 * once with success.
 */
using System.Collections.Generic;
using System.Windows;
using Shared;
using CommonDefLibrary;

namespace veltaVik.DataManager.StateMachine
{
   internal class StateMachine_Finalize : StateMachineManager
   {
      enum FinalizeState
      {
         /// <summary>
         /// No member is 0, so Init increments state before the first Process, landing on SendCmd
         /// when the base starts at 0.
         /// </summary>
         SendCmd = 1,
         EndSuccess,
         NumState,
      };

      bool bShowMsg;
      bool bRemoveAtEnd;
      bool bOnClosing;

      public StateMachine_Finalize(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
      {
         this.bShowMsg = false;
         this.bRemoveAtEnd = false;
         this.bOnClosing = false;
      }

      public ErrorLog Init(bool _bShowMsg, bool _bRemoveAtEnd, bool _bOnClosing, bool _bUseAutoSaveFinalize, bool _bUplodaFile, Window hWnd, StateMachineReturnState _state)
      {
         ErrorLog err = ErrorLog.SUCCESS;

         if (device.Gender == DeviceGender.Virtual)
            return err;

         if (device.Gender == DeviceGender.AdminDevice)
            return err;

         Init(hWnd, _state, 36000);
         this.bShowMsg = _bShowMsg;
         this.bRemoveAtEnd = _bRemoveAtEnd;
         this.bOnClosing = _bOnClosing;         
         device.waitbar.StartWaitBar();
         device.SetUnfinalized(true);

         // In rescue mode no command is sent and End runs with success.
         if (device.IsInRescueMode)
            End(ErrorLog.SUCCESS);
         else
         {
            this.state++;
            Process();
         }
         return err;
      }

      public override void Process(byte[] rcvd = null, int len = 0)
      {
         FinalizeState _state = (FinalizeState)state;

         switch (_state)
         {
            case FinalizeState.SendCmd:
               {
                  byte[] cmd = null;
                  int cmdlen = 0;
                  int bytes2snd = 0;
                  MsgFactory.Create_SendFinalize(device.Protocol, ref cmd, ref cmdlen, ref bytes2snd);
                  nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, cmd, cmdlen, bytes2snd, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, 30000);
               }
               break;
            case FinalizeState.EndSuccess:
               End(ErrorLog.SUCCESS);
               break;
         }
      }

      public override ErrorLog End(ErrorLog err)
      {
         if (err == ErrorLog.SUCCESS)
            device.SetUnfinalized(true);

         base.End(err);

         // The wait bar is stopped only when retstate.opcode is 0.
         if (retstate.opcode == 0)
            device.waitbar.StopWaitBar();

         if (err == ErrorLog.SUCCESS)
         {
            // The message is not shown while the application is closing.
            if (bShowMsg && bOnClosing == false)
               nucore.ShowMessageBox(this.ref_hWnd, MessageBoxType.Question, MessageBoxButton.OK, nucore.lang.GetLabel(LabelID.FINALIZE_MSG), null);
            if (bRemoveAtEnd)
               nucore.DSPSendCommand(0, false, (int)Opcode.DEVICE_REMOVE, 0, 1, 0, 0, device);
         }

         // Runs for success and failure alike: each finalized device leaves the list, and the main
         // window closes when the last one ends.
         if (this.bOnClosing)
         {
            nucore.finalized_onclosing_list.Remove(device);
            if (nucore.finalized_onclosing_list.Count == 0)
               nucore.MainWin.Close();
         }

         return ErrorLog.SUCCESS;
      }
   }
}
