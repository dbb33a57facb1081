/*
 * Forwards log calls to the shared LogManager singleton and, for a few opcodes, turns each entry
 * into a readable line in the main window's event list. Every Log overload funnels into the full
 * uint-ID version. That version records the entry, copies its fields into a LogData snapshot and
 * passes the snapshot to PostEvent. PostEvent picks the text and color from the opcode and lParam,
 * then hands the window update to the WPF dispatcher at background priority rather than touching
 * the window directly.
 */
using System;

namespace veltaVik {
    public class LogManagerWrapper {
        /// <summary>
        /// Color strings passed as the third argument to MainWin.NewEvent; three of them share one
        /// value.
        /// </summary>
        public class ThemeLogEvent {
            public const String DEVICE_EVENT = "#FFDDDDDD";
            public const String DEVICE_ASYNC_EVENT = "#FFDDDDDD";
            public const String SW_EVENT = "#FFDDDDDD";
            public const String FAULT = "#FFFF5151";
        }

        /// <summary>
        /// Snapshot of one logged call. path holds up to 261 characters, and unused slots stay
        /// '\0', which PostEvent relies on to tell whether a device label was given.
        /// </summary>
        private class LogData {
            public Int64 timestamp;
            public UInt32 opcode;
            public UInt32 ID;
            public UInt32 ret;
            public int lv;
            public int wParam;
            public Object lParam;
            public char[] path;

            public LogData() {
                path = new char[261];
            }
        }

        public Shared.LogManager logman;
        public NUCoreApp nucore;
        public LogManagerWrapper(NUCoreApp obj) {
            Shared.LogManager.SW_APPDATA = "SOLNEREX\\CTRL";
            logman = Shared.LogManager.Instance;
            nucore = obj;
        }

        public String AppDataFolder {
            get {
                return logman.AppDataFolder;
            }
        }

        public String TmpLogPath {
            get {
                return logman.TmpLogPath;
            }
        }

        public String LogPath {
            get {
                return logman.LogPath;
            }
        }

        public void EnableLog(bool enable) {
            logman.EnableLog(enable);
        }

        public void OutDebugString(String str, bool bFromLOGFunct = false) {
            logman.OutDebugString(str, bFromLOGFunct);
        }

        // Log functions ( opcode and data are type of OPCODE_* )
        public bool Log(uint opcode, UInt64 SN, uint ret, String path) {
            // The cast keeps only the low 32 bits of SN, so 0x100000005 is logged as ID 5.
            return Log(opcode, (uint)SN, ret, path);
        }

        public bool Log(uint opcode, uint ID, uint ret, String path) {
            return Log(opcode, ID, ret, 0xFF, 0, null, 0, null, path, null);
        }

        public bool Log(uint opcode, UInt64 SN, uint ret, byte count_val = 0xFF, int lv = 0, object ch = null, int wParam = 0, object lParam = null, String path = null, byte[] data = null) {
            return Log(opcode, (uint)SN, ret, count_val, lv, ch, wParam, lParam, path, data);
        }

        public bool Log(uint opcode, uint ID, uint ret, byte count_val=0xFF, int lv=0, object ch=null, int wParam=0, object lParam=null, String path=null, byte[] data=null) {
            // The result of the underlying log call is returned, but the event is posted whether
            // or not that call succeeded.
            bool ok = logman.Log(opcode, ID, ret, count_val, lv, ch, wParam, lParam, path, data);

            // Store LogData here regardless
            LogData log = new LogData();
            log.timestamp = DateTime.Now.ToFileTime();
            log.opcode = opcode;
            log.ID = ID;
            log.ret = ret;
            log.lv = lv;
            log.wParam = wParam;
            // A null lParam is stored as a boxed int 0, which is not a UInt32, so none of the
            // lParam-based branches in PostEvent match it.
            log.lParam = lParam == null ? 0 : lParam;
            if (path != null) {
                // Leading and trailing '\0' characters are stripped first, and the Math.Min bound
                // drops anything past 261 characters so the copy stays inside log.path.
                path = path.Trim(new char[] { '\0' });
                char[] p = path.ToCharArray();
                int len = Math.Min(p.Length, log.path.Length);

                Array.Copy(p, log.path, len);
            }
            PostEvent(log);

            return ok;
        }

