/*
 * Declares plain data holders passed between device communication and processing code: network and
 * discovery records, per-device and per-channel info, real-time status snapshots with VU and flag
 * arrays, keep-alive settings and the parameters for a perceptual EQ computation. It also declares
 * enums for display scales, EQ types, file kinds, UI tabs, channel positions and discovery modes.
 * Most classes with arrays allocate them at fixed sizes in their constructors. The Copy and
 * CopyFrom methods write into the target's existing nested objects and arrays field by field, so a
 * copy does not share them with its source. A second namespace holds exception types for module
 * load failures and a single static stack of handlers that run, under a shared lock, when the app
 * domain unloads or the process exits.
 */
using System.Runtime.InteropServices;
using System.Collections;
using System;
using System.Collections.Generic;

namespace CommonDefLibrary
{
    /// <summary>
    /// The constructor allocates four bytes each for IP, Gateway and Submask and six for MAC, so
    /// callers can fill the arrays in place; DHCP starts off.
    /// </summary>
    public class NetworkInfoMan
    {
        public NetworkInfoMan() { IP = new byte[4]; Gateway = new byte[4]; Submask = new byte[4]; MAC = new byte[6]; bUseDHCP = false; }

        public byte[]       IP;
        public byte[]       Gateway;
        public byte[]       Submask;
        public byte[]       MAC;
        public bool         bUseDHCP;               // 使用DHCP...
    };

    /// <summary>
    /// One record per device found on the network. The constructor allocates only the four-byte
    /// address and the six-byte mac; name stays null and every numeric or bool field stays 0 or
    /// false until set.
    /// </summary>
    public class DiscoverdDeviceInfoMsgMan
    {
        public DiscoverdDeviceInfoMsgMan() { address = new byte[4]; mac = new byte[6]; }
        public byte[]       address;
        public int          port;
        public ulong        SN;
        public bool         bBusy;                  // use for filter append devices
        public bool         bBusy_byMe;             // busy byMe...
        public bool         bDHCP;
        public bool         isSWMock;
        public int          fw_rev;
        public FWType       fw_type;
        public int          multifw;
        public int          man_id;

        public string       name;
        public byte[]       mac;
    };

    /// <summary>
    /// Only mac (six bytes) and address (four bytes) are allocated; sw_rev and man_id start at 0.
    /// </summary>
    public class FingerprintInfoMsgMan
    {
        public FingerprintInfoMsgMan() { mac = new byte[6]; address = new byte[4]; }
        public int          sw_rev;
        public int          man_id;
        public byte[]       mac;
        public byte[]       address;
    };

    /// <summary>
    /// flags always starts as five zeroed ints; name and subscription stay null until assigned.
    /// </summary>
    public class DeviceDanteChInfoMan
    {
        public DeviceDanteChInfoMan() { flags = new int[5]; }
        public string name;
        public int SR;
        public bool bMute;
        public bool bEnable;
        public bool bValidData;
        public bool bCanRename;
        public string subscription;
        public int[] flags; /* UINT32_t* (Array of 5 uint32) */
    };

    /// <summary>
    /// product_version gets three ints, dante_version four and addr four bytes. txchannel and
    /// rxchannel are left null, and nothing here ties their lengths to num_txch or num_rxch, so
    /// whoever fills them must allocate them.
    /// </summary>
    public class DeviceDanteInfoMan
    {
        public DeviceDanteInfoMan() {
            product_version = new int[3];
            dante_version = new int[4];
            addr = new byte[4]; }
        public string name;
        public ulong dante_sn;
        public int[]/*UINT32 *(Array of 3 uint32)*/ product_version;
        public int[]/*UINT32 *(Array of 4 uint32)*/ dante_version;
        public string mf_name;
        public string model_name;
        public bool bCanRename;
        public int num_txch;
        public int num_rxch;
        public byte[] addr;
        public DeviceDanteChInfoMan[] txchannel;
        public DeviceDanteChInfoMan[] rxchannel;
    }

    public class DelayOutOfRangeFlagMan {
        public DelayOutOfRangeFlagMan() { bMinOutRange = false; bMaxOutRange = false; }
        /// <summary>
        /// Copies both flags from src; a null src throws NullReferenceException.
        /// </summary>
        public void Copy(DelayOutOfRangeFlagMan src) {
            bMinOutRange = src.bMinOutRange; 
            bMaxOutRange = src.bMaxOutRange;
        }
        public bool bMinOutRange;
        public bool bMaxOutRange;
    }

    public class WarningDelayFlagMan{
        public WarningDelayFlagMan(){
            delay_in = new DelayOutOfRangeFlagMan();
            delay_out = new DelayOutOfRangeFlagMan();
        }
        /// <summary>
        /// Writes into the existing delay_in and delay_out objects instead of taking src's
        /// references, so later changes to src do not show up here; both nested objects of src must
        /// be non-null.
        /// </summary>
        public void Copy(WarningDelayFlagMan src) {
            delay_in.Copy(src.delay_in);
            delay_out.Copy(src.delay_out);
        }
        public DelayOutOfRangeFlagMan delay_in;
        public DelayOutOfRangeFlagMan delay_out;
    }

