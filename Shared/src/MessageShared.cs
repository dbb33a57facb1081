/*
 * Holds lock states as LockType values for processing tabs and for application features, and
 * copies them between instances and binary preset streams. LockBlocks handles one tab per call:
 * the caller picks an ApplicationTab and one 32-bit int is written or read, so the stream carries
 * one entry per call, in the caller's order, with no tab marker. LockFeatures writes all of its
 * locks in one fixed sequence and reads them back in that sequence, skipping entries older than a
 * file's revision, so its save and load orders must change together. DataCompare reports the first
 * feature lock that differs.
 */
using System.IO;
using System.Windows.Controls;
using System.Linq.Expressions;

using CommonDefLibrary;

namespace Shared
{
	/// <summary>
	/// Lock mode for all application tab
	/// </summary>
	public class LockBlocks
	{
		/// <summary>
		/// One LockType per processing tab, all set to Unlocked by the constructor. SaveInFile has
		/// no case for group, so this field is never written, and LoadFromFile drops the value it
		/// reads for the group tab.
		/// </summary>
		public LockType eqin1;
		public LockType eqin2;
		public LockType xover;
		public LockType eqout1;
		public LockType eqout2;
		public LockType delayin;
		public LockType gainin;
		public LockType delayout;
		public LockType gainout;
		public LockType limiter;
		public LockType multilim;
		public LockType compressor;
		public LockType eqdyn;
		public LockType firout;
		public LockType firin;
		public LockType mixer;
		public LockType group;
		public LockType vbass;
		public LockType nmasking;
		public LockType iir;
		public LockType anc;
		public LockType phaseinv;
		public LockType audio3D;
		public LockType speakerblock;
		public LockType delayoverlay;
		public LockType gainoverlay;
		public LockType perceptin;
		public LockType perceptout;

		/// <summary>
		/// Unlocked is also the value SaveInFile writes for any tab it has no case for.
		/// </summary>
		public LockBlocks()
		{
			eqin1 = LockType.Unlocked;
			eqin2 = LockType.Unlocked;
			xover = LockType.Unlocked;
			eqout1 = LockType.Unlocked;
			eqout2 = LockType.Unlocked;
			delayin = LockType.Unlocked;
			gainin = LockType.Unlocked;
			delayout = LockType.Unlocked;
			gainout = LockType.Unlocked;
			limiter = LockType.Unlocked;
			multilim = LockType.Unlocked;
			compressor = LockType.Unlocked;
			eqdyn = LockType.Unlocked;
			firout = LockType.Unlocked;
			firin = LockType.Unlocked;
			mixer = LockType.Unlocked;
			group = LockType.Unlocked;
			vbass = LockType.Unlocked;
			nmasking = LockType.Unlocked;
			iir = LockType.Unlocked; 
			anc = LockType.Unlocked; 
			phaseinv = LockType.Unlocked;
			audio3D = LockType.Unlocked;
			speakerblock = LockType.Unlocked;
			delayoverlay = LockType.Unlocked;
			gainoverlay = LockType.Unlocked;
			perceptin = LockType.Unlocked;
			perceptout = LockType.Unlocked;
		}

		/// <summary>
		/// Copies every tab lock from src, one field at a time. A null src throws
		/// NullReferenceException on the first read. A field added to the class must also be added
		/// here, or a copy keeps the destination's old value for it.
		/// </summary>
		public void CopyFrom(LockBlocks src)
		{
			eqin1 = src.eqin1;
			eqin2 = src.eqin2;
			xover = src.xover;
			eqout1 = src.eqout1;
			eqout2 = src.eqout2;
			delayin = src.delayin;
			gainin = src.gainin;
			delayout = src.delayout;
			gainout = src.gainout;
			limiter = src.limiter;
			multilim = src.multilim;
			compressor = src.compressor;
			eqdyn = src.eqdyn;
			firout = src.firout;
			firin = src.firin;
			mixer = src.mixer;
			group = src.group;
			vbass = src.vbass;
			nmasking = src.nmasking;
			iir = src.iir;
			anc = src.anc;
			phaseinv = src.phaseinv;
			audio3D = src.audio3D;
			speakerblock = src.speakerblock;
			delayoverlay = src.delayoverlay;
			gainoverlay = src.gainoverlay;
			perceptin = src.perceptin;
			perceptout = src.perceptout;
		}

