/*
 * Decodes device reply buffers into caller-owned model objects: GPIO availability bitmaps, RGB LED
 * colors, external-change flag tables, input and output module settings, and hardware preset
 * positions. Each method first checks the opcode byte or bytes at the start of ret_data. On a
 * mismatch it returns DSPNOTSUPPORTED and leaves the outputs as they were; otherwise it reads
 * fields at fixed byte offsets and returns SUCCESS. Flags are bit-packed and read with
 * shift-and-mask, and gains use a 192-centred half-step encoding. The firmware revision rev picks
 * the header length and which optional fields exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDefLibrary;
using DSPComponent;


namespace veltaVik
{
    public partial class MsgParser
    {
        //-----------------------------------------------------------------------------------------
        public static ErrorLog Parse_GetAvailableGPIO(byte[] ret_data, int len, Shared.GPIOManager gpio)
        {
            // Result stays SUCCESS unless either header byte mismatches; in that case gpio is not
            // written at all.
            ErrorLog ret = ErrorLog.SUCCESS;

            // Byte 0 must be the secondary ack opcode and byte 1 the specific sub-ack, both
            // checked before any payload byte is read.
            if(ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else if(ret_data[1] != DevOpcode.DEVICE_ACK_AVAILABLEGPIO)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else // Success
            {
                // Input availability is 256 flags packed LSB-first into 32 bytes starting at
                // ret_data[2], so bytes 2..33. Example: i=10 gives pos 1, offset 2, meaning bit 2
                // of ret_data[3].
                int max_in = 256;
                for(int i = 0; i < max_in; i++)
                {
                    int pos = i / 8;
                    int offset = i % 8;
                    
                    var mask = ret_data[2 + pos];
                    // in_type_available must hold at least 256 entries, or the indexer throws
                    // before the output block is read.
                    gpio.in_type_available[i] = ((mask >> offset) & 0x01) == 0x01;
                }

                // Output availability is 128 flags in 16 bytes starting at 34, directly after the
                // input block (2+32=34), so bytes 34..49.
                int max_out = 128;
                for(int i = 0; i < max_out; i++)
                {
                    int pos = i / 8;
                    int offset = i % 8;

                    // Example: output i=17 gives pos 2, offset 1, meaning bit 1 of ret_data[36].
                    var mask = ret_data[34 + pos];
                    gpio.out_type_available[i] = ((mask >> offset) & 0x01) == 0x01;
                }

            }

            return ret;
        }

        //-----------------------------------------------------------------------------------------
        public static ErrorLog Parse_GetRGBColor(byte[] ret_data, int len, ref List<Shared.RGBLedInfo> list)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            
            // Same two-byte header check as the GPIO reply; on mismatch list is neither cleared
            // nor filled.
            if(ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else if(ret_data[1] != DevOpcode.DEVICE_ACK_RGBLEDCOLOR)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else // success
            {
                // LED records start at byte 13 and are 4 bytes each (type, r, g, b). At most 12
                // are read, so bytes 13..60.
                const int key_pos = 13;
                // Cleared before filling, so on success the list holds only records from this
                // reply.
                list.Clear();

                for(int i = 0; i < 12; i++)
                {
                    var type = (Shared.RGBLedType)ret_data[key_pos + i * 4];
                    // A None type ends the table and later records are ignored even if nonzero.
                    // Example: if record 3 is None, the list gets entries 0..2 only.
                    if(type == Shared.RGBLedType.None) break;
                    
                    Shared.RGBLedInfo tmp = new Shared.RGBLedInfo();
                    tmp.type = type;
                    tmp.r = ret_data[key_pos + i * 4 + 1];
                    tmp.g = ret_data[key_pos + i * 4 + 2];
                    tmp.b = ret_data[key_pos + i * 4 + 3];

                    list.Add(tmp);
                }
            }

            return ret;
        }

        //-----------------------------------------------------------------------------------------
        public static ErrorLog Parse_GetExternalChangeTab(UInt32 rev, int iPg, byte[] ret_data, int len, Shared.ExternalChangeTab param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            // This reply has a single opcode byte, so the payload begins at byte 1 rather than
            // byte 2.
            if(ret_data[0] != DevOpcode.EXTSERVER_ACK_CHANGETAB)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                // Four 4-byte bitmaps follow, each holding up to 32 flags for page iPg. limit
                // keeps key inside the target array; when the array is shorter than the page
                // start, limit is negative and the loop is skipped.
                int limit = Math.Min(32, param.bPinIn.Length - iPg * CommonDef.NUMCHDSP_MAX);
                for(int i = 0; i < limit; i++)
                {
                    // Byte and bit within the block come from NUMCHDSP_MAX, and key is the
                    // absolute index in bPinIn for page iPg.
                    int pos = i / CommonDef.NUMCHDSP_MAX;
                    int offset = i % CommonDef.NUMCHDSP_MAX;
                    int key = iPg * CommonDef.NUMCHDSP_MAX + i;
                    param.bPinIn[key] = ((((ret_data[1 + pos] >> offset) & 0x01) == 0x01) ? true : false);
                }

                // Module input flags come from the block starting at byte 5, right after the 4
                // pin-input bytes.
                limit = Math.Min(32, param.bModIn.Length - iPg * CommonDef.NUMCHDSP_MAX);
                for(int i = 0; i < limit; i++)
                {
                    int pos = i / CommonDef.NUMCHDSP_MAX;
                    int offset = i % CommonDef.NUMCHDSP_MAX;
                    int key = iPg * CommonDef.NUMCHDSP_MAX + i;
                    param.bModIn[key] = ((((ret_data[5 + pos] >> offset) & 0x01) == 0x01) ? true : false);
                }

                // Module output flags come from the block starting at byte 9.
                limit = Math.Min(32, param.bModOut.Length - iPg * CommonDef.NUMCHDSP_MAX);
                for(int i = 0; i < limit; i++)
                {
                    int pos = i / CommonDef.NUMCHDSP_MAX;
                    int offset = i % CommonDef.NUMCHDSP_MAX;
                    int key = iPg * CommonDef.NUMCHDSP_MAX + i;
                    param.bModOut[key] = ((((ret_data[9 + pos] >> offset) & 0x01) == 0x01) ? true : false);
                }

                // Pin output flags come from the block starting at byte 13, the last of the four
                // bitmaps (bytes 13..16).
                limit = Math.Min(32, param.bPinOut.Length - iPg * CommonDef.NUMCHDSP_MAX);
                for(int i = 0; i < limit; i++)
                {
                    int pos = i / CommonDef.NUMCHDSP_MAX;
                    int offset = i % CommonDef.NUMCHDSP_MAX;
                    int key = iPg * CommonDef.NUMCHDSP_MAX + i;
                    param.bPinOut[key] = ((((ret_data[13 + pos] >> offset) & 0x01) == 0x01) ? true : false);
                }

                // Bits 0 and 1 of byte 17 and of byte 18 each hold one global flag, independent of
                // iPg.
                param.bNoiseMasking = ((((ret_data[17] >> 0) & 0x01) == 0x01) ? true : false);
                param.bANC = ((((ret_data[17] >> 1) & 0x01) == 0x01) ? true : false);
                param.bBluetooth = ((((ret_data[18] >> 0) & 0x01) == 0x01) ? true : false);
                param.bMasterGain = ((((ret_data[18] >> 1) & 0x01) == 0x01) ? true : false);

                // Audio3D flags i=0..4 sit in bits 2..6 of byte 17, sharing that byte with noise
                // masking and ANC; bit 7 is not read.
                for(int i = 0; i < 5; i++)
                {
                    param.bAudio3D[i] = ((((ret_data[17] >> (i + 2)) & 0x01) == 0x01) ? true : false);
                }

                // Zone flags exist only from the SOURCEPARAMS_onZONE revision on. Older firmware
                // leaves bZone unchanged.
                if(rev >= CommonDef.GetFWRevChange(RevChange.SOURCEPARAMS_onZONE))
                {
                    limit = Math.Min(32, param.bZone.Length - iPg * CommonDef.NUMCHDSP_MAX);
                    for(int i = 0; i < limit; i++)
                    {
                        // Here bits per byte are fixed at 8 starting at byte 19. Example: i=9
                        // reads bit 1 of ret_data[20].
                        int pos = i / 8;
                        int offset = i % 8;
                        int key = iPg * CommonDef.NUMCHDSP_MAX + i;

                        param.bZone[key] = ((((ret_data[19 + pos] >> offset) & 0x01) == 0x01) ? true : false);
                    }
                }
            }

            return ret;
        }

        //-----------------------------------------------------------------------------------------
        public static ErrorLog Parse_GetInModuleExternalChange(UInt32 rev, FWType fw_type, byte[] ret_data, int len, 
                                                               ref Shared.ParseInMod_TmpData tmp_data, double[] xomixerval)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if(ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else if(ret_data[1] != DevOpcode.EXTSERVER_ACK_INMODDATA)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else // success
            {
                // All offsets below are relative to KEY. It is 13 for HLMSG-revision firmware and
                // later, and 2 for older replies. The page iPg comes from byte 6 only in the newer
                // format; older replies always fill page 0.
                int KEY = 13;
                int iPg = 0;
                if(rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
                {
                    KEY = 2;
                }
                else
                {
                    iPg = ret_data[6];
                }

                // The mixer is never bypassed, regardless of the flags byte.
                tmp_data.mixer.bBypass = false; // always on

                // In flags byte KEY+0 a set bit means the block is active, so bypass is the
                // inverse. Bit map: 0 gain, 1 delay, 2 EQ, 3 mute (direct), 4 ANC, 7 noise mask.
                tmp_data.gain.bBypass = (((ret_data[KEY + 0] >> 0) & 0x01) == 0x01) ? false : true;
                tmp_data.delay.bBypass = (((ret_data[KEY + 0] >> 1) & 0x01) == 0x01) ? false : true;
                tmp_data.eq.bBypass = (((ret_data[KEY + 0] >> 2) & 0x01) == 0x01) ? false : true;
                tmp_data.anc.bBypass = (((ret_data[KEY + 0] >> 4) & 0x01) == 0x01) ? false : true;
                tmp_data.bMute = (((ret_data[KEY + 0] >> 3) & 0x01) == 0x01) ? true : false;

                tmp_data.gain.bUse = true;
                tmp_data.delay.bUse = true;

                // Gain is stored in half-steps with 192 as zero. Example: 180 becomes (180-192)/2
                // = -6.0, and 200 becomes 4.0.
                tmp_data.gain.param.gain = (ret_data[KEY + 2] - 192) / 2.0;
                tmp_data.gain.param.dsp_value = tmp_data.gain.param.gain;

                tmp_data.gain.param.bPhaseInv = (((ret_data[KEY + 1] >> 0) & 0x01) == 0x01) ? true : false;

                // Delay is a signed 16-bit value at KEY+3..KEY+4, read in machine byte order and
                // scaled down by 100000. Example: 4800 becomes 0.048.
                Int16 value = BitConverter.ToInt16(ret_data, KEY + 3);
                tmp_data.delay.param.delay_time = (double)value / 100000.0;
                tmp_data.delay.param.dsp_value = tmp_data.delay.param.delay_time;

                // These checks run after dsp_value was copied, so any change they make through ref
                // is not reflected in dsp_value.
                CheckDoubleData(ref tmp_data.gain.param.gain, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                CheckDoubleData(ref tmp_data.delay.param.delay_time, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);

                // EQ
                tmp_data.eq.bUse = true;
                // The EQ type sits in bits 5..7 of KEY+1, whose bit 0 is phase invert. Example:
                // 0x41 gives type 2 (PEQ10) with phase inverted; keys 3..7 map to Unknown.
                byte eq_type_key = (byte)((ret_data[KEY + 1] >> 5) & 0x07);
                switch(eq_type_key)
                {
                    case 0: tmp_data.eq.param.curr_eq = EQType.GEQ30; break;
                    case 1: tmp_data.eq.param.curr_eq = EQType.PEQ5p2; break;
                    case 2: tmp_data.eq.param.curr_eq = EQType.PEQ10; break;
                    default: tmp_data.eq.param.curr_eq = EQType.Unknown; break;
                }

                if(tmp_data.eq.param.curr_eq >= EQType.EnumLast)
                {
                    tmp_data.eq.param.curr_eq = EQType.Unknown;

                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }

                // GEQ band gains are one byte per band from KEY+73, using the same 192-centred
                // half-step encoding as the main gain.
                if(tmp_data.eq.param.curr_eq == EQType.GEQ30) // geq
                {
                    for(int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                    {
                        tmp_data.eq.param.geq30[i].gain = (ret_data[KEY + 73 + i] - 192) / 2.0f;

                        CheckFloatData(ref tmp_data.eq.param.geq30[i].gain, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                    }
                }
                else if(tmp_data.eq.param.curr_eq == EQType.PEQ5p2) // peq
                {
                    // PEQ5 layout: enable bit i in KEY+69, filter type in the low 6 bits of
                    // KEY+103+i, gain at KEY+73+i, Q at KEY+133+i, and frequency as Int16 at
                    // KEY+163+2i.
                    for(int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                    {
                        tmp_data.eq.param.peq5[i].enable = ((ret_data[KEY + 69] >> i & 0x01) == 0x01) ? true : false;
                        tmp_data.eq.param.peq5[i].type = (EQFilterType)(ret_data[KEY + 103 + i] & 0x3F);

                        // For these five filter types no gain is read, so the band keeps whatever
                        // gain tmp_data already held.
                        if(tmp_data.eq.param.peq5[i].type != EQFilterType.Custom &&
                           tmp_data.eq.param.peq5[i].type != EQFilterType.AllPass_180 &&
                           tmp_data.eq.param.peq5[i].type != EQFilterType.BandPass_Buttw &&
                           tmp_data.eq.param.peq5[i].type != EQFilterType.Notch &&
                           tmp_data.eq.param.peq5[i].type != EQFilterType.ResonantHP)
                        {
                            tmp_data.eq.param.peq5[i].gain = (ret_data[KEY + 73 + i] - 192) / 2.0f;
                        }

                        // Q is sent in tenths. Example: 7 becomes 0.7 and 25 becomes 2.5.
                        tmp_data.eq.param.peq5[i].Q = (float)(ret_data[KEY + 133 + i] / 10.0);

                        // Each band's frequency takes two bytes. Example: band 2 reads
                        // KEY+167..KEY+168.
                        value = BitConverter.ToInt16(ret_data, KEY + 163 + i * 2);
                        tmp_data.eq.param.peq5[i].freq = (float)value;
                    }

                    // A second pass runs after all bands are decoded. Out-of-range types fall back
                    // to Bell_Buttw and are logged. Ripple is not decoded here but is still
                    // checked as it stands.
                    for(int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                    {
                        if(tmp_data.eq.param.peq5[i].type >= EQFilterType.LastEnum)
                        {
                            tmp_data.eq.param.peq5[i].type = EQFilterType.Bell_Buttw;

                            OutDebugInvalidData(DevOpcode.EXTSERVER_ACK_INMODDATA);
                        }

                        CheckFloatData(ref tmp_data.eq.param.peq5[i].gain, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                        CheckFloatData(ref tmp_data.eq.param.peq5[i].Q, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                        CheckFloatData(ref tmp_data.eq.param.peq5[i].freq, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                        CheckFloatData(ref tmp_data.eq.param.peq5[i].ripple, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                    }
                }
                else if(tmp_data.eq.param.curr_eq == EQType.PEQ10) // peq 10 band
                {
                    // Ten enable bits span two bytes. Example: band 9 gives pos 1, offset 1,
                    // meaning bit 1 of KEY+70. Other per-band offsets match the PEQ5 layout.
                    for(int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                    {
                        int pos = i / 8;
                        int offset = i % 8;

                        tmp_data.eq.param.peq10[i].enable = ((ret_data[KEY + 69 + pos] >> offset & 0x01) == 0x01) ? true : false;
                        tmp_data.eq.param.peq10[i].type = (EQFilterType)(ret_data[KEY + 103 + i] & 0x3F);

                        if(tmp_data.eq.param.peq10[i].type != EQFilterType.Custom &&
                           tmp_data.eq.param.peq10[i].type != EQFilterType.AllPass_180 &&
                           tmp_data.eq.param.peq10[i].type != EQFilterType.BandPass_Buttw &&
                           tmp_data.eq.param.peq10[i].type != EQFilterType.Notch &&
                           tmp_data.eq.param.peq10[i].type != EQFilterType.ResonantHP)
                        {
                            tmp_data.eq.param.peq10[i].gain = (ret_data[KEY + 73 + i] - 192) / 2.0f;
                        }

                        tmp_data.eq.param.peq10[i].Q = (float)(ret_data[KEY + 133 + i] / 10.0);

                        value = BitConverter.ToInt16(ret_data, KEY + 163 + i * 2);
                        tmp_data.eq.param.peq10[i].freq = (float)value;
                    }

                    for(int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                    {
                        if(tmp_data.eq.param.peq10[i].type >= EQFilterType.LastEnum)
                        {
                            tmp_data.eq.param.peq10[i].type = EQFilterType.Bell_Buttw;

                            OutDebugInvalidData(DevOpcode.EXTSERVER_ACK_INMODDATA);
                        }

                        CheckFloatData(ref tmp_data.eq.param.peq10[i].gain, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                        CheckFloatData(ref tmp_data.eq.param.peq10[i].Q, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                        CheckFloatData(ref tmp_data.eq.param.peq10[i].freq, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                        CheckFloatData(ref tmp_data.eq.param.peq10[i].ripple, 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                    }
                }

                // Core Matrix
                tmp_data.mixer.bUse = true;

                // The entry count follows firmware revision: 8 before the _16CHANNEL revision, 16
                // before _32CHANNEL, otherwise 32.
                int max_matrix = 32;
                if(rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    max_matrix = 8;
                }
                
                else if(rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL))
                {
                    max_matrix = 16;
                }
                
                // Mixer values start at KEY+5 in half-units (example: 10 becomes 5.0) and are
                // written at the page offset, clamped to the array length.
                int limit = Math.Min(max_matrix, tmp_data.mixer.param.map.mixer_val.Length - iPg * CommonDef.NUMCHDSP_MAX);
                for(int i = 0; i < limit; i++)
                {
                    tmp_data.mixer.param.map.mixer_val[iPg * CommonDef.NUMCHDSP_MAX + i] = ret_data[KEY + 5 + i] / 2.0;

                    CheckDoubleData(ref tmp_data.mixer.param.map.mixer_val[iPg * CommonDef.NUMCHDSP_MAX + i], 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                }

                // The second matrix always starts at KEY+37, 32 bytes after the first, even when
                // max_matrix is only 8 or 16.
                limit = Math.Min(max_matrix, xomixerval.Length - iPg * CommonDef.NUMCHDSP_MAX);
                for(int i = 0; i < limit; i++)
                {
                    xomixerval[iPg * CommonDef.NUMCHDSP_MAX + i] = ret_data[KEY + 37 + i] / 2.0;

                    CheckDoubleData(ref xomixerval[iPg * CommonDef.NUMCHDSP_MAX + i], 0, DevOpcode.EXTSERVER_ACK_INMODDATA);
                }

                // Noise masking uses bit 7 of the flags byte and is marked in use only for NMA
                // firmware.
                if(fw_type == FWType.NMA)
                {
                    tmp_data.nmask.bUse = true;
                    tmp_data.nmask.bBypass = (((ret_data[KEY + 0] >> 7) & 0x01) == 0x01) ? false : true;
                }

                // For ANC firmware, bit 5 is the first mute. The second mute has its own bit 6
                // only from SPLITANCMUTE on; earlier it mirrors the first.
                if(fw_type == FWType.ANC)
                {
                    tmp_data.anc.bUse = true;
                    tmp_data.anc.bBypass = (((ret_data[KEY + 0] >> 4) & 0x01) == 0x01) ? false : true;

                    tmp_data.anc.param.bMute1 = (((ret_data[KEY + 0] >> 5) & 0x01) == 0x01) ? true : false;

                    if(rev >= CommonDef.GetFWRevChange(RevChange.SPLITANCMUTE))
                    {
                        tmp_data.anc.param.bMute2 = (((ret_data[KEY + 0] >> 6) & 0x01) == 0x01) ? true : false;
                    }
                    else
                    {
                        tmp_data.anc.param.bMute2 = tmp_data.anc.param.bMute1;
                    }
                }

                // Audio3D data sits at KEY+227..229: bit 3 enables it, bits 4..7 give the upmixer
                // type, and the next two bytes are angle and speed raw values converted by
                // DSPWrapper. Random speed is copied from circular speed.
                if(rev >= CommonDef.GetFWRevChange(RevChange.AUDIO3D_3RDPART) && fw_type == FWType.Audio3D)
                {
                    tmp_data.audio3D.bUse = true;
                    tmp_data.audio3D.bBypass = (((ret_data[KEY + 227] >> 3) & 0x01) == 0x01) ? false : true;
                    tmp_data.audio3D.param.upmixer.type = (Shared.UpmixerType)((ret_data[KEY + 227] >> 4) & 0x0F);

                    tmp_data.audio3D.param.upmixer.fixedupmix.angle = DSPWrapper.ConvertUpmixerAngle_Wrapper(ret_data[KEY + 228]);
                    tmp_data.audio3D.param.upmixer.circular.speed = DSPWrapper.ConvertUpmixerSpeed_Wrapper(ret_data[KEY + 229]);
                    tmp_data.audio3D.param.upmixer.random.speed = tmp_data.audio3D.param.upmixer.circular.speed;
                }
            }

            return ret;
        }

        //-----------------------------------------------------------------------------------------
        public static ErrorLog Parse_GetOutModuleExternalChange(UInt32 rev, byte[] ret_data, int len, ref Shared.ParseOutMod_TmpData tmp_data)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if(ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else if(ret_data[1] != DevOpcode.EXTSERVER_ACK_OUTMODDATA)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else // success
            {
                // KEY is selected as in the input module, but output replies have no page byte, so
                // no page offset is applied.
                int KEY = 13;
                if(rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
                {
                    KEY = 2;
                }

                // Flag bits 0..5 enable gain, delay, eqout1, eqout2, limiter and multi-limiter,
                // and bit 7 is mute. Bit 6 is not read.
                tmp_data.gain.bBypass = (((ret_data[KEY + 0] >> 0) & 0x01) == 0x01) ? false : true;
                tmp_data.delay.bBypass = (((ret_data[KEY + 0] >> 1) & 0x01) == 0x01) ? false : true;
                tmp_data.eqout1.bBypass = (((ret_data[KEY + 0] >> 2) & 0x01) == 0x01) ? false : true;
                tmp_data.eqout2.bBypass = (((ret_data[KEY + 0] >> 3) & 0x01) == 0x01) ? false : true;
                tmp_data.limiter.bBypass = (((ret_data[KEY + 0] >> 4) & 0x01) == 0x01) ? false : true;
                tmp_data.multilim.bBypass = (((ret_data[KEY + 0] >> 5) & 0x01) == 0x01) ? false : true;
                tmp_data.bMute = (((ret_data[KEY + 0] >> 7) & 0x01) == 0x01) ? true : false;

                // EQ
                tmp_data.eqout1.bUse = true;
                // The EQ type uses the same 3-bit encoding as the input module. Only eqout1 gets
                // EQ parameters; eqout2 receives just its bypass flag.
                byte eq_type_key = (byte)((ret_data[KEY + 1] >> 5) & 0x07);
                switch(eq_type_key)
                {
                    case 0: tmp_data.eqout1.param.curr_eq = EQType.GEQ30; break;
                    case 1: tmp_data.eqout1.param.curr_eq = EQType.PEQ5p2; break;
                    case 2: tmp_data.eqout1.param.curr_eq = EQType.PEQ10; break;
                    default: tmp_data.eqout1.param.curr_eq = EQType.Unknown; break;
                }

                // The output layout is shifted from the input one: gains at KEY+9, enable bits at
                // KEY+5, types at KEY+39, Q at KEY+69, frequencies at KEY+99.
                if(tmp_data.eqout1.param.curr_eq == EQType.GEQ30)
                {
                    for(int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                    {
                        tmp_data.eqout1.param.geq30[i].gain = (ret_data[KEY + 9 + i] - 192) / 2.0f;
                    }

                    // Checks run only after every band gain has been written.
                    for(int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                    {
                        CheckFloatData(ref tmp_data.eqout1.param.geq30[i].gain, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                    }
                }
                else if(tmp_data.eqout1.param.curr_eq == EQType.PEQ5p2)
                {
                    // Enable bit i of KEY+5 drives band i. Gain is skipped for the same five
                    // filter types as on input.
                    for(int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                    {
                        tmp_data.eqout1.param.peq5[i].enable = ((ret_data[KEY + 5] >> i & 0x01) == 0x01) ? true : false;
                        tmp_data.eqout1.param.peq5[i].type = (EQFilterType)(ret_data[KEY + 39 + i] & 0x3F);

                        if(tmp_data.eqout1.param.peq5[i].type != EQFilterType.Custom &&
                           tmp_data.eqout1.param.peq5[i].type != EQFilterType.AllPass_180 &&
                           tmp_data.eqout1.param.peq5[i].type != EQFilterType.BandPass_Buttw &&
                           tmp_data.eqout1.param.peq5[i].type != EQFilterType.Notch &&
                           tmp_data.eqout1.param.peq5[i].type != EQFilterType.ResonantHP)
                        {
                            tmp_data.eqout1.param.peq5[i].gain = (float)((ret_data[KEY + 9 + i] - 192) / 2.0f);
                        }

                        tmp_data.eqout1.param.peq5[i].Q = (float)(ret_data[KEY + 69 + i] / 10.0f);

                        // Example: band 3 frequency comes from KEY+105..KEY+106.
                        Int16 value = BitConverter.ToInt16(ret_data, KEY + 99 + i * 2);
                        tmp_data.eqout1.param.peq5[i].freq = (float)value;
                    }

                    for(int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                    {
                        if(tmp_data.eqout1.param.peq5[i].type >= EQFilterType.LastEnum)
                        {
                            tmp_data.eqout1.param.peq5[i].type = EQFilterType.Bell_Buttw;

                            OutDebugInvalidData(DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        }

                        CheckFloatData(ref tmp_data.eqout1.param.peq5[i].gain, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        CheckFloatData(ref tmp_data.eqout1.param.peq5[i].Q, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        CheckFloatData(ref tmp_data.eqout1.param.peq5[i].freq, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        CheckFloatData(ref tmp_data.eqout1.param.peq5[i].ripple, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                    }
                }
                else if(tmp_data.eqout1.param.curr_eq == EQType.PEQ10)
                {
                    // Enable bits span KEY+5 and KEY+6. Example: band 8 reads bit 0 of KEY+6.
                    for(int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                    {
                        int pos = i / 8;
                        int offs = i % 8;

                        tmp_data.eqout1.param.peq10[i].enable = ((ret_data[KEY + 5 + pos] >> offs & 0x01) == 0x01) ? true : false;
                        tmp_data.eqout1.param.peq10[i].type = (EQFilterType)(ret_data[KEY + 39 + i] & 0x3F);

                        if(tmp_data.eqout1.param.peq10[i].type != EQFilterType.Custom &&
                           tmp_data.eqout1.param.peq10[i].type != EQFilterType.AllPass_180 &&
                           tmp_data.eqout1.param.peq10[i].type != EQFilterType.BandPass_Buttw &&
                           tmp_data.eqout1.param.peq10[i].type != EQFilterType.Notch &&
                           tmp_data.eqout1.param.peq10[i].type != EQFilterType.ResonantHP)
                        {
                            tmp_data.eqout1.param.peq10[i].gain = (float)((ret_data[KEY + 9 + i] - 192) / 2.0f);
                        }

                        tmp_data.eqout1.param.peq10[i].Q = (float)(ret_data[KEY + 69 + i] / 10.0f);

                        Int16 value = BitConverter.ToInt16(ret_data, KEY + 99 + i * 2);
                        tmp_data.eqout1.param.peq10[i].freq = (float)value;
                    }

                    // Invalid filter types are replaced and logged, then every band field is
                    // checked, as in the input module.
                    for(int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                    {
                        if(tmp_data.eqout1.param.peq10[i].type >= EQFilterType.LastEnum)
                        {
                            tmp_data.eqout1.param.peq10[i].type = EQFilterType.Bell_Buttw;

                            OutDebugInvalidData(DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        }

                        CheckFloatData(ref tmp_data.eqout1.param.peq10[i].gain, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        CheckFloatData(ref tmp_data.eqout1.param.peq10[i].Q, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        CheckFloatData(ref tmp_data.eqout1.param.peq10[i].freq, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                        CheckFloatData(ref tmp_data.eqout1.param.peq10[i].ripple, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                    }
                }

                // limiter
                tmp_data.limiter.bUse = true;

                // Gain, phase and delay decoding is identical to the input module at the same
                // KEY-relative offsets. The limiter is marked in use, but only its bypass flag
                // comes from this reply.
                tmp_data.gain.bUse = true;
                tmp_data.delay.bUse = true;

                tmp_data.gain.param.gain = (ret_data[KEY + 2] - 192) / 2.0;
                tmp_data.gain.param.dsp_value = tmp_data.gain.param.gain;

                tmp_data.gain.param.bPhaseInv = (((ret_data[KEY + 1] >> 0) & 0x01) == 0x01) ? true : false;

                // Same Int16 delay encoding as input. Example: 2400 becomes 0.024.
                Int16 tmp = BitConverter.ToInt16(ret_data, KEY + 3);
                tmp_data.delay.param.delay_time = (double)tmp / 100000.0;
                tmp_data.delay.param.dsp_value = tmp_data.delay.param.delay_time;

                // As on input, dsp_value was copied before these checks and is not refreshed by
                // them.
                CheckDoubleData(ref tmp_data.gain.param.gain, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
                CheckDoubleData(ref tmp_data.delay.param.delay_time, 0, DevOpcode.EXTSERVER_ACK_OUTMODDATA);
            }

            return ret;
        }

        //-----------------------------------------------------------------------------------------
        public static ErrorLog Parse_GetCurrSelHWPreset(byte[] ret_data, int len, Shared.ExternalHWControl info)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if(ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else if(ret_data[1] != DevOpcode.PRESETHW_ACK_CURRSEL)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
            }
            else // success
            {
                // Eight controls: position counts at bytes 2..9 and current positions at bytes
                // 10..17.
                const int key_pos = 2;
                for(int i = 0; i < 8; i++)
                {
                    info.num_pos[i] = ret_data[key_pos + i];
                    info.curr_pos[i] = ret_data[key_pos + 8 + i];

                    // The current position is kept within 0..num_pos-1. Example: num_pos 4 with a
                    // reported position of 6 becomes 3.
                    if(info.curr_pos[i] < 0) info.curr_pos[i] = 0;
                    if(info.curr_pos[i] >= info.num_pos[i]) info.curr_pos[i] = info.num_pos[i] - 1;
                }

                // Validation runs once, after all eight entries are written.
                info.CheckIsValid();
            }

            return ret;
        }


    }
}
