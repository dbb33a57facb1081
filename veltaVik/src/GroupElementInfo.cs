/*
 * Represents one group as a bindable UI element. It records the group ID, lists the devices
 * assigned to that group in the current live memory, and shows a count plus placeholder lines for
 * devices the group expects but cannot find. Setters raise PropertyChanged only when the value
 * actually changes. The constructor and CalcMiniEQ reach the running App through
 * Application.Current, so the application and its nucore must already exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace veltaVik
{
	public class GroupElementInfo : GeneralElementInfo
	{
        #region override for property
        public int ID;
        #endregion

        public bool IsEmpty { get; set; }
        public int nDevMissing { get; set; }

        public GroupElementInfo (String _name, int _id)
            : base(_name)
		{
			// Init runs first so that ID is set before UpdateDeviceListString compares each
			// device's group list against it.
			Init(_name, _id);

            UpdateDeviceListString();
        }

        public void Init(string _name, int _id)
		{
			base.Init(_name);
			this.ID = _id;
		}

        private bool bShowdevicelist;
        public bool ShowDeviceList {
            get { return bShowdevicelist; }
            set {
                if ( bShowdevicelist != value ) {
                    bShowdevicelist = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ShowDeviceList"));
                }
            }
        }

        private String devicelist;
        public String DeviceNameList {
            get { return devicelist; }
            set {
                if (devicelist != value) {
                    devicelist = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DeviceNameList"));
                }
            }
        }

        private String missingdevicenamelist;
        public String MissingDeviceNameList {
            get { return missingdevicenamelist; }
            set {
                if (missingdevicenamelist != value) {
                    missingdevicenamelist = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MissingDeviceNameList"));
                }
            }
        }

        /// <summary>
        /// Rebuilds DeviceNameList from scratch, so call it again after group membership or the
        /// live memory changes. Only devices flagged IsReal_or_Virtual are scanned. The break keeps
        /// a device from being listed twice when its group list repeats this ID. For example, if
        /// devices A and B are both in group 3, the result is A and B on separate lines.
        /// </summary>
        public void UpdateDeviceListString() {
            App a = Application.Current as App;
            int livemem = a.nucore.CurrLiveMem;
            String str = String.Empty;
            foreach ( DeviceParams dev in a.nucore.devices_list ) {
                if (dev.IsReal_or_Virtual) {
                    int[] list = dev.GetGroupList(livemem, 0);
                    foreach (int gi in list) {
                        if (gi == this.ID) {
                            if (!String.IsNullOrEmpty(str)) {
                                str += "\n";
                            }
                            str += dev.Name;
                            break;
                        }
                    }
                }
            }

            DeviceNameList = str;
        }

        /// <summary>
        /// When nTot is 0 the warning is cleared, but nDevMissing keeps its previous value. With
        /// nSys 3 and nTot 5, the text is "(3/5)", nDevMissing is 2, and the list has two "device
        /// not found" lines. If nSys exceeds nTot, the count is negative and the list stays empty.
        /// </summary>
        public void SetMissedDevice( int nSys=0, int nTot=0) {
            if ( nTot == 0 ) {         // clear
                this.NumElemString = String.Empty;
                IsStringWarningVisible = false;
                MissingDeviceNameList = String.Empty;
            } else {
                this.NumElemString = "(" + nSys.ToString() + "/" + nTot.ToString() + ")";
                IsStringWarningVisible = true;
                nDevMissing = nTot - nSys;
                String tmp = String.Empty;
                for (int i = 0; i < nDevMissing; i++) {
                    if (i > 0) tmp += "\n";
                    tmp += "device not found";
                }
                MissingDeviceNameList = tmp;
            }
        }

        public override void CalcMiniEQ(int iData, ref DSPComponent.ProcessingChain.OutputCurveDataMan[] allcurve) {
            App a = (Application.Current as App);
            int livemem = a.nucore.CurrLiveMem;

            // The curve is computed by nucore for this group's ID in the current live memory and
            // written into allcurve.
            a.nucore.CalcCurveForDisplayGroup(livemem, null, this.ID, 0, iData, 2, -1, ref allcurve);
        }
    }
}
