/*
 * Lists three channel generation modes, numbered Mute 0, Codec 1 and TestSign 2.
 */
namespace Shared
{
    public enum GenerateChannelType
    {
        Mute,
        Codec,
        TestSign
    };
}
