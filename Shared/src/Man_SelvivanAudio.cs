/*
 * Manufacturer profile using MANID.RASCHAUDIO with the description "Selvivan Audio", its
 * passwords, and the virtual back panel enabled.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_SelvivanAudio : Manufacturer
    {
        public Man_SelvivanAudio()
            : base()
        {
            id_whole = MANID.RASCHAUDIO;

            description = "Selvivan Audio";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            bVirtualBackPanelAvailable = true;
        }
    }
}
