/*
 * Describes what an audio converter input can do, stores it, and saves or loads it in binary. One
 * object starts from Reset, is filled field by field or through CopyFrom or LoadFromFile, and
 * DataCompare checks it against another. DataCompare stops at the first field that differs and
 * writes that field's name into the caller's error text. SaveInFile and LoadFromFile must read and
 * write the same fields in the same order, because the file holds no field names or lengths.
 */
using System;
using System.IO;
using System.Collections.Generic;
using static Shared.LogManager;

namespace Shared
{
    public class CodecRefData
    {
        //abilita' generali del codec (mutuamente escludenti)
        public bool bValidData;
        /// <summary>
        /// Each capability has three states: null, true or false. All three survive SaveInFile and
        /// LoadFromFile.
        /// </summary>
        public bool? bGain;
        public bool? bBoost;
        public bool? bBalUnbal;
        public bool? bPhantom;
        public bool? bPadPhantom;
        public bool? bGainPhantom;

        /// <summary>
        /// Reset sets both voltages to -1, and SaveInFile and LoadFromFile store them as is.
        /// </summary>
        public double volt_ref;
        public double maxvolt;

        //parametri del gain
        public double gain_max;
        public double gain_min;
        public double gain_step;
        public bool bGainLinStep;   //gain con step lineari (db), falso gain con step rp-22
        public bool bGainUseList;   //gain segue una lista di valori noti
        public List<double> gain_list;

        //parametri del gain phantom
        public double gainPh_max;
        public double gainPh_min;
        public double gainPh_step;
        public bool bGainPhLinStep;   //gain phantom con step lineari (db), falso gain phantom con step rp-22
        public bool bGainPhUseList;   //gain phantom segue una lista di valori noti
        public List<double> gainPh_list;

        //valore mic level di default (in db)
        public double miclvl_default;

