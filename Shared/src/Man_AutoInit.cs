/*
 * Manufacturer profile for MANID.AUTOINIT that sets only its ID, description and passwords,
 * keeping every other base default.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_AutoInit : Manufacturer
    {
        public Man_AutoInit()
            : base()
        {
            id_whole = MANID.AUTOINIT;

            description = "AutoInit";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;
        }
    }
}
