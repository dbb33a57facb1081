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

			HttpClient client = new HttpClient();
			client.DefaultRequestHeaders.UserAgent.ParseAdd(CreateUserAgent());

			try {
				var fileByteArray = File.ReadAllBytes(filename);
				var multiForm = new MultipartFormDataContent();
				var fileContent = new ByteArrayContent(fileByteArray);
				// The single part is named "POST" and carries the full local path as its file
				// name.
				multiForm.Add(fileContent, "POST", filename);
				var response = await client.PostAsync(url, multiForm);

				ret_str = await response.Content.ReadAsStringAsync();
				// The reply is judged only by the absence of the word "Problems"; the HTTP status
				// code is never examined.
				if (!ret_str.Contains("Problems"))
				{
					retdata.err = ErrorLog.SUCCESS;
				}

				// This log entry is written for every reply that arrives, whether err was cleared
				// or not.
				logman.Log((uint)MsgLogTypes.SERVER_START_SINGLE, (uint)msgtype, (uint)retdata.err, filename);

				if (bSavePDF)
				{
					string filepdf = string.Empty;
					filepdf = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename));
					filepdf += ".pdf";
					// PostAsync buffers the response by default, so the body can be read again as
					// bytes after the string read above.
					var content = await response.Content.ReadAsByteArrayAsync();
					FileStream fileoutput = new FileStream(filepdf, FileMode.Create, FileAccess.Write);
					BinaryWriter writer = new BinaryWriter(fileoutput);
					writer.Write(content);
					writer.Close();
					fileoutput.Close();
				}
			}
			catch { }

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
            logman.Log((uint)MsgLogTypes.GENERAL_MSG, (uint)SWver.Revision, 0, 0, 0, admin.IsLoaded ? 1 : 0, 1, (man != null) ? man.ID_Whole : 0);            
            logman.EnableLog(admin.IsLogEnable);

            try
            {
                string documents_path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                logman.Log(32770u, 0, 0, documents_path);
            }
            catch { }

            try
            {
                string osversion = System.Environment.OSVersion.VersionString;
                logman.Log((uint)MsgLogTypes.GENERAL_REMINDER, 0, 0, osversion);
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
            nucom.CoreEvent += OnCoreEvent;
            nucom.Start();

            NetworkInfoMessage netmsg = new NetworkInfoMessage(network_info);
            nucom.Post(netmsg);

            BroadcastParamMsgMan bd_msg = new BroadcastParamMsgMan();
            nucom.Post(bd_msg);

			CheckServerConnectionAsync();
		}

        /// <summary>
        /// Devices are disposed even when nucom is null. The handler is detached only after nucom
        /// has stopped.
        /// </summary>
        internal void Stop()
        {
            foreach(DeviceParams param in devices_list)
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
            
            nucom.Post(msg);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// In offline mode nothing is posted and INVALID_CONFIG is returned. Otherwise the request
        /// is wrapped with current live-memory and channel context and posted as a waiting request.
        /// An lv of -1 targets the current live memory. The reply buffer is allocated at len_rcvd
        /// bytes.
        /// </summary>
        public ErrorLog EnqueueMsg(DeviceParams dev, uint sm_ref, PayloadVerMan payload_ver, byte[] msg, int len_send, int len_rcvd, int addr, AsyncModeMan async, int pg = -1, int lv = -1, DevicePauseStreaming pauseStreaming = DevicePauseStreaming.Nope, uint timeout = 5000)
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
            sndmsg.timeout = timeout;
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
    }
}
