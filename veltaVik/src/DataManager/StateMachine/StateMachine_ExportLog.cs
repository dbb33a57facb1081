/*
 * Exports a device's log and usage statistics to a file, either as readable text or as a binary
 * record. Init writes a header describing the device and picks the mode: a given entry range means
 * text, while -1 for either bound means binary over the whole log. Process then asks for
 * statistics ten sessions at a time and writes them. After that it asks for log entries block by
 * block until an invalid entry or the end of the range, moving the device's wait bar. End closes
 * the file and, in text mode, opens it in a text editor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Timers;
using System.Windows.Controls;
using Shared;
using CommonDefLibrary;
using System.IO;
using System.Diagnostics;

namespace veltaVik.DataManager.StateMachine
{
   internal class StateMachine_ExportLog : StateMachineManager
   {
      public class InitData
      {
         public string filename;
      }

      /// <summary>
      /// The steps run in this order. SaveOnFile loops back to SendCmd, and GetStatistics_Return
      /// loops back to GetStatistics_Req, while more data is due.
      /// </summary>
      private enum ExportlogState
      {
         GetStatistics_Req,
         GetStatistics_Return,
         SendCmd,
         SaveOnFile,
         EndSuccess,
         NumState,
      };

      private InitData init_data;

      /// <summary>
      /// Index of the next log entry to ask for; it advances by a whole parsed block each time.
      /// </summary>
      int idx_entry;
      /// <summary>
      /// Last entry index the loop asks for. A block that starts at or before it is written in
      /// full, so entries past it can appear in the file.
      /// </summary>
      int idx_stop;
      /// <summary>
      /// First statistics session of the next request; it moves in steps of ten.
      /// </summary>
      int idx_session;
      /// <summary>
      /// True in text mode: it picks tw over bw for every write and makes End open the file. It is
      /// set even when the text file could not be opened, though Process is not started then.
      /// </summary>
      bool bClearFile;
      FileStream fp;
      BinaryWriter bw;
      StreamWriter tw;
      /// <summary>
      /// Filled in by the statistics replies; an object passed in by the caller is used as it is.
      /// </summary>
      DevStatisticsInfo stat_info;

      public StateMachine_ExportLog(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
      {
         this.init_data = new InitData();
         this.idx_entry = 0;
         this.idx_session = 0;
         this.fp = null;
         this.bw = null;
         this.tw = null;
         this.bClearFile = false;
      }

      public ErrorLog Init(string filename, int iStart, int iStop, DevStatisticsInfo _stat_info, Window hWnd, StateMachineReturnState _state)
      {
         ErrorLog err = ErrorLog.SUCCESS;

         // Virtual and admin devices are left alone and get SUCCESS, with nothing written.
         if (device.Gender == DeviceGender.Virtual)
            return err;

         if (device.Gender == DeviceGender.AdminDevice)
            return err;

         // Only a real device is checked against the firmware revision; any other device goes on
         // without the check.
         if (device.IsReal && device.FWRevision < CommonDef.GetFWRevChange(RevChange.EXPORTDSPLOG))
         {
            nucore.ShowMessageBox(this.ref_hWnd, MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.ERR_GENERIC_MISSINGFWFEATURE), null);
            return ErrorLog.ERROR;
         }

         Init(hWnd, _state, 10000);
         this.init_data.filename = filename;
         if (_stat_info != null)
            this.stat_info = _stat_info;
         else
            this.stat_info = new DevStatisticsInfo();
         this.idx_session = 0;

         // The wait bar is put in determinate mode at 0 because SaveOnFile sets it to a
         // percentage.
         device.waitbar.IsMarquee = false;
         device.waitbar.Value = 0;
         device.waitbar.IsEnabled = true;
         this.fp = null;
         this.bw = null;
         this.tw = null;
         this.bClearFile = false;
         bool bOk = false;
         // Text mode needs both bounds; -1 in either one selects the binary export of the whole
         // log.
         if (iStart != -1 && iStop != -1)
         {
            try
            {
               // A failing open is swallowed. If fp or tw is left null, Init goes to the clean-up
               // branch below.
               fp = new FileStream(this.init_data.filename, FileMode.Create, FileAccess.Write);
               if (fp != null)
                  tw = new StreamWriter(fp);
            }
            catch { }

            if (fp != null && tw != null)
            {
               // The header is written first, so the statistics and entry rows written later by
               // Process follow it.
               tw.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss"));
               tw.WriteLine();
               tw.WriteLine("SW ver: " + nucore.SWVersion.Major.ToString() + "." + nucore.SWVersion.Minor.ToString() + "." + nucore.SWVersion.Build.ToString() + "." + nucore.SWVersion.Revision.ToString());
               string strTmp = string.Empty;
               Utility.CreateSNString(device.SN, ref strTmp, false);
               tw.WriteLine("SN: " + strTmp);
               if (device.HasDaughterBoard)
               {
                  Utility.CreateSNString(device.devinfo.daughterInfo.SN, ref strTmp, false);
                  tw.WriteLine("SN daughter: " + strTmp);
               }
               if (device.IDaddr >= 0)
                  tw.WriteLine("ID: 0x" + device.IDaddr.ToString("X2"));
               tw.WriteLine("Name: " + device.devinfo.Name);
               tw.WriteLine("ID man: 0x" + device.devinfo.boardInfo.manufacturer_id.ToString("X4"));
               strTmp = Utility.GetFirmwareString(device.devinfo.fwInfo.type) + " [ID 0x" + ((int)device.devinfo.fwInfo.type).ToString("X2") + "]";
               tw.WriteLine("FW ver: " + device.devinfo.fwInfo.version.Major.ToString() + "." + device.devinfo.fwInfo.version.Minor.ToString() + "." + device.devinfo.fwInfo.version.Build.ToString() + "." + device.devinfo.fwInfo.version.Revision.ToString() + "  Type: " + strTmp);
               // A device in its bootloader reports the firmware it targets instead of a
               // bootloader revision. A second target is listed only when it is defined.
               if (device.devinfo.fwInfo.type == FWType.Bootloader)
               {
                  strTmp = Utility.GetFirmwareString(device.devinfo.fwInfo.target[0].type) + " [ID 0x" + ((int)device.devinfo.fwInfo.target[0].type).ToString("X2") + "]";
                  tw.WriteLine("Target rev: " + device.devinfo.fwInfo.target[0].rev.ToString() + "  Type: " + strTmp);
                  if (device.devinfo.fwInfo.target[1].type != FWType.NOTDEF)
                  {
                     strTmp = Utility.GetFirmwareString(device.devinfo.fwInfo.target[1].type) + " [ID 0x" + ((int)device.devinfo.fwInfo.target[1].type).ToString("X2") + "]";
                     tw.WriteLine("Target 2 rev: " + device.devinfo.fwInfo.target[1].rev.ToString() + "  Type: " + strTmp);
                  }
               }
               else
                  tw.WriteLine("BL rev: " + device.devinfo.fwInfo.bootloader_rev.ToString());
               tw.Write("SW Status: " + device.devinfo.Gender.ToString() + " - ");
               tw.Write(device.devinfo.Inconsistent.ToString() + " - ");
               tw.Write(device.devinfo.IsSync ? "Sync" : "NOT Sync");
               tw.WriteLine(device.IsStreaming ? " - Streaming ON" : " - Streaming OFF");
               tw.Write("IP: " + device.devinfo.comm_info.AddressString);
               tw.WriteLine(device.devinfo.comm_info.bUseDHCP ? " - DHCP ON" : " - DHCP OFF");
               strTmp = string.Empty;
               Utility.CreateMACString(device.devinfo.comm_info.macaddress, true, ref strTmp);
               tw.WriteLine("MAC: " + strTmp);
               // Sample rate and frame size are written only when the serial number is not
               // negative.
               if (device.SN >= 0)
               {
                  tw.Write("SampleRate: " + device.GetSampleRate(FSSRGet.RealVal).ToString());
                  tw.WriteLine(" FrameSize: " + device.GetFrameSize(FSSRGet.RealVal));
               }
               strTmp = string.Empty;
               double dTmp = 0;
               nucore.GetDeviceTempString(device.devinfo.state.curr_temp, ref strTmp, ref dTmp);
               if (strTmp != string.Empty)
               {
                  tw.WriteLine("Temp: " + strTmp);
               }
               // cpu_load is shown divided by ten, with one decimal place.
               tw.WriteLine("CPU Load: " + ((device.devinfo.state.cpu_load / 10).ToString("N1") + "%"));
               tw.WriteLine();
               bOk = true;
            }

            this.bClearFile = true;
            // Text mode exports from iStart to iStop, exactly as the caller gave them.
            this.idx_entry = iStart;
            this.idx_stop = iStop;
         }
         else
         {
            try
            {
               fp = new FileStream(this.init_data.filename, FileMode.Create, FileAccess.Write);
               if (fp != null)
                  bw = new BinaryWriter(fp);
            }
            catch { }

            if (fp != null && bw != null)
            {
               try
               {
                  // Fields go out in a fixed order with no names or tags, so reordering them or
                  // changing a type changes the file layout. Unlike the text header, every field
                  // is written whatever the firmware type.
                  bw.Write(nucore.SWVersion.Major);
                  bw.Write(nucore.SWVersion.Minor);
                  bw.Write(nucore.SWVersion.Build);
                  bw.Write(nucore.SWVersion.Revision);

                  bw.Write(DateTime.Now.Ticks);

                  bw.Write(device.SN);
                  bw.Write(device.devinfo.daughterInfo.SN);

                  bw.Write(device.IDaddr);
                  // The name is copied into a buffer of CommonDef.DSPNAME_MAXLEN chars: longer
                  // names are cut, and shorter ones are padded with zero chars.
                  char[] tmp = new char[CommonDef.DSPNAME_MAXLEN];
                  char[] chrTmp = device.devinfo.Name.ToCharArray();
                  int n = Math.Min(tmp.Length, chrTmp.Length);
                  Array.Copy(chrTmp, tmp, n);
                  bw.Write(tmp);
                  bw.Write(device.devinfo.boardInfo.manufacturer_id);

                  bw.Write(device.devinfo.fwInfo.version.Major);
                  bw.Write(device.devinfo.fwInfo.version.Minor);
                  bw.Write(device.devinfo.fwInfo.version.Build);
                  bw.Write(device.devinfo.fwInfo.version.Revision);
                  bw.Write((int)device.FWType);
                  bw.Write((int)device.devinfo.fwInfo.target[0].type);
                  bw.Write(device.devinfo.fwInfo.target[0].rev);
                  bw.Write((int)device.devinfo.fwInfo.target[1].type);
                  bw.Write(device.devinfo.fwInfo.target[1].rev);
                  bw.Write(device.devinfo.fwInfo.bootloader_rev);

                  bw.Write((int)device.devinfo.Gender);
                  bw.Write((int)device.devinfo.Inconsistent);
                  bw.Write(device.devinfo.IsSync ? 1 : 0);
                  bw.Write(device.IsStreaming ? 1 : 0);

                  // BinaryWriter writes a string with a length prefix, unlike the fixed-length
                  // name above.
                  bw.Write(device.devinfo.comm_info.AddressString);
                  bw.Write(device.devinfo.comm_info.bUseDHCP ? 1 : 0);
                  bw.Write(device.devinfo.comm_info.macaddress);

                  bw.Write(device.GetSampleRate(FSSRGet.RealVal));
                  bw.Write(device.GetFrameSize(FSSRGet.RealVal));
                  bw.Write(device.devinfo.state.curr_temp);
                  bw.Write(device.devinfo.state.cpu_load / 10.0);
                  bOk = true;
               }
               catch (Exception e)
               {
                  // Any write failure leaves bOk false, so the export ends through the clean-up
                  // branch below.
                  nucore.logman.OutDebugString(e.Message);
                  nucore.ShowMessageBox(this.ref_hWnd, MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.ERR_GENERIC_CL), null);
               }
            }

            this.idx_entry = 0;
            // Binary mode covers every entry, from 0 to MAX_ENTRY_LOG - 1.
            this.idx_stop = CommonDef.MAX_ENTRY_LOG-1;
         }

         if (bOk)
            Process();
         else
         {
            // On failure the writers are closed and only base.End runs, so this class's End
            // neither stops the wait bar nor opens the file.
            try
            {
               if (bw != null)
                  bw.Close();

               if (tw != null)
                  tw.Close();

               if (fp != null)
                  fp.Close();
            }
            catch (Exception e)
            {
               nucore.logman.OutDebugString(e.Message);
            }
            base.End(ErrorLog.ERROR);
         }

         // err is still SUCCESS here even when the export could not start; the failure is reported
         // through base.End.
         return err;
      }

      public override void Process(byte[] rcvd = null, int len = 0)
      {
         ExportlogState _state = (ExportlogState)state;

         switch (_state)
         {
            case ExportlogState.GetStatistics_Req:
               {
                  // Older firmware has no statistics command. The request is skipped, and the
                  // return step, run without data, writes no statistics.
                  if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.LOGSTATISTICS))
                  {
                     byte[] cmd = null;
                     int cmdlen = 0;
                     int bytes2snd = 0;
                     // idx_session picks which block of sessions the device sends back.
                     MsgFactory.Create_GetStatistics(device.FWRevision, idx_session, ref cmd, ref cmdlen, ref bytes2snd);
                     nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, cmd, cmdlen, bytes2snd, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, MAX_WAIT_RETURN);
                  }
                  else
                     GoToNextStep();
               }
               break;

            case ExportlogState.GetStatistics_Return:
               {
                  bool bNeedMoreData = false;

                  if (rcvd != null && len > 0)
                  {
                     MsgParser.Parse_GetStatistics(rcvd, len, this.stat_info, device.extHWctr.IsValid);
                     // Example: with nSes = 25, requests start at sessions 0, 10 and 20. After the
                     // third one idx_session is 30, so the loop stops and the statistics are
                     // written once.
                     this.idx_session += 10;
                     if (this.stat_info.nSes > 0 && this.idx_session < this.stat_info.nSes)
                        bNeedMoreData = true;
                     else
                     {
                        // The statistics are written only after the last session block, so they
                        // land between the header and the log entries.
                        if (bClearFile == true)
                        {
                           tw.WriteLine();
                           string strTmp = string.Empty;
                           Utility.GetTextStatistics(stat_info, "\n", true, ref strTmp);
                           tw.WriteLine(strTmp);                           
                        }
                        else
                           this.stat_info.SaveInFile(bw);
                     }
                  }

                  if (bNeedMoreData)
                  {
                     state = (short)ExportlogState.GetStatistics_Req;
                     Process();
                  }
                  else
                     GoToNextStep();
               }
               break;
            case ExportlogState.SendCmd:
               {
                  byte[] cmd = null;
                  int cmdlen = 0;
                  int bytes2snd = 0;
                  MsgFactory.Create_GetLogEntry(idx_entry, ref cmd, ref cmdlen, ref bytes2snd);
                  nucore.EnqueueMsg(this.device, this.opcode, PayloadVerMan.Standard, cmd, cmdlen, bytes2snd, device.IDaddr, new AsyncModeMan(false, device.devinfo.async.bMultiPkg), -1, -1, DevicePauseStreaming.Nope, MAX_WAIT_RETURN);
               }
               break;

            case ExportlogState.SaveOnFile:
               {
                  // Fresh entry objects are made for each reply, so nothing parsed from an earlier
                  // block is read again here.
                  DevLogEntryInfo[] logentry = new DevLogEntryInfo[MsgParser.MAX_MSGPARSER_LOGENTRY];
                  for (int i = 0; i < MsgParser.MAX_MSGPARSER_LOGENTRY; i++)
                     logentry[i] = new DevLogEntryInfo();
                  MsgParser.Parse_GetLogEntry(rcvd, len, logentry);

                  // Progress is measured against MAX_ENTRY_LOG, not against idx_stop.
                  device.waitbar.Value = idx_entry * 100.0 / CommonDef.MAX_ENTRY_LOG;

                  bool bEndEntry = false;
                  for (int i = 0; i < MsgParser.MAX_MSGPARSER_LOGENTRY; i++)
                  {
                     // The first invalid entry marks the end of the device's log, and the rest of
                     // the block is not written.
                     if (logentry[i].bValid == false)
                     {
                        bEndEntry = true;
                        break;
                     }
                     else
                     {
                        if (bClearFile == true)
                        {
                           string strTmp = string.Empty;
                           // Text rows are numbered by their absolute entry index, with fields
                           // split by tabs.
                           Utility.GetTextEntry(idx_entry + i, logentry[i], "\t", ref strTmp);
                           tw.WriteLine(strTmp);
                        }
                        else
                           logentry[i].SaveInFile(bw);
                     }
                  }

                  // The index moves by a full block even when the block ended early; the loop
                  // stops in that case anyway.
                  idx_entry += MsgParser.MAX_MSGPARSER_LOGENTRY;
                  if (bEndEntry)
                  {
                     GoToNextStep();
                  }
                  else
                  {
                     // Blocks are asked for at iStart, then iStart + MAX_MSGPARSER_LOGENTRY and so
                     // on, for as long as the next start is not past idx_stop.
                     if (idx_entry <= idx_stop)
                     {
                        state = (short)ExportlogState.SendCmd;
                        Process();
                     }
                     else
                        GoToNextStep();
                  }
               }
               break;

            case ExportlogState.EndSuccess:
               End(ErrorLog.SUCCESS);
               break;
         }
      }

      public override ErrorLog End(ErrorLog err)
      {
         // The wait bar is stopped only when the caller gave no return opcode.
         if (base.retstate.opcode == 0)
            device.waitbar.StopWaitBar();

         // The writers are closed before the file is opened in an editor, so the text has been
         // flushed to disk.
         try
         {
            if (bw != null)
               bw.Close();

            if (tw != null)
               tw.Close();

            if (fp != null)
               fp.Close();
         }
         catch(Exception e)
         {
            nucore.logman.OutDebugString(e.Message);
         }

         // Only a text export is shown: Notepad++ is used from either Program Files folder if it
         // is found there, otherwise the Windows notepad.
         if (bClearFile)
         {
            bool bOpenNotePadPlus = false;
            if (File.Exists("C:\\Program Files (x86)\\Notepad++\\notepad++.exe"))
            {
               bOpenNotePadPlus = true;
               System.Diagnostics.Process.Start("C:\\Program Files (x86)\\Notepad++\\notepad++.exe", "\"" + init_data.filename + "\"");
            }
            if (!bOpenNotePadPlus && File.Exists("C:\\Program Files\\Notepad++\\notepad++.exe"))
            {
               bOpenNotePadPlus = true;
               System.Diagnostics.Process.Start("C:\\Program Files\\Notepad++\\notepad++.exe", "\"" + init_data.filename + "\"");
            }
            if (!bOpenNotePadPlus)
               System.Diagnostics.Process.Start("C:\\windows\\notepad.exe", init_data.filename);
         }

         // base.End runs after the file is closed and opened, with the error that was passed in.
         base.End(err);
         return err;
      }
   }
}
