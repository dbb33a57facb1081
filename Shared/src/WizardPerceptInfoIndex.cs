/*
 * Its members take the implicit values 0, 1 and 2, matching the three ints allocated per zone row.
 */
namespace Shared
{
    // column of WizardData.zone
    public enum WizardPerceptInfoIndex
    {
        Idx_ident_zone_nm,
        Idx_ident_zone_name,
        Idx_ident_zone_neo
    }
}
