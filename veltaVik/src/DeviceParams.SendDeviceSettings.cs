/*
 * Partial DeviceParams methods that record a setting in the local device model and then, for
 * devices that are not Virtual, build a protocol message with MsgFactory and queue it through
 * nucore.EnqueueMsg with the device's current async flags. In most of these methods the local
 * update comes before the Gender check, so a virtual device keeps the change without any traffic.
 * SetSOLNEREXModel works out the amplifier model and caches it in solnerex_model. HEDDdevModel
 * reads that cache and rebuilds it while it is Unknown, and CheckSOLNEREXAmpli tests the board's
 * amplifier pins against the layout that model expects. GetNoDelayFIR builds either a pass-through
 * FIR or a 512-tap all-pass FIR at the device's real sample rate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Shared;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using System.Windows.Media.TextFormatting;

using CommonDefLibrary;

namespace veltaVik
{
    public partial class DeviceParams: INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the name in devinfo, clipped to DSPNAME_MAXLEN characters, refreshes the main
        /// window table and queues a board-name message. A null name returns INVALIDDATA and leaves
        /// the stored name and the table as they were.
        /// </summary>
        public ErrorLog DevMsg_SendName(string txt)
        {
            if (txt == null) return ErrorLog.INVALIDDATA;

            devinfo.Name = txt;
            // A name one character longer than DSPNAME_MAXLEN loses its last character here.
            // Shorter names are kept whole.
            if (txt.Length > CommonDef.DSPNAME_MAXLEN)
            {
                devinfo.Name = txt.Substring(0, CommonDef.DSPNAME_MAXLEN);
            }
            // The table refresh runs before the Gender check, so virtual devices also show the new
            // name.
            nucore.MainWin.UpdateDataTable(this, ApplicationTab.other, -1, false);

            // Simulator case
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            // Offline device
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            ErrorLog ret = ErrorLog.SUCCESS;
            byte[] msgArray = null;
            int msgSize = 0;
            int res_size = 0;

            // The message is built from the clipped devinfo.Name rather than txt, so the device
            // and the table hold the same text.
            MsgFactory.Create_SendBoardIDName(Protocol, SN, IDaddr, devinfo.Name.ToCharArray(), ref msgArray, ref msgSize, ref res_size);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.Standard, msgArray, msgSize, res_size, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false));

            return ret;
        }

        /// <summary>
        /// Stores the model ID in devinfo.man_prodID and passes the sending to
        /// StateMachine_SetManufacturerModel_Init, returning its result. SetSOLNEREXModel maps this
        /// ID directly to a model when it is not -1. HEDDdevModel reruns that mapping only while
        /// its cache is Unknown.
        /// </summary>
        public ErrorLog DevMsg_SendManufacturerModel(int model)
        {
            devinfo.man_prodID = model;

            // Simulator case
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            // Offline device
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;
      
            return StateMachine_SetManufacturerModel_Init(devinfo.man_prodID, 0, 0, null);
            
        }

        /// <summary>
        /// Keeps the neutral flag and balance in extHWctr, then sends them. Unlike the name
        /// message, this one is built with count_msg and queued with the wMsgID payload version.
        /// </summary>
        public ErrorLog DevMsg_SetVirtualCB_ExtraData(bool bIsNeutral, double balance)
        {
            extHWctr.bUserSetNeutral = bIsNeutral;
            extHWctr.subsat_balance = balance;

            // Simulator case
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            // Offline device
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            ErrorLog ret = ErrorLog.SUCCESS;
            byte[] msgArray = null;
            int msgSize = 0;
            int res_size = 0;

            MsgFactory.Create_SetVirtualCB_ExtraData(count_msg, bIsNeutral, balance, ref msgArray, ref msgSize, ref res_size);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, msgArray, msgSize, res_size, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false));

            return ret;
        }

        /// <summary>
        /// Keeps the flag in extHWctr and sends it with the same count_msg and wMsgID framing as
        /// the other SetVirtualCB messages.
        /// </summary>
        public ErrorLog DevMsg_SetVirtualCB_Flag(bool bSys_wXLR)
        {
            extHWctr.bSys_wXLR = bSys_wXLR;
            // Simulator case
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            // Offline device
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            ErrorLog ret = ErrorLog.SUCCESS;
            byte[] msgArray = null;
            int msgSize = 0;
            int res_size = 0;

            MsgFactory.Create_SetVirtualCB_Flag(count_msg, bSys_wXLR, ref msgArray, ref msgSize, ref res_size);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, msgArray, msgSize, res_size, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false));

            return ret;
        }

        /// <summary>
        /// Keeps the device and group volumes in extHWctr and sends both in a single message.
        /// </summary>
        public ErrorLog DevMsg_SetVirtualCB_Volume(double vol_device, double vol_group)
        {
            extHWctr.volume_device = vol_device;
            extHWctr.volume_group = vol_group;

            // Simulator case
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            // Offline device
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            ErrorLog ret = ErrorLog.SUCCESS;
            byte[] msgArray = null;
            int msgSize = 0;
            int res_size = 0;

            MsgFactory.Create_SetVirtualCB_Volume(count_msg, vol_device, vol_group, ref msgArray, ref msgSize, ref res_size);
            nucore.EnqueueMsg(this, 0, PayloadVerMan.wMsgID, msgArray, msgSize, res_size, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false));

            return ret;
        }

        /// <summary>
        /// Sends one enable message for each output module that the crossover channel's output map
        /// marks as used. Each message is tagged with the DSP that owns the module and with live
        /// memory lv. A negative channel, or a channel that has no map, returns INVALIDDATA.
        /// </summary>
        public ErrorLog DevMsg_SendEnableXOVER(int lv, int xo_ch, uint sm_opcode = 0)
        {
            if (xo_ch < 0) return ErrorLog.INVALIDDATA;

            // Simulator case
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            // Offline device
            if (devinfo.Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            // ret starts as NODATA. If the map marks no outputs, the method returns NODATA and
            // never calls SetUnfinalized.
            ErrorLog ret = ErrorLog.NODATA;

            // check channel
            XoverMap xo_map = GetXoOutMap(lv, xo_ch);
            if (xo_map == null) return ErrorLog.INVALIDDATA;

            for (int m = 0; m < NumModOut; m++)
            {
                if (xo_map.output[m] == false) continue;

                // Get enable bypass command based on current setting (active / inactive)
                bool[] bBlockBypass = null;
                GetOutModuleBlockBypass(lv, m, ref bBlockBypass);

                // Modules are spread over DSPs in blocks of NUMCHDSP_MAX. For example, if
                // NUMCHDSP_MAX were 8, module 10 would be DSP 1, local channel 2.
                int dsp_idx = m / CommonDef.NUMCHDSP_MAX;
                int m_ch = m % CommonDef.NUMCHDSP_MAX;

                // xo_ch is reused. After the map lookup it holds the crossover channel and band
                // that feed module m, as returned by GetXoOutChBand.
                xo_ch = -1;
                int xo_band = -1;
                GetXoOutChBand(lv, m, ref xo_ch, ref xo_band);

                bool bUseSolo = false;

                // Only firmware older than MATRIX_MOD takes the solo flag from the pin settings,
                // and only for modules that have a physical output pin (m < NumPinOut).
                if ((FWRevision < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD)) && m < NumPinOut)
                    bUseSolo = pin_output[lv][m].solo;

                // get output link
                List<int> out_link = new List<int>();
                // The value 1 selects the output side for the link and hidden-block queries. The
                // input-side senders pass 0.
                GetLinkBlocks(lv, m, 1, ref out_link);

                // get output hidden blocks
                List<bool> out_hidden = new List<bool>();
                GetHiddenBlocks(1, ref out_hidden);
                List<bool> out_hidden_inApp = new List<bool>();
                GetHiddenBlocks_inApp(1, m, ref out_hidden_inApp);
                List<bool> out_shown_overview = new List<bool>();
                GetShownBlocks_inOverview(1, m, ref out_shown_overview);

                // send message
                byte[] msgArray = null;
                int msgSize = 0, res_size = 0;
                PayloadVerMan ver = PayloadVerMan.Standard;
                // The factory also picks the payload version, which is passed on to EnqueueMsg.
                ret = MsgFactory.Create_SendOutModuleEnable(Protocol, FWRevision, count_msg, m_ch, m, bBlockBypass, bUseSolo, module_output[lv][m], xo_ch, xo_band
                    , out_link, out_hidden, out_hidden_inApp, out_shown_overview
                    , out msgArray, out msgSize, out res_size, out ver);
                nucore.EnqueueMsg(this, sm_opcode, ver, msgArray, msgSize, res_size, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false), dsp_idx, lv);

                // A result other than success ends the loop, and that error is returned without
                // sending the remaining modules.
                if (ret != ErrorLog.SUCCESS) return ret;
            }

            if (ret == ErrorLog.SUCCESS)
                SetUnfinalized(false);

            return ret;
        }

        /// <summary>
        /// Stores the master gain and mute and refreshes the GUI before any check. A device that is
        /// refused below therefore still keeps the new values locally.
        /// </summary>
        public ErrorLog DevMsg_SendDeviceGain(float gain, bool bMute)      
        {
            devinfo.master_gain = gain;
            devinfo.master_mute = bMute;
            nucore.MainWin.UpdateGUI_onDeviceMasterGainChange();

            // Simulator case
            if (devinfo.Gender == DeviceGender.Virtual) return ErrorLog.SUCCESS;

            // Offline device
            if (devinfo.Gender == DeviceGender.Virtual)
                return ErrorLog.SUCCESS;

            // Real devices with firmware older than the DEVICEGAIN revision get an information box
            // and OPCODENOTIMPLEMENTED, and no message is sent.
            if (IsReal && FWRevision < CommonDef.GetFWRevChange(RevChange.DEVICEGAIN))
            {
                nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.ERROR_MSG_DEVICEGAIN_FW));
                return ErrorLog.OPCODENOTIMPLEMENTED;   // not supported
            }

            byte[] msgArray = null;
            int msgSize = 0;
            int res_size = 0;

            // The factory result is what the method returns. The message is queued whatever that
            // result is.
            ErrorLog ret = MsgFactory.Create_SendDeviceMasterGain(Protocol, FWRevision, gain, bMute, out msgArray, out msgSize, out res_size);

            nucore.EnqueueMsg(this, 0, PayloadVerMan.Standard, msgArray, msgSize, res_size, IDaddr, new AsyncModeMan(devinfo.async.bAllMsg, devinfo.async.bMultiPkg, false));

            return ret;
        }

        /// <summary>
        /// Lazy accessor. While detection keeps giving Unknown, every read calls SetSOLNEREXModel
        /// again.
        /// </summary>
        public SOLNEREXModel HEDDdevModel { get { if (solnerex_model == SOLNEREXModel.Unknown) return SetSOLNEREXModel(); return solnerex_model; } }
        /// <summary>
        /// Returns true only when pin_amplifier slots 0 to 3 match the exact type, idx and ch
        /// layout expected for the detected model. The array therefore needs at least four entries.
        /// A model with no branch below, including Unknown, falls through to true. A null pin array
        /// gives false.
        /// </summary>
        public bool CheckSOLNEREXAmpli()
        {
            if (devinfo.boardInfo.pin_amplifier == null) return false;
            bool bRet = false;

            SOLNEREXModel mymodel = HEDDdevModel;
            // HB30A expects a single 30A amplifier on pin 0 (idx 0, ch 0) with pins 1 to 3 empty.
            if (mymodel == SOLNEREXModel.HB30A)
            {
                if (devinfo.boardInfo.pin_amplifier[0].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX30A ||
                                            devinfo.boardInfo.pin_amplifier[0].idx != 0 ||
                                            devinfo.boardInfo.pin_amplifier[0].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].IDtype != (int)AmplifierIdType.HWTYPE_NONE ||
                    devinfo.boardInfo.pin_amplifier[2].IDtype != (int)AmplifierIdType.HWTYPE_NONE ||
                    devinfo.boardInfo.pin_amplifier[3].IDtype != (int)AmplifierIdType.HWTYPE_NONE) goto NONE_SOLNEREX;
            }
            else if ((mymodel == SOLNEREXModel.HS55A) || (mymodel == SOLNEREXModel.Type30))
            {
                // HS55A and Type30 share this layout: a 55A on pin 0, and 55W units on pins 1 and
                // 2 with idx 0 and 1, both on ch 0.
                if (devinfo.boardInfo.pin_amplifier[0].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX55A ||
                                            devinfo.boardInfo.pin_amplifier[0].idx != 0 ||
                                            devinfo.boardInfo.pin_amplifier[0].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX55W ||
                    devinfo.boardInfo.pin_amplifier[1].idx != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[2].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX55W ||
                    devinfo.boardInfo.pin_amplifier[2].idx != 1 ||
                    devinfo.boardInfo.pin_amplifier[2].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[3].IDtype != (int)AmplifierIdType.HWTYPE_NONE) goto NONE_SOLNEREX;
            }
            else if ((mymodel == SOLNEREXModel.Type07) || (mymodel == SOLNEREXModel.Type05))
            {
                // Type07 and Type05 expect the two channels (ch 0 and 1) of the same 07A unit (idx
                // 0) on pins 0 and 1.
                if (devinfo.boardInfo.pin_amplifier[0].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX07A ||
                                            devinfo.boardInfo.pin_amplifier[0].idx != 0 ||
                                            devinfo.boardInfo.pin_amplifier[0].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX07A ||
                    devinfo.boardInfo.pin_amplifier[1].idx != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].ch != 1 ||
                    devinfo.boardInfo.pin_amplifier[2].IDtype != (int)AmplifierIdType.HWTYPE_NONE ||
                    devinfo.boardInfo.pin_amplifier[3].IDtype != (int)AmplifierIdType.HWTYPE_NONE) goto NONE_SOLNEREX;
            }
            else if ((mymodel == SOLNEREXModel.HS30SA))
            {
                // HS30SA expects a single 55A on pin 0 with pins 1 to 3 empty.
                if (devinfo.boardInfo.pin_amplifier[0].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX55A ||
                                            devinfo.boardInfo.pin_amplifier[0].idx != 0 ||
                                            devinfo.boardInfo.pin_amplifier[0].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].IDtype != (int)AmplifierIdType.HWTYPE_NONE ||
                    devinfo.boardInfo.pin_amplifier[2].IDtype != (int)AmplifierIdType.HWTYPE_NONE ||
                    devinfo.boardInfo.pin_amplifier[3].IDtype != (int)AmplifierIdType.HWTYPE_NONE) goto NONE_SOLNEREX;
            }
            else if (mymodel == SOLNEREXModel.Type40)
            {
                // Type40 uses the same layout as HB30A, so this check cannot tell the two models
                // apart.
                if (devinfo.boardInfo.pin_amplifier[0].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX30A ||
                                            devinfo.boardInfo.pin_amplifier[0].idx != 0 ||
                                            devinfo.boardInfo.pin_amplifier[0].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].IDtype != (int)AmplifierIdType.HWTYPE_NONE ||
                    devinfo.boardInfo.pin_amplifier[2].IDtype != (int)AmplifierIdType.HWTYPE_NONE ||
                    devinfo.boardInfo.pin_amplifier[3].IDtype != (int)AmplifierIdType.HWTYPE_NONE) goto NONE_SOLNEREX;
            }
            else if (mymodel == SOLNEREXModel.Bass12)
            {
                // Bass12 matches the HS55A layout except that pin 0 carries a 30A.
                if (devinfo.boardInfo.pin_amplifier[0].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX30A ||
                                            devinfo.boardInfo.pin_amplifier[0].idx != 0 ||
                                            devinfo.boardInfo.pin_amplifier[0].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX55W ||
                    devinfo.boardInfo.pin_amplifier[1].idx != 0 ||
                    devinfo.boardInfo.pin_amplifier[1].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[2].IDtype != (int)AmplifierIdType.HWTYPE_SOLNEREX55W ||
                    devinfo.boardInfo.pin_amplifier[2].idx != 1 ||
                    devinfo.boardInfo.pin_amplifier[2].ch != 0 ||
                    devinfo.boardInfo.pin_amplifier[3].IDtype != (int)AmplifierIdType.HWTYPE_NONE) goto NONE_SOLNEREX;
            }

            // Reached only when the model's branch found no mismatch, or when the model has no
            // branch at all.
            bRet = true;

        // Every mismatch jumps here with bRet still false.
        NONE_SOLNEREX:
            return bRet;
        }
        /// <summary>
        /// Resets the cached model to Unknown and then picks one source in priority order. First is
        /// the stored man_prodID, unless bUseOnlyName is set or the ID is -1. Then come the
        /// IsSOLNEREXBass and IsSOLNEREXSpeaker branches, and last a fallback for SOLNEREX boards
        /// whose firmware type is Unknown. Null devinfo, a null pin array or no matching rule
        /// leaves Unknown.
        /// </summary>
        public SOLNEREXModel SetSOLNEREXModel(bool bUseOnlyName = false)
        {
            solnerex_model = SOLNEREXModel.Unknown;

            if (devinfo == null) return solnerex_model;
            if (devinfo.boardInfo.pin_amplifier == null) return solnerex_model;

            // The stored ID is cast straight to the enum, with no check against the known models.
            if (!bUseOnlyName && devinfo.man_prodID != -1)
                solnerex_model = (SOLNEREXModel)devinfo.man_prodID;
            else if (IsSOLNEREXBass)
            {
                // Bass boards are told apart only by the type on pin 0. Any other type stays
                // Unknown.
                if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX30A)
                    solnerex_model = SOLNEREXModel.HB30A;
                else if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX55A)
                    solnerex_model = SOLNEREXModel.HS30SA;
            }
            else if (IsSOLNEREXSpeaker)
            {
                if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX07A)
                {
                    // Both models use the same 07A layout, so the device name decides. A name
                    // containing "07" gives Type07 and any other name gives Type05.
                    if (devinfo.Name.Contains("07"))
                        solnerex_model = SOLNEREXModel.Type07;
                    else
                        solnerex_model = SOLNEREXModel.Type05;
                }

                else if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX55A)
                {
                    if (devinfo.Name.Contains("30"))
                        solnerex_model = SOLNEREXModel.Type30;
                    else
                        solnerex_model = SOLNEREXModel.HS55A;
                }
                else if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX30A)
                {
                    // A 55W on pin 1 marks Bass12. Otherwise a 30A on pin 0 is Type40.
                    if (devinfo.boardInfo.pin_amplifier[1].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX55W)
                        solnerex_model = SOLNEREXModel.Bass12;
                    else
                        solnerex_model = SOLNEREXModel.Type40;
                }
            }
            else if ((devinfo.boardInfo.manufacturer_id & 0xff00) == MANID.SOLNEREX && (devinfo.fwInfo.type == FWType.Unknown))   // simluation && offline case
            {
                // This fallback covers boards whose manufacturer ID masked with 0xff00 equals
                // MANID.SOLNEREX and whose firmware type is Unknown. It repeats the pin and name
                // rules and adds the HB30A and HS30SA cases.
                if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX30A)
                {
                    // 30A with 55W gives Bass12. Otherwise a name containing "40" gives Type40,
                    // and any other name gives HB30A.
                    if (devinfo.boardInfo.pin_amplifier[1].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX55W)
                        solnerex_model = SOLNEREXModel.Bass12;
                    else
                    if (devinfo.Name.Contains("40"))
                        solnerex_model = SOLNEREXModel.Type40;
                    else
                        solnerex_model = SOLNEREXModel.HB30A;
                }
                else if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX07A)
                {
                    if (devinfo.Name.Contains("07"))
                        solnerex_model = SOLNEREXModel.Type07;
                    else
                        solnerex_model = SOLNEREXModel.Type05;
                }

                else if ((devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX55A) &&
                (devinfo.boardInfo.pin_amplifier[1].IDtype == (int)AmplifierIdType.HWTYPE_NONE))
                    solnerex_model = SOLNEREXModel.HS30SA;
                else if (devinfo.boardInfo.pin_amplifier[0].IDtype == (int)AmplifierIdType.HWTYPE_SOLNEREX55A)
                {
                    // Reached only when pin 1 is not empty, because a 55A with an empty pin 1 was
                    // already taken as HS30SA. The name then chooses Type30 or HS55A.
                    if (devinfo.Name.Contains("30"))
                        solnerex_model = SOLNEREXModel.Type30;
                    else
                        solnerex_model = SOLNEREXModel.HS55A;
                }
            }

            return solnerex_model;
        }

        /// <summary>
        /// Returns an empty string when devinfo is null, so callers need no null check.
        /// </summary>
        public string Name
        {
            get
            {
                string name = string.Empty;
                if (devinfo != null)
                    name = devinfo.Name;
                return name;
            }
        }

        /// <summary>
        /// Returns false when new_params is not valid. Otherwise returns true if the board's
        /// HWFix_Revision differs from new_HWFixValue, or if either the FIR flag or the
        /// standby-defaults flag in new_params shows the data is not on the device.
        /// </summary>
        public bool UpdateNewParams()
        {
            bool bChanged = false;

            if (!new_params.bValid) return false;

            if (devinfo.boardInfo.HWFix_Revision != new_HWFixValue)
                bChanged = true;

            // The two checks below read new_params after ResetFlag has run, so they see whatever
            // state it leaves.
            new_params.ResetFlag();

            if (!new_params.bFIR_onDevice)
                bChanged = true;

            if (!new_params.bStandbyDefParams_onDevice)
                bChanged = true;

            return bChanged;
        }

        /// <summary>
        /// Builds a FIR at the real sample rate. With bOn set, it is an 8-tap custom filter whose
        /// only non-zero tap is the first, equal to val0, giving a plain gain with no delay.
        /// Otherwise it is a system-designed 512-tap all-pass. Names: 1 gives "nodelay", -1 gives
        /// "inv nodelay", and 0.5 gives "nodelay G=0.50" in the current culture's number format.
        /// </summary>
        public FIRChannelParams GetNoDelayFIR(bool bOn, float val0)
        {
            int fs = GetSampleRate(FSSRGet.RealVal);
            FIRChannelParams fir = new FIRChannelParams(0, fs);

            if (bOn)
            {
                string filter_name = string.Empty;
                if (val0 == 1f)
                    filter_name = "nodelay";
                else if (val0 == -1f)
                    filter_name = "inv nodelay";
                else
                    filter_name = "nodelay G=" + val0.ToString("N2");

                fir.bUseCustom = true;
                fir.custom.original_decf = FIRFilterDec._1;
                fir.system.method = FIRFilterDesign.Windowing;
                fir.custom.file_name = filter_name;
                fir.custom.filter_name = filter_name;
                fir.custom.len = 8;
                // A new float array is zero-filled, so taps 1 to 7 stay 0 and only taps_loaded[0]
                // carries the gain.
                fir.custom.taps_loaded = new float[fir.custom.len];
                fir.custom.taps_loaded[0] = val0;
                Utility.DesignFIRFilter(fir, fs);
            }
            else
            {
                fir.bUseCustom = false;
                fir.system.method = FIRFilterDesign.Windowing;
                fir.system.shape = FilterShape.AP;
                fir.system.len = FIRFilterLen._512;
                Utility.DesignFIRFilter(fir, fs);
            }

            return fir;
        }
    }
}
