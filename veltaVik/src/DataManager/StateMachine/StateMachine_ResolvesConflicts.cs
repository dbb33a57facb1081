/*
 * assigns new bus IDs, one device at a time, to devices marked inconsistent on ID. Init collects
 * the IDs of real devices into IDvect, then Process walks devices_list: for each such device it
 * searches upward from the device's own ID for one not in IDvect, asks for the device name by
 * broadcast, sends the serial, new ID and name, and records the new ID so later devices avoid it.
 * End restarts the whole run while conflicts remain after a success, and otherwise goes on to the
 * discovery follow-up when a configuration choice was given.
 */
using System;
using System.Linq;
using Shared;
using CommonDefLibrary;
using NUCoreCommunication;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_ResolvesConflicts: StateMachineManager
    {
        enum ResolvesConflictsState
        {
            InitDeviceLoop, 
            FirstEntryDevLoop, 
            ReqDeviceName,
            ReturnDeviceName,
            SendDeviceID,
            ReturnID,
            EndDeviceLoop,
            EndSuccess,
            NumState
        }

        private DeviceParams curr_dev;
        /// <summary>
        /// number of IDs held in IDvect, and the index where the next taken ID is stored.
        /// </summary>
        private int count_id;
        private int[] IDvect;
        /// <summary>
        /// index into devices_list of the device being handled.
        /// </summary>
        private int idx_dev;

        /// <summary>
        /// candidate ID for the current device; -1 means its search has not started.
        /// </summary>
        private int newID;
        /// <summary>
        /// passed on to DiscoveryDevice_UpdateList_Part2 when the run ends; null skips that call,
        /// and a rerun from End keeps the same value.
        /// </summary>
        private bool? bDoInitConfig;

        public StateMachine_ResolvesConflicts(NUCoreApp obj, uint _opcode)
            : base(obj, null, _opcode)
        {

        }

        public ErrorLog Init(bool? _bDoInitConfig, StateMachineReturnState _state )
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            bDoInitConfig = _bDoInitConfig;

            // with no devices the machine never starts, so End and its discovery follow-up don't
            // run.
            if (nucore.devices_list.Count == 0)
                return ret;

            Init(null, _state, 21000);

            curr_dev = null;
            count_id = 0;
            newID = 0;
            idx_dev = 0;
            // 254 slots, one for each ID from 1 to 254; only the IDs of real devices count as
            // taken at the start.
            IDvect = new int[254];
            foreach (DeviceParams dev in nucore.devices_list)
            {
                if (dev.IsReal)
                {
                    IDvect[count_id] = dev.IDaddr;
                    count_id++;
                }
            }

            Process();

            return ret;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            ResolvesConflictsState now = (ResolvesConflictsState)state;
            switch (now)
            {
                case ResolvesConflictsState.InitDeviceLoop:
                    // -1 makes the first device start its search from its own ID.
                    newID = -1;
                    idx_dev = 0;
                    GoToNextStep();
                    break;

                case ResolvesConflictsState.FirstEntryDevLoop:
                    ResolvesConflictsState next_state = ResolvesConflictsState.EndDeviceLoop;
                    curr_dev = nucore.devices_list[idx_dev];
                    if (curr_dev != null)
                    {
                        if (curr_dev.Gender == DeviceGender.Inconsistent && curr_dev.Inconsistent == InconsistentState.ID)
                        {
                            // the search starts at the device's own ID, clamped into 1..254.
                            if (newID == -1)
                            {
                                newID = curr_dev.IDaddr;
                                if (newID > 254)
                                    newID = 254;
                                if ((int)newID < 1)
                                    newID = 1;
                            }
                            bool checkID = NUCoreCommClass.FindDataInVect_wrapper(newID, IDvect, count_id);
                            // once 254 IDs are recorded the device is left as it is, and the loop
                            // moves on.
                            if (count_id < 254)
                            {
                                if (checkID)
                                {
                                    // a taken ID moves up by one, wrapping from 254 to 1, and the
                                    // state is entered again to test it; for example, own ID 5
                                    // with 5 and 6 taken tries 5, then 6, and settles on 7.
                                    newID++;
                                    if (newID > 254)
                                        newID = 1;
                                    if ((int)newID < 1)
                                        newID = 1;

                                    next_state = ResolvesConflictsState.FirstEntryDevLoop;
                                }
                                else
                                {
                                    if (count_id < 254)
                                    {
                                        // if the free ID found is the device's own, nothing is
                                        // sent and the ID is only recorded.
                                        if (newID != curr_dev.IDaddr)
                                            next_state = ResolvesConflictsState.ReqDeviceName;
                                        else
                                        {
                                            next_state = ResolvesConflictsState.ReturnID;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    state = (int)next_state;
                    Process();
                    break;
                case ResolvesConflictsState.ReqDeviceName:
                    if (curr_dev != null)
                    {
                        byte[] payload = null;
                        int len_payload = 0;
                        int idx_payload = 0;
                        MsgFactory.Create_GetDeviceNameAndID(ref payload, ref len_payload, ref idx_payload);
                        // the name request is sent to the broadcast address rather than to the
                        // device's ID.
                        nucore.EnqueueMsg(curr_dev, opcode, PayloadVerMan.Standard,
                        payload, len_payload, idx_payload,
                         CommonDef.DEV_BROADCAST_ADDRESS,
                         new AsyncModeMan(false, curr_dev.devinfo.async.bMultiPkg, false),-1,-1,DevicePauseStreaming.Nope, 10000);
                    }
                    else
                        GoToNextStep();
                    break;

                case ResolvesConflictsState.ReturnDeviceName:
                    if (curr_dev != null)
                    {
                        // the parsed name is the one SendDeviceID sends back with the new ID.
                        MsgParser.Parse_GetDeviceNameAndID(rcvd, len, curr_dev.devinfo);
                    }
                    GoToNextStep();
                    break;

                case ResolvesConflictsState.SendDeviceID:
                    if (curr_dev != null)
                    {
                        byte[] payload = null;
                        int len_payload = 0;
                        int idx_payload = 0;
                        // the message carries the protocol, serial, new ID and the name read in
                        // ReturnDeviceName, and it is addressed to the device's old ID.
                        MsgFactory.Create_SendBoardIDName(curr_dev.Protocol, curr_dev.SN, newID,
                            curr_dev.devinfo.Name.ToCharArray(), ref payload, ref len_payload, ref idx_payload);
                        nucore.EnqueueMsg(curr_dev, opcode, PayloadVerMan.Standard,
                           payload, len_payload, idx_payload,
                            curr_dev.IDaddr,
                            new AsyncModeMan(curr_dev.devinfo.async.bAllMsg, curr_dev.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                    }
                    else
                        GoToNextStep();
                    break;

                case ResolvesConflictsState.ReturnID:
                    // the new ID is recorded as taken before the device is updated, so later
                    // devices in the list search around it.
                    IDvect[count_id] = newID;
                    count_id++;
                    if (curr_dev != null)
                    {
                        curr_dev.devinfo.comm_info.ID = newID;
                        curr_dev.devinfo.Gender = DeviceGender.Real;
                        curr_dev.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    }
                    GoToNextStep();
                    break;
                case ResolvesConflictsState.EndDeviceLoop:
                    idx_dev++;
                    // newID is reset so the next device starts its search from its own ID.
                    newID = -1;
                    if (idx_dev >= nucore.devices_list.Count)
                        End(ErrorLog.SUCCESS);
                    else
                    {
                        state = (int)ResolvesConflictsState.FirstEntryDevLoop;
                        Process();
                    }
                    break;

            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            // a rerun passes bDoInitConfig unchanged and a new return state of 0, 0 instead of the
            // caller's; the discovery follow-up runs only when there is no rerun.
            base.End(err);
            // a device identified while the machine ran may share a bus ID still: the machine runs once more
            if (err == ErrorLog.SUCCESS && nucore.MarkConflicts(null, ulong.MaxValue))
                Init(bDoInitConfig, new StateMachineReturnState(0, 0));
            else if (bDoInitConfig != null)
                nucore.DiscoveryDevice_UpdateList_Part2(bDoInitConfig.Value);
            return ErrorLog.SUCCESS;
        }
    }
}
