/*
 * Brings a device back to a known configuration: its conf0 file is downloaded from the server by
 * serial number and test-loaded into a throwaway virtual device. The device is then reset to
 * factory defaults and given time to restart. After that it is reconnected and asked for board
 * info, the saved file is imported, PC and device are synced and the device is finalized. Init
 * does the download and starts Process. Each later step either enqueues a message or starts a
 * child state machine told which step of this one to resume at, and End deletes the file and
 * either starts a resync or reports the error.
 */
using CommonDefLibrary;
using Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_FactoryAndRecovery : StateMachineManager
    {
        /// <summary>
        /// The values are cast to and from the base state field, and two of them are passed to
        /// child machines as the step to resume at, so reordering the members changes the step
        /// numbers those calls use.
        /// </summary>
        private enum FactoryAndRecoveryEnum
        {
            Factory,
            WaitRestart,
            Reconnect,
            ReqBoardInfo,
            ReturnBoardInfo,
            ImportConf,
            Sync,
            Finalize,
            EndSuccess,
            NumState
        }

        /// <summary>
        /// Path of conf0.dat in the app data folder, set just before the file is written, so it can
        /// name a partly written file; ImportConf reads it and End deletes whatever it names.
        /// </summary>
        string filename_conf0;
        ulong SN;
        /// <summary>
        /// One-shot restart timer: created in WaitRestart, then stopped and released in its tick
        /// handler.
        /// </summary>
        protected DispatcherTimer timer_restart;

        public StateMachine_FactoryAndRecovery(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
            filename_conf0 = string.Empty;
        }

        #region PUBLIC METHODS

        /// <summary>
        /// Returns SUCCESS on every path; a failed download is reported by calling End with the
        /// error code instead.
        /// </summary>
        public ErrorLog Init(StateMachineReturnState _state)
        {
            // Virtual and admin devices are left untouched: nothing is downloaded and no step
            // runs.
            if (device.IsVirtual_or_Admin)
                return ErrorLog.SUCCESS;

            // Cleared so that, if the download fails before the path is set, End finds an empty
            // path, for which File.Exists returns false, and deletes nothing.
            filename_conf0 = string.Empty;

            Init(null, _state, 18000);
            ErrorLog e = ErrorLog.SUCCESS;


            nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.donwload_conf0, ErrorLog.SUCCESS);

            ////////////////////////////////////////////////////////////////
            /// 1. download filename_conf0
            e = ErrorLog.SUCCESS;
            // Each failure maps to one code: an unreachable server gives SERVERERROR, a failed
            // query or download gives NODATA, and a failed write or close gives SAVINGFILE.
            if (!nucore.CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External, ref_hWnd, true))
            {
                e = ErrorLog.SERVERERROR;
            }
            else
            {
                string sn_str = string.Empty;
                // The serial number is turned into a string, the single value both server messages
                // take.
                Shared.Utility.CreateSNString(device.SN, ref sn_str);
                string errstr = string.Empty;
                byte[] data = null;
                object[] values = { sn_str };
                // The first message only asks whether the server holds a conf0 for this SN; the
                // file bytes come from the second one, in data.
                e = nucore.PostServer(ref_hWnd, true, ServerMsgType.ThereIs_Conf0_Ext, values, ref errstr, ref data);
                if (e != ErrorLog.SUCCESS)
                {
                    e = ErrorLog.NODATA;
                }
                else
                {
                    e = nucore.PostServer(ref_hWnd, true, ServerMsgType.GetDevice_Conf0_Ext, values, ref errstr, ref data);
                    if (e != ErrorLog.SUCCESS)
                    {
                        e = ErrorLog.NODATA;
                    }
                    else
                    {
                        FileStream fs = null;
                        BinaryWriter bw = null;

                        filename_conf0 = Path.Combine(nucore.logman.AppDataFolder, "conf0.dat");

                        try
                        {
                            // FileMode.Create truncates any conf0.dat left from an earlier run.
                            fs = new FileStream(filename_conf0, FileMode.Create, FileAccess.Write);
                            if (fs != null)
                            {
                                bw = new BinaryWriter(fs);
                                if (bw != null)
                                {
                                    bw.Write(data);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            nucore.logman.OutDebugString(ex.Message);
                            e = ErrorLog.SAVINGFILE;
                        }
                        // Closing runs in its own try so the streams are closed even when the
                        // write threw; a failure here also marks the save as failed.
                        try
                        {
                            if (bw != null)
                                bw.Close();
                            if (fs != null)
                                fs.Close();
                        }
                        catch (Exception ex)
                        {
                            nucore.logman.OutDebugString(ex.Message);
                            e = ErrorLog.SAVINGFILE;
                        }

                        // check SN 
                        if (e == ErrorLog.SUCCESS)
                        {
                            // The file is loaded into a throwaway virtual device only as a check,
                            // so a file that does not load ends the run before the real device is
                            // reset; the temporary device is disposed right after.
                            DeviceParams dev = new DeviceParams(nucore, DeviceGender.Virtual, 0);
                            e = nucore.LoadDeviceFromFile(
                                            filename_conf0,
                                            null,
                                            (DeviceParams)dev,
                                            null,
                                            null,
                                            0,
                                            true); // = to look at the target SN: can't be 0
                            dev.Dispose();
                            dev = null;
                        }

                    }
                }
            }
            // The wait bar starts before the branch because End, reached on both failure and
            // success, stops it.
            device.waitbar.StartWaitBar();

            ////////////////////////////////////////////////////////////////
            /// 2. start
            /// 
            if (e != ErrorLog.SUCCESS)
            {
                // End receives the error, deletes any saved file and shows the failure state,
                // while Init itself still returns SUCCESS.
                End(e);
                return ErrorLog.SUCCESS;
            }
            // Keep-alive is disabled for this opcode while the device resets and restarts; End
            // turns it back on.
            device.DisableKeepAlive(true, opcode);
            Process();
            return ErrorLog.SUCCESS;
        }

        #endregion

        #region "OVERRIDE METHODS"
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((FactoryAndRecoveryEnum)state)
            {
                case FactoryAndRecoveryEnum.Factory:
                    {
                        // The factory reset runs as a child machine given this opcode and
                        // WaitRestart, the step this machine resumes at when the child ends.
                        nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.factory, ErrorLog.SUCCESS);

                        // Factory device as virgin
                        device.StateMachine_FactoryDef_Init(false, 1, ref_hWnd, ReconnectDevEnum.no, opcode, (int)FactoryAndRecoveryEnum.WaitRestart, device);
                    }
                    break;

                case FactoryAndRecoveryEnum.WaitRestart:
                    {
                        // this waits for the end of reboot time, to do queue flush and reconnection
                        nucore.MainWin.SetWaitCursor();

                        // A new timer each time: it fires once after 1000 ms, and its tick handler
                        // moves on to Reconnect.
                        timer_restart = new DispatcherTimer();
                        timer_restart.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                        timer_restart.Tick += TimerRestart_Tick;
                        timer_restart.Start();
                    }
                    break;

                case FactoryAndRecoveryEnum.Reconnect:
                    {
                        nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.reconnect, ErrorLog.SUCCESS);

                        uint _opcode = opcode;

                        // Reconnects with the address, port and name stored before the reset, up
                        // to CONNECTSOCKET_MAXATTEMPT tries, under this machine's opcode.
                        nucore.DevMsg_ConnectDevice(
                            device.SN,
                            device.devinfo.comm_info.Address,
                            device.devinfo.comm_info.port,
                            device.devinfo.Name,
                            CommonDef.CONNECTSOCKET_MAXATTEMPT,
                            device,
                            _opcode,
                            false,
                            true,
                            true);
                    }
                    break;

                case FactoryAndRecoveryEnum.ReqBoardInfo:

                    {
                        byte[] bBuf = null;
                        int outlen = 0;
                        int len_rcvd = 0;

                        // The request carries the firmware revision, the software revision and
                        // level, an ID and an NTP timestamp.
                        MsgFactory.Create_GetDeviceBoardInfo(
                            device.FWRevision,
                            nucore.SWRevision,
                            nucore.man.ID_Whole,
                            nucore.SWLevel,
                            NativeUtility.GetNTPTimeStamp_Wrapper(),
                            ref bBuf,
                            ref outlen,
                            ref len_rcvd);

                        // Sent to the broadcast address rather than device.IDaddr, with the
                        // all-messages async flag off and 10000 as the wait value.
                        nucore.EnqueueMsg(device,
                            opcode,
                            default(PayloadVerMan),
                            bBuf,
                            outlen,
                            len_rcvd,
                            CommonDef.DEV_BROADCAST_ADDRESS,
                            new AsyncModeMan(false, device.devinfo.async.bMultiPkg),
                            -1,
                            -1,
                            DevicePauseStreaming.Nope,
                            10000);
                    }
                    break;

                // The board info reply is not read here; this step only moves on.
                case FactoryAndRecoveryEnum.ReturnBoardInfo:
                    GoToNextStep();
                    break;

                case FactoryAndRecoveryEnum.ImportConf:
                    {
                        nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.import_conf0, ErrorLog.SUCCESS);

                        // The real device is the single target, so the saved configuration is
                        // imported into it; any import error ends the run.
                        List<DeviceParams> trg_dev_list = new List<DeviceParams>();
                        trg_dev_list.Add(device);
                        ErrorLog e = nucore.LoadDeviceFromFile(filename_conf0, trg_dev_list, null, null, null, 0);
                        if (e == ErrorLog.SUCCESS)
                        {
                            GoToNextStep();
                        }
                        else
                        {
                            End(e);
                        }
                    }
                    break;

                case FactoryAndRecoveryEnum.Sync:
                    // Syncs all data between PC and device using the current live memory on both
                    // sides, then resumes at Finalize.
                    device.StateMachine_SyncPCDev_Init(
                        SyncDevPCMode.mode_All,
                        nucore.CurrLiveMem,
                        nucore.CurrLiveMem,
                        -1,
                        -1,
                        null,
                        false,
                        opcode,
                        (int)FactoryAndRecoveryEnum.Finalize);
                    break;

                case FactoryAndRecoveryEnum.Finalize:
                    {
                        nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.finalize, ErrorLog.SUCCESS);

                        // Finalizes with no message, no removal and not on closing, then resumes
                        // at EndSuccess.
                        device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, (int)FactoryAndRecoveryEnum.EndSuccess, null);
                    }
                    break;

                case FactoryAndRecoveryEnum.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err)
        {
            // The wait bar is stopped and keep-alive re-enabled on every path, including a failed
            // download that ended before Process ran.
            device.waitbar.StopWaitBar();
            device.DisableKeepAlive(false, opcode);
            // The downloaded file is removed whether the run succeeded or not; a delete error is
            // only logged so the rest of End still runs.
            try
            {
                if (System.IO.File.Exists(filename_conf0))
                {
                    System.IO.File.Delete(filename_conf0);
                }
            }
            catch (Exception ex)
            {
                nucore.logman.OutDebugString(ex.Message);
            }
            base.End(err);

            if(err == ErrorLog.SUCCESS)
            {
                // On success the device's information is read again so the PC sees the restored
                // state.
                nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.resync, err);
                device.StateMachine_GetInitInfo_Init(false, false, false, 0, 0, 0);
            }
            else
            {
                nucore.MainWin.RestoreDeviceUIState(RestoreDeviceState.done, err);
            }

            return ErrorLog.SUCCESS;
        }

        #endregion

        #region "Timer REstart"

        /// <summary>
        /// If the machine has already left WaitRestart when the timer fires, the run is ended as
        /// RECONNECTFAILED.
        /// </summary>
        void TimerRestart_Tick(object sender, EventArgs e)
        {
            timer_restart.Stop();
            timer_restart = null;

            if(state == (int)FactoryAndRecoveryEnum.WaitRestart)
            {
                GoToNextStep();
            }
            else
            {
                End(ErrorLog.RECONNECTFAILED);
            }
        }
        
        #endregion

    }
}
