/*
 * The PC's network adapters and the one the discovery and the devices use. The adapter and address
 * named by the settings (Network/Adapter, Network/IPAdapter) are chosen when present, else the first
 * adapter with an address; the choice fills nucore.network_info, which Start hands to the
 * communication layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    /// <summary>
    /// SelectedAdapterIdx and SelectedIPIdx are indices into adapter_list. After UpdateAdapterList
    /// rebuilds that list, they can point at another adapter or out of range until SetNewAdapter is
    /// called.
    /// </summary>
    public class NetworkAdapterManager
    {
        private NUCoreApp nucore;
        /// <summary>
        /// Holds only adapters that passed UpdateAdapterList's filter, and each of them has at
        /// least one IPv4 address, so address_list[0] exists for every entry.
        /// </summary>
        private List<AdapterInfo> adapter_list = new List<AdapterInfo>();

        public int SelectedAdapterIdx { get; private set; }
        public int SelectedIPIdx { get; private set; }

        /// <summary>
        /// The list is built before the selection because SelectFromSettings searches it.
        /// nucore.swsettings and nucore.network_info must therefore already exist when this runs.
        /// </summary>
        public NetworkAdapterManager(NUCoreApp obj)
        {
            nucore = obj;
            UpdateAdapterList();
            SelectFromSettings();
        }

        /// <summary>
        /// Reads the adapters that are up and have an IPv4 address (loopback included).
        /// </summary>
        public void UpdateAdapterList()
        {
            // Cleared first, so a failed enumeration leaves an empty list and every getter returns
            // its empty, zero, false or null result.
            adapter_list.Clear();
            NetworkInterface[] nics;
            try { nics = NetworkInterface.GetAllNetworkInterfaces(); }
            catch (NetworkInformationException) { return; }
            foreach (NetworkInterface nic in nics)
            {
                // Keeps adapters that are up, and loopback adapters even when they are down.
                // bStatus_atStartup records which case applied.
                if (nic.OperationalStatus != OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    continue;
                AdapterInfo info = new AdapterInfo();
                info.description = nic.Description;
                info.bStatus_atStartup = nic.OperationalStatus == OperationalStatus.Up;
                info.type = nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? AdapterInfo.TypeEnum.wireless :
                            nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? AdapterInfo.TypeEnum.ethernet : AdapterInfo.TypeEnum.unknown;
                IPInterfaceProperties prop = nic.GetIPProperties();
                foreach (UnicastIPAddressInformation addr in prop.UnicastAddresses)
                {
                    // IPv6 addresses are dropped. address_list and submask_list grow together, so
                    // index i of one matches index i of the other.
                    if (addr.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    info.address_list.Add(addr.Address.GetAddressBytes());
                    // An address without a mask gets 255.255.255.0.
                    info.submask_list.Add(addr.IPv4Mask != null ? addr.IPv4Mask.GetAddressBytes() : new byte[] { 255, 255, 255, 0 });
                }
                if (info.address_list.Count == 0)
                    continue;
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                // Copies at most 6 MAC bytes. A shorter address leaves the remaining bytes of
                // macaddr untouched.
                Array.Copy(mac, info.macaddr, Math.Min(mac.Length, 6));
                // Only the first IPv4 gateway is kept. Without one, gateway keeps the value
                // AdapterInfo gives it.
                var gw = prop.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
                if (gw != null)
                    info.gateway = gw.Address.GetAddressBytes();
                // On platforms that throw here, dhcp stays unset but the adapter is still added.
                try
                {
                    var dhcp = prop.DhcpServerAddresses.FirstOrDefault(d => d.AddressFamily == AddressFamily.InterNetwork);
                    if (dhcp != null)
                        info.dhcp = dhcp.GetAddressBytes();
                }
                catch (PlatformNotSupportedException) { }
                adapter_list.Add(info);
            }
        }

        public int AdapterListCount { get { return adapter_list.Count; } }

        public bool AdapterHasDHCP(int idx)
        {
            return idx >= 0 && idx < adapter_list.Count && adapter_list[idx].HasServerDHCP;
        }

        public string GetAdapterDescription(int idx)
        {
            return (idx >= 0 && idx < adapter_list.Count) ? adapter_list[idx].description : string.Empty;
        }

        public int GetIPListCount(int idx)
        {
            return (idx >= 0 && idx < adapter_list.Count) ? adapter_list[idx].address_list.Count : 0;
        }

        public byte[] GetIP(int idx, int ip)
        {
            // GetIPListCount returns 0 for a bad adapter index, so this single check rejects both
            // a bad adapter and a bad address index. Callers treat null as "no such selection".
            if (ip < 0 || ip >= GetIPListCount(idx))
                return null;
            return adapter_list[idx].address_list[ip];
        }

        public string GetIPString(int idx, int ip)
        {
            byte[] addr = GetIP(idx, ip);
            return (addr == null) ? string.Empty : string.Join(".", addr);
        }

        /// <summary>
        /// Uses the adapter and address from now on (the settings already hold them).
        /// </summary>
        public void SetNewAdapter(int idx, int ip, bool bDHCP)
        {
            // An invalid pair changes nothing and sends no notification.
            if (GetIP(idx, ip) == null)
                return;
            SelectedAdapterIdx = idx;
            SelectedIPIdx = ip;
            // network_info is filled before NotifyNetworkInfo, so whatever reacts to the
            // notification reads the new values.
            FillNetworkInfo(bDHCP);
            nucore.NotifyNetworkInfo();
        }

        private void SelectFromSettings()
        {
            SelectedAdapterIdx = 0;
            SelectedIPIdx = 0;
            string name = nucore.swsettings.NetAdapter;
            byte[] ip = nucore.swsettings.IPAdapter;
            bool bFound = false;
            // The loop stops at the first adapter whose description matches, so among duplicates
            // the first one wins.
            for (int a = 0; a < adapter_list.Count && !bFound; a++)
            {
                if (adapter_list[a].description != name)
                    continue;
                SelectedAdapterIdx = a;
                // If the saved IP is null or not found on that adapter, SelectedIPIdx stays 0.
                for (int i = 0; i < adapter_list[a].address_list.Count; i++)
                {
                    if (ip != null && adapter_list[a].address_list[i].SequenceEqual(ip))
                    {
                        SelectedIPIdx = i;
                        break;
                    }
                }
                bFound = true;
            }
            if (!bFound)
            {
                // no setting: the first adapter that is not the loopback one
                int first = adapter_list.FindIndex(x => x.address_list[0][0] != 127);
                SelectedAdapterIdx = Math.Max(first, 0);
            }
            // DHCP is used only when the settings ask for it and the chosen adapter reports a DHCP
            // server.
            FillNetworkInfo(nucore.swsettings.AdapterUseDHCP && AdapterHasDHCP(SelectedAdapterIdx));
        }

        private void FillNetworkInfo(bool bDHCP)
        {
            NetworkInfoMan info = nucore.network_info;
            // With an empty list or a bad selection, network_info is left as it was.
            if (GetIP(SelectedAdapterIdx, SelectedIPIdx) == null)
                return;
            AdapterInfo ad = adapter_list[SelectedAdapterIdx];
            // Bytes are copied into network_info's existing arrays rather than replacing them.
            Array.Copy(ad.address_list[SelectedIPIdx], info.IP, 4);
            Array.Copy(ad.submask_list[SelectedIPIdx], info.Submask, 4);
            Array.Copy(ad.gateway, info.Gateway, 4);
            Array.Copy(ad.macaddr, info.MAC, 6);
            info.bUseDHCP = bDHCP;
        }
    }
}
