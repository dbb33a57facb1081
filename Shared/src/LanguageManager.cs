using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Texts of the user interface. They live in the encrypted language file
    /// (Defines.FILENAME_LANGUAGECRYPTOFILE), which is not read here: every text is the name of its
    /// identifier and no language is listed.
    /// </summary>
    public sealed class LanguageManager
    {
        public class LanguageInfo
        {
            public int ID;
            public string caption;
        }

        List<LanguageInfo> languages = new List<LanguageInfo>();

        #region SINGLETON

        static LanguageManager instance = null;
        static readonly object padlock = new object();
        public static LanguageManager Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    { instance = new LanguageManager(); }
                    return instance;
                }
            }
        }

        #endregion

        public int Count
        {
            get { return languages.Count; }
        }

        public LanguageInfo GetLanguageInfo(int idx)
        {
            return languages[idx];
        }

        public string GetLabel(LabelID id)
        {
            return id.ToString();
        }

        public string GetMsg(MsgID id)
        {
            return id.ToString();
        }

        // ids given as numbers (BoardSwapWizardUI)
        public string GetLabel(int id)
        {
            return GetLabel((LabelID)id);
        }

        public string GetMsg(int id)
        {
            return GetMsg((MsgID)id);
        }

        public string GetHelp(MsgHelpID id)
        {
            return id.ToString();
        }
    }
}
