/*
 * Declares the shared enumerations: the Opcode command set and many small value sets for views,
 * hardware pins, zones, units and server exchanges. Opcode values fall into four numbered bands
 * (0xff00, 0xe000, 0x8000 and a lone 0xA000 base), with OP_NULL at 0. Several enums give explicit,
 * gapped or negative numbers. Casting them to int gives those numbers, not their positions in the
 * list.
 */
using System;

namespace Shared
{
    /// <summary>
    /// Backed by int. Values are not contiguous: for example, 0xFF1A and 0xFF1C have no member.
    /// </summary>
    public enum Opcode : int
    {
        /// <summary>
        /// First of the 0xff00 band, which runs from here to 0xff63.
        /// </summary>
        PININ_SET_ENABLE = 0xff00,

        PININ_SET_MUTE = 0xff01,

        PINOUT_SET_ENABLE = 0xff02,

        PINOUT_SET_POWERMUTE = 0xff03,

        PINOUT_SET_ENABLELIMITER = 0xff04,

        IOMOD_SET_GAIN = 0xff05,

        IOMOD_SET_DELAY = 0xff06,

        IOMOD_SET_EQTYPE = 0xff07,

        INMOD_SET_ENABLE = 0xff08,

        INMOD_SET_ENABLEXO = 0xff09,

        IOMOD_SET_EQCHANNEL = 0xff0A,

        IOMOD_SET_EQMULTI = 0xff0B,

        PINOUT_SET_MUTE = 0xff0C,

        INMOD_SET_MIXERVAL = 0xff0D,

        SOURCE_SET_LIVEPARAMS = 0xff0E,

        INMOD_SET_MIXERMAP = 0xff0F,

        PRESETHW_SET_CURRSEL = 0xff10,

        MISC_DISCONNECT_FROMEXT = 0xff11,

        IOMOD_SET_PHEQPERCEPT = 0xff12,

        SW_EXPORTDANTE = 0xff13,

        OUTMOD_SET_XOVEROUTMAP = 0xff14,

        SW_IMPORTDANTE = 0xff15,

        GROUP_INSERTON = 0xFF16,

        GROUP_REMOVEFROM = 0xFF17,

        GROUP_SET_DELAY = 0xFF18,

        GROUP_SET_GAIN = 0xFF19,

        BJBOARD_SET_SAMPLERATE = 0xFF1B,

        PRESET_SEND_LOADONLIVE = 0xFF1D,

        PRESET_SEND_SAVEFROMLIVE = 0xFF1E,

        MISC_SET_DEVICENAME = 0xFF1F,

        MISC_SET_DEVICEMANMODEL = 0xFF20,

        MISC_GET_ALLDATA = 0xFF21,

        MISC_SET_ALLDATA = 0xFF22,

        MISC_SEND_UPDATEFW = 0xFF23,

        DEVICE_REMOVE = 0xFF24,

        DEVICE_KEEPALIVE = 0xFF25,

        DEVICE_SETOFFLINE = 0xFF26,

        DEVICE_CONNECTIONERROR = 0xFF27,

        GROUP_SET_SETTINGS = 0xFF29,

        /// <summary>
        /// Follows GROUP_SET_SETTINGS at 0xFF29; 0xFF28 has no member.
        /// </summary>
        PININ_SET_CODECGAIN = 0xff2A,

        PININ_SET_CODECLINEBOOST = 0xff2B,

        PRESET_SET_LABEL = 0xff2C,

        PINOUT_SET_POWERSLEEP = 0xff2D,

        PININ_SET_SWITCHTOSLINK = 0xff2E,

        PININ_SET_ENABLEPHANTOM = 0xff2F,

        PININ_SET_PHANTOMREDUCTION = 0xff30,

        PININ_SET_PHANTOMGAIN = 0xff31,

        PINOUT_SET_SWITCHTOSLINK = 0xff32,

        PINOUT_SET_CODECGAIN = 0xff33,

        PINOUT_SET_POWERENABLE = 0xff34,

        /// <summary>
        /// 0xff35 is skipped before this value, and 0xff39 is skipped after PINOUT_SET_SOLO.
        /// </summary>
        MISC_SEND_SWITCHFIRMWARE = 0xff36,

        PININ_SET_SOLO = 0xff37,

        PINOUT_SET_SOLO = 0xff38,

        IDENT_SEND_STOP = 0xff3a,

        INMOD_SET_ENABLEVBASS = 0xff3B,

        INMOD_SET_ENABLENMASKING = 0xff3C,

        GENERATE_SET_DATA = 0xff3D,

        INMOD_SET_ENABLEIIRFILTER = 0xFF3E,

        INMOD_SET_ENABLEANC = 0xFF3F,

        BJBOARD_SET_FRAMESIZE = 0xff40,

        INMOD_RESET_ANC = 0xff41,

        IDENT_SEND_ANCSTART = 0xff42,

        OUTMOD_SET_XOVERINMAP = 0xff44,

