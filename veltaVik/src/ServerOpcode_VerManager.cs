/*
 * Opcode numbers for the version server: check and get-latest codes for the software (standard,
 * distributor and macOS variants) and for the firmware, plus two log-sending codes. Every member
 * has an explicit value, so reordering the members changes no number.
 */
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.IO.Compression;
using System.Security.Cryptography;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace veltaVik {
    public enum ServerOpcode_VerManager : int {
        CheckNewSW = 120,
        CheckNewSW_forDistributor = 121,
        CheckNewSW_macOS = 122,
        CheckNewFW = 13,
        GetLastSW = 510,
        GetLastSW_forDistributor = 511,
        GetLastSW_macOS = 512,
        GetLastFW = 52,
        SendZipLog = 61,
        SendXmlpLog = 62
    }
}
