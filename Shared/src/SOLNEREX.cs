/*
 * Declares value sets for models, status and control settings. Most have no explicit numbers, so
 * each member's value is its position counting from 0.
 */
namespace Shared
{
    /// <summary>
    /// _m10dB is 0 and _p4dB is 3, in declaration order.
    /// </summary>
    public enum HEDDmodeAD { _m10dB, _m4dB, _0dB, _p4dB }

    public enum SOLNEREXModel
    {
        Bass12,
        Bass08,
        Type05,
        Type07,
        Type20,
        Type30,
        DoubleSat,
        Type40,
        Type40Sub,
        /// <summary>
        /// ~0 is the int -1, which lies outside every model number. The explicit 9 on the next line
        /// keeps HB30A from restarting at 0 and colliding with Bass12.
        /// </summary>
        Unknown = ~0,
        HB30A = 9,
        HS55A = 10,
        HS30SA = 11,
        T50 = 12,
        TOP_TOP = 13,
        BOTTOM_BOTTOM = 14,
        DOUBLE_SUBSAT = 15,
        SAT_SAT = 16,
        SUBSAT_SUBSAT = 17,
        SPEAKER = 18,
        DEFAULT = 19,
        PS115C = 20,
        PS115CBass = 21,
        PS110C = 22,
        PS110CBass = 23,
        PS118C = 24,
        PS128CBass = 25,
        PS128C = 26,
        PS108C = 27,
        MTM_F08 = 28,
        MTW_117_F10 = 29,
        LTW_125_F12 = 30,
        XTW_164_F15 = 31,
        SW_215_F18 = 32,
        STM_T08 = 33,
        DW_217_F18 = 34,
        SP_220_F12 = 35,
        NSUB_ST10 = 36,
        NSUB_ST12 = 37,
        NSUB_true2100 = 38,
        NSUB_true3100 = 39,
        NSUB_h385_76_ND19 = 40,
        SOLNEREX_T = 41,
        SOLNEREX_BASS = 42,
        SOLNEREX_T_plus = 43,
        SOLNEREX_430 = 44,
        SOLNEREX_450 = 45,
        SOLNEREX_M20 = 46,
        SOLNEREX_370S = 47,
        SOLNEREX_350 = 48,
        SOLNEREX_370 = 49,
        SOLNEREX_430S = 50,
        SOLNEREX_350S = 51,
        SOLNEREX_MK7_2A = 52,
        SOLNEREX_MK7_2D = 53,
        SOLNEREX_MK7_4D = 54,
        SOLNEREX_MK7_4A = 55,
        SOLNEREX_MK7_4S = 56,
        SOLNEREX_MK7_6C = 57,
        SOLNEREX802 = 58,
        SOLNEREX804 = 59,
        SOLNEREX806 = 60,
        SOLNEREX602 = 61,
        SOLNEREX608 = 62,
        SOLNEREX610 = 63,
        SOLNEREX800 = 64,
        SOLNEREX600 = 65
    };
    public enum SOLNEREXStatus
    {
        /// <summary>
        /// Starting at 1 leaves the default value 0 with no named member.
        /// </summary>
        QCPassed = 1,
        Defect = 2
    };
    public enum SOLNEREXDesktopEQ
    {
        off,
        small,
        medium,
        big,
        /// <summary>
        /// NUMITEMS equals the count of members above it, here 4, and stays so only while it is
        /// last and no member gets an explicit value.
        /// </summary>
        NUMITEMS
    };
    public enum SOLNEREXLineariser
    {
        on_or_zeroph,
        off_or_flat,
        asterisk_or_off,
        NUMITEMS
    };
    public enum SOLNEREXCoP
    {
        ported,
        closed,
        NUMITEMS
    };
    public enum SOLNEREXBassRange
    {
        linear,
        extended,
        satellite,
        NUMITEMS
    };

    public enum SOLNEREXAsteriskCtrlID
    {
        /// <summary>
        /// ALL is -1, outside the explicit range 0 to 8 of the single IDs.
        /// </summary>
        ALL = -1,
        Volume = 0,
        Lineariser = 1,
        BassMode = 2,
        ShelvLow_or_Delay = 3,
        ShelvHigh_or_XoverFreq = 4,
        BassRange = 5,
        INSwitch = 6,
        ADGain = 7,
        DesktopEQ_or_Phase = 8,
    }

    public enum HEDDctrlID
    {
        /// <summary>
        /// Values follow declaration order, not the numbers in the names: pos12_Lineariser is 0,
        /// pos11_Volume is 5 and NUMITEMS is 6.
        /// </summary>
        pos12_Lineariser,
        pos13_CoP,
        pos23_LFRange,
        pos33_DesktopEQ,
        pos32_INSens,
        pos11_Volume,
        NUMITEMS
    }

    public enum SOLNEREXSubSat
    {
        SatHiPass,
        SubMute_SatFull
    }

    public enum IIROpenType
    {
        /// <summary>
        /// f64 starts at 1, so sigma is 6 and 0 names no type.
        /// </summary>
        f64 = 1,
        txt,
        csv,
        rew,
        lpif,
        sigma
    }
}
