/*
 * Copies per-channel block settings between live memories, channels or devices, and writes the
 * device's whole setup to a BinaryWriter in a fixed field order. CopyParams walks block_list. For
 * each matching block it picks an extra argument by tab, hands the source channel's parameters to
 * the block, and for crossovers recurses into the routed output modules. It then copies the bypass
 * flag and, if asked, pushes enable commands to the DSP through nucore. SaveSystemSetup and the
 * per-tab save helpers only write, so any reader must consume fields in exactly this order under
 * the same bOnlyPrData and manid conditions.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using Shared;

using CommonDefLibrary;
using DSPComponent;
using veltaVik.DataBlocks;

namespace veltaVik
{
    public partial class DeviceParams : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Copies from srcdev at (srclv, srcch, srctab) into this device at (dstlv, dstch, dsttab).
        /// With dsttab all every block is processed; otherwise only the first block whose tab
        /// equals dsttab is, and the loop breaks after it. bSendDSP also sends the resulting bypass
        /// and enable state to the hardware.
        /// </summary>
        public void CopyParams(DeviceParams srcdev, int srclv, int srcch, ApplicationTab srctab, int dstlv, int dstch, ApplicationTab dsttab, bool bSendDSP)
        {
            // Order in block_list matters: a return inside the percept checks below stops the
            // whole copy, so blocks later in the list are left untouched.
            foreach (GenericBlockParams block in block_list)
            {
                //srctab DEF means block srctab equals to block.my_tab
                if (block.my_tab == dsttab || dsttab == ApplicationTab.all)
                {
                    // Extra argument for block.CopyParams; blocks with no special case get a boxed
                    // 0.
                    object param = 0;
                    // With srctab all each block reads from its own tab; otherwise every block
                    // reads from srctab. Example: srctab eqin1 and dsttab eqout1 read the eqin1
                    // settings and write them into the eqout1 block.
                    ApplicationTab srcBlockTab = srctab != ApplicationTab.all ? srctab:block.my_tab;

                    // For the four EQ tabs the extra argument is the source channel's EQ type.
                    if (block.my_tab == ApplicationTab.eqin2 || block.my_tab == ApplicationTab.eqout1 || block.my_tab == ApplicationTab.eqin1 || block.my_tab == ApplicationTab.eqout2)
                    {
                        param = srcdev.GetEQType(srclv, srcch, srcBlockTab);

                        //filtershape copy
                        if (block.my_tab == ApplicationTab.eqout2)
                        {
                            // The destination's output percept filter type gates the eqout2 copy.
                            // IIRCascade skips this block, including its bypass. IIRParallel
                            // returns at once, so no later block is copied. A null result or any
                            // other type falls through to the normal copy.
                            PerceptChannelParams perceptParameter = GetCurrentParams(dstlv, dstch, ApplicationTab.perceptout) as PerceptChannelParams;
                            if (perceptParameter is not null)
                            {
                                if (perceptParameter.type == PerceptFilterTypeMan.IIRCascade)
                                    continue;
                                else if (perceptParameter.type == PerceptFilterTypeMan.IIRParallel)
                                    return;
                            }
                        }

                        if (block.my_tab == ApplicationTab.eqin2)
                        {
                            // Same gate as for eqout2, but it reads the destination's input
                            // percept settings for eqin2.
                            PerceptChannelParams perceptParameter = GetCurrentParams(dstlv, dstch, ApplicationTab.perceptin) as PerceptChannelParams;
                            if (perceptParameter is not null)
                            {
                                if (perceptParameter.type == PerceptFilterTypeMan.IIRCascade)
                                    continue;
                                else if (perceptParameter.type == PerceptFilterTypeMan.IIRParallel)
                                    return;
                            }
                        }
                    }
                    else if (block.my_tab == ApplicationTab.xover)
                    {
                        // The extra argument is true unless source and destination are the same
                        // device (equal SN) and the same live memory. Example: copying channel 1
                        // to channel 2 inside live memory 0 of one device passes false; copying
                        // from another live memory passes true.
                        bool isMaster = true;
                        if (srcdev.SN == this.SN && srclv == dstlv)
                            isMaster = false;
                        param = isMaster;
                    }
                    else if (block.my_tab == ApplicationTab.limiter) //limiter alignment
                    {
                        // Limiter blocks receive the source device's limiter alignment.
                        param = srcdev.GetLimiterAlignment();
                    }
                    else if (block.my_tab == ApplicationTab.firout)
                    { //fir alignment
                        // FIR output blocks receive the source device's FIR alignment. The
                        // destination's output percept type then gates the copy: LinPhFIR or
                        // MinPhFIR skips this block, and MixedPhFIR returns from the whole method.
                        param = srcdev.GetFIRAlignment();
                        PerceptChannelParams perceptParameter = GetCurrentParams(dstlv, dstch, ApplicationTab.perceptout) as PerceptChannelParams;
                        if (perceptParameter is not null)
                        {
                            if (perceptParameter.type == PerceptFilterTypeMan.LinPhFIR || perceptParameter.type == PerceptFilterTypeMan.MinPhFIR)
                                continue;
                            else if (perceptParameter.type == PerceptFilterTypeMan.MixedPhFIR)
                                return;
                        }
                    }
                    else if (block.my_tab == ApplicationTab.firin) //fir alignment
                    {
                        // Mirrors the firout case, using the destination's input percept settings.
                        param = srcdev.GetFIRAlignment();
                        //XN filtershape copy
                        PerceptChannelParams perceptParameter = GetCurrentParams(dstlv, dstch, ApplicationTab.perceptin) as PerceptChannelParams;
                        if (perceptParameter is not null)
                        {
                            if (perceptParameter.type == PerceptFilterTypeMan.LinPhFIR || perceptParameter.type == PerceptFilterTypeMan.MinPhFIR)
                                continue;
                            else if (perceptParameter.type == PerceptFilterTypeMan.MixedPhFIR)
                                return;
                        }
                    }

                    // The source parameters always come from srcdev at the source live memory and
                    // channel, read under srcBlockTab.
                    block.CopyParams(dstlv, dstch, param, srcdev.GetCurrentParams(srclv, srcch, srcBlockTab), bSendDSP);
                    // After a crossover copy, each band routed to an output channel (index >= 0)
                    // in the source has that output module copied into the output channel the
                    // destination routes the same band to. Example: source band_outch {2, -1, 5}
                    // and destination {0, 1, -1}: only band 0 copies, from output 2 into output 0.
                    // Band 1 is unrouted in the source and band 2 in the destination.
                    if (dsttab == ApplicationTab.xover)
                    { //crossover out filter(band_outlink)
                        XOVERChannelParams param_ = srcdev.GetCurrentParams(srclv, srcch, srcBlockTab) as XOVERChannelParams;
                        if (param_ is not null)
                        {
                            int band_outch_size = param_.out_map.band_outch.Length;
                            for (int band_out = 0; band_out < band_outch_size; band_out++)
                            {
                                if (param_.out_map.band_outch[band_out] >= 0)
                                {
                                    // The destination map is read again for each band; a null map
                                    // means no output module is copied for that band.
                                    XoverMap xoutmap = GetXoOutMap(dstlv, dstch);
                                    if (xoutmap is not null)
                                    {
                                        if (xoutmap.band_outch[band_out] >= 0)
                                            CopyParams(srcdev, srclv, param_.out_map.band_outch[band_out], ApplicationTab.outmodule, dstlv, xoutmap.band_outch[band_out], ApplicationTab.outmodule, bSendDSP);
                                    }
                                }
                            }
                        }
                    }

                    #region Bypass
                    // Copies the bypass flag from the source position to the destination position
                    // within this block. It runs after the parameter copy, so a skipped block
                    // keeps its old bypass.
                    block.SetBypass(dstlv, dstch, block.GetBypass(srclv, srcch));
                    if (bSendDSP)
                    {
                        // Direction 0 blocks use input-module opcodes and the rest use
                        // output-module ones. The opcode is chosen by dsttab, not by the block's
                        // tab, so with dsttab all an input block falls to INMOD_SET_ENABLE.
                        if (block.direction == 0)
                        {
                            if (dsttab == ApplicationTab.eqin1)
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.INMOD_PEQ_ENABLE, dstlv, dstch, 0, block.GetBypass(dstlv, dstch));
                            else if (dsttab == ApplicationTab.INPUT_CORR)
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.INMOD_CORR_ENABLE, dstlv, dstch, 0, block.GetBypass(dstlv, dstch));
                            else if (dsttab == ApplicationTab.eqin2)
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.INMOD_EQ_ENABLE, dstlv, dstch, 0, block.GetBypass(dstlv, dstch));
                            else if (dsttab == ApplicationTab.INPUT_XOVER)
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.INMOD_XOVER_ENABLE, dstlv, dstch, 0, block.GetBypass(dstlv, dstch));
                            else if (dsttab == ApplicationTab.ACTIVATIONDELAY)
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.INMOD_ACTDELAY_ENABLE, dstlv, dstch, 0, block.GetBypass(dstlv, dstch));
                            else if (dsttab == ApplicationTab.xover)
                            {
                                // Crossover enable goes to each output channel the destination
                                // crossover routes a band to, with value 0, instead of to the
                                // crossover channel itself.
                                XOVERChannelParams param_ = GetCurrentParams(dstlv, dstch, srcBlockTab) as XOVERChannelParams;
                                if (param_ is not null)
                                {
                                    int band_outch_size = param_.out_map.band_outch.Length;
                                    for (int band_out = 0; band_out < band_outch_size; band_out++)
                                    {
                                        int band_outch = param_.out_map.band_outch[band_out];
                                        if (band_outch >= 0)
                                            nucore.DSPSendCommand(SN, false, (int)DevOpcode.OUTMOD_SET_ENABLE, dstlv, band_outch, 0, 0);
                                    }
                                }
                            }
                            else
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.INMOD_SET_ENABLE, dstlv, dstch, 0, 0);
                        }
                        else
                        {
                            // On the output side only DOWNMIX sends its bypass value; every other
                            // output tab sends OUTMOD_SET_ENABLE with 0.
                            if (dsttab == ApplicationTab.DOWNMIX)
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.BLOCK_DOWNMIX_ENABLE, dstlv, dstch, 0, block.GetBypass(dstlv, dstch));
                            else
                                nucore.DSPSendCommand(SN, false, (int)DevOpcode.OUTMOD_SET_ENABLE, dstlv, dstch, 0, 0);
                        }
                    }
                    #endregion Bypass
                    // A single-tab copy ends after the first matching block, even when the percept
                    // gate did not skip it.
                    if (dsttab != ApplicationTab.all)
                        break; //one tab copy, exit loop
                }
            }
        }

        #region Save File
        /// <summary>
        /// Serializes the setup with int 1/0 for every bool. When bOnlyPrData is true, the
        /// hardware, firmware, network and security sections are skipped. The per-live-memory
        /// channel data, preset table, live-memory info, per-block flag tables and trailing
        /// managers are still written, so both layouts share their start and end.
        /// </summary>
        public void SaveSystemSetup(BinaryWriter bw, int manid, bool bOnlyPrData = false)
        {
            // The counts go first so a reader can size the per-live-memory loops that follow. The
            // same pin and module counts appear again later in the full-setup section.
            int num_lv = NumLiveMem;
            bw.Write(num_lv);

            bw.Write(NumPinIn);
            bw.Write(NumPinOut);
            bw.Write(NumModIn);
            bw.Write(NumModOut);

            bw.Write(devinfo.boardInfo.num_HW_in);
            bw.Write(devinfo.boardInfo.num_HW_out);
            bw.Write(devinfo.boardInfo.num_aux_ad);
            bw.Write(devinfo.boardInfo.num_aux_in);
            bw.Write(devinfo.boardInfo.num_aux_out);

            // Each live memory writes pin inputs, pin outputs, input modules and output modules,
            // then extra codec fields for inputs and outputs. The jagged arrays must hold at least
            // num_lv rows of the matching channel counts.
            for (int lv = 0; lv < num_lv; lv++)
            {
                //input
                for (int ch = 0; ch < NumPinIn; ch++)
                {
                    bw.Write(pin_input[lv][ch].enable ? 1 : 0);
                    bw.Write(pin_input[lv][ch].mute ? 1 : 0);
                    bw.Write(pin_input[lv][ch].solo ? 1 : 0);
                    bw.Write(pin_input[lv][ch].codec.gain);
                    bw.Write(pin_input[lv][ch].codec.bLineBoost ? 1 : 0);
                    Utility.SaveStringInFile(bw, pin_input[lv][ch].label, CommonDef.DSPNAME_MAXLEN, false);
                    bw.Write(pin_input[lv][ch].source_idx);
                    bw.Write((int)pin_input[lv][ch].source_side);
                }

                //output
                for (int ch = 0; ch < NumPinOut; ch++)
                {
                    bw.Write(pin_output[lv][ch].enable ? 1 : 0);
                    bw.Write(pin_output[lv][ch].mute ? 1 : 0);
                    bw.Write(pin_output[lv][ch].solo ? 1 : 0);
                    Utility.SaveStringInFile(bw, pin_output[lv][ch].label, CommonDef.DSPNAME_MAXLEN, false);

                    bw.Write(pin_output[lv][ch].ampl.bLimiterEnable ? 1 : 0);
                    bw.Write(pin_output[lv][ch].ampl.limiter.thPeak);
                    bw.Write(pin_output[lv][ch].ampl.limiter.thRMS);
                    bw.Write(pin_output[lv][ch].ampl.limiter.bPeak ? 1 : 0);
                    bw.Write(pin_output[lv][ch].ampl.limiter.bRMS ? 1 : 0);
                    bw.Write(pin_output[lv][ch].ampl.limiter.bUsedByLimHW ? 1 : 0);
                    bw.Write(pin_output[lv][ch].ampl.limiter.pinout_limhw);

                    // Each limiter time is written twice: first converted from reference units to
                    // milliseconds by Utility.ConvertDelay, then as the raw reference value.
                    bw.Write(Utility.ConvertDelay(UMType.reference, pin_output[lv][ch].ampl.limiter.release_time, UMType.msec, 0));
                    bw.Write(pin_output[lv][ch].ampl.limiter.release_time);
                    bw.Write(Utility.ConvertDelay(UMType.reference, pin_output[lv][ch].ampl.limiter.lookahead_time, UMType.msec, 0));
                    bw.Write(pin_output[lv][ch].ampl.limiter.lookahead_time);
                    bw.Write(Utility.ConvertDelay(UMType.reference, pin_output[lv][ch].ampl.limiter.attack_time, UMType.msec, 0));
                    bw.Write(pin_output[lv][ch].ampl.limiter.attack_time);

                    bw.Write(pin_output[lv][ch].outmod);
                    bw.Write(pin_output[lv][ch].pt_index);
                }

                //in module
                for (int ch = 0; ch < NumModIn; ch++)
                {
                    bw.Write(module_input[lv][ch].bMute ? 1 : 0);
                    bw.Write(module_input[lv][ch].zone_id);
                    bw.Write((int)module_input[lv][ch].zone_type);
                    bw.Write((int)module_input[lv][ch].zone_xotype);
                }

                //out module
                for (int ch = 0; ch < NumModOut; ch++)
                {
                    bw.Write(module_output[lv][ch].bMute ? 1 : 0);
                    bw.Write(module_output[lv][ch].zone_id);
                    bw.Write((int)module_output[lv][ch].zone_type);
                    bw.Write((int)module_output[lv][ch].zone_xotype);
                }

                // These codec fields come after the module records, not inside each input's
                // earlier record, and a reader must follow the same split.
                for (int ch = 0; ch < NumPinIn; ch++)
                {
                    bw.Write(pin_input[lv][ch].codec.phGain);
                    bw.Write(pin_input[lv][ch].codec.bPhantom ? 1 : 0);
                    bw.Write(pin_input[lv][ch].codec.bPhReduction ? 1 : 0);
                    bw.Write(pin_input[lv][ch].codec.bSPDIFtoslink ? 1 : 0);
                    bw.Write(pin_input[lv][ch].codec.bBalanced ? 1 : 0);
                }

                for (int ch = 0; ch < NumPinOut; ch++)
                {
                    bw.Write(pin_output[lv][ch].codec.gain);
                    bw.Write(pin_output[lv][ch].codec.bSPDIFtoslink ? 1 : 0);
                    bw.Write(pin_output[lv][ch].codec.bBalanced ? 1 : 0);
                }
            }

            // The following block is only written for a full setup.
            if (!bOnlyPrData)
            {
                bw.Write(GetHWLimiterAlignment() ? 1 : 0);

                for (int ch = 0; ch < NumPinOut; ch++)
                {
                    bw.Write(pin_amplifier[ch].gain);
                    bw.Write(pin_amplifier[ch].maxvolt);
                    // The amplifier mode comes from board info. If that array is null or shorter
                    // than NumPinOut, 0 is written so every channel record keeps the same size.
                    if (devinfo.boardInfo.pin_amplifier != null && ch < devinfo.boardInfo.pin_amplifier.Length)
                        bw.Write(devinfo.boardInfo.pin_amplifier[ch].mode);
                    else
                        bw.Write((int)0);
                    bw.Write(pin_amplifier[ch].resistance);
                    bw.Write(pin_amplifier[ch].impedance);
                    bw.Write(pin_amplifier[ch].powermute ? 1 : 0);
                    bw.Write(pin_amplifier[ch].powerdown ? 1 : 0);
                    bw.Write(pin_amplifier[ch].enable ? 1 : 0);
                }

                bw.Write((int)devinfo.Gender);
                bw.Write((int)devinfo.Inconsistent);

                bw.Write(devinfo.IsSync ? 1 : 0);

                devinfo.fwInfo.version.Save(bw); //4*2
                bw.Write(devinfo.fwInfo.patch_rev);
                bw.Write(devinfo.fwInfo.bootloader_rev);

                bw.Write(devinfo.boardInfo.SN); //4*2
                bw.Write(devinfo.boardInfo.daughterSN); //4*2
                bw.Write(virtual_from_realSN); //4*2
                bw.Write(devinfo.boardInfo.num_HW_in);
                bw.Write(devinfo.boardInfo.num_HW_out);
                bw.Write(NumPinIn);
                bw.Write(NumPinOut);
                bw.Write(NumModIn);
                bw.Write(NumModOut);

                bw.Write(NumModInLight);
                bw.Write(NumModOutLight);

                bw.Write(devinfo.man_prodID);

                bw.Write(devinfo.fwInfo.available_LCD);
                bw.Write(devinfo.fwInfo.available_standBy_manual);
                bw.Write(devinfo.fwInfo.available_standBy_auto);
                bw.Write(devinfo.fwInfo.available_amplistandBy_auto);
                bw.Write(devinfo.fwInfo.available_LowPowerRTInfo);
                bw.Write(devinfo.fwInfo.available_thermalMonitor);
                bw.Write(devinfo.fwInfo.available_logevent);
                // Perceptual-block availability serializes itself at this point in the stream.
                devinfo.fwInfo.available_perceptblock.SaveInFile(bw);
                bw.Write(devinfo.fwInfo.available_HLProtocol);
                bw.Write(devinfo.fwInfo.num_preset);
                bw.Write(devinfo.fwInfo.fir_ordermax);
                bw.Write(devinfo.fwInfo.maxsweep_len);
                bw.Write(devinfo.fwInfo.testloopIO_maxpath);
                bw.Write(devinfo.fwInfo.out_level_deprecated);
                // incodec_ref and outcodec_ref are indexed up to NumPinIn and NumPinOut, so they
                // must have at least that many entries.
                for (int i = 0; i < NumPinIn; i++)
                    devinfo.fwInfo.incodec_ref[i].SaveInFile(bw);
                for (int ch = 0; ch < NumPinOut; ch++)
                    devinfo.fwInfo.outcodec_ref[ch].SaveInFile(bw);
                // manid & 0xFF00 keeps only bits 8 to 15, so the low byte is ignored. For example
                // 0x1203 and 0x12FF compare alike. For SOLNEREX that field is left out of the
                // stream.
                if ((manid & 0xFF00) != MANID.SOLNEREX)
                    bw.Write(devinfo.fwInfo.available_zoneeq);
                bw.Write(devinfo.fwInfo.available_ledRGB);

                bw.Write(devinfo.boardInfo.CoreVer);
                bw.Write(devinfo.boardInfo.BoardVer);
                bw.Write(devinfo.boardInfo.BoardFamily);
                bw.Write(devinfo.boardInfo.HWFix_Revision);

                bw.Write((int)FWType);

                bw.Write(devinfo.comm_info.ID);
                Utility.SaveStringInFile(bw, devinfo.Name, CommonDef.DSPNAME_MAXLEN, false);
                bw.Write((int)devinfo.audio_settings.SampleRate);
                bw.Write(devinfo.master_gain);

                bw.Write(devinfo.master_mute ? 1 : 0);

                bw.Write(devinfo.boardInfo.DSPModel);
                bw.Write(devinfo.boardInfo.MCUModel);
                bw.Write(devinfo.boardInfo.FlashModel);
                bw.Write(devinfo.boardInfo.clock);
                bw.Write(devinfo.boardInfo.BTModel);
                bw.Write(devinfo.boardInfo.manufacturer_id);
                Utility.SaveStringInFile(bw, devinfo.boardInfo.model_name, 20, false);

                bw.Write((devinfo.boardInfo.comm_interface.bRS232 == true) ? 1 : 0);
                bw.Write((devinfo.boardInfo.comm_interface.bRS485 == true) ? 1 : 0); //dump comm_interface
                bw.Write((devinfo.boardInfo.comm_interface.bUSB == true) ? 1 : 0);
                bw.Write((devinfo.boardInfo.comm_interface.bEthernet == true) ? 1 : 0);
                bw.Write((devinfo.boardInfo.comm_interface.bBluetooth == true) ? 1 : 0);

                // These loops use the board's hardware counts written earlier, not
                // NumPinIn/NumPinOut. The board pin arrays must hold that many entries, and a
                // reader can size them from those earlier fields.
                for (int ch = 0; ch < devinfo.boardInfo.num_HW_out; ch++)
                {
                    bw.Write(devinfo.boardInfo.pin_amplifier[ch].IDtype);
                    bw.Write(devinfo.boardInfo.pin_amplifier[ch].idx);
                    bw.Write(devinfo.boardInfo.pin_amplifier[ch].ch);
                }

                for (int ch = 0; ch < devinfo.boardInfo.num_HW_out; ch++)
                {
                    bw.Write(devinfo.boardInfo.pin_dac[ch].IDtype);
                    bw.Write(devinfo.boardInfo.pin_dac[ch].idx);
                    bw.Write(devinfo.boardInfo.pin_dac[ch].ch);
                }

                for (int ch = 0; ch < devinfo.boardInfo.num_HW_in; ch++)
                {
                    bw.Write(devinfo.boardInfo.pin_adc[ch].IDtype);
                    bw.Write(devinfo.boardInfo.pin_adc[ch].idx);
                    bw.Write(devinfo.boardInfo.pin_adc[ch].ch);
                }

                for (int ch = 0; ch < devinfo.boardInfo.num_HW_in; ch++)
                {
                    bw.Write(devinfo.boardInfo.pin_premic[ch].IDtype);
                    bw.Write(devinfo.boardInfo.pin_premic[ch].idx);
                    bw.Write(devinfo.boardInfo.pin_premic[ch].ch);
                }

                gpio.SaveInFile(bw);
                extHWctr.SaveInFile(bw, manid);

                devinfo.audio_settings.standby.SaveInFile(bw);
                devinfo.audio_settings.amplistandby.SaveInFile(bw);
                bw.Write((int)devinfo.audio_settings.FrameSize);
                // Exactly 20 frame-size and 20 sample-rate flags are written, whatever the
                // firmware actually supports.
                for (int i = 0; i < 20; i++)
                    bw.Write(devinfo.fwInfo.availableFS[i] ? 1 : 0);
                for (int i = 0; i < 20; i++)
                    bw.Write(devinfo.fwInfo.availableSR[i] ? 1 : 0);

                bw.Write(devinfo.audio_settings.bMicFront ? 1 : 0);
                bw.Write(devinfo.audio_settings.bSRDante ? 1 : 0);

                bw.Write(devinfo.boardInfo.num_aux_ad);
                bw.Write(devinfo.boardInfo.num_aux_in);
                bw.Write(devinfo.boardInfo.num_aux_out);

                for (int ch = 0; ch < devinfo.boardInfo.num_aux_in; ch++)
                {
                    bw.Write(devinfo.boardInfo.pin_aux_in[ch].IDtype);
                    bw.Write(devinfo.boardInfo.pin_aux_in[ch].ch);
                }
                for (int ch = 0; ch < devinfo.boardInfo.num_aux_out; ch++)
                {
                    bw.Write(devinfo.boardInfo.pin_aux_out[ch].IDtype);
                    bw.Write(devinfo.boardInfo.pin_aux_out[ch].ch);
                }
                for (int ch = 0; ch < devinfo.boardInfo.num_aux_ad; ch++)
                {
                    bw.Write(devinfo.boardInfo.pin_aux_ad[ch].IDtype);
                    bw.Write(devinfo.boardInfo.pin_aux_ad[ch].ch);
                }

                bw.Write(devinfo.PositionLeft);
                bw.Write(devinfo.PositionTop);

                // A null label list is written as count 0, the same as an empty one.
                if (module_userlabel_list == null)
                    bw.Write(0);
                else
                {
                    bw.Write(module_userlabel_list.Count);
                    foreach (var param in module_userlabel_list)
                        param.SaveInFile(bw);
                }
            }

            {
                // This section runs whatever bOnlyPrData is. The preset count comes from
                // fwInfo.num_preset, not from preset_info's length, so preset_info must have at
                // least that many entries. A null preset_info writes just 0.
                if (devinfo.preset_info == null)
                    bw.Write(0);
                else
                {
                    bw.Write(devinfo.fwInfo.num_preset);
                    for (int pr = 0; pr < devinfo.fwInfo.num_preset; ++pr)
                    {
                        Utility.SaveStringInFile(bw, devinfo.preset_info[pr].label, CommonDef.DSPNAME_MAXLEN, false);
                        bw.Write(devinfo.preset_info[pr].bEmpty ? 1 : 0);
                        bw.Write(devinfo.preset_info[pr].id);
                        bw.Write(devinfo.preset_info[pr].map_size);
                        for (int n = 0; n < devinfo.preset_info[pr].map_size; ++n)
                        {
                            // Each of the four routing arrays is written with its length first, so
                            // a reader can read them without knowing their size in advance.
                            int array_size = devinfo.preset_info[pr].map[n].mixer.input.Length; //fixed length
                            bw.Write(array_size);
                            for (int i = 0; i < array_size; i++)
                                bw.Write(devinfo.preset_info[pr].map[n].mixer.input[i] ? 1 : 0);

                            array_size = devinfo.preset_info[pr].map[n].xo_out.band_outch.Length;
                            bw.Write(array_size);
                            for (int i = 0; i < array_size; i++)
                                bw.Write(devinfo.preset_info[pr].map[n].xo_out.band_outch[i]);

                            array_size = devinfo.preset_info[pr].map[n].xo_out.output.Length;
                            bw.Write(array_size);
                            for (int i = 0; i < array_size; i++)
                                bw.Write(devinfo.preset_info[pr].map[n].xo_out.output[i] ? 1 : 0);

                            array_size = devinfo.preset_info[pr].map[n].xo_in.input.Length;
                            bw.Write(array_size);
                            for (int i = 0; i < array_size; i++)
                                bw.Write(devinfo.preset_info[pr].map[n].xo_in.input[i] ? 1 : 0);
                        }
                    }
                }
            }
            // Live-memory info is written in both layouts, one triple per live memory.
            for (int lv = 0; lv < num_lv; lv++)
            {
                bw.Write(devinfo.live_info[lv].preset);
                bw.Write(devinfo.live_info[lv].bModified ? 1 : 0);
                bw.Write(devinfo.live_info[lv].bEmpty ? 1 : 0);
            }

            if (!bOnlyPrData) //skip until here
            {
                bw.Write(2); //db from 2

                bw.Write((uint)devinfo.comm_info.handle);
                // Four address parts, each cast to uint.
                for (int i = 0; i < 4; i++)
                    bw.Write((uint)devinfo.comm_info.Address[i]);
                bw.Write(devinfo.comm_info.subnetmask);
                bw.Write(devinfo.comm_info.gateway);
                bw.Write(devinfo.comm_info.bUseDHCP ? 1 : 0);
                bw.Write(devinfo.comm_info.macaddress);

                bw.Write(devinfo.security.Password);
                bw.Write(devinfo.security.IsLocked ? 1 : 0);

                // Always 20 lock values, one per firmware tab position. Positions that resolve to
                // ApplicationTab.other are written as Unlocked.
                for (int ch = 0; ch < 20; ch++)
                {
                    ApplicationTab c_tab = nucore.GetCurrentFWTAbList_byPos(this, ch, false);
                    LockType lock_value = LockType.Unlocked;
                    if (c_tab != ApplicationTab.other)
                        lock_value = GetBlockLock(c_tab, true);
                    bw.Write((int)lock_value);
                }

                bw.Write((int)devinfo.security.lock_functions_pswdlvl.blocks.speakerblock);
                devinfo.security.lock_functions_pswdlvl.features.SaveInFile(bw, manid);

                // Another 20 position-based entries for the manufacturer-level block locks. Here
                // the tab is passed through even when it is other, and the lock set decides what
                // to write.
                for (int ch = 0; ch < 20; ch++)
                {
                    ApplicationTab c_tab = nucore.GetCurrentFWTAbList_byPos(this, ch, false);
                    devinfo.security.lock_functions_manlvl.blocks.SaveInFile(bw, c_tab);
                }
                devinfo.security.lock_functions_manlvl.features.SaveInFile(bw, manid);
                devinfo.fwInfo.lock_features.SaveInFile(bw, manid);

                bw.Write(devinfo.security.LCDpswd);

                bw.Write(bluetooth.pincode);
                bw.Write(bluetooth.bEnable ? 1 : 0);
                bw.Write(bluetooth.bAutoVisible ? 1 : 0);

                bw.Write(devinfo.state.bRTInfo_LowPower ? 1 : 0);
                bw.Write(devinfo.state.bCPUOverload ? 1 : 0);
                bw.Write(devinfo.state.bStreaming ? 1 : 0);
                bw.Write(devinfo.bFinalized ? 1 : 0);
                bw.Write(devinfo.state.bSPDIF_datapresent ? 1 : 0);
                bw.Write(devinfo.state.bIdentify ? 1 : 0);
                bw.Write(keepalive.DisableAll ? 1 : 0);

                bw.Write(devinfo.state.bExtConnected ? 1 : 0);
                bw.Write(devinfo.state.cpu_load);

                // A fixed 13 license entries.
                for (int i = 0; i < 13; i++)
                    bw.Write(devinfo.lic_array[i]);
            }

            // effect bypass
            foreach (GenericBlockParams block in block_list)
            {
                // Every per-block table below writes num_lv × NumModMax ints per block in
                // block_list order, using NumModMax for input and output blocks alike. Example: 3
                // blocks, 2 live memories and NumModMax 8 give 48 ints per table.
                for (int lv = 0; lv < num_lv; lv++)
                {
                    for (int ch = 0; ch < NumModMax; ch++)
                    {
                        bool bypass = block.GetBypass(lv, ch);
                        bw.Write(bypass ? 1 : 0);
                    }
                }
            }

            foreach (GenericBlockParams block in block_list)
            {
                for (int lv = 0; lv < num_lv; lv++)
                {
                    for (int ch = 0; ch < NumModMax; ch++)
                    {
                        // The stored value is GetHidden's result as returned.
                        bool bVisible = block.GetHidden(lv, ch);
                        bw.Write(bVisible ? 1 : 0);
                    }
                }
            }

            // The in-app hidden table and the UI-lock table are only written when the manid high
            // byte is not SOLNEREX. The overview table after them is always written.
            if ((manid & 0xFF00) != MANID.SOLNEREX)
            {
                foreach (GenericBlockParams block in block_list)
                {
                    for (int lv = 0; lv < num_lv; lv++)
                    {
                        for (int ch = 0; ch < NumModMax; ch++)
                        {
                            bool bVisible = block.GetHidden_inApp(lv, ch);
                            bw.Write(bVisible ? 1 : 0);
                        }
                    }
                }

                foreach (GenericBlockParams block in block_list)
                {
                    for (int lv = 0; lv < num_lv; lv++)
                    {
                        for (int ch = 0; ch < NumModMax; ch++)
                        {
                            bool bLockUI = block.GetLockUI(lv, ch);
                            bw.Write(bLockUI ? 1 : 0);
                        }
                    }
                }
            }

            foreach (GenericBlockParams block in block_list)
            {
                for (int lv = 0; lv < num_lv; lv++)
                {
                    for (int ch = 0; ch < NumModMax; ch++)
                    {
                        bool bVisible = block.GetShown_inOverview(lv, ch);
                        bw.Write(bVisible ? 1 : 0);
                    }
                }
            }

            // The trailing managers write their own sections last, three of them given manid.
            sources.SaveInFile(bw, manid);
            zones.SaveInFile(bw, manid);
            probe_manager.SaveInFile(bw, manid);
            ledRGB.SaveInFile(bw);
        }

        /// <summary>
        /// Writes one live-memory channel for the blocks tab selects. all writes every block,
        /// allinput only direction-0 blocks, and alloutput only direction-1 blocks. Any other tab
        /// writes just the first block whose my_tab matches, or nothing if none does.
        /// </summary>
        public void SaveLiveMemDataInFile(BinaryWriter bw, int lv, int ch, int manid, ApplicationTab tab = ApplicationTab.all)
        {
            foreach (GenericBlockParams block in block_list)
            {
                if (tab == ApplicationTab.all || (tab == ApplicationTab.allinput && block.direction == 0) || (tab == ApplicationTab.alloutput && block.direction == 1))
                {
                    block.SaveLiveMemDataInFile_Binary(bw, lv, ch, manid);
                }
                else if (block.my_tab == tab)
                {
                    block.SaveLiveMemDataInFile_Binary(bw, lv, ch, manid);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same tab selection as SaveLiveMemDataInFile, but writes each block's
        /// hardware-preset data for channel ch, with no live memory.
        /// </summary>
        public void SaveHWPresetDataInFile(BinaryWriter bw, int ch, int manid, ApplicationTab tab = ApplicationTab.all)
        {
            foreach (GenericBlockParams block in block_list)
            {
                if (tab == ApplicationTab.all || (tab == ApplicationTab.allinput && block.direction == 0) || (tab == ApplicationTab.alloutput && block.direction == 1))
                {
                    block.SaveHWPresetDataInFile_Binary(bw, ch, manid);
                }
                else if (block.my_tab == tab)
                {
                    block.SaveHWPresetDataInFile_Binary(bw, ch, manid);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same tab selection to write each chosen block's link manager.
        /// </summary>
        public void SaveLinkBlockInFile(BinaryWriter bw, ApplicationTab tab = ApplicationTab.all)
        {
            foreach (GenericBlockParams block in block_list)
            {
                if (tab == ApplicationTab.all || (tab == ApplicationTab.allinput && block.direction == 0) || (tab == ApplicationTab.alloutput && block.direction == 1))
                {
                    block.linkman.SaveInFile_Binary(bw);
                }
                else if (block.my_tab == tab)
                {
                    block.linkman.SaveInFile_Binary(bw);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the link manager of the first block whose tab equals tab, or null when none
        /// matches. Unlike the save helpers above, all, allinput and alloutput get no special
        /// handling here.
        /// </summary>
        public LinkBlockManager GetLinkManager(ApplicationTab tab)
        {
            foreach (GenericBlockParams block in block_list)
            {
                if (block.my_tab == tab)
                {
                    return block.linkman;
                }
            }
            return null;
        }
        #endregion Save File
    }
}