		/// <summary>
		/// Writes exactly one int for the given tab, so each call moves the stream forward four
		/// bytes. A tab with no case, such as group, USER, EXIT, LICENCE or HELP, writes the
		/// initial Unlocked value. This keeps the entry count in step with LoadFromFile, which
		/// always reads one int.
		/// </summary>
		public void SaveInFile(System.IO.BinaryWriter bw, ApplicationTab tab)
		{
			LockType Block = LockType.Unlocked;
			switch ( tab )
			{
				case ApplicationTab.eqin1: Block = this.eqin1; break;
				case ApplicationTab.eqin2:Block =   this.eqin2; break;
				case ApplicationTab.xover: Block = this.xover; break;
				case ApplicationTab.eqout1: Block = this.eqout1; break;
				case ApplicationTab.eqout2: Block = this.eqout2; break;
				case ApplicationTab.delayin: Block = this.delayin; break;
				case ApplicationTab.gainin: Block = this.gainin; break;
				case ApplicationTab.delayout: Block = this.delayout; break;
				case ApplicationTab.gainout: Block = this.gainout; break;
				case ApplicationTab.phaseinv: Block = this.phaseinv; break;
				case ApplicationTab.limiter: Block = this.limiter; break;
				case ApplicationTab.multilim: Block = this.multilim; break;
				case ApplicationTab.compressor: Block = this.compressor; break;
				case ApplicationTab.eqdyn: Block = this.eqdyn; break;
				case ApplicationTab.firin: Block = this.firin; break;
				case ApplicationTab.firout: Block = this.firout; break;
				case ApplicationTab.perceptin: Block = this.perceptin; break;
				case ApplicationTab.perceptout: Block = this.perceptout; break;
				case ApplicationTab.mixer: Block = this.mixer; break;
				case ApplicationTab.vbass: Block = this.vbass; break;
				case ApplicationTab.nmasking: Block = this.nmasking; break;
				case ApplicationTab.iir: Block = this.iir; break;
				case ApplicationTab.anc: Block = this.anc; break;
				case ApplicationTab.audio3D: Block = this.audio3D; break;
				// The speaker tab maps to the speakerblock field; this is the only case where the
				// tab name and the field name differ.
				case ApplicationTab.speaker: Block = this.speakerblock; break;
				case ApplicationTab.delayoverlay: Block = this.delayoverlay; break;
				case ApplicationTab.gainoverlay  : Block = this.gainoverlay; break;
			}
			// BinaryWriter stores the int as four little-endian bytes.
			bw.Write((int)Block);
		}

