using System;

namespace veltaVik
{
    /// <summary>
    /// How much of the program's version GetVersionString writes: VERSION_ONLY gives
    /// major.minor.build, without the revision.
    /// </summary>
    public enum VERSION
    {
        VERSION_ONLY
    }

    public static class VersionExtensions
    {
        public static string GetVersionString(this Version ver, VERSION what)
        {
            return ver.Major + "." + ver.Minor + "." + ver.Build;
        }
    }

    public partial class NUCoreApp
    {
        /// <summary>
        /// The program's file version, read in the constructor.
        /// </summary>
        public Version SWVersion
        {
            get { return SWver; }
        }
    }
}
