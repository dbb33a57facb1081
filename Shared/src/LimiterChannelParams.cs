/*
 * Reset fills the defaults at construction, and Copy later overwrites them from another channel,
 * taking the enable flags and hardware link only when the given firmware revision allows.
 */
using System.Windows;
using System.Windows.Controls;
using CommonDefLibrary;

namespace Shared
{
	public class LimiterChannelParams
	{
		
		public bool bPeak;
		// Too high causes extra limiting when other limiters attenuate each other.
		// Peak limiter should be more flexible and allow higher levels.
		// Also: low value creates clipping when removed while level is still reduced.
		public double thPeak;
		public bool bRMS;
		public double thRMS;
		public double release_time;
		public double attack_time;
		public double lookahead_time;
		public double dsp_lookahead;
		
		public bool bUsedByLimHW;
		public int pinout_limhw;

		public LimiterChannelParams()
		{
			Reset();
		}

		public void Reset()
		{
			thPeak = -1.0;
			thRMS = -3.0;
			bPeak = true;
			bRMS = true;
			bUsedByLimHW = false;
			// Always set together with bUsedByLimHW false, here and in Copy's fallback.
			pinout_limhw = -1;
			 
			release_time = Utility.ConvertDelay(UMType.msec, 100.0, UMType.reference, 0.0);
			attack_time = Utility.ConvertDelay(UMType.msec, 10.0, UMType.reference, 0.0);
			lookahead_time = Utility.ConvertDelay(UMType.msec, 0.5, UMType.reference, 0.0);
			// Copy also re-derives this from lookahead_time instead of copying src.dsp_lookahead.
			dsp_lookahead = lookahead_time;
		}
		
		public bool SetLimits()
		{
			bool ret = false;
			return ret;
		}

		public void Copy(uint rev, LimiterChannelParams src)
		{
			thPeak = src.thPeak;
			thRMS = src.thRMS;
			release_time = src.release_time;
			attack_time = src.attack_time;
			lookahead_time = src.lookahead_time;
			dsp_lookahead = lookahead_time;
			// Applies when rev is at least the ADVLIMITER revision.
			if (CommonDef.GetFWRevChange(RevChange.ADVLIMITER) <= rev)
			{
				bRMS = src.bRMS;
				bPeak = src.bPeak;
				bUsedByLimHW = src.bUsedByLimHW;
				pinout_limhw = src.pinout_limhw;
			}
			else
			{
				bRMS = true;
				bPeak = true;
				bUsedByLimHW = false;
				pinout_limhw = -1;
				// Example: thPeak -2.0 with thRMS -1.0 leaves thRMS at -2.0.
				if (thRMS > thPeak)
				{
					thRMS = thPeak;	// increased range
				}
			}
		}
	}
}
