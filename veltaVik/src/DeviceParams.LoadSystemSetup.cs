/*
 * Reads a device's saved setup from a binary stream into this DeviceParams, in one fixed sequence
 * of fields, where each optional field is gated on the file revision rev. It reads the live-memory
 * and channel counts first, and reallocates the per-channel arrays when they change. Then come the
 * per-live-memory pin and module settings, the device, board and firmware description, the preset
 * maps, the live-memory states, communication and security data, and the per-block bypass, hidden,
 * lock and overview flags. It ends with the sources, zones, probe manager and RGB LED loaders. The
 * reader is purely sequential, so every read must match the writer's order for that revision, and
 * fields that are no longer used are still read into tmp_int or temp to keep the position aligned.
 * When bOnlyPrData is true, the device-level and communication/security sections are not read at
 * all.
 */
namespace veltaVik {
	public partial class DeviceParams : System.ComponentModel.INotifyPropertyChanged {
	/// <summary>
	/// rev is compared against the RevChange constants to decide which fields are present. manid is
	/// masked with 0xFF00 to select manufacturer-specific sections. maxch_legacy gives the channel
	/// count for layouts that predate the explicit counts. bOnlyPrData skips two sections; this is
	/// only valid if the stream was written with the same flag.
	/// </summary>
	public void LoadSystemSetup(System.IO.BinaryReader br, int rev, int manid, int maxch_legacy,
		bool bOnlyPrData = false) {
		int tmp_int;
		// The live-memory count is always consumed from the stream. For revisions before
		// M22COMPATIBILITY the value read is replaced by 6, so older files are always treated as
		// holding 6 live memories.
		int live_mem_num = br.ReadInt32();
		if(rev < CommonDefLibrary.RevChange.M22COMPATIBILITY) live_mem_num = 6;
		devinfo.fwInfo.num_livemem = live_mem_num;
		// A change in the outer length of pin_input means the per-live-memory arrays no longer
		// match the file, so reallocation is requested. The flag is only ever set to true in this
		// method, never cleared.
		if(pin_input.Length != live_mem_num) bNUMCHSW_MAX_default = true;
		// These are the defaults for files that do not store the counts: min(32, maxch_legacy).
		// For example, maxch_legacy 48 gives 32 per category and maxch_legacy 8 gives 8. The aux
		// categories are fixed at 16.
		int num_pin_input = System.Math.Min(32,maxch_legacy);
		int num_pin_output = System.Math.Min(32,maxch_legacy);
		int num_inmod = System.Math.Min(32,maxch_legacy);
		int num_outmod = System.Math.Min(32,maxch_legacy);
		int num_HW_imod = System.Math.Min(32,maxch_legacy);
		int num_HW_omod = System.Math.Min(32,maxch_legacy);
		int num_auxadc = 16;
		int num_auxpinin = 16;
		int num_auxpinout = 16;
		// From NUMCHSW_MAX_OPT on, all nine counts are stored explicitly, in exactly this order.
		if(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT) {
			num_pin_input = br.ReadInt32();
			num_pin_output = br.ReadInt32();
			num_inmod = br.ReadInt32();
			num_outmod = br.ReadInt32();
			num_HW_imod = br.ReadInt32();
			num_HW_omod = br.ReadInt32();
			num_auxadc = br.ReadInt32();
			num_auxpinin = br.ReadInt32();
			num_auxpinout = br.ReadInt32();
		}
		// Each count that differs from the current devinfo value is copied in and marks the arrays
		// for reallocation. These header counts, kept in the locals, drive every loop below,
		// including the board pin maps read later.
		if(devinfo.fwInfo.num_pinin != num_pin_input) { devinfo.fwInfo.num_pinin = num_pin_input; bNUMCHSW_MAX_default = true; }
		if(devinfo.fwInfo.num_pinout != num_pin_output) { devinfo.fwInfo.num_pinout = num_pin_output; bNUMCHSW_MAX_default = true; }
		if(devinfo.fwInfo.num_inmod != num_inmod) { devinfo.fwInfo.num_inmod = num_inmod; bNUMCHSW_MAX_default = true; }
		if(devinfo.fwInfo.num_outmod != num_outmod) { devinfo.fwInfo.num_outmod = num_outmod; bNUMCHSW_MAX_default = true; }
		if(devinfo.boardInfo.num_HW_in != num_HW_imod) { devinfo.boardInfo.num_HW_in = num_HW_imod; bNUMCHSW_MAX_default = true; }
		if(devinfo.boardInfo.num_HW_out != num_HW_omod) { devinfo.boardInfo.num_HW_out = num_HW_omod; bNUMCHSW_MAX_default = true; }
		if(devinfo.boardInfo.num_aux_ad != num_auxadc) { devinfo.boardInfo.num_aux_ad = num_auxadc; bNUMCHSW_MAX_default = true; }
		if(devinfo.boardInfo.num_aux_in != num_auxpinin) { devinfo.boardInfo.num_aux_in = num_auxpinin; bNUMCHSW_MAX_default = true; }
		if(devinfo.boardInfo.num_aux_out != num_auxpinout) { devinfo.boardInfo.num_aux_out = num_auxpinout; bNUMCHSW_MAX_default = true; }
		// Reallocation must happen before any array is indexed below. Without it, a file with more
		// channels than the current arrays would index past their ends.
		if (bNUMCHSW_MAX_default) {
			InitAlloc_NUMCHSW_MAX_Depending();
			devinfo.fwInfo.InitAllocVect();
			devinfo.boardInfo.InitAllocVect();
		}

		// For each live memory the file holds the pin inputs, then the pin outputs, then the
		// module and codec block (from ALLDATAINPRESET on), then the legacy solo and limiter
		// blocks within their revision windows.
		for(int ind_livemem=0;ind_livemem<live_mem_num;ind_livemem ++) {
			for (int ind_pinin=0;ind_pinin<num_pin_input; ind_pinin++) {
				// Booleans are stored as Int32 values; only exactly 1 reads as true, so any other
				// value, such as 2, gives false.
				pin_input[ind_livemem][ind_pinin].enable = br.ReadInt32() == 1;
				pin_input[ind_livemem][ind_pinin].mute = br.ReadInt32() == 1;
				if (rev >= CommonDefLibrary.RevChange.MATRIX_MOD)
					pin_input[ind_livemem][ind_pinin].solo = br.ReadInt32() == 1;
				else pin_input[ind_livemem][ind_pinin].solo = false;
				pin_input[ind_livemem][ind_pinin].codec.gain = br.ReadDouble();
				pin_input[ind_livemem][ind_pinin].codec.bLineBoost = br.ReadInt32() == 1;
				// Files before ALLDATAINPRESET carry a per-pin bypass value here. It is read only
				// to advance the stream, because bypass now comes from the block bypass tables at
				// the end.
				if (rev < CommonDefLibrary.RevChange.ALLDATAINPRESET) tmp_int = br.ReadInt32();	// bypass
				// The label is read with a maximum length of DSPNAME_MAXLEN.
				Shared.Utility.LoadStringFromFile(br, ref pin_input[ind_livemem][ind_pinin].label, CommonDefLibrary.CommonDef.DSPNAME_MAXLEN, false);
				// When the file has no source index, it is set to -1. When it has no source side,
				// it is set to ZoneSideType.Unknown.
				if (rev >= CommonDefLibrary.RevChange.SOURCESnMORE)
					pin_input[ind_livemem][ind_pinin].source_idx = br.ReadInt32();
				else pin_input[ind_livemem][ind_pinin].source_idx = -1;
				if (rev >= CommonDefLibrary.RevChange.MATRIX_MOD)
					pin_input[ind_livemem][ind_pinin].source_side = (Shared.ZoneSideType)br.ReadInt32();
				else pin_input[ind_livemem][ind_pinin].source_side = Shared.ZoneSideType.Unknown;
			}
			// Output mute and solo exist in the file only from MATRIX_MOD on; older files load
			// them as false.
			for (int ind_pinout=0;ind_pinout<num_pin_output; ind_pinout++) {
				pin_output[ind_livemem][ind_pinout].enable = br.ReadInt32() == 1;
				if (rev >= CommonDefLibrary.RevChange.MATRIX_MOD) {
					pin_output[ind_livemem][ind_pinout].mute = br.ReadInt32() == 1;
					pin_output[ind_livemem][ind_pinout].solo = br.ReadInt32() == 1;
				}
				else {
					pin_output[ind_livemem][ind_pinout].mute = false;
					pin_output[ind_livemem][ind_pinout].solo = false;
				}
				// pin_amplifier is indexed by pin only, not by live memory. In these older files
				// the powermute value read for the last live memory is the one that remains.
				if (rev < CommonDefLibrary.RevChange.AMPLIENABLE_osLV)
					pin_amplifier[ind_pinout].powermute = br.ReadInt32() == 1;
				if (rev < CommonDefLibrary.RevChange.ALLDATAINPRESET) tmp_int = br.ReadInt32();	// bypass
				Shared.Utility.LoadStringFromFile(br, ref pin_output[ind_livemem][ind_pinout].label, CommonDefLibrary.CommonDef.DSPNAME_MAXLEN, false);
				// The limiter values follow in order: enable, peak and RMS thresholds, then the
				// ADVLIMITER extras.
				pin_output[ind_livemem][ind_pinout].ampl.bLimiterEnable = br.ReadInt32() == 1;
				pin_output[ind_livemem][ind_pinout].ampl.limiter.thPeak = br.ReadDouble();
				pin_output[ind_livemem][ind_pinout].ampl.limiter.thRMS = br.ReadDouble();
				if(rev >= CommonDefLibrary.RevChange.ADVLIMITER) {
					pin_output[ind_livemem][ind_pinout].ampl.limiter.bPeak = br.ReadInt32() == 1;
					pin_output[ind_livemem][ind_pinout].ampl.limiter.bRMS = br.ReadInt32() == 1;
					pin_output[ind_livemem][ind_pinout].ampl.limiter.bUsedByLimHW = br.ReadInt32() == 1;
					pin_output[ind_livemem][ind_pinout].ampl.limiter.pinout_limhw = br.ReadInt32();
				}
				// Each obsolete double precedes its real value: release, lookahead and, from
				// ATTACKTIME on, attack. Dropping one of these reads would shift every following
				// field.
				double temp = br.ReadDouble();	// obsolete
				pin_output[ind_livemem][ind_pinout].ampl.limiter.release_time = br.ReadDouble();
				temp = br.ReadDouble();	// obsolete
				pin_output[ind_livemem][ind_pinout].ampl.limiter.lookahead_time = br.ReadDouble();
				if (rev >= CommonDefLibrary.RevChange.ATTACKTIME) {
					temp = br.ReadDouble();	// obsolete
					pin_output[ind_livemem][ind_pinout].ampl.limiter.attack_time = br.ReadDouble();
				}
				// Without a stored mapping, each pin output maps to the module of the same index,
				// for example pin 3 to outmod 3.
				if (rev >= CommonDefLibrary.RevChange.MATRIX_MOD)
					pin_output[ind_livemem][ind_pinout].outmod = br.ReadInt32();
				else pin_output[ind_livemem][ind_pinout].outmod = ind_pinout;
				if (rev >= CommonDefLibrary.RevChange.PIN_PASSTHROUGH)
					pin_output[ind_livemem][ind_pinout].pt_index = br.ReadInt32();
				else pin_output[ind_livemem][ind_pinout].pt_index = -1;
			}
			// The module mute/zone data and the per-pin codec data live inside each live memory
			// only from ALLDATAINPRESET on.
			if(rev >= CommonDefLibrary.RevChange.ALLDATAINPRESET) {
				// Before MATRIX_MOD only the module mutes are stored, maxch_legacy inputs followed
				// by maxch_legacy outputs. The zone fields are then reset because the file has
				// none.
				if (rev < CommonDefLibrary.RevChange.MATRIX_MOD) {
					for (int inch=0;inch<maxch_legacy;inch++){
						module_input[ind_livemem][inch].bMute = br.ReadInt32() == 1;
					}
					for (int outch=0;outch<maxch_legacy;outch++){
						module_output[ind_livemem][outch].bMute = br.ReadInt32() == 1;
					}
					for (int inch=0;inch<maxch_legacy;inch++){
						// uint.MaxValue is the zone id that the zone check near the end of the
						// method ignores when it recreates zones.
						module_input[ind_livemem][inch].zone_id = uint.MaxValue;
						module_input[ind_livemem][inch].zone_type = Shared.ZoneSideType.Unknown;
						module_input[ind_livemem][inch].zone_xotype = Shared.ZoneXoverType.Unknown;
						// The same index serves both the input and the output modules, so both
						// arrays need at least maxch_legacy entries per live memory.
						module_output[ind_livemem][inch].zone_id = uint.MaxValue;
						module_output[ind_livemem][inch].zone_type = Shared.ZoneSideType.Unknown;
						module_output[ind_livemem][inch].zone_xotype = Shared.ZoneXoverType.Unknown;
					}
				}
				else {
					// From MATRIX_MOD on, each module record holds mute, zone id, side type and
					// crossover type. The counts are num_inmod and num_outmod rather than
					// maxch_legacy.
					for (int inch=0;inch<num_inmod;inch++){
						module_input[ind_livemem][inch].bMute = br.ReadInt32() == 1;
						module_input[ind_livemem][inch].zone_id = br.ReadUInt32();
						module_input[ind_livemem][inch].zone_type = (Shared.ZoneSideType)br.ReadInt32();
						module_input[ind_livemem][inch].zone_xotype = (Shared.ZoneXoverType)br.ReadInt32();
					}
					for (int outch=0;outch<num_outmod;outch++){
						module_output[ind_livemem][outch].bMute = br.ReadInt32() == 1;
						module_output[ind_livemem][outch].zone_id = br.ReadUInt32();
						module_output[ind_livemem][outch].zone_type = (Shared.ZoneSideType)br.ReadInt32();
						module_output[ind_livemem][outch].zone_xotype = (Shared.ZoneXoverType)br.ReadInt32();
					}
				}
				for (int inch=0;inch<num_pin_input;inch++){
					pin_input[ind_livemem][inch].codec.phGain = br.ReadDouble();
					pin_input[ind_livemem][inch].codec.bPhantom = br.ReadInt32() == 1;
					pin_input[ind_livemem][inch].codec.bPhReduction = br.ReadInt32() == 1;
					pin_input[ind_livemem][inch].codec.bSPDIFtoslink = br.ReadInt32() == 1;
					// bBalanced is present only from CODEC_BALUNBAL on; otherwise the existing
					// value is left unchanged.
					if(rev >= CommonDefLibrary.RevChange.CODEC_BALUNBAL)
						pin_input[ind_livemem][inch].codec.bBalanced = br.ReadInt32() == 1;
				}
				for (int outch=0;outch<num_pin_output;outch++){
					pin_output[ind_livemem][outch].codec.gain = br.ReadDouble();
					pin_output[ind_livemem][outch].codec.bSPDIFtoslink = br.ReadInt32() == 1;
					if(rev >= CommonDefLibrary.RevChange.CODEC_BALUNBAL)
						pin_output[ind_livemem][outch].codec.bBalanced = br.ReadInt32() == 1;
					// As with powermute above, powerdown and enable are per pin, so the values
					// from the last live memory remain.
					if (rev < CommonDefLibrary.RevChange.AMPLIENABLE_osLV) {
						pin_amplifier[outch].powerdown = br.ReadInt32() == 1;
						pin_amplifier[outch].enable = br.ReadInt32() == 1;
					}
					// Older files store the amplifier gain once per live memory. Only live memory
					// 0's value is kept, and the others are read and dropped.
					if(rev < CommonDefLibrary.RevChange.MOVEGAINAMPLI) {
						double code = br.ReadDouble();
						if (ind_livemem == 0) pin_amplifier[outch].gain = code;
					}
				}
			}
			// Within this revision window solo flags are stored in a separate table. They replace
			// the false assigned in the pin loops, indexed up to maxch_legacy rather than
			// num_pin_input.
			if(rev >= CommonDefLibrary.RevChange.CHANNELSOLO && rev < CommonDefLibrary.RevChange.MATRIX_MOD) {
				for (int inch=0;inch<maxch_legacy;inch++){
					pin_input[ind_livemem][inch].solo = br.ReadInt32() == 1;
				}
				for (int outch=0;outch<maxch_legacy;outch++){
					pin_output[ind_livemem][outch].solo = br.ReadInt32() == 1;
				}
			}
			// Within this window two tables of maxch_legacy values are stored and are only
			// skipped.
			if(rev >= CommonDefLibrary.RevChange.SPLITLIMITERnCOMPR && rev < CommonDefLibrary.RevChange.MULTILIMITER) {
				for (int inch=0;inch<maxch_legacy;inch++){
					tmp_int = br.ReadInt32();
				}
				for (int outch=0;outch<maxch_legacy;outch++){
					tmp_int = br.ReadInt32();
				}
			}
		}
		// Before ALLDATAINPRESET the module mutes are stored once, after all live memories. They
		// are loaded into memory 0 and copied to each other memory.
		if(rev < CommonDefLibrary.RevChange.ALLDATAINPRESET) {
			for (int inch=0;inch<maxch_legacy;inch++) module_input[0][inch].bMute = br.ReadInt32() == 1;
			for (int outch=0;outch<maxch_legacy;outch++) module_output[0][outch].bMute = br.ReadInt32() == 1;
			for(int ind_livemem=1; ind_livemem<live_mem_num; ind_livemem ++) {
				for (int inch=0;inch<maxch_legacy;inch++) {
					module_input[ind_livemem][inch].bMute = module_input[0][inch].bMute;
					module_output[ind_livemem][inch].bMute = module_output[0][inch].bMute;
				}
			}
		}
		// The device-level description is present only in full setups. When bOnlyPrData is true
		// this whole section is absent from the stream.
		if (!bOnlyPrData) {
			if (rev >= CommonDefLibrary.RevChange.HWPRESET) {
				bool hwlimalign = br.ReadInt32() == 1;
				SetHWLimiterAlignment(hwlimalign, false);
			}
			// From MOVEGAINAMPLI on, amplifier settings are stored once per output pin rather than
			// per live memory.
			if(rev >= CommonDefLibrary.RevChange.MOVEGAINAMPLI)	{
				for (int p=0;p<num_pin_output;p++) {
					pin_amplifier[p].gain = br.ReadDouble();
					if(rev >= CommonDefLibrary.RevChange.AMPLAVAILABLELIST)
						pin_amplifier[p].maxvolt = br.ReadDouble();
					if (rev >= CommonDefLibrary.RevChange.LOADSAVE_BUGFIXING) {
						// An Int32 stored ahead of the resistance is read and discarded.
						tmp_int = br.ReadInt32();
						pin_amplifier[p].resistance = br.ReadInt32();
					}
					if (rev >= CommonDefLibrary.RevChange.AMPLI_InIMPEDENCE)
						pin_amplifier[p].impedance = br.ReadDouble();
					if (rev >= CommonDefLibrary.RevChange.AMPLIENABLE_osLV) {
						pin_amplifier[p].powermute = br.ReadInt32() == 1;
						pin_amplifier[p].powerdown = br.ReadInt32() == 1;
						pin_amplifier[p].enable = br.ReadInt32() == 1;
					}
				}
			}
			devinfo.Gender = (Shared.DeviceGender)br.ReadInt32();
			devinfo.Inconsistent = (Shared.InconsistentState)br.ReadInt32();
			devinfo.IsSync = br.ReadInt32() == 1;
			// The version object consumes its own fields from the same reader.
			devinfo.fwInfo.version.Load(br);
			// Patch and bootloader revisions default to 0 when absent.
			if (rev >= CommonDefLibrary.RevChange.FWPATCH_REV) devinfo.fwInfo.patch_rev = br.ReadInt32();
			else devinfo.fwInfo.patch_rev = 0;
			if (rev >= CommonDefLibrary.RevChange.DEVLOG_MOREINFO2) devinfo.fwInfo.bootloader_rev = br.ReadInt32();
			else devinfo.fwInfo.bootloader_rev = 0;
			// SN is always stored; daughterSN and virtual_from_realSN are read only from their
			// revisions on, otherwise they keep their previous values.
			devinfo.boardInfo.SN = br.ReadUInt64();
			if(rev >= CommonDefLibrary.RevChange.DAUGHTERSN) devinfo.boardInfo.daughterSN = br.ReadUInt64();
			if(rev >= CommonDefLibrary.RevChange.MAPS_MORECTRL)	virtual_from_realSN = br.ReadUInt64();
			// These values overwrite the hardware counts taken from the header. The pin-map loops
			// below still use the header locals num_HW_imod and num_HW_omod.
			devinfo.boardInfo.num_HW_in = br.ReadInt32();
			devinfo.boardInfo.num_HW_out = br.ReadInt32();
			// Before NUMPINMAXFW the firmware pin counts equal the hardware counts just read.
			if(rev < CommonDefLibrary.RevChange.NUMPINMAXFW) {
				devinfo.fwInfo.num_pinin = devinfo.boardInfo.num_HW_in;
				devinfo.fwInfo.num_pinout = devinfo.boardInfo.num_HW_out;
			}
			else {
				devinfo.fwInfo.num_pinin = br.ReadInt32();
				devinfo.fwInfo.num_pinout = br.ReadInt32();
			}
			devinfo.fwInfo.num_inmod = br.ReadInt32();
			devinfo.fwInfo.num_outmod = br.ReadInt32();
			// The light module counts are read only from OUTMODULELIGHT on; otherwise the previous
			// values remain.
			if (rev >= CommonDefLibrary.RevChange.OUTMODULELIGHT) {
				devinfo.fwInfo.num_inmod_light = br.ReadInt32();
				devinfo.fwInfo.num_outmod_light = br.ReadInt32();
			}
			// The product id defaults to -1 when the file does not store it.
			if (rev >= CommonDefLibrary.RevChange.SOLNEREX_VCB)
				devinfo.man_prodID = br.ReadInt32();
			else devinfo.man_prodID = -1;
			// Seven availability booleans and the percept-block availability (loaded by its own
			// object) are read in this order, followed by the HL protocol flag.
			if(rev >= CommonDefLibrary.RevChange.SAVE_AVAILABLE_FWINFO) {
				devinfo.fwInfo.available_LCD = br.ReadBoolean();
				devinfo.fwInfo.available_standBy_manual = br.ReadBoolean();
				devinfo.fwInfo.available_standBy_auto = br.ReadBoolean();
				devinfo.fwInfo.available_amplistandBy_auto = br.ReadBoolean();
				devinfo.fwInfo.available_LowPowerRTInfo = br.ReadBoolean();
				devinfo.fwInfo.available_thermalMonitor = br.ReadBoolean();
				devinfo.fwInfo.available_logevent = br.ReadBoolean();
				devinfo.fwInfo.available_perceptblock.LoadFromFile(br, rev);
				devinfo.fwInfo.available_HLProtocol = br.ReadBoolean();
			}
			devinfo.fwInfo.num_preset = br.ReadInt32(); // number of presets supported by the device
			if (rev >= CommonDefLibrary.RevChange._16CHANNEL) {
				devinfo.fwInfo.fir_ordermax = br.ReadInt32();	// space left in DSP memory to store FIR coeffs
			}
			else {
				// Files before _16CHANNEL do not store the FIR limit, so this fixed default is
				// used.
				devinfo.fwInfo.fir_ordermax = 2047;
			}
			if (rev >= CommonDefLibrary.RevChange.PERCEPT_SUBSWEEP) {
				devinfo.fwInfo.maxsweep_len = br.ReadInt32();
				devinfo.fwInfo.testloopIO_maxpath = br.ReadInt32();
			}
			else {
				// Older files do not store the sweep length or test loop path count, so fixed
				// defaults are used.
				devinfo.fwInfo.maxsweep_len = 16384;
				devinfo.fwInfo.testloopIO_maxpath = 32;
			}
			// The FIR limits are applied only after fir_ordermax is final. Either FIR object may
			// be null, in which case it is skipped.
			if(firin != null) firin.InitLimitVal(devinfo.fwInfo.fir_ordermax);
			if(firout != null) firout.InitLimitVal(devinfo.fwInfo.fir_ordermax);
			// The deprecated output level is -1 when absent.
			if(rev >= CommonDefLibrary.RevChange.NMIDENT)
				devinfo.fwInfo.out_level_deprecated = br.ReadDouble();
			else devinfo.fwInfo.out_level_deprecated = -1;
			// From NUMCHSW_MAX_OPT on, all input codec references are stored first, then all
			// output references, counted by NumPinIn and NumPinOut.
			if(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT) {
				for (int pin=0;pin<NumPinIn;pin++)
					devinfo.fwInfo.incodec_ref[pin].LoadFromFile(br, rev);
				for (int pout=0;pout<NumPinOut;pout++)
					devinfo.fwInfo.outcodec_ref[pout].LoadFromFile(br, rev);
			}
			else if (rev >= CommonDefLibrary.RevChange.OUTCHLEVEL) {
				for (int ch=0;ch<maxch_legacy; ch++) {
					if (rev>=CommonDefLibrary.RevChange.CODEC_REFfromDEVICE) {
						devinfo.fwInfo.incodec_ref[ch].LoadFromFile(br, rev);
						devinfo.fwInfo.outcodec_ref[ch].LoadFromFile(br, rev);
					}
					else if (rev >= CommonDefLibrary.RevChange.CODEC_VOLTREF) {
						// In this window, both references are reset and then three doubles are
						// read in the order output maxvolt, input volt_ref, output volt_ref.
						devinfo.fwInfo.incodec_ref[ch].Reset();
						devinfo.fwInfo.outcodec_ref[ch].Reset();
						devinfo.fwInfo.outcodec_ref[ch].maxvolt = br.ReadDouble();
						devinfo.fwInfo.incodec_ref[ch].volt_ref = br.ReadDouble();
						devinfo.fwInfo.outcodec_ref[ch].volt_ref = br.ReadDouble();
					}
					else {
						// Before CODEC_VOLTREF nothing is stored per channel, so both references
						// are only reset.
						devinfo.fwInfo.incodec_ref[ch].Reset();
						devinfo.fwInfo.outcodec_ref[ch].Reset();
					}
				}
			}
			else {
				for (int ch=0;ch<maxch_legacy; ch++) {
					devinfo.fwInfo.incodec_ref[ch].Reset();
					devinfo.fwInfo.outcodec_ref[ch].Reset();
				}
			}
			// Four legacy settings are stored here in older files and are discarded.
			if(rev < CommonDefLibrary.RevChange.ALLDATAINPRESET) {
				tmp_int = br.ReadInt32();	// pinonly
				tmp_int = br.ReadInt32();	// pinlevel
				tmp_int = br.ReadInt32();	// virtinput
				tmp_int = br.ReadInt32();	// virtoutput
			}
			// manid & 0xFF00 keeps only the high byte; for example, 0x1234 becomes 0x1200. The
			// zone EQ flag is present only when that byte differs from SOLNEREX.
			if ((manid & 0xFF00) != CommonDefLibrary.MANID.SOLNEREX && rev >= CommonDefLibrary.RevChange.ZONEEQ_SOURCEGAIN)
				devinfo.fwInfo.available_zoneeq = br.ReadBoolean();
			if (rev >= CommonDefLibrary.RevChange.RGBLED) {
				devinfo.fwInfo.available_ledRGB = br.ReadBoolean();
			}
			devinfo.boardInfo.CoreVer = br.ReadByte();
			devinfo.boardInfo.BoardVer = br.ReadByte();
			// BoardFamily and HWFix_Revision are read only from their revisions on; otherwise they
			// keep their previous values.
			if(rev >= CommonDefLibrary.RevChange.BOARD_FAMILY) devinfo.boardInfo.BoardFamily = br.ReadByte();
			if(rev >= CommonDefLibrary.RevChange.FIXHWREVISION) devinfo.boardInfo.HWFix_Revision = br.ReadInt32();
			// Before HWPRESET the firmware type is stored as five characters and converted by
			// caption; later it is an Int32 enum value.
			if(rev < CommonDefLibrary.RevChange.HWPRESET) {
				char[] fwtype = br.ReadChars(5);
				devinfo.fwInfo.type = Shared.Utility.GetFirmwareType_fromCaption(fwtype);
			}
			else devinfo.fwInfo.type = (CommonDefLibrary.FWType)br.ReadInt32();
			devinfo.comm_info.ID = br.ReadInt32();
			// The stream offset of the device name is recorded before reading it. This requires a
			// seekable stream, because BaseStream.Position throws on streams that do not support
			// seeking.
			file_position.device_name = br.BaseStream.Position;
			string device_name = string.Empty;
			Shared.Utility.LoadStringFromFile(br, ref device_name, CommonDefLibrary.CommonDef.DSPNAME_MAXLEN, false);
			devinfo.Name = device_name;
			devinfo.audio_settings.SampleRate = (Shared.SampleRateEnum)br.ReadInt32();
			if (rev >= CommonDefLibrary.RevChange.DEVICEGAIN) {
				devinfo.master_gain = br.ReadSingle();
			}
			if(rev >= CommonDefLibrary.RevChange.MASTERMUTE)
				devinfo.master_mute = br.ReadInt32() == 1;
			// The old DSP clock and sample-rate fields are skipped.
			if(rev < CommonDefLibrary.RevChange.ALLDATAINPRESET) {
				tmp_int = br.ReadInt32();	// DSP clock
				tmp_int = br.ReadInt32();	// samplerate
			}
			// The board model bytes, manufacturer id, model name (at most 20 characters) and
			// interface flags exist only from ALLDATAINPRESET on.
			if (rev >= CommonDefLibrary.RevChange.ALLDATAINPRESET) {
				devinfo.boardInfo.DSPModel = br.ReadByte();
				devinfo.boardInfo.MCUModel = br.ReadByte();
				devinfo.boardInfo.FlashModel = br.ReadByte();
				devinfo.boardInfo.clock = br.ReadByte();
				if(rev >= CommonDefLibrary.RevChange.BTMODEL) {
					devinfo.boardInfo.BTModel = br.ReadByte();
				}
				devinfo.boardInfo.manufacturer_id = br.ReadInt32();
				Shared.Utility.LoadStringFromFile(br, ref devinfo.boardInfo.model_name, 20, false);
				devinfo.boardInfo.comm_interface.bRS232 = br.ReadInt32() == 1;
				devinfo.boardInfo.comm_interface.bRS485 = br.ReadInt32() == 1;
				devinfo.boardInfo.comm_interface.bUSB = br.ReadInt32() == 1;
				devinfo.boardInfo.comm_interface.bEthernet = br.ReadInt32() == 1;
				if (rev >= CommonDefLibrary.RevChange.LICENCE) {
					devinfo.boardInfo.comm_interface.bBluetooth = br.ReadInt32() == 1;
					// A board reporting Bluetooth with BTModel 0 is given BTModel 1, so the
					// Bluetooth flag and model stay consistent.
					if (devinfo.boardInfo.comm_interface.bBluetooth==true && devinfo.boardInfo.BTModel==0) devinfo.boardInfo.BTModel = 1;
				}
				// The offset of the pin maps is recorded. After it come amplifier, DAC and ADC
				// triplets of IDtype, idx and ch, sized by the header hardware counts.
				file_position.pin_amplifier = br.BaseStream.Position;
				for (int pch = 0; pch < num_HW_omod; pch++) {
					devinfo.boardInfo.pin_amplifier[pch].IDtype	= br.ReadInt32();
					devinfo.boardInfo.pin_amplifier[pch].idx	= br.ReadInt32();
					devinfo.boardInfo.pin_amplifier[pch].ch		= br.ReadInt32();
				}
				for (int pch = 0; pch < num_HW_omod; pch++) {
					devinfo.boardInfo.pin_dac[pch].IDtype	= br.ReadInt32();
					devinfo.boardInfo.pin_dac[pch].idx		= br.ReadInt32();
					devinfo.boardInfo.pin_dac[pch].ch		= br.ReadInt32();
				}
				for (int pch = 0; pch < num_HW_imod; pch++) {
					devinfo.boardInfo.pin_adc[pch].IDtype	= br.ReadInt32();
					devinfo.boardInfo.pin_adc[pch].idx		= br.ReadInt32();
					devinfo.boardInfo.pin_adc[pch].ch		= br.ReadInt32();
				}
			}
			// Preamp mic triplets follow from PREMIC_LIB on, one per hardware input.
			if (rev >= CommonDefLibrary.RevChange.PREMIC_LIB) {
				for (int pch = 0; pch < num_HW_imod; pch++) {
					devinfo.boardInfo.pin_premic[pch].IDtype	= br.ReadInt32();
					devinfo.boardInfo.pin_premic[pch].idx		= br.ReadInt32();
					devinfo.boardInfo.pin_premic[pch].ch		= br.ReadInt32();
				}
			}
			
			// Each of these objects reads its own section; they must stay in this order.
			if (rev >= CommonDefLibrary.RevChange.GPIO_CONFIG) {
				gpio.LoadFromFile(br, rev);
			}
			if(rev >= CommonDefLibrary.RevChange.HWPRESET)
				extHWctr.LoadFromFile(br, rev, manid);
			if(rev >= CommonDefLibrary.RevChange.STANDBY_PARAMS)
				devinfo.audio_settings.standby.LoadFromFile(br, rev);
			if(rev >= CommonDefLibrary.RevChange.AMPLISTANDBY)
				devinfo.audio_settings.amplistandby.LoadFromFile(br, rev);
			// Within this window, three per-channel amplifier stand-by values are stored and only
			// skipped.
			if(rev >= CommonDefLibrary.RevChange.AMPLICONFIGURATION && rev < CommonDefLibrary.RevChange.NEW_AMPLIMANAGER) {
				for (int ou=0;ou<maxch_legacy; ou++) {
					tmp_int = br.ReadInt32(); // bStandByDeviceHeatDissip; // amplifier stand-by control of device vs base power
					tmp_int = br.ReadInt32(); // bStandByBasePower; // amplifier stand-by control of base power vs heat dissipation
					tmp_int = br.ReadInt32();	// bAmplifierStandByAuto; // amplifier automatic actuation of the stand-by features
				}
			}
			// The frame size is followed by two fixed tables of 20 flags each, frame sizes first
			// and then sample rates.
			if(rev >= CommonDefLibrary.RevChange.FRAMESIZE) {
				devinfo.audio_settings.FrameSize = (Shared.FrameSizeEnum)br.ReadInt32();
				for (int ftab=0; ftab < 20; ftab++)
					devinfo.fwInfo.availableFS[ftab] = br.ReadInt32() == 1;
				for (int ftab=0; ftab < 20; ftab++)
					devinfo.fwInfo.availableSR[ftab] = br.ReadInt32() == 1;
			}
			else {
				// Without stored tables, only the first frame size and first sample rate are
				// available. A board clock of 2 also enables the second sample rate. In files
				// before ALLDATAINPRESET, the clock was not read above, so its previous value
				// decides.
				devinfo.audio_settings.FrameSize = Shared.FrameSizeEnum._128;
				System.Array.Clear(devinfo.fwInfo.availableFS, 0, 20);
				devinfo.fwInfo.availableFS[0] = true;
				System.Array.Clear(devinfo.fwInfo.availableSR, 0, 20);
				devinfo.fwInfo.availableSR[0] = true;
				if(devinfo.boardInfo.clock == 2)
					devinfo.fwInfo.availableSR[1] = true;
			}
			if (rev >= CommonDefLibrary.RevChange.MICFRONTREAR) {
				devinfo.audio_settings.bMicFront	= br.ReadInt32() == 1;
				devinfo.audio_settings.bSRDante		= br.ReadInt32() == 1;
			}
			// The aux counts read here overwrite devinfo, but the loops are sized by the header
			// locals num_auxpinin, num_auxpinout and num_auxadc.
			if (rev >= CommonDefLibrary.RevChange.AMPLI_PINAUX) {
				devinfo.boardInfo.num_aux_ad	= br.ReadInt32();
				devinfo.boardInfo.num_aux_in	= br.ReadInt32();
				devinfo.boardInfo.num_aux_out	= br.ReadInt32();
				for (int pin = 0; pin < num_auxpinin; pin++) {
					devinfo.boardInfo.pin_aux_in[pin].IDtype	= br.ReadInt32();
					devinfo.boardInfo.pin_aux_in[pin].ch		= br.ReadInt32();
				}
				for (int pout = 0; pout < num_auxpinout; pout++) {
					devinfo.boardInfo.pin_aux_out[pout].IDtype	= br.ReadInt32();
					devinfo.boardInfo.pin_aux_out[pout].ch		= br.ReadInt32();
				}
				for (int ad = 0; ad < num_auxadc; ad++) {
					devinfo.boardInfo.pin_aux_ad[ad].IDtype		= br.ReadInt32();
					devinfo.boardInfo.pin_aux_ad[ad].ch			= br.ReadInt32();
				}
			}
			if (rev >= CommonDefLibrary.RevChange.WORKSPACE) {
				devinfo.PositionLeft = br.ReadDouble();
				devinfo.PositionTop = br.ReadDouble();
			}
			if (rev >= CommonDefLibrary.RevChange.EXTRASWMEM) {
				// The user label list is created if needed and always emptied, then rebuilt from
				// the stored count; a count of 0 leaves it empty.
				int mod_num = br.ReadInt32();
				if(module_userlabel_list == null) module_userlabel_list = new System.Collections.Generic.List<Shared.ModuleUserLabelParams>();
				module_userlabel_list.Clear();
				for (int mod_index=0; mod_index < mod_num; mod_index ++) {
					Shared.ModuleUserLabelParams mod = new Shared.ModuleUserLabelParams();
					mod.LoadFromFile(rev, br);
					module_userlabel_list.Add(mod);
				}
			}
		}

		// The preset info is allocated before reading. The stored preset count defaults to
		// num_preset and is stored explicitly from LOADSAVE_BUGFIXING on; stored presets beyond
		// num_preset are read and dropped.
		InitAllocPresetInfo();
		int presnum_old = devinfo.fwInfo.num_preset;
		if(rev >= CommonDefLibrary.RevChange.LOADSAVE_BUGFIXING)
			presnum_old = br.ReadInt32();
		for (int pres=0;pres<presnum_old;pres++) {
			if (pres < devinfo.fwInfo.num_preset) {
				Shared.Utility.LoadStringFromFile(br, ref devinfo.preset_info[pres].label, CommonDefLibrary.CommonDef.DSPNAME_MAXLEN, false);
				devinfo.preset_info[pres].bEmpty = br.ReadInt32() == 1;
				if(rev >= CommonDefLibrary.RevChange.ALLDATAINPRESET) {
					devinfo.preset_info[pres].id = br.ReadUInt32();
					// The map count defaults to the allocated map_size and is stored from
					// REMOVEZONES on. Maps at or beyond map_size are read with bAllow false and
					// all of their values are discarded.
					int presize = devinfo.preset_info[pres].map_size;
					if(rev >= CommonDefLibrary.RevChange.REMOVEZONES) presize = br.ReadInt32();
					for(int nmap=0; nmap<presize; nmap ++) {
						bool bAllow = (nmap < devinfo.preset_info[pres].map_size);
						long nch, nchmin;
						nch = maxch_legacy;
						if(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)
							nch = br.ReadInt32();
						// Only min(stored count, array length) values are kept and the rest are
						// skipped. For example, nch 16 with input.Length 8 stores 8 and discards
						// 8; if nch is smaller, the trailing entries keep their old values.
						nchmin = bAllow? System.Math.Min(nch, devinfo.preset_info[pres].map[nmap].mixer.input.Length) : 0;
						for (int ich=0; ich<nchmin; ich++)
							devinfo.preset_info[pres].map[nmap].mixer.input[ich] = br.ReadInt32() == 1;
						for (int ich=(int)nchmin; ich<nch; ich++)
							tmp_int = br.ReadInt32();
						
						nch = maxch_legacy;
						if(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)
							nch = br.ReadInt32();
						nchmin = bAllow? System.Math.Min(nch, devinfo.preset_info[pres].map[nmap].xo_out.band_outch.Length) : 0;
						for (int ich=0; ich<nchmin; ich++)
							devinfo.preset_info[pres].map[nmap].xo_out.band_outch[ich] = br.ReadInt32();
						for (int ich=(int)nchmin; ich<nch; ich++)
							tmp_int = br.ReadInt32();
						
						nch = maxch_legacy;
						if(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)
							nch = br.ReadInt32();
						nchmin = bAllow? System.Math.Min(nch, devinfo.preset_info[pres].map[nmap].xo_out.output.Length) : 0;
						for (int ich=0; ich<nchmin; ich++)
							devinfo.preset_info[pres].map[nmap].xo_out.output[ich] = br.ReadInt32() == 1;
						for (int ich=(int)nchmin; ich<nch; ich++)
							tmp_int = br.ReadInt32();
						
						// The crossover input routing table exists only from MIXOVER on.
						if(rev >= CommonDefLibrary.RevChange.MIXOVER)
						{
							nch = maxch_legacy;
							if(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)
								nch = br.ReadInt32();
							nchmin = bAllow? System.Math.Min(nch, devinfo.preset_info[pres].map[nmap].xo_in.input.Length) : 0;
							for (int ich=0; ich<nchmin; ich++)
								devinfo.preset_info[pres].map[nmap].xo_in.input[ich] = br.ReadInt32() == 1;
							for (int ich=(int)nchmin; ich<nch; ich++)
								tmp_int = br.ReadInt32();
						}
					}
					// Before PRESETINFO_MEMOPT2, maps were padded up to maxch_legacy. For example,
					// map_size 4 with maxch_legacy 8 leaves 4 padding maps, each made of 3 or 4
					// tables of maxch_legacy values, all skipped.
					if(rev < CommonDefLibrary.RevChange.PRESETINFO_MEMOPT2) {
						for(int nmap=devinfo.preset_info[pres].map_size; nmap<maxch_legacy; nmap ++) {
							for (int ich=0; ich<maxch_legacy; ich++)
								tmp_int = br.ReadInt32();
							for (int ich=0; ich<maxch_legacy; ich++)
								tmp_int = br.ReadInt32();
							for (int ich=0; ich<maxch_legacy; ich++)
								tmp_int = br.ReadInt32();
							if(rev >= CommonDefLibrary.RevChange.MIXOVER) {
								for (int ich=0; ich<maxch_legacy; ich++)
									tmp_int = br.ReadInt32();
							}
						}
					}
				}
			}
			else {
				// A preset beyond num_preset is consumed field by field: name, empty flag, id and
				// map count. Then, for each map, four tables are read, each prefixed by its own
				// count from NUMCHSW_MAX_OPT on.
				string tmpname = string.Empty;
				Shared.Utility.LoadStringFromFile(br, ref tmpname, CommonDefLibrary.CommonDef.DSPNAME_MAXLEN, false);
				tmp_int = br.ReadInt32();
				tmp_int = (int)br.ReadUInt32();	// prs_id
				int presize = br.ReadInt32();
				for(int nmap=0; nmap<presize; nmap ++) {
					for (int ich=0, nv=(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)? br.ReadInt32() : maxch_legacy; ich<nv; ich++)
						tmp_int = br.ReadInt32();
					for (int ich=0, nv=(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)? br.ReadInt32() : maxch_legacy; ich<nv; ich++)
						tmp_int = br.ReadInt32();
					for (int ich=0, nv=(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)? br.ReadInt32() : maxch_legacy; ich<nv; ich++)
						tmp_int = br.ReadInt32();
					for (int ich=0, nv=(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)? br.ReadInt32() : maxch_legacy; ich<nv; ich++)
						tmp_int = br.ReadInt32();
				}
			}
		}
		// deprecated restore of preset info
		if(rev < CommonDefLibrary.RevChange.PRESETINFO_MEMOPT1) {
			// Before PRESETINFO_MEMOPT1, the file holds 50 preset slots. The slots from num_preset
			// up to index 49 are read and dropped.
			for (int pres=devinfo.fwInfo.num_preset;pres<50; pres++) {
				tmp_int = br.ReadChars(CommonDefLibrary.CommonDef.DSPNAME_MAXLEN).Length;
				tmp_int = br.ReadInt32();
				if(rev >= CommonDefLibrary.RevChange.ALLDATAINPRESET) {
					tmp_int = (int)br.ReadUInt32();
					for(int nmap=0; nmap<maxch_legacy; nmap ++) {
						for (int ich=0; ich<maxch_legacy; ich++)
							tmp_int = br.ReadInt32();
						for (int ich=0; ich<maxch_legacy; ich++)
							tmp_int = br.ReadInt32();
						for (int ich=0; ich<maxch_legacy; ich++)
							tmp_int = br.ReadInt32();
						if(rev >= CommonDefLibrary.RevChange.MIXOVER) {
							for (int ich=0; ich<maxch_legacy; ich++)
								tmp_int = br.ReadInt32();
						}
					}
				}
			}
		}
		// The per-live-memory states follow; an old lock value is skipped before HWPRESET.
		for(int ind_livemem=0;ind_livemem<live_mem_num;ind_livemem ++) {
			devinfo.live_info[ind_livemem].preset = br.ReadInt32();
			devinfo.live_info[ind_livemem].bModified = br.ReadInt32() == 1;
			devinfo.live_info[ind_livemem].bEmpty = br.ReadInt32() == 1;
			if (rev < CommonDefLibrary.RevChange.HWPRESET)
				tmp_int = br.ReadInt32(); // lock
		}
		// The communication and security data are present only in full setups.
		if (!bOnlyPrData) {
			tmp_int = br.ReadInt32();
			devinfo.comm_info.Mode = (Shared.CommunicationMode)tmp_int;
			devinfo.comm_info.handle = (System.UIntPtr)br.ReadUInt32();
			// The address is stored as four UInt32 values, and each is truncated to its low byte;
			// for example, 0x1C0 becomes 0xC0.
			for(int t=0;t<4;t++) devinfo.comm_info.Address[t] = (byte)br.ReadUInt32();
			devinfo.comm_info.subnetmask = br.ReadBytes(4);
			devinfo.comm_info.gateway = br.ReadBytes(4);
			devinfo.comm_info.bUseDHCP = br.ReadInt32() == 1;
			devinfo.comm_info.macaddress = br.ReadBytes(6);
			// The password is six characters, decoded with the reader's encoding.
			for(int t=0;t<6;t++) devinfo.security.Password[t] = br.ReadChar();
			devinfo.security.IsLocked = br.ReadInt32() == 1;
			// The number of stored block locks grows with the revision: 12 before BTAUDIO, 13
			// before ARCHCUSTOM, 15 before PERCEPTBLOCK, otherwise 20. Each position is mapped to
			// a tab by its index.
			int maxblock = 20;
			if(rev < CommonDefLibrary.RevChange.BTAUDIO) maxblock = 12;
			else if(rev < CommonDefLibrary.RevChange.ARCHCUSTOM) maxblock = 13;
			else if(rev < CommonDefLibrary.RevChange.PERCEPTBLOCK) maxblock = 15;
			for (int tab=0; tab<maxblock; tab++) {
				CommonDefLibrary.ApplicationTab mytab = nucore.GetCurrentFWTAbList_byPos(this,tab,false);
				// The FullLocked initial value is always replaced by the value read on the next
				// line.
				Shared.LockType locktyp = Shared.LockType.FullLocked;
				locktyp = (Shared.LockType)br.ReadInt32();
				SetBlockLock(mytab,locktyp);
			}
			if(rev >= CommonDefLibrary.RevChange.ARCHCUSTOM)
				devinfo.security.lock_functions_pswdlvl.blocks.speakerblock = (Shared.LockType)br.ReadInt32();
			devinfo.security.lock_functions_pswdlvl.features.LoadFromFile(br, rev, manid);
			// The manufacturer-level block locks use the counts 13, 15 or 20, with no 12 case.
			// Each tab's entry is read by the blocks object.
			if (rev >= CommonDefLibrary.RevChange.ADMINMANLEVEL) {
				maxblock = 20;
				if(rev < CommonDefLibrary.RevChange.ARCHCUSTOM) maxblock = 13;
				else if(rev < CommonDefLibrary.RevChange.PERCEPTBLOCK) maxblock = 15;
				for (int tab=0; tab<maxblock; tab++) {
					CommonDefLibrary.ApplicationTab mytab = nucore.GetCurrentFWTAbList_byPos(this,tab,false);
					devinfo.security.lock_functions_manlvl.blocks.LoadFromFile(br, mytab);
				}
				devinfo.security.lock_functions_manlvl.features.LoadFromFile(br, rev, manid);
			}
			if (rev >= CommonDefLibrary.RevChange.SAVEFWPROT)
				devinfo.fwInfo.lock_features.LoadFromFile(br, rev, manid);
			if (rev >= CommonDefLibrary.RevChange.LCDPASSWORD)
				devinfo.security.LCDpswd = br.ReadInt32();
			if (rev >= CommonDefLibrary.RevChange.BLUETOOTHPSWD)
				bluetooth.pincode = br.ReadInt32();
			if (rev >= CommonDefLibrary.RevChange.CHECKIMPORT)
				bluetooth.bEnable = br.ReadInt32() == 1;
			if (rev >= CommonDefLibrary.RevChange.BLUETOOTHPARAMS)
				bluetooth.bAutoVisible = br.ReadInt32() == 1;
			if (rev >= CommonDefLibrary.RevChange.RTINFOLOWPOWER)
				devinfo.state.bRTInfo_LowPower = br.ReadInt32() == 1;
			// The status and log values stored here are read and discarded.
			tmp_int = br.ReadInt32();	// TMPcoreLog_statusFailure
			tmp_int = br.ReadInt32();	// TMPcoreLog_limH
			tmp_int = br.ReadInt32();	// TMPcoreLog_peakH
			tmp_int = br.ReadInt32();	// TMPcoreLog_comH
			tmp_int = br.ReadInt32();	// TMPcoreLog_dlay
			tmp_int = br.ReadInt32();	// TMPcoreLog_outG
			if(rev >= CommonDefLibrary.RevChange.NEWINFO_STRSTS) {
				tmp_int = br.ReadInt32();	// DSPout_StatusStrings
				tmp_int = br.ReadInt32();	// FWout_StatusSTrings
			}
			if (rev >= CommonDefLibrary.RevChange.LICENCE) {
				// From LICENCE on, 13 licence words are read.
				for(int t=0;t<13;t++) devinfo.lic_array[t] = br.ReadUInt64();
			}
			// Parameters are allocated only after the full setup, including the counts and lock
			// data, has been read.
			InitAllocParams(true, true);
		}
		// The block tables have maxch_legacy columns, or NumModMax from NUMCHSW_MAX_OPT on, and
		// each table holds one row per live memory.
		int block_count = 0;
		int bypcolnum = maxch_legacy;
		if(rev >= CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT) bypcolnum = NumModMax;
		foreach (GenericBlockParams block in block_list) {
			// Blocks whose tab did not exist at the file's revision have no table and are not
			// counted toward the early stops below.
			if(block.my_tab != CommonDefLibrary.ApplicationTab.eqin2 || rev >= CommonDefLibrary.RevChange.EQIN2) {
				if(block.my_tab != CommonDefLibrary.ApplicationTab.outmodule || rev >= CommonDefLibrary.RevChange.OUTMODULE_BLOCK) {
					if(block.my_tab != CommonDefLibrary.ApplicationTab.perceptout || rev >= CommonDefLibrary.RevChange.PERCEPTBLOCK) {
						if(block.my_tab != CommonDefLibrary.ApplicationTab.perceptin || rev >= CommonDefLibrary.RevChange.PERCEPTBLOCK_IN) {
							for (int ind_livemem=0;ind_livemem<live_mem_num;ind_livemem ++)
								for (int col=0;col<bypcolnum;col ++) {
									bool byp = br.ReadInt32() == 1;
									block.SetBypass(ind_livemem, col, byp);
								}
							block_count++;
							// Older files hold bypass tables for the first 12, 13 or 15 counted
							// blocks only, so reading stops there.
							if(rev < CommonDefLibrary.RevChange.EQDYN && block_count >= 12) break;
							if(rev < CommonDefLibrary.RevChange.SPEAKERBLOCK && block_count >= 13) break;
							if(rev < CommonDefLibrary.RevChange.PERCEPTBLOCK && block_count >= 15) break;
						}
					}
				}
			}
		}
		// The hidden flags cover every block in block_list, except perceptin before
		// PERCEPTBLOCK_IN, with no early stop.
		if(rev >= CommonDefLibrary.RevChange.HIDDENBLOCKS) {
			block_count = 0;
			foreach (GenericBlockParams block in block_list) {
				if(block.my_tab != CommonDefLibrary.ApplicationTab.perceptin || rev >= CommonDefLibrary.RevChange.PERCEPTBLOCK_IN) {
					for (int ind_livemem=0;ind_livemem<live_mem_num;ind_livemem ++)
						for (int mod=0;mod<bypcolnum;mod ++) {
							bool hid = br.ReadInt32() == 1;
							block.SetHidden(ind_livemem, mod, hid);
						}
					block_count++;
				}
			}
		}
		// The in-app hidden flags and the UI locks are stored only when the manufacturer's high
		// byte differs from SOLNEREX.
		if ((manid & 0xFF00) != CommonDefLibrary.MANID.SOLNEREX) {
			if(rev >= CommonDefLibrary.RevChange.HIDDENBLOCKS_inApp) {
				block_count = 0;
				foreach (GenericBlockParams block in block_list) {
					for (int ind_livemem=0;ind_livemem<live_mem_num;ind_livemem ++)
						for (int mod=0;mod<bypcolnum;mod ++) {
							bool hid = br.ReadInt32() == 1;
							block.SetHidden_inApp(ind_livemem, mod, hid);
						}
					block_count++;
				}
			}
			if(rev >= CommonDefLibrary.RevChange.LOCKUI) {
				block_count = 0;
				foreach (GenericBlockParams block in block_list) {
					for (int ind_livemem=0;ind_livemem<live_mem_num;ind_livemem ++)
						for (int mod=0;mod<bypcolnum;mod ++) {
							bool bLock = br.ReadInt32() == 1;
							block.SetLockUI(ind_livemem, mod, bLock);
						}
					block_count++;
				}
			}
		}
		// The overview visibility tables cover every block in block_list.
		if(rev >= CommonDefLibrary.RevChange.CTRLinOVERVIEW) {
			block_count = 0;
			foreach (GenericBlockParams block in block_list) {
				for (int ind_livemem=0;ind_livemem<live_mem_num;ind_livemem ++)
					for (int mod=0;mod<bypcolnum;mod ++) {
						bool bShown = br.ReadInt32() == 1;
						block.SetShown_inOverview(ind_livemem, mod, bShown);
					}
				block_count++;
			}
		}
		sources.LoadFromFile(br, rev, manid);
		// From MATRIX_MOD on, zones are loaded. Any input module zone id other than uint.MaxValue
		// that is not among them is recreated through CreateNewZone, so each referenced zone
		// exists.
		if (rev >= CommonDefLibrary.RevChange.MATRIX_MOD) {
			zones.LoadFromFile(br, rev, manid);
			for(int ind_livemem=0; ind_livemem<live_mem_num; ind_livemem++) {
				for (int mod=0;mod<NumModIn;mod ++) {
					uint zfrom = module_input[ind_livemem][mod].zone_id;
					if(zfrom != uint.MaxValue && ! zones.ExistZone(zfrom)) {
						zones.CreateNewZone(ind_livemem, true, false, zfrom, null);
					}
				}
				
			}
		}
		// The probe manager and RGB LED data close the stream for the revisions that store them.
		if (rev >= CommonDefLibrary.RevChange.PROBEMANAGER) {
			probe_manager.LoadFromFile(br, rev, manid);
		}
		if (rev >= CommonDefLibrary.RevChange.RGBLED) {
			ledRGB.LoadFromFile(br);
		}
	}
	}
}
