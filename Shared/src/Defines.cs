/*
 * Holds the program's fixed values in one class: sentinel indices, ID ranges, record lengths and
 * counts, parameter bounds for each processing block, timer periods, file extensions paired with
 * header strings, folder, file and registry value names, and display colors. The class has no
 * methods. The only executable code is in two properties, which build paths with Path.Combine each
 * time they are read. Most members are const, so C# copies their values into every compiled
 * caller, and changing one means rebuilding those callers. The static fields and static readonly
 * arrays are read at run time instead. Any code can reassign the static fields that are not
 * readonly.
 */
using System;
using System.IO;
using System.Linq;

namespace Shared
{
    /// <summary>
    /// Declared as an ordinary class rather than a static one, but every member is const or static,
    /// so callers reach all values through the type name.
    /// </summary>
    public class Defines
    {
        //CREATEFW
        public const int _CREATEFW_REVCOMP = 1068;
        public const string _CREATEFW_REVCOMP_STRING = "2.1.9.1064 SOLNEREX [16/11/22]";
        public const int RELEASE_YEAR = 2026;

        //IO MODE
        public const int INPUT = 0;
        /// <summary>
        /// These are three separate codes, not bit flags: IN_n_OUT is 2, while INPUT | OUTPUT would
        /// be 0 | 1 = 1.
        /// </summary>
        public const int OUTPUT = 1;
        public const int IN_n_OUT = 2;

        //LR MODE
        public const int LEFT = 0;
        /// <summary>
        /// The position codes run 0 through 5 without gaps, so six consecutive slots cover them
        /// all.
        /// </summary>
        public const int RIGHT = 1;
        public const int SUB = 2;
        public const int REAR_LEFT = 3;
        public const int REAR_RIGHT = 4;
        public const int CENTRAL = 5;

        //DANTE Channel
        public const int DanteTX = 0;
        public const int DanteRX = 1;

        //TX Offset
        public const int TRANSMIT = 0;
        /// <summary>
        /// Uses the same 0 and 1 as the channel pair just above, so a value from one pair compares
        /// equal to its counterpart in the other.
        /// </summary>
        public const int RECEIVE = 1;

        //NETWORK
        public const int ALL_DEVICES = -1;
        /// <summary>
        /// Many parameters share -1 as their "every" or "none" marker. ALL_DEVICES, NO_GROUP,
        /// SINGLE_DEVICE and the rest are all -1, so once passed as a plain int they can't be told
        /// apart; their meaning comes from which argument receives them. Because they are negative,
        /// they never equal a 0-based index.
        /// </summary>
        public const int ALL_GROUPS = -1;
        /// <summary>
        /// -2 is the second shared marker: ALL_SELECTEDEVICE, FIRST_BLOCK, ALL_SELECTEDCHANNEL,
        /// ALL_ACTIVIE and ALL_CHANNEL_noSUB are all -2.
        /// </summary>
        public const int ALL_SELECTEDEVICE = -2;
        public const int ALL_DATA = -1;
        public const int ALL_MIXER = -1;
        public const int ALL_CHANNEL = -1;
        public const int ALL_BANDS = -1;
        public const int ALL_LIVE = -1;
        public const int ALL_DIRECTION = -1;
        public const int ALL_SOURCES = -1;
        public const int NO_GROUP = -1;
        public const int SINGLE_DEVICE = -1;
        public const int CURRENT_LIVEMEM = -1;
        public const int PIN_DISCONNECTED = -1;
        public const int FIRST_BLOCK = -2;
        public const int ALL_SELECTEDCHANNEL = -2;
        public const int ALL_ACTIVIE = -2;

        //PRODUCT INFO
        public const int IS_AMPLIFIER = 2;
        public const int IS_PASSTHROUGH_ELEMENT = 3;

        //WAV BLOCK
        public const int GETLAST = 10000;
        /// <summary>
        /// These positive markers, 10000 and 10001, differ from each other and from every negative
        /// sentinel in this class.
        /// </summary>
        public const int GETLASTINPUT = 10001;
        /// <summary>
        /// This is -2, while ALL_CHANNEL is -1, so the two "all channels" forms are distinct values
        /// one apart.
        /// </summary>
        public const int ALL_CHANNEL_noSUB = -2;

        //IDs
        public const int DEVICEID_MIN = 1;
        /// <summary>
        /// Valid device IDs run from 1 to 254 inclusive, which is 254 - 1 + 1 = 254 values and
        /// matches NUMDEVICES_MAX. Both 0 and 255 fall outside the range.
        /// </summary>
        public const int DEVICEID_MAX = 254;
        public const int NUMDEVICES_MAX = 254;
        /// <summary>
        /// The all-ones 64-bit value marks every serial number. AUTOINIT_FACTORYSN holds the same
        /// UInt64.MaxValue, so the two compare equal.
        /// </summary>
        public const UInt64 ALL_SNDEVICES = UInt64.MaxValue;
        public const UInt32 NUMVIRTUALDEV_MAX = UInt16.MaxValue;
        /// <summary>
        /// UInt16.MaxValue plus a UInt64 is computed in 64 bits: 65535 + 1 = 65536. The result lies
        /// one above both NUMVIRTUALDEV_MAX and ADMINDEVICE_SN, which are 65535.
        /// </summary>
        public const UInt64 VIRTUALSN_BASEIDX = UInt16.MaxValue + (UInt64)1;
        public const UInt64 DEMODEVSN_BASEIDX = 269484032;
        /// <summary>
        /// 131072 is 2^17, twice VIRTUALSN_BASEIDX.
        /// </summary>
        public const UInt32 GROUPID_BASEIDX = 131072;
        //The device address for virtual and demo device is the same. Use the device SN to distinguish it.
        public const UInt64 ADMINDEVICE_SN = 65535;

        /// <summary>
        /// UInt32.MaxValue marks an empty preset. As an unsigned value it is 4294967295, so
        /// comparing it against a signed -1 needs an explicit cast.
        /// </summary>
        public const UInt32 PRESETID_EMPTY = UInt32.MaxValue;
        /// <summary>
        /// The zone markers count down from the top of the UInt32 range: undefined is 4294967295,
        /// then each special zone is one lower, ending at 4294967292. Together they occupy the four
        /// highest UInt32 values.
        /// </summary>
        public const UInt32 ZONE_UNDEF = UInt32.MaxValue;
        public const UInt32 ZONE_IDANC = UInt32.MaxValue - (UInt32)1;
        public const UInt32 ZONE_SINGLEIR = UInt32.MaxValue - (UInt32)2;
        public const UInt32 ZONE_PERCEPT = UInt32.MaxValue - (UInt32)3;
        /// <summary>
        /// Both serial-number prefixes are exactly four characters long.
        /// </summary>
        public const string SN_HEADERADMIN = "ADMN";
        public const string SN_HEADERVIRTUAL = "VIRT";

