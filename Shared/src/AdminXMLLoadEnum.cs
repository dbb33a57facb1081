/*
 * Declares the shared enumerations, plus one small buffer struct, that the program uses to name
 * hardware parameters, DSP block settings, UI pages and dialogs, firmware switch and update
 * results, and GPIO roles. A member without an explicit value gets zero if it comes first, or one
 * more than the member before it, so inserting or reordering a member shifts the number of every
 * later one. Several enums instead pin values, leave gaps or end with a count member such as
 * NUMITEMS, NumItems or NumState, and those numbers are what any cast to or from an integer sees.
 * No type here holds state or calls another.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Type is 0 and BalUnbal is 7; DACParamsEnum reuses Type, SPDIF and Gain at the same numbers
    /// but puts BalUnbal at 3, so the two enums do not match by number.
    /// </summary>
    public enum ADCParamsEnum
    {
        Type,
        SPDIF,
        Gain,
        LineBoost,
        Phantom,
        PhRed,
        PhGain,
        BalUnbal,
    }

    // Analog mixer (ANC) input connections
    public enum ANCMixerChannelType
    {
        None,
        LineIn1,
        LineIn2
    }

    public enum AddExtraInfo
    {
        Nope,
        OneLine,
        MultiLine,
    }

    public enum AdminCombo
    {
        PCBCore,
        PCBBoard,
        DSPModel,
        MCUModel,
        FLASHModel,
        Clock,
        Amplifier,
        Manufacturer,
        ADC,
        DAC,
        AUXAD,
        AUXIN,
        AUXOUT,
        PREMIC,
        BTModel,
        GPIO,

        BoardFamily,
    }

    public enum AdminXMLLoadEnum
    {
        CreateFW_AllSettings, // everything is saved in FW
        CreateFW_BrdSettings, // board parameters are only saved in FW (for ATUPDATER)
        Bootloader_BrdSettings // board parameters are only saved in Bootloader (for ATDISCOVERY)
    }

    public enum AmplParams
    {
        Temp, Volt, Curr, Power, Clip, PMute, Sleep, Prot, OverCurrent, OverTemp, Enable, Gain, VoltRange, Impedance,
    }

    public enum AppPageType
    {
        splashscreen,
        discovery,
        devicelist,
        home_device,
        advanced_params,
        NUMITEMS,
    }

    /// <summary>
    /// Pairs a byte buffer with a separate length; as a struct it is copied on assignment, though
    /// both copies still refer to the same array.
    /// </summary>
    public struct AtomicMsg
    {
        public byte[] data;
        public int len;
    }

    /// <summary>
    /// Unknown sits at -1 so the real modes start at 0; NUMITEMS is 5, the number of modes from
    /// Spat to Upmixer.
    /// </summary>
    public enum Audio3DType
    {
        Unknown = -1,
        Spat = 0,
        Race,
        VBLeft,
        VBright,
        Upmixer,
        NUMITEMS,
    }

    public enum AutoTestEnum
    {
        ImportAll,
        ExportAll,
    }

    public enum BlockObjStatus
    {
        Normal,
        Mute,
        Bypass
    }

    /// <summary>
    /// All is -1, outside the row range; PinIn to Mixer take 0 through 5 and NUMITEMS is 6.
    /// </summary>
    public enum BlockRowType
    {
        All = -1,
        PinIn,
        ModIn,
        Xover,
        ModOut,
        PinOut,
        Mixer,
        NUMITEMS,
    }

    /// <summary>
    /// Each name takes its declaration position, from SETFREQ at 0 to SETENABLEPEAK at 44, so a
    /// setter inserted mid-list renumbers every one after it.
    /// </summary>
    public enum BlockSetParams
    {
        SETFREQ,
        SETQ,
        SETTHPEAK,
        SETTHRMS,
        SETLOOKAHAED,
        SETATTACK,
        SETRELEASE,
        SETFILTERSHAPE,
        SETENABLE,
        SETCOMPRTH,
        SETCOMPRRATIO,
        SETEXPTH,
        SETEXPRATIO,
        SETDYNAMICS,
        SETDETECTPEAK,
        SETTRIGGER,
        SETGAIN,
        SETTARGETGAIN,
        SETMUTE,
        SETSOLO,
        SETDELAY,
        SETTYPE,
        SETFREQLOW,
        SETFREQHIGH,
        SETWINTYPE,
        SETLEN,
        SETDECLEN,
        SETSLOPELOW,
        SETSLOPEHIGH,
        SETPROTOLOW,
        SETPROTHIGH,
        SETPHASEINV,
        SETMIXERVAL,
        SETMIXERSUB,
        SETPROTOTYPE,
        SETANGLE,
        SETCOLOR,
        SETBYPASS,
        SETGAINBYPASS,
        SETDELAYBYPASS,
        SETPEQBYPASS,
        SETDELAYout,
        SETGAINout,
        SETENABLERMS,
        SETENABLEPEAK,
    }

    public enum BlockdiagramZoneViewTag
    {
        undef = -1,
        mixerIN = 0,
        mod_input,
        xoverIN,
        xoverBlock,
        xoverOUT,
        mod_output,
        split,
        pin_out
    }

    /// <summary>
    /// Values are explicit and sparse (3, 4, 11, 12, 14), so casting an integer such as 5 yields an
    /// unnamed BoardFamily rather than an error; Enum.IsDefined tells the two apart.
    /// </summary>
    public enum BoardFamily
    {
        DMAT32  = 3,
        SOLNEREX    = 4,
        DMAT56  = 11,
        WELLAVAN_MellaLor = 12,
        DMAT72 = 14,
    };

    public enum CPUBlockPos
    {
        group,
        eqin1, gainin, delayin, iir, vbass, firin, firout, xover, eqout1, eqout2, delayout, gainout,
        compressor, eqdyn, multilim, limiter, limiterhw,
        eqin2, perceptin, perceptout
    }

    public enum CPUGenerealPos
    {
        communication, anc, noisemasking
    }

    /// <summary>
    /// Numbering starts at 1, so default(ChildUIID), which is 0, names no dialog; the rest count up
    /// in declaration order across the blank-line groups.
    /// </summary>
    public enum ChildUIID
    { 
        ADMINSETTINGSUI = 1, 
        AMPLICONFIGUI,
        AMPLIOVERVIEWUI, 
        BACKPANELHEDDUI,
        BLUETOOTHMANAGERUI, 
        CHANGEPASSWORDUI, 
        CONNECTIONMATRIXUI,
        STATEMACHINEDEBUGUI,
        CREATEUNBLOCKINGHASHUI,
        CUSTOMIZEFIRMWAREFILEUI,
        DEBUGLOGUI,
        DEVICESETTINGSUI,
        DEVLOGMANAGERUI,
        DEVPINDIAGNOSTICSUI,
        DISCOVERYIPRANGEUI,
        DISPLAYXOVERUI,
        EDITORFIRUI,
        ENTERNAMEUI,
        ENTERPASSWORDUI,
        EXPORTADMINDEVICEUI,
        FASTDISCOVERYUI,
        FIRDIALOGINFOUI,
        GENERALSETTINGSUI,
        GENERATEUI,
        GPIOCONFIGUI,
        IDENTIFICATIONANCPROCUI,
        IDENTIFICATIONNOISEMASKINGPROCUI,
        IDENTIFICATIONPROCUI,
        INPUTCODECSETTINGSUI,
        INSERTSUPERADMINPSWD,
        INSERTUNBLOCKINGHASHUI,
        IRIDENTIFICATIONUI,
        LCDPASSWORDMANAGERUI,
        LICENSEACTIVATORUI,
        LOCKSETTINGSUI,
        NETWORKLISTENINGUI,
        OUTPUTCODECSETTINGSUI,
        PRESETMANAGERUI,
        RECONNECTDEVICEUI,
        SPEAKERBLOCKMANAGERUI,
        SWLOGMANAGERUI,
        THERMALMONITORUI,
        UPDATEFIRMWAREMANUI,
        WIZARDPERCEPTUI,
        WIZARDVIRTUALDEVICEUI,
        ADDNEWSOURCEUI,
        RTAADVANCEDUI,
        DEBUGMESSAGEUI,
        INSPECTORUI,
        DANTECONTROLLER,
        MANPRODUCTTESTUI,

        BACKPANELDEMOUI,
        LATENCYIOMANAGERUI,
        AUDIOPLAYERUI,
        TESTUI,
        DSPTEMPMANANGERUI,
        RMATEAMHWUI,
        MANRAMFORMUI,
        ONLINEDATABASEMANAGERUI,
        ENTERHEDDSPEAKERSNUI,
        TABULARDATAVIEWUI,
        MODULEUSERLABELMANAGERUI,
        ZONEEQMANAGERUI,
        SAVEPERCEPTIRSUI,
        COLOREDITORUI,
        PERCEPTDEVICEMANAGERUI,
        PERCEPTDEVICEINFOUI,

        AT_GROUPMANAGERUI,
        ADMINMANCONFIGUI,
        AT_RESTOREDEVICEUI,
        CHANGEIPMANAGER,

        HEDDFINETUNINGUI,
        LEDMANAGERUI
    }

    public enum CodecChType
    {
        Analog,
        AESEBU,
        SPDIF,
        I2S,
        PWM,
        Bluetooth,
        Dante
    }

    public enum CodecUMEnum
    {
        dBFwd,
        dBInv,
        VoltRMS,
        VoltPP,
        dBu,
        dBV,
        watt,
        VoltPeak
    }

    /// <summary>
    /// Declared out of numeric order: Virtual 0, COM 1, TCP 2. Virtual and TCP carry the same
    /// numbers as in DiscoveryWith, where 1 is Multicast instead.
    /// </summary>
    public enum CommunicationMode
    {
        Virtual = 0,
        TCP     = 2,
        COM     = 1
    }

    public enum CoreID
    {
        DMAT32_v1_2  =   196,
        DMAT32_v1_3  =   197,
        A68_v1_1     =   71,
        SOLNEREX_v1_3       = 79
    }

    public enum CurveVisibleCmdEnum
    {
        Nope = -1,
        TweeterWay, MidrangeWay, WooferWay, TweeterAllWay, MidrangeAllWay, WooferAllWay,
        SingleLed, ToggleAllLed
    }

    public enum DACParamsEnum
    {
        Type,
        SPDIF,
        Gain,
        BalUnbal,
    }

    public enum DatabaseEnum
    {
        Talrotor_Internal,
        Talrotor_forSOLNEREX_External,
    }

    public enum DebugDevType
    {
        Int,
        Hex,
        Float,
        ASCII,
    }

    public enum DeviceGender
    {
        Fake = -1,
        Virtual = 0,
        Real = 1,
        Inconsistent = 2,
        AdminDevice = 3,
        DemoDev = 4
    }

    public enum DeviceLockStateIcon
    {
        NoSet, Unlocked, Locked
    }

    public enum DevicePauseStreaming
    {
        Nope, Pause, Pause_n_Sleep
    }

    public enum DeviceStateIcon
    {
        Empty, NotSync, Sync, Allert, Inconsistent, RescueMode, StandBy,
        ConnectionLost, Virtual, FastDiscovery, AdminDev, DemoDev
    }

    public enum DiscoveryByIPEnum
    {
        Single,
        Range,
        List,
    }

    public enum DiscoveryWith
    {
        Virtual = 0,
        Multicast = 1,
        TCP = 2,
    }

    public enum DontShowEnum
    {
        NONE, NETWORK_CLEARALL
    }

    public enum EQDynDetect
    {
        RMS, Peak
    }

    public enum EQDynSideChType
    {
        ModOUT, PinIN
    }

    public enum EQDynTrigger
    {
        Above, Below
    }

    /// <summary>
    /// Butterworth is 0 and Chebyshev1 is 1; Undefined is pinned to 3, leaving 2 without a name.
    /// </summary>
    public enum EQProt
    {
        Butterworth,
        Chebyshev1,
        Undefined = 3,
    }

    public enum EditPhase
    {
        Init,
        Edit,
        Calib
    }

    public enum EnterPasswordType
    {
        FromUnlockDevice, FromSystemSecurity, FromLocalSecurity, FromChangePswd, FromrRemovePswd,
        FromLCDPassword, FromBluetoothMan, FromManufacturerAdmin
    }

    /// <summary>
    /// SUCCESS is 0 and each later member counts up by one to FIXHWREVISION at 41; BOARDSN is
    /// pinned to 48, so 42 to 47 are unnamed.
    /// </summary>
    public enum ErrorUpdateFW
    {
        SUCCESS,
        PCBCORE,
        PCBBOARD,
        DSPMODEL,
        MCUMODEL,
        FLASH,
        CLOCK,
        MANID,
        NUMIN,
        NUMOUT,
        RS232,
        RS485,
        RSUSB,
        ETHERNET,
        ADCTYPE,
        ADCIDX,
        ADCCH,
        DACTYPE,
        DACIDX,
        DACCH,
        AMPLITYPE,
        AMPLIIDX,
        AMPLICH,
        SN,
        BLUETOOTH,
        LICENCE,
        NUMAUXAD,
        NUMAUXIN,
        NUMAUXOUT,
        AUXADTYPE,
        AUXADCH,
        AUXINTYPE,
        AUXINCH,
        AUXOUTTYPE,
        AUXOUTCH,
        PREMICTYPE,
        PREMICIDX,
        PREMICCH,
        BTMODEL,
        GPIOTYPE,
        BOARDFAMILY,
        FIXHWREVISION,
        BOARDSN = 48,
    }

    public enum ExtServerStatus
    {
        Creation = 1, RunTest_Done = 2, FineTest_Done = 3,
        RunTest_Fail = 4, ATD_Save_Conf = 5, ATD_FWSwap = 6, ATD_Swapped = 7, ATD_ConfSwap = 8,
        ATD_FWUpdate = 9, ATU_FWUpdate = 10, RMA_Shipped = 11
    }

    public enum ExtenedSideList
    {
        simple = 0,
        hometheater,
        all,
        accesstool,
    }

    /// <summary>
    /// Each value equals the factor in its name; _3 is declared last, but Enum.GetValues sorts by
    /// value and returns it between _2 and _4.
    /// </summary>
    public enum FIRFilterDec
    {
        _1 = 1,
        _2 = 2,
        _4 = 4,
        _8 = 8,
        _16 = 16,
        _3 = 3,
    }

    public enum FIRFilterLen
    {
        _64 = 64,
        _128 = 128,
        _256 = 256,
        _512 = 512,
        _1024 = 1024,
        _2048 = 2048,
        _4096 = 4096,
        _8192 = 8192,
        _16384 = 16384,
        _32768 = 32768
    }

    /// <summary>
    /// Shared names do not share numbers with FIRSaveType: csv is 5 here and 4 there, so convert
    /// between them by name rather than by cast.
    /// </summary>
    public enum FIROpenType
    {
        f32 = 1, f64 = 2, txt = 3, wav = 4, csv = 5, AqT=6,
    }

    public enum FIRSaveType
    {
        f32 = 1, f64 = 2, txt = 3, csv = 4
    }

    public enum FSSRGet
    {
        Enum, RealVal
    }

    public enum FWSwitch
    {
        /// <summary>
        /// gotoTarget to RestartCurrent take 0 to 6; SetOSUpdateMode jumps to 100 and the FW_
        /// members continue from it, FW_RECOVERY 101 to FW_WIZARD 104.
        /// </summary>
        gotoTarget = 0, gotoBootloader, Restart, gotoFirstFW, gotoSecondFW, SetBoot, RestartCurrent, SetOSUpdateMode = 100,
        FW_RECOVERY, FW_TESTING, FW_STAFF, FW_WIZARD
    }

    public enum FilterShapeCtrlState { Empty, HP = 1, LP, BP, AP, NumState }

    public enum FilterSlope
    {
        _6dBoct = 6,
        _12dBoct = 12,
        _18dBoct = 18,
        _24dBoct = 24,
        _30dBoct = 30,
        _36dBoct = 36,
        _42dBoct = 42,
        _48dBoct = 48
    }

    public enum FinalizeOpEnum
    {
        nope = 0, todo, todo_onClosing
    }

    /// <summary>
    /// The stored number is not the size in the name: _1 to _64 take 3 to 9 and _128, _256, _512
    /// wrap to 0, 1, 2, so (int)FrameSizeEnum._128 is 0.
    /// </summary>
    public enum FrameSizeEnum
    {
        _1 = 3,
        _2 = 4,
        _4 = 5,
        _8 = 6,
        _16 = 7,
        _32 = 8,
        _64 = 9,
        _128 = 0,
        _256 = 1,
        _512 = 2,
        NUMITEMS = 10
    }

    /// <summary>
    /// Indices 0 to 6 step down by 12 dB from +12 to -60, while GPIGainMin runs upward from -72 to
    /// 0; index 1 is therefore 0 dB here but -60 dB there.
    /// </summary>
    public enum GPIGainMax
    {
        _12dB,
        _0dB,
        _m12dB,
        _m24dB,
        _m36dB,
        _m48dB,
        _m60dB,
        NumItems
    }

    public enum GPIGainMin
    {
        _m72dB,
        _m60dB,
        _m48dB,
        _m36dB,
        _m24dB,
        _m12dB,
        _0dB,
        NumItems
    }

    /// <summary>
    /// NotDef is 0xff, 255, outside the run 0 to 3 and the largest value one byte holds.
    /// </summary>
    public enum GPIOType
    {
        None,
        GPI,
        GPO,
        GPIO,
        NotDef = 0xff
    };

    /// <summary>
    /// None through StreamON, 0 to 7, match GPOutType by name and number; Standby_ON at 128 through
    /// ZoneGain at 137 all have a byte's top bit set.
    /// </summary>
    public enum GPInType
    {
        None,
        Standby,
        MuteIN,
        MuteOUT,
        MuteANC,
        EnableAmp,
        Powermute,
        StreamON,
        // using a state and internal action
        Standby_ON = 128,
        Standby_OFF,
        GainIn,
        GainOut,
        MutIn_ON,
        MutIn_OFF,
        MuteOut_ON,
        MuteOut_OFF,
        SwitchFW,
        ZoneGain
    };

    public enum GPOutType
    {
        None,
        Standby,
        MuteIN,
        MuteOUT,
        MuteANC,
        EnableAmp,
        Powermute,
        StreamON,
        // output set-valued
        Fixed,
    };



}
