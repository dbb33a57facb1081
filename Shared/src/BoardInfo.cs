/*
 * Describes one hardware board and converts that description to and from byte buffers. The
 * constructor fills every scalar with a sentinel (0xFF, -1 or UInt64.MaxValue), and the count
 * fields decide how many entries InitAllocPINVect and InitAllocAUXVect allocate. So counts must be
 * set before the arrays are allocated and filled. ToBytes writes a variable-length layout sized by
 * the counts, and FromBytes reads it back with some header fields gated by a revision number.
 * ToBytes_r955 and the FromBytes_rNNN readers handle fixed-size layouts with 8, 16 or 32 slots per
 * table. All multi-byte values go through BitConverter, so they use the host's byte order.
 */
using System;
using CommonDefLibrary;

namespace Shared {
	public class BoardInfo {
		/// <summary>
		/// Single-byte identifiers that head every layout. The constructor sets each to 0xFF so a
		/// field no reader has filled can be told apart.
		/// </summary>
		public byte CoreVer;
		public byte BoardVer;
		public byte BoardFamily;
		public byte DSPModel;
		public byte MCUModel;
		public byte FlashModel;
		public byte clock;
		public byte BTModel;

		/// <summary>
		/// num_HW_in sizes pin_adc and pin_premic, and num_HW_out sizes pin_amplifier and pin_dac,
		/// through InitAllocPINVect. -1 (the constructor's value) or any other negative count
		/// leaves those arrays as they are.
		/// </summary>
		public int num_HW_in;
		public int num_HW_out;
		/// <summary>
		/// Only FromBytes sets this, and only when rev reaches RevChange.FIXHWREVISION; every other
		/// reader leaves it untouched.
		/// </summary>
		public int HWFix_Revision;
		public UInt64 SN;			// Serial number
		public UInt64 daughterSN;	// Serial number of daughter board 
		/// <summary>
		/// Written and read as a 4-byte int right before the 20-byte model name in every layout.
		/// </summary>
		public int manufacturer_id;
		/// <summary>
		/// Held in the buffers as at most 20 one-byte characters. Writers cut longer names, and
		/// readers strip the NUL padding.
		/// </summary>
		public string model_name;
		/// <summary>
		/// Each entry is serialized as four ints (IDtype, idx, ch, mode), 16 bytes in all. The
		/// arrays stay null until InitAllocVect, Copy or a reader creates them.
		/// </summary>
		public LibraryElemInfo[] pin_amplifier;
		public LibraryElemInfo[] pin_adc;
		public LibraryElemInfo[] pin_dac;
		public LibraryElemInfo[] pin_premic;
		/// <summary>
		/// Each aux entry is serialized as two ints (IDtype, ch), 8 bytes.
		/// </summary>
		public PinAuxInfo[] pin_aux_in;
		public PinAuxInfo[] pin_aux_out;
		public PinAuxInfo[] pin_aux_ad;
		/// <summary>
		/// The fixed-size readers set these counts from the data but still allocate 16 aux entries
		/// each, so a count and its array's length can differ afterwards.
		/// </summary>
		public int num_aux_ad;
		public int num_aux_in;
		public int num_aux_out;
		/// <summary>
		/// Created with 32 entries in the constructor and never resized in this class. Layouts that
		/// carry GPIO data store one byte per entry.
		/// </summary>
		public GPIOType[] pin_gpio;

		// Interface capability
		public BoardInfo_Interface comm_interface;

		/// <summary>
		/// Sets sentinels rather than zeros, so an instance that no reader has filled is
		/// recognisable: bytes 0xFF, ints -1, serial numbers UInt64.MaxValue, empty name. The pin
		/// and aux arrays are left null.
		/// </summary>
		public BoardInfo() {
			CoreVer = 0xFF;
			BoardVer = 0xFF;
			BoardFamily = 0xFF;
			DSPModel = 0xFF;
			MCUModel = 0xFF;
			FlashModel = 0xFF;
			clock = 0xFF;
			BTModel = 0xFF;

			num_HW_in = -1;
			num_HW_out = -1;
			HWFix_Revision = -1;
			SN = UInt64.MaxValue;
			daughterSN = UInt64.MaxValue;
			manufacturer_id = -1;
			model_name = string.Empty;
			num_aux_ad = -1;
			num_aux_in = -1;
			num_aux_out = -1;

			// Every entry starts at the enum's zero value until Copy, FromBytes or FromBytes_r955
			// overwrites it.
			pin_gpio = new GPIOType[32];

			comm_interface = new BoardInfo_Interface();
		}

		/// <summary>
		/// Allocates the pin tables and then the aux tables from the current counts. Any existing
		/// contents are replaced by fresh default elements, so call it before filling, never after.
		/// </summary>
		public void InitAllocVect() {
			InitAllocPINVect();
			InitAllocAUXVect();
		}

		/// <summary>
		/// Both arrays for a direction are sized from one count. For example, num_HW_in = 3 yields
		/// three-entry pin_adc and pin_premic, each entry a new LibraryElemInfo.
		/// </summary>
		public void InitAllocPINVect() {
			// A negative count skips allocation and keeps whatever arrays were there, possibly
			// null. Zero yields empty arrays.
			if (num_HW_in >= 0) {
				pin_adc = new LibraryElemInfo[num_HW_in];
				pin_premic = new LibraryElemInfo[num_HW_in];
				for (int i = 0; i < num_HW_in; i++) {
					pin_adc[i] = new LibraryElemInfo();
					pin_premic[i] = new LibraryElemInfo();
				}
			}
			if (num_HW_out >= 0) {
				pin_amplifier = new LibraryElemInfo[num_HW_out];
				pin_dac = new LibraryElemInfo[num_HW_out];
				for (int i = 0; i < num_HW_out; i++) {
					pin_amplifier[i] = new LibraryElemInfo();
					pin_dac[i] = new LibraryElemInfo();
				}
			}
		}

