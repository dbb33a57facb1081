using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace veltaVik {
}
