/*
 * Static helpers shared across the program, with no instance state. They convert enums, dates and
 * delay units; pack strings into fixed-length byte layouts for device buffers and binary files;
 * classify speaker positions from the two nibbles of a ZoneSideType value; and read the registry
 * and clear folders. The filter-design helpers work through DSPWrapper: DesignEqBank picks the
 * band count with EnableBandVector, resets every section with InitSOS, then lets DesignBand write
 * six coefficients per active band. The only shared mutable state is the Random, which is locked
 * while an id is drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using CommonDefLibrary;
using DSPComponent;
using DSPComponent.DesignFIRProcessing;

namespace Shared
{
    public static class Utility
    {
        // ISO third-octave centres of the 30 bands of the graphic EQ
        static readonly float[] freq_geq30 = new float[30] {
            25, 31.5f, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630,
            800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 };
        const float Q_GEQ30 = 4.32f;   // third octave

        /// <summary>
        /// Indexed by the low nibble (position) of a ZoneSideType value in
        /// GetZoneSideTypeLabelShort.
        /// </summary>
        static readonly string[] side_short = { "F", "R", "C", "SUB", "RS", "W", "TF", "TM", "TR", "LFE", "E7", "E8" };

        /// <summary>
        /// Shared by every caller of CreatePresetID, which locks it because Random is not
        /// thread-safe.
        /// </summary>
        static Random rand = new Random();

        #region conversions

        public static int Bool2Int(bool? val)
        {
            // A null input gives 0, just like false.
            return (val == true) ? 1 : 0;
        }

        public static bool Int2Bool(int val)
        {
            return val != 0;
        }

        public static int SRenum2SRval(SampleRateEnum sr)
        {
            // The enum name minus its leading underscores is parsed, so _48000 gives 48000; a name
            // that does not parse falls back to 48000.
            int val;
            return int.TryParse(sr.ToString().TrimStart('_'), out val) ? val : 48000;
        }

        public static int FSenum2FSval(FrameSizeEnum fs)
        {
            int val;
            // Same parsing as SRenum2SRval, but a name that does not parse gives 0.
            return int.TryParse(fs.ToString().TrimStart('_'), out val) ? val : 0;
        }

        // days since 2020-01-01, the reference of the configuration id
        public static ushort ConfigID_Date2Value(DateTime? date)
        {
            if (date == null)
                return 0;
            // The day count is clamped to 0..65535, so any date before the reference gives 0; for
            // example, 2020-01-11 gives 10.
            return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, (date.Value.Date - new DateTime(2020, 1, 1)).TotalDays));
        }

        // reference and samples: samples at SR (48 kHz when SR is 0)
        public static double ConvertDelay(UMType um_src, double val, UMType um_dst, double SR = 0.0)
        {
            // Delays go through seconds. For example, 1 msec converted to samples at 48000 gives
            // 0.001 s, then 48.
            double fs = (SR > 0.0) ? SR : SRenum2SRval(SampleRateEnum._48000);
            double sec;
            switch (um_src)
            {
                case UMType.msec: sec = val / 1000.0; break;
                case UMType.meter: sec = val / Defines.SOUND_SPEED; break;
                case UMType.feet: sec = val * Defines.FOOT_TO_METER / Defines.SOUND_SPEED; break;
                // Reference is handled exactly like samples, in both directions.
                case UMType.reference:
                case UMType.samples: sec = val / fs; break;
                // An unknown source unit, like an unknown destination unit below, returns the
                // input unchanged.
                default: return val;
            }
            switch (um_dst)
            {
                case UMType.msec: return sec * 1000.0;
                case UMType.meter: return sec * Defines.SOUND_SPEED;
                case UMType.feet: return sec * Defines.SOUND_SPEED / Defines.FOOT_TO_METER;
                case UMType.reference:
                case UMType.samples: return sec * fs;
                default: return val;
            }
        }

        // files before PROT_DEPRECATED kept the prototype apart from the filter type
        public static void AdjustTypeAndPrototype(EQProt prot, ref EQFilterType type)
        {
            int t = (int)type;
            // Only values up to Bell_Cheb1, or from LowPass_Buttw_6dB through BandPass_Cheb1, come
            // in Butterworth/Chebyshev pairs; any other type is left as it is.
            bool bPair = (t <= (int)EQFilterType.Bell_Cheb1) || (t >= (int)EQFilterType.LowPass_Buttw_6dB && t <= (int)EQFilterType.BandPass_Cheb1);
            if (!bPair)
                return;
            // In the ranged pairs, the Butterworth member sits at an even offset from
            // LowPass_Buttw_6dB and its Chebyshev1 twin is one above it. For example, offset 3
            // gives offset 2, and Chebyshev1 gives 3. The bell pair maps to the values 0 and 1.
            // Other prototypes leave type untouched.
            int buttw = (t <= (int)EQFilterType.Bell_Cheb1) ? 0 : t - (t - (int)EQFilterType.LowPass_Buttw_6dB) % 2;
            if (prot == EQProt.Butterworth)
                type = (EQFilterType)buttw;
            else if (prot == EQProt.Chebyshev1)
                type = (EQFilterType)(buttw + 1);
        }

        public static FWType GetFirmwareType(byte val)
        {
            if (val == 0x3F) return FWType.Bootloader;
            if (val == 0x3E) return FWType.NoProc;
            // Any byte other than the two special values is cast unchanged, so it may name no
            // FWType member.
            return (FWType)val;
        }

        // caption of old firmware, 5 chars
        public static FWType GetFirmwareType_fromCaption(char[] caption)
        {
            // NUL and space padding are removed and case is ignored, so "boot\0" matches the BOOT
            // prefix.
            string str = new string(caption).Trim('\0', ' ').ToUpperInvariant();
            if (str.StartsWith("BOOT") || str.StartsWith("RESC"))
                return FWType.Bootloader;
            // Falls back to matching an enum member name, case-insensitively.
            foreach (FWType t in Enum.GetValues(typeof(FWType)))
            {
                if (t.ToString().ToUpperInvariant() == str)
                    return t;
            }
            return FWType.Unknown;
        }

        public static string GetFirmwareString(FWType type)
        {
            return type.ToString();
        }

        public static string GetVersionString(VersType version, int patch_rev)
        {
            string str = version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
            if (patch_rev != 0)
                str += " (patch " + patch_rev + ")";
            return str;
        }

        public static SOLNEREXStatus GetSOLNEREXStatus(int val)
        {
            return (SOLNEREXStatus)val;
        }

        #endregion

        #region strings

        public static void CreateSNString(ulong sn, ref string str, bool bFullLength = false)
        {
            // The value is zero-padded to 8 or 16 hex digits; a larger value still prints in full.
            str = sn.ToString(bFullLength ? "X16" : "X8");
        }

        public static void CreateMACString(byte[] mac, bool bColon, ref string str)
        {
            StringBuilder sb = new StringBuilder();
            // A null mac gives an empty string. For example, bytes 00 1B with bColon give "00:1B".
            for (int i = 0; mac != null && i < mac.Length; i++)
            {
                if (i > 0)
                    sb.Append(bColon ? ':' : '-');
                sb.Append(mac[i].ToString("X2"));
            }
            str = sb.ToString();
        }

        public static string CreateTreeViewItemName(string devname, int idxmod)
        {
            return devname + " - OUT " + (idxmod + 1).ToString();
        }

        public static string GetModuleCaption(DSPType type, int idx)
        {
            return ((type == DSPType.Input) ? "IN " : "OUT ") + (idx + 1).ToString();
        }

        public static string GetGenericErrorString(ulong SN, int opcode, int err)
        {
            string sn = string.Empty;
            CreateSNString(SN, ref sn);
            // An err with no ErrorLog member prints as its number, because an enum ToString of an
            // undefined value yields the digits.
            return sn + ": command 0x" + opcode.ToString("X4") + " failed, " + ((ErrorLog)err).ToString() + " (0x" + err.ToString("X") + ")";
        }

        // UTF-16 code units as byte pairs (TCHAR), len chars, rest zero
        public static void String2TCHAR(string str, int len, ref char[] tchar)
        {
            // The array is replaced only when it is null or shorter than 2 * len; otherwise the
            // caller's array is reused and only its first 2 * len slots are cleared.
            if (tchar == null || tchar.Length < 2 * len)
                tchar = new char[2 * len];
            Array.Clear(tchar, 0, 2 * len);
            for (int i = 0; str != null && i < Math.Min(len, str.Length); i++)
            {
                // Each char slot holds one byte value, low byte first. For example, 'A' becomes
                // 0x41, 0x00. Characters beyond len are dropped.
                tchar[2 * i] = (char)(str[i] & 0xFF);
                tchar[2 * i + 1] = (char)(str[i] >> 8);
            }
        }

        public static void TCHAR2String(char[] tchar, int len, ref string str)
        {
            StringBuilder sb = new StringBuilder();
            // Inverse of String2TCHAR. It reads at most len pairs and stops early at the array
            // end. Zero pairs become NUL characters and are not trimmed.
            for (int i = 0; i < len && 2 * i + 1 < tchar.Length; i++)
                sb.Append((char)((tchar[2 * i] & 0xFF) | ((tchar[2 * i + 1] & 0xFF) << 8)));
            str = sb.ToString();
        }

        // fixed len chars: 2 bytes each (bUnicode) or 1 byte each
        public static void SaveStringInFile(BinaryWriter bw, string str, int len, bool bUnicode = true)
        {
            // A fixed number of bytes is always written, even for a null or short string, so
            // readers can rely on fixed record sizes.
            byte[] data = new byte[bUnicode ? 2 * len : len];
            for (int i = 0; str != null && i < Math.Min(len, str.Length); i++)
            {
                if (bUnicode)
                {
                    data[2 * i] = (byte)(str[i] & 0xFF);
                    data[2 * i + 1] = (byte)(str[i] >> 8);
                }
                else
                    data[i] = (byte)str[i];
            }
            bw.Write(data);
        }

        public static void LoadStringFromFile(BinaryReader br, ref string str, int len, bool bUnicode = true)
        {
            byte[] data = br.ReadBytes(bUnicode ? 2 * len : len);
            // Encoding.Unicode is UTF-16 little-endian, matching the low-byte-first write. Code
            // page 28591 (ISO-8859-1) maps each byte to the same code point. Trim removes the zero
            // padding at both ends.
            str = (bUnicode ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(28591).GetString(data)).Trim('\0');
        }

        public static bool PswdIsSet(char[] pswd)
        {
            if (pswd == null)
                return false;
            // Any non-zero char counts as set; a null or all-zero array does not.
            foreach (char c in pswd)
            {
                if (c != '\0')
                    return true;
            }
            return false;
        }

        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            // Only absolute (rooted) paths without invalid characters are accepted.
            return Path.IsPathRooted(path);
        }

        public static uint CreatePresetID()
        {
            lock (rand)
            {
                // The range is 1 to int.MaxValue - 1, so an id is never 0.
                return (uint)rand.Next(1, int.MaxValue);
            }
        }

        // statistics as "name = value" lines; bSessions adds every session
        public static void GetTextStatistics(DevStatisticsInfo info, string sep, bool bSessions, ref string str)
        {
            StringBuilder sb = new StringBuilder();
            // Reflection picks every public field of type int; fields of other types are skipped,
            // apart from solnerex_pot, which is joined by commas.
            foreach (FieldInfo f in typeof(DevStatisticsInfo).GetFields())
            {
                if (f.FieldType == typeof(int))
                    sb.Append(f.Name + " = " + f.GetValue(info) + sep);
            }
            if (info.solnerex_pot != null)
                sb.Append("solnerex_pot = " + string.Join(",", info.solnerex_pot) + sep);
            // At most min(nSes, session.Length) sessions are listed, so an nSes larger than the
            // array does not overrun it.
            for (int i = 0; bSessions && info.session != null && i < Math.Min(info.nSes, info.session.Length); i++)
            {
                sb.Append("session " + i + ":");
                foreach (FieldInfo f in typeof(DevStatisticsSessionInfo).GetFields())
                    sb.Append(" " + f.Name + " = " + f.GetValue(info.session[i]));
                sb.Append(sep);
            }
            str = sb.ToString();
        }

        public static void GetTextEntry(int idx, DevLogEntryInfo entry, string sep, ref string str)
        {
            // A null data array prints as an empty byte list; bytes otherwise appear as
            // "01-0A-FF".
            str = idx.ToString() + sep + entry.nPage.ToString() + sep + "0x" + entry.idPage.ToString("X8") + sep + BitConverter.ToString(entry.data ?? new byte[0]);
        }

        // text of a device log entry; true for an error entry
        public static bool GetTextLogDataEntry(int id, int param, byte[] data, ref string str)
        {
            // The text is set before classification, so str is filled even when the method returns
            // false.
            str = (data != null && data.Length > 0) ? BitConverter.ToString(data) : string.Empty;
            if (param != 0)
                str = "(" + param.ToString() + ") " + str;

            // The high byte of id selects the log type; only device-log and device-event entries
            // are checked further, against their low-byte opcode.
            if ((id & 0xFF00) != DevLogOpcode.LOGTYPE_DEVLOG && (id & 0xFF00) != DevLogOpcode.LOGTYPE_DEVICEEVENT)
                return false;
            id &= 0xFF;
            return id == DevLogOpcode.ADC_ERROR || id == DevLogOpcode.DAC_ERROR || id == DevLogOpcode.CODEC_ERROR ||
                   id == DevLogOpcode.CLOCK_ERROR || id == DevLogOpcode.DSP_RUN_ERR || id == DevLogOpcode.DSP_START_ERR ||
                   id == DevLogOpcode.DSP_START_ERR_R549 || id == DevLogOpcode.DSP_START_ERR_R824 || id == DevLogOpcode.DSP_START_ERR_R854 ||
                   id == DevLogOpcode.EXCEPTION || id == DevLogOpcode.WDT_EXPIRED || id == DevLogOpcode.ACK_NOT_OK;
        }

        // 8 bytes for DEVICE_SET_SWLOG: error and parameter
        public static void CreateSWLogData_forDSP(int logid, int err, int wParam, byte[] log)
        {
            // err fills bytes 0..3 and wParam bytes 4..7, in BitConverter byte order (host
            // endianness); log must hold at least 8 bytes, and logid does not affect the bytes.
            Array.Copy(BitConverter.GetBytes(err), 0, log, 0, 4);
            Array.Copy(BitConverter.GetBytes(wParam), 0, log, 4, 4);
        }

        #endregion

        #region zones and speakers

        // side of a speaker (bSide: 0 mono, 1 left, 2 right) or its position group (0..5)
        public static int GetPerceptSide(ZoneSideType type, ZoneXoverType xotype, bool bSide)
        {
            // The high nibble of the type encodes the side (0x20 left, 0x30 right) and the low
            // nibble the position.
            int t = (int)type;
            if (bSide)
            {
                if ((t & 0xF0) == 0x20) return 1;
                if ((t & 0xF0) == 0x30) return 2;
                return 0;
            }
            int pos = t & 0x0F;
            // A Sub crossover, or position 3 or 9, goes to group 3; positions 0..2 keep their
            // number; 4 stays 4; every other position gives 5. For example, 0x25 gives 1 with
            // bSide and 5 without.
            if (xotype == ZoneXoverType.Sub || pos == 3 || pos == 9) return 3;
            if (pos <= 2) return pos;
            if (pos == 4) return 4;
            return 5;
        }

        public static void GetHomeTheaterIndentGroup(ZoneSideType type, ref PerceptIdentSpkGroup group, ref int targetGroup)
        {
            int pos = (int)type & 0x0F;
            // Positions above 7 are clamped, so position 9 gives targetGroup 7 and group onlySUB.
            targetGroup = Math.Min(pos, 7);
            if (pos == 3 || pos == 9)
                group = PerceptIdentSpkGroup.onlySUB;
            else if (pos <= 2)
                group = PerceptIdentSpkGroup.ht_group1;
            else if (pos <= 5)
                group = PerceptIdentSpkGroup.ht_group2;
            else
                group = PerceptIdentSpkGroup.ht_group3;
        }

        // simple: mono positions; otherwise left/right pairs too (all: every position)
        public static void CreateZoneSideTypeList(ref ZoneSideType[] list, ExtenedSideList ext, bool bAddUnknown)
        {
            List<ZoneSideType> types = new List<ZoneSideType>();
            // The highest position listed is 3 for simple, 9 for hometheater and 11 otherwise.
            int maxpos = (ext == ExtenedSideList.simple) ? 3 : (ext == ExtenedSideList.hometheater) ? 9 : 11;
            foreach (ZoneSideType t in Enum.GetValues(typeof(ZoneSideType)))
            {
                int v = (int)t;
                // Values with high nibble 0x00 always qualify; 0x20 and 0x30 values qualify unless
                // the list is simple. The Contains check drops repeated values from
                // Enum.GetValues.
                bool bSide = (v & 0xF0) == 0x00 || (ext != ExtenedSideList.simple && ((v & 0xF0) == 0x20 || (v & 0xF0) == 0x30));
                if (bSide && (v & 0x0F) <= maxpos && !types.Contains(t))
                    types.Add(t);
            }
            // Unknown is appended last, after the filtered positions.
            if (bAddUnknown)
                types.Add(ZoneSideType.Unknown);
            list = types.ToArray();
        }

        public static string GetZoneSideTypeLabel(this ZoneSideType type, ExtenedSideList ext = ExtenedSideList.simple)
        {
            return type.ToString();
        }

        public static string GetZoneSideTypeLabelShort(ZoneSideType type, ExtenedSideList ext)
        {
            int v = (int)type;
            int pos = v & 0x0F;
            // Values outside the table, or with a side nibble other than none, left or right, fall
            // back to the enum name.
            if (pos >= side_short.Length || ((v & 0xF0) != 0x00 && (v & 0xF0) != 0x20 && (v & 0xF0) != 0x30))
                return type.ToString();
            // For example, 0x21 gives "R" + "L" = "RL", and 0x30 gives "FR".
            return side_short[pos] + (((v & 0xF0) == 0x20) ? "L" : ((v & 0xF0) == 0x30) ? "R" : string.Empty);
        }

        // rows of the workspace needed by numPinMod pins, in elements of 24 px; the width grows with the rows
        public static void GetWorkspaceElementDim(int numPinMod, ref double height, ref double width)
        {
            // A count of 0 or less is treated as 1. For example, 5 pins give height 120 and a
            // width of at least 140. The width never shrinks below the value passed in.
            height = 24.0 * Math.Max(1, numPinMod);
            width = Math.Max(width, 120.0 + 4.0 * Math.Max(1, numPinMod));
        }

        #endregion

        #region device

        // same manufacturer, or same family when bFamily; an unset id is compatible
        public static bool IsDeviceIDCompatible(FWType fwtype, int dev_manid, int sw_manid, bool bFamily = true)
        {
            // An unset device id (0 or negative) or an undefined software id is always compatible.
            if (dev_manid <= 0 || sw_manid == MANID.UNDEFINED)
                return true;
            if (dev_manid == sw_manid)
                return true;
            // Family means the same high byte. For example, 0x0102 and 0x0105 match only when
            // bFamily is true.
            return bFamily && (dev_manid & 0xFF00) == (sw_manid & 0xFF00);
        }

        // a command that the microcontroller did not hand to the DSP
        public static InconsistentState MicroDSPError(byte opcode)
        {
            return InconsistentState.MicroError;
        }

        // channels addressed by a GPIO function; bChannelSet when the function needs a channel
        public static int GetGPIONumChannels(bool bInput, int gpio_type, int func, int nPinIn, int nPinOut, int nModIn, int nModOut, int nZone, ref bool bChannelSet)
        {
            int num = 0;
            // Output GPIOs, and inputs of type GPO, are mapped through GPOutType instead of
            // GPInType.
            if (bInput && gpio_type != (int)GPIOType.GPO)
            {
                switch ((GPInType)func)
                {
                    case GPInType.MuteIN: case GPInType.MutIn_ON: case GPInType.MutIn_OFF: num = nPinIn; break;
                    case GPInType.MuteOUT: case GPInType.MuteOut_ON: case GPInType.MuteOut_OFF: num = nPinOut; break;
                    case GPInType.GainIn: num = nModIn; break;
                    case GPInType.GainOut: num = nModOut; break;
                    case GPInType.ZoneGain: num = nZone; break;
                }
            }
            else
            {
                switch ((GPOutType)func)
                {
                    case GPOutType.MuteIN: num = nPinIn; break;
                    case GPOutType.MuteOUT: num = nPinOut; break;
                }
            }
            // A function that addresses no channel gives 0 and clears bChannelSet.
            bChannelSet = num > 0;
            return num;
        }

        public static uint ReadRegKey(string name, uint def)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Defines.PATH_REGKEY))
                {
                    // A missing key makes key null, so the default is returned. Only DWORD values
                    // (boxed as int) are read. The cast keeps the bits, so -1 reads as 4294967295.
                    // Any exception also yields def.
                    object val = key?.GetValue(name);
                    if (val is int)
                        return (uint)(int)val;
                }
            }
            catch (Exception)
            {
            }
            return def;
        }

        public static void ReadRegKey(string name, ref string val)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Defines.PATH_REGKEY))
                {
                    // val is left unchanged when the key, the value or a string type is missing,
                    // or when reading throws.
                    string str = key?.GetValue(name) as string;
                    if (str != null)
                        val = str;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void EmptyFolder(string path)
        {
            // Deletes the contents but keeps the folder itself; a missing folder is a no-op.
            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists)
                return;
            foreach (FileInfo f in dir.GetFiles())
                f.Delete();
            foreach (DirectoryInfo d in dir.GetDirectories())
                d.Delete(true);
        }

        #endregion

        #region container encoding

        // the bytes of [offset, offset + len) in reverse order; applied twice gives the data back
        public static void ForwardBytes(byte[] data, int offset, int len)
        {
            Array.Reverse(data, offset, len);
        }

        // the bits of each byte of [offset, offset + len) in reverse order; applied twice gives the data back
        public static void ForwardBits(byte[] data, int offset, int len)
        {
            for (int i = offset; i < offset + len; i++)
            {
                // For example, 0x01 becomes 0x80 and 0x0F becomes 0xF0.
                int b = data[i], r = 0;
                for (int k = 0; k < 8; k++)
                    r |= ((b >> k) & 1) << (7 - k);
                data[i] = (byte)r;
            }
        }

        #endregion

        #region filter design

        // second-order sections of 6 coefficients, each set to pass-through
        public static void InitSOS(float[] taps)
        {
            Array.Clear(taps, 0, taps.Length);
            // Coefficients 0 and 3 of each section are set to 1 and the rest to 0. The i + 3 bound
            // also sets them in a trailing partial section of at least four values.
            for (int i = 0; i + 3 < taps.Length; i += 6)
            {
                taps[i] = 1.0f;
                taps[i + 3] = 1.0f;
            }
        }

        static void InitSOS(double[] taps, int offset, int nsez)
        {
            // Only the nsez sections starting at offset are reset; the rest of the array is
            // untouched.
            Array.Clear(taps, offset, 6 * nsez);
            for (int i = 0; i < nsez; i++)
            {
                taps[offset + 6 * i] = 1.0;
                taps[offset + 6 * i + 3] = 1.0;
            }
        }

        // freq2, Q2: resonance of the speaker, for a Linkwitz transform
        static void DesignBand(EQFilterType type, float freq, float gain, float Q, float ripple, double[] taps, int idx, int SR, float freq2 = 0.0f, float Q2 = 0.0f)
        {
            double[] tmp = new double[6];
            // The wrapper fills a six-value scratch array, which is copied into the slot of band
            // idx at 6 * idx.
            DSPWrapper.DesignParametric_Wrapper(type, freq, gain, Q, ripple, freq2, Q2, tmp, SR);
            Array.Copy(tmp, 0, taps, 6 * idx, 6);
        }

        // bands of an EQ type, enabled in benable (allocated when null); returns the number of sections
        public static int EnableBandVector(EQType type, ref bool[] benable)
        {
            int nband;
            switch (type)
            {
                case EQType.GEQ30: nband = CommonDef.NUMBAND_GEQ30; break;
                case EQType.PEQ5p2:
                case EQType.GroupPEQ5: nband = CommonDef.NUMBAND_PEQ5; break;
                case EQType.PEQ10: nband = CommonDef.NUMBAND_PEQ10; break;
                case EQType.PhEQ: nband = CommonDef.NUMBAND_PhEQ; break;
                case EQType.Cust15_Cascade:
                case EQType.Cust15_Parallel: nband = CommonDef.NUMBAND_CustomEQ; break;
                default: nband = 0; break;
            }
            // A null array is sized NUMBAND_EQDSP; a supplied array keeps its length and is fully
            // overwritten, true for the first nband entries. An unhandled type gives 0 bands and
            // all false.
            if (benable == null)
                benable = new bool[CommonDef.NUMBAND_EQDSP];
            for (int i = 0; i < benable.Length; i++)
                benable[i] = i < nband;
            return nband;
        }

        // taps (6 per band, band i at 6 * i) of the bank of type; a type that is no single bank designs eq.curr_eq
        public static void DesignEqBank(EQType type, EQChannelParams eq, int SR)
        {
            bool[] benable = null;
            // A type with no bands of its own is replaced by eq.curr_eq, and the count is then
            // taken again for that type.
            if (EnableBandVector(type, ref benable) == 0)
                type = eq.curr_eq;
            eq.nSez = EnableBandVector(type, ref benable);
            // Every section is reset first, so a disabled or zero-gain band remains the neutral
            // section. bFlat stays true only if no band writes coefficients.
            InitSOS(eq.taps, 0, eq.taps.Length / 6);
            eq.bFlat = true;

            for (int i = 0; i < eq.nSez; i++)
            {
                switch (type)
                {
                    case EQType.GEQ30:
                        // dsp_gain follows the gain even when the gain is 0 and no section is
                        // designed.
                        eq.geq30[i].dsp_gain = eq.geq30[i].gain;
                        if (eq.geq30[i].gain != 0.0f)
                        {
                            DesignBand(EQFilterType.Bell_Buttw, freq_geq30[i], eq.geq30[i].gain, Q_GEQ30, 0.0f, eq.taps, i, SR);
                            eq.bFlat = false;
                        }
                        break;
                    case EQType.PEQ5p2:
                    case EQType.GroupPEQ5:
                    case EQType.PEQ10:
                        PEQFilterParams peq = (type == EQType.PEQ10) ? eq.peq10[i] : eq.peq5[i];
                        if (peq.enable)
                        {
                            // The speaker frequency and Q are passed to every PEQ band for the
                            // Linkwitz transform; PEQ10 reads peq10 and the other two types read
                            // peq5.
                            DesignBand(peq.type, peq.freq, peq.gain, peq.Q, peq.ripple, eq.taps, i, SR, eq.speaker_freq, eq.speaker_q);
                            eq.bFlat = false;
                        }
                        break;
                    case EQType.PhEQ:
                        if (eq.pheq[i].enable)
                        {
                            // The phase angle travels in the gain argument of the design call.
                            DesignBand(eq.pheq[i].type, eq.pheq[i].freq, eq.pheq[i].angle, eq.pheq[i].Q, 0.0f, eq.taps, i, SR);
                            eq.bFlat = false;
                        }
                        break;
                    case EQType.Cust15_Cascade:
                    case EQType.Cust15_Parallel:
                        // Custom bands are not designed; their precomputed taps are copied only
                        // when the band is both enabled and used.
                        if (eq.customeq[i].enable && eq.customeq[i].IsUsed)
                        {
                            Array.Copy(eq.customeq[i].taps, 0, eq.taps, 6 * i, 6);
                            eq.bFlat = false;
                        }
                        break;
                }
            }
        }

        // the group PEQ, designed at 48 kHz like GroupPresetParams does
        public static void DesignEqBank(GroupPresetParams group)
        {
            int SR = SRenum2SRval(SampleRateEnum._48000);
            // Only the first nPEQ sections are reset; a disabled band stays neutral.
            InitSOS(group.taps, 0, group.nPEQ);
            for (int i = 0; i < group.nPEQ; i++)
            {
                if (group.group_peq[i].enable)
                    DesignBand(group.group_peq[i].type, group.group_peq[i].freq, group.group_peq[i].gain, group.group_peq[i].Q, group.group_peq[i].ripple, group.taps, i, SR);
            }
        }

        // one band of the dynamic EQ: the static curve (gain), the target (gain_target) or the current one (gain_curr)
        public static void DesignEQDyn(EQDynCurve curve, EQDynFilterParams eq, int SR, float gain_curr)
        {
            // Each curve writes a different taps array, always at slot 0, so the three designs do
            // not overwrite one another.
            switch (curve)
            {
                case EQDynCurve.peq:
                    DesignBand(eq.type, eq.freq, eq.gain, eq.Q, 0.0f, eq.taps_peq, 0, SR);
                    break;
                case EQDynCurve.target:
                    DesignBand(eq.type, eq.freq, eq.gain_target, eq.Q, 0.0f, eq.taps_target, 0, SR);
                    break;
                case EQDynCurve.current:
                    DesignBand(eq.type, eq.freq, gain_curr, eq.Q, 0.0f, eq.taps_current, 0, SR);
                    break;
            }
        }

        // the system FIR of a channel (not the custom one): taps, decimation, length and error;
        // a low-pass cuts at freq2 (stop edge freq2_stop), a high-pass at freq1 (freq1_stop), a
        // band-pass passes freq1 to freq2
        public static void DesignFIRFilter(FIRChannelParams fir, int SR)
        {
            // Anything but true, including null on a nullable flag, designs the system filter.
            if (fir.bUseCustom == true)
                return;

            FIRFilterSystem sys = fir.system;
            bool bLP = sys.shape == FilterShape.LP;
            ProcessingDesignFIRImpl handle = DSPWrapper.CreateDesignFIRProcessing();
            // The low-pass uses freq2 and freq2_stop, the band-pass freq1 and freq2, and any other
            // shape freq1 and freq1_stop.
            DSPWrapper.DesignFIRProcessing_Wrapper(handle, sys.shape, sys.len_accurate, sys.max_len,
                bLP ? sys.freq2 : sys.freq1, bLP ? sys.freq2_stop : (sys.shape == FilterShape.BP ? sys.freq2 : sys.freq1_stop), sys.eigen_alpha, SR);

            int err = 0, decf = 1, len = sys.len_accurate;
            DateTime end = DateTime.Now.AddSeconds(10);
            // The result is polled every millisecond for up to 10 seconds. If the deadline passes
            // first, err, decf and len keep whatever values they hold at that point, starting from
            // 0, 1 and the previous length.
            while (!DSPWrapper.DesignFIRProcessing_IsDone(handle, ref err, ref decf, ref len, sys.taps_dec) && DateTime.Now < end)
                Thread.Sleep(1);
            // The handle is released whether or not the design finished, and only then are the
            // results stored.
            DSPWrapper.DisposeDesignFIRProcessing(handle);

            sys.error = (FIRFilterError)err;
            sys.decf = (FIRFilterDec)decf;
            sys.len_accurate = len;
        }

        #endregion
    }
}
