/*
 * Decodes binary device replies into application objects: 10-bit channel meters and flag bytes
 * from a streaming status reply, CPU-load percentages, the acknowledgement to an IP-change
 * broadcast, and the firmware capability descriptor. Every parser reads fixed byte offsets, and
 * many offsets and fields depend on a firmware revision compared against thresholds from
 * GetFWRevChange. The streaming parsers take that revision from the caller, while the
 * firmware-info parser reads it from the packet before decoding anything else. Meter values share
 * one packing: a low byte per channel plus two high bits per channel, packed four to a byte in a
 * trailing group. Results are written into caller-supplied objects or arrays, and the public
 * parsers return an ErrorLog code.
 */
using System;
using System.Linq;
using CommonDefLibrary;
using static CommonDefLibrary.CommonDef;
using System.Net.Sockets;
using System.Windows.Media.Media3D;
using Shared;

namespace veltaVik
{
	public static partial class MsgParser
	{
		/// <summary>
		/// Fills rt_info's four 10-bit meter arrays, the optional byte arrays vu5 and vu6, and the
		/// flag byte arrays from a status reply. ret_data must reach every offset read, or indexing
		/// throws IndexOutOfRangeException.
		/// </summary>
		private static void Parse_GetStreamingStatus_AmpliData(uint rev, byte[] ret_data, int len, ref RealTimeInfoMan rt_info)
		{
			// Base offset of the meter area; replies from firmware older than
			// DIGITALPRESENCE_fromCHANNEL start it 23 bytes earlier, at 8.
			int idxvu = 31;

			if (rev < CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL))
			{
				idxvu = 8;
			}

			for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
			{
				// Each high-bit byte holds four 2-bit fields, so channel i uses byte i/4 and bits
				// 2*(i%4) and 2*(i%4)+1.
				int ndx = i / 4;
				int shift = i % 4;				
				// Example: for i=5, ndx=1 and shift=1, so the high bits are bits 2-3 of byte
				// idxvu+33; a low byte of 0x10 with a high byte of 0x0C gives (12>>2)&3 = 3 and vu
				// = 16 + 3*256 = 784. Results range from 0 to 1023.
				ushort vu = (ushort)((ret_data[idxvu + i] + ((ret_data[idxvu + 32 + ndx] >> 2 * shift) & 3) * 256));
				rt_info.vu1[i] = vu;				
			}

			for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
			{
				int ndx = i / 4;
				int shift = i % 4;
				// The vu2 block starts 40 bytes after vu1, with the same layout: low bytes first
				// and high-bit bytes 32 bytes later.
				ushort vu = (ushort)((ret_data[idxvu + 40 + i] + ((ret_data[idxvu + 72 + ndx] >> 2 * shift) & 3) * 256));
				rt_info.vu2[i] = vu;
			}

			for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
			{
				int ndx = i / 4;
				int shift = i % 4;
				ushort vu = (ushort)((ret_data[idxvu + 80 + i] + ((ret_data[idxvu + 112 + ndx] >> 2 * shift) & 3) * 256));
				rt_info.vu3[i] = vu;
			}

			for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
			{
				int ndx = i / 4;
				int shift = i % 4;
				ushort vu = (ushort)((ret_data[idxvu + 120 + i] + ((ret_data[idxvu + 152 + ndx] >> 2 * shift) & 3) * 256));
				rt_info.vu4[i] = vu;
			}

			// vu5 and vu6 are single raw bytes per channel and exist only from FANCONTROL on;
			// older firmware leaves both arrays as the caller passed them.
			if (rev >= CommonDef.GetFWRevChange(RevChange.FANCONTROL))
			{
				for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
					rt_info.vu5[i] = ret_data[idxvu + 176 + i]; 

				for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
					rt_info.vu6[i] = ret_data[idxvu + 184 + i];
			}

			// One flag bit per channel, eight to a byte, so the byte count is the channel count
			// divided by 8; for example, 32 channels give 4 bytes, matching the 4-byte spacing of
			// the blocks at 160, 164, 168 and 172.
			int nbytesflag = CommonDef.NUMCHDSP_MAX_HL / 8;
			for (int i = 0; i < nbytesflag; i++) 
				rt_info.flag1[i] = ret_data[idxvu + 160 + i];

