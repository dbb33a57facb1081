/*
 * Keeps, for each level and group, a list of channel numbers, and lets callers move channels
 * between groups, query membership, copy levels from another manager, and save the table to or
 * load it from a binary stream. InsertOnGroup keeps a channel in at most one group per level by
 * removing it from the others, while Copy and loading take the lists as they come. Most methods
 * ignore out-of-range indices instead of throwing. LoadFromFile_Binary reads the layout
 * SaveInFile_Binary writes and also accepts older layouts, chosen by revision.
 */
using CommonDefLibrary;
using System.Collections.Generic;
using System.IO;

namespace veltaVik
{
	public class LinkBlockManager
	{
		/// <summary>
		/// Indexed [level, group]. The constructor gives every cell its own list, and later methods
		/// clear and refill those lists rather than replace them.
		/// </summary>
		private List<int>[,] grouplink;
		int nGr;
		int nLv;
		public bool IsEnabled { get; set; }

		public LinkBlockManager(int nlv, int ngr)
		{
			nGr = ngr;
			nLv = nlv;
			IsEnabled = true;
			grouplink = new List<int>[nLv, nGr];
			for (int i = 0; i < nLv; i++)
			{
				for (int j = 0; j < nGr; j++)
				{
					grouplink[i, j] = new List<int>();
				}

			}
		}
		/// <summary>
		/// Replaces destination lists with copies of the source's. src must have at least as many
		/// levels and groups as this instance, because its lists are indexed with this instance's
		/// bounds. dstPreset.ALL as destination covers every level; as source it pairs each
		/// destination level with the same source level.
		/// </summary>
		public void Copy(int srclv, int dstlv, LinkBlockManager src)
		{
			int dststartlv = dstlv;
			int dststoplv = dstlv + 1;

			if (dstlv == (int)dstPreset.ALL)
			{
				dststartlv = 0;
				dststoplv = nLv;
			}
			for (int idst = dststartlv; idst < dststoplv; idst++)
			{
				for (int i_ch = 0; i_ch < nGr; i_ch++)
				{
					grouplink[idst, i_ch].Clear();
					foreach (int b in src.grouplink[(srclv == (int)dstPreset.ALL) ? idst : srclv, i_ch])
					{
						grouplink[idst, i_ch].Add(b);
					}
				}
			}

		}

		/// <summary>
		/// Out-of-range indices leave everything untouched. Otherwise the group's channels are
		/// appended to ch_list when it is given, and then the group is emptied.
		/// </summary>
		public void ClearGroup(int iLv, int iGr, ref List<int> ch_list)
		{
			if (iGr < 0)
			{
				return;
			}
			if (iGr >= nGr)
			{
				return;
			}
			if (iLv < 0)
			{
				return;
			}
			if (iLv >= nLv)
			{
				return;
			}
			if (ch_list != null)
			{

				foreach (int _ch in grouplink[iLv, iGr])
				{
					ch_list.Add(_ch);
				}
			}
			grouplink[iLv, iGr].Clear();
		}
		/// <summary>
		/// Adding ch to one group also removes it from every other group on the same level, so
		/// afterwards it belongs only to iGr there. Adding a channel already present changes
		/// nothing.
		/// </summary>
		public void InsertOnGroup(int ch, int iLv, int iGr)
		{
			if (iGr < 0)
			{
				return;
			}

			if (iGr >= nGr)
			{
				return;
			}
			if (iLv < 0)
			{
				return;
			}
			if (iLv >= nLv)
			{
				return;
			}

			for (int igr = 0; igr < nGr; igr++)
			{
				if (igr == iGr)
				{
					if (grouplink[iLv, igr].Contains(ch) == false)
					{
						grouplink[iLv, igr].Add(ch);
					}
				}
				else
				{
					if (grouplink[iLv, igr].Contains(ch) == true)
					{
						grouplink[iLv, igr].Remove(ch);
					}
				}
			}
		}
		/// <summary>
		/// Removes ch from whichever groups of level iLv hold it; other levels are untouched.
		/// </summary>
		public void RemoveFromGroup(int ch, int iLv)
		{
			if (iLv < 0)
			{
				return;
			}
			if (iLv >= nLv)
			{
				return;
			}
			for (int igr = 0; igr < nGr; igr++)
			{
				if (grouplink[iLv, igr].Contains(ch) == true)
				{
					grouplink[iLv, igr].Remove(ch);
				}
			}
		}
		/// <summary>
		/// Returns the first group on level lv that holds ch, or -1, and appends that group's full
		/// membership, ch included, to ch_list. lv is not range-checked here, so it must lie
		/// between 0 and nLv-1.
		/// </summary>
		public int GetGroup(int lv, int ch, ref List<int> ch_list)
		{
			for (int gr = 0; gr < nGr; gr++)
			{
				if (grouplink[lv, gr].Contains(ch) == true)
				{
					if (ch_list != null)
					{
						foreach (int _ch in grouplink[lv, gr])
						{
							ch_list.Add(_ch);
						}
					}
					return gr;
				}
			}

			return -1;
		}

