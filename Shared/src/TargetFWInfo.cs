using CommonDefLibrary;
using static Shared.LogManager;

namespace Shared
{
	public class TargetFWInfo
	{
		/// <summary>
		/// tipo di FW dell'hw
		/// </summary>
		public FWType type;
		/// <summary>
		/// revisione dell'hw
		/// </summary>
		public uint rev;
		/// <summary>
		/// revisione della memmap su file bi
		/// </summary>
		public uint memmap_rev;
		/// <summary>
		/// numero di moduli IN
		/// </summary>
		public int nModIN;
		/// <summary>
		/// numero di moduli OUT
		/// </summary>
		public int nModOUT;

		public void Copy(TargetFWInfo src)
		{
			type = src.type;
			rev = src.rev;
			memmap_rev = src.memmap_rev;
			nModIN = src.nModIN;
			nModOUT = src.nModOUT;
		}

		public bool DataCompare(TargetFWInfo src, ref string errstr)
		{
			if (type != src.type)
			{
				errstr = errstr + "TargetFWInfo: " + MemberInfoGetting.GetMemberName(() => type);
				return false;
			}
			if (rev != src.rev)
			{
				errstr = errstr + "TargetFWInfo: " + MemberInfoGetting.GetMemberName(() => rev);
				return false;
			}
			if (memmap_rev != src.memmap_rev)
			{
				errstr = errstr + "TargetFWInfo: " + MemberInfoGetting.GetMemberName(() => memmap_rev);
				return false;
			}
			if (nModIN != src.nModIN)
			{
				errstr = errstr + "TargetFWInfo: " + MemberInfoGetting.GetMemberName(() => nModIN);
				return false;
			}
			if (nModOUT != src.nModOUT)
			{
				errstr = errstr + "TargetFWInfo: " + MemberInfoGetting.GetMemberName(() => nModOUT);
				return false;
			}
			return true;
		}
	}
}