		/// <summary>
		/// Reads one int before checking the tab, so the stream moves forward four bytes even for
		/// tabs that store nothing here. Calls must use the same tab sequence as the save, because
		/// entries carry no marker. At the end of the stream, ReadInt32 throws
		/// EndOfStreamException.
		/// </summary>
		public void LoadFromFile(System.IO.BinaryReader br, ApplicationTab tab)
		{
			// The raw int is cast with no range check.
			LockType Block = (LockType)br.ReadInt32();
			switch ( tab )
			{
				case ApplicationTab.eqin1: this.eqin1 = Block; break;
				case ApplicationTab.eqin2: this.eqin2 = Block; break;
				case ApplicationTab.xover: this.xover = Block; break;
				case ApplicationTab.eqout1: this.eqout1 = Block; break;
				case ApplicationTab.eqout2: this.eqout2 = Block; break;
				case ApplicationTab.delayin: this.delayin = Block; break;
				case ApplicationTab.gainin: this.gainin = Block; break;
				case ApplicationTab.delayout: this.delayout = Block; break;
				case ApplicationTab.gainout: this.gainout = Block; break;
				case ApplicationTab.phaseinv: this.phaseinv = Block; break;
				case ApplicationTab.limiter: this.limiter = Block; break;
				case ApplicationTab.multilim: this.multilim = Block; break;
				case ApplicationTab.compressor: this.compressor = Block; break;
				case ApplicationTab.eqdyn: this.eqdyn = Block; break;
				case ApplicationTab.firin: this.firin = Block; break;
				case ApplicationTab.firout: this.firout = Block; break;
				case ApplicationTab.perceptin: this.perceptin = Block; break;
				case ApplicationTab.perceptout: this.perceptout = Block; break;
				case ApplicationTab.mixer: this.mixer = Block; break;
				case ApplicationTab.vbass: this.vbass = Block; break;
				case ApplicationTab.nmasking: this.nmasking = Block; break;
				case ApplicationTab.iir: this.iir = Block; break;
				case ApplicationTab.anc: this.anc = Block; break;
				case ApplicationTab.audio3D: this.audio3D = Block; break;
				case ApplicationTab.speaker: this.speakerblock = Block; break;
				case ApplicationTab.delayoverlay: this.delayoverlay = Block; break;
				case ApplicationTab.gainoverlay: this.gainoverlay = Block; break;
				// These tabs hold no lock. The value already read is dropped, and any other tab
				// not listed likewise changes nothing.
				case ApplicationTab.group: break;
                case ApplicationTab.USER:  break;
				case ApplicationTab.EXIT:  break;
				case ApplicationTab.LICENCE:  break;
                case ApplicationTab.HELP: break;
            }
		}
	}

	/// <summary>
	/// Lock mode for features
	/// </summary>
	public class LockFeatures
	{
        /// <summary>
        /// One LockType per feature, 28 in all, each set to Unlocked by the constructor. Their
        /// declaration order is not the order on disk; SaveInFile fixes that order.
        /// </summary>
        public LockType updateFW; 
		public LockType pinEnable;
		public LockType limiterHW;
		public LockType samplerateChange;
		public LockType mixerConnection;
		public LockType xoInConnection;
        public LockType xoOutConnection;
        public LockType splitOutConnection;
        public LockType loadSavePreset; 
        public LockType saveFileSetup;
        public LockType finalizeDSP;
		public LockType factoryRestore;
		public LockType muteCh;
		public LockType changeLive;
		public LockType ampliConfig;
		public LockType bypassLocked;
		public LockType sourcesMan_create;
		public LockType sourcesMan_pinassign;
		public LockType speakerBlock_manager;
		public LockType speakerBlock_loadpreset;
		public LockType speakerBlock_overlay;
		public LockType gpioConfig;
		public LockType inCodec;
		public LockType outCodec;
		public LockType streaming;
		public LockType changeIP;
		public LockType zoneManager;
		public LockType app_connection;

		/// <summary>
		/// A field whose entry is gated off by the file's revision in LoadFromFile keeps its
		/// current value. On a fresh instance, that value is the Unlocked set here.
		/// </summary>
		public LockFeatures()
		{
            updateFW = LockType.Unlocked;
			pinEnable = LockType.Unlocked;
			limiterHW = LockType.Unlocked;
			samplerateChange = LockType.Unlocked;
			mixerConnection = LockType.Unlocked;
			xoInConnection = LockType.Unlocked;
			xoOutConnection = LockType.Unlocked;
			splitOutConnection = LockType.Unlocked;
			loadSavePreset = LockType.Unlocked;
            saveFileSetup = LockType.Unlocked;
            finalizeDSP = LockType.Unlocked;
            factoryRestore = LockType.Unlocked;
            muteCh = LockType.Unlocked;
            changeLive = LockType.Unlocked;
            ampliConfig = LockType.Unlocked;
			bypassLocked = LockType.Unlocked;
			sourcesMan_create = LockType.Unlocked;
			sourcesMan_pinassign = LockType.Unlocked;
			speakerBlock_loadpreset = LockType.Unlocked;
			speakerBlock_manager = LockType.Unlocked;
			speakerBlock_overlay = LockType.Unlocked;
			gpioConfig = LockType.Unlocked;
			inCodec = LockType.Unlocked;
			outCodec = LockType.Unlocked;
			streaming = LockType.Unlocked;
			changeIP = LockType.Unlocked;
			zoneManager = LockType.Unlocked;
			app_connection = LockType.Unlocked;
		}

