namespace CommonDefLibrary
{
    /// <summary>
    /// Description of ErrorLog
    /// </summary>
    public enum ErrorLog : int
    {
        SUCCESS = 0x00,
        GENERICCOM = 0x01,
        CHECKSUM = 0x02,
        ACKERROR = 0x03,
        ACKTIMEOUT = 0x04,
        ACKOVERLOAD = 0x05,
        ACKUNKNOWN = 0x06,
        MSGLEN = 0x07,
        SENDERADDR = 0x08,
        RCVDADDR = 0x09,
        NULLPOINTER = 0x0A,
        MSGINVALID = 0x0B,
        SYNCHFAILED = 0x0C,
        DSPOFFLINE = 0x0D,
        COM = 0x0E,
        INVALIDDATA = 0x0F,
        BLANKDSP = 0x10,
        INTERRUPTEDBYTHEUSER = 0x11,
        DSPPAUSE = 0x12,
        DSPDISCONNECTED = 0x13,
        DSPNOTSUPPORTED = 0x14,//it is used when the checksum test fails or a message is anormal
        UPDATEFW_FAILED = 0x15,//multiple issues during the update fw
        DSPONRESCUEMODE = 0x16,
        SENDPKG_FAILED = 0x17,
        FIRCUSTOM_NOTAPS = 0x18,
        GETPARAMS_CHMISMATCH = 0x19,
        DSPINVALIDDATA = 0x1A,
        THEREISANOTHERONE = 0x1B,
        WRONGSENDER = 0x1C,
        IDXPCKGINCONSISTENT = 0x1D,
        GROUPLISTFULL = 0x1E,
        GROUPALREADYSEL = 0x1F,
        OPCODENOTIMPLEMENTED = 0x20,
        NOMSG = 0x21,
        RESCUEMODERROR = 0x22,
        IPALREDYEXIST = 0x23,
        INVALIDHEADER = 0x24,
        INVALIDLEN = 0x25,
        MANUFACTURERID = 0x26,
        CHANGEIPFAILED = 0x27,
        RECONNECTFAILED = 0x28,

        IDENT_LOWLEVEL = 0x29,//41
        IDENT_NOISYENV = 0x2A,
        IDENT_INVALIDIR_MONO = 0x2B,
        IDENT_INVALIDIR_LEFT = 0x2C,
        IDENT_INVALIDIR_RIGHT = 0x2D,
        IDENT_NOMIC = 0x2E,

        LOADINGFILE = 0x2F,
        FILENOTFOUND = 0x30,

        IDENT_WARNINGIR_MONO = 0x31,
        IDENT_WARNINGIR_LEFT = 0x32,
        IDENT_WARNINGIR_RIGHT = 0x33,
        IDENT_INVALIDIR_SUB = 0x34,
        IDENT_WARNINGIR_SUB = 0x35,

        ACKWARNINGSTREAM = 0x36,
        ACKERROR_ASYNC = 0x37,

        SERVERERROR = 0x38,
        INVALIDSN = 0x39,

        DSPSTANDBY = 0x3A, //58
        PRESETwLIVE = 0x3B,
        PRESETDEFAULT = 0x3C,//60
        FACTORYPRESET_NOTPRESENT = 0x3D,
        LIVEMEM_NOTPRESENT = 0x3E,

        BLUETOOTHMODELMISMATCH = 0x3F, //63
        SAVINGFILE = 0x40,//64
        STATEMACHINE_OPCODERROR = 0x41, //65
        MSGNOTQUEUED = 0x42, //66
        STATEMACHINE_TIMEOUT = 0x43, //67
        ACKBUSY = 0x44, //68
        OPENFILE_NUMCHMAX = 0x45, //69
        OPENFILE_VERSION = 0x46, //70
        OPENFILE_HEADER = 0x47, //71
        OPENFILE_UNMANEXCEPTION = 0x48, //72
        OPENFILE_LOADDATA = 0x49, //73
        OPENFILE_FWTYPE = 0x4A, //74
        OPENFILE_CHECKSUM = 0x4B, //75
        STATEMACHINEBUSY = 0x4C, //76
        NEEDTCPRESTART = 0x4D,//77
        MSGLEN_TOOLONG = 0x4E, //78
        UPDATEFW_NEEDCHANGEFW = 0x4F, //79
        UPDATEFW_NEEDRESET = 0x50, //80
        GETPARAMS_LVMISMATCH = 0x51, //81
        GETPARAMS_ISEQCUSTOM = 0x52,//82
        NEEDTOLOCKFIR = 0x53,//83
        INVALIDMODEL = 0x54,  //84
        FIRCUSTOM_NEEDNEXTPKG = 0x55, //85
        NODATA = 0x56, //86
        UPDATEFW_NEEDCONF = 0x57, //87
        GETPARAMS_IDXMISMATCH = 0x58, //88
        GETPARAMS_LENMISMATCH = 0x59, //89
        ACKNULL = 0x5A, //90
        ACKMEMLOCKED = 0x5B,
        OPENFILE_MANID = 0x5C,
        PROTECTED = 0x5D,

