/*
 * Sends a device's group configuration, for one live memory or for all of them, as a queued
 * sequence of messages. For each non-empty live memory it selects that memory on the device and
 * sends the group list of one module input or of every module input. Then, for one group or every
 * group in the chosen list that is assigned to a module in range, it sends the label, enable
 * settings, delay, gain and PEQ bands. idx_lv, idx_ch, idx_gr and idx_iBand are the nested loop
 * cursors, and init_data holds the ranges fixed by Init. Keep-alive is disabled for the run and
 * restored by End only on success.
 */
using System;
using CommonDefLibrary;
using Shared;
using System.Collections.Generic;

namespace veltaVik.DataManager.StateMachine
{
    class StateMachine_SendGroupData : StateMachineManager
    {
        private enum SendGroupsData
        {
            InitLoopLv = 0,
            FirstEntryLoopLv,
            InitLoop_InModule,
            SendGroupData,
            EndLoop_InModule,
            InitLoop_Group,
            FirstEntry_Group,
            SendLabel,
            SendEnable,
            SendDelay,
            SendGain,
            SendPEQ,
            SendPEQ_Return,
            EndLoop_Group,
            EndLoopLv,
            EndSuccess,
            NumState
        }

        /// <summary>
        /// Init's arguments for one run. startLive and stopLive form the half-open live memory
        /// range derived from swlv. idx_group and idx_mod use -1 to mean every group or every
        /// module input. bSysGroupList records that GroupsList is nucore's own list.
        /// </summary>
        public class InitData
        {
            public int swlv;
            public int dsplv;
            public int startLive;
            public int stopLive;
            public int idx_group;
            public int idx_mod;
            public List<GroupParams> GroupsList;
            public bool bSysGroupList;
        }

        private InitData init_data = new InitData();

        /// <summary>
        /// Holds what DisableKeepAlive(true, ...) returned in Init. End calls
        /// DisableKeepAlive(false, ...) only when this is true and the run succeeded.
        /// </summary>
        private bool bRestartKeepAlive = false;

        /// <summary>
        /// Settings of the current group for the current live memory. SendEnable sets it and
        /// SendDelay, SendGain and SendPEQ read it, so those states rely on SendEnable running
        /// first for the same group.
        /// </summary>
        private GroupPresetParams curr_params = null;

        /// <summary>
        /// PEQ band cursor, reset to 0 in EndLoop_Group so each group starts at band 0.
        /// </summary>
        private int idx_iBand = 0;
        /// <summary>
        /// Position in init_data.GroupsList, not a group ID.
        /// </summary>
        private int idx_gr = 0;

        public StateMachine_SendGroupData(NUCoreApp obj, DeviceParams dev, UInt32 _opcode)
            : base(obj, dev, _opcode) { }

