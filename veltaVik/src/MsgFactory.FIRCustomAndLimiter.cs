/*
 * Builds the byte payloads that tell a device to load custom FIR coefficients (in one message or
 * in numbered packages), audio and standby settings, single-band and multiband limiters, limiter
 * bypass, an IIR filter and input module enable/config. Each static method works out len_send from
 * a LenSend constant or from revision checks, allocates send_data, writes an opcode header, packs
 * flags into bit fields and copies numbers in with BitConverter in the platform byte order. It
 * also returns the expected reply length in len_rcvd. The rev argument is compared against
 * CommonDef.GetFWRevChange thresholds to choose the layout and any optional fields. No state is
 * shared between methods, and each one returns ErrorLog.SUCCESS.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Text;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgFactory
    {
        public static ErrorLog Create_SendFIRCustom(UInt32 rev, int dir, int ch, FIRChannelParams param, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            // nCoef is the index of the last decimated tap, ceil(len / integer value of decf) - 1.
            // For example, if len is 1000 and decf's value is 4, ceil(250) - 1 = 249, so 250 taps
            // are sent.
            int nCoef = (int)Math.Ceiling((double)param.custom.len / (int)param.custom.decf) - 1;

            // Each tap adds 4 bytes after the fixed part, so taps_dec must hold at least nCoef + 1
            // entries or the copy loop below throws.
            len_send = LenSend.MISC_SEND_FIRCUSTOM + (nCoef + 1) * 4;
            len_rcvd = LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.IOMOD_SET_FIRCUSTOM;
            // This is a one-bit channel mask, so only ch 0–7 give a set bit inside the byte.
            send_data[2] = (byte)(1 << ch);
            // The fresh array starts at zero, so += on byte 3 acts like OR as long as the fields
            // do not overlap. Bits 3–4 carry 2 for a custom filter and 1 otherwise.
            send_data[3] += (byte)(((param.bUseCustom==true ? 2 : 1) & 3) << 3);
            send_data[3] += (byte)(0);

            FIRFilterDec decf;
            // The decimation code comes from original_decf unless that is _1, in which case the
            // current decf is used. nCoef above always divides by decf, not original_decf.
            if (param.custom.original_decf == FIRFilterDec._1) decf = param.custom.decf;
            else decf = param.custom.original_decf;
            // Bits 0–2 of byte 3 carry the decimation code; _3 encodes as 0, the same as _1.
            switch (decf)
            {
                case FIRFilterDec._1: send_data[3] += (0 << 0); break;
                case FIRFilterDec._2: send_data[3] += (1 << 0); break;
                case FIRFilterDec._4: send_data[3] += (2 << 0); break;
                case FIRFilterDec._8: send_data[3] += (3 << 0); break;
                case FIRFilterDec._16: send_data[3] += (4 << 0); break;
                case FIRFilterDec._3: send_data[3] += (0 << 0); break;
            }

            // Bit 7 is set for dir 0, and only for revisions at or above the HWPRESET threshold.
            if (rev >= CommonDef.GetFWRevChange(RevChange.HWPRESET)) send_data[3] += (byte)(dir == 0 ? 1 << 7 : 0);

            // The count field holds nCoef - 1 as 12 bits: the upper nibble goes in the low bits of
            // byte 4 and the low byte in byte 5. For example, nCoef 249 gives 248 = 0x0F8, so byte
            // 4 is 0x00 and byte 5 is 0xF8.
            send_data[4] = (byte)(((nCoef-1) & 0xF00) >> 8);
            // Bit 5 of byte 4 marks a filter whose file_name is exactly "Percept Filter", but only
            // on revisions that support the flag.
            if (rev >= CommonDef.GetFWRevChange(RevChange.SWFLAGinFIRCUSTOM) && param.custom.file_name == "Percept Filter") send_data[4] += (byte)(1 << 5);
            send_data[5] = (byte)((nCoef-1) & 0xFF);

            // Tap i occupies bytes 6 + 4i to 9 + 4i.
            for (int i = 0; i < nCoef+1; i++) Array.Copy(BitConverter.GetBytes(param.custom.taps_dec[i]), 0, send_data, 6 + i * 4, 4);

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// This is the packaged variant. The caller sends one message per iPkg, starting at 0, and
        /// sets bLast on the final package; each message carries up to FIRPKG_LEN taps.
        /// </summary>
        public static ErrorLog Create_SendFIRCustom_HL(UInt32 rev, int idMsg, bool bPerceptBlock, int dir, int iCh, int iPg, int iPkg, bool bLast, FIRChannelParams param, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            int nCoef = (int)Math.Ceiling((double)param.custom.len / (int)param.custom.decf) - 1;
            int nCoef_tot = nCoef + 1;
            // This package gets a full FIRPKG_LEN taps or whatever remains. For example, with a
            // package length of 64 and 250 taps, iPkg 3 gets min(64, 250 - 192) = 58. An iPkg past
            // the end makes this negative, and the allocation below then fails.
            int nCoef_pkg = Math.Min(CommonDef.FIRPKG_LEN, nCoef_tot - iPkg * CommonDef.FIRPKG_LEN);

            // The header is a fixed 16 bytes, followed by 4 bytes per tap in this package.
            len_send = 16 + nCoef_pkg * 4;
            len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.IOMOD_SET_FIRCUSTOM;
            // The message id goes in bytes 2–5; byte 1 stays zero.
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            send_data[6] = (byte)iPg;
            send_data[7] = (byte)(1 << iCh);
            // Only 5 bits hold the package number, so only packages 0–31 can be told apart.
            send_data[11] = (byte)(iPkg & 0x1F);                //[bit4-0 : pkgnum]
            send_data[11] += (byte)(dir == 0 ? 1 << 7 : 0);     //[bit7=0 : outmod/7=1 : inmod]
            send_data[12] += (byte)(bLast ? 1 : 0);

            // Bit 7 of byte 12 carries the percept-block flag, on newer revisions only; bit 0
            // marks the last package.
            if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR)) send_data[12] += (byte)(bPerceptBlock ? 1 << 7 : 0);

            // Byte 13 uses the same encoding as byte 3 of the single-message form: mode in bits
            // 3–4, percept flag in bit 5, decimation in bits 0–2.
            send_data[13] += (byte)(((param.bUseCustom == true ? 2 : 1) & 3) << 3);
            if (rev >= CommonDef.GetFWRevChange(RevChange.SWFLAGinFIRCUSTOM) && param.custom.file_name == "Percept Filter") send_data[13] += (byte)(1 << 5);

            FIRFilterDec decf;
            if (param.custom.original_decf == FIRFilterDec._1) decf = param.custom.decf;
            else decf = param.custom.original_decf;
            switch (decf)
            {
                case FIRFilterDec._1: send_data[13] += (0 << 0); break;
                case FIRFilterDec._2: send_data[13] += (1 << 0); break;
                case FIRFilterDec._4: send_data[13] += (2 << 0); break;
                case FIRFilterDec._8: send_data[13] += (3 << 0); break;
                case FIRFilterDec._16: send_data[13] += (4 << 0); break;
                case FIRFilterDec._3: send_data[13] += (0 << 0); break;
            }
            
            // This is the total count field, nCoef - 1, and not this package's count, so every
            // package repeats it.
            send_data[14] = (byte)(((nCoef - 1) & 0xF00) >> 8);
            send_data[15] = (byte)((nCoef - 1) & 0xFF);

            for (int i = 0; i < nCoef_pkg; i++)
            {
                // The tap index is offset by the package start within the full taps_dec array.
                float coef = param.custom.taps_dec[iPkg * CommonDef.FIRPKG_LEN + i];
                Array.Copy(BitConverter.GetBytes(coef), 0, send_data, 16 + i * 4, 4);
            }

            return ErrorLog.SUCCESS;
        }
        public static ErrorLog Create_SendAudioSettings(ProtocolTypeMan protocol, uint rev, bool bUnderTest, AudioDataSettings info, bool bFIRAlign, bool bLIMAlign, bool bHWLIMAlign, SourceGeneralSettings source_settings, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            // TDM & SourceSwitch
            len_send = LenSend.DEVINFO_SET_AUDIODATA;
            // A HighLevel protocol expects the longer acknowledgement length.
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            // Older firmware gets a truncated buffer: 3 bytes before SOURCESnMORE, and 15 bytes
            // (adding the source settings) before STANDBY_PARAMS.
            if (rev < CommonDef.GetFWRevChange(RevChange.SOURCESnMORE)) len_send = 3;
            else if (rev < CommonDef.GetFWRevChange(RevChange.STANDBY_PARAMS)) len_send = 3 + 12;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_SET_AUDIODATA;
            // Byte 1 holds the sample-rate enum in bits 0–2 and the frame-size enum in bits 3–7.
            send_data[1] = (byte)((byte)info.SampleRate & 7);
            send_data[1] += (byte)(((byte)info.FrameSize & 31) << 3);
            // Byte 2 holds the limiter, FIR and hardware-limiter align flags in bits 1–3; bit 0
            // stays clear.
            send_data[2] = (byte)(((bLIMAlign ? 1 : 0) & 1) << 1);
            send_data[2] += (byte)(((bFIRAlign ? 1 : 0) & 1) << 2);
            send_data[2] += (byte)(((bHWLIMAlign ? 1 : 0) & 1) << 3);

            if (rev >= CommonDef.GetFWRevChange(RevChange.MICFRONTREAR))
            {
                // Bits 6 and 7 of byte 2 carry the mic-front and Dante sample-rate flags. Byte 27
                // bit 0 carries the under-test flag, and bit 1 of the same byte is added further
                // down.
                send_data[2] += (byte)(((info.bMicFront ? 1 : 0) & 1) << 6);
                send_data[2] += (byte)(((info.bSRDante ? 1 : 0) & 1) << 7);
                send_data[27] = (byte)(bUnderTest ? 1 : 0);
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.STANDBY_PARAMS))
            {
                send_data[2] += (byte)(((info.standby.bEnable ? 1 : 0) & 1) << 5);
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.SOURCESnMORE) && source_settings != null)
            {
                // Attack and release are scaled by 1/1000. These three floats are skipped when
                // source_settings is null, which leaves bytes 3–14 at zero.
                Array.Copy(BitConverter.GetBytes((float)(source_settings.attack / 1000.0)), 0, send_data, 3, 4);
                Array.Copy(BitConverter.GetBytes((float)(source_settings.release / 1000.0)), 0, send_data, 3 + 4, 4);
                // The threshold is converted from dB to a linear amplitude, 10^(dB/20); for
                // example, -20 gives 0.1.
                Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, source_settings.threshold / 20.0)), 0, send_data, 3 + 8, 4);
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.STANDBY_PARAMS))
            {
                // The standby time, wakeup time and linear threshold go in bytes 15–26, using the
                // same dB conversion as the source threshold.
                Array.Copy(BitConverter.GetBytes((float)info.standby.tostandby_time), 0, send_data, 15, 4);
                Array.Copy(BitConverter.GetBytes((float)info.standby.wakeup_time), 0, send_data, 19, 4);
                Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, info.standby.threshold / 20)), 0, send_data, 23, 4);
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLISTANDBY))
            {
                // The amplifier-standby block mirrors the standby block: an enable bit in bit 1 of
                // byte 27 and three floats in bytes 28–39.
                send_data[27] += (byte)((info.amplistandby.bEnable ? 1 : 0) << 1);
                Array.Copy(BitConverter.GetBytes((float)info.amplistandby.tostandby_time), 0, send_data, 28, 4);
                Array.Copy(BitConverter.GetBytes((float)info.amplistandby.wakeup_time), 0, send_data, 32, 4);
                Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, info.amplistandby.threshold / 20)), 0, send_data, 36, 4);
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.WAKEUP_THRE))
            {
               // The wakeup threshold is written as a raw byte, with no dB conversion.
               send_data[40] = (byte)(info.standby.wakeup_thre);
            }

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendSingleLimiter(ProtocolTypeMan protocol, uint rev, int idMsg, int lv, int ch, LimiterChannelParams param, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            // Limiter v1.0.0
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.OUTMOD_SET_LIMITER;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            // Buffer length by revision: 18 bytes before ATTACKTIME, 22 before ADVLIMITER, and the
            // full LenSend size otherwise.
            if (rev < CommonDef.GetFWRevChange(RevChange.ATTACKTIME))
            {
                len_send = 18;
            }
            else if(rev < CommonDef.GetFWRevChange(RevChange.ADVLIMITER))
            {
                len_send = 22;
            }

            send_data = new byte[len_send];

            // The legacy layout uses the literal opcode 165 and reports a Standard payload with no
            // message id. The channel goes in the low nibble of byte 1.
            if (rev < CommonDef.GetFWRevChange(RevChange.ADVLIMITER))   // from HW PRESET: Switch the message acoording to revision.
            {
                msg_ver = PayloadVerMan.Standard;
                send_data[0] = 165;
                send_data[1] = (byte)(ch & 0x0F);
                // The peak and RMS thresholds go out as linear amplitudes; the release and
                // lookahead times are sent as given.
                Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, param.thPeak / 20)), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((float)(param.release_time)), 0, send_data, 6, 4);
                Array.Copy(BitConverter.GetBytes((float)(param.lookahead_time)), 0, send_data, 10, 4);
                Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, param.thRMS / 20)), 0, send_data, 14, 4);
                if (rev >= CommonDef.GetFWRevChange(RevChange.ATTACKTIME))
                {
                    // The attack time fits only because this revision range got the 22-byte
                    // buffer.
                    Array.Copy(BitConverter.GetBytes((float)(param.attack_time)), 0, send_data, 18, 4);
                }
            }
            else
            {
                // The newer layout has the message id in bytes 2–5, the channel as a 16-bit value
                // in bytes 7–8, lv in byte 9, and floats from byte 13 onwards.
                send_data[0] = DevOpcode.OUTMOD_SET_LIMITER;
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)ch), 0, send_data, 7, 2);
                send_data[9] = (byte)(lv);
                Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, param.thPeak / 20)), 0, send_data, 13, 4);
                Array.Copy(BitConverter.GetBytes((float)(param.release_time)), 0, send_data, 17, 4);
                Array.Copy(BitConverter.GetBytes((float)(param.lookahead_time)), 0, send_data, 21, 4);
                // When bUsedByLimHW is set, the RMS threshold is sent unconverted; otherwise it is
                // converted from dB to linear.
                Array.Copy(BitConverter.GetBytes(param.bUsedByLimHW ? (float)param.thRMS : (float)Math.Pow(10, param.thRMS / 20)), 0, send_data, 25, 4);
                Array.Copy(BitConverter.GetBytes((float)(param.attack_time)), 0, send_data, 29, 4);
                // Byte 33 holds the hardware flag in bit 0, peak enable in bit 5, RMS enable in
                // bit 6, and bit 7 is always set.
                send_data[33] = (byte)(param.bUsedByLimHW ? 1 : 0);
                send_data[33] += (byte)((param.bPeak ? 1 : 0) << 5);
                send_data[33] += (byte)((param.bRMS ? 1 : 0) << 6);
                send_data[33] += 1 << 7;            //Always apply attack time param.
                // The unchecked cast keeps only the low 16 bits of pinout_limhw, wrapping instead
                // of throwing in a checked context.
                Array.Copy(BitConverter.GetBytes(unchecked((short)param.pinout_limhw)), 0, send_data, 34, 2);
            }

            return ErrorLog.SUCCESS;
        }
        public static ErrorLog Create_SendMultiLimiter(ProtocolTypeMan protocol, bool[] vch, int lench, int iBand, LimiterMultibandChannelParams param, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.OUTMOD_SET_LIMITERMULTI;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.OUTMOD_SET_LIMITERMULTI;
            send_data[1] = 0;

            // Only the first min(lench, 8) entries of vch form the one-byte channel mask, so vch
            // must hold at least that many.
            int num = Math.Min(lench, 8);
            for (int i = 0; i < num; i++)
            {
                send_data[1] += (byte)(((vch[i] ? 1 : 0) & 1) << i);
            }

            // Byte 2 holds the band index in bits 0–2, band enable in bit 3 and the filter shape
            // in bits 4–5. Shapes other than HP, LP, BP and AP leave 0, which reads the same as
            // HP.
            send_data[2] = (byte)((byte)iBand & 7);
            send_data[2] += (byte)(((param.band[iBand].bEnable ? 1 : 0) & 1) << 3);
            switch (param.band[iBand].shape)
            {
                case FilterShape.HP: send_data[2] += 0 << 4;
                    break;
                case FilterShape.LP: send_data[2] += 1 << 4;
                    break;
                case FilterShape.BP: send_data[2] += 2 << 4; 
                    break;
                case FilterShape.AP: send_data[2] += 3 << 4; 
                    break;
            }

            // The five floats come from the selected band; the lookahead at byte 23 comes from the
            // channel params and is shared by all bands.
            Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, param.band[iBand].threshold / 20)), 0, send_data, 3, 4);
            Array.Copy(BitConverter.GetBytes((float)(param.band[iBand].release_time)), 0, send_data, 7, 4);
            Array.Copy(BitConverter.GetBytes((float)(param.band[iBand].attack_time)), 0, send_data, 11, 4);
            Array.Copy(BitConverter.GetBytes((float)(param.band[iBand].freq)), 0, send_data, 15, 4);
            Array.Copy(BitConverter.GetBytes((float)(param.band[iBand].Q)), 0, send_data, 19, 4);
            Array.Copy(BitConverter.GetBytes((float)(param.lookahead_time)), 0, send_data, 23, 4);

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendLimiterBypass(ProtocolTypeMan protocol, uint rev, int idMsg, int iPg, bool[] vch, bool bBypass, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            // Limiter v1.0.0
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.OUTMOD_SET_LIMITER_BYPASS;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            // Before HLMSG a 7-byte Standard payload with no message id is used; the ref outputs
            // are overwritten either way.
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 7;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.OUTMOD_SET_LIMITER_BYPASS;

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                // Up to 32 channels are packed LSB-first into 4 bytes. For example, channel 10
                // sets bit 2 of the second mask byte.
                int numAll = vch.Length;
                int num = Math.Min(32, numAll);
                for (int i = 0; i < num; i++)
                {
                    int idByte = i / 8;
                    int idBit = i % 8;
                    send_data[2 + idByte] += (byte)(((vch[i] ? 1 : 0) & 1) << idBit);
                }

                // The flag is inverted: 1 means the limiter is active and 0 means bypassed.
                send_data[6] = (byte)(bBypass ? 0 : 1);
            }
            else
            {
                // The newer layout adds the message id in bytes 2–5 and the page in byte 6, shifts
                // the mask to bytes 7–10, and moves the flag to byte 13.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[6] = (byte)iPg;

                int numAll = vch.Length;
                int num = Math.Min(32, numAll);
                for (int i = 0; i < num; i++)
                {
                    int idByte = i / 8;
                    int idBit = i % 8;
                    send_data[7 + idByte] += (byte)(((vch[i] ? 1 : 0) & 1) << idBit);
                }

                send_data[13] = (byte)(bBypass ? 0 : 1);
            }

            return ErrorLog.SUCCESS;
        }
        public static ErrorLog Create_SendIIRFilter(ProtocolTypeMan protocol, bool[] vch, int lench, IIRChannelParams param, bool bypass, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.INMOD_SET_IIRFILTER;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.INMOD_SET_IIRFILTER;

            // The channel mask sits in one byte, so only bits 0–7 of the shifted values land
            // there.
            int num = Math.Min(CommonDef.NUMCHDSP_MAX, lench);
            for (int i = 0; i < num; i++)
            {
                send_data[1] += (byte)(((vch[i] ? 1 : 0) & 1) << i);
            }

            // Each slope is encoded as its integer value / 6 - 1: slope2 goes in the high nibble
            // and slope1 in the low nibble. For example, a value of 24 gives 3.
            send_data[2] = (byte)((((int)param.slope2 / 6 - 1) & 15) * 16 + (((int)param.slope1 / 6 - 1) & 15));

            // Byte 3 holds prot2 in bits 0–2 for HP, prot1 in bits 3–5 for LP, and both for BP.
            if (param.shape == FilterShape.HP)
            {
                send_data[3] = (byte)((int)param.prot2 & 7);
            }
            else if (param.shape == FilterShape.LP)
            {
                send_data[3] = (byte)(((int)param.prot1 & 7) << 3);
            }
            else if (param.shape == FilterShape.BP)
            {
                send_data[3] = (byte)(((int)param.prot1 & 7) << 3);
                send_data[3] += (byte)((int)param.prot2 & 7);
            }
            else
            {
                // A shape with integer value -1 sets both protection fields to 7; any other shape
                // leaves them at 0.
                if ((int)param.shape == -1) send_data[3] += (7 << 3) + 7;
                else send_data[3] = 0;
            }
            // Bit 6 is set when the filter is not bypassed, and bit 7 marks phase inversion.
            send_data[3] += (byte)(((bypass ? 0 : 1) & 1) << 6);
            send_data[3] += (byte)(((param.phase_inv ? 1 : 0) & 1) << 7);

            Array.Copy(BitConverter.GetBytes((float)param.freq1), 0, send_data, 4, 4);
            Array.Copy(BitConverter.GetBytes((float)param.freq2), 0, send_data, 8, 4);

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendInModuleEnableAndConfig(ProtocolTypeMan protocol, uint rev, int idMsg, int ch, MixerMap mixer, GenericModuleParam param, bool[] bypass, List<int> link_list, List<bool> hidden_list, List<bool> apphidden_list, List<bool> overviewshown_list, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            // Generic Module Params v1.0.0
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.INMOD_SET_ENABLEANDCONFIG;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            // The bypass array must have at least 5 entries; each module is enabled when its entry
            // is false.
            bool bEnhance = !bypass[0];
            bool bFIR = !bypass[1];
            bool bLIM = !bypass[2];
            bool bNR = !bypass[3];
            bool bMIX = !bypass[4];

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.INMOD_SET_ENABLEANDCONFIG;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            // The channel goes in bytes 7–8 as a 16-bit value. Byte 13 then holds the FIR, limiter
            // and enhance enables in bits 5–7.
            Array.Copy(BitConverter.GetBytes((Int16)ch), 0, send_data, 7, 2);
            send_data[13] += (byte)(((bFIR ? 1 : 0) & 1) << 5);
            send_data[13] += (byte)(((bLIM ? 1 : 0) & 1) << 6);
            send_data[13] += (byte)(((bEnhance ? 1 : 0) & 1) << 7);
            
            //Config incl mute
            send_data[14] += (byte)((1) + (((param.bMute ? 1 : 0) & 1) << 1));
            // Byte 14 always has bit 0 set, holds mute in bit 1, and holds the NR and mixer
            // enables in bits 4 and 5.
            send_data[14] += (byte)(((bNR ? 1 : 0) & 1) << 4);
            send_data[14] += (byte)(((bMIX ? 1 : 0) & 1) << 5);
            // The zone id fills bytes 15–18, and the zone type keeps its low 6 bits in byte 19.
            Array.Copy(BitConverter.GetBytes((param.zone_id)), 0, send_data, 15, 4);
            send_data[19] = (byte)((int)param.zone_type & 63);

            // On newer revisions, byte 32 holds the crossover type in its low nibble; this sits
            // between the app-hidden bytes and the overview bytes.
            if(rev >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS)) send_data[32] = (byte)((byte)(param.zone_xotype) & 15);

            //prepare Link Array
            int mixoffset = 20;

            // Up to 16 link values are packed as 4-bit nibbles in bytes 20–27, with the even index
            // in the low nibble. For example, link_list[3] = 5 puts 0x50 into byte 21.
            int num = Math.Min(16, link_list.Count);
            for (int i = 0; i < num; i++)
            {
                int idByte = i / 2;
                int idBit = i % 2;
                send_data[mixoffset + idByte] += (byte)((link_list[i] & 15) << idBit * 4);
            }

            mixoffset += 8;
            // The hidden flags take bytes 28–29, one bit per entry, LSB-first.
            num = Math.Min(16, hidden_list.Count);
            for (int i = 0; i < num; i++)
            {
                int idByte = i / 8;
                int idBit = i % 8;
                send_data[mixoffset + idByte] += (byte)((hidden_list[i] ? 1 : 0) << idBit);
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS_inApp))
            {
                // The app-hidden flags take bytes 30–31 on revisions at or above
                // HIDDENBLOCKS_inApp.
                mixoffset += 2;
                num = Math.Min(16, apphidden_list.Count);
                for (int i = 0; i < num; i++)
                {
                    int idByte = i / 8;
                    int idBit = i % 8;
                    send_data[mixoffset + idByte] += (byte)((apphidden_list[i] ? 1 : 0) << idBit);
                }
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.CTRLinOVERVIEW))
            {
                // The offset is set outright rather than advanced, so the overview flags always
                // land in bytes 33–34, whichever earlier blocks were written.
                mixoffset = 33; //fixed to 33, 34th Byte
                num = Math.Min(16, overviewshown_list.Count);
                for (int i = 0; i < num; i++)
                {
                    int idByte = i / 8;
                    int idBit = i % 8;
                    send_data[mixoffset + idByte] += (byte)((overviewshown_list[i] ? 1 : 0) << idBit);
                }
            }

            return ErrorLog.SUCCESS;
        }
    }
}
