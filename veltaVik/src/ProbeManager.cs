/*
 * Manages the measurement probes on the tabs and channels shown in the UI, plus up to five
 * arithmetic curves built from them. A probe is identified by its tab and channel pair. Each probe
 * and each arithmetic curve also gets the lowest free numeric slot, and the Set and Get methods
 * look items up by that slot. Arithmetic curves refer to probes by slot number, so RemoveProbe
 * moves those references to the first remaining probe. SaveInFile and LoadFromFile write and read
 * the probe list, then the arithmetic list, each preceded by its count.
 */
using CommonDefLibrary;
using System;
using System.Collections.Generic;
using Shared;
using System.Windows;
using System.Windows.Media;
using System.IO;

namespace veltaVik
{
    public class ProbeManager
    {
        NUCoreApp nucore;
        List<ProbeCurveData> probe_list;
        List<ProbeArithmeticData> arithmetics_list;
        public ProbeManager(NUCoreApp _nucore)
        {
            probe_list = new List<ProbeCurveData>();
            arithmetics_list = new List<ProbeArithmeticData>();
            nucore = _nucore;
        }
        /// <summary>
        /// Returns the live list itself, not a copy, so callers that change it change the manager's
        /// probes.
        /// </summary>
        public List<ProbeCurveData> ProbeList
        {
            get { return probe_list; }
        }
        public List<ProbeArithmeticData> ArithmeticsList
        {
            get { return arithmetics_list; }
        }

