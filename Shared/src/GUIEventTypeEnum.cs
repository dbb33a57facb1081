/*
 * Gives numeric codes to requests, returns and notifications, grouped by prefix. Only Undefined is
 * fixed, at 0, and each later member counts up by one, so the last one, NTF_DanteActiveState, is
 * 58.
 */
namespace Shared
{
    public enum GUIEventTypeEnum
    {
        Undefined = 0,
        /// <summary>
        /// ThreadDeath is 1. No member below has an explicit value, so inserting or reordering any
        /// member renumbers every member after it.
        /// </summary>
        ThreadDeath,
        Request_StartDiscovery,
        Request_StopDiscovery,
        Request_StartFingerPrint,
        Request_StopFingerPrint,
        Request_StartBroadcasters,
        Request_StopBroadcasters,
        Request_Connect_toIP,
        /// <summary>
        /// Return_Connect_toIP is 9, directly after its request at 8.
        /// </summary>
        Return_Connect_toIP,
        Request_SendMulticastMsg,
        Request_SendMulticastBlockingMsg,
        Return_SendMulticastBlockingMsg,
        Request_SendMsg,
        Return_SendMsg,
        Init_NetworkInfo,
        Create_DeviceCmdManager,
        Delete_DeviceCmdManager,
        Switch_DeviceCmdManager,
        KeepAlive_SetParams,
        KeepAlive_ReturnParams,
        KeepAlive_Pause,
        KeepAlive_Resume,
        Request_DisconnectDevice,
        Request_UpdateFW,
        Return_UpdateFW,
        Request_RestartTCP,

        // diagnostic
        Request_PingIPs_Start,
        Request_PingIPs_Stop,

        // Network Management
        Request_StartNetworkListening,
        Request_StopNetworkListening,

        // Network Security
        Request_StartTCPListening,
        Request_StopTCPListening,
        /// <summary>
        /// Return_StartTCPListening is 33 and comes after the stop request at 32, not directly
        /// after its start request at 31.
        /// </summary>
        Return_StartTCPListening,

        // Dante Audio Subscription
        Request_StartDanteBrowsing,
        Request_StopDanteBrowsing,
        Return_DanteDevList,
        Request_DanteDevInfo,
        Return_DanteDevInfo,
        Request_DanteChannelCommand,
        Request_DanteSubscribe,
        Request_DanteRenameChannel,
        Request_DanteStopUpdate,

        /// <summary>
        /// Request_WaitForActiveState is 43, the last Request_ code, and the NTF_ block follows at
        /// 44.
        /// </summary>
        Request_WaitForActiveState,
        
        
        /// <summary>
        /// NTF_ProcEvent is 44, so the fifteen NTF_ members take the values 44 to 58.
        /// </summary>
        NTF_ProcEvent,
        NTF_Core,
        NTF_DiscoveryIPList,
        NTF_PingIPs,
        NTF_NetworkListening,
        NTF_RcvdMsg,
        NTF_DanteEvent,
        NTF_DanteSubscriptionEnd,
        NTF_AsyncMsg,
        NTF_MulticastAsyncMsg,
        NTF_FingerprinterList,
        NTF_DiscoveryStart,
        NTF_DiscoveryStopped,
        NTF_DanteRenameEnd,
        NTF_DanteActiveState
    };
}