        //HW/FW/SETTINGS Id lenght
        public const int NUMLIVEMEM = 6;
        /// <summary>
        /// Each size and limit here is an independent literal, so raising one does not adjust any
        /// related limit or array.
        /// </summary>
        public const int FWNAME_LEN = 5;
        public const int MULTIFW_NUMMAX = 2;
        public const int FsSr_NUMITEMMAX = 20;
        public const int DSPMODEL_MAXLEN = 20;
        public const int AMPLIAUX_MAXPIN = 16;
        public const int GPIO_MAXPIN = 32;
        public const int GPIO_MAXGPI = 256;
        public const int GPIO_MAXGPO = 128;
        public const int GPIO_PARAMSMAXLEN = 4;
        public const int COMPARATORS_NUMAX = 32;
        public const int POTENTIOMETER_NUMMAX = 32;
        public const int POTENTIOMETER_POSMAX = 32;
        public const int EXPANDER_NUMMAX = 8;
        public const int NUMBLOCK_MAX = 20;
        public const int AMPLILIST_MAX = 49;
        /// <summary>
        /// 260 is the classic Windows path-length limit in characters.
        /// </summary>
        public const int MAX_PATH = 260;
        public const int NUMSWGROUP_MAX = 255;
        public const int BYPASSBLOCKS_NUMMAXIN = 5;
        public const int BYPASSBLOCKS_NUMMAXOUT = 9;
        public const int NUMIN_DEFAULT = 8;
        public const int NUMOUT_DEFAULT = 8;
        public const int AMPLICONFIG_MAXROW = 100;
        public const int NUMALGO_MAX = 26;
        public const int NUMHWCTRL = 8;
        public const int NUMPOT_CTRLBRD = 9;
        public const int NUM_BLOCKSLINKGROUP = 4;
        public const int RTA_NUMBAND = 31;
        public const int DEBUGDATA_NUMMAX = 32;
        public const int NUMSTAT_onSES = 10;
        public const int MODULEUSERLABEL_MAXLABELS = 50;
        public const int MODULEUSERLABEL_MAXLEN = 12;
        /// <summary>
        /// 65536 is 2^16.
        /// </summary>
        public const int INSPECTORREC_MAXLEN = 65536;
        /// <summary>
        /// 128 is 0x80, the only byte value with just the top bit set.
        /// </summary>
        public const byte AMPLIMODE_TRASHVAL = 128;
        public const int BLOCKDIAGRAM_ALTERNATIVE_MAXCH = 12;
        //Tag
        public const int BLOCKDIAGRAM_ZONEAREA_TAG = 0x10D;
        /// <summary>
        /// The zone-area tag is 0x10D (269) and the group-area tag is 0xC7 (199); the two values
        /// are distinct.
        /// </summary>
        public const int BLOCKDIAGRAM_GROUPAREA_TAG = 0xC7;

        //PASSWORD
        public const int PASSWORD_LEN = 6;
        public const int PASSWORDBT_LEN = 4;
        public const int PASSWORD_ADMINLVL = 6;
        public const int PASSWORDCRYPT_LEN = 32;

        //SERIAL NUMBER
        public const int SNDIGIT_LEN = 16;

        //FW MULTISEL
        public const int CREATEFW_MULTISEL = 0xFE;

        //MISC
        public const double SOUND_SPEED = 343.7; //meter/sec, sound propagation at 25degC
        /// <summary>
        /// This is the exact international foot, so 10 ft × 0.3048 = 3.048 m. With SOUND_SPEED
        /// above, 3.048 m / 343.7 m/s ≈ 0.00887 s, about 8.9 ms of travel.
        /// </summary>
        public const double FOOT_TO_METER = 0.3048;
        /// <summary>
        /// This is ln 2, so ln(x) / LN2 gives log2(x): for example, ln 8 = 2.0794 and 2.0794 /
        /// 0.6931 = 3.
        /// </summary>
        public const double LN2 = 0.69314718056;
        /// <summary>
        /// This is log10(2), so log10(x) / LOG2 also gives log2(x): log10(1024) = 3.0103 and 3.0103
        /// / 0.30103 = 10.
        /// </summary>
        public const double LOG2 = 0.301029995664;
        /// <summary>
        /// The value 1e-10 is far below every other bound in this class except ANC_MU_MINVAL, which
        /// is equal to it.
        /// </summary>
        public const double EPSILON = 1e-10;

        //SOLNEREX
        public const int SOLNEREX_CONFIGID0_YEAR = 2020;
        public const int SOLNEREX_CONFIGID0_MONTH = 1;
        public const int SOLNEREX_CONFIGID0_DAY = 1;

        //FOLDER NAME
        public const string FOLDERNAME_ADMIN = "Admin";
        /// <summary>
        /// Each folder name is a single path segment with no separator characters.
        /// </summary>
        public const string FOLDERNAME_TESTSW = "Test";
        public const string FOLDERNAME_LANG_DEFAULT = "Language";
        public const string FOLDERNAME_LOGFILES = "Log";
        public const string FOLDERNAME_LOGTMPFILES = "Log_Folder";
        public const string FOLDERNAME_LIBRARY_DEFAULT = "Lib";
        public const string FOLDERNAME_IMAGE_DEFAULT = "Image";
        public const string FOLDERNAME_AUTOINIT = "AutiInitFile";
        public const string FOLDERNAME_CUSTOMLIB = "Models";
        public const string FOLDERNAME_AUTOSAVEFOLDER = "AutoSaves";
        public const string FOLDERNAME_SPEAKERBLOCKLIB = "SpeakerPresetLib";
        public const string FOLDERNAME_TESTWORKDIR = "TestReport";
        public const string FOLDERNAME_PERCEPTIRS = "PerceptSessions";
        public const string FOLDERNAME_VALIDATION = "Validation";

        //CONTAINER FOLDER NAME
        public const string FOLDERNAME_CONTEINERDATA_GENERAL = "general";

        //FILE NAME
        public const string FILENAME_CONTEINERDATA = "NUCore.dat";
        /// <summary>
        /// Several file names share an extension with other constants: FILENAME_CONTEINERDATA,
        /// FILENAME_LANGUAGECRYPTOFILE and the two serial-number lists all end in .dat, the same as
        /// DIAGNOSTICS_EXT.
        /// </summary>
        public const string FILENAME_LIBRARYDATA = "NUCore.lib";
        public const string FILENAME_LANGUAGECRYPTOFILE = "lang.dat";
        public const string FILENAME_PERCEPTNUTS = "Settings.dll";
        public const string FILENAME_PRODLIB = "NUProduct_Lib.xml";
        public const string FILENAME_PRODDEFAULT = "NUProduct_Default.xml";
        public const string FILENAME_ADMINFILE = "NUCore_admin.info";
        public const string FILENAME_RMASETTINGSFILE = "RMASettings.xml";
        public const string FILENAME_MOCKFILE = "MockDSP.info";
        public const string FILENAME_AUTOINIT = "BoardSettings.xml";
        public const string FILENAME_LICENCEFILE = "LicenceFile.xml";
        public const string FILENAME_FWBTFILE = "FirmwareBT.ipf";
        public const string FILENAME_SNAVAILABLE = "AvailableSN.dat";
        public const string FILENAME_SNASIIGNED = "AssignedSN.dat";
        public const string FILENAME_LAYOUT = "Layout.xml";
        public const string FILENAME_TESTSEETINGSFILE = "TestSettings.xml";
        public const string FILENAME_SWSETTINGS = "settings.xml";
        public const string FILENAME_ADMINMANCONFIG = "customUI.xml";
        public const string FILENAME_RMAOFFLINEREPORT = "rmaofflinereport.xml";
        public const string FILENAME_PERCEPTASIO = "offline.dev";
        //XPATH NODES
        public static string PATH_REGKEY { get { return Path.Combine("SOFTWARE", "Talrotor", "veltaVik"); } }
        /// <summary>
        /// This property and PATH_REGKEY above rebuild their string on every read. Path.Combine
        /// inserts the platform directory separator, which on Windows is the backslash that
        /// registry key paths also use. This path is PATH_REGKEY without its leading SOFTWARE
        /// segment.
        /// </summary>
        public static string PATH_APPDATA { get { return Path.Combine("Talrotor", "veltaVik"); } }
        /// <summary>
        /// Each XPath starts with a single '/', so it selects only the document's root element by
        /// that name, not a matching element at any depth.
        /// </summary>
        public const string XMLLANGNODE_NAME = @"/Language";
        public const string XMLLIBNODE_NAME = @"/NUProductLib";
        public const string XMLLIBDEFNODE_NAME = @"/NUProductDefault";

