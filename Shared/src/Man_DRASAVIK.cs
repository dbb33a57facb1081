/*
 * Manufacturer profile for MANID.DRASAVIK that sets its ID, description and passwords and keeps
 * all other base defaults.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_DRASAVIK : Manufacturer
    {
        public Man_DRASAVIK()
            : base()
        {
            id_whole = MANID.DRASAVIK;

            description = "DRASAVIK";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;
        }
    }
}
