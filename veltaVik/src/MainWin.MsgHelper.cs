/*
 * Declares two enums: what to continue with after a check, and the steps of a device restore.
 */
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Media;
using System.Windows;
using Telerik.Windows.Controls;

namespace veltaVik {
    public enum ContinueAfterCheckEnum { Nothing = 0, UpdFW_fromNetwork, UpdFW_fromFile }

    public enum RestoreDeviceState { donwload_conf0 = 0, factory, reconnect, import_conf0, finalize, resync, done }
}