			for (int i = 0; i < nbytesflag; i++) 
				rt_info.flag2[i] = ret_data[idxvu + 164 + i];

			for (int i = 0; i < nbytesflag; i++) 
				rt_info.flag3[i] = ret_data[idxvu + 168 + i];

			for (int i = 0; i < nbytesflag; i++)
				rt_info.flag4[i] = ret_data[idxvu + 172 + i];

			// flag5 is only in replies from AMPLINOTREADY_NOTIFY on; otherwise it keeps its
			// previous contents.
			if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLINOTREADY_NOTIFY))
			{
				for (int i = 0; i < nbytesflag; i++)
					rt_info.flag5[i] = ret_data[idxvu + 192 + i];
			}
		}

		/// <summary>
		/// Decodes CPU loads into rt_info as percentages. Five groups (vu1 to vu4, then vu7) of
		/// four 10-byte blocks start 40 bytes apart, at idxvu+10, +50, +90, +130 and +170. Three
		/// further values at the very start of the area go to vu8.
		/// </summary>
		private static void Parse_GetStreamingStatus_CPULoad(uint rev, byte[] ret_data, int len, ref RealTimeInfoMan rt_info)
		{
			// Uses the same revision-dependent base offset as the meter parser.
			int idxvu = 31;
			if (rev < CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL))
			{
				idxvu = 8;
			}
			// Each block holds 8 values: 8 low bytes followed by 2 bytes of packed high bits,
			// which is why the input advances 10 bytes per block but the output only 8.
			for (int nBlk = 0; nBlk < 4; nBlk++)
			{
				int ofsIn = nBlk * 10; //10 bytes per block					
				int ofsVu = nBlk * 8;

				for (int i = 0; i < 8; i++)
				{
					int ndx = i / 4;
					int shift = i % 4;
					// Example: nBlk=2 and i=6 give ofsIn=20, a low byte at idxvu+36 and high bits
					// in bits 4-5 of idxvu+29; the result lands in vu1[22].
					ushort vu = (ushort)((ret_data[idxvu + 10 + ofsIn + i] + ((ret_data[idxvu + 18 + ofsIn + ndx] >> 2 * shift) & 3) * 256));
					// A raw value of 1000 gives 100 percent; nothing clamps the 10-bit maximum, so
					// 1023 yields 102.3.
					double perc = 100.0 * (double)vu / 1000.0; //scaled from 0-1000 to 0-100
					rt_info.vu1[ofsVu + i] = perc;
				}
			}

			for (int nBlk = 0; nBlk < 4; nBlk++)
			{
				int ofsIn = nBlk * 10; //10 bytes per block					
				int ofsVu = nBlk * 8;
				for (int i = 0; i < 8; i++)
				{
					int ndx = i / 4;
					int shift = i % 4;
					ushort vu = (ushort)((ret_data[idxvu + 50 + ofsIn + i] + ((ret_data[idxvu + 58 + ofsIn + ndx] >> 2 * shift) & 3) * 256));
					double perc = 100.0 * (double)vu / 1000.0; //scaled from 0-1000 to 0-100
					rt_info.vu2[ofsVu + i] = perc;
				}
			}

			for (int nBlk = 0; nBlk < 4; nBlk++)
			{
				int ofsIn = nBlk * 10; //10 bytes per block					
				int ofsVu = nBlk * 8;
				for (int i = 0; i < 8; i++)
				{
					int ndx = i / 4;
					int shift = i % 4;
					ushort vu = (ushort)((ret_data[idxvu + 90 + ofsIn + i] + ((ret_data[idxvu + 98 + ofsIn + ndx] >> 2 * shift) & 3) * 256));
					double perc = 100.0 * (double)vu / 1000.0; //scaled from 0-1000 to 0-100
					rt_info.vu3[ofsVu + i] = perc;
				}
			}

			for (int nBlk = 0; nBlk < 4; nBlk++)
			{
				int ofsIn = nBlk * 10; //10 bytes per block					
				int ofsVu = nBlk * 8;
				for (int i = 0; i < 8; i++)
				{
					int ndx = i / 4;
					int shift = i % 4;
					ushort vu = (ushort)((ret_data[idxvu + 130 + ofsIn + i] + ((ret_data[idxvu + 138 + ofsIn + ndx] >> 2 * shift) & 3) * 256));
					double perc = 100.0 * (double)vu / 1000.0; //scaled from 0-1000 to 0-100
					rt_info.vu4[ofsVu + i] = perc;
				}
			}

			for (int nBlk = 0; nBlk < 4; nBlk++)
			{
				int ofsIn = nBlk * 10; //10 bytes per block					
				int ofsVu = nBlk * 8;
				for (int i = 0; i < 8; i++)
				{
					int ndx = i / 4;
					int shift = i % 4;
					ushort vu = (ushort)((ret_data[idxvu + 170 + ofsIn + i] + ((ret_data[idxvu + 178 + ofsIn + ndx] >> 2 * shift) & 3) * 256));
					double perc = 100.0 * (double)vu / 1000.0; //scaled from 0-1000 to 0-100
					rt_info.vu7[ofsVu + i] = perc;
				}
			}

			// With only three values, ndx is 0 every time, so all high bits come from the single
			// byte at idxvu+8.
			for (int i = 0; i < 3; i++)
			{
				int ndx = i / 4;
				int shift = i % 4;
				ushort vu = (ushort)((ret_data[idxvu + i] + ((ret_data[idxvu + 8 + ndx] >> 2 * shift) & 3) * 256));
				double perc = 100.0 * (double)vu / 1000.0; //scaled from 0-1000 to 0-100
				rt_info.vu8[i] = perc;
			}
		}

        #region Device

		#region Send

		#region Ethernet
        /// <summary>
        /// Checks a device's acknowledgement to an IP-change broadcast. With bParsewHeader the
        /// packet header is validated first and payload offsets shift past it. The 8-byte serial at
        /// payload offset 1 must equal targetSN, or WRONGSENDER is returned and devIP and bOK are
        /// left untouched. Otherwise 4 address bytes are copied into devIP, which must have room
        /// for them, and bOK takes bit 0 of payload byte 13.
        /// </summary>
        public static ErrorLog Parse_SendNewIP(bool bParsewHeader, UInt64 targetSN, byte[] msg, int len_msg, byte[] devIP, ref bool bOK)
        {
            ErrorLog err = ErrorLog.SUCCESS;
			int idx = 0;

			if (bParsewHeader)
			{
                // A header error is returned at once, before any payload byte is read.
                err = ParseReceivedPkg(msg, len_msg, LenRcvd.BROADCAST_ACK_ETHINFO, DevOpcode.BROADCAST_ACK_ETHINFO);
				if (err != ErrorLog.SUCCESS) goto outt;

				idx = CommonDef.SIZEOFHEADER;
			}

			// BitConverter reads in the host's byte order, so on little-endian machines the serial
			// is taken least-significant byte first.
			UInt64 ndx=BitConverter.ToUInt64(msg, 1+idx);
			if (ndx != targetSN)
			{
				err = ErrorLog.WRONGSENDER;
				goto outt;
			}

			Array.Copy(msg, 9 + idx, devIP, 0, 4);

			// Only bit 0 counts; other bits of this byte are ignored.
			if ((msg[13+idx] & 1) == 1)
			{
				bOK = true;
			}
			else
			{
				bOK = false;
			}

			err = ErrorLog.SUCCESS;

			outt:
            return err;
		}
		#endregion

		/// <summary>
		/// Decodes the firmware descriptor reply into info. Only the opcode in byte 0 is validated:
		/// a mismatch returns DSPNOTSUPPORTED and leaves info untouched. After that, every revision
		/// check uses info.version.Revision, which this method has just read, so the version words
		/// must be decoded first. Many bytes carry bits for several unrelated features, so a change
		/// to one field's bits must be checked against the others that read the same byte.
		/// </summary>
		public static ErrorLog Parse_GetDeviceFWInfo(byte[] ret_data, int len, ref FirmwareInfo info)
		{
			ErrorLog isvalid = ErrorLog.SUCCESS;

			if (ret_data[0] != (byte)DevOpcode.DEVINFO_ACK_FWINFO)
			{
				isvalid = ErrorLog.DSPNOTSUPPORTED;
				goto outt;
			}

			UInt16 rev;

			// Four 16-bit words at offsets 1, 3, 5 and 7, in the order Revision, Build, Minor,
			// Major.
			rev = BitConverter.ToUInt16(ret_data, 1);
			info.version.Revision = (UInt16)rev;

			rev = BitConverter.ToUInt16(ret_data, 3);
			info.version.Build = (UInt16)rev;

			rev = BitConverter.ToUInt16(ret_data, 5);
			info.version.Minor = (UInt16)rev;

			rev = BitConverter.ToUInt16(ret_data, 7);
			info.version.Major = (UInt16)rev;

			// Before HWPRESET the type is a 5-byte caption at offset 9; from then on it is a code
			// in the low 6 bits of byte 9.
			if (info.version.Revision < GetFWRevChange(RevChange.HWPRESET))
			{
				char[] chr = new char[5];
				Array.Copy(ret_data, 9, chr, 0, 5);
				info.type = Utility.GetFirmwareType_fromCaption(chr);
			}
			else
			{
				info.type = Utility.GetFirmwareType((byte)(ret_data[9] & 0x3F));
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.FWPATCH_REV))
			{
				info.patch_rev = (int)ret_data[10];
			}
			else
			{
				info.patch_rev = 0;
			}

			info.num_inmod = (int)ret_data[14];
			info.num_outmod = (int)ret_data[15];

			// num_outmod_light is only assigned for newer firmware; with older replies it keeps
			// its previous value.
			if (info.version.Revision >= GetFWRevChange(RevChange.OUTMODULELIGHT))
			{
				info.num_outmod_light = (int)ret_data[13];
			}

			info.num_preset = (int)ret_data[16];

			if (info.version.Revision >= GetFWRevChange(RevChange._16CHANNEL))
			{
				// The low nibble is an exponent: n=11 gives 2^11-1 = 2047, the same value older
				// firmware is given by default.
				int n = (int)(ret_data[17] & (uint)0xF);
				info.fir_ordermax = ((int)System.Math.Pow(2, n)-1);
			}
			else
			{
				info.fir_ordermax = 2047;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.NMIDENT))
			{
				// Byte 18 is read in tenths, so 35 becomes 3.5.
				info.out_level_deprecated = (double)ret_data[18] / 10;
			}
			else
			{
				info.out_level_deprecated = -1;
			}

			// Cleared first so that any sample rate not decoded below stays false; older firmware
			// reports only index 0.
			Array.Clear(info.availableSR, 0, info.availableSR.Length);

			if (info.version.Revision >= GetFWRevChange(RevChange.FRAMESIZE))
			{
				// Sample-rate flags are scattered: bits 4-5 of byte 17, bit 1 of byte 18, and bits
				// 0-3 and 6 of byte 48.
				info.availableSR[0] = ((ret_data[17] >> 4) & 1) == 1 ? true : false;
				info.availableSR[1] = ((ret_data[17] >> 5) & 1) == 1 ? true : false;
				info.availableSR[2] = ((ret_data[48]) & 1) == 1 ? true : false;
				info.availableSR[3] = ((ret_data[48] >> 1) & 1) == 1 ? true : false;
				info.availableSR[4] = ((ret_data[48] >> 2) & 1) == 1 ? true : false;
				info.availableSR[5] = ((ret_data[48] >> 3) & 1) == 1 ? true : false;
				info.availableSR[6] = ((ret_data[18] >> 1) & 1) == 1 ? true : false;
				info.availableSR[7] = ((ret_data[48] >> 6) & 1) == 1 ? true : false;
			}
			else
			{
				info.availableSR[0] = true;
			}

			Array.Clear(info.availableFS, 0, info.availableFS.Length);

			if (info.version.Revision >= GetFWRevChange(RevChange.FRAMESIZE))
			{				
				// Frame-size bits do not follow index order: byte 19 bits 0-6 map to indexes 3-9,
				// its bit 7 to index 0, and byte 20 bits 0-1 to indexes 1-2.
				info.availableFS[3] = ((ret_data[19]) & 1) == 1 ? true : false;
				info.availableFS[4] = ((ret_data[19] >> 1) & 1) == 1 ? true : false;
				info.availableFS[5] = ((ret_data[19] >> 2) & 1) == 1 ? true : false;
				info.availableFS[6] = ((ret_data[19] >> 3) & 1) == 1 ? true : false;
				info.availableFS[7] = ((ret_data[19] >> 4) & 1) == 1 ? true : false;
				info.availableFS[8] = ((ret_data[19] >> 5) & 1) == 1 ? true : false;
				info.availableFS[9] = ((ret_data[19] >> 6) & 1) == 1 ? true : false;
				info.availableFS[0] = ((ret_data[19] >> 7) & 1) == 1 ? true : false;
				info.availableFS[1] = ((ret_data[20]) & 1) == 1 ? true : false;
				info.availableFS[2] = ((ret_data[20] >> 1) & 1) == 1 ? true : false;
			}
			else
			{
				info.availableFS[0] = true;
			}

			info.available_LCD = ((ret_data[17] >> 6) & 1) == 1 ? true : false;

			rev = BitConverter.ToUInt16(ret_data, 21);
			info.dspclock = (int)rev;

			// A fresh lock set is only built for firmware before CODECLOCK; with newer firmware
			// lock_features keeps whatever it held before. Each bit that is set turns one feature
			// into FullLocked.
			if (info.version.Revision < GetFWRevChange(RevChange.CODECLOCK))
			{
				info.lock_features = new LockFeatures();				
				if ((ret_data[23] & 1) == 1)
				{
					info.lock_features.mixerConnection = LockType.FullLocked;
				}
				if (((ret_data[23] >> 1) & 1) == 1)
				{
					info.lock_features.xoInConnection = LockType.FullLocked;
				}
				if (info.version.Revision >= GetFWRevChange(RevChange.LOCKSOURCEMAN_phase2))
				{
					if (((ret_data[20] >> 3) & 1) == 1)
					{
						info.lock_features.sourcesMan_pinassign = LockType.FullLocked;
					}
					if (((ret_data[20] >> 4) & 1) == 1)
					{
						info.lock_features.sourcesMan_create = LockType.FullLocked;
					}
				}
				if ((info.version.Revision >= GetFWRevChange(RevChange.ARCHCUSTOM)) && ((ret_data[48] >> 6) & 1) == 1)
				{
					info.lock_features.speakerBlock_manager = LockType.FullLocked;
				}
				if ((info.version.Revision >= GetFWRevChange(RevChange.MATRIX_MOD)) && ((ret_data[48] >> 5) & 1) == 1)
				{
					info.lock_features.splitOutConnection = LockType.FullLocked;
				}
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.BTAUDIO))
			{
				// The upper nibble of byte 23 stores the count minus one, so 0 to 15 maps to 1 to
				// 16; older firmware is fixed at 6.
				info.num_livemem = ((ret_data[23] >> 4) & 0xF) + 1;
			}
			else
			{
				info.num_livemem = 6;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.IMPORTEXPORTPRESET))
			{
				info.bLiveDataPreset = (((ret_data[23] >> 3) & 1) == 1) ? true : false;
			}
			else
			{
				info.bLiveDataPreset = false;
			}			

			if (info.version.Revision >= GetFWRevChange(RevChange.ADMINMANLEVEL))
			{
				info.bFactoryDefaultPreset = (((ret_data[23] >> 2) & 1) == 1) ? true : false;
			}
			else
			{
				info.bFactoryDefaultPreset = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.LINKBLOCK))
			{
				info.bLinkBlockManPreset = (((ret_data[23] >> 1) & 1) == 1) ? true : false;
			}
			else
			{
				info.bLinkBlockManPreset = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.FIR_UPDATING))
			{
				info.bFirEditorPreset = ((ret_data[23] & 1) == 1) ? true : false;
			}
			else
			{
				info.bFirEditorPreset = false;
			}

			info.multifw = new MultiFWInfo();
			if (info.version.Revision >= GetFWRevChange(RevChange.MULTIFW))
			{
				// Bits 6-7 of byte 20: 0 means a single firmware, so multifw stays in its default
				// state; 1 to 3 give fw_default 0 to 2, and bit 5 selects the current firmware.
				byte n = (byte)((ret_data[20] >> 6) & 3);
				if (n > 0)
				{
					info.multifw.bPresent = true;
					info.multifw.fw_default = (int)n - 1;
					info.multifw.fw_current = (int)((ret_data[20] >> 5) & 1);
				}
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.DEVICEBITCHANGE))
			{
				// The bit is inverted: a set bit means no external change.
				info.bExternalChange = ((((ret_data[20] >> 2) & 1) == 1) ? false : true);
			}
			else
			{
				info.bExternalChange = true;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.PHASE_CHECKENV_etALT))
			{
				// Also inverted: a set bit means the memory is not available.
				info.available_swdatamemory = ((((ret_data[20] >> 4) & 1) == 1) ? false : true);
			}
			else
			{
				info.available_swdatamemory = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.EXTRASWMEM))
			{
				int n = (int)(ret_data[45] & (uint)0xF);
				// A zero nibble means no extra memory; otherwise the size is 2^(n+7), so n=1 gives
				// 256 and n=3 gives 1024.
				if (n == 0)
				{
					info.available_extraswdatamem = 0;
				}
				else
				{
					info.available_extraswdatamem = (int)System.Math.Pow(2, n + 7);
				}
			}
			else
			{
				info.available_extraswdatamem = 0;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.DEVLOG_MOREINFO2))
			{
				rev = BitConverter.ToUInt16(ret_data, 29);
				// 0xFFFF is treated as an unset value and stored as 0.
				if (rev == 0xFFFF) rev = 0;
				info.bootloader_rev = (int)rev;
			}
			else
			{
				info.bootloader_rev = 0;
			}

			// target[0] describes the first firmware image: revision at 24, type at 26, memory-map
			// revision at 37 and, from OUTMODULELIGHT on, module counts at 27 and 28. An
			// unrecognized type (-1) is stored as -99, the custom marker.
			if (info.version.Revision >= GetFWRevChange(RevChange.FWREVCOMPATIBILITY))
			{
				rev = BitConverter.ToUInt16(ret_data, 24);
				info.target[0].rev = (UInt16)rev;
				if (info.version.Revision < GetFWRevChange(RevChange.HWPRESET))
				{
					char[] chr = new char[5];
					Array.Copy(ret_data, 26, chr, 0, 5);
					info.target[0].type = Utility.GetFirmwareType_fromCaption(chr);
				}
				else
				{
					info.target[0].type = Utility.GetFirmwareType((byte)(ret_data[26] & 0x3F));
				}
				if (info.target[0].type == (FWType)(-1))
				{
					info.target[0].type = (FWType)(-99); //custom
				}
				rev = BitConverter.ToUInt16(ret_data, 37);
				if (rev == 0xFFFF) rev = 0;
				info.target[0].memmap_rev = (UInt16)rev;
				if (info.version.Revision >= GetFWRevChange(RevChange.OUTMODULELIGHT))
				{
					info.target[0].nModIN = (byte)ret_data[27];
					info.target[0].nModOUT = (byte)ret_data[28];
				}
				else
				{
					info.target[0].nModIN = (byte)info.num_inmod;
					info.target[0].nModOUT = (byte)info.num_outmod;
				}
			}
			else
			{
				info.target[0].type = info.type;
				info.target[0].rev = info.version.Revision;
				info.target[0].memmap_rev = 0;
				info.target[0].nModIN = (byte)info.num_inmod;
				info.target[0].nModOUT = (byte)info.num_outmod;
			}

			// The second image is only read when the multi-firmware bits reported one; otherwise
			// target[1] gets a custom placeholder with zero revisions and the main module counts.
			if ((info.multifw.bPresent) && (info.version.Revision >= GetFWRevChange(RevChange.MULTIFW)))
			{
				rev = BitConverter.ToUInt16(ret_data, 39);
				info.target[1].rev = (UInt16)rev;
				if (info.version.Revision < GetFWRevChange(RevChange.HWPRESET))
				{
					char[] chr = new char[5];
					Array.Copy(ret_data, 41, chr, 0, 5);
					info.target[1].type = Utility.GetFirmwareType_fromCaption(chr);
				}
				else
				{
					info.target[1].type = Utility.GetFirmwareType((byte)(ret_data[41] & 0x3F));
				}
				if (info.target[1].type == (FWType)(-1))
				{
					info.target[1].type = (FWType)(-99); //custom
				}
				rev = BitConverter.ToUInt16(ret_data, 46);
				if (rev == 0xFFFF) rev = 0;
				info.target[1].memmap_rev = (UInt16)rev;
				if (info.version.Revision >= GetFWRevChange(RevChange.OUTMODULELIGHT))
				{				
					info.target[1].nModIN = (byte)ret_data[42];
					info.target[1].nModOUT = (byte)ret_data[43];
				}
				else
				{
					info.target[1].nModIN = (byte)info.num_inmod;
					info.target[1].nModOUT = (byte)info.num_outmod;
				}				
			}
			else
			{
				info.target[1].type = (FWType)(-99);
				info.target[1].rev = 0;
				info.target[1].memmap_rev = 0;
				info.target[1].nModIN = (byte)info.num_inmod;
				info.target[1].nModOUT = (byte)info.num_outmod;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.NUMPINMAXFW))
			{
				info.num_pinin = ret_data[31];
				info.num_pinout = ret_data[32];
			}
			else
			{
				info.num_pinin = 0;
				info.num_pinout = 0;
			}

			rev = BitConverter.ToUInt16(ret_data, 33);
			info.minSW_rev = (UInt16)rev;

			info.available_standBy_manual = ((ret_data[17] >> 7) & 1) == 1 ? true : false;
			info.available_standBy_auto = ((ret_data[18] >> 6) & 1) == 1 ? true : false;
			info.available_thermalMonitor = ((ret_data[18] >> 7) & 1) == 1 ? true : false;			
			info.available_amplistandBy_auto = ((ret_data[18] >> 5) & 1) == 1 ? true : false;

			if (info.version.Revision >= GetFWRevChange(RevChange.M22COMPATIBILITY))
			{
				byte comp_code = 0;
				comp_code = ret_data[35];
				// One unit is 0.01 ms, so a byte of 150 gives 1.5 ms. Older firmware instead gets
				// limits derived from 100 m (input) and 10 m (output) through ConvertDelay.
				info.delaymax_in = (double)comp_code / 100; //one unit is 0.01 ms (max= 2.55ms)
				comp_code = ret_data[36];
				info.delaymax_out = (double)comp_code / 100; //one unit is 0.01 ms (max= 2.55ms)
			}
			else
			{
				info.delaymax_in = Utility.ConvertDelay(UMType.meter, 100, UMType.msec, 0);
				info.delaymax_out = Utility.ConvertDelay(UMType.meter, 10, UMType.msec, 0);
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.RTINFOLOWPOWER))
			{
				info.available_LowPowerRTInfo = ((ret_data[48] >> 7) & 1) == 1 ? true : false;
			}
			else
			{
				info.available_LowPowerRTInfo = false;
			}			

			if (info.version.Revision >= GetFWRevChange(RevChange.MICFRONTREAR))
			{
				info.bPathMicFrontRear = ((ret_data[18]) & 1) == 1 ? true : false;
				info.bSRDante = ((ret_data[48] >> 4) & 1) == 1 ? true : false;
			}
			else
			{
				info.bPathMicFrontRear = false;
				info.bSRDante = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.IsDMAT_FLAG))
			{
				info.IsDMAT32 = ((ret_data[18] >> 2) & 1) == 1 ? true : false;
			}
			else
			{
				info.IsDMAT32 = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.LOGDEVICEEVENT))
			{
				info.available_logevent = ((ret_data[18] >> 3) & 1) == 1 ? true : false;
			}
			else
			{
				info.available_logevent = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.MAXRECLEN))
			{
				// The low 7 bits are a count, and bit 7 picks the unit, 1 KiB or 128 KiB; for
				// example, 0x85 gives 5*131072 = 655360, and pin diagnostics are on whenever the
				// result is nonzero.
				info.diagnostics_reclen = (ret_data[50] & 0x7F);
				int n = (ret_data[50] >> 7);
				if (n == 0)
				{
					info.diagnostics_reclen *= 1024;
				}
				else
				{
					info.diagnostics_reclen *= 128*1024;
				}
				info.bPinDiagnostics = (info.diagnostics_reclen > 0);
			}
			else if (info.version.Revision >= GetFWRevChange(RevChange.PINDIAGNOSTICS))
			{
				info.bPinDiagnostics = ((ret_data[48] >> 5) & 1) == 1 ? true : false;
				// Revisions between PINDIAGNOSTICS and MAXRECLEN report only the flag, so the
				// length is set to -1 as undefined.
				info.diagnostics_reclen = -1; //not defined
			}
			else
			{
				info.diagnostics_reclen = 0;
				info.bPinDiagnostics = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.PINRTA))
			{
				info.bPinRTA = ((ret_data[18] >> 4) & 1) == 1 ? true : false;
			}
			else
			{
				info.bPinRTA = false;
			}

			// Reset first so that older firmware reports no percept block; the xover and phase-EQ
			// flags need WIZARDATMOS as well.
			info.available_perceptblock.SetNotAvailable();
			if (info.version.Revision >= GetFWRevChange(RevChange.PERCEPTBLOCK))
			{
				info.available_perceptblock.bAvailableInput = ((ret_data[49] & 1) == 1);
				info.available_perceptblock.bAvailableOutput = ((ret_data[49] & 2) == 2);
				info.available_perceptblock.bAdvancedInput = ((ret_data[49] & 32) == 32);
				info.available_perceptblock.bAdvancedOutput = ((ret_data[49] & 64) == 64);

				if (info.version.Revision >= GetFWRevChange(RevChange.WIZARDATMOS))
				{
					info.available_perceptblock.bHasXoverIn = ((ret_data[45] & 128) == 128) ? true : false;
					info.available_perceptblock.bHasPhEQ_onSimple = ((ret_data[45] & 64) == 64) ? true : false;
				}
			}


			if (info.version.Revision >= GetFWRevChange(RevChange.NEWPROTOCOL))
			{
				info.available_HLProtocol = (((ret_data[49] >> 7) & 1) == 1) ? true : false;
			}
			else
			{
				info.available_HLProtocol = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.PERCEPT_SUBSWEEP))
			{
				// Sweep-length codes: 0 gives 16K, 1 gives 4K, 2 gives 8K and 3 gives 32K samples;
				// codes 4 to 7 fall back to 16K.
				byte sweeplen = (byte)(ret_data[44] & 0x07);
				switch (sweeplen)
				{
					case 0:
						info.maxsweep_len = 1024 * 16;
						break;
					case 1:
						info.maxsweep_len = 1024 * 4;
						break;
					case 2:
						info.maxsweep_len = 1024 * 8;
						break;
					case 3:
						info.maxsweep_len = 1024 * 32;
						break;
					default:
						info.maxsweep_len = 1024 * 16;
						break;
				}
				// Bits 3-5 hold the loop path code: 0 gives 32, and each step halves it down to 2
				// at code 4; codes 5 to 7 fall back to 32.
				byte loopmaxpath = (byte)((ret_data[44] >> 3) & 0x07);
				switch (loopmaxpath)
				{
					case 0:
						info.testloopIO_maxpath = 32;
						break;
					case 1:
						info.testloopIO_maxpath = 16;
						break;
					case 2:
						info.testloopIO_maxpath = 8;
						break;
					case 3:
						info.testloopIO_maxpath = 4;
						break;
					case 4:
						info.testloopIO_maxpath = 2;
						break;
					default:
						info.testloopIO_maxpath = 32;
						break;
				}
			}
			else
			{
				info.maxsweep_len = 1024 * 16;
				info.testloopIO_maxpath = 32;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN))
			{
				info.available_zoneeq = (((ret_data[44] >> 6) & 1) == 1) ? true : false;
			}
			else
			{
				info.available_zoneeq = false;
			}

			if (info.version.Revision >= GetFWRevChange(RevChange.RGBLED))
			{
				info.available_ledRGB = (((ret_data[45] >> 4) & 1) == 1) ? true : false;
			}
			else
			{
				info.available_ledRGB = false;
			}

			CheckSignedIntData(ref info.num_inmod, DevOpcode.DEVINFO_GET_FWINFO);
			CheckSignedIntData(ref info.num_outmod, DevOpcode.DEVINFO_GET_FWINFO);
			CheckSignedIntData(ref info.num_preset, DevOpcode.DEVINFO_GET_FWINFO);
			CheckSignedIntData(ref info.num_inmod_light, DevOpcode.DEVINFO_GET_FWINFO);
			CheckSignedIntData(ref info.num_outmod_light, DevOpcode.DEVINFO_GET_FWINFO);

		outt:
			return (isvalid);
		}

		#endregion

        #endregion
    }
}