        INMOD_SET_XOVERINMIXERVAL = 0xff45,

        PININ_SET_SOURCE = 0xff46,

        SOURCE_SEND_GENSETTINGS = 0xff47,

        SOURCE_SENDSETTINGS = 0xff48,

        PININ_SET_SWITCHBALANCED = 0xff4b,

        PINOUT_SET_SWITCHBALANCED = 0xff4c,

        BLUETOOTH_SEND_ENABLE = 0xff4e,

        BLUETOOTH_SEND_VISIBLE = 0xff4f,

        BLUETOOTH_SEND_AUTOVISIBLE = 0xff50,

        MISC_SEND_SETBOOTFW = 0xff51,

        MISC_SEND_MEMDATAFACTORYRESET = 0xff52,

        DEVICE_SET_MASTERMUTE = 0xff53,

        DEVICE_SET_MASTERGAIN = 0xff54,

        OUTMOD_SET_SPEAKERBLOCK = 0xff55,

        IOMOD_SET_LINKBLOCKSGROUP = 0xff56,

        IOMOD_SET_PERCEPTBLOCK = 0xff57,

        MISC_SEND_LOWPOWERRTINFO = 0xff58,

        INMOD_SET_ENABLEAUDIO3D = 0xff59,

        INMOD_SET_A3DVBASS = 0xff5A,

        MISC_SET_DEVICEIP = 0xff5C,

        BLUETOOTH_SEND_PASSWORD = 0xff5D,

        ZONE_SEND_ADDREMOVE = 0xff5E,

        PINOUT_SET_PASSTHROUGH = 0xff5F,

        OUTMOD_SET_ENABLEEQDYN = 0xff60,

        IOMOD_SET_ENABLEPERCEPT = 0xff61,

        IOMOD_SET_MINIMALPERCEPTBLOCK = 0xff62,

        MISC_SET_MODULEUSERLABEL_LIST = 0xff63,

        /// <summary>
        /// STATEMACHINE_BASEIDX has its own value, and the state-machine members start one above
        /// it, at 0xe001.
        /// </summary>
        STATEMACHINE_BASEIDX = 0xe000,

        STATEMACHINE_GETINITINFO = 0xe001,

        STATEMACHINE_SYNC_DevPc = 0xe002,

        STATEMACHINE_SYNC_PcDev = 0xe003,

        STATEMACHINE_UPDFW = 0xe004,

        STATEMACHINE_SWITCHFW = 0xe005,

        STATEMACHINE_SETBOARDINFO = 0xe006,

        STATEMACHINE_FACTORYDEFAULT = 0xe007,

        STATEMACHINE_RESOLVESCONFLICTS = 0xe008,

        STATEMACHINE_INITDEVICECONFIG = 0xe009,

        STATEMACHINE_CREATECONNECTION = 0xe00a,

        STATEMACHINE_FINALIZE = 0xe00b,

        STATEMACHINE_SAVEPRESET = 0xe00c,

        STATEMACHINE_COPYPRESET = 0xe00d,

        STATEMACHINE_LOADPRESET = 0xe00e,

        STATEMACHINE_IMPORTPRESET = 0xe00f,

        STATEMACHINE_SWAPPRESET = 0xe010,

        STATEMACHINE_SETSTANDBY = 0xe011,

        STATEMACHINE_EXPORTLOG = 0xe012,

        STATEMACHINE_SETPROTECTION = 0xe013,

        STATEMACHINE_LICENSEACTIVATOR = 0xe014,

        STATEMACHINE_SETAMPLICONFIG = 0xe015,

        STATEMACHINE_UPDBTFW = 0xe016,

        STATEMACHINE_WAITFORDSPREADY = 0xe017,

        STATEMACHINE_RECONNECTDEVICE = 0xe018,

        STATEMACHINE_FASTDISCOVERY = 0xe019,

        STATEMACHINE_SAVEZONEPRESET = 0xe01a,

        STATEMACHINE_GETAEQIDENTIR = 0xe01b,

        STATEMACHINE_CHANGECODECSETTINGS = 0xe01c,

        STATEMACHINE_GETANCIDENTIR = 0xe01d,

        STATEMACHINE_GETEXTERNALCHANGE = 0xe01e,

        STATEMACHINE_SENDGROUPDATA = 0xe01f,

        STATEMACHINE_PRODUCTIONTEST = 0xe020,

        STATEMACHINE_DEVICEAUTOINIT = 0xe021,

        STATEMACHINE_GETPRODUCTIONTESTRESULTS = 0xe022,

        STATEMACHINE_RESTARTTCP = 0xe023,

        STATEMACHINE_CONNECTANDGETMAC = 0xe024,

        STATEMACHINE_IOTEST = 0xe025,

        STATEMACHINE_SETCODECPARAMS = 0xe026,

        STATEMACHINE_GETDEVICEEVENT = 0xe027,

        STATEMACHINE_SETMASTERPARAMS = 0xe028,

        STATEMACHINE_SETANCPARAMS = 0xe029,

