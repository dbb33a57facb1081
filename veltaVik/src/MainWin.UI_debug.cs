using SciChart.Drawing.Common;
using Shared;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
