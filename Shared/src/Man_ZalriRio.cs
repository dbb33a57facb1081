/*
 * Manufacturer profile for MANID.ZALRIRIO, described as "Comma", with its passwords, the virtual
 * back panel enabled and the Comma logo.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_ZalriRio : Manufacturer
    {
        public Man_ZalriRio()
            : base()
        {
            id_whole = MANID.ZALRIRIO;

            description = "Comma";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            bVirtualBackPanelAvailable = true;

            iconlogo_ID = ManLogoIcon.Comma;
        }
    }
}