        ERROR = -1,

        //other error definitions
        UPDFW_HEADER = 0x1100, //4352
        //thread errors
        WAITOBJ_TIMEOUT = 0x102, //258
        WAITOBJ_ABANDONED = 0x80, //128
        WAITOBJ_FAILED = -1, //0xFFFFFFFF

        //identification error
        IDENT_PERCEPT_TIMEOUT = 0x401,//1025
        IDENT_PERCEPT_LOADLIBRARY = 0x402,//1026
        IDENT_PERCEPT_GETPROCCADDR = 0x403,//1027
        IDENT_PERCEPT_NUTSLIBRARY = 0x404,//1028
        IDENT_STATE_INCONSISTENT = 0x405, //1029
        IDENT_FILE_CREATE = 0x406, //1030
        IDENT_MISSING_DEVACK = 0x407, //1031

        //members the callers use that the list lacked
        SKIP = 0x5E,
        IDENT_IR_SP_OVER = 0x5F,
        IDENT_IR_MIC_OVER = 0x60,
        IDENT_IR_FALSE_POLARITY = 0x61,
        INDENT_PLANT_INDUCTANCE_NEGATIVE = 0x62,
        INDENT_PLANT_IMPEDENCE_NEGATIVE = 0x63,
        AppErr_OldHWPresetVer = 0x64,
        SN_WARNING = 0x65
    };

    /// <summary>
    /// Description of FWType
    /// </summary>
    public enum FWType : int
    {
        NOTDEF = 0xffff, //<! used when the firmware type is not yet defined
        Unknown = -99, //<! used during the identification
        NoProc = -2, //<! PC without uC and DSP
        Bootloader = -1, //<! Bootloader running on the uC
        NOS = 0, //<! Normal Operational State
        NMA = 1, //<! NMA loaded on FLASH
        ANC = 2, //<! ANC Loads on FLASH
        BTAudio = 3, //<! BT FW
        Audio3D = 4, //<! Audio3D
        Arch = 5, //<! ARCHIMEDE
        SOLNEREX_Spk = 6, //<! SOLNEREX
        SOLNEREX_Sub = 7, //<! SOLNEREX SUb
        SOLNEREX_Spk_Adv = 9, //<! SOLNEREX AD
        SOLNEREX_Sub_Adv = 10, //<! SOLNEREX AD
        NOSwFIRIN = 8,
        MultiFW = 1000,
        NOS_ANC = 1001, //NOS + callback msgs This enum belongs to the deprecated list! 
        NMA_ANC = 1002, //NMA + callback msgs This enum belongs to the deprecated list! 

