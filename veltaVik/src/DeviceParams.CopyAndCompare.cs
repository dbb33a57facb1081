/*
 * Copies and compares settings between two DeviceParams instances, and turns back-panel switch
 * positions into mixer and output values and back. Most methods act on the current live memory,
 * taken from nucore.CurrLiveMem, and reach the blocks through GetCurrentParams, GetBypass and
 * SetBypass. Some methods only change values held in memory. Others finish by starting a state
 * machine or sending DSP commands through nucore. The group methods keep each module's group list
 * in step with nucore's per-group module counts. They also reset the virtual control board volume
 * fields in extHWctr when a module leaves a group.
 */
using veltaVik.DataBlocks;
using CommonDefLibrary;
using Shared;
using System.Windows;

namespace veltaVik
{
    public partial class DeviceParams : System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Copies the shared SOLNEREX group settings from srcdev into this device, always within
        /// the current live memory and on the same channel on both sides. bAllData adds the name,
        /// zone type, device volume, neutral flag, asterisk slot 6 and the whole mixer block. The
        /// delay and EQ blocks are copied only when both devices report the same FWType. bSendDSP
        /// only decides whether the state machine that pushes all VCB parameters is started
        /// afterwards. The method returns true on every path.
        /// </summary>
        public bool CopySOLNEREXGroupData(DeviceParams srcdev, bool bAllData, bool bSendDSP)
        {
            // Every CopyParams call below uses this index on both the source and the target side,
            // so no other live memory is touched.
            int lv_idx = nucore.CurrLiveMem;
            if (bAllData)
            {
                this.devinfo.Name = srcdev.devinfo.Name;
                this.module_input[0][0].zone_type = srcdev.module_input[0][0].zone_type;
                this.extHWctr.volume_device = srcdev.extHWctr.volume_device;
                this.extHWctr.bUserSetNeutral = srcdev.extHWctr.bUserSetNeutral;
            }                                                                     
            // Balance and the XLR flag are copied whatever bAllData is, so the XLR test that
            // follows already sees the copied value.
            this.extHWctr.subsat_balance = srcdev.extHWctr.subsat_balance;
            this.extHWctr.bSys_wXLR = srcdev.extHWctr.bSys_wXLR;

            // A SOLNEREX speaker that is now flagged as XLR keeps its own group volume, and every
            // other device takes the source's group volume.
            if ((this.extHWctr.bSys_wXLR == false) || (this.IsSOLNEREXSpeaker == false))
                this.extHWctr.volume_group = srcdev.extHWctr.volume_group;

            // Asterisk slots 0, 1, 2, 7 and the standby settings are copied unconditionally. Slot
            // 6 needs bAllData, and slots 3, 4, 5 and 8 need a matching FWType.
            this.extHWctr.curr_asterisk_pos[0] = srcdev.extHWctr.curr_asterisk_pos[0];
            // The sum is built from this device's fields after the copies above. When bAllData is
            // false, volume_device is this device's own value, not the source's. Only whether the
            // source's onCB is null carries over.
            if (srcdev.extHWctr.volume_onCB != null)
                this.extHWctr.volume_onCB = extHWctr.volume_group + extHWctr.volume_device;
            else
                this.extHWctr.volume_onCB = null;
            this.extHWctr.curr_asterisk_pos[1] = srcdev.extHWctr.curr_asterisk_pos[1];
            this.extHWctr.curr_asterisk_pos[2] = srcdev.extHWctr.curr_asterisk_pos[2];

            if (bAllData)
            {
                this.extHWctr.curr_asterisk_pos[6] = srcdev.extHWctr.curr_asterisk_pos[6];

                // Mixer block, channel 0, copied within the current live memory.
                this.CopyParams(srcdev, lv_idx, 0, ApplicationTab.mixer, lv_idx, 0, ApplicationTab.mixer, false);
            }

            this.extHWctr.curr_asterisk_pos[7] = srcdev.extHWctr.curr_asterisk_pos[7];

            // Blocks are copied only between devices with the same FWType, so the per-channel
            // layout of source and target can be assumed to match.
            if (this.FWType == srcdev.FWType)
            {
                this.extHWctr.curr_asterisk_pos[8] = srcdev.extHWctr.curr_asterisk_pos[8];
                this.extHWctr.curr_asterisk_pos[5] = srcdev.extHWctr.curr_asterisk_pos[5];

                // On a bass unit, output delay, eqout1 and input delay for channels 0 to 2 are
                // copied. The output 0 mute and the eqout1 bypass for channels 1 and 2 are copied
                // too, which are the values BackPanelhedd_SubSat2Pos reads.
                if (this.IsSOLNEREXBass)
                {
                    this.extHWctr.curr_asterisk_pos[3] = srcdev.extHWctr.curr_asterisk_pos[3];
                    this.extHWctr.curr_asterisk_pos[4] = srcdev.extHWctr.curr_asterisk_pos[4];
                    this.CopyParams(srcdev, lv_idx, 0, ApplicationTab.delayout, lv_idx, 0, ApplicationTab.delayout, false);
                    this.CopyParams(srcdev, lv_idx, 0, ApplicationTab.eqout1, lv_idx, 0, ApplicationTab.eqout1, false);

                    this.CopyParams(srcdev, lv_idx, 0, ApplicationTab.delayin, lv_idx, 0, ApplicationTab.delayin, false);
                    this.CopyParams(srcdev, lv_idx, 1, ApplicationTab.delayin, lv_idx, 1, ApplicationTab.delayin, false);
                    this.CopyParams(srcdev, lv_idx, 2, ApplicationTab.delayin, lv_idx, 2, ApplicationTab.delayin, false);


                    this.module_output[lv_idx][0].bMute = srcdev.module_output[lv_idx][0].bMute;
                    // The bypass is read from the source and written to this device with the final
                    // argument false.
                    this.SetBypass(ApplicationTab.eqout1, lv_idx, 1, srcdev.GetBypass(ApplicationTab.eqout1, lv_idx, 1), false);
                    this.SetBypass(ApplicationTab.eqout1, lv_idx, 2, srcdev.GetBypass(ApplicationTab.eqout1, lv_idx, 2), false);
                }
                else
                {
                    this.extHWctr.curr_asterisk_pos[3] = srcdev.extHWctr.curr_asterisk_pos[3];
                    this.extHWctr.curr_asterisk_pos[4] = srcdev.extHWctr.curr_asterisk_pos[4];
                    // Devices that are not bass units copy only the output delay, channel 0.
                    this.CopyParams(srcdev, lv_idx, 0, ApplicationTab.delayout, lv_idx, 0, ApplicationTab.delayout, false);
                }
            }

            this.devinfo.audio_settings.standby.wakeup_thre = srcdev.devinfo.audio_settings.standby.wakeup_thre;
            this.devinfo.audio_settings.standby.tostandby_time = srcdev.devinfo.audio_settings.standby.tostandby_time;
            this.devinfo.audio_settings.standby.bEnable = srcdev.devinfo.audio_settings.standby.bEnable;
            // The DSP transfer starts only after all fields have been copied, so the state machine
            // sends the merged values.
            if (bSendDSP)
            {
                this.StateMachine_SendAllVCBParams_Init(true, true, 0, 0);                            
            }
            return true;
        }
        /// <summary>
        /// Copies only the manufacturer-level lock functions. The password-level locks that
        /// SetBlockLock writes are not touched.
        /// </summary>
        public void CopySecurityInfo(DeviceParams srcdev)
        {
            this.devinfo.security.lock_functions_manlvl.CopyFrom(srcdev.devinfo.security.lock_functions_manlvl);
        }

