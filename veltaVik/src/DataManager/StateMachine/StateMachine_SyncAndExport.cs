/*
 * Exports one device to a .dev file: a device that is not online is first synced with SyncDevPC in
 * mode_All, and then a real device is saved to filename. With manufacturer admin on, the file is
 * also copied to the firmware library folder, named after the serial-number string. The export
 * runs only for real devices, yet the machine ends in success either way.
 */
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.IO;

namespace veltaVik.DataManager.StateMachine {
    class StateMachine_SyncAndExport : StateMachineManager {
        public string filename;

        enum SyncAndExport { Sync = 0, Export, EndSuccess, NumState }

        public StateMachine_SyncAndExport(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode) {
        }

        public ErrorLog Init(string _filename, StateMachineReturnState _state) {
            filename = _filename;
            Init(null, _state, 6000);
            device.waitbar.StartWaitBar();
            Process();
            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0) {
            SyncAndExport tmp_state = (SyncAndExport)state;
            switch (tmp_state) {
                case SyncAndExport.Sync:
                    bool isNeededSync = true;
                    // An online device skips the sync and goes straight to Export.
                    if(device.IsOnline) {
                        isNeededSync = false;
                    }
                    if(isNeededSync) {
                        device.StateMachine_SyncDevPC_Init(SyncDevPCMode.mode_All, false, nucore.CurrLiveMem, nucore.CurrLiveMem, false, true, true, false, opcode, (int)SyncAndExport.Export);
                    } else {
                        GoToNextStep();
                    }
                    break;

                case SyncAndExport.Export:
                    if(device.IsReal) {
                        nucore.SaveDeviceInFile(filename, device.SN);
                        if(nucore.admin.IsManAdminON) {
                            string sn = string.Empty;
                            Utility.CreateSNString(device.SN, ref sn);
                            string backuplocation = Path.Combine(nucore.fwlib_path, sn + ".dev");
                            try {
                                // The copy overwrites any file of the same name; a failed copy is
                                // ignored, and the machine still ends in success.
                                File.Copy(filename, backuplocation, true);
                            } catch { }
                        }
                    }
                    GoToNextStep();
                    break;

                case SyncAndExport.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        public override ErrorLog End(ErrorLog err) {
            device.waitbar.StopWaitBar();
            // The main window is told of the end before the base End runs.
            nucore.MainWin.UpdateUI_onDevSyncAndExportEnds(err);
            base.End(err);
            return ErrorLog.SUCCESS;
        }
    }
}
