using System.ComponentModel;
using System.Collections.Generic;

using CommonDefLibrary;

namespace Shared {
    public class TestInfo : INotifyPropertyChanged {
        private string description;
        private string instructions;
        private int status;
        public bool bAutoStart;
        public bool bAutoClose;

        public TestType type;
        public int test_id, core_id;

        public CodecInInfo adc;
        public CodecOutInfo dac;
        public CodecInInfo adc_utd;
        public CodecOutInfo dac_utd;
        public bool bSetADC, bSetDAC;
        public bool bSetADC_utd, bSetDAC_utd;

        private bool bChecked;

        public bool bUseTestStandDev;

        public List<int> pinin_list;
        public List<int> pinout_list;

        /// <summary>
        /// Has one entry for each index from 0 to 31 and is allocated all zero in the constructor;
        /// bGPOstate_valid starts false next to it and is the only marker here of whether the
        /// entries hold a recorded state.
        /// </summary>
        public int[] gpostate;
        public bool bGPOstate_valid;

        /// <summary>
        /// The results lists all start empty, so an empty list means nothing has been added for
        /// that slot yet.
        /// </summary>
        public List<TestReport> results1;
        public List<TestReportBool> results1_bool;
        public List<TestReport> results2;
        public List<TestReportBool> results2_bool;

        public TestReport MinValRange;
        public TestReport MaxValRange;

        public LoopTestInfo loop;
        public UserResInfo user_res;
        public FanTestInfo fan;
        public AmpliTestInfo ampli;
        public TempTestInfo temp;
        public StatisticsTestInfo stat;
        public AnalogParamsTestInfo analogparams;
        public GPInTestInfo gpi;
        public GPOutTestInfo gpo;
        public DSPReadyInfo dspready;
        public AmpliModeTestInfo amplimode;
        public AudioTestInfo audio;
        public CableTestInfo cable;

        public PhantomTestInfo phantom;
        public StandbyTestInfo standby;
        public IdentifyTestInfo identify;
        public ChangeDeviceInfo changedevice;
        public AutoPowerOnInfo autopoweron;
        public PotentiometerTestInfo potentiometer;
        public SPDIFTestInfo spdif;
        public HWPresetInfo hwpreset;
        public AmpliPowerOnOffInfo amplipoweronoff;

        /// <summary>
        /// _core and _id only fill core_id and test_id, and type defaults to LoopInOut. The status
        /// field is written directly rather than through Status, so no event is raised; no handler
        /// could be attached at this point anyway.
        /// </summary>
        public TestInfo(int _core, int _id) {
            status = (int)ImgStatus.ToDo;
            core_id = _core; test_id = _id;
            type = TestType.LoopInOut;
            bChecked = true;
            bUseTestStandDev = false;
            bAutoStart = false; bAutoClose = false;
            description = string.Empty;
            instructions = string.Empty;
            pinin_list = new List<int>(); pinout_list = new List<int>();
            results1 = new List<TestReport>(); results1_bool = new List<TestReportBool>();
            results2 = new List<TestReport>(); results2_bool = new List<TestReportBool>();
            // The fixed length of 32 matches the 32-entry arrays in GPInTestInfo and
            // GPOutTestInfo, so one index can address all of them.
            gpostate = new int[32]; bGPOstate_valid = false;
            adc = new CodecInInfo(); dac = new CodecOutInfo(); bSetADC = false; bSetDAC = false;
            adc_utd = new CodecInInfo(); dac_utd = new CodecOutInfo(); bSetADC_utd = false; bSetDAC_utd = false;
            MinValRange = new TestReport();
            // MinValRange and MaxValRange give lower and upper defaults field by field: gain -18.0
            // to 18.0, dev -30.0 to 30.0, SNR -80.0 to 10.0, INnoise -120.0 to -60.0, delay 0.0 to
            // 100.0, thd 0.0 to 0.100 and out_level 0.0 to 8.0.
            MinValRange.gain = -18.0; MinValRange.dev = -30.0; MinValRange.SNR = -80.0; MinValRange.INnoise = -120.0; MinValRange.delay = 0.0; MinValRange.thd = 0.0; MinValRange.out_level = 0.0;
            MaxValRange = new TestReport();
            MaxValRange.gain = 18.0; MaxValRange.dev = 30.0; MaxValRange.SNR = 10.0; MaxValRange.INnoise = -60.0; MaxValRange.delay = 100.0; MaxValRange.thd = 0.100; MaxValRange.out_level = 8.0;
            loop = new LoopTestInfo();
            user_res = new UserResInfo();
            fan = new FanTestInfo();
            ampli = new AmpliTestInfo();
            temp = new TempTestInfo();
            stat = new StatisticsTestInfo();
            analogparams = new AnalogParamsTestInfo();
            gpi = new GPInTestInfo();
            gpo = new GPOutTestInfo();
            dspready = new DSPReadyInfo();
            audio = new AudioTestInfo();
            cable = new CableTestInfo();
            // Unlike the other settings objects, this one is sized by its argument, which gives 64
            // result slots.
            amplimode = new AmpliModeTestInfo(64);
            phantom = new PhantomTestInfo();
            standby = new StandbyTestInfo();
            identify = new IdentifyTestInfo();
            changedevice = new ChangeDeviceInfo();
            autopoweron = new AutoPowerOnInfo();
            potentiometer = new PotentiometerTestInfo();
            spdif = new SPDIFTestInfo();
            hwpreset = new HWPresetInfo();
            amplipoweronoff = new AmpliPowerOnOffInfo();
        }

