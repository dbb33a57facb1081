/*
 * Writes binary records of device and software operations to one log file per run, shows selected
 * records as coloured lines in a WPF events view, and can read a log file back as text lines. The
 * shared instance comes from Instance, and its constructor builds the folders and creates the
 * empty file. Each Log call filters the request, fills a LogData, writes it under lockObject at
 * offset row_count * LogData.StructSize, and then passes the same LogData to PostEvent. PostEvent
 * picks a text and a colour by opcode and queues the view update on the application dispatcher.
 * ParseLogFile reverses the write through LogData.ReadFromFile and DataLogToString, which uses
 * OpcodeToString and IDEntryToString to turn numeric codes into constant names. SW_APPDATA and
 * IsConsoleApplication are read only by the constructor, so they take effect only if set before
 * the first access to Instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Controls;
using DSPComponent;

using CommonDefLibrary;

namespace Shared
{
    /// <summary>
    /// Holds the path of one log file and a count of the records written to it. Constructing an
    /// instance touches the file system and, unless IsConsoleApplication is set, creates WPF
    /// controls, so it has to run on a thread that can host those controls.
    /// </summary>
    public sealed class LogManager
    {
        #region [definition]

        /// <summary>
        /// The attribute fixes field order and ANSI character marshalling for interop only. The
        /// bytes in the log file are set by WriteInFile and ReadFromFile, which must be changed
        /// together with any field added here.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private class LogData // linked with LogEntry struct of the c++ side
        {
            /// <summary>
            /// Every instance gets fresh fixed-size buffers: CommonDef.LOGDATA_MAXDATALEN bytes of
            /// data and 261 chars of path. Log copies at most these lengths in, and ReadFromFile
            /// reads exactly these lengths back, so the buffer sizes are part of the record format.
            /// </summary>
            public LogData()
            {
                data = new byte[CommonDef.LOGDATA_MAXDATALEN];
                // A shorter path leaves the rest of the buffer as '\0' padding, and the display
                // code trims that padding before use.
                path = new char[ 261 ];
            }
            /// <summary>
            /// Windows file time in 100-nanosecond ticks, produced by DateTime.ToFileTime from
            /// local time. DateTime.FromFileTime turns it back into local time for display.
            /// </summary>
            public long timestamp;
            /// <summary>
            /// Compared against Opcode and DevOpcode values to choose the filters in Log, the
            /// branch in PostEvent and the name in OpcodeToString.
            /// </summary>
            public UInt32 opcode;
            /// <summary>
            /// Several PostEvent branches widen this 32-bit value to a 64-bit serial number by
            /// placing its four bytes in the low half, with zeros in the high half.
            /// </summary>
            public UInt32 ID;
            /// <summary>
            /// PostEvent treats 0 as success. Under Low verbosity, an opcode below 0x100 with ret 0
            /// is not logged at all.
            /// </summary>
            public UInt32 ret;
            /// <summary>
            /// Log receives this as a byte that defaults to 0xFF. DataLogToString reads 0xFF as "no
            /// parameters" and reads 0 as "parameters but no count".
            /// </summary>
            public Int32 count_val;
            /// <summary>
            /// For SW_SYNCDEVEVENT_END this holds an IPv4 address with one octet per byte, lowest
            /// byte first.
            /// </summary>
            public int lv;
            /// <summary>
            /// Log sets this only from an argument that is a boxed Int32; any other argument leaves
            /// it at 0.
            /// </summary>
            public int ch;
            public int wParam;
            /// <summary>
            /// Declared as object so PostEvent can receive a byte[] buffer or a string. WriteInFile
            /// stores only Int32 or UInt32 values and writes 0 for anything else, so after
            /// ReadFromFile this always holds a boxed Int32.
            /// </summary>
            public object lParam;
            /// <summary>
            /// A first char of '\0' means no path. PostEvent tests exactly that to decide whether
            /// to show the device serial or the path text.
            /// </summary>
            public char[] path;
            /// <summary>
            /// Payload copied in by Log, cut to the buffer length. The whole buffer is written,
            /// padding included.
            /// </summary>
            public byte[] data;

            // ======================
            public void WriteInFile(BinaryWriter bw)
            {
                // The write order is the file layout and differs from the declaration order: ch
                // and wParam come before lParam, and lv comes after it. ReadFromFile reads the
                // fields in this same order, giving 40 bytes of scalars (one long and eight 32-bit
                // values) before the path.
                bw.Write(this.timestamp);
                bw.Write(this.opcode);
                bw.Write(this.ID);
                bw.Write(this.ret);
                bw.Write(this.count_val);
                bw.Write(this.ch);
                bw.Write(this.wParam);
                // lParam may carry a byte[] or a string meant only for the events view. Those
                // values are not stored, and the 0 written in their place keeps every record the
                // same size.
                int temp = 0;
                if (lParam is Int32 || lParam is UInt32)
                    temp = Convert.ToInt32(lParam);
                bw.Write(temp);
                bw.Write(this.lv);
                // BinaryWriter encodes the char array with its encoding, which is UTF-8 for a
                // writer built without one. ReadFromFile reads path.Length single bytes back, so
                // the layout holds one byte per char for ASCII text.
                bw.Write(this.path);
                // A single zero byte between path and data, which ReadFromFile reads and discards.
                bw.Write((byte)0);
                // The full data buffer is written whatever length the caller passed to Log, so
                // every record ends at the same offset after its path.
                bw.Write(this.data);
            }
            /// <summary>
            /// Reads one record in WriteInFile order: 40 bytes of scalars, path.Length bytes of
            /// path, one separator byte, then data.Length bytes of data. ParseLogFile calls it back
            /// to back on one reader, so each call starts where the previous one stopped, not at a
            /// multiple of StructSize.
            /// </summary>
            public void ReadFromFile( BinaryReader br )
            {
                this.timestamp              = br.ReadInt64();
                this.opcode                 = br.ReadUInt32();
                this.ID                     = br.ReadUInt32();
                this.ret                    = br.ReadUInt32();
                this.count_val              = br.ReadInt32();
                this.ch                     = br.ReadInt32();
                this.wParam                 = br.ReadInt32();
                // Stored as a boxed Int32, which is the type DataLogToString checks for before
                // printing the value.
                this.lParam                 = br.ReadInt32();
                this.lv                     = br.ReadInt32();
                // ReadBytes returns a new array, shorter than path.Length when the stream ends
                // early.
                byte[] vals                 = new byte[path.Length];
                vals = br.ReadBytes(path.Length);
                
                // If fewer bytes were read, the loop indexes past the end of vals and the catch
                // ends the copy. The remaining chars then keep their initial '\0' values.
                try
                {
                    for (int i = 0; i < path.Length; i++)
                    {
                        // Each byte becomes the char with the same numeric value, from 0 to 255.
                        this.path[i]        = (char)vals[i];
                    }
                }
                catch
                {

                }

                // Consumes the separator byte written after the path.
                byte dummy                  = br.ReadByte();
                // At the end of the stream ReadBytes returns a shorter array, and that array
                // replaces the buffer, so data can end up shorter than LOGDATA_MAXDATALEN.
                this.data                   = br.ReadBytes(this.data.Length);
            }

            // ======================
            static public uint StructSize = 400; // 400byte
        }
        #endregion

        #region [singleton]

        /// <summary>
        /// Guards only the creation of the shared instance. File writes are serialised by
        /// lockObject.
        /// </summary>
        private static readonly object padlock = new object();
        /// <summary>
        /// Creates the shared instance on first access under padlock, so threads racing here all
        /// get the same object. If the constructor throws, instance stays null, the exception
        /// reaches the caller, and the next access tries again.
        /// </summary>
        public static LogManager Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new LogManager();
                    }
                    return instance;
                }
            }
        }

        #endregion

        #region [staic members and functions]

        /// <summary>
        /// Lock used for the file writes in Log. Each constructor call replaces it with a new
        /// object.
        /// </summary>
        private static object lockObject;
        private static LogManager instance;
        /// <summary>
        /// Folder name placed under LocalApplicationData. The constructor replaces a null or empty
        /// value with Defines.PATH_APPDATA.
        /// </summary>
        private static string sw_appdata;
        public static string SW_APPDATA { get { return sw_appdata; } set { sw_appdata = value; } }
        /// <summary>
        /// When true, the constructor creates no views, so DebugLogViewer and EventsViewer return
        /// null and all event and debug output is dropped.
        /// </summary>
        public static bool IsConsoleApplication { get; set; }

        #endregion

        #region [members]

        /// <summary>
        /// Number of records this instance has written to filepath, which also sets the offset of
        /// the next record. It starts at 0 because the constructor creates the file empty.
        /// </summary>
        private int row_count;
        /// <summary>
        /// Becomes true once the log file has been created; while it is false, Log returns at once.
        /// </summary>
        private bool bStatus;
        /// <summary>
        /// Changed only through EnableLog; true after construction.
        /// </summary>
        private bool bEnable;
        /// <summary>
        /// Decides whether Log applies the extra Low-verbosity filters. The constructor sets it to
        /// High.
        /// </summary>
        private LogVerbose verbose;
        /// <summary>
        /// Full path of this instance's log file, which Log reopens for every record.
        /// </summary>
        private string filepath;
        /// <summary>
        /// Folder that holds the log files; the constructor creates it if it is absent.
        /// </summary>
        private string logpath;
        /// <summary>
        /// Built and exposed through TmpLogPath only. The constructor does not create this folder.
        /// </summary>
        private string logtmp_path;
        private string appDataFolder;
        /// <summary>
        /// Null in console mode; OutDebugString checks for that before doing anything.
        /// </summary>
        private DebugLogView debuglogUI;
        /// <summary>
        /// Null in console mode. ClearEvents and the action queued by PostEvent both check for
        /// that.
        /// </summary>
        private SWEventsView eventsUI;

        #endregion

        #region [constructor]

        /// <summary>
        /// The order matters. SW_APPDATA is resolved first because the data folder path is built
        /// from it, and the Log folder must exist before the file is created inside it. Errors
        /// while creating folders are ignored, but if the file cannot be created the FileStream
        /// exception leaves this constructor.
        /// </summary>
        public LogManager()
        {
            debuglogUI                      = null;
            eventsUI                        = null;
            bStatus                         = false;
            bEnable                         = true;
            verbose                         = LogVerbose.High;
            // lockObject is static, so creating a second instance replaces the lock used by every
            // instance.
            lockObject                      = new object();

            this.logpath                    = String.Empty;
            this.logtmp_path                = String.Empty;
            this.appDataFolder              = String.Empty;
            this.filepath                   = String.Empty;

            // Path.Combine with an empty second part returns the first part unchanged, so without
            // this default the logs would go straight into LocalApplicationData.
            if (SW_APPDATA == null || SW_APPDATA == String.Empty)
            {
                SW_APPDATA = Defines.PATH_APPDATA;
            }

            // Both views are WPF UserControls, so they are built only outside console mode.
            if (!IsConsoleApplication)
            {
                debuglogUI                  = new DebugLogView();
                eventsUI                    = new SWEventsView();
            }

            // Per-user local application data folder, which does not roam between machines.
            string specialPath              = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            this.appDataFolder              = Path.Combine(specialPath, SW_APPDATA);

            // Create config app data folder
            if (!Directory.Exists(appDataFolder))
            {
                // A failure here is ignored; the folder and file creation below then fail too, and
                // the file creation throws.
                try
                {
                    Directory.CreateDirectory(appDataFolder);
                }
                catch (Exception)
                {
                }
            }

            // Log files go in this sub-folder of the application data folder.
            this.logpath                    = Path.Combine(appDataFolder, "Log");
            // Only the path is stored; nothing here creates this folder.
            this.logtmp_path                = Path.Combine(appDataFolder, "Log_Folder");

            // Create log app data folder
            if (!Directory.Exists(this.logpath))
            {
                // As above, a failure is ignored and shows up later when the file is created.
                try
                {
                    Directory.CreateDirectory(this.logpath);
                }
                catch (Exception)
                {
                }
            }

            // The new file is empty, so the first record goes at offset 0.
            this.row_count = 0;
            // One file per instance, named from the local time to the second. Two instances
            // created within the same second get the same name.
            this.filepath                   = Path.Combine( this.logpath, "LOG_["+ System.DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")+"].log");

            // FileMode.Create makes the file or truncates an existing one to zero length, and the
            // stream is closed at once because Log reopens the file for each record. An exception
            // here is not caught.
            FileStream _stream = new FileStream(this.filepath, FileMode.Create, FileAccess.Write);
            if (_stream != null)
            {
                // Log checks this flag before writing anything.
                bStatus = true;
                _stream.Close();
            }
        }
        #endregion

        #region [properties]

        /// <summary>
        /// LocalApplicationData combined with SW_APPDATA. The folder may not exist if creating it
        /// failed.
        /// </summary>
        public String AppDataFolder
        {
            get { return appDataFolder; }
        }

        /// <summary>
        /// While disabled, Log returns false before writing and before PostEvent, so the events
        /// view receives nothing either.
        /// </summary>
        public void EnableLog( bool enable )
        {
            this.bEnable = enable;
        }


        /// <summary>
        /// Folder in which the constructor created this run's file.
        /// </summary>
        public String LogPath
        {
            get { return logpath; }
        }

        /// <summary>
        /// Path only; the folder may not exist.
        /// </summary>
        public String TmpLogPath
        {
            get { return logtmp_path; }
        }

        /// <summary>
        /// Null in console mode.
        /// </summary>
        public UserControl DebugLogViewer
        {
            get { return debuglogUI; }
        }

        /// <summary>
        /// Null in console mode.
        /// </summary>
        public UserControl EventsViewer
        {
            get { return eventsUI; }
        }

        #endregion

        #region [public functions]

        /// <summary>
        /// The (UInt32) cast keeps only the low 32 bits of the serial; for example 0x100000005 is
        /// logged as ID 5.
        /// </summary>
        public bool Log( UInt32 opcode, ulong SN, UInt32 ret, string path )
        {
            return Log( opcode, (UInt32)SN, ret, path );
        }
        /// <summary>
        /// Passes count_val 0xFF so DataLogToString prints no parameter block for these records.
        /// </summary>
        public bool Log( UInt32 opcode, UInt32 ID, UInt32 ret, string path ) // simplified Log(...) calling
        { 
            return Log(opcode, ID, ret, 0xFF, 0, null, 0, null, path);
        }
        /// <summary>
        /// Same 32-bit truncation as above. The defaults match the main overload, so the record
        /// looks the same as one logged with a 32-bit ID.
        /// </summary>
        public bool Log(UInt32 opcode, ulong SN, UInt32 ret, byte count_val = 0xFF, int lv = 0, object ch = null, int wParam = 0, object lParam = null, string path = null, byte[] data = null)
        {
            return Log(opcode, (UInt32)SN, ret, count_val, lv, ch, wParam, lParam, path, data);
        }

        /// <summary>
        /// Returns true only when a record was written to the file. It returns false when logging
        /// is disabled or has no file, when a filter drops the call, for SW_LOADDEVICE_forUI, and
        /// when the write throws. In the last two cases PostEvent still receives the LogData.
        /// </summary>
        public bool Log( UInt32 opcode, UInt32 ID, UInt32 ret, byte count_val = 0xFF, int lv = 0, object ch = null, int wParam = 0, object lParam = null, string path = null, byte[] data = null )
        {
            bool bResult        = false;
            bool bLoggingDebug  = false;

            // Early out nothing can be done
            if (!this.bEnable)    return bResult;
            // Without a file there is neither a record nor a view event.
            if (!this.bStatus)    return bResult;

            // Debug records are kept only when the admin settings are loaded and WriteDebugLog is
            // set; before the settings load, every SW_DEBUGLOG call is dropped.
            AdminSettingsManager admin = AdminSettingsManager.Instance;
            if (admin != null && admin.IsLoaded)
            {
                bLoggingDebug = admin.WriteDebugLog;
            }

            // Filer OUT debug logs
            if (!bLoggingDebug && opcode == (uint)Shared.Opcode.SW_DEBUGLOG)
            {
                return bResult;
            }
            // Low verbosity also drops successful opcodes below 0x100 and the two DevOpcode values
            // named below. For example, opcode 0x42 with ret 0 is dropped, while the same opcode
            // with ret 1 is written.
            if( verbose == LogVerbose.Low )
            {
                if (opcode < 0x100 && ret == 0)                                         return bResult;
                if (opcode == CommonDefLibrary.DevOpcode.DEVICE_GET_LOGENTRY)           return bResult;
                if (opcode == CommonDefLibrary.DevOpcode.MISC_SEND_CURRPAGE)            return bResult;
            }

            // 1 setting the LogData structure field content
            LogData log             = new LogData();
            // Captured when Log runs; DataLogToString and PostEvent later convert it back to local
            // time.
            log.timestamp           = System.DateTime.Now.ToFileTime();
            log.opcode              = opcode;
            log.ID                  = ID;
            log.ret                 = ret;
            // The byte argument widens to Int32, so the range here is 0 to 255, with 255 as the
            // "no parameters" value.
            log.count_val           = count_val;
            log.lv                  = lv;
            // A boxed uint or byte fails the Int32 test and leaves ch at 0.
            if (ch != null && ch is Int32 )
                log.ch              = (int)ch;
            log.wParam              = wParam;
            // A null lParam becomes a boxed 0, so the (Int32) unboxing in PostEvent works for
            // calls that leave it out.
            log.lParam              = lParam == null ? 0 : lParam;

            if (path != null)
            {
                // Trim removes '\0' at both ends, so a caller's NUL-padded buffer such as "DEV1"
                // followed by six '\0' copies only 4 chars.
                path = path.Trim((char)0);
                char[] chars        = path.ToCharArray();
                // A path longer than 261 chars is cut; unused chars stay '\0'.
                int len             = Math.Min(chars.Length, log.path.Length);
                Array.Copy(chars, log.path, len);
            }

            if (data != null)
            {
                // Data longer than the buffer is cut; shorter data leaves zero bytes after it.
                int len             = Math.Min(data.Length, log.data.Length);
                Array.Copy(data, log.data, len);
            }

            // Filtering OUT record to save
            bool saveRecord         = true;
            // This opcode only feeds the events view. It is never written, so Log returns false
            // for it even though PostEvent shows it.
            if (opcode == (uint)Opcode.SW_LOADDEVICE_forUI)
                saveRecord = false;

            // Every other opcode that passed the filters reaches the file write here.
            if (saveRecord)
            {
                // 2 writing log entry on the file
                lock (lockObject)
                {
                    // FileMode.Open requires the file created by the constructor. If that file is
                    // gone, this line throws outside the try, the lock statement releases
                    // lockObject, and the exception leaves Log.
                    FileStream _stream = new FileStream(this.filepath, FileMode.Open);

                    if (_stream != null)
                    {
                        try
                        {
                            // The offset is the record count times the 400-byte stride; for
                            // example, the third record (row_count 2) starts at byte 800.
                            _stream.Seek(this.row_count * LogData.StructSize, SeekOrigin.Begin);
                            BinaryWriter _writer = new BinaryWriter(_stream);

                            // Both the writer and the stream are local to this call, so the file
                            // is closed again after every record.
                            log.WriteInFile(_writer);
                            // Closing the BinaryWriter also closes _stream; the later
                            // _stream.Close() repeats that, which a FileStream allows.
                            _writer.Close();
                            // The count advances only after a successful write, so if a write
                            // fails the next record goes to the same offset.
                            this.row_count++;
                            bResult = true;
                        }
                        catch
                        {
                        }

                        // Runs on both the success and the failure path, before the lock is
                        // released.
                        _stream.Close();
                    }
                }
            }

            // 3 protect the memory copy
            PostEvent( log );

            // The value reflects the file write only, not whether PostEvent produced a view line.
            return bResult;
        }

        /// <summary>
        /// Queues the clear on the application dispatcher so it runs on the UI thread. In console
        /// mode it returns without doing anything.
        /// </summary>
        public void ClearEvents()
        {
            if (eventsUI == null)
                return;

            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                eventsUI.ClearEvents();
            } ));
        }

        /// <summary>
        /// Builds one view line and its colour from a LogData and queues it for eventsUI. Opcodes
        /// without a branch return without posting anything. local_time starts as the current time,
        /// and most branches replace it with the record's timestamp or, for device events, with the
        /// device clock.
        /// </summary>
        private void PostEvent( LogData log )
        {
            string eventStr                 = String.Empty;
            DateTime local_time             = System.DateTime.Now;
            // Same value as ThemeLogEvent.SW_EVENT; it is kept by branches that set no colour.
            string sColor                   = "#FF82C3FF";

            // LOG CONNECTION success
            if (log.opcode == (uint)Shared.Opcode.SW_SYNCDEVEVENT_END)
            {
                // Connection line, stamped with the time Log captured rather than the time the UI
                // shows it.
                sColor                      = ThemeLogEvent.SW_EVENT;
                local_time                  = System.DateTime.FromFileTime(log.timestamp);
                string strSN                = string.Empty;

                // BitConverter uses the machine byte order in both directions, so on little-endian
                // hosts the four ID bytes land in the low half. SN then equals ID read as
                // unsigned; for example ID 0x80000001 gives SN 0x80000001, not a negative number.
                byte[] arrID                = BitConverter.GetBytes((Int32)log.ID);
                byte[] arr64                = new byte[8];
                Array.Copy(arrID, 0, arr64, 0, 4);
                UInt64 SN                   = BitConverter.ToUInt64(arr64, 0);

                // Only a successful connection with a nonzero serial produces text. Otherwise
                // eventStr stays empty, and the empty line is still posted below.
                if (log.ret == 0 && SN > 0)
                {
                    // Utility.CreateSNString writes the display text for SN into strSN.
                    Utility.CreateSNString(SN, ref strSN);

                    // With no path, the serial starts the line. With a path, the trimmed path
                    // starts the line and the serial goes inside the brackets after the IP.
                    if (log.path[0] == '\0')
                    {
                        // lv is unpacked lowest byte first; for example lv 0x0A01A8C0 prints as
                        // 192.168.1.10.
                        eventStr            += strSN + ": Connected (ip: " + (log.lv & 0xFF) + "." + ((log.lv >> 8) & 0xFF) + "." + ((log.lv >> 16) & 0xFF) + "." + ((log.lv >> 24) & 0xFF) + ")";
                    }
                    else
                    {
                        // new string over the whole 261-char buffer includes the '\0' padding,
                        // which Trim then removes.
                        string pathStr      = new string(log.path);
                        pathStr             = pathStr.Trim('\0');
                        eventStr            += pathStr + ": Connected (ip: " + (log.lv & 0xFF) + "." + ((log.lv >> 8) & 0xFF) + "." + ((log.lv >> 16) & 0xFF) + "." + ((log.lv >> 24) & 0xFF) + "; SN: " + strSN + ")";
                    }
                }
            }
            // manuprod final
            else if (log.opcode == (uint)Shared.Opcode.SW_MANPROD_LEDEND ||
                     log.opcode == (uint)Shared.Opcode.SW_MANPROD_UPDATEEND ||
                     log.opcode == (uint)Shared.Opcode.SW_MANPROD_STANDBYEND ||
                     log.opcode == (uint)Opcode.SW_MANPROD_FINETUNINGEND ||
                     log.opcode == (uint)Opcode.SW_MANPROD_SPEAKERSNEND ||
                     log.opcode == (uint)Shared.Opcode.SW_MANPROD_FINALIZEEND ||
                     log.opcode == (uint)Opcode.SW_MANPROD_AIRLEAKAGEEND)
            {
                // Production-step result lines, stamped with the record's own time.
                sColor = ThemeLogEvent.SW_EVENT;
                local_time = System.DateTime.FromFileTime(log.timestamp);
                string strSN = string.Empty;
                // Here the serial comes from two fields: lParam supplies the low four bytes and
                // wParam the high four. For example, lParam 0x10 and wParam 0x2 give SN
                // 0x0000000200000010. The (Int32) cast unboxes, so lParam must hold a boxed Int32.
                byte[] operationArr = BitConverter.GetBytes((Int32)log.lParam);
                byte[] succArr = BitConverter.GetBytes((Int32)log.wParam);
                byte[] arr64 = new byte[8];
                Array.Copy(operationArr, 0, arr64, 0, 4);
                Array.Copy(succArr, 0, arr64, 4, 4);
                UInt64 SN = BitConverter.ToUInt64(arr64, 0);
                // A zero serial leaves eventStr empty; unlike the connection branch, ret is not
                // checked before the text is built.
                if (SN > 0)
                {
                    // The step label is added after the serial and before the result.
                    Utility.CreateSNString(SN, ref strSN);
                    eventStr += strSN;
                    // SW_MANPROD_AIRLEAKAGEEND has no label in this chain, so its line is just the
                    // serial followed by the result.
                    if (log.opcode == (uint)Shared.Opcode.SW_MANPROD_LEDEND)
                        eventStr += ": Test LED";
                    else if (log.opcode == (uint)Shared.Opcode.SW_MANPROD_FINALIZEEND)
                        eventStr += ": Finalization";
                    else if (log.opcode == (uint)Shared.Opcode.SW_MANPROD_UPDATEEND)
                        eventStr += ": Update FW & Config";
                    else if (log.opcode == (uint)Shared.Opcode.SW_MANPROD_STANDBYEND)
                        eventStr += ": Test Standby";
                    else if (log.opcode == (uint)Opcode.SW_MANPROD_FINETUNINGEND)
                        eventStr += ": Fine Tuning";
                    else if (log.opcode == (uint)Opcode.SW_MANPROD_SPEAKERSNEND)
                        eventStr += ": Speaker SN";

                    // ret 0 prints SUCCESSFUL; any other value prints as hex with at least two
                    // digits. For example, ret 0x5 gives "ERROR 0x05" and ret 0x1A3 gives "ERROR
                    // 0x1A3".
                    if (log.ret == 0)
                        eventStr += " -> SUCCESSFUL";
                    else
                        eventStr += " -> ERROR 0x" + log.ret.ToString("X2");
                }
            }
            else if (log.opcode == (uint)Shared.Opcode.SW_OSARMUPDATE_OPENURL)
            {
                // OS update line, stamped with the record's time.
                sColor                      = ThemeLogEvent.SW_EVENT;
                local_time                  = System.DateTime.FromFileTime(log.timestamp);

                // lParam is read only as a string; any other type gives null, which adds nothing
                // to the text. Log writes 0 to the file for a string lParam, so the URL appears
                // only in the view.
                string url                  = log.lParam as string;
                eventStr = "OS Update - Double-click to open the URL again (" + url + ")";

                // The trimmed path becomes the prefix; with an empty path the line starts with ":
                // ".
                string pathStr              = new string(log.path);
                pathStr = pathStr.Trim('\0');

                eventStr = pathStr + ": " + eventStr;
            }
            // LOG power off/on device
            else if (log.opcode == (uint)Shared.Opcode.SW_STANDBYDEVICE_EVENT)
            {
                // Power state line, stamped with the record's time.
                sColor                        = ThemeLogEvent.SW_EVENT;
                local_time                    = System.DateTime.FromFileTime(log.timestamp);
                string strSN                  = String.Empty;

                // Same two-field serial as the production branch: lParam gives the low half and
                // wParam the high half.
                byte[] SN32                   = BitConverter.GetBytes((Int32)log.lParam);
                byte[] wParam                 = BitConverter.GetBytes((Int32)log.wParam);
                byte[] SN64                   = new byte[ 8 ];
                Array.Copy( SN32, 0, SN64, 0, 4);
                Array.Copy( wParam, 0, SN64, 4, 4);
                UInt64 SN                   = BitConverter.ToUInt64( SN64, 0 );

                // Only a successful record with a nonzero serial produces text; otherwise an empty
                // line is posted.
                if (log.ret == 0 && SN > 0)
                {
                    Utility.CreateSNString(SN, ref strSN);

                    // The path text, when present, replaces the serial as the device name.
                    if (log.path[0] == '\0')
                    {
                        eventStr              += strSN;
                    }
                    else
                    {
                        string pathStr        = new string(log.path);
                        pathStr               = pathStr.Trim('\0');
                        eventStr              += pathStr;
                    }

                    // ID 1 shows as Power Off; every other ID shows as Power On.
                    if (log.ID == 1) // it will be like this always
                        eventStr              += ": Power Off";
                    else
                        eventStr              += ": Power On";
                }
            }
            // LOG external connection
            else if (log.opcode == (uint)Shared.Opcode.SW_EXTERNALCONNECTION)
            {
                // External-software connection line, stamped with the record's time.
                sColor                        = ThemeLogEvent.SW_EVENT;
                local_time                    = System.DateTime.FromFileTime(log.timestamp);
                string strSN                  = String.Empty;

                // Same two-field serial: lParam gives the low half and wParam the high half.
                byte[] SN32                   = BitConverter.GetBytes( (Int32)log.lParam );
                byte[] wParam                 = BitConverter.GetBytes( (Int32)log.wParam );
                byte[] SN64                   = new byte[ 8 ];
                Array.Copy( SN32, 0, SN64, 0, 4);
                Array.Copy( wParam, 0, SN64, 4, 4);
                UInt64 SN                     = BitConverter.ToUInt64( SN64, 0 );

                // Only a successful record with a nonzero serial produces text.
                if (log.ret == 0 && SN > 0)
                {
                    Utility.CreateSNString(SN, ref strSN);

                    // The path text, when present, replaces the serial as the device name.
                    if (log.path[0] == '\0')
                    {
                        eventStr              += strSN;
                    }
                    else
                    {
                        string pathStr        = new string(log.path);
                        pathStr               = pathStr.Trim('\0');
                        eventStr              += pathStr;
                    }

                    // ID 1 means connected; every other value is shown as disconnected.
                    if (log.ID == 1) // it will be like this always
                        eventStr              += ": Connected to external software";
                    else
                        eventStr              += ": Disconnected from external software";
                }
            }
            // LOG disconnection success
            else if (log.opcode == (uint)Shared.Opcode.SW_DISCONNECTDEVICE_EVENT)
            {
                // bNoSN suppresses the text. It is set when the ID yields serial 0, or when the
                // path text contains "0000-".
                bool bNoSN                    = false;
                string strSN                  = String.Empty;

                // The colour is set before the check, so a suppressed disconnect still posts an
                // empty line in this colour.
                sColor                   = ThemeLogEvent.SW_EVENT;

                if (log.path[0] == '\0')
                {
                    // The serial is widened from ID the same way as in the connection branch.
                    byte[] arrID              = BitConverter.GetBytes((Int32)log.ID);
                    byte[] arr64              = new byte[8];
                    Array.Copy(arrID, 0, arr64, 0, 4);
                    UInt64 SN                 = BitConverter.ToUInt64(arr64, 0);

                    // CreateSNString runs even for serial 0; the bNoSN check below then throws the
                    // result away.
                    Utility.CreateSNString(SN, ref strSN);

                    if (SN == 0)
                    {
                        bNoSN                 = true;
                    }
                }
                else
                {
                    strSN                     = new string(log.path);
                    strSN                     = strSN.Trim('\0');

                    // "0000-" is searched for anywhere in the path text, not only at its start.
                    if (strSN.Contains("0000-"))
                    {
                        bNoSN                 = true;
                    }
                }

                // local_time switches to the record's time only when the line will have text.
                if (bNoSN == false)
                {
                    local_time                = System.DateTime.FromFileTime(log.timestamp);
                    eventStr                  += strSN + ": Disconnected";
                }
            }
            // LOG device sync async errors
            else if (log.opcode == (uint)Shared.Opcode.SW_DEVICEEVENT ||
                     log.opcode == (uint)Shared.Opcode.SW_DEVICEEVENT_ASYNC )
            {
                // Device log entries: the serial or the path names the device, lParam carries the
                // raw entry bytes, and the displayed time comes from the device clock as parsed by
                // DSPWrapper.
                string strSN                  = String.Empty;

                // Same rule as the other branches: an empty path means the device name comes from
                // the ID.
                if( log.path[ 0 ] == '\0' )
                {
                    byte[] arr32              = BitConverter.GetBytes((Int32)log.ID);
                    byte[] arr64              = new byte[8];
                    Array.Copy(arr32, 0, arr64, 0, 4);
                    UInt64 SN                 = BitConverter.ToUInt64(arr64, 0);
                    Utility.CreateSNString(SN, ref strSN);
                }
                else
                {
                    strSN                     = new string( log.path );
                    strSN                     = strSN.Trim('\0');
                }

                // lParam must be a byte[] of at least 8 bytes. Any other type gives null here, and
                // the length arithmetic below then fails.
                byte[] logData                = log.lParam as byte[];
                // device time
                int dt_year                   = 0;
                int dt_month                  = 0;
                NtpTimeMan pTime              = new NtpTimeMan();
                // ParseLogData_Wrapper fills dt_year, dt_month and pTime from the buffer; this
                // code uses the filled values as they come back.
                DSPWrapper.ParseLogData_Wrapper( logData, ref dt_year, ref dt_month, pTime );
                // log string
                int header_len                = 8;
                string strLog                 = String.Empty;
                byte[] data                   = new byte[logData.Length - header_len];
                Array.Copy(logData, header_len, data, 0, logData.Length - header_len);
                // log color
                bool bCriticalLog             = Utility.GetTextLogDataEntry(dt_year, dt_month, data, ref strLog);

                // The DateTime constructor throws ArgumentOutOfRangeException if pTime holds an
                // impossible date, such as month 0 or day 32.
                DateTime dt                   = new DateTime((int)pTime.year, (int)pTime.month, (int)pTime.day, (int)pTime.hour, (int)pTime.min, (int)pTime.sec, DateTimeKind.Utc);

                // The device time is taken as UTC and converted to the PC's local time zone.
                local_time                    = TimeZoneInfo.ConvertTimeFromUtc(dt, TimeZoneInfo.Local);

                // Async entries are stamped with their arrival time. The device time is kept
                // inside the "**[...]" text as day/month/two-digit year and 24-hour time, followed
                // by a tab, the device name and the entry text.
                if (log.opcode == (uint)Opcode.SW_DEVICEEVENT_ASYNC)
                {
                    DateTime sync_time        = local_time;
                    local_time                = System.DateTime.Now;

                    sColor                    = ThemeLogEvent.DEVICE_ASYNC_EVENT;

                    eventStr                  += "  **[";
                    eventStr                  += sync_time.ToString("dd/MM/yy HH:mm:ss");

                    eventStr                  += "\t";
                    // IDEntryToString receives dt_year as the wrapper filled it; its second byte
                    // picks the log family and its lowest byte the entry.
                    eventStr                  += strSN + ": " + IDEntryToString(dt_year) + " " + strLog;
                    eventStr                  += "]";
                }
                else
                {
                    // Synchronous entries keep the device time as their timestamp and carry no
                    // brackets.
                    sColor                    = ThemeLogEvent.DEVICE_EVENT;

                    eventStr                  += strSN + ": " + IDEntryToString(dt_year) + " " + strLog;
                }

                // A critical entry is shown in FAULT colour whichever branch above set the colour.
                if (bCriticalLog)
                    sColor                    = ThemeLogEvent.FAULT;
            }
            // LOG ManuProd IP target start
            else if (log.opcode == (uint)Shared.Opcode.SW_LOADDEVICE_forUI)
            {
                // The path holds '$'-separated fields, and at least three are needed; "A$B$C"
                // becomes "A: B (C)". Fields after the third are ignored, and with fewer than
                // three fields eventStr stays empty.
                sColor                      = ThemeLogEvent.SW_EVENT;
                string strIP                = new string(log.path);
                string[] tokens             = strIP.Split('$');

                if (tokens.Length > 2)
                {
                    eventStr                += tokens[0] + ": " + tokens[1] + " (" + tokens[2] + ")";
                }
            }
            else
            {
                // Any other opcode posts nothing, so only the opcodes handled above ever reach the
                // events view.
                return;
            }

            // Without a WPF Application, as in a console host, there is no dispatcher to post to.
            if (System.Windows.Application.Current == null)
                return;

            // The lambda captures local_time, eventStr and sColor. The view is updated later on
            // the UI thread at Background priority, and items at the same priority run in the
            // order they were queued.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                // eventsUI is checked again when the action runs.
                if(eventsUI != null)
                    eventsUI.NewEvent(local_time, eventStr, sColor);
            } ));
        }
        /// <summary>
        /// Colour strings in #AARRGGBB form passed to the events view. PostEvent picks one per
        /// branch, and FAULT replaces the others for critical device entries.
        /// </summary>
        public class ThemeLogEvent
        {
            // -Configuration event
            public const string SW_EVENT                              = "#FF82C3FF";

            // -Device log event
            public const string DEVICE_EVENT                          = "#FFDCDCDC";

            // -Device async log event
            public const string DEVICE_ASYNC_EVENT                    = "#FFADADAD";

            // -Device critical event, it's a critical log
            public const string FAULT                                 = "#FFFF5151";
        }

        /// <summary>
        /// Sends a line to the debug view only when the admin settings are loaded and the view
        /// exists and is visible; otherwise the string is dropped, not buffered. The update runs
        /// later on the dispatcher, and the flag is inverted, so UpdateUI gets true for calls not
        /// marked as coming from the logging path.
        /// </summary>
        public void OutDebugString( string str, bool bFromLOGFunct = false )
        {
            // Without admin settings, or before they are loaded, no debug output is shown.
            AdminSettingsManager admin = AdminSettingsManager.Instance;
            if (admin == null)
                return;
            if (!admin.IsLoaded)
                return;

            // In console mode debuglogUI is null, so the method returns before touching
            // Application.Current.
            if (debuglogUI == null)
                return;
            if (!debuglogUI.IsVisible)
                return;

            // it is possible to lose 1st string when update debug log before load SWAdminSettings data
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                // The same conditions are checked again inside the queued action, because they can
                // change before it runs.
                if (admin != null && admin.IsLoaded && debuglogUI != null)
                {
                    debuglogUI.UpdateUI(str, !bFromLOGFunct);
                }
            }));
        }
        /// <summary>
        /// Appends one text line per record to strlist, keeping lines already there, and returns
        /// the record count. The count is the file length divided by StructSize with the remainder
        /// dropped; a 1000-byte file gives 2 records. An exception from opening the file reaches
        /// the caller.
        /// </summary>
        public int ParseLogFile( string filename, List<string> strlist )
        {
            long numrow                     = 0;
            FileStream _stream              = new FileStream( filename, FileMode.Open, FileAccess.Read );
            if (_stream != null)
            {
                BinaryReader _reader        = new BinaryReader( _stream );
                // Integer division: a partial record at the end of the file is not counted.
                numrow                      = (long)_stream.Length / LogData.StructSize;

                for (int i = 0; i < numrow; i++)
                {
                    // A new LogData per record gives fresh buffers of the sizes ReadFromFile
                    // expects.
                    LogData log             = new LogData();
                    log.ReadFromFile(_reader);

                    string strSt            = string.Empty;
                    // A record that fails to format adds whatever text was built before the
                    // failure, possibly an empty string.
                    DataLogToString(log, ref strSt);
                    strlist.Add(strSt);
                }

                // Closing the reader also closes the stream; the second Close repeats that.
                _reader.Close();
                _stream.Close();
            }

            // The long count is narrowed to int for the caller.
            return (int)numrow;
        }

        #endregion

        #region [private functions]
        /// <summary>
        /// Builds one tab-separated line per record: the time with milliseconds, the opcode name
        /// right-aligned in 50 columns with its hex value, the device ID, the return code, an
        /// optional parameter block and an optional path. Any exception stops the formatting and
        /// keeps the text built so far.
        /// </summary>
        private void DataLogToString( LogData log, ref string stringa )
        {
            stringa                         = string.Empty;

            try
            {
                // FromFileTime throws for a negative timestamp; the catch then leaves stringa
                // empty.
                DateTime date               = DateTime.FromFileTime(log.timestamp);
                stringa                     = date.ToString("dd/MM/yyyy HH:mm:ss.fff");

                // "{0,50}" pads on the left to 50 chars. An unknown opcode gives " ", so it shows
                // as blanks followed by its hex value.
                stringa                     += "\tOPCODE = " + String.Format( "{0,50}", OpcodeToString( log.opcode ) );
                // X4 prints at least four hex digits; opcode 0x3A shows as [0x003A], and values
                // above 0xFFFF print all their digits.
                stringa                     += " [0x" + log.opcode.ToString("X4") + "]";
                // The ID is printed as eight hex digits, so ID 5 shows as 0x00000005.
                stringa                     += "\tDevID = 0x" + log.ID.ToString( "X8" );
                stringa                     += "\tMsgRet = 0x" + log.ret.ToString("X4");

                // 0xFF, the default in Log, means no parameters were given. 0 shows the parameter
                // block without a count.
                if( log.count_val != 0xFF )
                {
                    if (log.count_val != 0)
                        stringa             += "\tcount = " + log.count_val.ToString();
                    int temp                = 0;
                    // After ReadFromFile lParam is always a boxed Int32, so this reads the stored
                    // value.
                    if (log.lParam is Int32 || log.lParam is UInt32)
                        temp                = Convert.ToInt32( log.lParam );
                    // lv uses two hex digits and the others four, each widening as needed; for
                    // example lv 5, ch 1, wParam 0x20 and lParam 0 print
                    // {0x05,0x0001,0x0020,0x0000}.
                    stringa                 += "\tParams = {0x" + log.lv.ToString("X2") + ",0x" + log.ch.ToString("X4") + ",0x" + log.wParam.ToString("X4") + ",0x" + temp.ToString("X4") + "}";
                }

                // Both of the first two chars must be non-NUL, so a one-character path is not
                // printed.
                if( log.path[ 0 ] != '\0' && log.path[ 1 ] != '\0' )
                {
                    string pathStr          = new string( log.path );
                    pathStr                 = pathStr.Trim( '\0' );
                    stringa                 += "\tPath = " + pathStr;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Splits id into a type in bits 8 to 15 and an entry number in bits 0 to 7; for example
        /// 0x0105 gives type_id 0x0100 and id 0x05. It returns the name of the matching constant in
        /// the family chosen by type_id, or an empty string. Bits above 15 are ignored.
        /// </summary>
        public static string IDEntryToString( int id )
        {
            // device log
            int type_id             = 0;

            type_id                 = id & 0xFF00;
            id                      &= 0xFF;

            // device log
            if (type_id == DevLogOpcode.LOGTYPE_DEVLOG || type_id == DevLogOpcode.LOGTYPE_DEVICEEVENT)
            {
                // Because id is masked to its low byte, only constants from 0 to 255 can match.
                // The checks run top to bottom and the first match wins.
                if( id == DevLogOpcode.TIMER_START )
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.TIMER_START);
                if( id == DevLogOpcode.FACTORY_DEF)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.FACTORY_DEF);
                if( id == DevLogOpcode.PRESET_RESET)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.PRESET_RESET);
                if( id == DevLogOpcode.TS_UPDATED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.TS_UPDATED);
                if( id == DevLogOpcode.FACTORY_DEF_AUTO)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.FACTORY_DEF_AUTO);
                if( id == DevLogOpcode.IP_CHANGED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.IP_CHANGED);
                if( id == DevLogOpcode.IP_ASSIGNED_BY_DHCP)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.IP_ASSIGNED_BY_DHCP);
                if( id == DevLogOpcode.FINALIZED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.FINALIZED);
                if( id == DevLogOpcode.PRESET_SAVED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.PRESET_SAVED);
                if( id == DevLogOpcode.PRESET_LOADED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.PRESET_LOADED);
                if( id == DevLogOpcode.DSP_START)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_START);
                if( id == DevLogOpcode.AUTOFINALIZE)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.AUTOFINALIZE);
                if( id == DevLogOpcode.SW_CONNECTED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.SW_CONNECTED);

                // The checks are not in numeric order. A new entry can go anywhere in the chain,
                // but if it shares a value with an earlier check, the earlier name is returned.
                if( id == DevLogOpcode.SW_DISCONNECTED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.SW_DISCONNECTED);

                if (id == DevLogOpcode.EXT_CONNECTED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.EXT_CONNECTED);
                if (id == DevLogOpcode.EXT_DISCONNECTED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.EXT_DISCONNECTED);

                if( id == DevLogOpcode.IP_SWTCP_RESTART)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.IP_SWTCP_RESTART);
                if( id == DevLogOpcode.DSP_START_ERR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_START_ERR);
                if( id == DevLogOpcode.EXCEPTION)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.EXCEPTION);
                if( id == DevLogOpcode.ACK_NOT_OK )
                    return MemberInfoGetting.GetMemberName( () => DevLogOpcode.ACK_NOT_OK );
                if( id == DevLogOpcode.WDT_EXPIRED )
                    return MemberInfoGetting.GetMemberName( () => DevLogOpcode.WDT_EXPIRED );

                if (id == DevLogOpcode.BT_UART_RX)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.BT_UART_RX);
                if (id == DevLogOpcode.BT_UART_TX)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.BT_UART_TX);

                if (id == DevLogOpcode.POWERON)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.POWERON);

                if (id == DevLogOpcode.MCU_START)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.MCU_START);

                // Suffixed constants are compared like any other; each needs a value of its own
                // for its name to be reachable.
                if (id == DevLogOpcode.DSP_START_R549)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_START_R549);
                if (id == DevLogOpcode.DSP_START_ERR_R549)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_START_ERR_R549);

                if (id == DevLogOpcode.ACK_EVALIR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.ACK_EVALIR);

                if (id == DevLogOpcode.IP_AUTO_ASSIGNED)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.IP_AUTO_ASSIGNED);

                if (id == DevLogOpcode.STANDBY)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.STANDBY);
                if (id == DevLogOpcode.FAN_STATUS)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.FAN_STATUS);
                if (id == DevLogOpcode.RUNNING)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.RUNNING);
                if (id == DevLogOpcode.POWER_STATUS)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.POWER_STATUS);
                if (id == DevLogOpcode.DANTE_STATUS)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DANTE_STATUS);
                if (id == DevLogOpcode.AMP_STATUS)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.AMP_STATUS);

                if (id == DevLogOpcode.DSP_START_ERR_R824)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_START_ERR_R824);

                if (id == DevLogOpcode.POWERON_R854)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.POWERON_R854);
                if (id == DevLogOpcode.MCU_START_R854)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.MCU_START_R854);
                if (id == DevLogOpcode.DSP_START_R854)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_START_R854);
                if (id == DevLogOpcode.DSP_START_ERR_R854)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_START_ERR_R854);

                if (id == DevLogOpcode.SET_AUDIODATA)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.SET_AUDIODATA);

                // Like every check here, this one compares the low-byte entry number only, not the
                // type.
                if (id == DevLogOpcode.MEMORY_STATUS)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.MEMORY_STATUS);

                if (id == DevLogOpcode.SWITCH_FW)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.SWITCH_FW);
                if (id == DevLogOpcode.AUTOTEST_FLASH_REP)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.AUTOTEST_FLASH_REP);
                if (id == DevLogOpcode.MCU_RESUME)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.MCU_RESUME);

                if (id == DevLogOpcode.REQ_DHCPADDR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.REQ_DHCPADDR);

                if (id == DevLogOpcode.RESET_STATS)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.RESET_STATS);

                if (id == DevLogOpcode.FLASH_EDIT)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.FLASH_EDIT);

                if (id == DevLogOpcode.TEMP_STATUS)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.TEMP_STATUS);

                if (id == DevLogOpcode.CODEC_ERROR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.CODEC_ERROR);
                if (id == DevLogOpcode.ADC_ERROR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.ADC_ERROR);
                if (id == DevLogOpcode.DAC_ERROR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DAC_ERROR);

                if (id == DevLogOpcode.DSP_RUN_ERR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.DSP_RUN_ERR);

                if (id == DevLogOpcode.SW_EXTINFO)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.SW_EXTINFO);

                if (id == DevLogOpcode.FWDATA_RECOVERY)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.FWDATA_RECOVERY);

                // Last device-family check; an unmatched entry falls through to the empty result.
                if (id == DevLogOpcode.CLOCK_ERROR)
                    return MemberInfoGetting.GetMemberName(() => DevLogOpcode.CLOCK_ERROR);
            }
            // software log
            else if (type_id == DevLogOpcode.LOGTYPE_SWLOG)
            {
                // Software entries are matched on the low byte of their Opcode value, so two
                // Opcode values with the same low byte would produce the same name here.
                if (id == ((int)Opcode.SW_SYNCDEVEVENT_END & 0xFF))
                    return MemberInfoGetting.GetMemberName(() => Opcode.SW_SYNCDEVEVENT_END);
                if (id == ((int)Opcode.SW_AMPLIFIERCHANGING & 0xFF))
                    return MemberInfoGetting.GetMemberName(() => Opcode.SW_AMPLIFIERCHANGING);
                if (id == ((int)Opcode.SW_UPDATEFW_START & 0xFF))
                    return MemberInfoGetting.GetMemberName(() => Opcode.SW_UPDATEFW_START);
            }

            // No match, or a type outside the families above, returns an empty string, which
            // PostEvent places before the entry text.
            return String.Empty;
        }
        /// <summary>
        /// Maps a logged opcode to the name of the constant it equals by testing each known value
        /// in turn. The first match wins, and an unknown value gives " " (a single space) for
        /// DataLogToString's padded column.
        /// </summary>
        private string OpcodeToString(uint id)
        {
            // DevOpcode values in this first group are compared exactly as logged, with no offset
            // added.
            if (id == DevOpcode.AMPLI_ACK_AVAILABLE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.AMPLI_ACK_AVAILABLE ); }
            if (id == DevOpcode.AMPLI_GET_AVAILABLE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.AMPLI_GET_AVAILABLE ); }
            if (id == DevOpcode.BROADCAST_ACK_ETHINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.BROADCAST_ACK_ETHINFO ); }
            if (id == DevOpcode.BROADCAST_ACK_WHOISTHERE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.BROADCAST_ACK_WHOISTHERE ); }
            if (id == DevOpcode.BROADCAST_SEND_WHOISTHERE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.BROADCAST_SEND_WHOISTHERE ); }
            if (id == DevOpcode.BROADCAST_SET_ETHINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.BROADCAST_SET_ETHINFO ); }
            if (id == DevOpcode.DEVICE_ACK_BOARDCURRSTATUS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_BOARDCURRSTATUS ); }
            if (id == DevOpcode.DEVICE_ACK_BOARDGAIN) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_BOARDGAIN ); }
            if (id == DevOpcode.DEVICE_ACK_DSPREADY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_DSPREADY ); }
            // Records with this opcode are also dropped by Log under Low verbosity, so they appear
            // in files only at High verbosity.
            if (id == DevOpcode.DEVICE_GET_LOGENTRY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_LOGENTRY ); }
            if (id == DevOpcode.DEVINFO_ACK_ADVBOARDINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_ADVBOARDINFO ); }
            if (id == DevOpcode.DEVINFO_ACK_AUDIODATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_AUDIODATA ); }
            if (id == DevOpcode.DEVINFO_ACK_BOARDINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_BOARDINFO ); }
            if (id == DevOpcode.DEVINFO_ACK_FWINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_FWINFO ); }
            if (id == DevOpcode.DEVINFO_ACK_IDNAME) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_IDNAME ); }
            if (id == DevOpcode.DEVINFO_ACK_IOINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_IOINFO ); }
            if (id == DevOpcode.DEVINFO_GET_ADVBOARDINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_ADVBOARDINFO ); }
            if (id == DevOpcode.DEVINFO_GET_AUDIODATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_AUDIODATA ); }
            if (id == DevOpcode.DEVINFO_GET_BOARDINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_BOARDINFO ); }
            if (id == DevOpcode.DEVINFO_GET_FWINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_FWINFO ); }
            if (id == DevOpcode.DEVINFO_GET_IDNAME) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_IDNAME ); }
            if (id == DevOpcode.DEVINFO_GET_IOINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_IOINFO ); }
            if (id == DevOpcode.DEVINFO_SET_ADVBOARDINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_SET_ADVBOARDINFO ); }
            if (id == DevOpcode.DEVINFO_SET_AUDIODATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_SET_AUDIODATA ); }
            if (id == DevOpcode.DEVINFO_SET_BOARDINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_SET_BOARDINFO ); }
            if (id == DevOpcode.DEVINFO_SET_IOINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_SET_IOINFO ); }
            if (id == DevOpcode.DISPLAY_SEND_FREEZE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DISPLAY_SEND_FREEZE ); }
            if (id == DevOpcode.GENERATE_PININ_SETDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GENERATE_PININ_SETDATA ); }
            if (id == DevOpcode.GENERATE_PINOUT_SETDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GENERATE_PINOUT_SETDATA ); }
            if (id == DevOpcode.GENERATE_PINIO_SETDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GENERATE_PINIO_SETDATA ); }
            if (id == DevOpcode.GROUP_ACK_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_ACK_DATA ); }
            if (id == DevOpcode.GROUP_ACK_DEVLIST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_ACK_DEVLIST ); }
            if (id == DevOpcode.GROUP_GET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_GET_DATA ); }
            if (id == DevOpcode.GROUP_GET_DEVLIST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_GET_DEVLIST ); }
            if (id == DevOpcode.GROUP_SET_DEVLIST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_SET_DEVLIST ); }
            if (id == DevOpcode.GROUP_SET_LABEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_SET_LABEL ); }
            if (id == DevOpcode.IDENT_ACK_ANCPATH) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_ACK_ANCPATH ); }
            if (id == DevOpcode.IDENT_ACK_IR) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_ACK_IR ); }
            if (id == DevOpcode.IDENT_ACK_IRWARNING) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_ACK_IRWARNING ); }
            if (id == DevOpcode.IDENT_GET_ANCPATH) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_GET_ANCPATH ); }
            if (id == DevOpcode.IDENT_GET_IR) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_GET_IR ); }
            if (id == DevOpcode.IDENT_SEND_AEQSTART) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_SEND_AEQSTART ); }
            if (id == DevOpcode.IDENT_SEND_NMPATH_DLY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_SEND_NMPATH_DLY ); }
            if (id == DevOpcode.IDENT_SET_ANCPATH) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_SET_ANCPATH ); }
            if (id == DevOpcode.INMOD_ACK_CONF) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_ACK_CONF ); }
            if (id == DevOpcode.INMOD_ACK_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_ACK_DATA ); }
            if (id == DevOpcode.INMOD_GET_CONF) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_GET_CONF ); }
            if (id == DevOpcode.INMOD_GET_DATA) { return MemberInfoGetting.GetMemberName(() => DevOpcode.INMOD_GET_DATA); }
            if (id == DevOpcode.INMOD_SET_ANC) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_ANC ); }
            if (id == DevOpcode.INMOD_SET_CONFIG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_CONFIG ); }
            if (id == DevOpcode.INMOD_SET_ENABLEANDCONFIG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_ENABLEANDCONFIG ); }
            if (id == DevOpcode.INMOD_SET_EQ) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_EQ ); }
            if (id == DevOpcode.INMOD_SET_EQMULTI) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_EQMULTI ); }
            if (id == DevOpcode.INMOD_SET_GAINDELAY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_GAINDELAY ); }
            if (id == DevOpcode.INMOD_SET_IIRFILTER) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_IIRFILTER ); }
            if (id == DevOpcode.INMOD_SET_NMASKING) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_NMASKING ); }
            if (id == DevOpcode.INMOD_SET_VBASS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_VBASS ); }
            if (id == DevOpcode.LICENCE_ACK_ARRAY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LICENCE_ACK_ARRAY ); }
            if (id == DevOpcode.LICENCE_GET_ARRAY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LICENCE_GET_ARRAY ); }
            if (id == DevOpcode.LICENCE_SEND_ARRAY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LICENCE_SEND_ARRAY ); }
            if (id == DevOpcode.LIVEMEM_ACK_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LIVEMEM_ACK_DATA ); }
            if (id == DevOpcode.LIVEMEM_GET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LIVEMEM_GET_DATA ); }
            if (id == DevOpcode.LIVEMEM_SEND_CLEAR) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LIVEMEM_SEND_CLEAR ); }
            if (id == DevOpcode.LIVEMEM_SEND_COPY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LIVEMEM_SEND_COPY ); }
            if (id == DevOpcode.LIVEMEM_SET_CURRENT) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LIVEMEM_SET_CURRENT ); }
            if (id == DevOpcode.LIVEMEM_SET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.LIVEMEM_SET_DATA ); }
            if (id == DevOpcode.MISC_ACK_ETHINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_ACK_ETHINFO ); }
            if (id == DevOpcode.MISC_ACK_LIVEMASTERGAIN) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_ACK_LIVEMASTERGAIN ); }
            if (id == DevOpcode.MISC_GET_ETHINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_GET_ETHINFO ); }
            if (id == DevOpcode.MISC_GET_REALTIMEINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_GET_REALTIMEINFO ); }
            if (id == DevOpcode.MISC_QUEST_FACTORYRESET) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_QUEST_FACTORYRESET ); }
            if (id == DevOpcode.MISC_RCVD_ACKERR_ASYNC) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKERR_ASYNC ); }
            if (id == DevOpcode.MISC_RCVD_ACKOK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKOK ); }
            // This opcode is also one of the two DevOpcode values that Log drops under Low
            // verbosity.
            if (id == DevOpcode.MISC_SEND_CURRPAGE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_CURRPAGE ); }
            if (id == DevOpcode.MISC_SEND_FACTORYRESET) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_FACTORYRESET ); }
            if (id == DevOpcode.MISC_SEND_FINALIZE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_FINALIZE ); }
            if (id == DevOpcode.MISC_SEND_INITSYNC) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_INITSYNC ); }
            if (id == DevOpcode.MISC_SEND_STARTIDENTIFY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_STARTIDENTIFY ); }
            if (id == DevOpcode.MISC_SEND_STARTSTREAMING) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_STARTSTREAMING ); }
            if (id == DevOpcode.MISC_SEND_STOPIDENTIFY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_STOPIDENTIFY ); }
            if (id == DevOpcode.MISC_SEND_STOPSTREAMING) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_STOPSTREAMING ); }
            if (id == DevOpcode.MISC_SET_ASYNCMSG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SET_ASYNCMSG ); }
            if (id == DevOpcode.MISC_SET_BOARDID) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SET_BOARDID ); }
            if (id == DevOpcode.MISC_SET_FWMODE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SET_FWMODE ); }
            if (id == DevOpcode.MISC_SET_LIVEMASTERGAIN) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SET_LIVEMASTERGAIN ); }
            if (id == DevOpcode.OUTMOD_ACK_CONF) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_ACK_CONF ); }
            if (id == DevOpcode.OUTMOD_ACK_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_ACK_DATA ); }

            // IOMOD entries are interleaved with OUTMOD ones. The order matters only when two
            // constants share a value, in which case the earlier check decides the name.
            if (id == DevOpcode.IOMOD_ACK_FIRCUSTOM) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_ACK_FIRCUSTOM); }

            if (id == DevOpcode.OUTMOD_ACK_SPKBLOCK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_ACK_SPKBLOCK ); }

            if (id == DevOpcode.IOMOD_ACK_PERCEPTBLK) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_ACK_PERCEPTBLK); }

            if (id == DevOpcode.OUTMOD_GET_CONF) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_GET_CONF ); }
            if (id == DevOpcode.OUTMOD_GET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_GET_DATA ); }

            if (id == DevOpcode.IOMOD_GET_FIRCUSTOM) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_GET_FIRCUSTOM); }

            if (id == DevOpcode.OUTMOD_SET_COMPRESSOR) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_COMPRESSOR ); }

            if (id == DevOpcode.IOMOD_SET_PERCEPTBLK) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_SET_PERCEPTBLK); }

            if (id == DevOpcode.IOMOD_GET_PERCEPTBLK) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_GET_PERCEPTBLK); }

            if (id == DevOpcode.OUTMOD_SET_CONFIG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_CONFIG ); }
            if (id == DevOpcode.OUTMOD_SET_ENABLE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_ENABLE ); }
            // IOMOD_SET_EQMULTI is checked here as a DevOpcode and again later as an Opcode; if
            // the two carried the same number, this earlier check would decide the text.
            if (id == DevOpcode.IOMOD_SET_EQ) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IOMOD_SET_EQ ); }
            if (id == DevOpcode.OUTMOD_SET_EQDYNAMIC) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_EQDYNAMIC ); }
            if (id == DevOpcode.IOMOD_SET_EQMULTI) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IOMOD_SET_EQMULTI ); }

            if (id == DevOpcode.IOMOD_SET_EQCUSTOM) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_SET_EQCUSTOM); }
            if (id == DevOpcode.IOMOD_ACK_EQCUSTOM) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_ACK_EQCUSTOM); }

            if (id == DevOpcode.IOMOD_SET_FIRCUSTOM) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_SET_FIRCUSTOM); }

            if (id == DevOpcode.IOMOD_SET_FIRFILTER) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_SET_FIRFILTER); }

            if (id == DevOpcode.IOMOD_GET_FIRFILTER) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_GET_FIRFILTER); }
            if (id == DevOpcode.IOMOD_ACK_FIRFILTER) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_ACK_FIRFILTER); }

            if (id == DevOpcode.OUTMOD_SET_GAINDELAY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_GAINDELAY ); }
            if (id == DevOpcode.OUTMOD_SET_LIMITER) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_LIMITER ); }
            if (id == DevOpcode.OUTMOD_SET_LIMITERMULTI) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_LIMITERMULTI ); }
            if (id == DevOpcode.OUTMOD_SET_PHASEINV) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_PHASEINV ); }
            if (id == DevOpcode.OUTMOD_SET_XOVER) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_XOVER ); }
            if (id == DevOpcode.PININ_ACK_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PININ_ACK_DATA ); }
            if (id == DevOpcode.PININ_GET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PININ_GET_DATA ); }
            if (id == DevOpcode.PININ_SET_CODECDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PININ_SET_CODECDATA ); }
            if (id == DevOpcode.PININ_SET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PININ_SET_DATA ); }
            if (id == DevOpcode.PININ_SET_LABEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PININ_SET_LABEL ); }
            if (id == DevOpcode.PINOUT_ACK_AMPLICONFIG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_ACK_AMPLICONFIG ); }
            if (id == DevOpcode.PINOUT_ACK_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_ACK_DATA ); }
            if (id == DevOpcode.PINOUT_GET_AMPLICONFIG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_GET_AMPLICONFIG ); }
            if (id == DevOpcode.PINOUT_GET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_GET_DATA ); }
            if (id == DevOpcode.PINOUT_SET_AMPLICONFIG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_SET_AMPLICONFIG ); }
            if (id == DevOpcode.PINOUT_SET_CODECDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_SET_CODECDATA ); }
            if (id == DevOpcode.PINOUT_SET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_SET_DATA ); }
            if (id == DevOpcode.PINOUT_SET_LABEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_SET_LABEL ); }
            if (id == DevOpcode.PINOUT_SET_LIMITERHW) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_SET_LIMITERHW ); }
            if (id == DevOpcode.PRESET_ACK_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_ACK_DATA ); }
            if (id == DevOpcode.PRESET_GET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_GET_DATA ); }
            if (id == DevOpcode.PRESET_SEND_CLEAR) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_SEND_CLEAR ); }
            if (id == DevOpcode.PRESET_SEND_LOAD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_SEND_LOAD ); }
            if (id == DevOpcode.PRESET_SEND_SAVE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_SEND_SAVE ); }
            if (id == DevOpcode.PRESET_SEND_SWAP) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_SEND_SWAP ); }
            if (id == DevOpcode.PRESET_SET_DATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_SET_DATA ); }
            if (id == DevOpcode.SECONDARY_MSG_ACK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECONDARY_MSG_ACK ); }
            if (id == DevOpcode.SECONDARY_MSG_SET) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECONDARY_MSG_SET ); }
            if (id == DevOpcode.SECURITY_ACK_BLUETOOTH) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_ACK_BLUETOOTH ); }
            if (id == DevOpcode.SECURITY_ACK_LCDPASSWORD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_ACK_LCDPASSWORD ); }
            if (id == DevOpcode.SECURITY_ACK_PASSWORD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_ACK_PASSWORD ); }
            if (id == DevOpcode.SECURITY_GET_LCDPASSWORD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_GET_LCDPASSWORD ); }
            if (id == DevOpcode.SECURITY_GET_LOCKBLOCK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_GET_LOCKBLOCK ); }
            if (id == DevOpcode.SECURITY_GET_LOCKFUNCT) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_GET_LOCKFUNCT ); }
            if (id == DevOpcode.SECURITY_GET_PASSWORD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_GET_PASSWORD ); }
            if (id == DevOpcode.SECURITY_SEND_LCDPASSWORD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_SEND_LCDPASSWORD ); }
            if (id == DevOpcode.SECURITY_SEND_LOCKBLOCK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_SEND_LOCKBLOCK ); }
            if (id == DevOpcode.SECURITY_SEND_LOCKFUNCT) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_SEND_LOCKFUNCT ); }
            if (id == DevOpcode.SECURITY_SEND_PASSWORD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_SEND_PASSWORD ); }
            if (id == DevOpcode.SOURCE_ACK_PARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SOURCE_ACK_PARAMS ); }

            // Entries added out of group order still work, because every check runs until one
            // matches.
            if (id == DevOpcode.INMOD_GET_NMRTCURVE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_GET_NMRTCURVE ); }

            if (id == DevOpcode.IOMOD_GET_EQ) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_GET_EQ); }

            if (id == DevOpcode.GROUP_SET_GAINDELAY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_SET_GAINDELAY ); }
            if (id == DevOpcode.GROUP_SET_PEQ) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_SET_PEQ ); }
            if (id == DevOpcode.INMOD_SET_MIXERXOMAP) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_MIXERXOMAP ); }
            if (id == DevOpcode.INMOD_GET_MIXERXOMAP) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_GET_MIXERXOMAP ); }
            if (id == DevOpcode.ZONE_ACK_IDLIST) { return MemberInfoGetting.GetMemberName(() => DevOpcode.ZONE_ACK_IDLIST); }
            if (id == DevOpcode.ZONE_ACK_PARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.ZONE_ACK_PARAMS ); }
            if (id == DevOpcode.MISC_GET_STREAMINGST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_GET_STREAMINGST ); }
            if (id == DevOpcode.EXTSERVER_GET_CHANGETAB) { return MemberInfoGetting.GetMemberName( () => DevOpcode.EXTSERVER_GET_CHANGETAB ); }
            if (id == DevOpcode.DEVICE_SET_RESETSTATISTICS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_RESETSTATISTICS ); }
            if (id == DevOpcode.GROUP_SET_ENABLE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.GROUP_SET_ENABLE ); }
            if (id == DevOpcode.DEVICE_ACK_LOGENTRY) { return MemberInfoGetting.GetMemberName(() => DevOpcode.DEVICE_ACK_LOGENTRY); }
            if (id == DevOpcode.DEVICE_ACK_REPORTTEST) { return MemberInfoGetting.GetMemberName(() => DevOpcode.DEVICE_ACK_REPORTTEST); }

            if (id == DevOpcode.EXTSERVER_ACK_CHANGETAB) { return MemberInfoGetting.GetMemberName( () => DevOpcode.EXTSERVER_ACK_CHANGETAB ); }
            if (id == DevOpcode.IDENT_ACK_NMPATH_DLY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_ACK_NMPATH_DLY ); }
            if (id == DevOpcode.IDENT_ACK_SETANCPATH) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_ACK_SETANCPATH ); }
            if (id == DevOpcode.IDENT_GET_NMPATH_DLY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_GET_NMPATH_DLY ); }
            if (id == DevOpcode.IDENT_SEND_NMSTART) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_SEND_NMSTART ); }
            if (id == DevOpcode.INMOD_ACK_MIXERXOMAP) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_ACK_MIXERXOMAP ); }
            if (id == DevOpcode.INMOD_ACK_NMRTCURVE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_ACK_NMRTCURVE ); }

            if (id == DevOpcode.IOMOD_ACK_EQ) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_ACK_EQ); }

            if (id == DevOpcode.MISC_ACK_REALTIMEAMPLI) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_ACK_REALTIMEAMPLI ); }
            if (id == DevOpcode.MISC_ACK_REALTIMECPU) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_ACK_REALTIMECPU ); }
            if (id == DevOpcode.MISC_ACK_REALTIMEVU) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_ACK_REALTIMEVU ); }
            if (id == DevOpcode.MISC_ACK_STREAMINGST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_ACK_STREAMINGST ); }
            if (id == DevOpcode.MISC_RCVD_ACKBUSY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKBUSY ); }
            if (id == DevOpcode.MISC_RCVD_ACKDATAINVALID) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKDATAINVALID ); }
            if (id == DevOpcode.MISC_RCVD_ACKERR) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKERR ); }
            if (id == DevOpcode.MISC_RCVD_ACKOVERLOAD) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKOVERLOAD ); }
            if (id == DevOpcode.MISC_RCVD_ACKTIMEOUT) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKTIMEOUT ); }
            if (id == DevOpcode.MISC_RCVD_ACKWARNSTREAM) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_RCVD_ACKWARNSTREAM ); }
            if (id == DevOpcode.MISC_SEND_ACKOK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_ACKOK ); }
            if (id == DevOpcode.MISC_SEND_RECORDFW) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_RECORDFW ); }
            if (id == DevOpcode.SECURITY_ACK_LOCKBLOCK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_ACK_LOCKBLOCK ); }
            if (id == DevOpcode.SECURITY_ACK_LOCKFUNCT) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_ACK_LOCKFUNCT ); }
            if (id == DevOpcode.MISC_ACK_MEMLOCKED) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_ACK_MEMLOCKED ); }
            if (id == DevOpcode.PRESET_ACK_COMPWARNING) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_ACK_COMPWARNING ); }
            // From here on, the logged value is the DevOpcode value plus 0xA000, and the returned
            // name is that of the bare constant. A constant equal to 0x10, for example, matches a
            // logged 0xA010.
            if (id == 0xA000 + DevOpcode.DEVICE_GET_BOARDCURRSTATUS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_BOARDCURRSTATUS ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_BOARDGAIN) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_BOARDGAIN ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_DSPREADY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_DSPREADY ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_BOARDGAIN) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_BOARDGAIN ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_FANSPEED) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_FANSPEED ); }
            if (id == 0xA000 + DevOpcode.DEVINFO_GET_INREFLVL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_INREFLVL ); }
            if (id == 0xA000 + DevOpcode.DEVINFO_GET_OUTREFLVL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_GET_OUTREFLVL ); }
            if (id == 0xA000 + DevOpcode.INMOD_SET_RACE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_RACE ); }
            if (id == 0xA000 + DevOpcode.INMOD_SET_SPATIALIZER) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_SPATIALIZER ); }
            if (id == 0xA000 + DevOpcode.INMOD_SET_UPMIXER) { return MemberInfoGetting.GetMemberName( () => DevOpcode.INMOD_SET_UPMIXER ); }

            if (id == 0xA000 + DevOpcode.IOMOD_SET_BYPASSALL) { return MemberInfoGetting.GetMemberName(() => DevOpcode.IOMOD_SET_BYPASSALL); }

            if (id == 0xA000 + DevOpcode.MISC_GET_LIVEMASTERGAIN) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_GET_LIVEMASTERGAIN ); }
            if (id == 0xA000 + DevOpcode.MISC_SEND_BTRECORDFW) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_BTRECORDFW ); }
            if (id == 0xA000 + DevOpcode.MISC_SEND_CLEARPRESETS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_CLEARPRESETS ); }
            if (id == 0xA000 + DevOpcode.MISC_SEND_POWERMANAGER) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_POWERMANAGER ); }
            if (id == 0xA000 + DevOpcode.OUTMOD_GET_SPKBLOCK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_GET_SPKBLOCK ); }
            if (id == 0xA000 + DevOpcode.OUTMOD_SET_LIMITER_BYPASS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_LIMITER_BYPASS ); }

            if (id == 0xA000 + DevOpcode.OUTMOD_SET_SPKBLOCK) { return MemberInfoGetting.GetMemberName( () => DevOpcode.OUTMOD_SET_SPKBLOCK ); }
            
            if (id == 0xA000 + DevOpcode.PRESET_SEND_COPY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESET_SEND_COPY ); }
            if (id == 0xA000 + DevOpcode.SECURITY_GET_BLUETOOTH) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_GET_BLUETOOTH ); }
            if (id == 0xA000 + DevOpcode.SECURITY_SEND_BLUETOOTH) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SECURITY_SEND_BLUETOOTH ); }
            if (id == 0xA000 + DevOpcode.EXTSERVER_GET_OUTMODDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.EXTSERVER_GET_OUTMODDATA ); }
            if (id == 0xA000 + DevOpcode.SOURCE_GET_PARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SOURCE_GET_PARAMS ); }
            if (id == 0xA000 + DevOpcode.SOURCE_GET_SELSOURCE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SOURCE_GET_SELSOURCE ); }
            // SOURCE_SET_LIVEPARAMS also has an Opcode check further down; a logged value matching
            // both gets the name from this one.
            if (id == 0xA000 + DevOpcode.SOURCE_SET_LIVEPARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SOURCE_SET_LIVEPARAMS ); }
            if (id == 0xA000 + DevOpcode.SOURCE_SET_PARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SOURCE_SET_PARAMS ); }
            if (id == 0xA000 + DevOpcode.ZONE_GET_IDLIST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.ZONE_GET_IDLIST ); }
            if (id == 0xA000 + DevOpcode.ZONE_GET_PARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.ZONE_GET_PARAMS ); }
            if (id == 0xA000 + DevOpcode.ZONE_SEND_REMOVEALL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.ZONE_SEND_REMOVEALL ); }
            if (id == 0xA000 + DevOpcode.ZONE_SET_PARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.ZONE_SET_PARAMS ); }
            if (id == 0xA000 + DevOpcode.ZONE_SET_EQ) { return MemberInfoGetting.GetMemberName(() => DevOpcode.ZONE_SET_EQ); }
            if (id == 0xA000 + DevOpcode.ZONE_GET_EQ) { return MemberInfoGetting.GetMemberName(() => DevOpcode.ZONE_GET_EQ); }
            if (id == 0xA000 + DevOpcode.ZONE_ACK_EQ) { return MemberInfoGetting.GetMemberName(() => DevOpcode.ZONE_ACK_EQ); }

            if (id == 0xA000 + DevOpcode.PRESETHW_GET_CURRSEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_GET_CURRSEL ); }
            if (id == 0xA000 + DevOpcode.PRESETHW_GET_BLOCKINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_GET_BLOCKINFO ); }
            // PRESETHW_SET_CURRSEL likewise has an Opcode check below, which is reached only if
            // this offset value does not match.
            if (id == 0xA000 + DevOpcode.PRESETHW_SET_CURRSEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_SET_CURRSEL ); }
            if (id == 0xA000 + DevOpcode.EXTSERVER_GET_INMODDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.EXTSERVER_GET_INMODDATA ); }
            if (id == 0xA000 + DevOpcode.PRESETHW_SAVE_CURRDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_SAVE_CURRDATA ); }
            if (id == 0xA000 + DevOpcode.MISC_SEND_CONNFLAG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.MISC_SEND_CONNFLAG ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_GPIOPARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_GPIOPARAMS ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_AVAILABLEGPIO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_AVAILABLEGPIO ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_GPIOPARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_GPIOPARAMS ); }
            if (id == 0xA000 + DevOpcode.DEVICE_STARTTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_STARTTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_REPORTTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_REPORTTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_GPIOTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_GPIOTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_AMPLIMODETEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_AMPLIMODETEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_AUTOPOWERONTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_AUTOPOWERONTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_POTENTIOMETERTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_POTENTIOMETERTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_SWLOG) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_SWLOG ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_PEAKEVALTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_PEAKEVALTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_STARTDIAGNOSTICS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_STARTDIAGNOSTICS ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_DIAGNOSTICSREC) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_DIAGNOSTICSREC ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_STATISTICS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_STATISTICS ); }
            if (id == 0xA000 + DevOpcode.PRESETHW_SET_POTSEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_SET_POTSEL ); }
            if (id == 0xA000 + DevOpcode.PRESETHW_GET_POTSEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_GET_POTSEL ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_AMPLIMODETEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_AMPLIMODETEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_ANALOGVALTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_ANALOGVALTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_AUTOPOWERONTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_AUTOPOWERONTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_AVAILABLEGPIO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_AVAILABLEGPIO ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_DEBUGDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_DEBUGDATA ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_DIAGNOSTICSREC) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_DIAGNOSTICSREC ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_FLASHMEMORY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_FLASHMEMORY ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_GPIOPARAMS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_GPIOPARAMS ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_GPIOTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_GPIOTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_PEAKEVALTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_PEAKEVALTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_POTENTIOMETERTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_POTENTIOMETERTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_STATISTICS) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_STATISTICS ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_SWMEMORY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_ACK_SWMEMORY ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_ANALOGVALTEST) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_ANALOGVALTEST ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_DEBUGDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_DEBUGDATA ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_FLASHMEMORY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_FLASHMEMORY ); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_SWMEMORY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_GET_SWMEMORY ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_CUSTOMDEFCONF) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_CUSTOMDEFCONF ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_DEBUGDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_DEBUGDATA ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_FLASHMEMORY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_FLASHMEMORY ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_GPOFIXED) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_GPOFIXED ); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_SWMEMORY) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVICE_SET_SWMEMORY ); }
            if (id == 0xA000 + DevOpcode.DEVINFO_ACK_INREFLVL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_INREFLVL ); }
            if (id == 0xA000 + DevOpcode.DEVINFO_ACK_OUTREFLVL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.DEVINFO_ACK_OUTREFLVL ); }
            if (id == 0xA000 + DevOpcode.EXTSERVER_ACK_INMODDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.EXTSERVER_ACK_INMODDATA ); }
            if (id == 0xA000 + DevOpcode.EXTSERVER_ACK_OUTMODDATA) { return MemberInfoGetting.GetMemberName( () => DevOpcode.EXTSERVER_ACK_OUTMODDATA ); }
            if (id == 0xA000 + DevOpcode.IDENT_SEND_PHASECHECKSTART) { return MemberInfoGetting.GetMemberName( () => DevOpcode.IDENT_SEND_PHASECHECKSTART ); }
            if (id == 0xA000 + DevOpcode.PRESETHW_ACK_BLOCKINFO) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_ACK_BLOCKINFO ); }
            if (id == 0xA000 + DevOpcode.PRESETHW_ACK_CURRSEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_ACK_CURRSEL ); }
            if (id == 0xA000 + DevOpcode.PRESETHW_ACK_POTSEL) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PRESETHW_ACK_POTSEL ); }
            if (id == 0xA000 + DevOpcode.SOURCE_ACK_SELSOURCE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.SOURCE_ACK_SELSOURCE ); }
            if (id == 0xA000 + DevOpcode.ZONE_ACK_CREATE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.ZONE_ACK_CREATE ); }
            // PINOUT_SET_MUTE is checked here with the offset and again below as an Opcode.
            if (id == 0xA000 + DevOpcode.PINOUT_SET_MUTE) { return MemberInfoGetting.GetMemberName( () => DevOpcode.PINOUT_SET_MUTE ); }
            if (id == 0xA000 + DevOpcode.DEVICE_ACK_RGBLEDCOLOR) { return MemberInfoGetting.GetMemberName(() => DevOpcode.DEVICE_ACK_RGBLEDCOLOR); }
            if (id == 0xA000 + DevOpcode.DEVICE_GET_RGBLEDCOLOR) { return MemberInfoGetting.GetMemberName(() => DevOpcode.DEVICE_GET_RGBLEDCOLOR); }
            if (id == 0xA000 + DevOpcode.DEVICE_SET_RGBLEDCOLOR) { return MemberInfoGetting.GetMemberName(() => DevOpcode.DEVICE_SET_RGBLEDCOLOR); }
            // Opcode values are cast to uint for the comparison, and GetMemberName receives the
            // Opcode member itself.
            if (id == (uint)Opcode.PININ_SET_ENABLE) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_ENABLE ); }
            if (id == (uint)Opcode.PININ_SET_MUTE) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_MUTE ); }
            if (id == (uint)Opcode.PINOUT_SET_ENABLE) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_ENABLE ); }
            if (id == (uint)Opcode.PINOUT_SET_POWERMUTE) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_POWERMUTE ); }
            if (id == (uint)Opcode.PINOUT_SET_ENABLELIMITER) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_ENABLELIMITER ); }
            if (id == (uint)Opcode.IOMOD_SET_GAIN) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_GAIN ); }
            if (id == (uint)Opcode.IOMOD_SET_DELAY) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_DELAY ); }
            if (id == (uint)Opcode.IOMOD_SET_EQTYPE) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_EQTYPE ); }
            if (id == (uint)Opcode.INMOD_SET_ENABLE) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_ENABLE ); }
            if (id == (uint)Opcode.INMOD_SET_ENABLEXO) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_ENABLEXO ); }
            if (id == (uint)Opcode.IOMOD_SET_EQCHANNEL) { return MemberInfoGetting.GetMemberName(() => Opcode.IOMOD_SET_EQCHANNEL); }
            if (id == (uint)Opcode.IOMOD_SET_EQMULTI) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_EQMULTI ); }
            if (id == (uint)Opcode.PINOUT_SET_MUTE) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_MUTE ); }
            if (id == (uint)Opcode.INMOD_SET_MIXERVAL) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_MIXERVAL ); }
            if (id == (uint)Opcode.SOURCE_SET_LIVEPARAMS) { return MemberInfoGetting.GetMemberName( () => Opcode.SOURCE_SET_LIVEPARAMS ); }
            if (id == (uint)Opcode.INMOD_SET_MIXERMAP) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_MIXERMAP ); }
            if (id == (uint)Opcode.PRESETHW_SET_CURRSEL) { return MemberInfoGetting.GetMemberName( () => Opcode.PRESETHW_SET_CURRSEL ); }
            if (id == (uint)Opcode.MISC_DISCONNECT_FROMEXT) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_DISCONNECT_FROMEXT ); }

            if (id == (uint)Opcode.OUTMOD_SET_XOVEROUTMAP) { return MemberInfoGetting.GetMemberName( () => Opcode.OUTMOD_SET_XOVEROUTMAP ); }

            if (id == (uint)Opcode.GROUP_INSERTON) { return MemberInfoGetting.GetMemberName( () => Opcode.GROUP_INSERTON ); }
            if (id == (uint)Opcode.GROUP_REMOVEFROM) { return MemberInfoGetting.GetMemberName( () => Opcode.GROUP_REMOVEFROM ); }
            if (id == (uint)Opcode.GROUP_SET_DELAY) { return MemberInfoGetting.GetMemberName( () => Opcode.GROUP_SET_DELAY ); }
            if (id == (uint)Opcode.GROUP_SET_GAIN) { return MemberInfoGetting.GetMemberName( () => Opcode.GROUP_SET_GAIN ); }
            if (id == (uint)Opcode.BJBOARD_SET_SAMPLERATE) { return MemberInfoGetting.GetMemberName( () => Opcode.BJBOARD_SET_SAMPLERATE ); }
            if (id == (uint)Opcode.PRESET_SEND_LOADONLIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.PRESET_SEND_LOADONLIVE ); }
            if (id == (uint)Opcode.PRESET_SEND_SAVEFROMLIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.PRESET_SEND_SAVEFROMLIVE ); }
            if (id == (uint)Opcode.MISC_SET_DEVICENAME) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SET_DEVICENAME ); }
            if (id == (uint)Opcode.MISC_GET_ALLDATA) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_GET_ALLDATA ); }
            if (id == (uint)Opcode.MISC_SET_ALLDATA) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SET_ALLDATA ); }
            if (id == (uint)Opcode.MISC_SEND_UPDATEFW) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SEND_UPDATEFW ); }
            if (id == (uint)Opcode.DEVICE_REMOVE) { return MemberInfoGetting.GetMemberName( () => Opcode.DEVICE_REMOVE ); }
            if (id == (uint)Opcode.DEVICE_KEEPALIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.DEVICE_KEEPALIVE ); }
            if (id == (uint)Opcode.DEVICE_SETOFFLINE) { return MemberInfoGetting.GetMemberName( () => Opcode.DEVICE_SETOFFLINE ); }
            if (id == (uint)Opcode.DEVICE_CONNECTIONERROR) { return MemberInfoGetting.GetMemberName( () => Opcode.DEVICE_CONNECTIONERROR ); }
            if (id == (uint)Opcode.GROUP_SET_SETTINGS) { return MemberInfoGetting.GetMemberName( () => Opcode.GROUP_SET_SETTINGS ); }
            if (id == (uint)Opcode.PININ_SET_CODECGAIN) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_CODECGAIN ); }
            if (id == (uint)Opcode.PININ_SET_CODECLINEBOOST) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_CODECLINEBOOST ); }
            if (id == (uint)Opcode.PRESET_SET_LABEL) { return MemberInfoGetting.GetMemberName( () => Opcode.PRESET_SET_LABEL ); }
            if (id == (uint)Opcode.PINOUT_SET_POWERSLEEP) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_POWERSLEEP ); }
            if (id == (uint)Opcode.PININ_SET_SWITCHTOSLINK) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_SWITCHTOSLINK ); }
            if (id == (uint)Opcode.PININ_SET_ENABLEPHANTOM) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_ENABLEPHANTOM ); }
            if (id == (uint)Opcode.PININ_SET_PHANTOMREDUCTION) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_PHANTOMREDUCTION ); }
            if (id == (uint)Opcode.PININ_SET_PHANTOMGAIN) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_PHANTOMGAIN ); }
            if (id == (uint)Opcode.PINOUT_SET_SWITCHTOSLINK) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_SWITCHTOSLINK ); }
            if (id == (uint)Opcode.PINOUT_SET_CODECGAIN) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_CODECGAIN ); }
            if (id == (uint)Opcode.PINOUT_SET_POWERENABLE) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_POWERENABLE ); }
            if (id == (uint)Opcode.MISC_SEND_SWITCHFIRMWARE) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SEND_SWITCHFIRMWARE ); }
            if (id == (uint)Opcode.PININ_SET_SOLO) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_SOLO ); }
            if (id == (uint)Opcode.PINOUT_SET_SOLO) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_SOLO ); }
            if (id == (uint)Opcode.IDENT_SEND_STOP) { return MemberInfoGetting.GetMemberName( () => Opcode.IDENT_SEND_STOP ); }
            if (id == (uint)Opcode.INMOD_SET_ENABLEVBASS) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_ENABLEVBASS ); }
            if (id == (uint)Opcode.INMOD_SET_ENABLENMASKING) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_ENABLENMASKING ); }
            if (id == (uint)Opcode.GENERATE_SET_DATA) { return MemberInfoGetting.GetMemberName( () => Opcode.GENERATE_SET_DATA ); }
            if (id == (uint)Opcode.INMOD_SET_ENABLEIIRFILTER) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_ENABLEIIRFILTER ); }
            if (id == (uint)Opcode.INMOD_SET_ENABLEANC) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_ENABLEANC ); }
            if (id == (uint)Opcode.OUTMOD_SET_ENABLEEQDYN) { return MemberInfoGetting.GetMemberName( () => Opcode.OUTMOD_SET_ENABLEEQDYN ); }
            if (id == (uint)Opcode.BJBOARD_SET_FRAMESIZE) { return MemberInfoGetting.GetMemberName( () => Opcode.BJBOARD_SET_FRAMESIZE ); }
            if (id == (uint)Opcode.INMOD_RESET_ANC) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_RESET_ANC ); }
            if (id == (uint)Opcode.IDENT_SEND_ANCSTART) { return MemberInfoGetting.GetMemberName( () => Opcode.IDENT_SEND_ANCSTART ); }

            if (id == (uint)Opcode.OUTMOD_SET_XOVERINMAP) { return MemberInfoGetting.GetMemberName( () => Opcode.OUTMOD_SET_XOVERINMAP ); }

            if (id == (uint)Opcode.INMOD_SET_XOVERINMIXERVAL) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_XOVERINMIXERVAL ); }
            if (id == (uint)Opcode.PININ_SET_SOURCE) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_SOURCE ); }
            if (id == (uint)Opcode.SOURCE_SENDSETTINGS) { return MemberInfoGetting.GetMemberName( () => Opcode.SOURCE_SENDSETTINGS ); }
            if (id == (uint)Opcode.SOURCE_SEND_GENSETTINGS) { return MemberInfoGetting.GetMemberName( () => Opcode.SOURCE_SEND_GENSETTINGS ); }
            if (id == (uint)Opcode.PININ_SET_SWITCHBALANCED) { return MemberInfoGetting.GetMemberName( () => Opcode.PININ_SET_SWITCHBALANCED ); }
            if (id == (uint)Opcode.PINOUT_SET_SWITCHBALANCED) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_SWITCHBALANCED ); }
            if (id == (uint)Opcode.BLUETOOTH_SEND_ENABLE) { return MemberInfoGetting.GetMemberName( () => Opcode.BLUETOOTH_SEND_ENABLE ); }
            if (id == (uint)Opcode.BLUETOOTH_SEND_VISIBLE) { return MemberInfoGetting.GetMemberName( () => Opcode.BLUETOOTH_SEND_VISIBLE ); }
            if (id == (uint)Opcode.BLUETOOTH_SEND_AUTOVISIBLE) { return MemberInfoGetting.GetMemberName( () => Opcode.BLUETOOTH_SEND_AUTOVISIBLE ); }
            if (id == (uint)Opcode.MISC_SEND_SETBOOTFW) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SEND_SETBOOTFW ); }
            if (id == (uint)Opcode.MISC_SEND_MEMDATAFACTORYRESET) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SEND_MEMDATAFACTORYRESET ); }
            if (id == (uint)Opcode.DEVICE_SET_MASTERMUTE) { return MemberInfoGetting.GetMemberName( () => Opcode.DEVICE_SET_MASTERMUTE ); }
            if (id == (uint)Opcode.DEVICE_SET_MASTERGAIN) { return MemberInfoGetting.GetMemberName( () => Opcode.DEVICE_SET_MASTERGAIN ); }
            if (id == (uint)Opcode.OUTMOD_SET_SPEAKERBLOCK) { return MemberInfoGetting.GetMemberName( () => Opcode.OUTMOD_SET_SPEAKERBLOCK ); }
            if (id == (uint)Opcode.IOMOD_SET_LINKBLOCKSGROUP) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_LINKBLOCKSGROUP ); }
            if (id == (uint)Opcode.IOMOD_SET_PERCEPTBLOCK) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_PERCEPTBLOCK ); }

            if (id == (uint)Opcode.IOMOD_SET_MINIMALPERCEPTBLOCK) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_MINIMALPERCEPTBLOCK ); }

            if (id == (uint)Opcode.MISC_SEND_LOWPOWERRTINFO) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SEND_LOWPOWERRTINFO ); }
            if (id == (uint)Opcode.INMOD_SET_ENABLEAUDIO3D) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_ENABLEAUDIO3D ); }
            if (id == (uint)Opcode.INMOD_SET_A3DVBASS) { return MemberInfoGetting.GetMemberName( () => Opcode.INMOD_SET_A3DVBASS ); }

            if (id == (uint)Opcode.IOMOD_SET_PHEQPERCEPT) { return MemberInfoGetting.GetMemberName(() => Opcode.IOMOD_SET_PHEQPERCEPT); }

            // Each entry in this group follows the same compare-then-name pattern; adding an
            // opcode means adding one such line.
            if (id == (uint)Opcode.SW_EXPORTDANTE) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_EXPORTDANTE); }

            if (id == (uint)Opcode.MISC_SET_DEVICEIP) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SET_DEVICEIP ); }
            if (id == (uint)Opcode.BLUETOOTH_SEND_PASSWORD) { return MemberInfoGetting.GetMemberName( () => Opcode.BLUETOOTH_SEND_PASSWORD ); }
            if (id == (uint)Opcode.ZONE_SEND_ADDREMOVE) { return MemberInfoGetting.GetMemberName( () => Opcode.ZONE_SEND_ADDREMOVE ); }
            if (id == (uint)Opcode.PINOUT_SET_PASSTHROUGH) { return MemberInfoGetting.GetMemberName( () => Opcode.PINOUT_SET_PASSTHROUGH ); }

            if (id == (uint)Opcode.SW_IMPORTDANTE) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_IMPORTDANTE); }

            if (id == (uint)Opcode.IOMOD_SET_ENABLEPERCEPT) { return MemberInfoGetting.GetMemberName( () => Opcode.IOMOD_SET_ENABLEPERCEPT ); }

            if (id == (uint)Opcode.MISC_SET_MODULEUSERLABEL_LIST) { return MemberInfoGetting.GetMemberName(() => Opcode.MISC_SET_MODULEUSERLABEL_LIST); }

            if (id == (uint)Opcode.MISC_SET_DEVICEMANMODEL) { return MemberInfoGetting.GetMemberName( () => Opcode.MISC_SET_DEVICEMANMODEL ); }
            // The base index value itself has a name, so a record logged with exactly that value
            // is not shown as blank.
            if (id == (uint)Opcode.SWMSG_BASEIDX) { return MemberInfoGetting.GetMemberName( () => Opcode.SWMSG_BASEIDX ); }
            if (id == (uint)Opcode.SW_CLOSINGAPP) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CLOSINGAPP ); }
            if (id == (uint)Opcode.SW_USER) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_USER ); }
            if (id == (uint)Opcode.SW_OPENSESSION) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_OPENSESSION ); }
            if (id == (uint)Opcode.SW_SAVESESSION) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SAVESESSION ); }
            if (id == (uint)Opcode.SW_SAVEASSESSION) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SAVEASSESSION ); }
            if (id == (uint)Opcode.SW_NEWSESSION) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_NEWSESSION ); }
            if (id == (uint)Opcode.SW_SHOWCPULOAD) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SHOWCPULOAD ); }
            if (id == (uint)Opcode.SW_OPENCHILDWND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_OPENCHILDWND ); }
            if (id == (uint)Opcode.SW_CLOSECHILDWND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CLOSECHILDWND ); }
            if (id == (uint)Opcode.SW_CHANEGLANG) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CHANEGLANG ); }
            if (id == (uint)Opcode.SW_DISCOVERYSTART) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DISCOVERYSTART ); }
            if (id == (uint)Opcode.SW_DISCOVERYSTOP) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DISCOVERYSTOP ); }
            if (id == (uint)Opcode.SW_DISCOVERYDEVFOUND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DISCOVERYDEVFOUND ); }
            if (id == (uint)Opcode.SW_CLEARALLDEVICE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CLEARALLDEVICE ); }
            if (id == (uint)Opcode.SW_FINALIZEALL) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_FINALIZEALL ); }
            if (id == (uint)Opcode.SW_SYNCALL) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SYNCALL ); }
            if (id == (uint)Opcode.SW_ASSIGNBYNAME) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_ASSIGNBYNAME ); }
            if (id == (uint)Opcode.SW_STARTALLSTREAMING) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_STARTALLSTREAMING ); }
            if (id == (uint)Opcode.SW_STOPALLSTREAMING) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_STOPALLSTREAMING ); }
            if (id == (uint)Opcode.SW_ADVANCEDMODE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_ADVANCEDMODE ); }
            if (id == (uint)Opcode.SW_CREATEVIRTUAL) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATEVIRTUAL ); }
            if (id == (uint)Opcode.SW_CREATEGROUP) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATEGROUP ); }
            if (id == (uint)Opcode.SW_REMOVEGROUP) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_REMOVEGROUP ); }
            if (id == (uint)Opcode.SW_CHANGELIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CHANGELIVE ); }
            if (id == (uint)Opcode.SW_COPYLIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_COPYLIVE ); }
            if (id == (uint)Opcode.SW_DEFAULTLIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DEFAULTLIVE ); }
            if (id == (uint)Opcode.SW_RESTORELIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_RESTORELIVE ); }
            if (id == (uint)Opcode.SW_KEEPALIVE_ERRORMAN) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_KEEPALIVE_ERRORMAN ); }
            if (id == (uint)Opcode.SW_LOADFIR) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_LOADFIR ); }
            if (id == (uint)Opcode.SW_FINDCONFLICTINDEVICE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_FINDCONFLICTINDEVICE ); }
            if (id == (uint)Opcode.SW_SAVEDEVICE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SAVEDEVICE ); }
            if (id == (uint)Opcode.SW_LOADDEVICE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_LOADDEVICE ); }
            if (id == (uint)Opcode.SW_SETAUDIOSETTINGS) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SETAUDIOSETTINGS ); }
            if (id == (uint)Opcode.SW_UPDATEFWEND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_UPDATEFWEND ); }
            if (id == (uint)Opcode.SW_EXPORTPRESET) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_EXPORTPRESET ); }
            if (id == (uint)Opcode.SW_IMPORTPRESET) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_IMPORTPRESET ); }
            if (id == (uint)Opcode.SW_CONNECTDEVICE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CONNECTDEVICE ); }
            if (id == (uint)Opcode.SW_SHOWMESSAGEBOX) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SHOWMESSAGEBOX ); }
            if (id == (uint)Opcode.SW_DISABLE_DSPKEEPALIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DISABLE_DSPKEEPALIVE ); }
            if (id == (uint)Opcode.SW_SAVEMODULE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SAVEMODULE ); }
            if (id == (uint)Opcode.SW_LOADMODULE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_LOADMODULE ); }
            if (id == (uint)Opcode.SW_CREATECUSTOMFW_START) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATECUSTOMFW_START ); }
            if (id == (uint)Opcode.SW_CREATECUSTOMFW_ORIGINFILE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATECUSTOMFW_ORIGINFILE ); }
            if (id == (uint)Opcode.SW_CREATECUSTOMFW_END) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATECUSTOMFW_END ); }
            if (id == (uint)Opcode.SW_ADDENDUMCUSTOMFW_START) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_ADDENDUMCUSTOMFW_START ); }
            if (id == (uint)Opcode.SW_ADDENDUMCUSTOMFW_END) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_ADDENDUMCUSTOMFW_END ); }
            if (id == (uint)Opcode.SW_CREATELIB_START) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATELIB_START ); }
            if (id == (uint)Opcode.SW_CREATELIB_END) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATELIB_END ); }
            if (id == (uint)Opcode.SW_EXPORTAUTOINIT_START) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_EXPORTAUTOINIT_START ); }
            if (id == (uint)Opcode.SW_EXPORTAUTOINIT_END) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_EXPORTAUTOINIT_END ); }
            if (id == (uint)Opcode.SW_GENSETTINGS_LOG) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_GENSETTINGS_LOG ); }
            if (id == (uint)Opcode.SW_DISCONNECTDEVICE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DISCONNECTDEVICE ); }
            if (id == (uint)Opcode.SW_CREATESPEAKERBLK) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATESPEAKERBLK ); }
            if (id == (uint)Opcode.SW_LOADSPEAKERBLOCK) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_LOADSPEAKERBLOCK ); }
            if (id == (uint)Opcode.SW_SAVEZONEonDEVICE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SAVEZONEonDEVICE ); }
            if (id == (uint)Opcode.SW_CHANGEDHCPFLAG) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CHANGEDHCPFLAG ); }
            if (id == (uint)Opcode.SW_CLOSINGSOCKET) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CLOSINGSOCKET ); }
            if (id == (uint)Opcode.SW_ENTER_STATEMACHINE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_ENTER_STATEMACHINE ); }
            if (id == (uint)Opcode.SW_LEAVE_STATEMACHINE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_LEAVE_STATEMACHINE ); }
            if (id == (uint)Opcode.SW_IDENTIFICATIONERROR) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_IDENTIFICATIONERROR ); }
            if (id == (uint)Opcode.SW_SAVEMULTIPOINTMAP) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SAVEMULTIPOINTMAP ); }
            if (id == (uint)Opcode.SW_OPENULTIPOINTMAP) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_OPENULTIPOINTMAP ); }
            // These event opcodes are the same ones PostEvent turns into view lines.
            if (id == (uint)Opcode.SW_DEVICEEVENT) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DEVICEEVENT ); }
            if (id == (uint)Opcode.SW_DEVICEEVENT_ASYNC) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DEVICEEVENT_ASYNC ); }
            if (id == (uint)Opcode.SW_DISCONNECTDEVICE_EVENT) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_DISCONNECTDEVICE_EVENT ); }
            if (id == (uint)Opcode.SW_SYNCDEVEVENT_END) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_SYNCDEVEVENT_END ); }
            if (id == (uint)Opcode.SW_EMPTYLIVE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_EMPTYLIVE ); }
            if (id == (uint)Opcode.SW_STANDBYDEVICE_EVENT) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_STANDBYDEVICE_EVENT ); }
            if (id == (uint)Opcode.SW_EXTERNALCONNECTION) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_EXTERNALCONNECTION ); }
            if (id == (uint)Opcode.SW_MANPROD_LEDEND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_MANPROD_LEDEND ); }
            if (id == (uint)Opcode.SW_MANPROD_FINALIZEEND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_MANPROD_FINALIZEEND ); }
            if (id == (uint)Opcode.SW_MANPROD_UPDATEEND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_MANPROD_UPDATEEND ); }
            if (id == (uint)Opcode.SW_MANPROD_STANDBYEND) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_MANPROD_STANDBYEND ); }
            if (id == (uint)Opcode.SW_MANPROD_FINETUNINGEND) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_MANPROD_FINETUNINGEND); }
            if (id == (uint)Opcode.SW_MANPROD_SPEAKERSNEND) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_MANPROD_SPEAKERSNEND); }
            if (id == (uint)Opcode.SW_PERCEPTFILE) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_PERCEPTFILE ); }
            if (id == (uint)Opcode.SW_AMPLIFIERCHANGING) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_AMPLIFIERCHANGING ); }
            if (id == (uint)Opcode.SW_UPDATEFW_START) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_UPDATEFW_START ); }
            if (id == (uint)Opcode.SW_POST_SERVER) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_POST_SERVER ); }
            if (id == (uint)Opcode.SW_UPLOADFILE_SERVER) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_UPLOADFILE_SERVER ); }
            if (id == (uint)Opcode.SW_COMMTHREADDEATH) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_COMMTHREADDEATH ); }
            if (id == (uint)Opcode.SW_OSVER) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_OSVER ); }
            if (id == (uint)Opcode.SW_CREATECONFIGURATIONFW_END) { return MemberInfoGetting.GetMemberName( () => Opcode.SW_CREATECONFIGURATIONFW_END ); }
            if (id == (uint)Opcode.SW_DEVICEOFFLINE) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_DEVICEOFFLINE); }

            if (id == (uint)Opcode.SW_MANPROD_AIRLEAKAGEEND) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_MANPROD_AIRLEAKAGEEND); }

            if (id == (uint)Opcode.SW_OSARMUPDATE_OPENURL) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_OSARMUPDATE_OPENURL); }
            // SW_DEBUGLOG records reach a file only when the admin setting WriteDebugLog was on
            // while logging.
            if (id == (uint)Opcode.SW_DEBUGLOG) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_DEBUGLOG); }
            if (id == (uint)Opcode.SW_SAVEVCBPRESET) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_SAVEVCBPRESET); }
            if (id == (uint)Opcode.SW_LOADVCBPRESET) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_LOADVCBPRESET); }
            // Log never writes SW_LOADDEVICE_forUI to its own files, so this name appears only for
            // files holding such records from another writer.
            if (id == (uint)Opcode.SW_LOADDEVICE_forUI) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_LOADDEVICE_forUI); }
            if (id == (uint)Opcode.SW_BTN_DISCOVERY) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_BTN_DISCOVERY); }
            if (id == (uint)Opcode.SW_LAYOUT) { return MemberInfoGetting.GetMemberName(() => Opcode.SW_LAYOUT); }

            // A single space, not an empty string, for any value without a check above.
            return " ";
        }
        #endregion

        /// <summary>
        /// Turns a lambda such as () =&gt; X.Y into display text without a hand-written string per
        /// constant, so renaming a constant also renames its display text.
        /// </summary>
        public static class MemberInfoGetting
        {
            /// <summary>
            /// A MemberAccess body, such as a static field or property, gives the member's name. C#
            /// places const fields and enum members into expression trees as constants, so those
            /// take the Constant branch. An enum member then shows its enum name through
            /// Enum.ToString, while a numeric const shows as its number. Any other body, such as a
            /// method call, gives "".
            /// </summary>
            public static string GetMemberName<T>(System.Linq.Expressions.Expression<Func<T>> memberExpression)
            {
                if (memberExpression.Body.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess)
                {
                    System.Linq.Expressions.MemberExpression expressionBody = (System.Linq.Expressions.MemberExpression)memberExpression.Body;
                    // The declared name of the field or property, taken without reading its value.
                    return expressionBody.Member.Name;
                }
                else if (memberExpression.Body.NodeType == System.Linq.Expressions.ExpressionType.Constant)
                {
                    System.Linq.Expressions.ConstantExpression expressionBody = (System.Linq.Expressions.ConstantExpression)memberExpression.Body;
                    // For an enum member, ToString returns the member name; when several members
                    // share the value, it may return any one of their names.
                    return expressionBody.Value.ToString();
                }
                // Neither a member access nor a constant, so there is no name to return.
                return "";
            }
        }
    }
}