    /// <summary>
    /// All three flags start false; Copy overwrites all three at once.
    /// </summary>
    public class ExternalChangedFlagMan{
        public bool status;
        public bool inProcessing;
        public bool inPending;

        public ExternalChangedFlagMan() {
            status = false;
            inProcessing = false;
            inPending = false;
        }
        public void Copy(ExternalChangedFlagMan src){
            status=src.status;
            inProcessing=src.inProcessing;
            inPending=src.inPending;
        }
    }

    public class UnstableFilterFlagMan{
        public UnstableFilterFlagMan() {
            eq1_in = false;
            eq2_in = false;
            eq1_out = false;
            eq2_out = false;
            percept_in = false;
            percept_out = false;
        }

        public void Copy(UnstableFilterFlagMan src) {
            eq1_in = src.eq1_in;
            eq2_in = src.eq2_in;
            eq1_out = src.eq1_out;
            eq2_out = src.eq2_out;
            percept_in = src.percept_in;
            percept_out = src.percept_out;
        }

        /// <summary>
        /// Returns true only when all six flags are false; a single set flag, for example
        /// percept_out, gives false. The U1 attribute marshals the result as one byte when the
        /// method is called across interop.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)] 
        public bool IsAllStable() {
            bool result = false;
            if( !eq1_in &&
                !eq2_in &&
                !eq1_out &&
                !eq2_out &&
                !percept_in &&
                !percept_out) {
                 result = true;
            }
            return result;
        }

        public bool eq1_in;
        public bool eq2_in;
        public bool eq1_out;
        public bool eq2_out;
        public bool percept_in;
        public bool percept_out;
    }

  /// <summary>
  /// Snapshot of real-time device state. The constructor fixes the array sizes: 32 entries for each
  /// vu array, 4 bytes for each flag array and 2 for debugvar. It also creates the nested flag
  /// objects that Copy later writes into.
  /// </summary>
  public class RealTimeInfoMan
  {
    public RealTimeInfoMan() {
      vu1 = new double[32]; vu2 = new double[32]; vu3 = new double[32]; vu4 = new double[32];
      vu5 = new byte[32]; vu6 = new byte[32]; vu7 = new double[32]; vu8 = new double[32];
      flag1 = new byte[4]; flag2 = new byte[4]; flag3 = new byte[4];
      flag4 = new byte[4]; flag5 = new byte[4]; flag6 = new byte[4];
      debugvar = new UInt32[2];
      BTname = string.Empty;
      warning_delay = new WarningDelayFlagMan();
      warning_unstable = new UnstableFilterFlagMan();
      bSourceChange = new ExternalChangedFlagMan();
      bExtChange = new ExternalChangedFlagMan();
      bDeviceEvent = new ExternalChangedFlagMan();
      bVoltRefChange = new ExternalChangedFlagMan();
    }

    /// <summary>
    /// Scalars and BTname are assigned, nested flag objects are copied into this instance's
    /// existing ones, and arrays are copied element by element. count_standby_error is not among
    /// the copied fields, so the target keeps its own count.
    /// </summary>
    public void Copy(RealTimeInfoMan src) {
      hRef = src.hRef;
      err = src.err;
      info_type = src.info_type;
      block_ref = src.block_ref;
      ch_ref = src.ch_ref;
      bStreaming = src.bStreaming;
      bSPDIF_datapresent = src.bSPDIF_datapresent;
      bIdentify = src.bIdentify;
      curr_temp = src.curr_temp;
      // Copied into the existing object rather than sharing src's, so src.bExtChange must be
      // non-null.
      bExtChange.Copy(src.bExtChange);
      bSourceChange.Copy(src.bSourceChange);
      bStandBy = src.bStandBy;
      bHighPowerState = src.bHighPowerState;
      bNeedRestart = src.bNeedRestart;
      bIdentEnd_DSPNotify = src.bIdentEnd_DSPNotify;
      bIdentEnd = src.bIdentEnd;
      bBusyInfo = src.bBusyInfo;
      bBTConnected = src.bBTConnected;
      bBTVisible = src.bBTVisible;
      BTname = src.BTname;
      bRTInfo_LowPower = src.bRTInfo_LowPower;
      bCPUOverload = src.bCPUOverload;
      bExtConnected = src.bExtConnected;
      cpu_load = src.cpu_load;
      bWatchdogRestart = src.bWatchdogRestart;
      dante_sample_rate = src.dante_sample_rate;
      bSpeakerPhase = src.bSpeakerPhase;
      bSpeakerPhase_Error = src.bSpeakerPhase_Error;
      bDeviceEvent.Copy(src.bDeviceEvent);
      bVoltRefChange.Copy(src.bVoltRefChange);
      input_ref = src.input_ref;
      output_ref = src.output_ref;
      bDiagnosticsRecEnd = src.bDiagnosticsRecEnd;
      bRTA1_DCneg = src.bRTA1_DCneg;
      bRTA2_DCneg = src.bRTA2_DCneg;
      bSOLNEREXAsteriskPos = src.bSOLNEREXAsteriskPos;
      warning_delay.Copy(src.warning_delay);
      warning_unstable.Copy(src.warning_unstable);
      // The element count comes from this instance's array. If a src array has been replaced with
      // a shorter one, Array.Copy throws ArgumentException; if it is longer, its extra elements
      // are ignored.
      System.Array.Copy(src.vu1, this.vu1, this.vu1.Length);
      System.Array.Copy(src.vu2, this.vu2, this.vu2.Length);
      System.Array.Copy(src.vu3, this.vu3, this.vu3.Length);
      System.Array.Copy(src.vu4, this.vu4, this.vu4.Length);
      System.Array.Copy(src.vu5, this.vu5, this.vu5.Length);
      System.Array.Copy(src.vu6, this.vu6, this.vu6.Length);
      System.Array.Copy(src.vu7, this.vu7, this.vu7.Length);
      System.Array.Copy(src.vu8, this.vu8, this.vu8.Length);
      System.Array.Copy(src.flag1, this.flag1, this.flag1.Length);
      System.Array.Copy(src.flag2, this.flag2, this.flag2.Length);
      System.Array.Copy(src.flag3, this.flag3, this.flag3.Length);
      System.Array.Copy(src.flag4, this.flag4, this.flag4.Length);
      System.Array.Copy(src.flag5, this.flag5, this.flag5.Length);
      System.Array.Copy(src.flag6, this.flag6, this.flag6.Length);
      System.Array.Copy(src.debugvar, this.debugvar, this.debugvar.Length);

    }