        STATEMACHINE_SETANCLOCKUPDATE = 0xe02a,

        STATEMACHINE_SENDFIRCUSTOM = 0xe02b,

        STATEMACHINE_IODIAGNOSTICS = 0xe02c,

        STATEMACHINE_GETHWVOLTREF = 0xe02d,

        STATEMACHINE_UPDFW_wEXPORT = 0xe02e,

        STATEMACHINE_SEND_FWUPDATERPARAMS = 0xe02f,

        STATEMACHINE_CHANGEDHCP = 0xe030,

        STATEMACHINE_MANPRODUCTTEST = 0xe031,

        STATEMACHINE_MANPRODUCTTEST_forALL = 0xe032,

        STATEMACHINE_SENDPERCEPTFILTER = 0xe033,

        STATEMACHINE_SHOWHIDEBLOCKS = 0xe034,

        STATEMACHINE_SYNCANDEXPORT = 0xe035,

        STATEMACHINE_IMPORTANDSYNC = 0xe036,

        STATEMACHINE_SETPERCEPTFILTERCOMPENSATION = 0xe037,

        STATEMACHINE_SETGENERATEDATA = 0xe038,

        STATEMACHINE_SETHWFIXREVISION = 0xe039,

        STATEMACHINE_SPEAKERQCTEST = 0xe03a,

        STATEMACHINE_EXPORTMEMORYDUMP = 0xe03b,

        STATEMACHINE_IMPORTMEMORYDUMP = 0xe03c,

        STATEMACHINE_SENDALLVCBPARAMS = 0xe03d,

        STATEMACHINE_CHECKASTERISKPOSITION = 0xe03e,

        STATEMACHINE_SETASTERISKANDGETPOS = 0xe03f,

        STATEMACHINE_SYNCANDUPLOAD = 0xe040,

        STATEMACHINE_SENDINMODULEMIXERANDENABLE = 0xe041,

        STATEMACHINE_GETSELSOURCES = 0xe042,

        STATEMACHINE_SENDGPIOPARAMS = 0xe043,

        STATEMACHINE_SENDANCFILTER = 0xe044,

        STATEMACHINE_GETANCFILTER = 0xe045,

        STATEMACHINE_MODULEUSERLABELMANAGER = 0xe046,

        STATEMACHINE_SETMANUFACTURERMODEL = 0xE047,

        STATEMACHINE_DEVOPAFTERINITINFO = 0xE048,

        STATEMACHINE_GOTOSTANDBY = 0xE049,

        /// <summary>
        /// The upper-case 0X prefix is the same hex literal; these members continue the sequence
        /// after 0xE049.
        /// </summary>
        STATEMACHINE_IMPORTDANTECONFIGURATION = 0XE04A,

        STATEMACHINE_SENDCURRPOT_FORASTERISK = 0XE04B,

        STATEMACHINE_IMPORTDANTECONFIGURATION_onDEVICE = 0XE04C,

        STATEMACHINE_MANPRODUCT_CLEANHEDD = 0XE04D,

        STATEMACHINE_FACTORYnRECOVERY = 0XE04E,

        STATEMACHINE_HEDDCTRLMINISYNC = 0XE04F,

        STATEMACHINE_GETCONTROLBOARDCHANGE = 0XE050,

        /// <summary>
        /// SWMSG_BASEIDX and SW_STARTAPP both equal 0x8000, so converting that value to text may
        /// give either name.
        /// </summary>
        SWMSG_BASEIDX = 0x8000,

        SW_STARTAPP = 0x8000,

        SW_CLOSINGAPP = 0x8001,

        SW_USER = 0x8002,

        SW_OPENSESSION = 0x8003,

        SW_SAVESESSION = 0x8004,

        SW_SAVEASSESSION = 0x8005,

        SW_NEWSESSION = 0x8006,

        SW_SHOWCPULOAD = 0x8007,

        SW_OPENCHILDWND = 0x8008,

        SW_CLOSECHILDWND = 0x8009,

        SW_CHANEGLANG = 0x800a,

        SW_DISCOVERYSTART = 0x800b,

        SW_DISCOVERYSTOP = 0x800c,

        SW_CLEARALLDEVICE = 0x800d,

        SW_FINALIZEALL = 0x800e,

        SW_SYNCALL = 0x800f,

        SW_ASSIGNBYNAME = 0x8010,

        SW_STARTALLSTREAMING = 0x8011,

        SW_STOPALLSTREAMING = 0x8012,

        SW_ADVANCEDMODE = 0x8013,

        SW_CREATEVIRTUAL = 0x8014,

        SW_CREATEGROUP = 0x8015,

        SW_REMOVEGROUP = 0x8016,

        SW_CHANGELIVE = 0x8017,

        SW_COPYLIVE = 0x8018,

        SW_DEFAULTLIVE = 0x8019,

        SW_RESTORELIVE = 0x801a,

        SW_KEEPALIVE_ERRORMAN = 0x801b,

