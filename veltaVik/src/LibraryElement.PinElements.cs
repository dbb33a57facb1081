/*
 * Parses the product library XML into per-family element descriptions and answers lookups over
 * them. ProductManager loads the library once when it is built. It reads either an entry inside a
 * container file next to the executable or a plain XML file in the library folder. Each Amplifier,
 * CodecAD, PreMic or CodecDA node goes to the matching element class. Each element class reads
 * modes and channels in GetXMLInfo, putting channels outside any Mode into an extra mode with ID
 * 0, and reports per-parameter flags through GetParamsFlag. Elements whose GetXMLInfo returns
 * false are left out of the lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;


namespace veltaVik
{
	public class AmplifierElement : LibraryElement
	{
		public AmplifierElement(NUCoreApp _nucore) : base(_nucore)
		{
		}

		/// <summary>
		/// Returns false for a null node or one IsAvailable rejects; otherwise true once any child
		/// node exists, whatever its name, even if no Mode or Channel is found.
		/// </summary>
		public override bool GetXMLInfo(XmlNode pObjNode)
		{
			var bRes = false;
			if (pObjNode != null)
			{
				// mandatory params for each library element (UMID, UMValue, VoltDetect)
				base.GetXMLInfo(pObjNode);

				// checks if this library element is available for the installed app
				if (IsAvailable(pObjNode) == false)
					return false;

				// Reference values handed to the channel readers by ref or as shared objects, so
				// what is read for one channel is visible while reading the next channel of the
				// same mode.
				int chref_mute = -1;
				int chref_sleep = -1;
				int chref_enable = -1;

				var chref_temp = new Shared.LibParams();
				var chref_curr = new Shared.LibParams();
				var chref_volt = new Shared.LibParams();
				var chref_power = new Shared.LibParams();
				var chref_clip = new Shared.SignalParams();
				var chref_prot = new Shared.SignalParams();
				var chref_overcurr = new Shared.SignalParams();
				var chref_overtemp = new Shared.SignalParams();
				var chref_gain = new Shared.FloatParams();
				var chref_impedance = new Shared.FloatParams();

				bool bDefModeSet = false;
				var dModeDef = new Shared.ElementModeParams();
				dModeDef.ID = 0;
				dModeDef.name = string.Empty;
				foreach (XmlNode node in pObjNode.ChildNodes)
				{
					if (node.Name == "Mode")
					{
						// New objects for each Mode mean no reference value from an earlier mode
						// can reach this one.
						chref_temp = new Shared.LibParams();
						chref_curr = new Shared.LibParams();
						chref_volt = new Shared.LibParams();
						chref_power = new Shared.LibParams();
						chref_clip = new Shared.SignalParams();
						chref_prot = new Shared.SignalParams();
						chref_overcurr = new Shared.SignalParams();
						chref_overtemp = new Shared.SignalParams();
						chref_gain = new Shared.FloatParams();
						chref_impedance = new Shared.FloatParams();

						chref_mute = -1;
						chref_sleep = -1;
						chref_enable = -1;

						var ucMode = new Shared.ElementModeParams();
						ucMode.ID = Shared.XMLUtility.GetXMLInt(node, "ID", 0);
						Shared.XMLUtility.GetXMLStr(node, "Name", ref ucMode.name);

						foreach (XmlNode channel in node.ChildNodes)
						{
							if (channel.Name == "Channel")
							{
								var ch = new Shared.AmplifierChannelParams();
								GetChannelParams(channel,ch,
									ref chref_mute,
									ref chref_sleep,
									ref chref_enable,
									chref_temp,
									chref_curr,
									chref_volt,
									chref_power,
									chref_clip,
									chref_prot,
									chref_overcurr,
									chref_overtemp,
									chref_gain,
									chref_impedance);

								ucMode.channel.Add(ch);
							}
						}
						mode.Add(ucMode);
					}
					else
					if (node.Name == "Channel")
					{
						// Channels placed directly under the element go into the default mode and
						// reuse whatever reference values the latest Mode left, since nothing
						// resets them here.
						var ch = new Shared.AmplifierChannelParams();
						GetChannelParams(node,ch,
							ref chref_mute,
							ref chref_sleep,
							ref chref_enable,
							chref_temp,
							chref_curr,
							chref_volt,
							chref_power,
							chref_clip,
							chref_prot,
							chref_overcurr,
							chref_overtemp,
							chref_gain,
							chref_impedance);

						dModeDef.channel.Add(ch);
						bDefModeSet = true;
					}
					bRes = true;
				}

				if (bDefModeSet)
				{
					// The default mode is appended after every declared mode, so its list position
					// equals the number of Mode nodes even though its ID is 0.
					mode.Add(dModeDef);
				}
			}
			return bRes;
		}

		private void GetChannelParams(XmlNode pNodeMap,Shared.AmplifierChannelParams param,
			ref int chref_mute,
			ref int chref_sleep,
			ref int chref_enable,
			Shared.LibParams chref_temp,
			Shared.LibParams chref_curr,
			Shared.LibParams chref_volt,
			Shared.LibParams chref_power,
			Shared.SignalParams chref_clip,
			Shared.SignalParams chref_prot,
			Shared.SignalParams chref_overcurr,
			Shared.SignalParams chref_overtemp,
			Shared.FloatParams chref_gain,
			Shared.FloatParams chref_impedance)
		{
			// Ch defaults to 0, so two channels without a Ch attribute both report channel 0.
			param.ch = Shared.XMLUtility.GetXMLInt(pNodeMap, "Ch", 0);
			param.isDisabled = Shared.XMLUtility.GetXMLBool(pNodeMap, "IsDisabled", false).Value;

			//read the params from the node to Shared.LibParams
			ReadLibParams(pNodeMap, "Temperature", "TempRange", "TempStep", "TempUMPerc", "TempList", "TempUseList", param.ch, param.temp, chref_temp);
			ReadLibParams(pNodeMap, "Current", "CurrentRange", "CurrentStep", "CurrentUMPerc", "CurrentList", "CurrentUseList", param.ch, param.curr, chref_curr);
			ReadLibParams(pNodeMap, "Voltage", "VoltageRange", "VoltageStep", "VoltageUMPerc", "VoltageList", "VoltageUseList", param.ch, param.volt, chref_volt);
			ReadLibParams(pNodeMap, "Power", "PowerRange", "PowerStep", "PowerUMPerc", "PowerList", "PowerUseList", param.ch, param.power, chref_power);
			// element = null -> not mandatory;
			// true -> mandatory, MUST be loaded successfully
			ReadSignalParams(pNodeMap, "Clip", null, param.ch, param.clip, chref_clip);
			ReadSignalParams(pNodeMap, "Protection", "ProtMustDisable", param.ch, param.prot, chref_prot);
			ReadSignalParams(pNodeMap, "OverCurrent", "OverCurrMustDisable", param.ch, param.overcurr, chref_overcurr);
			ReadSignalParams(pNodeMap, "OverTemp", "OverTempMustDisable", param.ch, param.overtemp, chref_overtemp);
			param.mute = ReadBooleanParams(pNodeMap, "PowerMute", param.ch, ref chref_mute);
			param.sleep = ReadBooleanParams(pNodeMap, "Sleep", param.ch, ref chref_sleep);
			param.enable = ReadBooleanParams(pNodeMap, "Enable", param.ch, ref chref_enable);

			ReadArrayFloatParams(pNodeMap, "Gain", param.ch, param.gain, chref_gain);
			ReadArrayFloatParams(pNodeMap, "InImpedance", param.ch, param.impedance, chref_impedance);
		}

		/// <summary>
		/// Every element is available when admin settings are loaded. Otherwise avManID decides. A
		/// first entry of -1 opens the element to all and then lets exManID exclude. A first entry
		/// of 0 closes it. Any other list opens it only if an entry equals the core manufacturer's
		/// whole ID, or, with manufacturer admin on, the entry masked with 0xFF00 equals its family
		/// ID; e.g. 0x1203 masks to 0x1200.
		/// </summary>
		public bool IsAvailable(XmlNode pObjNode)
		{
			var bRes = true;

			//read admin settings: element is available?
			var adminSettings = Shared.AdminSettingsManager.Instance;
			if (adminSettings.IsLoaded == false)
			{
				bRes = false;

				bool bCheckExceptions = false;

				int[] pManIDList = null;
				var manNum = Shared.XMLUtility.GetXMLIntArray(pObjNode, "avManID", ref pManIDList);
				if (pManIDList != null && manNum > 0)
				{
					if (pManIDList[0] == -1)
					{
						bRes = true;
						bCheckExceptions = true;
					}
					else
					if (pManIDList[0] == 0)
					{
						bRes = false;
					}
					else
					{
						for (int i = 0; i < manNum; i++)
						{
							if (pManIDList[i] == nucore.man.ID_Whole || (adminSettings.IsManAdminON && (pManIDList[i] & 0xFF00) == nucore.man.ID_Family))
							{
								bRes = true;
								break;
							}
						}
					}
				}
				else
				{
					// With no avManID list the element is still unavailable here, so an element
					// with neither list ends up unavailable.
					bCheckExceptions = true;
				}

				pManIDList = null;

				if (bCheckExceptions)
				{
					// A non-empty exManID list makes the element available unless an entry matches
					// the whole or family ID of Shared.Manufacturer.Instance.
					manNum = Shared.XMLUtility.GetXMLIntArray(pObjNode, "exManID", ref pManIDList);
					if (pManIDList != null && manNum > 0)
					{
						bRes = true;

						var pManLogoSettings = Shared.Manufacturer.Instance;

						for (int i = 0; i < manNum; i++)
						{
							if (pManIDList[i] == pManLogoSettings.ID_Whole || (adminSettings.IsManAdminON && (pManIDList[i] & 0xFF00) == pManLogoSettings.ID_Family))
							{
								bRes = false;
								break;
							}
						}
					}
				}

				if (bRes == false)
					return false;
			}

			return bRes;
		}

		/// <summary>
		/// param must be an AmplifierChannelParams: the as-cast yields null otherwise and the field
		/// access throws. Unknown kinds give -1.
		/// </summary>
		public override int GetParamsFlag(Shared.ElementChannelParams param,int params_type)
		{
			switch (params_type)
			{
				case (int)Shared.AmplParams.Temp:
					return (param as Shared.AmplifierChannelParams).temp.flag;
				case (int)Shared.AmplParams.Volt:
					return (param as Shared.AmplifierChannelParams).volt.flag;
				case (int)Shared.AmplParams.Curr:
					return (param as Shared.AmplifierChannelParams).curr.flag;
				case (int)Shared.AmplParams.Power:
					return (param as Shared.AmplifierChannelParams).power.flag;
				case (int)Shared.AmplParams.Clip:
					return (param as Shared.AmplifierChannelParams).clip.flag;
				case (int)Shared.AmplParams.OverCurrent:
					return (param as Shared.AmplifierChannelParams).overcurr.flag;
				case (int)Shared.AmplParams.OverTemp:
					return (param as Shared.AmplifierChannelParams).overtemp.flag;
				case (int)Shared.AmplParams.Prot:
					return (param as Shared.AmplifierChannelParams).prot.flag;
				case (int)Shared.AmplParams.PMute:
					return (param as Shared.AmplifierChannelParams).mute;
				case (int)Shared.AmplParams.Sleep:
					return (param as Shared.AmplifierChannelParams).sleep;
				case (int)Shared.AmplParams.Enable:
					return (param as Shared.AmplifierChannelParams).enable;
				case (int)Shared.AmplParams.Gain:
					return (param as Shared.AmplifierChannelParams).gain.flag;
				// Reports -1 when the channel has no voltage range, i.e. range is 0.
				case (int)Shared.AmplParams.VoltRange: //same flag of VOLT
					if ((param as Shared.AmplifierChannelParams).volt.range.range!=0)
						return (param as Shared.AmplifierChannelParams).volt.flag;
					else
						return -1;
				case (int)Shared.AmplParams.Impedance:
					return (param as Shared.AmplifierChannelParams).impedance.flag;
			}

			return -1;
		}
	}



	public class PreMicElement : LibraryElement
	{
		//in Volt
		public double phVolt;

		public PreMicElement(NUCoreApp _nucore) : base(_nucore)
		{
			phVolt = 0;
		}

		/// <summary>
		/// Same mode and default-mode layout as the amplifier parser, but with no availability
		/// check, so any node with children is accepted.
		/// </summary>
		public override bool GetXMLInfo(XmlNode pObjNode)
		{
			var bRes = false;
			if (pObjNode != null)
			{
				// mandatory params for each library element (UMID, UMValue, VoltDetect)
				base.GetXMLInfo(pObjNode);
				phVolt = Shared.XMLUtility.GetXMLDouble(pObjNode, "PhVolt", 0);

				int chref_phantom = -1;
				int chref_phred = -1;
				var chref_phgain = new Shared.LibParams();

				bool bDefModeSet = false;
				var dModeDef = new Shared.ElementModeParams();
				dModeDef.ID = 0;
				dModeDef.name = string.Empty;
				foreach (XmlNode node in pObjNode.ChildNodes)
				{
					if (node.Name == "Mode")
					{
						chref_phantom = -1;
						chref_phred = -1;
						chref_phgain = new Shared.LibParams();

						var ucMode = new Shared.ElementModeParams();
						ucMode.ID = Shared.XMLUtility.GetXMLInt(node, "ID", 0);
						Shared.XMLUtility.GetXMLStr(node, "Name", ref ucMode.name);

						foreach (XmlNode channel in node.ChildNodes)
						{
							if (channel.Name == "Channel")
							{
								var ch = new Shared.PreMicChannelParams();
								GetChannelParams(channel,ch,ref chref_phantom,ref chref_phred,chref_phgain);
								ucMode.channel.Add(ch);
							}
						}
						mode.Add(ucMode);
					}
					else
					if (node.Name == "Channel")
					{
						var ch = new Shared.PreMicChannelParams();
						GetChannelParams(node,ch,ref chref_phantom,ref chref_phred,chref_phgain);
						dModeDef.channel.Add(ch);
						bDefModeSet = true;
					}
					bRes = true;
				}

				if (bDefModeSet)
				{
					mode.Add(dModeDef);
				}
			}
			return bRes;
		}

		private void GetChannelParams(XmlNode pNodeMap,Shared.PreMicChannelParams param,
			ref int chref_phantom,
			ref int chref_phred,
			Shared.LibParams chref_phgain)
		{
			param.ch = Shared.XMLUtility.GetXMLInt(pNodeMap, "Ch", 0);
			param.isDisabled = Shared.XMLUtility.GetXMLBool(pNodeMap, "IsDisabled", false).Value;
			param.phantom = ReadBooleanParams(pNodeMap, "Phantom", param.ch, ref chref_phantom);

			param.phred = ReadBooleanParams(pNodeMap, "PhantomRed", param.ch, ref chref_phred);
			ReadLibParams(pNodeMap, "PhantomGain", "PhantomGainRange", "PhantomGainStep", "PhantomUMVolt", "PhantomList", "PhantomUseList", param.ch, param.phgain, chref_phgain);
		}

		/// <summary>
		/// Phantom and PhRed return the switch values read for the channel; PhGain returns the flag
		/// of its ranged value. Other kinds give -1.
		/// </summary>
		public override int GetParamsFlag(Shared.ElementChannelParams param,int params_type)
		{
			switch (params_type)
			{
				case (int)Shared.PreMicParams.Phantom:
					return (param as Shared.PreMicChannelParams).phantom;
				case (int)Shared.PreMicParams.PhRed:
					return (param as Shared.PreMicChannelParams).phred;
				case (int)Shared.PreMicParams.PhGain:
					return (param as Shared.PreMicChannelParams).phgain.flag;
			}

			return -1;
		}
	}



	public class ADCElement : LibraryElement
	{
		public ADCElement(NUCoreApp _nucore) : base(_nucore)
		{
		}

		/// <summary>
		/// Same layout as the amplifier parser without the availability check; the reference values
		/// are reset for each Mode.
		/// </summary>
		public override bool GetXMLInfo(System.Xml.XmlNode pObjNode)
		{
			var bRes = false;
			if (pObjNode != null)
			{
				// mandatory params for each library element (UMID, UMValue, VoltDetect)
				base.GetXMLInfo(pObjNode);

				int chref_spdif = -1;
				int chref_lineboost = -1;
				int chref_phantom = -1;
				int chref_phred = -1;
				int chref_balunbal = -1;
				var chref_phgain = new Shared.LibParams();
				var chref_gain = new Shared.LibParams();

				bool bDefModeSet = false;
				var dModeDef = new Shared.ElementModeParams();
				dModeDef.ID = 0;
				dModeDef.name = string.Empty;
				foreach (XmlNode node in pObjNode.ChildNodes)
				{
					if (node.Name == "Mode")
					{
						chref_spdif = -1;
						chref_lineboost = -1;
						chref_phantom = -1;
						chref_phred = -1;
						chref_balunbal = -1;
						chref_phgain = new Shared.LibParams();
						chref_gain = new Shared.LibParams();

						var ucMode = new Shared.ElementModeParams();
						ucMode.ID = Shared.XMLUtility.GetXMLInt(node, "ID", 0);
						Shared.XMLUtility.GetXMLStr(node, "Name", ref ucMode.name);

						foreach (XmlNode channel in node.ChildNodes)
						{
							if (channel.Name == "Channel")
							{
								var ch = new Shared.ADCChannelParams();
								GetChannelParams(channel, ch,
									ref chref_spdif, ref chref_lineboost, ref chref_phantom, ref chref_phred, ref chref_balunbal, chref_phgain, chref_gain);
								ucMode.channel.Add(ch);
							}
						}
						mode.Add(ucMode);
					}
					else
					if (node.Name == "Channel")
					{
						var ch = new Shared.ADCChannelParams();
						GetChannelParams(node, ch,
							ref chref_spdif, ref chref_lineboost, ref chref_phantom, ref chref_phred, ref chref_balunbal, chref_phgain, chref_gain);
						dModeDef.channel.Add(ch);
						bDefModeSet = true;
					}
					bRes = true;
				}

				if (bDefModeSet)
				{
					mode.Add(dModeDef);
				}
			}
			return bRes;
		}

		private void GetChannelParams(XmlNode pElemNode, Shared.ADCChannelParams param,
			ref int chref_spdif,
			ref int chref_lineboost,
			ref int chref_phantom,
			ref int chref_phred,
			ref int chref_balunbal,
			Shared.LibParams chref_phgain,
			Shared.LibParams chref_gain)
		{
			param.ch = Shared.XMLUtility.GetXMLInt(pElemNode, "Ch", 0);
			param.isDisabled = Shared.XMLUtility.GetXMLBool(pElemNode, "IsDisabled", false).Value;

			param.type = ReadCodecChType(pElemNode, "Type");

			//spdif//----------------------------------------------------------------------------------------
			param.spdif = ReadBooleanParams(pElemNode, "SPDIFSwitch", param.ch, ref chref_spdif);

			param.lineboost = ReadBooleanParams(pElemNode, "LineBoost", param.ch, ref chref_lineboost);

			param.balunbal = ReadBooleanParams(pElemNode, "BalUnbalSwitch", param.ch, ref chref_balunbal);

			//Gain//------------------------------------------------------------------------------------------
			//min and max values are int
			ReadLibParams(pElemNode, "Gain", "GainRange", "GainStep", "GainUMVolt", "GainList", "GainUseList", param.ch, param.gain, chref_gain);

			//phantom//---------------------------------------------------------------------------------------
			//phantom boolean -> int
			//WARNING! Old implementation don't change, because duplicated information (phantom is in PreMic too!)
			if (ID == 4 || ID == 7 || ID == 12) //TLV320AIC3106
			{
				param.phantom_deprecated = ReadBooleanParams(pElemNode, "Phantom", param.ch, ref chref_phantom);

				param.phred_deprecated = ReadBooleanParams(pElemNode, "PhantomRed", param.ch, ref chref_phred);
				ReadLibParams(pElemNode, "PhantomGain", "PhantomGainRange", "PhantomGainStep", "PhantomUMVolt", "PhantomList", "PhantomUseList", param.ch, param.phgain_deprecated, chref_phgain);
			}
			else
			{
				// For every other element ID nothing in this class changes these references, so
				// both switches become -1 and the gain copies an untouched LibParams.
				param.phantom_deprecated = chref_phantom;
				param.phred_deprecated = chref_phred;
				param.phgain_deprecated.CopyFrom(chref_phgain);
			}
		}



		/// <summary>
		/// Type is returned as its enum number rather than a flag, and the phantom kinds return the
		/// deprecated fields filled in GetChannelParams.
		/// </summary>
		public override int GetParamsFlag(Shared.ElementChannelParams param,int params_type)
		{
			switch (params_type)
			{
				case (int)Shared.ADCParamsEnum.Type:
					return (int)(param as Shared.ADCChannelParams).type;
				case (int)Shared.ADCParamsEnum.SPDIF:
					return (param as Shared.ADCChannelParams).spdif;
				case (int)Shared.ADCParamsEnum.Gain:
					return (param as Shared.ADCChannelParams).gain.flag;
				case (int)Shared.ADCParamsEnum.LineBoost:
					return (param as Shared.ADCChannelParams).lineboost;
				case (int)Shared.ADCParamsEnum.Phantom:
					return (param as Shared.ADCChannelParams).phantom_deprecated;
				case (int)Shared.ADCParamsEnum.PhRed:
					return (param as Shared.ADCChannelParams).phred_deprecated;
				case (int)Shared.ADCParamsEnum.PhGain:
					return (param as Shared.ADCChannelParams).phgain_deprecated.flag;
				case (int)Shared.ADCParamsEnum.BalUnbal:
					return (param as Shared.ADCChannelParams).balunbal;
			}

			return -1;
		}
	}


	public class DACElement : LibraryElement
	{
		public DACElement(NUCoreApp _nucore) : base(_nucore)
		{
		}

		/// <summary>
		/// Same layout as the ADC parser with only the SPDIF, balanced/unbalanced and gain
		/// references.
		/// </summary>
		public override bool GetXMLInfo(System.Xml.XmlNode pObjNode)
		{
			var bRes = false;
			if (pObjNode != null)
			{
				// mandatory params for each library element (UMID, UMValue, VoltDetect)
				base.GetXMLInfo(pObjNode);

				int chref_spdif = -1;
				int chref_balunbal = -1;
				var chref_gain = new Shared.LibParams();

				bool bDefModeSet = false;
				var dModeDef = new Shared.ElementModeParams();
				dModeDef.ID = 0;
				dModeDef.name = string.Empty;
				foreach (XmlNode node in pObjNode.ChildNodes)
				{
					if (node.Name == "Mode")
					{
						chref_spdif = -1;
						chref_balunbal = -1;
						chref_gain = new Shared.LibParams();

						var ucMode = new Shared.ElementModeParams();
						ucMode.ID = Shared.XMLUtility.GetXMLInt(node, "ID", 0);
						Shared.XMLUtility.GetXMLStr(node, "Name", ref ucMode.name);

						foreach (XmlNode channel in node.ChildNodes)
						{
							if (channel.Name == "Channel")
							{
								var ch = new Shared.DACChannelParams();
								GetChannelParams(channel, ch, ref chref_spdif, ref chref_balunbal, chref_gain);
								ucMode.channel.Add(ch);
							}
						}
						mode.Add(ucMode);
					}
					else
					if (node.Name == "Channel")
					{
						var ch = new Shared.DACChannelParams();
						GetChannelParams(node, ch, ref chref_spdif, ref chref_balunbal, chref_gain);
						dModeDef.channel.Add(ch);
						bDefModeSet = true;
					}
					bRes = true;
				}

				if (bDefModeSet)
				{
					mode.Add(dModeDef);
				}
			}
			return bRes;
		}

		private void GetChannelParams(XmlNode pNodeMap, Shared.DACChannelParams param, ref int chref_spdif, ref int chref_balunbal, Shared.LibParams chref_gain)
		{
			param.ch = Shared.XMLUtility.GetXMLInt(pNodeMap, "Ch", 0);
			param.isDisabled = Shared.XMLUtility.GetXMLBool(pNodeMap, "IsDisabled", false).Value;

			param.type = ReadCodecChType(pNodeMap, "Type");

			//spdif//----------------------------------------------------------------------------------------
			param.spdif = ReadBooleanParams(pNodeMap, "SPDIFSwitch", param.ch, ref chref_spdif);

			param.balunbal = ReadBooleanParams(pNodeMap, "BalUnbalSwitch", param.ch, ref chref_balunbal);

			//Gain//------------------------------------------------------------------------------------------
			//min and max values are int
			ReadLibParams(pNodeMap, "Gain", "GainRange", "GainStep", "GainUMVolt", "GainList", "GainUseList", param.ch, param.gain, chref_gain);
		}

		public override int GetParamsFlag(Shared.ElementChannelParams param,int params_type)
		{
			switch (params_type)
			{
				case (int)Shared.DACParamsEnum.Type:
					return (int)(param as Shared.DACChannelParams).type;
				case (int)Shared.DACParamsEnum.SPDIF:
					return (param as Shared.DACChannelParams).spdif;
				case (int)Shared.DACParamsEnum.Gain:
					return (param as Shared.DACChannelParams).gain.flag;
				case (int)Shared.DACParamsEnum.BalUnbal:
					return (param as Shared.DACChannelParams).balunbal;
			}

			return -1;
		}
	}


	//////////////////////////////////////////////////////////////PRODUCT MANAGER CLASS//////////////////////////////
	//////////////////////////////////////////////////////////////PRODUCT MANAGER CLASS//////////////////////////////
	//////////////////////////////////////////////////////////////PRODUCT MANAGER CLASS//////////////////////////////
	public class ProductManager
	{
		private NUCoreApp nucore;

		/// <summary>
		/// Static, so shared by every ProductManager; set during loading to the ID of the last
		/// amplifier whose name contains "Custom" (case-sensitive), and unchanged if none does.
		/// </summary>
		public static int AMPLICUSTOM_ID
		{
			get; set;
		}

		//amplifier list
		private List<LibraryElement> ampl_list;
		//AD list
		private List<LibraryElement> adc_list;
		//DA list
		private List<LibraryElement> dac_list;
		//premic list
		private List<LibraryElement> premic_list;



		/// <summary>
		/// The load result code is not kept; when no library file is found the four lists stay
		/// empty.
		/// </summary>
		public ProductManager(NUCoreApp nucore)
		{
			this.nucore = nucore;

			ampl_list = new List<LibraryElement>();
			adc_list = new List<LibraryElement>();
			dac_list = new List<LibraryElement>();
			premic_list = new List<LibraryElement>();

			//load library
			LoadProdLibrary();

			//filter only for Admin User modality
			if (Shared.AdminSettingsManager.Instance.IsLoaded)
			{
				// With admin settings loaded, combo items for each list are appended to the lists
				// the admin settings return.
				LoadLibOnAdminSettings();
			}
		}

		/// <summary>
		/// Tries NUCore.lib beside the entry assembly first and takes its NUProduct_Lib.xml entry.
		/// The folder copy is read only when that container file does not exist. A container with
		/// an empty or missing entry returns EMPTYFILE without trying the folder.
		/// </summary>
		private Shared.ReadXMLError LoadProdLibrary()
		{
			var iRes = Shared.ReadXMLError.GENERIC;
			var strPath = string.Empty;
			var strFullPath = string.Empty;

			strPath = Assembly.GetEntryAssembly()?.Location;
			
			//try to find lib inside exercutable
			strFullPath = string.IsNullOrEmpty(strPath) ? string.Empty : Path.Combine(Path.GetDirectoryName(strPath),"NUCore.lib");
			if (File.Exists(strFullPath))
			{
				byte[] pBuffer = null;
				var iBufferSize = Shared.ContainerFileUtility.ExtractData(strFullPath,"NUProduct_Lib.xml",ref pBuffer);
				if (iBufferSize>0 && pBuffer!=null)
				{
					iRes = LoadProdLibrary_FromMemory(pBuffer,iBufferSize,false);
				}
				else
				{
					iRes = Shared.ReadXMLError.EMPTYFILE;
				}
			}
			else
			{
				//try to find lib inside folder
				if (string.IsNullOrEmpty(strPath))
				{
					// Without an executable location the library folder name is used as given, so
					// a relative name resolves against the current directory.
					strFullPath = Path.Combine(Shared.Manufacturer.Instance.GetFolderName_Library(),"NUProduct_Lib.xml");
				}
				else
				{
					var strPathName = Path.GetDirectoryName(strPath);
					// A folder path under Redist_x64 is mapped to the same path under Redist, e.g.
					// ...\Redist_x64\App becomes ...\Redist\App.
					if (strPathName.Contains("Redist_x64"))
                    {
						strPathName = strPathName.Replace("Redist_x64", "Redist");
                    }
					strFullPath = Path.Combine(strPathName,Shared.Manufacturer.Instance.GetFolderName_Library(),"NUProduct_Lib.xml");
				}

				if (File.Exists(strFullPath))
				{
					FileStream pFS = new FileStream(strFullPath,FileMode.Open,FileAccess.Read);
					if (pFS != null)
					{
						var fileLen = pFS.Length;

						if (fileLen > 0)
						{
							byte[] buf = new byte[fileLen];
							BinaryReader pBR = new BinaryReader(pFS);
							if (pBR != null)
							{
								buf = pBR.ReadBytes((int)fileLen);

								// ReadBytes can return fewer bytes than the file length; that case
								// is reported as INVALIDFILESIZE.
								if (buf.Length == fileLen)
								{
									iRes = LoadProdLibrary_FromMemory(buf,(int)fileLen,false);
								}
								else
								{
									iRes = Shared.ReadXMLError.INVALIDFILESIZE;
								}
								pBR.Close();
							}
							pFS.Close();
						}
						else
						{
							iRes = Shared.ReadXMLError.EMPTYFILE;
						}
					}
					else
					{
						iRes = Shared.ReadXMLError.FILENOTFOUND;
					}
				}
				else
				{
					iRes = Shared.ReadXMLError.FILENOTFOUND;
				}
			}

			return iRes;
		}

		/// <summary>
		/// Returns NULLXMLLIST for empty input or a root without children. It returns SUCCESS once
		/// any child of /NUProductLib is seen, even if every element was rejected. Malformed XML
		/// makes XmlDocument.Load throw uncaught. With bIsCrypto set, the buffer must hold 8 bytes
		/// past xml_size that are read as the expected byte sum, and a mismatch returns CHECKSUM;
		/// both callers pass false.
		/// </summary>
		private Shared.ReadXMLError LoadProdLibrary_FromMemory(byte[] xml_data,int xml_size,bool bIsCrypto)
		{
			var iRes = Shared.ReadXMLError.NULLXMLLIST;
			if (xml_data != null && xml_size > 0)
			{
				if (bIsCrypto)
				{
					ulong iDataCheck = BitConverter.ToUInt64(xml_data,xml_size);
					Shared.Utility.ForwardBytes(xml_data,0,xml_size);
					Shared.Utility.ForwardBytes(xml_data,xml_size,8); //remove extra 64bit crc
					Shared.Utility.ForwardBits(xml_data,0,xml_size);
					ulong iSum = 0;
					for (int i = 0; i < xml_size; i++)
					{
						iSum += xml_data[i];
					}
					if (iSum != iDataCheck)
					{
						//wrong library
						return Shared.ReadXMLError.CHECKSUM;
					}
				}

				var pDoc = new XmlDocument();
				System.IO.Stream pStream = new MemoryStream(xml_data);
				if (pStream != null)
				{
					pDoc.Load(pStream);

					// The absolute path means the document's root element itself must be named
					// NUProductLib, otherwise nothing is loaded.
					XmlNode pRoot = pDoc.DocumentElement.SelectSingleNode(
						"/NUProductLib");
					if (pRoot != null)
					{
						foreach (XmlNode node in pRoot.ChildNodes)
						{
							if (node.Name == "Amplifier")
							{
								var ampli = new AmplifierElement(nucore);
								if (ampli.GetXMLInfo(node) == true)
								{
									ampl_list.Add(ampli);
									if (ampli.name.Contains("Custom"))
									{
										AMPLICUSTOM_ID = ampli.ID;
									}
								}
							}
							else
							if (node.Name == "CodecAD")
							{
								var ucADC = new ADCElement(nucore);
								if (ucADC.GetXMLInfo(node) == true)
								{
									adc_list.Add(ucADC);
								}
							}
							else
							if (node.Name == "PreMic")
							{
								var premic = new PreMicElement(nucore);
								if (premic.GetXMLInfo(node) == true)
								{
									premic_list.Add(premic);
								}
							}
							else
							if (node.Name == "CodecDA")
							{
								var ucDAC = new DACElement(nucore);
								if (ucDAC.GetXMLInfo(node) == true)
								{
									dac_list.Add(ucDAC);
								}
							}
							iRes = Shared.ReadXMLError.SUCCESS;
						}
					}
				}
			}
			return iRes;
		}
		
		private void LoadLibOnAdminSettings()
		{
			var adminSettings = Shared.AdminSettingsManager.Instance;

			CreateItemList(ampl_list,adminSettings.GetLibraryList(Shared.LibElem.Ampl));
			CreateItemList(adc_list,adminSettings.GetLibraryList(Shared.LibElem.ADC));
			CreateItemList(premic_list,adminSettings.GetLibraryList(Shared.LibElem.PREMIC));
			CreateItemList(dac_list,adminSettings.GetLibraryList(Shared.LibElem.DAC));
		}

		/// <summary>
		/// Appends to item_list in place: "---" with tag 0, one item per element labelled with its
		/// name and tagged with its ID, then "NOT DEF" with tag 65535. Three amplifiers give five
		/// items after any existing entries.
		/// </summary>
		private void CreateItemList(List<LibraryElement> lib_list,List<Shared.ComboItem> item_list)
		{
			//add none
			var uc = new Shared.ComboItem();
			uc.label = "---";
			uc.tag = 0;
			item_list.Add(uc);

			foreach (LibraryElement p in lib_list)
			{
				var ucIt = new Shared.ComboItem();
				ucIt.label = p.name;
				ucIt.tag = p.ID;
				item_list.Add(ucIt);
			}

			//add not def
			var ucND = new Shared.ComboItem();
			ucND.label = "NOT DEF";
			ucND.tag = 65535;
			item_list.Add(ucND);
		}

		/// <summary>
		/// Unknown kinds return null, and GetElement and GetElementParams iterate the result
		/// directly, so they need one of the four kinds.
		/// </summary>
		public List<LibraryElement> GetElementList(Shared.LibElem type)
		{
			switch (type)
			{
				case Shared.LibElem.Ampl:
					return ampl_list;
				case Shared.LibElem.ADC:
					return adc_list;
				case Shared.LibElem.PREMIC:
					return premic_list;
				case Shared.LibElem.DAC:
					return dac_list;
			}
			return null;
		}

		/// <summary>
		/// Returns the first element with that ID, or null.
		/// </summary>
		public LibraryElement GetElement(Shared.LibElem type,int ampl_ID)
		{
			var pList = GetElementList(type);
			foreach (LibraryElement elem in pList)
			{
				if (elem.ID == ampl_ID)
					return elem;
			}
			return null;
		}

		/// <summary>
		/// mode_ID is a position in the mode list, not a mode ID; with two declared modes plus
		/// loose channels, position 2 is the default mode with ID 0. On success n is that mode's
		/// channel count, and ch_list is a new array of n entries set to -1 before the element's
		/// own IsParamsPresent gets it. An early false return leaves ch_list and n untouched.
		/// </summary>
		public bool IsParamsPresent(Shared.LibElem type,int elem_ID,int mode_ID,int ch,int params_type,ref int[] ch_list,ref int n)
		{
			var ampl = GetElement(type,elem_ID);
			if (ampl == null)
				return false;

			if (mode_ID >= ampl.mode.Count)
				return false;

			n = ampl.mode[mode_ID].channel.Count;
			ch_list = new int[n];
			for (int i = 0; i < n; i++)
			{
				ch_list[i] = -1;
			}

			return ampl.IsParamsPresent(mode_ID,ch,params_type,ch_list,n);
		}

		/// <summary>
		/// Matches element, mode and channel by their ID fields, stopping at the first element with
		/// elem_ID and the first mode with elem_mode, so later duplicates are never searched.
		/// Returns null when any level has no match.
		/// </summary>
		public Shared.ElementChannelParams GetElementParams(Shared.LibElem type,int elem_ID,int elem_mode,int elem_ch)
		{
			var pList = GetElementList(type);
			foreach (LibraryElement elem in pList)
			{
				if (elem.ID == elem_ID)
				{
					foreach (Shared.ElementModeParams mode in elem.mode)
					{
						if (mode.ID == elem_mode)
						{
							foreach (Shared.ElementChannelParams ch in mode.channel)
							{
								if (ch.ch == elem_ch)
								{
									return ch;
								}
							}
							break;
						}
					}
					break;
				}
			}
			return null;
		}
	}
}
