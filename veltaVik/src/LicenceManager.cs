using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Shared;

namespace veltaVik
{
    /// <summary>
    /// Licence words of a device (board info word and licence array).
    /// On the wire a word is RC4-encrypted, keyed by the device serial number, with the keystream
    /// taken from Defines.LICENCE_RC4KEY_OFFSET on; 0 stands for no licence.
    /// A decrypted word holds the licences in its low 32 bits (bit n = LicenceEnum n) and the low
    /// 32 bits of the serial number in its high 32 bits, so a word made for another device reads as 0.
    /// </summary>
    public class LicenceManager
    {
        private static ulong RC4Licence(ulong SN, ulong val)
        {
            byte[] data = BitConverter.GetBytes(val);
            byte[] skip = new byte[Defines.LICENCE_RC4KEY_OFFSET];
            RC4Engine rc4 = new RC4Engine();
            rc4.Init(true, new KeyParameter(BitConverter.GetBytes(SN)));
            rc4.ProcessBytes(skip, 0, skip.Length, skip, 0);
            rc4.ProcessBytes(data, 0, data.Length, data, 0);
            return BitConverter.ToUInt64(data, 0);
        }

        public static ulong CryptLicence(ulong SN, ulong lic)
        {
            if (lic == 0)
                return 0;
            return RC4Licence(SN, ((SN & 0xFFFFFFFF) << 32) | (lic & 0xFFFFFFFF));
        }

        public static ulong DeCryptLicence(ulong SN, ulong crypt)
        {
            if (crypt == 0)
                return 0;
            ulong word = RC4Licence(SN, crypt);
            if ((word >> 32) != (SN & 0xFFFFFFFF))
                return 0;
            return word & 0xFFFFFFFF;
        }

        /// <summary>
        /// The configuration wizard comes with the Percept licence.
        /// lic_array[0] is the board info word (counted when bWithBoardLicence), lic_array[1..] the licence array.
        /// </summary>
        public bool IsConfWizardActivated(ulong[] lic_array, bool bWithBoardLicence)
        {
            if (lic_array == null)
                return false;
            ulong mask = 1UL << (int)LicenceEnum.Percept;
            for (int i = bWithBoardLicence ? 0 : 1; i < lic_array.Length; i++)
            {
                if ((lic_array[i] & mask) != 0)
                    return true;
            }
            return false;
        }
    }
}