		/// <summary>
		/// Assigns all 28 feature locks from src. The assignment order differs from the declaration
		/// order but covers the same fields.
		/// </summary>
		public void CopyFrom(LockFeatures src)
		{
            updateFW = src.updateFW;
			pinEnable = src.pinEnable;
			limiterHW = src.limiterHW;
			samplerateChange = src.samplerateChange;
			mixerConnection  = src.mixerConnection;
			xoInConnection = src.xoInConnection;			
            xoOutConnection = src.xoOutConnection;
            splitOutConnection = src.splitOutConnection;
            loadSavePreset = src.loadSavePreset;
            saveFileSetup = src.saveFileSetup;
            finalizeDSP = src.finalizeDSP;
            factoryRestore = src.factoryRestore;
            muteCh = src.muteCh;
            changeLive = src.changeLive;
            ampliConfig = src.ampliConfig;
			bypassLocked = src.bypassLocked;
			sourcesMan_create = src.sourcesMan_create;
			sourcesMan_pinassign = src.sourcesMan_pinassign;
			speakerBlock_overlay = src.speakerBlock_overlay;
			speakerBlock_manager = src.speakerBlock_manager;
			speakerBlock_loadpreset = src.speakerBlock_loadpreset;
			gpioConfig = src.gpioConfig;
			inCodec = src.inCodec;
			outCodec = src.outCodec;
			streaming = src.streaming;
			changeIP = src.changeIP;
			zoneManager = src.zoneManager;
			app_connection = src.app_connection;
		}

