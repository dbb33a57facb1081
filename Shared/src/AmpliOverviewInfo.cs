using System;

namespace Shared
{
    /// <summary>
    /// Information about Class-D global settings
    /// </summary>
    public class AmpliOverviewInfo
    {
        /// <summary>
        /// Version of amplifier
        /// </summary>
        public int model;
        /// <summary>
        /// Address-index of amplifier in the bus
        /// </summary>
        public int idx;
        /// <summary>
        /// Number of channels
        /// </summary>
        public int ch;
        /// <summary>
        /// How to connect outputs on RMS amplifier board
        /// </summary>
        public int pin_out;

        public AmpliOverviewInfo(int init_val)
        {
            model = init_val;
            idx = init_val;
            ch = init_val;
            pin_out = init_val;
        }

        public void Copy(AmpliOverviewInfo src)
        {
            model = src.model;
            idx = src.idx;
            ch = src.ch;
            pin_out = src.pin_out;
        }

        public bool Compare(AmpliOverviewInfo src)
        {
            if (model != src.model)
            {
                return false;
            }
            if (idx != src.idx)
            {
                return false;
            }
            if (ch != src.ch)
            {
                return false;
            }
            if (pin_out != src.pin_out)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Configuration of Class-D board
    /// </summary>
    public class AmpliConfigInfo : AmpliOverviewInfo
    {
        /// <summary>
        /// Mode of Binded Channel
        /// </summary>
        public int mode;
        /// <summary>
        /// Temperature of Very Big Coil
        /// </summary>
        public int auxad_temp;
        /// <summary>
        /// Average Current
        /// </summary>
        public int auxad_curr;
        /// <summary>
        /// Average Voltage
        /// </summary>
        public int auxad_volt;
        /// <summary>
        /// Over number of OC/MT/THD protections
        /// </summary>
        public int auxin_prot;
        /// <summary>
        /// Over number of DC detection
        /// </summary>
        public int auxin_clip;
        /// <summary>
        /// Flag for current protection
        /// </summary>
        public int auxin_ocurr;
        /// <summary>
        /// Over number of overtemp detection
        /// </summary>
        public int auxin_otemp;
        /// <summary>
        /// Flag for over OC/MT/THD protections
        /// </summary>
        public Nullable<bool> auxin_ALprot;
        /// <summary>
        /// Flag for over DC detection
        /// </summary>
        public Nullable<bool> auxin_ALclip;
        /// <summary>
        /// Flag for over current protection
        /// </summary>
        public Nullable<bool> auxin_ALocurr;
        /// <summary>
        /// Flag for overtemp detection
        /// </summary>
        public Nullable<bool> auxin_ALotemp;
        /// <summary>
        /// Status of amplifier
        /// </summary>
        public int auxout_enable;
        /// <summary>
        /// Status of power supply
        /// </summary>
        public int auxout_sleep;
        /// <summary>
        /// Status of primary mute
        /// </summary>
        public int auxout_pmute;
        /// <summary>
        /// Flags of amplifier status
        /// </summary>
        public Nullable<bool> auxout_ALenable;
        /// <summary>
        /// Flags of power supply status
        /// </summary>
        public Nullable<bool> auxout_ALsleep;
        /// <summary>
        /// Flags of primary mute status
        /// </summary>
        public Nullable<bool> auxout_ALpmute;

        public AmpliConfigInfo(int init_val)
            : base(init_val)
        {
            Reset();
        }

        public void Copy(AmpliConfigInfo src)
        {
            base.Copy(src);

            mode = src.mode;
            auxad_temp = src.auxad_temp;
            auxad_curr = src.auxad_curr;
            auxad_volt = src.auxad_volt;
            auxin_prot = src.auxin_prot;
            auxin_clip = src.auxin_clip;
            auxin_ocurr = src.auxin_ocurr;
            auxin_otemp = src.auxin_otemp;
            auxin_ALprot = src.auxin_ALprot;
            auxin_ALclip = src.auxin_ALclip;
            auxin_ALocurr = src.auxin_ALocurr;
            auxin_ALotemp = src.auxin_ALotemp;
            auxout_enable = src.auxout_enable;
            auxout_sleep = src.auxout_sleep;
            auxout_pmute = src.auxout_pmute;
            auxout_ALenable = src.auxout_ALenable;
            auxout_ALsleep = src.auxout_ALsleep;
            auxout_ALpmute = src.auxout_ALpmute;
        }

        public bool Compare(AmpliConfigInfo src, bool bOnlyHW)
        {
            if (!Compare(src))
            {
                return false;
            }

            if (bOnlyHW)
            {
                return true;
            }

            if (mode != src.mode)
            {
                return false;
            }
            if (auxad_temp != src.auxad_temp)
            {
                return false;
            }
            if (auxad_curr != src.auxad_curr)
            {
                return false;
            }
            if (auxad_volt != src.auxad_volt)
            {
                return false;
            }
            if (auxin_prot != src.auxin_prot)
            {
                return false;
            }
            if (auxin_clip != src.auxin_clip)
            {
                return false;
            }
            if (auxin_ocurr != src.auxin_ocurr)
            {
                return false;
            }
            if (auxin_otemp != src.auxin_otemp)
            {
                return false;
            }
            if (auxin_ALprot != src.auxin_ALprot)
            {
                return false;
            }
            if (auxin_ALclip != src.auxin_ALclip)
            {
                return false;
            }
            if (auxin_ALocurr != src.auxin_ALocurr)
            {
                return false;
            }
            if (auxin_ALotemp != src.auxin_ALotemp)
            {
                return false;
            }
            if (auxout_enable != src.auxout_enable)
            {
                return false;
            }
            if (auxout_sleep != src.auxout_sleep)
            {
                return false;
            }
            if (auxout_pmute != src.auxout_pmute)
            {
                return false;
            }
            if (auxout_ALenable != src.auxout_ALenable)
            {
                return false;
            }
            if (auxout_ALsleep != src.auxout_ALsleep)
            {
                return false;
            }
            if (auxout_ALpmute != src.auxout_ALpmute)
            {
                return false;
            }

            return true;
        }

        public void Reset(bool bSaveMode = false)
        {
            if (!bSaveMode)
            {
                mode = 0;
            }
            pin_out = -1;
            auxad_temp = -1;
            auxad_curr = -1;
            auxad_volt = -1;
            auxin_prot = -1;
            auxin_clip = -1;
            auxin_ocurr = -1;
            auxin_otemp = -1;
            auxin_ALprot = null;
            auxin_ALclip = null;
            auxin_ALocurr = null;
            auxin_ALotemp = null;
            auxout_enable = -1;
            auxout_sleep = -1;
            auxout_pmute = -1;
            auxout_ALenable = null;
            auxout_ALsleep = null;
            auxout_ALpmute = null;
        }
    }
}