    public UInt32 hRef; // device handle reference

    public int err;
    public GetRTInfoMan info_type;
    public GetRTBlockInfoMan block_ref;
    public int ch_ref;

    public bool bStreaming;
    public bool bSPDIF_datapresent;
    public bool bIdentify;
    public byte curr_temp;
    public bool bStandBy;
    public bool bHighPowerState;
    public bool bNeedRestart;

    // count to restore normal mode from standby error
    public int count_standby_error;
    /// <summary>
    /// Copy carries this flag and bIdentEnd over separately, so each keeps its own value.
    /// </summary>
    public bool bIdentEnd_DSPNotify;
    public bool bIdentEnd;
    public bool bBusyInfo; // for some devices such as advanced 2/4 it notify server status
    public bool bBTConnected;
    public bool bBTVisible;
    public String BTname;
    public bool bRTInfo_LowPower;
    public bool bCPUOverload;
    public bool bExtConnected;
    public int cpu_load;

    public bool bWatchdogRestart;
    public int dante_sample_rate;

    public bool bSpeakerPhase;
    public bool bSpeakerPhase_Error;
    public ExternalChangedFlagMan bSourceChange;
    public ExternalChangedFlagMan bExtChange; // bExtChange.inProcessing
    public ExternalChangedFlagMan bDeviceEvent;
    public ExternalChangedFlagMan bVoltRefChange;

    public double input_ref;
    public double output_ref;
    public bool bDiagnosticsRecEnd;
    public bool bRTA1_DCneg;
    public bool bRTA2_DCneg;

    // HEDDA
    public bool bSOLNEREXAsteriskPos;

    // amplifier warning...
    public WarningDelayFlagMan warning_delay;
    public UnstableFilterFlagMan warning_unstable;

    // VU meter data
    public double[] vu1;
    public double[] vu2;
    public double[] vu3;
    public double[] vu4;
    public byte[] vu5;
    public byte[] vu6;
    public double[] vu7;
    public double[] vu8;

    public byte[] flag1;
    public byte[] flag2;
    public byte[] flag3;
    public byte[] flag4;
    public byte[] flag5;
    public byte[] flag6;

    // debug
    public UInt32[] debugvar;
  }

    public class AsyncModeMan
    {
        /// <summary>
        /// When the third argument is omitted, bUDPMsg is false. Each bool parameter is marshalled
        /// as one byte for interop callers.
        /// </summary>
        public AsyncModeMan([MarshalAs(UnmanagedType.U1)] bool _bSend, [MarshalAs(UnmanagedType.U1)] bool _bRcvd, [MarshalAs(UnmanagedType.U1)] bool _bUDPMsg = false) { bSend = _bSend; bRcvd = _bRcvd; bUDPMsg = _bUDPMsg; }
        /// <summary>
        /// Overwrites all three flags from src; a null src throws NullReferenceException.
        /// </summary>
        public void CopyFrom(AsyncModeMan src) { bSend = src.bSend; bRcvd = src.bRcvd; bUDPMsg = src.bUDPMsg; }

        public bool bSend; // for StoreAsync
        public bool bRcvd; // long msg resized msg
        public bool bUDPMsg; // for UDPMsg
    }

