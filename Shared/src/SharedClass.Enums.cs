/*
 * Enumerations shared across the namespace: device inconsistency states, keep-alive opcodes and
 * results, general-settings tabs and help families.
 */
namespace Shared
{
    public enum InconsistentState
    {
        IsCompatible,
        NumCh,
        FWString,
        ID,
        IPduplicate,    //Senarai IP sama dlm LiveNet.
        RescueMode,
        FWVerOutDate,
        FWVerUpDate,
        FWVerBuild,
        MicroError,
        ConnectionLost,
        DSPError,
        TCPFailed,
        StandBy,
        Manufacturer,
        LiveMem,
        FastDiscovery,
        Protection,
        TCPBusy,
        SNduplicate,    //Senarai SN sama dlm LiveNet.
        UPDATE_BOOT,
        WRONG_BOOT,
        WRONG_FW,
        WRONG_HW,
        PENDING_PASSWORD,
        SWITCH_FW_TIMEOUT_SM,
        InconsistentState_Incompatible,
        InconsistentState_IncompatibleHWPresetVer,
        MODEL_MISMATCH,
        questionable,
        Check,
        InconsistentBecauseOfFirmware,
        INCOMPATIBLE_FWVERSION_FILEPLAYCAPTURE
    };

    public enum KeepAliveOpcode
    {
        /// <summary>
        /// Numbering starts at 1, so test_ampli is 2 and no member has the value 0, the default of
        /// an unset field.
        /// </summary>
        standard = 1,
        test_ampli,
    }

    public enum KeepAliveErrorManagerRet
    {
        Continue = 0,
        ChangeInterval,
        Error,
    }

    public enum GeneralSettingsTab
    {
        general = 0,
        network,
        region,
        zones
    }

    /// <summary>
    /// Each value is a multiple of 256 (256, 512, 768), so the low eight bits are zero in every
    /// member.
    /// </summary>
    public enum HelpOnlineFamilyEnum : int
    {
        ChildUI = 256,
        RadPane = 512,
        Block = 768
    }
}