        SW_LOADFIR = 0x801c,

        SW_FINDCONFLICTINDEVICE = 0x801d,

        SW_SAVEDEVICE = 0x801e,

        SW_LOADDEVICE = 0x801f,

        SW_SETAUDIOSETTINGS = 0x8020,

        SW_UPDATEFWEND = 0x8021,

        SW_EXPORTPRESET = 0x8022,

        SW_IMPORTPRESET = 0x8023,

        SW_CONNECTDEVICE = 0x8024,

        SW_DISCOVERYDEVFOUND = 0x8025,

        SW_DISABLE_DSPKEEPALIVE = 0x8026,

        SW_SHOWMESSAGEBOX = 0x8027,

        SW_SAVEMODULE = 0x8028,

        SW_LOADMODULE = 0x8029,

        SW_CREATECUSTOMFW_START = 0x802a,

        SW_CREATECUSTOMFW_ORIGINFILE = 0x802b,

        SW_CREATECUSTOMFW_END = 0x802c,

        SW_ADDENDUMCUSTOMFW_START = 0x802d,

        SW_ADDENDUMCUSTOMFW_END = 0x802e,

        SW_CREATELIB_START = 0x802f,

        SW_CREATELIB_END = 0x8030,

        SW_EXPORTAUTOINIT_START = 0x8031,

        SW_EXPORTAUTOINIT_END = 0x8032,

        SW_GENSETTINGS_LOG = 0x8033,

        SW_DISCONNECTDEVICE = 0x8034,

        SW_CREATESPEAKERBLK = 0x8035,

        SW_LOADSPEAKERBLOCK = 0x8036,

        SW_SAVEZONEonDEVICE = 0x8037,

        SW_CHANGEDHCPFLAG = 0x8038,

        SW_CLOSINGSOCKET = 0x8039,

        SW_ENTER_STATEMACHINE = 0x803a,

        SW_LEAVE_STATEMACHINE = 0x803b,

        SW_IDENTIFICATIONERROR = 0x803c,

        SW_SAVEMULTIPOINTMAP = 0x803d,

        SW_OPENULTIPOINTMAP = 0x803e,

        SW_DEVICEEVENT = 0x803f,

        SW_DEVICEEVENT_ASYNC = 0x8040,

        SW_DISCONNECTDEVICE_EVENT = 0x8041,

        SW_SYNCDEVEVENT_END = 0x8042,

        SW_EMPTYLIVE = 0x8043,

        SW_STANDBYDEVICE_EVENT = 0x8044,

        SW_EXTERNALCONNECTION = 0x8045,

        SW_MANPROD_LEDEND = 0x8046,

        SW_MANPROD_FINALIZEEND = 0x8047,

        SW_MANPROD_UPDATEEND = 0x8048,

        SW_MANPROD_STANDBYEND = 0x8049,

        /// <summary>
        /// Numbering jumps here from 0x8049 to 0x8050.
        /// </summary>
        SW_PERCEPTFILE = 0x8050,

        SW_AMPLIFIERCHANGING = 0x8051,

        SW_UPDATEFW_START = 0x8052,

        SW_POST_SERVER = 0x8053,

        SW_UPLOADFILE_SERVER = 0x8054,

        SW_COMMTHREADDEATH = 0x8055,

        SW_OSVER = 0x8056,

        SW_CREATECONFIGURATIONFW_END = 0x8057,

        SW_DEVICEOFFLINE = 0x8058,

        SW_DEBUGLOG = 0x8059,

        SW_SAVEVCBPRESET = 0x805A,

        SW_LOADVCBPRESET = 0x805B,

        SW_LOADDEVICE_forUI = 0x805c,

        /// <summary>
        /// Numbering jumps from 0x805c to 0x80bc; SW_LAYOUT at 0x80be and the members from 0x80c0
        /// follow.
        /// </summary>
        SW_BTN_DISCOVERY = 0x80bc,

        SW_LAYOUT = 0x80be,

        SW_MANPROD_FINETUNINGEND = 0x80c0,

        SW_MANPROD_SPEAKERSNEND = 0x80c1,

        SW_MANPROD_AIRLEAKAGEEND = 0x80c2,

        SW_OSARMUPDATE_OPENURL = 0x80c3,

        /// <summary>
        /// Only the base of the 0xA000 band is declared.
        /// </summary>
        SENDSECMSG_BASEIDX = 0xA000,

        /// <summary>
        /// OP_NULL is 0, the default value of an Opcode field.
        /// </summary>
        OP_NULL = 0,
    }

    /// <summary>
    /// Implicit values 0, 1 and 2; meter is the default.
    /// </summary>
    public enum OverviewView
    {
        meter,
        controls,
        groups
    }

    /// <summary>
    /// wizard is 0 and the default, maintab is 1 and standalone is 2.
    /// </summary>
    public enum PagePerceptParent
    {
        wizard,
        maintab,
        standalone
    }

