/*
 * runs one manufacturing test on a single device as a state machine, chosen by the ManTestType
 * given to Init: an LED blink test, a finalize pass, a standby and reconnect cycle, an air leakage
 * disconnect and reconnect, or a full update that cleans, resets amplifiers, flashes firmware,
 * imports a configuration file and then finalizes. Init stores the inputs, turns keep-alive off
 * and starts Process. Process either jumps by setting state and calling itself, or starts a device
 * sub-machine and passes it the state to resume at. Timer_Tick, TryReconnect and End also move the
 * state, and End turns a call made during a connect step into another wait and retry. When the
 * machine closes, End turns keep-alive back on and reports the result to the main window.
 */
using System;
using System.Collections.Generic;
using Shared;
using CommonDefLibrary;
using System.Windows.Threading;
using System.Windows;
using NUCoreCommunication;

namespace veltaVik.DataManager.StateMachine
{
    internal class StateMachine_ManProductTest:StateMachineManager
    {
        private ManTestType test_type;
        /// <summary>
        /// four-byte address copied from the device before it is disconnected; every connect
        /// attempt of the standby and air leakage tests reuses this copy.
        /// </summary>
        private byte[] ip;
        private DispatcherTimer timer_wait;
        /// <summary>
        /// milliseconds to wait before the next connect attempt: set to the first value when a
        /// standby or air leakage test starts, and to the shorter next value each time End is
        /// called during a connect step.
        /// </summary>
        private int reconnect_time;
        /// <summary>
        /// standby waits 5000 ms before the first connect and 1000 ms before each retry, so with
        /// two failed attempts the connects start about 5, 6 and 7 seconds after the disconnect,
        /// plus the time each attempt takes.
        /// </summary>
        private int STANDBY_RESUME_TIME_FIRST = 5000;
        private int STANDBY_RESUME_TIME_NEXT = 1000;
        /// <summary>
        /// air leakage waits 20000 ms before the first connect and 1000 ms before each retry.
        /// </summary>
        private int AIRLEAKAGETEST_RESUME_TIME_FIRST = 20000;
        private int AIRLEAKAGETEST_RESUME_TIME_NEXT = 1000;
        /// <summary>
        /// set by Init from the untyped info argument: a ManProdTest_FileInfo fills file_info, a
        /// DateTime fills configID_date, and anything else leaves both null; the update states read
        /// file_info, so the update test needs a ManProdTest_FileInfo.
        /// </summary>
        private ManProdTest_FileInfo file_info;
        private DateTime? configID_date;
        private WaitingParamsInterface waitbar;
        private UpdateFWFunctionFlagInterface updfw_flag;
        /// <summary>
        /// 3000 ms: the blink time sent in the LED test message and also the pause before LED_End.
        /// </summary>
        private int LED_WAITBLINK_TIME = 3000;

        /// <summary>
        /// the states of each test form one group; Process jumps between states by assigning state
        /// directly, and each sub-machine started from here is given the state to resume at.
        /// </summary>
        enum ManProductTest
        {
            SwitchTest,

            LED_Init,
            LED_Wait,
            LED_End,

            Finalize_Init,
            Finalize_SendCmd,
            Finalzie_End,

            Standby_Init,
            Standby_Disconnect,
            Standby_WaitTarget,
            Standby_Connect,
            Standby_End,

            AirLeakage_Init,
            AirLeakage_WaitTarget,
            AirLeakage_Connect,
            AirLeakage_End,

            Update_Init,
            Update_ReturnCleanData,
            Update_SendAmpliConf,
            Update_UpdateFW,
            Update_UpdateFW_End,
            Update_SwitchToTarget,
            Update_ReqPowerStatus,
            Update_ManufacturerModel,
            Update_ImportDevConf,
            Update_SyncDev,
            Update_SendAllParams,
            Update_Finalize,
            Update_End,

            EndSuccess,
            NumState
        }

        public StateMachine_ManProductTest(NUCoreApp obj, DeviceParams dev, uint _opcode)
            : base( obj, dev, _opcode)
        {
            test_type = ManTestType.Nope;
            // the timer starts disabled and is started only by the LED and standby wait states;
            // every tick stops it before moving on, so it fires once per wait.
            timer_wait = new DispatcherTimer();
            timer_wait.Tick += Timer_Tick;
            timer_wait.IsEnabled = false;
            ip = new byte[4];
        }

        public ErrorLog Init(ManTestType _type,object _info,WaitingParamsInterface _waitbar, Window hWnd, StateMachineReturnState _state)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            // virtual and admin devices return success without starting the machine, so End is
            // never called and the main window gets no end-of-test report for them.
            if (device.Gender == DeviceGender.Virtual)
                return ret;
            if (device.Gender == DeviceGender.AdminDevice)
                return ret;

