/*
 * Mixer matrix sections; all is -1, and NUMITEMS follows output, so it equals 4.
 */
namespace Shared
{
    public enum MixerMatrixType
    {
        all = -1, input = 0, channel_in = 1, channel_out = 2, output = 3, NUMITEMS
    }
}
