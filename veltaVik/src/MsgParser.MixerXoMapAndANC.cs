/*
 * Decodes device replies into structures the caller supplies: an input-module mixer/crossover map,
 * an identified ANC path impulse response, and an older adaptive-filter reply. Each parser first
 * checks the opcode in byte 0 and answers DSPNOTSUPPORTED if it does not match. It then checks the
 * echoed channel, level or index fields before writing anything, so a rejected reply leaves the
 * targets untouched. Results come back as an ErrorLog code, and decoded values are written through
 * arrays and ref parameters.
 */
using System;
using Shared;
using CommonDefLibrary;

namespace veltaVik
{
    public partial class MsgParser
    {

        /// <summary>
        /// Fills up to 32 mixer map points per reply, starting at the point index in bytes 10-11,
        /// and bit 0 of flag byte 12 picks the layout. In the newer layout each point is written
        /// into a MixerMap entry at slot ch. In the older layout the points go into tmp_data's flat
        /// mixer arrays, and bUse is set to mark them filled. A negative point index yields
        /// DSPINVALIDDATA.
        /// </summary>
        public static ErrorLog Parse_GetInModuleMixerXoMap(uint rev, FWType fw_type, int exp_lv, int ch, byte[] ret_data, int len, ref ParseInMod_TmpData tmp_data, MixerMap[] xoinmap)
        {
            var errCode = ErrorLog.SUCCESS;
            bool isOutOfRange = false;


            if (ret_data[0] != DevOpcode.INMOD_ACK_MIXERXOMAP)
            {
                errCode = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                if (BitConverter.ToInt16(ret_data, 7) != ch)
                {
                    errCode = ErrorLog.GETPARAMS_CHMISMATCH;
                }
                else if (ret_data[9] != exp_lv)
                {
                    errCode = ErrorLog.GETPARAMS_LVMISMATCH;
                }
                else
                {
                    int pktIdx = BitConverter.ToInt16(ret_data, 10);

                    if (pktIdx < 0)
                    {
                        isOutOfRange = true;
                    }
                    else if ((ret_data[12] & 0x01) == 0x01)//new_version
                    {
                        // The count is clipped to the map's remaining room: with 64 entries and
                        // pktIdx 48, only 16 points are read. If pktIdx exceeds the length, the
                        // count goes negative and nothing is written.
                        int ptsToRead = Math.Min(32, xoinmap.Length - pktIdx);
                        for (int i = 0; i < ptsToRead; i++)
                        {
                            int devIdx = i / CommonDef.NUMCHDSP_MAX;
                            int devCh = i % CommonDef.NUMCHDSP_MAX;

                            // Mixer values arrive in half-units, so a byte of 13 becomes 6.5.
                            xoinmap[pktIdx + i].mixer_val[ch] = ret_data[13 + i] / 2.0;
                            // Input flags are a bitfield starting at byte 45 and sub flags one
                            // starting at byte 49, one bit per point, low bit first.
                            xoinmap[pktIdx + i].input[ch] = (((ret_data[45 + devIdx] >> devCh) & 0x01) == 0x01) ? true : false;
                            xoinmap[pktIdx + i].mixer_sub[ch] = (((ret_data[49 + devIdx] >> devCh) & 0x01) == 0x01) ? true : false;

                            // The result of CheckDoubleData is not used here, so it never turns
                            // the return code into DSPINVALIDDATA.
                            CheckDoubleData(ref xoinmap[pktIdx + i].mixer_val[ch], 0, DevOpcode.INMOD_GET_DATA);
                        }
                    }
                    else //old_version
                    {
                        tmp_data.mixer.bUse = true;

                        int ptsToRead = Math.Min(32, tmp_data.mixer.param.map.mixer_val.Length - pktIdx);

                        for (int i = 0; i < ptsToRead; i++)
                        {
                            // Eight points per byte: point 10 reads bit 2 of byte 46 for input and
                            // bit 2 of byte 50 for sub.
                            int devIdx = i / 8;
                            int devCh = i % 8;

                            tmp_data.mixer.param.map.mixer_val[pktIdx + i] = ret_data[13 + i] / 2.0;
                            tmp_data.mixer.param.map.input[pktIdx + i] = (((ret_data[45 + devIdx] >> devCh) & 0x01) == 0x01) ? true : false;
                            tmp_data.mixer.param.map.mixer_sub[pktIdx + i] = (((ret_data[49 + devIdx] >> devCh) & 0x01) == 0x01) ? true : false;

                            CheckDoubleData(ref tmp_data.mixer.param.map.mixer_val[pktIdx + i], 0, DevOpcode.INMOD_GET_DATA);
                        }
                    }
                }
            }

            if (isOutOfRange == true)
                errCode = ErrorLog.DSPINVALIDDATA;

            return errCode;
        }
        /// <summary>
        /// Handles three reply formats: an IR warning, the older protocol carrying 1024
        /// coefficients at once, and the newer one sending 256 coefficients per package with the
        /// mic, speaker, level and package index echoed back. IR needs room for 1024 entries under
        /// older firmware and for (iPkg+1)*256 entries under the newer format.
        /// </summary>
        public static ErrorLog Parse_GetANCIdentPath(uint rev, byte[] ret_data, int len, int exp_lv, int iMic, int iSpk, int iPkg, double[] IR, ref int delay, ref double noise)
        {
            var errCode = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.IDENT_ACK_ANCPATH && ret_data[0] != DevOpcode.IDENT_ACK_IRWARNING)
            {
                errCode = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                if (ret_data[0] == DevOpcode.IDENT_ACK_IRWARNING)
                {
                    // Bit 0 is tested before bit 1, so at most one warning code is reported.
                    if ((ret_data[1] & 1) == 1)
                    {
                        errCode = ErrorLog.INDENT_PLANT_INDUCTANCE_NEGATIVE;
                    }
                    else if (((ret_data[1] >> 1) & 1) == 1)
                    {
                        errCode = ErrorLog.INDENT_PLANT_IMPEDENCE_NEGATIVE;
                    }

                    if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_GETIRINFO))
                    {
                        // Noise is stored relative to 255: a byte of 200 gives -55.0.
                        noise = ret_data[2] - 255.0;
                    }
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.FWANC_UPDATEPROTOCOL))
                {
                    // Delay is a 32-bit integer in bytes 2-5, and the coefficients follow as
                    // 4-byte floats from byte 6.
                    delay = BitConverter.ToInt32(ret_data, 2);

                    for (int i = 0; i < 1024; i++)
                    {
                        float coeff = BitConverter.ToSingle(ret_data, 6 + (i * 4));
                        IR[i] = coeff;
                    }
                }
                else
                {
                    int _iMic = ret_data[7];
                    int _iSpk = ret_data[8];
                    byte _exp_lv = ret_data[9];
                    // Byte 11 packs a delay-present flag in bit 7 and the package index in bits
                    // 0-4, so up to 32 packages can be addressed.
                    bool includeDelay = ((ret_data[11] >> 7) & 1) == 1;
                    int _iPkg = ret_data[11] & 0x1F;

                    // These checks return at once and leave delay and IR unchanged when the reply
                    // belongs to another path or package.
                    if (_exp_lv != exp_lv)
                    {
                        return ErrorLog.GETPARAMS_LVMISMATCH;
                    }

                    if (iMic != _iMic)
                    {
                        return ErrorLog.GETPARAMS_CHMISMATCH;
                    }

                    if (iSpk != _iSpk)
                    {
                        return ErrorLog.GETPARAMS_CHMISMATCH;
                    }

                    if (_iPkg != iPkg)
                    {
                        return ErrorLog.IDXPCKGINCONSISTENT;
                    }

                    // Delay is overwritten only when the package says it carries one; otherwise
                    // the value from an earlier call is kept.
                    if (includeDelay == true)
                    {
                        delay = BitConverter.ToInt32(ret_data, 13);
                    }

                    for (int i = 0; i < 256; i++)
                    {
                        float coeff = BitConverter.ToSingle(ret_data, 25 + (i * 4));
                        // For example, package 3 fills IR[768] through IR[1023].
                        IR[(_iPkg * 256) + i] = coeff;
                    }
                }
            }

            return errCode;
        }

        public static ErrorLog Parse_GetANCAdaptFilter_deprecated(byte[] ret_data, int len, ref int idxMic, ref int idxSpk, double[] filter)
        {
            var errCode = ErrorLog.SUCCESS;

            if (ret_data[0] != 0x31)
                errCode = ErrorLog.DSPNOTSUPPORTED;
            else
            {
                // The low nibble holds the mic index and the high nibble the speaker index: 0x21
                // gives mic 1, speaker 2.
                idxMic = (ret_data[1] >> 0) & 0xF;
                idxSpk = (ret_data[1] >> 4) & 0xF;

                // The number of floats read from byte 2 onward is len capped at 512, and filter
                // must hold that many.
                for (int i = 0; i < Math.Min(len, 512); i++)
                {
                    float coeff = BitConverter.ToSingle(ret_data, 2 + (i * 4));
                    filter[i] = coeff;
                }
            }

            return errCode;
        }
    }
}
