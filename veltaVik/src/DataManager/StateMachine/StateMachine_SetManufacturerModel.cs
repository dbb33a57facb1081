/*
 * Pushes a new manufacturer model ID to a device and then re-reads its hardware preset state. Init
 * stores the ID and updates the local model first. It then returns OPCODENOTIMPLEMENTED without
 * starting the machine for fake-gender devices, for rescue mode and for older firmware, where it
 * only adjusts the switch position count. Otherwise the machine sends the model. On HEDD firmware
 * it then queries the selected hardware preset, the preset block info and, when supported, the
 * asterisk position, parsing each reply into device.extHWctr.
 */
using System;
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    // 장비 타입이 어느 시점에 변경되면 그 순간에 시작되는 상태머신입니다.
    // 다른 명령어와 섞이면 안되기 때문에 명령어 한 땀 한 땀 보내주지 않고 전체 상태머신에 사이클을 맡겼습니다.
    class StateMachine_SetManufacturerModel : StateMachineManager
    {
        private enum SetManufacturerModel
        {
            ManufacturerModel = 0,
            ReqHWPresetSel,
            ReturnHWPresetSel,
            ReqHWPresetBlockInfo,
            ReturnHWPresetBlockInfo,
            ReqGetAsteriskPos,
            ReturnGetAsteriskPos,
            EndSuccess,
            NumState
        }

        public StateMachine_SetManufacturerModel(NUCoreApp obj, DeviceParams dev, UInt32 _opcode)
            : base(obj, dev, _opcode) { }

        public ErrorLog Init(int new_val, StateMachineReturnState _state)
        {
            // Stays SUCCESS, since every failure path returns its own code directly.
            ErrorLog err = ErrorLog.SUCCESS;

            // The ID and the local model are changed before any check, so they hold even when an
            // early return follows.
            this.device.devinfo.man_prodID = new_val;

            // 본체가 사용하는 SOLNEREX_SP2 모델 변경
            this.device.SetSOLNEREXModel(false);

            // 현재 Gender가 Invalid 라면 아직 어떤 정보도 받지 못한 상태이기 때문에 현재 장비가 Hardware 장비인지 모릅니다.
            if (device.Gender == DeviceGender.Fake)
                return ErrorLog.OPCODENOTIMPLEMENTED;

            // Custom product layout and test mode do not supports this mode.
            if (this.device.IsInRescueMode)
            {
                return ErrorLog.OPCODENOTIMPLEMENTED;
            }

            // FW Rev 4.02 and 4.04 does not support this feature.
            if (device.FWRevision <= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
            {
                // Supported 3 position switch mode only.
                if (device.FWRevision <= CommonDef.GetFWRevChange(RevChange.LINREDUCTION))
                {
                    // The preset table is rebuilt only when the count actually changes, so
                    // repeated calls leave existing presets alone.
                    if (device.extHWctr.num_pos[0] != 3)
                    {
                        device.extHWctr.num_pos[0] = 3;
                        device.InitHWPreset();
                    }
                }
                else
                {// Supported 2 position switch mode only.
                    if (device.extHWctr.num_pos[0] != 2)
                    {
                        device.extHWctr.num_pos[0] = 2;
                        device.InitHWPreset();
                    }
                }
                // Old firmware gets only this local switch adjustment; nothing is sent to the
                // device.
                return ErrorLog.OPCODENOTIMPLEMENTED;
            }

            // started only here: the early returns above leave no machine running for the watchdog to end
            this.Init(null, _state, 136000);
            // host firmware 를 Factory HEDD모드로 설정하는 명령어를 보냅니다.
            Process();

            return err;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            SetManufacturerModel status = (SetManufacturerModel)this.state;

            switch (status)
            {
                case SetManufacturerModel.ManufacturerModel:
                    {
                        byte[] arr = null;
                        int fullLen = 0, nCntMsg2 = 0;

                        // The stored ID goes out cast to short, together with the device's message
                        // counter.
                        MsgFactory.Create_SetManufacturerModel(device.count_msg, (short)device.devinfo.man_prodID, ref arr, ref fullLen, ref nCntMsg2);

                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, arr, fullLen, nCntMsg2, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false));
                    }
                    break;
                case SetManufacturerModel.ReqHWPresetSel:
                    // Only HEDD firmware continues. Any other firmware ends the machine here with
                    // success, right after the model has been sent.
                    if (device.IsFWHEDD)
                    {
                        byte[] arr = null;
                        int fullLen = 0, nCntMsg2 = 0;

                        MsgFactory.Create_GetCurrSelHWPreset(ref arr, ref fullLen, ref nCntMsg2);

                        nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, fullLen, nCntMsg2, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 10000);

                        break;
                    }

                    End(ErrorLog.SUCCESS); // -- 2016/06/02
                    break;
                case SetManufacturerModel.ReturnHWPresetSel:
                    // Reply bytes, when present, update the current preset selection in extHWctr.
                    // With no reply the step still advances.
                    if (rcvd != null && len != 0)
                    {
                        MsgParser.Parse_GetCurrSelHWPreset(rcvd, len, device.extHWctr);
                    }

                    GoToNextStep();
                    break;
                case SetManufacturerModel.ReqHWPresetBlockInfo:
                    {
	                    byte[] arr = null;
	                    int fullLen = 0, nCntMsg2 = 0;

                        MsgFactory.Create_GetBlockInfoHWPreset(this.device.FWRevision, ref arr, ref fullLen, ref nCntMsg2);

	                    this.nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, fullLen, nCntMsg2, this.device.IDaddr, new AsyncModeMan(false, this.device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 10000);
	                    break;
                    }
                case SetManufacturerModel.ReturnHWPresetBlockInfo:
                    // parse and parameters
                    if (rcvd != null && len != 0)
                    {   // check device fw and parse messages
                        // Parsing depends on the firmware revision, and UpdateHWPreset runs only
                        // after an actual reply.
                        MsgParser.Parse_GetBlockInfoHWPreset(this.device.FWRevision, rcvd, len, this.device.extHWctr);
                        // update ui
                        device.UpdateHWPreset();
                    }

                    GoToNextStep();
                    break;
                case SetManufacturerModel.ReqGetAsteriskPos:

                    // -- 2016/06/01
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase2) &&
                        device.extHWctr.IsValid)
                    {
                        byte[] arr = null;
                        int fullLen = 0, nCntMsg2 = 0;

                        MsgFactory.Create_GetAsteriskPotSel(device.FWRevision, device.count_msg, false, ref arr, ref fullLen, ref nCntMsg2);

                        nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, fullLen, nCntMsg2, this.device.IDaddr, new AsyncModeMan(false, this.device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 10000);
                        break;
                    }
                    
                    GoToNextStep();
                    break;
                case SetManufacturerModel.ReturnGetAsteriskPos:
                    if (rcvd != null && len != 0)
                    {
                        // The position, the volume value and the on flag are written straight into
                        // the extHWctr fields passed by ref.
                        MsgParser.Parse_GetAsteriskPotSel(device.FWRevision, rcvd, len, device.extHWctr.curr_asterisk_pos, ref device.extHWctr.volume_onCB, ref device.extHWctr.bAsteriskOn, null);
                    }

                    GoToNextStep();
                    break;
                case SetManufacturerModel.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }
        public override ErrorLog End(ErrorLog err)
        {
            // Only the base End runs, and SUCCESS is returned whatever err was.
            base.End(err);

            return ErrorLog.SUCCESS;
        }
    }
}
