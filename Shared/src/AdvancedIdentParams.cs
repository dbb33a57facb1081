using System;
using CommonDefLibrary;
using DSPComponent;

namespace Shared
{
    /// <summary>
    /// Parameters for FR identification in room (not in anechoic chamber)
    /// Add in IM001 version 1.2.0.0
    /// </summary>
    public class AdvancedIdentParams
    {
        /// <summary>
        /// Measurement ID (1~5)
        /// Now support (speaker only)
        /// Electrodynamic Speaker = 1, 3
        /// </summary>
        public int measID;

        /// <summary>
        /// User outgain (dB)
        /// This include microphone correction
        /// </summary>
        public Nullable<double> user_outgain;

        /// <summary>
        /// User compensation (Mic)
        /// </summary>
        public double[] miccomp_freqvect;
        public double[] miccomp_gainvect;

        /// <summary>
        /// Device compensation
        /// </summary>
        public double[] devicecomp_freqvect;
        public double[] devicecomp_gainvect;

        /// <summary>
        /// Microphone input gain (dB)
        /// </summary>
        public double mic_ingain;

        /// <summary>
        /// Use Post-Ident BP
        /// </summary>
        public bool bUsePostIdentBP;

        /// <summary>
        /// Use normalized IR
        /// </summary>
        public bool bUseNormIR;

        /// <summary>
        /// Frequency Substitution for LF reverse filter model
        /// </summary>
        public double freq_sub;

        public bool bLevelCheck;

        public bool bGetSweep;

        /// <summary>
        /// Constructor
        /// </summary>
        public AdvancedIdentParams()
        {
            measID = 1;

            user_outgain = null;

            miccomp_freqvect = null;
            miccomp_gainvect = null;

            devicecomp_freqvect = null;
            devicecomp_gainvect = null;

            bUsePostIdentBP = false;

            mic_ingain = 0.0;

            bUseNormIR = false;

            bLevelCheck = false;
            bGetSweep = false;

            freq_sub = 200;
        }
    }
}
