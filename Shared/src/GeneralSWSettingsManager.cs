using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Media;

namespace Shared
{
    public sealed class GeneralSWSettingsManager
    {
        // singleton
        #region singleton creation
        private static readonly object padlock = new object();
        private static GeneralSWSettingsManager instance = null;
        public static GeneralSWSettingsManager Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new GeneralSWSettingsManager();
                    }
                    return instance;
                }
            }
        }
        #endregion
        private static string sw_appdata;
        public static string SW_APPDATA
        {
            get { return sw_appdata; }
            set { sw_appdata = value; }
        }

        #region members
        private string settings_file;

        public string FileName { get { return settings_file; } }
        public bool bSuppressXMLWrite;

        // interal variables.. don't refer
        // Help | General
        private bool bAutoDiscovery_atLoad;
        private bool bAutoSaveFinalize; // autosave
        private bool bAutoSaveRecovery; // autosave
        private bool bAutoSync; // Discovery
        private bool bHelp; // General
        private bool bKeepAliveManager; // General
        private bool bLockIP; // Discovery
        private bool bMulticastPatch; // Discovery
        private bool bUseMoreFilter; // General
        private bool bAutomaticScan; // Discovery / device list
        private int multisel; // General
        private int lang;
        private int um_temp;
        private int um_dist;
        private int um_mixer;
        private int rta_size; // RTA
        private double rta_show;
        private double rta_hide;
        private bool rta_enable;
        private int graph_minY; // Graph
        private int graph_maxY;
        private bool graph_withdelay;
        private int speed_slider; // Controls
        private int zone_remove_type; // Zone
        // Network
        private Byte[] ipadapter;
        private bool adapterusedhcp;
        // Discovery by IP mode and ip list
        private List<Byte[]> ipdiscovery_list;
        private DiscoveryByIPEnum ipdiscovery_mode;
        private string netAdapter;
        private string speakerPresetPath; // speaker preset

        private string autoSavePath; // autosave
        // test
        private string testworkinPath; // test
        private string operatorName; // test
        private string testLocation; // test
        private string modelUnderTest; // test

        private bool createLocalReport; // test
        private bool setReadytoshipState; // test
        // RMA
        private string rma_teamswNote;
        private int rma_teamswState;
        private string rma_teamhwNote;
        private int rma_teamhwState;
        private bool rma_teamhwRelease;
        private bool rma_teamhwSwitchtoTarget;
        private bool bAutoConnectToIP;
        private byte[] ipautoconnect;

        // I don't show a messagebox anymore
        private List<DontShowInfo> dontshowagain_list;

        // Percept
        private int percept_predelay;
        private CommonDefLibrary.PerceptPreEqAlgoMan percept_model;
        private CommonDefLibrary.PerceptPhEqTypeMan percept_phmodel;
        private double percept_gainmax;
        private double percept_freqmin;
        private double percept_freqmax;
        private bool percept_autocalc;
        private bool percept_autostart;
        // zoneXOM library options
        private bool solnerex_alldhcp;
        private bool solnerex_seqstandby;
        private int solnerex_firststandbywait;
        private int solnerex_nextstandbywaits;

        // ASIO
        private string asio_name;
        private int asio_iolat;
        private bool asio_scheduleinthread;

        // PerceptSW
        private int perceptsw_devtype;
        private Byte[] perceptsw_ipdev;
        // ZI default init
        private bool bLockIP_IsInitializedNow;
        private bool bRTAEnable_IsInitializedNow;
        private bool bPerceptModel_IsInitializedNow;

        public bool bAutosaveIsNecessary;
        public bool? bAutosaveIsNecessary_inpause;

        // xover settings
        private XOVERBandParams zonexo_fullrange;
        private XOVERBandParams zonexo_woofer;
        private XOVERBandParams zonexo_midrange;
        private XOVERBandParams zonexo_tweeter;
        private XOVERBandParams zonexo_subwoofer;
        private XOVERBandParams zonexo_shaker;
        // default
        private XOVERBandParams zonexo_default_fullrange;
        private XOVERBandParams zonexo_default_woofer;
        private XOVERBandParams zonexo_default_midrange;
        private XOVERBandParams zonexo_default_tweeter;
        private XOVERBandParams zonexo_default_subwoofer;
        private XOVERBandParams zonexo_default_shaker;

        // Don't print these rows in rpt file
        public bool hiderows_pinin;
        public bool hiderows_modin;
        public bool hiderows_xover;
        public bool hiderows_modout;
        public bool hiderows_pinout;

        private bool modlabel_exit;
        private bool sourceIcon_onPin;
        private string app_lastuser;
        public List<PinColorInfo> PinColorList; // colors for io pin as class

        #endregion

        #region init
        public GeneralSWSettingsManager()
        {
            settings_file = Path.Combine(LogManager.Instance.AppDataFolder,"settings.xml");

            if (SW_APPDATA == null || SW_APPDATA == string.Empty)
                SW_APPDATA = Defines.PATH_APPDATA;
            // default
            bHelp = true;
            bKeepAliveManager = true;
            bUseMoreFilter = false;
            bAutoDiscovery_atLoad = true;
            bAutomaticScan = false;
            bAutoSync = true;
            bLockIP = false;// it is initialized when we have manid
            bMulticastPatch = false; // it is initialized when we have manid
            bAutoSaveFinalize = false; // for now
            bAutoSaveRecovery = true;
            string PATH_MYDOCUMENT = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            autoSavePath = Path.Combine(PATH_MYDOCUMENT, SW_APPDATA, "AutoSaves");
            speakerPresetPath = Path.Combine(PATH_MYDOCUMENT, SW_APPDATA, "SpeakerPresetLib");
            testworkinPath = Path.Combine(PATH_MYDOCUMENT, SW_APPDATA, "TestReport");
            modelUnderTest = string.Empty;
            operatorName = "Insert Name";
            testLocation = "Insert Location";
            rma_teamswNote = "";
            rma_teamswState = 14;
            rma_teamhwNote = "";
            rma_teamhwState = 15;
            rma_teamhwRelease = true;
            rma_teamhwSwitchtoTarget = false;
            createLocalReport = true;
            setReadytoshipState = false;
            um_temp = 0;
            um_dist = 0;
            um_mixer = 1;
            rta_size = 1;
            rta_show = 2.0d;
            rta_hide = 1.0d;
            rta_enable = true;
            graph_minY = -96;
            graph_maxY = 48;
            graph_withdelay = false;
            speed_slider = 130;
            zone_remove_type = 2;
            lang = 0;// english
            // discoveryip
            ipdiscovery_list = new List<byte[]>();
            ipdiscovery_list.Add(new byte[] { 192, 168, 1, 150 });
            ipdiscovery_mode = DiscoveryByIPEnum.Single;
            // adapter
            ipadapter = new byte[4];
            adapterusedhcp = true;
            netAdapter = string.Empty;
            // additional settings
            multisel = 0;
            bAutoConnectToIP = false;
            ipautoconnect = new byte[4];

            perceptsw_devtype = -1;
            perceptsw_ipdev = new byte[4];

            dontshowagain_list = new List<DontShowInfo>();

            zonexo_default_fullrange = new XOVERBandParams();
            zonexo_default_fullrange.shape = CommonDefLibrary.FilterShape.AP; // important
            zonexo_default_fullrange.freq1 = 500;
            zonexo_default_fullrange.freq2 = 5000;
            zonexo_default_fullrange.slope1 = FilterSlope._24dBoct;
            zonexo_default_fullrange.slope2 = FilterSlope._24dBoct;

            zonexo_default_woofer = new XOVERBandParams();
            zonexo_default_woofer.shape = CommonDefLibrary.FilterShape.LP; // important
            zonexo_default_woofer.freq1 = 500;
            zonexo_default_woofer.freq2 = 5000;
            zonexo_default_woofer.slope1 = FilterSlope._24dBoct;
            zonexo_default_woofer.slope2 = FilterSlope._24dBoct;

            zonexo_default_midrange = new XOVERBandParams();
            zonexo_default_midrange.shape = CommonDefLibrary.FilterShape.BP; // important
            zonexo_default_midrange.freq1 = 500;
            zonexo_default_midrange.freq2 = 5000;
            zonexo_default_midrange.slope1 = FilterSlope._24dBoct;
            zonexo_default_midrange.slope2 = FilterSlope._24dBoct;

            zonexo_default_tweeter = new XOVERBandParams();
            zonexo_default_tweeter.shape = CommonDefLibrary.FilterShape.HP; // important
            zonexo_default_tweeter.freq1 = 5000;
            zonexo_default_tweeter.freq2 = 20000;
            zonexo_default_tweeter.slope1 = FilterSlope._24dBoct;
            zonexo_default_tweeter.slope2 = FilterSlope._24dBoct;

            zonexo_default_subwoofer = new XOVERBandParams();
            zonexo_default_subwoofer.shape = CommonDefLibrary.FilterShape.LP; // important
            zonexo_default_subwoofer.freq1 = 80;
            zonexo_default_subwoofer.freq2 = 150;
            zonexo_default_subwoofer.slope1 = FilterSlope._24dBoct;
            zonexo_default_subwoofer.slope2 = FilterSlope._24dBoct;

            zonexo_default_shaker = new XOVERBandParams();
            zonexo_default_shaker.shape = CommonDefLibrary.FilterShape.HP; // important
            zonexo_default_shaker.freq1 = 50;
            zonexo_default_shaker.freq2 = 80;
            zonexo_default_shaker.slope1 = FilterSlope._48dBoct;
            zonexo_default_shaker.slope2 = FilterSlope._48dBoct;

            // init
            zonexo_fullrange = new XOVERBandParams();
            zonexo_fullrange.CopyFromDefaultXo(zonexo_default_fullrange);
            zonexo_woofer = new XOVERBandParams();
            zonexo_woofer.CopyFromDefaultXo(zonexo_default_woofer);
            zonexo_midrange = new XOVERBandParams();
            zonexo_midrange.CopyFromDefaultXo(zonexo_default_midrange);
            zonexo_tweeter = new XOVERBandParams();
            zonexo_tweeter.CopyFromDefaultXo(zonexo_default_tweeter);
            zonexo_subwoofer = new XOVERBandParams();
            zonexo_subwoofer.CopyFromDefaultXo(zonexo_default_subwoofer);
            zonexo_shaker = new XOVERBandParams();
            zonexo_shaker.CopyFromDefaultXo(zonexo_default_shaker);

            // io color theme
            PinColorList = new List<PinColorInfo>();
            PinColorInfo pci = new PinColorInfo(PinObjStatus.Normal, "Default", Color.FromRgb(255, 240, 0), Color.FromRgb(213, 151, 0));
            PinColorList.Add(pci);
            pci = new PinColorInfo(PinObjStatus.Disabled, "Disabled", Color.FromRgb(112, 112, 112), Color.FromRgb(96, 96, 96));
            PinColorList.Add(pci);
            pci = new PinColorInfo(PinObjStatus.Mute, "Mute", Color.FromRgb(232, 110, 110), Color.FromRgb(189, 99, 99));
            PinColorList.Add(pci);
            pci = new PinColorInfo(PinObjStatus.Digital, "Digital", Color.FromRgb(0, 163, 5), Color.FromRgb(0, 107, 0));
            PinColorList.Add(pci);
            pci = new PinColorInfo(PinObjStatus.Dante, "Dante", Color.FromRgb(255, 255, 255), Color.FromRgb(186, 186, 186));
            PinColorList.Add(pci);
            pci = new PinColorInfo(PinObjStatus.Bluetooth, "Bluetooth", Color.FromRgb(0, 227, 229), Color.FromRgb(0, 163, 229));
            PinColorList.Add(pci);

            // zi defaults not possible to initialize
            bLockIP_IsInitializedNow = false;
            bRTAEnable_IsInitializedNow = false;
            bPerceptModel_IsInitializedNow = false;

            bAutosaveIsNecessary = false;
            bAutosaveIsNecessary_inpause = null;

            hiderows_pinin = false;
            hiderows_modin = false;
            hiderows_xover = false;
            hiderows_modout = false;
            hiderows_pinout = false;

            modlabel_exit = false;
            sourceIcon_onPin = true;
            app_lastuser = "Admin"; // previous default
            #region default percept settings
            //percept
            percept_predelay = 5;
            percept_model = CommonDefLibrary.PerceptPreEqAlgoMan.TimePart1;
            percept_phmodel = CommonDefLibrary.PerceptPhEqTypeMan.PhaseDelay;
            percept_gainmax = 24.0d;
            percept_freqmin = 30.0d;
            percept_freqmax = 18000.0d;
            percept_autocalc = false;
            percept_autostart = false;

            // asio
            asio_name = string.Empty;
            asio_iolat = -1;
            asio_scheduleinthread = false;

            // solnerex
            solnerex_alldhcp = true;
            solnerex_seqstandby = true;
            solnerex_firststandbywait = 10;
            solnerex_nextstandbywaits = 3;


            #endregion

            ReadXML(settings_file);
        }
        // customize manid set
        public void CustomizeDefault(int manID)
        {
            if (manID == (int)CommonDefLibrary.MANID.NORBERIA)
            {
                if (bLockIP_IsInitializedNow == true)
                {
                    LockIP = true;
                }
                if (bPerceptModel_IsInitializedNow == true)
                {
                    Percept_Model = CommonDefLibrary.PerceptPreEqAlgoMan.TimePart1;
                }
            }
            else if (manID == (int)CommonDefLibrary.MANID.SOLNEREX)
            {
                if (bRTAEnable_IsInitializedNow == true)
                {
                    RTAenable = false;
                }

            }

            if (Directory.Exists(SpeakerPresetPath) == false)
            {
                try
                {
                    // if not there .. create!
                    Directory.CreateDirectory(SpeakerPresetPath);
                }
                catch
                {
                    // error
                }
            }
            if (Directory.Exists(AutoSavePath) == false)
            {
                try
                {
                    // if not there .. create!
                    Directory.CreateDirectory(AutoSavePath);
                }
                catch
                {
                    // error
                }
            }
            if (Directory.Exists(TestWorkingDir) == false)
            {
                try
                {
                    // if not there .. create!
                    Directory.CreateDirectory(TestWorkingDir);
                }
                catch
                {
                    // error
                }
            }
        }
        #region read xml file
        private bool ReadXML(string settings_file)
        {
            bool bDontShowRead = false;
            // now read file if exist
            if (File.Exists(settings_file) == true)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(settings_file);

                // load 
                XmlNode baseSettingNode = doc.DocumentElement.SelectSingleNode("/renleRelSettings");

                if (baseSettingNode != null)
                {
                    // General | Help General Part as a Whole
                    XmlNode GeneralNode = baseSettingNode.SelectSingleNode("General");
                    if (GeneralNode != null)
                    {
                        bool? blread;
                        blread = XMLUtility.GetXMLBool(GeneralNode, "Help", bHelp); if (blread == true) { bHelp = true; } else { bHelp = false; }
                        lang = XMLUtility.GetXMLInt(GeneralNode, "Lang", lang);// language
                        multisel = XMLUtility.GetXMLInt(GeneralNode, "MultiSel", multisel);

                        blread = XMLUtility.GetXMLBool(GeneralNode, "KeepAliveManager", bKeepAliveManager);
                        bKeepAliveManager = (blread == true) ? true : false;
                        blread = XMLUtility.GetXMLBool(GeneralNode, "UseMoreFilter", bUseMoreFilter);
                        bUseMoreFilter = (blread == true) ? true : false;
                    }

                    // UM for ALL LISTS
                    XmlNode UMNode = baseSettingNode.SelectSingleNode("UM");
                    if (UMNode!=null)
                    {
                        um_temp = XMLUtility.GetXMLInt(UMNode, "Temp", um_temp);
                        um_dist = XMLUtility.GetXMLInt(UMNode, "Dist", um_dist);
                        um_mixer = XMLUtility.GetXMLInt(UMNode, "Mixer", um_mixer);
                    }

                    // Load-Save
                    XmlNode LoadSave = baseSettingNode.SelectSingleNode("LoadSave");
                    if (LoadSave != null)
                    {
                        bool? blread;
                        blread = XMLUtility.GetXMLBool(LoadSave, "AutoDiscovery", bAutoDiscovery_atLoad);
                        bAutoDiscovery_atLoad = (blread == true) ? true : false;
                        // autosave
                        blread = XMLUtility.GetXMLBool(LoadSave, "AutoSaveFinalize", bAutoSaveFinalize);
                        bAutoSaveFinalize = (blread == true) ? true : false;
                        blread = XMLUtility.GetXMLBool(LoadSave, "AutoSaveRecovery", bAutoSaveRecovery);
                        bAutoSaveRecovery = (blread == true) ? true : false;
                        string readpath = string.Empty;
                        XMLUtility.GetXMLStr(LoadSave, "AutoSavePath", ref readpath);
                        if (Utility.IsValidPath(readpath) == true)
                        {
                            // read only if "apparently" valid.. 
                            // NOT check : Folder exist!!
                            autoSavePath = readpath;
                        }

                    }

                    XmlNode Discovery = baseSettingNode.SelectSingleNode("Discovery");
                    if (Discovery != null)
                    {
                        bool? blread;
                        blread = XMLUtility.GetXMLBool(Discovery, "AutoSync", bAutoSync);
                        bAutoSync = (blread == true) ? true : false;
                        blread = XMLUtility.GetXMLBool(Discovery, "LockIP", bLockIP);
                        bLockIP = (blread == true) ? true : false;
                        blread = XMLUtility.GetXMLBool(Discovery, "AutoScan", bAutomaticScan);
                        bAutomaticScan = (blread == true) ? true : false;

                        blread = XMLUtility.GetXMLBool(Discovery, "Mode2", bMulticastPatch);
                        bMulticastPatch = (blread == true) ? true : false;

                        // auto connect
                        blread = XMLUtility.GetXMLBool(Discovery, "AutoConnectToIP", bAutoConnectToIP);
                        bAutoConnectToIP = (blread == true) ? true : false;
                        VersType ver = XMLUtility.GetXMLVersion(Discovery, "IPAutoConnect");
                        ipautoconnect[0] = (byte)ver.Major;
                        ipautoconnect[1] = (byte)ver.Minor;
                        ipautoconnect[2] = (byte)ver.Build;
                        ipautoconnect[3] = (byte)ver.Revision;
                    }

                    // Test
                    XmlNode Test = baseSettingNode.SelectSingleNode("Test");
                    if (Test != null)
                    {
                        // working dir
                        string readpath = string.Empty;
                        XMLUtility.GetXMLStr(Test, "WorkingDir", ref readpath);
                        if (Utility.IsValidPath(readpath) == true)
                        {
                            // read only if "apparently" valid.. 
                            // NOT check : Folder exist!!
                            testworkinPath = readpath;
                        }
                        readpath = string.Empty;
                        if (XMLUtility.GetXMLStr(Test, "OperatorName", ref readpath) > 0)
                        {
                            operatorName = readpath;
                        }
                        bool? blread;
                        blread = XMLUtility.GetXMLBool(Test, "CreateLocalTestReport", createLocalReport);
                        createLocalReport = (blread == true) ? true : false;
                        blread = XMLUtility.GetXMLBool(Test, "SetReadyToShipState", setReadytoshipState);
                        setReadytoshipState = (blread == true) ? true : false;
                        // model
                        XMLUtility.GetXMLStr(Test, "Model", ref modelUnderTest);
                        readpath = string.Empty;
                        if (XMLUtility.GetXMLStr(Test, "TestLocation", ref readpath) > 0)
                        {
                            testLocation = readpath;
                        }

                    }
                    XmlNode RMA = baseSettingNode.SelectSingleNode("RMA");
                    if (RMA != null)
                    {
                        string readpath = string.Empty;
                        if (XMLUtility.GetXMLStr(RMA, "TeamSW_Note", ref readpath) > 0)
                        {
                            rma_teamswNote = readpath;
                        }
                        rma_teamswState = XMLUtility.GetXMLInt(RMA, "TeamSW_State", rma_teamswState);
                        readpath = string.Empty;
                        if (XMLUtility.GetXMLStr(RMA, "TeamHW_Note", ref readpath) > 0)
                        {
                            rma_teamhwNote = readpath;
                        }
                        rma_teamhwState = XMLUtility.GetXMLInt(RMA, "TeamHW_State", rma_teamhwState);
                        bool? blread;
                        blread = XMLUtility.GetXMLBool(RMA, "TeamHW_Release", rma_teamhwRelease);
                        rma_teamhwRelease = (blread == true) ? true : false;
                        blread = XMLUtility.GetXMLBool(RMA, "TeamHW_SwitchToTarget", rma_teamhwSwitchtoTarget);
                        rma_teamhwSwitchtoTarget = (blread == true) ? true : false;

                    }

                    XmlNode Network = baseSettingNode.SelectSingleNode("Network");
                    if (Network != null)
                    {
                        VersType ver = XMLUtility.GetXMLVersion(Network, "IPAdapter");
                        ipadapter[0] = (byte)ver.Major;
                        ipadapter[1] = (byte)ver.Minor;
                        ipadapter[2] = (byte)ver.Build;
                        ipadapter[3] = (byte)ver.Revision;
                        XMLUtility.GetXMLStr(Network, "Adapter", ref netAdapter);
                        bool? blread;
                        blread = XMLUtility.GetXMLBool(Network, "DHCP", adapterusedhcp);
                        adapterusedhcp = (blread == true) ? true : false;
                    }

                    XmlNode DiscoveryIP = baseSettingNode.SelectSingleNode("DiscoveryIP");
                    if (DiscoveryIP != null)
                    {
                        int iread;
                        iread = XMLUtility.GetXMLInt(DiscoveryIP, "Mode", 0);//it's supposed to return an Int value
                        ipdiscovery_mode = (DiscoveryByIPEnum)iread;

                        for (int i = 0; i < 6; i++)
                        {
                            //should break at the latest after the 6th instance
                            string NodeStr = "IP" + (i + 1).ToString("00");
                            VersType ver = XMLUtility.GetXMLVersion(DiscoveryIP, NodeStr);

                            byte[] bVal = new byte[4];
                            bVal[0] = (byte)ver.Major;
                            bVal[1] = (byte)ver.Minor;
                            bVal[2] = (byte)ver.Build;
                            bVal[3] = (byte)ver.Revision;
                            if ((bVal[0] == 0) && (bVal[1] == 0) && (bVal[2] == 0) && (bVal[3] == 0))
                            {
                                //when the code cannot find a valid node, it should break
                                break;
                            }
                            else
                            {
                                //otherwise, a valid ip/previous data exist,
                                //clean up the list and add the new/cached stream              
                                if (i == 0) ipdiscovery_list.Clear();
                                ipdiscovery_list.Add(bVal);
                            }
                        }

                        //backward compatible: with one entry or none, revert the mode back to Single; with more than two, use List
                        if (ipdiscovery_list.Count <= 1) ipdiscovery_mode = DiscoveryByIPEnum.Single;
                        else if (ipdiscovery_list.Count > 2) ipdiscovery_mode = DiscoveryByIPEnum.List;
                    }

                    // speaker preset
                    XmlNode SpeakerPreset = baseSettingNode.SelectSingleNode("SpeakerPreset");
                    if (SpeakerPreset != null)
                    {
                        string readpath = string.Empty;
                        XMLUtility.GetXMLStr(SpeakerPreset, "Path", ref readpath);
                        if (Utility.IsValidPath(readpath) == true)
                        {
                            // read only if "apparently" valid.. 
                            // NOT check : Folder exist!!
                            if (!readpath.Contains("CustomVoicingLib"))
                                speakerPresetPath = readpath;
                        }
                    }

                    // xover def
                    // Zone
                    XmlNode Zone = baseSettingNode.SelectSingleNode("Zone");
                    if (Zone == null)
                    {
                        ZoneRemoveType = (ZoneRemoveTypeEnum)zone_remove_type; // default
                    }
                    else
                    {
                        zone_remove_type = XMLUtility.GetXMLInt(Zone, "Remove", zone_remove_type);
                    }
                    // remainder
                    if (ReadXoSettings(doc, Zone, "DefaultFullRange", zonexo_fullrange) == false) ZoneXO_FullRange = zonexo_fullrange;
                    if (ReadXoSettings(doc, Zone, "DefaultWoofer", zonexo_woofer) == false) ZoneXO_Woofer = zonexo_woofer;
                    if (ReadXoSettings(doc, Zone, "DefaultMidrange", zonexo_midrange) == false) ZoneXO_Midrange = zonexo_midrange;
                    if (ReadXoSettings(doc, Zone, "DefaultTweeter", zonexo_tweeter) == false) ZoneXO_Tweeter = zonexo_tweeter;
                    if (ReadXoSettings(doc, Zone, "DefaultSubwoofer", zonexo_subwoofer) == false) ZoneXO_Subwoofer = zonexo_subwoofer;
                    if (ReadXoSettings(doc, Zone, "DefaultShaker", zonexo_shaker) == false) ZoneXO_Shaker = zonexo_shaker;


                    XmlNode RTA = baseSettingNode.SelectSingleNode("RTA");
                    if (RTA != null)
                    {
                        rta_size = XMLUtility.GetXMLInt(RTA, "Size", rta_size);
                        rta_show = XMLUtility.GetXMLDouble(RTA, "ShowTime", rta_show);
                        rta_hide = XMLUtility.GetXMLDouble(RTA, "HideTime", rta_hide);
                        rta_enable = XMLUtility.GetXMLBool(RTA, "IsEnable", rta_enable) == false ? false : true;// if not found.. set true
                    }

                    XmlNode Graph = baseSettingNode.SelectSingleNode("Graph");
                    if (Graph != null)
                    {
                        graph_minY = XMLUtility.GetXMLInt(Graph, "MinY", graph_minY);
                        graph_maxY = XMLUtility.GetXMLInt(Graph, "MaxY", graph_maxY);
                        graph_withdelay = XMLUtility.GetXMLBool(Graph, "WithDelay", graph_withdelay) == false ? false : true;// if not found.. set true
                    }

                    XmlNode Controls = baseSettingNode.SelectSingleNode("Controls");
                    if (Controls != null)
                    {
                        speed_slider = XMLUtility.GetXMLInt(Controls, "SpeedSlider", speed_slider);
                    }


                    // loop to read io colors
                    foreach (PinColorInfo pci in PinColorList)
                    {
                        if (ReadPinColor(doc, baseSettingNode, pci) == false)
                        {
                            pci.RestoreDefault();// if we can't find default colors, we have to restore
                        }

                    }


                    XmlNode PerceptNode = baseSettingNode.SelectSingleNode("Percept");
                    if (PerceptNode != null)
                    {
                        percept_predelay = XMLUtility.GetXMLInt(PerceptNode, "PreDelay", percept_predelay);

                        bool? blread;
                        blread = XMLUtility.GetXMLBool(PerceptNode, "AutoCalc", percept_autocalc);
                        percept_autocalc = (blread == true) ? true : false;
                        blread = XMLUtility.GetXMLBool(PerceptNode, "AutoStart", percept_autostart);
                        percept_autostart = (blread == true) ? true : false;
                        percept_model = (CommonDefLibrary.PerceptPreEqAlgoMan)XMLUtility.GetXMLInt(PerceptNode, "Model", (int)percept_model);
                        percept_phmodel = (CommonDefLibrary.PerceptPhEqTypeMan)XMLUtility.GetXMLInt(PerceptNode, "PhModel", (int)percept_phmodel);

                        percept_gainmax = XMLUtility.GetXMLDouble(PerceptNode, "GainMax", percept_gainmax);
                        percept_freqmin = XMLUtility.GetXMLDouble(PerceptNode, "FreqMin", percept_freqmin);
                        percept_freqmax = XMLUtility.GetXMLDouble(PerceptNode, "FreqMax", percept_freqmax);
                    }

                    // ASIO
                    XmlNode ASIONode = baseSettingNode.SelectSingleNode("ASIO");
                    if (ASIONode != null)
                    {
                        XMLUtility.GetXMLStr(ASIONode, "DriverName", ref asio_name);
                        asio_iolat = XMLUtility.GetXMLInt(ASIONode, "IOLatency", asio_iolat);
                        asio_scheduleinthread = (XMLUtility.GetXMLBool(ASIONode, "ScheduleInThread", asio_scheduleinthread) == true) ? true : false;
                    }



                    // SOLNEREX
                    #region SOLNEREX
                    XmlNode SOLNEREXNode = baseSettingNode.SelectSingleNode("SOLNEREXProd");
                    if (SOLNEREXNode != null)
                    {
                        solnerex_alldhcp = (XMLUtility.GetXMLBool(SOLNEREXNode, "AllDHCP", solnerex_alldhcp) == true) ? true : false;
                        solnerex_seqstandby = (XMLUtility.GetXMLBool(SOLNEREXNode, "SeqStandby", solnerex_seqstandby) == true) ? true : false;
                        solnerex_firststandbywait = XMLUtility.GetXMLInt(SOLNEREXNode, "FirstStandbyWait", solnerex_firststandbywait);
                        solnerex_nextstandbywaits = XMLUtility.GetXMLInt(SOLNEREXNode, "NextStandbyWaits", solnerex_nextstandbywaits);
                    }
                    #endregion

                    XmlNode HideRowsNode = baseSettingNode.SelectSingleNode("HideRows");
                    if (HideRowsNode != null)
                    {
                        hiderows_pinin = (XMLUtility.GetXMLBool(HideRowsNode, "PinIn", hiderows_pinin) == true) ? true : false;
                        hiderows_modin = (XMLUtility.GetXMLBool(HideRowsNode, "ModIn", hiderows_modin) == true) ? true : false;
                        hiderows_xover = (XMLUtility.GetXMLBool(HideRowsNode, "Xover", hiderows_xover) == true) ? true : false;
                        hiderows_modout = (XMLUtility.GetXMLBool(HideRowsNode, "ModOut", hiderows_modout) == true) ? true : false;
                        hiderows_pinout = (XMLUtility.GetXMLBool(HideRowsNode, "PinOut", hiderows_pinout) == true) ? true : false;
                    }

                    XmlNode Miscellanea = baseSettingNode.SelectSingleNode("Miscellanea");
                    if (Miscellanea != null)
                    {
                        modlabel_exit = XMLUtility.GetXMLBool(Miscellanea, "ModLabel_exit", modlabel_exit) == true ? true : false;
                        sourceIcon_onPin = XMLUtility.GetXMLBool(Miscellanea, "SourceIcon_onPin", sourceIcon_onPin) == true ? true : false;
                    }


                    XmlNode PerceptSW = baseSettingNode.SelectSingleNode("PerceptSW");
                    if (PerceptSW != null)
                    {
                        VersType ver = XMLUtility.GetXMLVersion(PerceptSW, "IPDev");
                        perceptsw_ipdev[0] = (byte)ver.Major; perceptsw_ipdev[1] = (byte)ver.Minor;
                        perceptsw_ipdev[2] = (byte)ver.Build; perceptsw_ipdev[3] = (byte)ver.Revision;

                        perceptsw_devtype = XMLUtility.GetXMLInt(PerceptSW, "Type", perceptsw_devtype);
                    }

                    XmlNode GeneralSW = baseSettingNode.SelectSingleNode("APP"); // node name does not change
                    if (GeneralSW != null)
                    {
                        string readpath = string.Empty;
                        if (XMLUtility.GetXMLStr(GeneralSW, "LastUser", ref readpath) > 0)
                        {
                            app_lastuser = readpath;
                        }
                    }

                    // Don't show pin
                    #region Dont Show pin

                    dontshowagain_list.Clear();
                    XmlNode DontShow = baseSettingNode.SelectSingleNode("DontShowAgain");
                    if (DontShow != null)
                    {
                        foreach (XmlNode child in DontShow.ChildNodes)
                        {
                            if (child.Name == "MsgBox")
                            {
                                DontShowInfo ds = new DontShowInfo();
                                ds.ID = XMLUtility.GetXMLInt(child, "ID", -1);
                                ds.ret = XMLUtility.GetXMLInt(child, "ret", -1);
                                bool l_used = false;
                                foreach (DontShowInfo ds2 in dontshowagain_list)
                                {
                                    if (ds2.ID == ds.ID)
                                    {
                                        l_used = true;
                                        break;
                                    }
                                }
                                if (l_used == false)
                                {
                                    dontshowagain_list.Add(ds);//now added to list
                                }
                            }
                        }
                    }
                    bDontShowRead = true;


                    #endregion

                }
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    XmlNode docNode = doc.CreateXmlDeclaration("1.0", null, null);
                    doc.AppendChild(docNode);
                    docNode = doc.CreateElement("renleRelSettings");
                    doc.AppendChild(docNode);
                    doc.Save(settings_file);

                    // default and write new  
                    SetDefault();
                }
                catch
                {
                    // error
                }
            }
            return bDontShowRead;
        }
        // run for just once
        void ReadOldRegKey()
        {
            Utility.ReadRegKey("NetAdapter", ref netAdapter); // specific
            uint ipval = Utility.ReadRegKey("IPAdapter", (uint)0); // not set
            ipadapter = BitConverter.GetBytes(ipval);
            bHelp = (Utility.ReadRegKey("help", (bHelp == true) ? (uint)1 : (uint)0) == (uint)1) ? true : false;
            bAutoDiscovery_atLoad = (Utility.ReadRegKey("autodiscovery", (bAutoDiscovery_atLoad == true) ? (uint)1 : (uint)0) == (uint)1) ? true : false;
            bAutoSync = (Utility.ReadRegKey("autosync", (bAutoSync == true) ? (uint)1 : (uint)0) == (uint)1) ? true : false;
            bLockIP = (Utility.ReadRegKey("lockIP", (bLockIP == true) ? (uint)1 : (uint)0) == (uint)1) ? true : false;
        }
        void SetDefault()
        {
            ReadOldRegKey();

            // write default
            AutoDiscovery_atLoad = bAutoDiscovery_atLoad;
            AutoSaveFinalize = bAutoSaveFinalize; // autosave
            AutoSaveRecovery = bAutoSaveRecovery; // autosave
            AutoSavePath = autoSavePath; // autosave
            AutoSync = bAutoSync;
            AutomaticScan = bAutomaticScan;
            HelpEnabled = bHelp;
            KeepAliveManager = bKeepAliveManager;
            UseMoreFilter = bUseMoreFilter;

            LockIP = bLockIP;
            MulticastPatch = bMulticastPatch;
            MultiSel = multisel;

            UMDist = um_dist;
            UMTemp = um_temp;
            UMMixer = um_mixer;

            RTASize = rta_size;
            RTAtoShow = rta_show;
            RTAtoHide = rta_hide;
            RTAenable = rta_enable;

            GraphMinY = graph_minY;
            GraphMaxY = graph_maxY;
            GraphChainWithDelay = graph_withdelay;

            SpeedSliderFactor = speed_slider;

            ZoneRemoveType = (ZoneRemoveTypeEnum)zone_remove_type;

            Lang = lang;

            IPAdapter = ipadapter;
            AdapterUseDHCP = adapterusedhcp;

            WriteDiscoveryIPSettings(ipdiscovery_mode, ipdiscovery_list);

            NetAdapter = netAdapter;

            SpeakerPresetPath = speakerPresetPath;

            // for xo default
            ZoneXO_FullRange = zonexo_fullrange;
            ZoneXO_Woofer = zonexo_woofer;
            ZoneXO_Midrange = zonexo_midrange;
            ZoneXO_Tweeter = zonexo_tweeter;
            ZoneXO_Subwoofer = zonexo_subwoofer;
            ZoneXO_Shaker = zonexo_shaker;

            // for percept
            Percept_PreDelay = percept_predelay;//done
            Percept_Model = percept_model;//done
            Percept_PhModel = percept_phmodel;//done
            Percept_AutoCalc = percept_autocalc;//done
            Percept_AutoStart = percept_autostart;//done
            Percept_GainMax = percept_gainmax;//done
            Percept_FreqMin = percept_freqmin;//done
            Percept_FreqMax = percept_freqmax;//done
            PerceptSW_DevType = (Shared.WizardElement)perceptsw_devtype;
            PerceptSW_IPDev = perceptsw_ipdev;

            ASIO_DriverName = asio_name;
            ASIO_IOLatency = asio_iolat;
            ASIO_ScheduleInThread = asio_scheduleinthread;

            // SOLNEREX
            SOLNEREX_AllDHCP = solnerex_alldhcp;
            SOLNEREX_SeqStandby = solnerex_seqstandby;
            SOLNEREX_FirstStandbyWait = solnerex_firststandbywait;
            SOLNEREX_NextStandbyWaits = solnerex_nextstandbywaits;

            HideRows_PinIn = hiderows_pinin;
            HideRows_ModIn = hiderows_modin;
            HideRows_Xover = hiderows_xover;
            HideRows_ModOut = hiderows_modout;
            HideRows_PinOut = hiderows_pinout;

            ModuleLabel_ExitwithOK = modlabel_exit;
            SourceIcon_onPin = sourceIcon_onPin;

            AppLastUser = app_lastuser;

            bLockIP_IsInitializedNow = true;
            bRTAEnable_IsInitializedNow = true;
            bPerceptModel_IsInitializedNow = true;
        }
        #endregion
        #region WriteStuff
        private void WriteSettings(string nodestr, string attrstr, object val)
        {
            if (bSuppressXMLWrite == true)
                return;
            if (File.Exists(settings_file) == false)
                return;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(settings_file);
            XmlNode baseSettingNode = doc.DocumentElement.SelectSingleNode("/renleRelSettings");

            // base root is ok
            if (baseSettingNode != null)
            {
                // seek node
                XmlNode nodeXML = null;
                nodeXML = doc.DocumentElement.SelectSingleNode("/renleRelSettings/" + nodestr);
                if (nodeXML == null)
                {
                    // create node
                    nodeXML = doc.CreateElement(nodestr);
                    baseSettingNode.AppendChild(nodeXML);
                }

                // write val
                XmlAttribute paramAtr;
                paramAtr = doc.CreateAttribute(attrstr);

                if (val is bool)
                {
                    paramAtr.Value = ((bool)val == true) ? "T" : "F";// boolean T or F
                }
                else if (val is int)
                {
                    paramAtr.Value = ((int)val).ToString();
                }
                else if (val is double)
                {
                    paramAtr.Value = ((double)val).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (val is byte[])
                {
                    // -> ip version
                    byte[] ip_temp = val as byte[];
                    string ipstr = ip_temp[0].ToString() + "." + ip_temp[1].ToString() + "." + ip_temp[2].ToString() + "." + ip_temp[3].ToString();
                    paramAtr.Value = ipstr;
                }
                else
                {
                    paramAtr.Value = val as string;// simple string
                }
                nodeXML.Attributes.Append(paramAtr);

                doc.Save(settings_file);// now save
            }

        }
        private void WriteDiscoveryIPSettings(DiscoveryByIPEnum _mode, List<byte[]> _list)
        {
            if (bSuppressXMLWrite == true)
                return;
            if (File.Exists(settings_file) == false)
                return;

            string nodestr = "DiscoveryIP";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(settings_file);
            XmlNode baseSettingNode = doc.DocumentElement.SelectSingleNode("/renleRelSettings");

            // base root is ok
            if (baseSettingNode != null)
            {
                // seek node
                XmlNode nodeXML = null;
                nodeXML = doc.DocumentElement.SelectSingleNode("/renleRelSettings/" + nodestr);
                // remove existing
                if (nodeXML != null) baseSettingNode.RemoveChild(nodeXML);

                // create node
                nodeXML = doc.CreateElement(nodestr);
                baseSettingNode.AppendChild(nodeXML);

                XmlAttribute paramAtr;

                // write mode
                paramAtr = doc.CreateAttribute("Mode");
                paramAtr.Value = ((int)_mode).ToString();
                nodeXML.Attributes.Append(paramAtr);
                // write list
                {
                    int length = _list.Count;

                    for (int i = 0; i < length; i++)
                    {
                        paramAtr = doc.CreateAttribute("IP" + ((int)(i + 1)).ToString("00"));//should be IP01 / IP02 / IP03 / IP04 / IP05 / IP06 

                        byte[] ip_temp = _list[i];
                        string ipstr = ip_temp[0].ToString() + "." + ip_temp[1].ToString() + "." + ip_temp[2].ToString() + "." + ip_temp[3].ToString();

                        paramAtr.Value = ipstr;
                        nodeXML.Attributes.Append(paramAtr);
                    }
                }

                doc.Save(settings_file);// now save
            }

        }
        #endregion
        #endregion// end of init

        private void WriterPinColor(PinObjStatus ID, Color Color1, Color Color2)
        {
            if (bSuppressXMLWrite == true)
                return;
            if (File.Exists(settings_file) == false)
                return;
            string nodestr = "PinColors" + ((int)ID).ToString();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(settings_file);
            XmlNode baseSettingNode = doc.DocumentElement.SelectSingleNode("/renleRelSettings");

            // base root is ok
            if (baseSettingNode != null)
            {
                // seek node
                XmlNode nodeXML = null;
                nodeXML = doc.DocumentElement.SelectSingleNode("/renleRelSettings/" + nodestr);
                if (nodeXML == null)
                {
                    // create node
                    nodeXML = doc.CreateElement(nodestr);
                    baseSettingNode.AppendChild(nodeXML);
                }

                // write val
                XmlAttribute paramAtr;
                paramAtr = doc.CreateAttribute("color1");

                string temp = (new ColorConverter()).ConvertToString(Color1);
                paramAtr.Value = temp; ;
                nodeXML.Attributes.Append(paramAtr);

                paramAtr = doc.CreateAttribute("color2");
                temp = (new ColorConverter()).ConvertToString(Color2);
                paramAtr.Value = temp; ;
                nodeXML.Attributes.Append(paramAtr);
                doc.Save(settings_file);// now save
            }

        }

        // use pci object
        public PinColorInfo GetPinColors(PinObjStatus id)
        {
            foreach (PinColorInfo pci in PinColorList)
            {
                if (pci.ID == id)
                {
                    return pci;
                }
            }
            return null;
        }
        public bool UpdatePinColor(PinColorInfo pinsrc)
        {
            foreach (PinColorInfo pci in PinColorList)
            {
                if (pci.ID == pinsrc.ID)
                {
                    bool l_updated = false;
                    if (pci.Color1 != pinsrc.Color1)
                    {
                        pci.Color1 = pinsrc.Color1;
                        l_updated = true;
                    }
                    if (pci.Color2 != pinsrc.Color2)
                    {
                        pci.Color2 = pinsrc.Color2;
                        l_updated = true;
                    }
                    if (l_updated == true)
                    {
                        WriterPinColor(pci.ID, pci.Color1, pci.Color2);
                    }

                    return l_updated;
                }
            }
            return false;
        }

        private bool ReadPinColor(XmlDocument doc, XmlNode node, PinColorInfo pin)
        {
            string nodestr = "PinColors" + ((int)pin.ID).ToString();
            node = doc.DocumentElement.SelectSingleNode("/renleRelSettings/" + nodestr);
            if (node == null)
            {
                return false;
            }

            string readmsg = string.Empty;
            XMLUtility.GetXMLStr(node, "color1", ref readmsg);
            pin.Color1 = (Color)ColorConverter.ConvertFromString(readmsg);

            XMLUtility.GetXMLStr(node, "color2", ref readmsg);
            pin.Color2 = (Color)ColorConverter.ConvertFromString(readmsg);

            return true;

        }
        // xover
        private bool ReadXoSettings(XmlDocument doc, XmlNode node, string nodestr, XOVERBandParams xo)
        {
            node = doc.DocumentElement.SelectSingleNode("/renleRelSettings/" + nodestr);
            if (node == null)
            {
                return false;
            }

            string readmsg = string.Empty;
            XMLUtility.GetXMLStr(node, "Shape", ref readmsg);
            switch (readmsg)
            {
                case "HP":
                    xo.shape = CommonDefLibrary.FilterShape.HP;
                    break;
                case "LP":
                    xo.shape = CommonDefLibrary.FilterShape.LP;
                    break;
                case "BP":
                    xo.shape = CommonDefLibrary.FilterShape.BP;
                    break;
                case "AP":
                    xo.shape = CommonDefLibrary.FilterShape.AP;
                    break;
                default:
                    {
                        break;
                    }
            }

            xo.freq1 = (double)XMLUtility.GetXMLInt(node, "Freq1", (int)xo.freq1);
            xo.freq2 = (double)XMLUtility.GetXMLInt(node, "Freq2", (int)xo.freq2);

            xo.slope1 = (FilterSlope)XMLUtility.GetXMLInt(node, "Slope1", (int)xo.slope1);
            xo.slope2 = (FilterSlope)XMLUtility.GetXMLInt(node, "Slope2", (int)xo.slope2);

            xo.prot1 = (CommonDefLibrary.XoverProt)XMLUtility.GetXMLInt(node, "Proto1", (int)xo.prot1);
            xo.prot2 = (CommonDefLibrary.XoverProt)XMLUtility.GetXMLInt(node, "Proto2", (int)xo.prot2);

            return true;

        }
        private void WriterXoSettings(string nodestr, XOVERBandParams xo)
        {
            // <DefaultFullRange Shape="AP" Freq1="500" Freq2="5000" Slope1="24" Slope2="24" Proto1="0" Proto2="0"/>
            if (bSuppressXMLWrite == true)
                return;
            if (File.Exists(settings_file) == false)
                return;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(settings_file);
            XmlNode baseSettingNode = doc.DocumentElement.SelectSingleNode("/renleRelSettings");

            // base root is ok
            if (baseSettingNode != null)
            {
                // seek node
                XmlNode nodeXML = null;
                nodeXML = doc.DocumentElement.SelectSingleNode("/renleRelSettings/" + nodestr);
                if (nodeXML == null)
                {
                    // create node
                    nodeXML = doc.CreateElement(nodestr);
                    baseSettingNode.AppendChild(nodeXML);
                }

                // write val
                XmlAttribute paramAtr;
                paramAtr = doc.CreateAttribute("Shape");

                switch (xo.shape)
                {
                    case CommonDefLibrary.FilterShape.HP:
                        paramAtr.Value = "HP";
                        break;
                    case CommonDefLibrary.FilterShape.LP:
                        paramAtr.Value = "LP";
                        break;
                    case CommonDefLibrary.FilterShape.BP:
                        paramAtr.Value = "BP";
                        break;
                    case CommonDefLibrary.FilterShape.AP:
                        paramAtr.Value = "AP";
                        break;
                }
                nodeXML.Attributes.Append(paramAtr);

                paramAtr = doc.CreateAttribute("Freq1");
                paramAtr.Value = ((int)xo.freq1).ToString();
                nodeXML.Attributes.Append(paramAtr);

                paramAtr = doc.CreateAttribute("Freq2");
                paramAtr.Value = ((int)xo.freq2).ToString();
                nodeXML.Attributes.Append(paramAtr);

                paramAtr = doc.CreateAttribute("Slope1");
                paramAtr.Value = ((int)xo.slope1).ToString();
                nodeXML.Attributes.Append(paramAtr);

                paramAtr = doc.CreateAttribute("Slope2");
                paramAtr.Value = ((int)xo.slope2).ToString();
                nodeXML.Attributes.Append(paramAtr);

                paramAtr = doc.CreateAttribute("Proto1");
                paramAtr.Value = ((int)xo.prot1).ToString();
                nodeXML.Attributes.Append(paramAtr);

                paramAtr = doc.CreateAttribute("Proto2");
                paramAtr.Value = ((int)xo.prot2).ToString();
                nodeXML.Attributes.Append(paramAtr);
                doc.Save(settings_file);// now save
            }

        }
        // upper
        public void RemoveAllDontShowAgain()
        {
            // just remove all owned data
            dontshowagain_list.Clear();

            // and remove from settings file
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(settings_file);
            XmlNode baseSettingNode = doc.DocumentElement.SelectSingleNode("/renleRelSettings");

            // base root is ok
            if (baseSettingNode != null)
            {
                // seek node
                XmlNode nodeXML = null;
                nodeXML = doc.DocumentElement.SelectSingleNode("/renleRelSettings/DontShowAgain");
                if (nodeXML != null)
                {
                    baseSettingNode.RemoveChild(nodeXML);

                    doc.Save(settings_file);// now save

                }

            }
        }
        public int GetDontShowAgain(int id)
        {

            foreach (DontShowInfo ds in dontshowagain_list)
            {
                if (ds.ID == id)
                {
                    return ds.ret;
                }
            }

            return 0;
        }
        public void SetDontShowAgain(int newid, int newret)
        {
            // don't write if I told not to write
            if (bSuppressXMLWrite == true)
                return;
            if (File.Exists(settings_file) == false)
                return;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(settings_file);
            XmlNode baseSettingNode = doc.DocumentElement.SelectSingleNode("/renleRelSettings");

            // base root is ok
            if (baseSettingNode != null)
            {
                // seek node
                XmlNode nodeXML;
                nodeXML = doc.DocumentElement.SelectSingleNode("/renleRelSettings/DontShowAgain");
                if (nodeXML == null)
                {
                    // create node
                    nodeXML = doc.CreateElement("DontShowAgain");
                    baseSettingNode.AppendChild(nodeXML);
                }

                // find index by id
                bool bexist = false;
                foreach (XmlNode child in nodeXML.ChildNodes)
                {
                    if (child.Name == "MsgBox")
                    {
                        // seek by id
                        int readid = XMLUtility.GetXMLInt(child, "ID", -1);
                        if (readid == newid)
                        {
                            bexist = true;
                            // write val
                            child.Attributes["ret"].InnerText = newret.ToString();
                            // own
                            foreach (DontShowInfo ds in dontshowagain_list)
                            {
                                if (ds.ID == newid)
                                {
                                    ds.ret = newret;
                                }
                            }
                        }
                    }
                }
                if (bexist == false)
                {
                    // add new one.
                    XmlNode addXML = doc.CreateElement("MsgBox");
                    XmlAttribute paramAtr;
                    paramAtr = doc.CreateAttribute("ID");
                    paramAtr.Value = newid.ToString();
                    addXML.Attributes.Append(paramAtr);

                    paramAtr = doc.CreateAttribute("ret");
                    paramAtr.Value = newret.ToString();
                    addXML.Attributes.Append(paramAtr);


                    nodeXML.AppendChild(addXML);

                    // own
                    DontShowInfo ds = new DontShowInfo();
                    ds.ID = newid;
                    ds.ret = newret;
                    dontshowagain_list.Add(ds);
                }


                doc.Save(settings_file);// now save

            }

        }

        #region other getters/setters
        public uint CreateLogVal()
        {
            uint iret = 0;// now need
            iret |= (bHelp == true) ? ((uint)1 << 0) : 0;
            iret |= (bAutoDiscovery_atLoad == true) ? ((uint)1 << 1) : 0;
            iret |= (bAutoSync == true) ? ((uint)1 << 2) : 0;
            iret |= (bAutomaticScan == true) ? ((uint)1 << 3) : 0;
            iret |= (bLockIP == true) ? ((uint)1 << 4) : 0;
            iret |= (bKeepAliveManager == true) ? ((uint)1 << 5) : 0;
            iret |= (bAutoSaveRecovery == true) ? ((uint)1 << 6) : 0;
            iret |= (bAutosaveIsNecessary == true) ? ((uint)1 << 7) : 0;
            iret |= ((bAutosaveIsNecessary_inpause == true)) ? ((uint)1 << 8) : 0;
            iret |= (bAutoSaveFinalize == true) ? ((uint)1 << 9) : 0;
            iret |= (bMulticastPatch == true) ? ((uint)1 << 10) : 0;

            return iret;
        }
        #endregion
        #region members getter/setter
        public bool AutoDiscovery_atLoad
        {
            get { return bAutoDiscovery_atLoad; }
            set
            {
                bAutoDiscovery_atLoad = value;
                WriteSettings("LoadSave", "AutoDiscovery", bAutoDiscovery_atLoad);
            }
        }
        public bool AutoSaveFinalize
        {
            get { return bAutoSaveFinalize; }
            set
            {
                bAutoSaveFinalize = value;
                WriteSettings("LoadSave", "AutoSaveFinalize", bAutoSaveFinalize);
            }
        }
        public bool AutoSaveRecovery
        {
            get { return bAutoSaveRecovery; }
            set
            {
                bAutoSaveRecovery = value;
                WriteSettings("LoadSave", "AutoSaveRecovery", bAutoSaveRecovery);
            }
        }
        public string AutoSavePath
        {
            get { return autoSavePath; }
            set
            {
                autoSavePath = value;
                WriteSettings("LoadSave", "AutoSavePath", autoSavePath);
            }
        }
        public string TestWorkingDir
        {
            get { return testworkinPath; }
            set
            {
                testworkinPath = value;
                WriteSettings("Test", "WorkingDir", testworkinPath);
            }
        }
        public string ModelUnderTest
        {
            get { return modelUnderTest; }
            set
            {
                modelUnderTest = value;
                WriteSettings("Test", "Model", modelUnderTest);
            }
        }
        public string OperatorName
        {
            get { return operatorName; }
            set
            {
                operatorName = value;
                WriteSettings("Test", "OperatorName", operatorName);
            }
        }
        public string TestLocation
        {
            get { return testLocation; }
            set
            {
                testLocation = value;
                WriteSettings("Test", "TestLocation", testLocation);
            }
        }
        public bool CreateLocalTestReport
        {
            get { return createLocalReport; }
            set
            {
                createLocalReport = value;
                WriteSettings("Test", "CreateLocalTestReport", createLocalReport);
            }
        }
        public bool SetReadyToShipState
        {
            get { return setReadytoshipState; }
            set
            {
                setReadytoshipState = value;
                WriteSettings("Test", "SetReadyToShipState", setReadytoshipState);
            }
        }
        public string RMA_TeamSW_Note
        {
            get { return rma_teamswNote; }
            set
            {
                rma_teamswNote = value;
                WriteSettings("RMA", "TeamSW_Note", rma_teamswNote);
            }
        }
        public int RMA_TeamSW_State
        {
            get { return rma_teamswState; }
            set
            {
                rma_teamswState = value;
                WriteSettings("RMA", "TeamSW_State", rma_teamswState);
            }
        }
        public string RMA_TeamHW_Note
        {
            get { return rma_teamhwNote; }
            set
            {
                rma_teamhwNote = value;
                WriteSettings("RMA", "TeamHW_Note", rma_teamhwNote);
            }
        }
        public int RMA_TeamHW_State
        {
            get { return rma_teamhwState; }
            set
            {
                rma_teamhwState = value;
                WriteSettings("RMA", "TeamHW_State", rma_teamhwState);
            }
        }
        public bool RMA_TeamHW_Release
        {
            get { return rma_teamhwRelease; }
            set
            {
                rma_teamhwRelease = value;
                WriteSettings("RMA", "TeamHW_Release", rma_teamhwRelease);
            }
        }
        public bool RMA_TeamHW_SwitchToTarget
        {
            get { return rma_teamhwSwitchtoTarget; }
            set
            {
                rma_teamhwSwitchtoTarget = value;
                WriteSettings("RMA", "TeamHW_SwitchToTarget", rma_teamhwSwitchtoTarget);
            }
        }
        public bool AutomaticScan
        {
            get { return bAutomaticScan; }
            set
            {
                bAutomaticScan = value;
                WriteSettings("Discovery", "AutoScan", bAutomaticScan);
            }
        }

        public bool AutoSync
        {
            get { return bAutoSync; }
            set
            {
                bAutoSync = value;
                WriteSettings("Discovery", "AutoSync", bAutoSync);
            }
        }
        public bool HelpEnabled
        {
            get { return bHelp; }
            set
            {
                bHelp = value;
                WriteSettings("General", "Help", bHelp);
            }
        }
        public bool LockIP
        {
            get { return bLockIP; }
            set
            {
                bLockIP = value;
                WriteSettings("Discovery", "LockIP", bLockIP);
            }
        }

        public bool MulticastPatch
        {
            get { return bMulticastPatch; }
            set
            {
                bMulticastPatch = value;
                WriteSettings("Discovery", "Mode2", bMulticastPatch);
            }

        }


        // additional settings
        public bool AutoConnectToIP
        {
            get { return bAutoConnectToIP; }
            set
            {
                bAutoConnectToIP = value;
                WriteSettings("Discovery", "AutoConnectToIP", bAutoConnectToIP);
            }
        }
        public Byte[] IPAutoConnect
        {
            get { return ipautoconnect; }
            set
            {
                if (value[3] != ipautoconnect[3] || value[2] != ipautoconnect[2] || value[1] != ipautoconnect[1] || value[0] != ipautoconnect[0])
                {
                    ipautoconnect = value;
                    WriteSettings("Discovery", "IPAutoConnect", ipautoconnect);
                }
            }
        }

        public int MultiSel
        {
            get { return multisel; }
            set
            {
                multisel = value;
                WriteSettings("General", "MultiSel", multisel);
            }
        }
        public int Lang
        {
            get { return lang; }
            set
            {
                lang = value;
                WriteSettings("General", "Lang", lang);
            }
        }
        public bool KeepAliveManager
        {
            get { return bKeepAliveManager; }
            set
            {
                bKeepAliveManager = value;
                WriteSettings("General", "KeepAliveManager", bKeepAliveManager);
            }
        }
        public bool UseMoreFilter
        {
            get { return bUseMoreFilter; }
            set
            {
                bUseMoreFilter = value;
                WriteSettings("General", "UseMoreFilter", bUseMoreFilter);
            }
        }
        public int UMTemp
        {
            get { return um_temp; }
            set
            {
                um_temp = value;
                WriteSettings("UM", "Temp", um_temp);
            }
        }
        public int UMDist
        {
            get { return um_dist; }
            set
            {
                um_dist = value;
                WriteSettings("UM", "Dist", um_dist);
            }
        }
        public int UMMixer
        {
            get { return um_mixer; }
            set
            {
                um_mixer = value;
                WriteSettings("UM", "Mixer", um_mixer);
            }
        }
        // rta
        public int RTASize
        {
            get { return rta_size; }
            set
            {
                rta_size = value;
                WriteSettings("RTA", "Size", rta_size);
            }
        }
        public double RTAtoShow
        {
            get { return rta_show; }
            set
            {
                rta_show = value;
                WriteSettings("RTA", "ShowTime", rta_show);
            }
        }
        public double RTAtoHide
        {
            get { return rta_hide; }
            set
            {
                rta_hide = value;
                WriteSettings("RTA", "HideTime", rta_hide);
            }
        }
        public bool RTAenable
        {
            get { return rta_enable; }
            set
            {
                rta_enable = value;
                WriteSettings("RTA", "IsEnable", rta_enable);
            }
        }
        // graph
        public int GraphMinY
        {
            get { return graph_minY; }
            set
            {
                graph_minY = value;
                WriteSettings("Graph", "MinY", graph_minY);
            }
        }
        public int GraphMaxY
        {
            get { return graph_maxY; }
            set
            {
                graph_maxY = value;
                WriteSettings("Graph", "MaxY", graph_maxY);
            }
        }
        public bool GraphChainWithDelay
        {
            get { return graph_withdelay; }
            set
            {
                graph_withdelay = value;
                WriteSettings("Graph", "WithDelay", graph_withdelay);
            }
        }
        // controls
        public int SpeedSliderFactor
        {
            get { return speed_slider; }
            set
            {
                speed_slider = value;
                WriteSettings("Controls", "SpeedSlider", speed_slider);
            }
        }
        // network 
        public bool AdapterUseDHCP
        {
            get { return adapterusedhcp; }
            set
            {
                adapterusedhcp = value;
                WriteSettings("Network", "DHCP", adapterusedhcp);
            }
        }
        public Byte[] IPAdapter
        {
            get { return ipadapter; }
            set
            {
                ipadapter = value;
                WriteSettings("Network", "IPAdapter", ipadapter);
            }
        }
        public DiscoveryByIPEnum IPDiscovery_Mode
        {
            get { return ipdiscovery_mode; }
        }
        public List<byte[]> IPDiscovery_List
        {
            get { return ipdiscovery_list; }
        }
        public void WriteIPDisscovery(DiscoveryByIPEnum _mode, List<byte[]> _list)
        {
            ipdiscovery_mode = _mode;
            ipdiscovery_list.Clear();

            if (_mode == DiscoveryByIPEnum.Range)
            {
                byte[] temp = new byte[4];

                Array.Copy(_list[0], temp, 4);
                ipdiscovery_list.Add(temp);

                temp = new byte[4];
                Array.Copy(_list[_list.Count - 1], temp, 4);
                ipdiscovery_list.Add(temp);  
            }
            else{

                foreach (byte[] element in _list)
                {
                    byte[] temp = new byte[4];
                    Array.Copy(element, temp, 4);
                    ipdiscovery_list.Add(temp);
                }
            }
            WriteDiscoveryIPSettings(ipdiscovery_mode, ipdiscovery_list);
        }
        public string NetAdapter
        {
            get { return netAdapter; }
            set
            {
                netAdapter = value;
                WriteSettings("Network", "Adapter", netAdapter);
            }
        }
        // speaker preset
        public string SpeakerPresetPath
        {
            get { return speakerPresetPath; }
            set
            {
                speakerPresetPath = value;
                WriteSettings("SpeakerPreset", "Path", speakerPresetPath);
            }
        }
        public XOVERBandParams ZoneXO_FullRange
        {
            get { return zonexo_fullrange; }
            set
            {
                zonexo_fullrange = value;
                WriterXoSettings("DefaultFullRange", zonexo_fullrange);
            }
        }
        public XOVERBandParams ZoneXO_Woofer
        {
            get { return zonexo_woofer; }
            set
            {
                zonexo_woofer = value;
                WriterXoSettings("DefaultWoofer", zonexo_woofer);
            }
        }

        public XOVERBandParams ZoneXO_Midrange
        {
            get { return zonexo_midrange; }
            set
            {
                zonexo_midrange = value;
                WriterXoSettings("DefaultMidrange", zonexo_midrange);
            }
        }

        public XOVERBandParams ZoneXO_Tweeter
        {
            get { return zonexo_tweeter; }
            set
            {
                zonexo_tweeter = value;
                WriterXoSettings("DefaultTweeter", zonexo_tweeter);
            }
        }

        public XOVERBandParams ZoneXO_Subwoofer
        {
            get { return zonexo_subwoofer; }
            set
            {
                zonexo_subwoofer = value;
                WriterXoSettings("DefaultSubwoofer", zonexo_subwoofer);
            }
        }

        public XOVERBandParams ZoneXO_Shaker
        {
            get { return zonexo_shaker; }
            set
            {
                zonexo_shaker = value;
                WriterXoSettings("DefaultShaker", zonexo_shaker);
            }
        }
        /// <summary>
        /// Only used internally to restore. Don't update!
        /// </summary>
        public XOVERBandParams ZoneXO_Default_FullRange
        {
            get { return zonexo_default_fullrange; }
        }
        public XOVERBandParams ZoneXO_Default_Woofer
        {

            get { return zonexo_default_woofer; }
        }
        public XOVERBandParams ZoneXO_Default_Midrange
        {
            get { return zonexo_default_midrange; }
        }
        public XOVERBandParams ZoneXO_Default_Tweeter
        {
            get { return zonexo_default_tweeter; }
        }
        public XOVERBandParams ZoneXO_Default_Subwoofer
        {
            get { return zonexo_default_subwoofer; }
        }
        public XOVERBandParams ZoneXO_Default_Shaker
        {
            get { return zonexo_default_shaker; }
        }
        public ZoneRemoveTypeEnum ZoneRemoveType
        {
            get { return (ZoneRemoveTypeEnum)zone_remove_type; }
            set
            {
                zone_remove_type = (int)value;
                WriteSettings("Zone", "Remove", zone_remove_type);
            }
        }
        // Percept
        public int Percept_PreDelay
        {
            get { return percept_predelay; }
            set
            {
                percept_predelay = value;
                WriteSettings("Percept", "PreDelay", percept_predelay);
            }
        }
        public CommonDefLibrary.PerceptPreEqAlgoMan Percept_Model
        {
            get { return percept_model; }
            set
            {
                percept_model = value;
                WriteSettings("Percept", "Model", (int)percept_model);
            }
        }
        public CommonDefLibrary.PerceptPhEqTypeMan Percept_PhModel
        {
            get { return percept_phmodel; }
            set
            {
                percept_phmodel = value;
                WriteSettings("Percept", "PhModel", (int)percept_phmodel);
            }
        }
        public bool Percept_AutoCalc
        {
            get { return percept_autocalc; }
            set
            {
                percept_autocalc = value;
                WriteSettings("Percept", "AutoCalc", percept_autocalc);
            }
        }
        public bool Percept_AutoStart
        {
            get { return percept_autostart; }
            set
            {
                percept_autostart = value;
                WriteSettings("Percept", "AutoStart", percept_autostart);
            }
        }
        public double Percept_GainMax
        {
            get { return percept_gainmax; }
            set
            {
                percept_gainmax = value;
                WriteSettings("Percept", "GainMax", percept_gainmax);
            }
        }
        public double Percept_FreqMin
        {
            get { return percept_freqmin; }
            set
            {
                percept_freqmin = value;
                WriteSettings("Percept", "FreqMin", percept_freqmin);
            }
        }
        public double Percept_FreqMax
        {
            get { return percept_freqmax; }
            set
            {
                percept_freqmax = value;
                WriteSettings("Percept", "FreqMax", percept_freqmax);
            }
        }
        // ASIO
        public string ASIO_DriverName
        {
            get { return asio_name; }
            set
            {
                asio_name = value;
                WriteSettings("ASIO", "DriverName", asio_name);
            }
        }
        public int ASIO_IOLatency
        {
            get { return asio_iolat; }
            set
            {
                asio_iolat = value;
                WriteSettings("ASIO", "IOLatency", asio_iolat);
            }
        }
        public bool ASIO_ScheduleInThread
        {
            get { return asio_scheduleinthread; }
            set
            {
                asio_scheduleinthread = value;
                WriteSettings("ASIO", "ScheduleInThread", asio_scheduleinthread);
            }
        }

        // SOLNEREX
        public bool SOLNEREX_AllDHCP
        {
            get { return solnerex_alldhcp; }
            set
            {
                solnerex_alldhcp = value;
                WriteSettings("SOLNEREXProd", "AllDHCP", solnerex_alldhcp);
            }
        }
        public bool SOLNEREX_SeqStandby
        {
            get { return solnerex_seqstandby; }
            set
            {
                solnerex_seqstandby = value;
                WriteSettings("SOLNEREXProd", "SeqStandby", solnerex_seqstandby);
            }
        }
        public int SOLNEREX_FirstStandbyWait
        {
            get { return solnerex_firststandbywait; }
            set
            {
                solnerex_firststandbywait = value;
                WriteSettings("SOLNEREXProd", "FirstStandbyWait", solnerex_firststandbywait);
            }
        }
        public int SOLNEREX_NextStandbyWaits
        {
            get { return solnerex_nextstandbywaits; }
            set
            {
                solnerex_nextstandbywaits = value;
                WriteSettings("SOLNEREXProd", "NextStandbyWaits", solnerex_nextstandbywaits);
            }
        }
        public bool HideRows_PinIn
        {
            get { return hiderows_pinin; }
            set
            {
                hiderows_pinin = value;
                WriteSettings("HideRows", "PinIn", hiderows_pinin);
            }
        }
        public bool HideRows_ModIn
        {
            get { return hiderows_modin; }
            set
            {
                hiderows_modin = value;
                WriteSettings("HideRows", "ModIn", hiderows_modin);
            }
        }
        public bool HideRows_Xover
        {
            get { return hiderows_xover; }
            set
            {
                hiderows_xover = value;
                WriteSettings("HideRows", "Xover", hiderows_xover);
            }
        }
        public bool HideRows_ModOut
        {
            get { return hiderows_modout; }
            set
            {
                hiderows_modout = value;
                WriteSettings("HideRows", "ModOut", hiderows_modout);
            }
        }
        public bool HideRows_PinOut
        {
            get { return hiderows_pinout; }
            set
            {
                hiderows_pinout = value;
                WriteSettings("HideRows", "PinOut", hiderows_pinout);
            }
        }

        public bool ModuleLabel_ExitwithOK
        {
            get { return modlabel_exit; }
            set
            {
                modlabel_exit = value;
                WriteSettings("Miscellanea", "ModLabel_exit", (modlabel_exit));
            }
        }
        public bool SourceIcon_onPin
        {
            get { return false; }
            set
            {
                sourceIcon_onPin = value;
                WriteSettings("Miscellanea", "SourceIcon_onPin", (sourceIcon_onPin));
            }
        }
        public Shared.WizardElement PerceptSW_DevType
        {
            get { return (Shared.WizardElement)perceptsw_devtype; }
            set
            {
                perceptsw_devtype = (int)value;
                WriteSettings("PerceptSW", "Type", perceptsw_devtype);
            }
        }
        public Byte[] PerceptSW_IPDev
        {
            get { return perceptsw_ipdev; }
            set
            {
                perceptsw_ipdev = value;
                WriteSettings("PerceptSW", "IPDev", perceptsw_ipdev);
            }
        }
        public string AppLastUser
        {
            get { return app_lastuser; }
            set
            {
                app_lastuser = value;
                WriteSettings("APP", "LastUser", app_lastuser);
            }
        }

        #endregion
    }
}
