using CommonDefLibrary;

namespace Shared
{
    public class PerceptParams
    {
        /// <summary>
        /// Number of IRs (repeated number of impulse response)
        /// = 1, 2, 5, or 10
        /// </summary>
        public int irnum;

        /// <summary>
        /// The upper limit of gain for the FIR filter
        /// </summary>
        public int gainmax;

        /// <summary>
        /// The limits of modulation frequency
        /// </summary>
        public int mod_freq_low;
        public int mod_freq_high;

        /// <summary>
        /// The limits of phase frequency
        /// </summary>
        public int phase_freq_low;
        public int phase_freq_high;

        /// <summary>
        /// The simulated impulse response as the house curve and microphone calibration file.
        /// [2][percept_firlen]
        /// </summary>
        public double[][] FIR;

        /// <summary>
        /// Post-filtering shape
        /// </summary>
        public FilterShape postfiltering_shape;

        /// <summary>
        /// Post filtering low cutoff/center freq
        /// [20. 20000]
        /// </summary>
        public double postfiltering_freq_low;

        /// <summary>
        /// Post filtering high cutoff freq
        /// [20. 20000]
        /// </summary>
        public double postfiltering_freq_high;

        /// <summary>
        /// Post filtering gain
        /// </summary>
        public double postfiltering_gain;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nSide"></param>
        /// <param name="percept_firlen"></param>
        public PerceptParams(int nSide, int percept_firlen)
        {
            irnum = 1;

            mod_freq_low = 50;
            mod_freq_high = 16000; //[20, 20000]
            phase_freq_low = mod_freq_low;
            phase_freq_high = mod_freq_high;

            gainmax = 10; //[0~10]

            FIR = new double[nSide][];
            for (int i = 0; i < nSide; i++)
            {
                FIR[i] = new double[percept_firlen];
            }

            postfiltering_shape = FilterShape.NO;
            postfiltering_freq_low = mod_freq_low;
            postfiltering_freq_high = mod_freq_high;
            postfiltering_gain = 0.0;
        }
    }
}
