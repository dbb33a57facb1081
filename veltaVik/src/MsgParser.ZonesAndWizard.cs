/*
 * Decodes device reply buffers into the program's parameter objects for speaker blocks, board
 * status, master gain, zones and zone EQ, impulse-response identification, wizard identification
 * data, selected sources and GPIO settings. Each parser first compares the leading opcode byte or
 * bytes and returns DSPNOTSUPPORTED on a mismatch without touching its outputs; otherwise it reads
 * fields at fixed byte offsets and writes them into caller-supplied objects, arrays or ref
 * variables. The firmware revision `rev`, compared with CommonDef.GetFWRevChange thresholds,
 * selects the layout. From HLMSG on, fields move further into the buffer and a header value places
 * the reply's data at an offset within a larger list.
 */
using CommonDefLibrary;
using System;

namespace veltaVik
{
    public partial class MsgParser
    {
        /// <summary>
        /// Fills `param` in place from a speaker-block ack. Byte 2 holds enable bits, bytes 3..6
        /// the speaker ID, 7..10 a linear gain factor, 11..14 a delay, and byte 15 holds
        /// revision-dependent extras. `bShortList` is assigned only on the success path, so on
        /// DSPNOTSUPPORTED it keeps the caller's value.
        /// </summary>
        public static ErrorLog Parse_GetSpeakerBlockParams(uint rev, byte[] ret_data, int len, Shared.SpeakerBlockChannelParams param, ref bool bShortList)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.OUTMOD_ACK_SPKBLOCK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            // Bit 0 of byte 2 enables gain and bit 1 enables delay; the other bits of that byte
            // are not read.
            param.bEnableGAIN = (((ret_data[2] >> 0) & 1) == 1);
            param.bEnableDELAY = (((ret_data[2] >> 1) & 1) == 1);


            uint id = BitConverter.ToUInt32(ret_data, 3);
            // A zero ID is stored as 0xFFFFFFFF, so callers never see 0 as the speaker ID from
            // this parser.
            if (id == 0) id = 0xFFFFFFFF;
            param.speakerID = id;

            param.gain = new Shared.GainChannelParams(1);
            float f = BitConverter.ToSingle(ret_data, 7);
            // The sign of the linear factor carries phase inversion and its magnitude carries the
            // level. For example, -0.5 sets bPhaseInv and gives 20·log10(0.5) ≈ -6.02. The 1e-10
            // term keeps the logarithm finite for 0, which yields -200.
            if (f < 0) param.gain.bPhaseInv = true;
            param.gain.gain = 20.0 * Math.Log10(Math.Abs(f) + 1e-10);

            param.delay = new Shared.DelayChannelParams();
            f = BitConverter.ToSingle(ret_data, 11);
            param.delay.delay_time = (double)f;
            // dsp_value receives the same delay value with no unit conversion.
            param.delay.dsp_value = param.delay.delay_time;

            if (rev >= CommonDef.GetFWRevChange(RevChange.SPEAKERBLOCK_UPD))
            {
                // From SPEAKERBLOCK_UPD on, the whole byte 15 becomes speakerWay; older replies
                // get 0.
                param.speakerWay = ret_data[15];
            }
            else
            {
                param.speakerWay = 0;
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.SPEAKERBLOCK_VARIBLOCK))
            {
                // Bit 0 of the same byte 15 drives bShortList from SPEAKERBLOCK_VARIBLOCK on, so
                // both fields come from one byte. For example, a byte value of 3 gives speakerWay
                // 3 and bShortList true.
                bShortList = ((ret_data[15] & 1) == 1);
            }
            else
            {
                bShortList = false;
            }

