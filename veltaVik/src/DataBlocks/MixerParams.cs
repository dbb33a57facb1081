/*
 * Keeps the mixer block's routing state: for each live preset and each module channel, it records
 * which input pins feed the channel, a level and a subtract flag for each pin, and the channel's
 * group list. The constructor builds every preset and seeds its routing through InitAllMixerMaps.
 * LoadParams is the one path that writes a channel, clamps it and optionally sends it to the DSP;
 * CopyParams and the binary loader both go through it. The table methods show each routed pin as
 * two rows whose ids pack the pin index and the field. The binary save and load methods share one
 * record layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;

namespace veltaVik.DataBlocks
{
	public class MixerParams : GenericBlockParams
	{
		/// <summary>
		/// Holds the channels of one live preset, each sized for numpin input pins.
		/// </summary>
		private class MixerPresetParams
		{
			public MixerChannelParams[] channel;

			public MixerPresetParams(int numch, int numpin)
			{
				channel = new MixerChannelParams[numch];
				for (int i = 0; i < numch; i++)
				{
					channel[i] = new MixerChannelParams(numpin);
				}
			}
		}

		/// <summary>
		/// Indexed first by live preset, then by module channel; the constructor sizes it NumLive
		/// by NumMod.
		/// </summary>
		private MixerPresetParams[] live;

		public MixerParams(NUCoreApp obj, DeviceParams dev, ApplicationTab _my_tab, int _dir)
			: base(obj, dev, _my_tab, _dir)
		{
			live = new MixerPresetParams[NumLive];
			for (int i = 0; i < NumLive; i++)
			{
				live[i] = new MixerPresetParams(NumMod, dev.NumPinIn);
				InitAllMixerMaps(i);
			}
			SetHidden_inApp(-1, -1, _hidden: true);
		}

		/// <summary>
		/// Two table rows are listed for each pin routed into the channel, with id = (pin &lt;&lt;
		/// 4) + field, where field 1 is the value and 2 is the subtract flag; pin 3 gives ids 49
		/// and 50.
		/// </summary>
		public override List<int> GetParamsToTableList(int lv, int ch)
		{
			List<int> list = new List<int>();
			int num = live[lv].channel[ch].map.input.Length;
			for (int i = 0; i < num; i++)
			{
				if (live[lv].channel[ch].map.input[i])
				{
					list.Add((i << 4) + 1);
					list.Add((i << 4) + 2);
				}
			}
			return list;
		}

		public override string GetParamsToTableLabel(int id, int lv, int ch)
		{
			// Splits the id back into pin index and field; id 49 yields pin 3 and field 1,
			// labelled "Pin 4 - Value".
			int num = id >> 4;
			id &= 0xF;
			switch (id)
			{
			case 1:
				return "Pin " + (num + 1) + " - Value";
			case 2:
				return "Pin " + (num + 1) + " - Is Subtracted";
			default:
				return string.Empty;
			}
		}

		public override string GetParamsToTableCustomUM(int id)
		{
			id &= 0xF;
			if (id == 1)
			{
				return "%";
			}
			return string.Empty;
		}

		public override object GetParamsToTable(int lv, int ch, int id, ref ToTableDataType type)
		{
			if (lv >= NumLive)
			{
				return null;
			}
			if (ch >= NumMod)
			{
				return null;
			}
			// The pin index in the high bits selects the entry in mixer_val or mixer_sub, as
			// packed by GetParamsToTableList.
			int num = id >> 4;
			id &= 0xF;
			switch (id)
			{
			case 1:
				type = ToTableDataType._double;
				return live[lv].channel[ch].map.mixer_val[num];
			case 2:
				type = ToTableDataType._bool;
				return live[lv].channel[ch].map.mixer_sub[num];
			default:
				return null;
			}
		}

		/// <summary>
		/// On mixer firmware, the first min(NumModIn, NumPinIn) channels are wired one to one:
		/// channel i takes pin i only when that pin is enabled in this preset. On other firmware,
		/// every channel's routing is cleared. Levels and subtract flags are not touched here.
		/// </summary>
		private void InitAllMixerMaps(int lv)
		{
			if (device.FWType == FWType.MIXER)
			{
				int num = Math.Min(device.NumModIn, device.NumPinIn);
				for (int i = 0; i < num; i++)
				{
					Array.Clear(live[lv].channel[i].map.input, 0, live[lv].channel[i].map.input.Length);
					live[lv].channel[i].map.input[i] = device.pin_input[lv][i].enable;
				}
			}
			else
			{
				for (int j = 0; j < NumMod; j++)
				{
					Array.Clear(live[lv].channel[j].map.input, 0, live[lv].channel[j].map.input.Length);
				}
			}
		}

		public void ResetAllMixerMaps(int lv)
		{
			// Levels are reset before the routing is rebuilt, and neither step is sent to the DSP.
			SetDefaultParams(lv, bSendDSP: false);
			InitAllMixerMaps(lv);
		}

		/// <summary>
		/// Sets inmod_ch to the lowest channel whose routing includes input pin in_ch, or to -1
		/// when no channel takes that pin.
		/// </summary>
		public void GetMixerChBand(int lv, int in_ch, ref int inmod_ch)
		{
			inmod_ch = -1;
			for (int i = 0; i < NumMod; i++)
			{
				if (live[lv].channel[i].map.input[in_ch])
				{
					inmod_ch = i;
					break;
				}
			}
		}

		public override void SetBypass(int lv, int ch, bool _bypass)
		{
			// The requested state is ignored, so the base always receives not-bypassed for this
			// block.
			base.SetBypass(lv, ch, _bypass: false);
		}

		public override object GetParams(int lv, int ch)
		{
			if (lv >= NumLive)
			{
				return null;
			}
			if (ch >= NumMod)
			{
				return null;
			}
			return live[lv].channel[ch];
		}

		public MixerMap GetMap(int lv, int ch)
		{
			if (lv >= NumLive)
			{
				return null;
			}
			if (ch >= NumMod)
			{
				return null;
			}
			if (ch < 0)
			{
				return null;
			}
			return live[lv].channel[ch].map;
		}

		public int[] GetGroupList(int lv, int ch)
		{
			if (lv >= NumLive)
			{
				return null;
			}
			if (ch >= NumMod)
			{
				return null;
			}
			if (ch < 0)
			{
				return null;
			}
			return live[lv].channel[ch].group_list;
		}

		public override void SetDefaultParams(int lv, bool bSendDSP)
		{
			if (lv >= NumLive)
			{
				return;
			}
			for (int i = 0; i < NumMod; i++)
			{
				SetDefaultParams(lv, i, bSendDSP);
			}
		}

		public override void SetDefaultParams(int lv, int ch, bool bSendDSP)
		{
			if (lv >= NumLive)
			{
				return;
			}
			if (ch >= NumMod)
			{
				return;
			}
			if (ch >= 0)
			{
				live[lv].channel[ch].SetDefaultMixerVal();
				if (bSendDSP && ch < NumMod)
				{
					// Command 65293 sends the whole channel object for this preset and channel.
					nucore.DSPSendCommand(device.SN, bIsGrMsg: false, 65293, lv, ch, 0, live[lv].channel[ch]);
				}
				return;
			}
			// A negative ch resets instead every channel in nucore.ChannelSelList, skipping
			// entries of -1.
			foreach (int channelSel in nucore.ChannelSelList)
			{
				if (channelSel != -1)
				{
					live[lv].channel[channelSel].SetDefaultMixerVal();
					if (bSendDSP && ch < NumMod)
					{
						nucore.DSPSendCommand(device.SN, bIsGrMsg: false, 65293, lv, channelSel, 0, live[lv].channel[channelSel]);
					}
				}
			}
		}

		public override void CopyParams(int dstlv, int dstch, object lParam, object p, bool bSendDSP)
		{
			if (p != null)
			{
				LoadParams(dstlv, dstch, 0, p, bSendDSP);
			}
		}

		public override void LoadParams(int lv, int ch, int wParam, object p, bool bSendDSP)
		{
			if (p == null)
			{
				return;
			}
			if (lv >= NumLive)
			{
				return;
			}
			if (ch >= NumMod)
			{
				return;
			}
			((MixerChannelParams)p).SetLimits();
			// A wParam of 1 is passed on to Copy and also stops the per-pin routing commands
			// below.
			bool flag = wParam == 1;
			live[lv].channel[ch].Copy((MixerChannelParams)p, flag);
			// Nothing is sent unless bSendDSP is set and the device reports this tab and channel
			// as active.
			if (!bSendDSP || !device.IsActiveIfLight(my_tab, ch))
			{
				return;
			}
			nucore.DSPSendCommand(device.SN, bIsGrMsg: false, 65293, lv, ch, 0, live[lv].channel[ch]);
			if (flag)
			{
				return;
			}
			// Sends one 65295 command per input pin, carrying that pin's routing flag for the
			// channel.
			for (int i = 0; i < device.NumPinIn; i++)
			{
				nucore.DSPSendCommand(device.SN, bIsGrMsg: false, 65295, lv, ch, i, live[lv].channel[ch].map.input[i]);
			}
		}

		/// <summary>
		/// Record layout: one int32 pin count n; then, for each channel, n int32 routing flags (1
		/// or 0), NUMDEVGROUP_MAX int32 group entries, n doubles for levels and n booleans for
		/// subtract flags. A ch of -1 writes channels 0 to NumMod-1.
		/// </summary>
		public override void SaveLiveMemDataInFile_Binary(BinaryWriter fp, int lv, int ch, int manid)
		{
			if (lv < 0)
			{
				return;
			}
			if (lv >= NumLive)
			{
				return;
			}
			int num = ch;
			int num2 = ch + 1;
			if (ch == -1)
			{
				num = 0;
				num2 = NumMod;
			}
			int num3 = 0;
			// n is taken from the first channel written, or is 0 when that index is past the
			// channel array.
			if (num < live[lv].channel.Length)
			{
				num3 = live[lv].channel[num].map.input.Length;
			}
			fp.Write(num3);
			for (int i = num; i < num2; i++)
			{
				for (int j = 0; j < num3; j++)
				{
					int value = (live[lv].channel[i].map.input[j] ? 1 : 0);
					fp.Write(value);
				}
				for (int k = 0; k < CommonDef.NUMDEVGROUP_MAX; k++)
				{
					fp.Write(live[lv].channel[i].group_list[k]);
				}
				for (int l = 0; l < num3; l++)
				{
					fp.Write(live[lv].channel[i].map.mixer_val[l]);
				}
				for (int m = 0; m < num3; m++)
				{
					fp.Write(live[lv].channel[i].map.mixer_sub[m]);
				}
			}
		}

		/// <summary>
		/// Reads the record written by the save method and adapts to older revisions: before
		/// NUMCHSW_MAX_OPT no pin count is stored and NumChMax is assumed, and before
		/// MIXER_SUBTRACT_andMORE there are no subtract flags. Returns false if any group entry
		/// exceeds 255, otherwise true.
		/// </summary>
		public override bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
		{
			// From BLOCK_NUMCHMAX on, a preset this device lacks is accepted without reading
			// anything.
			if (rev >= RevChange.BLOCK_NUMCHMAX && lv >= NumLive)
			{
				return true;
			}
			int num = ch;
			int num2 = ch + 1;
			if (ch == -1)
			{
				num = 0;
				num2 = NumMod;
				if (rev < RevChange.BLOCK_NUMCHMAX)
				{
					// Older files hold NumChMax channels when all channels were saved.
					num2 = NumChMax;
				}
			}
			if (num == num2 && NumMod == 0)
			{
				if (rev >= RevChange.NUMCHSW_MAX_OPT)
				{
					fp.ReadInt32();	// the input count Save writes also for a block with no modules
				}
				return true;
			}
			int num3 = NumChMax;
			if (rev >= RevChange.NUMCHSW_MAX_OPT)
			{
				num3 = fp.ReadInt32();
			}
			for (int i = num; i < num2; i++)
			{
				MixerChannelParams mixerChannelParams = new MixerChannelParams(device.NumPinIn);
				if (i < NumChMax)
				{
					// Keeps only as many pins as this device has; the surplus in the file is read
					// and dropped. A file count of 8 with 6 device pins keeps 6 entries and skips
					// 2 from each array.
					int num4 = Math.Min(num3, mixerChannelParams.map.input.Length);
					for (int j = 0; j < num4; j++)
					{
						int num5 = fp.ReadInt32();
						mixerChannelParams.map.input[j] = num5 == 1;
					}
					for (int k = num4; k < num3; k++)
					{
						fp.ReadInt32();
					}
					for (int l = 0; l < CommonDef.NUMDEVGROUP_MAX; l++)
					{
						mixerChannelParams.group_list[l] = fp.ReadInt32();
					}
					for (int m = 0; m < num4; m++)
					{
						mixerChannelParams.map.mixer_val[m] = fp.ReadDouble();
					}
					for (int n = num4; n < num3; n++)
					{
						fp.ReadDouble();
					}
					if (rev >= RevChange.MIXER_SUBTRACT_andMORE)
					{
						for (int num6 = 0; num6 < num4; num6++)
						{
							mixerChannelParams.map.mixer_sub[num6] = fp.ReadBoolean();
						}
						for (int num7 = num4; num7 < num3; num7++)
						{
							fp.ReadBoolean();
						}
					}
					for (int num8 = 0; num8 < CommonDef.NUMDEVGROUP_MAX; num8++)
					{
						if (mixerChannelParams.group_list[num8] > 255)
						{
							return false;
						}
					}
					// Records for a negative preset or for a channel past NumMod are still read,
					// so the stream stays in step, but they are not stored.
					if (lv >= 0 && i < NumMod)
					{
						LoadParams(lv, i, 0, mixerChannelParams, bSendDSP: false);
					}
				}
				else if (lv >= 0)
				{
					// Channels at or beyond NumChMax take defaults and read nothing from the file.
					SetDefaultParams(lv, i, bSendDSP: false);
				}
			}
			return true;
		}
	}
}
