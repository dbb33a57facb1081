/*
 * Drives a speaker quality-control test on one device as a chain of states, each sending one
 * message or moving on. With a channel under test (ref_ch of 0 or more), it first mutes every
 * output but that one and sets a control-board position. It then reads the output EQ of channel 0
 * and zeroes the gain of its first and last PEQ bands where they are non-zero. Last, it plays pink
 * noise with the test signal on each input pin. With a negative ref_ch it skips straight to the
 * noise, taking the codec as source, and then sets the output mutes for the model. End can start
 * an LED test once.
 */
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Windows;

namespace veltaVik.DataManager.StateMachine {
    public class StateMachine_SpeakerQCTest : StateMachineManager {
        /// <summary>
        /// Output channel under test; a negative value selects the codec-source run, which skips
        /// the mute, back-panel and EQ states.
        /// </summary>
        int ref_ch;
        /// <summary>
        /// When set, End starts the LED test; End clears it first, so the test starts only once.
        /// </summary>
        bool bTestLED;
        /// <summary>
        /// EQ parameters of channel idx_ch, parsed in SetBackPanelShLP. SetBackPanelShHP reuses
        /// them, so it must run after that state.
        /// </summary>
        EQChannelParams param_eq;

        enum SpeakerQCTest {
            MuteOutput = 0, SendBackPanelVolume, GetBackPanelSh, SetBackPanelShLP, SetBackPanelShHP, SendGenerate, 
            SendGenerate_EndLoop, UnMuteOutput,
            EndSuccess, NumState
        }

        public StateMachine_SpeakerQCTest(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode) {
        }
        
        public ErrorLog Init(int iCh, bool _bTestLED, Window hWnd, StateMachineReturnState _state) {

            ErrorLog err = ErrorLog.SUCCESS;
            Init(hWnd, _state, 18000);
            ref_ch = iCh;
            bTestLED = _bTestLED;
            idx_ch = idx_lv = 0;
            param_eq = null;
            // A negative ref_ch starts at SendGenerate, so MuteOutput, the back-panel states and
            // the EQ states never run, and UnMuteOutput sends the mutes instead.
            if(ref_ch < 0) state = (int)SpeakerQCTest.SendGenerate;
            Process();
            return err;
        }

