/*
 * Keeps a lock state for each processing block and for each feature, held as fields of one
 * LockBlocks and one LockFeatures instance. GetBlockLock and SetBlockLock map an ApplicationTab
 * value to its block field with matching switches, and SetFunctionLock maps a LockFunctionsList
 * value to its feature field the same way. CopyFrom fills the existing instances from another
 * LockStruct, while Reset discards them for fresh ones, so outside references to the old instances
 * stop tracking this object after Reset.
 */
using CommonDefLibrary;


namespace Shared
{
	public class LockStruct
	{
		/// <summary>
		/// Public and replaced by Reset, so a caller that kept this reference will hold a stale
		/// object after a Reset.
		/// </summary>
		public LockBlocks blocks;
		public LockFeatures features;
		public LockStruct()
		{
			blocks = new LockBlocks();
			features = new LockFeatures();
		}
		/// <summary>
		/// Delegates to the CopyFrom methods of the two parts instead of assigning src's
		/// references, so this object keeps its own instances and does not share them with src; a
		/// null src throws when src.blocks is read.
		/// </summary>
		public void CopyFrom(LockStruct src)
		{
			blocks.CopyFrom(src.blocks);
			features.CopyFrom(src.features);
		}
		/// <summary>
		/// New instances take whatever defaults the LockBlocks and LockFeatures constructors give;
		/// unlike CopyFrom this changes the references held in blocks and features.
		/// </summary>
		public void Reset()
		{
			blocks = new LockBlocks();
			features = new LockFeatures();
		}
		public LockType GetBlockLock(ApplicationTab tab)
		{
			// Starting value is what the method returns for any tab that has no case below, so
			// such a tab reads as Unlocked.
			LockType out_lock = LockType.Unlocked;
			// Cases mirror SetBlockLock, so a set followed by a get round-trips for any listed
			// tab: SetBlockLock(limiter, x) and then GetBlockLock(limiter) returns x.
			switch (tab)
			{
				case ApplicationTab.eqin1: out_lock = blocks.eqin1; break;
				case ApplicationTab.eqin2: out_lock = blocks.eqin2; break;
				case ApplicationTab.xover: out_lock = blocks.xover; break;
				case ApplicationTab.eqout1: out_lock = blocks.eqout1; break;
				case ApplicationTab.eqout2: out_lock = blocks.eqout2; break;
				case ApplicationTab.delayin: out_lock = blocks.delayin; break;
				case ApplicationTab.gainin: out_lock = blocks.gainin; break;
				case ApplicationTab.delayout: out_lock = blocks.delayout; break;
				case ApplicationTab.gainout: out_lock = blocks.gainout; break;
				case ApplicationTab.limiter: out_lock = blocks.limiter; break;
				case ApplicationTab.multilim: out_lock = blocks.multilim; break;
				case ApplicationTab.compressor: out_lock = blocks.compressor; break;
				case ApplicationTab.eqdyn: out_lock = blocks.eqdyn; break;
				case ApplicationTab.firout: out_lock = blocks.firout; break;
				case ApplicationTab.firin: out_lock = blocks.firin; break;
				case ApplicationTab.perceptin: out_lock = blocks.perceptin; break;
				case ApplicationTab.perceptout: out_lock = blocks.perceptout; break;
				case ApplicationTab.mixer: out_lock = blocks.mixer; break;
				case ApplicationTab.vbass: out_lock = blocks.vbass; break;
				case ApplicationTab.nmasking: out_lock = blocks.nmasking; break;
				case ApplicationTab.iir: out_lock = blocks.iir; break;
				case ApplicationTab.anc: out_lock = blocks.anc; break;
				case ApplicationTab.phaseinv: out_lock = blocks.phaseinv; break;
				case ApplicationTab.audio3D: out_lock = blocks.audio3D; break;
				case ApplicationTab.delayoverlay: out_lock = blocks.delayoverlay; break;
				case ApplicationTab.gainoverlay: out_lock = blocks.gainoverlay; break;
				// The speaker tab is stored in the field named speakerblock, not speaker.
				case ApplicationTab.speaker: out_lock = blocks.speakerblock; break;
			}
			return out_lock;
		}
		public void SetBlockLock(ApplicationTab tab, LockType _lock)
		{
			// Tabs with no case are ignored without an error, so a new tab needs a case here and
			// in GetBlockLock, or its lock is neither stored nor read back.
			switch (tab)
			{
				case ApplicationTab.eqin1: blocks.eqin1 = _lock; break;
				case ApplicationTab.eqin2: blocks.eqin2 = _lock; break;
				case ApplicationTab.xover: blocks.xover = _lock; break;
				case ApplicationTab.eqout1: blocks.eqout1 = _lock; break;
				case ApplicationTab.eqout2: blocks.eqout2 = _lock; break;
				case ApplicationTab.delayin: blocks.delayin = _lock; break;
				case ApplicationTab.gainin: blocks.gainin = _lock; break;
				case ApplicationTab.delayout: blocks.delayout = _lock; break;
				case ApplicationTab.gainout: blocks.gainout = _lock; break;
				case ApplicationTab.limiter: blocks.limiter = _lock; break;
				case ApplicationTab.multilim: blocks.multilim = _lock; break;
				case ApplicationTab.compressor: blocks.compressor = _lock; break;
				case ApplicationTab.eqdyn: blocks.eqdyn = _lock; break;
				case ApplicationTab.firout: blocks.firout = _lock; break;
				case ApplicationTab.firin: blocks.firin = _lock; break;
				case ApplicationTab.perceptin: blocks.perceptin = _lock; break;
				case ApplicationTab.perceptout: blocks.perceptout = _lock; break;
				case ApplicationTab.mixer: blocks.mixer = _lock; break;
				case ApplicationTab.vbass: blocks.vbass = _lock; break;
				case ApplicationTab.nmasking: blocks.nmasking = _lock; break;
				case ApplicationTab.iir: blocks.iir = _lock; break;
				case ApplicationTab.anc: blocks.anc = _lock; break;
				case ApplicationTab.phaseinv: blocks.phaseinv = _lock; break;
				case ApplicationTab.audio3D: blocks.audio3D = _lock; break;
				case ApplicationTab.delayoverlay: blocks.delayoverlay = _lock; break;
				case ApplicationTab.gainoverlay: blocks.gainoverlay = _lock; break;
				// Same mapping as in GetBlockLock: the speaker tab writes the speakerblock field.
				case ApplicationTab.speaker: blocks.speakerblock = _lock; break;
			}
		}
		public void SetFunctionLock(LockFunctionsList type, LockType _lock)
		{
			// Values with no case are ignored without an error, so the call changes nothing for
			// them.
			switch (type)
			{
				case LockFunctionsList.muteCh: features.muteCh = _lock; break;
				case LockFunctionsList.pinEnable: features.pinEnable = _lock; break;
				case LockFunctionsList.mixerConnection: features.mixerConnection = _lock; break;
				case LockFunctionsList.xoInConnection: features.xoInConnection = _lock; break;
				case LockFunctionsList.xoOutConnection: features.xoOutConnection = _lock; break;
				case LockFunctionsList.splitOutConnection: features.splitOutConnection = _lock; break;
				case LockFunctionsList.updateFW: features.updateFW = _lock; break;
				case LockFunctionsList.factoryRestore: features.factoryRestore = _lock; break;
				case LockFunctionsList.finalizeDSP: features.finalizeDSP = _lock; break;
				case LockFunctionsList.limiterHW: features.limiterHW = _lock; break;
				case LockFunctionsList.samplerateChange: features.samplerateChange = _lock; break;
				case LockFunctionsList.changeLive: features.changeLive = _lock; break;
				case LockFunctionsList.loadSavePreset: features.loadSavePreset = _lock; break;
				case LockFunctionsList.saveFileSetup: features.saveFileSetup = _lock; break;
				case LockFunctionsList.ampliConfig: features.ampliConfig = _lock; break;
				case LockFunctionsList.gpioConfig: features.gpioConfig = _lock; break;
				case LockFunctionsList.bypassLocked: features.bypassLocked = _lock; break;
				// The enum names use sourceMan while the fields use sourcesMan; both sourceMan
				// cases follow this mapping.
				case LockFunctionsList.sourceMan_create: features.sourcesMan_create = _lock; break;
				case LockFunctionsList.sourceMan_pinassign: features.sourcesMan_pinassign = _lock; break;
				case LockFunctionsList.inCodec: features.inCodec = _lock; break;
				case LockFunctionsList.outCodec: features.outCodec = _lock; break;
				case LockFunctionsList.streaming: features.streaming = _lock; break;
				case LockFunctionsList.changeIP: features.changeIP = _lock; break;
				// The speakerblock enum values write speakerBlock fields, and speakerblock_load
				// writes speakerBlock_loadpreset.
				case LockFunctionsList.speakerblock_manager: features.speakerBlock_manager = _lock; break;
				case LockFunctionsList.speakerblock_overlay: features.speakerBlock_overlay = _lock; break;
				case LockFunctionsList.speakerblock_load: features.speakerBlock_loadpreset = _lock; break;
				case LockFunctionsList.zoneManager: features.zoneManager = _lock; break;
				case LockFunctionsList.app_connection: features.app_connection = _lock; break;
			}
		}

	}
}
