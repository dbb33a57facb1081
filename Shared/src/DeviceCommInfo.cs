/*
 * Holds one device's network settings: its address, subnet mask, gateway, MAC, port, DHCP flag and
 * ID. Assigning a new Address array raises PropertyChanged and rebuilds AddressString, the text
 * shown for the device, which raises its own PropertyChanged event. Reset and CopyFrom overwrite
 * the byte arrays in place instead of replacing them.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace Shared
{
    /// <summary>
    /// Contains the information for the communication with the hardware
    /// Supports Ethernet
    /// </summary>
    public class DeviceCommInfo : INotifyPropertyChanged
    {
		#region Delegates
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// With no subscribers the event field is null, and invoking it would throw a
			// NullReferenceException.
			if (PropertyChanged != null)
			{
			    PropertyChanged(this, e);
			}
		}
		#endregion

        //Private parameters
        private CommunicationMode mode;
        public UIntPtr handle;
        private byte[] address;
        private string address_string;

#region Definition
        /// <summary>
        /// ID of the device. All devices get a id-number to identify it.
        /// </summary>
        public Int32 ID;
        public Int32 port;
        public byte[] subnetmask;
        public byte[] gateway;
        public bool bUseDHCP;
        public byte[] macaddress;
        public bool isSWMock;
#endregion

        #region Methods
        void UpdateAdressString()
        {
            if (address == null)
            {
                AddressString = String.Empty;
                return;
            }

            if (address[1] == 0 && address[2] == 0 && address[3] == 0)
            {
                // Virtual devices
                if (address[0] == 0)
                {
                    AddressString = LanguageManager.Instance.GetLabel(LabelID.NETWORK_TYPEVIRTUAL);
                    return;
                }

                // Admin device
                if (address[0] == 3)
                {
                    AddressString = LanguageManager.Instance.GetLabel(LabelID.NETWORK_TYPEADMIN);
                    return;
                }
                // Invalid address
                AddressString = String.Empty;
                return;
            }
            AddressString = address[0].ToString() + "." + address[1].ToString() + "." + address[2].ToString() + "." + address[3].ToString();
        }
#endregion

        #region Properties
        /// <summary>
        /// IP-Address of the hardware node
        /// </summary>
        public byte[] Address
        {
            get
            {
                return address;
            }
            set
            {
                // The comparison is by reference, so editing bytes inside the current array raises
                // no event and leaves AddressString unchanged; only assigning a different array
                // does.
                if (address != value)
                {
                    address = value;
                    // The "Address" event fires before the text is rebuilt, so a listener for
                    // "Address" still reads the previous AddressString.
                    OnPropertyChanged(new PropertyChangedEventArgs("Address"));
                    UpdateAdressString();
                }
            }
        }        
        public string AddressString
        {
            get
            {
                return address_string;
            }
            // Only this class and subclasses can set the text.
            protected set
            {
                if (address_string != value)
                {
                    address_string = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("AddressString"));
                }
            }
        }
        /// <summary>
        /// Communication mode of the device
        /// </summary>
        public CommunicationMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // Unlike Address, a change of Mode raises no PropertyChanged event.
                if (mode != value)
                {
                    mode = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// AddressString stays null here, because UpdateAdressString runs only when Address is
        /// assigned or Reset or CopyFrom runs.
        /// </summary>
        public DeviceCommInfo()
        {
            address = new byte[4];
            subnetmask = new byte[4];
            gateway = new byte[4];
            macaddress = new byte[6];
            ID = -1;
        }

        /// <summary>
        /// Reset to value in default
        /// </summary>
        public void Reset()
        {

            Mode            = CommunicationMode.Virtual;
            handle          = UIntPtr.Zero;
            // The arrays are zeroed in place, so code holding a reference to them sees the zeros,
            // and the Address setter is not called.
            Array.Clear(Address, 0, 4);
            OnPropertyChanged(new PropertyChangedEventArgs("Address"));
            UpdateAdressString();
            Array.Clear(subnetmask, 0, 4);
            Array.Clear(gateway, 0, 4);
            Array.Clear(macaddress, 0, 6);
            port            = 0;
            bUseDHCP        = false;
            isSWMock        = false;          
            ID              = -1;


        }

        /// <summary>
        /// Copy from source
        /// </summary>
        /// <param name="src">Source DeviceCommInfo</param>
        public void CopyFrom(DeviceCommInfo src)
        {
            // Copies only the four byte arrays and ID; mode, port, DHCP flag and handle keep their
            // values. The copy length comes from the destination arrays, so each source array must
            // be at least as long, and a null src throws.
            Array.Copy(src.address, address, address.Length);
            OnPropertyChanged(new PropertyChangedEventArgs("Address"));
            UpdateAdressString();
            Array.Copy(src.subnetmask, subnetmask, subnetmask.Length);
            Array.Copy(src.gateway, gateway, gateway.Length);
            Array.Copy(src.macaddress, macaddress, macaddress.Length);
            ID              = src.ID;
        }
    }
}
