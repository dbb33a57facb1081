/*
 * Manufacturer profile for MANID.TALROTOR that, besides its ID, description and passwords, turns
 * on both the admin device and the admin user manager.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_Talrotor : Manufacturer
    {
        public Man_Talrotor()
            : base()
        {
            id_whole = MANID.TALROTOR;

            description = "Talrotor";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            // use admin
            bUseAdminDevice = true;
            // use admin features
            bAdminUserManager = true;
        }
    }
}
