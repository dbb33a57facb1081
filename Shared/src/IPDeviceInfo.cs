using CommonDefLibrary;

namespace Shared
{
    /// <summary>
    /// Information of a device which we can control through UDP command
    /// </summary>
    public class IPDeviceInfo
    {
        /// <summary>
        /// Raw buffer of IP address
        /// </summary>
        public byte[] address;
        /// <summary>
        /// IP port
        /// </summary>
        public uint port;
        /// <summary>
        /// Serial number
        /// </summary>
        public ulong SN;
        /// <summary>
        /// Is device busy?
        /// </summary>
        public bool bBusy;
        /// <summary>
        /// Firmware revision
        /// </summary>
        public int fw_rev;
        /// <summary>
        /// Firmware type
        /// </summary>
        public FWType fw_type;
        /// <summary>
        /// Multiple firmware ability
        /// </summary>
        public int multifw;
        /// <summary>
        /// ID of mafacturer
        /// </summary>
        public int man_id;

        /// <summary>
        /// Constructor
        /// </summary>
        public IPDeviceInfo()
        {
            address = new byte[4];
            port = 0;
            SN = 0;
            bBusy = false;
            fw_rev = 0;
            fw_type = FWType.NOTDEF;
            multifw = 0;
            man_id = 0;
        }
    }
}