        //FILE LOG EXTENSION
        public const string FILELOG_EXT = ".log";

        //REGISTRY KEYS
        public const string REGKEY_IPADAPTER = "IPAdapter";
        public const string REGKEY_NETADAPTER = "NetAdapter";
        public const string REGKEY_HELP = "help";
        public const string REGKEY_AUTODISCOVERY = "autodiscovery";
        public const string REGKEY_AUTOSYNC = "autosync";
        public const string REGKEY_USEDHCP = "useDHCP";
        public const string REGKEY_LOCKIP = "lockIP";
        public const string REGKEY_DISABLEUDP = "DisableUDP";

        //COLOR PALETTE
        public const uint COLOR_PALETTE_1 = 0xFFFF8888; //LIGHT-RED
        /// <summary>
        /// Opaque colors packed as 0xAARRGGBB. The top byte FF is full alpha; COLOR_PALETTE_8, for
        /// example, has red FF, green A5 and blue 00. The numbered names are not declared in
        /// numeric order, so refer to them by name, not by position.
        /// </summary>
        public const uint COLOR_PALETTE_8 = 0xFFFFA500; //ORANGE
        public const uint COLOR_PALETTE_7 = 0xFFFFEB3B; //YELLOW
        public const uint COLOR_PALETTE_6 = 0xFF00FF00; //GREEN
        public const uint COLOR_PALETTE_5 = 0xFF00FFFF; //CYAN
        public const uint COLOR_PALETTE_4 = 0xFF2196F3; //BLUE
        public const uint COLOR_PALETTE_3 = 0xFF9C27B0; //PURPLE
        public const uint COLOR_PALETTE_2 = 0xFFF50057; //PINK

        //WORKSPACE
        public const double CODECGAIN_MUTE = -300.0;           //this value mute also the temporary fading gain
        public const double CONTROL_DISABLE_OPACITY = 0.4;     //standard value for an active control disable bottom status
        public const double CONTROL_NOTINAPP_OPACITY = 0.1;    //standard value for a not in-application control
        
        public const int CODECGAIN_MAXLIST = 8;
        public const int SLIERSPEED_MAX = 25;
        //Setup dimensions for mainWorkspaceElements
        public const double WORKSPACEELEM_WIDTH = 250.0;
        /// <summary>
        /// The advanced layout is 390 wide against 250 for the plain element, which is 140 wider.
        /// </summary>
        public const double WORKSPACEELEM_wADV_WIDTH = 390.0;
        public const double WORKSPACEELEM_HEIGHT_HEADER = 100.0;
        /// <summary>
        /// Computed at compile time from the header height: 100.0 / 2.0 = 50.0. Changing
        /// WORKSPACEELEM_HEIGHT_HEADER therefore changes this row height as well.
        /// </summary>
        public const double WORKSPACEELEM_HEIGHT_4ROW = (WORKSPACEELEM_HEIGHT_HEADER / 2.0);
        /// <summary>
        /// The zoom default of 1 lies inside the 0.2 to 1.5 range.
        /// </summary>
        public const double WORKSPACE_MINZOOM = 0.2;
        public const double WORKSPACE_MAXZOOM = 1.5;
        public const double WORKSPACE_DEFAULTZOOM = 1;

        //MAPS
        public const int MAPS_NUMMAX = 4;
        public const double MAPWORKSPACEELEM_WIDTH = 180.0;
        public const double MAPWORKSPACEELEM_HEIGHT = 40.0;
        public const double MAPWORKSPACEZONE_WIDTH = 150;
        public const double MAPWORKSPACEZONE_HEIGHT = 150;

        //MASTER
        public const double DISPLAYLEVEL_LIMITER_MAXVAL = 6.0;    //Only a display value
        public const double DISPLAYLEVEL_LIMITER_MINVAL = -48.0;   //Only a display value
        public const double DISPLAYLEVEL_COMPRESSOR_MAXVAL = 6.0;    //Only a display value
        public const double DISPLAYLEVEL_COMPRESSOR_MINVAL = -72.0;   //Only a display value
        /// <summary>
        /// The live master gain spans -72 to +12, while DEVICE_MASTERGAIN spans -96 to 0, so the
        /// two ranges overlap only between -72 and 0.
        /// </summary>
        public const double LIVEMASTERGAIN_MAXVAL = 12.0;
        public const double LIVEMASTERGAIN_MINVAL = -72.0;
        public const double LIVEMETER_MINVAL = -100.0;
        /// <summary>
        /// Button states 0, 1 and 2 are exclusive codes, not combinable flags.
        /// </summary>
        public const int LIVEMEMBTN_STATENORMAL = 0;
        public const int LIVEMEMBTN_STATESEL = 1;
        public const int LIVEMEMBTN_STATEEMPTY = 2;

        /// <summary>
        /// FIRMWARE DESCRIPTION
        /// </summary>
        public const string FWRESCUEMODE_DESCRSTRING = "Bootloader";
        /// <summary>
        /// Each firmware description string is distinct, so a displayed string maps back to exactly
        /// one constant.
        /// </summary>
        public const string FWNOS_DESCRSTRING = "NUCore FW";
        public const string FWBTAUDIO_DESCRSTRING = "BTAudio FW";
        public const string FWNMA_DESCRSTRING = "Noise Masking";
        public const string FWANC_DESCRSTRING = "ANC";
        public const string FWAUDIO3D_DESCRSTRING = "Audio 3D";
        public const string FWHEDD_SPK_DESCRSTRING = "SOLNEREX Loudspeaker";
        public const string FWHEDD_SUB_DESCRSTRING = "SOLNEREX Subwoofer";
        public const string FWHEDD_SPKADV_DESCRSTRING = "SOLNEREX Loudspeaker Adv";
        public const string FWHEDD_SUBADV_DESCRSTRING = "SOLNEREX Subwoofer Adv";
        public const string FWARCH_DESCRSTRING = "Arch FW";
        public const string FWFAKE_DESCRSTRING = "Fake FW";
        public const string FWNOSwFIR_DESCRSTRING = "NUCore FW (FIR IN)";

        //TIMERS
        public const int DEVTIMER_STATEMACHINE_TIMEELAPSED = 2000;
        public const int VERIFYEXTERNALCHANGE_TIMEELAPSE = 990;
        public const int DEVTIMER_WAITBOOTLOADER_TIMEELAPSED = 500;
        public const int DEVTIMER_WAITTARGET_TIMEELAPSED = 8000;
        /// <summary>
        /// The wait for the DSP is 120000, twelve times the 10000 used for the micro.
        /// </summary>
        public const int WAITFORDSPREADY_TIMEOUT = 120000;
        public const int WAITFORMICROREADY_TIMEOUT = 10000;
        public const int UPDATEFIRMWARE_WAITFORTARGETFW = 1000;
        public const int UPDATEFIRMWARE_WAITFORBOOTLOADER = 500;
        public const int FIRCUSTOM_TIMEOUT = 10000;
        public const int FINALIZE_TIMEOUT = 30000;
        public const int AUTOSAVE_TIMEELAPSE = 30000;
        public const int AUTODISCOVERY_TIMEELAPSE = 20000;
        public const int AUTOSAVEHWPRESET_TIMEELAPSE = 1000;
        public const int RECTEMP_INTERVAL = 10000;
        public const int RMAOFFLINEREPORT_TIMEELAPSE = 30000;
        public const int NETWORKLISTENING_TIMEELAPSE = 30000;