    /// <summary>
    /// Three choices, with devORasio at 0 as the default.
    /// </summary>
    public enum PerceptDevManEnum
    {
        devORasio,
        onlydev,
        onlyAsio
    }

    /// <summary>
    /// Nine members numbered 0 to 8 in declaration order, so proto is 8.
    /// </summary>
    public enum PerceptFileNameEnum
    {
        ir,
        sweeps,
        coherences,
        fir,
        iir_casc,
        iir_casc_perchannel,
        iir_par,
        iir_par_firfilt,
        proto
    }

    /// <summary>
    /// Members carry their numbers directly, so casting Default to int gives 12 and None gives 0.
    /// </summary>
    public enum PerceptIIRNumSOS
    {
        None = 0,

        Light = 8,

        Default = 12,

        Accurate = 15
    }

    /// <summary>
    /// Every member is negative, from -1 down to -7; All_andSub is -7 even though it is declared
    /// after the ht groups.
    /// </summary>
    public enum PerceptIdentSpkGroup
    {
        All = -1,

        noSUB = -2,

        onlySUB = -3,

        ht_group1 = -4,

        ht_group2 = -5,

        ht_group3 = -6,

        All_andSub = -7
    }

    /// <summary>
    /// OnlyFileID is 0 and the default; Data_wConfigDev is 2.
    /// </summary>
    public enum PerceptLoadFolder
    {
        OnlyFileID,
        Data_noConfigDev,
        Data_wConfigDev
    }

    /// <summary>
    /// Stereo is 0 and Surround is 1.
    /// </summary>
    public enum PerceptModeEnum
    {
        Stereo,
        Surround
    }

    /// <summary>
    /// Large is 0, Regular 1 and Narrow 2.
    /// </summary>
    public enum PerceptRange
    {
        Large,
        Regular,
        Narrow
    }

    /// <summary>
    /// NONE is 0, and Volt, Curr and Temp follow as 1, 2 and 3.
    /// </summary>
    public enum PinAuxAD
    {
        NONE = 0,

        Volt,

        Curr,

        Temp
    }

    /// <summary>
    /// Each _AL value is its _AH value with bit 0x80 set: Clip_AH 1 and Clip_AL 0x81, OverTemp_AH 4
    /// and OverTemp_AL 0x84.
    /// </summary>
    public enum PinAuxIN
    {
        NONE = 0,

        Clip_AH,

        Clip_AL = 0x81,

        /// <summary>
        /// The explicit 2 is needed here: after Clip_AL = 0x81, an implicit value would be 0x82,
        /// equal to Prot_AL.
        /// </summary>
        Prot_AH = 2,

        Prot_AL = 0x82,

        OverCurrent_AH = 3,

        OverCurrent_AL = 0x83,

        OverTemp_AH = 4,

        OverTemp_AL = 0x84,
    }

    /// <summary>
    /// Same layout as PinAuxIN: _AL adds 0x80 to the _AH value, so Sleep_AL is 0x83.
    /// </summary>
    public enum PinAuxOUT
    {
        NONE = 0,

        Mute_AH,

        Mute_AL = 0x81,

        /// <summary>
        /// The explicit value restarts the low count after Mute_AL's 0x81.
        /// </summary>
        Enable_AH = 2,

        Enable_AL = 0x82,

        Sleep_AH = 3,

        Sleep_AL = 0x83
    }

    /// <summary>
    /// Names match the PinAuxAD, PinAuxIN and PinAuxOUT enums; the values run from 0 to 2.
    /// </summary>
    public enum PinAuxType
    {
        ADType,

        INType,

        OUTType
    }

    /// <summary>
    /// Normal is 0, so a zeroed status reads as Normal; Dante is 5.
    /// </summary>
    public enum PinObjStatus
    {
        Normal = 0,

        Mute,

        Disabled,

        Bluetooth,

        Digital,

        Dante
    }

    /// <summary>
    /// Pause is 0 and the default; Invisible is 3.
    /// </summary>
    public enum PlayButtonState
    {
        Pause,

        Play,

        Disable,

        Invisible
    }

    /// <summary>
    /// Phantom is 0, PhRed 1 and PhGain 2.
    /// </summary>
    public enum PreMicParams
    {
        Phantom,

        PhRed,

        PhGain
    }

    /// <summary>
    /// Standard is 0 and the default; BurnIn is 1.
    /// </summary>
    public enum QuickDeviceUIMode
    {
        Standard,

        BurnIn
    }

    /// <summary>
    /// None is 0, so a new RGBLedInfo starts with type None; Delay is 10.
    /// </summary>
    public enum RGBLedType
    {
        None,

        PowerOn,

        Clip,

        Clip_m1dB,

        Clip_m3dB,

        Sleep,

        Standby,

        Valid,

        Mute,

        Alert,

        Delay
    }

    /// <summary>
    /// unknown is -1 and numbering restarts at 1, so workspace is 2 and probemanager is 16. No
    /// member has 0, so a default field holds an unnamed 0.
    /// </summary>
    public enum RadPaneEnum
    {
        unknown = -1,

