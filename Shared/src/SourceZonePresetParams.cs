using System.IO;
using CommonDefLibrary;

namespace Shared
{
    /// <summary>
    /// Source Zone Structure
    /// </summary>
    public class SourceZonePresetParams
    {
        /// <summary>
        /// Zone ID
        /// </summary>
        public int id;
        /// <summary>
        /// Zone priority
        /// </summary>
        public int priority;
        /// <summary>
        /// Zone: ON or OFF
        /// </summary>
        public bool bON;

        /// <summary>
        /// Constructor
        /// </summary>
        public SourceZonePresetParams()
        {
            id = -1;
            priority = 0;
            bON = false;
        }

        /// <summary>
        /// Copy from Input
        /// </summary>
        /// <param name="src"></param>
        public void Copy(SourceZonePresetParams src)
        {
            id = src.id;
            priority = src.priority;
            bON = src.bON;
        }

        /// <summary>
        /// Save Source Zone in the preset file
        /// </summary>
        /// <param name="bw"></param>
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write(id);
            bw.Write(priority);
            bw.Write((int)(bON ? 1 : 0));
        }

        /// <summary>
        /// Load Source Zone status from the preset file
        /// </summary>
        /// <param name="br"></param>
        public void LoadFromFile(BinaryReader br, int rev)
        {
            id = br.ReadInt32();

            if (rev >= RevChange.SOURCEPARAMS_onZONE)
            {
                priority = br.ReadInt32();
                bON = ((br.ReadInt32() == 1) ? 1 : 0) == 1;
            }
        }
    }

    /// <summary>
    /// Module Zone Structure
    /// </summary>
    public class ModuleZonePresetParams
    {
        /// <summary>
        /// Zone ID
        /// </summary>
        public int id;
        /// <summary>
        /// Zone type
        /// </summary>
        public ZoneSideType type;

        /// <summary>
        /// Constructor
        /// </summary>
        public ModuleZonePresetParams()
        {
            id = -1;
            type = ZoneSideType.Unknown;
        }

        /// <summary>
        /// Copy from Input
        /// </summary>
        /// <param name="src"></param>
        public void Copy(ModuleZonePresetParams src)
        {
            id = src.id;
            type = src.type;
        }

        /// <summary>
        /// Save Source Zone in the preset file
        /// </summary>
        /// <param name="bw"></param>
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write(id);
            bw.Write((int)type);
        }

        /// <summary>
        /// Load Source Zone status from the preset file
        /// </summary>
        /// <param name="br"></param>
        public void LoadFromFile(BinaryReader br, int rev)
        {
            id = br.ReadInt32();
            type = (ZoneSideType)br.ReadInt32();
        }
    }

    /// <summary>
    /// Structure of PinInZone together with the function of save to/load from a preset file
    /// </summary>
    public class PinInZonePresetParams
    {
        public int pin_idx;
        public int idxMod;

        public PinInZonePresetParams()
        {
            pin_idx = -1;
            idxMod = -1;
        }

        /// <summary>
        /// Copy from Input
        /// </summary>
        /// <param name="src"></param>
        public void Copy(PinInZonePresetParams src)
        {
            pin_idx = src.pin_idx;
            idxMod = src.idxMod;
        }

        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write(pin_idx);
            bw.Write(idxMod);
        }

        /// <summary>
        /// Load PinInZone status
        /// </summary>
        /// <param name="br"></param>
        public void LoadFromFile(BinaryReader br, int rev)
        {
            pin_idx = br.ReadInt32();
            idxMod = br.ReadInt32();
        }
    }
}