        /// <summary>
        /// The device master gain tops out at 0, so it never rises above unity.
        /// </summary>
        public const double DEVICE_MASTERGAIN_MINVAL = -96;
        public const double DEVICE_MASTERGAIN_MAXVAL = 0;

        //DIAGNOSTICS
        public const int DIAGNOSTICS_MAXRECLEN = 58;
        public const double DIAGNOSTICS_TIMEOUT = 600;

        //FILES
        public const string FILEFW_EXT = ".bin";
        /// <summary>
        /// UPDATEFW_FILEHEADER, UPDATEFWv2_FILEHEADER and UPDATEFWwCONF_FILEHEADER each have 23
        /// characters, while UPDATEBTFW_FILEHEADER has 20.
        /// </summary>
        public const string UPDATEFW_FILEHEADER = "NUCOREOEMSPEAKER_FWFILE";
        public const string UPDATEFWv2_FILEHEADER = "NUCROEMSPEAKER_FWFILEv2";
        public const string UPDATEBTFW_FILEHEADER = "NOS_BLUETOOTH_FWFILE";
        public const string UPDATEFWwCONF_FILEHEADER = "NOS__FWFILE__wCONFIG___";
        /// <summary>
        /// The header data length of 4096 equals UPDATEFW_BOARDINFO_MAXLEN and MEMFLESH_SECTORLEN.
        /// </summary>
        public const int UPDATEFW_HEADERDATA_LEN = 4096;
        public const int UPDATEFW_BOARDINFO_MAXLEN = 4096;

        /// <summary>
        /// Each saved file type below pairs an extension with a header string. PATH_AUTOSAVEFILE
        /// uses this same .nuc extension.
        /// </summary>
        public const string FILESETUP_EXT = ".nuc";
        public const string FILESETUP_HEADER = "NUCOREOEMSPEAKER";
        public const string PATH_AUTOSAVEFILE = "autosave.nuc";

        public const string TEMPREC_EXT = ".rec";
        public const string TEMPREC_HEADER = "NUCORETREC";

        public const string FILEDEVICE_EXT = ".dev";
        public const string FILEDEVICE_HEADER = "NUCOREDEVICE";
        /// <summary>
        /// Both device headers go with the one .dev extension above, and FILENAME_PERCEPTASIO also
        /// ends in .dev, so the extension alone does not tell these files apart.
        /// </summary>
        public const string FILEADMINDEVICE_HEADER = "NOSADMIN-DEV";

        public const string FILEMODULE_EXT = ".mod";
        public const string FILEMODULE_HEADER = "NUCOREMODULE";

        public const string FILEDANTE_EXT = ".dcf";
        public const string FILEDANTE_HEADER = "NUCOREDANTE";

        public const string FILEPRESET_EXT = ".prs";
        public const string FILEPRESET_HEADER = "NUCOREOEMPRESET";

        public const string FILESPEAKER_EXT = ".spk";
        public const string FILESPEAKER_HEADER = "SPEAKERPRESET";

        public const string FILEMAP_EXT = ".map";
        public const string FILEMAP_HEADER = "NUCOREMAP";

        public const string FILEZONE_EXT = ".zn";
        public const string FILEZONE_HEADER = "NUCOREZONE";

        public const string FILEMULTIPOINT_EXT = ".mpt";
        public const string FILEMULTIPOINT_HEADER = "MULIPOINT";

        public const string FILEFIR_EXT = ".fir";
        public const string FILEFIR_HEADER = "NUCOREFIR";

        public const string FILEPERCEPT_EXT = ".prc";
        public const string FILEPERCEPT_HEADER = "NUCOREPERCEPT";

        public const string HEADER_ACQFILTER = "Acq-Filter";

        public const string DIAGNOSTICS_EXT = ".dat";

        public const string FILEDUMPMEM_EXT = ".mem";
        public const string FILEDUMPMEM_HEADER = "NUCOREOEMMEMORY";

        public const string FILEVCBPRESET_EXT = ".solnerex";
        public const string FILEVCBPRESET_HEADER = "NUCOREOEMVCB";

        public const string FILEANAVAILABLE_HEADER = "SNLIST";
        /// <summary>
        /// The header string "SNLIST" has 6 characters, while this length is 8. The two are
        /// separate literals, so changing one does not change the other.
        /// </summary>
        public const int FILEANAVAILABLE_HEADER_LEN = 8;

        public const string BLUETOOTHFW_STARTLABEL = "ADDR";
        /// <summary>
        /// Each label is exactly its _LEN value, 4 characters. Keep the pair in step if a label
        /// changes.
        /// </summary>
        public const int BLUETOOTHFW_STARTLABEL_LEN = 4;

        public const string BLUETOOTHFW_DATALABEL = "DATA";
        public const int BLUETOOTHFW_DATALABEL_LEN = 4;

        public const int WIZARDIDENT_MAXSIDE = 3;
        public const float WIZARDIDENT_SWEEPFREQMIN_SPEAKER = 20; // Hz
        public const float WIZARDIDENT_SWEEPFREQMIN_SHAKER = 50; // Hz
        public const float WIZARDIDENT_SWEEPFREQMAX = 22000; // Hz
        /// <summary>
        /// The sub sweep of 10 to 200 is far narrower than the speaker sweep of 20 to 22000 above.
        /// </summary>
        public const float WIZARDIDENT_SWEEPFREQMIN_SUB = 10.0f;
        public const float WIZARDIDENT_SWEEPFREQMAX_SUB = 200.0f;
        /// <summary>
        /// The identification wait of 45000 is fifteen times the phantom-enable wait of 3000.
        /// </summary>
        public const int WIZARDIDENT_IDENTPROC_TIMEELAPSE = 45000;
        public const int WIZARDIDENT_ENABLEPHANTOM_TIMEELAPSE = 3000;

        public const int WIZARDIDENT_STOP = 0x0E;
        public const int PERCEPT_MAXFRONTPERSIDE = 4;
        public const int WIZARDIDENT_MICTH = 0x16;

        //NETWORK
        public const int CONNECTSOCKET_MINATTEMPT = 1;
        /// <summary>
        /// Connection attempts range from a minimum of 1 to a standard of 3.
        /// </summary>
        public const int CONNECTSOCKET_STDATTEMPT = 3;
        /// <summary>
        /// UInt32.MaxValue is 0xFFFFFFFF, the same 32-bit pattern as a signed -1.
        /// </summary>
        public const UInt32 SOCKET_ERROR = UInt32.MaxValue;
        public const int KEEPALIVECURR_TIMEELAPSE = 20;
        public const int KEEPALIVEALL_TIMEELAPSE = 50;
        public const int NUMATTEMPT_KEEPALIVE = 3;
        public const int NUMATTEMPT_INSTANDBY = 5;

