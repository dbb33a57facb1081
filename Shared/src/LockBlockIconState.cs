using System.ComponentModel;

namespace Shared
{
    /// <summary>
    /// Values for the lock icon of a block
    /// </summary>
    public enum LockBlockIconState
    {
        [Description("Hide Lock Icon")] HideIcon = -1,
        [Description("Password Level Lock Icon")] PswdLvl, 
        [Description("Advanced Level Lock Icon")] AdvLvl,
        [Description("Manufacturing Level Lock Icon")] ManLvl, 
        [Description("Unlocked Level Icon")] Unlk,
    }
}
