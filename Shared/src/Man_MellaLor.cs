/*
 * Manufacturer profile for MANID.MELLALOR that sets its ID, description and passwords and enables
 * the virtual back panel.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_MellaLor : Manufacturer
    {
        public Man_MellaLor()
            : base()
        {
            id_whole = MANID.MELLALOR;

            description = "MellaLor";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            bVirtualBackPanelAvailable = true;
        }
    }
}
