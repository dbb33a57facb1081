/*
 * Declares the TxRx enum, whose single member is SEND.
 */
namespace Shared.Model
{
    public enum TxRx
    {
        SEND
    }
}