        /// <summary>
        /// Compares this device with srcdev in a fixed order: firmware info, name, master gain,
        /// master mute, audio settings, the amplifier of each output pin, then GPIO. The first
        /// difference found fills mismatch with a label, either here or inside the sub-object's own
        /// DataCompare, and later checks are skipped. The outcome is shown in a message box, the lv
        /// argument is not read, and the return value is true on every path.
        /// </summary>
        public bool DataCompare(DeviceParams srcdev, int lv)
        {
            // num_mem is read but not used below.
            int num_mem = this.NumLiveMem;
            string mismatch = "";
            bool isMatch = true;

            // When devinfo is null or the firmware info differs, the other checks are skipped and
            // mismatch keeps whatever fwInfo.DataCompare wrote into it.
            if ((this.devinfo != null) && (this.devinfo.fwInfo.DataCompare(srcdev.devinfo.fwInfo, ref mismatch)))
            {
                if (this.devinfo.Name != srcdev.devinfo.Name)
                {
                    mismatch = "\nDevice Name";
                }
                else if (this.devinfo.master_gain != srcdev.devinfo.master_gain)
                {
                    mismatch = "\nMaster Gain";
                }
                else if (this.devinfo.master_mute != srcdev.devinfo.master_mute)
                {
                    mismatch = "\nMaster Mute";
                }
                else if (this.devinfo.audio_settings.DataCompare(srcdev.devinfo.audio_settings, ref mismatch))
                {
                    bool isAmpliMismatch = false;
                    // Pins are compared by index from 0 to NumPinOut - 1, so srcdev must have at
                    // least as many pin_amplifier entries as this device. The loop stops at the
                    // first pin that differs.
                    for (int i = 0; i < this.NumPinOut; i++)
                    {
                        if (this.pin_amplifier[i].DataCompare(srcdev.pin_amplifier[i], ref mismatch) == false)
                        {
                            isAmpliMismatch = true;
                            break;
                        }
                    }
                    if (isAmpliMismatch == false)
                    {
                        if (this.gpio.DataCompare(srcdev.gpio, ref mismatch) == true)
                            isMatch = false;
                    }
                }
            }

            if (isMatch)
                nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, "Differences!\n\n" + mismatch);
            else
                nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, "NO Differences!");

            return true;
        }
        
        /// <summary>
        /// Replaces ampli_idx_matrix with three new AmpliConfigInfo entries built with -1, then
        /// fills the ones the model uses. DoubleSat, DOUBLE_SUBSAT and SAT_SAT use all three
        /// entries. TOP_TOP and BOTTOM_BOTTOM use entries 0 and 1. SPEAKER, DEFAULT and
        /// SUBSAT_SUBSAT use only entry 0. Any other model, and any entry not filled in, keeps the
        /// state set by the -1 constructor. The caller's array reference is replaced, not reused.
        /// </summary>
        public void InitSOLNEREXAmpliModel(SOLNEREXModel model, ref AmpliConfigInfo[] ampli_idx_matrix)
        {
                ampli_idx_matrix = new AmpliConfigInfo[3];
                for (int i = 0; i < 3; i++)
                {
                    ampli_idx_matrix[i] = new AmpliConfigInfo(-1);
                }

                // Entry 0 drives pin 0 with auxout_enable 0. Entries 1 and 2 are the two SAT
                // amplifiers, idx 0 and 1, on pins 1 and 2, each with its own pmute line (1 and 2)
                // and auxout_ALpmute set to true.
                if ((model == SOLNEREXModel.DoubleSat) || (model == SOLNEREXModel.DOUBLE_SUBSAT))
                {
                    ampli_idx_matrix[0].model = (int)AmpliSelect.HEDDSUB2;
                    ampli_idx_matrix[0].idx = 0;
                    ampli_idx_matrix[0].ch = 0;
                    ampli_idx_matrix[0].pin_out = 0;
                    ampli_idx_matrix[0].auxout_enable = 0;
                    ampli_idx_matrix[0].auxout_ALenable = false;
                   
                    ampli_idx_matrix[1].model = (int)AmpliSelect.SAT;
                    ampli_idx_matrix[1].idx = 0;
                    ampli_idx_matrix[1].ch = 0;
                    ampli_idx_matrix[1].pin_out = 1;
                    ampli_idx_matrix[1].auxout_pmute = 1;
                    ampli_idx_matrix[1].auxout_ALpmute = true;
                   
                    ampli_idx_matrix[2].model = (int)AmpliSelect.SAT;
                    ampli_idx_matrix[2].idx = 1;
                    ampli_idx_matrix[2].ch = 0;
                    ampli_idx_matrix[2].pin_out = 2;
                    ampli_idx_matrix[2].auxout_pmute = 2;
                    ampli_idx_matrix[2].auxout_ALpmute = true;
                }
                else if((model == SOLNEREXModel.TOP_TOP) || (model == SOLNEREXModel.BOTTOM_BOTTOM))
                {
                    ampli_idx_matrix[0].model = (int)AmpliSelect.HEDDSUB3;
                    ampli_idx_matrix[0].idx = 0;
                    ampli_idx_matrix[0].ch = 0;
                    ampli_idx_matrix[0].pin_out = 0;
                    ampli_idx_matrix[0].auxout_enable = 3;
                    ampli_idx_matrix[0].auxout_ALenable = true;
                    ampli_idx_matrix[0].auxout_pmute = 4;
                    ampli_idx_matrix[0].auxout_ALpmute = false;

                    ampli_idx_matrix[1].model = (int)AmpliSelect.HEDDSUB3;
                    ampli_idx_matrix[1].idx = 0;
                    ampli_idx_matrix[1].ch = 1;
                    ampli_idx_matrix[1].pin_out = 1;
                    ampli_idx_matrix[1].auxout_enable = 3;
                    ampli_idx_matrix[1].auxout_ALenable = true;
                    ampli_idx_matrix[1].auxout_pmute = 4;
                    ampli_idx_matrix[1].auxout_ALpmute = false;
                }
                else if (model == SOLNEREXModel.SPEAKER)
                {
                    ampli_idx_matrix[0].model = (int)AmpliSelect.HEDDSUB2;
                    ampli_idx_matrix[0].idx = 0;
                    ampli_idx_matrix[0].ch = 0;
                    ampli_idx_matrix[0].pin_out = 0;
                    ampli_idx_matrix[0].auxout_enable = 0;
                    ampli_idx_matrix[0].auxout_ALenable = false;
                }
                else if (model == SOLNEREXModel.DEFAULT)
                {
                    ampli_idx_matrix[0].model = (int)AmpliSelect.HEDDSUB1;
                    ampli_idx_matrix[0].idx = 0;
                    ampli_idx_matrix[0].ch = 0;
                    ampli_idx_matrix[0].pin_out = 0;
                    ampli_idx_matrix[0].auxout_enable = 4;
                    ampli_idx_matrix[0].auxout_ALenable = false;
                    ampli_idx_matrix[0].auxout_pmute = 0;
                    ampli_idx_matrix[0].auxout_ALpmute = true;
                }
                else if((model == SOLNEREXModel.SAT_SAT) || (model == SOLNEREXModel.SUBSAT_SUBSAT))
                {
                    ampli_idx_matrix[0].model = (int)AmpliSelect.HEDDSUB1;
                    ampli_idx_matrix[0].idx = 0;
                    ampli_idx_matrix[0].ch = 0;
                    ampli_idx_matrix[0].pin_out = 0;
                    ampli_idx_matrix[0].auxout_enable = 4;
                    ampli_idx_matrix[0].auxout_ALenable = false;
                    ampli_idx_matrix[0].auxout_pmute = 0;
                    ampli_idx_matrix[0].auxout_ALpmute = true;

                    if (model == SOLNEREXModel.SAT_SAT)
                    {
                        ampli_idx_matrix[1].model = (int)AmpliSelect.SAT;
                        ampli_idx_matrix[1].idx = 0;
                        ampli_idx_matrix[1].ch = 0;
                        ampli_idx_matrix[1].pin_out = 1;
                        ampli_idx_matrix[1].auxout_pmute = 1;
                        ampli_idx_matrix[1].auxout_ALpmute = true;

                        ampli_idx_matrix[2].model = (int)AmpliSelect.SAT;
                        ampli_idx_matrix[2].idx = 1;
                        ampli_idx_matrix[2].ch = 0;
                        ampli_idx_matrix[2].pin_out = 2;
                        ampli_idx_matrix[2].auxout_pmute = 2;
                        ampli_idx_matrix[2].auxout_ALpmute = true;
                    }
                }
        }

          /* the mapping between the variable and the actual switch position
            is defined in the GUI program. Once the GUI program has been changed
            correspondingly, the SendCommand control msg needs to be changed accordingly. */
        public int BackPanelhedd_INSwitch2Pos()
        {
            // Works out the input switch position (0 to 3) from the mixer levels of channel 0 in
            // the current live memory. The patterns are tested in order and the first match wins.
            // When nothing matches, the result stays 0, the same as position 1. For example, on a
            // bass unit with Sub 100 and Sat 0 on channel 0, the first test fails unless Left and
            // Right are both 50, so the result is 1.
            int INSwitchVal = 0;
            MixerChannelParams mixer_obj;
            mixer_obj = GetCurrentParams(nucore.CurrLiveMem, 0, ApplicationTab.mixer) as MixerChannelParams;
            if (IsSOLNEREXBass)
            {
                // Bass units recognise position 1 by Left and Right both at 50, which is what
                // BackPanelhedd_Pos2INSwitch writes to channel 0 of a bass unit for value 0.
                if ((mixer_obj.map.mixer_val[0] == 50) && (mixer_obj.map.mixer_val[1] == 50)) // pos1
                    INSwitchVal = 0;
                else if ((mixer_obj.map.mixer_val[2] == 100) && (mixer_obj.map.mixer_val[3] == 0)) // pos2
                    INSwitchVal = 1;
                else if ((mixer_obj.map.mixer_val[2] == 0) && (mixer_obj.map.mixer_val[3] == 100)) // pos3
                    INSwitchVal = 2;
                else if ((mixer_obj.map.mixer_val[2] == 50) && (mixer_obj.map.mixer_val[3] == 50)) // pos4
                    INSwitchVal = 3;
            }
            else
            {
                // Units that are not bass units recognise position 1 by Left at 100 alone. The
                // other three positions use the same Sub and Sat tests as the bass branch.
                if (mixer_obj.map.mixer_val[0] == 100) // pos1
                    INSwitchVal = 0;
                else if ((mixer_obj.map.mixer_val[2] == 100) && (mixer_obj.map.mixer_val[3] == 0)) // pos2
                    INSwitchVal = 1;
                else if ((mixer_obj.map.mixer_val[2] == 0) && (mixer_obj.map.mixer_val[3] == 100)) // pos3
                    INSwitchVal = 2;
                else if ((mixer_obj.map.mixer_val[2] == 50) && (mixer_obj.map.mixer_val[3] == 50)) // pos4
                    INSwitchVal = 3;
            }
            return INSwitchVal;
        }

        /// <summary>
        /// Writes the mixer levels (Left, Right, Sub, Sat in slots 0 to 3) that match a switch
        /// value from 0 to 3. Bass units set three channels, DoubleSat units two, and all other
        /// units only channel 0. Any other value, or a channel whose params are not
        /// MixerChannelParams, leaves those levels unchanged. Only the values in memory change, and
        /// nothing is sent from here. For example, value 2 on a bass unit gives channel 0 Sat 100,
        /// channel 1 Sat 100 and channel 2 Sub 100.
        /// </summary>
        public void BackPanelhedd_Pos2INSwitch(int INSwitchVal)
        {
            if (IsSOLNEREXBass)        // Bass
            {
                // level_idx is passed as GetCurrentParams' second argument, the same position that
                // takes channel 0 in BackPanelhedd_INSwitch2Pos. The live memory is always
                // nucore.CurrLiveMem.
                int level_idx = 0;
                MixerChannelParams mixer_obj;
                mixer_obj = GetCurrentParams(nucore.CurrLiveMem, level_idx, ApplicationTab.mixer) as MixerChannelParams;
                if (mixer_obj != null)
                {
                    if (INSwitchVal == 0)
                    {
                        mixer_obj.map.mixer_val[0] = 50;  // Left
                        mixer_obj.map.mixer_val[1] = 50;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 0;  // Sat
                    }
                    else if (INSwitchVal == 1)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 100;   // Sub
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                    else if (INSwitchVal == 2)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 0; // Sub
                        mixer_obj.map.mixer_val[3] = 100; // Sat
                    }
                    else if (INSwitchVal == 3)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 50; // Sub
                        mixer_obj.map.mixer_val[3] = 50; // Sat
                    }
                }
                // Channel 1 of a bass unit: value 0 sends it Left only, and values 1, 2 and 3 all
                // send it Sat only.
                level_idx = 1;
                mixer_obj = GetCurrentParams(nucore.CurrLiveMem, level_idx, ApplicationTab.mixer) as MixerChannelParams;
                if (mixer_obj != null)
                {
                    if (INSwitchVal == 0)
                    {
                        mixer_obj.map.mixer_val[0] = 100;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 0;  // Sat
                    }
                    else if (INSwitchVal == 1)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 100; // Sat
                    }
                    else if (INSwitchVal == 2)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 0; // Sub
                        mixer_obj.map.mixer_val[3] = 100; // Sat
                    }
                    else if (INSwitchVal == 3)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 0; // Sub
                        mixer_obj.map.mixer_val[3] = 100; // Sat
                    }
                }
                // Channel 2 of a bass unit: value 0 sends it Right only, and values 1, 2 and 3 all
                // send it Sub only.
                level_idx = 2;
                mixer_obj = GetCurrentParams(nucore.CurrLiveMem, level_idx, ApplicationTab.mixer) as MixerChannelParams;
                if (mixer_obj != null)
                {
                    if (INSwitchVal == 0)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 100;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 0;  // Sat
                    }
                    else if (INSwitchVal == 1)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 100;   // Sub
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                    else if (INSwitchVal == 2)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 100;
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                    else if (INSwitchVal == 3)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 100;
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                }
            }
            else if (IsSOLNEREXDoubleSat)
            {
                // On a DoubleSat unit, channel 0 takes Left for value 0 and Sub for values 1 and
                // 3. Value 2 sets all four of its levels to 0.
                int level_idx = 0;
                MixerChannelParams mixer_obj;
                mixer_obj = GetCurrentParams(nucore.CurrLiveMem, level_idx, ApplicationTab.mixer) as MixerChannelParams;
                if (mixer_obj != null)
                {
                    if (INSwitchVal == 0)
                    {
                        mixer_obj.map.mixer_val[0] = 100;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 0;  // Sat
                    }
                    else if (INSwitchVal == 1)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 100;   // Sub
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                    else if (INSwitchVal == 2)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 0; // Sub
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                    else if (INSwitchVal == 3)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 100; // Sub
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                }
                // Channel 1 of a DoubleSat unit: Right for value 0, all zero for value 1, Sat for
                // values 2 and 3.
                level_idx = 1;
                mixer_obj = GetCurrentParams(nucore.CurrLiveMem, level_idx, ApplicationTab.mixer) as MixerChannelParams;
                if (mixer_obj != null)
                {
                    if (INSwitchVal == 0)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 100;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 0;  // Sat
                    }
                    else if (INSwitchVal == 1)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                    else if (INSwitchVal == 2)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 0; // Sub
                        mixer_obj.map.mixer_val[3] = 100; // Sat
                    }
                    else if (INSwitchVal == 3)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 0; // Sub
                        mixer_obj.map.mixer_val[3] = 100; // Sat
                    }
                }
            }
            else
            {
                // Units that are neither bass nor DoubleSat: Left, Sub or Sat at 100 for values 0
                // to 2, and Sub and Sat at 50 each for value 3.
                int level_idx = 0;
                MixerChannelParams mixer_obj;
                mixer_obj = GetCurrentParams(nucore.CurrLiveMem, level_idx, ApplicationTab.mixer) as MixerChannelParams;
                if (mixer_obj != null)
                {
                    if (INSwitchVal == 0)
                    {
                        mixer_obj.map.mixer_val[0] = 100;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 0;   // Sub
                        mixer_obj.map.mixer_val[3] = 0;  // Sat
                    }
                    else if (INSwitchVal == 1)
                    {
                        mixer_obj.map.mixer_val[0] = 0;  // Left
                        mixer_obj.map.mixer_val[1] = 0;  // Right
                        mixer_obj.map.mixer_val[2] = 100;   // Sub
                        mixer_obj.map.mixer_val[3] = 0; // Sat
                    }
                    else if (INSwitchVal == 2)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 0; // Sub
                        mixer_obj.map.mixer_val[3] = 100; // Sat
                    }
                    else if (INSwitchVal == 3)
                    {
                        mixer_obj.map.mixer_val[0] = 0; // Left
                        mixer_obj.map.mixer_val[1] = 0; // Right
                        mixer_obj.map.mixer_val[2] = 50; // Sub
                        mixer_obj.map.mixer_val[3] = 50; // Sat
                    }
                }
            }
        }


        /* the mapping between the variable and the actual switch position
            is defined in the GUI program. Once the GUI program has been changed
            correspondingly, the SendCommand control msg needs to be changed accordingly. */
        public int BackPanelhedd_SubSat2Pos()
        {
            // Any unit that is not a bass unit reports position 1. A bass unit reports 1 only when
            // output 0 is muted and eqout1 is bypassed on both channel 1 and channel 2 in the
            // current live memory. Any other mix of those three values gives 0.
            if (IsSOLNEREXBass == false)
                return 1;

            int level_idx = nucore.CurrLiveMem;
            bool bLEnable = GetBypass(ApplicationTab.eqout1, level_idx, 1);
            bool bREnable = GetBypass(ApplicationTab.eqout1, level_idx, 2);

            if ((module_output[level_idx][0].bMute) 
                && bLEnable && bREnable)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Sets the state that BackPanelhedd_SubSat2Pos reads: 1 mutes and bypasses, and any other
        /// value unbypasses and unmutes. It returns false without doing anything on units that are
        /// not bass units, and true otherwise. The two extra true arguments to SetBypass differ
        /// from the false used by CopySOLNEREXGroupData.
        /// </summary>
        public bool BackPanelhedd_Pos2SubSat(int subSat)
        {
            if (IsSOLNEREXBass == false)
                return false;

            int level_idx = nucore.CurrLiveMem;
            if (subSat == 1) // off
            {
                // Mute is applied before the bypasses change, and in the else branch it is removed
                // only after them, so the output stays muted while eqout1 is being switched.
                SetModuleMute(1, 0, true);
                this.SetBypass(ApplicationTab.eqout1, level_idx, 1, true, true, true);
                this.SetBypass(ApplicationTab.eqout1, level_idx, 2, true, true, true);
            }
            else
            {
                this.SetBypass(ApplicationTab.eqout1, level_idx, 1, false, true, true);
                this.SetBypass(ApplicationTab.eqout1, level_idx, 2, false, true, true);
                SetModuleMute(1, 0, false);
            }
            return true;
        }

        /// <summary>
        /// Looks up the neutral volume for a pair of the given sub model and this device's
        /// solnerex_model. SPEAKER gives 3 for TOP_TOP or BOTTOM_BOTTOM and -3 for DoubleSat or
        /// DOUBLE_SUBSAT. DEFAULT gives 6 and 0 for the same groups. Any other combination returns
        /// 0.
        /// </summary>
        public double GetNeutralVolumeForSOLNEREX(SOLNEREXModel sub)
        {
            double neutralVol = 0;

            if (sub == SOLNEREXModel.SPEAKER)
            {
                if ((solnerex_model == SOLNEREXModel.TOP_TOP) || (solnerex_model == SOLNEREXModel.BOTTOM_BOTTOM))
                    neutralVol = 3;
                else if ((solnerex_model == SOLNEREXModel.DoubleSat) || (solnerex_model == SOLNEREXModel.DOUBLE_SUBSAT))
                    neutralVol = -3;
            }
            else if (sub == SOLNEREXModel.DEFAULT)
            {
                if ((solnerex_model == SOLNEREXModel.TOP_TOP) || (solnerex_model == SOLNEREXModel.BOTTOM_BOTTOM))
                    neutralVol = 6;
                else if ((solnerex_model == SOLNEREXModel.DoubleSat) || (solnerex_model == SOLNEREXModel.DOUBLE_SUBSAT))
                    neutralVol = 0;
            }
            return neutralVol;
        }

        /// <summary>
        /// Applies the neutral volume less balance to the virtual control board. It sets asterisk
        /// slots 5 and 7 to 3 and moves slot 0 to the matching position, then sends the extra VCB
        /// data and starts the asterisk state machine. The UI is refreshed last. Nothing happens
        /// while extHWctr is not valid.
        /// </summary>
        public void SetNeutralSettingsForSOLNEREX(SOLNEREXModel sub, double balance)
        {
            if (this.extHWctr.IsValid == false)
                return;

            this.extHWctr.curr_asterisk_pos[5] = 3;
            this.extHWctr.curr_asterisk_pos[7] = 3;

            double defaultVol = this.GetNeutralVolumeForSOLNEREX(sub);
            defaultVol -= balance;
            // The pot position is the volume shifted by 13, with the cast dropping the fraction
            // toward zero. For example, sub SPEAKER on a TOP_TOP unit gives 3, and a balance of 1
            // leaves 2, so slot 0 becomes 2 + 12 + 1 = 15. A result of -3.5 becomes -3, giving 10.
            this.extHWctr.curr_asterisk_pos[0] = (int)defaultVol + 12 + 1;
            // Older firmware keeps only the pot position. From the HEDDVOLUME_FLOAT revision
            // onward, the device volume and the onCB sum are also stored as doubles.
            if (this.FWRevision >= CommonDef.GetFWRevChange(RevChange.HEDDVOLUME_FLOAT))
            {
                this.extHWctr.volume_device = defaultVol;
                this.extHWctr.volume_onCB = this.extHWctr.volume_device + this.extHWctr.volume_group;
            }
            // The balance sent here is the one already stored in extHWctr, not the balance
            // argument.
            DevMsg_SetVirtualCB_ExtraData(true, this.extHWctr.subsat_balance);
            StateMachine_SendCurrPot_forAsterisk_Init(default(FinalizeOpEnum), 0, 0, null);

            /* update the changed information to the USER_INTF */
            this.nucore.MainWin.UpdateUI_onVirtualControlBoardChange();
        }


        ////////////////////////////////////////////////////////////////////////////////////////
        public ErrorLog RemoveModuleFromGroup(int lv, int idxmod, int idxgr, bool bSend = true)
        {
            // Without a mixer block there are no group lists, so the method fails before changing
            // anything. An index of -1 widens the range: idxmod -1 covers modules 0 to NumModIn -
            // 1, and lv -1 covers live memories 0 to NumLiveMem - 1. For example, lv -1 with
            // idxmod 2 visits module 2 in every live memory.
            if (this.mixer == null)
                return ErrorLog.ERROR;
            var result = ErrorLog.SUCCESS;

            int start_mod = idxmod;
            int end_mod = idxmod + 1;
            int start_lv = lv;
            int end_lv = lv + 1;
            if (idxmod == -1)
            {    // all mod
                start_mod = 0;
                end_mod = this.NumModIn;
            }
            if(lv == -1)
            {
                start_lv = 0;
                end_lv = this.NumLiveMem;
            }

            for (int idx_mod = start_mod; idx_mod < end_mod; idx_mod++)
            {
                for (int idx_lv = start_lv; idx_lv < end_lv; idx_lv++)
                {
                    // The group list is changed in place, so clearing a slot here also clears it
                    // in the mixer's own data.
                    int[] gr_list = this.mixer.GetGroupList(idx_lv, idx_mod);
                    bool b_send = false;
                    if (gr_list != null)
                    {
                        // Only the first slot that holds idxgr is cleared and counted down in
                        // nucore. Messages are sent only for a device where IsReal is true, and
                        // only when bSend is set.
                        for (int j = 0; j < (int)CommonDef.NUMDEVGROUP_MAX; j++)
                        {
                            if (gr_list[j] == idxgr)
                            {
                                this.nucore.GroupList_DecreaseNumMod(idx_lv, idxgr);
                                gr_list[j] = -1;
                                b_send = this.IsReal;
                                break;
                            }
                        }
                    }
                    if (bSend && b_send)
                    {
                        // The first message is addressed to the device itself and carries the live
                        // memory and module index.
                        result = this.nucore.DSPSendCommand(level_idx: 0, bIsGrMsg: false, opcode: 65321, lev: idx_lv,
                            val1: (object)0, val2: idx_mod, val3: (object)0, this);

                        // ACKMEMLOCKED counts as success. Any other failure leaves the live-memory
                        // loop for this module, skipping the group message and the VCB reset,
                        // while the module loop goes on. result holds the last reply, and the
                        // group message's reply replaces this one when it is sent.
                        if ((result != ErrorLog.SUCCESS) && (result != ErrorLog.ACKMEMLOCKED))
                        {
                            break;
                        }


                        // The second message is addressed to the group's own level,
                        // GROUPID_BASEIDX + idxgr. Its reply is not checked before the VCB reset
                        // below.
                        result = this.nucore.DSPSendCommand(level_idx: Defines.GROUPID_BASEIDX + idxgr, bIsGrMsg: false, opcode: (int)DevOpcode.GROUP_SET_ENABLE, lev: idx_lv,
                            val1: (object)(int)idxgr, val2: 0, val3: (object)0, null);

                        // clear the VCB volume data by group remove
                        if (this.extHWctr.bUserSetNeutral)
                            this.extHWctr.volume_device = 0;
                        // The VCB extra data and flag are cleared on the device before the local
                        // volumes are reset.
                        DevMsg_SetVirtualCB_ExtraData(false, 0);
                        DevMsg_SetVirtualCB_Flag(false);

                        // Without a group, the onCB volume is just the device volume, which is 0
                        // when the user had set neutral.
                        this.extHWctr.volume_group = 0;
                        this.extHWctr.volume_onCB = this.extHWctr.volume_device;

                        StateMachine_SendCurrPot_forAsterisk_Init(default(FinalizeOpEnum), 0, 0, null);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Puts group.ID in the module's group list for live memory lv, then starts the state
        /// machine that sends the group data, using nucore.GroupsList and the given opcode and
        /// return state. ERROR is returned only when there is no mixer or no group list. Otherwise
        /// the result is SUCCESS, whatever the state machine later does.
        /// </summary>
        public ErrorLog SetModuleOnGroup(int lv, int idxmod, GroupParams group, uint sm_opcode = 0, int sm_retstate = 0)
        {
            if (this.mixer == null)
                return ErrorLog.ERROR;
            int[] gr_list = this.mixer.GetGroupList(lv, idxmod);
            if (gr_list == null)
                return ErrorLog.ERROR;

            ErrorLog result = ErrorLog.SUCCESS;

            // The group labelled "VCB_DefGrp" always takes slot 0, and every other group takes
            // slot 3, replacing any ID already there. Slots 1 and 2 are never written here.
            if (group.label == "VCB_DefGrp")
                gr_list[0] = group.ID;
            else
                gr_list[3] = group.ID;

            this.StateMachine_SendGroupData_Init(lv, lv, idxmod, group.ID, nucore.GroupsList, sm_opcode, sm_retstate, this);
            return result;
        }


        /// <summary>
        /// Writes the password-level lock for one block tab. CopySecurityInfo does not copy this
        /// level.
        /// </summary>
        public void SetBlockLock(ApplicationTab tab, LockType val)
        {
            this.devinfo.security.lock_functions_pswdlvl.SetBlockLock(tab, val);
        }

        /// <summary>
        /// The firmware reports the maximum delay in samples, with one value for input delay and
        /// one for everything else. Any tab other than delayin uses the output maximum. The result
        /// is converted to the unit um asked for.
        /// </summary>
        public double GetMaxDelay(UMType um, ApplicationTab tab)
        {
            double val = this.devinfo.fwInfo.delaymax_out;
            if (tab == ApplicationTab.delayin)
                val = this.devinfo.fwInfo.delaymax_in;

            return Utility.ConvertDelay(UMType.samples, val, um);
        }

        /// <summary>
        /// Uses the first block in block_list whose tab matches. If that block is not an EQ filter,
        /// or no block matches, the type is Unknown, and later blocks with the same tab are never
        /// checked.
        /// </summary>
        public EQType GetEQType(int lv, int ch, ApplicationTab tab)
        {
            foreach (GenericBlockParams gen in this.block_list)
            {
                if (gen.my_tab == tab)
                {
                    EQFilterParams obj = gen as EQFilterParams;
                    if (obj == null)
                        return EQType.Unknown;
                    else
                        return obj.GetEQType(lv, ch);
                }
            }
            return EQType.Unknown;
        }

        /// <summary>
        /// Unlike GetEQType, this goes through the whole list and sets the type on every block
        /// whose tab matches, not just the first.
        /// </summary>
        public void SetEqType(int lv, int ch, EQType eqtype, ApplicationTab tab)
        {
            foreach (GenericBlockParams gen in this.block_list)
            {
                if (gen.my_tab == tab)
                {
                    (gen as EQFilterParams).SetEQType(lv, ch, eqtype);
                }
            }
        }

    }
}
