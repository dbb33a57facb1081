/*
 * Three manufacturer profiles, each replacing the base ID, description and passwords in its
 * constructor. AlleVik and GardeZa are flagged as demo versions; AlleVik also enables the admin
 * user manager and fully locks the perceptout block, and NORLEFEN turns maps off.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_Allevik : Manufacturer
    {
        public Man_Allevik()
            : base()
        {
            bDemoVersion = true;
            // id_whole must be assigned before the password lookup below, which reads it; the base
            // constructor already ran that lookup with MANID.UNDEFINED.
            id_whole = MANID.ALLEVIK;

            description = "AlleVik";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;
            bAdminUserManager = true;
            // no percept out
            man_lock.blocks.perceptout = LockType.FullLocked;
        }
    }

    #region devil

    public class Man_GardeZa : Manufacturer
    {
        public Man_GardeZa()
            : base()
        {
            bDemoVersion = true;
            id_whole = CommonDefLibrary.MANID.GARDEZA;
            description = "GardeZa";

            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;
        }
    }
    #endregion devil

    public class Man_NORLEFEN : Manufacturer
    {
        public Man_NORLEFEN()
            : base()
        {
            id_whole = CommonDefLibrary.MANID.NORLEFEN;

            description = "NORLEFEN";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            bMapsAvaliable = false;
        }
    }
}