		/// <summary>
		/// Same search as GetGroup without collecting members. -1 means either the level is out of
		/// range or the channel is in no group.
		/// </summary>
		public int GetIdxGroupForCh(int iLv, int ch)
		{
			if (iLv < 0)
			{
				return -1;
			}
			if (iLv >= nLv)
			{
				return -1;
			}
			for (int igr = 0; igr < nGr; igr++)
			{
				if (grouplink[iLv, igr].Contains(ch) == true)
				{
					return igr;
				}
			}
			return -1;
		}
		/// <summary>
		/// False for any out-of-range index; otherwise true when the group holds at least one
		/// channel.
		/// </summary>
		public bool GroupHasBlock(int iLv, int iGr)
		{
			if (iGr < 0)
			{
				return false;
			}
			if (iGr >= nGr)
			{
				return false;
			}
			if (iLv < 0)
			{
				return false;
			}
			if (iLv >= nLv)
			{
				return false;
			}
			return grouplink[iLv, iGr].Count > 0;
		}
		/// <summary>
		/// Writes nLv, nGr, then for each level and group a count followed by that many channel
		/// ints, level by level. LoadFromFile_Binary reads this as the per-level layout.
		/// </summary>
		public void SaveInFile_Binary(BinaryWriter bw)
		{
			bw.Write((int)nLv);
			bw.Write((int)nGr);
			for (int lv = 0; lv < nLv; lv++)
			{
				for (int i = 0; i < nGr; i++)
				{
					bw.Write(grouplink[lv, i].Count);
					// store all channels on each bus
					foreach (int ch in grouplink[lv, i])
					{
						bw.Write(ch);
					}
				}
			}
		}

		/// <summary>
		/// Returns true on every path. When a revision check skips the block, nothing is read from
		/// br and the current lists stay as they are.
		/// </summary>
		public bool LoadFromFile_Binary(int rev, ApplicationTab tab, BinaryReader br)
		{
			if (rev < RevChange.LINKBLOCK)
			{
				return true;
			}

			// non ho il blocco per le uscite dei moduli.
			if (tab == ApplicationTab.outmodule && rev < RevChange.OUTMODULE_BLOCK)
			{
				return true;
			}
			// non ho il blocco per il percettivo
			if (tab == ApplicationTab.perceptout && rev < RevChange.PERCEPTBLOCK)
			{
				return true;
			}
			// non ho il blocco per il percettivo degli input
			if (tab == ApplicationTab.perceptin && rev < RevChange.PERCEPTBLOCK_IN)
			{
				return true;
			}

			// questo file non ha il link separato per ogni preset: riempio 1 e replico
			if (rev < RevChange.LINKBLOCK_onPRESET)
			{
				// Old layout: a group count, then for each group a channel count and the channels,
				// with no level dimension.
				int gr_count = br.ReadInt32();
				for (int gr = 0; gr < gr_count; gr++)
				{
					int ch_count = br.ReadInt32();
					List<int> tmp_ch_list = new List<int>();
					for (int ch = 0; ch < ch_count; ch++)
					{
						int ch_id = br.ReadInt32();
						tmp_ch_list.Add(ch_id);
					}
					// Groups beyond nGr are still read so the stream stays aligned, then dropped.
					// For example, with 5 groups in the file and nGr 4, group 4 is consumed and
					// ignored.
					if (gr < nGr)
					{
						grouplink[0, gr].Clear();
						foreach (int _ch in tmp_ch_list)
						{
							grouplink[0, gr].Add(_ch);
						}
					}
				}
				// If the file has fewer groups than nGr, the rest of level 0 is emptied; 3 stored
				// groups with nGr 4 clears group 3.
				for (int gr = gr_count; gr < nGr; gr++)
				{
					grouplink[0, gr].Clear();
				}
				// Level 0 is then copied into every other level.
				for (int lv = 1; lv < nLv; lv++)
				{
					for (int gr = 0; gr < nGr; gr++)
					{
						grouplink[lv, gr].Clear();
						foreach (int _ch in grouplink[0, gr])
						{
							grouplink[lv, gr].Add(_ch);
						}
					}
				}
			}
			else
			{
				// Per-level layout written by SaveInFile_Binary. Cells outside this instance's
				// size are read and discarded, and cells missing from the file are emptied below.
				int lv_count = br.ReadInt32();
				int gr_count = br.ReadInt32();
				for (int lv = 0; lv < lv_count; lv++)
				{
					for (int gr = 0; gr < gr_count; gr++)
					{
						int ch_count = br.ReadInt32();
						List<int> tmp_ch_list = new List<int>();
						for (int ch = 0; ch < ch_count; ch++)
						{
							int ch_id = br.ReadInt32();
							tmp_ch_list.Add(ch_id);
						}
						if (lv < nLv && gr < nGr)
						{
							grouplink[lv, gr].Clear();
							foreach (int _ch in tmp_ch_list)
							{
								grouplink[lv, gr].Add(_ch);
							}
						}
					}
					// Clears the groups this level lacks in the file. The lv < nLv test stops the
					// loop when the file has more levels than nLv.
					for (int gr = gr_count; lv < nLv && gr < nGr; gr++)
					{
						grouplink[lv, gr].Clear();
					}
				}
				for (int lv = lv_count; lv < nLv; lv++)
				{
					for (int gr = 0; gr < nGr; gr++)
					{
						grouplink[lv, gr].Clear();
					}
				}

			}

			return true;

		}
	}
}
