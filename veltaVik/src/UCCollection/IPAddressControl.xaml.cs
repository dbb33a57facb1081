/*
 * Shows an IPv4 address as four numeric fields and exposes it as a four-byte array, one byte per
 * field in order.
 */
using System.Windows;
using System.Windows.Controls;

namespace veltaVik.UCCollection
{
    /// <summary>
    /// Interaction logic for IPAddressControl.xaml
    /// </summary>
    public partial class IPAddressControl : UserControl
    {
        public IPAddressControl()
        {
            InitializeComponent();
        }

        public byte[] IP
        {
            get
            {
                byte[] ret = new byte[4];
                // An empty field reads as 0, so a blank control yields 0.0.0.0.
                ret[0] = (byte)(TXT_ip_1.Value != null ? (byte)TXT_ip_1.Value : 0);
                ret[1] = (byte)(TXT_ip_2.Value != null ? (byte)TXT_ip_2.Value : 0);
                ret[2] = (byte)(TXT_ip_3.Value != null ? (byte)TXT_ip_3.Value : 0);
                ret[3] = (byte)(TXT_ip_4.Value != null ? (byte)TXT_ip_4.Value : 0);

                return ret;
            }
            set
            {
                // Reads indexes 0 to 3, so an array shorter than four throws
                // IndexOutOfRangeException.
                TXT_ip_1.Value = value[0];
                TXT_ip_2.Value = value[1];
                TXT_ip_3.Value = value[2];
                TXT_ip_4.Value = value[3];
            }
        }
    }
}