        public const int KEEPALIVECURR_AMPLIMONITOR_FREQ = 5;
        public const int KEEPALIVECURR_CPUMONITOR_FREQ = 26;
        public const int RECONNECTDEVICE_TIMEELAPSE = 20000;
        public const int RECONNECT_MAXATTEMPT = 3; //max attempt to reconnect after connection lost
        /// <summary>
        /// The factory-default timeout is 12 times the standard message timeout: 60000 / 5000 = 12.
        /// </summary>
        public const UInt32 STANDARDMSG_TIMEOUT = 5000;
        public const UInt32 FACTORYDEF_TIMEOUT = 60000;
        /// <summary>
        /// 31000 lies inside the 0 to 65535 port range.
        /// </summary>
        public const int DEFAULT_SWPORT_DISCOVERY = 31000;
        public const int DISCOVERYIP_MAXLISTCOUNT = 6;
        public const int LICENCE_MAXARRAY = 13;
        public const int LICENCE_RC4KEY_OFFSET = 657;
        /// <summary>
        /// 10 * 1000 is folded to 10000 at compile time.
        /// </summary>
        public const int NETWORKSTOPIDENTIFY_TIMEELAPSE = 10 * 1000;

        //ANC 
        public const double ANC_MU_MINVAL = 1E-10;
        /// <summary>
        /// The lower bound of 1e-10 equals EPSILON, and the upper bound is 0.1.
        /// </summary>
        public const double ANC_MU_MAXVAL = 0.1;
        /// <summary>
        /// The FIR length can reach 512, twice the IR length limit of 256, and both start at 8.
        /// </summary>
        public const int ANC_FIRLEN_MINVAL = 8;
        public const int ANC_FIRLEN_MAXVAL = 512;
        public const int ANC_IRLEN_MINVAL = 8;
        public const int ANC_IRLEN_MAXVAL = 256;
        public const double ANC_INPUTTH_MINVAL = -120.0;
        public const double ANC_INPUTTH_MAXVAL = 0.0;
        public const double WIZARDANC_SWEEPFREQMIN = 20; //Hz
        public const double WIZARDANC_SWEEPFREQMAX = 20000; //Hz
        public const int ANCUPDATEVAL_TIMEELAPSE = 200;
        public const int ANC_NUMDISPLAYPATH = 2; //Prediction 1->2 and 2->1

        public const int ANCIR_PKGLEN = 256;
        /// <summary>
        /// Four packets of 256 give 4 × 256 = 1024, so changing ANCIR_PKGLEN scales this length
        /// too.
        /// </summary>
        public const int ANC_IRLEN = (4 * ANCIR_PKGLEN);
        public const int ANC_WFILTER_MAXLEN = 512;
        public const int ANC_INTERP_FACT = 4;
        public const int ANC_NUMCH = 4;
        public const int ANC_NUMREF = 2;
        /// <summary>
        /// Four channels plus two references give 4 + 2 = 6 inputs in total.
        /// </summary>
        public const int ANC_NUMINTOT = (ANC_NUMCH + ANC_NUMREF);
        public const int ANC_NUMMAX = 2;

        //3D AUDIO
        public const int AUDIO3D_NUMELEMMAX = 5;
        public const int AUDIO3D_NUMSELBLOCKS = 4;
        public const int AUDIO3D_SYNCSTEP = 5;

        //EQ DYN
        public const double EQDYN_DYNAMICS_MINVAL = 0.0;
        public const double EQDYN_DYNAMICS_MAXVAL = 40.0;
        public const double EQDYN_SIDECHFREQ_MINVAL = 10.0;
        public const double EQDYN_SIDECHFREQ_MAXVAL = 20000.0;
        public const double EQDYN_ATTACK_MINVAL = 0.0;
        public const double EQDYN_ATTACK_MAXVAL = 1000.0;
        public const double EQDYN_RELEASE_MINVAL = 0.0;
        public const double EQDYN_RELEASE_MAXVAL = 10000.0;
        public const double EQDYN_THRESHOLD_MAXVAL = 0.0;
        /// <summary>
        /// This -70 to 0 threshold range matches COMPRESSOR_THRESHOLD, but it is a separate
        /// constant.
        /// </summary>
        public const double EQDYN_THRESHOLD_MINVAL = -70.0;
        public const int EQDYN_DISPLAY_UPDATE = 10;

        //EQ ZONE
        public const int NUMBAND_ZONE = 3;
        /// <summary>
        /// The bass range of 100 to 1000 and the treble range of 2000 to 10000 don't overlap; the
        /// values between 1000 and 2000 belong to neither.
        /// </summary>
        public const double EQZONE_FREQBASS_MINVAL = 100.0;
        public const double EQZONE_FREQBASS_MAXVAL = 1000.0;
        public const double EQZONE_FREQTREBLE_MINVAL = 2000.0;
        public const double EQZONE_FREQTREBLE_MAXVAL = 10000.0;

        //NOISE MASKING
        public const int NOISEMASKING_NUMCH = 8;
        public const int REALTIMECURVE_TIMEELAPSE = 300; //ms
        public const double NOISEMASKING_ATH_MINVAL = -250.0;
        public const double NOISEMASKING_ATH_MAXVAL = 0.0;
        /// <summary>
        /// 1 / 10000 = 0.0001 and 1 - 0.0001 = 0.9999, so the time-average factor never reaches 0
        /// or 1.
        /// </summary>
        public const double NOISEMASKING_TIMEAVG_MINVAL = 1.0 / 10000.0;
        public const double NOISEMASKING_TIMEAVG_MAXVAL = 1.0 - (1.0 / 10000.0);
        public const double NOISEMASKING_RATIO_MINVAL = 0.0;
        public const double NOISEMASKING_RATIO_MAXVAL = 20.0;
        public const double NOISEMASKING_MUSICTH_MINVAL = -119.9;
        public const double NOISEMASKING_MUSICTH_MAXVAL = 0.0;
        public const double NOISEMASKING_SMOOTHATTACK_MIN = 0.1;
        public const double NOISEMASKING_SMOOTHATTACK_MAX = 40.0;
        /// <summary>
        /// The release range is the attack range with its sign flipped, -40 to -0.1 against 0.1 to
        /// 40, so neither range includes 0.
        /// </summary>
        public const double NOISEMASKING_SMOOTHRELEASE_MIN = -40.0;
        public const double NOISEMASKING_SMOOTHRELEASE_MAX = -0.1;
        public const double NOISEMASKING_SMOOTHINC_MIN = 0.01;
        public const double NOISEMASKING_SMOOTHINC_MAX = 10.0;
        public const double NOISEMASKING_RANGE_MINFREQ = 0.0;
        public const double NOISEMASKING_RANGE_MAXFREQ = 20000;
        public const double NOISEMASKING_RANGE_MINGAIN = 0.1;
        public const double NOISEMASKING_RANGE_MAXGAIN = 40.0;

        //DELAY BLOCK
        public const int DELAYVAL_MIN_mt = 0;
        public const int DELAYVAL_MAX_SMALL_mt = 10;
        public const int DELAYVAL_MAX_BIG_mt = 100;
        public const int DELAYVAL_MAX_OVERLAY_mt = 1;
        public const int DELAYUPDATEVAL_TIMEELAPSE = 200;

        //GAIN BLOCK
        public const double GAIN_MAXVAL = 18.0;
        /// <summary>
        /// The block gain spans -72 to +18.
        /// </summary>
        public const double GAIN_MINVAL = -72;
        public const int GAINUPDATEVAL_TIMEELAPSE = 50;