    /// <summary>
    /// There is no constructor, so all three flags start false.
    /// </summary>
    public class AsyncFlagMan
    {
        public bool bAllMsg;
        public bool bMultiPkg;
        public bool bChangePage;
    }


public class RTAKeepAliveParamsMan
{
    /// <summary>
    /// Defaults: unused, peak mode (bRMS false), idx 0 and direction 0, which is input.
    /// </summary>
    public RTAKeepAliveParamsMan() { bUsed=false; bRMS=false; idx=0; direction=0; }
	public void CopyFrom(RTAKeepAliveParamsMan src) { bUsed=src.bUsed; bRMS=src.bRMS; idx=src.idx; direction=src.direction; }
	public bool bUsed;
	public bool bRMS; // true == RMS or LINEAR, false == PEAK or TRUEPEAK
	public int idx; // [SSDEV2-6329] : will be renamed to text_idx in the future (represents position of the selected index of channels comboBox)
	public int direction; // direction of signal: 0:INPUT   1:OUTPUT 
};

public class KeepAliveParamsMan
{
	/// <summary>
	/// block_ref starts as NONE, which is 0x0F in GetRTBlockInfoMan, not 0. Both monitor
	/// frequencies start at -1, the voltage scale at _20V (value 1), the current scale at _10A
	/// (value 0), and two fresh RTA pin objects are created so that CopyFrom can write into them.
	/// </summary>
	public KeepAliveParamsMan() { 
        block_ref = GetRTBlockInfoMan.NONE; 
        iPg = 0; 
        ch0_meter = 0; 
        ch0_block = 0; 
        bPeak = false; 
        ch0_cpu = 0; 
        numCh = 0; 
        amplimonitor_freq = -1; 
        cpumonitor_freq = -1; 
        cpumonitor_numpag = 0; 
        bShortInfo = false;
        volt_max = VoltMaxScaleMan._20V; 
        amp_max = AmpMaxScaleMan._10A;
        rta_pin1  = new RTAKeepAliveParamsMan();
        rta_pin2 = new RTAKeepAliveParamsMan();
    }
    /// <summary>
    /// Scalars are assigned and the two RTA pin objects are copied in place, so src must have
    /// non-null rta_pin1 and rta_pin2.
    /// </summary>
    public void CopyFrom(KeepAliveParamsMan src) {
        block_ref = src.block_ref;
        iPg = src.iPg;
        ch0_meter = src.ch0_meter;
        ch0_block = src.ch0_block;
        bPeak = src.bPeak;
        ch0_cpu = src.ch0_cpu;
        numCh = src.numCh;
        amplimonitor_freq = src.amplimonitor_freq;
        cpumonitor_freq = src.cpumonitor_freq;
        cpumonitor_numpag = src.cpumonitor_numpag;
        bShortInfo = src.bShortInfo;
        volt_max = src.volt_max;
        amp_max = src.amp_max;
        rta_pin1.CopyFrom(src.rta_pin1);
        rta_pin2.CopyFrom(src.rta_pin2);
    }

	public GetRTBlockInfoMan block_ref;

	public int iPg;						// last refresh page...

	public int ch0_meter;				// last refresh meter ch
	public int ch0_block;				// last refresh meter block
	public bool bPeak; 					// using meter spectrum
	public int ch0_cpu;					// beginning CPU ch

	public int numCh;                   // for All (EQ/IIR/5 Band Compressor/Limiter/Compressor/Mixer)
	public int amplimonitor_freq;
	public int cpumonitor_freq;
	public int cpumonitor_numpag;
    public bool bShortInfo; 							// using spectral view

