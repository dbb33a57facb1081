/*
 * Runs four passes over nucore.devices_list, each acting only on real devices. Pass one marks each
 * device unfinalized and starts sending all its parameters. Pass two finds a device whose first
 * group on live memory 0, module 0 is labeled VCB_DefGrp and is also another device's first group,
 * and removes the device from that group. Pass three creates and assigns a default group for each
 * device whose first group lacks that label. Pass four refreshes the device list, ends config
 * initialization and starts a sync-and-upload for each device. idx_dev is the shared cursor, reset
 * to 0 after each pass.
 */
using System;
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    // when the 'device' info is receied from all of the sp2 modules, execute this state machine.
    public class StateMachine_DevOpAfterInitInfo : StateMachineManager
    {
        /// <summary>
        /// Loop cursor shared by all four passes; the end state of each pass resets it to 0 before
        /// moving on.
        /// </summary>
        int idx_dev = 0;
        /// <summary>
        /// Device the current step works on. RemoveDefaultGroup and CreateDefaultGroup use the
        /// value set by the state before them rather than reading the list again.
        /// </summary>
        DeviceParams curr_dev = null;
        /// <summary>
        /// ID of the shared default group found in the verify pass, or -1. It is set only when a
        /// match is found and reset only by Init.
        /// </summary>
        int gr_todelete = -1;

        private enum CreateDefaultGroup
        {
            SendModifyParams = 0,
            SendModifyParams_EndLoop,

            InitVerifyLoop,
            RemoveDefaultGroup,
            VerifyLoop_End,

            InitCreateLoop,
            CreateDefaultGroup,
            CreateDefaultGroup_Return,
            CreateLoop_End,

            CheckConfig_onDB_PreOp,
            CheckConfig_onDB_InitLoop,
            CheckConfig_onDB_EndLoop,

            EndSuccess,
            NumState
        }

        public StateMachine_DevOpAfterInitInfo(NUCoreApp obj, UInt32 _opcode)
            : base(obj, null, _opcode)
        {
        }

        public ErrorLog Init(StateMachineReturnState _state)
        {
            // The machine starts only if at least one real device exists. Otherwise nothing is
            // sent, End is never called, and UpdateAllMiniEQ_Patch does not run.
            bool bHWdevice = false;
            foreach (DeviceParams device_item in nucore.devices_list)
            {
                if (device_item.IsReal)
                {
                    bHWdevice = true;
                    break;
                }
            }

            if (bHWdevice)
            {
                this.Init(null, _state, 146000);

                this.idx_dev = 0; // loop_var 
                this.gr_todelete = -1;

                this.Process();
            }

            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            CreateDefaultGroup state = (CreateDefaultGroup)this.state;

            switch (state)
            {
                case CreateDefaultGroup.SendModifyParams:
                    curr_dev = nucore.devices_list[idx_dev];
                    if (curr_dev.IsReal)
                    {
                        // The device is marked unfinalized before its full parameter send starts.
                        // Unlike the non-real branch below, this branch does not advance the
                        // state.
                        curr_dev.SetUnfinalized(true);
                        curr_dev.StateMachine_SendAllParams_Init(false, this.opcode, 1, curr_dev);
                        break;
                    }

                    GoToNextStep();
                    break;
                case CreateDefaultGroup.SendModifyParams_EndLoop:
                    idx_dev++;
                    if (idx_dev < nucore.devices_list.Count)
                    {
                        this.state = (int)CreateDefaultGroup.SendModifyParams;
                        Process();
                        return;
                    }

                    // -- Reset index
                    idx_dev = 0;
                    this.GoToNextStep();
                    break;

                case CreateDefaultGroup.InitVerifyLoop:

                    curr_dev = nucore.devices_list[idx_dev];

                    bool foundACdefGrp = false;
                    if (curr_dev.IsReal)
                    {
                        // idx_lv and idx_ch belong to the base class and are pinned to 0 here, so
                        // only live memory 0, module 0 is inspected; its first listed group is the
                        // candidate default group.
                        idx_lv = 0;
                        idx_ch = 0;
                        int idx_gr = curr_dev.GetGroupList(idx_lv, 0)[0];

                        bool bFoundDefGrp = false;
                        foreach (GroupParams groupitem in nucore.GroupsList)
                        {
                            if (idx_gr == groupitem.ID)
                            {
                                if (groupitem.label == "VCB_DefGrp")
                                {
                                    bFoundDefGrp = true;
                                    break;
                                }
                            }
                        }

                        // Sharing is tested only for a group with the default label. The SN
                        // comparison skips the device itself, so a match means a different device
                        // has the same first group, e.g. two devices both starting with group 5
                        // labeled VCB_DefGrp.
                        if (bFoundDefGrp)
                        {
                            // compare other device
                            foreach (DeviceParams devicelistInfo in nucore.devices_list)
                            {
                                if (curr_dev.SN == devicelistInfo.SN)
                                    continue;

                                int idx_gr2 = devicelistInfo.GetGroupList(idx_lv, 0)[0];
                                if (idx_gr == idx_gr2)
                                {
                                    gr_todelete = idx_gr;
                                    foundACdefGrp = true;
                                    break;
                                }
                            }
                        }
                    }

                    // check restored group.
                    if (foundACdefGrp)
                    {
                        GoToNextStep();
                        break;
                    }

                    // No shared default group was found, so the remove step is skipped by jumping
                    // straight to VerifyLoop_End and re-entering Process.
                    this.state = (int)CreateDefaultGroup.VerifyLoop_End;
                    Process();
                    break;
                case CreateDefaultGroup.RemoveDefaultGroup:

                    // remove module in the found ACdefGrp
                    curr_dev.RemoveModuleFromGroup(idx_lv, idx_ch, gr_todelete, false);
                    // The removal is first made locally; then the group settings for that live
                    // memory and module are sent to the device under this opcode. The state is not
                    // advanced here.
                    curr_dev.DevMsg_SendGroupSettings(idx_lv, idx_lv, idx_ch, null, this.opcode);
                    break;
                case CreateDefaultGroup.VerifyLoop_End:
                    idx_dev++;
                    if (idx_dev < nucore.devices_list.Count)
                    {
                        this.state = (int)CreateDefaultGroup.InitVerifyLoop;
                        Process();
                        return;
                    }

                    // -- Reset index
                    idx_dev = 0;
                    this.GoToNextStep();
                    break;
                case CreateDefaultGroup.InitCreateLoop:
                    curr_dev = nucore.devices_list[idx_dev];

                    {
                        bool bCreateDefGrp = false;
                        if (curr_dev.IsReal)
                        {
                            bool bFoundDefGrp = false;
                            idx_lv = 0;
                            idx_ch = 0;
                            int idx_gr = curr_dev.GetGroupList(idx_lv, 0)[0];
                            foreach (GroupParams grouplistInfo in nucore.GroupsList)
                            {
                                // Uses the same first-group lookup as the verify pass but without
                                // the sharing test: any real device whose first group is not
                                // labeled VCB_DefGrp gets a new one.
                                if (idx_gr == grouplistInfo.ID && grouplistInfo.label == "VCB_DefGrp")
                                {
                                    bFoundDefGrp = true;
                                    break;
                                }
                            }

                            bCreateDefGrp = !bFoundDefGrp;
                        }

                        if (bCreateDefGrp)
                        {
                            GoToNextStep();
                            break;
                        }
                    }

                    this.state = (int)CreateDefaultGroup.CreateLoop_End;
                    Process();
                    break;
                case CreateDefaultGroup.CreateDefaultGroup:
                    {
                        idx_ch = 0;
                        // Starts as GROUPLISTFULL, so both a -1 from CreateDefaultGroup and an ID
                        // that is not in GroupsList count as failure and skip the device.
                        ErrorLog ret = ErrorLog.GROUPLISTFULL;

                        // -- Display wait
                        curr_dev.waitbar.StartWaitBar();

                        // On success the device is added to the new group in nucore, and then
                        // SetModuleOnGroup is called with the matching GroupParams for live memory
                        // idx_lv and module 0.
                        int idx_gr = nucore.CreateDefaultGroup();
                        if (idx_gr != -1)
                        {
                            nucore.AddCurrModuleOnGroup(curr_dev, 0, idx_gr, false);
                            foreach (GroupParams grouplistInfo in nucore.GroupsList)
                            {
                                if (grouplistInfo.ID == idx_gr)
                                {
                                    ret = curr_dev.SetModuleOnGroup(idx_lv, idx_ch, grouplistInfo, this.opcode, 7);

                                    break;
                                }
                            }
                        }

                        // On failure the loop moves to the next device through CreateLoop_End,
                        // which also stops the wait bar started above. On success the case breaks
                        // without advancing.
                        if (ret != ErrorLog.SUCCESS)
                        {
                            this.state = (int)CreateDefaultGroup.CreateLoop_End;
                            Process();
                            break;
                        }
                    }
                    break;
                case CreateDefaultGroup.CreateDefaultGroup_Return:
                    GoToNextStep();
                    break;
                case CreateDefaultGroup.CreateLoop_End:

                    // -- To stop wait bar
                    if (curr_dev != null)
                        curr_dev.waitbar.StopWaitBar();

                    // Reached both after a created group and after a skipped device, so this is
                    // the single advance point of the create pass; the wait bar is stopped even
                    // for devices that never started it.
                    idx_dev++;
                    if (idx_dev < nucore.devices_list.Count)
                    {
                        this.state = (int)CreateDefaultGroup.InitCreateLoop;
                        Process();
                        break;
                    }

                    // -- Reset index
                    idx_dev = 0;
                    GoToNextStep();
                    break;

                case CreateDefaultGroup.CheckConfig_onDB_PreOp:

                    // Runs once, between the create pass and the per-device sync pass, after all
                    // group changes have been made.
                    nucore.MainWin.UpdateDeviceList();

                    nucore.InitDevicesConfig_Ended();

                    GoToNextStep();
                    break;
                case CreateDefaultGroup.CheckConfig_onDB_InitLoop:

                    curr_dev = nucore.devices_list[idx_dev];
                    if (curr_dev != null && curr_dev.IsReal)
                    {
                        // The sync-and-upload is only started; the loop moves on at once without
                        // waiting for it. Null and non-real entries are passed over.
                        curr_dev.StateMachine_SyncAndUpload_Init(0, 0, null);
                    }

                    GoToNextStep();
                    break;
                case CreateDefaultGroup.CheckConfig_onDB_EndLoop:

                    idx_dev++;
                    if (idx_dev < nucore.devices_list.Count)
                    {
                        this.state = (int)CreateDefaultGroup.CheckConfig_onDB_InitLoop;
                        Process();
                        break;
                    }

                    // -- Reset index
                    idx_dev = 0;
                    GoToNextStep();
                    break;

                case CreateDefaultGroup.EndSuccess:
                    this.End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);

            // Runs after the base End and is reached only when Init actually started the machine.
            nucore.MainWin.UpdateAllMiniEQ_Patch();

            return ErrorLog.SUCCESS;
        }
    }
}
