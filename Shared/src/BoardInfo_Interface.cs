/*
 * Holds five nullable availability flags, one each for RS232, RS485, USB, Ethernet and Bluetooth.
 * The constructor sets all five to null, so a value never assigned stays distinct from true or
 * false. Copy overwrites each flag from another instance.
 */
namespace Shared
{
    /// <summary>
    /// I/L Item
    /// </summary>
    public class BoardInfo_Interface
    {
        /// <summary>RS232C利用可否</summary>
        public bool? bRS232;

        /// <summary>RS485利用可否</summary>
        public bool? bRS485;

        /// <summary>USB利用可否</summary>
        public bool? bUSB;

        /// <summary>Ethernet利用可否</summary>
        public bool? bEthernet;
        
        /// <summary>Bluetooth利用可否</summary>
        public bool? bBluetooth;

        /// <summary>
        /// Constructor
        /// </summary>
        public BoardInfo_Interface()
        {
            bRS232 = null;
            bRS485 = null;
            bUSB = null;
            bEthernet = null;
            bBluetooth = null;
        }

        /// <summary>
        /// Overwrite Field
        /// </summary>
        /// <param name="src">Copy Source</param>
        public void Copy(BoardInfo_Interface src)
        {
            // src must be non-null. Each bool? is a value type, so later changes to src do not
            // reach this instance.
            bRS232 = src.bRS232;
            bRS485 = src.bRS485;
            bUSB = src.bUSB;
            bEthernet = src.bEthernet;
            bBluetooth = src.bBluetooth;
        }
    }
}
