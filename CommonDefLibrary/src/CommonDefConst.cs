using System;

namespace CommonDefLibrary
{
    public static class CommonDef
    {
        // Addresses and ports. Device ids run 1..254 (StateMachine_ResolvesConflicts): 0 is the PC, 255 all.
        public const int PC_ADDR                    = 0;
        public const int DEV_BROADCAST_ADDRESS      = 255;
        public const int DEFAULT_SWPORT_DISC        = 31000;    // Shared.Defines.DEFAULT_SWPORT_DISCOVERY
        public const int DEFAULT_DEVPORT_COMM       = 31001;
        public const int CONNECTSOCKET_MAXATTEMPT   = 3;
        public const uint MULTICASTREQ_TIMEOUT      = 2000;     // ms
        public const uint INFINITE_TIMEOUT          = uint.MaxValue;

        // Packets: a 5-byte header (MsgParser.ParseReceivedPkg), FIR taps per packet (5-bit packet
        // index, 12-bit tap count: 32 x 128 = 4096 taps)
        public const int SIZEOFHEADER               = 5;
        public const int FIRPKG_LEN                 = 128;
        public const int DANTE_CMD_MAXLEN           = 256;
        public const int LOGDATA_MAXDATALEN         = 98;       // a log record fills its 400-byte slot (LogManager.LogData.StructSize)

        // Channels
        public const int NUMCHDSP_MAX               = 8;        // channels of one page (8-bit masks)
        public const int NUMCHDSP_MAX_HL            = 32;       // channels of one page with message id (32-bit masks)
        public const int NUMCHSW_MAX_DEPRECATED     = 64;       // after 8, 16, 32 (StateMachine_UpdateFirmware)
        public const int NUMCH_SOLNEREX_MAX         = 32;
        public const int NUMCH_HEAT                 = 2;
        public const int NUMCH_ARROW                = 4;
        public const int NUMDEVGROUP_MAX            = 8;        // ids at [2..9], labels from [10] (Create_SendGroupList)
        public const int NUM_LINK                   = 16;       // 8 bytes of 4-bit links
        public const int CURR_LIVE                  = -1;       // the current live memory, as lv -1 elsewhere

        // Bands and filter sections
        public const int NUMBAND_GEQ30              = 30;
        public const int NUMBAND_PEQ5               = 7;        // 5 peaking bands between two shelving ones
        public const int NUMBAND_PEQ5_NOSH          = 5;
        public const int NUMBAND_PEQ10              = 10;
        public const int NUMBAND_PhEQ               = 5;
        public const int NUMBAND_EQDSP              = 30;       // 30 types, gains, Qs, freqs (MsgParser.FIRAndEQ.cs)
        public const int NUMBAND_EQDYN              = 7;        // gains at 37, Qs at 65 (MsgFactory.cs)
        public const int NUMBAND_LIMITER            = 4;        // 2 shape bits each in one byte
        public const int NUMBAND_CustomEQ           = 15;       // EQType.Cust15_*
        public const int NUMBAND_VBASS              = 2;        // loudspeaker and timbre filters
        public const int XOVER_MAXSEZ               = 16;       // two slopes of up to 48 dB/oct, 6 dB a section
        public const int IIRFILTER_MAXSEZ           = 16;
        public const int VBFILTER_MAXSEZ            = 16;
        public const int FIR_SWMAXLEN_NODEC         = 32768;    // FIRFilterLen._32768
        public const int FIR_SWMAXLEN_DEC           = 32768;
        public const int PERCEPT_LENFIR_FIRpIIR     = 1;        // one coefficient beside the parallel IIR
        public const int BARKCURVE_LEN              = 24;       // floats from [2], the delay at [98]

        // Names, logs, memories
        public const int DSPNAME_MAXLEN             = 12;
        public const int DEVLOG_VECTDATALEN         = 16;       // 12 entries from [1], flags at [193]
        public const int MAX_ENTRY_LOG              = 1024;
        public const int SWDATALEN_MEMPRESET        = 256;
        public const int SWDATALEN_MEMCONFIG        = 256;
        public const int SWDATALEN_MEMLOG           = 256;

        public const FWType INVALID_FWTYPE          = FWType.Bootloader;

        // The admin unlock file key is not part of the sources: it is made for each process, so no file,
        // setting or test carries it.
        public static readonly string XMLADMIN_KEY  = Guid.NewGuid().ToString("N");

        // The firmware revision that brought a change. Firmware and software count revisions on one
        // scale (a device that is not physical reports the software revision as its firmware one, and
        // the code compares some changes with file and firmware revisions directly), so it is the
        // change's own RevChange value.
        public static int GetFWRevChange(int change)
        {
            return change;
        }
    }
}
