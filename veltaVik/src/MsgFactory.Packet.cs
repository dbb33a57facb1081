/*
 * Frames a payload into msg in this order: receiver and sender addresses, then a length and index
 * field whose layout depends on the protocol, then a header checksum nibble, the payload, and a
 * trailing byte holding the payload's byte sum modulo 256. The return value is the buffer length:
 * header size plus payload plus one.
 */
using System;
using CommonDefLibrary;

namespace veltaVik
{
    public partial class MsgFactory
    {
        public static int CreateCompleteMessagePacket(byte rcv_address, byte snd_address, byte[] snd_data, int snd_size, int iPkg, 
                                                      bool bFirst, ProtocolTypeMan proto, ref byte[] msg)
        {
            int iLength = CommonDef.SIZEOFHEADER + snd_size + 1;
            msg = new byte[iLength];

            msg[0] = rcv_address;
            msg[1] = snd_address;

            // HighLevel carries snd_size - 1 as an 11-bit value across msg[2] and the low three
            // bits of msg[3], and always marks the packet first. For example, 300 bytes gives 299
            // = 0x12B, so msg[2] = 0x2B and msg[3] = 0x01.
            if(proto==ProtocolTypeMan.HighLevel)
            {
                msg[2] = (byte)((snd_size - 1) & 0xFF);
                msg[3] = (byte)(((snd_size - 1) >> 8) & 0x07);
                msg[4] = 0x04;
                bFirst=true;
            }
            else
            {
                msg[2] = (byte)(snd_size - 1);
                msg[3] = (byte)(iPkg & 0xFF);
                msg[4] = (byte)((iPkg >> 8) & 0x07);
            }

            if (bFirst)
            {
                msg[4] += 0x08;
            }

            // Sums the header nibbles except the high nibble of the last header byte. The low four
            // bits of the total go into the high nibble of msg[4], above the first flag (0x08) and
            // the three low bits.
            int nParity = 0;
            for(int i=0; i<CommonDef.SIZEOFHEADER; i++)
            {
                nParity += msg[i] & 0x0F;
                if(i < CommonDef.SIZEOFHEADER - 1)
                {
                    nParity += (msg[i] >> 4) & 0x0F;
                }
            }
            
            msg[4] += (byte)((nParity & 0x0F) << 4);

            Array.Copy(snd_data, 0, msg, CommonDef.SIZEOFHEADER, snd_size);

            nParity = 0;
            for(int i=0; i<snd_size; i++)
            {
                nParity += msg[CommonDef.SIZEOFHEADER + i];
            }
            msg[CommonDef.SIZEOFHEADER + snd_size] = (byte)(nParity);

            return iLength;
        }
    }
}
