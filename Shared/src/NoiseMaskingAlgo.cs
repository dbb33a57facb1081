/*
 * Single-member enum; masking has the value 0.
 */
namespace Shared
{
    public enum NoiseMaskingAlgo
    {
        masking
    }
}
