namespace Shared
{
    /// <summary>
    /// The list of possible capabilities
    /// <para/> If you add new entry to LockGeneralList at index N, also make sure to add the corresponding entry to PermissionGeneral.items[N]
    /// </summary>
    public enum LockGeneralList
    {
        HideGroup,              //hide a visualization element
        HideSWEvents,              //hide a visualization element
        HideRealTime,
        HideLiveCtrl,
        HideBlockDiagram,
        HideAlternativeView,
        HideRowsINPin,          //hide part of a visualization element
        HideRowsINMod,          //hide part of a visualization element
        HideRowsXover,
        HideRowsOUTMod,
        HideRowsOUTPin,
        LockShowHideBlock,
        DisableRTA,
        HideOverview,
        LockIOPinTest,
        LockInspector,
        LockThermalManager,
        HideConnectionMatrix,
        LockNewVirtualDevice,
        speakerblock_manager,
        speakerblock_loadPreset,
        speakerblock_importFile,
        speakerblock_gainOverlay,
        speakerblock_delayOverlay,
        muteCh,
        pinEnable,
        mixerConnection,
        xoInConnection,
        xoOutConnection,
        splitOutConnection,
        inCodec,
        outCodec,
        updateFW,
        factoryRestore,
        finalizeDSP,
        limiterHW,
        ampliConfig,
        gpioConfig,
        samplerateChange,
        changeLive,
        loadSavePreset,
        saveFileSetup,
        bypassLocked,
        sourceMan_create,
        sourceMan_pinassign,
        streaming,
        changeIP,
        zoneManager,
        app_connection,
    }

    /// <summary>
    /// The list of possible manager configuration information areas
    /// </summary>
    public enum LockManConfig
    {
        function,
        block_lock,
        block_hide,
    }   
}
