/*
 * Imports a .dev file into one device and brings the board in line with it. It runs as a chain of
 * states, where each step either runs inline or starts another state machine on the device,
 * passing the state to continue at. When the import keeps the device's model, it goes straight to
 * a full sync, a finalize step and a DHCP step. When the import reports another model, it first
 * sends the amplifier configuration for that model, switches firmware if its type is Unknown,
 * waits for the DSP and imports again. Any other import error ends the machine with that error.
 */
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Collections.Generic;

namespace veltaVik.DataManager.StateMachine {
    class StateMachine_ImportAndSync : StateMachineManager {
        public string filename;

        enum ImportAndSync { FirstImport = 0, SendAmpliConf, SwitchToTarget, ReqPowerStatus, SecondImport, Sync, Finalize, SetDHCP, EndSuccess, NumState }

        public StateMachine_ImportAndSync(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode) {
        }

        /// <summary>
        /// Always returns SUCCESS: the outcome, including import errors, reaches the caller only
        /// through End.
        /// </summary>
        public ErrorLog Init(string _filename, System.Windows.Window hWnd, StateMachineReturnState _state) {
            filename = _filename;
            Init(hWnd, _state, 18000);
            ref_hWnd = hWnd;
            device.waitbar.StartWaitBar();
            Process();
            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0) {
            ImportAndSync tmp_state = (ImportAndSync)state;
            switch (tmp_state) {
                case ImportAndSync.FirstImport:
                    ErrorLog err_imp = ErrorLog.SUCCESS;
                    // A device that is not real loads nothing, keeps err_imp at SUCCESS and goes
                    // on to Sync. The one-element target list lets LoadDeviceFromFile put a
                    // single-device file into this device even when the serial numbers differ.
                    if(device.IsReal) {
                        List<DeviceParams> devs = new List<DeviceParams> { device };
                        err_imp = nucore.LoadDeviceFromFile(filename, devs);
                    }
                    if(err_imp == ErrorLog.SUCCESS) {
                        // Jumps over the amplifier, firmware, DSP-wait and second-import states,
                        // straight to the sync.
                        state = (int)ImportAndSync.Sync;
                        Process();
                    } else if(err_imp == ErrorLog.INVALIDMODEL) {
                        // INVALIDMODEL still leaves the file's data loaded. The following states
                        // rebuild the amplifier setup for the model the device now holds.
                        GoToNextStep();
                    } else {
                        End(err_imp);
                    }
                    break;

                case ImportAndSync.SendAmpliConf:
                    SOLNEREXModel tmp_model = device.HEDDdevModel;
                    AmpliConfigInfo[] audioconfig = null;
                    device.InitSOLNEREXAmpliModel(tmp_model, ref audioconfig);
                    device.StateMachine_SetAmpliConfig_Init(audioconfig, false, ref_hWnd, opcode, (int)ImportAndSync.SwitchToTarget);
                    break;

                case ImportAndSync.SwitchToTarget:
                    // The firmware switch is started only when the firmware type is Unknown; any
                    // known type moves straight on.
                    if(device.FWType == FWType.Unknown) {
                        device.StateMachine_SwitchFirmware_Init(FWSwitch.gotoTarget, ref_hWnd, true, true, false, false, false, true, opcode, (int)ImportAndSync.ReqPowerStatus);
                    } else {
                        GoToNextStep();
                    }
                    break;

                case ImportAndSync.ReqPowerStatus:
                    device.StateMachine_WaitForDSPReady_Init(120000, opcode, (int)ImportAndSync.SecondImport);
                    break;

                case ImportAndSync.SecondImport:
                    // Loads the file again once the board runs the new amplifier configuration.
                    // Here INVALIDMODEL, like any error, ends the machine.
                    ErrorLog err_imp2 = ErrorLog.SUCCESS;
                    if(device.IsReal) {
                        List<DeviceParams> devs = new List<DeviceParams> { device };
                        err_imp2 = nucore.LoadDeviceFromFile(filename, devs);
                    }
                    if(err_imp2 == ErrorLog.SUCCESS) {
                        GoToNextStep();
                    } else {
                        End(err_imp2);
                    }
                    break;

                case ImportAndSync.Sync:
                    device.StateMachine_SyncPCDev_Init(SyncDevPCMode.mode_All, nucore.CurrLiveMem, nucore.CurrLiveMem, -1, -1, null, false, opcode, (int)ImportAndSync.Finalize);
                    break;

                case ImportAndSync.Finalize:
                    device.StateMachine_Finalize_Init(false, false, false, false, false, ref_hWnd, opcode, (int)ImportAndSync.SetDHCP);
                    break;

                case ImportAndSync.SetDHCP:
                    // DHCP is always turned on at the end; the request is sent only when the
                    // device's current setting differs.
                    bool isUseDHCP = true;
                    if(device.devinfo.comm_info.bUseDHCP != isUseDHCP) {
                        device.StateMachine_ChangeDHCP_Init(isUseDHCP, opcode, (int)ImportAndSync.EndSuccess);
                    } else {
                        GoToNextStep();
                    }
                    break;
                case ImportAndSync.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        /// <summary>
        /// Stops the wait bar, lets the base class close the machine with err, then refreshes the
        /// device list; the return is SUCCESS whatever err was.
        /// </summary>
        public override ErrorLog End(ErrorLog err) {
            device.waitbar.StopWaitBar();
            base.End(err);
            nucore.MainWin.UpdateDeviceList();
            return ErrorLog.SUCCESS;
        }
    }
}