        //COMPRESSOR BLOCK
        public const double COMPRESSOR_ATTACK_MINVAL = 0.0;
        public const double COMPRESSOR_ATTACK_MAXVAL = 100.0;
        public const double COMPRESSOR_RELEASE_MINVAL = 0.0;
        public const double COMPRESSOR_RELEASE_MAXVAL = 1000.0;
        public const double COMPRESSOR_THRESHOLD_MAXVAL = 0.0;
        public const double COMPRESSOR_THRESHOLD_MINVAL = -70.0;
        public const double COMPRESSOR_RATIO_MAXVAL = 30.0;
        /// <summary>
        /// The ratio bounds run from 1 to 30, so the ratio never drops below 1:1.
        /// </summary>
        public const double COMPRESSOR_RATIO_MINVAL = 1.0;

        //LIMITER BLOCK
        public const double LIMITER_LOOKAHEAD_MINVAL = 0.0;
        public const double LIMITER_LOOKAHEAD_MAXVAL = 2.0;
        public const double LIMITER_ATTACK_MINVAL = 0.0;
        public const double LIMITER_ATTACK_MAXVAL = 100.0;
        public const double LIMITER_RELEASE_MINVAL = 0.0;
        public const double LIMITER_RELEASE_MAXVAL = 1000.0;
        public const double LIMITER_THRESHOLD_MAXVAL = 0.0;
        /// <summary>
        /// The limiter threshold floor of -40 is higher than the compressor floor of -70.
        /// </summary>
        public const double LIMITER_THRESHOLD_MINVAL = -40.0;
        public const double LIMITERHW_THRESHOLD_MAXVAL = 200;   //special handling for hardware >100% threshold
        public const int LIMITERUPDATEVAL_TIMEELAPSE = 100;

        //MIXER BLOCK
        public const double MIXER_MAXVAL_perc = 100.0;
        /// <summary>
        /// The mixer keeps two scales: 0 to 100 in percent and -50 to 0 in dB.
        /// </summary>
        public const double MIXER_MINVAL_perc = 0.0;
        public const double MIXER_MAXVAL_dB = 0.0;
        public const double MIXER_MINVAL_dB = -50.0;

        //FIR BLOCKS
        public const double FIRFILTER_FREQ_MINVAL = 10.0;
        /// <summary>
        /// The FIR frequency range reaches 22000, above the 20000 top of the IIR, VBASS and XOVER
        /// ranges.
        /// </summary>
        public const double FIRFILTER_FREQ_MAXVAL = 22000.0;
        public const double FIRFILTER_RIPPLEPASS_dB_MINVAL = -60.0;
        public const double FIRFILTER_RIPPLEPASS_dB_MAXVAL = 10.0;
        /// <summary>
        /// Each default lies inside its own range: 0.1 within -60 to 10 for dB, and 0.001 within
        /// 0.0001 to 2 for linear.
        /// </summary>
        public const double FIRFILTER_RIPPLEPASS_dB_DEFAULT = 0.1;
        public const double FIRFILTER_RIPPLEPASS_lin_MINVAL = 0.0001;
        public const double FIRFILTER_RIPPLEPASS_lin_MAXVAL = 2;
        public const double FIRFILTER_RIPPLEPASS_lin_DEFAULT = 0.001;
        public const double FIRFILTER_RIPPLESTOP_MINVAL = 6.0;
        public const double FIRFILTER_RIPPLESTOP_MAXVAL = 100.0;
        public const double FIRFILTER_TBAND_MINVAL = 1;
        public const double FIRFILTER_TBAND_MAXVAL = 22000;
        public const int FIR_DECMAX = 16;

        //IIR BLOCKS
        public const double IIRFILTER_FREQ_MINVAL = 10.0;
        public const double IIRFILTER_FREQ_MAXVAL = 20000.0;

        //VBASS BLOCK
        public const double VBASS_FREQ_MINVAL = 10.0;
        public const double VBASS_FREQ_MAXVAL = 20000.0;
        public const double VBASS_ALPHABETA_MINVAL = 0.0;
        public const double VBASS_ALPHABETA_MAXVAL = 1.0;
        public const double VBASS_GAIN_MINVAL = -12;
        public const double VBASS_GAIN_MAXVAL = 12;

        //XOVER BLOCK
        public const double XOVER_FREQ_MINVAL = 10.0;
        public const double XOVER_FREQ_MAXVAL = 20000.0;

        //PROBE
        public const int NUMPROBE_MAX = 10;
        public const int NUMPROBEARITHMETICS_MAX = 5;
        public const int NUMARITHMETICS_FACTORS = 6;

        //GROUP SETTINGS
        public const double GROUP_DELAY_MINVAL_mt = -100.0;
        /// <summary>
        /// The group sample rate default of 48000 equals PERCEPT_SAMPLERATE, but the two are
        /// separate constants.
        /// </summary>
        public const double GROUP_DELAY_MAXVAL_mt = 100.0;
        public const int GROUP_SAMPLERATE_DEFAULT = 48000;
        public const int GROUPUPDATEVAL_TIMEELAPSE = 200; //ms
        /// <summary>
        /// 0xFF2D9948 is opaque with red 2D, green 99 and blue 48, in the same packing as the
        /// palette colors.
        /// </summary>
        public const uint GROUP_COLOR_DEFAULT = 0xFF2D9948;
        public const string VCB_DEFAULTGROUP_NAME = "VCB_DefGrp";
        public const int VCB_DEFAULTGROUP_DSPIDX = 0;
        public const int VCB_SYSGROUP_DSPIDX = 3;

        //SPEAKER BLOCKS
        public const double SPEAKERBLK_DELAYVAL_MIN = -100;
        public const double SPEAKERBLK_DELAYVAL_MAX = 100;
        public const double SPEAKERBLK_GAINVAL_MIN = -72.0;
        public const double SPEAKERBLK_GAINVAL_MAX = 12.0;
        public const int SPEAKERBLK_NAMEMAXLEN = 50;
        /// <summary>
        /// UInt32.MaxValue marks an undefined speaker block, the same value PRESETID_EMPTY and
        /// ZONE_UNDEF use.
        /// </summary>
        public const uint SPEAKERBLK_IDNOTDEF = UInt32.MaxValue;

        /// <summary>
        /// Full opacity is 1.0 and highlighting uses 0.2, which lies between
        /// CONTROL_NOTINAPP_OPACITY (0.1) and CONTROL_DISABLE_OPACITY (0.4).
        /// </summary>
        public const double NORMAL_OPACITY = 1.0;
        public const double FORHIGHLIGHTING_OPACITY = 0.2;
        public const int SPEAKERBLOCKUPDATEVAL_TIMEELAPSE = 200;

        //SOURCES
        public const double SOURCESMAN_ATTACK_MINVAL = 5.0;
        public const double SOURCESMAN_ATTACK_MAXVAL = 30000.0;
        /// <summary>
        /// Defined from SOURCESMAN_ATTACK_MINVAL, so the default always equals the minimum, 5.0,
        /// and moves with it if the minimum changes.
        /// </summary>
        public const double SOURCESMAN_ATTACK_DEFAULT = SOURCESMAN_ATTACK_MINVAL;
        public const double SOURCESMAN_RELEASE_MINVAL = 5.0;
        public const double SOURCESMAN_RELEASE_MAXVAL = 30000.0;
        /// <summary>
        /// The release default of 5000 lies inside the 5 to 30000 range.
        /// </summary>
        public const double SOURCESMAN_RELEASE_DEFAULT = 5000;
        public const double SOURCESMAN_THRESHOLD_MINVAL = -90.0;
        public const double SOURCESMAN_THRESHOLD_MAXVAL = 0.0;
        /// <summary>
        /// The threshold default of -80 sits 10 above the -90 floor.
        /// </summary>
        public const double SOURCESMAN_THRESHOLD_DEFAULT = -80.0;
        public const int SOURCE_ICONTYPE_NUMMAX = 16;
        public const double SOURCE_GAIN_MINVAL = -96.0;
        public const double SOURCE_GAIN_MAXVAL = 12;

