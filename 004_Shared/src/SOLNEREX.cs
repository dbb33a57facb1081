namespace Shared
{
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
        Unknown = ~0
    };
    public enum SOLNEREXStatus
    {
        QCPassed = 1,
        Defect = 2
    };
    public enum SOLNEREXDesktopEQ
    {
        off,
        small,
        medium,
        big,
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
        f64 = 1,
        txt,
        csv,
        rew,
        lpif,
        sigma
    }
}
