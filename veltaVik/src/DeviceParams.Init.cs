/*
 * Builds and maintains a device's in-memory parameter model. It allocates per-live-memory arrays
 * for pins and modules, writes fixed mixer and crossover routing for some speaker variants, and
 * rebuilds the list of processing blocks for a firmware type. CreateBlockList creates the mixer
 * and xover objects that the routing methods use. InitAlloc_NUMCHSW_MAX_Depending must run before
 * anything that indexes pin_output or module_input. The accessor methods forward to whichever
 * block objects exist and return null, 0 or false when this firmware type has no such block. The
 * methods share the block fields, block_list, pin_output, devinfo and the nucore application
 * object.
 */
using System;
using System.Collections.Generic;
using Shared;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using CommonDefLibrary;
using veltaVik.DataBlocks;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        #region "Init Functions"
        /// <summary>
        /// Allocates jagged arrays indexed as [live memory][channel] and fills every slot with a
        /// new object, so later code never finds a null element. For example, NumLiveMem = 2 and
        /// NumPinIn = 4 give 8 PinInInfo objects. Calling this again replaces every array, so all
        /// pin and module settings held before are discarded. pin_amplifier, gpio and extHWctr are
        /// also replaced here.
        /// </summary>
        public void InitAlloc_NUMCHSW_MAX_Depending()
        {
            pin_input = new PinInInfo[NumLiveMem][];
            for (int mem_index = 0; mem_index < NumLiveMem; mem_index++)
            {
                pin_input[mem_index] = new PinInInfo[NumPinIn];
                for (int i = 0; i < NumPinIn; i++)
                {
                    // Each PinInInfo receives its channel index i, so every live memory holds the
                    // same numbered set of input pins.
                    pin_input[mem_index][i] = new PinInInfo(i);
                }
            }
            pin_output = new PinOutInfo[NumLiveMem][];
            for (int mem_index = 0; mem_index < NumLiveMem; mem_index++)
            {
                pin_output[mem_index] = new PinOutInfo[NumPinOut];
                for (int i = 0; i < NumPinOut; i++)
                {
                    pin_output[mem_index][i] = new PinOutInfo(i);
                }
            }
            module_input = new GenericModuleParam[NumLiveMem][];
            for (int mem_index = 0; mem_index < NumLiveMem; mem_index++)
            {
                module_input[mem_index] = new GenericModuleParam[NumModIn];
                for (int i = 0; i < NumModIn; i++)
                {
                    module_input[mem_index][i] = new GenericModuleParam();
                }
            }
            module_output = new GenericModuleParam[NumLiveMem][];
            for (int mem_index = 0; mem_index < NumLiveMem; mem_index++)
            {
                module_output[mem_index] = new GenericModuleParam[NumModOut];
                for (int i = 0; i < NumModOut; i++)
                {
                    module_output[mem_index][i] = new GenericModuleParam();
                }
            }
            // Amplifier config has only one dimension, one entry per output pin. It is shared
            // across all live memories, unlike the arrays above.
            pin_amplifier = new PinAmpliConfig[NumPinOut];
            for (int i = 0; i < NumPinOut; i++)
            {
                pin_amplifier[i] = new PinAmpliConfig();
            }

            // The GPIO manager is sized by NumPinMax, not by the input or output pin counts. The
            // external hardware control gets the module input and output counts.
            gpio = new GPIOManager(NumPinMax);
            extHWctr = new ExternalHWControl(NumModIn, NumModOut);
            // Cleared only after every allocation above has completed.
            bNUMCHSW_MAX_default = false;
        } // end of function InitAlloc_NUMCHSW_MAX_Depending

        /// <summary>
        /// Returns live memory lv to an unrouted state. It clears the mixer and crossover maps,
        /// then sets outmod = -1 on every output pin. The same -1 value marks an unused pin in
        /// CustomizeMixerXoverSplitMaps. The null checks let this run for firmware types whose
        /// block list has no mixer or xover, and before CreateBlockList has run.
        /// </summary>
        public void ResetAllMixerXoverSplitMaps(int lv)
        {
            if (mixer != null)
            {
                mixer.ResetAllMixerMaps(lv);
            }
            if (xover != null)
            {
                xover.ResetAllXoverMaps(lv);
            }
            // When lv has no allocated output pins, the pin reset is skipped, but the mixer and
            // xover maps above have already been reset for that lv.
            if (lv < pin_output.Length) // prevent exception error
            {
                for (int i = 0; i < NumPinOut; i++)
                {
                    pin_output[lv][i].outmod = -1;
                }
            }
        } // end of function ResetAllMixerXoverSplitMaps

        /// <summary>
        /// Writes a fixed routing into live memory lv for three speaker variants and does nothing
        /// for any other device. It sets only the entries it needs, so every other entry keeps its
        /// earlier value. That is why the state of the maps before this call decides the rest of
        /// the routing. In the branches it takes, mixer and xover must be non-null, the crossover
        /// params must be XOVERChannelParams, and pin_output[lv] needs at least four entries.
        /// </summary>
        public void CustomizeMixerXoverSplitMaps(int lv)
        {
            if (IsSOLNEREXSpeaker)
            {
                if (IsSOLNEREXDoubleSat)
                {
                    // Double-satellite layout. Mixer channel 0 takes input 0 at level 100 and
                    // mixer channel 1 takes input 1 at level 100. Inputs 2 and 3 are switched on
                    // for one of the two channels but left at level 0.
                    mixer.GetMap(lv, 0).input[0] = true;
                    mixer.GetMap(lv, 0).mixer_val[0] = 100;
                    mixer.GetMap(lv, 0).input[1] = false;
                    mixer.GetMap(lv, 0).mixer_val[1] = 0;
                    mixer.GetMap(lv, 0).input[2] = true;
                    mixer.GetMap(lv, 0).mixer_val[2] = 0;
                    mixer.GetMap(lv, 0).input[3] = false;
                    mixer.GetMap(lv, 0).mixer_val[3] = 0;

                    mixer.GetMap(lv, 1).input[0] = false;
                    mixer.GetMap(lv, 1).mixer_val[0] = 0;
                    mixer.GetMap(lv, 1).input[1] = true;
                    mixer.GetMap(lv, 1).mixer_val[1] = 100;
                    mixer.GetMap(lv, 1).input[2] = false;
                    mixer.GetMap(lv, 1).mixer_val[2] = 0;
                    mixer.GetMap(lv, 1).input[3] = true;
                    mixer.GetMap(lv, 1).mixer_val[3] = 0;

                    // Crossover channel 0 takes input 0 and crossover channel 1 takes input 1, so
                    // the two satellites are processed separately.
                    xover.GetInMap(lv, 0).input[0] = true;
                    xover.GetInMap(lv, 1).input[1] = true;

                    // Crossover channel 0 sends its bands 0 and 1 to outputs 0 and 1, and
                    // crossover channel 1 sends its bands to outputs 2 and 3. The filters that
                    // follow are redesigned at the current real sample rate, so their coefficients
                    // match the new routing.
                    xover.GetOutMap(lv, 0).output[0] = true;
                    xover.GetOutMap(lv, 0).output[1] = true;
                    xover.GetOutMap(lv, 0).band_outch[0] = 0;
                    xover.GetOutMap(lv, 0).band_outch[1] = 1;

                    xover.GetOutMap(lv, 1).output[2] = true;
                    xover.GetOutMap(lv, 1).output[3] = true;
                    xover.GetOutMap(lv, 1).band_outch[0] = 2;
                    xover.GetOutMap(lv, 1).band_outch[1] = 3;

                    // xover filters of 4 channels
                    ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[0]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                    ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[1]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                    ((xover.GetParams(lv, 1) as XOVERChannelParams).bands[0]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                    ((xover.GetParams(lv, 1) as XOVERChannelParams).bands[1]).DesignFilter(GetSampleRate(FSSRGet.RealVal));

                    // Output pins 0 to 3 map one-to-one onto output modules 0 to 3.
                    pin_output[lv][0].outmod = 0;
                    pin_output[lv][1].outmod = 1;
                    pin_output[lv][2].outmod = 2;
                    pin_output[lv][3].outmod = 3;

                }
                else // SOLNEREX_NAMP_AND_BASSCHANNEL
                {
                    // Single-channel layout. One mixer channel takes input 0 at level 100, and one
                    // crossover channel splits it into four bands. Bands 0 to 3 go to outputs 0 to
                    // 3, and all four band filters are redesigned at the current sample rate.
                    mixer.GetMap(lv, 0).input[0] = true;
                    mixer.GetMap(lv, 0).mixer_val[0] = 100;
                    mixer.GetMap(lv, 0).mixer_val[1] = 0;
                    mixer.GetMap(lv, 0).input[2] = true;
                    mixer.GetMap(lv, 0).mixer_val[2] = 0;
                    mixer.GetMap(lv, 0).input[3] = true;
                    mixer.GetMap(lv, 0).mixer_val[3] = 0;

                    xover.GetInMap(lv, 0).input[0] = true;
                    xover.GetOutMap(lv, 0).output[0] = true;
                    xover.GetOutMap(lv, 0).output[1] = true;
                    xover.GetOutMap(lv, 0).output[2] = true;
                    xover.GetOutMap(lv, 0).output[3] = true;
                    xover.GetOutMap(lv, 0).band_outch[0] = 0;
                    xover.GetOutMap(lv, 0).band_outch[1] = 1;
                    xover.GetOutMap(lv, 0).band_outch[2] = 2;
                    xover.GetOutMap(lv, 0).band_outch[3] = 3;

                    // xover filters of 4 channels
                    ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[0]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                    ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[1]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                    ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[2]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                    ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[3]).DesignFilter(GetSampleRate(FSSRGet.RealVal));

                    // Same one-to-one pin-to-module mapping as the double-satellite case.
                    pin_output[lv][0].outmod = 0;
                    pin_output[lv][1].outmod = 1;
                    pin_output[lv][2].outmod = 2;
                    pin_output[lv][3].outmod = 3;
                }
            }
            else if (IsSOLNEREXBass)
            {
                // Mixer channel 0 sums inputs 0 and 1 at level 50 each, so the two inputs together
                // make up 50 + 50 = 100. That channel feeds the crossover channel that becomes the
                // low-pass output.
                mixer.GetMap(lv, 0).input[0] = true;
                mixer.GetMap(lv, 0).mixer_val[0] = 50;
                mixer.GetMap(lv, 0).input[1] = true;
                mixer.GetMap(lv, 0).mixer_val[1] = 50;
                mixer.GetMap(lv, 0).input[2] = true;
                mixer.GetMap(lv, 0).mixer_val[2] = 0;
                mixer.GetMap(lv, 0).input[3] = true;
                mixer.GetMap(lv, 0).mixer_val[3] = 0;

                // Mixer channel 1 carries input 0 alone at level 100. Its input 3 is switched on
                // but stays at level 0.
                mixer.GetMap(lv, 1).input[0] = true;
                mixer.GetMap(lv, 1).mixer_val[0] = 100;
                mixer.GetMap(lv, 1).mixer_val[1] = 0;
                mixer.GetMap(lv, 1).input[3] = true;
                mixer.GetMap(lv, 1).mixer_val[2] = 0;
                mixer.GetMap(lv, 1).mixer_val[3] = 0;

                // Mixer channel 2 carries input 1 alone at level 100. Its input 2 is switched on
                // but stays at level 0.
                mixer.GetMap(lv, 2).input[1] = true;
                mixer.GetMap(lv, 2).mixer_val[0] = 0;
                mixer.GetMap(lv, 2).mixer_val[1] = 100;
                mixer.GetMap(lv, 2).input[2] = true;
                mixer.GetMap(lv, 2).mixer_val[2] = 0;
                mixer.GetMap(lv, 2).mixer_val[3] = 0;

                // Three crossover channels each use a single band routed to outputs 0, 1 and 2.
                // Band 0 of channel 0 becomes a low-pass filter with its upper edge freq2 at
                // HEDDBASS_DEFAULT_CUTOFF. Channels 1 and 2 become high-pass filters with their
                // lower edge freq1 at the same cutoff. The frequency and shape are set before
                // DesignFilter, so the coefficients use the new values.
                xover.GetInMap(lv, 0).input[0] = true;
                xover.GetInMap(lv, 1).input[1] = true;
                xover.GetInMap(lv, 2).input[2] = true;
                xover.GetOutMap(lv, 0).output[0] = true;
                xover.GetOutMap(lv, 1).output[1] = true;
                xover.GetOutMap(lv, 2).output[2] = true;
                xover.GetOutMap(lv, 0).band_outch[0] = 0;
                xover.GetOutMap(lv, 1).band_outch[0] = 1;
                xover.GetOutMap(lv, 2).band_outch[0] = 2;

                // xover filters of 3 channels
                ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[0]).freq2 = Defines.HEDDBASS_DEFAULT_CUTOFF;
                ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[0]).shape = FilterShape.LP;
                ((xover.GetParams(lv, 0) as XOVERChannelParams).bands[0]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                ((xover.GetParams(lv, 1) as XOVERChannelParams).bands[0]).freq1 = Defines.HEDDBASS_DEFAULT_CUTOFF;
                ((xover.GetParams(lv, 1) as XOVERChannelParams).bands[0]).shape = FilterShape.HP;
                ((xover.GetParams(lv, 1) as XOVERChannelParams).bands[0]).DesignFilter(GetSampleRate(FSSRGet.RealVal));
                ((xover.GetParams(lv, 2) as XOVERChannelParams).bands[0]).freq1 = Defines.HEDDBASS_DEFAULT_CUTOFF;
                ((xover.GetParams(lv, 2) as XOVERChannelParams).bands[0]).shape = FilterShape.HP;
                ((xover.GetParams(lv, 2) as XOVERChannelParams).bands[0]).DesignFilter(GetSampleRate(FSSRGet.RealVal));

                // Only three crossover outputs exist here, so output pin 3 gets -1 and is not
                // routed to any module.
                pin_output[lv][0].outmod = 0;
                pin_output[lv][1].outmod = 1;
                pin_output[lv][2].outmod = 2;
                pin_output[lv][3].outmod = -1;
            }
        } // end of function CustomizeMixerXoverSplitMaps
        #endregion
        
        #region "Member Functions"
        /// <summary>
        /// With no argument this marks the device unfinalized and the current live memory modified,
        /// because bModified is always set to the opposite of bSetFinalized. Passing true does the
        /// reverse. The live memory index comes from nucore. The UI refresh runs only when the
        /// modified flag actually changes, so repeated calls with the same value cause no redraw.
        /// If devinfo is null, nothing is changed.
        /// </summary>
        public void SetUnfinalized(bool bSetFinalized = false)
        {
            if (devinfo == null)
                return;

            int currlivememindex = nucore.CurrLiveMem;
            devinfo.bFinalized = bSetFinalized;
            if (devinfo.live_info[currlivememindex].bModified != !bSetFinalized)
            {
                devinfo.live_info[currlivememindex].bModified = !bSetFinalized;
                nucore.MainWin.UpdateCurrLiveMemUI();
            }
        } // End of function SetUnfinalized


        /// <summary>
        /// Records a failed connection to the device at ip. It stops the wait bar, restores the
        /// cursor, stores the address, names the device from its serial number and marks it
        /// Inconsistent with TCPFailed.
        /// </summary>
        public void SetNotConnected(ErrorLog err, byte[] ip, uint sm_opcode)
        {
            waitbar.StopWaitBar();
            nucore.MainWin.RestoreCursor();
            devinfo.comm_info.Address = ip;
            string sn = System.String.Empty;
            // CreateSNString writes the formatted serial into sn through the ref parameter.
            Utility.CreateSNString(SN, ref sn, false);
            devinfo.Name = sn;
            devinfo.Gender = DeviceGender.Inconsistent;
            devinfo.Inconsistent = InconsistentState.TCPFailed;
            // During discovery, each failed device removes its SN from the pending list. When that
            // removes the last entry, the device list is rebuilt with a reset. Unless manual admin
            // mode is on, the post-discovery state machine is then started.
            if (sm_opcode == NUCoreApp.SM_DISCOVERY)
            {
                nucore.DiscoveryParams_SNList.Remove(SN);
                if (nucore.DiscoveryParams_SNList.Count == 0)
                {
                    nucore.DiscoveryDevice_UpdateList(bReset: true);
                    if (nucore.admin.IsManAdminON_regardlessSuperAdmin == false)
                        nucore.StateMachine_DevOpAfterInitInfo_Init();
                }
            }
        } // End of function SetNotConnected

        /// <summary>
        /// Works in two phases. First it picks the list of tabs for fwtype, then it rebuilds every
        /// block object from that list. Specific firmware types are tested first. The last branch
        /// covers every other type except SOLNEREX_AMP_BAMP and LOBA, which get an empty list and
        /// so end with no blocks and all block fields null. Tabs such as FIR, MATRIX, AMPLIFIER,
        /// GPIO and EXT_CONTROL can be listed, but the switch below has no case for them, so they
        /// create no block.
        /// </summary>
        public void CreateBlockList(FWType fwtype, bool bFromLoadDevice = false)
        {
            List<ApplicationTab> appstabarr = new List<ApplicationTab>();
            if (fwtype == FWType.SOLNEREX_2AMP_SPEAKER)
            {
                appstabarr.Add(ApplicationTab.gainin);
                appstabarr.Add(ApplicationTab.gainout);
                appstabarr.Add(ApplicationTab.delayin);
                appstabarr.Add(ApplicationTab.delayout);
                appstabarr.Add(ApplicationTab.limiter);
                appstabarr.Add(ApplicationTab.MATRIX);
                appstabarr.Add(ApplicationTab.firout);
                appstabarr.Add(ApplicationTab.eqin1);
                appstabarr.Add(ApplicationTab.eqout1);
                appstabarr.Add(ApplicationTab.xover);
                appstabarr.Add(ApplicationTab.mixer);
                appstabarr.Add(ApplicationTab.AMPLIFIER);
                appstabarr.Add(ApplicationTab.GPIO);
                appstabarr.Add(ApplicationTab.outmodule);
            }
            else if (fwtype == FWType.SOLNEREX_NAMP_SPEAKER)
            {
                appstabarr.Add(ApplicationTab.gainin);
                appstabarr.Add(ApplicationTab.gainout);
                appstabarr.Add(ApplicationTab.delayin);
                appstabarr.Add(ApplicationTab.delayout);
                appstabarr.Add(ApplicationTab.limiter);
                appstabarr.Add(ApplicationTab.MATRIX);
                appstabarr.Add(ApplicationTab.eqin1);
                appstabarr.Add(ApplicationTab.eqout1);
                appstabarr.Add(ApplicationTab.xover);
                appstabarr.Add(ApplicationTab.mixer);
                appstabarr.Add(ApplicationTab.AMPLIFIER);
                appstabarr.Add(ApplicationTab.GPIO);
                appstabarr.Add(ApplicationTab.outmodule);
            }
            else if (fwtype == FWType.SOLNEREX_NAMPBC1_SPEAKER)
            {
                appstabarr.Add(ApplicationTab.gainin);
                appstabarr.Add(ApplicationTab.gainout);
                appstabarr.Add(ApplicationTab.delayin);
                appstabarr.Add(ApplicationTab.delayout);
                appstabarr.Add(ApplicationTab.FIR);
                appstabarr.Add(ApplicationTab.limiter);
                appstabarr.Add(ApplicationTab.MATRIX);
                appstabarr.Add(ApplicationTab.firout);
                appstabarr.Add(ApplicationTab.eqin1);
                appstabarr.Add(ApplicationTab.eqout1);
                appstabarr.Add(ApplicationTab.xover);
                appstabarr.Add(ApplicationTab.mixer);
                appstabarr.Add(ApplicationTab.AMPLIFIER);
                appstabarr.Add(ApplicationTab.GPIO);
                appstabarr.Add(ApplicationTab.outmodule);
            }
            else if (fwtype == FWType.SOLNEREX_NAMPBC2_SPEAKER)
            {
                appstabarr.Add(ApplicationTab.gainin);
                appstabarr.Add(ApplicationTab.gainout);
                appstabarr.Add(ApplicationTab.delayin);
                appstabarr.Add(ApplicationTab.delayout);
                appstabarr.Add(ApplicationTab.FIR);
                appstabarr.Add(ApplicationTab.limiter);
                appstabarr.Add(ApplicationTab.MATRIX);
                appstabarr.Add(ApplicationTab.firout);
                appstabarr.Add(ApplicationTab.eqin1);
                appstabarr.Add(ApplicationTab.eqout1);
                appstabarr.Add(ApplicationTab.eqout2);
                appstabarr.Add(ApplicationTab.xover);
                appstabarr.Add(ApplicationTab.mixer);
                appstabarr.Add(ApplicationTab.GPIO);
                appstabarr.Add(ApplicationTab.outmodule);
            }
            else if (fwtype == FWType.SOLNEREX_DGAIN || fwtype == FWType.SOLNEREX_FIR || fwtype == FWType.SOLNEREX_DGAIN_SP || fwtype == FWType._RESERVED_)
            {
                appstabarr.Add(ApplicationTab.gainin);
                appstabarr.Add(ApplicationTab.gainout);
                appstabarr.Add(ApplicationTab.delayin);
                appstabarr.Add(ApplicationTab.delayout);
                appstabarr.Add(ApplicationTab.limiter);
                appstabarr.Add(ApplicationTab.firin);
                appstabarr.Add(ApplicationTab.eqin1);
                if (fwtype == FWType.SOLNEREX_DGAIN || fwtype == FWType.SOLNEREX_DGAIN_SP)
                {
                    appstabarr.Add(ApplicationTab.eqin2);
                }
                appstabarr.Add(ApplicationTab.eqout1);
                appstabarr.Add(ApplicationTab.xover);
                appstabarr.Add(ApplicationTab.mixer);
                appstabarr.Add(ApplicationTab.outmodule);
                if (fwtype == FWType.SOLNEREX_DGAIN_SP || fwtype == FWType._RESERVED_)
                {
                    appstabarr.Add(ApplicationTab.GPIO);
                    appstabarr.Add(ApplicationTab.MATRIX);
                }
            }
            else if (fwtype == FWType.SOLNEREX_2ND_AMP)
            {
                appstabarr.Add(ApplicationTab.gainin);
                appstabarr.Add(ApplicationTab.gainout);
                appstabarr.Add(ApplicationTab.delayin);
                appstabarr.Add(ApplicationTab.delayout);
                appstabarr.Add(ApplicationTab.FIR);
                appstabarr.Add(ApplicationTab.limiter);
                appstabarr.Add(ApplicationTab.MATRIX);
                appstabarr.Add(ApplicationTab.firin);
                appstabarr.Add(ApplicationTab.eqin1);
                appstabarr.Add(ApplicationTab.eqout1);
                appstabarr.Add(ApplicationTab.eqout2);
                appstabarr.Add(ApplicationTab.xover);
                appstabarr.Add(ApplicationTab.mixer);
                appstabarr.Add(ApplicationTab.GPIO);
                appstabarr.Add(ApplicationTab.outmodule);
                appstabarr.Add(ApplicationTab.AMPLIFIER);
                appstabarr.Add(ApplicationTab.EXT_CONTROL);
            }
            else if (fwtype != FWType.SOLNEREX_AMP_BAMP && fwtype != FWType.LOBA)
            {
                appstabarr.Add(ApplicationTab.gainin);
                appstabarr.Add(ApplicationTab.gainout);
                appstabarr.Add(ApplicationTab.delayin);
                appstabarr.Add(ApplicationTab.delayout);
                appstabarr.Add(ApplicationTab.FIR);
                appstabarr.Add(ApplicationTab.limiter);
                appstabarr.Add(ApplicationTab.MATRIX);
                appstabarr.Add(ApplicationTab.firout);
                appstabarr.Add(ApplicationTab.eqin1);
                appstabarr.Add(ApplicationTab.eqout1);
                appstabarr.Add(ApplicationTab.eqout2);
                appstabarr.Add(ApplicationTab.xover);
                appstabarr.Add(ApplicationTab.mixer);
                appstabarr.Add(ApplicationTab.GPIO);
                appstabarr.Add(ApplicationTab.outmodule);
                appstabarr.Add(ApplicationTab.AMPLIFIER);
                appstabarr.Add(ApplicationTab.EXT_CONTROL);
            }

            // Every block field is nulled before the rebuild, so a block that the new firmware
            // type lacks does not survive from an earlier call. The accessors below treat null as
            // "this device has no such block".
            delayin = null;
            delayout = null;
            gainin = null;
            gainout = null;
            xover = null;
            mixer = null;
            eqin1 = null;
            eqin2 = null;
            eqout1 = null;
            eqout2 = null;
            limiter = null;
            firin = null;
            firout = null;
            outmodule = null;
            // block_list is refilled in the order of appstabarr, and GetBlockList and
            // GetBlockNumCh rely on that order.
            block_list.Clear();
            foreach (ApplicationTab tab in appstabarr)
            {
                switch (tab)
                {
                    case ApplicationTab.gainin:
                        // The fourth constructor argument is 0 for the gainin, delayin, eqin1,
                        // eqin2 and firin blocks, and 1 for their out counterparts, the limiter
                        // and outmodule. The mixer takes 0, and the xover takes its direction
                        // value.
                        gainin = new GainParams(nucore, this, tab, 0);
                        block_list.Add(gainin);
                        break;
                    case ApplicationTab.gainout:
                        gainout = new GainParams(nucore, this, tab, 1);
                        block_list.Add(gainout);
                        break;
                    case ApplicationTab.delayin:
                        delayin = new DelayParams(nucore, this, tab, 0);
                        block_list.Add(delayin);
                        break;
                    case ApplicationTab.delayout:
                        delayout = new DelayParams(nucore, this, tab, 1);
                        block_list.Add(delayout);
                        break;
                    case ApplicationTab.xover:
                        // Direction is 1 only for SOLNEREX_NAMPBC1_SPEAKER and
                        // SOLNEREX_3WAY_SPEAKER, and 0 otherwise. GetXoDirection later reports
                        // this value.
                        int direction = 0; // 0 : only 1way, 2ch
                        if (fwtype == FWType.SOLNEREX_NAMPBC1_SPEAKER || fwtype == FWType.SOLNEREX_3WAY_SPEAKER) // including also 3way, 2ch
                        {
                            direction = 1;
                        }
                        xover = new XoverFilterParams(nucore, this, tab, direction);
                        block_list.Add(xover);
                        break;
                    case ApplicationTab.mixer:
                        mixer = new MixerParams(nucore, this, tab, 0);
                        block_list.Add(mixer);
                        break;
                    case ApplicationTab.eqin1:
                        eqin1 = new EQFilterParams(nucore, this, tab, 0);
                        block_list.Add(eqin1);
                        break;
                    case ApplicationTab.eqout1:
                        eqout1 = new EQFilterParams(nucore, this, tab, 1);
                        block_list.Add(eqout1);
                        break;
                    case ApplicationTab.eqout2:
                        eqout2 = new EQFilterParams(nucore, this, tab, 1);
                        block_list.Add(eqout2);
                        break;
                    case ApplicationTab.limiter:
                        limiter = new LimiterParams(nucore, this, tab, 1);
                        block_list.Add(limiter);
                        break;
                    case ApplicationTab.firout:
                        firout = new FIRFilterParams(nucore, this, tab, 1);
                        block_list.Add(firout);
                        break;
                    case ApplicationTab.firin:
                        firin = new FIRFilterParams(nucore, this, tab, 0);
                        block_list.Add(firin);
                        break;
                    case ApplicationTab.eqin2:
                        eqin2 = new EQFilterParams(nucore, this, tab, 0);
                        block_list.Add(eqin2);
                        break;
                    case ApplicationTab.outmodule:
                        outmodule = new OutputModuleParams(nucore, this, tab, 1);
                        block_list.Add(outmodule);
                        break;
                    default:
                        break;
                }
            }

            // The lock list comes from nucore.man for this firmware type. Each created block whose
            // tab appears in it is locked, with -1, -1 passed as the channel arguments. A listed
            // tab with no block is ignored.
            List<ApplicationTab> lockappstabarr = nucore.man.GetAdvLevelLockBlock(fwtype);
            foreach (var blockgen in block_list)
            {
                if (lockappstabarr.Contains(blockgen.my_tab))
                {
                    blockgen.SetLockUI(-1, -1, _lock: true);
                }
            }
            
            // For the DGAIN family, default parameters are applied only when the blocks are not
            // being built during a device load. InitHWPreset runs in both cases.
            if (fwtype == FWType.SOLNEREX_DGAIN || fwtype == FWType.SOLNEREX_FIR || fwtype == FWType.SOLNEREX_DGAIN_SP || fwtype == FWType._RESERVED_)
            {
                if (bFromLoadDevice == false)
                {
                    DefaultParams();
                }

                InitHWPreset();
            }
        } // end of function CreateBlockList

        /// <summary>
        /// Returns NumMod of the first block with the given tab, or 0 when no such block exists.
        /// That includes tabs such as FIR that never get a block here.
        /// </summary>
        public int GetBlockNumCh(ApplicationTab tab)
        {
            foreach (var blockgen in block_list)
            {
                if (blockgen.my_tab == tab)
                {
                    return blockgen.NumMod;
                }
            }
            return 0;
        }

        /// <summary>
        /// Lists only tabs that received a block, in the order CreateBlockList created them, so it
        /// can be shorter than the tab list chosen for the firmware type.
        /// </summary>
        public List<ApplicationTab> GetBlockList()
        {
            List<ApplicationTab> appstabarr = new List<ApplicationTab>();
            foreach (var blockgen in block_list)
            {
                appstabarr.Add(blockgen.my_tab);
            }
            return appstabarr;
        }


        /// <summary>
        /// When both FIR blocks exist, firout's alignment is reported and firin's is not read. When
        /// neither exists, the result is false.
        /// </summary>
        public bool GetFIRAlignment()
        {
            bool alignment = false;
            if (firout != null)
            {
                alignment = firout.Alignment;
            }
            else if (firin != null)
            {
                alignment = firin.Alignment;
            }
            return alignment;
        }

        /// <summary>
        /// Returns null unless tab is firin or firout and the matching block exists.
        /// </summary>
        public FIRLimitVal GetFIRLimit(ApplicationTab tab)
        {
            FIRLimitVal limitfft = null;
            if (tab == ApplicationTab.firin && firin != null)
            {
                limitfft = firin.FirLimit;
            }
            if (tab == ApplicationTab.firout && firout != null)
            {
                limitfft = firout.FirLimit;
            }
            return limitfft;
        }

        /// <summary>
        /// Applies the setting to every FIR block present, while GetFIRAlignment reads only one of
        /// them.
        /// </summary>
        public void SetFIRAlignment(bool enable, bool bSendDSP)
        {
            if (firin != null)
            {
                firin.SetFIRAlignment(enable, bSendDSP);
            }
            if (firout != null)
            {
                firout.SetFIRAlignment(enable, bSendDSP);
            }
        } // end of function SetFIRAlignment

        public void SetLimiterAlignment(bool enable, bool bSendDSP)
        {
            if (limiter != null)
            {
                limiter.SetLimiterAlignment(enable, bSendDSP);
            }
        } // end of function SetLimiterAlignment

        /// <summary>
        /// Acts only when the value changes. With bSendDSP false the flag is updated locally and no
        /// DSP command is sent. The command carries only zero arguments.
        /// </summary>
        public void SetHWLimiterAlignment(bool enable, bool bSendDSP)
        {
            if (enable != bHWLimiterAlignment)
            {
                bHWLimiterAlignment = enable;
                if (bSendDSP == true)
                {
                    nucore.DSPSendCommand(SN, bIsGrMsg: false, (int)DevOpcode.DEVINFO_SET_AUDIODATA, 0, 0, 0, 0);
                }
            }
        } // end of function SetHWLimiterAlignment

        public MixerMap GetXoInMap(int lv, int xo_ch)
        {
            if (xover == null)
            {
                return null;
            }
            return xover.GetInMap(lv, xo_ch);
        }

        public MixerMap GetMixerMap(int lv, int mod_ch)
        {
            if (mixer == null)
            {
                return null;
            }
            return mixer.GetMap(lv, mod_ch);
        }

        /// <summary>
        /// Always reads the first module input of live memory 0, whatever the current live memory
        /// is. It returns Unknown when the arrays have not been allocated or are empty.
        /// </summary>
        public ZoneSideType SpeakerIDType
        {
            get
            {
                if (module_input == null || module_input.Length == 0 || module_input[0].Length == 0)
                {
                    return ZoneSideType.Unknown;
                }
                return module_input[0][0].zone_type;
            }
        }

        public XoverMap GetXoOutMap(int lv, int xo_ch)
        {
            if (xover == null)
            {
                return null;
            }
            return xover.GetOutMap(lv, xo_ch);
        }

        public int GetXoDirection()
        {
            if (xover == null)
            {
                return 0;
            }
            return xover.direction;
        }

        /// <summary>
        /// When there is no xover block, xo_ch and xo_band keep whatever values the caller passed
        /// in.
        /// </summary>
        public void GetXoOutChBand(int lv, int out_ch, ref int xo_ch, ref int xo_band)
        {
            if (xover != null)
            {
                xover.GetXoOutChBand(lv, out_ch, ref xo_ch, ref xo_band);
            }
        } // end of function GetXoOutChBand

        public bool GetHWLimiterAlignment()
        {
            return bHWLimiterAlignment;
        }

        public bool GetLimiterAlignment()
        {
            if (limiter == null)
            {
                return false;
            }
            return limiter.Alignment;
        }

        /// <summary>
        /// The serial number is formatted as 16 uppercase hex digits. For example, SN = 255 gives
        /// "tmpexp_00000000000000FF.dat" inside the application data folder.
        /// </summary>
        public string GetTmpExportFileName()
        {
            string expfilename = "tmpexp_" + SN.ToString("X16") + ".dat";
            expfilename = System.IO.Path.Combine(nucore.logman.AppDataFolder, expfilename);
            return expfilename;
        } // end of function GetTmpExportFileName

        /// <summary>
        /// Built the same way as the export file name, with the "FW_" prefix and the ".bin"
        /// extension.
        /// </summary>
        public string GetTmpBinaryFWFileName()
        {
            string binaryfilename = "FW_" + SN.ToString("X16") + ".bin";
            binaryfilename = System.IO.Path.Combine(nucore.logman.AppDataFolder, binaryfilename);
            return binaryfilename;
        } // end of function GetTmpBinaryFWFileName

        public string GetModuleUserLabel(ApplicationTab tab, int ch)
        {
            return string.Empty;
        }
        #endregion

    } // end of class

}
