/*
 * Represents one managed device for the UI: its name, communication, security, firmware and board
 * data, presets, live and audio settings, workspace position and edit flags. Callers do not set
 * the visual theme (StateIcon, StateColor, ManufacturerIcon) directly. GetDeviceStateTheme derives
 * it from Gender, Inconsistent, IsSync and the board's manufacturer id, and runs again whenever
 * one of those three properties changes. The theme properties raise PropertyChanged only on real
 * changes, so bindings update only when the result differs.
 */
using System.ComponentModel;
using CommonDefLibrary;

namespace Shared
{
    public class DeviceInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor. The protected setters let only this class and its
        /// subclasses replace these instances.
        /// </summary>
        public DeviceCommInfo comm_info { get; protected set; }
		public SecurityInfo security { get; protected set; }

        private DeviceGender gender;
        private bool bSynch;
        private InconsistentState inconsistent;

        public RealTimeInfoMan state;
        public FirmwareInfo fwInfo;
        public BoardInfo boardInfo;
        public DaughterBoardInfo daughterInfo;
        public bool bBoardInfoDone;
        private string name;			//name of device

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public string Name
        {
            get { return name; }
            set { if (name != value) { name = value; OnPropertyChanged(new PropertyChangedEventArgs("Name")); } }
        }
        
        /// <summary>
        /// Unlike live_info, the constructor leaves this null until a caller assigns it.
        /// </summary>
        public PresetInfo[] preset_info;				//array of the presets' info
        public LiveInfo[] live_info;                     //array of the live info

        public float master_gain;
        public bool master_mute;                     //master mute

        public AudioDataSettings audio_settings; // general audio parameter relative to the device formulae of the standard, audio info

        // !!! attenzione che e double
        public double workspace_posx;
        public double workspace_posy;

        public int man_prodID;

        private bool bEditingName;
        public bool EditingName_Event
        {
            get { return bEditingName; ; }
            set { if (bEditingName != value) { bEditingName = value; OnPropertyChanged(new PropertyChangedEventArgs("EditingName_Event")); } }
        }

        private bool bEditingIP;
        public bool EditingIP_Event
        {
            get { return bEditingIP; ; }
            set { if (bEditingIP != value) { bEditingIP = value; OnPropertyChanged(new PropertyChangedEventArgs("EditingIP_Event")); } }
        }

		public bool bWaitFirstSync;
		public bool bFirstChangeLive;
        public bool bFinalized;
        public ReconnectionFlag rcxn_flag;
        public AsyncFlagMan async;
        public ulong[] lic_array;

        private DeviceStateIcon stateicon;
        private string statecolor;
        private int manufacturericon;
        private bool isExtConnected;

		public DeviceInfo()
        {
            bEditingIP = false;
            bEditingName = false;

            state = new RealTimeInfoMan();
            comm_info = new DeviceCommInfo();
            fwInfo = new FirmwareInfo();
            boardInfo = new BoardInfo();
            daughterInfo = new DaughterBoardInfo();
            bBoardInfoDone = false;
            rcxn_flag = new ReconnectionFlag();
            async = new AsyncFlagMan();
            security = new SecurityInfo();
            audio_settings = new AudioDataSettings();

            // Must run after boardInfo is created, because GetDeviceStateTheme reads
            // boardInfo.manufacturer_id. It works from the default gender, inconsistent state and
            // bSynch values of the new object.
            GetDeviceStateTheme();
            lic_array = new ulong[13];
            
            name = string.Empty;
            man_prodID = -1;
            
            // There are always six live entries, each created here so callers can index them
            // without null checks.
            live_info = new LiveInfo[6];
            for (int i = 0; i < 6; i++)
                live_info[i] = new LiveInfo();
		}

		public DeviceStateIcon StateIcon {
			get {
                return stateicon;
			}
			set {
				if (stateicon != value) {
                    stateicon = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StateIcon")); 
				}
			}
		}

		public int ManufacturerIcon
		{
			get { return manufacturericon; }
			set { if (manufacturericon != value) {
				    manufacturericon = value;
					OnPropertyChanged(new PropertyChangedEventArgs("ManufacturerIcon")); } }
		}

		public bool IsExtConnected
		{
			get { return isExtConnected; }
			set { if (isExtConnected != value) {
				    isExtConnected = value;
					OnPropertyChanged(new PropertyChangedEventArgs("IsExtConnected")); } }
		}
		public string StateColor {
			get {
				return statecolor;
			}
			set {
				if (statecolor != value)
				{
					statecolor = value; 
					OnPropertyChanged(new PropertyChangedEventArgs("StateColor")); 
				}
			}
		}

		// indica se il device e' virtuale o fisico
        public DeviceGender Gender {
			get { return gender; }
				// Raises no notification of its own. The change reaches bindings through
				// StateIcon, StateColor and ManufacturerIcon, which the theme recomputation sets.
				set {
					if (gender != value)
					{
						gender = value;
						GetDeviceStateTheme();
					}
				}
        }