		/// <summary>
		/// Same pattern as InitAllocPINVect, one array per aux count. A negative count keeps the
		/// existing array, and zero gives an empty one.
		/// </summary>
		public void InitAllocAUXVect() {
			if (num_aux_in >= 0) {
				pin_aux_in = new PinAuxInfo[num_aux_in];
				for (int i = 0; i < num_aux_in; i++) {
					pin_aux_in[i] = new PinAuxInfo();
				}
			}
			if (num_aux_out >= 0) {
				pin_aux_out = new PinAuxInfo[num_aux_out];
				for (int i = 0; i < num_aux_out; i++) {
					pin_aux_out[i] = new PinAuxInfo();
				}
			}
			if (num_aux_ad >= 0) {
				pin_aux_ad = new PinAuxInfo[num_aux_ad];
				for (int i = 0; i < num_aux_ad; i++) {
					pin_aux_ad[i] = new PinAuxInfo();
				}
			}
		}

		/// <summary>
		/// Copies src into this instance. Scalars and the name reference are copied first. Then
		/// InitAllocVect rebuilds the arrays from the copied counts, and the element values are
		/// copied into them entry by entry.
		/// </summary>
		public void Copy(BoardInfo src) {
			CoreVer = src.CoreVer;
			BoardVer = src.BoardVer;
			BoardFamily = src.BoardFamily;
			DSPModel = src.DSPModel;
			MCUModel = src.MCUModel;
			FlashModel = src.FlashModel;
			clock = src.clock;
			BTModel = src.BTModel;

			num_HW_in = src.num_HW_in;
			num_HW_out = src.num_HW_out;
			HWFix_Revision = src.HWFix_Revision;
			SN = src.SN;
			daughterSN = src.daughterSN;
			manufacturer_id = src.manufacturer_id;
			model_name = src.model_name;
			num_aux_ad = src.num_aux_ad;
			num_aux_in = src.num_aux_in;
			num_aux_out = src.num_aux_out;

			// Runs after the counts are copied, so the tables are sized by src's counts, not by
			// src's array lengths. Tables whose count is negative keep this instance's old arrays.
			InitAllocVect();

			// A table is allocated to src's length only if it is still null here, which can happen
			// when its count is negative. Only the overlapping prefix is copied. For example,
			// src.num_HW_out = 4 with a 32-entry src.pin_amplifier (as FromBytes_r955 leaves it)
			// gives this instance 4 entries, and it copies the first 4.
			if (src.pin_amplifier != null) {
				if (this.pin_amplifier == null) {
					this.pin_amplifier =new LibraryElemInfo[src.pin_amplifier.Length];
					for (int i=0;i<this.pin_amplifier.Length;i++) {
						this.pin_amplifier[i] = new LibraryElemInfo();
					}
				}
				// Entries past the shorter length are not touched: extra entries here keep default
				// values, and extra src entries are dropped.
				int j = Math.Min(this.pin_amplifier.Length, src.pin_amplifier.Length);
				for (int i=0; i<j; i++) {
					this.pin_amplifier[i].Copy(src.pin_amplifier[i]);
				}
			}
			if (src.pin_adc != null) {
				if (this.pin_adc == null) {
					this.pin_adc = new LibraryElemInfo[src.pin_adc.Length];
					for (int i=0;i<this.pin_adc.Length;i++) {
						this.pin_adc[i] = new LibraryElemInfo();
					}
				}
				int j = Math.Min(this.pin_adc.Length, src.pin_adc.Length);
				for (int i=0; i<j; i++) {
					this.pin_adc[i].Copy(src.pin_adc[i]);
				}
			}
			if (src.pin_dac != null) {
				if (this.pin_dac == null) {
					this.pin_dac = new LibraryElemInfo[src.pin_dac.Length];
					for (int i=0;i<this.pin_dac.Length;i++) {
						this.pin_dac[i] = new LibraryElemInfo();
					}
				}
				int j = Math.Min(this.pin_dac.Length, src.pin_dac.Length);
				for (int i=0; i<j; i++) {
					this.pin_dac[i].Copy(src.pin_dac[i]);
				}
			}
			if (src.pin_premic != null) {
				if (this.pin_premic == null) {
					this.pin_premic = new LibraryElemInfo[src.pin_premic.Length];
					for (int i=0;i<this.pin_premic.Length;i++) {
						this.pin_premic[i] = new LibraryElemInfo();
					}
				}
				int j = Math.Min(this.pin_premic.Length, src.pin_premic.Length);
				for (int i=0; i<j; i++) {
					this.pin_premic[i].Copy(src.pin_premic[i]);
				}
			}
			if (src.pin_aux_in != null) {
				if (this.pin_aux_in == null) {
					this.pin_aux_in = new PinAuxInfo[src.pin_aux_in.Length];
					for (int i=0;i<this.pin_aux_in.Length;i++) {
						this.pin_aux_in[i] = new PinAuxInfo();
					}
				}
				int j = Math.Min(this.pin_aux_in.Length, src.pin_aux_in.Length);
				for (int i=0; i<j; i++) {
					this.pin_aux_in[i].Copy(src.pin_aux_in[i]);
				}
			}
			if (src.pin_aux_out != null) {
				if (this.pin_aux_out == null) {
					this.pin_aux_out = new PinAuxInfo[src.pin_aux_out.Length];
					for (int i=0;i<this.pin_aux_out.Length;i++) {
						this.pin_aux_out[i] = new PinAuxInfo();
					}
				}
				int j = Math.Min(this.pin_aux_out.Length, src.pin_aux_out.Length);
				for (int i=0; i<j; i++) {
					this.pin_aux_out[i].Copy(src.pin_aux_out[i]);
				}
			}
			if (src.pin_aux_ad != null) {
				if (this.pin_aux_ad == null) {
					this.pin_aux_ad = new PinAuxInfo[src.pin_aux_ad.Length];
					for (int i=0;i<this.pin_aux_ad.Length;i++) {
						this.pin_aux_ad[i] = new PinAuxInfo();
					}
				}
				int j = Math.Min(this.pin_aux_ad.Length, src.pin_aux_ad.Length);
				for (int i=0; i<j; i++) {
					this.pin_aux_ad[i].Copy(src.pin_aux_ad[i]);
				}
			}
			// pin_gpio is never reallocated. Array.Copy copies up to this instance's 32 entries,
			// and since they are enum values, the values themselves are copied.
			if (src.pin_gpio != null) {
				int j = Math.Min(this.pin_gpio.Length, src.pin_gpio.Length);
				Array.Copy(src.pin_gpio, this.pin_gpio, j);
			}
			// The interface flags are copied through the member's own Copy, not by assigning the
			// reference, so this instance keeps its own comm_interface object.
			comm_interface.Copy(src.comm_interface);
		}

