/*
 * Maps each CompVersion file kind to the lowest software revision at which that kind's format
 * changed, returning 0 for kinds without a case. GetSWRevChange is static, so no instance is
 * needed to call it. The class holds no state, and disposing it releases nothing.
 */
using CommonDefLibrary;
using System;
using System.Runtime.InteropServices;

namespace CommonDefLibrary
{
    public sealed class SWCompVersion : IDisposable
    {
        public SWCompVersion()
        {
        }
        /// <summary>
        /// The result depends only on comp, and on manid for four kinds. For example, FILEPRESET
        /// with a manid equal to Module1.abs() gives 1549, while any other manid gives 1607.
        /// </summary>
        public static int GetSWRevChange(CompVersion comp, int manid)
        {
            switch (comp)
            {
                case CompVersion.FILEMULTIPOINT:
                    return 1439;
                case CompVersion.TEMPREC:
                    return 1439;
                case CompVersion.FILEPRESET:
                    // FILESETUP, FILEDEVICE and FILEMAP repeat this same test and return the same
                    // two values.
                    if (manid != Module1.abs())
                    {
                        return 1607;
                    }
                    return 1549;
                case CompVersion.FILESETUP:
                    if (manid != Module1.abs())
                    {
                        return 1607;
                    }
                    return 1549;
                case CompVersion.FILESPEAKER:
                    Module1.abs();
                    return 1442;
                case CompVersion.FILEMODULE:
                    Module1.abs();
                    return 1442;
                case CompVersion.FILEDEVICE:
                    if (manid != Module1.abs())
                    {
                        return 1607;
                    }
                    return 1549;
                case CompVersion.FILETARGET:
                    return 1439;
                case CompVersion.FILEMAP:
                    if (manid != Module1.abs())
                    {
                        return 1607;
                    }
                    return 1549;
                case CompVersion.FILEZONE:
                    return 1439;
                case CompVersion.FILEFIR:
                    return 1439;
                case CompVersion.FILEPERCEPT:
                    return 1439;
                case CompVersion.UPDATEBTFW:
                    return 1038;
                case CompVersion.FILEFW_wCONFIG:
                    return 1439;
                case CompVersion.FILEDUMPMEM:
                    return 1141;
                case CompVersion.FILEDANTE:
                    return 1536;
            }
            // Any value not named in a case, including an undefined enum value, reaches this line
            // and yields 0.
            return 0;
        }
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }
        public void Dispose()
        {
            // The overload is empty, so this call does nothing and Dispose may be called
            // repeatedly.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace CommonDefLibrary
{
    // The manufacturer id whose file formats changed at the earlier revisions in GetSWRevChange.
    internal static class Module1
    {
        internal static int abs()
        {
            return MANID.SOLNEREX;
        }
    }
}
