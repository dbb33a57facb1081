/*
 * Wraps one DeviceParams as an object that raises PropertyChanged, so display code can follow it.
 * The constructor copies the device's identity fields, derives the serial text, sets the starting
 * check_upd status and formats the firmware version and type. Callers then pass StatusStringEnum
 * values to UpdateStringStatus, which stores the value in Status and sets the localized
 * StatusString and the numeric LedStatus together. UpdateStringStatus_ifNeedFix can replace that
 * pair with a hardware-fix message without touching Status, so a later call with false restores
 * the display from the stored state.
 */
using System.ComponentModel;
using System.Windows;
using Shared;
using CommonDefLibrary;

namespace veltaVik
{
    public class UpdFwElemInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// UpdateStringStatus maps each value to one label and one LedStatus; its default branch is
        /// reached only for a value outside these six.
        /// </summary>
        public enum StatusStringEnum { check_upd, upd_available, updating, updated, error, incomplete };


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; the setters below call it only after
        /// the stored value really changes, so assigning an equal value sends no event.
        /// </summary>
        public void OnPropertyChanged( PropertyChangedEventArgs e )
        {
            if( PropertyChanged != null )
                PropertyChanged( this, e );
        }
        #endregion//INotifyPropertyChanged Members
        
        string fwver;
        string fwtype;
        string name;
        string model;
        string status_string;
        int ledstatus;

        public int ID { get; set; }
        
        public string Address { get; set; }
        public string SN_String { get; set; }
        /// <summary>
        /// Backing value for SN; its setter also rebuilds SN_String, which keeps the two in step.
        /// </summary>
        ulong sn = 0;

        public StatusStringEnum Status = StatusStringEnum.check_upd;

        public DeviceParams device = null;

        public WaitingParams waitbar { get; protected set; }

        public string Name { get { return name; } set { if( name != value ) { name = value; OnPropertyChanged( new PropertyChangedEventArgs( "Name" ) ); } } }
        public string ModelString { get { return model; } set { if( model != value ) { model = value; OnPropertyChanged( new PropertyChangedEventArgs( "ModelString" ) ); } } }
        public string StatusString { get { return status_string; } set { if( status_string != value ) { status_string = value;   OnPropertyChanged( new PropertyChangedEventArgs( "StatusString" ) ); } } }
        public string FWVerString { get { return fwver; } set { if( fwver != value ) { fwver = value; OnPropertyChanged( new PropertyChangedEventArgs( "FWVerString" ) ); } } }
        public string FWTypeString { get { return fwtype; } set { if( fwtype != value ) { fwtype = value; OnPropertyChanged( new PropertyChangedEventArgs( "FWTypeString" ) ); } } }
        /// <summary>
        /// The setter rebuilds SN_String through Utility.CreateSNString on every assignment, even
        /// when the number is the same.
        /// </summary>
        public ulong SN
        {
            get { return sn; }
            set
            {
                sn = value;

                string SNstring = string.Empty;
                Utility.CreateSNString( sn, ref SNstring, false );
                SN_String = SNstring;
            }
        }
        public int LedStatus
        {
            get { return ledstatus; }
            set { if( ledstatus != value ) { ledstatus = value; OnPropertyChanged( new PropertyChangedEventArgs( "LedStatus" ) ); } }
        }
        /// <summary>
        /// Reads dev.devinfo with its comm_info, boardInfo and fwInfo directly, so all of them must
        /// be present. Name and ModelString both take dev.Name, and the starting check_upd status
        /// gives LedStatus 0.
        /// </summary>
        public UpdFwElemInfo( DeviceParams dev )
        {
            device = dev;

            this.ID = dev.IDaddr;
            this.Name = dev.Name;

            this.ModelString = dev.Name;
            this.Address = dev.devinfo.comm_info.AddressString;
            this.SN = dev.devinfo.boardInfo.SN;

            string SNstring = string.Empty;
            Utility.CreateSNString( this.SN, ref SNstring, false );
            this.SN_String = SNstring;

            this.waitbar = new WaitingParams();
            this.UpdateStringStatus( StatusStringEnum.check_upd );


            fwver = string.Empty;
            fwtype = string.Empty;
            this.SetFWInfo( dev.devinfo.fwInfo );
        }
        /// <summary>
        /// With true, shows the hardware-fix label and sets LedStatus to 1 but leaves Status as it
        /// was. With false, it reapplies the stored Status through UpdateStringStatus.
        /// </summary>
        public void UpdateStringStatus_ifNeedFix(bool bNeedHWFix)
        {
            // Application.Current must be the App instance, because app is used without a null
            // check.
            App app = Application.Current as App;
            if (bNeedHWFix == true)
            {
                LedStatus = 1;
                StatusString = app.nucore.lang.GetLabel(LabelID.FWNEEDHWFIX);
            }
            else
                UpdateStringStatus(Status);
        }

        /// <summary>
        /// Records st in Status before it sets the text. LED mapping: check_upd gives 0,
        /// upd_available and updating give 1, updated gives 2, and incomplete and error give 3.
        /// </summary>
        public void UpdateStringStatus( StatusStringEnum st )
        {
            App app = Application.Current as App;

            this.Status = st;
            switch(st)
            {
                case StatusStringEnum.check_upd:
                    this.StatusString = app.nucore.lang.GetLabel( LabelID.FWUPDATESTR_CHECK_UPD );
                    LedStatus = 0;
                    break;
                case StatusStringEnum.upd_available:
                    this.StatusString = app.nucore.lang.GetLabel( LabelID.FWUPDATESTR_UPDATE_AVAILABLE );
                    LedStatus = 1;
                    break;
                case StatusStringEnum.updating:
                    this.StatusString = app.nucore.lang.GetLabel( LabelID.FWUPDATESTR_UPDATING );
                    LedStatus = 1;
                    break;
                case StatusStringEnum.updated:
                    this.StatusString = app.nucore.lang.GetLabel( LabelID.FWUPDATESTR_UPDATED );
                    LedStatus = 2;
                    break;
                case StatusStringEnum.incomplete:                    
                    this.StatusString = app.nucore.lang.GetLabel( LabelID.FWUPDATESTR_INCOMPLETE );
                    LedStatus = 3;
                    break;
                case StatusStringEnum.error:
                    this.StatusString = app.nucore.lang.GetLabel( LabelID.FWUPDATESTR_ERROR );
                    LedStatus = 3;
                    break;
                default:
                    this.StatusString = "";
                    LedStatus = 0;
                    break;
            }
        }
        public void SetFWInfo(FirmwareInfo info)
        {
            if (info.type == FWType.Unknown)
            {
                FWVerString = LanguageManager.Instance.GetLabel(LabelID.NOT_AVAILABLE);
            }
            else
                FWVerString = info.version.Major.ToString() + "." + info.version.Minor.ToString()+"."+ info.version.Build.ToString() + "." + info.version.Revision.ToString();

            string fwtype = string.Empty;

            // BOOT and COMLIB get their own labels, and every other non-UNKNOWN type falls to the
            // application label.
            switch(info.type)
            {
                case FWType.Unknown: fwtype = LanguageManager.Instance.GetLabel(LabelID.NOT_AVAILABLE); break;
                case FWType.Bootloader: fwtype = LanguageManager.Instance.GetLabel(LabelID.BOOTLOADER); break;
                case FWType.COMLIB: fwtype = LanguageManager.Instance.GetLabel(LabelID.COMLIB); break;
                default: fwtype = LanguageManager.Instance.GetLabel(LabelID.APPLICATION); break;
            }

            FWTypeString = fwtype;
        }
    }       
}
