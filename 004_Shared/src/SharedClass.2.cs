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
        SNduplicate     //Senarai SN sama dlm LiveNet.
    };

    public enum KeepAliveOpcode
    {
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

    public enum HelpOnlineFamilyEnum : int
    {
        ChildUI = 256,
        RadPane = 512,
        Block = 768
    }
}
