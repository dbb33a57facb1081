/*
 * Enum with two DSP kinds: Input, which is 0, and OutputMod, 1.
 */
namespace Shared
{
    public enum DSPType
    {
        Input,
        OutputMod
    }
}
