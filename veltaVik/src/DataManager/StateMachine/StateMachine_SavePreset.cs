/*
 * Saves a live memory of the device into one of its hardware preset slots. If a label was given,
 * it then sends that slot's label and id. Init stores the arguments and calls Process, which acts
 * on the current state value kept by the base class. SendSave queues the save request. ReturnSave
 * marks the slot as used in the local preset_info. SendInfo sends the preset info or skips it.
 * EndSuccess closes the machine through End.
 */
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    /// <summary>
    /// Stores a live memory of the device in one of its hardware presets, then, with a label, the
    /// preset's name and id.
    /// </summary>
    public class StateMachine_SavePreset : StateMachineManager
    {
        private enum SavePreset
        {
            SendSave,
            ReturnSave,
            SendInfo,
            EndSuccess,
            NumState
        }

        /// <summary>
        /// Live memory to save from; SendSave passes it to the save request.
        /// </summary>
        private int lv;
        /// <summary>
        /// Zero-based preset slot. It indexes preset_info directly, and the info message gets it
        /// one-based.
        /// </summary>
        private int pr;
        /// <summary>
        /// Optional new id for the slot; it is applied only when a label is also given.
        /// </summary>
        private uint? ID;
        private string label;

        public StateMachine_SavePreset(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        /// <summary>
        /// The fields are assigned after the base Init and before Process, because the SendSave
        /// step reads lv and pr immediately. The method always returns SUCCESS; the outcome of the
        /// exchange is reported later through End.
        /// </summary>
        public ErrorLog Init(int _lv, int _pr, uint? _ID, string _label, StateMachineReturnState _state)
        {
            Init(null, _state, 30000);
            lv = _lv;
            pr = _pr;
            ID = _ID;
            label = _label;
            Process();
            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((SavePreset)state)
            {
                case SavePreset.SendSave:
                    {
                        byte[] msg = null;
                        int len_send = 0, len_rcvd = 0;
                        // Builds the save request for live memory lv into preset pr; the message
                        // and its send and receive lengths come back by ref.
                        MsgFactory.Create_SendLoadSavePreset(device.Protocol, device.FWRevision, false, lv, pr, false, ref msg, ref len_send, ref len_rcvd);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, len_send, len_rcvd, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, 30000);
                    }
                    break;

                case SavePreset.ReturnSave:
                    // The local slot is marked non-empty only when preset_info exists and pr is in
                    // range. Otherwise the step still advances without touching it.
                    if (device.devinfo.preset_info != null && pr >= 0 && pr < device.devinfo.preset_info.Length)
                        device.devinfo.preset_info[pr].bEmpty = false;
                    GoToNextStep();
                    break;

                case SavePreset.SendInfo:
                    // Without a label, or with no valid slot, no info message is sent and the
                    // machine moves straight on, so ID is ignored in that case.
                    if (label == null || device.devinfo.preset_info == null || pr < 0 || pr >= device.devinfo.preset_info.Length)
                    {
                        GoToNextStep();
                        break;
                    }
                    {
                        // The label is stored cut to CommonDef.DSPNAME_MAXLEN characters. A label
                        // longer than that keeps only its first DSPNAME_MAXLEN characters.
                        device.devinfo.preset_info[pr].label = (label.Length > CommonDef.DSPNAME_MAXLEN) ? label.Substring(0, CommonDef.DSPNAME_MAXLEN) : label;
                        // A null ID leaves the id already held in preset_info unchanged.
                        if (ID != null)
                            device.devinfo.preset_info[pr].id = ID.Value;
                        byte[] msg; int len_send, len_rcvd;
                        // The slot number goes out one-based: pr = 0 is sent as preset 1. The
                        // local preset_info entry, just updated, supplies the content.
                        MsgFactory.Create_SendPresetInfo(device.Protocol, pr + 1, device.devinfo.preset_info[pr], out msg, out len_send, out len_rcvd);
                        // Unlike the save request, this message is queued with
                        // PayloadVerMan.wMsgID and the default optional arguments.
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.wMsgID, msg, len_send, len_rcvd, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg));
                    }
                    break;

                case SavePreset.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }
    }
}
