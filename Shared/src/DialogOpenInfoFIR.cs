/*
 * Holds shared settings for FIR open and save dialogs: the file type chosen in each, bDec with
 * dec_factor, the anti-alias filter switch and bDontShowMeAgain; one instance can take another's
 * values through CopyFrom.
 */
using System.Windows;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls;

namespace Shared
{
    #region Open/Save File Dialogs
    #region 共有情報
    public class DialogOpenInfoFIR
    {
        public bool bDec;
        public int dec_factor;
        public bool bEnableAAFilter;
        public FIROpenType openfile_filterindex;
        public FIRSaveType savefile_filterindex;
        public bool bDontShowMeAgain;
        /// <summary>
        /// Defaults: both dialogs on txt, bDec and both flags off, dec_factor 1.
        /// </summary>
        public DialogOpenInfoFIR()
        {
            openfile_filterindex = FIROpenType.txt;
            savefile_filterindex = FIRSaveType.txt;

            bDec = false;
            dec_factor = 1;
            bEnableAAFilter = false;
            bDontShowMeAgain = false;
        }
        /// <summary>
        /// Copies all six fields; src must not be null.
        /// </summary>
        public void CopyFrom(DialogOpenInfoFIR src)
        {
            openfile_filterindex = src.openfile_filterindex;
            savefile_filterindex = src.savefile_filterindex;
            bDec = src.bDec;
            dec_factor = src.dec_factor;
            bEnableAAFilter = src.bEnableAAFilter;
            bDontShowMeAgain = src.bDontShowMeAgain;
        }
    }
    #endregion
    #endregion
}
