/*
 * Marks which blocks changed, with five arrays sized to CommonDef.NUMCHDSP_MAX_HL, a five-entry
 * bAudio3D array and four single flags. Every entry starts false, because new bool arrays and bool
 * fields default to false and nothing here sets them otherwise.
 */
using CommonDefLibrary;

namespace Shared
{
    // blocks changed on the device by another client (Parse_GetExternalChangeTab)
    public class ExternalChangeTab
    {
        public bool[] bPinIn;
        public bool[] bPinOut;
        public bool[] bModIn;
        public bool[] bModOut;
        public bool[] bZone;
        public bool[] bAudio3D;
        public bool bNoiseMasking;
        public bool bANC;
        public bool bBluetooth;
        public bool bMasterGain;

        public ExternalChangeTab()
        {
            bPinIn = new bool[CommonDef.NUMCHDSP_MAX_HL];
            bPinOut = new bool[CommonDef.NUMCHDSP_MAX_HL];
            bModIn = new bool[CommonDef.NUMCHDSP_MAX_HL];
            bModOut = new bool[CommonDef.NUMCHDSP_MAX_HL];
            bZone = new bool[CommonDef.NUMCHDSP_MAX_HL];
            bAudio3D = new bool[5];
        }
    }
}