        /// <summary>
        /// State changes in this method happen either through GoToNextStep or, in
        /// SendGenerate_EndLoop and nowhere else, by setting state and calling Process again.
        /// </summary>
        public override void Process(byte[] rcvd = null, int len = 0) {
            SpeakerQCTest tmp_state = (SpeakerQCTest)state;
            switch (tmp_state) {
                case SpeakerQCTest.MuteOutput:
                    // Mutes every output except ref_ch among those the model uses. For example, an
                    // MK7_4 model with ref_ch 1 gets {true, false, true, true}. Models not named
                    // in these branches send an all-false array.
                    bool[] isMuted = new bool[device.NumModOut];
                    if(device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_2A || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_2D) {
                        isMuted[0] = ref_ch != 0;
                        isMuted[1] = ref_ch != 1;
                        isMuted[2] = true;
                        isMuted[3] = true;
                    } else if(device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_4D || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_4A || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_4S) {
                        isMuted[0] = ref_ch != 0;
                        isMuted[1] = ref_ch != 1;
                        isMuted[2] = ref_ch != 2;
                        isMuted[3] = true;
                    } else if(device.HEDDdevModel == SOLNEREXModel.Type40) {
                        isMuted[0] = ref_ch != 0;
                        isMuted[1] = true;
                        isMuted[2] = true;
                        isMuted[3] = true;
                    } else if(device.HEDDdevModel == SOLNEREXModel.Type20 || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_6C || device.HEDDdevModel == SOLNEREXModel.Type40) {
                        isMuted[0] = ref_ch != 0;
                        isMuted[1] = true;
                        isMuted[2] = true;
                    }
                    byte[] payload = null;
                    int offset = 0, count = 0;
                    PayloadVerMan ver = PayloadVerMan.Standard;
                    MsgFactory.Create_SendPinMute(device.Protocol, device.FWRevision, device.count_msg, 0, 1, isMuted, ref payload, ref offset, ref count, ref ver);
                    nucore.EnqueueMsg(device, opcode, ver, payload, offset, count, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, nucore.CurrLiveMem, DevicePauseStreaming.Nope, 5000);
                    break;

                case SpeakerQCTest.SendBackPanelVolume:
                    // Sets entry 5 of the control-board positions to 12 and sends all current
                    // positions to the device.
                    device.extHWctr.curr_pos[5] = 12;
                    byte[] payload3 = null;
                    int pay3_offset, pay3_count;
                    MsgFactory.Create_SendCurrSelHWPreset(device.Protocol, device.extHWctr.curr_pos, false, true, out payload3, out pay3_offset, out pay3_count);
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, payload3, pay3_offset, pay3_count, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, 5000);
                    break;

                case SpeakerQCTest.GetBackPanelSh:
                    // Resets idx_ch to 0, so the EQ states act on channel 0 and the generate loop
                    // starts from the first pin.
                    idx_ch = 0;
                    byte[] paydata2;
                    int payloadOffset2, payloadCount2;
                    PayloadVerMan payloadVersion2;
                    MsgFactory.Create_GetEQParams(device.FWRevision, device.count_msg, ApplicationTab.eqout1, false, idx_lv, idx_ch, out paydata2, out payloadOffset2, out payloadCount2, out payloadVersion2);
                    nucore.EnqueueMsg(device, opcode, payloadVersion2, paydata2, payloadOffset2, payloadCount2, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1);
                    break;

                case SpeakerQCTest.SetBackPanelShLP:
                    param_eq = device.GetCurrentParams(idx_lv, idx_ch, ApplicationTab.eqout1) as EQChannelParams;
                    EQChannelParams param_out = null;
                    bool bBypass = false;
                    // Parses the reply passed to this call in rcvd and len into param_eq, for
                    // channel idx_ch and live memory idx_lv.
                    MsgParser.Parse_GetEQParams(device.FWRevision, idx_lv, idx_ch, device.GetSampleRate(FSSRGet.RealVal), rcvd, len, ref param_eq, ref param_out, ref bBypass);
                    // Only a non-zero first PEQ band is changed: its gain becomes 0, and a filter
                    // message selecting just that band and channel idx_ch is sent. A band already
                    // at 0 sends nothing and the machine moves on.
                    if(param_eq.peq5[0].gain != 0) {
                        param_eq.peq5[0].gain = 0;
                        bool[] isChSelected = new bool[device.NumModIn];
                        isChSelected[idx_ch] = true;
                        bool[] isBandSelected = new bool[CommonDef.NUMBAND_EQDSP];
                        isBandSelected[0] = true;
                        byte[] payload5;
                        int offset5, count3;
                        MsgFactory.Create_SendMultiEQFilter(device.Protocol, device.FWRevision, isChSelected, isChSelected.Length, isBandSelected, CommonDef.NUMBAND_EQDSP, ApplicationTab.eqout1, param_eq.curr_eq, param_eq, out payload5, out offset5, out count3);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, payload5, offset5, count3, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, -1);
                    } else {
                        GoToNextStep();
                    }
                    break;

                case SpeakerQCTest.SetBackPanelShHP:
                    // Same as the previous state for the last PEQ band, index NUMBAND_PEQ5 - 1,
                    // working on the param_eq parsed there.
                    if(param_eq.peq5[CommonDef.NUMBAND_PEQ5 - 1].gain != 0) {
                        param_eq.peq5[CommonDef.NUMBAND_PEQ5 - 1].gain = 0;
                        bool[] isChSelected = new bool[device.NumModIn];
                        isChSelected[idx_ch] = true;
                        bool[] isBandSelected = new bool[CommonDef.NUMBAND_EQDSP];
                        isBandSelected[CommonDef.NUMBAND_PEQ5 - 1] = true;
                        byte[] payload5;
                        int offset5, count3;
                        MsgFactory.Create_SendMultiEQFilter(device.Protocol, device.FWRevision, isChSelected, isChSelected.Length, isBandSelected, CommonDef.NUMBAND_EQDSP, ApplicationTab.eqout1, param_eq.curr_eq, param_eq, out payload5, out offset5, out count3);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, payload5, offset5, count3, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, -1);
                    } else {
                        GoToNextStep();
                    }
                    break;

