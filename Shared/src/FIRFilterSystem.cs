/*
 * Holds parameter sets for several audio processing blocks: FIR filters, PERCEPT channels, single
 * and multiband limiters, and IIR crossovers. Each block has its own class with the same set of
 * methods: a constructor that fills defaults, SetLimits, Copy, and in some classes binary
 * SaveInFile/LoadFromFile. The ParamsToTable subclasses hide the base class constants with integer
 * IDs for one dialog each. Parent objects build and copy their children and then call the DSP
 * design routines in Utility or DSPWrapper, which turn the stored settings into filter
 * coefficients. Each SaveInFile writes its fields in a fixed order that LoadFromFile reads back,
 * and the loader skips fields by file revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CommonDefLibrary;
using DSPComponent;

namespace Shared
{
	/// <summary>
	/// FIR Filter Parameters for HOME THEATER APPLICATION
	/// </summary>

	public class FIRFilterSystem
	{
		// Public Variables
		public FIRFilterDesign	method;

		/// <summary>
		/// Lower and upper cutoff frequencies, both taken from the default cutoff list by channel
		/// index.
		/// </summary>
		public double			freq1;
		public double			freq2;

		public double			ripple_pass;
		public double			ripple_stop;
		public double			ripple_fixed;

		public double			tBand;

		/// <summary>
		/// Stopband edges. The constructor sets them 100 below freq1 (but at least 10) and 100
		/// above freq2.
		/// </summary>
		public double			freq1_stop;
		public double			freq2_stop;
        /// <summary>
        /// Copy and SaveInFile carry these three values. LoadFromFile reads their slots without
        /// assigning them.
        /// </summary>
        public int              IFIR_firlen1;
        public int              IFIR_firlen2;
        public int              IFIR_Lfact;

        public FIRFilterWin		win_type;
		public FIRFilterPM		pm_type;

		public FilterShape		shape;

		public FIRFilterLen		len;
		/// <summary>
		/// Exact tap count. The constructor starts it at the integer value of len, and it is saved
		/// and loaded separately from len.
		/// </summary>
		public int				len_accurate;
		public FIRFilterDec		decf;
		/// <summary>
		/// Decimated taps buffer of CommonDef.FIR_SWMAXLEN_DEC floats. SaveInFile and LoadFromFile
		/// do not touch it, so it does not persist.
		/// </summary>
		public float[]	        taps_dec;

		public FIRFilterError	error;

		public int				max_len;
        public FilterSlope      slope_fixed;

        public double           eigen_alpha;

		// Constructor and Destructor

		public FIRFilterSystem(int ch)
		{
			// Default cutoff pairs come from consecutive entries of this 17-entry list. Channel ch
			// takes entries ch and ch+1.
			double[] cutoff_freq_list =
			{
				50,		100,	150,	200,	300,	400,	500,	600,	700,	800,	900,	
				10000,	11000,	12000,	13000,	14000,	15000 
			};

			// Initialize variables

			method = FIRFilterDesign.Windowing;
			taps_dec = new float[CommonDef.FIR_SWMAXLEN_DEC];

            // The index is clamped to 15 so that index + 1 stays in range. For ch=3, freq1=200 and
            // freq2=300. For ch=40, the index becomes 15, giving 14000 and 15000. ch must be
            // non-negative.
            int cutoff_freq_index = Math.Min(ch, cutoff_freq_list.Length - 2);
			freq1		 = cutoff_freq_list[cutoff_freq_index];
			freq2		 = cutoff_freq_list[cutoff_freq_index + 1];
			ripple_pass  = 0.01;
			ripple_stop  = 60.0;
			ripple_fixed = 60.0;
            slope_fixed  = FilterSlope._24dBoct;

            tBand		 = 2400.0;

			len          = FIRFilterLen._512;
			len_accurate = (int) len;
			shape		 = FilterShape.AP;
			decf         = FIRFilterDec._1;

			max_len		 = CommonDef.FIR_SWMAXLEN_DEC;

            // With freq1=50, max(10, -50) gives a stopband edge of 10. With freq1=200, the edge is
            // 100.
            freq1_stop  = Math.Max(10, freq1 - 100);
			freq2_stop  = freq2 + 100;
            
            eigen_alpha = 0.2;
            IFIR_firlen1 = 0;
            IFIR_firlen2 = 0;
            IFIR_Lfact = 0;

			win_type = FIRFilterWin.Blackman;	//	window type
			pm_type = FIRFilterPM.Standard;
			
			error    = FIRFilterError.Success;
		}
		
		/// <summary>
		/// Reports that nothing was changed, so a parent that ORs child results sees no change from
		/// this object.
		/// </summary>
		public bool SetLimits()
		{
			return false;
		}

		/// <summary>
		/// Copies every field into this instance. The taps_dec array is not replaced; its contents
		/// are copied element by element.
		/// </summary>
		public void Copy(FIRFilterSystem src)
		{
			// Do a deep copy

			method			= src.method;

			freq1			= src.freq1;
			freq2			= src.freq2;

			ripple_pass		= src.ripple_pass;
			ripple_stop		= src.ripple_stop;
			ripple_fixed	= src.ripple_fixed;
            slope_fixed     = src.slope_fixed;

            tBand           = src.tBand;

			freq1_stop		= src.freq1_stop;
			freq2_stop		= src.freq2_stop;

            eigen_alpha     = src.eigen_alpha;
            IFIR_firlen1    = src.IFIR_firlen1;
            IFIR_firlen2    = src.IFIR_firlen2;
            IFIR_Lfact      = src.IFIR_Lfact;
			
            len				= src.len;
			len_accurate	= src.len_accurate;
			win_type		= src.win_type;
			pm_type			= src.pm_type;

			shape			= src.shape;
			decf			= src.decf;

			error			= src.error;

			max_len			= src.max_len;

			// Only the overlap of the two buffers is copied. Elements past the shorter length keep
			// their old values.
			int length = Math.Min(src.taps_dec.Length, taps_dec.Length);
			Array.Copy(src.taps_dec, taps_dec, length);
		}
		
		/// <summary>
		/// The write order here is the on-disk layout, and LoadFromFile must read in exactly this
		/// order. Enums are stored as 32-bit ints.
		/// </summary>
		public void SaveInFile(BinaryWriter fp)
		{
			fp.Write(freq1);
			fp.Write(freq2);
			fp.Write((int) win_type);
			fp.Write((int) shape);
			fp.Write((int) len);
			fp.Write((int) decf);
			fp.Write((int) method);
			fp.Write(ripple_pass);
			fp.Write(ripple_stop);
			fp.Write(ripple_fixed);
            fp.Write((int)slope_fixed);
            fp.Write(tBand);
			fp.Write((int)pm_type);
			fp.Write((int) len_accurate);
			fp.Write(freq1_stop);
            fp.Write(freq2_stop);
            fp.Write(IFIR_firlen1);
            fp.Write(IFIR_firlen2);
            fp.Write(IFIR_Lfact);
            fp.Write(eigen_alpha);
		}

        /// <summary>
        /// rev is the file's revision. Fields that a revision does not contain keep their current
        /// values, which are the constructor defaults for a new object.
        /// </summary>
        public void LoadFromFile(int rev, BinaryReader fp)
		{
			freq1 = fp.ReadDouble();
			freq2 = fp.ReadDouble();
			win_type = (FIRFilterWin) fp.ReadInt32();
			shape = (FilterShape) fp.ReadInt32();
			len = (FIRFilterLen) fp.ReadInt32();
			decf = (FIRFilterDec) fp.ReadInt32();

			// Files older than FIR_UPDATING hold only the first six values, so the stream ends for
			// this object after decf.
			if (rev >= RevChange.FIR_UPDATING)
			{
				method = (FIRFilterDesign) fp.ReadInt32();
				
				ripple_pass = fp.ReadDouble();
				ripple_stop = fp.ReadDouble();
				ripple_fixed = fp.ReadDouble();
                slope_fixed = (FilterSlope)fp.ReadInt32();
                tBand = fp.ReadDouble();
				pm_type	= (FIRFilterPM) fp.ReadInt32();
				len_accurate = fp.ReadInt32();

                // The IFIR block is nested because files that have it also contain all the
                // FIR_UPDATING fields.
                if (rev >= RevChange.IFIR)
                {
                    freq1_stop = fp.ReadDouble();
                    freq2_stop = fp.ReadDouble();
                    // These three reads skip the IFIR_firlen1, IFIR_firlen2 and IFIR_Lfact slots
                    // so the stream stays aligned for eigen_alpha. The fields themselves are not
                    // assigned.
                    fp.ReadInt32();
                    fp.ReadInt32();
                    fp.ReadInt32();
                    eigen_alpha = fp.ReadDouble();
                }
			}
		}
	}

	/// <summary>
	/// ChannelParams for Home Theater Wintune
	/// </summary>
	public class FIRChannelParams
	{
		/// <summary>
		/// Nullable flag that starts as null. Copy passes null through unchanged.
		/// </summary>
		public bool?				bUseCustom;
		public FIRFilterSystem		system;
		public FIRFilterCustom		custom;

		// Constructor and Destructor

		public FIRChannelParams(int ch, int SR)
		{
			// Initialize variables

            bUseCustom = null;

			// Both children must exist before DesignFIRFilter runs, because it receives this whole
			// object.
			system = new FIRFilterSystem(ch);
			custom = new FIRFilterCustom();

			// Designs the filter from the default settings using sample rate SR.
			Utility.DesignFIRFilter(this, SR);
		}

		/// <summary>
		/// Uses |= instead of || so that both children's SetLimits always run even when the first
		/// reports a change.
		/// </summary>
		public bool SetLimits()
		{
			bool bChange = false;

			bChange |= system.SetLimits();
			bChange |= custom.SetLimits();

			return bChange;
		}
		
		/// <summary>
		/// limitVal is passed on to the custom part's Copy. SR is needed because copying may
		/// trigger a redesign.
		/// </summary>
		public void Copy(FIRChannelParams src, int SR, FIRLimitVal limitVal)
		{
            bUseCustom		= src.bUseCustom;

			system.Copy(src.system);
			custom.Copy(src.custom, limitVal);

			// The filter is redesigned only for the Windowing method. Other methods keep whatever
			// design results the copied fields hold.
			if (system.method == FIRFilterDesign.Windowing)
				Utility.DesignFIRFilter(this, SR);
		}
	}

	#region PERCEPTParamsToTable
	/// <summary>
	/// ParamsToTable for PERCEPTDialog
    /// </summary>
    public class PerceptParamsToTable : ParamsToTable
    {
        /// <summary>
        /// The new modifier hides same-named constants in ParamsToTable, so the value used depends
        /// on the static type named at the use site.
        /// </summary>
        public new const int   Gain = 1;
        public new const int   Delay = 2;
        public new const int   Gain_Out = 3;
        public new const int   Delay_Out = 4;
	}
	#endregion // PERCEPTParamsToTable

	/// <summary>
	/// ChannelParams for PERCEPT Wintune
	/// </summary>
	public class PerceptChannelMinimalParams
	{
        /// <summary>
        /// Delay and gain settings, with a bypass flag for each. The flags are saved in the file as
        /// 0/1 ints.
        /// </summary>
        public DelayChannelParams delay;
        public GainChannelParams gain;
        /// <summary>
        /// Three phase EQ sections, created disabled at 50. Copy, SaveInFile and LoadFromFile
        /// assume exactly three.
        /// </summary>
        public PhaseEQParams[] pheq;
        public bool bAllPassBypass;
        public bool bGainBypass;
        public bool bDelayBypass;
        public double xo_freq;
		public int ch_ref;

        /// <summary>
        /// ch_ref = -1 is the default used when no reference channel is set. It is also used for
        /// files older than PERCEPTIN_wOUTGAINDELAY.
        /// </summary>
        public PerceptChannelMinimalParams()
		{
            delay = new DelayChannelParams();
            gain = new GainChannelParams(1);
			ch_ref = -1;
            xo_freq = 80.0;

            bAllPassBypass = false;
            bGainBypass = false;
            bDelayBypass = false;

            pheq = new PhaseEQParams[3];
            for (int i = 0; i < 3; i++)
                pheq[i] = new PhaseEQParams(false, 50.0f);
		}
		/// <summary>
		/// Clears only delay, gain and the channel reference. Bypass flags, crossover frequency and
		/// phase EQ settings stay as they are.
		/// </summary>
		public void DisposeFilter()
		{
			delay.delay_time = 0.0;
			gain.gain = 0.0;
			ch_ref = -1;
		}
		public bool SetLimits()
		{
            return delay.SetLimits(CommonDefLibrary.ApplicationTab.perceptout);
		}

		/// <summary>
		/// Copies into this object's own delay, gain and pheq instances instead of replacing them,
		/// so src must also hold three pheq entries.
		/// </summary>
		public void Copy(PerceptChannelMinimalParams src)
		{
            delay.Copy(src.delay);
            gain.Copy(src.gain);
			ch_ref = src.ch_ref;
            xo_freq = src.xo_freq;

            bAllPassBypass = src.bAllPassBypass;
            bGainBypass = src.bGainBypass;
            bDelayBypass = src.bDelayBypass;

            for (int i = 0; i < 3; i++)
            {
                pheq[i].Copy(src.pheq[i]);
            }

		}
		/// <summary>
		/// Always writes the newest layout, including ch_ref and the phase EQ block, so a file
		/// written here is read through the newest branches of LoadFromFile.
		/// </summary>
		public void SaveInFile(BinaryWriter fp)
		{
			fp.Write(ch_ref);
			fp.Write(delay.delay_time);
			fp.Write(gain.gain);
            // Written as a one-byte bool, unlike the bypass flags. LoadFromFile must read it with
            // ReadBoolean to stay aligned.
            fp.Write(gain.bPhaseInv); 
            fp.Write(bAllPassBypass ? 1 : 0);
            fp.Write(bGainBypass ? 1 : 0);
            fp.Write(bDelayBypass ? 1 : 0);

            for (int i = 0; i < 3; i++)
            {
                fp.Write((int)pheq[i].type);
                fp.Write(pheq[i].enable ? 1 : 0);
                fp.Write(pheq[i].freq);
                fp.Write(pheq[i].angle);
                fp.Write(pheq[i].Q);
            }

            fp.Write(xo_freq);
		}

		/// <summary>
		/// ch_ref, the bypass flags, the phase EQ block and xo_freq are read only if rev is new
		/// enough. Otherwise the defaults below are set.
		/// </summary>
		public void LoadFromFile(int rev, BinaryReader fp)
		{
			if (rev >= RevChange.PERCEPTIN_wOUTGAINDELAY)
				ch_ref = fp.ReadInt32();
			else
				ch_ref = -1;

			delay.delay_time = fp.ReadDouble();
			gain.gain = fp.ReadDouble();
			// Flags stored as ints load as true only when the stored value is exactly 1.
			gain.bPhaseInv = fp.ReadBoolean();

            if (rev >= RevChange.WIZARDATMOS_phase2)
            {
                bAllPassBypass = fp.ReadInt32() == 1;
                bGainBypass = fp.ReadInt32() == 1;
                bDelayBypass = fp.ReadInt32() == 1;
                for (int i = 0; i < 3; i++)
                {
                    pheq[i].type = (EQFilterType)fp.ReadInt32();
                    pheq[i].enable = fp.ReadInt32() == 1;
                    pheq[i].freq = fp.ReadSingle();
                    pheq[i].angle = fp.ReadSingle();
                    pheq[i].Q = fp.ReadSingle();
                }
                xo_freq = fp.ReadDouble();
            }
            else
            {
                // In older files these settings are absent and get their defaults. Only the enable
                // flag of each phase EQ is reset; its type, frequency, angle and Q keep their
                // current values.
                bAllPassBypass = false;
                bGainBypass = false;
                bDelayBypass = false;

                xo_freq = 80.0;
                for (int i = 0; i < 3; i++)
                {
                    pheq[i].enable = false;
                }
            }
		}
	}

    /// <summary>
    /// A PERCEPT channel: its main parameters, optional extra parameter sets, and the FIR and IIR
    /// coefficient arrays. Each IIR array holds six floats per second-order section.
    /// </summary>
    public class PerceptChannelParams
    {
        public PerceptFilterTypeMan type;

        public PerceptChannelMinimalParams std_params;
        /// <summary>
        /// Extra parameter sets. For dir 1 the constructor adds two (up and down). Otherwise the
        /// list starts empty, but LoadFromFile and Copy can fill it.
        /// </summary>
        public List<PerceptChannelMinimalParams> coppioch_stdparams_list;

        public bool bFilterBypass;

        /// <summary>
        /// len_fir is the FIR tap count and nSOS the section count. Copy and SaveInFile use them to
        /// size and guard the arrays.
        /// </summary>
        public int len_fir;
        public int nSOS;
        public float[] taps_fir;
        public float[] taps_iircascade_front;
        public float[] taps_iircascade_channel;

        public float[] taps_iirparallel;
        public float[] taps_firparallel;
        public string originalfir1_path;

        /// <summary>
        /// DisposeFilter runs after std_params exists, because it calls into it.
        /// </summary>
        public PerceptChannelParams(int dir)
        {
            type = PerceptFilterTypeMan.NotUsed;
            bFilterBypass = false;

            std_params = new PerceptChannelMinimalParams();
            coppioch_stdparams_list = new List<PerceptChannelMinimalParams>();

            DisposeFilter();

            if (dir == 1) // middle 
            {
                var coppioch_stdparams_up = new PerceptChannelMinimalParams();
                coppioch_stdparams_list.Add(coppioch_stdparams_up);

                var coppioch_stdparams_down = new PerceptChannelMinimalParams();
                coppioch_stdparams_list.Add(coppioch_stdparams_down);
            }
        }

        /// <summary>
        /// Drops every coefficient array and zeroes both counts. The filter type and the bypass
        /// flag are left unchanged.
        /// </summary>
        public void DisposeFilter()
        {
            len_fir = 0;
            nSOS = 0;
            taps_fir = null;
            taps_iircascade_front = null;
            taps_iircascade_channel = null;
            taps_iirparallel = null;
            taps_firparallel = null;
            originalfir1_path = string.Empty;
            std_params.DisposeFilter();
        }

        /// <summary>
        /// Uses |= so that every parameter set's SetLimits runs.
        /// </summary>
        public bool SetLimits()
        {
            bool bChange = false;

            bChange |= std_params.SetLimits();
            foreach (var act in coppioch_stdparams_list)
                bChange |= act.SetLimits();

            return bChange;
        }

        /// <summary>
        /// Builds a new list of fresh copies, so the two objects never share parameter-set
        /// instances.
        /// </summary>
        public void Copy(PerceptChannelParams src)
        {
            type = src.type;
            bFilterBypass = src.bFilterBypass;
            std_params.Copy(src.std_params);

            coppioch_stdparams_list.Clear();
            foreach (var act in src.coppioch_stdparams_list)
            {
                PerceptChannelMinimalParams cop = new PerceptChannelMinimalParams();
                cop.Copy(act);
                coppioch_stdparams_list.Add(cop);
            }

            // A FIR tap array is always newly allocated when len_fir > 0. If src has no taps, the
            // new array stays all zeros.
            if (len_fir != src.len_fir)
            {
                len_fir = src.len_fir;
                taps_fir = null;
            }

            if (len_fir > 0)
            {
                taps_fir = new float[len_fir];

                if (src.taps_fir != null)
                    Array.Copy(src.taps_fir, taps_fir, len_fir);
            }

            // When the section count changes, the three IIR arrays are dropped. When it is
            // unchanged and a source array is null, the old array here is kept.
            if (nSOS != src.nSOS)
            {
                nSOS = src.nSOS;
                taps_iircascade_front = null;
                taps_iircascade_channel = null;
                taps_iirparallel = null;
            }

            // If nSOS is zero, the IIR arrays and the parallel FIR array here are left as they
            // are.
            if (nSOS > 0)
            {
                // Six coefficients per section. For example, nSOS=3 gives 18 floats.
                int size = 6 * nSOS;

                if (src.taps_iircascade_front != null)
                {
                    taps_iircascade_front = new float[size];

                    size = Math.Min(taps_iircascade_front.Length, src.taps_iircascade_front.Length);
                    Array.Copy(src.taps_iircascade_front, taps_iircascade_front, size);
                }

                if (src.taps_iircascade_channel != null)
                {
                    taps_iircascade_channel = new float[6 * nSOS];

                    // The array is initialised first, so elements past the end of a shorter source
                    // keep the InitSOS values rather than zeros.
                    Utility.InitSOS(taps_iircascade_channel);

                    size = Math.Min(taps_iircascade_channel.Length, src.taps_iircascade_channel.Length);
                    Array.Copy(src.taps_iircascade_channel, taps_iircascade_channel, size);
                }

                if (src.taps_iirparallel != null)
                {
                    taps_iirparallel = new float[6 * nSOS];

                    size = Math.Min(taps_iirparallel.Length, src.taps_iirparallel.Length);
                    Array.Copy(src.taps_iirparallel, taps_iirparallel, size);
                }

                if (src.taps_firparallel != null)
                {
                    taps_firparallel = new float[CommonDef.PERCEPT_LENFIR_FIRpIIR];

                    size = Math.Min(taps_firparallel.Length, src.taps_firparallel.Length);
                    Array.Copy(src.taps_firparallel, taps_firparallel, CommonDef.PERCEPT_LENFIR_FIRpIIR);
                }
            }

            originalfir1_path = src.originalfir1_path;
        }

        /// <summary>
        /// The layout is: type, bypass flag, main parameters, list count and entries, FIR count and
        /// taps, three IIR blocks (section count then floats), and the parallel FIR count and taps.
        /// </summary>
        public void SaveInFile(BinaryWriter fp)
        {
            fp.Write((int)type);

            fp.Write(bFilterBypass ? 1 : 0);

            std_params.SaveInFile(fp);

            fp.Write((int)coppioch_stdparams_list.Count);
            foreach (var act in coppioch_stdparams_list)
                act.SaveInFile(fp);

            // A missing tap array is saved as length 0, and len_fir itself is reset to 0 to match.
            if (len_fir > 0 && taps_fir != null)
            {
                fp.Write(len_fir);
                for (int i = 0; i < len_fir; i++)
                    fp.Write(taps_fir[i]);
            }
            else
            {
                len_fir = 0;
                fp.Write(len_fir);
            }

            // The loader reads 6 × count floats per IIR block, so each array's Length must equal 6
            // × nSOS for the file to stay aligned.
            if (nSOS > 0 && taps_iircascade_front != null)
            {
                fp.Write(nSOS);
                for (int i = 0; i < taps_iircascade_front.Length; i++)
                    fp.Write(taps_iircascade_front[i]);
            }
            else
            {
                fp.Write(0);
            }

            if (nSOS > 0 && taps_iircascade_channel != null)
            {
                fp.Write(nSOS);
                for (int i = 0; i < taps_iircascade_channel.Length; i++)
                    fp.Write(taps_iircascade_channel[i]);
            }
            else
            {
                fp.Write(0);
            }

            if (nSOS > 0 && taps_iirparallel != null)
            {
                fp.Write(nSOS);
                for (int i = 0; i < taps_iirparallel.Length; i++)
                    fp.Write(taps_iirparallel[i]);
            }
            else
            {
                fp.Write(0);
            }

            // Writes the constant length as the count, so the array must hold exactly
            // PERCEPT_LENFIR_FIRpIIR floats.
            if (taps_firparallel != null)
            {
                fp.Write(CommonDef.PERCEPT_LENFIR_FIRpIIR);
                for (int i = 0; i < taps_firparallel.Length; i++)
                    fp.Write(taps_firparallel[i]);
            }
            else
            {
                fp.Write(0);
            }
        }

        /// <summary>
        /// Fields missing from older revisions keep their current values, except the parallel FIR
        /// array, which is rebuilt from a single stored double.
        /// </summary>
        public void LoadFromFile(int rev, BinaryReader fp)
        {
            type = (PerceptFilterTypeMan)fp.ReadInt32();

            if (rev >= RevChange.PERCEPT_FILTERBYPASS)
            {
                bFilterBypass = fp.ReadInt32() == 1;
            }

            std_params.LoadFromFile(rev, fp);

            // The list is rebuilt from the file. For revisions before PERCEPTIN_wOUTGAINDELAY it
            // is left empty, even for a middle channel.
            coppioch_stdparams_list.Clear();
            if (rev >= RevChange.PERCEPTIN_wOUTGAINDELAY)
            {
                int cnt = fp.ReadInt32();
                for (int i = 0; i < cnt; i++)
                {
                    PerceptChannelMinimalParams cop = new PerceptChannelMinimalParams();
                    cop.LoadFromFile(rev, fp);
                    coppioch_stdparams_list.Add(cop);
                }
            }

            // A stored length of 0 means no FIR taps. Otherwise exactly that many floats follow.
            len_fir = fp.ReadInt32();
            if (len_fir == 0)
            {
                taps_fir = null;
            }
            else
            {
                taps_fir = new float[len_fir];
                for (int i = 0; i < len_fir; i++)
                    taps_fir[i] = fp.ReadSingle();
            }
            int ifcnt = fp.ReadInt32();
            if (ifcnt == 0)
            {
                taps_iircascade_front = null;
            }
            else
            {
                int size = 6 * ifcnt;
                taps_iircascade_front = new float[size];
                for (int i = 0; i < size; i++)
                    taps_iircascade_front[i] = fp.ReadSingle();
            }
            // When present, the per-channel count overwrites ifcnt. For example, front 4, channel
            // 2 and parallel 0 give nSOS = max(2, 0) = 2.
            if (rev >= RevChange.PERCEPT_PERCHANNELPROC)
            {
                ifcnt = fp.ReadInt32();
                if (ifcnt == 0)
                {
                    taps_iircascade_channel = null;
                }
                else
                {
                    int size = 6 * ifcnt;
                    taps_iircascade_channel = new float[size];
                    Utility.InitSOS(taps_iircascade_channel);
                    for (int i = 0; i < size; i++)
                    {
                        taps_iircascade_channel[i] = fp.ReadSingle();
                    }
                }
            }
            int ipcnt = fp.ReadInt32();
            if (ipcnt == 0)
            {
                taps_iirparallel = null;
            }
            else
            {
                int size = 6 * ipcnt;
                taps_iirparallel = new float[size];
                for (int i = 0; i < size; i++)
                    taps_iirparallel[i] = fp.ReadSingle();
            }

            // Sizes are taken from the file counts, while nSOS becomes the larger of the last
            // cascade count read and the parallel count.
            nSOS = Math.Max(ifcnt, ipcnt);


            if (rev >= RevChange.PERCEPTBLOCKwFIR)
            {
                int fpCnt = fp.ReadInt32();
                if (fpCnt == 0)
                {
                    taps_firparallel = null;
                }
                else
                {
                    taps_firparallel = new float[fpCnt];
                    for (int i = 0; i < fpCnt; i++)
                        taps_firparallel[i] = fp.ReadSingle();
                }
            }
            else
            {
                // Older files store one double here. It becomes the first tap of a zero-filled
                // array of the standard length.
                taps_firparallel = new float[CommonDef.PERCEPT_LENFIR_FIRpIIR];
                taps_firparallel[0] = (float)fp.ReadDouble();
            }
        }
    }

	#region LimiterParamsToTable

	/// <summary>
	/// ParamsToTable for LimiterDialog
	/// </summary>
    public class LimiterParamsToTable : ParamsToTable
    {
        /// <summary>
        /// The new modifier hides the base constants. The IDs 1–7 identify the limiter dialog's
        /// parameters.
        /// </summary>
        public new const int Lookahead = 1;			//	Adding Lookahead parameters

        public new const int Attack = 2;
        public new const int Release = 3;
        public new const int ThRMS = 4;
        public new const int ThPeak = 5;
        public new const int EnableRMS = 6;
        public new const int EnablePeak = 7;
	}
	#endregion // LimiterParamsToTable

	/// <summary>
	/// ChannelParams for LIMITER Wintune
	/// </summary>
	public class LimiterSingleBandParams
	{
		/// <summary>
		/// One band of a limiter: level detection settings plus a band-shaping filter whose six
		/// coefficients are kept in taps.
		/// </summary>
		public bool		bEnable;
		public double	threshold;
		public double	release_time;
		public double	attack_time;
		
		public FilterShape	shape;
		public double		freq;
		public double		Q;
		public	double	[] taps;

		/// <summary>
		/// iBand indexes four-entry default tables, so it must be 0–3. Band 0 is a 100 Hz low-pass,
		/// bands 1–2 are band-passes at 300 and 1500 Hz, and band 3 is a 4000 Hz high-pass.
		/// </summary>
		public LimiterSingleBandParams(int iBand, int SR)
		{
			// Frequency Curve is specified by netural curve
			double[]	freq_arr	= { 100,    300,    1500,    4000  };
			double[]	Q_arr		= { 1,      1,      1,       1     };
			FilterShape[]	shape_arr	= { FilterShape.LP, FilterShape.BP,	FilterShape.BP, 	FilterShape.HP  };

			// Only the first band starts enabled.
			bEnable				= (iBand == 0);
			threshold			= -1.0;
			// The 100 ms release and 10 ms attack are converted to the reference unit at sample
			// rate SR.
			release_time		= Utility.ConvertDelay(UMType.msec, 100, UMType.reference, SR);
			attack_time			= Utility.ConvertDelay(UMType.msec, 10, UMType.reference, SR);

			freq				= freq_arr[iBand];
			Q					= Q_arr[iBand];
			shape				= (FilterShape) shape_arr[iBand];
			taps				= new double[6];

            // Fills taps from the band's shape, frequency and Q.
            DSPWrapper.DesignLimiterBand_Wrapper(shape, freq, Q, taps, SR);
		}

		public bool SetLimits()
		{
			return false;
		}
		
		/// <summary>
		/// Copies the filter coefficients as well, so no redesign is needed after a copy.
		/// </summary>
		public void Copy(LimiterSingleBandParams src)
		{
			// Do a deep copy

			bEnable		= src.bEnable;
			threshold	= src.threshold;

			release_time = src.release_time;
			attack_time  = src.attack_time;
			
			freq		= src.freq;
			Q			= src.Q;
			shape		= src.shape;
			// A new six-element array is allocated each time, so src.taps must hold at least six
			// values.
			taps		= new double[6];
			Array.Copy(src.taps, taps, taps.Length);
		}
	}
	/// <summary>
	/// MultiBandParamsToTable for LimiterMultibandDialog
	/// </summary>
    public class LimiterMultibandParamsToTable : ParamsToTable
	{
        public new const int Lookahead = 1;			//	Adding Lookahead parameters

		/// <summary>
		/// Each band takes seven consecutive IDs starting at 2 + 7 × (band − 1). For example, band
		/// 3 starts at 16 (Enable_B3).
		/// </summary>
		public new const int Enable_B1 = 2;
		public new const int Threshold_B1 = 3;
		public new const int Attack_B1 = 4;
		public new const int Release_B1 = 5;
		public new const int Shape_B1 = 6;
		public new const int Freq_B1 = 7;
		public new const int Q_B1 = 8;
		
		public new const int Enable_B2 = 9;
		public new const int Threshold_B2 = 10;
		public new const int Attack_B2 = 11;
		public new const int Release_B2 = 12;
		public new const int Shape_B2 = 13;
		public new const int Freq_B2 = 14;
		public new const int Q_B2 = 15;

		public new const int Enable_B3 = 16;
		public new const int Threshold_B3 = 17;
		public new const int Attack_B3 = 18;
		public new const int Release_B3 = 19;
		public new const int Shape_B3 = 20;
		public new const int Freq_B3 = 21;
		public new const int Q_B3 = 22;
		
		public new const int Enable_B4 = 23;
		public new const int Threshold_B4 = 24;
		public new const int Attack_B4 = 25;
		public new const int Release_B4 = 26;
		public new const int Shape_B4 = 27;
		public new const int Freq_B4 = 28;
		public new const int Q_B4 = 29;
	}

	/// <summary>
	/// ChannelParams for MULTIBAND_LIMITER Wintune
	/// </summary>
	public class LimiterMultibandChannelParams
	{
		/// <summary>
		/// Holds CommonDef.NUMBAND_LIMITER bands. The band constructor's default tables limit that
		/// count to four.
		/// </summary>
		public LimiterSingleBandParams[]	band;
		public double						lookahead_time;

		public LimiterMultibandChannelParams(int SR)
		{
            band			= new LimiterSingleBandParams[CommonDef.NUMBAND_LIMITER];

            for (int i = 0; i < CommonDef.NUMBAND_LIMITER; i++)
                band[i] = new LimiterSingleBandParams(i, SR);

			// The lookahead starts at 0.5 ms, converted to the reference unit.
			lookahead_time	= Utility.ConvertDelay(UMType.msec, 0.5, UMType.reference, SR);
		}
		public bool SetLimits()
		{
            bool bChange = false;

            for (int i = 0; i < CommonDef.NUMBAND_LIMITER; i++)
                bChange |= band[i].SetLimits();

            return bChange;
		}
		
		/// <summary>
		/// Copies into the existing band objects, so both objects must hold NUMBAND_LIMITER bands.
		/// </summary>
		public void Copy(LimiterMultibandChannelParams src)
		{
			// Do a deep copy
            for (int i = 0; i < CommonDef.NUMBAND_LIMITER; i++)
                band[i].Copy(src.band[i]);

			lookahead_time = src.lookahead_time;
		}
	}

	/// <summary>
	/// ChannelParams for IIR_CROSSOVER Wintune
	/// </summary>
	public class IIRChannelParams
	{
		/// <summary>
		/// Lower and upper crossover frequencies, each with its own prototype and slope.
		/// </summary>
		public double		freq1;
		public double		freq2;
		public XoverProt	prot1;
		public XoverProt	prot2;
		public FilterShape	shape;
		public FilterSlope	slope1;
		public FilterSlope	slope2;
		public bool			phase_inv;

		// Derived member variables
		public int			nSez;		// Number of Valid Sez
		/// <summary>
		/// Room for CommonDef.IIRFILTER_MAXSEZ sections of six floats each. DesignIIRFilter_Wrapper
		/// writes the active sections into it.
		/// </summary>
		public float[]		taps;		// Coefficients of Valid Sez

		// Constructor and Destructor
        public IIRChannelParams(int ch, int SR)
		{
			// Inittalize cutoff frequencies using default cutoff frequency list

			double[] cutoff_freq_list = 
			{
				50,		100,	150,	200,	300,	400,	500,	600,	700,	800,	900,	
				10000,	11000,	12000,	13000,	14000,	15000
            };

			// Same clamped lookup as the FIR defaults. ch=0 gives 50 and 100. Any ch of 15 or more
			// gives 14000 and 15000.
			int cutoff_freq_index = Math.Min(ch, cutoff_freq_list.Length - 2);

			freq1		= cutoff_freq_list[cutoff_freq_index];
			freq2		= cutoff_freq_list[cutoff_freq_index + 1];

			// Initialize variables

			prot1		= XoverProt.Linkwitz;
			prot2		= XoverProt.Linkwitz;
			shape		= FilterShape.LP;
			slope1 = FilterSlope._12dBoct;
			slope2 = FilterSlope._12dBoct;
			phase_inv	= false;

			// Initialize derived variables

			nSez		= (int) slope2 / 6;
			// Every section starts with 1.0 at offset 3 and zeros elsewhere. That pattern remains
			// in slots the designer does not overwrite.
			taps		= new float[6 * CommonDef.IIRFILTER_MAXSEZ];
			for (int i = 0; i < CommonDef.IIRFILTER_MAXSEZ;i++)
				taps[i * 6 + 3] = 1.0f;

            // nSez is passed by ref, so after this call it holds the value the designer returns.
            DSPWrapper.DesignIIRFilter_Wrapper(shape, (float)freq1, prot1, (int)slope1, (float)freq2, prot2, (int)slope2, phase_inv, ref nSez, taps, SR);
		}

		/// <summary>
		/// Sets up a fixed 24 dB/oct Linkwitz crossover from the speaker type and crossover mode,
		/// then redesigns the taps.
		/// </summary>
		public void SetHomeTheaterXover(double freq, ZoneSideType type, ZoneXoverType xotype, int SR)
		{
			// Set shape
			FilterShape shape;
			// Only the low four bits of the side type are compared. A SubMono channel always gets
			// a 120 Hz low-pass, whatever freq was passed.
			if ((type & (ZoneSideType)0x0F) == ZoneSideType.SubMono)
			{
				shape = FilterShape.LP;
				freq = 120;
			}
			else if (xotype == ZoneXoverType.BASS_MANAGEMENT)
			{
				// In bass management, a frequency of 0 gives shape NO instead of a low-pass.
				shape = freq > 0.0 ? FilterShape.LP : FilterShape.NO;
			}
			else
			{
				// Otherwise a positive frequency gives a high-pass and zero gives all-pass.
				shape = freq > 0.0 ? FilterShape.HP : FilterShape.AP;
			}
			this.shape = shape;

			// Set frequency
			freq1 = freq;
			freq2 = freq;		// Not used but saved in file.
			// A zero frequency is stored as 80 Hz. Any shape other than AP or NO is forced to AP.
			// For example, bass management with freq 0 ends as NO at 80 Hz.
			if (freq == 0.0)
			{
				freq1 = 80;
				freq2 = 80;
				if (this.shape != FilterShape.AP && this.shape != FilterShape.NO)
					this.shape = FilterShape.AP;
			}

			// Set protoType
			prot1 = XoverProt.Linkwitz;
			prot2 = XoverProt.Linkwitz;

			// Set slope
			slope1 = FilterSlope._24dBoct;
			// Both slopes are fixed at 24 dB/oct. nSez is recomputed from slope2 before the design
			// call.
			slope2 = FilterSlope._24dBoct;

			// Set Inversion
			phase_inv = false;

			// Set nSez taps
			nSez = (int) slope2 / 6;
            // Uses this.shape, not the local variable, because the zero-frequency rule above may
            // have changed the shape.
            DSPWrapper.DesignIIRFilter_Wrapper(this.shape, (float)freq1, prot1, (int)slope1, (float)freq2, prot2, (int)slope2, phase_inv, ref nSez, taps, SR);
		}

		public bool SetLimits()
		{
			return false;
		}
		
		/// <summary>
		/// Copies only the settings and rebuilds nSez and taps through the designer, so SR must be
		/// the rate the taps are meant for.
		/// </summary>
		public void Copy(IIRChannelParams src, int SR)
		{
			// Do a deep copy

			freq1		= src.freq1;
			freq2		= src.freq2;
			prot1		= src.prot1;
			prot2		= src.prot2;
			shape		= src.shape;
			slope1		= src.slope1;
			slope2		= src.slope2;
			phase_inv	= src.phase_inv;
            // nSez enters this call with this object's current value, not a value derived from the
            // copied slope.
            DSPWrapper.DesignIIRFilter_Wrapper(shape, (float)freq1, prot1, (int)slope1, (float)freq2, prot2, (int)slope2, phase_inv, ref nSez, taps, SR);
		}
	}

	#region XoverParamsToTable
	/// <summary>
	/// ParamsToTable for XoverDialog
	/// </summary>
    public class XoverParamsToTable : ParamsToTable
	{
		/// <summary>
		/// The new modifier hides the base constants. The IDs 1–11 identify the crossover dialog's
		/// parameters, including the mixer value and subtraction.
		/// </summary>
		public new const int ModConnection			= 1;
		public new const int FreqLow				= 2;
		public new const int FreqHigh				= 3;

        public new const int SlopeLow				= 4;
		public new const int SlopeHigh				= 5;

        public new const int ProtoLow				= 6;
		public new const int ProtoHigh				= 7;

        public new const int Shape					= 8;
		public new const int PhInversion			= 9;

        public new const int Mixer_Value             = 10;
        public new const int Mixer_Subtraction       = 11;
	}
	#endregion // XoverParamsToTable
}
