/*
 * Finds and reads an XML admin settings file, then exposes its flags, debug options and combo-box
 * lists through read-only properties of one shared instance. The constructor records the mask of
 * USB storage drives and calls LoadXML. LoadXML tries each drive in that mask, then an Admin
 * folder beside the executable, then an Admin folder one level up, and stops at the first file
 * ReadXML accepts. ReadXML fills the fields section by section and reports success only when every
 * required section is present. OnDeviceChange keeps the drive mask current from Windows device
 * notifications and reruns the search when the drives change.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using DSPComponent;
using CommonDefLibrary;

namespace Shared
{
    /// <summary>
    /// Reached through Instance; constructing it does drive and file I/O, so each construction
    /// searches for and rereads the settings.
    /// </summary>
    public sealed class AdminSettingsManager
    {

        /// <summary>
        /// These initial values are kept whenever the admin file omits a key, because each
        /// XMLUtility read passes the current field value as its fallback.
        /// </summary>
        bool bInfiniteSWTimeout = false;
        bool bInfiniteDeviceTimeout = false;
        private string devicelogpath = string.Empty;
        bool bDisableAsync = true;
        bool bShowDebugUI = false;
        /// <summary>
        /// Set only when LoadXML accepts a file or ReloadXML(true) forces it; ReloadXML and Unload
        /// can clear it again.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// Set by LoadManAdmin and cleared by UnloadManAdmin, independently of whether any admin
        /// file was loaded.
        /// </summary>
        bool manpswd_ok = false;
        bool bManAdmin_atStartUp = false;

        bool bCheckMultiIstance = true;

        bool bSaveIdentIR = false;

        bool bCheckPercept = false;

        bool bModelessCodecUI = false;
        bool bModelessWizardPerceptUI = false;

        bool bWriteDebugLog = false;

        bool bShowCurveLen = false;

        bool bWarningMock = false;

        bool bShowDeviceError = false;

        bool bSendFingerPrint = true;

        bool bMaxFreqwSR = false;

        bool bHighRes = false;

        bool bChangeOnlyID = false;   // option for changing the only ID (component ID / firm location) for client tool
        int attempt_sleep_msg = 100;
        int keepalive_interval = 20;

        bool bManAdmin_fromXML = false;

        bool bEnableLog = true;

        bool bChangeOpacityConnection = false;

        int man_id = 0;   // target ID for Client Tool : 0 = unset, hence default

        /// <summary>
        /// Holds the folder LoadXML tried last, which is set even when the file there was rejected,
        /// so FolderPath can name a folder with no valid file.
        /// </summary>
        string path = string.Empty;

        /// <summary>
        /// Filled from the DeviceDebugVar section and handed out by reference through DebugInfo.
        /// </summary>
        DebugDevInfo debug_dev = new DebugDevInfo();

        /// <summary>
        /// ReadComboItemList fills these from the file's matching sections. GetpComboList and
        /// GetLibraryList return the list objects themselves, so callers share them with this
        /// manager.
        /// </summary>
        List<ComboItem> pcbcore_list = new List<ComboItem>();
        List<ComboItem> boardfamily_list = new List<ComboItem>();
        List<ComboItem> pcbboard_list = new List<ComboItem>();
        List<ComboItem> dsp_list = new List<ComboItem>();
        List<ComboItem> mcu_list = new List<ComboItem>();
        List<ComboItem> flash_list = new List<ComboItem>();
        List<ComboItem> clock_list = new List<ComboItem>();
        List<ComboItem> amplifier_list = new List<ComboItem>();
        List<ComboItem> dac_list = new List<ComboItem>();
        List<ComboItem> adc_list = new List<ComboItem>();
        List<ComboItem> premic_list = new List<ComboItem>();
        List<ComboItem> manufacturer_list = new List<ComboItem>();

        List<ComboItem> auxad_list = new List<ComboItem>();
        List<ComboItem> auxin_list = new List<ComboItem>();
        List<ComboItem> auxout_list = new List<ComboItem>();
        List<ComboItem> bt_list = new List<ComboItem>();
        List<ComboItem> gpio_list = new List<ComboItem>();


        /// <summary>
        /// Bit i set means the drive letter 'A'+i is a present USB storage volume. It starts from
        /// DSPWrapper in the constructor and is updated by OnDeviceChange.
        /// </summary>
        uint USBUnitMask;
        /// <summary>
        /// Holds the single bit of the drive that supplied the accepted file, or 0 when the file
        /// came from a folder or no file was accepted.
        /// </summary>
        uint selDriver = 0;

        /// <summary>
        /// Windows device-change event codes and the volume device type; OnDeviceChange compares
        /// them with wParam and with the broadcast header's device type.
        /// </summary>
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        const int DBT_DEVTYP_VOLUME = 0x00000002;


        /// <summary>
        /// Managed mirror of the Win32 broadcast header. Only dbch_devicetype is read, to decide
        /// whether lParam can be read again as the larger volume structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct DEV_BROADCAST_HDR
        {
            internal uint dbch_size;
            internal uint dbch_devicetype;
            internal uint dbch_reserved;
        }
        
        /// <summary>
        /// Sequential layout must match the Win32 volume broadcast so that Marshal.PtrToStructure
        /// finds dbcv_unitmask and dbcv_flags at the right offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct DEV_BROADCAST_VOLUME
        {
            internal uint dbcv_size;
            internal uint dbcv_devicetype;
            internal uint dbcv_reserved;
            internal uint dbcv_unitmask;
            internal ushort dbcv_flags;
        }

        // -----------------------------
        #region COMMON

        public AdminSettingsManager()
        {
            selDriver = 0;
            // The drive mask must be taken before LoadXML runs, because LoadXML scans the drives
            // first.
            USBUnitMask = DSPWrapper.GetUSBStorageDevices_Wrapper();
            LoadXML();

        }

        #region SINGLETON

        static AdminSettingsManager instance = null;
        static readonly object padlock = new object();
        public static AdminSettingsManager Instance
        {
            get
            {
                // The lock ensures that concurrent first calls create only one instance; every
                // later call still takes the lock before returning it.
                lock (padlock)
                {
                    if (instance == null)
                    { instance = new AdminSettingsManager(); }
                    return instance;
                }
            }
        }

        #endregion

        // get method

        public string FolderPath
        {
            get { return path; }
        }

        public bool InfiniteTimeout
        {
            get { return bInfiniteSWTimeout; }
        }

        public bool InfiniteDeviceTimeout
        {
            get { return bInfiniteDeviceTimeout; }
        }

        public string DeviceLogPath
        {
            get { return devicelogpath; }
        }

        public bool DisableAsync
        {
            get { return bDisableAsync; }
        }

        public bool ShowDebugUI
        {
            get { return bShowDebugUI; }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public bool ShowDeviceError
        {
            get { return bShowDeviceError; }
        }

        public bool IsManAdminON
        {
            // True when an admin file is loaded or a password was accepted through LoadManAdmin;
            // the _regardlessSuperAdmin variant below looks only at the password flag.
            get { return isLoaded || manpswd_ok; }
        }

        public bool IsManAdminON_regardlessSuperAdmin
        {
            get { return manpswd_ok; }
        }

        public bool IsManAdminON_atStartUp
        {
            get { return bManAdmin_atStartUp; }
        }

        public bool IsLogEnable
        {
            get { return bEnableLog; }
        }

        public bool ChangeOpacityConnection
        {
            get { return bChangeOpacityConnection; }
        }
        public bool SendFingerPrint
        {
            get { return bSendFingerPrint; }
        }

        public bool MaxFreqwSR
        {
            get { return bMaxFreqwSR; }
        }
        public bool HighRes
        {
            get { return bHighRes; }
        }
        public int ManID
        {
            get { return man_id; }
        }
        public bool ChangeOnlyID
        {
            get { return bChangeOnlyID; }
        }
        public bool ManAdmin_fromXML
        {
            get { return bManAdmin_fromXML; }
        }
        public bool WarningMockVisible
        {
            get { return bWarningMock; }
        }

        public DebugDevInfo DebugInfo
        {
            get { return debug_dev; }
        }

        public bool SaveIdentIR
        {
            get { return bSaveIdentIR; }
        }

        public bool CheckPercept
        {
            get { return bCheckPercept; }
        }

        public bool ModelessCodecUI
        {
            get { return bModelessCodecUI; }
        }

        public bool ModelessWizardPerceptUI
        {
            get { return bModelessWizardPerceptUI; }
        }

        public bool WriteDebugLog
        {
            get { return bWriteDebugLog; }
        }

        public bool ShowCurveLen
        {
            get { return bShowCurveLen; }
        }

        public uint KeepAliveInterval
        {
            // Cast from the int read from the file: 20 stays 20, but a negative value wraps, so -1
            // would become 4294967295.
            get { return (uint)keepalive_interval; }
        }

        /// <summary>
        /// bManAdmin_atStartUp is set only here and never cleared, so it stays true after
        /// UnloadManAdmin.
        /// </summary>
        public void LoadManAdmin(bool bStartUp = false)
        {
            manpswd_ok = true;
            if (bStartUp) bManAdmin_atStartUp = true;
        }

        #endregion

        // -------------------------------
        #region PRIVATE

        void LoadXML()
        {
            // This local shadows the field; the field is written through this.path once a
            // candidate folder is chosen.
            string path = string.Empty;
            isLoaded = false;
            selDriver = 0;

            // try to find in plug in unit
            if (USBUnitMask != 0)
            {
                selDriver = 0;
                // Bit i maps to drive letter 'A'+i, so mask 0x10 (bit 4) tries "E:\". The break
                // keeps the lowest-lettered drive whose file ReadXML accepts.
                for (int i = 0; i < 32; i++)
                {
                    if (((USBUnitMask >> i) & 1) == 1)
                    {
                        path = string.Empty;

                        path = (char)((byte)(0x41 + i)) + @":\";
                        string adminfile_drv = path + @"NUCore_admin.info";

                        if (ReadXML(adminfile_drv))
                        {
                            this.path = path;
                            // Records the bit of the drive that supplied the file, e.g. i = 4
                            // gives 0x10, so OnDeviceChange can tell when that drive is removed.
                            selDriver = (uint)0x1 << i;
                            isLoaded = true;
                            break;
                        }
                    }
                }
            }

            // try to find in current path
            if (!isLoaded)
            {
                // Location is the full path of the executable, so GetDirectoryName gives its
                // folder.
                path = System.Reflection.Assembly.GetEntryAssembly().Location;
                string dirname = System.IO.Path.GetDirectoryName(path);
         
                // 20210203 Redist가 아닌 DH에서 Startup할 때 admin 파일을 Read 하지 않도록.
                if (dirname.Contains(@"Redist_x64"))
                    dirname = dirname.Replace(@"Redist_x64", @"Redist");

                // A folder path containing Redist_x64 is redirected to Redist before Admin is
                // appended, e.g. ...\Redist_x64\bin becomes ...\Redist\bin\Admin.
                path = System.IO.Path.Combine(dirname, "Admin");

                this.path = path;
                string adminfile = System.IO.Path.Combine(path, "NUCore_admin.info");
                isLoaded = ReadXML(adminfile);
            }

            // find in relative path

            if (!isLoaded)
            {
                path = Assembly.GetEntryAssembly().Location;
                // Third attempt, in the parent of the executable's folder: C:\App\bin\tool.exe
                // gives C:\App\Admin.
                DirectoryInfo parentPath = Directory.GetParent(System.IO.Path.GetDirectoryName(path));

                if (parentPath.Exists)
                {
                    path = parentPath.FullName;   // update

                    path = System.IO.Path.Combine(path, "Admin");

                    this.path = path;
                    string adminfile = System.IO.Path.Combine(path, "NUCore_admin.info");
                    isLoaded = ReadXML(adminfile);

                }
            }

        }

        /// <summary>
        /// Returns true only when the file exists, its root is NUCoreAdmin, the MyKey val attribute
        /// equals CommonDef.XMLADMIN_KEY, and the Manufacturer, AdminFlag, DebugFlag, GraphFlag and
        /// DeviceDebugVar sections are present. With ChangeOnlyID set, the Manufacturer section
        /// alone is enough. Fields are assigned as each section is reached, so a file that fails at
        /// a later section still leaves the earlier values in place.
        /// </summary>
        bool ReadXML(string admin_file)
        {
            bool success = false;
            if (System.IO.File.Exists(admin_file))
            {
                XmlDocument myXmlDocument = new XmlDocument();
                // With a null resolver, Load does not fetch external DTDs or entities that the
                // file references.
                myXmlDocument.XmlResolver = null;
                // Load throws on malformed XML. This class does not catch that exception, so it
                // propagates through LoadXML to its caller, including the constructor.
                myXmlDocument.Load(admin_file);

                XmlNode node = myXmlDocument.DocumentElement.SelectSingleNode(@"/NUCoreAdmin");
                if (node != null)
                {
                    node = myXmlDocument.DocumentElement.SelectSingleNode(@"/NUCoreAdmin/MyKey");
                    if (node != null)
                    {
                        // A missing val attribute gives null through ?., which then fails the key
                        // comparison unless the key is also null.
                        string key = node.Attributes["val"]?.InnerText;

                        if (key == CommonDef.XMLADMIN_KEY)
                        {

                            node = myXmlDocument.DocumentElement.SelectSingleNode(@"/NUCoreAdmin/Manufacturer");
                            if (node != null)
                            {
                                // ID falls back to 0 rather than to the previous man_id, so
                                // reloading a file that has no ID resets it.
                                man_id = XMLUtility.GetXMLInt(node, "ID", 0);
                                bChangeOnlyID = XMLUtility.GetXMLBool(node, "ChangeOnlyID", bChangeOnlyID) == true;
                                bManAdmin_fromXML = XMLUtility.GetXMLBool(node, "ManAdmin", bManAdmin_fromXML) == true;

                                // With ChangeOnlyID the file is accepted here and every later
                                // section is skipped; ReloadXML then calls Unload, so the file
                                // counts toward ManID, ChangeOnlyID and ManAdmin_fromXML but not
                                // toward IsLoaded.
                                if (bChangeOnlyID)
                                {
                                    success = true;
                                    return success;
                                }

                                node = myXmlDocument.DocumentElement.SelectSingleNode(@"/NUCoreAdmin/AdminFlag");
                                if (node != null)
                                {
                                    bCheckMultiIstance = XMLUtility.GetXMLBool(node, "CheckMultiIstance", bCheckMultiIstance) == true;
                                    bSaveIdentIR = XMLUtility.GetXMLBool(node, "SaveIdentIR", bSaveIdentIR) == true;
                                    bCheckPercept = XMLUtility.GetXMLBool(node, "CheckPercept", bCheckPercept) == true;
                                    bSendFingerPrint = XMLUtility.GetXMLBool(node, "SendFingerPrint", bSendFingerPrint) == true;
                                    bEnableLog = XMLUtility.GetXMLBool(node, "CreateLog", bEnableLog) == true;
                                    bModelessCodecUI = XMLUtility.GetXMLBool(node, "ModelessCodecUI", bModelessCodecUI) == true;
                                    bModelessWizardPerceptUI = XMLUtility.GetXMLBool(node, "ModelessPerceptUI", bModelessWizardPerceptUI) == true;

                                    attempt_sleep_msg = XMLUtility.GetXMLInt(node, "AttemptSleepMsg", attempt_sleep_msg);
                                    keepalive_interval = XMLUtility.GetXMLInt(node, "KeepAliveInterval", keepalive_interval);
                                    bMaxFreqwSR = XMLUtility.GetXMLBool(node, "MaxFreqwSR", bMaxFreqwSR) == true;
                                    bHighRes = XMLUtility.GetXMLBool(node, "HighRes", bHighRes) == true;

                                    bChangeOpacityConnection = XMLUtility.GetXMLBool(node, "AlphaConnection", bChangeOpacityConnection) == true;

                                    node = myXmlDocument.DocumentElement.SelectSingleNode(@"/NUCoreAdmin/DebugFlag");
                                    if (node != null)
                                    {
                                        bInfiniteSWTimeout = XMLUtility.GetXMLBool(node, "InfiniteTimeout", bInfiniteSWTimeout) == true;
                                        bInfiniteDeviceTimeout = XMLUtility.GetXMLBool(node, "InfiniteDevTimeout", bInfiniteDeviceTimeout) == true;
                                        bDisableAsync = XMLUtility.GetXMLBool(node, "DisableAsync", bDisableAsync) == true;
                                        bShowDebugUI = XMLUtility.GetXMLBool(node, "ShowDebugUI", bShowDebugUI) == true;
                                        XMLUtility.GetXMLStr(node, "DeviceLogPath", ref devicelogpath);

                                        bShowCurveLen = XMLUtility.GetXMLBool(node, "ShowCurveLen", bShowCurveLen) == true;
                                        bWriteDebugLog = XMLUtility.GetXMLBool(node, "WriteDebugLog", bWriteDebugLog) == true;

                                        node = myXmlDocument.DocumentElement.SelectSingleNode(@"/NUCoreAdmin/GraphFlag");
                                        if (node != null)
                                        {
                                            bWarningMock = XMLUtility.GetXMLBool(node, "ShowWarningMock", bWarningMock) == true;
                                            bShowDeviceError = XMLUtility.GetXMLBool(node, "ShowWarningOnDeviceError", bShowDeviceError) == true;

                                            node = myXmlDocument.DocumentElement.SelectSingleNode(@"/NUCoreAdmin/DeviceDebugVar");
                                            if (node != null)
                                            {
                                                debug_dev.bEnable = XMLUtility.GetXMLBool(node, "Enable", debug_dev.bEnable) == true;
                                                debug_dev.type1 = XMLUtility.GetXMLDebugDevType(node, "Type1", debug_dev.type1);
                                                debug_dev.type2 = XMLUtility.GetXMLDebugDevType(node, "Type2", debug_dev.type2);

                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/PCBCore", pcbcore_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/BoardFamily", boardfamily_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/PCBBoard", pcbboard_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/DSPModel", dsp_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/MCUModel", mcu_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/FlashModel", flash_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/ClockAudio", clock_list);

                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/BluetoothModel", bt_list);

                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/PinAuxAD", auxad_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/PinAuxIN", auxin_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/PinAuxOUT", auxout_list);
                                                XMLUtility.ReadComboItemList(myXmlDocument, @"/NUCoreAdmin/PinGPIO", gpio_list);

                                                // The manufacturer list comes from ManufacturerList
                                                // rather than from the file, and it is rebuilt only
                                                // when every section was read.
                                                LoadManufacturerList();
                                                success = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Builds "---" (tag 0) first, then one item per manufacturer tagged with ID_Whole, then
        /// "NOT DEF" (tag 0xFFFF = 65535). With no ManufacturerList instance, only "---" remains.
        /// Clearing first keeps repeated loads from duplicating entries.
        /// </summary>
        void LoadManufacturerList()
        {
            manufacturer_list.Clear();
            ComboItem item = new ComboItem();

            item.label = "---";
            item.tag = 0;
            manufacturer_list.Add(item);

            ManufacturerList manlist_inst = ManufacturerList.Instance;
            if (manlist_inst == null) return;

            foreach( Manufacturer man in manlist_inst.list)
            {
                ComboItem man_item = new ComboItem();

                man_item.label = man.description;
                man_item.tag = (int)man.ID_Whole;

                manufacturer_list.Add(man_item);
            }

            ComboItem notDefItem = new ComboItem();
            notDefItem.label = "NOT DEF";
            notDefItem.tag = (int)0xFFFF;
            manufacturer_list.Add(notDefItem);
        }

        /// <summary>
        /// Returns the stored list for the given combo, or null for any AdminCombo value not in the
        /// switch; callers treat null as an empty list.
        /// </summary>
        List<ComboItem> GetpComboList(AdminCombo combo)
        {
            List<ComboItem> pList = null;

            switch (combo)
            {

                case AdminCombo.PCBCore: pList = pcbcore_list; break;
                case AdminCombo.PCBBoard: pList = pcbboard_list; break;
                case AdminCombo.DSPModel: pList = dsp_list; break;
                case AdminCombo.MCUModel: pList = mcu_list; break;
                case AdminCombo.FLASHModel: pList = flash_list; break;
                case AdminCombo.Clock: pList = clock_list; break;
                case AdminCombo.BTModel: pList = bt_list; break;

                case AdminCombo.Amplifier: pList = amplifier_list; break;
                case AdminCombo.ADC: pList = adc_list; break;
                case AdminCombo.DAC: pList = dac_list; break;
                case AdminCombo.PREMIC: pList = premic_list; break;
                case AdminCombo.Manufacturer: pList = manufacturer_list; break;

                case AdminCombo.AUXAD: pList = auxad_list; break;
                case AdminCombo.AUXIN: pList = auxin_list; break;
                case AdminCombo.AUXOUT: pList = auxout_list; break;
                case AdminCombo.GPIO: pList = gpio_list; break;
                case AdminCombo.BoardFamily: pList = boardfamily_list; break;
            }

            return pList;
        }

        #endregion

        #region PUBLIC

        /// <summary>
        /// Returns 0 when the combo has no list.
        /// </summary>
        public int GetComboCount(AdminCombo combo)
        {
            List<ComboItem> pList = GetpComboList(combo);
            if (pList == null) return 0;

            return pList.Count;
        }


        /// <summary>
        /// With bUseDefault, no file is read and isLoaded is forced true while the current field
        /// values stay as they are. Otherwise the search reruns, and if bChangeOnlyID is set
        /// afterwards, isLoaded is cleared so that IsManAdminON depends on the password flag alone.
        /// </summary>
        public void ReloadXML(bool bUseDefault = false)
        {
            if (bUseDefault)
            {
                isLoaded = true;
                return;
            }
            LoadXML();

            if(bChangeOnlyID)
                Unload();
        }

        public void Unload()
        {
            isLoaded = false;
        }

        public void UnloadManAdmin()
        {
            manpswd_ok = false;
        }

        /// <summary>
        /// Only Ampl, ADC, PREMIC and DAC map to lists; any other LibElem returns null.
        /// </summary>
        public List<ComboItem> GetLibraryList(LibElem type)
        {
            List<ComboItem> pList = null;

            switch (type)
            {

                case LibElem.Ampl: pList = amplifier_list; break;
                case LibElem.ADC: pList = adc_list; break;
                case LibElem.PREMIC: pList = premic_list; break;
                case LibElem.DAC: pList = dac_list; break;

            }

            return pList;
        }


        /// <summary>
        /// label and tag keep the values the caller passed in when the combo has no list, the list
        /// is empty, or idx is outside 0..Count-1, so callers should preset them.
        /// </summary>
        public void GetComboItem(AdminCombo combo, int idx, ref string label, ref int tag)
        {
            List<ComboItem> pList = GetpComboList(combo);
            if (pList == null) return;

            if (pList.Count == 0) return;
            if (idx < 0 || idx >= pList.Count) return;

            label = pList[idx].label ;
            tag = pList[idx].tag;
        }


        #endregion



        #region WndProc
        /// <summary>
        /// Takes the wParam and lParam of a Windows device-change message, updates the drive mask
        /// for volume arrivals and removals, and reruns LoadXML when that change can affect which
        /// file applies.
        /// </summary>
        public void OnDeviceChange(IntPtr wParam, IntPtr lParam)
        {
            uint previousUnitMask = USBUnitMask;
            switch ((int)wParam)
            {
                case DBT_DEVICEARRIVAL:
                    // lParam is read as the header first because only a volume broadcast carries a
                    // unit mask.
                    DEV_BROADCAST_HDR hdr = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));

                    if (hdr.dbch_devicetype == DBT_DEVTYP_VOLUME)
                    {
                        DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_VOLUME));

                        // Only flag values 0 and 1 update the mask; any other flag value leaves it
                        // unchanged.
                        if (volume.dbcv_flags == 0x00 || volume.dbcv_flags == 0x01)
                        {
                            // OR adds the arriving drive bits: mask 0x04 plus unitmask 0x10 gives
                            // 0x14.
                            USBUnitMask |= volume.dbcv_unitmask;
                        }
                    }
                    break;

                case DBT_DEVICEREMOVECOMPLETE:
                    DEV_BROADCAST_HDR hdr2 = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));

                    if (hdr2.dbch_devicetype == DBT_DEVTYP_VOLUME)
                    {
                        DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_VOLUME));
                        if (volume.dbcv_flags == 0x00 || volume.dbcv_flags == 0x01)
                        {
                            // AND with the complement clears the removed bits: 0x14 & ~0x10 gives
                            // 0x04.
                            USBUnitMask &= ~volume.dbcv_unitmask;
                        }
                    }
                    break;
            }

            // Reloads only when the mask actually changed. If a drive supplied the file, it
            // reloads only once that drive's bit is gone (selDriver 0x10 with mask now 0x04). If
            // no drive did, any arrival or removal triggers a reload, so a newly inserted drive
            // holding the file is picked up.
            if (previousUnitMask != USBUnitMask)
            {
                if (selDriver != 0)
                {
                    if ((selDriver & USBUnitMask) == 0)
                    {
                        LoadXML();
                    }
                }
                else
                {
                    LoadXML();
                }
            }

        }
        #endregion


    }
}