        /// <summary>
        /// Uses string equality, so assigning the same text again raises nothing; null is stored
        /// and compared like any other value.
        /// </summary>
        public string Description {
            get { return description; }
            set {
                if (description != value) {
                    description = value;
                    Raise(PropertyChanged, "Description");
                }
            }
        }

        public string Instructions {
            get { return instructions; }
            set {
                if (instructions != value) {
                    instructions = value;
                    Raise(PropertyChanged, "Instructions");
                }
            }
        }

        public bool IsSelected {
            get { return bChecked; }
            set {
                if (bChecked != value) {
                    bChecked = value;
                    Raise(PropertyChanged, "IsSelected");
                    Status = bChecked ? (int)ImgStatus.ToDo : (int)ImgStatus.Disabled;
                }
            }
        }

        /// <summary>
        /// Any int is accepted, so values outside the ImgStatus members are stored and announced as
        /// they are.
        /// </summary>
        public int Status {
            get { return status; }
            set {
                if (status != value) {
                    status = value;
                    Raise(PropertyChanged, "Status");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is passed as an argument, so the null check and the call use the same
        /// delegate reference even if a subscriber detaches in between. With no subscribers nothing
        /// happens.
        /// </summary>
        private void Raise(PropertyChangedEventHandler handler, string propertyName) {
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Has the same bPowermute, bAmpliEnable, bAmpliSleep and bMuteHW flags, with the same
        /// defaults, as AmpliTestInfo. They are separate fields, so changing one class's flag
        /// leaves the other's unchanged.
        /// </summary>
        public class AudioTestInfo {
            public double stimulusLen;
            public double pauseLen;
            public double stimulusGain;
            public bool bPowermute;
            public bool bAmpliEnable;
            public bool bAmpliSleep;
            public bool bMuteHW;
            public AudioTestInfo() {
                stimulusLen = 5.0; 
                pauseLen = 1.0; 
                stimulusGain = -20.0;
                bPowermute = false;
                bAmpliEnable = true;
                bAmpliSleep = false;
                bMuteHW = false;
            }
        }
        
        /// <summary>
        /// Nested in TestInfo, so outside code names it TestInfo.ImgStatus. Status stores these
        /// values as int, so reordering or inserting members changes what stored numbers mean.
        /// </summary>
        public enum ImgStatus { ToDo, NotPassed, Passed, Doing, Disabled };

        public class CableTestInfo {
            public double stimulusGain;
            public double stimulusFreq;
            public CableTestInfo() {
                stimulusGain = -6.0;
                stimulusFreq = 1000.0;
            }
        }

        /// <summary>
        /// val is created with exactly two entries, 20 and 40 by default, so code indexing it can
        /// rely on indexes 0 and 1 unless the array is replaced.
        /// </summary>
        public class FanTestInfo {
            public int[] val;
            public double stimulusLen;
            public FanTestInfo() {
                stimulusLen = 5.0;
                val = new int[2];
                val[0] = 20; val[1] = 40;
            }
        }

        public class AmpliTestInfo {
            public double stimulusFreq;
            public double analysisWinLen;
            public double maxvolt;
            public double stimulusLen;
            public double stimulusGain;
            public bool bPowermute;
            public bool bAmpliEnable;
            public bool bAmpliSleep;
            public bool bMuteHW;
            public AmpliTestInfo() {
                stimulusLen = 5.0;
                stimulusFreq = 1000.0;
                stimulusGain = -20.0;
                analysisWinLen = 5.0;
                maxvolt = 50.0;
                bPowermute = false;
                bAmpliEnable = true;
                bAmpliSleep = false;
                bMuteHW = false;
            }
        }

        /// <summary>
        /// val starts as a single entry of 0.0, so only index 0 exists until the array is replaced.
        /// </summary>
        public class TempTestInfo {
            public double[] val;
            public double analysisWinLen;
            public TempTestInfo() {
                val = new double[1];
                analysisWinLen = 5.0;
            }
        }

        /// <summary>
        /// There is no constructor, so every counter starts at 0 from default field initialisation.
        /// </summary>
        public class StatisticsTestInfo {
            public int nPowerOn;
            public int timeTotOn;
            public int timeTotDspOn;
            public int timeMaxOn;
            public int timeMaxDspOn;
            public int tempMax;
            public int nWakeUp;
        }

        /// <summary>
        /// Like TempTestInfo, val starts as one 0.0 entry and analysisWinLen as 5.0.
        /// </summary>
        public class AnalogParamsTestInfo {
            public double[] val;
            public double analysisWinLen;
            public AnalogParamsTestInfo() {
                val = new double[1];
                analysisWinLen = 5.0;
            }
        }

        /// <summary>
        /// GPOidx starts at 0 and bPassed at false, so a false verdict cannot be told apart from
        /// one never set.
        /// </summary>
        public class IdentifyTestInfo {
            public bool bPassed;
            public double analysisWinLen;
            public int GPOidx;
            public IdentifyTestInfo() {
                GPOidx = 0;
                bPassed = false;
                analysisWinLen = 20.0;
            }
        }

        /// <summary>
        /// newIP starts as four bytes, all zero.
        /// </summary>
        public class ChangeDeviceInfo {
            public ErrorLog error;
            public byte[] newIP;
            public ChangeDeviceInfo() {
                error = default(ErrorLog);
                newIP = new byte[4];
            }
        }

        public class PhantomTestInfo {
            public double analysisWinLen;
            public bool bSecondaryPath;
            public PhantomTestInfo() {
                analysisWinLen = 5.0;
                bSecondaryPath = false;
            }
        }
        
        /// <summary>
        /// bResult and bRefMask both have 32 entries, so an index valid for one is valid for the
        /// other; bResult starts all false and bRefMask all zero.
        /// </summary>
        public class GPInTestInfo {
            public bool[] bResult;
            public int[] bRefMask;
            public GPInTestInfo() {
                bResult = new bool[32];
                bRefMask = new int[32];
            }
        }

        /// <summary>
        /// Adds initState as a third 32-entry array beside bResult and bRefMask, all starting false
        /// or zero.
        /// </summary>
        public class GPOutTestInfo {
            public bool[] bResult;
            public int[] bRefMask;
            public int[] initState;
            public double analysisWinLen;
            public GPOutTestInfo() {
                bResult = new bool[32];
                bRefMask = new int[32];
                initState = new int[32];
                analysisWinLen = 1.0;
            }
        }
        
        public class DSPReadyInfo {
            public bool bResult;
            public int target;
            public int restart_count;

            public DSPReadyInfo() {
                bResult = false;
                target = 0;
                restart_count = 0;
            }
        }

        /// <summary>
        /// The length comes from the constructor argument; TestInfo passes 64.
        /// </summary>
        public class AmpliModeTestInfo {
            public bool[] bResult;
            public AmpliModeTestInfo(int n) {
                bResult = new bool[n];
            }
        }

        /// <summary>
        /// bPassed has three states: null until a verdict is stored, then true or false. notes
        /// starts with placeholder text rather than empty.
        /// </summary>
        public class UserResInfo {
            public bool? bPassed;
            public string notes;

            public UserResInfo() {
                bPassed = null; 
                notes = "note";
            }
        }

        /// <summary>
        /// out_level is nullable and starts null, separate from a stored 0.0. bOutLvl_dB starts
        /// false, and peaklevel_pinin_list starts empty.
        /// </summary>
        public class LoopTestInfo {
            public bool bSPDIFCheck;
            public bool SPDIF_result;
            public bool bSecondaryPath;
            public bool bMuteHW;
            public double waitStart;
            public double? out_level;
            public bool bOutLvl_dB;
            public List<int> peaklevel_pinin_list;
            public LoopTestInfo() {
                bSPDIFCheck = false;
                SPDIF_result = false;
                bSecondaryPath = false;
                bMuteHW = false;
                out_level = null;
                bOutLvl_dB = false;
                waitStart = 0.0;
                peaklevel_pinin_list = new List<int>();
            }
        }

        /// <summary>
        /// Defaults give a 5.0 standby window and a 15.0 analysis window, with bPassed false.
        /// </summary>
        public class StandbyTestInfo {
            public double analysisWinLen;
            public double standbyWinLen;
            public bool bPassed;
            public StandbyTestInfo() { 
                standbyWinLen = 5.0;
                analysisWinLen = 15.0;
                bPassed = false;
            }
        }

        /// <summary>
        /// The four pinPeak and pinRMS arrays stay null after construction, so they must be
        /// assigned before they are indexed. bResult and bRefMask, by contrast, start with 32
        /// entries.
        /// </summary>
        public class AutoPowerOnInfo {
            public double stimulusFreq;
            public double stimulusGain;
            public double standbyWinLen;
            public int numComparators;
            public bool[] bResult;
            public int[] bRefMask;
            public bool bStartStreaming;
            public bool bPeakEvaluation;
            public double timeToPowerOff;
            public double[] pinPeak_PowerOff;
            public double[] pinPeak_PowerOn;
            public double[] pinRMS_PowerOff;
            public double[] pinRMS_PowerOn;
            public AutoPowerOnInfo() {
                standbyWinLen = 5.0;
                stimulusFreq = 100.0;
                stimulusGain = 0.0;
                numComparators = 3;
                bStartStreaming = true;
                bPeakEvaluation = false;
                timeToPowerOff = 1.0;
                bResult = new bool[32];
                bRefMask = new int[32];
            }
        }

        /// <summary>
        /// As in AutoPowerOnInfo, the four pinPeak and pinRMS arrays stay null until assigned. The
        /// defaults give 1.0 for timeToPowerOff and 5.0 for timeToPowerOn.
        /// </summary>
        public class AmpliPowerOnOffInfo {
            public double timeToPowerOff;
            public double timeToPowerOn;
            public bool bManual;
            public int GPOidx;
            public double[] pinPeak_PowerOff;
            public double[] pinPeak_PowerOn;
            public double[] pinRMS_PowerOff;
            public double[] pinRMS_PowerOn;
            public bool bMuteHW;
            public AmpliPowerOnOffInfo() {
                timeToPowerOff = 1.0;
                timeToPowerOn = 5.0;
                GPOidx = 0;
                bManual = false;
                bMuteHW = false;
            }
        }

        /// <summary>
        /// numExpander defaults to 8, matching the 8 entries of expander_result, and bResult has
        /// 1024 slots. idx_pot and pos_pot start empty, and bPassed stays null until a verdict is
        /// set.
        /// </summary>
        public class PotentiometerTestInfo {
            public int numPotentiometer;
            public int numExpander;
            public int interval_time;
            public List<int> idx_pot;
            public List<int> pos_pot;
            public bool[] bResult;
            public bool[] expander_result;
            public bool? bPassed;
            public PotentiometerTestInfo() {
                numPotentiometer = 3;
                numExpander = 8;
                interval_time = 100;
                bPassed = null;
                idx_pot = new List<int>();
                pos_pot = new List<int>();
                bResult = new bool[1024];
                expander_result = new bool[8];
            }
        }

        /// <summary>
        /// bResult has 1024 slots, all false; bPassed stays null until a verdict is stored.
        /// </summary>
        public class SPDIFTestInfo {
            public bool[] bResult;
            public bool? bPassed;
            public SPDIFTestInfo() {
                bPassed = null;
                bResult = new bool[1024];
            }
        }

        public class HWPresetInfo {
            public bool bResult;
            public HWPresetInfo() {
                bResult = false;
            }
        }
    }
}
