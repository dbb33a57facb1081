/*
 * Holds device-side configuration state: external hardware control positions and volumes with
 * binary save and load, amplifier pin settings with field-by-field comparison, and temporary
 * per-module parameter holders filled while parsing input and output modules. ExternalHWControl
 * writes a fixed sequence of ints and doubles. Its LoadFromFile reads that same sequence but skips
 * the blocks that older revisions lack, and derives values for some of them. Each DataCompare
 * method stops at the first differing field and appends a class prefix and the member name to
 * errstr. Each Tmp class pairs one parameter object with the use and bypass flags inherited from
 * ParseModule_AtomicInfo.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO;
using CommonDefLibrary;
using System.Linq.Expressions;

namespace Shared
{
	public class ExternalHWControl
	{
		/// <summary>
		/// Eight counts. CheckIsValid looks only at the first four, and a positive value in any of
		/// them marks the control valid.
		/// </summary>
		public int[] num_pos;
		public int[] curr_pos;
		/// <summary>
		/// Holds nine entries, one more than the other position arrays. When an older revision is
		/// loaded, element 0 feeds the volume_device fallback.
		/// </summary>
		public int[] curr_asterisk_pos;
		public UsedExtHWControl used_mask;
		public bool IsValid;
		public bool bUnsaved;
		// vol cb
		public bool bAsteriskOn;
		public bool bUserSetNeutral;
		public double subsat_balance;
		/// <summary>
		/// Null means no value is set. It is saved as an int flag followed by a double.
		/// </summary>
		public double? volume_onCB;
		// sys21
		public double volume_device;
		public double volume_group;
		public bool bSys_wXLR;

		/// <summary>
		/// in_mod and out_mod are passed only to UsedExtHWControl, and the arrays have fixed sizes.
		/// IsValid stays false until CheckIsValid runs, which LoadFromFile does at its end.
		/// </summary>
		public ExternalHWControl(int in_mod, int out_mod)
		{
			num_pos = new int[8];
			curr_pos = new int[8];
			curr_asterisk_pos = new int[9];

			used_mask = new UsedExtHWControl(in_mod, out_mod);
			bUnsaved = false;
			IsValid = false;
			bAsteriskOn = false;
			ResetVBInfo();
		}
		/// <summary>
		/// Resets only the volume and sys21 fields. Positions, the asterisk flag, the mask and the
		/// unsaved flag are left as they are.
		/// </summary>
		public void ResetVBInfo()
		{
			bUserSetNeutral = false;
			subsat_balance = 0;
			volume_onCB = null;
			volume_device = 0;
			volume_group = 0;
			bSys_wXLR = false;
		}
		/// <summary>
		/// Copies values into the existing arrays instead of replacing them, so other references to
		/// these arrays see the new contents. Array.Copy uses this instance's lengths, so each
		/// source array must be at least that long.
		/// </summary>
		public void Copy(ExternalHWControl src)
		{
			Array.Copy(src.num_pos, num_pos, num_pos.Length);
			Array.Copy(src.curr_pos, curr_pos, curr_pos.Length);
			Array.Copy(src.curr_asterisk_pos, curr_asterisk_pos, curr_asterisk_pos.Length);


			used_mask.Copy(src.used_mask);
			IsValid = src.IsValid;
			bUnsaved = src.bUnsaved;
			bAsteriskOn = src.bAsteriskOn;
			bUserSetNeutral = src.bUserSetNeutral;
			subsat_balance = src.subsat_balance;
            volume_onCB = src.volume_onCB;
            volume_device = src.volume_device;
            volume_group = src.volume_group;
			bSys_wXLR = src.bSys_wXLR;
		}
		/// <summary>
		/// Order written: 8 num_pos, 8 curr_pos, 9 curr_asterisk_pos, then bools as int 1 or 0,
		/// subsat_balance, the volume_onCB flag and value, volume_device, volume_group, bSys_wXLR,
		/// and finally used_mask. LoadFromFile reads in exactly this order, so a change here must
		/// be mirrored there. IsValid and bUnsaved are not written.
		/// </summary>
		public void SaveInFile(System.IO.BinaryWriter bw, int manid)
		{
			for (int i = 0; i < 8; i++)
				bw.Write(num_pos[i]);
			for (int i = 0; i < 8; i++)
				bw.Write(curr_pos[i]);
			for (int i = 0; i < 9; i++)
				bw.Write(curr_asterisk_pos[i]);
			bw.Write(bAsteriskOn ? 1 : 0);
			bw.Write(bUserSetNeutral ? 1 : 0);
			bw.Write(subsat_balance);
			if (volume_onCB.HasValue == true)
			{
				bw.Write((int)1);
                bw.Write(volume_onCB.Value);
			}
			else
			{
				// A null volume still writes a flag of 0 and a placeholder double, so the record
				// has the same length whether or not a value is set.
				bw.Write((int)0);
				bw.Write((double)0);
			}
			bw.Write(volume_device);
			bw.Write(volume_group);
			bw.Write(bSys_wXLR ? 1 : 0);

			used_mask.SaveInFile(bw, manid);
		}
        /// <summary>
        /// Sets IsValid to true if any of num_pos[0] to num_pos[3] is positive; entries 4 to 7 are
        /// ignored. For example {0,0,3,0,...} gives true, and all zeros or negatives give false.
        /// </summary>
        public void CheckIsValid()
        {
            IsValid = false;
            if (num_pos[0] > 0)
            {
                IsValid = true;
                return;
            }
            if (num_pos[1] > 0)
            {
                IsValid = true;
                return;
            }
            if (num_pos[2] > 0)
            {
                IsValid = true;
                return;
            }
            if (num_pos[3] > 0)
            {
                IsValid = true;
                return;
            }
            return;
        }
        /// <summary>
        /// Reads in the SaveInFile order, and each block is read only when rev reaches its
        /// RevChange threshold. Fields whose block is skipped are not read from the stream.
        /// curr_asterisk_pos, bAsteriskOn, bUserSetNeutral and subsat_balance keep whatever they
        /// held before the call. volume_onCB and the sys21 fields are assigned in both branches.
        /// </summary>
        public void LoadFromFile(System.IO.BinaryReader br, int rev, int manid)
        {
            for (int i = 0; i < 8; i++)
                num_pos[i] = br.ReadInt32();
            for (int i = 0; i < 8; i++)
                curr_pos[i] = br.ReadInt32();
            if (rev >= RevChange.SOLNEREX_VCB)
            {
                for (int i = 0; i < 9; i++)
                    curr_asterisk_pos[i] = br.ReadInt32();
            }
            if (rev >= RevChange.SOLNEREX_VCB_phase2)
            {
                bAsteriskOn = (br.ReadInt32() == 1);
            }
            if (rev >= RevChange.SOLNEREX_VCB_phase3)
            {
                bUserSetNeutral = br.ReadInt32() == 1;
                subsat_balance = br.ReadDouble();
            }
            if (rev >= RevChange.HEDDVOLUME_FLOAT)
            {
                // Both the flag and the double are read before the flag is tested, which keeps the
                // stream aligned when the flag is 0.
                int _1 = br.ReadInt32();
                double _2 = br.ReadDouble();
                if (_1 == 1)
                {
                    
                    volume_onCB = _2;
                }
                else
                {
                    volume_onCB = null;
                }
            }
            else
            {
                volume_onCB = null;
            }
            if (rev >= RevChange.SOLNEREX_SYS21_HANDLE)
            {
                volume_device = br.ReadDouble();
                volume_group = br.ReadDouble();
                bSys_wXLR = br.ReadInt32() == 1;
            }
            else
            {
                // Without stored sys21 data, the device volume comes from volume_onCB if one is
                // set, otherwise from curr_asterisk_pos[0] minus 13. For example, 13 gives 0 and 1
                // gives -12.
                volume_device = volume_onCB.HasValue ? volume_onCB.Value : ((double)curr_asterisk_pos[0]-1-12);
                volume_group = 0;
                bSys_wXLR = false;
            }
            
            used_mask.LoadFromFile(br, rev, manid);
            // IsValid is not stored in the file and is recomputed from the loaded num_pos.
            CheckIsValid();
        }
	}

	/// <summary>
	/// Per-pin amplifier settings: power and enable flags, gain, max voltage and impedance each
	/// with a lock flag, channel indices, status-query flags, and the list of available amplifiers.
	/// </summary>
	public class PinAmpliConfig
	{
		public bool powermute;
		public bool powerdown;
		public bool enable;
		public double gain;
		public bool gain_bLock;	// for IC AMP	
		public double maxvolt;
		public bool maxvolt_bLock;
		public int resistance;
		public double impedance;	// dedicated option: Windows
		public bool impedance_bLock;
		public int enable_ch;
		public int powerdown_ch;
		public int powermute_ch;
		public int overcurr_ch;
		public int overtemp_ch;
		public int protection_ch;
		public int clip_ch;
		public int temp_ch;
		// HW status query..
		public bool bRealV;		// HW Status Query: DEP
		public bool bRealA;		// HW Status Query: DEP
		public AvailableAmpliList available_ampli;
		
		/// <summary>
		/// Reset sets enable, the power flags, gain and maxvolt. The constructor then sets
		/// resistance 8, impedance 20 and every channel index to -1.
		/// </summary>
		public PinAmpliConfig()
		{
			Reset();
			resistance = 8;
			impedance = 20;
			enable_ch = -1;
			powerdown_ch = -1;
			powermute_ch = -1;
			overcurr_ch = -1;
			overtemp_ch = -1;
			protection_ch = -1;
			clip_ch = -1;
			temp_ch = -1;
			bRealV = false;
			bRealA = false;

			// Do NOT set "true" by default,
			// Parser should be based on XML data save.
			// If no XML data, it is NOT actually locked.
			gain_bLock = false;	// for IC AMP	
			maxvolt_bLock = false;	// for CLASSD AMP	
			impedance_bLock = false;	// for Win
			available_ampli = new AvailableAmpliList();
		}
		/// <summary>
		/// Copies only the power and enable flags, resistance, and those of gain, maxvolt and
		/// impedance whose lock flag on this destination instance is false; a locked value keeps
		/// its own setting. Channel indices, bRealV, bRealA, the lock flags and available_ampli are
		/// not copied.
		/// </summary>
		public void Copy(PinAmpliConfig src)
		{
			powermute = src.powermute;
			powerdown = src.powerdown;
			enable = src.enable;
            if(gain_bLock == false)
                gain = src.gain;
            if(maxvolt_bLock == false)
                maxvolt = src.maxvolt;
			resistance = src.resistance;
			if(impedance_bLock == false)
				impedance = src.impedance;
		}
		/// <summary>
		/// Compares fields in a fixed order and returns false at the first difference, after
		/// appending "PinAmpliConfig: " and the member name to errstr; later fields are not
		/// checked. errstr is appended to, never cleared. Doubles are compared with exact equality.
		/// It also compares fields that Copy leaves untouched, such as the channel indices and lock
		/// flags.
		/// </summary>
		public bool DataCompare(PinAmpliConfig src, ref string errstr)
		{
			if(powermute != src.powermute)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => powermute);
				return false;
			}
			if(powerdown != src.powerdown)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => powerdown);
				return false;
			}
			if(enable != src.enable)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => enable);
				return false;
			}
			if(gain != src.gain)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => gain);
				return false;
			}
			if(maxvolt != src.maxvolt)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => maxvolt);
				return false;
			}
			if(resistance != src.resistance)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => resistance);
				return false;
			}
			if(impedance != src.impedance)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => impedance);
				return false;
			}
			if(enable_ch != src.enable_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => enable_ch);
				return false;
			}
			if(powerdown_ch != src.powerdown_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => powerdown_ch);
				return false;
			}
			if(powermute_ch != src.powermute_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => powermute_ch);
				return false;
			}
			if(overcurr_ch != src.overcurr_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => overcurr_ch);
				return false;
			}
			if(overtemp_ch != src.overtemp_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => overtemp_ch);
				return false;
			}
			if(protection_ch != src.protection_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => protection_ch);
				return false;
			}
			if(clip_ch != src.clip_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => clip_ch);
				return false;
			}
			if (temp_ch != src.temp_ch)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => temp_ch);
				return false;
			}
			if (bRealV != src.bRealV)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => bRealV);
				return false;
			}
			if (bRealA != src.bRealA)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => bRealA);
				return false;
			}
			if (impedance_bLock != src.impedance_bLock)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => impedance_bLock);
				return false;
			}
			if (gain_bLock != src.gain_bLock)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => gain_bLock);
				return false;
			}
			if (maxvolt_bLock != src.maxvolt_bLock)
			{
				errstr += "PinAmpliConfig: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => maxvolt_bLock);
				return false;
			}
			// The nested comparison appends its own prefix and member name to errstr.
			if (available_ampli.DataCompare(src.available_ampli, ref errstr) == false)
				return false;
			return true;
		}

		/// <summary>
		/// Leaves resistance, impedance, the channel indices and the lock flags unchanged.
		/// </summary>
		public void Reset()
		{
			enable = true;
			powermute = false;
			powerdown = false;
            gain = 30;
            maxvolt = 100;
		}
	}
	/// <summary>
	/// Fixed table of 49 ints plus two flags; a new instance is marked empty and not fixed.
	/// </summary>
	public class AvailableAmpliList
	{
		public int[] list;		// List of AMPLI Gain Table Index with Percentage
		public bool bEmptyAmpli;	// DSP Side
		public bool bFixedAmpli;	// DSP Side

		public AvailableAmpliList()
		{
			bEmptyAmpli = true;
			bFixedAmpli = false;
			list = new int[49];
		}
		/// <summary>
		/// Always copies 49 entries, so both lists must hold at least 49.
		/// </summary>
		public void Copy(AvailableAmpliList src)
		{
			bEmptyAmpli = src.bEmptyAmpli;
			bFixedAmpli = src.bFixedAmpli;
			Array.Copy(src.list, list, 49);
		}
		/// <summary>
		/// The loop runs over this list's length, so src.list must be at least as long. A
		/// difference reports the member name "list" without the index.
		/// </summary>
		public bool DataCompare(AvailableAmpliList src, ref string errstr)
		{
			if (bEmptyAmpli != src.bEmptyAmpli)
			{
				errstr += "AvailableAmpliList: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => bEmptyAmpli);
				return false;
			}
			if (bFixedAmpli != src.bFixedAmpli)
			{
				errstr += "AvailableAmpliList: ";
				errstr += LogManager.MemberInfoGetting.GetMemberName(() => bFixedAmpli);
				return false;
			}
			for (int i = 0; i < list.Length; i++)
			{
				if (list[i] != src.list[i])
				{
					errstr += "AvailableAmpliList: ";
					errstr += LogManager.MemberInfoGetting.GetMemberName(() => list);
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Use and bypass flags shared by every Tmp wrapper below; both default to false.
	/// </summary>
	public class ParseModule_AtomicInfo
	{
		public bool bUse;
		public bool bBypass;
	}
	/// <summary>
	/// eqtype defaults to Unknown when the caller does not give one.
	/// </summary>
	public class EQChannelParamsTmp : ParseModule_AtomicInfo
	{
		public EQChannelParams param;
		public EQChannelParamsTmp(int SR, EQType eqtype = EQType.Unknown)
		{
			param = new EQChannelParams(SR, eqtype);
		}
	}
	/// <summary>
	/// dir is passed on to GainChannelParams; the input holder passes 0 and the output holder
	/// passes 1.
	/// </summary>
	public class GainChannelParamsTmp : ParseModule_AtomicInfo
	{
		public GainChannelParams param;
		public GainChannelParamsTmp(int dir)
		{
			param = new GainChannelParams(dir);
		}
	}
	public class DelayChannelParamsTmp : ParseModule_AtomicInfo
	{
		public DelayChannelParams param;
		public DelayChannelParamsTmp()
		{
			param = new DelayChannelParams();
		}
	}
	public class MixerChannelParamsTmp : ParseModule_AtomicInfo
	{
		public MixerChannelParams param;
		public MixerChannelParamsTmp(int nch)
		{
			param = new MixerChannelParams(nch);
		}
	}
	public class NMaskingChannelParamsTmp : ParseModule_AtomicInfo
	{
		public NMaskingChannelParams param;
		public NMaskingChannelParamsTmp(int numch)
		{
			param = new NMaskingChannelParams(numch);
		}
	}
	public class VBassChannelParamsTmp : ParseModule_AtomicInfo
	{
		public VBassChannelParams param;
		public VBassChannelParamsTmp(int SR)
		{
			param = new VBassChannelParams(SR);
		}
	}
	public class IIRChannelParamsTmp : ParseModule_AtomicInfo
	{
		public IIRChannelParams param;
		public IIRChannelParamsTmp(int ch, int SR)
		{
			param = new IIRChannelParams(ch, SR);
		}
	}
	public class ANCChannelParamsTmp : ParseModule_AtomicInfo
	{
		public ANCChannelParams param;
		public ANCChannelParamsTmp()
		{
			param = new ANCChannelParams();
		}
	}
    public class Audio3DChannelParamsTmp : ParseModule_AtomicInfo
    {
        public Audio3DChannelParams param;
        public Audio3DChannelParamsTmp(int SR)
        {
            param = new Audio3DChannelParams(SR);
        }
    }
	public class GenericModuleParamTmp : ParseModule_AtomicInfo
	{
		public GenericModuleParam param;
		public GenericModuleParamTmp()
		{
			param = new GenericModuleParam();
		}
	}
	public class LimiterChannelParamsTmp : ParseModule_AtomicInfo
	{
		public LimiterChannelParams param;
		public LimiterChannelParamsTmp()
		{
			param = new LimiterChannelParams();
		}
	}
	public class LimiterMultibandChannelParamsTmp : ParseModule_AtomicInfo
	{
		public LimiterMultibandChannelParams param;
		public LimiterMultibandChannelParamsTmp(int SR)
		{
			param = new LimiterMultibandChannelParams(SR);
		}
	}
	public class CompressorChannelParamsTmp : ParseModule_AtomicInfo
	{
		public CompressorChannelParams param;
		public CompressorChannelParamsTmp()
		{
			param = new CompressorChannelParams();
		}
	}
	public class EQDynamicChannelParamsTmp : ParseModule_AtomicInfo
	{
		public EQDynamicChannelParams param; 
		public EQDynamicChannelParamsTmp(int SR)
		{
			param = new EQDynamicChannelParams(SR);
		}
	}
	public class FIRChannelParamsTmp : ParseModule_AtomicInfo
	{
		public FIRChannelParams param;
		/// <summary>
		/// The first argument to FIRChannelParams is always 0 here; only the sample rate varies.
		/// </summary>
		public FIRChannelParamsTmp(int SR)
		{
			param = new FIRChannelParams(0, SR);
		}
	}
	public class PhaseInvChannelParamsTmp : ParseModule_AtomicInfo
	{
		public PhaseInvChannelParams param;
		public PhaseInvChannelParamsTmp()
		{
			param = new PhaseInvChannelParams();
		}
	}

	/// <summary>
	/// Parsed parameter blocks for one input module, each with its own use and bypass flags, plus
	/// mute, link and display-filter lists.
	/// </summary>
	public class ParseInMod_TmpData
	{
		public EQChannelParamsTmp eq;
		public GainChannelParamsTmp gain;
		public DelayChannelParamsTmp delay;
		public MixerChannelParamsTmp mixer;
		public NMaskingChannelParamsTmp nmask;
		public VBassChannelParamsTmp vbass;	
		public IIRChannelParamsTmp iir;	
		public ANCChannelParamsTmp anc;	
        public Audio3DChannelParamsTmp audio3D;
		public GenericModuleParamTmp module_param;
		public bool bMute;
		public List<int> link_list;
		public List<bool> hidden_list;		// QC checker display filter -2014.04.19
        public List<bool> apphidden_list;   // Shown/Hide by external app -2014.05.19
        public List<bool> overviewshown_list;	// Overview GUI display filter 2015.12.16
		public double hometheater_xofreq;


		/// <summary>
		/// SR sets the sample rate of every rate-dependent block. numpin sizes the mixer and nummod
		/// sizes the noise-masking block. All lists start empty and hometheater_xofreq starts at 0.
		/// </summary>
		public ParseInMod_TmpData(int SR, int numpin, int nummod)
		{
			eq = new EQChannelParamsTmp(SR);
			gain = new GainChannelParamsTmp(0);
			delay = new DelayChannelParamsTmp();
			mixer = new MixerChannelParamsTmp(numpin);
			nmask = new NMaskingChannelParamsTmp(nummod);
			vbass = new VBassChannelParamsTmp(SR);
			iir = new IIRChannelParamsTmp(0, SR);
			anc = new ANCChannelParamsTmp();
            audio3D = new Audio3DChannelParamsTmp(SR);
			module_param = new GenericModuleParamTmp();
			bMute = false;
			link_list = new List<int>();
			hidden_list = new List<bool>();		// QC checker display filter -2014.04.19
            apphidden_list = new List<bool>();  // Shown/Hide by external app -2014.05.19
            overviewshown_list = new List<bool>();  // Overview GUI display filter 2015.12.16
			hometheater_xofreq = 0;
		}
	}
	/// <summary>
	/// Output counterpart of ParseInMod_TmpData. It has two EQ stages and the dynamics, FIR and
	/// phase blocks in place of the mixer and input-only blocks. bSolo and bMute keep the default
	/// false.
	/// </summary>
	public class ParseOutMod_TmpData
	{
		public bool bSolo;
		public bool bMute;
		public EQChannelParamsTmp eqout1;
		public EQChannelParamsTmp eqout2;
		public GainChannelParamsTmp gain;
		public DelayChannelParamsTmp delay;
		public LimiterChannelParamsTmp limiter;
		public LimiterMultibandChannelParamsTmp multilim;
		public CompressorChannelParamsTmp compressor; 
		public EQDynamicChannelParamsTmp eqdyn; 
		public FIRChannelParamsTmp fir;
		public PhaseInvChannelParamsTmp phase;
		public GenericModuleParamTmp module_param;
		public List<int> link_list;
		public List<bool> hidden_list;		// QC checker display filter -2014.04.19
        public List<bool> apphidden_list;   // Shown/Hide by external app -2014.05.19
        public List<bool> overviewshown_list;   // Overview GUI display filter 2015.12.16
		public ParseOutMod_TmpData(int SR)
		{
			eqout1 = new EQChannelParamsTmp(SR);
			eqout2 = new EQChannelParamsTmp(SR);
			gain = new GainChannelParamsTmp(1);
			delay = new DelayChannelParamsTmp();
			limiter = new LimiterChannelParamsTmp();
			multilim = new LimiterMultibandChannelParamsTmp(SR);
			compressor = new CompressorChannelParamsTmp(); 
			eqdyn = new EQDynamicChannelParamsTmp(SR); 
			fir = new FIRChannelParamsTmp(SR);
			phase = new PhaseInvChannelParamsTmp();
			module_param = new GenericModuleParamTmp();
			link_list = new List<int>();
			hidden_list = new List<bool>();		// QC checker display filter -2014.04.19
            apphidden_list = new List<bool>();  // Shown/Hide by external app -2014.05.19
            overviewshown_list = new List<bool>();  // Overview GUI display filter 2015.12.16
		}
	}
	/// <summary>
	/// Describes one mixer link: a level, a matrix type, two channel indices and a create flag.
	/// </summary>
	public class MixerConnectionInfo
	{
		public int lv;
		public MixerMatrixType type;
		public int idxch1;
		public int idxch2;
		public bool bCreate;
		public MixerConnectionInfo(int _lv, MixerMatrixType t, int i1, int i2, bool _bCreate)
		{
			lv = _lv;
			type = t;
			idxch1 = i1;
			idxch2 = i2;
			bCreate = _bCreate;
		}
		/// <summary>
		/// Copies each field from src into a new instance.
		/// </summary>
		public MixerConnectionInfo(MixerConnectionInfo src)
		{
			lv = src.lv;
			type = src.type;
			idxch1 = src.idxch1;
			idxch2 = src.idxch2;
			bCreate = src.bCreate;
		}
	}

	/// <summary>
	/// Four ints identifying an admin channel. The constructor sets all four to the same initval.
	/// </summary>
	public class AdminChInfo
	{
		public int idx;		// index
		public int ch;	// DSP ch
		public int item;		// INxx, OUxx, SPxx
		public int mode;		// 1 PT, G, E, M3, D, F, I, LR, LM, MM, MR, L, M, H, P, A

		public AdminChInfo(int initval)
		{
			idx = initval;
			ch = initval;
			item = initval;
			mode = initval;
		}
		public void CopyFrom(AdminChInfo src)
		{
			idx = src.idx;
			ch = src.ch;
			item = src.item;
			mode = src.mode;
		}
	}
	/// <summary>
	/// Plain holder with no constructor. model starts at its default value and both path strings
	/// are null until assigned.
	/// </summary>
	public class ManProdTest_FileInfo
	{
		public int idx;
		public SOLNEREXModel model;
		public string path_fw;
		public string path_conf;
	}
}