	public VoltMaxScaleMan volt_max;
	public AmpMaxScaleMan amp_max;
    public RTAKeepAliveParamsMan rta_pin1;
    public RTAKeepAliveParamsMan rta_pin2;
};

/// <summary>
/// Values count up from 0 in declaration order, so _10A is 0 and _200A is 4.
/// </summary>
public enum AmpMaxScaleMan
{
  _10A = 0,  /**< @brief current display 10A  */
  _20A,      /**< @brief current display 20A  */
  _50A,      /**< @brief current display 50A  */
  _100A,     /**< @brief current display 100A */
  _200A      /**< @brief current display 200A */
};

/// <summary>
/// PEQ5p2 through GroupPEQ5 take 1 to 4 implicitly. Values 5 and 6 are unused, and Cust15_Cascade,
/// Cust15_Parallel and EnumLast are pinned to 7, 8 and 9, with EnumLast one past the highest real
/// value; Unknown is -1.
/// </summary>
public enum EQType
{
    GEQ30 = 0,
    PEQ5p2,
    PEQ10,
    PhEQ,           // Implementation using fixed gain correction filters at different center frequencies
    GroupPEQ5,      // Implementation using parallel IIRs and Only half Q/gain Coefficients
    Cust15_Cascade = 7,     // Custom IIR with 6 cascaded filters
    Cust15_Parallel = 8,    // Custom IIR with 6 parallel filters
    EnumLast = 9,
    Unknown = -1
};

public enum DanteCommand
{
    NOPE = 0,
    SETMUTE,      //   1
    SETENABLE,    //   2
};   

/// <summary>
/// Each value doubles as the index of one file or data kind. The values are written out explicitly,
/// so reordering the lines does not renumber them.
/// </summary>
public enum CompVersion
{
    FILEMULTIPOINT = 0,     //  0  Multipoint setting file version
    TEMPREC        = 1,     //  1  recovery file from temporary directory version
    FILEPRESET     = 2,     //  2  preset file format version
    FILESETUP      = 3,     //  3  setup preset file format version
    FILESPEAKER    = 4,     //  4  speaker preset file format version
    FILEMODULE     = 5,     //  5  Setting file format (only one module) version
    FILEDEVICE     = 6,     //  6  DSP Device Setting File Format version
    FILETARGET     = 7,     //  7  Target EQ file format version
    FILEMAP        = 8,     //  8  py version (don't touch now)
    FILEZONE       = 9,     //  9  Zone preset file format version
    FILEFIR        = 10,    // 10 Convolution(firout) IR version
    FILEPERCEPT    = 11,    // 11 Perceptual EQ file format version
    UPDATEBTFW     = 12,    // 12 Bluetooth file format version , ex)file name EP3_PER0001.BTFW
    FILEFW_wCONFIG = 13,    // 13 Device firmware version (only for ADVANCED)
    FILEDUMPMEM    = 14,    // 14 Memory dump version
    FILEDANTE      = 15     // 15 Dante config version
};

// enum all button action of all tabs and modules. 
public enum ApplicationTab
{
    /// <summary>
    /// The negative members stand for groups or a fallback. From config = 0 onward each member
    /// takes the previous value plus one: eqin1 is 1, eqin2 is 27 and outmodule is 28. Inserting or
    /// removing a member therefore shifts the value of every later one.
    /// </summary>
    all = -99,
    allinput = -98,
    alloutput = -97,
    other = -1,
    //common button
    config = 0,
    eqin1,
    xover,
    eqout1,
    eqout2,
    delayin,
    gainin,
    delayout,
    gainout,
    limiter,
    compressor,
    firout,
    mixer,
    group,
    vbass,
    nmasking,
    iir,
    anc,
    phaseinv,
    eqdyn,
    speaker,
    audio3D,
    delayoverlay,
    gainoverlay,
    monitor,
    multilim,
    firin,
    eqin2,
    //module selector remote control
    outmodule,
    perceptout,
    inmodule,
    zone,
    perceptin,
    preset,
    mainctrl,
    global_inmodule,
    global_outmodule,
    //Global button
    pinin,
    /// <summary>
    /// pinin is 37, so pinout is 38 and xoMixerin is 39.
    /// </summary>
    pinout,
    xoMixerin,
    USER,
    EXIT,
    LICENCE,
    HELP,
    pinEnable,
    mixerTop,
    mixerApply,
    mixerEQ,
    eqArray,
    pinShading,
    eqRoomMap,
    timeDelayDly,
    timeDelayRTZ,
    timeDelayTAlign,
    fieldsMixer,
    fieldsGraph,
    zoneWaitingDelay,
    moduleManagement,
    ampliConfig,
    limitersHW,
    setBack,
    zoneWrapProcessingTowerTop,
    MATRIX,
    AMPLIFIER,
    GPIO,
    EXT_CONTROL,
    FIR,
    APP_SPKBLK_DELAY,
    APP_SPKBLK_GAIN,
    APP_DC_LIMITER,
    APP_DUCKER,
    APP_AIRCRAFTMASK_IN,
    APP_GENERAL,
    APP_SPKSETUP,
    APP_SOURCES,
    TAB_HPF,
    TAB_INPUT_2,
    TAB_OUTPUT_SELECT_MODE_SP2,
    TAB_OUT_BOOST_GAIN_SP2,
    TAB_PROTECT,
    INPUT_CORR,
    INPUT_XOVER,
    ACTIVATIONDELAY,
    DOWNMIX,
    NETWORK,
    VIEW,
    INPUT_GROUP,
    ADVANCED_NETWORK,
    FULLMAPPING,
    BLOCK_UNBLOCK_FEATURE,
    IO,
    BALANCE,
    SCOPE,
    ADMIN,
    LIVE,
    TUNING,
    RTA_ANALYZER,
    CUSTOMSETUP,
    SIGNALGEN,
    SPRING,
    LOG,
    PIQ_SPRING,
    FLEX_SPRING,
    DISCOVERY,
    IFIR,
    perceptPDQ,

};

public enum ConvolutionCutModeMan
{
    None = 0,      //0,  // not to cut Convolution (all samples)
    fromPeak = 1,  //1,  // to cut samples by left and right threshold before/after Peak
    firstDelay = 2, //2,  // to cut samples by left and right threshold in first IR delay
    secondDelay = 3//3   // to cut samples by left and right threshold in second IR delay    
};

/// <summary>
/// _10V through _40V are 0 to 3; KeepAliveParamsMan starts at _20V, which is 1.
/// </summary>
public enum VoltMaxScaleMan
{
  _10V = 0,   /**< @brief voltage display 10V */
  _20V,       /**< @brief voltage display 20V */
  _30V,       /**< @brief voltage display 30V */
  _40V        /**< @brief voltage display 40V */
};

public enum AtmosCh
{
  /// <summary>
  /// Left positions take 0 to 21 and right positions 22 to 43 in the same order, so each right
  /// value equals its left counterpart plus 22: LEFT_WIDE is 3 and RIGHT_WIDE is 25. Center, height
  /// and LFE positions take 44 to 51, and NUMMAX, 52, is the number of positions before it.
  /// </summary>
  LEFT               = 0,
  LEFT_SURROUND      = 1,
  LEFT_REAR_SURROUND = 2,
  LEFT_WIDE          = 3,
  LEFT_CENTER        = 4,

