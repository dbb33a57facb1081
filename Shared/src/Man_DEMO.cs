/*
 * Manufacturer profile for MANID.DEMO that changes only ID, description and passwords from the
 * base defaults.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_DEMO : Manufacturer
    {
        public Man_DEMO()
            : base()
        {
            id_whole = MANID.DEMO;

            description = "Demo";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;
        }
    }
}
