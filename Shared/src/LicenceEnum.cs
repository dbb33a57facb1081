/*
 * Identifiers of licensable features; NotDef is -1, so Percept starts at 0.
 */
namespace Shared
{
    public enum LicenceEnum
    {
        NotDef = -1,  Percept, NoiseMasking, ANC, Bluetooth, MultiFW, Audio3D
    }
}
