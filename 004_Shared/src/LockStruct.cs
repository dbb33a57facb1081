using CommonDefLibrary;


namespace Shared
{
	public class LockStruct
	{
		public LockBlocks blocks;
		public LockFeatures features;
		public LockStruct()
		{
			blocks = new LockBlocks();
			features = new LockFeatures();
		}
		public void CopyFrom(LockStruct src)
		{
			blocks.CopyFrom(src.blocks);
			features.CopyFrom(src.features);
		}
		public void Reset()
		{
			blocks = new LockBlocks();
			features = new LockFeatures();
		}
		public LockType GetBlockLock(ApplicationTab tab)
		{
			LockType out_lock = LockType.Unlocked;
			switch (tab)
			{
				case ApplicationTab.TAB_IN1: out_lock = blocks.eqin1; break;
				case ApplicationTab.TAB_IN2: out_lock = blocks.eqin2; break;
				case ApplicationTab.TAB_XOVER: out_lock = blocks.xover; break;
				case ApplicationTab.TAB_OUT1: out_lock = blocks.eqout1; break;
				case ApplicationTab.TAB_OUT2: out_lock = blocks.eqout2; break;
				case ApplicationTab.TAB_DELAYIN: out_lock = blocks.delayin; break;
				case ApplicationTab.TAB_GAININ: out_lock = blocks.gainin; break;
				case ApplicationTab.TAB_DELAYOUT: out_lock = blocks.delayout; break;
				case ApplicationTab.TAB_GAINOUT: out_lock = blocks.gainout; break;
				case ApplicationTab.TAB_LIMITER: out_lock = blocks.limiter; break;
				case ApplicationTab.TAB_LIMITER2: out_lock = blocks.multilim; break;
				case ApplicationTab.TAB_COMP: out_lock = blocks.compressor; break;
				case ApplicationTab.TAB_EQDYNAMIC: out_lock = blocks.eqdyn; break;
				case ApplicationTab.TAB_FIR_OUT: out_lock = blocks.firout; break;
				case ApplicationTab.TAB_FIR_IN: out_lock = blocks.firin; break;
				case ApplicationTab.TAB_PERCEPT_IN: out_lock = blocks.perceptin; break;
				case ApplicationTab.TAB_PERCEPT_OUT: out_lock = blocks.perceptout; break;
				case ApplicationTab.TAB_MIXER: out_lock = blocks.mixer; break;
				case ApplicationTab.TAB_VBASS: out_lock = blocks.vbass; break;
				case ApplicationTab.TAB_NMASKING: out_lock = blocks.nmasking; break;
				case ApplicationTab.TAB_IIR: out_lock = blocks.iir; break;
				case ApplicationTab.TAB_ANC: out_lock = blocks.anc; break;
				case ApplicationTab.TAB_PHASE_INVERT: out_lock = blocks.phaseinv; break;
				case ApplicationTab.TAB_3D: out_lock = blocks.audio3D; break;
				case ApplicationTab.TAB_OVERLAY_DELAY: out_lock = blocks.delayoverlay; break;
				case ApplicationTab.TAB_OVERLAY_GAIN: out_lock = blocks.gainoverlay; break;
				case ApplicationTab.TAB_SPEAKER_BLOCK: out_lock = blocks.speakerblock; break;
			}
			return out_lock;
		}
		public void SetBlockLock(ApplicationTab tab, LockType _lock)
		{
			switch (tab)
			{
				case ApplicationTab.TAB_IN1: blocks.eqin1 = _lock; break;
				case ApplicationTab.TAB_IN2: blocks.eqin2 = _lock; break;
				case ApplicationTab.TAB_XOVER: blocks.xover = _lock; break;
				case ApplicationTab.TAB_OUT1: blocks.eqout1 = _lock; break;
				case ApplicationTab.TAB_OUT2: blocks.eqout2 = _lock; break;
				case ApplicationTab.TAB_DELAYIN: blocks.delayin = _lock; break;
				case ApplicationTab.TAB_GAININ: blocks.gainin = _lock; break;
				case ApplicationTab.TAB_DELAYOUT: blocks.delayout = _lock; break;
				case ApplicationTab.TAB_GAINOUT: blocks.gainout = _lock; break;
				case ApplicationTab.TAB_LIMITER: blocks.limiter = _lock; break;
				case ApplicationTab.TAB_LIMITER2: blocks.multilim = _lock; break;
				case ApplicationTab.TAB_COMP: blocks.compressor = _lock; break;
				case ApplicationTab.TAB_EQDYNAMIC: blocks.eqdyn = _lock; break;
				case ApplicationTab.TAB_FIR_OUT: blocks.firout = _lock; break;
				case ApplicationTab.TAB_FIR_IN: blocks.firin = _lock; break;
				case ApplicationTab.TAB_PERCEPT_IN: blocks.perceptin = _lock; break;
				case ApplicationTab.TAB_PERCEPT_OUT: blocks.perceptout = _lock; break;
				case ApplicationTab.TAB_MIXER: blocks.mixer = _lock; break;
				case ApplicationTab.TAB_VBASS: blocks.vbass = _lock; break;
				case ApplicationTab.TAB_NMASKING: blocks.nmasking = _lock; break;
				case ApplicationTab.TAB_IIR: blocks.iir = _lock; break;
				case ApplicationTab.TAB_ANC: blocks.anc = _lock; break;
				case ApplicationTab.TAB_PHASE_INVERT: blocks.phaseinv = _lock; break;
				case ApplicationTab.TAB_3D: blocks.audio3D = _lock; break;
				case ApplicationTab.TAB_OVERLAY_DELAY: blocks.delayoverlay = _lock; break;
				case ApplicationTab.TAB_OVERLAY_GAIN: blocks.gainoverlay = _lock; break;
				case ApplicationTab.TAB_SPEAKER_BLOCK: blocks.speakerblock = _lock; break;
			}
		}
		public void SetFunctionLock(LockFunctionsList type, LockType _lock)
		{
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
				case LockFunctionsList.sourceMan_create: features.sourcesMan_create = _lock; break;
				case LockFunctionsList.sourceMan_pinassign: features.sourcesMan_pinassign = _lock; break;
				case LockFunctionsList.inCodec: features.inCodec = _lock; break;
				case LockFunctionsList.outCodec: features.outCodec = _lock; break;
				case LockFunctionsList.streaming: features.streaming = _lock; break;
				case LockFunctionsList.changeIP: features.changeIP = _lock; break;
				case LockFunctionsList.speakerblock_manager: features.speakerBlock_manager = _lock; break;
				case LockFunctionsList.speakerblock_overlay: features.speakerBlock_overlay = _lock; break;
				case LockFunctionsList.speakerblock_load: features.speakerBlock_loadpreset = _lock; break;
				case LockFunctionsList.zoneManager: features.zoneManager = _lock; break;
				case LockFunctionsList.app_connection: features.app_connection = _lock; break;
			}
		}

	}
}
