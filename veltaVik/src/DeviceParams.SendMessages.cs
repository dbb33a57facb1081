/*
 * Partial DeviceParams methods that each turn one kind of setting into one or more protocol
 * messages with MsgFactory and queue them through nucore.EnqueueMsg. Apart from a few local
 * updates that run first, each method sends nothing and returns SUCCESS for Virtual and
 * AdminDevice devices, and several are also limited by firmware revision through
 * CommonDef.GetFWRevChange. Channel-indexed settings are split into blocks of NUMCHDSP_MAX
 * channels, one message per DSP, tagged with the DSP index and the live memory. Where a send spans
 * several DSPs, the state-machine opcode rides only on the last message. Most methods call
 * SetUnfinalized(false) after queuing.
 */
using CommonDefLibrary;
using Shared;
using veltaVik.DataBlocks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        #region sending messages

		/// <summary>
		/// Sends the audio settings together with the FIR, limiter and limiter-HW alignment flags
		/// and the source from genparams, tagged with the current live memory. When
		/// bRestartStreaming is true the message is queued with a streaming pause. The send is
		/// logged with the serial number and the real sample rate and frame size.
		/// </summary>
		public ErrorLog DevMsg_SendAudioSettings(bool bRestartStreaming, uint sm_opcode = 0)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            int lv = nucore.CurrLiveMem;

            byte[] dst; int dstoffset, dstsize;
            MsgFactory.Create_SendAudioSettings(Protocol, FWRevision,
                false, devinfo.audio_settings, genparams.bFIRAlign, genparams.bLimAlign, genparams.bLimHWAlign, genparams.source,
                out dst, out dstoffset, out dstsize);
            nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false),
                -1, lv, bRestartStreaming ? DevicePauseStreaming.Pause : DevicePauseStreaming.Nope);
            nucore.logman.Log(32800u, SN, 0, 0, 0, 0, GetSampleRate(FSSRGet.RealVal), GetFrameSize(FSSRGet.RealVal));

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Copies a software log entry to the device. Firmware older than SWLOGonDEVICE skips it
        /// silently and still returns SUCCESS.
        /// </summary>
        public ErrorLog DevMsg_SendSWLog(int logid, int err, int wParam)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            if (FWRevision < CommonDef.GetFWRevChange(RevChange.SWLOGonDEVICE))
                return ret;

            // Utility.CreateSWLogData_forDSP fills this 8-byte buffer from the log ID, error and
            // parameter.
            byte[] log = new byte[8];
            Utility.CreateSWLogData_forDSP(logid, err, wParam, log);
            byte[] dst = null; int dstoffset = 0, dstsize = 0;
            MsgFactory.Create_SendSWLog(Protocol, logid, log, ref dst, ref dstoffset, ref dstsize);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false));
            return ret;
        }

        /// <summary>
        /// Sends one Percept phase-EQ band for the selected channels, one message for each DSP
        /// whose block holds at least one selected channel. Real devices with firmware older than
        /// WIZARDATMOS_phase2 get an error box and OPCODENOTIMPLEMENTED.
        /// </summary>
        public ErrorLog DevMsg_SendPerceptPhEQ(int lv, bool[] vch, int iBand, ApplicationTab tab, bool forLFE, PerceptChannelParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            if (IsReal && FWRevision < CommonDef.GetFWRevChange(RevChange.WIZARDATMOS_phase2))
            {
                nucore.ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.CMD_NOT_SUPPORTED));
                return ErrorLog.OPCODENOTIMPLEMENTED;
            }

            bool isSent = false;
            // This is the number of DSP blocks, rounded up. For example, NumModMax 20 with
            // NUMCHDSP_MAX 16 gives 2.
            int num_split = (int)Math.Ceiling((double)NumModMax / CommonDef.NUMCHDSP_MAX);
            for (int dsp = 0; dsp < num_split; dsp++)
            {
                bool bsend = false;
                // Looks for any selected channel in this DSP's slice. The idx < vch.Length test
                // lets vch be shorter than NumModMax.
                for (int c = 0; c < CommonDef.NUMCHDSP_MAX; c++)
                {
                    int idx = dsp * CommonDef.NUMCHDSP_MAX + c;
                    if (idx < vch.Length && vch[idx])
                    {
                        bsend = true;
                        break;
                    }
                }

                if (bsend)
                {
                    bool[] vch_put = new bool[CommonDef.NUMCHDSP_MAX];
                    // Copies only the part of vch that exists. With vch length 20 and block size
                    // 16, DSP 1 copies 4 flags and the other 12 stay false. A slice that starts
                    // past the end never gets here, because bsend stays false.
                    int size = Math.Min(vch.Length - dsp * CommonDef.NUMCHDSP_MAX, CommonDef.NUMCHDSP_MAX);
                    Array.Copy(vch, dsp * CommonDef.NUMCHDSP_MAX, vch_put, 0, size);
                    byte[] dst; int dstoffset, dstsize;
                    MsgFactory.Create_SendPerceptPhEQ(Protocol, FWRevision,
                        vch_put, CommonDef.NUMCHDSP_MAX, iBand, tab, forLFE ? 1 : 0, param,
                        out dst, out dstoffset, out dstsize);
                    isSent = true;
                    nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false),
                        dsp, lv);
                }
            }

            // SetUnfinalized runs only if at least one DSP message was queued.
            if (isSent)
                SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Sends one EQ band to every DSP block holding a selected channel, using the same slicing
        /// as the Percept sender. When HW-preset auto-save is on, the live settings are copied into
        /// the HW preset first, and this happens even for virtual devices. eqin2 needs firmware
        /// EQIN2 or later on real devices.
        /// </summary>
        public ErrorLog DevMsg_SendEQFilter(int lv, bool[] vch, int iBand, ApplicationTab tab, EQChannelParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            bool copyOnHW = false;
            if (nucore.MainWin.IsHWPresetAutoSave)
                copyOnHW = CopyLiveOnHWPreset(tab, lv, vch);

            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            if (IsReal && tab == ApplicationTab.eqin2 && FWRevision < CommonDef.GetFWRevChange(RevChange.EQIN2))
            {
                nucore.ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.CMD_NOT_SUPPORTED));
                return ErrorLog.OPCODENOTIMPLEMENTED;
            }

            bool isSent = false;
            int num_split = (int)Math.Ceiling((double)NumModMax / CommonDef.NUMCHDSP_MAX);
            for (int dsp = 0; dsp < num_split; dsp++)
            {
                bool bsend = false;

                for (int c = 0; c < CommonDef.NUMCHDSP_MAX; c++)
                {
                    int idx = dsp * CommonDef.NUMCHDSP_MAX + c;
                    if (idx < vch.Length && vch[idx])
                    {
                        bsend = true;
                        break;
                    }
                }

                if (bsend)
                {
                    bool[] vch_put = new bool[CommonDef.NUMCHDSP_MAX];
                    int size = Math.Min(vch.Length - dsp * CommonDef.NUMCHDSP_MAX, CommonDef.NUMCHDSP_MAX);
                    Array.Copy(vch, dsp * CommonDef.NUMCHDSP_MAX, vch_put, 0, size);
                    // ch is the first selected channel in the whole vch, not in this DSP's slice.
                    // Its EQ type is used for every message this call builds.
                    int ch = 0;
                    for (int i = 0; i < vch.Length; i++)
                    {
                        if (vch[i])
                        {
                            ch = i;
                            break;
                        }
                    }
                    byte[] dst; int dstoffset, dstsize;
                    MsgFactory.Create_SendEQFilter(Protocol, FWRevision,
                        vch_put, CommonDef.NUMCHDSP_MAX, iBand, tab, GetEQType(lv, ch, tab), param,
                        out dst, out dstoffset, out dstsize);
                    isSent = true;
                    nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false),
                        dsp, lv);
                }

            }

            if (isSent)
            {
                // The HW preset is marked unsaved only when the auto-save copy reported success
                // and a message was actually sent.
                if (copyOnHW)
                    extHWctr.bUnsaved = true;

                SetUnfinalized(false);
            }

            return ret;
        }

        /// <summary>
        /// Sends an input module's mixer map, crossover feeds, module settings, bypass flags and
        /// link and hidden blocks in one message to the DSP owning channel ch. A channel at or
        /// above NumModIn returns SUCCESS without sending.
        /// </summary>
        public ErrorLog DevMsg_SendInModuleMixerAndEnable_deprecated(int lv, int ch, MixerChannelParams param, bool[] bypass, uint sm_opcode = 0)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            if (ch >= NumModIn)
                return ret;


            int dsp = ch / CommonDef.NUMCHDSP_MAX;
            int i = ch % CommonDef.NUMCHDSP_MAX;

            // Builds the reverse view for input ch. For each crossover module j fed by ch, it
            // records the flag and that input's mixer value and sub-value at index j.
            int numMod = GetNumModuleFromTab(ApplicationTab.xover);
            MixerMap xo_inmap = new MixerMap(NumModIn);
            for (int j = 0; j < numMod; j++)
            {
                MixerMap xomap = GetXoInMap(lv, j);
                if (xomap != null && xomap.input[ch])
                {
                    xo_inmap.input[j] = true;
                    xo_inmap.mixer_val[j] = xomap.mixer_val[ch];
                    xo_inmap.mixer_sub[j] = xomap.mixer_sub[ch];
                }
            }

            List<int> link_blocks = new List<int>();
            GetLinkBlocks(lv, ch, 0, ref link_blocks);
            List<bool> hidden_blocks = new List<bool>();
            GetHiddenBlocks(0, ref hidden_blocks);

            byte[] dst; int dstoffset, dstsize;
            PayloadVerMan psver = PayloadVerMan.wMsgID;
            MsgFactory.Create_SendInModuleEnableAndConfig_deprecated(
               Protocol, FWRevision,
               i, param.map, xo_inmap, module_input[lv][ch], bypass, link_blocks, hidden_blocks,
               out dst, out dstoffset, out dstsize);
            nucore.EnqueueMsg(this, sm_opcode, psver, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false),
                dsp, lv);

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Sends one input channel's mixer map. The split here uses NUMCHDSP_MAX_HL, and the
        /// block's first channel (dsp * NUMCHDSP_MAX_HL) goes inside the message instead of a DSP
        /// index on EnqueueMsg.
        /// </summary>
        public ErrorLog DevMsg_SendInModuleMixerVal(int lv, int ch, MixerMap map)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            if (ch >= NumModIn)
                return ret;


            int dsp = ch / CommonDef.NUMCHDSP_MAX_HL;
            int i = ch % CommonDef.NUMCHDSP_MAX_HL;

            byte[] dst; int dstoffset, dstsize; PayloadVerMan psver;
            MsgFactory.Create_SendInModuleMixerXoMap(
               Protocol, FWRevision,
               count_msg, i, dsp * CommonDef.NUMCHDSP_MAX_HL, false, map,
               out dst, out dstoffset, out dstsize, out psver);
            nucore.EnqueueMsg(this, 0, psver, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false));

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Sends the mixer maps and input module settings, one message per DSP block. ch -1 sends
        /// every block, and any other channel sends only the block that holds it. A null mixer
        /// returns NULLPOINTER.
        /// </summary>
        public ErrorLog DevMsg_SendCurrentInModuleSettings(int lv, int ch, uint sm_opcode = 0)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            if (mixer == null)
                return ErrorLog.NULLPOINTER;


            int num_split = (int)Math.Ceiling((double)NumModIn / CommonDef.NUMCHDSP_MAX);
            // Older firmware handles fewer blocks. Before _16CHANNEL only one block is sent, and
            // before _32CHANNEL two are sent, whatever NumModIn gives.
            if (FWRevision < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                num_split = 1;
            else if (FWRevision < CommonDef.GetFWRevChange(RevChange._32CHANNEL))
                num_split = 2;

            int start = 0;
            int end = num_split;
            if (ch != -1)
            {
                start = ch / CommonDef.NUMCHDSP_MAX;
                end = start + 1;
            }
            for (int dsp = start; dsp < end; dsp++)
            {
                // Each slot starts as a fresh map of NumPinIn entries. Channels with no stored map
                // are sent as that default, and the others are copied so the stored maps are not
                // shared with the message.
                MixerMap[] maps = new MixerMap[CommonDef.NUMCHDSP_MAX];
                for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
                {
                    maps[i] = new MixerMap(NumPinIn);

                    int idx = dsp * CommonDef.NUMCHDSP_MAX + i;
                    MixerMap map = mixer.GetMap(lv, idx);
                    if (map != null)
                        maps[i].Copy(map, false);
                }


                byte[] dst; int dstoffset, dstsize;
                MsgFactory.Create_SendInModuleSettings(
                    Protocol, FWRevision,
                    dsp, maps, module_input[lv],
                    out dst, out dstoffset, out dstsize);

                // Only the last message carries sm_opcode. When ch selects a single block, that
                // block is the last one.
                nucore.EnqueueMsg(this, (dsp == end - 1) ? sm_opcode : 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false),
                    dsp, lv);

                SetUnfinalized(false);
            }
            return ret;
        }

        /// <summary>
        /// Edits the crossover output map of channel ch in place and then resends the whole
        /// output-module configuration. Creating a link marks out_ch and assigns it to curr_band.
        /// Removing one clears the flag and sets to -1 every band that pointed at out_ch. A missing
        /// xover or map returns NULLPOINTER.
        /// </summary>
        public ErrorLog DevMsg_SendXoverOutMap(int lv, int ch, int out_ch, int curr_band, bool bCreate, uint sm_opcode = 0)
        {
            if (xover == null)
                return ErrorLog.NULLPOINTER;


            XoverMap map = xover.GetOutMap(lv, ch);
            if (map == null)
                return ErrorLog.NULLPOINTER;

            map.output[out_ch] = bCreate;
            if (bCreate)
                map.band_outch[curr_band] = out_ch;
            else
            {
                for (int b = map.band_outch.Length, i = 0; i < b; i++)
                {
                    if (map.band_outch[i] == out_ch)
                        map.band_outch[i] = -1;
                }
            }

            return DevMsg_SendCurrentOutModuleSettings(lv, false, sm_opcode);
        }
        /// <summary>
        /// Takes a copy of every crossover output map, then sends one output-settings message per
        /// DSP block, each with that block's solo-driven mute flags. A factory failure skips that
        /// block's enqueue, but later blocks are still tried, and the last block's result is
        /// returned.
        /// </summary>
        private ErrorLog DevMsg_SendCurrentOutModuleSettings(int lv, bool bPauseStreaming, uint sm_opcode = 0)
        {
            if (Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            if (Gender == DeviceGender.AdminDevice)
                return ErrorLog.SUCCESS;

            ErrorLog ret = ErrorLog.SUCCESS;
            int numMod = GetNumModuleFromTab(ApplicationTab.xover);
            XoverMap[] maps = new XoverMap[numMod];
            for (int ch = 0; ch < numMod; ch++)
            {
                maps[ch] = new XoverMap(NumModOut);
                XoverMap map = GetXoOutMap(lv, ch);
                if (map != null)
                    maps[ch].Copy(map);
            }
            int num_split = (int)Math.Ceiling((double)NumModOut / CommonDef.NUMCHDSP_MAX);
            // The same firmware limit on block count applies here as for the inputs.
            if (FWRevision < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                num_split = 1;
            else if (FWRevision < CommonDef.GetFWRevChange(RevChange._32CHANNEL))
                num_split = 2;

            for (int dsp = 0; dsp < num_split; dsp++)
            {
                bool[] mute = new bool[CommonDef.NUMCHDSP_MAX];
                // Fills the mute flags for the channels of this block only, starting at dsp *
                // NUMCHDSP_MAX.
                GetOutModuleMuteDueToSolo(lv, mute, mute.Length, dsp * CommonDef.NUMCHDSP_MAX);

                byte[] dst; int dstoffset, dstsize;
                ret = MsgFactory.Create_SendOutModuleSettings(Protocol,
                    FWRevision, maps, mute, dsp,
                    out dst, out dstoffset, out dstsize);
                if (ret == ErrorLog.SUCCESS)
                {
                    nucore.EnqueueMsg(this, (dsp == num_split - 1) ? sm_opcode : 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false),
                        dsp, lv, bPauseStreaming ? DevicePauseStreaming.Pause : DevicePauseStreaming.Nope);
                    SetUnfinalized(false);
                }
            }

            return ret;
        }


        /// <summary>
        /// Turns async messaging on or off. MSGNOTQUEUED is returned when the firmware is older
        /// than ASYNCMSG, when the flag already has the requested value, or when admin has async
        /// disabled. The flag is stored before the message is built, so the factory sees the new
        /// state.
        /// </summary>
        public ErrorLog DevMsg_EnableAsyncComm(bool bEnableAsync, uint sm_opcode = 0)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            if (devinfo.fwInfo.version.Revision < CommonDef.GetFWRevChange(RevChange.ASYNCMSG))
                return ErrorLog.MSGNOTQUEUED;

            if (devinfo.@async.bAllMsg == bEnableAsync)
                return ErrorLog.MSGNOTQUEUED;

            if (nucore.admin.DisableAsync)
                return ErrorLog.MSGNOTQUEUED;

            devinfo.@async.bAllMsg = bEnableAsync;


            byte[] dst; int dstoffset, dstsize;
            MsgFactory.Create_EnableAsyncComm(Protocol, FWRevision,
                devinfo.@async,
                out dst, out dstoffset, out dstsize);
            
            // This message is queued with every async flag off, no matter which mode it is
            // switching to.
            nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(false, false, false));
            return ret;
        }


        /// <summary>
        /// Sends a group's label under the device's current async mode.
        /// </summary>
        public ErrorLog DevMsg_SendGroupLabel(int idx_group, string label)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            AsyncModeMan asm = new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false);
            byte[] dst; int dstoffset, dstsize;
            MsgFactory.Create_SendGroupLabel(Protocol,
                idx_group, label,
                out dst, out dstoffset, out dstsize);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, asm);

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Sends one EQ band of a group, tagged with live memory lv but not with any DSP.
        /// </summary>
        public ErrorLog DevMsg_SendGroupEQ(int lv, int idx_group, int iBand, PEQFilterParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            AsyncModeMan asm = new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false);
            byte[] dst; int dstoffset, dstsize;
            MsgFactory.Create_SendGroupEQ(Protocol, FWRevision, false,
                idx_group, iBand, param,
                out dst, out dstoffset, out dstsize);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, asm,
                -1, lv);

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Converts the dB gain to a linear factor with 10^(gain/20). For example, 20 dB gives 10
        /// and -20 dB gives 0.1. Phase inversion flips the sign. The true argument selects the gain
        /// field of the shared gain/delay message.
        /// </summary>
        public ErrorLog DevMsg_SendGroupGain(int lv, int idx_group, GainChannelParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            AsyncModeMan asm = new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false);
            double val = Math.Pow(10, param.gain / 20);
            if (param.bPhaseInv)
                val *= -1;
            byte[] dst; int dstoffset, dstsize;
            MsgFactory.Create_SendGroupGainDelay(Protocol, FWRevision, false,
                idx_group, val, true,
                out dst, out dstoffset, out dstsize);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, asm,
                -1, lv);

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Uses the same gain/delay message as DevMsg_SendGroupGain, with false selecting delay.
        /// The value is passed through unchanged.
        /// </summary>
        public ErrorLog DevMsg_SendGroupDelay(int lv, int idx_group, double val)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            AsyncModeMan asm = new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false);
            byte[] dst; int dstoffset, dstsize;
            MsgFactory.Create_SendGroupGainDelay(Protocol, FWRevision, false,
                idx_group, val, false,
                out dst, out dstoffset, out dstsize);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, asm,
                -1, lv);

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Sends the group's enable parameters together with the group colour taken from nucore.
        /// The factory picks the payload version.
        /// </summary>
        public ErrorLog DevMsg_SendGroupParamsEnable(int lv, int idx_group, GroupPresetParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (Gender == DeviceGender.Virtual)
                return ret;

            if (Gender == DeviceGender.AdminDevice)
                return ret;

            AsyncModeMan asm = new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false);
            byte[] dst; int dstoffset, dstsize; PayloadVerMan psver;
            uint color = nucore.GetGroupColor(idx_group);
            MsgFactory.Create_SendGroupParamsEnable(Protocol, FWRevision,
                count_msg, false,
                idx_group, color, param,
                out dst, out dstoffset, out dstsize, out psver);
            nucore.EnqueueMsg(this, 0, psver, dst, dstoffset, dstsize, IDaddr, asm,
                -1, lv);

            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Builds the group list for channel ch from the software live memory swlv and sends it
        /// tagged with the DSP live memory dsplv. A null list falls back to nucore.GroupsList. The
        /// device's group-changed reconnection flag is cleared once the message is queued.
        /// </summary>
        public ErrorLog DevMsg_SendGroupSettings(int swlv, int dsplv, int ch, List<GroupParams> group_paramslist, uint sm_opcode = 0, int sm_retstate = 0)
        {
            if (Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            if (Gender == DeviceGender.AdminDevice)
                return ErrorLog.SUCCESS;

            ErrorLog ret = ErrorLog.SUCCESS;
            object[] obj = new object[CommonDef.NUMDEVGROUP_MAX];
            CreateGroupList(swlv, ch, obj, (group_paramslist == null) ? nucore.GroupsList : group_paramslist);

            // Only FWDEMO_BD8_6CH firmware pauses streaming for this message.
            DevicePauseStreaming pause = (FWType == FWType.FWDEMO_BD8_6CH) ? DevicePauseStreaming.Pause : DevicePauseStreaming.Nope;

            int dsp = ch / CommonDef.NUMCHDSP_MAX;
            int i = ch % CommonDef.NUMCHDSP_MAX;

            byte[] dst = null; int dstoffset = 0, dstsize = 0;
            MsgFactory.Create_SendGroupList(Protocol, i, obj,
                ref dst, ref dstoffset, ref dstsize);
            nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false),
                dsp, dsplv, pause);
            devinfo.rcxn_flag.bGroupChanged = false;
            SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Freezes or unfreezes the device display. Firmware older than FREEZEDISPLAY returns
        /// MSGNOTQUEUED without sending.
        /// </summary>
        public ErrorLog DevMsg_SendFreezeDisplay(bool bFreeze, uint sm_opcode = 0)
        {
            if (Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            if (Gender == DeviceGender.AdminDevice)
                return ErrorLog.SUCCESS;

            ErrorLog ret = ErrorLog.SUCCESS;
            if (devinfo.fwInfo.version.Revision >= CommonDef.GetFWRevChange(RevChange.FREEZEDISPLAY))
            {
                byte[] dst;
                int dstoffset;
                int dstsize;
                MsgFactory.Create_SendFreezeDisplay(Protocol, bFreeze, out dst, out dstoffset, out dstsize);
                nucore.EnqueueMsg(this, sm_opcode, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false));
            }
            else
                ret = ErrorLog.MSGNOTQUEUED;
            return ret;
		}

		/// <summary>
		/// Every block loads the selected HW preset into the current live memory before the Gender
		/// check, so virtual devices switch presets too. The result of EnqueueMsg is returned.
		/// </summary>
		public ErrorLog DevMsg_SendCurrSelHWPreset(ExternalHWControl param, bool bOnlyUnmemData)
        {
            //PC쪽 preset 데이터 갱신
            foreach (GenericBlockParams b in block_list)
            {
                b.LoadHWPreset(nucore.CurrLiveMem, -1, param.curr_pos);
            }
            
            if (Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            if (Gender == DeviceGender.AdminDevice)
                return ErrorLog.SUCCESS;
            byte[] dst;
            int dstoffset;
            int dstsize;

            MsgFactory.Create_SendCurrSelHWPreset(Protocol, param.curr_pos, false, bOnlyUnmemData, out dst, out dstoffset, out dstsize);
            return nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false));
		}

		/// <summary>
		/// Stores the preset label, clipped to DSPNAME_MAXLEN, and the ID when one is given, then
		/// sends them. pr is a zero-based index into preset_info, and the message carries pr + 1. A
		/// null label returns NULLPOINTER before anything changes.
		/// </summary>
		public ErrorLog DevMsg_SendPresetInfo(int pr, uint? ID, string label)
        {
            if (label == null)
                return ErrorLog.NULLPOINTER;
            
            devinfo.preset_info[pr].label = label.Truncate(CommonDef.DSPNAME_MAXLEN);
            if (ID != null)
                devinfo.preset_info[pr].id = (uint)ID;
            
            if (Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            if (Gender == DeviceGender.AdminDevice)
                return ErrorLog.SUCCESS;

            byte[] dst; int dstoffset, dstsize;
            MsgFactory.Create_SendPresetInfo(Protocol, pr + 1,
               devinfo.preset_info[pr],
                out dst, out dstoffset, out dstsize);
            return nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, dst, dstoffset, dstsize, IDaddr, new AsyncModeMan(devinfo.@async.bAllMsg, devinfo.@async.bMultiPkg, false));
        }
        #endregion
    }
}
