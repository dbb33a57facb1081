/*
 * Lists the numbers that make up a 16-bit device log entry id: three type values and 56 event
 * codes, so an entry id is one type value plus one event code. The fields are static readonly, not
 * const, so they cannot be used as switch case labels and must be compared with if tests. Every
 * value here is a plain int that callers combine; the class holds no other state.
 */
namespace CommonDefLibrary
{
    // Device log entry ids: the log type in the high byte, the event in the low byte
    // (LogManager.IDEntryToString). Read-only fields, so that the log shows their names.
    public static class DevLogOpcode
    {
        /// <summary>
        /// Each type value uses only the high byte, so adding an event gives the entry id. For
        /// example, LOGTYPE_DEVICEEVENT with FAN_STATUS gives 0x0200 + 31 = 0x021F, which is the
        /// value ParseLogData_Wrapper reads as a UInt16 from bytes 0-1 of an entry.
        /// </summary>
        public static readonly int LOGTYPE_DEVLOG      = 0x0100;
        public static readonly int LOGTYPE_DEVICEEVENT = 0x0200;
        /// <summary>
        /// 0x8000 sets the top bit of the 16-bit id, so its high byte differs from the 0x01 and
        /// 0x02 of the two device types.
        /// </summary>
        public static readonly int LOGTYPE_SWLOG       = 0x8000;   // as Shared.Opcode SW_* (0x80xx)

        /// <summary>
        /// Event codes run from 1 to 56 with no gaps and no repeats, and no event is 0. Every code
        /// fits the low byte, so combining one with a type value never changes the high byte.
        /// </summary>
        public static readonly int TIMER_START         = 1;
        public static readonly int FACTORY_DEF         = 2;
        public static readonly int PRESET_RESET        = 3;
        public static readonly int TS_UPDATED          = 4;
        public static readonly int FACTORY_DEF_AUTO    = 5;
        public static readonly int IP_CHANGED          = 6;
        public static readonly int IP_ASSIGNED_BY_DHCP = 7;
        public static readonly int FINALIZED           = 8;
        public static readonly int PRESET_SAVED        = 9;
        public static readonly int PRESET_LOADED       = 10;
        public static readonly int DSP_START           = 11;
        public static readonly int AUTOFINALIZE        = 12;
        public static readonly int SW_CONNECTED        = 13;
        public static readonly int SW_DISCONNECTED     = 14;
        public static readonly int EXT_CONNECTED       = 15;
        public static readonly int EXT_DISCONNECTED    = 16;
        public static readonly int IP_SWTCP_RESTART    = 17;
        public static readonly int DSP_START_ERR       = 18;
        public static readonly int EXCEPTION           = 19;
        public static readonly int ACK_NOT_OK          = 20;
        public static readonly int WDT_EXPIRED         = 21;
        public static readonly int BT_UART_RX          = 22;
        public static readonly int BT_UART_TX          = 23;
        public static readonly int POWERON             = 24;
        public static readonly int MCU_START           = 25;
        public static readonly int DSP_START_R549      = 26;
        public static readonly int DSP_START_ERR_R549  = 27;
        public static readonly int ACK_EVALIR          = 28;
        public static readonly int IP_AUTO_ASSIGNED    = 29;
        public static readonly int STANDBY             = 30;
        public static readonly int FAN_STATUS          = 31;
        public static readonly int RUNNING             = 32;
        public static readonly int POWER_STATUS        = 33;
        public static readonly int DANTE_STATUS        = 34;
        public static readonly int AMP_STATUS          = 35;
        public static readonly int DSP_START_ERR_R824  = 36;
        public static readonly int POWERON_R854        = 37;
        public static readonly int MCU_START_R854      = 38;
        public static readonly int DSP_START_R854      = 39;
        public static readonly int DSP_START_ERR_R854  = 40;
        public static readonly int SET_AUDIODATA       = 41;
        public static readonly int MEMORY_STATUS       = 42;
        public static readonly int SWITCH_FW           = 43;
        public static readonly int AUTOTEST_FLASH_REP  = 44;
        public static readonly int MCU_RESUME          = 45;
        public static readonly int REQ_DHCPADDR        = 46;
        public static readonly int RESET_STATS         = 47;
        public static readonly int FLASH_EDIT          = 48;
        public static readonly int TEMP_STATUS         = 49;
        public static readonly int CODEC_ERROR         = 50;
        public static readonly int ADC_ERROR           = 51;
        public static readonly int DAC_ERROR           = 52;
        public static readonly int DSP_RUN_ERR         = 53;
        public static readonly int SW_EXTINFO          = 54;
        public static readonly int FWDATA_RECOVERY     = 55;
        /// <summary>
        /// 56 is the highest event code in use; codes up to 255 still fit the low byte.
        /// </summary>
        public static readonly int CLOCK_ERROR         = 56;
    }
}
