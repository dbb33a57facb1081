/*
 * Builds a log archive by walking nucore.devices_list one device at a time. Init creates or
 * empties the temporary log folder and starts Process. GetDeviceLog starts each eligible device's
 * export. ReturnDeviceLog writes that device's statistics XML and moves idx_i on. End zips the
 * folder. idx_i, bDevLogCreated, stat_info and snref carry data from one state to the next, so
 * Init resets them before the first Process call.
 */
using System;
using System.IO;
using CommonDefLibrary;
using Shared;
using System.Windows;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_CreateLogZipFile : StateMachineManager
    {
        #region VARIABLE - ENUM STATE
        private enum CreateLogZipFileState
        {
            DeviceListLoop_Init = 0,
            GetDeviceLog,
            ReturnDeviceLog,
            EndSuccess,
            NumState
        }
        #endregion
        #region VARIABLE
        /// <summary>
        /// The same index picks the device in both GetDeviceLog and ReturnDeviceLog.
        /// </summary>
        private int idx_i = 0;
        /// <summary>
        /// True only when GetDeviceLog started an export for the device at idx_i; it tells
        /// ReturnDeviceLog whether an XML file is due.
        /// </summary>
        private bool bDevLogCreated = false;
        private DateTime log_date = default(DateTime);
        private DevStatisticsInfo stat_info = null;
        /// <summary>
        /// SN of the exported device that has IsCurrent set, passed to CreateLogZipFile in End;
        /// stays 0 if no such device was exported.
        /// </summary>
        private ulong snref = 0;
        #endregion
        #region CONSTRUCTION
        public StateMachine_CreateLogZipFile(NUCoreApp obj, uint _opcode) : base(obj, null, _opcode)
        {
        }
        #endregion
        #region STATE MACHINE PROCEDURE
        /// <summary>
        /// A failure to create or empty the folder is only logged: the run still goes on and Init
        /// returns SUCCESS in either case.
        /// </summary>
        public ErrorLog Init(DateTime _log_date, StateMachineReturnState _state)
        {
            this.Init(null, _state, 128000);

            idx_i = 0;
            snref = 0;
            bDevLogCreated = false;
            log_date = _log_date;

            // clear folder
            try
            {
                if (!Directory.Exists(nucore.logman.TmpLogPath))
                {
                    Directory.CreateDirectory(nucore.logman.TmpLogPath);
                }
                else
                {
                    Utility.EmptyFolder(nucore.logman.TmpLogPath);
                }
            }
            catch (Exception err)
            {
                nucore.logman.OutDebugString(err.Message);
            }

            this.Process();

            return ErrorLog.SUCCESS;
        }
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            CreateLogZipFileState usr_state = (CreateLogZipFileState)state;
            switch (usr_state)
            {
                case CreateLogZipFileState.DeviceListLoop_Init:
                    {
                        idx_i = 0;
                        // With an empty list no export runs and the state jumps straight to
                        // EndSuccess, so End still calls CreateLogZipFile, with snref 0.
                        if (nucore.devices_list.Count > 0)
                        {
                            this.GoToNextStep();
                        }
                        else
                        {
                            state = (int)CreateLogZipFileState.EndSuccess;
                            this.Process();
                        }
                        break;
                    }
                case CreateLogZipFileState.GetDeviceLog:
                    {
                        DeviceParams dev = nucore.devices_list[idx_i];
                        bDevLogCreated = false;
                        // A device qualifies if it is real, in standby, in rescue mode with
                        // firmware at or above the LOGonBOOTLOADER revision, or incompatible with
                        // the INCOMPATIBLE_FWVERSION_FILEPLAYCAPTURE state. Any other device
                        // reaches ReturnDeviceLog with bDevLogCreated false.
                        if (dev.IsReal || dev.IsInStandBy || (dev.IsInRescueMode && (dev.FWRevision >= CommonDef.GetFWRevChange(RevChange.LOGonBOOTLOADER)) || (dev.IsIncompatible && dev.Inconsistent == InconsistentState.INCOMPATIBLE_FWVERSION_FILEPLAYCAPTURE)))
                        {
                            bDevLogCreated = true;
                            
                            if (dev.IsCurrent)
                            {
                                snref = dev.SN;
                            }

                            string snstr = string.Empty;
                            Utility.CreateSNString(dev.SN, ref snstr, false);
                            stat_info = new DevStatisticsInfo();
                            // Every log file of one run carries the same log_date stamp, so the
                            // files differ only by SN string.
                            string filename = "fwlog_" + snstr + "_[" + log_date.ToString("yyyy_MM_dd_HH_mm_ss") + "].log";
                            filename = Path.Combine(nucore.logman.TmpLogPath, filename);
                            // This branch does not advance the state itself; the trailing 2 equals
                            // ReturnDeviceLog's value.
                            nucore.devices_list[idx_i].StateMachine_ExportLog_Init(filename, -1, -1, stat_info, ref_hWnd, opcode, 2);
                        }
                        else
                        {
                            this.GoToNextStep();
                        }
                        break;
                    }
                case CreateLogZipFileState.ReturnDeviceLog:
                    {
                        if (bDevLogCreated)
                        {
                            // already created, so just take the log info and save to xml file
                            DeviceParams dev = nucore.devices_list[idx_i];
                            string snstr = string.Empty;
                            Utility.CreateSNString(dev.SN, ref snstr, false);
                            string xmlfilename = log_date.ToString("yyyy_MM_dd_HH_mm_ss") + "_" + snstr + ".xml";
                            xmlfilename = Path.Combine(nucore.logman.TmpLogPath, xmlfilename);
                            nucore.CreateDeviceStatisticsLog(dev, xmlfilename, log_date, stat_info);
                        }
                        nucore.devices_list[idx_i].waitbar.StopWaitBar();

                        // Loops by setting state back to GetDeviceLog and re-entering Process;
                        // after the last device, GoToNextStep leads on to EndSuccess.
                        idx_i++;
                        if (idx_i < nucore.devices_list.Count)
                        {
                            state = (int)CreateLogZipFileState.GetDeviceLog;
                            this.Process();
                        }
                        else
                        {
                            this.GoToNextStep();
                        }
                        break;
                    }
                case CreateLogZipFileState.EndSuccess:
                    {
                        // done
                        this.End(ErrorLog.SUCCESS);
                        break;
                    }
            }
        }
        /// <summary>
        /// Always builds the zip and returns SUCCESS; err only reaches base.End.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            // zip it
            nucore.CreateLogZipFile(log_date, false, snref);

            base.End(err);
            return ErrorLog.SUCCESS;
        }
        #endregion
    }
}
