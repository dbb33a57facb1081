/*
 * Manufacturer profile for MANID.TELRETOR setting only ID, description and passwords, with
 * CommonDefLibrary names written out in full.
 */
namespace Shared
{
    public class Man_Telretor : Manufacturer
    {
        public Man_Telretor()
            : base()
        {
            id_whole = CommonDefLibrary.MANID.TELRETOR;

            description = "Telretor";

            pswd_unlockdev = CommonDefLibrary.MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;
        }
    }
}