  LEFT_SURROUND_1      = 5,
  LEFT_FRONT_HEIGHT    = 6,
  LEFT_TOP_MIDDLE      = 7,
  LEFT_TOP_FRONT       = 8,
  LEFT_TOP_REAR        = 9,
  LEFT_REAR_HEIGHT     = 10,
  LEFT_SCREEN          = 11,
  LEFT_SURROUND_2      = 12,
  LEFT_CENTER_SURROUND = 13,
  LEFT_REAR_SURROUND_1 = 14,
  LEFT_REAR_SURROUND_2 = 15,
  LEFT_BINAURAL        = 16,
  LEFT_ONLY            = 17,
  LEFT_SURROUND_DIRECT = 18,
  LEFT_DOLBY_ATMOS_ENABLED = 19,
  LEFT_SURROUND_DOLBY_ATMOS_ENABLED = 20,
  LEFT_REAR_SURROUND_DOLBY_ATMOS_ENABLED = 21,
  RIGHT              = 22,
  RIGHT_SURROUND     = 23,
  RIGHT_REAR_SURROUND= 24,
  RIGHT_WIDE         = 25,
  RIGHT_CENTER       = 26,

  RIGHT_SURROUND_1      = 27,
  RIGHT_FRONT_HEIGHT    = 28,
  RIGHT_TOP_MIDDLE      = 29,
  RIGHT_TOP_FRONT       = 30,
  RIGHT_TOP_REAR        = 31,
  RIGHT_REAR_HEIGHT     = 32,
  RIGHT_SCREEN          = 33,
  RIGHT_SURROUND_2      = 34,
  RIGHT_CENTER_SURROUND = 35,
  RIGHT_REAR_SURROUND_1 = 36,
  RIGHT_REAR_SURROUND_2 = 37,
  RIGHT_BINAURAL        = 38,
  RIGHT_ONLY            = 39,
  RIGHT_SURROUND_DIRECT = 40,
  RIGHT_DOLBY_ATMOS_ENABLED = 41,
  RIGHT_SURROUND_DOLBY_ATMOS_ENABLED = 42,
  RIGHT_REAR_SURROUND_DOLBY_ATMOS_ENABLED = 43,
  CENTER             = 44,
  CENTER_SURROUND    = 45,
  CENTER_HEIGHT      = 46,
  SINGLE_HEIGHT      = 47,
  TOP_SURROUND       = 48,
  LFE              = 49,
  LFE_LEFT         = 50,
  LFE_RIGHT        = 51,
  NUMMAX           = 52
};

/// <summary>
/// Values are implicit: ALL is 0, byIP 1, bySN 2, FastUDP 3 and FastUDP_noList 4.
/// </summary>
public enum DiscoveryMode
{
    ALL = 0,
    byIP,
    bySN,
    FastUDP,
    FastUDP_noList
};

public enum EQFilterType
{
        // elements must match to treble_bass_applet enum
        Bell_Buttw     = 0,
        /// <summary>
        /// Every member has an explicit value, so reordering the lines does not change the numbers;
        /// LastEnum, 26, is one past Custom.
        /// </summary>
        Bell_Cheb1     = 1,
        ShelvingLP_6dB = 2,
        ShelvingHP_6dB = 3,
        ShelvingLP_12dB = 4,
        ShelvingHP_12dB = 5,
        LowPass_Buttw_6dB  = 6,  // ShelvingLP2
        LowPass_Cheb1_6dB  = 7,
        HighPass_Buttw_6dB = 8,  // ShelvingHP2
        HighPass_Cheb1_6dB = 9,
        LowPass_Buttw_12dB = 10, // ResonantLP
        LowPass_Cheb1_12dB = 11,
        HighPass_Buttw_12dB= 12, // ResonantHP
        HighPass_Cheb1_12dB= 13,
        BandPass_Buttw     = 14,
        BandPass_Cheb1     = 15,
        ResonantLP         = 16,
        ResonantHP         = 17,
        Notch              = 18,
        AllPass_angle      = 19,
        AllPass_180        = 20,
        BristowJohnson     = 21,
        ShelvingLP_VariQ   = 22,
        ShelvingHP_VariQ   = 23,
        LinkwitzTransform  = 24,
        Custom             = 25,
        LastEnum           = 26,
};

public enum EQDynCurve
{
        peq = 0,
        target = 1,
        current = 2,
};

/// <summary>
/// There is no constructor, so every field starts at 0. mSec and year are 16-bit; the other fields
/// are bytes limited to 0 through 255.
/// </summary>
public class NtpTimeMan{
    public UInt16 mSec;
    public Byte sec;
    public Byte min;
    public Byte hour;
    public Byte day;
    public Byte month;
    public UInt16 year;
};

public class PerceptThreadParamsMan
{
    /// <summary>
    /// Every array is allocated before Reset runs, because Reset indexes each of them. Sizes per
    /// instance: eqcurve has 213044 doubles (about 1.7 MB), iircasc_fgq has 39*30*2 = 2340,
    /// autotargetcurve has 4096+1 = 4097, alignedAP_forMain and alignedAP_forLFE have 520 each, and
    /// IRs_to_use has 45.
    /// </summary>
    public PerceptThreadParamsMan() { 
        eqcurve = new double[213044];
        xoverinfo = new double[52];
        bBassManagement = new bool[52];
        IRs_to_use = new int[45];
        alignedAP_forMain = new double[520];
        alignedAP_forLFE = new double[520];
        iircasc_fgq = new double[39*30*2];
        levelcheck  = new double[52];
        alignment  = new int[52];
        autotargetcurve = new double[4096+1];

        Reset();
    }
    
