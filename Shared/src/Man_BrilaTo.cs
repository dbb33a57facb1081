/*
 * Manufacturer profile for MANID.BRILATO, shown as "Music Technology", with the virtual back panel
 * enabled on top of the base defaults.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_BrilaTo : Manufacturer
    {
        public Man_BrilaTo()
            : base()
        {
            id_whole = MANID.BRILATO;

            description = "Music Technology";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            bVirtualBackPanelAvailable = true;
        }
    }
}
