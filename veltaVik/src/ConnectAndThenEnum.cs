/*
 * Four int-backed values; Nothing is 0 and the other three follow as 1, 2 and 3.
 */
using veltaVik.DataManager.StateMachine;
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System.Windows;

namespace veltaVik {
    public enum ConnectAndThenEnum : int {
        Nothing = 0, UpdateFW_Online, UpdateFW_Offline, SendParams
    }
}