            Init(hWnd, _state, 60000);
           
            test_type = _type;
            file_info = null;
            configID_date = null;
            if (_info is ManProdTest_FileInfo)
                file_info = _info as ManProdTest_FileInfo;
            else if (_info is DateTime)
                configID_date = (DateTime)_info;

            waitbar = _waitbar;

            updfw_flag = null;
                   

            // keep-alive stays off for the whole test and is turned back on in End.
            device.DisableKeepAlive(true, opcode);

            

            Process();

            return ret;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            ManProductTest now = (ManProductTest)state;
            
            switch (now)
            {
                case ManProductTest.SwitchTest:
                    // idx_pg and idx_ch are reset before any test begins.
                    idx_pg = 0;
                    idx_ch = 0;
                    // dispatches on test_type; a type with no branch, such as the Nope set by the
                    // constructor, closes at once with OPCODENOTIMPLEMENTED.
                    if (test_type == ManTestType.LED)
                    {
                        state = (int)ManProductTest.LED_Init;
                        Process();
                    }
                    else if (test_type == ManTestType.Finalize)
                    {
                        state = (int)ManProductTest.Finalize_Init;
                        Process();
                    }
                    else if (test_type == ManTestType.Standby)
                    {
                        state = (int)ManProductTest.Standby_Init;
                        Process();
                    }
                    else if (test_type == ManTestType.AirLeakage)
                    {
                        state = (int)ManProductTest.AirLeakage_Init;
                        Process();
                    }
                    else if (test_type == ManTestType.Update)
                    {
                        state = (int)ManProductTest.Update_Init;
                        Process();
                    }
                    else
                        End(ErrorLog.OPCODENOTIMPLEMENTED);
                    break;

                case ManProductTest.LED_Init:
                    // firmware older than the LED test revision gets an error box and ends as not
                    // implemented; otherwise the start message carries LED_WAITBLINK_TIME and the
                    // machine waits for the reply.
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_MANTEST_LED))
                    {
                        byte[] payload = null;
                        int len_payload = 0;
                        int idx_payload = 0;
                        MsgFactory.Create_StartLEDwGPIOTest(LED_WAITBLINK_TIME, ref payload, ref len_payload, ref idx_payload);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                payload, len_payload, idx_payload,
                                device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 30000);
                    }
                    else
                    {
                        nucore.ShowMessageBox(ref_hWnd,MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg((Shared.MsgID.MID_NOT_SUPPORTED_FEATURE)));
                        End(ErrorLog.OPCODENOTIMPLEMENTED);
                    }
                    break;

                case ManProductTest.LED_Wait:
                    // 3000 ms becomes a 3 second interval, after which Timer_Tick moves on to
                    // LED_End.
                    timer_wait.Interval = new TimeSpan(0,0,0,0,LED_WAITBLINK_TIME);
                    timer_wait.Start();
                    break;

                case ManProductTest.LED_End:
                    End(ErrorLog.SUCCESS);
                    break;

                case ManProductTest.Finalize_Init:
                    // Finalize_Init does no work of its own, so the update test can reach the
                    // finalize steps by setting this state.
                    GoToNextStep();
                    break;

                case ManProductTest.Finalize_SendCmd:
                    // the device finalize sub-machine runs with only its fifth flag set and
                    // resumes this machine at Finalzie_End.
                    device.StateMachine_Finalize_Init(false, false, false, false, true, ref_hWnd, opcode, (int)ManProductTest.Finalzie_End);
                    break;

                case ManProductTest.Finalzie_End:
                    End(ErrorLog.SUCCESS);
                    break;

                case ManProductTest.Standby_Init:
                    if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_MANTEST_STANDBY))
                    {
                        device.DisableKeepAlive(true, opcode);

                        // the address is copied before the auto power-on message and before the
                        // disconnect that follows, so every later connect goes to the same
                        // address.
                        reconnect_time = STANDBY_RESUME_TIME_FIRST;
                        Array.Copy(device.devinfo.comm_info.Address, ip, 4);
                        byte[] payload = null;
                        int len_payload = 0;
                        int idx_payload = 0;
                        MsgFactory.Create_StartAutoPowerOn(true, false, ref payload, ref len_payload, ref idx_payload);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard,
                                payload, len_payload, idx_payload,
                                device.IDaddr, new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 
                                5000);
                    }
                    else
                    {
                        nucore.ShowMessageBox(ref_hWnd, MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg((Shared.MsgID.MID_NOT_SUPPORTED_FEATURE)));
                        End(ErrorLog.OPCODENOTIMPLEMENTED);
                    }
                    break;

                case ManProductTest.Standby_Disconnect:
                    // GoToNextStep follows the disconnect straight away, so the wait begins
                    // without a reply.
                    device.DevMsg_Disconnect(false, false);
                    GoToNextStep();
                    break;

                case ManProductTest.Standby_WaitTarget:
                    // reconnect_time is 5000 on the first pass and 1000 on every retry that End
                    // sets up.
                    timer_wait.Interval = new TimeSpan(0, 0, 0, 0, reconnect_time);
                    timer_wait.Start();
                    break;

                case ManProductTest.Standby_Connect:
                    // connects to the saved address on the default port under the device name; a
                    // call to End while in this state sends the machine back to
                    // Standby_WaitTarget.
                    nucore.DevMsg_ConnectDevice(0, ip, CommonDef.DEFAULT_DEVPORT_COMM,
                        device.devinfo.Name, 1, device, opcode, false, false, true);
                    break;

                case ManProductTest.Standby_End:
                    // keep-alive is turned on before End, which turns it on as well.
                    device.DisableKeepAlive(false, opcode);
                    End(ErrorLog.SUCCESS);
                    break;

                case ManProductTest.AirLeakage_Init:

                    // unlike standby there is no firmware check and no message: the device is
                    // disconnected straight away, and the first connect waits 20000 ms.
                    device.DisableKeepAlive(true, opcode);
                                     
                    reconnect_time = AIRLEAKAGETEST_RESUME_TIME_FIRST;
                    Array.Copy(device.devinfo.comm_info.Address, ip, 4);
                    device.DevMsg_Disconnect(false, false);
                    GoToNextStep();
                    break;

                case ManProductTest.AirLeakage_WaitTarget:
                    // only the interval is set here; the machine leaves this state through
                    // TryReconnect, which moves it to AirLeakage_Connect.
                    timer_wait.Interval = new TimeSpan(0, 0, 0, 0, reconnect_time);
                   break;

                case ManProductTest.AirLeakage_Connect:
                    nucore.DevMsg_ConnectDevice(0, ip, CommonDef.DEFAULT_DEVPORT_COMM,
                        device.devinfo.Name, 1, device, opcode, false, false, true);
                    break;

                case ManProductTest.AirLeakage_End:
                    device.DisableKeepAlive(false, opcode);
                    End(ErrorLog.SUCCESS);
                    break;

                case ManProductTest.Update_Init:
                    // the clean sub-machine resumes this machine at Update_ReturnCleanData.
                    device.StateMachine_ManProduct_CleanSOLNEREX_Init(waitbar, opcode,
                        (int)ManProductTest.Update_ReturnCleanData, device);
                    break;

                case ManProductTest.Update_ReturnCleanData:
                    // with no firmware path the amplifier, firmware, target switch and model steps
                    // are skipped, and the configuration import comes next.
                    if (file_info.path_fw == String.Empty)
                    {
                        state = (int)ManProductTest.Update_ImportDevConf;
                        Process();
                    }
                    else 
                        GoToNextStep();
                    break;

                case ManProductTest.Update_SendAmpliConf:
                    SOLNEREXModel devModel = device.HEDDdevModel;
                    bool to_change_ampli = false;
                    // amplifier setup is resent when the file names a model other than the
                    // device's, or when the device's amplifier check fails; for example, a file
                    // model of Unknown on a device that passes the check goes straight on.
                    if (file_info.model != SOLNEREXModel.Unknown &&
                        file_info.model != devModel)
                        to_change_ampli = true;
                    else if (!device.CheckSOLNEREXAmpli())
                        to_change_ampli = true;
                    if (to_change_ampli)
                    {
                        AmpliConfigInfo[] ampli_conf=null;
                        // the device builds the amplifier table for the file's model, and the
                        // sub-machine resumes at Update_UpdateFW.
                        device.InitSOLNEREXAmpliModel(file_info.model, ref ampli_conf);
                        device.StateMachine_SetAmpliConfig_Init(ampli_conf,false, ref_hWnd, opcode,
                            (int)ManProductTest.Update_UpdateFW, device);
                    }
                    else
                        GoToNextStep();
                    break;

                case ManProductTest.Update_UpdateFW:
                    updfw_flag = new UpdateFWFunctionFlagInterface();
                    updfw_flag.bShowWaitBar = true;
                    updfw_flag.bManualReset = false;
                    updfw_flag.bRestorOnTarget = true;
                    updfw_flag.bReconnect = true;
                    updfw_flag.bFromAutoInit = false;
                    updfw_flag.bRemoveDevice = false;
                    updfw_flag.bShowWarning = false;
                    updfw_flag.man_info = null;
                    updfw_flag.CheckHWFix = UpdateFW_CheckHWFixEnum.SetFix;
                    // outside manufacturing admin mode the update is told to stop if the firmware
                    // type would change.
                    updfw_flag.bExit_ifChangeFWType = !nucore.admin.IsManAdminON;
                    updfw_flag.hWaitBar = waitbar;
                    // an Unknown file model flashes with no upgrade rule against the device's own
                    // model; a known model flashes only when the version differs, checked against
                    // the file's model.
                    if (file_info.model== SOLNEREXModel.Unknown)
                    {
                        updfw_flag.bOnlyUpgrade=UpdateFW_UpgradeRuleEnum.Nope;
                        updfw_flag.model_ref = device.HEDDdevModel;
                    }
                    else
                    {
                        updfw_flag.bOnlyUpgrade = UpdateFW_UpgradeRuleEnum.ifVerDifferent;
                        updfw_flag.model_ref = file_info.model;
                    }
                    ErrorLog ret_udpfw = device.StateMachine_UpdateFirmware_Init(updfw_flag, file_info.path_fw, null,opcode,
                        (int)ManProductTest.Update_UpdateFW_End, device);

                    // SKIP moves on as if the update had ended, any other failure closes the
                    // machine with that code, and SUCCESS waits for the update sub-machine to
                    // resume at Update_UpdateFW_End.
                    if (ret_udpfw == ErrorLog.SKIP)
                    {
                        GoToNextStep();
                    }
                    else if (ret_udpfw != ErrorLog.SUCCESS)
                    {
                        End(ret_udpfw);
                        break;
                    }
                    break;

                case ManProductTest.Update_UpdateFW_End:
                    // in manufacturing admin mode with a configuration file, the device serial is
                    // posted to the internal server with the CONSISTENTID step and an empty file
                    // name; the reply is not checked.
                    if ( nucore.admin.IsManAdminON && file_info.path_conf != String.Empty)
                    {
                        App current_app = Application.Current as App;
                        bool server_conn = current_app.nucore.CheckServerConnection(DatabaseEnum.Talrotor_Internal, ref_hWnd, true);
                        if (server_conn)
                        {
                            string sn_str = string.Empty;
                            string str = string.Empty ;
                            byte[] pic = null;
                            Utility.CreateSNString(device.SN, ref sn_str, true);
                            string filename = string.Empty;
                            object[] @object = { sn_str, FinalizationStep.CONSISTENTID, filename};
                            current_app.nucore.PostServer(ref_hWnd, server_conn, Shared.ServerMsgType.SetTestStatus, @object, ref str, ref pic);
                        }
                    }
                    if (waitbar != null)
                        waitbar.StopWaitBar();
                    GoToNextStep();
                    break;

                case ManProductTest.Update_SwitchToTarget:
                    if (waitbar != null)
                    {
                        waitbar.IsMarquee = true;
                        waitbar.StartWaitBar();
                    }
                    // a device still in the bootloader is switched to its target firmware and
                    // resumes at Update_ReqPowerStatus; a device already on its target firmware
                    // skips the switch.
                    if (device.FWType == FWType.Bootloader)
                    {
                        device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoTarget, ref_hWnd, true,
                            true, false, false, false, false, opcode, (int)ManProductTest.Update_ReqPowerStatus, device);
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;

                case ManProductTest.Update_ReqPowerStatus:
                    // waits for the DSP with 120000 as the limit, then resumes at
                    // Update_ManufacturerModel.
                    device.StateMachine_WaitForDSPReady_Init(120000, opcode, (int)ManProductTest.Update_ManufacturerModel);
                    break;

                case ManProductTest.Update_ManufacturerModel:
                    // a failed start of the model sub-machine does not end the test, because
                    // GoToNextStep carries on without it; a successful start waits for the
                    // sub-machine to resume at Update_ImportDevConf.
                    ErrorLog ret = device.StateMachine_SetManufacturerModel_Init((int)file_info.model, opcode, (int)ManProductTest.Update_ImportDevConf, device);
                    if (ret != ErrorLog.SUCCESS)
                        GoToNextStep();
                    else
                        break;
                    break;

                case ManProductTest.Update_ImportDevConf:
                    if (file_info.path_conf != String.Empty)
                    {
                        // the re-identification of the switch back rebuilds the model: the file goes into the rebuilt one
                        if (device.StateMachine_GetInitInfo_ThenGoTo(opcode, state, device))
                            break;
                        // the device is marked synced and the file is loaded into it, and the
                        // model it then reports is stored as man_prodID even if the load failed;
                        // only a successful load goes on.
                        device.devinfo.IsSync = true;
                        List<DeviceParams> list = new List<DeviceParams>();
                        list.Add(device);
                        ErrorLog ret_conf = nucore.LoadDeviceFromFile(file_info.path_conf, list, null, null, null, 0, false);
                        SOLNEREXModel model = device.SetSOLNEREXModel(true);
                        device.devinfo.man_prodID = (int)model;
                        if (ret_conf == ErrorLog.SUCCESS)
                            GoToNextStep();
                        else
                            End(ret_conf);
                        break;
                    }
                    else
                    {
                        // with no configuration file the update goes straight to Update_End.
                        state = (int)ManProductTest.Update_End;
                        Process();
                    }
                    break;

                case ManProductTest.Update_SyncDev:
                    int next_step = (int)ManProductTest.Update_Finalize;
                    next_step = (int)ManProductTest.Update_SendAllParams;

                    // the unfinalized mark is cleared before a full sync of the current live
                    // memory, which resumes at Update_SendAllParams.
                    device.SetUnfinalized(false);
                    device.StateMachine_SyncPCDev_Init(SyncDevPCMode.mode_All,
                              nucore.CurrLiveMem, nucore.CurrLiveMem,-1,-1, null, false, opcode, next_step);
                    
                    break;

                case ManProductTest.Update_SendAllParams:
                    // the current parameters are copied into the new set before all parameters are
                    // sent; the send resumes at Update_End.
                    nucore.CopyNewParamsFromCurrent(device);
                    device.StateMachine_SendAllParams_Init(true, opcode,
                                        (int)ManProductTest.Update_End, device);
                    break;

                case ManProductTest.Update_Finalize:
                    device.StateMachine_Finalize_Init(false,false,false,false,false,ref_hWnd, opcode, (int)ManProductTest.Update_End);
                    break;

                case ManProductTest.Update_End:
                    if (waitbar != null)
                        waitbar.StopWaitBar();
                    // firmware info goes to the external database only when the internal server
                    // answers.
                    if (nucore.CheckServerConnection(DatabaseEnum.Talrotor_Internal, ref_hWnd, true))
                    {
                        nucore.UpdateFWInfo_onExtDataBase(ref_hWnd, device);
                    }
                    // the update closes through the finalize steps, so it ends in Finalzie_End;
                    // test_type is still Update, so End still runs the firmware end operations.
                    state = (int)ManProductTest.Finalize_Init;
                    Process();
                    break;

                case ManProductTest.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }

        }

        public override ErrorLog End(ErrorLog err)
        {
            // while a connect step is pending, a call to End with any code sets the short retry
            // wait and loops back instead of closing the machine.
            if (state == (int)ManProductTest.Standby_Connect)
            {
                reconnect_time = STANDBY_RESUME_TIME_NEXT;
                state = (int)ManProductTest.Standby_WaitTarget;
                Process();
                return ErrorLog.SUCCESS;
            }
            if (state == (int)ManProductTest.AirLeakage_Connect)
            {
                reconnect_time = AIRLEAKAGETEST_RESUME_TIME_NEXT;
                state = (int)ManProductTest.AirLeakage_WaitTarget;
                Process();
                return ErrorLog.SUCCESS;
            }

            string conf_to_save = string.Empty;
            // a failure in an update state passes the configuration path to the main window;
            // failures in the finalize steps that close an update happen after state has left the
            // update range, so they pass an empty path.
            if (err != ErrorLog.SUCCESS && state >= (int)ManProductTest.Update_Init)
                conf_to_save = file_info.path_conf;
            base.End(err);

            // keep-alive comes back on at every ending.
            device.DisableKeepAlive(false, opcode);

            nucore.MainWin.ManProdTestUI_SendEndTest(device, test_type, err, conf_to_save);

            // the firmware end operations run for the update test on success and on failure.
            if (test_type == ManTestType.Update)
            {
                nucore.UpdateFirmware_EndOperations(device, err);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// only the air leakage test responds: the timer is stopped, and a machine waiting in
        /// AirLeakage_WaitTarget starts a connect; other states and types are ignored.
        /// </summary>
        public void TryReconnect(ManTestType type)
        {
            if (type == ManTestType.AirLeakage)
            {
                timer_wait.Stop();
                if (state == (int)ManProductTest.AirLeakage_WaitTarget)
                {
                    state = (int)ManProductTest.AirLeakage_Connect;
                    Process();
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // the timer is stopped first so each wait gives exactly one step.
            timer_wait.Stop();
            GoToNextStep();
        }
    }
}
