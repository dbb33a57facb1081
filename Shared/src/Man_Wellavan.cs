/*
 * Manufacturer profile for MANID.WELLAVAN with its own ID, description and passwords, the virtual
 * back panel enabled and the Wellavan logo selected.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_Wellavan : Manufacturer
    {
        public Man_Wellavan()
            : base()
        {
            id_whole = MANID.WELLAVAN;

            description = "Wellavan";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            bVirtualBackPanelAvailable = true;

            iconlogo_ID = ManLogoIcon.Wellavan;
        }
    }
}
