using System.Collections.Generic;
using System.IO;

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
        }

        public void SaveInFile(BinaryWriter bw, int manid ) {
            int NULL = 0;
            bw.Write(NULL);
        }
        public void LoadFromFile(BinaryReader br, int rev, int manid) {
            if (rev < CommonDefLibrary.RevChange.MATRIX_MOD) {
                InitParams();
                return;
            }

            br.ReadInt32();
        }
        public bool ExistZone(uint id) {
            return false;
        }

        public Shared.ZoneParams CreateNewZone(int lv, bool bAdd, bool bSendDSP, uint? new_id = null, string new_label = null) {
            return null;
        }
    }
}
