/*
 * Item shown for one device in the device list, bound through property-change notifications.
 * SetDevice copies the device's name, address ID, serial number, address, speaker type and
 * firmware info into bindable properties. DeviceStateIconManager turns the device's state flags
 * into a numeric StateIcon. The StateIcon setter maps that code to a help text in InfoState.
 * IsNotFound and IsFWOutdate both trigger the icon recalculation, and IsSelectable is derived from
 * the same three values.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Telerik.Windows.Controls;

using Shared;

namespace veltaVik
{
	public class DeviceElemInfo : GeneralElementInfo
	{
        #region override for property

        public int ID { get; set; }
        public string Address { get; set; }
        public string SN_String { get; set; }
        /// <summary>
        /// Created once in the constructor; only derived classes can replace it.
        /// </summary>
        public WaitingParams waitbar { get; protected set; }
        public RadComboBox SpkCombo { get; set; }
        #endregion

        /// <summary>
        /// The wrapped device. SetDevice replaces it and re-reads every mirrored value from it.
        /// </summary>
        public DeviceParams device;
        public int missing_grID;
        /// <summary>
        /// Cached copy of device.SpeakerIDType, refreshed only by UpdateSpkID.
        /// </summary>
        private ZoneSideType spkID;
        /// <summary>
        /// Speaker types offered in the combo box. SpkCmbIdx is a position in this array, and a
        /// position equal to its Length means "not in the list".
        /// </summary>
        public ZoneSideType[] list_alltype;
        private bool bAsteriskPos;
        private string model;
        private string spklabel;
        private string status_string;

        #region additional methods

        /// <summary>
        /// The field resets and the speaker type list must come before SetDevice, because SetDevice
        /// calls UpdateSpkID, which searches list_alltype and sets SpkCmbIdx.
        /// </summary>
        public DeviceElemInfo (DeviceParams dev)
            : base (dev.Name)
		{
            // Always 3 ways(4 included null)
            Shared.Utility.CreateZoneSideTypeList(ref this.list_alltype, ExtenedSideList.simple, false);

            missing_grID = 0;
            sn = 0;
            spkID = ZoneSideType.Unknown;
            spkdescription = string.Empty;
            spkcmbidx = -1;
            bAsteriskPos = true;
            SpkCombo = null;

            this.SetDevice(dev);

            // Sets SN again from dev.SN, which is the same board serial SetDevice used, and forces
            // StateIcon to 2 after base.Init.
            this.Init(dev.Name, dev.SN);

            String SNStr = String.Empty;
            Shared.Utility.CreateSNString(this.SN, ref SNStr);
            SN_String = SNStr;

            waitbar = new WaitingParams();
            // These two resets clear the strings SetDevice has just filled through SetFWInfo.
            fwver = string.Empty;
            fwtype = string.Empty;
            // Needed after the resets above: it fills FWVerString and FWTypeString again, and sets
            // StateIcon to 5 for an unknown firmware type.
            this.SetFWInfo(dev.devinfo.fwInfo);
		}

        public void SetDevice(DeviceParams dev) {
            device = dev;

            this.Description = dev.Name;
            this.ID = dev.IDaddr;
            this.SN = dev.devinfo.boardInfo.SN;
            this.ModelString = dev.Name;
            this.Address = dev.devinfo.comm_info.AddressString;
            
            // speaker set
            UpdateSpkID();
            
            // FW info
            this.SetFWInfo(dev.devinfo.fwInfo);
        }

		#region Speaker install type setting
        /// <summary>
        /// Writes the type into module_input[0][0] (live memory 0, module 0), refreshes the cached
        /// labels and combo index, then sends a command to the device by its serial number through
        /// nucore.
        /// </summary>
        public void SetSpeakerType(ZoneSideType type) {
            App a = Application.Current as App;

            // set local input
            device.module_input[0][0].zone_type = type;
            UpdateSpkID();

            // send DSP
            a.nucore.DSPSendCommand(device.SN, false, 0xFF08, 0, 0, 0, 0, null);
        }
        /// <summary>
        /// Derives the description, the short label and the combo index from the device's speaker
        /// type. If the type is not in list_alltype, the index becomes list_alltype.Length; with 4
        /// entries a missing type gives 4.
        /// </summary>
        private void UpdateSpkID() {
            this.spkID = device.SpeakerIDType;
            this.SpkDescription = Shared.Utility.GetZoneSideTypeLabel(spkID, ExtenedSideList.simple);
            this.SpkLabel = Shared.Utility.GetZoneSideTypeLabelShort(spkID, ExtenedSideList.simple);

            bool bFind = false;
            for (int i = 0; i < list_alltype.Length; i++) {
                if (list_alltype[i] == spkID) {
                    bFind = true;
                    this.SpkCmbIdx = i;
                    break;
                }
            }
            if (bFind == false) {
                this.SpkCmbIdx = list_alltype.Length;
            }
        }
        #endregion

        /// <summary>
        /// Called by the constructor after SetDevice; it overwrites StateIcon with 2 whatever
        /// SetDevice left.
        /// </summary>
        public void Init(string _name, ulong _sn) {
            base.Init(_name);

            this.SN = _sn;
            this.StateIcon = 2;
        }

        private ulong sn;
        /// <summary>
        /// The setter keeps SN_String in step with the number through
        /// Shared.Utility.CreateSNString.
        /// </summary>
        public ulong SN { 
            get { 
                return sn; 
            } 
            set { 
                sn = value;
                String SNStr = String.Empty;
                Shared.Utility.CreateSNString(sn, ref SNStr);
                this.SN_String = SNStr;
            } 
        }

        private String spkdescription;
        public String SpkDescription {
            get { return spkdescription; }
            set {
                if (spkdescription != value) {
                    spkdescription = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SpkDescription"));
                }
            }
        }

        /// <summary>
        /// Unlike the other bound properties, this setter raises PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        public bool AsteriskPos {
            get { return bAsteriskPos; }
            set {
                bAsteriskPos = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AsteriskPos"));
            }
        }

        public String SpkLabel {
            get { return spklabel; }
            set {
                if (spklabel != value) {
                    spklabel = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SpkLabel"));
                }
            }
        }

        private int spkcmbidx = -1;
        public int SpkCmbIdx {
            get { return spkcmbidx; }
            set {
                if (spkcmbidx != value) {
                    spkcmbidx = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SpkCmbIdx"));
                }
            }
        }

        private bool isNotFound;
        /// <summary>
        /// Raises no PropertyChanged of its own. A change only recomputes StateIcon, which notifies
        /// in turn.
        /// </summary>
        public bool IsNotFound {
            get { return isNotFound; }
            set {
                if (isNotFound != value) {
                    isNotFound = value;
                    DeviceStateIconManager();
                }
            }
        }
        private bool isFWOutdate;
        public bool IsFWOutdate {
            get { return isFWOutdate; }
            set {
                if (isFWOutdate != value) {
                    isFWOutdate = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsFWOutdate"));
                    DeviceStateIconManager();
                }
            }
        }

        private int dev_state;        // icon in dev_listview
        /// <summary>
        /// Only a real change of code notifies and resets InfoState. Codes 3, 4 and 8 show the
        /// offline help, 6 standby, 7 connection lost and 10 outdated firmware; any other code
        /// clears the help text.
        /// </summary>
        public int StateIcon {
            get { return dev_state; }
            set {
                if (dev_state != value) {
                    dev_state = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StateIcon"));

                    App a = Application.Current as App;
                    if ( dev_state == 8) {
                        this.InfoState = a.nucore.lang.GetHelp(MsgHelpID.NETWORK_OFFLINE);
                    } else if (dev_state == 3) {
                        this.InfoState = a.nucore.lang.GetHelp(MsgHelpID.NETWORK_OFFLINE);

                    } else if (dev_state == 6) {
                        this.InfoState = a.nucore.lang.GetHelp(MsgHelpID.NETWORK_INCONSISTENT_STANDBY);

                    } else if (dev_state == 7) {
                        this.InfoState = a.nucore.lang.GetHelp(MsgHelpID.NETWORK_INCONSISTENT_CONNECTIONLOST);

                    } else if (dev_state == 10) {
                        this.InfoState = a.nucore.lang.GetHelp(MsgHelpID.NETWORK_INCONSISTENT_FWVEROUTDATE);

                    } else if (dev_state == 4) {
                        this.InfoState = a.nucore.lang.GetHelp(MsgHelpID.NETWORK_OFFLINE);

                    } else {
                        this.InfoState = string.Empty;
                    }

                }
            }
        }

        /// <summary>
        /// Looks the device up again by serial number rather than using the device field, and
        /// returns -1 when nucore no longer knows it.
        /// </summary>
        public int GetDefaultGroupIdx() {
            DeviceParams dev = (Application.Current as App).nucore.GetDeviceFromSN(this.SN);
            if (dev != null) {
                return dev.GetSOLNEREXDefaultGroupIdx();
            }
            return -1;
        }
        
        /// <summary>
        /// Not-found and outdated firmware block selection first. Otherwise only icon 2, or icon 8
        /// (virtual), allows it.
        /// </summary>
        public bool IsSelectable {
            get {
                if (this.IsNotFound == true) return false;

                if (this.IsFWOutdate == true) return false;

                if ( this.StateIcon != 2
                    && this.StateIcon != 8  // can be offline
                    ) return false;

                return true;
            }
        }

        #region LED status monitor variables
		private int ledstatus;
        public int LedStatus
        {
            get { return ledstatus; }
            set
            {
                if (ledstatus != value)
                {
                    ledstatus = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("LedStatus"));
                }
            }
        }

		#endregion


        private string fwver;
        private string fwtype;

        /// <summary>
        /// For an unknown firmware type the version text becomes the unknown label and the icon is
        /// forced to 5. Otherwise the version is shown as Major.Minor.Build.Revision, for example
        /// 1.2.3.4.
        /// </summary>
        public void SetFWInfo(FirmwareInfo info) {
            if (info.type == CommonDefLibrary.FWType.Unknown ) {
                FWVerString = Shared.LanguageManager.Instance.GetLabel(Shared.LabelID.UNKNOWN_TYPE);
                StateIcon = 5;
            } else {
                FWVerString = info.version.Major.ToString() + "." + info.version.Minor.ToString() + "."
                                + info.version.Build.ToString() + "." + info.version.Revision.ToString();
            }

            string type = string.Empty;

            // Any type other than Unknown, NOS or AT1798 is labelled as missing firmware.
            switch (info.type) {
                case CommonDefLibrary.FWType.Unknown:
                    type = Shared.LanguageManager.Instance.GetLabel(Shared.LabelID.UNKNOWN_TYPE);
                    break;
                case CommonDefLibrary.FWType.NOS:
                    type = Shared.LanguageManager.Instance.GetLabel(Shared.LabelID.NORMAL_FW);
                    break;
                case CommonDefLibrary.FWType.AT1798:
                    type = Shared.LanguageManager.Instance.GetLabel(Shared.LabelID.PASSIVE_FW);
                    break;
                default:
                    type = Shared.LanguageManager.Instance.GetLabel(Shared.LabelID.MISSING_FW);
                    break;
            }

            this.FWTypeString = type;
        }

        /// <summary>
        /// Uses the current live memory and the device's default group. When GetDefaultGroupIdx
        /// returns -1 the curves in allcurve are left as they were.
        /// </summary>
        public override void CalcMiniEQ(int iData, ref DSPComponent.ProcessingChain.OutputCurveDataMan[] allcurve) {
            App a = (Application.Current as App);
            int livemem = a.nucore.CurrLiveMem;

            int GroupIDX = GetDefaultGroupIdx();
            if (GroupIDX >= 0) {
                a.nucore.CalcCurveForDisplayGroup(livemem, null, GroupIDX, 0, iData, 2, -1, ref allcurve);
            }
        }

        public string ModelString {
            get { return model; }
            set {
                if (model != value) {
                    model = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ModelString"));
                }
            }
        }

        public string StatusString {
            get { return status_string; }
            set {
                if (status_string != value) {
                    status_string = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StatusString"));
                }
            }
        }

        public string FWVerString {
            get { return fwver; }
            set {
                if (fwver != value) {
                    fwver = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("FWVerString"));
                }
            }
        }

        public string FWTypeString {
            get { return fwtype; }
            set {
                if (fwtype != value) {
                    fwtype = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("FWTypeString"));
                }
            }
        }

        /// <summary>
        /// The first matching state wins, in this order: virtual 8, standby 6, not found 3,
        /// outdated firmware 10, connection lost 7, any other inconsistent state 4, offline 1 (or 2
        /// when nucore runs an offline system), online 2. Each of the first six branches also
        /// clears IsSelected; the last two leave it as it is.
        /// </summary>
        public void DeviceStateIconManager() {
            if (device.IsVirtual) {
                IsVirtual = true;
                IsSelected = false;
                StateIcon = 8;
            } else if (device.IsInStandBy) {
                IsSelected = false;
                StateIcon = 6;
            } else if (IsNotFound) {
                IsSelected = false;
                StateIcon = 3;
            } else if (IsFWOutdate) {
                IsSelected = false;
                StateIcon = 10;
            } else if (device.IsConnectionLost) {
                IsSelected = false;
                StateIcon = 7;
            } else if (device.Inconsistent != default(InconsistentState)) {
                IsSelected = false;
                StateIcon = 4;
            } else if (!device.IsOnline) {
                if ((Application.Current as App).nucore.OfflineSystem) {
                    StateIcon = 2;
                } else {
                    StateIcon = 1;
                }
            } else {
                StateIcon = 2;
            }
        }

        #endregion
    }

}
