using CommonDefLibrary;

namespace veltaVik
{
    /// <summary>
    /// Byte offsets in device replies (payload, [0] = opcode).
    /// With-message-ID replies: [2..5] idMsg, [7..8] channel, [9] level, [12] flags, data from [13].
    /// </summary>
    public enum DevGWIdx
    {
        OPCODE = 0,
        COMMAND = 1,                // secondary opcode after SECONDARY_MSG_ACK
        DATA0 = 1,                  // first data byte of a reply without message ID

        // PRESET_ACK_DATA
        PRESET_HASHID0 = 13,
        PRESET_FLAG1 = 17,
        PRESET_XO_MIXER0 = 18,
        PRESET_XO_OUT0 = 26,
        PRESET_XO_IN0 = 34,

        // INMOD_ACK_DATA with message ID
        CHSTART = 7,
        EXPERT = 9,
        GATE_WINDOW = 12,
        PARAM_GAIN = 13,
        PARAM_DELAY = 17,
        IN_ZONE_ID = 21,
        IN_ZONE_TYPE = 25,
        IN_ZONE_XOVTYPE = 26,
        IN_LINK_CH = 27,            // 8 bytes of links, 2 of hidden and 2 of app-hidden blocks follow
        IN_DSP_OVERVIEW_BLOCK = 39,
        PARAM_iir = 41,
        PARAM_FBmute = 51,
    }

    /// <summary>
    /// Bit indexes in device replies
    /// </summary>
    public enum DevBitIdx
    {
        PRESET_FLAG1_EMPTY = 0,
    }

    public static class DevSpec
    {
        public const int ZONE_NUM_MAX = 32;
    }

    public static class DEVICEINFO_FACTOR
    {
        public const int GPIO_CH_NUM_MAX = 32;
    }

    public partial class MsgParser
    {
        // INMOD_ACK_DATA before message ID (Parse_GetInModuleDataFromDSP_deprecated)
        private const int _STD_BYPASS = 1;
        private const int _STD_GAIN = 2;
        private const int _STD_DELAY = 6;
        private const int _STD_MOD_DATA = 404;
        private const int _STD_MIXOVER_DATA = _STD_MOD_DATA + 32;
        private const int _STD_MATMOD_FUNC = 519;
        private const int _STD_NMASK_CH = _STD_MATMOD_FUNC + 5;
        private const int _STD_LINKBLOCK = _STD_MATMOD_FUNC + 13;

        // EQ block, from byte 10 of the same reply
        private const int _GEQ_Ext30b = 0;
        private const int _PEQ5_BoE = 0;
        private const int _PEQ5_Type = 1;
        private const int _PEQ5_Gain = _PEQ5_Type + CommonDef.NUMBAND_PEQ5;
        private const int _PEQ5_Q = _PEQ5_Gain + CommonDef.NUMBAND_PEQ5 * 4;
        private const int _PEQ5_Freq = _PEQ5_Q + CommonDef.NUMBAND_PEQ5 * 4;
        private const int _PEQ10_BoE = 0;
        private const int _PEQ10_Type = 2;
        private const int _PEQ10_Gain = _PEQ10_Type + CommonDef.NUMBAND_PEQ10;
        private const int _PEQ10_Q = _PEQ10_Gain + CommonDef.NUMBAND_PEQ10 * 4;
        private const int _PEQ10_Freq = _PEQ10_Q + CommonDef.NUMBAND_PEQ10 * 4;
        private const int _PhEQ_BoE = 0;
        private const int _PhEQ_Type = 1;
        private const int _PhEQ_Angle = _PhEQ_Type + CommonDef.NUMBAND_PhEQ;
        private const int _PhEQ_Q = _PhEQ_Angle + CommonDef.NUMBAND_PhEQ * 4;
        private const int _PhEQ_Freq = _PhEQ_Q + CommonDef.NUMBAND_PhEQ * 4;
    }
}