                case SpeakerQCTest.SendGenerate:
                    // Splits the pin index into a module and a channel within it. If NUMCHDSP_MAX
                    // were 4, idx_ch 5 would give mod_id 1 and ch_id 1.
                    int mod_id = idx_ch / CommonDef.NUMCHDSP_MAX, ch_id = idx_ch % CommonDef.NUMCHDSP_MAX;
                    GenerateParams gp = new GenerateParams(device.NumPinIn);
                    gp.type = GenerateType.PinkNoise;
                    gp.gain = -20;
                    // Codec sources for the negative-ref_ch run, the test signal otherwise; only
                    // the first four source entries are set.
                    if(ref_ch < 0) {
                        gp.typech[0] = GenerateChannelType.Codec;
                        gp.typech[1] = GenerateChannelType.Codec;
                        gp.typech[2] = GenerateChannelType.Codec;
                        gp.typech[3] = GenerateChannelType.Codec;
                    } else {
                        gp.typech[0] = GenerateChannelType.TestSign;
                        gp.typech[1] = GenerateChannelType.TestSign;
                        gp.typech[2] = GenerateChannelType.TestSign;
                        gp.typech[3] = GenerateChannelType.TestSign;
                    }
                    byte[] payload4;
                    int payloadOffset4, payloadCount4;
                    MsgFactory.Create_SendGenerateParams(device.Protocol, device.FWRevision, device.count_msg, 0, ch_id, idx_ch, gp, 0, false, device.GetSampleRate(FSSRGet.RealVal), out payload4, out payloadOffset4, out payloadCount4);
                    // idx_pg is 0 for the first pin, whose mod_id is always 0, and -1 for every
                    // later pin; it goes to EnqueueMsg with the message.
                    idx_pg = (idx_ch == 0) ? mod_id : -1;
                    nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, payload4, payloadOffset4, payloadCount4, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), idx_pg, -1, DevicePauseStreaming.Nope, 5000);
                    break;

                case SpeakerQCTest.SendGenerate_EndLoop:
                    idx_ch++;
                    // Loops back to SendGenerate once per input pin. With NumPinIn of 4, messages
                    // go out for idx_ch 0 to 3, and the fourth pass here moves on.
                    if(idx_ch < device.NumPinIn) {
                        state = (int)SpeakerQCTest.SendGenerate;
                        Process();
                    } else {
                        GoToNextStep();
                    }
                    break;

                case SpeakerQCTest.UnMuteOutput:
                    // Only the codec-source run sends mutes here, opening the outputs the model
                    // uses (0 and 1 on MK7_2 models, 0 to 2 on MK7_4 ones). With a channel under
                    // test, the mutes set in MuteOutput stay as they are.
                    if(ref_ch < 0) {
                        bool[] isMuted_ = new bool[device.NumModOut];
                        if(device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_2A || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_2D) {
                            isMuted_[0] = false;
                            isMuted_[1] = false;
                            isMuted_[2] = true;
                            isMuted_[3] = true;
                        } else if(device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_4D || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_4A || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_4S) {
                            isMuted_[0] = false;
                            isMuted_[1] = false;
                            isMuted_[2] = false;
                            isMuted_[3] = true;
                        } else if(device.HEDDdevModel == SOLNEREXModel.Type40) {
                            isMuted_[0] = false;
                            isMuted_[1] = true;
                            isMuted_[2] = true;
                            isMuted_[3] = true;
                        } else if(device.HEDDdevModel == SOLNEREXModel.Type20 || device.HEDDdevModel == SOLNEREXModel.SOLNEREX_MK7_6C) {
                            isMuted_[0] = false;
                            isMuted_[1] = false;
                            isMuted_[2] = false;
                        }
                        byte[] payload2 = null;
                        int offset2 = 0, count2 = 0;
                        PayloadVerMan ver2 = PayloadVerMan.Standard;
                        MsgFactory.Create_SendPinMute(device.Protocol, device.FWRevision, device.count_msg, 0, 1, isMuted_, ref payload2, ref offset2, ref count2, ref ver2);
                        nucore.EnqueueMsg(device, opcode, ver2, payload2, offset2, count2, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, nucore.CurrLiveMem, DevicePauseStreaming.Nope, 5000);
                    } else {
                        GoToNextStep();
                    }
                    break;

                case SpeakerQCTest.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err) {
            // Closes the machine through the base End before any LED test starts; the return is
            // SUCCESS whatever err was.
            base.End(err);
            // the LED test returns here once (state 8 ends again): it is started only the first time
            if(bTestLED) { bTestLED = false; device.StateMachine_ManProductTest_Init(ManTestType.LED, null, null, ref_hWnd, opcode, 8); }
            return ErrorLog.SUCCESS;
        }
    }
}
