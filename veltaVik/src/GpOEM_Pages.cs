using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Windows;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
