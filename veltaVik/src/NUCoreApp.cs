/*
 * Part of the application core that sits between the WPF interface and the communication layer.
 * The constructor builds the managers, state machines, device list, tab-block tables and the two
 * timers that every other member depends on. After that, Start connects the communication object,
 * and the Enqueue and Notify methods wrap requests into message objects and post them to it. They
 * return at once; results come back through the CoreEvent handler that Start hooks. Alongside
 * this, the class posts test files to one of two server endpoints, parses serial data read back
 * from the server, checks firmware file headers, and maps speaker models and firmware types to
 * database identifiers.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Net.Http;
using System.Windows.Threading;
using System.Net;
using System.Net.Http.Headers;
using System.CodeDom;
using System.Threading;
using System.Threading.Tasks;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class NUCoreApp : INotifyPropertyChanged
    {
		#region HTTP server
		/// <summary>
		/// The message type picks the server. For the second database, indata must be an object
		/// array of {string serial, int id}. For the first, indata must be a boxed bool asking for
		/// a PDF copy. The file is read whole and posted as one multipart part. retdata.err becomes
		/// NONE only when the reply text lacks "Problems"; otherwise it keeps PostServerReturn's
		/// initial value. Exceptions inside the try are swallowed, so a failed post returns
		/// whatever reply text was read, possibly empty.
		/// </summary>
		public async Task<PostServerReturn> UploadFileServerAsync(ServerMsgType msgtype, string filename, object indata)
		{
			PostServerReturn retdata = new PostServerReturn();
			string ret_str = string.Empty;
			bool bSavePDF = false;
			string url = string.Empty;
			DatabaseEnum database = DatabaseEnum.Talrotor_Internal;

			// This depends on enum order: every message type declared from
			// REQUEST_BEINDID_FROM_SERIAL onward goes to the second database, and all earlier
			// types go to the first.
			if (msgtype >= ServerMsgType.Test_Ext)
			{
				database = DatabaseEnum.Talrotor_forSOLNEREX_External;
			}

			if (database == DatabaseEnum.Talrotor_forSOLNEREX_External)
			{
				// These casts run before the try. If indata is not laid out as {string, int}, the
				// exception is not swallowed and surfaces through the returned task.
				var vet_indata = indata as object[];
				var serial = (string)vet_indata[0];
				var syvizo_id = (int)vet_indata[1];
				url = "https://database.example/renlerel_process.php?opt=" + (int)msgtype;
				url += "&serial=" + serial;
				url += "&renlerelid=" + syvizo_id.ToString();
			}
			else if (database == DatabaseEnum.Talrotor_Internal)
			{
				url = "https://intranet.example/schede/renlerel.php?opt=" + (int)msgtype;
				// When this is true, local=1 is added to the query and the reply body is later
				// written beside the uploaded file as a PDF.
				bSavePDF = (bool)indata;
				if(bSavePDF)
				{
					url += "&local=1";
				}
			}

			using (HttpClient client = new HttpClient())
			{
			client.DefaultRequestHeaders.UserAgent.ParseAdd(CreateUserAgent());

			try {
				var fileByteArray = File.ReadAllBytes(filename);
				using (var multiForm = new MultipartFormDataContent())
				{
				var fileContent = new ByteArrayContent(fileByteArray);
				// The single part is named "POST" and carries the full local path as its file
				// name.
				multiForm.Add(fileContent, "POST", filename);
				using (var response = await client.PostAsync(url, multiForm))
				{

				ret_str = await response.Content.ReadAsStringAsync();
				// The reply is judged only by the absence of the word "Problems"; the HTTP status
				// code is never examined.
				if (!ret_str.Contains("Problems"))
				{
					retdata.err = ErrorLog.SUCCESS;
				}

				// This log entry is written for every reply that arrives, whether err was cleared
				// or not.
				logman.Log((uint)Opcode.SW_UPLOADFILE_SERVER, (uint)msgtype, (uint)retdata.err, filename);

				if (bSavePDF)
				{
					string filepdf = string.Empty;
					filepdf = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename));
					filepdf += ".pdf";
					// PostAsync buffers the response by default, so the body can be read again as
					// bytes after the string read above.
					var content = await response.Content.ReadAsByteArrayAsync();
					using (FileStream fileoutput = new FileStream(filepdf, FileMode.Create, FileAccess.Write))
					{
					BinaryWriter writer = new BinaryWriter(fileoutput);
					writer.Write(content);
					writer.Close();
					fileoutput.Close();
					}
				}
				}
				}
			}
			catch { }
			}

			// The raw reply text is returned even when err was not cleared, so callers can show or
			// parse it.
			retdata.stringa = ret_str;
			return retdata;
		}

        /// <summary>
        /// Has the certificate validation callback signature. It returns true only when the
        /// platform reports no SSL policy errors, so no certificate beyond what default validation
        /// passes is accepted.
        /// </summary>
        public bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
		#endregion

        #region database
        /// <summary>
        /// Maps a speaker model to its database type id. Any model without a case, NONE included,
        /// yields 0.
        /// </summary>
        public int SOLNEREXType2dbID(SOLNEREXModel model)
        {
            int id_solnerex = 0;
            switch (model)
            {
                case SOLNEREXModel.MTM_F08:
                    id_solnerex = (int)SOLNEREXTalrotorType.MTM;
                    break;
                case SOLNEREXModel.MTW_117_F10:
                    id_solnerex = (int)SOLNEREXTalrotorType.MTW;
                    break;
                case SOLNEREXModel.LTW_125_F12:
                    id_solnerex = (int)SOLNEREXTalrotorType.LTW;
                    break;
                case SOLNEREXModel.XTW_164_F15:
                    id_solnerex = (int)SOLNEREXTalrotorType.XTW;
                    break;
                case SOLNEREXModel.SW_215_F18:
                    id_solnerex = (int)SOLNEREXTalrotorType.SW;
                    break;
                case SOLNEREXModel.STM_T08:
                    id_solnerex = (int)SOLNEREXTalrotorType.STM;
                    break;
                case SOLNEREXModel.DW_217_F18:
                    id_solnerex = (int)SOLNEREXTalrotorType.DW;
                    break;
                case SOLNEREXModel.SP_220_F12:
                    id_solnerex = (int)SOLNEREXTalrotorType.SP;
                    break;
            }
            return id_solnerex;
        }
        /// <summary>
        /// Inverse of SOLNEREXType2dbID over the same eight pairs. An id with no case returns NONE.
        /// </summary>
        public SOLNEREXModel dbID2SOLNEREXType(int dbID)
        {
            var type = SOLNEREXModel.Unknown;
            switch (dbID)
            {
                case (int)SOLNEREXTalrotorType.MTM: // MTM
                    type = SOLNEREXModel.MTM_F08;
                    break;
                case (int)SOLNEREXTalrotorType.MTW: // MTW
                    type = SOLNEREXModel.MTW_117_F10;
                    break;
                case (int)SOLNEREXTalrotorType.LTW: // LTW
                    type = SOLNEREXModel.LTW_125_F12;
                    break;
                case (int)SOLNEREXTalrotorType.XTW: // XTW
                    type = SOLNEREXModel.XTW_164_F15;
                    break;
                case (int)SOLNEREXTalrotorType.SW: // SW
                    type = SOLNEREXModel.SW_215_F18;
                    break;
                case (int)SOLNEREXTalrotorType.STM: // STM
                    type = SOLNEREXModel.STM_T08;
                    break;
                case (int)SOLNEREXTalrotorType.DW: // DW
                    type = SOLNEREXModel.DW_217_F18;
                    break;
                case (int)SOLNEREXTalrotorType.SP:
                    type = SOLNEREXModel.SP_220_F12;
                    break;
            }
            return type;
        }
        /// <summary>
        /// Gives the server-side name of a firmware type. MPD19 and every unlisted type fall back
        /// to "FW1"; the two ANC names contain a space.
        /// </summary>
        private string FWType2dbString(FWType type)
        {
            string dbtype = "FW1";
            switch(type)
            {
                case FWType.NOS:
                    dbtype = "NOS";
                    break;
                case FWType.NMA:
                    dbtype = "NMA";
                    break;
                case FWType.ANC:
                    dbtype = "NANC";
                    break;
                case FWType.BTAudio:
                    dbtype = "NOSBT";
                    break;
				case FWType.Audio3D:
					dbtype = "NA3D";
					break;
                case FWType.SOLNEREX_Spk:
                    dbtype = "NHDLS";
                    break;
				case FWType.SOLNEREX_Sub:
					dbtype = "NHDSB";
					break;
				case FWType.NOSwFIRIN:
					dbtype = "NINFI";
					break;
				case FWType.NOS_ANC:
                    dbtype = "NOS ANC";
                    break;
                case FWType.NMA_ANC:
                    dbtype = "NMA ANC";
                    break;
                case FWType.MPD19:
                default:
                    break;
            }            
            return dbtype;
        }
		#endregion

        #region FWfiles        
        /// <summary>
        /// Stops at the first reference that matches. An empty list returns false. The file is
        /// reopened once for each reference tried.
        /// </summary>
        public bool CheckFileHeader(string filename, List<string> list)
        {
            foreach(var reference in list)
            {
                if(CheckFileHeader(filename, reference) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// There are two header layouts. The four listed references are compared char by char
        /// against the first reference.Length chars of the file. Any other reference is read as 2 *
        /// len chars and converted by Utility.TCHAR2String. Errors while reading or comparing are
        /// swallowed and give false. The FileStream is opened outside the try, so a missing or
        /// locked file throws to the caller.
        /// </summary>
        public bool CheckFileHeader(string filename, string reference)
        {        
            FileStream infile = null;
            BinaryReader binReader = null;
            bool res = false;
            infile = new FileStream(filename, FileMode.Open, FileAccess.Read);
            if(infile != null)
            {
                binReader = new BinaryReader(infile);
                if(binReader != null)
                {
                    try
                    {
						if (reference == "NUCOREOEMSPEAKER_FWFILE"
						 || reference == "NUCROEMSPEAKER_FWFILEv2"
						 || reference == "NOS_BLUETOOTH_FWFILE"
						 || reference == "NOS__FWFILE__wCONFIG___")
						{
							int len = reference.Length;
							// ReadChars returns fewer chars at end of file. SequenceEqual then
							// fails, so a file shorter than the reference is not a match.
							res = (binReader.ReadChars(len)).SequenceEqual(reference.ToCharArray());
						}
						else
                        {
                            string mem_data = string.Empty;                            
                            var len = reference.Length;
                            // BinaryReader's default UTF-8 decoding gives one char per ASCII byte,
                            // including zero bytes. Reading 2 * len chars therefore covers len
                            // two-byte characters, which TCHAR2String turns into mem_data.
                            Utility.TCHAR2String(binReader.ReadChars(2 * len), len, ref mem_data);
                            res = (mem_data == reference);
                        }
                    }
                    catch { }
                }
            }

            // The reader is closed before its stream; both are closed whether the check matched,
            // failed or threw inside the try.
            if (binReader != null)
            {
                binReader.Close();
            }
            if (infile != null)
            {
                infile.Close();
            }
            return res;
        }

        /// <summary>
        /// Makes two synchronous server requests through PostServer: first the id tied to the
        /// serial, then the serial's data. The reply is parsed only when both return NONE.
        /// speakerSN is cleared up front and set from the loudspeaker field. The result is true
        /// once any nonempty row is parsed, even when no loudspeaker field is present.
        /// </summary>
        public bool GetDataBaseInfo(Window ref_hwnd, bool ServerON, ulong sn, ref string speakerSN)
        {
            bool bInfo = false;
            string resp_data = string.Empty;
            byte[] bytes = null;
            string hex_sn = string.Empty;

            // The serial number is turned into the string form used both as the request argument
            // and in the lookup.
            Utility.CreateSNString(sn, ref hex_sn, false);
            speakerSN = string.Empty;

            object[] RQspeaker2 = new object[] { hex_sn };
            string calsavo_id = string.Empty;
            // The id returned in calsavo_id is used only to decide whether to continue; its value
            // is not read afterwards.
            if (ErrorLog.SUCCESS == PostServer(ref_hwnd, ServerON, ServerMsgType.Test_Ext, RQspeaker2, ref calsavo_id, ref bytes))
            {
                if (ErrorLog.SUCCESS == PostServer(ref_hwnd, ServerON, ServerMsgType.GetItemData_Ext, RQspeaker2, ref resp_data, ref bytes))
                {
                    // example format: {hwfix][01111111][fw][NOSMPC30BT_FW_v3_4][fwver][5610178827][original_type][4][actual_type][4][loudspeaker][30]
                    // notice: '[' and ']' (square brackets) are the 'container' of the value BMS field (see below)
                    char[] data_bytes_char = new char[bytes.Length];
                    // Each byte is widened to a char one to one. A byte above 127 keeps its
                    // numeric code instead of being decoded as UTF-8.
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        data_bytes_char[i] = (char)bytes[i];
                    }
                    string data_bytes = new string(data_bytes_char);
                    string[] separator = { "{", "&&", "}" };
                    // Example: "{[a][1]&&[b][2]}" gives rows "[a][1]" and "[b][2]"; empty pieces
                    // between separators are dropped.
                    string[] rows = data_bytes.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    string[] pair_separator = { "][", "]=[" };
                    foreach (string row_strings in rows)
                    {
                        // Example: "[fw][X][loudspeaker][30]" splits into "[fw", "X",
                        // "loudspeaker", "30]". The "]=[" separator lets a pair also be written as
                        // [key]=[value].
                        string[] vet_pairs = row_strings.Split(pair_separator, StringSplitOptions.None);
                        int numElem = vet_pairs.Length;
                        if (numElem > 0)
                        {
                            vet_pairs[0] = vet_pairs[0].Remove(0, 1); // remove the initial '[' character
                            vet_pairs[numElem - 1] = vet_pairs[numElem - 1].Remove(vet_pairs[numElem - 1].Length - 1, 1); // remove the last ']' character                                       
                            // Even indices hold keys and odd indices hold values. The i + 1 checks
                            // skip a trailing key that has no value.
                            for (int i = 0; i < numElem; i = i + 2)
                            {
                                if (vet_pairs[i] == "hwfix")
                                {
                                    if (i + 1 < numElem)
                                    {
										// Base-2 conversion turns "01111111" into 127. A value
										// with characters other than 0 and 1 throws out of the
										// method.
										int bin = Convert.ToInt32(vet_pairs[i + 1], 2);
									}
								}
                                else if (vet_pairs[i] == "loudspeaker")
                                {
                                    if (i + 1 < numElem)
                                    {
                                        // If several rows carry a loudspeaker field, the last one
                                        // parsed wins.
                                        speakerSN = vet_pairs[i + 1];
                                    }
                                }
                            }
                            bInfo = true;
                        }
                    }
                }
            }
            return bInfo;
        }
        #endregion

        #region IDeviceManager
        /// <summary>
        /// Bound collection of device parameter objects. The constructor's CollectionChanged
        /// handler reacts to additions and removals here.
        /// </summary>
        public ObservableCollection<DeviceParams> devices_list { get; protected set; } // list of all connected devices

		public bool OfflineSystem { get; set; }

        /// <summary>
        /// PropertyChanged is raised only when the value really changes, so repeated sets of the
        /// same value notify nothing.
        /// </summary>
        public bool NewlyDevListFlag
        {
            get { return bNewlyDevListFlag; }
            set
            {
                if (bNewlyDevListFlag != value)
                {
                    bNewlyDevListFlag = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("NewlyDevListFlag"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously on the caller's thread.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, e);
        }
        #endregion

        /// <summary>
        /// Manager creation order matters: logman takes this instance, and the manufacturer lookup
        /// needs admin and ManufacturerList. When admin settings are loaded with a positive ManID,
        /// that id overrides the default manufacturer. If no manufacturer matches, a warning box is
        /// shown and the constructor returns early. In that case the network, device list, timers
        /// and later fields are left unset.
        /// </summary>
        public NUCoreApp()
        {
            var vinfos = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string strver = vinfos.FileVersion;
            // Version parsing throws if the file version string is missing or not in dotted
            // numeric form.
            SWver = new Version(strver);

            nucom = new NUCoreCommunication.NUCoreCommClass();
            
            image_mgr = ImageManager.Instance;
            image_mgr.LoadImages(string.Empty);

            admin = AdminSettingsManager.Instance;
            rmasettings = RMASettingsManager.Instance;
            logman = new LogManagerWrapper(this);

            GeneralSWSettingsManager.SW_APPDATA = PATH_APPDATA;
            swsettings = GeneralSWSettingsManager.Instance;
            lang = LanguageManager.Instance;

            groups_manager = new GroupsManager(this);

            // init all StateMachines
            sm_list = new List<DataManager.StateMachine.StateMachineManager>();
            // Each state machine is created with its own reference number and added to sm_list.
            sm_ResolvesConflicts = new DataManager.StateMachine.StateMachine_ResolvesConflicts(this, 57352u);
            sm_list.Add(sm_ResolvesConflicts);
            sm_CreateLogZipFile = new DataManager.StateMachine.StateMachine_CreateLogZipFile(this, STATEMACHINE_CREATELOGZIPFILE);
            sm_list.Add(sm_CreateLogZipFile);
            sm_CheckAsteriskPos = new DataManager.StateMachine.StateMachine_CheckAsteriskPosition(this, 57406u);
            sm_list.Add(sm_CheckAsteriskPos);
            sm_DevOpAfterInitInfo = new DataManager.StateMachine.StateMachine_DevOpAfterInitInfo(this, 57416u);
            sm_list.Add(sm_DevOpAfterInitInfo);


            bool bOverridAdmin = false;
            int id_manufacturer = MANID.SOLNEREX;
            configID_date = new DateTime(2025, 10, 17);
            if (admin.IsLoaded && admin.ManID > 0)
            {
                id_manufacturer = admin.ManID;
                // With ChangeOnlyID set, the admin settings are unloaded after the id is taken, so
                // only the manufacturer id carries over.
                if (admin.ChangeOnlyID)
                {
                    admin.Unload();
                }
                bOverridAdmin = admin.ManAdmin_fromXML;
            }
            // The first manufacturer whose ID_Whole equals the chosen id is used. Its admin
            // settings are reloaded only when the loaded admin came from XML.
            foreach (var man in ManufacturerList.Instance.list)
            {
                if (id_manufacturer == man.ID_Whole)
                {
                    this.man = man;
                    if (bOverridAdmin)
                    {
                        admin.LoadManAdmin(false);
                    }
                    break;
                }
            }

            // Records the build revision, whether admin settings are loaded, and the manufacturer
            // id, or 0 when none matched.
            logman.Log((uint)Opcode.SW_STARTAPP, (uint)SWver.Revision, 0, 0, 0, admin.IsLoaded ? 1 : 0, 1, (man != null) ? man.ID_Whole : 0);            
            logman.EnableLog(admin.IsLogEnable);

            try
            {
                string documents_path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                logman.Log((uint)Opcode.SW_USER, 0, 0, documents_path);
            }
            catch { }

            try
            {
                string osversion = System.Environment.OSVersion.VersionString;
                logman.Log((uint)Opcode.SW_OSVER, 0, 0, osversion);
            }
            catch { }

            if (man == null)
            {
                System.Windows.MessageBox.Show("Unknown Manufacturer ID", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // empty the speakers preset folder
            if (Directory.Exists(swsettings.SpeakerPresetPath))
            {
                try
                {
                    // Directory.Delete without the recursive flag removes only an empty folder. A
                    // folder with files throws here and the exception is swallowed, leaving it in
                    // place.
                    Directory.Delete(swsettings.SpeakerPresetPath);
                }
                catch { }
            }
            // empty the AutoSave folder
            if (Directory.Exists(swsettings.AutoSavePath))
            {
                try
                {
                    Directory.Delete(swsettings.AutoSavePath);
                }
                catch { }

            }            
            if (Directory.Exists(swsettings.TestWorkingDir))
            {
                try
                {
                    Directory.Delete(swsettings.TestWorkingDir);
                }
                catch { }
            }

            network_info = new NetworkInfoMan();

            master = new MasterLiveParams();
            discovery_params = new DiscoveryDevParams(DiscoveryMode.ALL, false, 0);
            initconfig_params = new InitDevParams();

            licence = new LicenceManager();

            library = new ProductManager(this);

            adapter = new NetworkAdapterManager(this);

            discovery_prelist = new List<DeviceInfo>();
            NewlyDevListFlag = true;

            devices_list = new ObservableCollection<DeviceParams>();

            // Additions clear NewlyDevListFlag. Each removed device is passed to
            // MainWin.AddWorkspaceItem with false. Reset, Move and Replace actions do nothing
            // here.
            devices_list.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    this.NewlyDevListFlag = false;
                }
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (DeviceParams item in e.OldItems)
                    {
                        this.MainWin.AddWorkspaceItem(item, false);
                    }
				}
			};


            updfw_list = new List<DeviceParams>();
            finalized_onclosing_list = new List<DeviceParams>();
            device_onuploading_list = new List<DeviceParams>();

            // A placeholder device, so curr_device is never null before a real device is chosen.
            firstnull_params = new DeviceParams(this, DeviceGender.Virtual, 0);
            curr_device = firstnull_params;

            connect_and_then = ConnectAndThenEnum.Nothing;

            string my_documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The firmware library folder lives under the user's Documents folder and is created
            // if missing. A failure is only written to the debug log.
            fwlib_path = Path.Combine(my_documents, PATH_APPDATA);
            try
            {
                if (Directory.Exists(fwlib_path) == false)
                {
                    Directory.CreateDirectory(fwlib_path);
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
            }
            bDoingDiscovery = false; // first discovery: no watchdog used
            watchdog_DoingDiscovery = DateTime.Now;
            keepalive_params = new KeepAliveParamsMan();

            // Each tab-block table has 20 slots preset to NONE. Only the leading slots are filled,
            // in this order, and unused slots stay NONE.
            InitListBlockFW();
            list_block_fwNOS = new ApplicationTab[20];
            for (int i = 0; i < 20; i++)
            {
                list_block_fwNOS[i] = ApplicationTab.other;
            }
            list_block_fwNOS[0] = ApplicationTab.ADVANCED_NETWORK;
            list_block_fwNOS[1] = ApplicationTab.FULLMAPPING;
            list_block_fwNOS[2] = ApplicationTab.BLOCK_UNBLOCK_FEATURE;
            list_block_fwNOS[3] = ApplicationTab.IO;
            list_block_fwNOS[4] = ApplicationTab.BALANCE;
            list_block_fwNOS[5] = ApplicationTab.limiter;
            list_block_fwNOS[6] = ApplicationTab.SCOPE;
            list_block_fwNOS[7] = ApplicationTab.ADMIN;
            list_block_fwNOS[8] = ApplicationTab.LIVE;
            list_block_fwNOS[9] = ApplicationTab.TUNING;
            list_block_fwNOS[10] = ApplicationTab.RTA_ANALYZER;
            list_block_fwNOS[11] = ApplicationTab.CUSTOMSETUP;
            list_block_fwNOS[12] = ApplicationTab.SIGNALGEN;
            list_block_fwNOS[13] = ApplicationTab.SPRING;
            list_block_fwNOS[14] = ApplicationTab.LOG;

			list_block_fwSOLNEREX_Spk = new ApplicationTab[20];
			for (int i = 0; i < 20; i++)
			{
				list_block_fwSOLNEREX_Spk[i] = ApplicationTab.other;
			}
			list_block_fwSOLNEREX_Spk[0] = ApplicationTab.ADVANCED_NETWORK;
			list_block_fwSOLNEREX_Spk[1] = ApplicationTab.FULLMAPPING;
			list_block_fwSOLNEREX_Spk[2] = ApplicationTab.BLOCK_UNBLOCK_FEATURE;
			list_block_fwSOLNEREX_Spk[3] = ApplicationTab.PIQ_SPRING;
			list_block_fwSOLNEREX_Spk[4] = ApplicationTab.IO;
			list_block_fwSOLNEREX_Spk[5] = ApplicationTab.FLEX_SPRING;
			list_block_fwSOLNEREX_Spk[6] = ApplicationTab.BALANCE;
			list_block_fwSOLNEREX_Spk[7] = ApplicationTab.limiter;
			list_block_fwSOLNEREX_Spk[8] = ApplicationTab.SCOPE;
			list_block_fwSOLNEREX_Spk[9] = ApplicationTab.ADMIN;
			list_block_fwSOLNEREX_Spk[10] = ApplicationTab.RTA_ANALYZER;
			list_block_fwSOLNEREX_Spk[11] = ApplicationTab.LOG;

			list_block_fwSOLNEREX_Sub = new ApplicationTab[20];
			for (int i = 0; i < 20; i++)
			{
				list_block_fwSOLNEREX_Sub[i] = ApplicationTab.other;
			}
			list_block_fwSOLNEREX_Sub[0] = ApplicationTab.ADVANCED_NETWORK;
			list_block_fwSOLNEREX_Sub[1] = ApplicationTab.FULLMAPPING;
			list_block_fwSOLNEREX_Sub[2] = ApplicationTab.BLOCK_UNBLOCK_FEATURE;
			list_block_fwSOLNEREX_Sub[3] = ApplicationTab.PIQ_SPRING;
			list_block_fwSOLNEREX_Sub[4] = ApplicationTab.IO;
			list_block_fwSOLNEREX_Sub[5] = ApplicationTab.BALANCE;
			list_block_fwSOLNEREX_Sub[6] = ApplicationTab.limiter;
			list_block_fwSOLNEREX_Sub[7] = ApplicationTab.SCOPE;
			list_block_fwSOLNEREX_Sub[8] = ApplicationTab.ADMIN;
			list_block_fwSOLNEREX_Sub[9] = ApplicationTab.RTA_ANALYZER;
			list_block_fwSOLNEREX_Sub[10] = ApplicationTab.LOG;


			// set the Autosave timer
			timer_autosave = new System.Timers.Timer();
            // Hook up the Elapsed event for the timer. 
            timer_autosave.Interval = 30 * 1000; // 30 seconds
            // The timer is not started here. System.Timers.Timer raises Elapsed on a thread-pool
            // thread, not on the UI dispatcher.
            timer_autosave.Elapsed += new System.Timers.ElapsedEventHandler(OnAutosaveTimer);
            // The autosave file sits in the log manager's application data folder, so that folder
            // must exist before autosave writes.
            autosavefile = Path.Combine(logman.AppDataFolder, "autosave.nuc");

			// set the reconnection to Standby timer
			bTryReconnectStandby = false;
			// This timer is also created stopped and fires every 500 ms once enabled;
			// bTryReconnectStandby starts false.
			timer_reconnectstandby = new System.Timers.Timer();
			timer_reconnectstandby.Interval = 500; 
			timer_reconnectstandby.Elapsed += new System.Timers.ElapsedEventHandler(OnAutoReconnectStandby);

			// set the HTTP server
			ServerON = false;

		}

        public DateTime ConfigID_Date
        {
            get { return configID_date; }
        }

        /// <summary>
        /// The event handler is attached before nucom.Start so no early events are missed. Network
        /// info is posted before the broadcast parameters. CheckServerConnectionAsync is called
        /// without await, so Start returns before the server check ends.
        /// </summary>
        internal void Start()
        {
            if(nucom == null)
            {
                return;
            }
            ui_dispatcher = Dispatcher.CurrentDispatcher;
            nucom.CoreEvent += OnCoreEvent;
            nucom.Start();

            NetworkInfoMessage netmsg = new NetworkInfoMessage(network_info);
            nucom.Post(netmsg);

            BroadcastParamMsgMan bd_msg = new BroadcastParamMsgMan(man.UseOldMultiCastGroup);
            nucom.Post(bd_msg);

			CheckServerConnectionAsync();
			timer_autosave.Start();
		}

        /// <summary>
        /// Devices are disposed even when nucom is null. The handler is detached only after nucom
        /// has stopped.
        /// </summary>
        internal void Stop()
        {
            foreach(DeviceParams param in devices_list ?? new ObservableCollection<DeviceParams>())
            {
                param.Dispose();
            }
            if (nucom == null)
            {
                return;
            }
            nucom.Stop();
            nucom.CoreEvent -= OnCoreEvent;
        }

		/// <summary>
		/// These are fixed values for the application-level context: the tab is always DISCOVERY
		/// and the channel always 0, and the channel setter ignores its value.
		/// </summary>
		public ApplicationTab CurrTab { get { return ApplicationTab.DISCOVERY; } }

		public int CurrChannel { get { return 0; } set { } }

        public List<GroupParams> GroupsList { get { return groups_manager.GroupsList;} }

        /// <summary>
        /// Returns the live preset at index lv of the first group whose ID equals CurrGroupID, or
        /// null when no group matches. An lv outside the live array throws.
        /// </summary>
        public GroupPresetParams GetCurrentGroupParams(int lv)
        {
            foreach (GroupParams param in GroupsList)
            {
                if (param.ID == CurrGroupID)
                {
                    return param.live[lv];
                }
            }
            return null;
        }

        public bool MixerObjInputIsValid
        {
            get {
                return true; 
            }
        }

        /// <summary>
        /// Virtual or admin devices, and devices without devinfo, are skipped but still report
        /// NONE. With no param, a short-info keep-alive with timer 50 is posted. With param, it
        /// uses those UI params and timer 20.
        /// </summary>
        public ErrorLog EnqueueMessageKeepAlive(DeviceParams dev, KeepAliveParamsMan param)
        {
            if (dev == null)
            {
                return ErrorLog.SUCCESS;
            }
            if (dev.devinfo == null)
            {
                return ErrorLog.SUCCESS;
            }
            if (dev.IsVirtual_or_Admin)
            {
                return ErrorLog.SUCCESS;
            }

            KeepAliveMessageParams msg = new KeepAliveMessageParams();
            msg.hRef = dev.GetHashCode();
            msg.addr = dev.IDaddr;
            msg.FWrev = dev.FWRevision;
            msg.FWtype = dev.FWType;
            msg.async = new AsyncModeMan(false, dev.devinfo.async.bMultiPkg, false);
            if (param == null)
            {
                msg.hRef = dev.GetHashCode();
                msg.timer = 50;
                msg.uiparams.bShortInfo = true;
            }
            else
            {
                msg.timer = 20;
                msg.uiparams = param;
            }

            nucom.Post(msg);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Posts a pause or resume for the keep-alive of the device with this handle and always
        /// returns 0.
        /// </summary>
        public int EnqueueDeviceKeepAlivePaused(int handle, bool bPause)
        {
            DeviceCmdMananagerInfoMan msg = new DeviceCmdMananagerInfoMan((bPause==true) ? GUIEventTypeEnum.KeepAlive_Pause : GUIEventTypeEnum.KeepAlive_Resume, handle);
            nucom.Post(msg);
            return 0;
        }

        public int EnqueueDisconnectDevice(int handle)
        {
            DeviceCmdMananagerInfoMan msg = new DeviceCmdMananagerInfoMan(GUIEventTypeEnum.Request_DisconnectDevice, handle);
            nucom.Post(msg);
            return 0;
        }

        /// <summary>
        /// The cast to byte keeps only the low 8 bits of addr; for example, 300 becomes 44. The
        /// record list is handed over by reference, not copied.
        /// </summary>
        public ErrorLog EnqueueUpdFWRecords(DeviceParams dev, uint sm_ref, int addr, bool bDSP, int idxFW, bool bAsync, List<FWRecordMan> record_list)
        {
            UpdateFWParamsMessage msg = new UpdateFWParamsMessage(GUIEventTypeEnum.Request_UpdateFW, dev.GetHashCode(), sm_ref);

            msg.FWrev = (dev == null) ? 0 : dev.FWRevision;
            msg.addr = (byte)addr;
            msg.bDSP = bDSP;
            msg.idxFW = idxFW;
            msg.bAsync = bAsync;
            msg.record_list = record_list;
            msg.protocol_type = dev.Protocol;
            
            nucom.Post(msg);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// In offline mode nothing is posted and INVALID_CONFIG is returned. Otherwise the request
        /// is wrapped with current live-memory and channel context and posted as a waiting request.
        /// An lv of -1 targets the current live memory. The reply buffer is allocated at len_rcvd
        /// bytes.
        /// </summary>
        public ErrorLog EnqueueMsg(DeviceParams dev, uint sm_ref, PayloadVerMan payload_ver, byte[] msg, int len_send, int len_rcvd, int addr, AsyncModeMan async, int pg = -1, int lv = -1, DevicePauseStreaming pauseStreaming = DevicePauseStreaming.Nope, uint timeout_ms = 5000)
        {
			if (OfflineSystem)
            {
                return ErrorLog.DSPOFFLINE;
            }
            
            // The opcode in byte 0 becomes the code reference. For secondary set messages, byte 1
            // is added to a fixed base, for example msg[1] = 5 gives 40965.
            uint coderef = msg[0];
            if (coderef == DevOpcode.SECONDARY_MSG_SET)
            {
                coderef = 40960u + (uint)msg[1];
            }

            SendMsg sndmsg = new SendMsg();
            sndmsg.msg.data = msg;
            sndmsg.msg.len = len_send;
			sndmsg.FWrev = (dev == null) ? 0 : dev.FWRevision;
            sndmsg.coderef = coderef;
            sndmsg.statemachineref = sm_ref;
            sndmsg.href = dev.GetHashCode();
            sndmsg.timeout = timeout_ms;
            sndmsg.addr = (byte)addr;
            sndmsg.async = async;
            sndmsg.lv_curr = CurrLiveMem;
            sndmsg.ch_curr = CurrChannel;
            sndmsg.lv_dst = (lv == -1) ? CurrLiveMem : lv;
            sndmsg.lv_audio = CurrLiveAudio;
            sndmsg.pg = pg;
            sndmsg.pauseStreaming = pauseStreaming;
            sndmsg.protocol_type = dev.Protocol;
            sndmsg.payload_ver = payload_ver;

            RcvdMsg rcvdmsg = new RcvdMsg();            
            rcvdmsg.msg.data = new byte[len_rcvd];
            rcvdmsg.msg.len = len_rcvd;
            BlockingMessage newmsg = new BlockingMessage(GUIEventTypeEnum.Request_SendMsg, sndmsg, rcvdmsg);
            nucom.Post(newmsg);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// With len_rcvd above 0, a request that expects replies is posted with a reply buffer of
        /// header size + len_rcvd + 1 bytes. Its timeout is infinite only when the admin setting
        /// asks for it. Otherwise a send-only multicast is posted with unicast_addr 0 and no reply
        /// buffer.
        /// </summary>
        public ErrorLog EnqueueMulticastMsg(int handle, uint sm_ref, byte[] IP, byte[] msg, int len, int len_rcvd = 0)
        {
            BlockingMessage newmsg = null;
            uint coderef = msg[0];
            if (coderef == DevOpcode.SECONDARY_MSG_SET)
            {
                coderef = 40960u + (uint)msg[1];
            }

            if (len_rcvd > 0)
            {
                SendMsg sndmsg = new SendMsg();
                sndmsg.statemachineref = sm_ref;
                if (IP != null)
                {
                    // The first four IP bytes are read as a UInt32 in machine byte order.
                    sndmsg.unicast_addr = BitConverter.ToUInt32(IP, 0);
                }
                sndmsg.href = handle;
                sndmsg.msg.data = msg;
                sndmsg.msg.len = len;
                sndmsg.coderef = coderef;
                sndmsg.timeout = admin.InfiniteTimeout ? CommonDef.INFINITE_TIMEOUT : CommonDef.MULTICASTREQ_TIMEOUT;

                RcvdMsg rcvdmsg = new RcvdMsg();
                rcvdmsg.msg.len = CommonDef.SIZEOFHEADER + len_rcvd + 1;
                rcvdmsg.msg.data = new byte[rcvdmsg.msg.len];

                newmsg = new BlockingMessage(GUIEventTypeEnum.Request_SendMulticastBlockingMsg, sndmsg, rcvdmsg);
            }
            else
            {
                SendMsg sndmsg = new SendMsg();
                sndmsg.msg.data = msg;
                sndmsg.msg.len = len;
                sndmsg.coderef = coderef;
                sndmsg.unicast_addr = 0;
                newmsg = new BlockingMessage(GUIEventTypeEnum.Request_SendMulticastMsg, sndmsg, null);
            }

            nucom.Post(newmsg);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// These tell the communication layer that a device object with this handle was created
        /// (optionally as a mock) or deleted.
        /// </summary>
        public void NotifyDeviceParamsCreate(int handle, bool isMock)
        {
            DeviceCmdMananagerInfoMan msg = new DeviceCmdMananagerInfoMan(GUIEventTypeEnum.Create_DeviceCmdManager, handle, 0, isMock);
            nucom.Post(msg);
        }
        public void NotifyDeviceParamsDelete(int handle)
        {
            DeviceCmdMananagerInfoMan msg = new DeviceCmdMananagerInfoMan(GUIEventTypeEnum.Delete_DeviceCmdManager, handle);
            nucom.Post(msg);
        }

        /// <summary>
        /// Adds at most one device: the first selectable device with this serial that is online, or
        /// any device when bOfflineToo is set. The returned count includes entries already in the
        /// list.
        /// </summary>
        public int CreateDeviceList(ulong sn, ref List<DeviceParams> list, bool bOfflineToo = false, bool bOnlyReal = false)
        {
            foreach (DeviceParams dev in devices_list)
            {
                bool test = dev.IsOnline;
                if (bOfflineToo)
                {
                    test = true;
                }
                if (test == true && dev.SN == sn)
                {
                    if (dev.IsSelectable == true)
                    {
                        list.Add(dev);
                        break;
                    }
                }
            }
            return list.Count;
        }
            #region fields
        // the application folder under AppData and Documents, and the opcode of the log zip machine
        // (StateMachine_GoTo reaches it by 0xE0FF)
        internal static readonly string PATH_APPDATA = Defines.PATH_APPDATA;
        internal const uint STATEMACHINE_CREATELOGZIPFILE = 0xE0FF;

        private Version SWver;
        private NUCoreCommunication.NUCoreCommClass nucom;
        private Dispatcher ui_dispatcher;

        public ImageManager image_mgr;
        public AdminSettingsManager admin;
        public RMASettingsManager rmasettings;
        public LogManagerWrapper logman;
        public GeneralSWSettingsManager swsettings;
        public LanguageManager lang;
        public GroupsManager groups_manager;
        public LicenceManager licence;
        public ProductManager library;
        public NetworkAdapterManager adapter;
        public Manufacturer man;

        public List<DataManager.StateMachine.StateMachineManager> sm_list;
        public DataManager.StateMachine.StateMachine_ResolvesConflicts sm_ResolvesConflicts;
        public DataManager.StateMachine.StateMachine_CreateLogZipFile sm_CreateLogZipFile;
        public DataManager.StateMachine.StateMachine_CheckAsteriskPosition sm_CheckAsteriskPos;
        public DataManager.StateMachine.StateMachine_DevOpAfterInitInfo sm_DevOpAfterInitInfo;

        private DateTime configID_date;
        public NetworkInfoMan network_info;
        public MasterLiveParams master;
        public DiscoveryDevParams discovery_params;
        public InitDevParams initconfig_params;
        public KeepAliveParamsMan keepalive_params;

        public List<DeviceInfo> discovery_prelist;
        private bool bNewlyDevListFlag;
        public List<DeviceParams> updfw_list;
        public List<DeviceParams> finalized_onclosing_list;
        public List<DeviceParams> device_onuploading_list;
        private DeviceParams firstnull_params;
        private DeviceParams curr_device;
        public ConnectAndThenEnum connect_and_then;
        private DeviceParams connect_and_then_dev;
        public string fwlib_path;

        private bool bDoingDiscovery;
        private DateTime watchdog_DoingDiscovery;
        private List<ulong> discovery_snlist = new List<ulong>();

        private ApplicationTab[] list_block_fwNOS;
        private ApplicationTab[] list_block_fwSOLNEREX_Spk;
        private ApplicationTab[] list_block_fwSOLNEREX_Sub;
        private ApplicationTab[] list_block_fwDefault;

        private System.Timers.Timer timer_autosave;
        private string autosavefile;
        private bool bUnsaved;
        private bool bAutosavePaused;
        private bool bTryReconnectStandby;
        private System.Timers.Timer timer_reconnectstandby;

        public bool ServerON;
        #endregion

        #region application context
        /// <summary>
        /// The main window the core reports to; App sets it before Start.
        /// </summary>
        public MainWindow MainWin { get; set; }

        public DeviceParams CurrentDevice { get { return curr_device; } }

        /// <summary>
        /// Like CurrTab and CurrChannel, the live memories the application works on are fixed: the
        /// data and audio live memory are both the first one.
        /// </summary>
        public int CurrLiveMem { get { return 0; } }

        public int CurrLiveAudio { get { return 0; } }

        public int CurrGroupID { get; set; }

        /// <summary>
        /// The channels an edit applies to: only the current channel.
        /// </summary>
        public List<int> ChannelSelList { get { return new List<int> { CurrChannel }; } }

        public int SWRevision { get { return SWver.Revision; } }

        /// <summary>
        /// Admin file loaded: superadmin; manufacturer password given: manufacturer admin.
        /// </summary>
        public SWAdminLevel SWLevel
        {
            get
            {
                if (admin.IsLoaded) return SWAdminLevel.superadmin;
                if (admin.IsManAdminON_regardlessSuperAdmin) return SWAdminLevel.man_admin;
                return SWAdminLevel.user;
            }
        }

        /// <summary>
        /// Serial numbers of the devices found by the discovery that are still being identified.
        /// </summary>
        public List<ulong> DiscoveryParams_SNList { get { return discovery_snlist; } }

        public int SPDIFDataPresent_State { get; set; }

        public bool bLockUI_AdvancedMode { get; set; }

        public bool StateMachine_FactoryAndRecovery_IsActive
        {
            get
            {
                foreach (DeviceParams dev in devices_list)
                {
                    foreach (var sm in dev.sm_list)
                    {
                        if (sm is DataManager.StateMachine.StateMachine_FactoryAndRecovery && sm.bProcess)
                            return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region devices
        public DeviceParams GetDeviceFromSN(ulong sn, List<DeviceParams> list = null)
        {
            foreach (DeviceParams dev in (list ?? devices_list.ToList()))
            {
                if (dev.SN == sn)
                    return dev;
            }
            return null;
        }

        private DeviceParams GetDeviceFromHandle(int href)
        {
            foreach (DeviceParams dev in devices_list)
            {
                if (dev.GetHashCode() == href)
                    return dev;
            }
            return null;
        }

        /// <summary>
        /// null selects the placeholder device. Returns false when the device was already current
        /// and bUpdateGUI asks nothing; otherwise the keep-alive of the old and new current device
        /// is switched (full UI data only for the current one) and the main window updated.
        /// </summary>
        public bool SetCurrentDevice(DeviceParams dev, bool bUpdateGUI = true)
        {
            if (dev == null)
                dev = firstnull_params;
            if (dev == curr_device)
                return false;

            DeviceParams old = curr_device;
            old.IsCurrent = false;
            curr_device = dev;
            dev.IsCurrent = true;

            if (old.IsReal && old.keepalive.DisableAll == false)
                EnqueueMessageKeepAlive(old, null);
            if (dev.IsReal && dev.keepalive.DisableAll == false)
                EnqueueMessageKeepAlive(dev, keepalive_params);

            if (bUpdateGUI && MainWin != null)
                MainWin.UpdateGUI_onSetCurrDevice();
            return true;
        }

        public void SetFakeAsCurrentDevice()
        {
            SetCurrentDevice(null, true);
        }

        /// <summary>
        /// Disposes every device and empties the list, groups and discovery state; refused while a
        /// device still runs a state machine (then false).
        /// </summary>
        public bool ClearDevicesList(bool bForce = false)
        {
            if (!bForce)
            {
                foreach (DeviceParams dev in devices_list)
                {
                    if (dev.ThereIsAtLeastOneActiveStateMachine())
                        return false;
                }
            }
            StopDiscovery();
            SetCurrentDevice(null, false);
            while (devices_list.Count > 0)
            {
                DeviceParams dev = devices_list[devices_list.Count - 1];
                ulong sn = dev.SN;
                dev.Dispose();
                devices_list.RemoveAt(devices_list.Count - 1);
                if (MainWin != null)
                    MainWin.RemoveDevice(sn);
            }
            discovery_snlist.Clear();
            discovery_prelist.Clear();
            initconfig_params = new InitDevParams();
            NewlyDevListFlag = true;
            if (MainWin != null)
                MainWin.UpdateDeviceList();
            return true;
        }

        /// <summary>
        /// Takes a device out of the list and the window; another real device becomes current.
        /// </summary>
        private void RemoveDevice(DeviceParams dev)
        {
            if (dev == null || devices_list.Contains(dev) == false)
                return;
            if (dev.IsCurrent)
                SetCurrentDevice(devices_list.FirstOrDefault(d => d != dev && d.IsSelectable));
            ulong sn = dev.SN;
            dev.Dispose();
            devices_list.Remove(dev);
            if (MainWin != null)
                MainWin.RemoveDevice(sn);
            if (MainWin != null)
                MainWin.UpdateDeviceList();
        }
        #endregion

        #region message boxes
        /// <summary>
        /// Shows the box over the main window. Values are put into the text's {0}, {1}... or, when
        /// the text has none, added after it.
        /// </summary>
        public MessageBoxResult ShowMessageBox(MessageBoxType type, MessageBoxButton button, string text, int[] values = null)
        {
            if (values != null && values.Length > 0 && text != null)
            {
                if (text.Contains("{0"))
                    text = string.Format(text, values.Select(v => (object)v).ToArray());
                else
                    text += " (" + string.Join(", ", values) + ")";
            }
            return ShowMessageBox(null, type, button, text);
        }

        public MessageBoxResult ShowMessageBox(Window hWnd, MessageBoxType type, MessageBoxButton button, string text,
            string caption = null, DontShowEnum dontShowID = DontShowEnum.NONE, MessageBoxResult? defres = null)
        {
            if (MainWin == null)
            {
                logman.OutDebugString(text);
                return MessageBoxResult.Cancel;
            }
            return MainWin.ShowMessageBox(hWnd, type, button, text, caption, dontShowID, defres);
        }

        public void ShowMessageBoxLockedFunction(Window hWnd = null)
        {
            ShowMessageBox(hWnd, MessageBoxType.Warning, MessageBoxButton.OK, lang.GetMsg(MsgID.FUNCTION_LOCKED));
        }
        #endregion

        #region core events
        /// <summary>
        /// Raised by the communication layer on its own thread: the result is handed to the UI
        /// thread, where the device objects, the state machines and the windows live.
        /// </summary>
        private void OnCoreEvent(GUIMessage msg)
        {
            if (msg == null)
                return;
            if (ui_dispatcher == null || ui_dispatcher.CheckAccess())
                RouteCoreEvent(msg);
            else
                ui_dispatcher.BeginInvoke(new Action<GUIMessage>(RouteCoreEvent), msg);
        }

        private void RouteCoreEvent(GUIMessage msg)
        {
            try
            {
                switch (msg.type)
                {
                    case GUIEventTypeEnum.Return_SendMsg:
                    case GUIEventTypeEnum.Return_SendMulticastBlockingMsg:
                    case GUIEventTypeEnum.NTF_RcvdMsg:
                        {
                            BlockingMessage bm = msg as BlockingMessage;
                            if (bm == null || bm.sndmsg == null)
                                break;
                            DeviceParams dev = GetDeviceFromHandle(bm.sndmsg.href);
                            if (dev != null)
                                dev.ParseRcvdMessage(bm);
                        }
                        break;

                    case GUIEventTypeEnum.NTF_AsyncMsg:
                    case GUIEventTypeEnum.NTF_MulticastAsyncMsg:
                        {
                            BlockingMessage bm = msg as BlockingMessage;
                            if (bm == null || bm.rcvmsg == null)
                                break;
                            bool bMultiCast = msg.type == GUIEventTypeEnum.NTF_MulticastAsyncMsg;
                            DeviceParams dev = (bm.sndmsg != null) ? GetDeviceFromHandle(bm.sndmsg.href) : null;
                            if (dev != null)
                                dev.ParseRcvdAsyncMessage(bm.rcvmsg, bMultiCast);
                            else if (bMultiCast)
                                foreach (DeviceParams d in devices_list.ToList())
                                    d.ParseRcvdAsyncMessage(bm.rcvmsg, true);
                        }
                        break;

                    case GUIEventTypeEnum.KeepAlive_ReturnParams:
                        {
                            RealTimeInfoMessage rt = msg as RealTimeInfoMessage;
                            if (rt == null || rt.info == null)
                                break;
                            DeviceParams dev = GetDeviceFromHandle((int)rt.info.hRef);
                            if (dev != null)
                                dev.HandleKeepAliveRTInfo(rt.info);
                        }
                        break;

                    case GUIEventTypeEnum.Return_Connect_toIP:
                        OnConnectionResult(msg as ConnectionInfoMessage);
                        break;

                    case GUIEventTypeEnum.Return_UpdateFW:
                        {
                            UpdateFWParamsMessage fw = msg as UpdateFWParamsMessage;
                            DeviceParams dev = (fw != null) ? GetDeviceFromHandle(fw.handle) : null;
                            if (dev == null)
                                break;
                            if (fw.err != 0)
                            {
                                dev.HandleStateMachineError(fw.statemachineref, (ErrorLog)fw.err);
                            }
                            else
                            {
                                foreach (var sm in dev.sm_list)
                                {
                                    if (sm.opcode == fw.statemachineref)
                                    {
                                        if (sm.bProcess)
                                            sm.GoToNextStep();
                                        break;
                                    }
                                }
                            }
                        }
                        break;

                    case GUIEventTypeEnum.NTF_ProcEvent:
                        OnNotifyProcEvent(msg as ProcEventMessage);
                        break;

                    case GUIEventTypeEnum.NTF_PingIPs:
                        {
                            PingIPsMessage ping = msg as PingIPsMessage;
                            if (ping != null && MainWin != null)
                                MainWin.UpdateDiscoveryIP_WaitBarValue(ping.waitbarval);
                        }
                        break;

                    case GUIEventTypeEnum.NTF_DiscoveryStart:
                        if (discovery_params.bFromUI && MainWin != null)
                            MainWin.ShowDiscoveryProgressBar(true);
                        break;

                    case GUIEventTypeEnum.NTF_DiscoveryIPList:
                        {
                            DiscoveredIPMessage list = msg as DiscoveredIPMessage;
                            if (list != null)
                                DiscoveryDevice_OnList(list.list);
                        }
                        break;

                    case GUIEventTypeEnum.NTF_DiscoveryStopped:
                        DiscoveryDevice_OnStopped();
                        break;

                    case GUIEventTypeEnum.NTF_FingerprinterList:
                        {
                            FingerprintMessage fp = msg as FingerprintMessage;
                            if (fp != null)
                                foreach (var pc in fp.list)
                                    logman.OutDebugString("Fingerprint: SW rev " + pc.sw_rev + " man " + pc.man_id + " at " + string.Join(".", pc.address));
                        }
                        break;

                    case GUIEventTypeEnum.NTF_NetworkListening:
                        if (MainWin != null)
                            MainWin.NotifyNetworkElement(msg as NetworkListeningParamMsgMan);
                        break;

                    case GUIEventTypeEnum.NTF_Core:
                        {
                            CoreDebugStringMan dbg = msg as CoreDebugStringMan;
                            if (dbg != null)
                                logman.OutDebugString(dbg.stringa);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString("OnCoreEvent " + msg.type.ToString() + ": " + e.Message);
            }
        }

        /// <summary>
        /// A connection asked by DevMsg_ConnectDevice has ended. The firmware switch has its own
        /// return; a machine that asked it goes on (or ends with the error); a reconnection asked
        /// by the user or a TCP restart ends in RestartTCP_Return (a DHCP change goes on in its
        /// machine); a device found by the discovery is identified next.
        /// </summary>
        private void OnConnectionResult(ConnectionInfoMessage info)
        {
            if (info == null)
                return;
            DeviceParams dev = GetDeviceFromHandle(info.href);
            if (dev == null && info.SN != 0)
                dev = GetDeviceFromSN(info.SN);
            if (dev == null)
                return;

            ErrorLog err = (ErrorLog)info.err;
            if (err == ErrorLog.SUCCESS)
            {
                dev.devinfo.comm_info.handle = info.handle_ret;
                if (!info.dstIP.SequenceEqual(dev.devinfo.comm_info.Address))
                    dev.devinfo.comm_info.Address = (byte[])info.dstIP.Clone();
            }

            if (info.sm_opcode == (uint)Opcode.STATEMACHINE_SWITCHFW)
            {
                dev.StateMachine_SwitchFirmware_ConnectedDevice(err == ErrorLog.SUCCESS);
                if (err != ErrorLog.SUCCESS && MainWin != null)
                    MainWin.UpdateUI_onDevConnectionError(dev, err);
            }
            else if (info.sm_opcode == SM_DISCOVERY)
            {
                if (err == ErrorLog.SUCCESS)
                {
                    if (dev.IsInStandBy || dev.IsConnectionLost)
                    {
                        // found again: it answers, so it is back
                        dev.devinfo.Gender = dev.devinfo.comm_info.isSWMock ? DeviceGender.DemoDev : DeviceGender.Real;
                        dev.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    }
                    dev.StateMachine_GetInitInfo_Init(true, false, false);
                }
                else
                    dev.SetNotConnected(err, info.dstIP, info.sm_opcode);
            }
            else if (info.sm_opcode == 0 || info.sm_opcode == (uint)Opcode.STATEMACHINE_RESTARTTCP)
            {
                if (info.sm_opcode == 0 && err != ErrorLog.SUCCESS)
                {
                    // the job asked with this connection (ConnectAndThen) is dropped with it
                    if (connect_and_then_dev == dev)
                        connect_and_then = ConnectAndThenEnum.Nothing;
                    if (MainWin != null)
                        MainWin.OnConnectionError(dev);
                    return;
                }
                // the request hands the keepalive back, also after an address change paused it
                if (err == ErrorLog.SUCCESS && info.ret_info[1] == 1)
                    dev.DisableKeepAlive(false, null);
                if (info.sm_opcode == 0)
                {
                    // the user reconnected a lost device: it is back, then identified again or
                    // given the job asked with the connection
                    dev.devinfo.Gender = dev.devinfo.comm_info.isSWMock ? DeviceGender.DemoDev : DeviceGender.Real;
                    dev.devinfo.Inconsistent = InconsistentState.IsCompatible;
                    if (DoConnectAndThen(dev))
                        return;
                    if (info.ret_info[0] == 1)
                        dev.StateMachine_GetInitInfo_Init(false, true, false);
                }
                dev.RestartTCP_Return(err);
            }
            else
            {
                foreach (var sm in dev.sm_list)
                {
                    if (sm.opcode == info.sm_opcode)
                    {
                        if (sm.bProcess)
                        {
                            if (err == ErrorLog.SUCCESS)
                                sm.GoToNextStep();
                            else
                                sm.End(err);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Progress of a long job (firmware records): the device's wait bar and the main window
        /// (which hands it to the board-swap wizard). Progress also keeps the device's running
        /// machines from their watchdog.
        /// </summary>
        public void OnNotifyProcEvent(ProcEventMessage e)
        {
            if (e == null)
                return;
            DeviceParams dev = GetDeviceFromHandle(e.handle);
            if (dev != null)
            {
                dev.OnNotifyProcEvent(e);
                foreach (var sm in dev.sm_list)
                {
                    if (sm.bProcess)
                        sm.KickWatchDog();
                }
            }
            if (MainWin != null)
                MainWin.OnNotifyProcEvent(e);
        }
        #endregion

        #region commands
        /// <summary>
        /// The central command dispatcher. level_idx names the target: a serial number, a group id
        /// plus 0x20000 (every device of the group), or -1 (every real device); dev, when given,
        /// is the target. opcode is a device opcode (DevOpcode) or a local command (Shared.Opcode,
        /// 0xFFxx); lev is the live memory, val1..val3 the command's data.
        /// </summary>
        public ErrorLog DSPSendCommand(object level_idx, bool bIsGrMsg, int opcode, long lev, object val1, int val2, object val3 = null, DeviceParams dev = null)
        {
            int lv = (int)lev;
            List<DeviceParams> targets = new List<DeviceParams>();
            int group_id = -1;
            if (dev != null)
            {
                targets.Add(dev);
            }
            else
            {
                long id = (level_idx is ulong) ? unchecked((long)(ulong)level_idx) : Convert.ToInt64(level_idx);
                if (id == -1)
                {
                    targets.AddRange(devices_list.Where(d => d.IsReal));
                }
                else if (id >= 0x20000 && id < 0x30000)
                {
                    group_id = (int)(id - 0x20000);
                    foreach (DeviceParams d in devices_list)
                    {
                        for (int ch = 0; ch < d.NumModIn; ch++)
                        {
                            int[] gl = d.GetGroupList(lv, ch);
                            if (gl != null && gl.Contains(group_id))
                            {
                                targets.Add(d);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    DeviceParams d = GetDeviceFromSN((ulong)id);
                    if (d != null)
                        targets.Add(d);
                }
            }

            ErrorLog ret = ErrorLog.SUCCESS;
            switch (opcode)
            {
                case (int)Opcode.DEVICE_CONNECTIONERROR:
                    foreach (DeviceParams d in targets)
                        OnDeviceConnectionError(d, (InconsistentState)val2);
                    return ErrorLog.SUCCESS;
                case (int)Opcode.DEVICE_REMOVE:
                    foreach (DeviceParams d in targets)
                        RemoveDevice(d);
                    return ErrorLog.SUCCESS;
            }

            foreach (DeviceParams d in targets)
            {
                ErrorLog r = DSPSendCommand_toDevice(d, group_id, opcode, lv, val1, val2, val3);
                if (r != ErrorLog.SUCCESS)
                    ret = r;
            }
            if (targets.Count > 0)
                SetUnsaved();
            return ret;
        }

        private ErrorLog DSPSendCommand_toDevice(DeviceParams d, int group_id, int opcode, int lv, object val1, int val2, object val3)
        {
            switch (opcode)
            {
                // groups
                case DevOpcode.GROUP_SET_ENABLE:
                    {
                        int id = (group_id >= 0) ? group_id : Convert.ToInt32(val1);
                        GroupPresetParams gp = (val3 as GroupPresetParams) ?? GetGroupParams(lv, id);
                        return (gp == null) ? ErrorLog.NULLPOINTER : d.DevMsg_SendGroupParamsEnable(lv, id, gp);
                    }
                case DevOpcode.GROUP_SET_PEQ:
                    return d.DevMsg_SendGroupEQ(lv, Convert.ToInt32(val1), val2, val3 as PEQFilterParams);
                case DevOpcode.GROUP_SET_LABEL:
                    return d.DevMsg_SendGroupLabel(Convert.ToInt32(val1), val3 as string);
                case (int)Opcode.GROUP_SET_DELAY:
                    return d.DevMsg_SendGroupDelay(lv, Convert.ToInt32(val1), Convert.ToDouble(val3));
                case (int)Opcode.GROUP_SET_GAIN:
                    return d.DevMsg_SendGroupGain(lv, Convert.ToInt32(val1), val3 as GainChannelParams);
                case (int)Opcode.GROUP_INSERTON:
                    {
                        GroupParams gr = GroupsList.FirstOrDefault(g => g.ID == val2);
                        return (gr == null) ? ErrorLog.NULLPOINTER : d.SetModuleOnGroup(lv, Convert.ToInt32(val1), gr);
                    }
                case (int)Opcode.GROUP_REMOVEFROM:
                    return d.RemoveModuleFromGroup(lv, Convert.ToInt32(val1), val2, true);
                case (int)Opcode.GROUP_SET_SETTINGS:
                    return d.DevMsg_SendGroupSettings(lv, lv, val2, GroupsList);

                // device
                case (int)Opcode.MISC_SET_DEVICENAME:
                    return d.DevMsg_SendName(val3 as string);
                case (int)Opcode.MISC_SET_DEVICEMANMODEL:
                    return d.DevMsg_SendManufacturerModel(val2);
                case DevOpcode.MISC_SET_LIVEMASTERGAIN:
                    return d.DevMsg_SendMasterParams(master, false, false);
                case DevOpcode.DEVINFO_SET_AUDIODATA:
                case (int)Opcode.SOURCE_SEND_GENSETTINGS:
                case (int)Opcode.SOURCE_SENDSETTINGS:
                    return d.DevMsg_SendAudioSettings(false);
                case (int)Opcode.STATEMACHINE_GOTOSTANDBY:
                    return d.StateMachine_GoToStandby_Init();

                // input pin: its source (val2 index, val3 side) and settings
                case (int)Opcode.PININ_SET_SOURCE:
                    {
                        int pin = Convert.ToInt32(val1);
                        if (pin < 0 || pin >= d.NumPinIn)
                            return ErrorLog.INVALIDDATA;
                        d.pin_input[lv][pin].source_idx = val2;
                        if (val3 is ZoneSideType)
                            d.pin_input[lv][pin].source_side = (ZoneSideType)val3;
                        if (d.IsVirtual_or_Admin)
                            return ErrorLog.SUCCESS;
                        byte[] msg; int len, len_rcvd;
                        PayloadVerMan ver = PayloadVerMan.Standard;
                        int dsp_addr = pin % CommonDef.NUMCHDSP_MAX;
                        MsgFactory.Create_SendInputPinSettings(d.Protocol, d.FWRevision, d.count_msg, lv, pin, dsp_addr, d.pin_input[lv][pin], out msg, out len, out len_rcvd, ref ver);
                        return EnqueueMsg(d, 0, ver, msg, len, len_rcvd, d.IDaddr, new AsyncModeMan(d.devinfo.async.bAllMsg, d.devinfo.async.bMultiPkg, false),
                                          (dsp_addr != 0) ? -1 : pin / CommonDef.NUMCHDSP_MAX, lv);
                    }

                // channels
                case (int)Opcode.IOMOD_SET_GAIN:
                    return d.DevMsg_SendChannelGain(lv, ChannelMask(d, val1), val3 as GainChannelParams, (ApplicationTab)val2);
                case (int)Opcode.IOMOD_SET_DELAY:
                    return d.DevMsg_SendChannelDelay(lv, ChannelMask(d, val1), Convert.ToDouble(val3), (ApplicationTab)val2);
                case (int)Opcode.IOMOD_SET_EQMULTI:
                    {
                        object[] list = val3 as object[];
                        bool[] bands = (list != null) ? list[0] as bool[] : null;
                        EQChannelParams eq = (list != null) ? list[1] as EQChannelParams : null;
                        if (bands == null || eq == null)
                            return ErrorLog.NULLPOINTER;
                        ErrorLog r = ErrorLog.SUCCESS;
                        for (int b = 0; b < bands.Length; b++)
                        {
                            if (bands[b])
                                r = d.DevMsg_SendEQFilter(lv, ChannelMask(d, val1), b, (ApplicationTab)val2, eq);
                        }
                        return r;
                    }
                case (int)Opcode.INMOD_SET_MIXERVAL:
                    {
                        MixerChannelParams mix = val3 as MixerChannelParams;
                        return (mix == null) ? ErrorLog.NULLPOINTER : d.DevMsg_SendInModuleMixerVal(lv, Convert.ToInt32(val1), mix.map);
                    }
                case DevOpcode.OUTMOD_SET_XOVER:
                    {
                        object[] band = val3 as object[];
                        XOVERBandParams xo = (band != null) ? band[1] as XOVERBandParams : null;
                        if (xo == null)
                            return ErrorLog.NULLPOINTER;
                        byte[] msg = null;
                        int len = 0, len_rcvd = 0;
                        MsgFactory.Create_SendXOVERFilter(d.Protocol, val2 % CommonDef.NUMCHDSP_MAX, xo, ref msg, ref len, ref len_rcvd);
                        return EnqueueMsg(d, 0, PayloadVerMan.Standard, msg, len, len_rcvd, d.IDaddr, new AsyncModeMan(d.devinfo.async.bAllMsg, d.devinfo.async.bMultiPkg, false), val2 / CommonDef.NUMCHDSP_MAX, lv);
                    }
                case DevOpcode.OUTMOD_SET_LIMITER:
                    {
                        LimiterChannelParams lim = val3 as LimiterChannelParams;
                        if (lim == null)
                            return ErrorLog.NULLPOINTER;
                        byte[] msg; int len, len_rcvd; PayloadVerMan ver;
                        MsgFactory.Create_SendSingleLimiter(d.Protocol, d.FWRevision, lv, d.count_msg, Convert.ToInt32(val1), lim, out msg, out len, out len_rcvd, out ver);
                        return EnqueueMsg(d, 0, ver, msg, len, len_rcvd, d.IDaddr, new AsyncModeMan(d.devinfo.async.bAllMsg, d.devinfo.async.bMultiPkg, false), -1, lv);
                    }

                // module enables and maps: the module's whole configuration is sent again
                case (int)Opcode.INMOD_SET_MIXERMAP:
                case (int)Opcode.INMOD_SET_ENABLE:
                case (int)Opcode.INMOD_SET_ENABLEXO:
                case (int)Opcode.INMOD_SET_ENABLEVBASS:
                case (int)Opcode.INMOD_SET_ENABLENMASKING:
                case (int)Opcode.INMOD_SET_ENABLEIIRFILTER:
                case (int)Opcode.INMOD_SET_ENABLEANC:
                case (int)Opcode.INMOD_SET_ENABLEAUDIO3D:
                case (int)Opcode.IOMOD_SET_ENABLEPERCEPT:
                case (int)Opcode.OUTMOD_SET_SPEAKERBLOCK:
                case DevOpcode.INMOD_PEQ_ENABLE:
                case DevOpcode.INMOD_CORR_ENABLE:
                case DevOpcode.INMOD_EQ_ENABLE:
                case DevOpcode.INMOD_XOVER_ENABLE:
                case DevOpcode.INMOD_ACTDELAY_ENABLE:
                case DevOpcode.INMOD_SET_ENABLE:
                case DevOpcode.BLOCK_DOWNMIX_ENABLE:
                    return SendInModuleEnables(d, lv, Convert.ToInt32(val1));
                case DevOpcode.OUTMOD_SET_ENABLE:
                case (int)Opcode.OUTMOD_SET_ENABLEEQDYN:
                    return SendOutModuleSettings(d, lv);
            }
            logman.OutDebugString("DSPSendCommand: 0x" + opcode.ToString("X4") + " not handled");
            return ErrorLog.OPCODENOTIMPLEMENTED;
        }

        private static bool[] ChannelMask(DeviceParams d, object val)
        {
            bool[] mask = val as bool[];
            if (mask != null)
                return mask;
            mask = new bool[Math.Max(d.NumModMax, 1)];
            int ch = Convert.ToInt32(val);
            if (ch >= 0 && ch < mask.Length)
                mask[ch] = true;
            return mask;
        }

        /// <summary>
        /// The input module's enables (block bypasses, links, hidden and shown blocks) with its
        /// mixer map and configuration, as the VCB transfer sends them.
        /// </summary>
        private ErrorLog SendInModuleEnables(DeviceParams d, int lv, int ch)
        {
            if (d.IsVirtual_or_Admin || ch < 0 || ch >= d.NumModIn)
                return ErrorLog.SUCCESS;
            bool[] bypass_st = null;
            d.GetInModuleBlockBypass(lv, ch, ref bypass_st);
            List<int> link_list = new List<int>();
            d.GetLinkBlocks(lv, ch, 0, ref link_list);
            List<bool> hidden_list = new List<bool>();
            d.GetHiddenBlocks(0, ref hidden_list);
            List<bool> inApp_list = new List<bool>();
            d.GetHiddenBlocks_inApp(0, ch, ref inApp_list);
            List<bool> overview_list = new List<bool>();
            d.GetShownBlocks_inOverview(0, ch, ref overview_list);
            byte[] msg; int len, len_rcvd; PayloadVerMan ver;
            MsgFactory.Create_SendInModuleEnableAndConfig(d.Protocol, d.FWRevision, d.count_msg, ch, d.GetMixerMap(lv, ch), d.module_input[lv][ch], bypass_st, link_list, hidden_list, inApp_list, overview_list, out msg, out len, out len_rcvd, out ver);
            return EnqueueMsg(d, 0, ver, msg, len, len_rcvd, d.IDaddr, new AsyncModeMan(d.devinfo.async.bAllMsg, d.devinfo.async.bMultiPkg, false), -1, lv);
        }

        /// <summary>
        /// The output modules' crossover maps and mutes, one message per DSP page.
        /// </summary>
        private ErrorLog SendOutModuleSettings(DeviceParams d, int lv)
        {
            if (d.IsVirtual_or_Admin)
                return ErrorLog.SUCCESS;
            int numMod = d.GetNumModuleFromTab(ApplicationTab.xover);
            XoverMap[] maps = new XoverMap[numMod];
            for (int ch = 0; ch < numMod; ch++)
            {
                maps[ch] = new XoverMap(d.NumModOut);
                XoverMap map = d.GetXoOutMap(lv, ch);
                if (map != null)
                    maps[ch].Copy(map);
            }
            int num_split = (int)Math.Ceiling((double)d.NumModOut / CommonDef.NUMCHDSP_MAX);
            ErrorLog ret = ErrorLog.SUCCESS;
            for (int dsp = 0; dsp < num_split; dsp++)
            {
                bool[] mute = new bool[CommonDef.NUMCHDSP_MAX];
                d.GetOutModuleMuteDueToSolo(lv, mute, mute.Length, dsp * CommonDef.NUMCHDSP_MAX);
                byte[] msg; int len, len_rcvd;
                ret = MsgFactory.Create_SendOutModuleSettings(d.Protocol, d.FWRevision, maps, mute, dsp, out msg, out len, out len_rcvd);
                if (ret == ErrorLog.SUCCESS)
                    ret = EnqueueMsg(d, 0, PayloadVerMan.Standard, msg, len, len_rcvd, d.IDaddr, new AsyncModeMan(d.devinfo.async.bAllMsg, d.devinfo.async.bMultiPkg, false), dsp, lv);
            }
            return ret;
        }

        /// <summary>
        /// A request failed or the keep-alive gave up. The device's wait bar closes; the state the
        /// caller passes (a firmware fault) is already on the device. When the keep-alive has
        /// used all its attempts the connection is lost: the keep-alive stops, running machines end
        /// and the row shows it (a double click reconnects).
        /// </summary>
        private void OnDeviceConnectionError(DeviceParams dev, InconsistentState state)
        {
            dev.waitbar.StopWaitBar();
            if (state == InconsistentState.IsCompatible && dev.IsReal && dev.keepalive.Attempt >= Defines.NUMATTEMPT_KEEPALIVE)
            {
                dev.DisableKeepAlive(true, null);
                foreach (var sm in dev.sm_list)
                {
                    if (sm.bProcess && sm.device == dev)
                        sm.End(ErrorLog.DSPDISCONNECTED);
                }
                dev.devinfo.Gender = DeviceGender.Inconsistent;
                dev.devinfo.Inconsistent = InconsistentState.ConnectionLost;
            }
            if (MainWin != null)
                MainWin.OnConnectionStateChange(dev);
        }
        #endregion

        #region discovery and connection
        // connections asked by the discovery come back with this opcode
        internal const uint SM_DISCOVERY = (uint)Opcode.STATEMACHINE_CREATECONNECTION;

        /// <summary>
        /// The PC's address changed (adapter chosen in the settings): the layer is told.
        /// </summary>
        public void NotifyNetworkInfo()
        {
            if (nucom != null)
                nucom.Post(new NetworkInfoMessage(network_info));
            if (MainWin != null)
                MainWin.UpdateAdapterInfo();
        }

        /// <summary>
        /// Starts a discovery. param: null (every device of the PC's network), a serial number (that
        /// device), or {DiscoveryByIPEnum, List of 4-byte addresses, bool, null} (those addresses,
        /// whose progress comes back as ping results). Found devices are connected and identified
        /// one by one; getdevparam_func, when given, receives each device added to the list.
        /// </summary>
        public void DiscoveryDevice(DiscoveryMode mode, object param, bool refreshui = true, Action<DeviceParams> getdevparam_func = null)
        {
            // a discovery that never ended (no answer from the layer) is forgotten after a minute
            if (bDoingDiscovery && (DateTime.Now - watchdog_DoingDiscovery).TotalSeconds < 60)
                return;

            discovery_params = new DiscoveryDevParams(mode, refreshui, devices_list.Count);
            discovery_getdevparam = getdevparam_func;
            byte[] data = null;
            if (param is ulong)
            {
                discovery_params.SN = (ulong)param;
                discovery_params.mode = DiscoveryMode.bySN;
                data = BitConverter.GetBytes((ulong)param);
            }
            else if (param is object[])
            {
                object[] op = (object[])param;
                discovery_params.mode = DiscoveryMode.byIP;
                if (op.Length > 0 && op[0] is DiscoveryByIPEnum)
                    discovery_params.ipMode = (DiscoveryByIPEnum)op[0];
                if (op.Length > 1 && op[1] is List<byte[]>)
                    discovery_params.ip_list = (List<byte[]>)op[1];
                data = new byte[4 * discovery_params.ip_list.Count];
                for (int i = 0; i < discovery_params.ip_list.Count; i++)
                    Array.Copy(discovery_params.ip_list[i], 0, data, 4 * i, 4);

                PingIPsMessage ping = new PingIPsMessage(GUIEventTypeEnum.Request_PingIPs_Start);
                ping.IPlist.AddRange(discovery_params.ip_list);
                nucom.Post(ping);
            }

            bDoingDiscovery = true;
            watchdog_DoingDiscovery = DateTime.Now;
            logman.Log((uint)Opcode.SW_DISCOVERYSTART, 0, (uint)discovery_params.mode, string.Empty);
            if (refreshui && MainWin != null)
                MainWin.ShowDiscoveryProgressBar(true);

            nucom.Post(new DiscoveryMessage(discovery_params.mode, man.ID_Whole, network_info.IP, data,
                                            network_info.bUseDHCP, swsettings.LockIP, swsettings.MulticastPatch));
        }
        private Action<DeviceParams> discovery_getdevparam;

        public void StopDiscovery()
        {
            GUIMessage msg = new GUIMessage();
            msg.type = GUIEventTypeEnum.Request_StopDiscovery;
            nucom.Post(msg);
            bDoingDiscovery = false;
            if (MainWin != null)
                MainWin.ShowDiscoveryProgressBar(false);
        }

        public void StopPingIPs()
        {
            nucom.Post(new PingIPsMessage(GUIEventTypeEnum.Request_PingIPs_Stop));
        }

        /// <summary>
        /// The devices that answered: each one new to the list is added (a device that another PC
        /// holds stays busy and is not connected), then connected; its identification starts when
        /// the connection is made.
        /// </summary>
        private void DiscoveryDevice_OnList(List<DiscoverdDeviceInfoMsgMan> list)
        {
            foreach (DiscoverdDeviceInfoMsgMan info in list)
            {
                DeviceParams dev = GetDeviceFromSN(info.SN);
                if (dev != null && dev.ThereIsAtLeastOneActiveStateMachine())
                    continue;
                if (dev == null)
                {
                    dev = new DeviceParams(this, info.isSWMock ? DeviceGender.DemoDev : DeviceGender.Real, info.SN);
                    devices_list.Add(dev);
                    if (discovery_getdevparam != null)
                        discovery_getdevparam(dev);
                }
                DeviceCommInfo comm = dev.devinfo.comm_info;
                comm.Address = (byte[])info.address.Clone();
                comm.port = info.port;
                comm.bUseDHCP = info.bDHCP;
                comm.isSWMock = info.isSWMock;
                if (info.mac != null)
                    comm.macaddress = (byte[])info.mac.Clone();
                if (string.IsNullOrEmpty(info.name) == false)
                    dev.devinfo.Name = info.name;
                discovery_params.discoveredSN.Add(info.SN);
                logman.Log((uint)Opcode.SW_DISCOVERYDEVFOUND, info.SN, (uint)info.fw_rev, (byte)info.fw_type, 0, 0, info.man_id, null, dev.Name);

                if (info.bBusy && !info.bBusy_byMe)
                {
                    dev.devinfo.Gender = DeviceGender.Inconsistent;
                    dev.devinfo.Inconsistent = InconsistentState.TCPBusy;
                    continue;
                }
                if (discovery_snlist.Contains(info.SN) == false)
                    discovery_snlist.Add(info.SN);
                DevMsg_ConnectDevice(info.SN, info.address, info.port, info.name, CommonDef.CONNECTSOCKET_MAXATTEMPT, dev, SM_DISCOVERY, false, true, true);
            }
            if (MainWin != null)
                MainWin.UpdateDeviceList();
        }

        private void DiscoveryDevice_OnStopped()
        {
            bDoingDiscovery = false;
            if (discovery_snlist.Count == 0)
                DiscoveryDevice_UpdateList(true);
        }

        /// <summary>
        /// Every found device is identified: bus IDs used twice are resolved first, then the list
        /// is brought up to date (Part2).
        /// </summary>
        public void DiscoveryDevice_UpdateList(bool bReset)
        {
            if (devices_list.Count == 0 || sm_ResolvesConflicts.bProcess)
            {
                DiscoveryDevice_UpdateList_Part2(bReset);
                return;
            }
            MarkConflicts(null, ulong.MaxValue);
            sm_ResolvesConflicts.Init(bReset, new DataManager.StateMachine.StateMachineReturnState(0, 0));
        }

        /// <summary>
        /// The list, the groups and the windows are updated; with bDoInitConfig every device still
        /// waiting for its first read is read from the device (SyncDevPC). A device that a firmware
        /// update or a production test still runs on is left to it (its own sync ends the wait), so
        /// is one that the recovery of an interrupted update takes (rescue mode, or its exported
        /// configuration left), and none is read while the board-swap wizard, whose syncs read the
        /// boards, is open; the wizard hears of the discovery only when no production test runs.
        /// </summary>
        public void DiscoveryDevice_UpdateList_Part2(bool bDoInitConfig)
        {
            if (discovery_snlist.Count == 0)
            {
                bDoingDiscovery = false;
                if (MainWin != null)
                    MainWin.ShowDiscoveryProgressBar(false);
            }
            if (bDoInitConfig && (MainWin == null || !MainWin.WizardBoardSwapUI_IsVisible))
            {
                foreach (DeviceParams dev in devices_list)
                {
                    if (dev.IsReal && dev.devinfo.bWaitFirstSync && !dev.StateMachine_AnySyncData_IsActive &&
                        !dev.StateMachine_UpdateFirmware_IsActive && !dev.StateMachine_ManProductTest_IsActive &&
                        !IsUpdateIncomplete(dev) &&
                        !initconfig_params.dev_tosync.Contains(dev.SN))
                    {
                        initconfig_params.dev_tosync.Add(dev.SN);
                        dev.StateMachine_SyncDevPC_Init(SyncDevPCMode.mode_All, false, CurrLiveMem, CurrLiveMem, false, true, true, false, 0, 0);
                    }
                }
            }
            NewlyDevListFlag = devices_list.Count == 0;
            if (MainWin != null)
            {
                MainWin.UpdateDeviceList();
                MainWin.UpdateGroupList();
                if (!devices_list.Any(d => d.StateMachine_ManProductTest_IsActive))
                    MainWin.UpdateBoardSwapUI_onDiscovery();
            }
        }

        /// <summary>
        /// Every device found and identified: the operations that follow the identification
        /// (factory fixes, default groups, upload of the configuration).
        /// </summary>
        public void StateMachine_DevOpAfterInitInfo_Init()
        {
            sm_DevOpAfterInitInfo.Init(new DataManager.StateMachine.StateMachineReturnState(0, 0));
        }

        public void StateMachine_DevOpAfterInitInfo_RcvdMessage(byte[] data, int len)
        {
            if (sm_DevOpAfterInitInfo.bProcess)
                sm_DevOpAfterInitInfo.GoToNextStep(data, len);
        }

        public void StateMachine_CheckAsteriskPosition_RcvdMessage(byte[] data, int len)
        {
            if (sm_CheckAsteriskPos.bProcess)
                sm_CheckAsteriskPos.GoToNextStep(data, len);
        }

        /// <summary>
        /// The after-discovery operations are done: the hardware selectors are checked.
        /// </summary>
        public void InitDevicesConfig_Ended()
        {
            initconfig_params.dev_doing.Clear();
            if (devices_list.Any(d => d.IsReal))
                sm_CheckAsteriskPos.Init(new DataManager.StateMachine.StateMachineReturnState(0, 0));
        }

        /// <summary>
        /// Opens the TCP connection of a device (port 0 or the device's own one); the result comes
        /// back to OnConnectionResult with the opcode of the machine that asked it. bFromUser shows
        /// the wait bar; bCheckFWType identifies the device again after a user reconnection; bEnable
        /// hands the keep-alive to the new connection.
        /// </summary>
        public ErrorLog DevMsg_ConnectDevice(ulong SN, byte[] ip, int port, string name, int nAttempt, DeviceParams dev, uint opcode, bool bFromUser, bool bCheckFWType, bool bEnable)
        {
            if (dev == null)
                return ErrorLog.NULLPOINTER;
            ConnectionInfoMessage msg = new ConnectionInfoMessage(GUIEventTypeEnum.Request_Connect_toIP, dev.GetHashCode());
            Array.Copy(network_info.IP, msg.srcIP, 4);
            Array.Copy(ip, msg.dstIP, 4);
            msg.port = port;
            msg.nAttempt = Math.Max(1, nAttempt);
            msg.SN = (SN != 0) ? SN : dev.SN;
            msg.isNew = !dev.devinfo.bBoardInfoDone;
            msg.bDisconnectFirst = true;
            msg.sm_opcode = opcode;
            msg.ret_info[0] = bCheckFWType ? 1 : 0;
            msg.ret_info[1] = bEnable ? 1 : 0;
            if (bFromUser)
            {
                dev.waitbar.IsMarquee = true;
                dev.waitbar.StartWaitBar();
            }
            logman.Log((uint)Opcode.SW_CONNECTDEVICE, dev.SN, opcode, (byte)msg.nAttempt, 0, 0, 0, null, name);
            nucom.Post(msg);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Connects the device and then runs the firmware update or the sending of the new
        /// parameters the firmware manager asked.
        /// </summary>
        public void ConnectAndThen(DeviceParams dev, ConnectAndThenEnum what)
        {
            connect_and_then = what;
            connect_and_then_dev = dev;
            DevMsg_ConnectDevice(dev.SN, dev.devinfo.comm_info.Address, dev.devinfo.comm_info.port, dev.Name, CommonDef.CONNECTSOCKET_MAXATTEMPT, dev, 0, true, true, true);
        }

        private bool DoConnectAndThen(DeviceParams dev)
        {
            if (connect_and_then == ConnectAndThenEnum.Nothing || connect_and_then_dev != dev)
                return false;
            ConnectAndThenEnum what = connect_and_then;
            connect_and_then = ConnectAndThenEnum.Nothing;
            connect_and_then_dev = null;
            dev.waitbar.StopWaitBar();
            if (what == ConnectAndThenEnum.SendParams)
                UpdateFWMan_SendNewParams(dev, false);
            else
                UpdateFirmware(MainWin, dev, null, (what == ConnectAndThenEnum.UpdateFW_Online && dev.CurrFWPath != string.Empty) ? dev.CurrFWPath : null);
            return true;
        }

        /// <summary>
        /// A device whose bus ID another one uses gets a new one (ResolvesConflicts), started here
        /// when a conflict is found (MarkConflicts). Returns true when a conflict was found.
        /// </summary>
        public bool FindConflicts(DeviceParams dev, ulong sn_filter)
        {
            bool bConflict = MarkConflicts(dev, sn_filter);
            if (bConflict && !sm_ResolvesConflicts.bProcess)
                sm_ResolvesConflicts.Init(null, new DataManager.StateMachine.StateMachineReturnState(0, 0));
            return bConflict;
        }

        /// <summary>
        /// Of two identified real devices on one bus ID, the later in the list is marked
        /// Inconsistent/ID, the mark ResolvesConflicts acts on; a device whose identification has not
        /// ended is not counted; dev, when given, is the only one checked. Returns true when one is marked.
        /// </summary>
        public bool MarkConflicts(DeviceParams dev, ulong sn_filter)
        {
            bool bConflict = false;
            Func<DeviceParams, bool> identified = x => x.IsReal && x.devinfo.bBoardInfoDone && !x.StateMachine_GetInitInfo_IsActive;
            foreach (DeviceParams d in devices_list)
            {
                if (!identified(d) || (dev != null && d != dev) || (sn_filter != ulong.MaxValue && d.SN != sn_filter && sn_filter != 0))
                    continue;
                foreach (DeviceParams o in devices_list.Where(o => o != d && identified(o) && o.IDaddr == d.IDaddr).ToList())
                {
                    DeviceParams later = (devices_list.IndexOf(o) > devices_list.IndexOf(d)) ? o : d;
                    later.devinfo.Gender = DeviceGender.Inconsistent;
                    later.devinfo.Inconsistent = InconsistentState.ID;
                    bConflict = true;
                }
            }
            return bConflict;
        }

        public bool FindConflictInDevice(DeviceInfo info)
        {
            DeviceParams dev = devices_list.FirstOrDefault(d => d.devinfo == info);
            return (dev != null) && FindConflicts(dev, ulong.MaxValue);
        }
        #endregion

        #region standby reconnection
        /// <summary>
        /// The devices just sent to standby are looked for again every 500 ms until they answer; the
        /// timer waits while a standby request is under way (a device is StandBy only once it ends).
        /// </summary>
        public void StartAutoReconnectStandby()
        {
            bTryReconnectStandby = true;
            timer_reconnectstandby.Start();
        }

        private void OnAutoReconnectStandby(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (ui_dispatcher != null && !ui_dispatcher.CheckAccess())
            {
                ui_dispatcher.BeginInvoke(new Action(() => OnAutoReconnectStandby(sender, e)));
                return;
            }
            List<DeviceParams> standby = devices_list.Where(d => d.IsInStandBy).ToList();
            bool bGoingToStandby = devices_list.Any(d => d.sm_list.Any(sm => sm.opcode == (uint)Opcode.STATEMACHINE_GOTOSTANDBY && sm.bProcess));
            if ((standby.Count == 0 && !bGoingToStandby) || !bTryReconnectStandby)
            {
                bTryReconnectStandby = false;
                timer_reconnectstandby.Stop();
                return;
            }
            if (bDoingDiscovery || standby.Count == 0)
                return;
            List<byte[]> ips = standby.Select(d => d.devinfo.comm_info.Address).ToList();
            DiscoveryDevice(DiscoveryMode.byIP, new object[] { DiscoveryByIPEnum.List, ips, false, null }, false);
        }
        #endregion

        #region groups
        /// <summary>
        /// Appends the group; one with the same id is replaced. True when the id was new.
        /// </summary>
        public bool CreateGroup(int id, string label, uint? color)
        {
            GroupParams old = GroupsList.FirstOrDefault(g => g.ID == id);
            if (old != null)
                GroupsList.Remove(old);
            groups_manager.AddNewGroup(man.ID_Whole, id, label, color);
            if (MainWin != null)
                MainWin.UpdateGroupList();
            return old == null;
        }

        /// <summary>
        /// A new group with the first free id, or -1 when every id is taken.
        /// </summary>
        public int CreateNewGroup()
        {
            int id = groups_manager.GetFirstFreeIdxGroup();
            if (id < 0)
                return -1;
            CreateGroup(id, string.Empty, null);
            SetUnsaved();
            return id;
        }

        /// <summary>
        /// The device's own group (label VCB_DefGrp, which SetModuleOnGroup puts in the first slot).
        /// </summary>
        public int CreateDefaultGroup()
        {
            int id = CreateNewGroup();
            if (id >= 0)
                GroupsList.First(g => g.ID == id).label = "VCB_DefGrp";
            return id;
        }

        public ErrorLog AddCurrModuleOnGroup(DeviceParams dev, int idxmod, int groupID, bool bSendDSP)
        {
            return groups_manager.AddCurrModuleOnGroup(dev, idxmod, groupID, true, bSendDSP);
        }

        /// <summary>
        /// Adds the groups a device reports (ids, labels, colours) that the list does not have yet.
        /// Returns true when one was added.
        /// </summary>
        public bool AddGroups(DeviceParams dev, int ch, int[] ids, string[] labels, uint[] colors)
        {
            bool bAdded = false;
            if (ids == null)
                return false;
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] < 0 || GroupsList.Any(g => g.ID == ids[i]))
                    continue;
                if (CreateGroup(ids[i], (labels != null && i < labels.Length) ? labels[i] : string.Empty,
                                (colors != null && i < colors.Length) ? colors[i] : (uint?)null))
                    bAdded = true;
            }
            return bAdded;
        }

        public bool RenameGroup(int id, string label)
        {
            bool ret = groups_manager.RenameGroup(id, label);
            if (ret)
            {
                SetUnsaved();
                if (MainWin != null)
                    MainWin.UpdateGroupList();
            }
            return ret;
        }

        /// <summary>
        /// -1 removes every group.
        /// </summary>
        public bool RemoveGroup(int id)
        {
            bool ret = groups_manager.RemoveGroup(id);
            if (MainWin != null)
                MainWin.UpdateGroupList();
            return ret;
        }

        /// <summary>
        /// Deletes a group: its modules leave it (on the devices too when bSend), then the group
        /// goes.
        /// </summary>
        public void GroupList_RemoveElement(bool bSend, int id, int lv)
        {
            foreach (DeviceParams dev in devices_list)
                dev.RemoveModuleFromGroup(-1, -1, id, bSend && dev.IsReal);
            RemoveGroup(id);
            SetUnsaved();
            if (MainWin != null)
                MainWin.UpdateUI_onGroupChanged();
        }

        public void GroupList_DecreaseNumMod(int lv, int id)
        {
            GroupPresetParams gp = GetGroupParams(lv, id);
            if (gp != null && gp.nMod > 0)
                gp.nMod--;
        }

        public GroupPresetParams GetGroupParams(int lv, int id)
        {
            GroupParams gr = GroupsList.FirstOrDefault(g => g.ID == id);
            if (gr == null || lv < 0 || lv >= gr.live.Length)
                return null;
            return gr.live[lv];
        }

        /// <summary>
        /// The group of the device's first module: its own (default) group with bDefault, else the
        /// system group it joined; id receives the group id, -1 when there is none.
        /// </summary>
        public GroupPresetParams GetGroupParams(DeviceParams dev, bool bDefault, ref int id)
        {
            id = -1;
            int[] gl = (dev != null) ? dev.GetGroupList(CurrLiveMem, 0) : null;
            if (gl == null)
                return null;
            id = bDefault ? gl[0] : gl[3];
            if (id < 0)
                return null;
            return GetGroupParams(CurrLiveMem, id);
        }

        public string GetGroupLabel(int id)
        {
            GroupParams gr = GroupsList.FirstOrDefault(g => g.ID == id);
            return (gr == null) ? string.Empty : gr.label;
        }

        public uint GetGroupColor(int id)
        {
            GroupParams gr = GroupsList.FirstOrDefault(g => g.ID == id);
            return (gr == null) ? 0xFF2D9948 : gr.color;
        }

        /// <summary>
        /// In 2.1 mode the devices of the group (sub and satellites) go back to neutral control
        /// board settings.
        /// </summary>
        public void CheckForNeutralSettings(int id)
        {
            foreach (DeviceParams dev in devices_list)
            {
                int[] gl = dev.GetGroupList(CurrLiveMem, 0);
                if (gl == null || gl.Contains(id) == false)
                    continue;
                dev.extHWctr.bUserSetNeutral = true;
                if (dev.IsReal)
                    dev.DevMsg_SetVirtualCB_ExtraData(true, dev.extHWctr.subsat_balance);
            }
            SetUnsaved();
        }

        /// <summary>
        /// The group's PEQ response (dB over 20 Hz..20 kHz, log spaced) in allcurve[iData]; band
        /// -1 takes every band and the group gain when that is on (the editor's points stand on
        /// it), another value only that band.
        /// </summary>
        public void CalcCurveForDisplayGroup(int lv, DeviceParams dev, int groupID, int ch, int iData, int plot_style, int band, ref DSPComponent.ProcessingChain.OutputCurveDataMan[] allcurve)
        {
            GroupPresetParams gp = GetGroupParams(lv, groupID);
            if (gp == null || allcurve == null || iData < 0 || iData >= allcurve.Length)
                return;
            Utility.DesignEqBank(gp);
            const int npoints = 200;
            double SR = Utility.SRenum2SRval(SampleRateEnum._48000);
            DSPComponent.ProcessingChain.OutputCurveDataMan curve = new DSPComponent.ProcessingChain.OutputCurveDataMan();
            curve.points = new float[2 * npoints];
            curve.len_curve = npoints;
            curve.bVisible = true;
            curve.plot_style = plot_style;
            for (int i = 0; i < npoints; i++)
            {
                double f = 20.0 * Math.Pow(1000.0, (double)i / (npoints - 1));
                double w = 2.0 * Math.PI * f / SR;
                double db = (band < 0 && gp.bEnableGAIN) ? gp.group_gain.gain : 0;
                for (int b = 0; b < gp.nPEQ; b++)
                {
                    if ((band >= 0 && b != band) || !gp.group_peq[b].enable)
                        continue;
                    int k = 6 * b;
                    double nr = gp.taps[k] + gp.taps[k + 1] * Math.Cos(w) + gp.taps[k + 2] * Math.Cos(2 * w);
                    double ni = -gp.taps[k + 1] * Math.Sin(w) - gp.taps[k + 2] * Math.Sin(2 * w);
                    double dr = gp.taps[k + 3] + gp.taps[k + 4] * Math.Cos(w) + gp.taps[k + 5] * Math.Cos(2 * w);
                    double di = -gp.taps[k + 4] * Math.Sin(w) - gp.taps[k + 5] * Math.Sin(2 * w);
                    db += 10.0 * Math.Log10((nr * nr + ni * ni) / Math.Max(dr * dr + di * di, 1e-30));
                }
                curve.points[2 * i] = (float)f;
                curve.points[2 * i + 1] = (float)db;
            }
            allcurve[iData] = curve;
        }
        #endregion

        #region device queries
        public bool IsLiveMemEmpty(int lv)
        {
            return lv < 0 || lv >= 6;
        }

        /// <summary>
        /// The pin's input comes from or its output goes to a Dante channel (dir 0 inputs, 1 outputs).
        /// </summary>
        public bool IsDanteChannel(DeviceParams dev, int dir, int pin)
        {
            if (dev.devinfo == null)
                return false;
            if (dir == 0)
            {
                int idx;
                ADCChannelParams adc = GetDeviceADCParams(dev, pin, out idx);
                return adc != null && adc.type == CodecChType.Dante;
            }
            DACChannelParams dac = GetDeviceDACParams(dev, pin);
            return dac != null && dac.type == CodecChType.Dante;
        }

        /// <summary>
        /// The block tab at position pos of the table of the device's firmware (lock tables are
        /// stored in this order).
        /// </summary>
        public ApplicationTab GetCurrentFWTAbList_byPos(DeviceParams dev, int pos, bool bAll)
        {
            ApplicationTab[] list = list_block_fwDefault;
            if (dev != null && dev.IsSOLNEREXSpeaker)
                list = list_block_fwSOLNEREX_Spk;
            else if (dev != null && dev.IsSOLNEREXBass)
                list = list_block_fwSOLNEREX_Sub;
            else if (dev != null && (dev.FWType == FWType.NOS || dev.FWType == FWType.NMA))
                list = list_block_fwNOS;
            if (pos < 0 || pos >= list.Length)
                return ApplicationTab.other;
            return list[pos];
        }

        private void InitListBlockFW()
        {
            list_block_fwDefault = new ApplicationTab[20];
            for (int i = 0; i < 20; i++)
                list_block_fwDefault[i] = ApplicationTab.other;
        }

        private bool IsTabInList(ApplicationTab tab)
        {
            return list_block_fwNOS.Contains(tab) || list_block_fwSOLNEREX_Spk.Contains(tab) || list_block_fwSOLNEREX_Sub.Contains(tab);
        }

        /// <summary>
        /// Blocks of the tab tables (application pages) are shown by the application; a block tab
        /// is not one of them.
        /// </summary>
        public bool IsTabPresentInApp(ApplicationTab tab)
        {
            return !IsTabInList(tab);
        }

        public bool IsTabAvailableInOverview(ApplicationTab tab)
        {
            return !IsTabInList(tab);
        }

        /// <summary>
        /// The speaker preset (speaker block of the channel) holds this block: it is then set by
        /// the preset, not bypassed by hand.
        /// </summary>
        public bool IsTabInSpeakerPreset(DeviceParams dev, int lv, int ch, ApplicationTab tab)
        {
            SpeakerBlockChannelParams sp = dev.GetCurrentParams(lv, ch, ApplicationTab.speaker) as SpeakerBlockChannelParams;
            if (sp == null || sp.speakerID == 0)
                return false;
            return tab == ApplicationTab.xover || tab == ApplicationTab.eqout1 || tab == ApplicationTab.delayout || tab == ApplicationTab.limiter;
        }

        /// <summary>
        /// Speaker presets of the library sent with the short list (only the ids, not the data).
        /// </summary>
        public bool HasSpeakerBlockShortenedList(DeviceParams dev, uint speakerID)
        {
            return speakerID > 0 && dev.FWRevision >= CommonDef.GetFWRevChange(RevChange.HLMSG);
        }

        /// <summary>
        /// The amplifier of the output pin has the control (power mute, power down, enable).
        /// </summary>
        public bool IsCurrAmplParamsPresent(DeviceParams dev, int pin, AmplParams what)
        {
            var amps = dev.devinfo.boardInfo.pin_amplifier;
            if (amps == null || pin < 0 || pin >= amps.Length)
                return false;
            return amps[pin].IDtype > 0;
        }

        /// <summary>
        /// The amplifier channel is the first of those sharing its monitor pin, so the pin is set
        /// only once.
        /// </summary>
        public bool IsFirstChLinked(DeviceParams dev, AmpliConfigInfo[] matrix, int ch, AmplParams what)
        {
            for (int i = 0; i < ch && i < matrix.Length; i++)
            {
                if (AmpliPin(matrix[i], what) == AmpliPin(matrix[ch], what))
                    return false;
            }
            return true;
        }

        private static int AmpliPin(AmpliConfigInfo info, AmplParams what)
        {
            switch (what)
            {
                case AmplParams.Volt: return info.auxad_volt;
                case AmplParams.Curr: return info.auxad_curr;
                case AmplParams.Temp: return info.auxad_temp;
                case AmplParams.Clip: return info.auxin_clip;
                case AmplParams.Prot: return info.auxin_prot;
                case AmplParams.OverCurrent: return info.auxin_ocurr;
                case AmplParams.OverTemp: return info.auxin_otemp;
            }
            return -1;
        }

        /// <summary>
        /// The library's data of the converter (preamplifier) channel the board wires to the pin:
        /// element id, mode and channel from the board info. idx_device receives the element id.
        /// </summary>
        public ADCChannelParams GetDeviceADCParams(DeviceParams dev, int pin, out int idx_device)
        {
            idx_device = -1;
            var pins = dev.devinfo.boardInfo.pin_adc;
            if (pins == null || pin < 0 || pin >= pins.Length)
                return null;
            idx_device = pins[pin].IDtype;
            return library.GetElementParams(LibElem.ADC, pins[pin].IDtype, pins[pin].idx, pins[pin].ch) as ADCChannelParams;
        }

        public DACChannelParams GetDeviceDACParams(DeviceParams dev, int pin)
        {
            var pins = dev.devinfo.boardInfo.pin_dac;
            if (pins == null || pin < 0 || pin >= pins.Length)
                return null;
            return library.GetElementParams(LibElem.DAC, pins[pin].IDtype, pins[pin].idx, pins[pin].ch) as DACChannelParams;
        }

        public PreMicChannelParams GetDevicePreMicParams(DeviceParams dev, int pin)
        {
            var pins = dev.devinfo.boardInfo.pin_premic;
            if (pins == null || pin < 0 || pin >= pins.Length)
                return null;
            return library.GetElementParams(LibElem.PREMIC, pins[pin].IDtype, pins[pin].idx, pins[pin].ch) as PreMicChannelParams;
        }

        /// <summary>
        /// Old converters that carried the microphone preamplifier in the converter's own data:
        /// the library has no preamplifier element with their id.
        /// </summary>
        public bool IsDeprecatedADCwPRE(int idx_device)
        {
            return idx_device >= 0 && library.GetElementParams(LibElem.PREMIC, idx_device, 0, 0) == null;
        }

        public bool IsNOSPerceptFW(DeviceParams dev)
        {
            return dev.FWType == FWType.NOS || dev.FWType == FWType.NOS_ANC;
        }

        /// <summary>
        /// The device temperature in degrees Celsius; false when the device gives none.
        /// </summary>
        public bool GetDeviceTempString(byte temp, ref string str, ref double val)
        {
            if (temp == 0 || temp == 0xFF)
                return false;
            val = temp;
            str = val.ToString("0") + " °C";
            return true;
        }

        /// <summary>
        /// The channels an edit goes to: the one edited and the selected ones.
        /// </summary>
        public void CreateMultiSelChannelList(bool[] chmask, ApplicationTab tab, int ch)
        {
            for (int i = 0; i < chmask.Length; i++)
                chmask[i] = (i == ch) || ChannelSelList.Contains(i);
        }

        public string GetManDescriptor(int manid)
        {
            Manufacturer m = ManufacturerList.Instance.list.FirstOrDefault(x => x.ID_Whole == manid);
            return (m == null) ? null : m.Description;
        }

        /// <summary>
        /// The device keeps the standby parameters it came with from the factory.
        /// </summary>
        public bool CheckForDefaultStandbyParams(DeviceParams dev)
        {
            string diff = string.Empty;
            return dev.devinfo.audio_settings.standby.DataCompare(new StandbyParams(), ref diff);
        }

        /// <summary>
        /// The device must be finalized before the operation: ask, and finalize; false when the
        /// user refuses.
        /// </summary>
        public bool CheckforFinalizeDSP(DeviceParams dev)
        {
            if (dev.IsFinalized)
                return true;
            if (ShowMessageBox(MessageBoxType.Question, MessageBoxButton.YesNo, lang.GetMsg(MsgID.MSGBOX_DEVICE_NOTFINALIZED_FW)) != MessageBoxResult.Yes)
                return false;
            dev.StateMachine_Finalize_Init(false, false, false, false, false, MainWin);
            return true;
        }

        /// <summary>
        /// Copies the parameters of the PC model into new_params, the set the factory fixes
        /// (SendAllParams) compare and send.
        /// </summary>
        public void CopyNewParamsFromCurrent(DeviceParams dev)
        {
            dev.new_params.bValid = true;
            for (int ch = 0; ch < dev.NumPinOut && ch < dev.new_params.outcodec_onDevice.Length; ch++)
                dev.new_params.outcodec_onDevice[ch].gain = dev.pin_output[CurrLiveMem][ch].codec.gain;
        }

        /// <summary>
        /// Copies the configuration of src into dst (the data of live memory lv, the system setup,
        /// the groups), through the device file format. A real dst keeps its own identity (serial
        /// number, gender, connection, firmware and board info), as when it imports a device file.
        /// </summary>
        public void CopyDevice(DeviceParams src, DeviceParams dst, int lv, bool bSendDSP, bool bOnlyPrData, bool bGroups)
        {
            bool bReal = dst.IsReal;
            DeviceInfo own = new DeviceInfo();
            if (bReal)
                own.CopyIdentityFrom(dst.devinfo);
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                src.SaveSystemSetup(bw, man.ID_Whole, bOnlyPrData);
                for (int ch = 0; ch < src.NumModMax; ch++)
                    src.SaveLiveMemDataInFile(bw, lv, ch, man.ID_Whole);
                bw.Flush();
                ms.Position = 0;
                BinaryReader br = new BinaryReader(ms);
                dst.LoadSystemSetup(br, FileRevision, man.ID_Whole, CommonDef.NUMCHSW_MAX_DEPRECATED, bOnlyPrData);
                for (int ch = 0; ch < src.NumModMax; ch++)
                    dst.LoadLiveMemDataFromFile(FileRevision, man.ID_Whole, br, lv, ch, src.NumModMax);
            }
            if (bReal)
                dst.devinfo.CopyIdentityFrom(own);
            if (bSendDSP && dst.IsReal)
                dst.StateMachine_SyncPCDev_Init(SyncDevPCMode.mode_All, lv, lv, -1, -1, bGroups ? GroupsList : null, false);
        }

        public void RemoveSpeakerBlockTmpFile(ulong sn)
        {
            try
            {
                string name = Path.Combine(logman.AppDataFolder, "spkblk_" + sn.ToString("X16") + ".tmp");
                if (File.Exists(name))
                    File.Delete(name);
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
            }
        }

        /// <summary>
        /// The speaker position fits the model: bass models take the sub positions, the others
        /// every other position.
        /// </summary>
        public bool SpkType_forModel(ZoneSideType type, SOLNEREXModel model)
        {
            bool bSubModel = model == SOLNEREXModel.Bass12 || model == SOLNEREXModel.Bass08 || model == SOLNEREXModel.Type40Sub ||
                             model == SOLNEREXModel.SOLNEREX_BASS || model == SOLNEREXModel.HB30A;
            bool bSubType = type.ToString().StartsWith("Sub");
            return bSubModel == bSubType;
        }

        public string GetDeviceModel(SOLNEREXModel model, string description)
        {
            if (model == SOLNEREXModel.Unknown)
                return description;
            return model.ToString();
        }

        // speaker serial number families (the prefix the serial entry and the board-swap wizard
        // write before the number)
        private static readonly string[] speakersn_prefix = { "B08-", "B12-", "05-", "07-", "20-", "30-", "40S-", "40-", "ST10-", "ST12-", "T2100-", "T3100-", "T-", "BASS-", "HD-TST" };
        private static readonly SOLNEREXModel[] speakersn_model = { SOLNEREXModel.SOLNEREX_350, SOLNEREXModel.SOLNEREX_370, SOLNEREXModel.SOLNEREX_430,
            SOLNEREXModel.SOLNEREX_450, SOLNEREXModel.SOLNEREX_M20, SOLNEREXModel.SOLNEREX_370S, SOLNEREXModel.SOLNEREX_350S, SOLNEREXModel.SOLNEREX_430S,
            SOLNEREXModel.NSUB_ST10, SOLNEREXModel.NSUB_ST12, SOLNEREXModel.NSUB_true2100, SOLNEREXModel.NSUB_true3100, SOLNEREXModel.SOLNEREX_T, SOLNEREXModel.SOLNEREX_BASS, SOLNEREXModel.Unknown };

        public SOLNEREXModel GetModelFromSpeakerSN(string speakersn)
        {
            for (int i = 0; i < speakersn_prefix.Length; i++)
            {
                if (speakersn != null && speakersn.StartsWith(speakersn_prefix[i]))
                    return speakersn_model[i];
            }
            return SOLNEREXModel.Unknown;
        }

        /// <summary>
        /// The serial has the family prefix of the model and its number (six digits, three for a
        /// test serial).
        /// </summary>
        public bool IsSpeakerSNinRange(SOLNEREXModel model, string speakersn)
        {
            int idx = Array.IndexOf(speakersn_model, model);
            if (idx < 0 || speakersn == null || !speakersn.StartsWith(speakersn_prefix[idx]))
                return false;
            string num = speakersn.Substring(speakersn_prefix[idx].Length);
            int ndigits = (model == SOLNEREXModel.Unknown) ? 3 : 6;
            return num.Length == ndigits && num.All(char.IsDigit);
        }
        #endregion

        #region servers
        // the version manager (software and firmware releases); the two databases are named in
        // UploadFileServerAsync
        private const string VERMANAGER_URL = "https://vermanager.example/vermanager.php";

        private static string ServerURL(ServerMsgType msgtype)
        {
            if (msgtype >= ServerMsgType.Test_Ext)
                return "https://database.example/renlerel_process.php?opt=" + (int)msgtype;
            return "https://intranet.example/schede/renlerel.php?opt=" + (int)msgtype;
        }

        /// <summary>
        /// Posts the values (par0, par1...) and waits for the reply: its text in answer, its bytes
        /// in data. Success as for the uploads: a reply without "Problems".
        /// </summary>
        private ErrorLog PostForm(string url, IEnumerable<KeyValuePair<string, string>> values, ref string answer, ref byte[] data)
        {
            answer = string.Empty;
            data = null;
            try
            {
                PostServerReturn ret = Task.Run(async () =>
                {
                    PostServerReturn r = new PostServerReturn();
                    using (HttpClient client = new HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(10);
                        client.DefaultRequestHeaders.UserAgent.ParseAdd(CreateUserAgent());
                        var response = await client.PostAsync(url, new FormUrlEncodedContent(values));
                        r.vect = await response.Content.ReadAsByteArrayAsync();
                        r.stringa = System.Text.Encoding.UTF8.GetString(r.vect);
                        r.err = (response.IsSuccessStatusCode && !r.stringa.Contains("Problems")) ? ErrorLog.SUCCESS : ErrorLog.SERVERERROR;
                    }
                    return r;
                }).Result;
                answer = ret.stringa;
                data = ret.vect;
                if (ret.err == ErrorLog.SUCCESS && answer.Trim() == string.Empty)
                    return ErrorLog.NODATA;
                return ret.err;
            }
            catch (Exception e)
            {
                logman.OutDebugString("PostServer: " + e.Message);
                return ErrorLog.SERVERERROR;
            }
        }

        public ErrorLog PostServer(Window hWnd, bool serverOn, ServerMsgType msgtype, object[] values, ref string answer, ref byte[] data)
        {
            if (!serverOn)
            {
                answer = string.Empty;
                data = null;
                return ErrorLog.SERVERERROR;
            }
            var form = new List<KeyValuePair<string, string>>();
            for (int i = 0; values != null && i < values.Length; i++)
                form.Add(new KeyValuePair<string, string>("par" + i, Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture)));
            ErrorLog err = PostForm(ServerURL(msgtype), form, ref answer, ref data);
            logman.Log((uint)Opcode.SW_POST_SERVER, (uint)msgtype, (uint)err, answer);
            return err;
        }

        public ErrorLog PostServer(ServerOpcode_VerManager op, object arg, ref string answer, ref byte[] data)
        {
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("opt", ((int)op).ToString()),
                new KeyValuePair<string, string>("arg", Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("manid", man.ID_Whole.ToString()),
                new KeyValuePair<string, string>("swrev", SWRevision.ToString()),
            };
            return PostForm(VERMANAGER_URL, form, ref answer, ref data);
        }

        private string CreateUserAgent()
        {
            return "veltaVik/" + SWver.ToString() + " (" + Environment.OSVersion.VersionString + ")";
        }

        /// <summary>
        /// Asks the database a test request; ServerON keeps the answer. bShowMsg (or a window) shows
        /// when the server does not answer.
        /// </summary>
        public bool CheckServerConnection(DatabaseEnum db, Window hWnd = null, bool bShowMsg = false)
        {
            string answer = string.Empty;
            byte[] data = null;
            ServerMsgType test = (db == DatabaseEnum.Talrotor_forSOLNEREX_External) ? ServerMsgType.Test_Ext : ServerMsgType.Test;
            ServerON = PostServer(hWnd, true, test, new object[0], ref answer, ref data) == ErrorLog.SUCCESS;
            if (!ServerON && (bShowMsg || hWnd != null))
                ShowMessageBox(hWnd, MessageBoxType.Warning, MessageBoxButton.OK, lang.GetMsg(MsgID.SERVER_NO_CONNECTION));
            return ServerON;
        }

        public async Task CheckServerConnectionAsync()
        {
            await Task.Run(() => CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External));
            if (MainWin != null)
                MainWin.UpdateServerStatus(ServerON);
        }

        /// <summary>
        /// Sends a file to the database and waits for the answer.
        /// </summary>
        public ErrorLog UploadFileServer(Window hWnd, ServerMsgType msgtype, string filename, object indata)
        {
            try
            {
                PostServerReturn ret = Task.Run(() => UploadFileServerAsync(msgtype, filename, indata)).Result;
                return ret.err;
            }
            catch (Exception e)
            {
                logman.OutDebugString("UploadFileServer: " + e.Message);
                return ErrorLog.SERVERERROR;
            }
        }

        /// <summary>
        /// The version manager names the latest software; a newer one is announced.
        /// </summary>
        public void CheckNewSWVersion()
        {
            ServerOpcode_VerManager op = admin.IsManAdminON ? ServerOpcode_VerManager.CheckNewSW_forDistributor : ServerOpcode_VerManager.CheckNewSW;
            Task.Run(() =>
            {
                string answer = string.Empty;
                byte[] data = null;
                int rev = 0;
                if (PostServer(op, SWRevision, ref answer, ref data) == ErrorLog.SUCCESS && int.TryParse(answer.Trim(), out rev) && rev > SWRevision)
                {
                    ui_dispatcher.BeginInvoke(new Action(() =>
                        ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, lang.GetMsg(MsgID.NEW_SW_AVAILABLE), new int[] { rev })));
                }
            });
        }

        /// <summary>
        /// Asks the version manager for the device's latest firmware. A newer one leaves its path in
        /// dev.CurrFWPath (empty when there is none); bDownload fetches it there. isBackground only
        /// reports to the windows (UpdateGUI_onCheckNewFW, null when the server is off).
        /// </summary>
        public void CheckNewFWVersion(DeviceParams dev, bool isBackground = false, bool bDownload = false)
        {
            if (dev == null || dev.devinfo == null)
                return;
            dev.CurrFWPath = string.Empty;
            if (!ServerON)
            {
                if (MainWin != null)
                    MainWin.UpdateGUI_onCheckNewFW(dev, null);
                return;
            }
            string answer = string.Empty;
            byte[] data = null;
            string arg = FWType2dbString(dev.FWType) + ";" + dev.FWRevision;
            bool bNew = false;
            if (PostServer(ServerOpcode_VerManager.CheckNewFW, arg, ref answer, ref data) == ErrorLog.SUCCESS)
            {
                // answer: <revision>;<file name>
                string[] parts = answer.Trim().Split(';');
                int rev = 0;
                if (parts.Length >= 2 && int.TryParse(parts[0], out rev) && rev > dev.FWRevision)
                {
                    bNew = true;
                    dev.CurrFWPath = Path.Combine(fwlib_path, Path.GetFileName(parts[1]));
                    if (bDownload && PostServer(ServerOpcode_VerManager.GetLastFW, arg, ref answer, ref data) == ErrorLog.SUCCESS && data != null)
                        File.WriteAllBytes(dev.CurrFWPath, data);
                }
            }
            if (MainWin != null)
                MainWin.UpdateGUI_onCheckNewFW(dev, bNew);
        }

        /// <summary>
        /// A speaker without a serial number on the database gets one first (EnterSpeakerSN), then
        /// the operation goes on.
        /// </summary>
        public void CheckForSpeakerSNOnDatabase(DeviceParams dev, ContinueAfterCheckEnum op)
        {
            string speakerSN = string.Empty;
            if (dev.IsFWHEDD && CheckServerConnection(DatabaseEnum.Talrotor_forSOLNEREX_External) &&
                (!GetDataBaseInfo(MainWin, ServerON, dev.SN, ref speakerSN) || speakerSN == string.Empty))
            {
                MainWin.ShowEnterSpeakerSN(dev, op);
                return;
            }
            MainWin.ContinueAfterCheckSN(op);
        }

        /// <summary>
        /// Writes the firmware type and version of the device on the database.
        /// </summary>
        public void UpdateFWInfo_onExtDataBase(Window hWnd, DeviceParams dev)
        {
            string sn = string.Empty;
            Utility.CreateSNString(dev.SN, ref sn, false);
            string answer = string.Empty;
            byte[] data = null;
            PostServer(hWnd, ServerON, ServerMsgType.SetFWType_Ext, new object[] { sn, FWType2dbString(dev.FWType) }, ref answer, ref data);
            PostServer(hWnd, ServerON, ServerMsgType.SetFWVer_Ext, new object[] { sn, dev.FWRevision }, ref answer, ref data);
        }

        /// <summary>
        /// The hardware fixes of a core version, as the database lists them: rows of
        /// [name][bit].
        /// </summary>
        public List<HWFixItem> GetHWList(int CoreVer, Window hWnd)
        {
            List<HWFixItem> list = new List<HWFixItem>();
            string answer = string.Empty;
            byte[] data = null;
            if (PostServer(hWnd, ServerON, ServerMsgType.GetHWFixFunctList_Ext, new object[] { CoreVer }, ref answer, ref data) != ErrorLog.SUCCESS)
                return list;
            foreach (string row in answer.Split(new string[] { "{", "&&", "}" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = row.Trim('[', ']').Split(new string[] { "][" }, StringSplitOptions.None);
                int bit;
                if (pair.Length >= 2 && int.TryParse(pair[1], out bit))
                    list.Add(new HWFixItem(pair[0], bit));
            }
            return list;
        }

        /// <summary>
        /// The database's hardware-fix revision for the board against the board's own; a
        /// difference is staged in new_HWFixValue and shown.
        /// </summary>
        public void CheckForHWFixMismatch(DeviceParams dev)
        {
            if (!ServerON || !dev.IsReal)
                return;
            string sn = string.Empty;
            Utility.CreateSNString(dev.SN, ref sn);
            string answer = string.Empty;
            byte[] data = null;
            int vv;
            if (PostServer(null, true, ServerMsgType.GetHWFix_Ext, new object[] { sn }, ref answer, ref data) != ErrorLog.SUCCESS ||
                !int.TryParse(answer.Trim(), out vv) || vv < 0)
                return;
            bool bNeed = (uint)vv != dev.devinfo.boardInfo.HWFix_Revision;
            dev.new_HWFixValue = bNeed ? (uint?)vv : null;
            if (MainWin != null)
                MainWin.UpdateGUI_onCheckHWFix(dev, bNeed);
        }
        #endregion

        #region firmware
        /// <summary>
        /// Without a file the user picks one in the firmware library; the update then starts (it
        /// exports and imports the configuration around the new firmware as its flags ask).
        /// </summary>
        public ErrorLog UpdateFirmware(Window hWnd, DeviceParams dev, UpdateFWFunctionFlagInterface flag = null, string filename = null)
        {
            if (dev == null)
                return ErrorLog.NULLPOINTER;
            if (string.IsNullOrEmpty(filename))
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = "Firmware (*" + Defines.FILEFW_EXT + ")|*" + Defines.FILEFW_EXT;
                dlg.InitialDirectory = fwlib_path;
                if (dlg.ShowDialog(hWnd) != true)
                    return ErrorLog.INTERRUPTEDBYTHEUSER;
                filename = dlg.FileName;
            }
            if (flag == null)
            {
                flag = new UpdateFWFunctionFlagInterface();
                flag.model_ref = dev.HEDDdevModel;
                flag.autoExportImport = dev.IsInRescueMode ? 0 : 1;
            }
            if (MainWin != null)
                MainWin.UpdateGUI_onUpdateFirmwareStart(dev);
            ErrorLog err = StateMachine_UpdateFirmware_Init(dev, flag, filename, hWnd, 0, 0, null);
            // refused before it started (SKIP: another machine goes on; STATEMACHINEBUSY: the update
            // already runs and ends the row itself): the row is given back
            if (err != ErrorLog.SUCCESS && err != ErrorLog.SKIP && err != ErrorLog.STATEMACHINEBUSY && MainWin != null)
                MainWin.UpdateGUI_onUpdateFirmwareEnd(dev, err);
            return err;
        }

        public ErrorLog StateMachine_UpdateFirmware_Init(DeviceParams dev, UpdateFWFunctionFlagInterface flag, string filename, Window hWnd, uint parent_opcode, int parent_state, DeviceParams parent_dev)
        {
            return dev.StateMachine_UpdateFirmware_Init(flag, filename, hWnd, parent_opcode, parent_state, parent_dev);
        }

        /// <summary>
        /// After a firmware update: the device leaves the update list, the windows are told, the
        /// result is shown (bShowMsg) and, with the flag, the database learns the new firmware.
        /// </summary>
        public void UpdateFirmware_EndOperations(DeviceParams dev, ErrorLog err, UpdateFWFunctionFlagInterface flag = null, bool bHasMicro = false, bool bShowMsg = true)
        {
            updfw_list.Remove(dev);
            if (MainWin != null)
                MainWin.UpdateGUI_onUpdateFirmwareEnd(dev, err);
            if (bShowMsg && (flag == null || flag.bShowWarning))
            {
                if (err != ErrorLog.SUCCESS && err != ErrorLog.SKIP)
                    ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, Utility.GetGenericErrorString(dev.SN, (int)Opcode.MISC_SEND_UPDATEFW, (int)err));
            }
            if (err == ErrorLog.SUCCESS && ServerON && dev.IsFWHEDD)
                UpdateFWInfo_onExtDataBase(MainWin, dev);
        }

        /// <summary>
        /// No new firmware: the new factory parameters are sent to the device.
        /// </summary>
        public void UpdateFWMan_SendNewParams(DeviceParams dev, bool bFromUpdFW)
        {
            dev.StateMachine_SendAllParams_Init(bFromUpdFW, 0, 0, null);
        }

        /// <summary>
        /// A device left in the bootloader or with the configuration an interrupted update exported:
        /// the firmware manager marks it and, when the firmware (rescue) or the configuration
        /// (after the update) is at hand, completes it. Returns true when the device is complete.
        /// </summary>
        public bool CheckforIncompleteUpdate(DeviceParams dev)
        {
            if (dev == null || dev.devinfo == null)
                return true;
            bool bIncomplete = IsUpdateIncomplete(dev);
            if (bIncomplete && MainWin != null)
            {
                MainWin.UpdateGUI_onIncompleteStatus(dev);
                if (File.Exists(dev.IsInRescueMode ? dev.GetTmpBinaryFWFileName() : dev.GetTmpExportFileName()))
                    MainWin.ShowUpdateFirmwareManager(dev, true);
            }
            return !bIncomplete;
        }

        /// <summary>
        /// No update runs on the device, yet it is in the bootloader or holds the configuration an
        /// update exported: the recovery takes it.
        /// </summary>
        private bool IsUpdateIncomplete(DeviceParams dev)
        {
            return !updfw_list.Contains(dev) && (dev.IsInRescueMode || (dev.IsReal && File.Exists(dev.GetTmpExportFileName())));
        }

        /// <summary>
        /// The identification wizard ended on the device: its configuration is read again.
        /// </summary>
        public void WizardIdent_SendEndIdent()
        {
            if (MainWin != null)
                MainWin.WizardIdent_SendSyncEnd();
            SetUnsaved();
        }
        #endregion

        #region logs
        /// <summary>
        /// Feedback: the log of every device is read and zipped with the application's logs.
        /// </summary>
        public void CreateLogFile(DateTime date)
        {
            sm_CreateLogZipFile.Init(date, new DataManager.StateMachine.StateMachineReturnState(0, 0));
        }

        /// <summary>
        /// Zips the device logs of the temporary log folder and the application's log folder into
        /// Log_[date].zip beside the firmware library; bUpload sends it to the version manager.
        /// </summary>
        public string CreateLogZipFile(DateTime date, bool bUpload, ulong snref)
        {
            string sn = string.Empty;
            if (snref != 0)
                Utility.CreateSNString(snref, ref sn, false);
            string zipname = Path.Combine(fwlib_path, "Log_" + sn + (sn != string.Empty ? "_" : "") + date.ToString("yyyy_MM_dd_HH_mm_ss") + ".zip");
            try
            {
                if (File.Exists(zipname))
                    File.Delete(zipname);
                using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.Open(zipname, System.IO.Compression.ZipArchiveMode.Create))
                {
                    foreach (string folder in new string[] { logman.TmpLogPath, logman.LogPath })
                    {
                        if (!Directory.Exists(folder))
                            continue;
                        foreach (string f in Directory.GetFiles(folder))
                            System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, f, Path.GetFileName(folder) + "/" + Path.GetFileName(f));
                    }
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
                ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, lang.GetMsg(MsgID.EXPORT_FAILED));
                return null;
            }
            if (bUpload)
            {
                string answer = string.Empty;
                byte[] data = null;
                PostServer(ServerOpcode_VerManager.SendZipLog, zipname, ref answer, ref data);
            }
            else
            {
                ShowMessageBox(MessageBoxType.Information, MessageBoxButton.OK, lang.GetMsg(MsgID.LOGZIP_CREATED) + "\n" + zipname);
            }
            return zipname;
        }

        /// <summary>
        /// The device's identity and statistics in an XML file beside its log.
        /// </summary>
        public void CreateDeviceStatisticsLog(DeviceParams dev, string filename, DateTime date, DevStatisticsInfo info)
        {
            try
            {
                System.Xml.XmlWriterSettings set = new System.Xml.XmlWriterSettings();
                set.Indent = true;
                using (System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(filename, set))
                {
                    string sn = string.Empty;
                    Utility.CreateSNString(dev.SN, ref sn, false);
                    xw.WriteStartElement("DeviceStatistics");
                    xw.WriteAttributeString("date", date.ToString("yyyy-MM-dd HH:mm:ss"));
                    xw.WriteElementString("SN", sn);
                    xw.WriteElementString("Name", dev.Name);
                    xw.WriteElementString("FWType", dev.FWType.ToString());
                    xw.WriteElementString("FWRevision", dev.FWRevision.ToString());
                    xw.WriteElementString("IP", dev.devinfo.comm_info.AddressString);
                    xw.WriteElementString("SWVersion", SWver.ToString());
                    if (info != null)
                    {
                        xw.WriteElementString("PowerOn", info.nPowerOn.ToString());
                        xw.WriteElementString("TimeTotOn", info.timeTotOn.ToString());
                        xw.WriteElementString("TimeTotDspOn", info.timeTotDspOn.ToString());
                        xw.WriteElementString("TimeCurrOn", info.timeCurrOn.ToString());
                        xw.WriteElementString("TimeCurrDspOn", info.timeCurrDspOn.ToString());
                        xw.WriteElementString("TimeMaxOn", info.timeMaxOn.ToString());
                        xw.WriteElementString("TimeMaxDspOn", info.timeMaxDspOn.ToString());
                        xw.WriteElementString("TempCurr", info.tempCurr.ToString());
                        xw.WriteElementString("TempMax", info.tempMax.ToString());
                        xw.WriteElementString("WakeUp", info.nWakeUp.ToString());
                        xw.WriteElementString("Sessions", info.nSes.ToString());
                    }
                    xw.WriteEndElement();
                }
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
            }
        }
        #endregion

        #region closing
        /// <summary>
        /// Before the main window closes: real devices with unsaved changes are finalized first (the
        /// window closes when the last one is done), then the autosave file goes. False keeps the
        /// window open.
        /// </summary>
        public bool OnFormClosing()
        {
            if (finalized_onclosing_list.Count > 0)
                return false;
            foreach (DeviceParams dev in devices_list)
            {
                if (dev.ThereIsAtLeastOneActiveStateMachine())
                {
                    if (ShowMessageBox(MessageBoxType.Question, MessageBoxButton.YesNo, lang.GetMsg(MsgID.MSGBOX_FUNCT_EXECUTION)) != MessageBoxResult.Yes)
                        return false;
                    break;
                }
            }
            if (swsettings.AutoSaveFinalize)
            {
                foreach (DeviceParams dev in devices_list)
                {
                    if (dev.IsReal && dev.IsOnline && !dev.IsFinalized)
                        finalized_onclosing_list.Add(dev);
                }
                foreach (DeviceParams dev in finalized_onclosing_list.ToList())
                    dev.StateMachine_Finalize_Init(false, false, true, true, false, MainWin);
                if (finalized_onclosing_list.Count > 0)
                    return false;
            }
            timer_autosave.Stop();
            timer_reconnectstandby.Stop();
            try
            {
                if (File.Exists(autosavefile))
                    File.Delete(autosavefile);
            }
            catch (Exception e)
            {
                logman.OutDebugString(e.Message);
            }
            return true;
        }
        #endregion
    }
}
