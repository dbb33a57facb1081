/*
 * Builds outgoing request frames for device test modes, IO diagnostics, statistics, debug data,
 * perceptual block parameters and flash or software-use memory access. Each static builder sets
 * len_send and len_rcvd from the LenSend/LenRcvd tables, allocates a new zero-filled send_data of
 * len_send bytes, writes opcode bytes and then fields at fixed offsets, and returns
 * ErrorLog.SUCCESS. Multi-byte fields go through BitConverter, so their byte order follows the
 * host. Several builders change the layout by comparing the firmware revision rev against
 * CommonDef.GetFWRevChange thresholds. The config-memory helpers at the end wrap the generic
 * software-memory get/set builders with a fixed index and length inside the config region.
 */
using Shared;
using CommonDefLibrary;
using System.Collections.Generic;
using System;

namespace veltaVik
{
	public partial class MsgFactory
	{
		/// <summary>
		/// time is divided by 100 and truncated into the byte at 0x47, so 250 gives 2.5 and is sent
		/// as 2. The other non-opcode bytes are constants written on every call, and every byte not
		/// written stays zero.
		/// </summary>
		static public ErrorLog Create_StartLEDwGPIOTest(int time, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_GPIOTEST;
			len_rcvd = LenRcvd.DEVICE_ACK_GPIOTEST;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_GPIOTEST;

			send_data[35] = 0xC0;
			send_data[0x43] = 0x67;
			send_data[0x44] = (byte)0x1;
			send_data[0x47] = (byte)((double)time / 100.0);
			send_data[0x48] = 0x60;
			send_data[0x49] = (byte)0x1;

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Byte 2 holds the number of pins. Each pin is masked to six bits (0..63) and written from
		/// offset 3. For example, [5, 70] writes 2, then 5 and 70 &amp; 0x3F = 6, and slots 5 to 34
		/// get 0x3F.
		/// </summary>
		static public ErrorLog Create_StartAmpliModeTest(List<int> pin_out, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_AMPLIMODETEST;
			len_rcvd = LenRcvd.DEVICE_ACK_AMPLIMODETEST;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_AMPLIMODETEST;
			int num = pin_out.Count;
			send_data[2] = (byte)num;
			for (int i = 0; i < num; i++)
			{
				send_data[3 + i] = (byte)(pin_out[i] & 0x3F);
			}
			// Fills the unused slots of the 32-slot table with 0x3F. When 32 or more pins are
			// given, this loop does not run.
			for (int i = num; i < 32; i++)
			{
				send_data[3 + i] = 0x3F;
			}

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Bit 0 is set for start. Bit 1 is set when auto restart is false, so the flag is
		/// inverted. Start with auto restart gives 0x01, and no start without auto restart gives
		/// 0x02.
		/// </summary>
		static public ErrorLog Create_StartAutoPowerOn(bool bStartTest, bool bAutoRestart, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_AUTOPOWERONTEST;
			len_rcvd = LenRcvd.DEVICE_ACK_AUTOPOWERONTEST;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_AUTOPOWERONTEST;

			send_data[2] = (byte)((bStartTest == true) ? 0x01 : 0x00);
			send_data[2] += (byte)(((bAutoRestart == false) ? 0x01 : 0x00) << 1);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Bit 0 carries reset and bit 1 carries start, so start plus reset gives 0x03.
		/// </summary>
		static public ErrorLog Create_StartPeakEval(bool bStart, bool bReset, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_PEAKEVALTEST;
			len_rcvd = LenRcvd.DEVICE_ACK_PEAKEVALTEST;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_PEAKEVALTEST;

			send_data[2] = (byte)((bReset == true) ? 0x01 : 0x00);
			send_data[2] += (byte)(((bStart == true) ? 0x01 : 0x00) << 1);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Bit 0 carries start and bit 1 carries stop. The two flags are not exclusive, and passing
		/// both sends 0x03.
		/// </summary>
		static public ErrorLog Create_StartPotentiometerTest(bool bStartTest, bool bStopTest, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_POTENTIOMETERTEST;
			len_rcvd = LenRcvd.DEVICE_ACK_POTENTIOMETERTEST;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_POTENTIOMETERTEST;

			send_data[2] = (byte)((bStartTest == true) ? 0x01 : 0x00);
			send_data[2] += (byte)(((bStopTest == true) ? 0x01 : 0x00) << 1);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Packs up to 32 output states into four bytes from offset 2, lowest bit first, using only
		/// bit 0 of each state. Entries past index 31 are ignored.
		/// </summary>
		static public ErrorLog Create_SendGPOFixedState(ProtocolTypeMan protocol, int[] state, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_GPOFIXED;
			// HighLevel protocol expects the high-level ack length; any other protocol value uses
			// the plain ack length.
			len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ?
								LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_GPOFIXED;
			int num = Math.Min(state.Length, 32);
			for (int i = 0; i < num; i++)
			{
				int byte_idx = i / 8;
				int bit_idx = i % 8;
				// Adding works like OR here because the buffer starts at zero and each bit is
				// added once. For example, state index 9 lands in send_data[3] at bit 1.
				send_data[2 + byte_idx] += (byte)((state[i] & 0x01) << bit_idx);
			}

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Only the low byte of logid is sent. At most 8 bytes of logdata are copied from offset 3.
		/// A null or shorter array leaves the remaining bytes zero.
		/// </summary>
		static public ErrorLog Create_SendSWLog(ProtocolTypeMan protocol, int logid, byte[] logdata, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_SWLOG;
			len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ?
								LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_SWLOG;

			send_data[2] = (byte)(logid & 0xFF);

			if (logdata != null)
			{
				int num = Math.Min(logdata.Length, 8);
				Array.Copy(logdata, 0, send_data, 3, num);
			}

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Two layouts are chosen by comparing rev with the HLMSG revision. msg_ver reports which
		/// one was built: Standard for the older packed frame, wMsgID for the frame that carries
		/// idMsg.
		/// </summary>
		static public ErrorLog Create_StartIODiagnostics(ProtocolTypeMan protocol, uint rev, int idMsg, bool bStart,
			int dir1, int ch1, bool bUse2, int dir2, int ch2, int nSamples,
			ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
		{
			msg_ver = PayloadVerMan.wMsgID;

			len_send = LenSend.DEVICE_SET_STARTDIAGNOSTICS;
			len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ?
								LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

			// Before allocation, len_send is overridden to 21 for older firmware, so the frame
			// size no longer comes from LenSend in that case.
			if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
			{
				len_send = 21;
				msg_ver = PayloadVerMan.Standard;
			}
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_STARTDIAGNOSTICS;

			if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
			{
				// Older layout, one byte per channel: bit 7 is the start or use flag, bit 6 is the
				// low bit of the direction, and bits 0-5 are the channel. For example, start, dir1
				// = 1 and ch1 = 5 give 0x80 + 0x40 + 0x05 = 0xC5.
				send_data[2] = (byte)((bStart == true) ? 0x80 : 0x00);
				send_data[2] += (byte)((dir1 & 0x01) << 6);
				send_data[2] += (byte)(ch1 & 0x3F);

				send_data[3] = (byte)((bUse2 == true) ? 0x80 : 0x00);
				send_data[3] += (byte)((dir2 & 0x01) << 6);
				send_data[3] += (byte)(ch2 & 0x3F);

				Array.Copy(BitConverter.GetBytes(nSamples), 0, send_data, 4, 4);
			}
			else
			{
				// Newer layout: idMsg fills bytes 2-5, and the channels are cut to 16 bits at 7
				// and 9. Bytes 6, 11 and 12 stay zero.
				Array.Copy(BitConverter.GetBytes((int)idMsg), 0, send_data, 2, 4);
				Array.Copy(BitConverter.GetBytes((short)ch1), 0, send_data, 7, 2);
				Array.Copy(BitConverter.GetBytes((short)ch2), 0, send_data, 9, 2);
				// Flag byte bits 0-3 are start, use second channel, dir1 and dir2. For example,
				// start with dir1 = 1 and no second channel gives 0x05.
				send_data[13] += (byte)((bStart == true) ? 0x01 : 0x00);
				send_data[13] += (byte)(((bUse2 == true) ? 0x01 : 0x00) << 1);
				send_data[13] += (byte)((dir1 & 0x01) << 2);
				send_data[13] += (byte)((dir2 & 0x01) << 3);

				Array.Copy(BitConverter.GetBytes(nSamples), 0, send_data, 14, 4);
			}

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Only bit 0 of track_idx is kept, so 2 is sent as 0. rec_idx fills bytes 3-6, and byte 7
		/// is a fixed constant.
		/// </summary>
		static public ErrorLog Create_GetDiagnosticsRec(int track_idx, int rec_idx, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_GET_DIAGNOSTICSREC;
			len_rcvd = LenRcvd.DEVICE_ACK_DIAGNOSTICSREC;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_GET_DIAGNOSTICSREC;

			send_data[2] = (byte)(track_idx & 0x01);
			Array.Copy(BitConverter.GetBytes(rec_idx), 0, send_data, 3, 4);

			send_data[7] = 0x3A;
			
			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// The session index is cut to 16 bits and is only written from the PERCEPT_PERCHANNELPROC
		/// revision on. Older firmware gets bytes 2-3 left at zero.
		/// </summary>
		static public ErrorLog Create_GetStatistics(uint rev, int idx_ses, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_GET_STATISTICS;
			len_rcvd = LenRcvd.DEVICE_ACK_STATISTICS;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_GET_STATISTICS;
			if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_PERCHANNELPROC))
			{
				Array.Copy(BitConverter.GetBytes((short)idx_ses), 0, send_data, 2, 2);
			}

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Unlike its neighbours, this builder places the opcode at byte 0 with no
		/// SECONDARY_MSG_SET prefix. Every other byte stays zero.
		/// </summary>
		static public ErrorLog Create_ResetStatistics(ProtocolTypeMan protocol, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_RESETSTATISTICS;
			len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ?
								LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.DEVICE_SET_RESETSTATISTICS;

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// The whole data array is copied from offset 2 with no clamp. It must fit in len_send - 2
		/// bytes, or Array.Copy throws, and a null array also throws.
		/// </summary>
		static public ErrorLog Create_SendDebugData(ProtocolTypeMan protocol, byte[] data, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_DEBUGDATA;
			len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ?
								LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_DEBUGDATA;

			Array.Copy(data, 0, send_data, 2, data.Length);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Uses the same payload placement as the send builder, but the reply length comes from
		/// DEVICE_ACK_DEBUGDATA rather than the protocol.
		/// </summary>
		static public ErrorLog Create_GetDebugData(byte[] data, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_GET_DEBUGDATA;
			len_rcvd = LenRcvd.DEVICE_ACK_DEBUGDATA;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_GET_DEBUGDATA;

			Array.Copy(data, 0, send_data, 2, data.Length);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Uses out parameters rather than ref, so the caller need not initialise them. Byte 5
		/// collects direction (0x80), advanced block (0x40) and a filter marker. Byte 6 collects
		/// enable, bypass and filter-type bits.
		/// </summary>
		static public ErrorLog Create_SendPerceptBlockParams(ProtocolTypeMan protocol, uint rev,
			int ch, int dir, bool bAdvBlock, PerceptChannelParams param, bool bypass,
			out byte[] send_data, out int len_send, out int len_rcvd)
		{
			len_send = LenSend.IOMOD_SET_PERCEPTBLK;
			len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ?
							LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.IOMOD_SET_PERCEPTBLK;

			// channel mask
			int idx_byte = ch / CommonDef.NUMCHDSP_MAX;
			// The channel becomes one bit in a mask starting at byte 1. The byte index is ch /
			// NUMCHDSP_MAX and the bit index is the remainder.
			int idx_bit = ch % CommonDef.NUMCHDSP_MAX;
			send_data[1 + idx_byte] += (byte)(1 << idx_bit);

			// direction
			send_data[5] = (byte)((dir == 0) ? 0x80 : 0x00);

			// bypass
			send_data[6] = (byte)((bypass == false) ? 0x01 : 0x00);

			// Byte 6 bit 0 is set when bypass is false. From the FILTERBYPASS revision on, bit 7
			// also carries the parameter's filter bypass.
			if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_FILTERBYPASS))
			{
				send_data[6] += (byte)(param.bFilterBypass ? 0x80 : 0x00);
			}

			// From WIZARDATMOS_phase2 on, all-pass bypass uses byte 6 bit 6, and the gain and
			// delay bypasses use bits 0 and 1 of byte 15, just after the delay float.
			if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS_phase2))
			{
				send_data[6] += (byte)(param.std_params.bAllPassBypass ? 0x40 : 0x00);
				send_data[15] += (byte)(param.std_params.bGainBypass ? 0x01 : 0x00);
				send_data[15] += (byte)(param.std_params.bDelayBypass ? 0x02 : 0x00);
			}

			// advanced percept. block
			if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS_phase2))
			{
				// The advanced-block flag is only sent to firmware at WIZARDATMOS_phase2 or later.
				// Older firmware never sees bit 6 of byte 5.
				if (bAdvBlock)
					send_data[5] += 0x40;
			}

			// From the PERCEPTBLOCKwFIR revision on, byte 5 gets marker 0x02 for Peaking, RS,
			// RS_Passive, EQ69 and Slope, and 0x01 for XLEQ. Byte 6 gets 0x02, 0x04/0x06 or
			// 0x08/0x0A, with dir 0 choosing the first. Other types add nothing. For example,
			// Slope with dir 1 and bypass false gives byte 6 = 0x01 + 0x0A = 0x0B.
			switch (param.type)
			{
				case PerceptFilterTypeMan.Peaking:
				case PerceptFilterTypeMan.RS:
				case PerceptFilterTypeMan.RS_Passive:
					if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
					{
						send_data[5] += 0x02;
					}
					send_data[6] += 0x02;
					break;

				case PerceptFilterTypeMan.EQ69:
					if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
					{
						send_data[5] += 0x02;
					}
					send_data[6] += (byte)((dir == 0) ? 0x04 : 0x06);
					break;

				case PerceptFilterTypeMan.Slope:
					if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
					{
						send_data[5] += 0x02;
					}
					send_data[6] += (byte)((dir == 0) ? 0x08 : 0x0A);
					break;

				case PerceptFilterTypeMan.XLEQ:
					if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
					{
						send_data[5]++;
					}
					send_data[6] += 0;
					break;
			}

			// preamp and delay
			double dTemp = Math.Pow(10, (param.std_params.gain.gain / 20.0));
			// Gain in dB becomes linear amplitude through 10^(dB/20), negated for phase inversion,
			// and is stored as a 4-byte float at 7. For example, 6 dB gives about 1.995, or -1.995
			// when inverted.
			if (param.std_params.gain.bPhaseInv)
				dTemp *= (-1.0);
			Array.Copy(BitConverter.GetBytes((float)dTemp), 0, send_data, 7, 4);

			// The delay time is sent as a float in bytes 11-14, so the bypass flags at byte 15
			// follow it directly.
			dTemp = (float)param.std_params.delay.delay_time;
			Array.Copy(BitConverter.GetBytes((float)dTemp), 0, send_data, 11, 4);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Byte 1 is the channel masked to 0..63. Byte 2 holds direction 0 in bit 7 and lv &amp; 7
		/// in bits 4-6. For example, lv 3, dir 0 and ch 10 give 0x0A and 0xB0.
		/// </summary>
		static public ErrorLog Create_GetPerceptBlockParams(int lv, int ch, int dir,
			ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.IOMOD_GET_PERCEPTBLK;
			len_rcvd = LenRcvd.IOMOD_ACK_PERCEPTBLK;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.IOMOD_GET_PERCEPTBLK;

			send_data[1] = (byte)(ch & 63);
			send_data[2] = (byte)( ((dir == 0) ? 0x80 : 0x00) + ((lv & 7) << 4) );

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Each id is cut to one byte from offset 13, and the rest of the 32-entry table is padded
		/// with 0xFF.
		/// </summary>
		static public ErrorLog Create_GetAnalogParamsTestReport(List<int> id_list, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_GET_ANALOGVALTEST;
			len_rcvd = LenRcvd.DEVICE_ACK_ANALOGVALTEST;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_GET_ANALOGVALTEST;

			for(int i = 0; i < id_list.Count; i++)
			{
				send_data[13 + i] = (byte)id_list[i];
			}
			for(int i = id_list.Count; i < 32; i++)
			{
				send_data[13 + i] = 0xFF;
			}

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// idMsg fills bytes 2-5, the start address fills 7-10, and the length is cut to 16 bits at
		/// 11-12. Byte 6 stays zero.
		/// </summary>
		static public ErrorLog Create_GetFlashMemoryRecord(int idMsg, int start_addr, int len_mem, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_GET_FLASHMEMORY;
			len_rcvd = LenRcvd.DEVICE_ACK_FLASHMEMORY;
			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_GET_FLASHMEMORY;
			Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
			Array.Copy(BitConverter.GetBytes(start_addr), 0, send_data, 7, 4);
			Array.Copy(BitConverter.GetBytes((short)len_mem), 0, send_data, 11, 2);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// The reply length is the high-level ack whatever the protocol. The header fields sit at
		/// 7, 9, 11 and 13. Data starts at offset 22 and is capped at 128 * 8 = 1024 bytes, and a
		/// null data_mem throws.
		/// </summary>
		static public ErrorLog Create_SendFlashMemoryRecord(int idMsg,
			int iMemSector, int offsetMemSector, bool bErase, byte[] data_mem,
			ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_FLASHMEMORY;
			len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;

			send_data = new byte[len_send];

			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_FLASHMEMORY;
			Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
			Array.Copy(BitConverter.GetBytes((short)iMemSector), 0, send_data, 6 + 1, 2);
			Array.Copy(BitConverter.GetBytes((short)offsetMemSector), 0, send_data, 8 + 1, 2);
			Array.Copy(BitConverter.GetBytes((short)data_mem.Length), 0, send_data, 10 + 1, 2);
			send_data[12 + 1] = (byte)((bErase == true) ? 1 : 0);
			
			int len_mem = Math.Min(data_mem.Length, 128 * 8);
			Array.Copy(data_mem, 0, send_data, 9 + 1 + 12, len_mem);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// type goes in byte 7 and the start index, cut to 16 bits, in bytes 8-9. lv is sent in
		/// byte 10 only for config and preset_dsp, and is 0 otherwise.
		/// </summary>
		static public ErrorLog Create_GetDataMemory_forSWUse(int idMsg, Shared.MemoryTypeSWUse type, int idxStart, int mem_length, int lv,
															ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_GET_SWMEMORY;
			len_rcvd = LenRcvd.DEVICE_ACK_SWMEMORY;

			send_data = new byte[len_send];
			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_GET_SWMEMORY;
			Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
			send_data[7] = (byte)type;
			Array.Copy(BitConverter.GetBytes((short)idxStart), 0, send_data, 8, 2);
			send_data[10] = (byte)(((type == MemoryTypeSWUse.config)
										|| (type == MemoryTypeSWUse.preset_dsp)) ?
									lv : 0);
			// A length of -1 asks for the whole region of the type. preset_mcu, config and log use
			// their CommonDef sizes, preset_dsp uses 256, and any other type sends 0.
			if (mem_length == -1)
			{
				mem_length = 0;
				switch (type)
				{
					case MemoryTypeSWUse.preset_mcu:
						mem_length = CommonDef.SWDATALEN_MEMPRESET;
						break;

					case MemoryTypeSWUse.config:
						mem_length = CommonDef.SWDATALEN_MEMCONFIG;
						break;
					case MemoryTypeSWUse.log:
						mem_length = CommonDef.SWDATALEN_MEMLOG;
						break;

					case MemoryTypeSWUse.preset_dsp:
						mem_length = 256;
						break;
				}
			}
			Array.Copy(BitConverter.GetBytes((short)mem_length), 0, send_data, 11, 2);

			return ErrorLog.SUCCESS;
		}

		/// <summary>
		/// Config region map used by these wrappers: model at 0 (2 bytes), virtual extra data at 2
		/// (1), config id at 3 (2), flag at 5 (1), volumes at 6 (6). lv is passed as 0.
		/// </summary>
		static public ErrorLog Create_GetManufacturerModel(int idMsg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			return Create_GetDataMemory_forSWUse(idMsg, Shared.MemoryTypeSWUse.config,
													0, 2, 0,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_GetVirtualCB_ExtraData(int idMsg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			return Create_GetDataMemory_forSWUse(idMsg, Shared.MemoryTypeSWUse.config,
													2, 1, 0,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_GetVirtualCB_Flag(int idMsg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			return Create_GetDataMemory_forSWUse(idMsg, Shared.MemoryTypeSWUse.config,
													5, 1, 0,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_GetVirtualCB_Volume(int idMsg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			return Create_GetDataMemory_forSWUse(idMsg, Shared.MemoryTypeSWUse.config,
													6, 6, 0,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_GetConfigDataID(int idMsg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			return Create_GetDataMemory_forSWUse(idMsg, Shared.MemoryTypeSWUse.config,
													3, 2, 0,
													ref send_data, ref len_send, ref len_rcvd);
		}

		/// <summary>
		/// Writes the same header as the get builder, but the reply length is fixed to the
		/// high-level ack. Here the default length for preset_dsp is 0, not 256.
		/// </summary>
		static public ErrorLog Create_SetDataMemory_forSWUse(int idMsg, Shared.MemoryTypeSWUse type, int idxStart, int mem_length, byte[] data_mem,
			ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			len_send = LenSend.DEVICE_SET_SWMEMORY;
			len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;

			send_data = new byte[len_send];
			send_data[0] = DevOpcode.SECONDARY_MSG_SET;
			send_data[1] = DevOpcode.DEVICE_SET_SWMEMORY;
			Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
			send_data[7] = (byte)type;
			// Only the first two of the int's four bytes are copied, which on a little-endian host
			// are its low 16 bits.
			Array.Copy(BitConverter.GetBytes((int)idxStart), 0, send_data, 8, 2);

			if (mem_length == -1)
			{
				mem_length = 0;
				switch (type)
				{
					case MemoryTypeSWUse.preset_mcu:
						mem_length = CommonDef.SWDATALEN_MEMPRESET;
						break;

					case MemoryTypeSWUse.config:
						mem_length = CommonDef.SWDATALEN_MEMCONFIG;
						break;
					case MemoryTypeSWUse.log:
						mem_length = CommonDef.SWDATALEN_MEMLOG;
						break;

					case MemoryTypeSWUse.preset_dsp:
						mem_length = 0;
						break;
				}
			}
			Array.Copy(BitConverter.GetBytes((short)mem_length), 0, send_data, 11, 2);

			// Copies the smaller of the requested length and the supplied data from offset 20.
			// Short data leaves zeros, and longer data is cut to mem_length.
			int len_mem = Math.Min(mem_length, data_mem.Length);
			Array.Copy(data_mem, 0, send_data, 12 + 8, len_mem);

			return ErrorLog.SUCCESS;
		}

		static public ErrorLog Create_SetManufacturerModel(int idMsg, short model, ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			// The stored value is model + 1, so model 0 is written as 1 in two bytes.
			byte[] mem_data = BitConverter.GetBytes((short)(model + 1));

			return Create_SetDataMemory_forSWUse(idMsg, MemoryTypeSWUse.config,
													0, 2, mem_data,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_SetVirtualCB_ExtraData(int idMsg, bool bIsNeutral, double balance,
											ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			byte[] mem_data = new byte[1];

			// Bits 0-5 hold twice the absolute balance, truncated and masked, bit 6 marks a
			// negative balance and bit 7 marks neutral. For example, -3.5 gives 7 + 0x40 = 0x47,
			// or 0xC7 when neutral. A magnitude of 32 gives 64 & 0x3F = 0.
			mem_data[0] = (byte)((int)(2.0 * Math.Abs(balance)) & 0b_0011_1111);
			if (balance < 0.0)
				mem_data[0] += 0x40;
			if (bIsNeutral)
				mem_data[0] += 0x80;

			return Create_SetDataMemory_forSWUse(idMsg, MemoryTypeSWUse.config,
													2, 1, mem_data,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_SetVirtualCB_Flag(int idMsg, bool bSys_wXLR,
											ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			byte[] mem_data = new byte[1];

			// Only bit 0 is defined. The other seven bits of the stored flag byte are always
			// written as zero.
			if (bSys_wXLR)
				mem_data[0] += 0x01;

			return Create_SetDataMemory_forSWUse(idMsg, MemoryTypeSWUse.config,
													5, 1, mem_data,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_SetVirtualCB_Volume(int idMsg, double vol_device, double vol_group,
											ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			byte[] mem_data = new byte[6];

			// Volume is stored in truncated hundredths, and negatives add an offset of 1200. Each
			// value takes three little-endian bytes, so 2.5 gives FA 00 00 and -3.0 gives 1500, or
			// DC 05 00.
			int iVol_device = 0;
			if (vol_device >= 0.0)
			{
				iVol_device = (int)(vol_device * 100.0);
			}
			else
			{
				iVol_device = 1200 + (int)((-1.0 * vol_device) * 100.0);
			}
			mem_data[0] = (byte)(iVol_device & 0xFF);
			mem_data[1] = (byte)((iVol_device >> 8) & 0xFF);
			mem_data[2] = (byte)((iVol_device >> 16) & 0xFF);

			// The group volume uses the same encoding as the device volume and fills bytes 3-5 of
			// the 6-byte config slot.
			int iVol_group = 0;
			if (vol_group >= 0.0)
			{
				iVol_group = (int)(vol_group * 100.0);
			}
			else
			{
				iVol_group = 1200 + (int)((-1.0 * vol_group) * 100.0);
			}
			mem_data[3] = (byte)(iVol_group & 0xFF);
			mem_data[4] = (byte)((iVol_group >> 8) & 0xFF);
			mem_data[5] = (byte)((iVol_group >> 16) & 0xFF);

			return Create_SetDataMemory_forSWUse(idMsg, MemoryTypeSWUse.config,
													6, 6, mem_data,
													ref send_data, ref len_send, ref len_rcvd);
		}

		static public ErrorLog Create_SetConfigDataID(int idMsg, UInt16 configID,
											ref byte[] send_data, ref int len_send, ref int len_rcvd)
		{
			// The two bytes of configID, in host byte order, replace config bytes 3-4.
			byte[] mem_data = BitConverter.GetBytes((UInt16)configID);

			return Create_SetDataMemory_forSWUse(idMsg, MemoryTypeSWUse.config,
													3, 2, mem_data,
													ref send_data, ref len_send, ref len_rcvd);
		}
	}

}
