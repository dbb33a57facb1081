/*
 * Keeps a device's last configuration on the server. It asks the server whether a configuration
 * exists for the serial number and how recent it is. When the server's copy is missing or older,
 * it syncs the device, writes it to a temporary .dev file and uploads it. While any device is in
 * this machine, the main window's connect button is disabled: device_onuploading_list holds these
 * devices, and End re-enables the button when the list empties.
 */
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System;
using System.IO;
using System.Windows;

namespace veltaVik.DataManager.StateMachine {
    class StateMachine_SyncAndUpload : StateMachineManager {
        /// <summary>
        /// Server reachability found in CheckConf; Upload sends files only when it was true.
        /// </summary>
        bool bServerON;

        enum SyncAndUpload { CheckConf = 0, Sync, Upload, EndSuccess, NumState }

        public StateMachine_SyncAndUpload(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode) {
        }

        public ErrorLog Init(Window hWnd, StateMachineReturnState _state) {
            Init(hWnd, _state, 8000);
            device.waitbar.StartWaitBar();
            // A device in rescue mode ends at once, without joining the upload list; End's Remove
            // then finds nothing to remove.
            if(device.IsInRescueMode) {
                End(ErrorLog.SUCCESS);
                return ErrorLog.SUCCESS;
            } else {
                if(nucore.device_onuploading_list.Count == 0) nucore.MainWin.EnableConnectBtn(false);
                nucore.device_onuploading_list.Add(device);
                Process();
                return ErrorLog.SUCCESS;
            }
        }

        public override void Process(byte[] rcvd = null, int len = 0) {
            SyncAndUpload tmp_state = (SyncAndUpload)state;
            switch (tmp_state) {
                case SyncAndUpload.CheckConf:
                    bool isUpToDate = true;
                    string snString = string.Empty;
                    string pathc = string.Empty;
                    byte[] responses = null;

                    Utility.CreateSNString(device.SN, ref snString);
                    bServerON = nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, ref_hWnd);
                    // An unreachable server, or a reply other than SUCCESS or NODATA, leaves
                    // isUpToDate true, so the machine ends without syncing. NODATA means nothing
                    // is stored yet, so the upload runs.
                    if(bServerON) {
                        object[] data_param = { snString };
                        ErrorLog loge = nucore.PostServer(ref_hWnd, bServerON, ServerMsgType.ThereIs_ConfLast_Ext, data_param, ref pathc, ref responses);
                        if(loge == ErrorLog.SUCCESS || loge == ErrorLog.NODATA) {
                            bool bServerConfNewer = false;
                            if(loge == ErrorLog.SUCCESS) {
                                pathc = string.Empty;
                                nucore.PostServer(ref_hWnd, bServerON, ServerMsgType.GetConfigID_ConfLast_Ext, data_param, ref pathc, ref responses);
                                if(!string.IsNullOrEmpty(pathc)) {
                                    int date_curr = (int)Utility.ConfigID_Date2Value(device.configID_date);
                                    int date_v = 0;
                                    Int32.TryParse(pathc, out date_v);
                                    // Compares the integer values from ConfigID_Date2Value. A
                                    // server value of 100 against a device value of 120 counts as
                                    // older, so the upload runs; an equal or larger server value
                                    // counts as up to date. An empty reply leaves bServerConfNewer
                                    // false, so the upload runs.
                                    bServerConfNewer = date_v >= date_curr;
                                }
                            }
                            if(!bServerConfNewer) {
                                isUpToDate = false;
                            }
                        }
                    }
                    if(isUpToDate) {
                        state = (int)SyncAndUpload.EndSuccess;
                        Process();
                    } else {
                        GoToNextStep();
                    }
                    break;

                case SyncAndUpload.Sync:
                    device.StateMachine_SyncDevPC_Init(SyncDevPCMode.mode_All, false, nucore.CurrLiveMem, nucore.CurrLiveMem, false, true, true, false, opcode, (int)SyncAndUpload.Upload);
                    break;

                case SyncAndUpload.Upload:
                    // Devices for which IsInFactory is true are synced but never uploaded.
                    if(bServerON && !device.IsInFactory()) {
                        string sn = string.Empty;
                        Utility.CreateSNString(device.SN, ref sn);
                        string tmpfilename = device.GetTmpExportFileName();
                        nucore.SaveDeviceInFile(tmpfilename, device.SN);
                        object[] data_param = { sn, (int)Utility.ConfigID_Date2Value(device.configID_date) };
                        nucore.UploadFileServer(ref_hWnd, ServerMsgType.UploadFile_ConfLast_Ext, tmpfilename, data_param);

                        responses = null;
                        string fc_t = string.Empty;
                        ErrorLog errc = nucore.PostServer(ref_hWnd, bServerON, ServerMsgType.GetStatusHistory_Ext, data_param, ref fc_t, ref responses);
                        // A NODATA reply to the status history query makes the same file go up a
                        // second time as UploadFile_Conf0_Ext.
                        if(errc == ErrorLog.NODATA) {
                            data_param[0] = sn;
                            data_param[1] = (int)Utility.ConfigID_Date2Value(device.configID_date);
                            nucore.UploadFileServer(ref_hWnd, ServerMsgType.UploadFile_Conf0_Ext, tmpfilename, data_param);
                        }
                        try {
                            // The temporary file is removed whether or not the uploads worked; a
                            // failed delete is ignored.
                            File.Delete(tmpfilename);
                        } catch { }
                    }
                    GoToNextStep();
                    break;

                case SyncAndUpload.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err) {
            device.waitbar.StopWaitBar();
            nucore.MainWin.UpdateUI_onDevSyncAndExportEnds(err);
            nucore.device_onuploading_list.Remove(device);
            if(nucore.device_onuploading_list.Count == 0) nucore.MainWin.EnableConnectBtn(true);
            base.End(err);
            return ErrorLog.SUCCESS;
        }
    }
}
