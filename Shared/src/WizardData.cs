/*
 * Holds the identification-wizard settings as plain public fields. The constructor allocates every
 * array up front, so none of them starts null, and it starts with the default flag set, one zone
 * and the microphone check on. Other flags and counts keep their zero defaults.
 */
using CommonDefLibrary;

namespace Shared
{
    // identification-wizard parameters exchanged with the device (Create_SetWizardIdentParams / Parse_GetWizardIdentParams)
    public class WizardData
    {
        public byte[] rawdata;
        public bool bDefault;
        public int mic_idx;
        public int nzone;
        public float SNR;
        public int gainmax;
        public sbyte[][] pinin_idx;
        public sbyte[] pinout_idx;
        public sbyte[] inmod_info_zone;
        public int[] inmod_info_side;
        public int[][] zone;
        public int nm_id_zone;
        public bool bCheckNoisyEnv;
        public bool bCheckMic;

        public WizardData()
        {
            rawdata = new byte[LenSend.DEPRECATED_SET_IDENTINFO];
            bDefault = true;
            nzone = 1;
            // Sixteen rows each: two sbytes per pinin_idx row, and three ints per zone row, one
            // per WizardPerceptInfoIndex member.
            pinin_idx = new sbyte[16][];
            zone = new int[16][];
            for (int i = 0; i < 16; i++)
            {
                pinin_idx[i] = new sbyte[2];
                zone[i] = new int[3];
            }
            pinout_idx = new sbyte[16];
            inmod_info_zone = new sbyte[16];
            inmod_info_side = new int[16];
            bCheckMic = true;
        }
    }
}