        //STANDBY BLOCK
        public const double STANDBYPARAMS_TIMETO_MINVAL = 0.0;
        public const double STANDBYPARAMS_TIMETO_MAXVAL = 3600.0;
        public const double STANDBYPARAMS_WEAKUP_MINVAL = 1.0;
        public const double STANDBYPARAMS_WEAKUP_MAXVAL = 60.0;
        public const double STANDBYPARAMS_THRESHOLD_MINVAL = -90.0;
        public const double STANDBYPARAMS_THRESHOLD_MAXVAL = 0.0;
        /// <summary>
        /// The wake-up threshold bounds are ints, 5 to 20, while the other standby bounds are
        /// doubles.
        /// </summary>
        public const int STANDBYPARAMS_WEAKUPTHRE_MINVAL = 5;
        public const int STANDBYPARAMS_WEAKUPTHRE_MAXVAL = 20;

        //MASTER GAIN ZONE
        public const double GAINZONE_MAXVAL = 0.0;
        public const double GAINZONE_MINVAL = -72.0;

        //MICZONE BLOCK
        public const int MICZONE_FRONTOFFSET = 128;

        //ZONE
        public const double ZONE_SOURCEGAIN_OFFSET = 0.0;

        //GENERATE SOURCE
        public const double GENERATE_GAINDEFAULT = -60d;
        /// <summary>
        /// An enum member is allowed as a const, so this default is also copied into callers at
        /// compile time.
        /// </summary>
        public const CommonDefLibrary.GenerateType GENERATE_SIGNTYPEDEFAULT = CommonDefLibrary.GenerateType.WhiteNoise;
        public const double GENERATE_FREQDEFAULT = 1000d;
        public const double GENERATE_GAIN_MINVAL = -72;
        public const double GENERATE_GAIN_MAXVAL = 0;
        public const double GENERATE_FREQ_MINVAL = 20;
        public const double GENERATE_FREQ_MAXVAL = 20000;
        /// <summary>
        /// 1024 × 4 = 4096 for the default pulse length, inside the range of 32 to 384 × 500 =
        /// 192000.
        /// </summary>
        public const int GENERATE_PULSELENDEFAULT = (1024 * 4);
        public const int GENERATE_PULSELEN_MINVAL = 32;
        public const int GENERATE_PULSELEN_MAXVAL = (384 * 500);

        //PERCEPT
        public const int PERCEPT_SAMPLERATE = 48000;
        public const string PERCEPT_TMPDIR = "tmpnos";
        public const int PERCEPT_EXECTIMEOUT = 30 * 1000; //30 seconds
        public const double PERCEPT_MAXCOUNTDOWN = 30; //signal timeout, 30 seconds
        public const int PERCEPT_NUMBAND = 45;
        public const int PERCEPT_GAINMAX_VALMAX = 24;
        public const int PERCEPT_GAINMAX_VALMIN = 1;
        public const int PERCEPT_MAXSIDE = 6;
        public const int PERCEPT_MAXGROUP = 6;
        public const int PERCEPT_OUTGAIN_VALMIN = -24;
        public const int PERCEPT_OUTGAIN_VALMAX = 24;
        public const double PERCEPT_PHASEEQ_RANGE_FREQMIN = 30;
        public const double PERCEPT_PHASEEQ_RANGE_FREQMAX = 18000;
        public const string PERCEPT_FILTERCAPT = "Percept Filter";
        public const int PERCEPT_MAXSOS = 15; //maximum number of filter stages, 30 taps.
        public const int PERCEPT_FDWMODEL_MAXSMOOTH = 100;
        public const int PERCEPT_FDWMODEL_MINSMOOTH = 1;
        /// <summary>
        /// 32768 is 2^15.
        /// </summary>
        public const int PERCEPT_IIRRESOLUTION = 32768;
        public const int PERCEPT_NUMALLPASS = 3;
        /// <summary>
        /// The default crossover of 80 is below both the maximum of 150 and the LFE frequency of
        /// 120.
        /// </summary>
        public const double HOMETHEATER_LFE_FREQ = 120.0;
        public const double HOMETHEATER_XOVER_MAXFREQ = 150.0;
        public const double HOMETHEATER_XOVER_DEFAULTFREQ = 80.0;
        public const int HOMETHEATER_SOURCE_TYPEICON = 10;

        //WIZARDIDENT
        public const int WIZARDIDENT_SWEEPLEN_NOMINALE = (1 << 14);
        /// <summary>
        /// The reduced nominal sweep is 14 × 1024 = 14336, below the nominal 1 &lt;&lt; 14 = 16384.
        /// The real sweep, 1 &lt;&lt; 15 = 32768, is twice the nominal.
        /// </summary>
        public const int WIZARDIDENT_SWEEPLEN_NOMINALE_RED = (14 * 1024);
        public const int WIZARDIDENT_SWEEPLEN_REALE = (1 << 15); //same of the firmware
        public const int WIZARDIDENT_SWEEPREPT = 3;
        /// <summary>
        /// The IR length is 1 &lt;&lt; 13 = 8192, and the magnitude length is (1 &lt;&lt; 12) + 1 =
        /// 4097, which is the N/2 + 1 bins of a real 8192-point spectrum.
        /// </summary>
        public const int WIZARDIDENT_LENIR = (1 << 13);
        public const int WIZARDIDENT_LENMAG = ((1 << 12) + 1);
        /// <summary>
        /// The minimum IR packet length is 1 &lt;&lt; 10 = 1024, and the _HL form is 1 &lt;&lt; 8 =
        /// 256.
        /// </summary>
        public const int WIZARDIDENT_IR_MINPKGLEN = (1 << 10);
        public const int WIZARDIDENT_IR_MINPKGLEN_HL = (1 << 8);
        /// <summary>
        /// (1 &lt;&lt; 14) + 1 = 16385, which is 32768 / 2 + 1 for the 32768-point
        /// WIZARDIDENT_FFTCOHRENCE. WIZARDIDENT_LENCOHRENCE has the same value.
        /// </summary>
        public const int WIZARDIDENT_LENGROUPDELAY = ((1 << 14) + 1);
        /// <summary>
        /// (1024 &gt;&gt; 3) + 1 = 128 + 1 = 129 points.
        /// </summary>
        public const int WIZARDIDENT_NUMPNTMAG = (1024 >> 3) + 1;
        public const int WIZARDIDENT_FFTCOHRENCE = (1 << 15);
        public const int WIZARDIDENT_LENCOHRENCE = ((1 << 14) + 1);

        public const string PERCEPT_FILENAME_PATHINFO = "pathinfo.dat";

        //PRESET
        public const int PRESETLIST_NUMMAX = 50;

        //DEV LOG
        public const int DEVLOG_MAXENTRIES = 12;

        //MISC
        public const int MEMFLESH_RECORDLEN = 1024;
        /// <summary>
        /// The (UInt16) cast keeps 4096 within 16 bits, and the value then widens to int, staying
        /// 4096. One sector holds 4096 / 1024 = 4 records of MEMFLESH_RECORDLEN.
        /// </summary>
        public const int MEMFLESH_SECTORLEN = (UInt16)4096;

