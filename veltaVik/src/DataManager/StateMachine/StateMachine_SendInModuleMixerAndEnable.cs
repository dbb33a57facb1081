/*
 * Pushes each selected input module's enables, configuration, mixer map and crossover routing to a
 * device. Init copies the channel mask into an array sized to the device's maximum pin-module
 * count, then starts Process. Process is a state machine. It can first stop streaming once. Then,
 * for each enabled channel, it sends the enable/config message and optionally the mixer map and
 * the crossover map, each split into chunks of NUMCHDSP_MAX_HL entries. idx_ch walks the channels,
 * and idx_i is the start of the current chunk; both are shared across states. Several states
 * return right after queuing a message, and the run continues when the reply comes back into
 * Process.
 */
using CommonDefLibrary;
using Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace veltaVik.DataManager.StateMachine
{
    internal class StateMachine_SendInModuleMixerAndEnable : StateMachineManager
    {
        enum SendInModuleMixerAndEnable
        {
            StopStreaming = 0,
            SendEnable,

            SendMixer_InitLoop,
            SendMixer,
            SendMixer_EndLoop,

            SendXover_InitLoop,
            SendXover,
            SendXover_EndLoop,

            EndLoop,
            EndSuccess,
            NumState,
        }

        /// <summary>
        /// When set, only the enable/config message is sent per channel, and the mixer and
        /// crossover stages are skipped.
        /// </summary>
        private bool bOnlyEnables;
        private bool bMixer;
        private bool bXover;
        private bool bStopStreaming;
        private bool[] vch;
        /// <summary>
        /// Start index of the chunk being sent, in either the mixer loop or the crossover loop.
        /// </summary>
        private int idx_i;
        /// <summary>
        /// Crossover routing for the current channel, indexed by crossover module; rebuilt for each
        /// channel in SendXover_InitLoop.
        /// </summary>
        private Shared.MixerMap xomap;

        public StateMachine_SendInModuleMixerAndEnable(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        /// <summary>
        /// Virtual and admin devices return SUCCESS at once, before the base Init, so no state
        /// machine is started for them.
        /// </summary>
        public CommonDefLibrary.ErrorLog Init(int lv, bool[] _vch, bool _bStopStreaming, bool _bOnlyEnables, bool _bMixer, bool _bXover, StateMachineReturnState _state)
        {
            CommonDefLibrary.ErrorLog err = CommonDefLibrary.ErrorLog.SUCCESS;
            if (device.IsVirtual_or_Admin) {
                return err;
            }

            Init(null, _state, 20000u);

            // Mask entries beyond _vch stay false, and extra entries in _vch are dropped; for
            // example, a 4-entry _vch on a 6-module device enables at most the first 4.
            vch = new bool[device.NumPinModMax];
            int len = Math.Min(vch.Length, _vch.Length);
            Array.Copy(_vch, vch, len);

            this.idx_lv = lv;
            this.bStopStreaming = _bStopStreaming;
            this.bOnlyEnables = _bOnlyEnables;
            this.bMixer = _bMixer;
            this.bXover = _bXover;

            xomap = new MixerMap(device.NumModOut);

            Process();
            return err;
        }

        public override void Process(byte[] rcvd = null, int _len = 0)
        {
            SendInModuleMixerAndEnable type = (SendInModuleMixerAndEnable)state;
            switch (type)
            {
                default: break;

                // Runs only once per run, since EndLoop loops back to SendEnable and not to this
                // state.
                case SendInModuleMixerAndEnable.StopStreaming:
                    if (bStopStreaming) {
                        byte[] ret;
                        int len, size;
                        MsgFactory.Create_SetStopStreaming(device.Protocol, out ret, out len, out size);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, ret, len, size, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000u);
                        return;
                    }
                    else {
                        GoToNextStep();
                    }
                    break;

                case SendInModuleMixerAndEnable.SendEnable:
                    if (vch[idx_ch])
                    {
                        // Collects the channel's bypass, link and visibility data from the device;
                        // the factory also chooses the payload version, returned in ver.
                        bool[] bMatrixBypass = null;
                        device.GetInModuleBlockBypass(idx_lv, idx_ch, ref bMatrixBypass);

                        List<int> linkBlocks = new List<int>();
                        device.GetLinkBlocks(idx_lv, idx_ch, 0, ref linkBlocks);

                        List<bool> hiddenBlocks = new List<bool>();
                        device.GetHiddenBlocks((int)ApplicationTab.config, ref hiddenBlocks);

                        List<bool> hiddenBlocks_inApp = new List<bool>();
                        device.GetHiddenBlocks_inApp((int)ApplicationTab.config, idx_ch, ref hiddenBlocks_inApp);

                        List<bool> hiddenBlocks_inOverview = new List<bool>();
                        device.GetShownBlocks_inOverview((int)ApplicationTab.config, idx_ch, ref hiddenBlocks_inOverview);

                        byte[] ret;
                        int len, size;
                        PayloadVerMan ver;

                        MsgFactory.Create_SendInModuleEnableAndConfig(
                            device.Protocol, 
                            device.FWRevision, 
                            device.count_msg,
                            idx_ch, 
                            device.GetMixerMap(idx_lv, idx_ch), 
                            device.module_input[idx_lv][idx_ch], 
                            bMatrixBypass, 
                            linkBlocks, 
                            hiddenBlocks, 
                            hiddenBlocks_inApp, 
                            hiddenBlocks_inOverview,
                            out ret, 
                            out len, 
                            out size, 
                            out ver);
                        nucore.EnqueueMsg(device, opcode, ver, ret, len, size, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000u);
                        return;
                    }
                    else
                    {
                        state = (int)SendInModuleMixerAndEnable.EndLoop;
                        Process();
                    }
                    break;

                // bOnlyEnables jumps directly to EndLoop, skipping both the mixer and crossover
                // stages for this channel.
                case SendInModuleMixerAndEnable.SendMixer_InitLoop:
                    if (bOnlyEnables)
                    {
                        state = (int)SendInModuleMixerAndEnable.EndLoop;
                        Process();
                    }
                    else
                    {
                        idx_i = 0;
                        GoToNextStep();
                    }
                    break;

                // The false flag selects the mixer map rather than the crossover map; idx_i is the
                // chunk start.
                case SendInModuleMixerAndEnable.SendMixer:
                    if (bMixer)
                    {
                        byte[] ret;
                        int len, size;
                        PayloadVerMan ver;

                        MsgFactory.Create_SendInModuleMixerXoMap(device.Protocol, device.FWRevision, device.count_msg, idx_ch, idx_i, false, device.GetMixerMap(idx_lv, idx_ch), out ret, out len, out size, out ver);
                        nucore.EnqueueMsg(device, opcode, ver, ret, len, size, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    else
                    {
                        // Jumps from SendMixer over SendMixer_EndLoop to SendXover_InitLoop,
                        // following the enum order.
                        state += 2; // Skip the mixer
                        Process();
                    }
                    break;

                case SendInModuleMixerAndEnable.SendMixer_EndLoop:
                    // Steps one chunk at a time over the input pins; for example, with 20 inputs
                    // and a chunk of 16, chunks start at 0 and 16, so two messages are sent.
                    idx_i += CommonDef.NUMCHDSP_MAX_HL;
                    if (idx_i >= device.NumPinIn)
                    {
                        GoToNextStep();
                    }
                    else
                    {
                        state = (int)SendInModuleMixerAndEnable.SendMixer;
                        Process();
                    }
                    break;

                case SendInModuleMixerAndEnable.SendXover_InitLoop:
                    if (bXover)
                    {
                        idx_i = 0;

                        // Each module defaults to not routed, value 100 and no sub flag; only
                        // modules that take this channel as input get real values.
                        xomap = new MixerMap(device.NumModOut);
                        for(int n = 0; n < xomap.input.Length; n++) {
                            xomap.input[n] = false;
                            xomap.mixer_val[n] = 100;
                            xomap.mixer_sub[n] = false;
                        }

                        // Inverts the per-module input maps into one map for this channel: module
                        // n is marked if its map lists idx_ch, and its value and sub flag for this
                        // channel are copied. Null maps are skipped.
                        int iter_tot = device.GetNumModuleFromTab(ApplicationTab.xover);
                        for(int n = 0; n < iter_tot; n++) {
                            MixerMap tmp = device.GetXoInMap(idx_lv, n);
                            if (tmp != null && tmp.input[idx_ch]) {
                                xomap.input[n] = true;
                                xomap.mixer_val[n] = tmp.mixer_val[idx_ch];
                                xomap.mixer_sub[n] = tmp.mixer_sub[idx_ch];
                            }
                        }

                        GoToNextStep();
                    }
                    else
                    {
                        state = (int)SendInModuleMixerAndEnable.EndLoop;
                        Process();
                    }
                    break;

                case SendInModuleMixerAndEnable.SendXover:
                    {
                        byte[] ret;
                        int len, size;
                        PayloadVerMan ver;

                        // The true flag selects the crossover map built in SendXover_InitLoop;
                        // there is no bXover check here, because SendXover_InitLoop already routes
                        // around this state when the flag is off.
                        MsgFactory.Create_SendInModuleMixerXoMap(device.Protocol, device.FWRevision, device.count_msg, idx_ch, idx_i, true, xomap, out ret, out len, out size, out ver);
                        nucore.EnqueueMsg(device, opcode, ver, ret, len, size, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000u);
                    }
                    break;

                case SendInModuleMixerAndEnable.SendXover_EndLoop:
                    {
                        idx_i += CommonDef.NUMCHDSP_MAX_HL;

                        // The chunk loop is bounded by the number of crossover modules, not by the
                        // input pin count used for the mixer.
                        int tot = device.GetNumModuleFromTab(ApplicationTab.xover);
                        if (idx_i >= tot)
                        {
                            GoToNextStep();
                        }
                        else
                        {
                            state = (int)SendInModuleMixerAndEnable.SendXover;
                            Process();
                        }
                    }
                    break;

                // Moves to the next channel and resumes at SendEnable; after the last channel,
                // control passes on through GoToNextStep.
                case SendInModuleMixerAndEnable.EndLoop:
                    idx_ch++;
                    if (idx_ch >= vch.Length)
                    {
                        GoToNextStep();
                    }
                    else
                    {
                        state = (int)SendInModuleMixerAndEnable.SendEnable;
                        Process();

                    }
                    break;

                case SendInModuleMixerAndEnable.EndSuccess:
                    End(CommonDefLibrary.ErrorLog.SUCCESS);
                    break;
            }
        }

        /// <summary>
        /// Returns SUCCESS for any err, after the base class has handled the end.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);
            return CommonDefLibrary.ErrorLog.SUCCESS;
        }
    }
}
