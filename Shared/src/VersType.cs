/*
 * Holds a four-part version as unsigned ints and offers a field copy plus a binary save and load.
 * Both save and load use the order Major, Minor, Build, Revision.
 */
namespace Shared
{
    /// <summary>
    /// used VersType in MessageShared
    /// </summary>
    public class VersType
    {
        public uint Major;
        public uint Minor;
        public uint Build;
        public uint Revision;

        public void Copy(VersType src)
        {
            Major = src.Major;
            Minor = src.Minor;
            Build = src.Build;
            Revision = src.Revision;
        }

        /// <summary>
        /// Writes 16 bytes, four per field. Load must read back in this same order.
        /// </summary>
        public void Save(System.IO.BinaryWriter bw)
        {
            bw.Write(Major);
            bw.Write(Minor);
            bw.Write(Build);
            bw.Write(Revision);
        }

        public void Load(System.IO.BinaryReader br)
        {
            Major = br.ReadUInt32();
            Minor = br.ReadUInt32();
            Build = br.ReadUInt32();
            Revision = br.ReadUInt32();
        }
    }
}
