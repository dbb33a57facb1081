/*
 * Pairs an RGBLedType with one byte per colour channel.
 */
namespace Shared
{
    public class RGBLedInfo
    {
        public RGBLedType type;
        public byte r;
        public byte g;
        public byte b;
    }
}