        /// <summary>
        /// Calls Reset so the two lists exist before CopyFrom or DataCompare reads them.
        /// </summary>
        public CodecRefData()
        {
            Reset();
        }
        /// <summary>
        /// Sets only the valid flag, the two voltages, the two list flags and the lists. The
        /// capability flags, gain limits, steps and mic level keep their current values.
        /// </summary>
        public void Reset()
        {
            bValidData = false;
            volt_ref = -1;
            maxvolt = -1;
            bGainUseList = false;
            // Makes a new list instead of clearing the old one, so any other code still holding
            // the old list won't see this reset.
            gain_list = new List<double>();
            bGainPhUseList = false;
            gainPh_list = new List<double>();
        }
        /// <summary>
        /// Copies every field, including miclvl_default and both list flags. Both src and its lists
        /// must be non-null. The lists are copied element by element into this object's own lists,
        /// so later changes to one object never reach the other.
        /// </summary>
        public void CopyFrom(CodecRefData src)
        {
            bValidData = src.bValidData;
            bGain = src.bGain;
            bBoost = src.bBoost;
            bBalUnbal = src.bBalUnbal;
            bPhantom = src.bPhantom;
            bPadPhantom = src.bPadPhantom;
            bGainPhantom = src.bGainPhantom;

            volt_ref = src.volt_ref;
            maxvolt = src.maxvolt;

            gain_max = src.gain_max;
            gain_min = src.gain_min;
            gain_step = src.gain_step;
            bGainLinStep = src.bGainLinStep;
            bGainUseList = src.bGainUseList;
            // Clears first, so a shorter source list doesn't leave old values at the end.
            gain_list.Clear();
            foreach (double val in src.gain_list) gain_list.Add(val);

            gainPh_max = src.gainPh_max;
            gainPh_min = src.gainPh_min;
            gainPh_step = src.gainPh_step;
            bGainPhLinStep = src.bGainPhLinStep;
            bGainPhUseList = src.bGainPhUseList;
            miclvl_default = src.miclvl_default;
            gainPh_list.Clear();
            foreach (double g in src.gainPh_list) gainPh_list.Add(g);
        }
        /// <summary>
        /// Checks fields in a fixed order and returns false at the first difference. It appends
        /// "CodecRefData: " and the text from MemberInfoGetting.GetMemberName to errstr, after
        /// anything already in it. If every checked field matches, it returns true and leaves
        /// errstr as it was.
        /// </summary>
        public bool DataCompare(CodecRefData src, ref string errstr)
        {
            if (bValidData != src.bValidData)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bValidData);
                return false;
            }
            if (bGain != src.bGain)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bGain);
                return false;
            }
            if (bBoost != src.bBoost)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bBoost);
                return false;
            }
            if (bBalUnbal != src.bBalUnbal)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bBalUnbal);
                return false;
            }
            if (bPhantom != src.bPhantom)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bPhantom);
                return false;
            }
            if (bPadPhantom != src.bPadPhantom)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bPadPhantom);
                return false;
            }
            if (bGainPhantom != src.bGainPhantom)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bGainPhantom);
                return false;
            }

            // Doubles are compared for exact equality. So 0.1 + 0.2 against 0.3 counts as a
            // difference, and NaN against NaN also counts as a difference.
            if (volt_ref != src.volt_ref)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.volt_ref);
                return false;
            }
            if (maxvolt != src.maxvolt)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.maxvolt);
                return false;
            }

            if (gain_max != src.gain_max)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.gain_max);
                return false;
            }
            if (gain_min != src.gain_min)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.gain_min);
                return false;
            }
            if (gain_step != src.gain_step)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.gain_step);
                return false;
            }
            if (bGainLinStep != src.bGainLinStep)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bGainLinStep);
                return false;
            }
            if (bGainUseList != src.bGainUseList)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bGainUseList);
                return false;
            }
            // Every index below the longer count is checked, and an index missing from one list
            // counts as a difference. For example, with lists [3, 6] and [3, 6, 9], index 2 differs.
            int nVal = Math.Max(this.gain_list.Count, src.gain_list.Count);
            for (int i = 0; i < nVal; i++)
            {
                if (i >= gain_list.Count || i >= src.gain_list.Count || gain_list[i] != src.gain_list[i])
                {
                    errstr += "CodecRefData: ";
                    errstr += MemberInfoGetting.GetMemberName(() => this.gain_list);
                    return false;
                }
            }

            if (gainPh_max != src.gainPh_max)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.gainPh_max);
                return false;
            }
            if (gainPh_min != src.gainPh_min)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.gainPh_min);
                return false;
            }
            if (gainPh_step != src.gainPh_step)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.gainPh_step);
                return false;
            }
            if (bGainPhLinStep != src.bGainPhLinStep)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bGainPhLinStep);
                return false;
            }
            if (bGainPhUseList != src.bGainPhUseList)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bGainPhUseList);
                return false;
            }
            // nVal is reused for the phantom lists, with the same longer-count rule as the gain
            // lists.
            nVal = Math.Max(this.gainPh_list.Count, src.gainPh_list.Count);
            for (int i = 0; i < nVal; i++)
            {
                if (i >= gainPh_list.Count || i >= src.gainPh_list.Count || gainPh_list[i] != src.gainPh_list[i])
                {
                    errstr += "CodecRefData: ";
                    errstr += MemberInfoGetting.GetMemberName(() => this.gainPh_list);
                    return false;
                }
            }

            // Checked last, so a list difference is reported before a mic level difference.
            if (miclvl_default != src.miclvl_default)
            {
                errstr += "CodecRefData: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.miclvl_default);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes 7 Int32 flags (28 bytes), 2 voltages (16 bytes), then three doubles and one Int32
        /// each for gain and phantom gain (28 bytes each). That is 100 bytes in total, with
        /// BinaryWriter's little-endian layout. The lists, both list flags and miclvl_default are
        /// not written.
        /// </summary>
        public void SaveInFile(BinaryWriter bw)
        {
            //abilita' generali del codec
            bw.Write(bValidData ? 1 : 0);
            // A nullable flag becomes -1 for null, 1 for true and 0 for false. For example, bGain
            // == false writes 0.
            bw.Write(bGain==null ? -1 : (bGain == true) ? 1 : 0);
            bw.Write(bBoost==null ? -1 : (bBoost == true) ? 1 : 0);
            bw.Write(bBalUnbal==null ? -1 : (bBalUnbal == true) ? 1 : 0);
            bw.Write(bPhantom==null ? -1 : (bPhantom == true) ? 1 : 0);
            bw.Write(bPadPhantom==null ? -1 : (bPadPhantom == true) ? 1 : 0);
            bw.Write(bGainPhantom==null ? -1 : (bGainPhantom == true) ? 1 : 0);

            bw.Write(volt_ref);
            bw.Write(maxvolt);

            //parametri del gain
            bw.Write(gain_max);
            bw.Write(gain_min);
            bw.Write(gain_step);
            bw.Write(bGainLinStep ? 1 : 0);

            //parametri del gain phantom
            bw.Write(gainPh_max);
            bw.Write(gainPh_min);
            bw.Write(gainPh_step);
            bw.Write(bGainPhLinStep ? 1 : 0);
        }
        /// <summary>
        /// Reads the exact sequence SaveInFile writes. A stream shorter than those 100 bytes makes
        /// BinaryReader throw EndOfStreamException, and fields read before the throw keep their new
        /// values. Fields that aren't in the file keep whatever they held before the call.
        /// </summary>
        public void LoadFromFile(BinaryReader br, Int32 rev)
        {
            //abilita' generali del codec
            bValidData = br.ReadInt32() == 1;
            Int32 val = br.ReadInt32();
            // -1 gives null, 1 gives true, and any other value gives false. For example, a stored
            // 5 loads bGain as false.
            if (val == -1) bGain = null;
            else bGain = (val == 1) ? true : false;
            val = br.ReadInt32();
            if (val == -1) bBoost = null;
            else bBoost = (val == 1) ? true : false;
            val = br.ReadInt32();
            if (val == -1) bBalUnbal = null;
            else bBalUnbal = (val == 1) ? true : false;
            val = br.ReadInt32();
            if (val == -1) bPhantom = null;
            else bPhantom = (val == 1) ? true : false;
            val = br.ReadInt32();
            if (val == -1) bPadPhantom = null;
            else bPadPhantom = (val == 1) ? true : false;
            val = br.ReadInt32();
            if (val == -1) bGainPhantom = null;
            else bGainPhantom = (val == 1) ? true : false;

            // These two doubles follow the six nullable flags. Moving either read would shift
            // every value after it.
            volt_ref = br.ReadDouble();
            maxvolt = br.ReadDouble();

            //parametri del gain
            gain_max = br.ReadDouble();
            gain_min = br.ReadDouble();
            gain_step = br.ReadDouble();
            // The gain Int32 comes after the three gain doubles, the same order as in SaveInFile.
            bGainLinStep = br.ReadInt32() == 1;

            //parametri del gain phantom
            gainPh_max = br.ReadDouble();
            gainPh_min = br.ReadDouble();
            gainPh_step = br.ReadDouble();
            // This is the last value in the record. After it, the reader stands 100 bytes past
            // where this call began.
            bGainPhLinStep = br.ReadInt32() == 1;
        }
    }
}