        /// <summary>
        /// A probe is unique per tab and channel pair; AddNewProbe uses this check to refuse
        /// duplicates.
        /// </summary>
        public bool ExistProbe(ApplicationTab tab, int ch)
        {
            foreach (var pr in probe_list)
            {
                if (pr.tab == tab && pr.ch == ch)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shows an error and returns -1 when five arithmetic curves already exist; otherwise it
        /// takes the lowest slot from 0 to 4 that no curve holds and returns it.
        /// </summary>
        public int AddNewAritmethics(Window hWnd = null)
        {
            int n = -1;
            if (arithmetics_list.Count >= 5)
            {
                nucore.ShowMessageBox(hWnd, MessageBoxType.Error, MessageBoxButton.OK, nucore.lang.GetMsg(MsgID.Win_MaxNumberOfProbeArithmReached));
                return n;
            }
            for (int l = 0; l < 5; l++)
            {
                bool bL = false;
                foreach (ProbeArithmeticData a in arithmetics_list)
                {
                    if (a.idx == l)
                    {
                        bL = true;
                        break;
                    }
                }
                if (!bL)
                {
                    n = l;
                    break;
                }
            }
            if (n >= 0)
            {
                // Six probe references start at -1, meaning none; the first two are filled from
                // the first two probes in list order, whatever their slot numbers.
                int[] idx_probe = new int[6];
                for (int n2 = 0; n2 < idx_probe.Length; n2++)
                    idx_probe[n2] = -1;
                if (ProbeList.Count > 0)
                    idx_probe[0] = ProbeList[0].idx;
                if (ProbeList.Count > 1)
                    idx_probe[1] = ProbeList[1].idx;
                ProbeArithmeticData p = new ProbeArithmeticData(n, idx_probe);
                arithmetics_list.Add(p);
            }
            return n;
        }

        /// <summary>
        /// Returns false if the tab and channel already have a probe or if all ten slots 0..9 are
        /// taken. Otherwise the new probe takes the lowest free slot, so slots 0, 1 and 3 in use
        /// give slot 2. On success, defcol receives the colour the new probe was created with.
        /// </summary>
        public bool AddNewProbe(ApplicationTab tab, int ch, ref Color defcol)
        {
            bool b = ExistProbe(tab, ch);
            if (b) return false;
            int n = -1;
            for (int l = 0; l < 10; l++)
            {
                b = false;
                foreach (ProbeCurveData a in probe_list)
                {
                    if (a.idx == l)
                    {
                        b = true;
                        break;
                    }
                }
                if (!b)
                {
                    n = l;
                    break;
                }
            }
            if (n < 0) return false;
            ProbeCurveData m = new ProbeCurveData(n, tab, ch);
            probe_list.Add(m);
            defcol = System.Windows.Media.Color.FromRgb(m.color[0], m.color[1], m.color[2]);
            return true;
        }

        /// <summary>
        /// Removes the first probe on the given tab and channel; the loop stops right after the
        /// removal, so the list is not walked again once it has changed. Returns whether a probe
        /// was found.
        /// </summary>
        public bool RemoveProbe(ApplicationTab toremove_tab, int toremove_ch)
        {
            int n = -1;
            foreach (var pr in probe_list)
            {
                if (pr.tab == toremove_tab && pr.ch == toremove_ch)
                {
                    n = pr.idx;
                    probe_list.Remove(pr);
                    break;
                }
            }
            if (n >= 0)
            {
                int l = -1;
                // After the removal, list order decides which probe takes over: if only slots 0
                // and 4 remained and slot 0 was removed, references to 0 become 4; an empty list
                // makes them -1.
                if (probe_list.Count > 0) l = probe_list[0].idx;  //Ho rimosso il prbe che piaceva all'arithmetics, quindi assegno il primo disponibile
                foreach (ProbeArithmeticData a in arithmetics_list)
                {
                    for (int m = 0; m < a.idx_probe.Length; m++)
                    {
                        if (a.idx_probe[m] == n)
                            a.idx_probe[m] = l;
                    }
                }
            }
            return n >= 0;
        }
        public ProbeCurveData GetProbeData(ApplicationTab tab, int ch)
        {
            foreach (ProbeCurveData a in probe_list)
            {
                if (a.tab == tab && a.ch == ch)
                    return a;
            }
            return null;
        }

        /// <summary>
        /// Looks up by slot number rather than by list position; returns null if no probe holds
        /// that slot.
        /// </summary>
        public ProbeCurveData GetProbeData(int idx)
        {
            foreach (ProbeCurveData a in probe_list)
            {
                if (a.idx == idx)
                    return a;
            }
            return null;
        }

        public ProbeArithmeticData GetArithmeticsData(int idx)
        {
            foreach (ProbeArithmeticData a in arithmetics_list)
            {
                if (a.idx == idx)
                    return a;
            }
            return null;
        }
        public bool RemoveArithmetics(int idx)
        {
            foreach (ProbeArithmeticData a in arithmetics_list)
            {
                if (a.idx == idx)
                {
                    arithmetics_list.Remove(a);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The flag chooses between the arithmetic and probe lists, since their slot numbers
        /// overlap; an unknown slot changes nothing. SetVisible and SetPenColor follow the same
        /// pattern.
        /// </summary>
        public void SetThickness(bool bArithmetics, int idx, int thickness)
        {
            if (bArithmetics)
            {
                foreach (ProbeArithmeticData a in arithmetics_list)
                {
                    if (a.idx == idx)
                    {
                        a.penwidth = thickness;
                        break;
                    }
                }
            }
            else
            {
                foreach (ProbeCurveData a in probe_list)
                {
                    if (a.idx == idx)
                    {
                        a.penwidth = thickness;
                        break;
                    }
                }
            }
        }
        public void SetVisible(bool bArithmetics, int idx, bool visible)
        {
            if (bArithmetics)
            {
                foreach (ProbeArithmeticData a in arithmetics_list)
                {
                    if (a.idx == idx)
                    {
                        a.bVisible = visible;
                        break;
                    }
                }
            }
            else
            {
                foreach (ProbeCurveData a in probe_list)
                {
                    if (a.idx == idx)
                    {
                        a.bVisible = visible;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Only the R, G and B channels are stored in the three-element colour array; alpha is
        /// dropped.
        /// </summary>
        public void SetPenColor(bool bArithmetics, int idx, System.Windows.Media.Color col)
        {
            if (bArithmetics)
            {
                foreach (ProbeArithmeticData a in arithmetics_list)
                {
                    if (a.idx == idx)
                    {
                        a.color[0] = col.R; a.color[1] = col.G; a.color[2] = col.B;
                        break;
                    }
                }
            }
            else
            {
                foreach (ProbeCurveData a in probe_list)
                {
                    if (a.idx == idx)
                    {
                        a.color[0] = col.R; a.color[1] = col.G; a.color[2] = col.B;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Copies only as many probe references as both arrays hold, so a shorter input leaves the
        /// rest of the curve's references unchanged; the operation is replaced in every case.
        /// </summary>
        public void SetArithmeticsIndex(int idx, int[] idx_probe, WizardIROp op)
        {
            foreach (ProbeArithmeticData a in arithmetics_list)
            {
                if (a.idx == idx)
                {
                    int n = Math.Min(idx_probe.Length, a.idx_probe.Length);
                    for (int l = 0; l < n; l++)
                    {
                        a.idx_probe[l] = idx_probe[l];
                    }
                    a.op = op;
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces both lists with new objects filled through each item's CopyFrom, so later
        /// changes to this manager's items do not touch the source's items.
        /// </summary>
        public void CopyFrom(int lv, ProbeManager src)
        {
            this.ProbeList.Clear();
            foreach (var pr in src.ProbeList)
            {
                ProbeCurveData t = new ProbeCurveData(-1,  (ApplicationTab)(-1), -1);
                t.CopyFrom(pr);
                this.ProbeList.Add(t);
            }
            this.ArithmeticsList.Clear();
            foreach (var a in src.ArithmeticsList)
            {
                ProbeArithmeticData b = new ProbeArithmeticData(-1, null);
                b.CopyFrom(a);
                this.ArithmeticsList.Add(b);
            }
        }
        /// <summary>
        /// Both counts are always written, even when zero, because LoadFromFile reads each count
        /// before reading any items.
        /// </summary>
        public void SaveInFile(BinaryWriter bw, int manid)
        {
            int n = ProbeList.Count;
            bw.Write(n);
            if (n > 0)
            {
                foreach (ProbeCurveData pr in ProbeList)
                {
                    pr.SaveInFile(bw, manid);
                }
            }
            n = ArithmeticsList.Count;
            bw.Write(n);
            if (n > 0)
            {
                foreach (ProbeArithmeticData pr in ArithmeticsList)
                {
                    pr.SaveInFile(bw, manid);
                }
            }
        }
        /// <summary>
        /// Files older than the PROBEMANAGER revision contain no probe data, so nothing is read and
        /// both lists keep their current contents; otherwise both lists are cleared and rebuilt
        /// from the file.
        /// </summary>
        public void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            if (rev < RevChange.PROBEMANAGER) return;
            int a = br.ReadInt32();
            this.ProbeList.Clear();
            for (int i = 0; i < a; i++)
            {
                // The -1 constructor arguments are overwritten by LoadFromFile, which sets the
                // probe's fields from the stream.
                ProbeCurveData t = new ProbeCurveData(-1, (ApplicationTab)(-1), -1);
                t.LoadFromFile(br, rev, manid);
                this.ProbeList.Add(t);
            }
            a = br.ReadInt32();
            this.ArithmeticsList.Clear();
            for (int i = 0; i < a; i++)
            {
                ProbeArithmeticData b = new ProbeArithmeticData(-1, null);
                b.LoadFromFile(br, rev, manid);
                this.ArithmeticsList.Add(b);
            }
        }
    }
}
