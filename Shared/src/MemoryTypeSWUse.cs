/*
 * Memory use areas numbered from 1, so zero matches no member.
 */
namespace Shared
{
    public enum MemoryTypeSWUse
    {
        preset_mcu = 1,
        config = 2,
        log = 3,
        preset_dsp = 4,
    }
}
