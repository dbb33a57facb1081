/*
 * Holds a device's password, lock flag, protected-function flags and LCD lock value, and keeps a
 * bindable LockStateIcon derived from them. Setting Password or IsLocked recomputes the icon, and
 * PropertyChanged fires only when the icon actually changes.
 */
using System.ComponentModel;
using CommonDefLibrary;

namespace Shared
{
    public class SecurityInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        private char[] password;	// password of the device
        public char[] Password
        {
            get { return password; }
            // Assigns the array reference and rederives the icon. Writing into the existing
            // array's elements bypasses this setter, so LockStateIcon is not updated.
            set { password = value; LockStateIcon = GetDeviceLockState(); }
        }

        public LockStruct lock_functions_manlvl;		// flags of protected functions
        public LockStruct lock_functions_pswdlvl;		// flag of protected functions
        private bool bLock;			// device is locked
        public bool IsLocked
        {
            get { return bLock; }
            set { bLock = value; LockStateIcon = GetDeviceLockState(); }
        }

        public int LCDpswd;			//the lcd flag of device's locking

        private DeviceLockStateIcon lockstateicon;
        public DeviceLockStateIcon LockStateIcon
        {
            get { return lockstateicon; }
            set { if (lockstateicon != value) { lockstateicon = value; OnPropertyChanged(new PropertyChangedEventArgs("LockStateIcon")); } }
        }

        public SecurityInfo()
        {
            // Starts with a six-character buffer, so Password is not null after construction.
            password = new char[6];
            lock_functions_manlvl = new LockStruct();
            lock_functions_pswdlvl = new LockStruct();

            // Derives the initial icon from the new buffer and from bLock, which defaults to
            // false.
            LockStateIcon = GetDeviceLockState();
        }

        private DeviceLockStateIcon GetDeviceLockState()
        {
            DeviceLockStateIcon icon = DeviceLockStateIcon.NoSet;

            // The lock flag only matters once Utility.PswdIsSet accepts the password. An unset
            // password gives NoSet even when bLock is true; otherwise bLock picks Locked or
            // Unlocked.
            if (!Utility.PswdIsSet(password))
                icon = DeviceLockStateIcon.NoSet;
            else
                if (bLock)
                    icon = DeviceLockStateIcon.Locked;
                else
                    icon = DeviceLockStateIcon.Unlocked;

            return icon;
        }

    }
}