        //firmware and product types the callers use that the list lacked
        DEVICE = 1003,
        FWDEMO_BD8_6CH = 1004,
        FWTYPE_2626 = 1005,
        FWTYPE_2727 = 1006,
        FWTYPE_2727_42 = 1007,
        FWTYPE_3131 = 1008,
        AT1798 = 1009,
        COMLIB = 1010,
        MPD19 = 1011,
        SOLNEREX12RS12 = 1012,
        SOLNEREX8RS8 = 1013,
        SOLNEREX4AS4AS = 1014,
        HECTOR = 1015,
        HECTOR_BGB = 1016,
        HAKIM300 = 1017,
        HAKIM800 = 1018,
        SOLNEREX16_BGB = 1019,
        SOLNEREX8_BGB = 1020,
        RAD4 = 1021,
        SOLNEREX16_BGBQ = 1022,
        HEAT = 1023,
        ARROW = 1024,
        DPZ_FAM3 = 1025,
        OUTPUT_STD = 1026,
        OUTPUT_EXT = 1027,
        OUTPUT_BMT = 1028,
        OUTPUT_TMP = 1029,
        BW = 1030,
        Poly = 1031,
        PolyBW_4 = 1032,
        ch16usb = 1033,
        HEDDF_FW = 1034,
        HEDDF_FW_90 = 1035,
        HEDDH_FW = 1036,
        HEDDH_FW_90 = 1037,
        MINIDRIVERHEDD = 1038,
        MINIDRIVERHEDD_DIMITE = 1039,
        MINIDRIVERHEDD_DIAMANTE = 1040,
        DIAMANTE = 1041,
        DIMITE = 1042,
        AMPLI = 1043,
        VCB = 1044,
        STHAL = 1045,
        MIXER = 1046,
        HAEDD = 1047,
        LOBA = 1048,
        SOLNEREX_2AMP_SPEAKER = 1049,
        SOLNEREX_NAMP_SPEAKER = 1050,
        SOLNEREX_NAMPBC1_SPEAKER = 1051,
        SOLNEREX_NAMPBC2_SPEAKER = 1052,
        SOLNEREX_3WAY_SPEAKER = 1053,
        SOLNEREX_DGAIN = 1054,
        SOLNEREX_FIR = 1055,
        SOLNEREX_DGAIN_SP = 1056,
        _RESERVED_ = 1057,
        SOLNEREX_2ND_AMP = 1058,
        SOLNEREX_AMP_BAMP = 1059,
        FW_SOLNEREX_LS = 1060,
        FW_SOLNEREX_LS_SAT = 1061,
        FW_SOLNEREX_ST = 1062,
        FW_SOLNEREX_ST_SAT = 1063
    }

    /// <summary>
    /// Description of FIRRipple.
    /// </summary>
    public enum FIRRipple : int
    {
        _60 = 60,
        _80 = 80,
        _100 = 100
    }

    /// <summary>
    /// Description of Filter Shape.
    /// </summary>
    public enum FilterShape : int
    {
        Mute = -1,
        NO = 0,
        HP = 1,
        LP = 2,
        BP = 3,
        AP = 4,
        LastEnum = 5,
        BS = 6,
        INVALID = 7,
        XO_ORD1_QUARTER_WAVE = 8,
        XO_ORD1_HALF_WAVE = 9,
        XO_ORD2_MEDIUM_WAVE = 10
    }

    /// <summary>
    /// Description of crossover protype.
    /// </summary>
    public enum XoverProt : int
    {
        Butterworth = 1,
        Linkwitz = 2,
        Bessel = 3,
        LastEnum = 4,
        Off = 0,
        INVALID = 7
    }

    /// <summary>
    /// Description of FIR filter enumeration.
    /// </summary>
    public enum FIRFilterWin : int
    {
        Bartlett = 0,
        Blackman = 1,
        Hamming = 2,
        Hann = 3,
        LastEnum = 4
    }

    /// <summary>
    /// Description of FIR filter enumeration.
    /// </summary>
    public enum FIRFilterPM : int
    {
        Standard = 0,
        FixedOrder = 1,
        FixedSlope = 2
    }

    /// <summary>
    /// Description of FIR filter enumeration.
    /// </summary>
    public enum FIRFilterDesign : int
    {
        Windowing,
        ParksMcClellan,
        IFIR,
        Eigen,
        NOTHING
    }

    /// <summary>
    /// Description of FIR filter error codes.
    /// </summary>
    public enum FIRFilterError : int
    {
        Success = 0,
        TransBand = -1,
        OrderLow = -2,
        OrderEven = -3,
        SlopeLow = -4,
        FilterType = -5,
        SampleRate = -6,
        NullVect = -7,
        WarningDec = -8,
        FreqTooLow = -9,
        FreqTooHigh = -10,
        InvalidParams = -11,
        OrderHigh = -12,
        WaitThreadDone = -13
    }

    public enum GenerateType : int
    {
        //ATTENTION: pure tones are not sequential due to some compatibility issues!
        //Preset 0 is reserved for compatibility handling
        ADC = 0,
        WhiteNoise = 1,
        PureTone = 2,
        Pulse = 3,
        Silence = 4,
        PinkNoise = 5,
        Sweep = 6,
        HoldType = 7,
        PureTone_100 = 1001,
        PureTone_1k = 1002,
        PureTone_10k = 1003,
        ScanInput = 1100
    };

    public enum WizardIROp : int
    {
        Unknown = -1,
        Sum = 0,
        Subtract = 1,
        Multiply = 2,
        Divide = 3
    };

    public enum ProtocolTypeMan : int
    {
        Standard = 0,
        HighLevel = 1
    };

