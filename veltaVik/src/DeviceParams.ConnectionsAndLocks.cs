/*
 * Answers routing questions about the mixer, crossover and output matrices, checks proposed
 * connections against zone rules, and passes bulk operations to the entries of block_list:
 * defaults, parameter loads, bypass, link groups, hidden and shown flags, and UI locks. Most
 * methods take a live memory index and a channel index and read per-memory arrays such as
 * pin_input, module_input and module_output, so callers must pass indices valid for the current
 * configuration. Block methods find a block by its my_tab or its direction. The list-based getters
 * and setters walk block_list in the same order, so a list produced by a Get call for one
 * direction maps back by position through the matching Set call. UpdateDataAfterSynch rebuilds
 * crossover and percept state for one or all live memories from arrays received after a
 * synchronization. The keep-alive methods toggle keep-alive and log each change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using NUCoreCommunication;
using System.ComponentModel;
using Shared;
using Telerik.Windows.Controls;
using DSPComponent;
using SciChart.Charting.Visuals;
using SciChart.Charting.Model.DataSeries;
using System.Windows.Media.Media3D;
using CommonDefLibrary;
using Telerik.Windows.Controls.GridView;
using System.Linq;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        /// <summary>
        /// Zone id tested as the ANC zone: ConnectionIsValid refuses input routing to a module
        /// input with this id, and HasOutModuleANCZone reports an output module whose own zone, or
        /// whose crossover inputs, carry it.
        /// </summary>
        private const uint ZoneIdANC = 0xFFFFFFFE;
        /// <summary>
        /// Together with uint.MaxValue, which the checks treat as "no zone", this is the only zone
        /// id that the crossover zone checks in ConnectionIsValid accept.
        /// </summary>
        private const uint ZoneIdAncXover = 0xFFFFFFFC;
        /// <summary>
        /// Cast to ZoneXoverType in UpdateDataAfterSynch; an input module with this crossover type
        /// fills slot 1 of an output's percept pair list instead of slot 0.
        /// </summary>
        private const int ZoneXoverTypeANC = 13;
        /// <summary>
        /// Sent by SetHiddenBlocks_inApp and SetShownBlocks_inOverview when the tab's block has
        /// input direction; output blocks use DevOpcode.OUTMOD_SET_ENABLE instead.
        /// </summary>
        private const int InModuleSetOnOffOpcode = 0xFF08;
        /// <summary>
        /// Log type passed to logman.Log when DisableKeepAlive actually changes the keep-alive
        /// state.
        /// </summary>
        private const uint NetworkKeepAliveLogType = 0x8026;

        /// <summary>
        /// Return true if a connection src-dst exists
        /// </summary>
        /// <param name="type">connection type</param>
        /// <param name="chin">source channel</param>
        /// <param name="chout">destination channel</param>
        /// <returns></returns>
        public bool IsChannelConnected(MixerMatrixType type, int chin, int chout)
        {
            // The live memory comes from the application's nucore instance, not from this object's
            // nucore field as in ConnectionIsValid.
            int iMem = (Application.Current as App).nucore.CurrLiveMem;

            bool res = false;
            // A device flagged IsFake reports no connection of any type.
            if (IsFake)
                return res;

            // Input matrix: chin is a pin and chout a mixer output. The result is true only if the
            // pin index is in range, the pin is enabled and a mixer map exists; a missing map
            // leaves false.
            if (type == MixerMatrixType.input)
            {
                if (chin < this.NumPinIn && pin_input[iMem][chin].enable)
                {
                    MixerMap m = GetMixerMap(iMem, chout);
                     if (m != null)
                         res = m.input[chin];
                }
            }
            else if (type == MixerMatrixType.channel_in)
            {
                // Crossover input matrix: the input map of crossover channel chout, indexed by
                // module input chin. There is no range or null check here, so both indices must be
                // valid.
                res = GetXoInMap(iMem, chout).input[chin];
            }
            else if (type == MixerMatrixType.channel_out)
            {
                // Crossover output matrix: the output map of crossover channel chin, indexed by
                // output module chout.
                res = GetXoOutMap(iMem, chin).output[chout];
            }
            else if (type == MixerMatrixType.output)
            {
                // Output matrix: an enabled pin chout is connected when its outmod equals module
                // chin. For example, outmod 3 and chin 3 give true, while outmod 3 and chin 2 give
                // false.
                if (chout < this.NumPinOut && pin_output[iMem][chout].enable)
                    res = pin_output[iMem][chout].outmod == chin;
            }
            return res;
        }


        #region check rights
        //Function to check connection consistency:
        //return true if connection is allowed
        public bool ConnectionIsValid(MixerMatrixType mixerType, int idxch1, int idxch2, bool bCreate, bool bShowWarning, bool bCheckZone, Window hRef)
        {
            // Each branch below returns false as soon as a rule fails. Any case not rejected,
            // including an unhandled mixer type, falls through to true.
            int iMem = nucore.CurrLiveMem;

            if (mixerType == MixerMatrixType.input)
            {
                // For the input matrix, idxch1 is a pin and idxch2 a module input. Zone rules run
                // only when bCheckZone is set. A module input in the ANC zone is always refused.
                if (bCheckZone)
                {
                    // allow (for Pin/Source) all exclude for ANC zone
                    if (idxch2 < NumModIn && module_input[iMem][idxch2].zone_id == ZoneIdANC)
                    {
                        // The warning is optional, but the refusal is not: false is returned
                        // whether or not a message box is shown.
                        if (bShowWarning)
                            nucore.ShowMessageBox(hRef, MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg((MsgID)260));
                        return false;
                    }

                    // Only when creating: a pin with no source (source_idx -1) may not feed a
                    // module input that already has a zone (zone_id other than uint.MaxValue).
                    if (bCreate && idxch1 < NumPinIn && idxch2 < NumModIn && module_input[iMem][idxch2].zone_id != uint.MaxValue && pin_input[iMem][idxch1].source_idx == -1)
                    {
                        if (bShowWarning)
                            nucore.ShowMessageBox(hRef, MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg((MsgID)213));
                        return false;
                    }
                }
            }
            else if (mixerType == MixerMatrixType.channel_in)  // solnerex 5
            {
                if (bCheckZone)
                {
                    // For crossover inputs, idxch1 is a module input and idxch2 a crossover
                    // channel. The output zone is taken from the first output linked to the
                    // crossover's band 0.
                    if (idxch1 < NumModIn)
                    {
                        // first check input channel type
                        uint zone_in = module_input[iMem][idxch1].zone_id;
                        uint zone_out = uint.MaxValue;

                        // check first output linked to current xover filter band
                        int iModOut = -1;
                        // If no output map exists, or its band_outch[0] is negative or past
                        // NumModOut, zone_out stays uint.MaxValue and the output side counts as
                        // unzoned.
                        XoverMap out_map = GetXoOutMap(iMem, idxch2);
                        if (out_map != null)
                            iModOut = out_map.band_outch[0];

                        if (iModOut >= 0 && iModOut < NumModOut)
                            zone_out = module_output[iMem][iModOut].zone_id;


                        // check type
                        if ((zone_in == ZoneIdAncXover || zone_in == uint.MaxValue) &&
                            ((zone_out == ZoneIdAncXover || zone_out == uint.MaxValue) && this.nucore.admin.IsLoaded) ||
                            (zone_in == uint.MaxValue && zone_out == uint.MaxValue))
                        {
                        }
                        else
                        {
                            // The condition above groups as (in ok AND out ok AND admin loaded) OR
                            // (both unzoned), because && binds tighter than ||. Here "ok" means
                            // unzoned or ZoneIdAncXover. For example, in = ZoneIdAncXover and out
                            // = uint.MaxValue is accepted only while nucore.admin.IsLoaded; with
                            // both unzoned it is always accepted.
                            if (bShowWarning)
                                nucore.ShowMessageBox(hRef, MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg((MsgID)159));
                            return false;
                        }

                    }
                }
            }
            else if (mixerType == MixerMatrixType.channel_out) // solnerex 5
            {
                // For crossover outputs, idxch1 is a crossover channel and idxch2 an output
                // module. When creating, an output that already has a crossover channel and band
                // is refused, so each output stays bound to one band.
                if (bCreate)
                {
                    int old_xoCh = -1;
                    int old_xoBand = -1;
                    GetXoOutChBand(iMem, idxch2, ref old_xoCh, ref old_xoBand);
                    if (old_xoCh >= 0 && old_xoBand >= 0)
                    {
                        //from mod select another xover filter
                        return false;
                    }

                    // Also refused when creating is a duplicate, where this crossover channel
                    // already drives this output.
                    XoverMap current_map = GetXoOutMap(iMem, idxch1);
                    if (current_map != null && idxch2 < this.NumModOut && current_map.output[idxch2])
                    {
                        //same mod, same filter?
                        return false;
                    }
                }

                // Same zone rule as for crossover inputs, but the zones are read directly from
                // module_input[idxch1] and module_output[idxch2]. An index that is negative or out
                // of range counts as unzoned.
                if (bCheckZone)
                {
                    uint zone_in = uint.MaxValue;
                    uint zone_out = uint.MaxValue;

                    // first check input channel type
                    if (idxch1 >= 0 && idxch1 < this.NumModIn)
                        zone_in = module_input[iMem][idxch1].zone_id;

                    if (idxch2 >= 0 && idxch2 < this.NumModOut)
                        zone_out = module_output[iMem][idxch2].zone_id;

                    if ((zone_in == ZoneIdAncXover || zone_in == uint.MaxValue) &&
                        ((zone_out == ZoneIdAncXover || zone_out == uint.MaxValue) && this.nucore.admin.IsLoaded) ||
                        (zone_in == uint.MaxValue && zone_out == uint.MaxValue))
                    {
                    }
                    else
                    {
                        if (bShowWarning)
                            nucore.ShowMessageBox(hRef, MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg((MsgID)159));
                        return false;
                    }

                }
            }
            else if (mixerType == MixerMatrixType.output) // solnerex 5
            {

                // Firmware older than the MATRIX_MOD revision cannot route in the output matrix.
                // The warning appears only when creating with bShowWarning, but every call is
                // refused.
                if (this.FWRevision < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    if (bCreate && bShowWarning)
                        nucore.ShowMessageBox(hRef, MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg((MsgID)111));
                    return false;
                }

                // A pin out of range, or one with pt_index >= 0, is refused silently, whatever
                // bShowWarning says.
                if (idxch2 >= this.NumPinOut || pin_output[iMem][idxch2].pt_index >= 0)
                    return false;

                // HasOutModuleANCZone also counts a module fed through a crossover whose inputs
                // are in the ANC zone, not only a module whose own zone is ANC.
                if (bCheckZone && HasOutModuleANCZone(iMem, idxch1))
                {
                    if (bShowWarning)
                        nucore.ShowMessageBox(hRef, MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg((MsgID)260));
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region ex-deviceReadWriteParams.cs
        /// <summary>
        /// Copies the communication info and the three async flags from src into this device. With
        /// bResetSrc, the source's handle is then zeroed so the source no longer refers to it.
        /// </summary>
        public void CopyCommInfoFrom(DeviceParams src, bool bResetSrc = false)
        {
            DeviceInfo dsp_src = src.devinfo;
            DeviceInfo dsp_des = this.devinfo;
            dsp_des.comm_info.CopyFrom(dsp_src.comm_info);
            dsp_des.async.bAllMsg = dsp_src.async.bAllMsg;
            dsp_des.async.bMultiPkg = dsp_src.async.bMultiPkg;
            dsp_des.async.bChangePage = dsp_src.async.bChangePage;
            if(bResetSrc)
                dsp_src.comm_info.handle = UIntPtr.Zero;
        }

        /// <summary>
        /// With no devinfo the answer is Unlocked; otherwise the manufacturer-level lock for the
        /// tab is returned.
        /// </summary>
        public LockType GetManufacturerBlockLock(ApplicationTab tab)
        {
            if (this.devinfo == null)
                return LockType.Unlocked;
            return this.devinfo.security.lock_functions_manlvl.GetBlockLock(tab);
        }
        #endregion

        #region ex-deviceReadWriteParamsUI.cs
        /// <summary>
        /// Every call builds a fresh, reset LockStruct through GetLockFuncts, so the answer
        /// reflects only what Reset leaves for the tab. breal is passed on but GetLockFuncts does
        /// not read it.
        /// </summary>
        public LockType GetBlockLock(ApplicationTab tab, bool breal = false)
            {
                return GetLockFuncts(breal).GetBlockLock(tab);
            }

        public Shared.LockStruct GetLockFuncts(bool breal = false)
        {
            LockStruct locks = new LockStruct();
            locks.Reset();
            return locks;
        }

        /// <summary>
        /// Returns OK without inspecting the device.
        /// </summary>
        public RightsCheckEnum CheckDeviceRights()
        {
            return RightsCheckEnum.OK;
        }

        /// <summary>
        /// Only IsFWHEDD firmware is scanned. The scan covers every input module, range 1 only (the
        /// range loop runs once), and every selector and mode position counted in extHWctr.num_pos.
        /// It returns true at the first FIR input preset found with bUseCustom not set. The chained
        /// breaks below stop all four loops once a match is found.
        /// </summary>
        public bool IsInFactory()
        {
            bool check_factory = false;
            if (IsFWHEDD)
            {
                for (int iMod = 0; iMod < NumModIn; iMod++)
                {
                    for (int range = 1; range < 2; range++)
                    {
                        for (int Rset = 0; Rset < extHWctr.num_pos[(int)HardwarePresetType.HW_PRESET_TYPE_SELECTORZIN]; Rset++)
                        {
                            for (int Rmode = 0; Rmode < extHWctr.num_pos[(int)HardwarePresetType.HW_PRESET_TYPE_SPSELECTMODE]; Rmode++)
                            {
                                // Indexed by HardwarePresetType. Positions other than range,
                                // selector and mode stay 0 for every preset looked up.
                                int[] hw = new int[8];
                                hw[(int)HardwarePresetType.HW_PRESET_TYPE_RANGE] = range;
                                hw[(int)HardwarePresetType.HW_PRESET_TYPE_SELECTORZIN] = Rset;
                                hw[(int)HardwarePresetType.HW_PRESET_TYPE_SPSELECTMODE] = Rmode;
                                FIRChannelParams ch1 = this.GetCurrentHWPreset(iMod, hw, ApplicationTab.firin) as FIRChannelParams;
                                // A missing preset, or one that is not a FIRChannelParams, is
                                // skipped and does not count as factory.
                                if (ch1 != null)
                                {
                                    if (ch1.bUseCustom != true)
                                    {
                                        check_factory = true;
                                        break;
                                    }
                                }
                            }
                            if (check_factory)
                                break;
                        }
                        if (check_factory)
                            break;
                    }
                    if (check_factory)
                        break;
                }
            }
            return check_factory;
        }

        #endregion

        /// <summary>
        /// Copies the progress value from the event to the wait bar.
        /// </summary>
        public void OnNotifyProcEvent(ProcEventMessage e)
        {
            this.waitbar.Value = e.value;
        }



        /// <summary>
        /// live = -1 rebuilds every live memory from 0 to NumLiveMem-1; otherwise only that memory
        /// is rebuilt, e.g. live = 2 gives from = 2 and to = 3. All arrays are indexed
        /// [memory][channel].
        /// </summary>
        public bool UpdateDataAfterSynch(int live, XOVERBandParams[][] xodsp, MixerMap[][] xoinMap,
            bool[][] xobypass, PerceptChannelParams[][] perceptminimal_in, PerceptChannelParams[][] perceptminimal_out)
        {
            int from = 0;
            int to = this.NumLiveMem;
            XOVERChannelParams[] xo_params;
            if (live != -1)
            {
                from = live;
                to = from + 1;
            }

            for (int iMem = from; iMem < to; iMem++)
            {
                // One fresh XOVERChannelParams is built per crossover channel at the current real
                // sample rate. Only as many input maps are copied as xoinMap supplies for that
                // memory; the rest keep their fresh state.
                int numbands = GetNumModuleFromTab(ApplicationTab.xover);
                //use xo->ochannel_params
                xo_params = new XOVERChannelParams[numbands];

                //init
                for (int k = 0; k < numbands; k++)
                {
                    xo_params[k] = new XOVERChannelParams(this.GetSampleRate(FSSRGet.RealVal), this.NumModIn, this.NumModOut, null, null, false);

                    if (k < xoinMap[iMem].Length)
                        xo_params[k].in_map.Copy(xoinMap[iMem][k], false);
                }

                //ex nucore.LoadDSP()
                for (int i = 0; i < NumModOut; i++)
                {
                    int xoch = -1;
                    int xoband = -1;
                    // In GROUP_XO_FIRST mode, output i is taken as crossover channel i, band 0.
                    // Otherwise the output's channel and band are looked up in the stored maps.
                    if (GetXoDirection() == (int)XoverDirection.GROUP_XO_FIRST)
                    {
                        xoch = i;
                        xoband = 0;
                    }
                    else
                        GetXoOutChBand(iMem, i, ref xoch, ref xoband);
                    // Outputs with no valid channel or band, such as an unassigned output where
                    // both values are -1, contribute nothing. xodsp and xobypass are indexed by
                    // output module, not by crossover channel.
                    if (xoch >= 0 && xoch < numbands && xoband >= 0 && xoband < xo_params[xoch].bands.Length)
                    {
                        xo_params[xoch].bands[xoband].Copy(xodsp[iMem][i], GetSampleRate(FSSRGet.RealVal));

                        xo_params[xoch].out_map.Copy(this.xover.GetOutMap(iMem, xoch));

                        SetBypass(ApplicationTab.xover, iMem, xoch, xobypass[iMem][i]);

                        XOVERChannelParams loadparams = (XOVERChannelParams)GetCurrentParams(iMem, xoch, ApplicationTab.xover);
                    }
                }

                // Each crossover channel is reset to defaults and then loaded with the rebuilt
                // parameters, both without sending to the DSP. Loading after the reset keeps the
                // rebuilt values.
                for (int i = 0; i < numbands; i++)
                {
                    SetDefaultParams(iMem, i, false, ApplicationTab.xover);
                    LoadParams(iMem, i, -1, xo_params[i], false, ApplicationTab.xover);
                }

                // With input percept, each pair entry of an input channel copies the standard
                // parameters of the output-side channel named by its ch_ref. Entries with a
                // negative ch_ref are left untouched.
                if (HasPerceptIN)
                {
                    for (int j = 0; j < NumModIn; j++)
                    {
                        PerceptChannelParams percept_in_params =
                            GetCurrentParams(iMem, j, ApplicationTab.perceptin) as PerceptChannelParams;
                        foreach (Shared.PerceptChannelMinimalParams p in percept_in_params.coppioch_stdparams_list)
                        {
                            if (p.ch_ref >= 0)
                                p.Copy(perceptminimal_out[iMem][p.ch_ref].std_params);
                        }
                    }
                }
                else
                {
                    // Otherwise each output's percept pair entry is filled from every input module
                    // sharing its zone id and zone side. A later matching input overwrites an
                    // earlier one in the same slot.
                    for (int i = 0; i < NumModOut; i++)
                    {
                        PerceptChannelParams percept_out_params =
                            GetCurrentParams(iMem, i, ApplicationTab.perceptout) as PerceptChannelParams;
                        if (percept_out_params != null)
                        {
                            uint zoneid = module_output[iMem][i].zone_id;
                            ZoneSideType zoneside = module_output[iMem][i].zone_type;

                            for (int j = 0; j < NumModIn; j++)
                            {
                                if (module_input[iMem][j].zone_id == zoneid && module_input[iMem][j].zone_type == zoneside)
                                {
                                    bool bANCZone = (module_input[iMem][j].zone_xotype == (ZoneXoverType)ZoneXoverTypeANC);
                                    // After the bulk copy, ch_ref is set to the input index, and
                                    // gain and delay are copied from the input's std_params rather
                                    // than from its pair list.
                                    percept_out_params.coppioch_stdparams_list[bANCZone ? 1 : 0].Copy(perceptminimal_in[iMem][j].coppioch_stdparams_list[0]);
                                    percept_out_params.coppioch_stdparams_list[bANCZone ? 1 : 0].ch_ref = j;
                                    percept_out_params.coppioch_stdparams_list[bANCZone ? 1 : 0].gain.Copy(perceptminimal_in[iMem][j].std_params.gain);
                                    percept_out_params.coppioch_stdparams_list[bANCZone ? 1 : 0].delay.Copy(perceptminimal_in[iMem][j].std_params.delay);
                                }
                            }
                        }
                    }
                }
            }

            // Returns true on every path.
            return true;
        }

        /// <summary>
        /// The maps are reset and then customized in that order, so customization applies on top of
        /// a clean state. With bSendDSP, a configuration-only sync is started with lv as both the
        /// first and last memory.
        /// </summary>
        public void SetDefaultConnections(int lv, bool bSendDSP)
        {
            this.ResetAllMixerXoverSplitMaps(lv);
            this.CustomizeMixerXoverSplitMaps(lv);
            if (bSendDSP)
            {
                this.StateMachine_SyncPCDev_Init(SyncDevPCMode.mode_OnlyConfig, lv, lv, -1, -1, null, false, 0, 0, null);
            }
        }

        /// <summary>
        /// Only unlocked blocks are reset. The crossover block is skipped unless bAlsoXover is set.
        /// </summary>
        public void SetDefaultParams(int lv, bool bSendDSP, bool bAlsoXover = true)
        {
            foreach (GenericBlockParams b in this.block_list)
            {
                if (b.my_tab != ApplicationTab.xover || bAlsoXover)
                    if (GetBlockLock(b.my_tab) == LockType.Unlocked)
                    {
                        b.SetDefaultParams(lv, bSendDSP);
                    }
            }
        }

        /// <summary>
        /// tab (ApplicationTab)(-99) selects every block. allinput and alloutput select blocks by
        /// direction. Any other tab selects only the first block with that my_tab.
        /// </summary>
        public void SetDefaultParams(int lv, int ch, bool bSendDSP, ApplicationTab tab)
        {
            foreach (GenericBlockParams b in this.block_list)
            {
                bool bOnly1Chk = true;
                if (tab == (ApplicationTab) (-99) || tab == ApplicationTab.allinput || tab == ApplicationTab.alloutput)
                    bOnly1Chk = false;

                bool? isInValid = null;
                // isInValid is null for ordinary tabs, so only the my_tab comparison can select a
                // block in that case.
                if (tab== ApplicationTab.allinput)
                    isInValid = (b.direction == (int)HWBlockDirection.HW_DIRECTION_IN);
                else if (tab == ApplicationTab.alloutput)
                    isInValid = (b.direction == (int)HWBlockDirection.HW_DIRECTION_OUT);

                bool bValid = false;

                if (tab == (ApplicationTab)(-99))
                    bValid = true;
                if (b.my_tab == tab)
                    bValid = true;

                if (isInValid == true)
                    bValid = true;

                if (bValid)
                {
                    // A locked block is not reset, but in single-tab mode it still ends the
                    // search, so a later block with the same tab is never tried.
                    if (GetBlockLock(b.my_tab) == LockType.Unlocked)
                    {
                        b.SetDefaultParams(lv, ch, bSendDSP);
                    }
                    if (bOnly1Chk == true)
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the parameters to the first block whose my_tab matches, or to every block when
        /// tab is (ApplicationTab)(-99).
        /// </summary>
        public void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP, ApplicationTab tab)
        {
            foreach (GenericBlockParams b in this.block_list)
            {
                if (b.my_tab == tab || tab == (ApplicationTab)(-99))
                {
                    b.LoadParams(lv, ch, wParam, p, bSendDSP);
                    if (tab != (ApplicationTab)(-99))
                        break;
                }
            }
        }

        #region ex-deviceKeepAlive.cs
        /// <summary>
        /// Clears the external-connection flag and all delay, instability and CPU-overload
        /// warnings. The main window's delay warning is reset only for the current device.
        /// </summary>
        private void ResetKeepAliveFlag()
        {
            this.devinfo.IsExtConnected = false;
            this.devinfo.state.warning_delay.delay_in.bMinOutRange = false;
            this.devinfo.state.warning_delay.delay_in.bMaxOutRange = false;
            this.devinfo.state.warning_delay.delay_out.bMinOutRange = false;
            this.devinfo.state.warning_delay.delay_out.bMaxOutRange = false;
            this.devinfo.state.warning_unstable.eq1_in = false;
            this.devinfo.state.warning_unstable.eq2_in = false;
            this.devinfo.state.warning_unstable.eq1_out = false;
            this.devinfo.state.warning_unstable.eq2_out = false;
            this.devinfo.state.warning_unstable.percept_in = false;
            this.devinfo.state.warning_unstable.percept_out = false;
            this.devinfo.state.bCPUOverload = false;

            if (bCurrent)
                this.nucore.MainWin.ResetReportDelayWarning();
        }

        /// <summary>
        /// Returns true only when the flag actually changes; a repeated call with the same value
        /// does nothing. On re-enable, a keep-alive message is queued first, carrying
        /// nucore.keepalive_params only for the current device. The paused state is then queued
        /// under this object's hash code, and logged with 1 or 0 when sm_opcode is given.
        /// </summary>
        public bool DisableKeepAlive(bool flag, uint? sm_opcode)
        {
            bool changed = false;

            if (keepalive.DisableAll != flag)
            {
                if (!flag)  // enable keepalive again, restart counting
                    nucore.EnqueueMessageKeepAlive(this, IsCurrent ? 
                        nucore.keepalive_params : null);
                
                keepalive.DisableAll = flag;
                nucore.EnqueueDeviceKeepAlivePaused(this.GetHashCode(), flag);

                if (sm_opcode != null)
                    nucore.logman.Log(NetworkKeepAliveLogType, SN, (uint)(flag ? 1 : 0), (byte)ErrorLog.SUCCESS, 0, 0, 0, (int)sm_opcode.Value);

                changed = true;
            }

            return changed;
        }
        #endregion

        #region ex-deviceModBlocks.cs

        /// <summary>
        /// Replaces the caller's array with a new one of InModBlocks.NUM entries. Entries not
        /// assigned below stay false.
        /// </summary>
        public void GetInModuleBlockBypass(int lv, int ch, ref bool[] bypass)
        {
            bypass = new bool[(int)InModBlocks.NUM];
            bypass[(int)InModBlocks.HPF] = this.GetBypass(ApplicationTab.TAB_HPF, lv, ch);
            bypass[(int)InModBlocks.FDSP_INPUT] = this.GetBypass(ApplicationTab.TAB_INPUT_2, lv, ch);
            bypass[(int)InModBlocks.INPUT_EQ] = this.GetBypass(ApplicationTab.eqin1, lv, ch);
            bypass[(int)InModBlocks.FIR] = this.GetBypass(ApplicationTab.firin, lv, ch);

            bypass[(int)InModBlocks.INPUT_GAIN] = this.GetBypass(ApplicationTab.gainin, lv, ch);
        }

        /// <summary>
        /// Applies each entry of bypass to its matching input tab. bypass must be long enough for
        /// every InModBlocks index used here.
        /// </summary>
        public void SetInModuleBlockBypass(int lv, int ch, bool[] bypass, bool bSendNow, bool bCheckSpkBlk)
        {
            this.SetBypass(ApplicationTab.TAB_HPF, lv, ch, bypass[(int)InModBlocks.HPF], bSendNow, false, bCheckSpkBlk);
            this.SetBypass(ApplicationTab.TAB_INPUT_2, lv, ch, bypass[(int)InModBlocks.FDSP_INPUT], bSendNow, false, bCheckSpkBlk);
            this.SetBypass(ApplicationTab.eqin1, lv, ch, bypass[(int)InModBlocks.INPUT_EQ], bSendNow, false, bCheckSpkBlk);
            this.SetBypass(ApplicationTab.firin, lv, ch, bypass[(int)InModBlocks.FIR], bSendNow, false, bCheckSpkBlk);

            this.SetBypass(ApplicationTab.gainin, lv, ch, bypass[(int)InModBlocks.INPUT_GAIN], bSendNow, false, bCheckSpkBlk);
        }

        /// <summary>
        /// Appends one entry per block of direction dir, in block_list order, without clearing the
        /// list. The group index is stored plus one, so 0 means no group: -1 becomes 0 and group 2
        /// becomes 3.
        /// </summary>
        public void GetLinkBlocks(int lv, int ch, int dir, ref List<int> link_blocks)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir)
                {
                    int idx_group = -1;
                    idx_group = block.linkman.GetIdxGroupForCh(lv, ch);
                    idx_group += 1;
                    link_blocks.Add(idx_group);
                }
            }
        }

        /// <summary>
        /// Reverses GetLinkBlocks by position: 3 inserts the channel in group 2, while 0 or less
        /// removes it from its group. Matching blocks beyond link_blocks.Count are left as they
        /// are.
        /// </summary>
        public void SetLinkBlocks(int lv, int ch, int dir, List<int> link_blocks)
        {
            int count = 0;
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir && count < link_blocks.Count)
                {
                    int idx_group = link_blocks[count];
                    idx_group -= 1;
                    if (idx_group >= 0)
                        block.linkman.InsertOnGroup(ch, lv, idx_group);
                    else
                        block.linkman.RemoveFromGroup(ch, lv);
                    count++;
                }
            }
        }

        /// <summary>
        /// Reads the hidden flag of the first block with this tab at memory 0, channel 0. Returns
        /// false when no block matches.
        /// </summary>
        public bool IsBlockHidden(ApplicationTab tab)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    return block.GetHidden(0, 0);
                }
            }
            return false;
        }

        public bool GetHiddenBlocks(ApplicationTab tab, int lv, int ch)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    return block.GetHidden(lv, ch);
                }
            }
            return false;
        }

        /// <summary>
        /// Appends one flag per block of direction dir, read at memory 0, channel 0, in block_list
        /// order.
        /// </summary>
        public void GetHiddenBlocks(int dir, ref List<bool> hidden_blocks)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir)
                {
                    bool bHidden = block.GetHidden(0, 0);
                    hidden_blocks.Add(bHidden);
                }
            }
        }

        /// <summary>
        /// Applies flags by position, with -1 for both memory and channel. The
        /// TAB_OUTPUT_SELECT_MODE_SP2 block is not changed but still uses up its list entry, so
        /// later flags stay aligned.
        /// </summary>
        public void SetHiddenBlocks(int dir, List<bool> hidden_blocks)
        {
            int count = 0;
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir && count < hidden_blocks.Count)
                {
                    if(block.my_tab != ApplicationTab.TAB_OUTPUT_SELECT_MODE_SP2)
                        block.SetHidden(-1, -1, hidden_blocks[count]);
                    count++;
                }
            }
        }

        /// <summary>
        /// Sets the flag on the first block with this tab only.
        /// </summary>
        public void SetHiddenBlocks(ApplicationTab tab, bool bHide)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    block.SetHidden(-1, -1, bHide);
                    break;
                }
            }
        }

        //all blocks in/out enabled ch
        public bool IsBlockHidden_inApp(ApplicationTab tab, int ch)
        {
            // Reads the flag for channel ch at memory 0 from the first block with this tab; false
            // when none matches.
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    return block.GetHidden_inApp(0, ch);
                }
            }
            return false;
        }

        /// <summary>
        /// A tab that is not present in the app counts as hidden (true). A tab with no block in
        /// block_list returns false.
        /// </summary>
        public bool GetHiddenBlocks_inApp(ApplicationTab tab, int lv, int ch)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    if (this.nucore.IsTabPresentInApp(tab))
                        return block.GetHidden_inApp(lv, ch);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Blocks whose tab is absent from the app are reported hidden, keeping one entry per block
        /// so positions match SetHiddenBlocks_inApp.
        /// </summary>
        public void GetHiddenBlocks_inApp(int dir, int ch, ref List<bool> hidden_blocks)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir)
                {
                    bool bHidden = true;
                    if (this.nucore.IsTabPresentInApp(block.my_tab))
                        bHidden = block.GetHidden_inApp(0, ch);
                    hidden_blocks.Add(bHidden);
                }
            }
        }

        /// <summary>
        /// Applies the flags by position for channel ch, with -1 for memory, to at most
        /// hidden_blocks.Count matching blocks.
        /// </summary>
        public void SetHiddenBlocks_inApp(int dir, int ch, List<bool> hidden_blocks)
        {
            int count = 0;
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir && count < hidden_blocks.Count)
                {
                    block.SetHidden_inApp(-1, ch, hidden_blocks[count]);
                    count++;
                }
            }
        }

        /// <summary>
        /// Updates the flag on the first block with this tab. With bSendDSP it also sends an enable
        /// command for channel ch on the current live memory, using the input opcode or the output
        /// opcode by the tab's direction.
        /// </summary>
        public void SetHiddenBlocks_inApp(ApplicationTab tab, int ch, bool bHide, bool bSendDSP)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    block.SetHidden_inApp(-1, ch, bHide);

                    if(!bSendDSP)
                        break;

                    if(GetDirectionFromTab(tab, false) == (int)HWBlockDirection.HW_DIRECTION_IN)
                        this.nucore.DSPSendCommand(SN, false, InModuleSetOnOffOpcode, this.nucore.CurrLiveMem, ch, 0, 0, null);        
                    else
                        this.nucore.DSPSendCommand(SN, false, (int)DevOpcode.OUTMOD_SET_ENABLE, this.nucore.CurrLiveMem, ch, 0, 0, null);

                    break;
                }
            }
        }

        //shown means "dark" enabled blocks
        public bool IsBlockShown_inOverview(ApplicationTab tab, int ch)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    // Reads the flag for channel ch at memory 0; false when no block matches.
                    return block.GetShown_inOverview(0, ch);
                }
            }
            return false;
        }
        /// <summary>
        /// A tab not available in the overview returns true here, while the list form below reports
        /// such a block as false.
        /// </summary>
        public bool GetShownBlocks_inOverview(ApplicationTab tab, int lv, int ch)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    if (this.nucore.IsTabAvailableInOverview(tab))
                        return block.GetShown_inOverview(lv, ch);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Appends one entry per block of direction dir; blocks whose tab is unavailable in the
        /// overview are added as false.
        /// </summary>
        public void GetShownBlocks_inOverview(int dir, int ch, ref List<bool> shown_blocks)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir)
                {
                    bool bShown = false;
                    if (this.nucore.IsTabAvailableInOverview(block.my_tab))
                        bShown = block.GetShown_inOverview(0, ch);
                    shown_blocks.Add(bShown);
                }
            }
        }
        /// <summary>
        /// Applies the flags by position for channel ch, with -1 for memory, to at most
        /// shown_blocks.Count matching blocks.
        /// </summary>
        public void SetShownBlocks_inOverview(int dir, int ch, List<bool> shown_blocks)
        {
            int count = 0;
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.direction == dir && count < shown_blocks.Count)
                {
                    block.SetShown_inOverview(-1, ch, shown_blocks[count]);
                    count++;
                }
            }
        }
        /// <summary>
        /// Same flow as SetHiddenBlocks_inApp: updates the first matching block, then, only with
        /// bSendDSP, sends the input or output enable command for ch on the current live memory.
        /// </summary>
        public void SetShownBlocks_inOverview(ApplicationTab tab, int ch, bool bShow, bool bSendDSP)
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    block.SetShown_inOverview(-1, ch, bShow);

                    if (!bSendDSP)
                        break;

                    if (GetDirectionFromTab(tab, false) == (int)HWBlockDirection.HW_DIRECTION_IN)
                        this.nucore.DSPSendCommand(SN, false, InModuleSetOnOffOpcode, this.nucore.CurrLiveMem, ch, 0, 0, null);
                    else
                        this.nucore.DSPSendCommand(SN, false, (int)DevOpcode.OUTMOD_SET_ENABLE, this.nucore.CurrLiveMem, ch, 0, 0, null);

                    break;
                }
            }
        }

        /// <summary>
        /// In advanced mode every block reads as not UI-locked, whatever the blocks store. An
        /// unknown tab also reads as not locked.
        /// </summary>
        public bool GetBlockLockUI(ApplicationTab tab, int lv, int ch)
        {
            if (nucore.bLockUI_AdvancedMode)
                return false;

            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    return block.GetLockUI(lv, ch);
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the UI lock on every block, passing -1 for both memory and channel.
        /// </summary>
        public void UnlockAllUI()
        {
            foreach (GenericBlockParams block in this.block_list)
            {
                block.SetLockUI(-1, -1, false);
            }
        }

        /// <summary>
        /// In advanced mode a warning is shown and false returned, with nothing changed. Otherwise
        /// the first matching block is updated and true is returned, even when no block has the
        /// tab.
        /// </summary>
        public bool SetBlockLockUI(ApplicationTab tab, int ch, bool bLock)
        {
            if (nucore.bLockUI_AdvancedMode)
            {
                nucore.ShowMessageBox(MessageBoxType.Warning, MessageBoxButton.OK, nucore.lang.GetMsg((MsgID)374));
                return false;
            }

            foreach (GenericBlockParams block in this.block_list)
            {
                if (block.my_tab == tab)
                {
                    block.SetLockUI(-1, ch, bLock);
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the caller's array. The crossover bypass is read from the crossover channel
        /// feeding output ch; an output with no crossover channel leaves that entry false.
        /// </summary>
        public void GetOutModuleBlockBypass(int lv, int ch, ref bool[] bypass)
        {
            bypass = new bool[(int)OutModBlocks.NUM];

            int xoch = -1;
            int xoband = -1;
            this.GetXoOutChBand(lv, ch, ref xoch, ref xoband);
            if (xoch >= 0)
            {
                bypass[(int)OutModBlocks.CROSSOVER] = this.GetBypass(ApplicationTab.xover, lv, xoch);
            }

            bypass[(int)OutModBlocks.PHASE_INVERTER] = this.GetBypass(ApplicationTab.phaseinv, lv, ch);
            bypass[(int)OutModBlocks.OUTPUT_DELAY] = this.GetBypass(ApplicationTab.delayout, lv, ch);
            bypass[(int)OutModBlocks.OUTPUT_GAINBOOST] = this.GetBypass(ApplicationTab.TAB_OUT_BOOST_GAIN_SP2, lv, ch);
            bypass[(int)OutModBlocks.OUTPUT_GAIN] = this.GetBypass(ApplicationTab.gainout, lv, ch);
            bypass[(int)OutModBlocks.PEAK_LIMITER] = this.GetBypass(ApplicationTab.limiter, lv, ch);

            // On firmware older than the MULTILIMITER revision, the multi-limiter is reported as
            // bypassed without asking the block.
            bypass[(int)OutModBlocks.MULTI_LIMITER] = FWRevision >= CommonDef.GetFWRevChange(RevChange.MULTILIMITER) ? this.GetBypass(ApplicationTab.multilim, lv, ch) : true;
            
            bypass[(int)OutModBlocks.THERMAL_PROTECTION] = this.GetBypass(ApplicationTab.TAB_PROTECT, lv, ch);
            bypass[(int)OutModBlocks.OUTPUT_EQ] = this.GetBypass(ApplicationTab.eqout1, lv, ch);
        }

        /// <summary>
        /// A null tab_list applies every entry; otherwise only the listed tabs are applied. The
        /// crossover bypass is stored per crossover channel, so GetOutModuleBlockBypass then reads
        /// the same value for every output mapped to that channel.
        /// </summary>
        public void SetOutModuleBlockBypass(int lv, int ch, bool[] bypass, bool bSendNow, bool bCheckSpkBlk, List<ApplicationTab> tab_list = null)
        {
            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.xover))
            {
                int xoch = -1;
                int xoband = -1;
                this.GetXoOutChBand(lv, ch, ref xoch, ref xoband);
                if (xoch >= 0)
                {
                    this.SetBypass(ApplicationTab.xover, lv, xoch, bypass[(int)OutModBlocks.CROSSOVER], bSendNow, false, bCheckSpkBlk);
                }
            }

            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.phaseinv))
                this.SetBypass(ApplicationTab.phaseinv, lv, ch, bypass[(int)OutModBlocks.PHASE_INVERTER], bSendNow, false, bCheckSpkBlk);

            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.delayout))
                this.SetBypass(ApplicationTab.delayout, lv, ch, bypass[(int)OutModBlocks.OUTPUT_DELAY], bSendNow, false, bCheckSpkBlk);

            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.TAB_OUT_BOOST_GAIN_SP2))
                this.SetBypass(ApplicationTab.TAB_OUT_BOOST_GAIN_SP2, lv, ch, bypass[(int)OutModBlocks.OUTPUT_GAINBOOST], bSendNow, false, bCheckSpkBlk);
            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.gainout))
                this.SetBypass(ApplicationTab.gainout, lv, ch, bypass[(int)OutModBlocks.OUTPUT_GAIN], bSendNow, false, bCheckSpkBlk);
            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.limiter))
                this.SetBypass(ApplicationTab.limiter, lv, ch, bypass[(int)OutModBlocks.PEAK_LIMITER], bSendNow, false, bCheckSpkBlk);

            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.multilim))
            {
                // On older firmware the multi-limiter entry is ignored, even when its tab is
                // listed.
                if (FWRevision >= CommonDef.GetFWRevChange(RevChange.MULTILIMITER))
                    this.SetBypass(ApplicationTab.multilim, lv, ch, bypass[(int)OutModBlocks.MULTI_LIMITER], bSendNow, false, bCheckSpkBlk);
            }

            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.TAB_PROTECT))
                this.SetBypass(ApplicationTab.TAB_PROTECT, lv, ch, bypass[(int)OutModBlocks.THERMAL_PROTECTION], bSendNow, false, bCheckSpkBlk);
            if (tab_list == null || tab_list != null && tab_list.Contains(ApplicationTab.eqout1))
                this.SetBypass(ApplicationTab.eqout1, lv, ch, bypass[(int)OutModBlocks.OUTPUT_EQ], bSendNow, false, bCheckSpkBlk);
        }

        /// <summary>
        /// Copies len mute flags starting at output offset into curr_mute[0..len-1]. Indices past
        /// the module count leave their entries unchanged. For example, with 8 outputs, offset 6
        /// and len 4, only entries 0 and 1 are written.
        /// </summary>
        public void GetOutModuleMuteDueToSolo(int lv, bool[] curr_mute, int len, int offset)
        {
            for (int k = 0; k < len; k++)
            {
                int idx = offset + k;
                if (idx < this.module_output[lv].Length)
                    curr_mute[k] = this.module_output[lv][idx].bMute;
            }
        }

        /// <summary>
        /// Only ANC firmware can report true. An output module counts when its own zone is the ANC
        /// zone, or when any module input routed into its crossover channel is.
        /// </summary>
        public bool HasOutModuleANCZone(int lv, int iMod)
        {
            if (this.FWType != FWType.ANC)
                return false;
            if (iMod >= this.NumModOut)
                return false;

            if (this.module_output[lv][iMod].zone_id == ZoneIdANC)
                return true;

            int xoch = -1;
            int xoband = -1;
            this.GetXoOutChBand(lv, iMod, ref xoch, ref xoband);
            if (xoch >= 0)
            {
                MixerMap in_map = this.GetXoInMap(lv, xoch);

                for (int iChin = 0; iChin < this.NumModIn; iChin++)
                {
                    if (in_map.input[iChin] && this.module_input[lv][iChin].zone_id == ZoneIdANC)
                        return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// With no devinfo the level is 0. Firmware older than the OUTCHLEVEL revision reports one
        /// deprecated level for all channels; newer firmware reports the maxvolt of codec ch, so ch
        /// must be a valid index into outcodec_ref.
        /// </summary>
        public double GetChOutLevel(int ch)
        {
            if(devinfo == null)
                return 0;
            if (this.devinfo.fwInfo.version.Revision < CommonDef.GetFWRevChange(RevChange.OUTCHLEVEL))
                return (double)this.devinfo.fwInfo.out_level_deprecated;
            else
                return (double)this.devinfo.fwInfo.outcodec_ref[ch].maxvolt;
        }
    }
}
