using System.ComponentModel;

namespace Shared
{
    /// <summary>
    /// The types of lock status values for View Layer values
    /// </summary>
    public enum LockType
    {
        [Description("Lock Type Value for NOT locked")] Unlocked = 0,
        [Description("Lock Type Value for FULLY locked")] FullLocked = 1,
    }
}
