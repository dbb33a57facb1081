using CommonDefLibrary;
using System;
using static Shared.LogManager;

namespace Shared
{
	public class MultiFWInfo
	{
		/// <summary>
		/// se true indica che il DSP è stato caricato con una presentazione multiFW
		/// (dal db presets o jsonSetup)
		/// </summary>
		public bool bPresent;
		/// <summary>
		/// il FW di default, quello attuale alla prima definizione del MultiRev
		/// basato su chiavi
		/// </summary>
		public int fw_default;
		/// <summary>
		/// il FW corrente
		/// basato su chiavi
		/// </summary>
		public int fw_current;

		public MultiFWInfo()
		{
			bPresent = false;
			fw_default = 0;
			fw_current = 0;
		}

		public void Copy(MultiFWInfo src)
		{
			bPresent = src.bPresent;
			fw_default = src.fw_default;
			fw_current = src.fw_current;
		}

		public bool DataCompare(MultiFWInfo src, ref String errstr)
		{
			if (bPresent != src.bPresent)
			{
				errstr = errstr + "MultiFWInfo: " + MemberInfoGetting.GetMemberName(() => bPresent);
				return false;
			}
			if (fw_default != src.fw_default)
			{
				errstr = errstr + "MultiFWInfo: " + MemberInfoGetting.GetMemberName(() => fw_default);
				return false;
			}
			if (fw_current != src.fw_current)
			{
				errstr = errstr + "MultiFWInfo: " + MemberInfoGetting.GetMemberName(() => fw_current);
				return false;
			}
			return true;
		}
	}
}