    public enum WindowingEnumMan
    {
        Rectangle = 0,
        Hanning = 1,
        Hamming = 2,
        Blackman = 3,
        Triangle = 4,
        Welch = 5,
        BlackmanHarris = 6,
        Kaiser_140 = 7,
        Kaiser_180 = 8
    }   

    public enum PerceptFilterTypeMan : int
    {
        NotUsed = -1,
        LinPhFIR = 0,
        MinPhFIR = 1,
        MixedPhFIR = 2,
        IIRCascade = 3,
        IIRParallel = 4,
        FIRpIIRCombo = 5,
        Peaking = 6,
        RS = 7,
        RS_Passive = 8,
        EQ69 = 9,
        Slope = 10,
        XLEQ = 11
    };

    public enum PerceptPreEqAlgoMan : int
    {
        TimePart1 = 0,
        TimePart2,
        FreqSmoot,
        QuasiAnechoic,
        FDWModel,
        VariableFreqSmooth,
        VARSmooth,
        PSYSmooth,
        ExcessPhase,
        EMDfuzzy,
        EMDxcorr,
        MinimumPhase//11
    };

    public enum PerceptPhEqTypeMan : int
    {
        None = 0,
        GroupDelay = 1,
        PhaseDelay = 2,
        Radlovic = 3,
        APGroupDelay = 4,
        FDWModel = 5,
        Eclipse,
        ExcessPhase,
        LinearPhase
    };

    public enum PerceptEqTypeMan : int
    {
        Soft = 0,
        Medium = 1,
        Hard = 2
    };

    public enum PerceptPhEqIRsMan : int
    {
        All = 0, //<! we use the spk 0,1,2,3,4,5,6 if one spk is bighorn and 0,1,2,3,4,6/5 if one spk is a tweeter
        DriverOnly = 1, //<! we use the spk 0,1,2,3
        _6IRsCentral = 2,//<! we use the spk 0,3,4,5,6 if one spk is bighorn and 0,6/5,3,4 if one spk is a tweeter
        CentralOnly = 3 //<! we use the spk 3,4,5,6 if one spk is bighorn and 6/5,3,4 if one spk is a tweeter
    };

    public enum PerceptInvModelMan : int
    {
        KirkebyNelson = 0,
        FastLMS = 1,
        LPCmodel = 2
    };

    public enum PerceptPrototypeMan : int
    {
        Fuzzy = 0,
        Mean = 1,
        Median,
        MinMax,
        PowerAvg,
        WeightCoherence,
    }

    /// <summary>
    /// Description of SendRecordType
    /// </summary>
    public enum SendRecordType : int
    {
        for_Micro = 0,
        for_DSP = 1,
        for_BMP = 2
    };
    /// <summary>
    /// Description of SmoothingAlgo
    /// </summary>
    public enum SmoothAlgo : int
    {
        none = 0,
        inFreq = 1,
        inTime = 2
    };
    /// <summary>
    /// Description of FindDelayAlgo
    /// </summary>
    public enum FindDelayAlgoMan : int
    {
        Peak = 0,
        _20dB = 1,
        _10perc = 2
    };
    /// <summary>
    /// Description of GetRTInfoMan
    /// </summary>
    public enum GetRTInfoMan : int
    {
        KeepAlive = 0,
        VUMeter = 1,
        CPULoad = 2,
        AmpliMonitor = 3
    };
    /// <summary>
    /// Description of GetRTBlockInfoMan
    /// </summary>
    public enum GetRTBlockInfoMan : int
    {
        NONE = 0x0F,
        Compressor = 0, //! \param AmpliId Lui si aspetta 1 = Tweeter 2 = MidWoofer 3 = BigHorn 4= Subwoofer
        Limiter = 1,    //! \param AmpliId Lui si aspetta 1 = Tweeter 2 = MidWoofer 3 = BigHorn 4= Subwoofer
        DynEQ = 3,
        RTA = 4,
        GET_REFERENCE_MASTERSIGNAL = 2,
        GET_REFERENCE_LASTCLIPPING = 5,
        GET_REFERENCE_OTHERBLOCK_MANUALINDEX = 6,
        CHBLOCK_8CH = 7
    };
    /// <summary>
    /// Description of ProtocolType
    /// </summary>
    public enum PayloadVerMan : int
    {
        Standard = 0,
        wMsgID = 1
    };
    /// <summary>
    /// Description of GraphEng
    /// </summary>
    public enum GraphEngineMan : int
    {
        Telerik = 0,
        SciChart = 1

    };
}