        public ErrorLog Init(int swlv,
                            int dsplv,
                            int idx_mod,
                            int idx_group,
                            List<GroupParams> group_list,
                            StateMachineReturnState _state)
        {
            // Virtual and admin devices get nothing: success is returned without starting the
            // machine or calling End.
            if (device.IsVirtual_or_Admin)
                return ErrorLog.SUCCESS;

            this.Init(null, _state, 32000);

            idx_iBand = 0;
            idx_gr = 0;

            init_data = new InitData();
            init_data.swlv = swlv;
            init_data.dsplv = dsplv;

            // Example: swlv -1 on a device with NumLiveMem 4 gives live memories 0 to 3, while
            // swlv 2 gives only memory 2.
            if (swlv == -1)
            {
                init_data.startLive = 0;
                init_data.stopLive = device.NumLiveMem;
            }
            else
            {
                init_data.startLive = swlv;
                init_data.stopLive = swlv + 1;
            }

            init_data.idx_group = idx_group;
            init_data.idx_mod = idx_mod;

            // A null list means nucore.GroupsList is used. Only in that case are the bSync flags
            // of system groups updated at the end of each group.
            if (group_list == null)
            {
                init_data.bSysGroupList = true;
                init_data.GroupsList = nucore.GroupsList;
            }
            else
            {
                init_data.bSysGroupList = false;
                init_data.GroupsList = group_list;
            }

            // An empty group list sets the state to EndSuccess after the base Init, so the first
            // Process call ends at once and nothing is sent.
            if (init_data.GroupsList.Count == 0)
            {
                this.state = (int)SendGroupsData.EndSuccess;
            }
            else
            {
                // The wait bar is shown only when retstate.opcode is 0; End uses the same test to
                // stop it and to refresh the GUI.
                if (this.retstate.opcode == 0)
                    this.device.waitbar.StartWaitBar();
            }

            // Keep-alive is disabled before the first message is queued, even when the group list
            // is empty.
            bRestartKeepAlive = this.device.DisableKeepAlive(true, this.opcode);

            this.Process();

            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            SendGroupsData state = (SendGroupsData)this.state;
            switch (state)
            {
                case SendGroupsData.InitLoopLv:
                    idx_lv = init_data.startLive;

                    GoToNextStep();
                    break;
                case SendGroupsData.FirstEntryLoopLv:
                    // An empty live memory is skipped within the same call by jumping to
                    // EndLoopLv.
                    if (nucore.IsLiveMemEmpty(idx_lv))
                    {
                        this.state = (int)SendGroupsData.EndLoopLv;
                        Process();
                        return;
                    }

                    byte[] msg = null;
                    int msglen = 0;
                    int len_rcvd = 0;
                    // With dsplv -1 the device memory index follows the loop. Otherwise every
                    // iteration targets memory dsplv; for example, swlv -1 with dsplv 0 sends each
                    // live memory's groups while memory 0 is selected.
                    int index_mem = (init_data.dsplv == -1) ? idx_lv : init_data.dsplv;
                    MsgFactory.Create_SendCurrLiveMem( device.Protocol,
                                                       device.FWRevision, 
                                                       nucore.CurrLiveAudio,
                                                       index_mem,
                                                       ref msg,
                                                       ref msglen,
                                                       ref len_rcvd);

                    nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, msg, msglen, len_rcvd, this.device.IDaddr, new AsyncModeMan(this.device.devinfo.async.bAllMsg, this.device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope);
                    break;
                case SendGroupsData.InitLoop_InModule:
                    // With a fixed idx_mod, only that module input is handled; with -1 the loop
                    // starts at input 0.
                    idx_ch = (init_data.idx_mod == -1) ? 0 : init_data.idx_mod;

                    GoToNextStep();
                    break;
                case SendGroupsData.SendGroupData:
                    {
                        //p_arr: content object
                        object[] p_arr = new object[CommonDef.NUMDEVGROUP_MAX];

                        // Fills p_arr, sized to NUMDEVGROUP_MAX, with this live memory and module
                        // input's group entries, taken from init_data.GroupsList.
                        device.CreateGroupList(idx_lv, idx_ch, p_arr, init_data.GroupsList);

                        DevicePauseStreaming pause = DevicePauseStreaming.Nope;
                        if (device.FWType == FWType.FWDEMO_BD8_6CH)
                            pause = DevicePauseStreaming.Pause;

                        // The module index is split into a DSP index and a channel within that
                        // DSP. For example, with NUMCHDSP_MAX of 4, idx_ch 5 gives DSP 1 and
                        // channel 1. Only the DSP index goes to EnqueueMsg, and only the channel
                        // goes into the message.
                        int idx_ch2 = idx_ch / CommonDef.NUMCHDSP_MAX;
                        int idm = idx_ch % CommonDef.NUMCHDSP_MAX;

                        byte[] arr = null;
                        int len2 = 0;
                        int cnt2 = 0;
                        //GROUPLIST package 31:Actuator/Tweeter,32:HP/LF,27:Limiter,33:Down Limiter,34:Down HPF
                        MsgFactory.Create_SendGroupList(this.device.Protocol, idm, p_arr, ref arr, ref len2, ref cnt2);

                        this.nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, len2, cnt2, this.device.IDaddr, new AsyncModeMan(this.device.devinfo.async.bAllMsg, this.device.devinfo.async.bMultiPkg, false), idx_ch2, -1, pause);
                    }
                    break;
                case SendGroupsData.EndLoop_InModule:
                    idx_ch++;
                    // The module loop repeats only when every module input is being sent; with a
                    // fixed idx_mod, a single pass is made.
                    if ((idx_ch < device.NumModIn) && init_data.idx_mod == -1)
                    {
                        this.state = (int)SendGroupsData.SendGroupData;
                        Process();
                        return;
                    }

                    GoToNextStep();
                    break;
                case SendGroupsData.InitLoop_Group:
                    // With a fixed idx_group, idx_gr becomes that group's position in the list,
                    // found by ID. With -1 the loop starts at position 0.
                    if (init_data.idx_group == -1)
                    {
                        idx_gr = 0;
                    }
                    else
                    {
                        idx_gr = 0;
                        foreach (GroupParams grouplistInfo in init_data.GroupsList)
                        {
                            if (grouplistInfo.ID == init_data.idx_group)
                                break;

                            idx_gr++;
                        }
                    }

                    GoToNextStep();
                    break;
                case SendGroupsData.FirstEntry_Group:
                    // check the group is actived
                    {
                        // The modules checked match the module loop's range: all inputs, or only
                        // idx_mod.
                        int start_mod = 0;
                        int stop_mod = device.NumModIn;
                        if (init_data.idx_mod != -1)
                        {
                            start_mod = init_data.idx_mod;
                            stop_mod = init_data.idx_mod + 1;
                        }

                        bool bActived = false;
                        for (int i = start_mod; i < stop_mod; ++i)
                        {
                            int[] idxgroups = this.device.GetGroupList(idx_lv, i);
                            if (idxgroups != null)
                            {
                                for (int j = 0; j < idxgroups.Length; ++j)
                                {
                                    if (idxgroups[j] == init_data.GroupsList[idx_gr].ID)
                                    {
                                        bActived = true;
                                        break;
                                    }
                                }
                            }

                            if (bActived)
                                break;
                        }

                        // A group not assigned to any module in range gets no messages, but
                        // EndLoop_Group still runs for it, so a system group's bSync flag is set
                        // anyway.
                        if (!bActived)
                        {
                            this.state = (int)SendGroupsData.EndLoop_Group;
                            Process();
                            return;
                        }
                    }

                    GoToNextStep();
                    break;
                case SendGroupsData.SendLabel:
                    {
	                    byte[] arr = null;
	                    int len2 = 0;
	                    int cnt2 = 0;
                        // The label is sent with the group ID first, before the enable settings.
                        MsgFactory.Create_SendGroupLabel(this.device.Protocol, init_data.GroupsList[idx_gr].ID, init_data.GroupsList[idx_gr].label, out arr, out len2, out cnt2);

                        this.nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, len2, cnt2, this.device.IDaddr, new AsyncModeMan(this.device.devinfo.async.bAllMsg, this.device.devinfo.async.bMultiPkg, false));
                    }
                    break;
                case SendGroupsData.SendEnable:
	                {
                        // Taken from the group's entry for the current live memory and reused by
                        // the next three states.
                        curr_params = init_data.GroupsList[idx_gr].live[idx_lv];

	                    byte[] arr = null;
	                    int len2 = 0;
	                    int cnt2 = 0;
                        PayloadVerMan payload_ver = PayloadVerMan.Standard;

	                    // The factory chooses the payload version, and that version is passed on
	                    // to EnqueueMsg in place of Standard.
	                    MsgFactory.Create_SendGroupParamsEnable(device.Protocol, device.FWRevision, device.count_msg, false, init_data.GroupsList[idx_gr].ID, init_data.GroupsList[idx_gr].color, curr_params, out arr, out len2, out cnt2, out payload_ver);
                        nucore.EnqueueMsg(device, opcode, payload_ver, arr, len2, cnt2, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false));
                    }
                    break;
                case SendGroupsData.SendDelay:
                    {
                        byte[] arr = null;
                        int len2 = 0;
                        int cnt2 = 0;
                        // Uses the same factory as SendGain; the bool after the value is false
                        // here and true there. The delay time is sent as stored.
                        MsgFactory.Create_SendGroupGainDelay(this.device.Protocol, this.device.FWRevision, false, init_data.GroupsList[idx_gr].ID, curr_params.group_delay.delay_time, false, out arr, out len2, out cnt2);

                        this.nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, len2, cnt2, this.device.IDaddr, new AsyncModeMan(this.device.devinfo.async.bAllMsg, this.device.devinfo.async.bMultiPkg, false));
                    }
                    break;
                case SendGroupsData.SendGain:
                    {
                        byte[] arr = null;
                        int len2 = 0;
                        int cnt2 = 0;

                        // convert from dB to linear
                        double gain = Math.Pow(10.0, (this.curr_params.group_gain.gain / 20));

                        // if so, invert return value for phase invert
                        if (this.curr_params.group_gain.bPhaseInv)
                            gain = gain * (-1.0);

                        // The gain is sent as a linear value: 20 dB becomes 10 and -20 dB becomes
                        // 0.1. With bPhaseInv set, 20 dB is sent as -10.
                        MsgFactory.Create_SendGroupGainDelay(this.device.Protocol, this.device.FWRevision, false, init_data.GroupsList[idx_gr].ID, gain, true, out arr, out len2, out cnt2);

                        this.nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, len2, cnt2, this.device.IDaddr, new AsyncModeMan(this.device.devinfo.async.bAllMsg, this.device.devinfo.async.bMultiPkg, false));
                    }
                    break;
                case SendGroupsData.SendPEQ:
                    {
                        byte[] arr = null;
                        int len2 = 0;
                        int cnt2 = 0;
                        // Sends one band per call; idx_iBand selects both the band index in the
                        // message and the entry of group_peq.
                        MsgFactory.Create_SendGroupEQ(this.device.Protocol, this.device.FWRevision, false, init_data.GroupsList[idx_gr].ID, idx_iBand, curr_params.group_peq[idx_iBand], out arr, out len2, out cnt2);
                        this.nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, arr, len2, cnt2, this.device.IDaddr, new AsyncModeMan(this.device.devinfo.async.bAllMsg, this.device.devinfo.async.bMultiPkg, false));
                    }
                    break;
                case SendGroupsData.SendPEQ_Return:
                    idx_iBand++;

                    // The band count comes from the group, except on firmware older than the
                    // EXTENDEDPEQGROUP revision, where it is fixed at 5. For example, nPEQ 8 on
                    // such firmware sends only bands 0 to 4.
                    int nPEQs = init_data.GroupsList[idx_gr].nPEQ;

                    // -- for version over 4.17
                    // SOLNEREX SP2 new eq option
                    if (this.device.FWRevision < CommonDef.GetFWRevChange(RevChange.EXTENDEDPEQGROUP))
                    {
                        nPEQs = 5;
                    }
                    
                    if (idx_iBand < nPEQs)
                    {
                        this.state = (int)SendGroupsData.SendPEQ;
                        this.Process();
                        return;
                    }

                    GoToNextStep();
                    break;
                case SendGroupsData.EndLoop_Group:
                    // Only when using the system list: the matching nucore group is marked synced
                    // for this live memory, whether or not any message was sent for it.
                    if (init_data.bSysGroupList)
                    {
                        foreach (GroupParams grouplistInfo in nucore.GroupsList)
                        {
                            if (grouplistInfo.ID == init_data.GroupsList[idx_gr].ID)
                            {
                                grouplistInfo.bSync[idx_lv] = true;
                                break;
                            }
                        }
                    }

                    // loopEndgroups: corresponding group parameters
                    idx_iBand = 0;
                    idx_gr++;

                    // With a fixed idx_group, only that group is sent. Otherwise the loop returns
                    // to the assignment check for the next group.
                    if ((idx_gr < init_data.GroupsList.Count) && (init_data.idx_group == -1))
                    {
                        this.state = (int)SendGroupsData.FirstEntry_Group;
                        this.Process();
                        return;
                    }

                    GoToNextStep();
                    break;
                case SendGroupsData.EndLoopLv:
                    idx_lv++;
                    // Looping back goes to FirstEntryLoopLv, so each live memory is selected on
                    // the device again before its groups are sent.
                    if (idx_lv < init_data.stopLive)
                    {
                        this.state = (int)SendGroupsData.FirstEntryLoopLv;
                        this.Process();
                        return;
                    }
                    GoToNextStep();
                    break;
                case SendGroupsData.EndSuccess:
                    this.End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            // The wait bar and the GUI refresh are handled only for a top-level run, where
            // retstate.opcode is 0.
            if (this.retstate.opcode == 0)
                this.device.waitbar.StopWaitBar();
            
            if (err == ErrorLog.SUCCESS)
            {
                if( bRestartKeepAlive )
                    this.device.DisableKeepAlive(false, this.opcode);
            }
            else
            {
                // On failure the device is flagged inconsistent, and keep-alive is left disabled.
                this.device.devinfo.Gender = DeviceGender.Inconsistent;
                this.device.devinfo.Inconsistent = InconsistentState.Check; // -- 2015/03/05
            }

            // The base End runs after the device state has been updated and before the GUI
            // refresh.
            base.End(err);

            if (this.retstate.opcode == 0)
                this.nucore.MainWin.UpdateMainGUI();

            // SUCCESS is returned whatever err was; a failure shows only through the device flags.
            return ErrorLog.SUCCESS;
        }
    }
}
