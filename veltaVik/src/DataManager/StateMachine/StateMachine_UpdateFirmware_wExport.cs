/*
 * Runs a firmware update for one device after making a copy of its configuration. Sync decides
 * whether the device is synchronised first, exported, or sent straight to the update. Export saves
 * the configuration to the temporary export file and falls back to the server's last
 * configuration. SetOPFlag marks the device name with a '*', and UpdateFW calls
 * nucore.StateMachine_UpdateFirmware_Init with the caller's return state stored by Init. If that
 * start fails, ResetOPFlag strips the '*' and EndSuccess ends with the saved error.
 */
using System;
using System.IO;
using System.Windows;

using Shared;
using CommonDefLibrary;

namespace veltaVik.DataManager.StateMachine
{
    class StateMachine_UpdateFirmware_wExport : StateMachineManager
    {
        #region VARIABLE - ENUM STATE
        private enum UpdateFirmware_wExport
        { 
            Sync = 0,
            Export,
            SetOPFlag,
            UpdateFW,
            ResetOPFlag,
            EndSuccess,
            NumState
        }
        #endregion
        #region VARIABLE - DATA
        /// <summary>
        /// These four fields are kept from Init for the UpdateFW step, which passes them on to the
        /// firmware update machine.
        /// </summary>
        public string filename;
        public UpdateFWFunctionFlagInterface flag;
        public Window hWnd;
        public StateMachineReturnState updfw_retstate;
        /// <summary>
        /// Holds the error from a failed update start through ResetOPFlag, so that EndSuccess can
        /// report it; stays SUCCESS otherwise.
        /// </summary>
        private ErrorLog updfw_err;
        #endregion
        #region CONSTRUCTION
        public StateMachine_UpdateFirmware_wExport(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }
        #endregion
        #region STATE MACHINE PROCEDURE
        /// <summary>
        /// The fields are stored before base Init and Process run, because Process can reach
        /// UpdateFW within this same call.
        /// </summary>
        public ErrorLog Init(UpdateFWFunctionFlagInterface _flag, string _filename, Window _hWnd, StateMachineReturnState _state)
        {
            updfw_retstate = _state;
            filename = _filename;
            flag = _flag;
            hWnd = _hWnd;
            updfw_err = ErrorLog.SUCCESS;

            Init(_hWnd, _state, 12000);
            this.device.waitbar.StartWaitBar();

            this.Process();

            return ErrorLog.SUCCESS;
        }
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            UpdateFirmware_wExport usr_state = (UpdateFirmware_wExport)state;
            switch (usr_state)
            {
                case UpdateFirmware_wExport.Sync:
                    {
                        bool bLocalDevicePresent = true;
                        bool bSync = true;
                        // There are three outcomes. No FIR on the device, a non-real device, or an
                        // existing temporary export file jumps straight to UpdateFW with no
                        // export. An online device goes on to Export. An offline real device with
                        // no export file is synchronised first.
                        if (!device.new_params.bFIR_onDevice)
                        {
                            bLocalDevicePresent = false;
                            bSync = false;
                        }
                        else if (device.IsOnline)
                        {
                            bLocalDevicePresent = false;
                            bSync = true;
                        }
                        else if (!device.IsReal)
                        {
                            bLocalDevicePresent = false;
                            bSync = false;
                        }
                        else
                        {
                            // see if local device file exists
                            string tmpfilename = device.GetTmpExportFileName();
                            if (File.Exists(tmpfilename))
                            {
                                bLocalDevicePresent = false;
                                bSync = false;
                            }
                        }
                        // now process
                        if (bLocalDevicePresent)
                        { 
                            // Syncs with mode_All using the current live memory. The 1 passed with
                            // this.opcode equals the Export state's value, and this branch leaves
                            // the state unchanged.
                            this.device.StateMachine_SyncDevPC_Init(SyncDevPCMode.mode_All, false, nucore.CurrLiveMem, nucore.CurrLiveMem, false, true, true, false, this.opcode, 1, null);
                        }
                        else if (bSync)
                        { 
                            this.GoToNextStep();
                        }
                        else
                        {
                            state = (int)UpdateFirmware_wExport.UpdateFW;
                            this.Process();
                        }
                        break;
                    }
                case UpdateFirmware_wExport.Export:
                    {
                        bool bResultOK = true;
                        // A non-real device skips the export entirely and advances with bResultOK
                        // still true.
                        if (device.IsReal)
                        {
                            string sn_filename = device.GetTmpExportFileName();
                            // If the local save fails and the server answers, ThereIs_ConfLast_Ext
                            // is posted first. GetDevice_ConfLast_Ext is posted only if that
                            // succeeded, and the returned params_buffer is written to the same
                            // file name.
                            bool bloc = nucore.SaveDeviceInFile(sn_filename, device.SN);
                            if (!bloc)
                            {
                                bResultOK = false;
                                bool bok = nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, ref_hWnd);
                                if (bok)
                                {
                                    string snstr = string.Empty;
                                    Utility.CreateSNString(device.SN, ref snstr, true);
                                    string errmsg = string.Empty;
                                    byte[] params_buffer = null;
                                    object[] data = new object[1];
                                    data[0] = snstr;
                                    ErrorLog err = nucore.PostServer(ref_hWnd, bok, ServerMsgType.ThereIs_ConfLast_Ext, data, ref errmsg, ref params_buffer);
                                    if (err == ErrorLog.SUCCESS)
                                        err = nucore.PostServer(ref_hWnd, bok, ServerMsgType.GetDevice_ConfLast_Ext, data, ref errmsg, ref params_buffer);
                                    if (err == ErrorLog.SUCCESS)
                                    {
                                        FileStream fout = null;
                                        BinaryWriter writer = null;
                                        // Writing and closing sit in separate try blocks, so the
                                        // streams are still closed when the write throws.
                                        // bResultOK turns true only after Write returns.
                                        try
                                        {
                                            // write array of bytes in file
                                            fout = new FileStream(sn_filename, FileMode.Create, FileAccess.Write);
                                            if (fout != null)
                                            {
                                                writer = new BinaryWriter(fout);
                                                if (writer != null)
                                                {
                                                    writer.Write(params_buffer);
                                                    bResultOK = true;
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            nucore.logman.OutDebugString(e.Message);
                                        }
                                        try
                                        {
                                            if (writer != null) writer.Close();
                                            if (fout != null) fout.Close();
                                        }
                                        catch (Exception e)
                                        {
                                            nucore.logman.OutDebugString(e.Message);
                                        }
                                    }
                                }
                                // Reached when the local save and the server fallback both failed,
                                // no server connection included. The machine ends with SAVINGFILE
                                // instead of advancing.
                                if (!bResultOK)
                                {
                                    // failed
                                    nucore.ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.EXPORT_FAILED));
                                    this.End(ErrorLog.SAVINGFILE);
                                }
                            }
                        }
                        if (bResultOK)
                        {
                            this.GoToNextStep();
                        }
                        break;
                    }
                case UpdateFirmware_wExport.SetOPFlag:
                    {
                        // set opflag
                        if (device.IsReal)
                        {
                            // Any '*' at either end is trimmed first, so a marked name is not
                            // marked twice: "**Pump*" becomes "Pump" and then "Pump*" while under
                            // DSPNAME_MAXLEN. A name at or over the limit has its character at
                            // index DSPNAME_MAXLEN-1 overwritten with '*' instead.
                            string tmpstr = device.devinfo.Name;
                            tmpstr = tmpstr.Trim(new char[] { '*' });
                            if (tmpstr.Length < CommonDef.DSPNAME_MAXLEN)
                            {
                                tmpstr += '*';
                            }
                            else
                            {
                                char[] tmpchararr = tmpstr.ToCharArray();
                                tmpchararr[CommonDef.DSPNAME_MAXLEN-1] = '*';
                                tmpstr = new string(tmpchararr);
                            }
                            device.devinfo.Name = tmpstr;

                            byte[] msg = null;
                            int msg_len = 0;
                            int len_rcvd = 0;
                            MsgFactory.Create_SendBoardIDName(device.Protocol, device.SN, device.IDaddr, device.devinfo.Name.ToCharArray(),
                                                              ref msg, ref msg_len, ref len_rcvd);
                            // The new name is queued to the device at its own address. This branch
                            // does not call GoToNextStep, unlike the non-real branch.
                            nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, msg_len, len_rcvd, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                        }
                        else
                        {
                            this.GoToNextStep();//goto updateFW
                        }
                            
                        break;
                    }
                case UpdateFirmware_wExport.UpdateFW:
                    {
                        // update firmware
                        ErrorLog err = ErrorLog.SUCCESS;
                        // The wait bar is stopped before the update machine starts, and that
                        // machine is given the opcode, state and device from updfw_retstate.
                        this.device.waitbar.StopWaitBar();
                        this.flag.autoExportImport = 2;// disable filename
                        err = nucore.StateMachine_UpdateFirmware_Init(this.device, this.flag, this.filename, this.hWnd, this.updfw_retstate.opcode, this.updfw_retstate.state, this.updfw_retstate.dev);
                        // SUCCESS or SKIP ends this machine with SUCCESS and leaves the '*' on the
                        // name. Any other error is kept in updfw_err and the flow moves to
                        // ResetOPFlag.
                        if (err == ErrorLog.SUCCESS || err == ErrorLog.SKIP)
                        {
                            this.End(ErrorLog.SUCCESS);
                        }
                        else
                        {
                            updfw_err = err;
                            this.GoToNextStep();
                        }
                        break;
                    }
                case UpdateFirmware_wExport.ResetOPFlag:
                    {
                        // reset opflag
                        byte[] msg = null;
                        int msg_len = 0;
                        int len_rcvd = 0;
                        // Strips '*' from both ends of the name and queues it, whether or not the
                        // device is real.
                        this.device.devinfo.Name = this.device.devinfo.Name.Trim(new char[] { '*' });
                        MsgFactory.Create_SendBoardIDName(device.Protocol, device.SN, device.IDaddr, device.devinfo.Name.ToCharArray(),
                                                          ref msg, ref msg_len, ref len_rcvd);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, msg_len, len_rcvd, device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 5000);
                        break;
                    }
                case UpdateFirmware_wExport.EndSuccess:
                    {
                        // done: a failed start of the update is reported once the flag is reset
                        this.End(updfw_err);
                        break;
                    }
            }
        }
        /// <summary>
        /// SUCCESS and SKIP go straight to base.End. Any other error also stops the wait bar and
        /// reports err to the main window. The return value is SUCCESS in every case.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            switch (err)
            {
                case ErrorLog.SUCCESS:
                    break;
                case ErrorLog.SKIP:
                    break;
                default:
                    this.device.waitbar.StopWaitBar();
                    nucore.MainWin.UpdateGUI_onUpdateFirmwareEnd(this.device, err);
                    break;
            }
            base.End(err);

            return ErrorLog.SUCCESS;
        }
        #endregion
    }
}
