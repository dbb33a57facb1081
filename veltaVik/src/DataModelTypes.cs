/*
 * Values the device data model names and no table of the tree holds, valued from their use:
 * amplifier kinds written to and read from the board info (BoardInfo.pin_amplifier[].IDtype, where
 * 0 is no amplifier and a model <= 0 is left unset by SetAmpliConfig), parameter ids of the table
 * views, the block order of the module enable messages (the index is the bypass flag MsgFactory
 * reads for that block), the positions of the external hardware selectors, and block directions;
 * and Truncate, which cuts a label to the length the device stores.
 */
namespace veltaVik
{
    // amplifier kinds on the board (IDtype); CheckSOLNEREXAmpli and SetSOLNEREXModel match them
    public enum AmplifierIdType
    {
        HWTYPE_NONE = 0,
        HWTYPE_SOLNEREX07A,
        HWTYPE_SOLNEREX30A,
        HWTYPE_SOLNEREX55A,
        HWTYPE_SOLNEREX55W,
    }

    // amplifier kinds InitSOLNEREXAmpliModel puts on the board: same IDtype space, after the above
    public enum AmpliSelect
    {
        HEDDSUB1 = 5,
        HEDDSUB2,
        HEDDSUB3,
        SAT,
    }

    // table rows of the tabs that have no block (GetGenericParamsToTableList/Label)
    public enum TABLEID
    {
        GENERAL_LABEL = 0,
        GENERAL_ENABLE,
        GENERAL_MUTE,
        GENERAL_SOLO,
        GENERAL_SRC_LABEL,
        GENERAL_SRC_SIDE,
        GENERAL_PASSTHRU,
        SPKSETUP_PRESET_MUTE,
        SPKSETUP_PRESET_ZONE,
        SPKSETUP_PRESET_GROUP,
        ZONE_FMTMOD_MUTE,
        ZONE_FMTMOD_ZONE,
        SRC_LABEL,
        SRC_MUTE,
        SRC_GAIN,
        SRC_COLOR,
        SRC_INFO,
    }

    // table rows of a block: row 0 is the block's bypass (GenericBlockParams)
    public static class GenericParam
    {
        public enum ID
        {
            SAMPLE_RATE = 0,
            DELAY = 1,
        }
    }

    // input module blocks in the order of the bypass flags of Create_SendInModuleEnableAndConfig
    public enum InModBlocks
    {
        INPUT_EQ = 0,
        FIR = 1,
        FDSP_INPUT = 2,
        HPF = 3,
        INPUT_GAIN = 4,
        NUM = 5,
    }

    // output module blocks in the order of the bypass flags of Create_SendOutModuleEnable
    public enum OutModBlocks
    {
        OUTPUT_EQ = 0,
        PEAK_LIMITER = 1,
        CROSSOVER = 2,
        OUTPUT_GAINBOOST = 3,
        THERMAL_PROTECTION = 4,
        OUTPUT_GAIN = 5,
        PHASE_INVERTER = 6,
        OUTPUT_DELAY = 7,
        MULTI_LIMITER = 8,
        NUM = 9,
    }

    // positions of ExternalHWControl.num_pos: 0 is the switch SetManufacturerModel sets to 2 or 3 positions
    public enum HardwarePresetType
    {
        HW_PRESET_TYPE_SPSELECTMODE = 0,
        HW_PRESET_TYPE_RANGE = 1,
        HW_PRESET_TYPE_SELECTORZIN = 2,
    }

    // GenericBlockParams.direction: 0 input, 1 output; pins have their own
    public static class HWBlockDirection
    {
        public const int HW_DIRECTION_IN = 0;
        public const int HW_DIRECTION_OUT = 1;
        public const int HW_DIRECTION_PIN = 2;
    }

    // GetBlockTabList flags besides a direction
    public static class BlockListSearchFlag
    {
        public const int INCLUDE_ALL = -1;
        public const int INCLUDE_ONLY_ACTIVE = -2;
    }

    // crossover block direction 0: one way, each output channel is the first band of its own crossover
    public enum XoverDirection
    {
        GROUP_XO_FIRST = 0,
    }

    // LinkBlockManager.Copy: every live memory
    public enum dstPreset
    {
        ALL = -1,
    }

    public static class StringTruncate
    {
        public static string Truncate(this string s, int maxlen)
        {
            return (s.Length > maxlen) ? s.Substring(0, maxlen) : s;
        }
    }
}
