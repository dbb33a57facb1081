/*
 * Keeps the list of zone parameters for one device, writes it to and reads it from a binary
 * stream, and creates new zones. A new zone can optionally be pushed to the hardware through
 * nucore's message queue. The list is exposed through ZonesList and is modified in place by
 * InitParams, LoadFromFile and CreateNewZone.
 */
using System.Collections.Generic;
using System.IO;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public class ZonesManager
    {
        private List<Shared.ZoneParams> zones_list;

        private NUCoreApp nucore;
        private DeviceParams device;
        public ZonesManager(NUCoreApp _nucore, DeviceParams _device) {
            zones_list = new List<Shared.ZoneParams>();
            nucore = _nucore;
            device = _device;
        }
        public List<Shared.ZoneParams> ZonesList { get { return zones_list; } }

        public void InitParams() {
            zones_list.Clear();
        }

        public void SaveInFile(BinaryWriter bw, int manid ) {
            // The format is an Int32 count followed by each zone's own record; LoadFromFile reads
            // them back in the same order.
            bw.Write(zones_list.Count);
            foreach (Shared.ZoneParams zone in zones_list)
                zone.SaveInFile(bw, manid);
        }
        public void LoadFromFile(BinaryReader br, int rev, int manid) {
            // For revisions older than MATRIX_MOD, nothing is read from the stream and the list is
            // just emptied.
            if (rev < CommonDefLibrary.RevChange.MATRIX_MOD) {
                InitParams();
                return;
            }

            int n = br.ReadInt32();
            zones_list.Clear();
            for (int i = 0; i < n; i++) {
                // Index i is passed to the constructor, and zone.LoadFromFile then fills in the
                // rest from the stream.
                Shared.ZoneParams zone = new Shared.ZoneParams(0, i, 0);
                zone.LoadFromFile(br, rev, manid);
                zones_list.Add(zone);
            }
        }
        public bool ExistZone(uint id) {
            return zones_list.Exists(z => z.ID == id);
        }

        public Shared.ZoneParams CreateNewZone(int lv, bool bAdd, bool bSendDSP, uint? new_id = null, string new_label = null) {
            // The new zone's index is the current count, so it is 2 when two zones exist, whether
            // or not bAdd appends the zone. Nothing is sent for virtual or admin devices, even
            // when bSendDSP is set.
            Shared.ZoneParams zone = new Shared.ZoneParams(lv, zones_list.Count, new_id, new_label);
            if (bAdd)
                zones_list.Add(zone);
            if (bSendDSP && !device.IsVirtual_or_Admin) {
                byte[] msg; int len_send, len_rcvd;
                MsgFactory.Create_SendZoneParam(device.FWRevision, zone.ID, true, false, lv, zone, out msg, out len_send, out len_rcvd);
                nucore.EnqueueMsg(device, 0, PayloadVerMan.Standard, msg, len_send, len_rcvd, device.IDaddr,
                                  new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg));
            }
            return zone;
        }
    }
}
