/*
 * Declares SysTypeEnum and ModelLFRange, two small enums with explicit integer values.
 */
using Shared;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Threading;

namespace veltaVik {
    public enum SysTypeEnum { other = 0, MK2_wXLR = 1, T40 = 2 }
    public enum ModelLFRange { spekaer = 0, sub = 1, T40 = 2 }
}
