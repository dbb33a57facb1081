/*
 * How a firmware update runs (StateMachine_UpdateFirmware and its export/import companion): wait
 * bar, reconnection, restore on the target firmware, upgrade rule, hardware-fix check, export and
 * import of the configuration around the update, and the manager row to report to.
 */
using Shared;

namespace veltaVik
{
    public enum UpdateFW_UpgradeRuleEnum
    {
        Nope = 0,          // always update
        OnlyUpgrade,       // only to a newer revision
        ifVerDifferent     // only to another revision
    }

    public enum UpdateFW_CheckHWFixEnum
    {
        Nope = 0,
        SetFix,            // write the hardware-fix revision of the database
        Check_n_setfix     // check it against the database first
    }

    public class UpdateFWFunctionFlagInterface
    {
        public WaitingParamsInterface hWaitBar = null;     // null: the device's own wait bar
        public bool bShowWaitBar = true;
        public bool bRestorOnTarget = true;
        public bool bReconnect = true;
        public UpdateFW_UpgradeRuleEnum bOnlyUpgrade = UpdateFW_UpgradeRuleEnum.Nope;
        public bool bShowWarning = true;
        public bool bManualReset = false;
        public bool bExit_ifChangeFWType = false;
        public UpdateFW_CheckHWFixEnum CheckHWFix = UpdateFW_CheckHWFixEnum.Nope;
        public bool bRemoveDevice = false;
        public bool bFromAutoInit = false;
        public bool bOnlyExtractAdminDev = false;
        public bool bFinlize_atStart = false;
        public bool bExit_ifReset = false;
        public SOLNEREXModel model_ref = (SOLNEREXModel)(-1);  // -1: no model check
        public int autoExportImport = 0;                      // 1 from factory, 2 for rescue
        public DeviceManElemInfo man_info = null;
    }
}
