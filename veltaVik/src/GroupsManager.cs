/*
 * Keeps the in-memory list of groups in step with the devices and the DSP. Groups are found by
 * their ID field, not by list position, so every lookup scans the list. Removing a group first
 * asks each device in the shared core's device list to drop it. Renaming sends a command to the
 * group's DSP address, ID plus Defines.GROUPID_BASEIDX, and adding a module also sends one to the
 * device serial number. Saving writes a count and then each group; loading rebuilds each group
 * through NUCoreApp.CreateGroup before copying in its six stored presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDefLibrary;
using DSPComponent;
using Shared;

namespace veltaVik
{
    public class GroupsManager
    {
        List<GroupParams> groups_list;
        NUCoreApp nucore;

        public GroupsManager(NUCoreApp _nucore)
        {
            this.groups_list = new List<GroupParams>();
            this.nucore = _nucore;
        }

        public List<GroupParams> GroupsList
        {
            get { return groups_list; }
        }

        /// <summary>
        /// Appends without checking for an existing group with the same ID and always returns true;
        /// GetFirstFreeIdxGroup can supply an unused ID.
        /// </summary>
        public bool AddNewGroup(int manid, int idx, string name, uint? color)
        {
            GroupParams a = new GroupParams(manid);
            a.Init(idx, name, color);
            groups_list.Add(a);
            return true;
        }
        public bool RemoveGroup(int idx)
        {
            bool result = false;
            // Walks backwards so RemoveAt never shifts an entry not yet visited. An idx of -1
            // matches every group and empties the list; any other value stops after the first
            // match.
            for (int g = groups_list.Count - 1; g >= 0; g--)
            {
                bool toremove = false;
                if (groups_list[g].ID == idx || idx == -1)
                {
                    foreach (DeviceParams dev in nucore.devices_list)
                    {
                        // Each device in the core's list is asked to drop this group ID before the
                        // group leaves the list.
                        dev.RemoveModuleFromGroup(-1, -1, groups_list[g].ID, true);
                    }
                    toremove = true;
                }
                if (toremove)
                {
                    result = true;
                    groups_list.RemoveAt(g);
                    if (idx != -1)
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Only the first group with a matching ID is renamed. False means no group had that ID and
        /// nothing was sent.
        /// </summary>
        public bool RenameGroup(int idx, string new_name)
        {
            foreach (GroupParams a in groups_list)
            {
                if (a.ID == idx)
                {
                    a.label = new_name;
                    nucore.DSPSendCommand(idx + Defines.GROUPID_BASEIDX, false, (int)DevOpcode.GROUP_SET_LABEL, 0, idx, 0, a.label, null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies preset slot prsrc of the source group into slot prdst of the destination; e.g.
        /// idxsrc = idxdst = 2, prsrc = 0, prdst = 3 duplicates preset 0 of group 2 into its slot
        /// 3. A missing group on either side returns false with no change.
        /// </summary>
        public bool CopyGroups(int prsrc, int idxsrc, int prdst, int idxdst)
        {
            foreach (GroupParams a in groups_list)
            {
                if (a.ID == idxdst)
                {
                    foreach (GroupParams b in groups_list)
                    {
                        if (b.ID == idxsrc)
                        {
                            a.CopyFrom(prdst, b.live[prsrc]);
                            return true;
                        }
                    }
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts the IDs and returns the first position whose value exceeds the position. IDs {3,
        /// 0, 1} sort to {0, 1, 3}, so position 2 holds 3 and 2 is returned. IDs {0, 1, 2} give 3,
        /// an empty list gives 0, and 255 or more groups give -1. Assumes distinct IDs.
        /// </summary>
        public int GetFirstFreeIdxGroup()
        {
            int n = -1;
            int[] l = null;
            n = GroupsList.Count;
            if (n == 0)
                return 0;
            if (n > 0 && n < 255)
            {
                l = new int[n];
                int l1 = 0;
                foreach (GroupParams g in GroupsList)
                {
                    l[l1++] = g.ID;
                }
                DSPWrapper.SortAscend_32s_Wrapper(l, n);
                l1 = 0;
                while (l1 < n)
                {
                    if (l1 < l[l1])
                        return l1;
                    l1++;
                }
                return n;
            }
            return -1;
        }

        public ErrorLog AddCurrModuleOnGroup(DeviceParams dev, int idxmod, int selected_group, bool bUpdateNow, bool bSendDSP=false)
        {
            int idx_live = nucore.CurrLiveMem;
            string modname = Utility.CreateTreeViewItemName(dev.devinfo.Name, idxmod);
            ErrorLog result = ErrorLog.SUCCESS;
            // Without bSendDSP the method changes nothing and returns SUCCESS.
            if (bSendDSP)
            {
                foreach (GroupParams a in GroupsList)
                {
                    if (a.ID == selected_group)
                    {
                        // The module count of the group's current live preset goes up before
                        // either command is sent, whatever their results.
                        a.live[idx_live].nMod = a.live[idx_live].nMod + 1;
                        break;
                    }
                }
                result = nucore.DSPSendCommand(dev.SN, false, (int)Opcode.GROUP_INSERTON, idx_live, idxmod, selected_group);
                // The enable command goes out only if the insert command succeeded; the result is
                // that of the last command sent.
                if (result == ErrorLog.SUCCESS)
                    result = nucore.DSPSendCommand(selected_group + Defines.GROUPID_BASEIDX, false, (int)DevOpcode.GROUP_SET_ENABLE, idx_live, selected_group, (int)0, 0);
            }
            return result;
        }

        public void SaveInFile(System.IO.BinaryWriter bw)
        {
            int n = (int)groups_list.Count;
            bw.Write((int)n);
            foreach (GroupParams g in groups_list)
            {
                g.SaveInFile(bw);
            }
        }
        public void LoadFromFile(System.IO.BinaryReader br, int rev, int manid)
        {
            int n = br.ReadInt32();
            for (int g = 0; g < n; g++)
            {
                GroupParams a = new GroupParams(manid);
                a.LoadFromFile(br, rev);
                // The stored presets are copied into whatever group is last in the list after this
                // call, not into the temporary object.
                nucore.CreateGroup(a.ID, a.label, a.color);
                for (int l = 0; l < 6; l++)
                {
                    groups_list.Last().CopyFrom(l, a.live[l]);
                }
            }
        }
        /// <summary>
        /// Resets preset slot lv of every group with ID idx. Each band owns six taps starting at 6
        /// * band, so band 2 fills taps[12] to taps[17]. Enabled bands are designed at 48 kHz;
        /// disabled bands get 1, 0, 0, 1, 0, 0.
        /// </summary>
        public void SetDefaultGroupParams(int idx, int lv)
        {
            foreach (GroupParams g in groups_list)
            {
                if (g.ID == idx)
                {
                    g.live[lv] = new GroupPresetParams(g.nPEQ);
                    for (int l = 0; l < g.nPEQ; l++)
                    {
                        if (g.live[lv].group_peq[l].enable)
                        {
                            double[] taps = new double[6];
                            DSPWrapper.DesignParametric_Wrapper(g.live[lv].group_peq[l].type, g.live[lv].group_peq[l].freq, g.live[lv].group_peq[l].gain, g.live[lv].group_peq[l].Q, g.live[lv].group_peq[l].ripple, 0.0f, 0.0f, taps, Utility.SRenum2SRval(SampleRateEnum._48000));
                            System.Array.Copy(taps, 0, g.live[lv].taps, 6 * l, 6);
                        }
                        else
                        {
                            g.live[lv].taps[6 * l] = 1; g.live[lv].taps[6 * l + 1] = 0; g.live[lv].taps[6 * l + 2] = 0;
                            g.live[lv].taps[6 * l + 3] = 1; g.live[lv].taps[6 * l + 4] = 0; g.live[lv].taps[6 * l + 5] = 0;
                        }
                    }
                }
            }
        }
    }
}