		/// <summary>
		/// Writes the variable-length layout at data[start]. The caller must size data, and every
		/// pin and aux array must have at least as many entries as its count. Bytes the method
		/// skips keep whatever data already held. For example, num_HW_in = num_HW_out = 2 with all
		/// aux counts 0 takes 65 + 128 + 12 + 20 + 32 = 257 bytes.
		/// </summary>
		public void ToBytes(byte[] data, int start) {
			int i;
			int idx = start;

			data[idx++] = CoreVer;
			data[idx++] = BoardVer;
			data[idx++] = BoardFamily;
			data[idx++] = DSPModel;
			data[idx++] = MCUModel;
			data[idx++] = FlashModel;
			data[idx++] = clock;
			data[idx++] = BTModel;
			// One byte after the eight identifier bytes is skipped, so num_HW_in lands at offset
			// 9; FromBytes skips the same byte.
			idx++;

			// HWFix_Revision and daughterSN are always written here. FromBytes reads them only for
			// revisions at or above the matching RevChange values, so the two layouts line up only
			// at such revisions.
			Array.Copy(BitConverter.GetBytes(num_HW_in), 0, data, idx, 4);
			idx += 4;
			Array.Copy(BitConverter.GetBytes(num_HW_out), 0, data, idx, 4);
			idx += 4;
			Array.Copy(BitConverter.GetBytes(HWFix_Revision), 0, data, idx, 4);
			idx += 4;
			Array.Copy(BitConverter.GetBytes(SN), 0, data, idx, 8);
			idx += 8;
			Array.Copy(BitConverter.GetBytes(daughterSN), 0, data, idx, 8);
			idx += 8;
			Array.Copy(BitConverter.GetBytes(manufacturer_id), 0, data, idx, 4);
			idx += 4;
			char[] name = model_name.ToCharArray();
			// Each character is cast to a byte, so only its low 8 bits survive. A name shorter
			// than 20 leaves the rest of the field as data already held it, not zeroed.
			int len = Math.Min(20, name.Length);
			for (i=0; i<len; i++) {
				data[idx+i] = (byte)name[i];
			}
			// 20 name bytes plus 4 skipped bytes, putting the first pin entry at offset 65.
			idx += 20;
			idx += 4;
			// Tables are written in the order amplifier, adc, dac, premic, with counts num_HW_out,
			// num_HW_in, num_HW_out, num_HW_in. FromBytes reads them back in this order, and
			// negative counts write nothing.
			for (i = 0; i < num_HW_out; i++) {
				Array.Copy(BitConverter.GetBytes(pin_amplifier[i].IDtype), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_amplifier[i].idx), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_amplifier[i].ch), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_amplifier[i].mode), 0, data, idx, 4); idx += 4;
			}
			for (i = 0; i < num_HW_in; i++) {
				Array.Copy(BitConverter.GetBytes(pin_adc[i].IDtype), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_adc[i].idx), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_adc[i].ch), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_adc[i].mode), 0, data, idx, 4); idx += 4;
			}
			for (i = 0; i < num_HW_out; i++) {
				Array.Copy(BitConverter.GetBytes(pin_dac[i].IDtype), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_dac[i].idx), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_dac[i].ch), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_dac[i].mode), 0, data, idx, 4); idx += 4;
			}
			for (i = 0; i < num_HW_in; i++) {
				Array.Copy(BitConverter.GetBytes(pin_premic[i].IDtype), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_premic[i].idx), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_premic[i].ch), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_premic[i].mode), 0, data, idx, 4); idx += 4;
			}

			// The aux counts go in the order ad, in, out, but the aux tables that follow go in the
			// order in, out, ad. FromBytes keeps both orders.
			Array.Copy(BitConverter.GetBytes(num_aux_ad), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(num_aux_in), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(num_aux_out), 0, data, idx, 4); idx += 4;
			for (i = 0; i < num_aux_in; i++) {
				Array.Copy(BitConverter.GetBytes(pin_aux_in[i].IDtype), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_aux_in[i].ch), 0, data, idx, 4); idx += 4;
			}
			for (i = 0; i < num_aux_out; i++) {
				Array.Copy(BitConverter.GetBytes(pin_aux_out[i].IDtype), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_aux_out[i].ch), 0, data, idx, 4); idx += 4;
			}
			for (i = 0; i < num_aux_ad; i++) {
				Array.Copy(BitConverter.GetBytes(pin_aux_ad[i].IDtype), 0, data, idx, 4); idx += 4;
				Array.Copy(BitConverter.GetBytes(pin_aux_ad[i].ch), 0, data, idx, 4); idx += 4;
			}

			// Each interface flag takes a full 4-byte int produced by Utility.Bool2Int.
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bRS232)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bRS485)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bUSB)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bEthernet)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bBluetooth)), 0, data, idx, 4); idx +=4;

			// Exactly 32 GPIO bytes, one per entry, so pin_gpio must have at least 32 entries.
			for (i = 0; i < 32; i++) {
				data[idx] = (byte)pin_gpio[i];
				idx++;
			}
		}

		/// <summary>
		/// Writes the fixed layout that FromBytes_r955 reads: 32 slots for each of the four pin
		/// tables, 16 for each aux table, then counts, flags and GPIO bytes. It always takes 2549
		/// bytes, whatever the counts. It writes neither HWFix_Revision nor daughterSN.
		/// </summary>
		public void ToBytes_r955(byte[] data, int start) {
			int i;
			int idx = start;

			data[idx++] = CoreVer;
			data[idx++] = BoardVer;
			data[idx++] = BoardFamily;
			data[idx++] = DSPModel;
			data[idx++] = MCUModel;
			data[idx++] = FlashModel;
			data[idx++] = clock;
			data[idx++] = BTModel;
			// Same 9-byte head as ToBytes. With the two counts, SN and manufacturer_id it reaches
			// offset 29, the name brings it to 49, and the 4 skipped bytes to 53.
			idx++;

			Array.Copy(BitConverter.GetBytes(num_HW_in), 0, data, idx, 4);
			idx += 4;
			Array.Copy(BitConverter.GetBytes(num_HW_out), 0, data, idx, 4);
			idx += 4;
			Array.Copy(BitConverter.GetBytes(SN), 0, data, idx, 8);
			idx += 8;
			Array.Copy(BitConverter.GetBytes(manufacturer_id), 0, data, idx, 4);
			idx += 4;
			char[] name = model_name.ToCharArray();
			int len = Math.Min(20, name.Length);
			for (i=0; i<len; i++) {
				data[idx+i] = (byte)name[i];
			}
			idx += 20;
			idx += 4;
			// The loop always runs 32 times. Slots beyond the array's length, or every slot if the
			// array is null, advance idx by 16 without writing, so the buffer keeps its prior
			// bytes there.
			for (i=0; i<32; i++) {
				if ((pin_amplifier!=null)&&(i<pin_amplifier.Length)) {
					Array.Copy(BitConverter.GetBytes(pin_amplifier[i].IDtype), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_amplifier[i].idx), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_amplifier[i].ch), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_amplifier[i].mode), 0, data, idx, 4); idx += 4;
				} else {
					// Skipping a fixed 16 bytes keeps later fields at fixed offsets even when a
					// table is short.
					idx += (4+4+4+4);
				}
			}
			for (i = 0; i < 32; i++) {
				if ((pin_adc != null) && (i < pin_adc.Length)) {
					Array.Copy(BitConverter.GetBytes(pin_adc[i].IDtype), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_adc[i].idx), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_adc[i].ch), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_adc[i].mode), 0, data, idx, 4); idx += 4;
				} else {
					idx += (4+4+4+4);
				}
			}
			for (i=0; i<32; i++) {
				if ((pin_dac!=null)&&(i<pin_dac.Length)) {
					Array.Copy(BitConverter.GetBytes(pin_dac[i].IDtype), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_dac[i].idx), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_dac[i].ch), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_dac[i].mode), 0, data, idx, 4); idx += 4;
				} else {
					idx += (4+4+4+4);
				}
			}
			for (i = 0; i < 32; i++) {
				if ((pin_premic != null) && (i < pin_premic.Length)) {
					Array.Copy(BitConverter.GetBytes(pin_premic[i].IDtype), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_premic[i].idx), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_premic[i].ch), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_premic[i].mode), 0, data, idx, 4); idx += 4;
				} else {
					idx += (4+4+4+4);
				}
			}

			// Aux tables get 16 slots of 8 bytes each, skipped the same way when absent or short:
			// 384 bytes for the three.
			for (i = 0; i < 16; i++) {
				if ((pin_aux_in != null) && (i < pin_aux_in.Length)) {
					Array.Copy(BitConverter.GetBytes(pin_aux_in[i].IDtype), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_aux_in[i].ch), 0, data, idx, 4); idx += 4;
				} else {
					idx += (4+4);
				}
			}
			for (i = 0; i < 16; i++) {
				if ((pin_aux_out != null) && (i < pin_aux_out.Length)) {
					Array.Copy(BitConverter.GetBytes(pin_aux_out[i].IDtype), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_aux_out[i].ch), 0, data, idx, 4); idx += 4;
				} else {
					idx += (4+4);
				}
			}
			for (i = 0; i < 16; i++) {
				if ((pin_aux_ad != null) && (i < pin_aux_ad.Length)) {
					Array.Copy(BitConverter.GetBytes(pin_aux_ad[i].IDtype), 0, data, idx, 4); idx += 4;
					Array.Copy(BitConverter.GetBytes(pin_aux_ad[i].ch), 0, data, idx, 4); idx += 4;
				} else {
					idx += (4+4);
				}
			}
			// Unlike ToBytes, the counts come after the aux tables here, matching FromBytes_r955.
			Array.Copy(BitConverter.GetBytes(num_aux_ad), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(num_aux_in), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(num_aux_out), 0, data, idx, 4); idx += 4;

			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bRS232)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bRS485)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bUSB)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bEthernet)), 0, data, idx, 4); idx += 4;
			Array.Copy(BitConverter.GetBytes(Utility.Bool2Int(comm_interface.bBluetooth)), 0, data, idx, 4); idx +=4;

			// The index still advances for GPIO slots that are not written, so the output length
			// stays 2549 bytes.
			for (i = 0; i < 32; i++) {
				if ((pin_gpio != null) && (i < pin_gpio.Length)) {
					data[idx] = (byte)pin_gpio[i];
				}
				idx++;
			}
		}
		/// <summary>
		/// Reads the layout ToBytes writes. rev controls whether HWFix_Revision and daughterSN are
		/// present, and those fields keep their old values when absent. Counts are read, checked
		/// against the remaining bytes and used to allocate tables before the tables are filled, so
		/// reallocation happens before any entry is written.
		/// </summary>
		public void FromBytes(UInt32 rev, byte[] data, int start) {
			int n;
			int idx = start;

			CoreVer = data[idx];
			idx++;
			BoardVer = data[idx];
			idx++;
			BoardFamily = data[idx];
			idx++;
			DSPModel = data[idx];
			idx++;
			MCUModel = data[idx];
			idx++;
			FlashModel = data[idx];
			idx++;
			clock = data[idx];
			idx++;
			BTModel = data[idx];
			idx++;
			// Skips the pad byte after BTModel.
			idx++;

			num_HW_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_HW_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			// Both pin counts are checked at 64 bytes per count against the bytes left after the
			// counts. This happens before InitAllocPINVect, so a corrupt count throws instead of
			// allocating huge arrays.
			CheckCountFits(num_HW_in, 4 * 16, data, idx);
			CheckCountFits(num_HW_out, 4 * 16, data, idx);
			// Negative counts keep the previous arrays and their loops below read nothing.
			InitAllocPINVect();
			// When rev is below the threshold, idx does not advance, so SN is read from where
			// HWFix_Revision would have been.
			if (rev >= RevChange.FIXHWREVISION) {
				HWFix_Revision = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			SN = BitConverter.ToUInt64(data, idx);
			idx += 8;
			if (rev >= RevChange.DAUGHTERSN) {
				daughterSN = BitConverter.ToUInt64(data, idx);
				idx += 8;
			}
			manufacturer_id = BitConverter.ToInt32(data, idx);
			idx += 4;
			// 20 bytes become 20 chars (each byte value 0–255 mapped to the char with that code),
			// and the 21st array slot stays '\0'.
			char[] name = new char[21];
			for (n = 0; n < 20; n++) {
				name[n] = (char)data[idx++];
			}
			model_name = new string(name);
			// Trim('\0') removes NULs from both ends. For example, "ABC" followed by 17 zero bytes
			// becomes "ABC", but NULs inside the name stay.
			model_name = model_name.Trim('\0');
			// Skips the same 4 bytes ToBytes leaves after the name.
			idx += 4;
			// Uses the arrays InitAllocPINVect just sized from these counts. The order amplifier,
			// adc, dac, premic mirrors ToBytes.
			for (n = 0; n < num_HW_out; n++) {
				pin_amplifier[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			for (n = 0; n < num_HW_in; n++) {
				pin_adc[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			for (n = 0; n < num_HW_out; n++) {
				pin_dac[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			for (n = 0; n < num_HW_in; n++) {
				pin_premic[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			// Counts in the order ad, in, out, matching ToBytes.
			num_aux_ad = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			// Each aux count is checked at 8 bytes per entry before InitAllocAUXVect allocates
			// anything.
			CheckCountFits(num_aux_in, 4 * 2, data, idx);
			CheckCountFits(num_aux_out, 4 * 2, data, idx);
			CheckCountFits(num_aux_ad, 4 * 2, data, idx);
			InitAllocAUXVect();
			for (n = 0; n < num_aux_in; n++) {
				pin_aux_in[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_in[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			for (n = 0; n < num_aux_out; n++) {
				pin_aux_out[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_out[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			for (n = 0; n < num_aux_ad; n++) {
				pin_aux_ad[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_ad[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}

			// Five 4-byte flag values are converted with Utility.Int2Bool.
			int tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS232 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS485 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bUSB = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bEthernet = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bBluetooth = Utility.Int2Bool(tmp);

			// Fills all 32 entries of the constructor-made pin_gpio, one byte each cast to
			// GPIOType.
			for (n = 0; n < 32; n++) {
				pin_gpio[n] = (GPIOType)data[idx];
				idx ++;
			}
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException naming "data" when count entries of elemSize bytes
		/// cannot fit in the bytes from idx to the end. A count of zero or less never throws. The
		/// product and the remaining length are computed as long, so a count near int.MaxValue
		/// cannot overflow. Example: Length 200, idx 17, count 3, elemSize 64 gives 192 &gt; 183,
		/// so it throws.
		/// </summary>
		private static void CheckCountFits(int count, int elemSize, byte[] data, int idx) {
			if (count > 0 && (long)count * elemSize > (long)data.Length - idx) {
				throw new ArgumentOutOfRangeException("data");
			}
		}

		/// <summary>
		/// Reads the fixed layout ToBytes_r955 writes. It replaces every pin table with 32 new
		/// entries and every aux table with 16, whatever the counts say. The result is 2549 bytes
		/// when the BoardFamily byte is present and 2548 when it is not. HWFix_Revision and
		/// daughterSN are left untouched.
		/// </summary>
		public void FromBytes_r955(UInt32 rev, byte[] data, int start) {
			int n;
			int idx = start;

			CoreVer = data[idx];
			idx++;
			BoardVer = data[idx];
			idx++;
			// Below RevChange.BOARD_FAMILY the byte is absent, so idx does not advance, the next
			// byte becomes DSPModel, and BoardFamily keeps its previous value.
			if (rev >= RevChange.BOARD_FAMILY) {
				BoardFamily = data[idx];
				idx++;
			}
			DSPModel = data[idx];
			idx++;
			MCUModel = data[idx];
			idx++;
			FlashModel = data[idx];
			idx++;
			clock = data[idx];
			idx++;
			BTModel = data[idx];
			idx++;
			idx++;

			num_HW_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_HW_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			SN = BitConverter.ToUInt64(data, idx);
			idx += 8;
			manufacturer_id = BitConverter.ToInt32(data, idx);
			idx += 4;
			char[] name = new char[21];
			for (n = 0; n < 20; n++) {
				name[n] = (char)data[idx++];
			}
			model_name = new string(name);
			model_name = model_name.Trim('\0');
			idx += 4;
			// Table lengths are fixed at 32, independent of num_HW_in and num_HW_out, which were
			// read above only as values.
			int j = 32;
			pin_amplifier = new LibraryElemInfo[j];
			for (n=0;n<32;n++) {
					pin_amplifier[n] = new LibraryElemInfo();
					pin_amplifier[n].IDtype = BitConverter.ToInt32(data, idx);
					idx += 4;
					pin_amplifier[n].idx = BitConverter.ToInt32(data, idx);
					idx += 4;
					pin_amplifier[n].ch = BitConverter.ToInt32(data, idx);
					idx += 4;
					pin_amplifier[n].mode = BitConverter.ToInt32(data, idx);
					idx += 4;
			}
			pin_adc = new LibraryElemInfo[j];
			for (n = 0; n < 32; n++) {
				pin_adc[n] = new LibraryElemInfo();
				pin_adc[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_dac = new LibraryElemInfo[j];
			for (n = 0; n < 32; n++) {
				pin_dac[n] = new LibraryElemInfo();
				pin_dac[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_premic = new LibraryElemInfo[j];
			for (n = 0; n < 32; n++) {
				pin_premic[n] = new LibraryElemInfo();
				pin_premic[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			// Aux tables hold 16 entries each, read before the aux counts.
			int j2 = 16;
			pin_aux_in = new PinAuxInfo[j2];
			for (n = 0; n < 16; n++) {
				pin_aux_in[n] = new PinAuxInfo();
				
				pin_aux_in[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_in[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_out = new PinAuxInfo[j2];
			for (n = 0; n < 16; n++) {
				pin_aux_out[n] = new PinAuxInfo();
				pin_aux_out[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_out[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_ad = new PinAuxInfo[j2];
			for (n = 0; n < 16; n++) {
				pin_aux_ad[n] = new PinAuxInfo();
				pin_aux_ad[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_ad[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			// These counts come after the tables in this layout and are not used to size anything.
			num_aux_ad = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_out = BitConverter.ToInt32(data, idx);
			idx += 4;

			int tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS232 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS485 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bUSB = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bEthernet = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bBluetooth = Utility.Int2Bool(tmp);

			// The GPIO bytes end the layout. With BoardFamily present they start at offset 2517.
			for (n = 0; n < 32; n++) {
				pin_gpio[n] = (GPIOType)data[idx];
				idx++;
			}
		}

		/// <summary>
		/// Reads a fixed layout with no BoardFamily byte and no revision check. It has 16 entries
		/// per table, including premic and the aux tables, then counts and five flags, 1492 bytes
		/// in all. BoardFamily, HWFix_Revision, daughterSN and pin_gpio are left untouched.
		/// </summary>
		public void FromBytes_r613(byte[] data, int start) {
			int n;
			int idx = start;

			CoreVer = data[idx];
			idx++;
			BoardVer = data[idx];
			idx++;
			DSPModel = data[idx];
			idx++;
			MCUModel = data[idx];
			idx++;
			FlashModel = data[idx];
			idx++;
			clock = data[idx];
			idx++;
			BTModel = data[idx];
			idx++;
			// Seven identifier bytes plus one skipped byte, so num_HW_in starts at offset 8.
			idx++;

			num_HW_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_HW_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			SN = BitConverter.ToUInt64(data, idx);
			idx += 8;
			manufacturer_id = BitConverter.ToInt32(data, idx);
			idx += 4;
			char[] name = new char[21];
			for (n=0;n<20;n++) {
				name[n] = (char)data[idx++];
			}
			model_name = new string(name);
			model_name = model_name.Trim('\0');
			idx += 4;
			// All four fields of each entry, including mode, are read here, unlike FromBytes_r545
			// with the same 16-entry tables.
			pin_amplifier = new LibraryElemInfo[16];
			for (n=0;n<16;n++) {
					pin_amplifier[n] = new LibraryElemInfo();
					pin_amplifier[n].IDtype = BitConverter.ToInt32(data, idx);
					idx += 4;
					pin_amplifier[n].idx = BitConverter.ToInt32(data, idx);
					idx += 4;
					pin_amplifier[n].ch = BitConverter.ToInt32(data, idx);
					idx += 4;
					pin_amplifier[n].mode = BitConverter.ToInt32(data, idx);
					idx += 4;
			}
			pin_adc = new LibraryElemInfo[16];
			for (n=0;n<16;n++) {
				pin_adc[n] = new LibraryElemInfo();
				pin_adc[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_dac = new LibraryElemInfo[16];
			for (n=0;n<16;n++) {
				pin_dac[n] = new LibraryElemInfo();
				pin_dac[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_premic = new LibraryElemInfo[16];
			for (n=0;n<16;n++) {
				pin_premic[n] = new LibraryElemInfo();
				pin_premic[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].mode = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_in = new PinAuxInfo[16];
			for (n=0;n<16;n++) {
				pin_aux_in[n] = new PinAuxInfo();
				pin_aux_in[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_in[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_out = new PinAuxInfo[16];
			for (n=0;n<16;n++) {
				pin_aux_out[n] = new PinAuxInfo();
				pin_aux_out[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_out[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_ad = new PinAuxInfo[16];
			for (n=0;n<16;n++) {
				pin_aux_ad[n] = new PinAuxInfo();
				pin_aux_ad[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_ad[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			num_aux_ad = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_out = BitConverter.ToInt32(data, idx);
			idx += 4;

			// The layout ends after the five flags. No GPIO bytes are read, so pin_gpio keeps its
			// previous contents.
			int tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS232 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS485 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bUSB = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bEthernet = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bBluetooth = Utility.Int2Bool(tmp);
		}

		/// <summary>
		/// Reads the smallest fixed layout: 8 entries each for amplifier, adc and dac, then four
		/// flags, 452 bytes. It has no premic or aux tables, no counts, no GPIO and no Bluetooth
		/// flag. Those members, and BoardFamily, keep their previous values.
		/// </summary>
		public void FromBytes_r323(byte[] data, int start) {
			int n;
			int idx = start;

			CoreVer = data[idx];
			idx++;
			BoardVer = data[idx];
			idx++;
			DSPModel = data[idx];
			idx++;
			MCUModel = data[idx];
			idx++;
			FlashModel = data[idx];
			idx++;
			clock = data[idx];
			idx++;
			// Six identifier bytes, then 2 skipped bytes. BTModel is not in this layout and is set
			// at the end instead.
			idx += 2;

			num_HW_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_HW_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			SN = BitConverter.ToUInt64(data, idx);
			idx += 8;
			manufacturer_id = BitConverter.ToInt32(data, idx);
			idx += 4;
			char[] name = new char[21];
			// The name field here is 21 bytes, followed by 3 skipped bytes, so the first table
			// starts at offset 52, as in the 20+4 layouts.
			for (n = 0; n < 21; n++) {
				name[n] = (char)data[idx++];
			}
			model_name = new string(name);
			model_name = model_name.Trim('\0');
			idx += 3;
			pin_amplifier = new LibraryElemInfo[8];
			for (n = 0; n < 8; n++) {
				pin_amplifier[n] = new LibraryElemInfo();
				pin_amplifier[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				// The fourth int of each 16-byte entry is read and discarded. mode keeps the
				// default of the new LibraryElemInfo.
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_adc = new LibraryElemInfo[8];
			for (n = 0; n < 8; n++) {
				pin_adc[n] = new LibraryElemInfo();
				pin_adc[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_dac = new LibraryElemInfo[8];
			for (n = 0; n < 8; n++) {
				pin_dac[n] = new LibraryElemInfo();
				pin_dac[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			// Four flags only; bBluetooth keeps its previous value.
			int i2 = BitConverter.ToInt32(data, idx); idx +=4;
			comm_interface.bRS232 = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS485 = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bUSB = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bEthernet = Utility.Int2Bool(i2);
			// This layout carries no Bluetooth data, so BTModel is set to 0.
			BTModel = 0;
		}

		/// <summary>
		/// Same as FromBytes_r323 but with 16 entries per table and a fifth, Bluetooth flag: 52 +
		/// 768 + 20 = 840 bytes. pin_premic, the aux tables and pin_gpio are not touched.
		/// </summary>
		public void FromBytes_r434(byte[] data, int start) {
			int n;
			int idx = start;

			CoreVer = data[idx];
			idx++;
			BoardVer = data[idx];
			idx++;
			DSPModel = data[idx];
			idx++;
			MCUModel = data[idx];
			idx++;
			FlashModel = data[idx];
			idx++;
			clock = data[idx];
			idx++;
			idx += 2;

			num_HW_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_HW_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			SN = BitConverter.ToUInt64(data, idx);
			idx += 8;
			manufacturer_id = BitConverter.ToInt32(data, idx);
			idx += 4;
			char[] name = new char[21];
			for (n = 0; n < 21; n++) {
				name[n] = (char)data[idx++];
			}
			model_name = new string(name);
			model_name = model_name.Trim('\0');
			idx += 3;
			pin_amplifier = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_amplifier[n] = new LibraryElemInfo();
				pin_amplifier[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_adc = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_adc[n] = new LibraryElemInfo();
				pin_adc[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_dac = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_dac[n] = new LibraryElemInfo();
				pin_dac[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			int i2 = BitConverter.ToInt32(data, idx); idx +=4;
			comm_interface.bRS232 = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS485 = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bUSB = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bEthernet = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bBluetooth = Utility.Int2Bool(i2);
			// BTModel is not in this layout and is derived from the flag: 1 when Bluetooth is
			// reported, 0 otherwise.
			BTModel = comm_interface.bBluetooth == true ? (byte)1 : (byte)0;
		}

		/// <summary>
		/// Extends the FromBytes_r434 layout with three 16-entry aux tables and their counts, 1236
		/// bytes in all. It still has no premic table, and mode is discarded from each pin entry.
		/// </summary>
		public void FromBytes_r515(byte[] data, int start) {
			int n;
			int idx = start;

			CoreVer = data[idx];
			idx++;
			BoardVer = data[idx];
			idx++;
			DSPModel = data[idx];
			idx++;
			MCUModel = data[idx];
			idx++;
			FlashModel = data[idx];
			idx++;
			clock = data[idx];
			idx++;
			idx += 2;

			num_HW_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_HW_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			SN = BitConverter.ToUInt64(data, idx);
			idx += 8;
			manufacturer_id = BitConverter.ToInt32(data, idx);
			idx += 4;
			char[] name = new char[21];
			for (n = 0; n < 21; n++) {
				name[n] = (char)data[idx++];
			}
			model_name = new string(name);
			model_name = model_name.Trim('\0');
			idx += 3;
			pin_amplifier = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_amplifier[n] = new LibraryElemInfo();
				pin_amplifier[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_adc = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_adc[n] = new LibraryElemInfo();
				pin_adc[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_dac = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_dac[n] = new LibraryElemInfo();
				pin_dac[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int tmp = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			// The aux tables sit right after the dac table, with no premic block in between.
			pin_aux_in = new PinAuxInfo[16];
			for (n = 0; n < 16; n++) {
				pin_aux_in[n] = new PinAuxInfo();
				pin_aux_in[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_in[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_out = new PinAuxInfo[16];
			for (n = 0; n < 16; n++) {
				pin_aux_out[n] = new PinAuxInfo();
				pin_aux_out[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_out[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_ad = new PinAuxInfo[16];
			for (n = 0; n < 16; n++) {
				pin_aux_ad[n] = new PinAuxInfo();
				pin_aux_ad[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_ad[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			num_aux_ad = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_out = BitConverter.ToInt32(data, idx);
			idx += 4;

			int i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS232 = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS485 = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bUSB = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bEthernet = Utility.Int2Bool(i2);
			i2 = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bBluetooth = Utility.Int2Bool(i2);
			// As in FromBytes_r434, BTModel is 1 or 0 depending only on the Bluetooth flag.
			BTModel = comm_interface.bBluetooth == true ? (byte)1 : (byte)0;
		}

		/// <summary>
		/// Same 1492-byte size and table order as FromBytes_r613, but this layout has no BTModel
		/// byte (2 bytes skipped after clock), a 21+3 name field, and a discarded mode int per pin
		/// entry. BTModel is derived from the Bluetooth flag.
		/// </summary>
		public void FromBytes_r545(byte[] data, int start) {
			int n;
			int idx = start;

			CoreVer = data[idx];
			idx++;
			BoardVer = data[idx];
			idx++;
			DSPModel = data[idx];
			idx++;
			MCUModel = data[idx];
			idx++;
			FlashModel = data[idx];
			idx++;
			clock = data[idx];
			idx++;
			idx += 2;

			num_HW_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_HW_out = BitConverter.ToInt32(data, idx);
			idx += 4;
			SN = BitConverter.ToUInt64(data, idx);
			idx += 8;
			manufacturer_id = BitConverter.ToInt32(data, idx);
			idx += 4;
			char[] name = new char[21];
			for (n = 0; n < 21; n++) {
				name[n] = (char)data[idx++];
			}
			model_name = new string(name);
			model_name = model_name.Trim('\0');
			idx += 3;
			pin_amplifier = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_amplifier[n] = new LibraryElemInfo();
				pin_amplifier[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_amplifier[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				// The read value is thrown away. Only idx matters, so mode stays at its default.
				int skip = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_adc = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_adc[n] = new LibraryElemInfo();
				pin_adc[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_adc[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int skip = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_dac = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_dac[n] = new LibraryElemInfo();
				pin_dac[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_dac[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int skip = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			// The premic table appears here between dac and the aux tables. That is what separates
			// this layout from FromBytes_r515.
			pin_premic = new LibraryElemInfo[16];
			for (n = 0; n < 16; n++) {
				pin_premic[n] = new LibraryElemInfo();
				pin_premic[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].idx = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_premic[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
				int skip = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_in = new PinAuxInfo[16];
			for (n = 0; n < 16; n++) {
				pin_aux_in[n] = new PinAuxInfo();
				pin_aux_in[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_in[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_out = new PinAuxInfo[16];
			for (n = 0; n < 16; n++) {
				pin_aux_out[n] = new PinAuxInfo();
				pin_aux_out[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_out[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			pin_aux_ad = new PinAuxInfo[16];
			for (n = 0; n < 16; n++) {
				pin_aux_ad[n] = new PinAuxInfo();
				pin_aux_ad[n].IDtype = BitConverter.ToInt32(data, idx);
				idx += 4;
				pin_aux_ad[n].ch = BitConverter.ToInt32(data, idx);
				idx += 4;
			}
			num_aux_ad = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_in = BitConverter.ToInt32(data, idx);
			idx += 4;
			num_aux_out = BitConverter.ToInt32(data, idx);
			idx += 4;

			int tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS232 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bRS485 = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bUSB = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bEthernet = Utility.Int2Bool(tmp);
			tmp = BitConverter.ToInt32(data, idx); idx += 4;
			comm_interface.bBluetooth = Utility.Int2Bool(tmp);
			BTModel = comm_interface.bBluetooth == true ? (byte)1 : (byte)0;
		}
	}
}