        END:
            return ret;
        }

        /// <summary>
        /// Extracts a name of up to 32 bytes from a board-status ack into `bt_devname`. The name
        /// starts at byte 47, or at byte 36 for revisions before HLMSG, and each byte is widened to
        /// a char. `bt_devname` is assigned only when both opcode bytes match.
        /// </summary>
        public static ErrorLog Parse_GetBoardStatus(uint rev, byte[] ret_data, int len, ref string bt_devname)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_BOARDCURRSTATUS)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            int index_offset = 47;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG)) index_offset = 36;
            // The array has one extra slot, and copying stops at the first zero byte, so the
            // unfilled tail stays '\0' and is removed by Trim. For example, bytes 'A','B',0
            // produce "AB".
            char[] c = new char[32 + 1];
            for (int i = 0; i < 32; i++)
            {
                c[i] = (char)ret_data[index_offset + i];
                if (c[i] == 0x00) break;
            }
            bt_devname = new string(c);
            bt_devname = bt_devname.Trim('\0');

        END:
            return ret;
        }

        /// <summary>
        /// Reads the live master gain as a linear float at byte 2 and converts it with 20·log10.
        /// Mute is derived from that value rather than read from a flag. A factor of 1e-5 or less
        /// gives -100 or below and sets bMute. A factor of 0 gives -Infinity, which is also muted.
        /// A factor of 0.5 gives about -6.02 and is not muted.
        /// </summary>
        public static ErrorLog Parse_GetMasterParams(byte[] ret_data, int len, Shared.MasterLiveParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.MISC_ACK_LIVEMASTERGAIN)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            {
                float f = BitConverter.ToSingle(ret_data, 2);
                param.gain = 20.0 * Math.Log10(f);
                if (param.gain <= -100.0)
                {
                    param.bMute = true;
                }
                else
                {
                    param.bMute = false;
                }
            }

        END:
            return ret;
        }

        /// <summary>
        /// Writes zone IDs into `id_list`, which the caller allocates and sizes. At most 32 IDs are
        /// taken per reply, each a 4-byte value. Before HLMSG, IDs start at byte 2 and always fill
        /// the beginning of the list. In the HL layout, the Int16 at byte 7 says where in `id_list`
        /// this reply's IDs go, so several replies can fill one long list.
        /// </summary>
        public static ErrorLog Parse_GetZoneList(uint rev, byte[] ret_data, int len, uint[] id_list)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.ZONE_ACK_IDLIST)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                int ncount = Math.Min(id_list.Length, 32);
                for (int i = 0; i < ncount; i++)
                {
                    id_list[i] = BitConverter.ToUInt32(ret_data, 2 + i * 4);
                }
            }
            else
            {
                // 先頭の有効なIDのインデックスを取得
                int offset = BitConverter.ToInt16(ret_data, 7);
                // An offset outside 0..id_list.Length rejects the reply and leaves the list
                // untouched. An offset equal to the length is accepted but writes nothing.
                if (offset < 0 || offset > id_list.Length)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    goto END;
                }

                // 以降をセットする
                int ncount = Math.Min(id_list.Length - offset, 32);
                // The IDs start 6 bytes after the offset field, at byte 13. For example, with
                // offset 32 and a list of length 40, ncount is min(8, 32) = 8, and id_list[32..39]
                // are read from bytes 13..44.
                for (int i = 0; i < ncount; i++)
                {
                    id_list[offset + i] = BitConverter.ToUInt32(ret_data, 7 + 6 + i * 4);
                }
            }
        END:
            return ret;
        }

        /// <summary>
        /// Fills a zone's settings from a zone-params ack. A validity bit (byte 2 bit 0, or byte 17
        /// in the HL layout) must be set, or the method returns NODATA and leaves `param`
        /// unchanged. The two layouts share the same field order, and the HL one is mostly shifted
        /// by 15 bytes: gain 10→25, flags 11→26, label 12→27, settings block 24→39 and sources
        /// 68→83. In the HL layout, idx_dsp is a 2-byte value.
        /// </summary>
        public static ErrorLog Parse_GetZoneParam(uint rev, byte[] ret_data, int len, ref Shared.ZoneParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.ZONE_ACK_PARAMS)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            bool bVal = false;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                bVal = ((ret_data[2] & 1) == 1);
            }
            else
            {
                bVal = ((ret_data[17] & 1) == 1);
            }
            if (!bVal)
            {
                ret = ErrorLog.NODATA;
                goto END;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                param.data.idx_dsp = ret_data[3];
                // The zone gain byte maps to value/2 - 96 in half-unit steps. For example, 0 gives
                // -96, 192 gives 0 and 255 gives 31.5.
                param.data.zone_gain.gain = (double)(ret_data[10] / 2.0 - 96.0);
                param.data.bMute = ((ret_data[11] & 1) == 1);
                param.data.bLinkLR = (((ret_data[11] >> 1) & 1) == 1);

                // The label takes up to DSPNAME_MAXLEN bytes and stops at the first zero. The
                // extra array slot guarantees a trailing '\0', which Trim removes.
                char[] c = new char[CommonDef.DSPNAME_MAXLEN + 1];
                for (int i = 0; i < CommonDef.DSPNAME_MAXLEN; i++)
                {
                    c[i] = (char)ret_data[12 + i];
                    if (c[i] == 0x00) break;
                }
                param.label = new string(c);
                param.label = param.label.Trim('\0');

                int index_offset = 24;
                uint color = BitConverter.ToUInt32(ret_data, index_offset + 0);
                // The settings block is read only when its 4-byte color value is non-zero.
                // Otherwise color and all flags and levels below keep whatever `param` already
                // held.
                if (color != 0)
                {
                    param.data.color = BitConverter.ToUInt32(ret_data, index_offset + 0);

                    // MonitoringMic, MonitoringEnvNoise
                    param.data.bCheckMic = (((ret_data[index_offset + 8] >> 0) & 1) == 1);
                    param.data.bCheckNoisyEnv = (((ret_data[index_offset + 8] >> 1) & 1) == 1);
                    param.data.isMinimized = (((ret_data[index_offset + 8] >> 2) & 1) == 1);

                    {
                        // Byte index_offset+8 is a bit field. Bits 0..2 are the monitoring and
                        // minimized flags, and bits 3..6 are source multi-select, auto-select,
                        // manual output level and light.
                        param.data.bSrcMultiSel = (((ret_data[index_offset + 8] >> 3) & 1) == 1);
                        param.data.bSrcAutoSel = (((ret_data[index_offset + 8] >> 4) & 1) == 1);
                        param.data.bManualOutLvl = (((ret_data[index_offset + 8] >> 5) & 1) == 1);
                        param.data.bUseLight = (((ret_data[index_offset + 8] >> 6) & 1) == 1);

                        // Byte index_offset+9 holds one of two values, chosen by bit 5 above. With
                        // manual level, 12 becomes outLvl -12; otherwise thMic gets 12. The other
                        // field is left unchanged.
                        if (param.data.bManualOutLvl)
                        {
                            param.data.outLvl = -ret_data[index_offset + 9];
                        }
                        else
                        {
                            param.data.thMic = ret_data[index_offset + 9];
                        }
                        param.data.gainmax = ret_data[index_offset + 10];
                        // Byte index_offset+11 is split into two nibbles. For example, 0x25 gives
                        // percept_preset 5 and percept_range cast from 2.
                        param.data.percept_preset = ((ret_data[index_offset + 11] >> 0) & 15);
                        param.data.percept_range = (Shared.PerceptRange)((ret_data[index_offset + 11] >> 4) & 15);
                        param.data.mic_idx = ret_data[index_offset + 12];
                        param.data.percept_mode = (Shared.PerceptModeEnum)(ret_data[index_offset + 13] & 15);
                        param.data.micLvl = ret_data[index_offset + 18];
                    }
                }

                // From SOURCEPARAMS_onZONE on, each source in `source_list` gets its on-flag from
                // a bitmask starting at byte 68 and a one-byte priority at 73 + id. With N =
                // NUMCHDSP_MAX, id N+1 reads bit 1 of byte 69. If source_list is null, this step
                // is skipped.
                if (rev >= CommonDef.GetFWRevChange(RevChange.SOURCEPARAMS_onZONE))
                {
                    if (param.data.source_list != null)
                    {
                        foreach (Shared.SourceZonePresetParams p in param.data.source_list)
                        {
                            int nid = p.id;
                            int idx_1st = nid / CommonDef.NUMCHDSP_MAX;
                            int idx_2nd = nid % CommonDef.NUMCHDSP_MAX;
                            p.bON = (((ret_data[68 + idx_1st] >> idx_2nd) & 1) == 1);

                            p.priority = ret_data[73 + nid];
                        }
                    }
                    // This assignment comes after the one from bit 4 of the settings byte, so in
                    // this layout bit 0 of byte 72 decides bSrcAutoSel, even when color was zero.
                    param.data.bSrcAutoSel = (((ret_data[72] >> 0) & 1) == 1);
                }
            }
            else
            {
                // The Int16 at byte 10 is the first source ID covered by this reply. It is
                // subtracted from each source ID below so the bitmask and priority table can be
                // indexed.
                int offset = BitConverter.ToInt16(ret_data, 10);

                param.data.idx_dsp = BitConverter.ToInt16(ret_data, 18);
                param.data.zone_gain.gain = (double)(ret_data[25] / 2.0 - 96.0);
                param.data.bMute = ((ret_data[26] & 1) == 1);
                param.data.bLinkLR = (((ret_data[26] >> 1) & 1) == 1);

                char[] c = new char[CommonDef.DSPNAME_MAXLEN + 1];
                for (int i = 0; i < CommonDef.DSPNAME_MAXLEN; i++)
                {
                    c[i] = (char)ret_data[27 + i];
                    if (c[i] == 0x00) break;
                }
                param.label = new string(c);
                param.label = param.label.Trim('\0');

                int index_offset = 24 + 15;
                uint color = BitConverter.ToUInt32(ret_data, index_offset + 0);
                if (color != 0)
                {
                    param.data.color = BitConverter.ToUInt32(ret_data, index_offset + 0);
                    // A file ID is present only from TABPERCEPT on; earlier revisions store 0.
                    if (rev >= CommonDef.GetFWRevChange(RevChange.TABPERCEPT))
                    {
                        param.file_id = BitConverter.ToUInt32(ret_data, index_offset + 4);
                    }
                    else
                    {
                        param.file_id = 0;
                    }

                    // MonitoringMic, MonitoringEnvNoise
                    param.data.bCheckMic = (((ret_data[index_offset + 8] >> 0) & 1) == 1);
                    param.data.bCheckNoisyEnv = (((ret_data[index_offset + 8] >> 1) & 1) == 1);
                    param.data.isMinimized = (((ret_data[index_offset + 8] >> 2) & 1) == 1);

                    {
                        param.data.bSrcMultiSel = (((ret_data[index_offset + 8] >> 3) & 1) == 1);
                        param.data.bSrcAutoSel = (((ret_data[index_offset + 8] >> 4) & 1) == 1);
                        param.data.bManualOutLvl = (((ret_data[index_offset + 8] >> 5) & 1) == 1);
                        param.data.bUseLight = (((ret_data[index_offset + 8] >> 6) & 1) == 1);
                        // Only the HL layout reads bit 7 of the settings byte, as
                        // isHomeTheaterZone.
                        param.data.isHomeTheaterZone = (((ret_data[index_offset + 8] >> 7) & 1) == 1);

                        if (param.data.bManualOutLvl)
                        {
                            param.data.outLvl = -ret_data[index_offset + 9];
                        }
                        else
                        {
                            param.data.thMic = ret_data[index_offset + 9];
                        }
                        param.data.gainmax = ret_data[index_offset + 10];
                        param.data.percept_preset = ((ret_data[index_offset + 11] >> 0) & 15);
                        param.data.percept_range = (Shared.PerceptRange)((ret_data[index_offset + 11] >> 4) & 15);
                        param.data.mic_idx = ret_data[index_offset + 12];
                        param.data.percept_mode = (Shared.PerceptModeEnum)(ret_data[index_offset + 13] & 15);
                        param.data.micLvl = ret_data[index_offset + 18];
                    }
                }

                if (param.data.source_list != null)
                {
                    foreach (Shared.SourceZonePresetParams p in param.data.source_list)
                    {
                        // Sources outside the reply's window keep their previous values. For
                        // example, with offset 64, id 70 becomes nid 6, and ids below 64 or at 64
                        // + NUMCHDSP_MAX_HL and above are skipped.
                        int nid = p.id - offset;
                        if (0 <= nid && nid < CommonDef.NUMCHDSP_MAX_HL)
                        {
                            int idx_1st = nid / CommonDef.NUMCHDSP_MAX;
                            int idx_2nd = nid % CommonDef.NUMCHDSP_MAX;
                            p.bON = (((ret_data[68 + 15 + idx_1st] >> idx_2nd) & 1) == 1);

                            // HL priorities are 2-byte values starting at byte 88, one per rebased
                            // id, so nid 6 reads bytes 100..101.
                            p.priority = BitConverter.ToInt16(ret_data, 68 + 20 + 2 * nid);
                        }
                    }
                }
                // As in the older layout, bit 0 here, at byte 87, overrides the bSrcAutoSel value
                // read from the settings byte.
                param.data.bSrcAutoSel = (((ret_data[72 + 15] >> 0) & 1) == 1);
            }
        END:
            return ret;

        }

        /// <summary>
        /// Reads three parametric EQ bands from a zone EQ ack into `param.data.peq`, which must
        /// have at least three entries. SetMiddlePEQParams is called only after all three bands are
        /// filled.
        /// </summary>
        public static ErrorLog Parse_GetZoneEQ(byte[] ret_data, int len, ref Shared.ZoneParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.ZONE_ACK_EQ)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            // Bypass is the inverse of bit 0 of byte 13: a clear bit means bypassed.
            param.data.bBypassEQ = (((ret_data[13] >> 0) & 1) == 0);

            for (int i = 0; i < 3; i++)
            {
                // Gains are linear floats at bytes 19, 23 and 27, converted with 20·log10, so 2.0
                // gives about 6.02. Frequencies sit 40 bytes later, at 59, 63 and 67, and are
                // copied unchanged.
                float f = BitConverter.ToSingle(ret_data, 19 + i * 4);
                param.data.peq[i].gain = (float)(20.0 * Math.Log10(f));

                f = BitConverter.ToSingle(ret_data, 19 + 4 * 10 + i * 4);
                param.data.peq[i].freq = f;
            }
            param.data.SetMiddlePEQParams();

        END:
            return ret;
        }

        /// <summary>
        /// Handles one package of an identification impulse response. A warning reply sets the
        /// status and, from IDENT_GETIRINFO on, noise_lvl, but writes no samples. An IR reply sets
        /// SNR from byte 1 and copies 1024 floats into IR starting at ipkg·1024. For example, ipkg
        /// 2 fills IR[2048..3071], so IR must hold (ipkg+1)·1024 values.
        /// </summary>
        public static ErrorLog Parse_GetAEqIdentIR(uint rev, byte[] ret_data, int len, double[] IR, int ipkg, ref double SNR, ref double noise_lvl, ref int latency, ref int outlev, ref int irlen)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] == DevOpcode.IDENT_ACK_IRWARNING)
            {
                // The speaker-over bit takes precedence over the mic-over bit. With neither set,
                // the warning still returns SUCCESS.
                if (((ret_data[1] >> 0) & 1) == 1) ret = ErrorLog.IDENT_IR_SP_OVER;
                else if (((ret_data[1] >> 1) & 1) == 1) ret = ErrorLog.IDENT_IR_MIC_OVER;
                else ret = ErrorLog.SUCCESS;

                if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_GETIRINFO))
                {
                    // Noise is stored as byte - 255, so 255 gives 0 and 200 gives -55.
                    noise_lvl = (double)ret_data[2] - 255.0;
                }
                goto END;
            }
            else if (ret_data[0] != DevOpcode.IDENT_ACK_IR)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            SNR = (double)ret_data[1];

            int index_offset = 2;
            // From IDENT_GETIRINFO on, bytes 2..4 carry noise, latency and output level, with
            // output level shifted by -255. The samples move from byte 2 to byte 16. irlen is 0
            // unless IDENT_GETIRLEN applies, in which case it is the Int16 at byte 5 plus 1.
            if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_GETIRINFO))
            {
                noise_lvl = (double)ret_data[2] - 255.0;
                latency = ret_data[3];
                outlev = ret_data[4] - 255;

                irlen = 0;
                if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_GETIRLEN))
                {
                    Int16 si = BitConverter.ToInt16(ret_data, 5);
                    irlen = 1 + si;
                }
                index_offset = 16;
            }
            for (int i = 0; i < 256 * 4; i++)
            {
                float f = BitConverter.ToSingle(ret_data, index_offset + i * 4);

                IR[ipkg * 256 * 4 + i] = (double)f;
            }
        END:
            return ret;
        }

        /// <summary>
        /// HL form of the IR package parser. Status, SNR, noise, latency and output level sit at
        /// bytes 13..16. Each package carries 256 samples from byte 28 and is placed at
        /// IR[iPkg·256]. Noise and the status are set on warning replies; the other outputs are
        /// not.
        /// </summary>
        public static ErrorLog Parse_GetAEqIdentIR_HL(uint rev, byte[] ret_data, int len, double[] IR, int iPkg, ref double SNR, ref double noise_lvl, ref int latency, ref int outlev, ref int irlen)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] == DevOpcode.IDENT_ACK_IRWARNING)
            {
                if (((ret_data[13] >> 0) & 1) == 1) ret = ErrorLog.IDENT_IR_SP_OVER;
                else if (((ret_data[13] >> 1) & 1) == 1) ret = ErrorLog.IDENT_IR_MIC_OVER;
                else ret = ErrorLog.SUCCESS;

                noise_lvl = (double)ret_data[14] - 255.0;
                goto END;
            }
            else if (ret_data[0] != DevOpcode.IDENT_ACK_IR)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            SNR = (double)ret_data[13];

            noise_lvl = (double)ret_data[14] - 255.0;
            latency = ret_data[15];
            outlev = ret_data[16] - 255;

            irlen = 0;
            // irlen is 0 before IDENT_GETIRLEN, an Int16 at byte 17 plus 1 up to
            // PERCEPT_WEIGHTCHOERENCEPROTO, and a UInt32 plus 1 from then on. For example, a
            // stored 1023 gives irlen 1024.
            if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_GETIRLEN) && rev < CommonDef.GetFWRevChange(RevChange.PERCEPT_WEIGHTCHOERENCEPROTO))
            {
                Int16 si = BitConverter.ToInt16(ret_data, 17);
                irlen = 1 + si;
            }
            else if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_WEIGHTCHOERENCEPROTO))
            {
                UInt32 si = BitConverter.ToUInt32(ret_data, 17);
                irlen = 1 + (int)si;
            }

            for (int i = 0; i < 256 * 1; i++)
            {
                float f = BitConverter.ToSingle(ret_data, 28 + i * 4);

                IR[iPkg * 256 * 1 + i] = (double)f;
            }
        END:
            return ret;
        }

        /// <summary>
        /// Reads the wizard identification record. Revision checks here compare the version stored
        /// at bytes 4..7 directly with RevChange values, not `rev`. Only byte 0 is checked as
        /// opcode. mic_idx is clamped to NumPinIn - 1 and always set after the opcode check. A zero
        /// version ends parsing with SUCCESS. Otherwise the raw bytes are kept, and byte 8 equal to
        /// 0xFF ends parsing with bDefault unchanged.
        /// </summary>
        public static ErrorLog Parse_GetWizardIdentParams(uint rev, DeviceParams dev, byte[] ret_data, int len, Shared.WizardData param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.DEPRECATED_ACK_IDENTINFO)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            param.mic_idx = Math.Min((int)ret_data[3], dev.NumPinIn - 1);
            uint vers = BitConverter.ToUInt32(ret_data, 4);
            if (vers == 0) goto END;

            Array.Copy(ret_data, param.rawdata, Math.Min(param.rawdata.Length, ret_data.Length));

            if (ret_data[8] == 0xFF) goto END;
            param.bDefault = false;

            // The zone count is at least 1, and gainmax is a float truncated toward zero.
            param.nzone = Math.Max(1, (int)ret_data[8]);
            param.SNR = BitConverter.ToSingle(ret_data, 9);
            param.gainmax = (int)BitConverter.ToSingle(ret_data, 17);
            int npos = 16, ncols = 16;
            if (vers < (UInt32)RevChange.IDENT_GENERICMIC)
            {
                npos = 6;
                ncols = 8;
            }

            // Fields follow each other: npos pairs of pin-in indices, then ncols pin-out bytes,
            // then ncols zone bytes, then the zone table. In the older layout this gives 21 + 12 =
            // 33, then 41, then 49, which matches the fixed 49 used for its zone table. In the
            // newer layout it gives 53, 69 and 85.
            int index_offset = 21;
            int pincount = 0;
            for (int i = 0; i < npos; i++)
            {
                param.pinin_idx[i][0] = (sbyte)ret_data[index_offset + pincount++];
                param.pinin_idx[i][1] = (sbyte)ret_data[index_offset + pincount++];
            }

            index_offset += npos * 2;
            for (int i = 0; i < ncols; i++)
            {
                param.pinout_idx[i] = (sbyte)ret_data[index_offset + i];
            }
            index_offset += ncols;
            for (int i = 0; i < ncols; i++)
            {
                param.inmod_info_zone[i] = (sbyte)ret_data[index_offset + i];
            }
            index_offset += ncols;
            if (vers < (UInt32)RevChange.IDENT_GENERICMIC)
            {
                for (int i = 0; i < 6; i++)
                {
                    param.zone[i][(int)Shared.WizardPerceptInfoIndex.Idx_ident_zone_nm] = ret_data[49 + i];
                    param.zone[i][(int)Shared.WizardPerceptInfoIndex.Idx_ident_zone_name] = ret_data[49 + 6 + i];
                    param.zone[i][(int)Shared.WizardPerceptInfoIndex.Idx_ident_zone_neo] = ret_data[49 + 12 + i];
                }
                // The older zone table reads 18 bytes but the offset advances by 24, so nm_id_zone
                // is at byte 73 and the flags are at byte 74.
                index_offset += 24;
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    // Newer records pack two values per byte: the low nibble goes to the nm slot
                    // and the high nibble to the name slot, so 0x31 gives 1 and 3. The neo value
                    // is a full byte 16 positions later. The offset then advances 48 bytes,
                    // putting nm_id_zone at 133.
                    param.zone[i][(int)Shared.WizardPerceptInfoIndex.Idx_ident_zone_nm] = ret_data[index_offset + i] & 0xF;
                    param.zone[i][(int)Shared.WizardPerceptInfoIndex.Idx_ident_zone_name] = (ret_data[index_offset + i] >> 4) & 0xF;
                    param.zone[i][(int)Shared.WizardPerceptInfoIndex.Idx_ident_zone_neo] = ret_data[index_offset + 16 + i];
                }
                index_offset += 16 * 3;
            }

            param.nm_id_zone = ret_data[index_offset + 0];

            param.bCheckNoisyEnv = (((ret_data[index_offset + 1] >> 0) & 1) == 1);
            if (vers >= (UInt32)RevChange.WIZARD_MICCHECK)
            {
                param.bCheckMic = (((ret_data[index_offset + 1] >> 1) & 1) == 1);
            }
            else
            {
                // Records older than WIZARD_MICCHECK have no mic-check bit, so it defaults to
                // true.
                param.bCheckMic = true;
            }

            index_offset += 2;

            // From IDENT_CHOICECHANNEL on, side indices are packed two per byte, low nibble first.
            // For example, 0x21 gives side[0] = 1 and side[1] = 2. This consumes ncols/2 bytes.
            if (vers >= (UInt32)RevChange.IDENT_CHOICECHANNEL)
            {
                for (int i = 0; i < ncols; i++)
                {
                    int idx = i / 2;
                    int offset = i % 2;
                    param.inmod_info_side[i] = (ret_data[index_offset + idx] >> (4 * offset)) & 0xF;
                }
                index_offset += ncols / 2;
            }
            else
            {
                // Older records derive side indices from inmod_info_zone, which must already be
                // filled earlier in this call. Each column counts its position within a run of
                // equal, non -1 zones. For example, zones 0,0,0,1,-1,-1 give sides 0,1,2,0,0,0.
                int side_idx = 0;
                for (int i = 0; i < ncols; i++)
                {
                    if (i > 0 && param.inmod_info_zone[i] != -1 && param.inmod_info_zone[i] == param.inmod_info_zone[i - 1])
                    {
                        side_idx++;
                    }
                    else
                    {
                        side_idx = 0;
                    }
                    param.inmod_info_side[i] = side_idx;
                }
            }

        END:
            return ret;
        }

        /// <summary>
        /// Updates the bON flag of every source in zones whose live value equals `lv`. The data is
        /// a bitmask with one 4-byte row per zone DSP index, and bit id % NUMCHDSP_MAX of byte id /
        /// NUMCHDSP_MAX within that row. Zones of other live values are not touched.
        /// </summary>
        public static ErrorLog Parse_GetSelSources(uint rev, int lv, byte[] ret_data, int len, ZonesManager zones)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.SOURCE_ACK_SELSOURCE)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                foreach (var p in zones.ZonesList)
                {
                    if (p.live != lv) continue;

                    int idx_dsp = p.data.idx_dsp;
                    foreach (var q in p.data.source_list)
                    {
                        int nid = q.id;
                        int idx_1st = nid / CommonDef.NUMCHDSP_MAX;
                        int idx_2nd = nid % CommonDef.NUMCHDSP_MAX;
                        q.bON = ((ret_data[2 + idx_dsp * 4 + idx_1st] >> idx_2nd) & 1) == 1;
                    }
                }
            }
            else
            {
                // The HL reply covers a window: the Int16 at byte 7 is the first zone index and
                // the one at byte 10 the first source ID. Rows start at byte 13, and zones or
                // sources outside the window are skipped unchanged. For example, with nvec 16,
                // idx_dsp 18 reads the row at bytes 21..24.
                int nvec = BitConverter.ToInt16(ret_data, 7);
                int nside = BitConverter.ToInt16(ret_data, 10);

                foreach (var p in zones.ZonesList)
                {
                    if (p.live != lv) continue;

                    int idx_dsp = p.data.idx_dsp - nvec;
                    if (idx_dsp < 0 || CommonDef.NUMCHDSP_MAX_HL <= idx_dsp) continue;

                    foreach (var q in p.data.source_list)
                    {
                        int nid = q.id - nside;
                        if (nid < 0 || CommonDef.NUMCHDSP_MAX_HL <= nid) continue;

                        int idx_1st = nid / CommonDef.NUMCHDSP_MAX;
                        int idx_2nd = nid % CommonDef.NUMCHDSP_MAX;
                        q.bON = ((ret_data[7 + 6 + idx_dsp * 4 + idx_1st] >> idx_2nd) & 1) == 1;
                    }
                }
            }

        END:
            return ret;
        }

        /// <summary>
        /// Applies a zone-create ack: the new zone ID at bytes 2..5 and its DSP index at byte 6 go
        /// to the first zone with that ID and live value. If no zone matches, nothing changes and
        /// SUCCESS is still returned.
        /// </summary>
        public static ErrorLog Parse_SendZoneParam(int lv, byte[] ret_data, int len, ZonesManager zones)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.ZONE_ACK_CREATE)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            uint newid = BitConverter.ToUInt32(ret_data, 2);
            int newidx_dsp = ret_data[6];

            foreach (var p in zones.ZonesList)
            {
                if (p.ID == newid && p.live == lv)
                {
                    p.data.idx_dsp = newidx_dsp;
                    break;
                }
            }

        END:
            return ret;
        }

        /// <summary>
        /// Parses the ANC identification-path ack. The status bits are checked in order: speaker
        /// over, mic over, false polarity; with none set the result stays SUCCESS. Unlike the IR
        /// parsers, SNR and noise are filled even when a warning status is returned. From
        /// FWANC_UPDATEPROTOCOL on, the three fields move from bytes 1..3 to bytes 13..15. Older
        /// revisions read noise only from IDENT_GETIRINFO on.
        /// </summary>
        public static ErrorLog Parse_SetANCIdentPath(uint rev, byte[] ret_data, int len, ref double SNR, ref double noise)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.IDENT_ACK_SETANCPATH)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (rev < CommonDef.GetFWRevChange(RevChange.FWANC_UPDATEPROTOCOL))
            {
                if (((ret_data[1] >> 0) & 1) == 1) ret = ErrorLog.IDENT_IR_SP_OVER;
                else if (((ret_data[1] >> 1) & 1) == 1) ret = ErrorLog.IDENT_IR_MIC_OVER;
                else if (((ret_data[1] >> 2) & 1) == 1) ret = ErrorLog.IDENT_IR_FALSE_POLARITY;

                SNR = (double)ret_data[2];
                if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_GETIRINFO))
                {
                    noise = (double)ret_data[3] - 255.0;
                }
            }
            else
            {
                if (((ret_data[13] >> 0) & 1) == 1) ret = ErrorLog.IDENT_IR_SP_OVER;
                else if (((ret_data[13] >> 1) & 1) == 1) ret = ErrorLog.IDENT_IR_MIC_OVER;
                else if (((ret_data[13] >> 2) & 1) == 1) ret = ErrorLog.IDENT_IR_FALSE_POLARITY;
                SNR = (double)ret_data[14];
                noise = (double)ret_data[15] - 255.0;
            }
        END:
            return ret;
        }

        /// <summary>
        /// Fills GPIO pin settings. In the flag byte (3, or 13 in the HL layout), bit 0 set means
        /// output and clear means input, and bits 1 and 2 give bLow and bRuleOR. The next byte is a
        /// type index stored as in_type or out_type according to that direction. Channel flags
        /// follow as a bitmask with 8 channels per byte, least significant bit first, and
        /// vect_params is filled from the 4 bytes after the bitmask start.
        /// </summary>
        public static ErrorLog Parse_GetGPIOParams(uint rev, byte[] ret_data, int len, Shared.PinGPIOInfo param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_GPIOPARAMS)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto END;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                param.gpio_type = ((ret_data[3] & 1) == 1) ? Shared.GPIOType.GPO : Shared.GPIOType.GPI;
                param.bLow = (((ret_data[3] >> 1) & 1) == 1);
                param.bRuleOR = (((ret_data[3] >> 2) & 1) == 1);
                byte idx = ret_data[4];
                if (param.gpio_type == Shared.GPIOType.GPI)
                {
                    param.in_type = (Shared.GPInType)idx;
                }
                else
                {
                    param.out_type = (Shared.GPOutType)idx;
                }
                bool bChannelSet = false;
                Shared.Utility.GetGPIONumChannels(true, (int)param.gpio_type, (int)idx, 1, 1, 1, 1, 1, ref bChannelSet);

                int ncount = Math.Min(param.ch_list.Length, DEVICEINFO_FACTOR.GPIO_CH_NUM_MAX);
                for (int i = 0; i < ncount; i++)
                {
                    int idx1 = i / 8;
                    int idx2 = i % 8;
                    // For example, channel i = 10 reads bit 2 of byte 8. The count is capped by
                    // both ch_list.Length and GPIO_CH_NUM_MAX.
                    param.ch_list[i] = ((ret_data[7 + idx1] >> idx2) & 1) == 1;
                }
                Array.Copy(ret_data, 7 + 4, param.vect_params, 0, param.vect_params.Length);
            }
            else
            {
                param.gpio_type = ((ret_data[13] & 1) == 1) ? Shared.GPIOType.GPO : Shared.GPIOType.GPI;
                param.bLow = (((ret_data[13] >> 1) & 1) == 1);
                param.bRuleOR = (((ret_data[13] >> 2) & 1) == 1);
                byte idx = ret_data[14];
                if (param.gpio_type == Shared.GPIOType.GPI)
                {
                    param.in_type = (Shared.GPInType)idx;
                }
                else
                {
                    param.out_type = (Shared.GPOutType)idx;
                }

                int offset = BitConverter.ToInt16(ret_data, 9);
                // The Int16 at byte 9 places this reply's channels within ch_list, for example at
                // offset 16, channel i = 10 writes ch_list[26] from bit 2 of byte 18. On a
                // rejected offset, gpio_type, bLow, bRuleOR and the type are already written, but
                // ch_list and vect_params are left as they were.
                if (offset < 0 || offset > param.ch_list.Length)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    goto END;
                }
                int ncount = Math.Min(param.ch_list.Length - offset, DEVICEINFO_FACTOR.GPIO_CH_NUM_MAX);
                for (int i = 0; i < ncount; i++)
                {
                    int idx1 = i / 8;
                    int idx2 = i % 8;
                    param.ch_list[offset + i] = ((ret_data[17 + idx1] >> idx2) & 1) == 1;
                }
                Array.Copy(ret_data, 17 + 4, param.vect_params, 0, param.vect_params.Length);
            }
        END:
            return ret;
        }
    }
}
