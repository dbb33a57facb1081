/*
 * Manufacturer profile for MANID.WIZARDPERCEPT that sets only its ID, description and passwords
 * and leaves every other base default.
 */
namespace Shared
{
    using CommonDefLibrary;

    public class Man_WizardPercept : Manufacturer
    {
        public Man_WizardPercept()
            : base()
        {
            id_whole = MANID.WIZARDPERCEPT;

            description = "Wizard Percept";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;
        }
    }
}