        blockdiagram = 1,

        workspace,

        zone,

        devicelist,

        events,

        grouplist,

        editmode,

        realtime,

        blockdiagram_panel,

        livectrl,

        generate,

        dsptempgraph,

        tabularview,

        map,

        percept,

        probemanager
    }

    /// <summary>
    /// SUCCESS is 0; the other members run from GENERIC at 1 to CHECKSUM at 8.
    /// </summary>
    public enum ReadXMLError
    {
        SUCCESS,

        GENERIC,

        FILENOTFOUND,

        EMPTYFILE,

        INVALIDFILESIZE,

        NULLPOINTER,

        INVALWND,

        NULLXMLLIST,

        CHECKSUM
    }

    /// <summary>
    /// no is 0 and the default, connect is 1 and ask_first is 2.
    /// </summary>
    public enum ReconnectDevEnum
    {
        no,
        connect,
        ask_first
    }

    /// <summary>
    /// OK is explicitly 0, IsFake is 1 and IsOffline is 2.
    /// </summary>
    public enum RightsCheckEnum
    {
        OK = 0,

        IsFake,

        IsOffline
    }

    /// <summary>
    /// Online is 0 and the default, Offline is 1 and Manual is 2.
    /// </summary>
    public enum SNGenMode
    {
        Online = 0,

        Offline,

        Manual
    }

    /// <summary>
    /// Gapped values 0, 1 and 15, so casting any number from 2 to 14 gives an unnamed level.
    /// </summary>
    public enum SWAdminLevel
    {
        user = 0,

        man_admin = 1,

        superadmin = 15
    }

    /// <summary>
    /// win is 0 and the default, and iOS is 3.
    /// </summary>
    public enum SWOS
    {
        win = 0,

        mac,

        android,

        iOS
    }

    /// <summary>
    /// Values are 0, 1, 3 and 4; no member has 2.
    /// </summary>
    public enum SWType
    {
        renleRel = 0,

        accesstool = 1,

        app = 3,

        perceptSW = 4
    }

    /// <summary>
    /// Members are not in rate order: _192000 is 6, after _4000 at 5. NUMITEMS is 8, the count of
    /// rate members.
    /// </summary>
    public enum SampleRateEnum
    {
        _48000,

        _96000,

        _32000,

        _16000,

        _8000,

        _4000,

        _192000,

        _384000,

        NUMITEMS
    }

    /// <summary>
    /// Values are explicit and out of order. Several _Ext codes are their plain code plus 100 (Test
    /// 11 and Test_Ext 111, SetHWFix 26 and SetHWFix_Ext 126), but not all (GetLastStatus 16 and
    /// GetLastStatus_Ext 113).
    /// </summary>
    public enum ServerMsgType
    {
        Test = 11,

        CheckFreeSN = 12,

        CheckValidSN = 13,

        CheckValidMAC = 14,

        ValidateSN = 21,

        SetTestStatus = 22,

        ValidateMAC = 23,

        SetNewFWVer = 24,

        SetNewNote = 25,

        SetHWFix = 26,

        GetSN = 31,

        GetMAC = 32,

        InsertNewItem = 33,

        DeleteSN = 41,

        DeleteMAC = 42,

        /// <summary>
        /// GetStatusHistory 15 and GetLastStatus 16 sit by value between the 11–14 and 21–23
        /// groups, although they are declared later.
        /// </summary>
        GetStatusHistory = 15,

        GetLastStatus = 16,

        SetLocation = 27,

        UploadFile = 51,

        Test_Ext = 111,

        GetHWFix_Ext = 112,

        GetSNfromSpeakerSN_Ext = 116,

        GetNumSNfromSpeakerSN_Ext = 117,

        SetStatus_Ext = 122,

        SetSOLNEREXType_Ext = 123,

        SetHWFix_Ext = 126,

        GetStatusHistory_Ext = 130,

        SetFWType_Ext = 124,

        SetFWVer_Ext = 125,

        SetSpeakerSN_Ext = 127,

        InsertNewItem_Ext = 131,

        GetLastStatus_Ext = 113,

        GetItemData_Ext = 114,

        GetHWFixFunctList_Ext = 140,

        SendInquiryDevEmail_Ext = 194,

        ThereIs_Conf0_Ext = 150,

        UploadFile_Conf0_Ext = 151,

        GetDevice_Conf0_Ext = 152,

        GetConfigID_Conf0_Ext = 153,

        ThereIs_ConfLast_Ext = 193,

        UploadFile_ConfLast_Ext = 191,

        GetDevice_ConfLast_Ext = 192,

        /// <summary>
        /// The four-digit codes 1921 and 1922 break the three-digit pattern of the other _Ext
        /// codes.
        /// </summary>
        GetConfigID_ConfLast_Ext = 1921,

        RemoveConf_ConfLast_Ext = 201,

        RemoveConf_Conf0_Ext = 202,

        GetGenericConf_Ext = 1922
    }