		public InconsistentState Inconsistent {
			get { return inconsistent; }
				set {
					if (inconsistent != value)
					{
						inconsistent = value;
						GetDeviceStateTheme();
					}
				}
        }

		public bool IsSync {
			get { return bSynch; }
				set {
					if (bSynch != value)
					{
						bSynch = value;
						GetDeviceStateTheme();
					}
				}
        }

        /// <summary>
        /// Wraps workspace_posx for binding. Writing the public field directly skips the
        /// notification.
        /// </summary>
        public double PositionLeft
        {
            get { return workspace_posx; }
            set { if (workspace_posx != value) { workspace_posx = value; OnPropertyChanged(new PropertyChangedEventArgs("PositionLeft")); } }
        }

        public double PositionTop
        {
            get { return workspace_posy; }
            set { if (workspace_posy != value) { workspace_posy = value; OnPropertyChanged(new PropertyChangedEventArgs("PositionTop")); } }
        }

        /// <summary>
        /// Copies what the board itself is from src: gender, state and sync flag, firmware and
        /// board info, connection, lock and password state, licence words. A real device that
        /// loads a configuration (device file, NUCoreApp.CopyDevice) keeps them through the load.
        /// </summary>
        public void CopyIdentityFrom(DeviceInfo src)
        {
            Gender = src.Gender;
            Inconsistent = src.Inconsistent;
            IsSync = src.IsSync;
            fwInfo.Copy(src.fwInfo);
            boardInfo.Copy(src.boardInfo);
            comm_info.CopyFrom(src.comm_info);
            comm_info.Mode = src.comm_info.Mode;
            comm_info.handle = src.comm_info.handle;
            comm_info.bUseDHCP = src.comm_info.bUseDHCP;
            security.Password = (char[])src.security.Password.Clone();
            security.IsLocked = src.security.IsLocked;
            security.LCDpswd = src.security.LCDpswd;
            security.lock_functions_pswdlvl.CopyFrom(src.security.lock_functions_pswdlvl);
            security.lock_functions_manlvl.CopyFrom(src.security.lock_functions_manlvl);
            System.Array.Copy(src.lic_array, lic_array, lic_array.Length);
        }
		
		/// <summary>
		/// Chooses the icon and colour in order of precedence: the Inconsistent gender first, then
		/// virtual, admin and demo, and only after those the sync flag. For example, Gender
		/// Inconsistent with Inconsistent set to Protection gives the StandBy icon, with the same
		/// colour as every other inconsistent state.
		/// </summary>
		private void GetDeviceStateTheme() {

			DeviceStateIcon icon = DeviceStateIcon.Empty;
			string color = string.Empty;
			int model_id = boardInfo.manufacturer_id;

			if (gender == DeviceGender.Inconsistent) {
				if (inconsistent == InconsistentState.ConnectionLost) {
					icon = DeviceStateIcon.ConnectionLost;
				}
				else if (inconsistent == InconsistentState.RescueMode) {
                    icon = DeviceStateIcon.RescueMode;
                } 
                else if (inconsistent == InconsistentState.StandBy || inconsistent == InconsistentState.Protection) {
                    icon = DeviceStateIcon.StandBy;
                } 
                else if (inconsistent == InconsistentState.FastDiscovery) {
                    icon = DeviceStateIcon.FastDiscovery;
                } 
                else {
					icon = DeviceStateIcon.Inconsistent;
				}
				color = "#8C8C8C";
			}
			else if (gender == DeviceGender.Virtual) {
				icon = DeviceStateIcon.Virtual;
				color = "#EE7730";
			}
			else if (gender == DeviceGender.AdminDevice) {
				icon = DeviceStateIcon.AdminDev;
                color = "#FF0000";
			}
			else if (gender == DeviceGender.DemoDev && (model_id != MANID.TALROTOR || AdminSettingsManager.Instance.IsLoaded == false)) {
				icon = DeviceStateIcon.DemoDev;
				color = "#DCDCDC";
			} else {
                if (bSynch) {
                    icon = DeviceStateIcon.Sync;
                    color = "#DCDCDC";
                }
                else {
                    icon = DeviceStateIcon.NotSync;
                    color = "#B4B4B4";
                }
			}

			// Assigned through the properties so that PropertyChanged fires only for values that
			// differ from the current ones.
			StateIcon = icon;
			StateColor = color;

			int iconlogoid = 0;

			// The loop scans the whole list without stopping, so the last manufacturer whose
			// ID_Whole matches wins. With no match the icon id stays 0.
			foreach (Manufacturer man in ManufacturerList.Instance.list) {
				if (man.ID_Whole == model_id)
					iconlogoid = man.IconLogoID;
			}

			ManufacturerIcon = iconlogoid;
		}
    }
}