        // Post an event to MainWin
        private void PostEvent(LogData log) {
            // Only the opcodes tested below produce an event; any other opcode returns before
            // anything is dispatched. A matching opcode whose inner conditions fail still posts an
            // entry, with empty text and the current time instead of the logged timestamp.
            string str = string.Empty;
            {
                DateTime local_time = DateTime.Now;
                string color = ThemeLogEvent.DEVICE_EVENT;

                if (log.opcode == 0x803A || log.opcode == 0x803B) {
                    if (log.lParam is UInt32
                        && ((uint)log.lParam == 0xE004
                    )) {
                        color = ThemeLogEvent.DEVICE_EVENT;

                        local_time = DateTime.FromFileTime(log.timestamp);
                        String tmp = string.Empty;
                        // The 32-bit ID is widened back to a 64-bit serial by placing its four
                        // bytes in the low half of a zeroed 8-byte buffer, so ID 0x12345 yields sn
                        // 0x12345 on a little-endian host. A zero serial skips the lookup and
                        // leaves the name empty. Otherwise the formatted serial is replaced by the
                        // device name whenever nucore knows the device.
                        byte[] id_bytes = BitConverter.GetBytes((Int32)log.ID);
                        byte[] sn_bytes = new byte[8];
                        Array.Copy(id_bytes, 0, sn_bytes, 0, 4);
                        UInt64 sn = BitConverter.ToUInt64(sn_bytes, 0);
                        if (sn > 0) {
                            Shared.Utility.CreateSNString(sn, ref tmp, false);
                            DeviceParams dev = nucore.GetDeviceFromSN(sn);
                            if (dev != null) {
                                tmp = dev.Name;
                            }
                        }

                        if (log.opcode == 0x803A) {  // start
                            str += "Updating " + tmp + "...";
                        } else {    // end
                            if (log.ret == 0) {
                                str += nucore.lang.GetLabel(Shared.LabelID.MSG_SUCCESSFULLY_UPDATED);
                            } else {
                                // The failure text appends ret as four upper-case hex digits, so
                                // ret 26 gives "[Code 0x001A]".
                                str += nucore.lang.GetLabel(Shared.LabelID.MSG_UNSUCCESSFULLY_UPDATED) + " [Code 0x" + log.ret.ToString("X4") + "]";
                            }
                        }
                    } else if (log.lParam is UInt32 && ((uint)log.lParam == 0xE035)
                                && log.opcode == 0x803B) {
                        // This branch and the next repeat the serial-to-name lookup but apply only
                        // to the end opcode, each with its own success and failure labels.
                        color = ThemeLogEvent.DEVICE_EVENT;

                        local_time = DateTime.FromFileTime(log.timestamp);
                        String tmp = string.Empty;
                        byte[] id_bytes = BitConverter.GetBytes((Int32)log.ID);
                        byte[] sn_bytes = new byte[8];
                        Array.Copy(id_bytes, 0, sn_bytes, 0, 4);
                        UInt64 sn = BitConverter.ToUInt64(sn_bytes, 0);
                        if (sn > 0) {
                            Shared.Utility.CreateSNString(sn, ref tmp, false);
                            DeviceParams dev = nucore.GetDeviceFromSN(sn);
                            if (dev != null) {
                                tmp = dev.Name;
                            }
                        }

                        if (log.ret == 0) {
                            str += tmp + ": " + nucore.lang.GetLabel(Shared.LabelID.MSG_SW_UPDATED );
                        } else {
                            str += tmp + ": " + nucore.lang.GetLabel(Shared.LabelID.MSG_SW_NOT_UPDATED) + " [Code 0x" + log.ret.ToString("X4") + "]";
                        }
                    } else if (log.lParam is UInt32 && ((uint)log.lParam == 0xE036)
                                && log.opcode == 0x803B) {
                        color = ThemeLogEvent.DEVICE_EVENT;

                        local_time = DateTime.FromFileTime(log.timestamp);
                        String tmp = string.Empty;
                        byte[] id_bytes = BitConverter.GetBytes((Int32)log.ID);
                        byte[] sn_bytes = new byte[8];
                        Array.Copy(id_bytes, 0, sn_bytes, 0, 4);
                        UInt64 sn = BitConverter.ToUInt64(sn_bytes, 0);
                        if (sn > 0) {
                            Shared.Utility.CreateSNString(sn, ref tmp, false);
                            DeviceParams dev = nucore.GetDeviceFromSN(sn);
                            if (dev != null) {
                                tmp = dev.Name;
                            }
                        }

                        if (log.ret == 0) {
                            str += tmp + ": " + nucore.lang.GetLabel(Shared.LabelID.MSG_BOOT_UPDATED);
                        } else {
                            str += tmp + ": " + nucore.lang.GetLabel(Shared.LabelID.MSG_BOOT_NOT_UPDATED) + " [Code 0x" + log.ret.ToString("X4") + "]";
                        }
                    }
                } else if (log.opcode == 0x8042) {  // on connect
                    color = ThemeLogEvent.DEVICE_ASYNC_EVENT;
                    local_time = DateTime.FromFileTime(log.timestamp);
                    String tmp = string.Empty;
                    byte[] id_bytes = BitConverter.GetBytes((Int32)log.ID);
                    byte[] sn_bytes = new byte[8];
                    Array.Copy(id_bytes, 0, sn_bytes, 0, 4);
                    UInt64 sn = BitConverter.ToUInt64(sn_bytes, 0);
                    // Connection text needs ret 0 and a nonzero serial. The IP address is packed
                    // into lv with the first octet in the lowest byte, so lv 0x0100A8C0 prints as
                    // 192.168.0.1.
                    if (log.ret == 0 && sn > 0) {
                        Shared.Utility.CreateSNString(sn, ref tmp, false);
                        // A path that was null, or that trimmed to nothing, leaves every slot '\0'
                        // and gives the serial-only form. Otherwise the stored text is shown as
                        // the device label, with the serial in parentheses.
                        if (log.path[0] == 0) {
                            str += tmp + ": Connected (ip: " + (log.lv & 0xFF).ToString() + "." + ((log.lv >> 8) & 0xFF).ToString() + "." + ((log.lv >> 16) & 0xFF).ToString() + "." + ((log.lv >> 24) & 0xFF).ToString() + ")";
                        } else {
                            String dev = new string(log.path);
                            dev = dev.Trim(new char[] { '\0' });
                            str += dev + ": Connected (ip: " + (log.lv & 0xFF).ToString() + "." + ((log.lv >> 8) & 0xFF).ToString() + "." + ((log.lv >> 16) & 0xFF).ToString() + "." + ((log.lv >> 24) & 0xFF).ToString() +
                                   "; SN: " + tmp + ")";
                        }
                    }
                } else {
                    return;
                }

                // str, color and local_time are captured by the lambda and rendered later on the
                // UI thread. If MainWin is null when the lambda runs, the event is dropped.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                new System.Action(() => {
                                    if (nucore.MainWin != null) {
                                        nucore.MainWin.NewEvent(local_time, str, color);
                                    }
                                })
                            );
            }
        }
    }
}