    /// <summary>
    /// Values start at 1, so a zeroed ServerStatus has no name; 10 is also skipped.
    /// </summary>
    public enum ServerStatus
    {
        Test_Pass = 1,

        Init_Pass = 2,

        Shipped = 3,

        Assembling = 4,

        Test_Fail = 5,

        ItemWithdrawn = 6,

        PartWorking = 7,

        ExtTesting = 8,

        ReadyToShip = 9,

        // Burn-in verification.
        BurnIn_OnGoing = 11,

        BurnIn_Pass = 12,

        BurnIn_Fail = 13,

        // RMA verification.
        RMA_WaitHWAnalysis = 14,

        RMA_WaitFuncTest = 15,

        RMA_ReadyToShip = 16,

        RMA_ItemWithdrawn = 17,

        RMA_Shipped = 18,

        /// <summary>
        /// Prod_WaitFuncTes is 19, the highest value.
        /// </summary>
        Prod_WaitFuncTes = 19
    }

    /// <summary>
    /// OnlyMother is 0 and the default; None is declared last, at 4, so it is not the default.
    /// </summary>
    public enum SetBoardInfoEnum
    {
        OnlyMother,

        OnlyDaughter,

        All,

        Daughter_n_CoreBrdInfo,

        None
    }

    /// <summary>
    /// Top is 0 through Bottom at 5, in declaration order.
    /// </summary>
    public enum SpeakerTypeEnum
    {
        Top,

        Tweeter,

        Midrange,

        Woofer,

        Subwoofer,

        Bottom
    }

    /// <summary>
    /// mode_All is 0 and the default; mode_All_butName is 7.
    /// </summary>
    public enum SyncDevPCMode
    {
        mode_All = 0,

        mode_OnlyConfig,

        mode_OnlyData,

        mode_Preset,

        mode_All_butGeneric,

        mode_SpeakerBlock,

        mode_HWPreset,

        mode_All_butName
    }

    /// <summary>
    /// Implicit values 0 to 20 across 21 members, so CableTest is 20.
    /// </summary>
    public enum TestType
    {
        LoopInOut,

        OutAudioTest,

        AmpliTest,

        GPInTest,

        FanTest,

        TempTest,

        AmpliMode,

        PhantomTest,

        GPOutTest,

        Standby,

        BtnIdentify,

        ChangeDevice,

        AutoPowerOn,

        PotentiometerTest,

        HWPreset,

        DSPReady,

        AmpliPowerOnOff,

        AnalogParamsTest,

        StatisticsTest,

        SpdifTest,

        CableTest
    }

    /// <summary>
    /// Values run from _int at 0 to _colorpicker at 6. The leading underscores allow names such as
    /// int and bool, which are keywords.
    /// </summary>
    public enum ToTableDataType
    {
        _int,

        _double,

        _bool,

        _combobox,

        _string,

        _string_readonly,

        _colorpicker
    }

    /// <summary>
    /// Off is 0 and the default, On is 1 and Disable is 2.
    /// </summary>
    public enum TriState
    {
        Off,

        On,

        Disable
    }

    /// <summary>
    /// meter is 0 and the default; feet is 1.
    /// </summary>
    public enum UMDist
    {
        meter,

        feet
    }

    /// <summary>
    /// percentage is 0 and the default; dB is 1.
    /// </summary>
    public enum UMMixer
    {
        percentage,

        dB
    }

    /// <summary>
    /// celsius is 0 and the default; fahrenheit is 1.
    /// </summary>
    public enum UMTemp
    {
        celsius,

        fahrenheit
    }

    /// <summary>
    /// reference is 0, msec 1, meter 2, feet 3 and samples 4; unknown is declared last but valued
    /// -1.
    /// </summary>
    public enum UMType
    {
        reference,

        msec,

        meter,

        feet,

        samples,

        unknown = -1
    }

    /// <summary>
    /// Ready is 0 and the default; Error is 3.
    /// </summary>
    public enum UpdateFWState
    {
        Ready,

        Progress,

        Done,

        Error
    }

    /// <summary>
    /// Nope is 0 and SetFix is 1, so Check_n_setfix is implicitly 2.
    /// </summary>
    public enum UpdateFW_CheckHWFixEnum
    {
        Nope = 0,

        SetFix = 1,

        Check_n_setfix
    }

    /// <summary>
    /// Explicit values 0, 1 and 2, with Nope as the default.
    /// </summary>
    public enum UpdateFW_UpgradeRuleEnum
    {
        Nope = 0,

        OnlyUpgrade = 1,

        ifVerDifferent = 2
    }

    /// <summary>
    /// All is 0 and the default; CenterRear is 2.
    /// </summary>
    public enum UpmixerMovingSignal
    {
        All,

        Center,

        CenterRear
    }

    /// <summary>
    /// FLFRRLRR is explicitly 0 and FLFRCR is 1.
    /// </summary>
    public enum UpmixerSpkConfig
    {
        FLFRRLRR = 0,

