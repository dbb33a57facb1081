/*
 * Manufacturer profile for MANID.SOLNEREX that sets its ID, description and passwords and allows
 * zone type to be set.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_SOLNEREX : Manufacturer
    {
        public Man_SOLNEREX()
            : base()
        {
            id_whole = MANID.SOLNEREX;

            description = "SOLNEREX";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            bCanSetZoneType = true;
        }
    }
}
