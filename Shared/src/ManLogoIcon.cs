/*
 * Manufacturer logo choices; None is 0, so it is the default value.
 */
namespace Shared
{
    public enum ManLogoIcon
    {
        None, MELLETOR, Wellavan, Comma, VW
    }
}
