/*
 * Reads the XML settings file beside the program once, on first Instance access. doc stays null
 * when the file is absent.
 */
using System;
using System.IO;
using System.Xml;

namespace Shared
{
    /// <summary>
    /// RMA settings file (Defines.FILENAME_RMASETTINGSFILE) beside the program, loaded once.
    /// </summary>
    public sealed class RMASettingsManager
    {
        XmlDocument doc = null;

        RMASettingsManager()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Defines.FILENAME_RMASETTINGSFILE);
            if (File.Exists(file))
            {
                doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched.
                doc.XmlResolver = null;
                // Malformed XML throws out of Instance before instance is set, so the next access
                // tries again.
                doc.Load(file);
            }
        }

        #region SINGLETON

        static RMASettingsManager instance = null;
        static readonly object padlock = new object();
        public static RMASettingsManager Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    { instance = new RMASettingsManager(); }
                    return instance;
                }
            }
        }

        #endregion
    }
}
