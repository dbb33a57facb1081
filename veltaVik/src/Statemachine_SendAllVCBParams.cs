/*
 * Sends a device's stored settings to it as a sequence of states in a StateMachineManager
 * subclass. Init starts the sequence only for devices that are neither virtual nor admin. Each
 * call to Process handles the current state: it either enqueues one message and returns, or moves
 * past a step that does not apply. Optional steps depend on the firmware revision or the
 * extra-parameters flag, and the group and finalize steps hand over to other state machines on the
 * device, passing the state number to continue from. The run closes in End, which also stops the
 * device wait bar.
 */
using CommonDefLibrary;
using DSPComponent;
using NUCoreCommunication;
using Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace veltaVik
{
	// $2.0.1.559: INIZIO
	public class Statemachine_SendAllVCBParams : veltaVik.DataManager.StateMachine.StateMachineManager
	{
		// parametri finali
		bool bFinalizeAtEnd;
		// parametri funzione
		bool bSendExtraParams;
		public Statemachine_SendAllVCBParams(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
		{
		}
		/// <summary>
		/// Virtual and admin devices return SUCCESS at once without starting anything. For other
		/// devices, the base Init receives the window, the return state and a 140000 value. The two
		/// flags are stored before Process runs the first state, so the states that read them see
		/// this call's values.
		/// </summary>
		public ErrorLog Init(bool _bFinalizeAtEnd, bool _bExtra, Window hWnd, veltaVik.DataManager.StateMachine.StateMachineReturnState _state)
		{
			if (device.Gender == DeviceGender.Virtual)
			{
				return ErrorLog.SUCCESS;
			}

			if (device.Gender == DeviceGender.AdminDevice)
			{
				return ErrorLog.SUCCESS;
			}

			Init(hWnd, _state, 140000u);
			bFinalizeAtEnd = _bFinalizeAtEnd;
			bSendExtraParams = _bExtra;
			Process();

			return ErrorLog.SUCCESS;
		}
		/// <summary>
		/// States in running order. NumState only counts them and has no case in Process.
		/// </summary>
		private enum SendAllVCBParams
		{
			SendCBPosition = 0,
			VCB_ExtraData,
			VCB_Flag,
			VCB_Volume,
			SendName,
			SendSpkType,
			SendStandbyParams,
			SendGroupData,
			SendFinalize,
			EndSuccess,
			NumState
		}
		/// <summary>
		/// Handles only the current state. Sending states enqueue one message to device.IDaddr with
		/// this opcode and a 5000 value, then return without changing state. States that do not
		/// apply call GoToNextStep.
		/// </summary>
		public override void Process(byte[] rcvd = null, int len = 0)
		{
			SendAllVCBParams _state = (SendAllVCBParams)state;
			switch (_state)
			{
			default:
				return;
			case SendAllVCBParams.SendCBPosition:
				{
					byte[] msg = null;
					int arraylen = 0;
					int paylen = 0;
					MsgFactory.Create_SendAsteriskPotSel(device.FWRevision, device.count_msg,
														device.extHWctr.curr_asterisk_pos, device.extHWctr.volume_onCB,
														ref msg, ref arraylen, ref paylen);

					nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, arraylen, paylen,
									  device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
									  -1, -1, DevicePauseStreaming.Nope, 5000u);
					return;

				}
			case SendAllVCBParams.VCB_ExtraData:
				{
					// Sent only when the firmware revision is at or after the SOLNEREX_VCB_phase3
					// change and IsFWHEDD is true; otherwise the step is skipped.
					if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD == true)
					{
						byte[] msg = null;
						int arraylen = 0;
						int paylen = 0;
						MsgFactory.Create_SetVirtualCB_ExtraData(device.count_msg, device.extHWctr.bUserSetNeutral, device.extHWctr.subsat_balance,
															ref msg, ref arraylen, ref paylen);
						nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, arraylen, paylen,
										  device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
										  -1, -1, DevicePauseStreaming.Nope, 5000u);
						return;
					}
					GoToNextStep();
					break;
				}
			case SendAllVCBParams.VCB_Flag:
				{
					// Same firmware condition as the extra-data step.
					if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD == true)
					{
						byte[] msg = null;
						int arraylen = 0;
						int paylen = 0;
						MsgFactory.Create_SetVirtualCB_Flag(device.count_msg, device.extHWctr.bSys_wXLR, ref msg, ref arraylen, ref paylen);
						nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, arraylen, paylen,
										  device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
										  -1, -1, DevicePauseStreaming.Nope, 5000u);
						return;
					}
					GoToNextStep();
					break;
				}
			case SendAllVCBParams.VCB_Volume:
				{
					// Same firmware condition as the extra-data step.
					if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase3) && device.IsFWHEDD == true)
					{
						byte[] msg = null;
						int arraylen = 0;
						int paylen = 0;
						MsgFactory.Create_SetVirtualCB_Volume(device.count_msg, device.extHWctr.volume_device, device.extHWctr.volume_group,
															ref msg, ref arraylen, ref paylen);
						nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, arraylen, paylen,
										  device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
										  -1, -1, DevicePauseStreaming.Nope, 5000u);
						return;
					}
					GoToNextStep();
					break;
				}
			case SendAllVCBParams.SendName:
				{
					// Without the extra flag, the machine jumps straight to SendFinalize and runs
					// it now, skipping the speaker type, standby and group steps.
					if (bSendExtraParams == true)
					{
						byte[] msg = null;
						int arraylen = 0;
						int paylen = 0;
						MsgFactory.Create_SendBoardIDName(device.Protocol, device.SN, device.IDaddr, device.devinfo.Name.ToCharArray(), ref msg, ref arraylen, ref paylen);
						nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, arraylen, paylen,
										  device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
										  -1, -1, DevicePauseStreaming.Nope, 5000u);
						return;
					}

					state = (int)SendAllVCBParams.SendFinalize;
					Process();
					break;
				}
			case SendAllVCBParams.SendSpkType:
				{
					// Always sends for level 0, channel 0. idx_lv and idx_ch are inherited fields,
					// and SendGroupData reuses the level set here.
					idx_lv = 0;
					idx_ch = 0;
					bool[] bypass_st = null;
					device.GetInModuleBlockBypass(idx_lv, idx_ch, ref bypass_st);
					List<int> link_list = new List<int>();
					device.GetLinkBlocks(idx_lv, idx_ch, 0, ref link_list);
					List<bool> hidden_list = new List<bool>();
					device.GetHiddenBlocks(0, ref hidden_list);
					List<bool> inApp_list = new List<bool>();
					device.GetHiddenBlocks_inApp(0, idx_ch, ref inApp_list);
					List<bool> overview_list = new List<bool>();
					device.GetShownBlocks_inOverview(0, idx_ch, ref overview_list);
					byte[] msg = null;
					int arraylen = 0;
					int paylen = 0;
					PayloadVerMan ver = PayloadVerMan.Standard;

					// The factory returns the payload version, which is passed on to EnqueueMsg;
					// the other steps use Standard.
					MsgFactory.Create_SendInModuleEnableAndConfig(device.Protocol, device.FWRevision, device.count_msg, idx_ch, device.GetMixerMap(idx_lv, idx_ch), device.module_input[idx_lv][idx_ch], bypass_st, link_list, hidden_list, inApp_list, overview_list, out msg, out arraylen, out paylen, out ver);
					nucore.EnqueueMsg(device, opcode, ver, msg, arraylen, paylen,
										  device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
										  -1, -1, DevicePauseStreaming.Nope, 5000u);
					return;

				}
			case SendAllVCBParams.SendStandbyParams:
				{
					byte[] buff_msg = null;
					int buff_len = 0;
					int pay_len = 0;
					// Audio settings go out together with the device's FIR, limiter and hardware
					// limiter alignments and its general source settings.
					MsgFactory.Create_SendAudioSettings(device.Protocol,
														device.FWRevision,
														false,
														device.devinfo.audio_settings,
														device.GetFIRAlignment(),
														device.GetLimiterAlignment(),
														device.GetHWLimiterAlignment(),
														device.GetSourcesGeneralSettings(),
														out buff_msg, out buff_len, out pay_len);
					nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, buff_msg, buff_len, pay_len,
										  device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false),
										  -1, -1, DevicePauseStreaming.Nope, 5000u);
					return;
				}
			case SendAllVCBParams.SendGroupData:
				{
					// Keeps only the groups in nucore.GroupsList whose ID appears in the device's
					// list for this level and channel 0. For example, a device list {2,5} with
					// global groups 1, 2 and 3 sends only group 2.
					idx_ch = 0;
					List<GroupParams> groups2send = new List<GroupParams>();
					int[] ch2grlist = device.GetGroupList(idx_lv, idx_ch);
					foreach (GroupParams _g in nucore.GroupsList)
					{
						if (ch2grlist.Contains(_g.ID) == true)
						{
							groups2send.Add(_g);
						}
					}
					if (groups2send.Count > 0)
					{
						// Hands the groups to the device's group-data state machine, with
						// SendFinalize as the state number to continue from. With no matching
						// group the step is skipped.
						device.StateMachine_SendGroupData_Init((int)idx_lv, (int)idx_lv, -1, -1, groups2send,
																opcode, (int)SendAllVCBParams.SendFinalize,
																device);
						return;
					}
					GoToNextStep();
					break;
				}
			case SendAllVCBParams.SendFinalize:
				{
					if (bFinalizeAtEnd == true)
					{
						// Starts the device's finalize state machine with all five flags false and
						// EndSuccess as the state to continue from.
						device.StateMachine_Finalize_Init(false, false, false, false, false,
																ref_hWnd, opcode, (int)SendAllVCBParams.EndSuccess, device);
						return;
					}
					GoToNextStep();
					break;
				}
			case SendAllVCBParams.EndSuccess:
				{
					End(ErrorLog.SUCCESS);
					break;
				}
			}
			return;
		}// fine PROCESS

		/// <summary>
		/// Calls the base End, then stops the device wait bar. Returns SUCCESS whatever err was.
		/// </summary>
		public override ErrorLog End(ErrorLog err)
		{
			base.End(err);
			device.waitbar.StopWaitBar();
			return ErrorLog.SUCCESS;
		}

	} // fine CLASS
	// $2.0.1.559: FINE
}