		/// <summary>
		/// Checks the 28 locks in a fixed order and stops at the first mismatch. It appends
		/// "LockFeatures: " plus what GetMemberName returns for that field, then returns false. For
		/// example, if only muteCh and streaming differ, only muteCh is reported, because it is
		/// checked first. When every lock matches, errstr is left untouched and true is returned.
		/// Text is appended rather than replaced, so a caller can collect messages from several
		/// comparisons.
		/// </summary>
		public bool DataCompare(LockFeatures src, ref string errstr)
		{
            if (updateFW != src.updateFW)
            {
                errstr += "LockFeatures: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => updateFW);
                return false;
            }
			if (pinEnable != src.pinEnable)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => pinEnable);
				return false;
			}
			if (limiterHW != src.limiterHW)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => limiterHW);
				return false;
			}
			if (samplerateChange != src.samplerateChange)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => samplerateChange);
				return false;
			}
			if (mixerConnection != src.mixerConnection)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => mixerConnection);
				return false;
			}
			if (xoInConnection != src.xoInConnection)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => xoInConnection);
				return false;
			}
			if (xoOutConnection != src.xoOutConnection)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => xoOutConnection);
				return false;
			}
			if (splitOutConnection != src.splitOutConnection)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => splitOutConnection);
				return false;
			}
			if (loadSavePreset != src.loadSavePreset)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => loadSavePreset);
				return false;
			}
			if (saveFileSetup != src.saveFileSetup)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => saveFileSetup);
				return false;
			}
			if (finalizeDSP != src.finalizeDSP)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => finalizeDSP);
				return false;
			}
			if (factoryRestore != src.factoryRestore)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => factoryRestore);
				return false;
			}
			if (muteCh != src.muteCh)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => muteCh);
				return false;
			}
			if (changeLive != src.changeLive)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => changeLive);
				return false;
			}
			if (ampliConfig != src.ampliConfig)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => ampliConfig);
				return false;
			}
			if (bypassLocked != src.bypassLocked)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => bypassLocked);
				return false;
			}
			if (sourcesMan_create != src.sourcesMan_create)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => sourcesMan_create);
				return false;
			}
			if (sourcesMan_pinassign != src.sourcesMan_pinassign)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => sourcesMan_pinassign);
				return false;
			}
			if (speakerBlock_overlay != src.speakerBlock_overlay)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => speakerBlock_overlay);
				return false;
			}
			if (speakerBlock_manager != src.speakerBlock_manager)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => speakerBlock_manager);
				return false;
			}
			if (speakerBlock_loadpreset != src.speakerBlock_loadpreset)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => speakerBlock_loadpreset);
				return false;
			}
			if (gpioConfig != src.gpioConfig)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => gpioConfig);
				return false;
			}
			if (inCodec != src.inCodec)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => inCodec);
				return false;
			}
			if (outCodec != src.outCodec)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => outCodec);
				return false;
			}
			if (streaming != src.streaming)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => streaming);
				return false;
			}
			if (changeIP != src.changeIP)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => changeIP);
				return false;
			}
			if (zoneManager != src.zoneManager)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => zoneManager);
				return false;
			}
			if (app_connection != src.app_connection)
			{
				errstr += "LockFeatures: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName<LockType>(() => app_connection);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes all 28 locks unconditionally, four bytes each (112 bytes), in the order
		/// LoadFromFile reads them. manid is not used here, so changeIP is always written, even
		/// though loading checks the manufacturer for it.
		/// </summary>
		public void SaveInFile(System.IO.BinaryWriter bw, int manid)
		{
			// The first nine entries have no revision gate and are always read back.
			bw.Write((int)this.muteCh);
			bw.Write((int)this.saveFileSetup);
			bw.Write((int)this.pinEnable);
			bw.Write((int)this.loadSavePreset);
			bw.Write((int)this.changeLive);
			bw.Write((int)this.finalizeDSP);
			bw.Write((int)this.updateFW);
			bw.Write((int)this.factoryRestore);
			bw.Write((int)this.limiterHW);
			// From here on, LoadFromFile reads each entry only once the file's revision reaches
			// the marker noted beside it. A new lock therefore has to be appended after the last
			// entry, both here and in the load.
			bw.Write((int)this.samplerateChange);//WIZARDIDENTIFICATION
			bw.Write((int)this.mixerConnection);//WIZARDIDENTIFICATION
			bw.Write((int)this.xoOutConnection);//WIZARDIDENTIFICATION
			bw.Write((int)this.ampliConfig);//AMPLICONFIGURATION
			bw.Write((int)this.bypassLocked);//LOCKBYPASSMENU
			bw.Write((int)this.xoInConnection);//MIXOVER
			bw.Write((int)this.sourcesMan_create);
			bw.Write((int)this.sourcesMan_pinassign);
			bw.Write((int)this.speakerBlock_manager);//SPEAKERBLOCK
			bw.Write((int)this.splitOutConnection);//MATRIX_MOD
			bw.Write((int)this.gpioConfig);//GPIO_CONFIG
			bw.Write((int)this.inCodec);//CODECLOCK
			bw.Write((int)this.outCodec);//CODECLOCK
			bw.Write((int)this.streaming);//LOCKSTREAMING
			bw.Write((int)this.changeIP);//LOCKCHANGEIP_andZONELABEL
			bw.Write((int)this.speakerBlock_overlay);//NEWSPEAKERPRESET_MANAGER
			bw.Write((int)this.speakerBlock_loadpreset);//NEWSPEAKERPRESET_MANAGER
			bw.Write((int)this.zoneManager);//NEWSPEAKERPRESET_MANAGER
			bw.Write((int)this.app_connection);//LOCK_APPCONNECTION
		}

		/// <summary>
		/// Reads the locks in SaveInFile's order and gates each later group on rev, so files from
		/// older revisions, which lack those entries, still parse. The reads stay aligned only if
		/// the RevChange values tested here do not decrease from one gate to the next.
		/// </summary>
		public void LoadFromFile(System.IO.BinaryReader br, int rev,int manid)
		{
			this.muteCh = (LockType)br.ReadInt32();
			this.saveFileSetup = (LockType)br.ReadInt32();
			this.pinEnable = (LockType)br.ReadInt32();
			this.loadSavePreset = (LockType)br.ReadInt32();
			this.changeLive = (LockType)br.ReadInt32();
			this.finalizeDSP = (LockType)br.ReadInt32();
			this.updateFW = (LockType)br.ReadInt32();
			this.factoryRestore = (LockType)br.ReadInt32();
			this.limiterHW = (LockType)br.ReadInt32();

			// These three entries arrived together and are read as one block, in the saved order:
			// samplerateChange, mixerConnection, xoOutConnection. With a lower rev, the next int
			// read after limiterHW belongs to a later gate.
			if ( rev >= (int)RevChange.WIZARDIDENTIFICATION )
			{
				this.samplerateChange = (LockType)br.ReadInt32();
				this.mixerConnection = (LockType)br.ReadInt32();
				this.xoOutConnection = (LockType)br.ReadInt32();
			}

			if ( rev >= (int)RevChange.AMPLICONFIGURATION )
			{
				this.ampliConfig = (LockType)br.ReadInt32();
			}

			if ( rev >= (int)RevChange.LOCKBYPASSMENU )
			{
				this.bypassLocked = (LockType)br.ReadInt32();
			}
			if ( rev >= (int)RevChange.MIXOVER )
			{
				this.xoInConnection = (LockType)br.ReadInt32();
			}

			// The two source-manager locks have separate gates. A file whose rev lies between
			// phase1 and phase2 holds only sourcesMan_create.
			if ( rev >= (int)RevChange.LOCKSOURCEMAN_phase1 )
			{
				this.sourcesMan_create = (LockType)br.ReadInt32();
			}
			if ( rev >= (int)RevChange.LOCKSOURCEMAN_phase2 )
			{
				this.sourcesMan_pinassign = (LockType)br.ReadInt32();
			}

			if ( rev >= (int)RevChange.SPEAKERBLOCK )
			{
				this.speakerBlock_manager = (LockType)br.ReadInt32();
			}

			if ( rev >= (int)RevChange.MATRIX_MOD )
			{
				this.splitOutConnection = (LockType)br.ReadInt32();
			}

			if ( rev >= (int)RevChange.GPIO_CONFIG )
			{
				this.gpioConfig = (LockType)br.ReadInt32();
			}

			// Both codec locks share one gate, inCodec first.
			if ( rev >= (int)RevChange.CODECLOCK )
			{
				this.inCodec = (LockType)br.ReadInt32();
				this.outCodec = (LockType)br.ReadInt32();
			}

			if ( rev >= (int)RevChange.LOCKSTREAMING )
			{
				this.streaming = (LockType)br.ReadInt32();
			}

			// changeIP has two conditions: this revision gate, then a test on the manufacturer id.
			if ( rev >= (int)RevChange.LOCKCHANGEIP_andZONELABEL )
			{
				// Masking with 0xFF00 keeps bits 8 to 15 of manid; for example, 0x1234 becomes
				// 0x1200. The condition reduces to: that masked value differs from MANID.SOLNEREX,
				// or rev is at least NEWSPEAKERPRESET_MANAGER. For a matching manid with rev below
				// NEWSPEAKERPRESET_MANAGER, no int is consumed and changeIP keeps its earlier
				// value. Any other manid reads changeIP once LOCKCHANGEIP_andZONELABEL is reached.
				if ((((manid & 0xFF00) != MANID.SOLNEREX) == true) ||
					((((manid & 0xFF00) != MANID.SOLNEREX) == false) && (rev >= (int)RevChange.NEWSPEAKERPRESET_MANAGER)))
				{
					this.changeIP = (LockType)br.ReadInt32();
				}
			}

			// Three entries share this gate and are read in their saved order: overlay, load
			// preset, zone manager.
			if ( rev >= (int)RevChange.NEWSPEAKERPRESET_MANAGER )
			{
				this.speakerBlock_overlay = (LockType)br.ReadInt32();
				this.speakerBlock_loadpreset = (LockType)br.ReadInt32();
				this.zoneManager = (LockType)br.ReadInt32();

			}

			// This is the last entry in the stream; it pairs with the final write in SaveInFile.
			if ( rev >= (int)RevChange.LOCK_APPCONNECTION )
			{
				this.app_connection = (LockType)br.ReadInt32();
				
			}
		}
	}

}