    /// <summary>
    /// Zeros every array in place, keeping the same array references, and sets numsos_FIRpIIR to
    /// 30. The other scalar fields are left as they were, so a reused instance keeps its old
    /// settings after Reset.
    /// </summary>
    public void Reset()
    {
        // This loop uses a fixed count of 45 rather than Length, so IRs_to_use must keep at least
        // 45 elements or Reset throws IndexOutOfRangeException.
        for(int i=0; i<45; i++ )
            IRs_to_use[i] = 0;

        numsos_FIRpIIR = 30;

        // These loops follow each array's own Length, so they still work if an array is replaced
        // with one of a different size.
        for(int i=0; i<eqcurve.Length; i++)             eqcurve[i] = 0.0;
        for(int i=0; i<xoverinfo.Length; i++)           xoverinfo[i] = 0.0;              //double[26] * 2
        for(int i=0; i<bBassManagement.Length; i++)     bBassManagement[i] = false;      //Main-26, LFE-26
        for(int i=0; i<IRs_to_use.Length; i++)          IRs_to_use[i] = 0;
        for(int i=0; i<alignedAP_forMain.Length; i++)   alignedAP_forMain[i] = 0.0;
        for(int i=0; i<alignedAP_forLFE.Length; i++)    alignedAP_forLFE[i] = 0.0;
        for(int i=0; i<levelcheck.Length; i++)          levelcheck[i] = 0.0;             //double[26] * 2
        for(int i=0; i<alignment.Length; i++)           alignment[i] = 0;                //int[26]    * 2
        for(int i=0; i<autotargetcurve.Length; i++)     autotargetcurve[i] = 0.0;        //MEASUREMENTLENGTH+1, double[MEASUREMENTLENGTH+1]
        for(int i=0; i<iircasc_fgq.Length; i++)         iircasc_fgq[i] = 0.0;
    }

	public bool bAutoTargetCalc;
    public int gainmax;
	public int irlen;
	public int irnum;
	public int eqlen;
	public double mod_freq_low;
	public double mod_freq_high;
	public double phase_freq_low;
	public double phase_freq_high;
	public double betaAP;
	public double[] eqcurve;
	public string nuts_path;
	public string tmpdir;
	public PerceptPrototypeMan prototype;
	public PerceptInvModelMan invmodel;
	public PerceptPreEqAlgoMan preeq;
	public PerceptEqTypeMan eqtype;
	public PerceptPhEqTypeMan pheqtype;
	public PerceptPhEqIRsMan phase_IRs_touse;
    public PerceptFilterTypeMan output_type;

    public int nsos;

    /// <summary>
    /// Set to 30 by the constructor and by every Reset; nsos has no default and stays 0 until
    /// assigned.
    /// </summary>
    public int numsos_FIRpIIR;
	public bool bPerceptOut;
	public bool bDoAlignment;
	public int grpdly_numap;
	public bool bChannels_proc;
	public bool bDebugCheck;
	public bool bInternalLevelCheck;
	public bool bInternalDistanceCheck;
	public bool bAutoXover;
	public bool bDipLimiting;
	public bool bMagnitudeLogOffset;

	public int outofband_numfilters; // [SSDEV2-9447]
	public double[] xoverinfo; // [26] for Main, [26] for LFE
    public int[] IRs_to_use;

    /// <summary>
    /// 52 entries, all false after construction or Reset.
    /// </summary>
    public bool[] bBassManagement;

    public int bassManAlignment;

	public double FDWcutoffFreq;
	public int FDWsmoothVal1;
	public int FDWsmoothVal2;
	public double VFScutoffFreq;
	public int VFSsmoothVal1;
	public int VFSsmoothVal2;
	public double PhFDWcutoffFreq;
	public int PhFDWsmoothVal1;
	public int PhFDWsmoothVal2;

	public double[] levelcheck; // [26] for Main, [26] for LFE
	public int[] alignment; // [26] for Main, [26] for LFE
	public double[] autotargetcurve; //MEASUREMENTLENGTH+1:4096+1
	public double graph_offset;
	public double[] alignedAP_forMain;
	public double[] alignedAP_forLFE;
	public double[] iircasc_fgq;
};

} // end namespace CommonDefLibrary

