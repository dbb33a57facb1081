/*
 * Collects hex RGB colour strings named for network device states; as const fields, each value is
 * compiled into the code that reads it.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Shared
{
    public class ThemeDefines
    {
        public const string NETWORK_DEVICEREAL = @"#DCDCDC";
        public const string NETWORK_DEVICEVIRTUAL = @"#EE7730";
        public const string NETWORK_DEVICENOTSYNC = @"#B4B4B4";
        public const string NETWORK_DEVICEINCONSISTENT = @"#8C8C8C";
        public const string NETWORK_DEVICEADMIN = @"#FF0000";
    }
}