        //AMP OVERVIEW
        public const double AMPOVERVIEW_LIMRELEASE_MINVAL = 0.0;
        /// <summary>
        /// The release, attack and lookahead bounds have the same values as the LIMITER_ ranges,
        /// but they are separate constants, so changing one set leaves the other alone.
        /// </summary>
        public const double AMPOVERVIEW_LIMRELEASE_MAXVAL = 1000.0;
        public const double AMPOVERVIEW_LIMATTACK_MINVAL = 0.0;
        public const double AMPOVERVIEW_LIMATTACK_MAXVAL = 100.0;
        public const double AMPOVERVIEW_LIMLOOKAHEAD_MINVAL = 0.0;
        public const double AMPOVERVIEW_LIMLOOKAHEAD_MAXVAL = 2.0;
        public const double AMPOVERVIEW_TH_MINVAL = 0.01;
        public const int AMPOVERVIEW_NUMMAXCLIPLED = 4;

        //Band frequency centers
        public static readonly float[] freqC = { 24.803f,
                                                     31.25f,   39.373f,  49.606f,  62.5f,    78.745f, 99.213f, 125.0f,   157.49f, 198.43f,  250.0f,   314.98f,
                                                    396.85f,    500.0f,  629.96f, 793.7f,  1000.0f,  1259.9f, 1587.4f,  2000.0f, 2519.8f, 3174.8f,  4000.0f, 5039.7f,
                                                   6349.6f,   8000.0f, 10079.0f, 12699.0f, 16000.0f, 20158.0f };

        /// <summary>
        /// freqC above holds 30 third-octave centers, each about 2^(1/3) ≈ 1.26 times the last:
        /// 1000 × 1.26 ≈ 1259.9. This array holds 30 rounded captions aligned index by index, so
        /// index 16 is 1000 in both. RTA_capt below holds 32 labels, whose "DC" and "20" shift it
        /// by two, so RTA_capt[i + 2] captions freqC[i]. The readonly keyword covers only the array
        /// references, so an element changed anywhere is seen by every reader.
        /// </summary>
        public static readonly int[] freqC_capt = {  25,   31,   40,   50,   63,   80,  100,  125,   160, 
                                                    200,  250,  315,  400,  500,  630,  800, 1000,  1200,  
                                                   1600, 2000, 2500, 3000, 4000, 5000, 6000, 8000,  10000,  12000,  16000, 20000 };
        //RTA bands names (from 20Hz to 20kHz) 
        public static readonly string[] RTA_capt = {"DC", "20",
                                                     "25",    "31",   "40",   "50",  "63",   "80",  "100",  "125",   "160", "200",   "250",   "315",
                                                    "400",   "500",  "630", "800", "1k", "1.2k", "1.6k", "2k", "2.5k", "3k",  "4k", "5k",
                                                    "6k",	 "8k", "10k", "12k", "16k", "20k"};

        /// <summary>
        /// Unlike the const members, these EQ bounds are mutable static fields: any code can
        /// reassign them at run time, and every later read sees the new value.
        /// </summary>
        public static float EQ_FREQ_MINVAL = 10.0f;
        public static float EQ_FREQ_MAXVAL = 20000.0f;
        public static float EQ_GAIN_MINVAL = -12.0f;
        public static float EQ_GAIN_MAXVAL = 12.0f;
        public static float EQ_QFACTOR_MINVAL = 0.1f;
        public static float EQ_QFACTOR_MAXVAL = 25;
        public static float EQ_ANGLE_MINVAL = -180.0f;
        public static float EQ_ANGLE_MAXVAL = 0;
        public static float EQ_RIPPLE_MINVAL = 0.1f;
        public static float EQ_RIPPLE_MAXVAL = 10.0f;
        /// <summary>
        /// 0x100 sets bit 8 alone, so OR-ing it onto a type code below 256 leaves the low byte
        /// unchanged.
        /// </summary>
        public static int EQTYPE_FLAGPARAMS = 0x100;

        //SOLNEREX PRESETTING
        public static float HEDDPRESET_GAIN_MINVAL = -4.0f;
        /// <summary>
        /// Gain -4 to 4 in steps of 1, frequency 30 to 46 in steps of 2, and delay -2 to 2 in steps
        /// of 0.5 each give nine positions: for gain, (4 - -4) / 1 + 1 = 9.
        /// </summary>
        public static float HEDDPRESET_GAIN_MAXVAL = 4.0f;
        public static float HEDDPRESET_GAIN_STEP = 1;
        public static float HEDDPRESET_PEQFREQ_MINVAL = 30.0f;
        public static float HEDDPRESET_PEQFREQ_MAXVAL = 46;
        public static float HEDDPRESET_PEQFREQ_STEP = 2;
        public static float HEDDPRESET_DAGAIN_MINVAL = -12;
        public static float HEDDPRESET_DAGAIN_MAXVAL = 12;
        public static float HEDDPRESET_DELAY_MINVAL = -2.0f;
        public static float HEDDPRESET_DELAY_MAXVAL = 2;
        public static float HEDDPRESET_DELAY_STEP = 0.5f;
        public static double HEDDBASS_DEFAULT_CUTOFF = 60.0;
        /// <summary>
        /// The balance range is symmetric, -6 to +6.
        /// </summary>
        public static double HEDDPRESET_BALANCE_MINVAL = -6.0;
        public static double HEDDPRESET_BALANCE_MAXVAL = 6.0;
        public static double HEDDPRESET_CARDIODDELAY = 2.15;  //ms

        //FAN SPEED
        public static int NUM_FANS = 4;
        /// <summary>
        /// The ordinary minimum is 1, while FANSPEED_MINVAL_SUPERADMIN lowers the floor to 0; the
        /// top stays at 100.
        /// </summary>
        public static int FANSPEED_MINVAL = 1;
        public static int FANSPEED_MINVAL_SUPERADMIN = 0;
        public static int FANSPEED_MAXVAL = 100;

        //HIGH PASS ORDER FILTER
        public static readonly FilterShapeCtrlState[] filterStateOrder = new FilterShapeCtrlState[]
                                                         {FilterShapeCtrlState.LP,
                                                          FilterShapeCtrlState.BP,
                                                          FilterShapeCtrlState.HP,
                                                          FilterShapeCtrlState.AP
                                                         };

        //PEQ GROUP BANDS
        public static int NUMBAND_PEQGROUP_DEFAULT = 5;
        /// <summary>
        /// Fifteen bands are defined against twelve in the UI form, and both are mutable statics.
        /// </summary>
        public static int NUMBAND_PEQGROUP_SOLNEREX = 15;
        public static int NUMBAND_PEQGROUP_SOLNEREX_forUI = 12;

        //Autoinit
        public static ulong AUTOINIT_FACTORYSN = UInt64.MaxValue;
        public static string AUTOINIT_SUCCESSSTRING = "success";
        /// <summary>
        /// This holds the text "false", not a bool, so it is matched as a string.
        /// </summary>
        public static string AUTOINIT_NOTEXISTSN = "false";

        //TEST PROD
        public static string TESTPROD_PASSED = "Passed";
        /// <summary>
        /// TESTPROD_NOTPASSED contains TESTPROD_PASSED as a substring, so only an exact comparison
        /// tells the two apart.
        /// </summary>
        public static string TESTPROD_NOTPASSED = "NOT Passed";
        public static string TESTPROD_DEFAULTNOTES = "Inserted by renleRel";
        public static int TESTPROD_WATCHDOG_ELAPSE = 30; //second
        public static string PATH_AUTOINIT_SETTINGS = "swsettings.xml";
    }
}