namespace CrtImplementationDetails
{
/// <summary>
/// Provides a message-only constructor, a message-plus-inner constructor and a protected
/// constructor that serialization uses to rebuild the exception.
/// </summary>
[System.Serializable]
internal class ModuleLoadException : System.Exception
{
    /// <summary>
    /// A fixed message text, exposed as a public constant on the type.
    /// </summary>
    public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

    /// <summary>
    /// Protected, so only deserialization and derived types call it; it restores only what the base
    /// Exception stored.
    /// </summary>
    protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
        base(info, context)
    {
    }

    public ModuleLoadException(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }

    public ModuleLoadException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// Adds a second exception, NestedException, alongside InnerException, so that both can be reported
/// together.
/// </summary>
[System.Serializable]
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    /// <summary>
    /// Placeholder {0} receives the type, {1} the message, {2} the inner exception text and {3} the
    /// nested exception text, with start and end marker lines around the last two.
    /// </summary>
    private const string formatString = "\n" + "{0}: {1}" + "\n" + "--- Start of primary exception ---" + "\n" + "{2}" + "\n" +
        "--- End of primary exception ---" + "\n" + "\n" +
        "--- Start of nested exception ---" + "\n" + "{3}" + "\n" +
        "--- End of nested exception ---" + "\n";

    public System.Exception NestedException
    {
        get
        {
            return m_NestedException;
        }
        set
        {
            m_NestedException = value;
        }
    }

    public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
        : base(message, innerException)
    {
        NestedException = nestedException;
    }

    public override string ToString()
    {

        // A null message, inner exception or nested exception becomes an empty string, so the
        // marker lines still print, with nothing between them.
        string innerExceptionString = (InnerException != null) ? InnerException.ToString() : string.Empty;
        string nestedExceptionString = (NestedException != null) ? NestedException.ToString() : string.Empty;

        return string.Format(formatString, GetType(), ((Message != null) ? (Message) : string.Empty), innerExceptionString, nestedExceptionString);
    }

    /// <summary>
    /// Stores NestedException under the key NestedException. The serialization constructor reads
    /// the same key back, so the two names must match.
    /// </summary>
    [System.Security.SecurityCritical]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("NestedException", NestedException, typeof(System.Exception));
    }

    protected ModuleLoadExceptionHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
        base(info, context)
    {
        // Restores the nested exception saved by GetObjectData; if null was stored,
        // NestedException is null again.
        NestedException = (System.Exception)(info.GetValue("NestedException", typeof(System.Exception)));
    }

    private System.Exception m_NestedException;
}

/**
* [SSDBUG-3576] C++/CLI DLL not working in Win7
*
* Registered handlers are called right before domain unload or process exit.
**/
//Stack is Last-in-first-out (LIFO) array for AddHandler..... 
internal class ModuleUninitializer : System.Collections.Stack
{
    [System.Security.SecuritySafeCritical]
    internal void AddHandler(System.EventHandler handler)
    {
        // lockTaken becomes true only when Monitor.Enter actually acquires the lock, so the
        // finally block releases only a lock that is held.
        bool lockTaken = false;
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            System.Threading.Monitor.Enter(_lockObj, ref lockTaken);
            // PrepareDelegate prepares the handler ahead of time, so calling it later from the
            // constrained region at unload does not require preparing it then.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
            //the last added item at the first is the first item : LIFO(Last IN First Out)
            this.Push(handler);
        }
        finally
        {
            if (lockTaken)
            {
                System.Threading.Monitor.Exit(_lockObj);
            }
        }
    }

    [System.Security.SecurityCritical]
    static ModuleUninitializer()
    {
        _lockObj = new object();
        _ModuleUninitializer = new ModuleUninitializer();
    }

    [System.Security.SecuritySafeCritical]
    private ModuleUninitializer()
    {
        // The same delegate is attached to both DomainUnload and ProcessExit, so either event runs
        // the registered handlers.
        System.EventHandler delegation = new System.EventHandler(SingletonDomainUnload);
        System.AppDomain.CurrentDomain.DomainUnload += delegation;
        System.AppDomain.CurrentDomain.ProcessExit += delegation;
    }

    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    private void SingletonDomainUnload(object source, System.EventArgs arguments)
    {
        bool lockTaken = false;
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            System.Threading.Monitor.Enter(_lockObj, ref lockTaken);
            foreach (System.EventHandler handler in this)
            {
                handler(source, arguments);
            }
        }
        finally
        {
            if (lockTaken)
            {
                System.Threading.Monitor.Exit(_lockObj);
            }
        }
    }

    /// <summary>
    /// Shared by AddHandler and SingletonDomainUnload, so registering a handler and running the
    /// handlers never overlap across threads.
    /// </summary>
    private static object _lockObj;

    /// <summary>
    /// The one instance, created by the static constructor; AddHandler calls go through it.
    /// </summary>
    internal static ModuleUninitializer _ModuleUninitializer;
}

} // end namespace CrtImplementationDetails
