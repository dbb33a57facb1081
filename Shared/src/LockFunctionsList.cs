namespace Shared
{
    /// <summary>
    /// The list of possible capabilities
    /// <para/> if you add an entry at the END of LockFunctionsList remeber to add at the END of NumLockPermissions which = LockFunctionsList.Items.Length. 
    /// </summary>
    public enum LockFunctionsList
    {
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
        speakerblock_manager,
        speakerblock_overlay,
        speakerblock_load,
        streaming,
        changeIP,
        zoneManager,
        app_connection,
    }
}
