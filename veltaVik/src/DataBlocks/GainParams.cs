/*
 * Stores per-channel gain and limiter settings for a device. The settings are kept separately for
 * each live slot `lv`, with one channel object per channel up to `NumMod`. Each class serves them
 * to a table view by numeric id, resets, copies and loads them, and sends changed channels through
 * `nucore.DSPSendCommand` when asked. The binary save and load methods write fields in a fixed
 * order, and the loaders branch on the file revision to skip missing fields or fill in defaults.
 * `GainParams` also keeps a hardware preset table per channel; its size comes from a bit mask of
 * used controls, and `LoadHWPreset` copies the entry picked by the current control positions into
 * a live slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Shared;
using CommonDefLibrary;   // Common definitions

namespace veltaVik.DataBlocks
{
	public class GainParams : GenericBlockParams
	{
		#region parameters
		/// <summary>
		/// Opcode passed to `DSPSendCommand` for every gain update this class sends.
		/// </summary>
		private const int GAIN_SET_OPCODE = 65285;

		/// <summary>
		/// The gain settings of one live slot, with one entry per channel, each built with the
		/// block direction.
		/// </summary>
		private class GainPresetParams
		{
			public GainChannelParams[] channel;
			public GainPresetParams(int dir,int numch)
			{
				channel = new GainChannelParams[numch];
				for (int i=0;i<numch;i++)
					channel[i] = new GainChannelParams(dir);
			}
		}

		/// <summary>
		/// Indexed by live slot; the constructor fills every slot below `NumLive`, so later methods
		/// index it without a null check.
		/// </summary>
		private GainPresetParams[] live;
		#endregion

		#region Hardware preset parameters
		/// <summary>
		/// For each channel, a flat array with one preset per combination of positions of the used
		/// hardware controls, plus that channel's eight used-control flags.
		/// </summary>
		private class GainHWPresetParams
		{
			public GainChannelParams[][] channel;
			public bool[][] preset_used;

			public GainHWPresetParams(int numch, int dir, byte[] prmask, ExternalHWControl hwctrl)
			{
				channel = new GainChannelParams[numch][];
				preset_used = new bool[numch][];
				for (int ch=0;ch<numch;ch++)
				{
					preset_used[ch] = new bool[8];
					int? preset_num = null;
					for (int i=0;i<8;i++)
					{
						bool bUsed = false;
						// Bit i of `prmask[ch]` marks control i as used; channels past the end of
						// the mask get no used bits.
						if (ch < prmask.Length)
							bUsed = ((prmask[ch] >> i) & 0x01) == 1;
						preset_used[ch][i] = bUsed;
						if (bUsed)
						{
							// `preset_num` starts as null, so a channel with no used bits is told
							// apart from one with a count.
							if (preset_num == null)
								preset_num = 1;
							// The count is the product of `num_pos` over the used bits; with bits
							// 0 and 2 set, `num_pos[0]`=3 and `num_pos[2]`=4, the channel gets 12
							// presets.
							preset_num *= hwctrl.num_pos[i];
						}
					}
					// A channel with no used bits keeps a null array, which every getter checks
					// before indexing.
					if (preset_num != null)
					{
						channel[ch] = new GainChannelParams[preset_num.Value];
						for (int i=0;i<preset_num;i++)
							channel[ch][i] = new GainChannelParams(dir);
					}
				}
			}
		}
		#endregion

		#region methods
		public GainParams(NUCoreApp obj, DeviceParams dev, ApplicationTab _my_tab, int _dir)
			: base(obj, dev, _my_tab, _dir)
		{
			// Every slot is built with defaults and nothing is sent to the device during
			// construction.
			live = new GainPresetParams[NumLive];
			for (int lv=0;lv<NumLive;lv++)
				SetDefaultParams(lv, false);
		}
		
		// table
		public override List<int> GetParamsToTableList(int lv,int ch)
		{
			var res = new List<int>();
			// Id 0 has no case in this class and relies on the base implementation for its label
			// and value.
			res.AddRange(new int[] { 
				0,
				1,    // gain
				2	  // phase inv
			});
			return res;
		}
		public override string GetParamsToTableLabel(int id,int lv,int ch)
		{
			// A non-empty label from the base class wins; the local ids apply only when the base
			// returns empty.
			string res = base.GetParamsToTableLabel(id,lv,ch);
			if (res != string.Empty)
				return res;
			else
			{
				switch (id)
				{
				case 1:
					return "Gain";
				case 2:
					return "Ph. Inversion";
				}
			}
			return string.Empty;
		}
		public override string GetParamsToTableCustomUM(int id)
		{
			string res = base.GetParamsToTableCustomUM(id);
			if (res != string.Empty)
				return res;
			else
			{
				if (id == 1)
					return "dB";
			}
			return string.Empty;
		}
		public override object GetParamsToTable(int lv,int ch,int id,ref ToTableDataType type)
		{
			// An out-of-range slot or channel gives null, the same result as an unknown id.
			if (lv >= NumLive) return null;
			if (ch >= NumMod) return null;
			//
			object res = base.GetParamsToTable(lv,ch,id,ref type);
			if (res != null) return res;
			else
			{
				switch (id)
				{
					case 1:
						type = ToTableDataType._double;
						// The value is returned boxed, and `type` tells the caller how to unbox
						// it.
						return live[lv].channel[ch].gain;
					case 2:
						type = ToTableDataType._bool;
						return live[lv].channel[ch].bPhaseInv;
				}
			}
			return null;		
		}
		/// <summary>
		/// Returns the stored live object itself, a reference type, so a caller's changes to it
		/// alter the live state directly.
		/// </summary>
		public override object GetParams(int lv, int ch)
		{
			if (lv >= NumLive) return null;
			if (ch >= NumMod) return null;
			if (ch < 0) return null;
			//
			return live[lv].channel[ch];
		}
		
		// SetDefault
		public override void SetDefaultParams(int lv, bool bSendDSP)
		{
			if (lv >= NumLive) return;
			// Replaces the whole slot with defaults; when sending, the per-channel overload
			// recreates each channel again and sends one command per channel.
			live[lv] = new GainPresetParams(direction,NumMod);
			if (bSendDSP)
			{
				for (int i=0;i<NumMod;i++)
					SetDefaultParams(lv,i,bSendDSP);
			}
		}
		public override void SetDefaultParams(int lv, int ch, bool bSendDSP)
		{
			if (lv >= NumLive) return;
			if (ch >= NumMod) return;
			if (ch < 0) return;
			//
			var b = new bool[NumMod];
			if (ch >= 0)
			{
				live[lv].channel[ch] = new GainChannelParams(direction);
				if (bSendDSP && ch < NumMod)
				{
					b[ch] = true;
					nucore.DSPSendCommand(device.SN, false, GAIN_SET_OPCODE, lv,
											b, (int)my_tab, live[lv].channel[ch], null);
				}
			}
			else
			{
				foreach (int i in nucore.ChannelSelList)
				{
					if (i != -1)
					{
						live[lv].channel[i] = new GainChannelParams(direction);
						if (bSendDSP && ch < NumMod)
						{
							b[i] = true;
							nucore.DSPSendCommand(device.SN, false, GAIN_SET_OPCODE, lv,
													b, (int)my_tab, live[lv].channel[i], null);
						}
					}
				}
			}
		}
		
		// copy
		public override void CopyParams(int dstlv, int dstch, object lParam, object p, bool bSendDSP)
		{
			if (p == null) return;
			//
			LoadParams(dstlv, dstch, (int)lParam, p, bSendDSP);
		}
		public override void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP)
		{
			if (p == null) return;
			if (lv >= NumLive) return;
			if (ch >= NumMod) return;
			if (ch < 0) return;
			//
			(p as GainChannelParams).SetLimits();
			live[lv].channel[ch].Copy(p as GainChannelParams);
			// A command is sent only when sending is requested and the device reports the channel
			// as active for this tab.
			if (bSendDSP && device.IsActiveIfLight(my_tab, ch))
			{
				var b = new bool[NumMod];
				b[ch] = true;
				nucore.DSPSendCommand(device.SN, false, GAIN_SET_OPCODE, lv, b, (int)my_tab, live[lv].channel[ch], null);
			}
		}
		
		// config
		public override bool SaveLiveMemDataInXML(XmlDocument xml, XmlNode pMain, int lv, int ch)
		{
			XmlNode node = xml.CreateElement("Block");
			// The gainin tab writes a block named `GainIn`; any other tab writes `GainOut`.
			WriteXMLHeader(xml, node,
				(my_tab == ApplicationTab.gainin ? "GainIn" : "GainOut"),
				lv, ch);
			WriteXMLParams(xml, node, "Gain", "N1", live[lv].channel[ch].gain, null);
			WriteXMLBool(xml, node, "PhaseInv", live[lv].channel[ch].bPhaseInv);
			//
			pMain.AppendChild(node);
			return true;
		}
		/// <summary>
		/// Record layout: gain as an 8-byte double, then phase inversion as a 4-byte int (1 or 0),
		/// so each channel takes 12 bytes.
		/// </summary>
		private void SaveInFile(BinaryWriter fp, GainChannelParams param)
		{
			fp.Write(param.gain);
			int i = param.bPhaseInv ? 1 : 0;
			fp.Write(i);
		}
		public override void SaveLiveMemDataInFile_Binary(BinaryWriter fp, int lv, int ch, int manid)
		{
			if (lv < 0) return;
			if (lv >= NumLive) return;
			int chs = ch; int chg = ch+1;
			// A channel of -1 writes every channel from 0 to `NumMod` - 1 in order.
			if (ch == -1) { chs = 0; chg = NumMod; }
			for (int i=chs;i<chg;i++)
				SaveInFile(fp,live[lv].channel[i]);
		}
		private bool LoadFromFile(int rev, BinaryReader fp, GainChannelParams tmp)
		{
			tmp.gain = fp.ReadDouble();
			// Files older than `INVPHASE_onGAIN` hold only the gain double, so phase inversion
			// defaults to false; any stored int other than 1 also reads as false.
			if (rev >= RevChange.INVPHASE_onGAIN)
			{
				int i = fp.ReadInt32();
				tmp.bPhaseInv = ((i == 1) ? true : false);
			}
			else
				tmp.bPhaseInv = false;
			return true;
		}
		public override bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
		{
			// From `BLOCK_NUMCHMAX` on, an out-of-range slot returns without reading. Older files
			// still have their records read here, and `LoadParams` then drops them.
			if (rev >= RevChange.BLOCK_NUMCHMAX)
			{
				if (lv >= NumLive)
					return true;
			}
			//
			int chs = ch; int chg = ch+1;
			if (ch == -1)
			{
				chs = 0;
				chg = NumMod;
				// Older files store `NumChMax` channels per block, so with -1 the loop covers that
				// count instead of `NumMod`.
				if (rev < RevChange.BLOCK_NUMCHMAX)
					chg = NumChMax;
			}
			for (int i=chs;i<chg;i++)
			{
				var tmp = new GainChannelParams(direction);
				// With `NumChMax`=4, `NumMod`=8 and ch=-1 on a newer file, channels 0-3 are read
				// and applied and channels 4-7 are reset to defaults. A negative `lv` reads the
				// records but stores nothing.
				if (i < NumChMax)
				{
					LoadFromFile(rev,fp,tmp);
					if (lv >= 0 && i < NumMod)
						LoadParams(lv,i,0,tmp,false);
				}
				else if (lv >= 0)
					SetDefaultParams(lv,i,false);
			}
			return true;
		}
		#endregion

		#region hardware preset methods
		/// <summary>
		/// Null until `InitHWPreset` or `UpdateHWPreset` runs. The getters then return null or 0,
		/// but the set-default, copy and per-index load methods index it directly, so they must run
		/// after initialisation.
		/// </summary>
		private GainHWPresetParams hwpreset;
		public override void InitHWPreset(byte[] prmask)
		{
			// Rebuilds the table from the mask and then resets every existing preset to defaults.
			hwpreset = new GainHWPresetParams(NumMod,direction,prmask,device.extHWctr);
			SetDefaultHWPreset();
		}
		/// <summary>
		/// Without an existing table this behaves like `InitHWPreset`. Otherwise it resizes each
		/// channel and keeps its preset values by index: growing from 6 to 12 keeps 0-5 and
		/// defaults 6-11, while shrinking from 12 to 4 keeps 0-3.
		/// </summary>
		public override void UpdateHWPreset(byte[] prmask)
		{
			if (hwpreset == null)
			{
				InitHWPreset(prmask);
				return;
			}

			for (int ch=0;ch<NumMod;ch++)
			{
				bool[] used = new bool[8];
				int? preset_num = null;
				for (int i=0;i<8;i++)
				{
					bool bUsed = false;
					if (ch < prmask.Length)
						bUsed = ((prmask[ch] >> i) & 0x01) == 1;
					used[i] = bUsed;
					if (bUsed)
					{
						if (preset_num == null)
							preset_num = 1;
						preset_num *= device.extHWctr.num_pos[i];
					}
				}
				// The flags are copied into the existing array, so arrays already returned by
				// `GetHWPresetUsedList` see the new mask.
				Array.Copy(used,hwpreset.preset_used[ch],used.Length);
				if (preset_num == null)
					hwpreset.channel[ch] = null;
				//
				if (preset_num != null)
				{
					if (hwpreset.channel[ch] == null || preset_num != hwpreset.channel[ch].Length)
					{
						// `n1` is 0 when the channel had no presets, so every new entry is
						// defaulted.
						int n1 = (hwpreset.channel[ch] == null) ? 0 : hwpreset.channel[ch].Length;
						var tmp = new GainChannelParams[n1];
						for (int i=0;i<n1;i++)
						{
							tmp[i] = new GainChannelParams(direction);
							tmp[i].Copy(hwpreset.channel[ch][i]);
						}
						hwpreset.channel[ch] = new GainChannelParams[(int)preset_num];
						for (int i=0;i<preset_num;i++)
						{
							hwpreset.channel[ch][i] = new GainChannelParams(direction);
							if (i < n1)
								hwpreset.channel[ch][i].Copy(tmp[i]);
							else
								SetDefaultHWPreset(ch,i);
						}
					}
				}
			}
		}

		public override object GetHWPreset(int ch, int[] curr_sel)
		{
			if (hwpreset == null) return null;
			if (ch >= hwpreset.channel.Length) return null;
			//
			int hwpr = device.GetHWPresetIndex(hwpreset.preset_used[ch],curr_sel);
			return GetHWPreset(ch,hwpr);
		}
		public override object GetAllHWPreset(int ch)
		{
			if (hwpreset == null) return null;
			if (ch >= hwpreset.channel.Length) return null;
			//
			return hwpreset.channel[ch];
		}
		public override int GetNumHWPreset(int ch)
		{
			if (hwpreset == null) return 0;
			if (ch >= hwpreset.channel.Length) return 0;
			if (hwpreset.channel[ch] == null) return 0;
			//
			return hwpreset.channel[ch].Length;
		}
		public override bool[] GetHWPresetUsedList(int ch)
		{
			if (hwpreset == null) return null;
			if (ch >= hwpreset.channel.Length) return null;
			//
			return hwpreset.preset_used[ch];
		}
		public override object GetHWPreset(int ch, int hwpr)
		{
			if (hwpreset == null) return null;
			if (ch >= hwpreset.channel.Length) return null;
			if (hwpreset.channel[ch] == null) return null;
			if (hwpr < 0) return null;
			if (hwpr >= hwpreset.channel[ch].Length) return null;
			//
			return hwpreset.channel[ch][hwpr];
		}

		public override void SetDefaultHWPreset()
		{
			for (int ch=0;ch<NumMod;ch++)
			{
				if (hwpreset.channel[ch] != null)
				{
					for (int hwpr=0;hwpr<hwpreset.channel[ch].Length;hwpr++)
						SetDefaultHWPreset(ch,hwpr);
				}
			}
		}
		/// <summary>
		/// A channel of 0 or more resets one entry if `hwpr` is in range. A negative channel resets
		/// entry `hwpr` of each selected channel that has that many presets.
		/// </summary>
		public override void SetDefaultHWPreset(int ch, int hwpr)
		{
			if (ch >= NumMod) return;
			if (ch >= 0 && hwpreset.channel[ch] == null) return;
			//
			var b = new bool[NumMod];
			if (ch >= 0)
			{
				if (hwpr < hwpreset.channel[ch].Length)
					hwpreset.channel[ch][hwpr] = new GainChannelParams(direction);
			}
			else
			{
				foreach (int i in nucore.ChannelSelList)
				{
					if (i != -1 && hwpreset.channel[i] != null && hwpr < hwpreset.channel[i].Length)
					{
						hwpreset.channel[i][hwpr] = new GainChannelParams(direction);
						b[i] = true;
					}
				}
			}
		}

		public override void CopyHWPreset(int dstch, object p)
		{
			if (p == null) return;
			if (hwpreset.channel[dstch] == null) return;
			//
			int dstlen = hwpreset.channel[dstch].Length;
			int srclen = (p as GainChannelParams[]).Length;
			// On firmware at or past the `SOLNEREX_VCB_phase2` change, copying an 18-preset source
			// into a 12-preset channel skips every source index i where i mod 3 is 2; for example,
			// destination 5 receives source 7.
			if (device.FWRevision >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB_phase2) &&
				dstlen == 12 && srclen == 18)
			{
				LoadHWPreset(dstch,0,0,(p as GainChannelParams[])[0]);
				LoadHWPreset(dstch,1,0,(p as GainChannelParams[])[1]);
				LoadHWPreset(dstch,2,0,(p as GainChannelParams[])[3]);
				LoadHWPreset(dstch,3,0,(p as GainChannelParams[])[4]);
				LoadHWPreset(dstch,4,0,(p as GainChannelParams[])[6]);
				LoadHWPreset(dstch,5,0,(p as GainChannelParams[])[7]);
				LoadHWPreset(dstch,6,0,(p as GainChannelParams[])[9]);
				LoadHWPreset(dstch,7,0,(p as GainChannelParams[])[10]);
				LoadHWPreset(dstch,8,0,(p as GainChannelParams[])[12]);
				LoadHWPreset(dstch,9,0,(p as GainChannelParams[])[13]);
				LoadHWPreset(dstch,10,0,(p as GainChannelParams[])[15]);
				LoadHWPreset(dstch,11,0,(p as GainChannelParams[])[16]);
			}
			else
			{
				// Otherwise presets are copied by index over the shorter of the two lengths.
				int len = Math.Min(dstlen,srclen);
				for (int i=0;i<len;i++)
					LoadHWPreset(dstch,i,0,(p as GainChannelParams[])[i]);
			}
		}

		/// <summary>
		/// Copies into the existing preset object; an index past the channel's preset count is
		/// ignored.
		/// </summary>
		public override void LoadHWPreset(int ch, int hwpr, int wParam, object p)
		{
			if (p == null) return;
			if (ch >= NumMod) return;
			if (hwpreset.channel[ch] == null) return;
			if (hwpr >= hwpreset.channel[ch].Length) return;
			//
			hwpreset.channel[ch][hwpr].Copy(p as GainChannelParams);
		}

		/// <summary>
		/// Puts the preset picked by the current selection into live slot `lv` and sets `dsp_value`
		/// to its gain. No command is sent, and channels with no matching preset keep their live
		/// values.
		/// </summary>
		public override void LoadHWPreset(int lv, int ch, int[] curr_sel)
		{
			int chs = ch; int chg = ch+1;
			if (ch == -1) { chs = 0; chg = NumMod; }
			for (int i=chs;i<chg;i++)
			{
				var p = GetHWPreset(i,curr_sel) as GainChannelParams;
				if (p != null)
				{
					live[lv].channel[i].Copy(p);
					live[lv].channel[i].dsp_value = live[lv].channel[i].gain;
				}
			}
		}
		
		/// <summary>
		/// Each channel writes its preset count as an int and then that many 12-byte records; a
		/// channel without presets writes only a count of 0, so the loader can always read a count.
		/// </summary>
		public override void SaveHWPresetDataInFile_Binary(BinaryWriter fp, int ch, int manid)
		{
			int chs = ch; int chg = ch+1;
			if (ch == -1) { chs = 0; chg = NumMod; }
			for (int i=chs;i<chg;i++)
			{
				int num = 0;
				if (hwpreset != null && hwpreset.channel[i] != null)
				{
					num = hwpreset.channel[i].Length;
					fp.Write(num);
					for (int hwpr=0;hwpr<num;hwpr++)
						SaveInFile(fp,hwpreset.channel[i][hwpr]);
				}
				else
					fp.Write(num);	// num = 0
			}
		}
		public override bool LoadHWPresetDataFromFile_Binary(int rev, int manid, BinaryReader fp, int ch)
		{
			// Files older than the `GAININ_HWPRESET` change have no preset section, so nothing is
			// read.
			if (rev < (int)CommonDef.GetFWRevChange(RevChange.GAININ_HWPRESET))
				return true;
			//
			int chs = ch; int chg = ch+1;
			if (ch == -1) { chs = 0; chg = NumMod; }
			for (int i=chs;i<chg;i++)
			{
				int num = fp.ReadInt32();
				for (int hwpr=0;hwpr<num;hwpr++)
				{
					var tmp = new GainChannelParams(direction);
					// Every record is read so the stream stays aligned. Records past the channel's
					// current count go to `SetDefaultHWPreset`, which ignores an out-of-range
					// index, so they are dropped.
					LoadFromFile(rev,fp,tmp);
					if (hwpreset != null && hwpreset.channel[i] != null)
					{
						if (hwpr < hwpreset.channel[i].Length)
							LoadHWPreset(i,hwpr,0,tmp);
						else
							SetDefaultHWPreset(i,hwpr);
					}
				}
			}
			return true;
		}
		#endregion
	}

	/// <summary>
	/// Limiter counterpart of `GainParams`, with no hardware presets. It adds one block-wide
	/// alignment flag that is saved after the channel data and announced with
	/// `DEVINFO_SET_AUDIODATA`.
	/// </summary>
	public class LimiterParams : GenericBlockParams
	{
		#region parameters
		private class LimiterPresetParams
		{
			public LimiterChannelParams[] channel;
			public LimiterPresetParams(int numch)
			{
				channel = new LimiterChannelParams[numch];
				for (int i=0;i<numch;i++)
					channel[i] = new LimiterChannelParams();
			}
		}

		private LimiterPresetParams[] live;
		/// <summary>
		/// Block-wide flag, true after construction. `LoadParams` sets it when `wParam` is 0 or
		/// more, and `SetLimiterAlignment` also sets it.
		/// </summary>
		private bool bAlignment;
		#endregion

		#region methods
		public LimiterParams(NUCoreApp obj, DeviceParams dev, ApplicationTab _my_tab, int _dir)
			: base(obj, dev, _my_tab, _dir)
		{
			live = new LimiterPresetParams[NumLive];
			for (int lv=0;lv<NumLive;lv++)
				SetDefaultParams(lv, false);
			//
			bAlignment = true;
		}

		// table
		public override List<int> GetParamsToTableList(int lv,int ch)
		{
			var res = new List<int>();
			// A channel marked `bUsedByLimHW` yields an empty list, so the table shows no rows for
			// it; ids 6 and 7 have labels and values but are never listed.
			if (!live[lv].channel[ch].bUsedByLimHW)
			{
				res.AddRange(new int[] {
					0,
					1,	// lookahead time
					2,	// attack time
					3,	// release time
					4,	// thRMS
					5	// thpeak
				});
			}
			return res;
		}
		public override string GetParamsToTableLabel(int id,int lv,int ch)
		{
			string res = base.GetParamsToTableLabel(id,lv,ch);
			if (res != string.Empty)
				return res;
			else
			{
				switch (id)
				{
					case 1:
						return "Lookahead";
					case 2:
						return "Attack";
					case 3:
						return "Release";
					case 4:
						return "RMS";
					case 5:
						return "Peak";
					case 6:
						return "Enable RMS";
					case 7:
						return "Enable Peak";
				}
			}
			return string.Empty;
		}
		public override string GetParamsToTableCustomUM(int id)
		{
			string res = base.GetParamsToTableCustomUM(id);
			if (res != string.Empty)
				return res;
			else
			{
				switch (id)
				{
					case 1:
					case 2:
					case 3:
						return "ms";
					case 4:
					case 5:
						return "dB";
				}
			}
			return string.Empty;
		}
		public override object GetParamsToTable(int lv,int ch,int id,ref ToTableDataType type)
		{
			if (lv >= NumLive) return null;
			if (ch >= NumMod) return null;
			//
			object res = base.GetParamsToTable(lv,ch,id,ref type);
			if (res != null) return res;
			else
			{
				switch (id)
				{
					case 1:
						type = ToTableDataType._double;
						// Times are stored in reference units and converted to milliseconds, the
						// unit reported for ids 1-3.
						return Utility.ConvertDelay(UMType.reference,live[lv].channel[ch].lookahead_time,UMType.msec,0);
					case 2:
						type = ToTableDataType._double;
						return Utility.ConvertDelay(UMType.reference,live[lv].channel[ch].attack_time,UMType.msec,0);
					case 3:
						type = ToTableDataType._double;
						return Utility.ConvertDelay(UMType.reference,live[lv].channel[ch].release_time,UMType.msec,0);
					case 4:
						type = ToTableDataType._double;
						return live[lv].channel[ch].thRMS;
					case 5:
						type = ToTableDataType._double;
						return live[lv].channel[ch].thPeak;
					case 6:
						type = ToTableDataType._bool;
						return live[lv].channel[ch].bRMS;
					case 7:
						type = ToTableDataType._bool;
						return live[lv].channel[ch].bPeak;
				}
			}
			return null;		
		}

		public override object GetParams(int lv, int ch)
		{
			if (lv >= NumLive) return null;
			if (ch >= NumMod) return null;
			//
			return live[lv].channel[ch];
		}

		// SetDefault
		public override void SetDefaultParams(int lv, bool bSendDSP)
		{
			if (lv >= NumLive) return;
			live[lv] = new LimiterPresetParams(NumMod);
			if (bSendDSP)
			{
				for (int i=0;i<NumMod;i++)
					SetDefaultParams(lv,i,bSendDSP);
			}
		}
		public override void SetDefaultParams(int lv, int ch, bool bSendDSP)
		{
			if (lv >= NumLive) return;
			if (ch >= NumMod) return;
			// Unlike the gain block, a negative channel is not rejected here; it resets every
			// channel in `nucore.ChannelSelList`, skipping -1 entries.
			if (ch >= 0)
			{
				live[lv].channel[ch] = new LimiterChannelParams();
				if (bSendDSP && ch < NumMod)
				{
					nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.OUTMOD_SET_LIMITER, lv,
											ch, 0, live[lv].channel[ch], null);
				}
			}
			else
			{
				foreach (int i in nucore.ChannelSelList)
				{
					if (i != -1)
					{
						live[lv].channel[i] = new LimiterChannelParams();
						if (bSendDSP && ch < NumMod)
						{
							nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.OUTMOD_SET_LIMITER, lv,
													ch, -1, live[lv].channel[i], null);
						}
					}
				}
			}
		}

		public override void CopyParams(int dstlv, int dstch, object lParam, object p, bool bSendDSP)
		{
			if (p == null) return;
			//
			int align = -1;
			if (lParam is Boolean)
				align = ((Boolean)lParam) ? 1 : 0;
			LoadParams(dstlv,dstch,align,p,bSendDSP);
		}
		public override void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP)
		{
			if (p == null) return;
			if (lv >= NumLive) return;
			if (ch >= NumMod) return;
			//
			(p as LimiterChannelParams).SetLimits();
			// This copy receives the firmware revision, so what it copies can depend on the device
			// firmware.
			live[lv].channel[ch].Copy(device.FWRevision,p as LimiterChannelParams);
			// `wParam` 1 sets alignment true and any other non-negative value sets it false;
			// nothing is sent for this change.
			if (wParam >= 0)
				bAlignment = ((wParam == 1) ? true : false);
			if (bSendDSP && device.IsActiveIfLight(my_tab, ch))
			{
				nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.OUTMOD_SET_LIMITER, lv,
										ch, 0, live[lv].channel[ch], null);
			}
		}
		
		// config
		public override void SaveLiveMemDataInFile_Binary(BinaryWriter fp, int lv, int ch, int manid)
		{
			if (lv < 0) return;
			if (lv >= NumLive) return;
			int chs = ch; int chg = ch+1;
			if (ch == -1) { chs = 0; chg = NumMod; }
			for (int i=chs;i<chg;i++)
			{
				// Per channel: five doubles (peak, RMS, release, lookahead, attack) and then four
				// ints, 56 bytes in all, in the order the loader reads them.
				fp.Write(live[lv].channel[i].thPeak);
				fp.Write(live[lv].channel[i].thRMS);
				fp.Write(live[lv].channel[i].release_time);
				fp.Write(live[lv].channel[i].lookahead_time);
				fp.Write(live[lv].channel[i].attack_time);
				fp.Write((live[lv].channel[i].bPeak?1:0));
				fp.Write((live[lv].channel[i].bRMS?1:0));
				fp.Write((live[lv].channel[i].bUsedByLimHW?1:0));
				fp.Write(live[lv].channel[i].pinout_limhw);
			}
			// The alignment int and a reserved zero int follow once per call, whether one channel
			// or all channels were written.
			int v = (Alignment ? 1 : 0);
			fp.Write(v);
			v = 0;
			fp.Write(v);		// reserved
		}
		public override bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
		{
			if (rev >= RevChange.BLOCK_NUMCHMAX)
			{
				if (lv >= NumLive)
					return true;
			}
			//
			if (rev < RevChange.SPLITLIMITERnCOMPR)
				fp.ReadInt32();
			//
			int chs = ch; int chg = ch+1;
			if (ch == -1)
			{
				chs = 0;
				chg = NumMod;
				if (rev < RevChange.BLOCK_NUMCHMAX)
					chg = NumChMax;
			}
			for (int i=chs;i<chg;i++)
			{
				var tmp = new LimiterChannelParams();
				if (i < NumChMax)
				{
					tmp.thPeak = fp.ReadDouble();
					tmp.thRMS = fp.ReadDouble();
					tmp.release_time = fp.ReadDouble();
					tmp.lookahead_time = fp.ReadDouble();
					// Older files lack the attack time, so it is set equal to the lookahead time.
					if (rev >= RevChange.ATTACKTIME)
						tmp.attack_time = fp.ReadDouble();
					else
						tmp.attack_time = tmp.lookahead_time;
					// Before `ADVLIMITER` the flags and the pinout are not stored and keep their
					// constructor values.
					if (rev >= RevChange.ADVLIMITER)
					{
						tmp.bPeak = ((fp.ReadInt32()==1)?true:false);
						tmp.bRMS = ((fp.ReadInt32()==1)?true:false);
						tmp.bUsedByLimHW = ((fp.ReadInt32()==1)?true:false);
						tmp.pinout_limhw = fp.ReadInt32();
					}
					if (lv >= 0 && i < NumMod)
						LoadParams(lv,i,-1,tmp,false);
				}
				else if (lv >= 0)
					SetDefaultParams(lv,i,false);
			}
			if (rev >= RevChange.SPLITLIMITERnCOMPR)
			{
				int align = fp.ReadInt32();
				// The alignment is applied without sending, and is written only when it differs
				// from the current value.
				SetLimiterAlignment((align == 1 ? true : false), false);
				fp.ReadInt32();		// reserved
			}
			return true;
		}
		#endregion

		public Boolean Alignment { get { return bAlignment; } }
		/// <summary>
		/// Sends `DEVINFO_SET_AUDIODATA` only when the value actually changes and sending is
		/// requested; the same value does nothing.
		/// </summary>
		public void SetLimiterAlignment(Boolean value, Boolean bSendDSP)
		{
			if (value != bAlignment)
			{
				bAlignment = value;
				if (bSendDSP)
					nucore.DSPSendCommand(device.SN, false, (int)DevOpcode.DEVINFO_SET_AUDIODATA, 0, 0, 0, 0, null);
			}
		}
	}
}
