/*
 * Values the state machines name and no table of the tree holds, valued from their use: selector
 * positions and defaults of the hardware-preset scan (GetInitInfo), board codes compared with the
 * board info, auxiliary pin kinds written to it (SetAmpliConfig), multi-firmware slots
 * (SwitchFirmware) and the direction of a gain/delay block (SyncPcDev).
 */
namespace veltaVik.DataManager.StateMachine
{
    // positions of ExternalHWControl.num_pos/curr_pos the hardware-preset scan walks
    public enum HWSEL { MDMT_RX_LSB = 0, SPEAKERS = 1, BALANCE = 2, NUM_SEL = 8 }
    public enum DefValue_HWPreset { MDMT_MODE = 0 }
    public enum SpeakerType { SOLNEREX_EIGHTPOINTONE = 0 }
    public enum MemoryIndex { ASTERISK = 0 }

    public enum FIRGroup { Normal = 0 }
    // a custom FIR this long or longer whose first taps are 1, 0 is the neutral one
    public enum ConstValueFIR { NORM_MIN_SAMPLES = 2 }
    // board info: clock 1 = 96 kHz, core version 1 = 32 bit
    public enum Clock { CLK_96K = 1 }
    public static class Versions { public const byte CORE_32_BIT = 1; }
    public enum eBoardFamily { QSPS_I16 = 1, PSP_I16 = 2 }

    // LoadParams column ids: 1 copies only the mixer values
    public enum MixerCSVColHeaders { Gain__dB = 1 }
    public enum DelayCSVColHeaders { Delay__ms = 1 }
    // first line of the mixer/crossover map read
    public enum MixerMapState { normal = 0 }

    public enum AUXADType { AUXAD_VOLT = 1, AUXAD_CURR, AUXAD_TEMP }
    public enum AUXINType
    {
        AUXIN_CLIP = 1, AUXIN_CLIP_ACTIVELOW, AUXIN_PROT, AUXIN_PROT_ACTIVELOW,
        AUXIN_OCURR, AUXIN_OCURR_ACTIVELOW, AUXIN_OTEMP, AUXIN_OTEMP_ACTIVELOW
    }
    public enum AUXOUTType
    {
        AUXOUT_EN = 1, AUXOUT_EN_ACTIVELOW, AUXOUT_SLEEP, AUXOUT_SLEEP_ACTIVELOW, AUXOUT_PMUTE, AUXOUT_PMUTE_ACTIVELOW
    }
    public enum AmpliMode { MultiBridge = 2 }

    // multi-firmware slots: the first is the demo firmware, the second the sound one
    public enum FW_TYPE { MULF_FW_DEMO = 0, MULF_FW_SOUND = 1 }

    public enum FilterDirection { FILTER_INPUT = 0, FILTER_OUTPUT = 1 }
}
