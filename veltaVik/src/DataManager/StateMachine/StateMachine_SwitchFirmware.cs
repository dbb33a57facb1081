/*
 * Moves a device into another firmware mode (bootloader, target, first or second multi-firmware,
 * restart or OS update) as a chain of asynchronous steps. Init checks the firmware revision, may
 * ask about finalizing, records the request in init_data and runs Process once. Process dispatches
 * on the state value; request steps enqueue a message, and the matching Return steps read the
 * reply passed in as rcvd. It asks for the firmware info, ends early if the device is already in
 * the requested mode, sends the switch command, disconnects, reconnects on a timer tick, checks
 * firmware and board info again and waits for the DSP. End retries the switch command or restores
 * device, keep-alive and discovery state.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using CommonDefLibrary;

using Shared;

namespace veltaVik.DataManager.StateMachine
{
	/// <summary>
	/// Steps of one firmware switch, with the counters and flags that carry over between
	/// asynchronous replies.
	/// </summary>
	public class StateMachine_SwitchFirmware : StateMachineManager
	{
		/// <summary>
		/// The numeric values are passed to other state machines as return steps (1 in
		/// SendFinalize, 11 in ReqPowerStatus), so reordering members breaks those hand-backs.
		/// </summary>
		private enum SwicthFWState
		{
			SendFinalize = 0,
			ReqFWInfo,
			ReturnFWInfo,
			SwicthMode,
			Disonnect,
			Reconnect,
			ReqAgainFWInfo,
			ReturnAgainFWInfo,
			ReqBoardInfo,
			ReturnBoardInfo,
			ReqPowerStatus,
			ReturnPowerStatus,
			EndSuccess,

			NumState
		}

		public class InitData
		{
			public FWSwitch mode;
			public bool bUpdateFWInfo;
			public bool bReconnect;
			public bool bStreamOff;
			public bool bDoInitDevConf;
			public ulong SN;
		}

		/// <summary>
		/// Request captured by Init; the steps and End read it.
		/// </summary>
		private InitData            init_data;
		/// <summary>
		/// Number of times End has re-sent the switch command; Init resets it to 0.
		/// </summary>
		private int                 attempt;
		/// <summary>
		/// Set once the device has reconnected but reports the wrong firmware type, so End reports
		/// UPDATEFW_FAILED instead of RECONNECTFAILED after the retries run out.
		/// </summary>
		private bool                bConnected;
		private double              tStart_powerstatus;

		public StateMachine_SwitchFirmware(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
		{
			init_data = new InitData();
			attempt   = 0;
			tStart_powerstatus = 0;
			bConnected = false;
			timer_restart = null;
		}

		public ErrorLog Init(FWSwitch mode, bool bUpdateFWInfo, bool bReconnect, bool bStreamOff, bool bDoInitDevConf, bool bFromRMA, bool bCheckFinalize, Window hWnd, StateMachine.StateMachineReturnState _state)
		{
			// Virtual or admin devices report success without running any step.
			if (device.IsVirtual_or_Admin) { return ErrorLog.SUCCESS; }
			if (mode == FWSwitch.Restart)
			{
				if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.RESTARTDEVICE))
				{
					nucore.ShowMessageBox(hWnd, MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.MSGBOX_FUNCT_EXECUTION), null);
					return ErrorLog.OPCODENOTIMPLEMENTED;
				}
			}
			#region AcivationAppli.R.MultiFW
			else if (mode == FWSwitch.gotoFirstFW || mode == FWSwitch.gotoSecondFW || mode == FWSwitch.gotoSecondFW)
			#endregion
			{
				if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.MULTIFW))
				{
					nucore.ShowMessageBox(hWnd, MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.MSGBOX_FUNCT_EXECUTION), null);
					return ErrorLog.OPCODENOTIMPLEMENTED;
				}
			}
			// Base initialisation with the reply window, the return state and 60000 must come
			// before the fields below, because the finalize prompt uses ref_hWnd.
			Init(hWnd, _state, 60000);

			init_data = new InitData();
			init_data.mode = mode;
			init_data.bUpdateFWInfo = bUpdateFWInfo;
			init_data.bReconnect = bReconnect;
			init_data.bStreamOff = bStreamOff;
			init_data.bDoInitDevConf = bDoInitDevConf;
			// The serial number before the switch is compared against the board info after
			// reconnecting, in ReturnBoardInfo.
			init_data.SN = device.SN;
			attempt = 0;
			bConnected = false;
			osUpdate_URL = string.Empty;
			// OS update mode turns off all follow-up work and only builds the device's HTTP
			// address on port 8080.
			if (mode == FWSwitch.SetOSUpdateMode)
			{
				init_data.bUpdateFWInfo = false;
				init_data.bReconnect = false;
				init_data.bStreamOff = false;
				init_data.bDoInitDevConf = false;

				string port = "8080";
				osUpdate_URL = "http://" + device.devinfo.comm_info.AddressString + ":" + port + "/";
			}

			bool bSaveConfFirst = false;
			// Only an unfinalized, online device outside the production test UI is asked, and only
			// when the caller asked for the check and finalize is not locked.
			if(device.IsFinalized == false && !nucore.MainWin.ManProdTestUI_IsVisible && bCheckFinalize && device.GetLockFuncts().features.finalizeDSP == 0 && device.IsOnline)					
			{
				MessageBoxResult res = MessageBoxResult.Cancel;
				res = nucore.ShowMessageBox(ref_hWnd, MessageBoxType.Error, MessageBoxButton.YesNoCancel, nucore.lang.GetMsg(MsgID.MSGBOX_DEVICE_NOTFINALIZED_FW), null);
				// Yes keeps state as base Init left it so the finalize step can run first, No goes
				// on without saving, and Cancel or closing the box aborts.
				if (res == MessageBoxResult.Yes) { bSaveConfFirst = true; }
				else if (res == MessageBoxResult.No)  {  }
				else  { return ErrorLog.OPCODENOTIMPLEMENTED; }
			}
			
			// Only a top-level call (no return opcode) owns the wait bar; End stops it through
			// bStopWaitBar.
			if (retstate.opcode == (uint)Opcode.OP_NULL)
			{
				device.waitbar.StartWaitBar();
				bStopWaitBar = true;
			}

			if (!bSaveConfFirst) { state = (int)SwicthFWState.ReqFWInfo; }
			
			nucore.MainWin.CloseAllChild(device, bFromRMA);

			Process();

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Reached once from Init and then, it appears, again for each reply or step change; rcvd
		/// and len are only read by the Return steps.
		/// </summary>
		public override void Process(byte[] rcvd = null, int len = 0)
		{
			SwicthFWState _state = (SwicthFWState)state;
			switch (_state)
			{
				//1.DO confirm Save 
				case SwicthFWState.SendFinalize: device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, 1, device); break;

				//2.device로 현재 fw을 요청함
				case SwicthFWState.ReqFWInfo:
				{
					byte[]  buf = null;
					int     off = 0, bufsize = 0;
					MsgFactory.Create_GetDeviceFWInfo(ref buf, ref off, ref bufsize);
					nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, buf, off, bufsize, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), timeout_ms: 10000);
				}
				break;

				//3.device로 요청을 받음
				case SwicthFWState.ReturnFWInfo:
				{
					// A demo device sends no real reply, so its firmware info is not parsed and
					// the switch always goes ahead.
					if (device.IsDemoDevice)
	                {
	                    device.DisableKeepAlive(true, opcode);
						GoToNextStep();
	                }
					else
					{
						Shared.FirmwareInfo fwinfo = new FirmwareInfo();
						MsgParser.Parse_GetDeviceFWInfo(rcvd, len, ref fwinfo);

						// when device is CSDSP, we have to stop here.
						if (init_data.mode == FWSwitch.gotoBootloader && fwinfo.type == CommonDef.INVALID_FWTYPE) { End(ErrorLog.SUCCESS); }
						else if (init_data.mode == FWSwitch.gotoTarget && fwinfo.type != CommonDef.INVALID_FWTYPE) { End(ErrorLog.SUCCESS); }
						else if (init_data.mode == FWSwitch.gotoFirstFW && fwinfo.multifw.fw_current == (int)FW_TYPE.MULF_FW_DEMO) { End(ErrorLog.SUCCESS); }
						else if (init_data.mode == FWSwitch.gotoSecondFW && fwinfo.multifw.fw_current == (int)FW_TYPE.MULF_FW_SOUND) { End(ErrorLog.SUCCESS); }
						else
						{
							// Keep-alive is turned off before the device drops the link; End turns
							// it back on on the path without a return state.
							device.DisableKeepAlive(true, opcode);
							GoToNextStep();
						}
					}
				}
				break;

				//4.FW_Formation으로 Reset Packet을 보내서 FW Image Download에 대한 준비함
				case SwicthFWState.SwicthMode:
				{
					byte[]  buf = null;
					int     off = 0, bufsize = 0;
					// This step is also the target of the retries in End, which set state back
					// here and call Process again.
					MsgFactory.Create_SendSwitchFWMode(device.Protocol, device.FWRevision, init_data.mode, 0, init_data.bStreamOff, ref buf, ref off, ref bufsize);
					nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, buf, off, bufsize, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), timeout_ms: 5000);
				}
				break;

				//5.Disconnect
				case SwicthFWState.Disonnect:
				{
					if (init_data.bReconnect)
					{
						// With bReconnect false the machine ends here with success, without
						// reconnecting.
						device.DevMsg_Disconnect(false, false);
						int nTimerGap = 500;
						// ARM devices get 10000 ms before the reconnect instead of 500 ms; the
						// tick moves the state on to Reconnect.
						if (device.HasARM) { nTimerGap = 10000; }

						timer_restart = new System.Windows.Threading.DispatcherTimer();
						timer_restart.Interval = new TimeSpan(0, 0, 0, 0, nTimerGap);
						timer_restart.Tick += TimerRestart_Tick;
						timer_restart.Start();
					}
					else { End(ErrorLog.SUCCESS); }
				}
				break;

				//6.Request Reconnect
				case SwicthFWState.Reconnect:
				{
					if (init_data.mode == FWSwitch.SetOSUpdateMode) { End(ErrorLog.SUCCESS); return; }

					if (device.IsDemoDevice)
					{
						GoToNextStep();
					}
					else
					{
						int tryconnect = CommonDef.CONNECTSOCKET_MAXATTEMPT;
						if (device.devinfo != null)
						{
							// These two board families get twice the connect attempts, e.g. a
							// maximum of 3 becomes 6.
							if (device.devinfo.boardInfo.BoardFamily == (int)eBoardFamily.QSPS_I16 ||
								device.devinfo.boardInfo.BoardFamily == (int)eBoardFamily.PSP_I16)
							{
								tryconnect *= 2;
							}

							nucore.DevMsg_ConnectDevice(device.SN, device.devinfo.comm_info.Address, device.devinfo.comm_info.port, device.devinfo.Name, tryconnect, device, opcode: opcode, bFromUser: false, bCheckFWType: true, bEnable: true);
						}
						else
							End(ErrorLog.RECONNECTFAILED);
					}
					
				}
				break;

				//7.device로 FW Info 요청
				case SwicthFWState.ReqAgainFWInfo:
				{
					byte[]  buf = null;
					int     off = 0, bufsize = 0;
					MsgFactory.Create_GetDeviceFWInfo(ref buf, ref off, ref bufsize);
					nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, buf, off, bufsize, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), timeout_ms: 10000);
				}
				break;

				case SwicthFWState.ReturnAgainFWInfo:
				{
					Shared.FirmwareInfo fw_oper = new Shared.FirmwareInfo();
					// With bUpdateFWInfo the device's own firmware info is replaced and the tables
					// that depend on it are rebuilt; otherwise the old info is kept and only
					// available_HLProtocol is refreshed.
					if (init_data.bUpdateFWInfo)
					{
						MsgParser.Parse_GetDeviceFWInfo(rcvd, len, ref device.devinfo.fwInfo);

						#region Bug Fix : SC-644 : Should update num_pinin & out
						if (device.NumPinIn == 0) device.devinfo.fwInfo.num_pinin   = device.devinfo.boardInfo.num_HW_in;
						if (device.NumPinOut == 0) device.devinfo.fwInfo.num_pinout = device.devinfo.boardInfo.num_HW_out;
						#endregion

						fw_oper.Copy(device.devinfo.fwInfo);

						// The native GPIO pin types are saved before the reallocation and put back
						// afterwards with InitType.
						GPIOType[] gpioType = new GPIOType[device.gpio.pin.Length];
						int index = 0;
						foreach( var pin in device.gpio.pin)
						{
							gpioType[index++] = pin.native_type;
						}

						device.InitAlloc_NUMCHSW_MAX_Depending();
						device.devinfo.fwInfo.InitAllocVect();
						device.InitAllocPresetInfo();

						if (init_data.mode != FWSwitch.gotoBootloader)
							device.CreateBlockList(device.FWType);
						
						device.gpio.InitType(gpioType);
					}
					else	//use old fw_info for OS_FW_Download
					{
						MsgParser.Parse_GetDeviceFWInfo(rcvd, len, ref fw_oper);

						device.devinfo.fwInfo.available_HLProtocol = fw_oper.available_HLProtocol;	//need to update available_HLProtocol.
					}

					bool bBootLoader = false;
					if (init_data.mode == FWSwitch.gotoBootloader)
						bBootLoader = true;
					
					bool temp = false;
					if (fw_oper.type == CommonDef.INVALID_FWTYPE)
						temp = true;

					// The reported type must match the request: an invalid type (bootloader) is
					// expected only for gotoBootloader. On a mismatch, state goes back to
					// SwicthMode so End re-sends the switch command.
					if (temp == bBootLoader)
						GoToNextStep();
					else
					{						
						bConnected = true;
						state = (int)SwicthFWState.SwicthMode;
						End(ErrorLog.UPDATEFW_FAILED);				
					}
				}
				break;

				//8.device로 Board Info 요청
				case SwicthFWState.ReqBoardInfo:
				{
					byte[]  buf = null;
					int     off = 0, bufsize = 0;
					MsgFactory.Create_GetDeviceBoardInfo(device.FWRevision, nucore.SWRevision, nucore.man.ID_Whole, nucore.SWLevel, NativeUtility.GetNTPTimeStamp_Wrapper(), ref buf, ref off, ref bufsize);
					nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, buf, off, bufsize, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), timeout_ms: 10000);
				}
				break;

				//9.device로 변경 되었다는 정보 
				case SwicthFWState.ReturnBoardInfo:
				{
					device.devinfo.bBoardInfoDone = true;

					// On firmware older than the FRAMESIZE change, a board clock value of 2
					// enables the 48000 sample rate.
					if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.FRAMESIZE))
					{
						if (device.devinfo.boardInfo.clock == 2)
							device.devinfo.fwInfo.availableSR[(int)SampleRateEnum._48000] = true;
					}

					#region Bug Fix : SC-644 : Should update num_pinin & out
					if (device.NumPinIn == 0) device.devinfo.fwInfo.num_pinin = device.devinfo.boardInfo.num_HW_in;
					if (device.NumPinOut == 0) device.devinfo.fwInfo.num_pinout = device.devinfo.boardInfo.num_HW_out;
					#endregion
					if(!Shared.Utility.IsDeviceIDCompatible(device.FWType, device.devinfo.boardInfo.manufacturer_id, nucore.man.ID_Whole))
					{
						End(ErrorLog.MANUFACTURERID);
						return;
					}

					// A recorded SN of 0 skips the check; any other value must equal the
					// reconnected board's SN, or the machine ends with RECONNECTFAILED.
					if (init_data.SN > 0 && init_data.SN != device.devinfo.boardInfo.SN) { End(ErrorLog.RECONNECTFAILED); }
					else
					{
						tStart_powerstatus = NativeUtility.GetMicroSec_Wrapper();
						GoToNextStep();
					}
				}
				break;

				case SwicthFWState.ReqPowerStatus:
				{
					// Step 11 is ReturnPowerStatus, where the DSP-ready machine hands control
					// back.
					device.StateMachine_WaitForDSPReady_Init(8000, opcode, 11);
				}
				break;

				case SwicthFWState.ReturnPowerStatus:
				{
					GoToNextStep();
				}
				break;

				case SwicthFWState.EndSuccess:
				{
					End(ErrorLog.SUCCESS);
				}
				break;

			}
		}

		private bool bStopWaitBar;
		private string osUpdate_URL;

		protected System.Windows.Threading.DispatcherTimer timer_restart;

		/// <summary>
		/// The timer is stopped and cleared on its first tick, so each Start gives exactly one
		/// tick.
		/// </summary>
		private void TimerRestart_Tick(object sender, EventArgs e)
		{
			timer_restart.Stop();
			timer_restart = null;

			if (state == (int)SwicthFWState.Disonnect)
			{
				state = (int)SwicthFWState.Reconnect;
				Process();
			}
			else if (state == (int)SwicthFWState.ReqPowerStatus)
			{
				state = (int)SwicthFWState.EndSuccess;
				Process();
			}
			else
				End(ErrorLog.STATEMACHINE_TIMEOUT);
			
		}

		/// <summary>
		/// Returns SUCCESS in every case; the real result err goes to base.End. A call in
		/// SwicthMode re-runs that step for attempts 1 to 5; on the 6th it ends with
		/// UPDATEFW_FAILED if the device had reconnected, otherwise RECONNECTFAILED.
		/// </summary>
		public override ErrorLog End(ErrorLog err)
		{
			bool bReturn = false;
			if (state == (int)SwicthFWState.SwicthMode)
			{		
				int maxattempt = 5;
				attempt++;

				if (attempt > maxattempt)
				{
					if (bConnected)
						err = ErrorLog.UPDATEFW_FAILED;
					else
						err = ErrorLog.RECONNECTFAILED;
				}
				else
				{
					bReturn = true;
				}
			}

			if (bReturn)
			{
				Process();
			}
			else
			{
				// When another machine started this one for device configuration, keep-alive and
				// the follow-up steps are left to that caller.
				if (retstate.opcode == (uint)Opcode.STATEMACHINE_INITDEVICECONFIG)
				{
					device.DevMsg_SetOffline(opcode);

					// && binds tighter than ||, so this is (inconsistent after a switch timeout)
					// or in standby.
					if (device.Gender == DeviceGender.Inconsistent && device.Inconsistent == InconsistentState.SWITCH_FW_TIMEOUT_SM || device.IsInStandBy)
					{
						 device.devinfo.Gender = DeviceGender.Real; device.devinfo.Inconsistent = InconsistentState.IsCompatible;
					}
					nucore.FindConflictInDevice(device.devinfo);

					if (init_data.mode == FWSwitch.gotoBootloader && device.IsCurrent)
					{
						nucore.SetCurrentDevice(null, true);
					}							
				}
				else
				{
					device.DisableKeepAlive(false, opcode);
					device.DevMsg_SetOffline(opcode);

					if (device.Gender == DeviceGender.Inconsistent && device.Inconsistent == InconsistentState.SWITCH_FW_TIMEOUT_SM || device.IsInStandBy)
					{
						 device.devinfo.Gender = DeviceGender.Real; device.devinfo.Inconsistent = InconsistentState.IsCompatible;
					}
					nucore.FindConflictInDevice(device.devinfo);

					if (init_data.mode == FWSwitch.gotoBootloader)
					{
						if (device.IsCurrent)
						{
							nucore.SetCurrentDevice(null, true);
						}
					}
					else
					{
						// Follow-up configuration resets async messages, selects the device again
						// and starts the init-info machine.
						if (init_data.bDoInitDevConf)
						{
							device.DevMsg_InitAsyncMessage(0);
							device.devinfo.bWaitFirstSync = true;
							if (device.IsCurrent)
							{
								nucore.SetCurrentDevice(null, false);
							}
						
							if (device.IsSelectable)
							{
								nucore.SetCurrentDevice(device);
							}

							device.StateMachine_GetInitInfo_Init(true, false, false);
						}
					}
				
					// When this was the last device pending discovery and the call was top-level,
					// the discovery list is refreshed.
					nucore.DiscoveryParams_SNList.Remove(device.SN);
					if (nucore.DiscoveryParams_SNList.Count == 0 && retstate.opcode == (uint)Opcode.OP_NULL)
					{
						nucore.DiscoveryDevice_UpdateList(false);
					}
				}
				base.End(err);

				if (bStopWaitBar) { device.waitbar.StopWaitBar(); }
			}

			return ErrorLog.SUCCESS;		
		}
	}
}