        FLFRCR = 1
    }

    /// <summary>
    /// NotDef is -1, so Fixed is 0 and the default, Circular is 1 and Random is 2.
    /// </summary>
    public enum UpmixerType
    {
        NotDef = -1,

        Fixed,

        Circular,

        Random
    }

    /// <summary>
    /// Values fall by 24 from Range1 at 96 to Range4 at 24.
    /// </summary>
    public enum VUMeterRange
    {
        Range1 = 96,

        Range2 = 72,

        Range3 = 48,

        Range4 = 24
    }

    /// <summary>
    /// unknown is -1, device is 0 and asio is 1, and other jumps to 99.
    /// </summary>
    public enum WizardElement
    {
        unknown = -1,

        device,

        asio,

        other = 99
    }

    /// <summary>
    /// Standard is 0 and the default; HomeTheater is 1.
    /// </summary>
    public enum WizardSystem
    {
        Standard,

        HomeTheater
    }

    /// <summary>
    /// OnlyZone is 0 and the default; Connection_n_default is 2.
    /// </summary>
    public enum ZoneRemoveTypeEnum
    {
        OnlyZone,

        Connection,

        Connection_n_default
    }

    /// <summary>
    /// Side codes add ZoneSideTypeMask values: a position code from 0 to 11 plus Left (32) or Right
    /// (48). For example, RearRight 49 = Rear 1 + Right 48, and TopRearLeft 40 = 8 + 32.
    /// </summary>
    public enum ZoneSideType
    {
        FrontMono = 0,

        FrontLeft = 32,

        FrontRight = 48,

        RearMono = 1,

        RearLeft = 33,

        RearRight = 49,

        CentralMono = 2,

        CentralLeft = 34,

        CentralRight = 50,

        SubMono = 3,

        SubLeft = 35,

        SubRight = 51,

        RearSurroundMono = 4,

        RearSurroundLeft = 36,

        RearSurroundRight = 52,

        WideMono = 5,

        WideLeft = 37,

        WideRight = 53,

        TopFrontMono = 6,

        TopFrontLeft = 38,

        TopFrontRight = 54,

        TopMiddleMono = 7,

        TopMiddleLeft = 39,

        TopMiddleRight = 55,

        TopRearMono = 8,

        TopRearLeft = 40,

        TopRearRight = 56,

        LFEMono = 9,

        LFELeft = 41,

        LFERight = 57,

        Ext7Mono = 10,

        Ext7Left = 42,

        Ext7Right = 58,

        Ext8Mono = 11,

        Ext8Left = 43,

        Ext8Right = 59,

        /// <summary>
        /// Unknown is 63, above every Left code (up to 43) and every Right code (up to 59).
        /// </summary>
        Unknown = 63,

        /// <summary>
        /// The ANC codes, 16 to 19 and 24 to 25, lie between the mono codes and the Left band.
        /// </summary>
        ANC_MIC1SPK1 = 16,

        ANC_MIC2SPK2 = 17,

        ANC_MIC3SPK3 = 18,

        ANC_MIC4SPK4 = 19,

        ANC_RMIC1 = 24,

        ANC_RMIC2 = 25,

        /// <summary>
        /// The LpR codes start at 80. FrontLpR 80 and RearLpR 81 equal 80 plus the Front and Rear
        /// codes; Ext1LpR to Ext8LpR take 84 to 91.
        /// </summary>
        FrontLpR = 80,

        RearLpR = 81,

        Ext1LpR = 84,

        Ext2LpR = 85,

        Ext3LpR = 86,

        Ext4LpR = 87,

        Ext5LpR = 88,

        Ext6LpR = 89,

        Ext7LpR = 90,

        Ext8LpR = 91
    }

    /// <summary>
    /// Position codes 0 to 11 plus the side values Left 32 and Right 48. 32 is 0x20 and 48 is 0x30,
    /// so a Right code also has Left's 0x20 bit set.
    /// </summary>
    public enum ZoneSideTypeMask
    {
        Front = 0,

        Rear = 1,

        Central = 2,

        Sub = 3,

        RearSurround = 4,

        Wide = 5,

        TopFront = 6,

        TopMiddle = 7,

        TopRear = 8,

        Ext6 = 9,

        Ext7 = 10,

        Ext8 = 11,

        Left = 32,

        Right = 48
    }

    /// <summary>
    /// FullRange 0 through SpeakerPreset 6, then BASS_MANAGEMENT is set to 13, so Custom is 14 and
    /// Unknown is 15.
    /// </summary>
    public enum ZoneXoverType
    {
        FullRange = 0,

        Sub,

        Woofer,

        Midrange,

        Tweeter,

        Shaker,

        SpeakerPreset,

        BASS_MANAGEMENT = 13,

        Custom,

        Unknown
    }

    /// <summary>
    /// Zoom is 0 and the default; Move is 1.
    /// </summary>
    public enum ZoomOrMoveEnum
    {
        Zoom,
        Move
    }
}
