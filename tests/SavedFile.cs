using System;
using System.IO;
using CommonDefLibrary;

namespace veltaVik.Tests
{
    // What the file tests share: the revision the device and preset files are written with, and a
    // stream holding what a save wrote, ready to be loaded.
    static class SavedFile
    {
        public static readonly int FileRev = SWCompVersion.GetSWRevChange(CompVersion.FILEDEVICE, MANID.NORBERIA);

        public static MemoryStream Saved(Action<BinaryWriter> save)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            save(bw);
            bw.Flush();
            ms.Position = 0;
            return ms;
        }
    }
}
