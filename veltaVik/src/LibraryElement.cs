/*
 * Reads one processing element's per-channel settings from XML and answers which channel owns a
 * given parameter. The Read* helpers take a reference object (chref) that is shared across
 * channels read in turn. A channel whose flag resolves to its own number acts as master and
 * publishes its range, step and list into that reference. A later channel with no value of its own
 * copies them from there. IsParamsPresent then walks those flags per mode, following a channel's
 * flag to its master, while GetXMLInfo and GetParamsFlag are virtual hooks whose base versions
 * read only ID and Name and report no flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;

using System.Windows.Controls;

using Shared;

namespace veltaVik
{
    // for element (parametric equalizer, phase control, ...)
    // preset and params for one element (peq filter , phase control filter)
    public class LibraryElement
    {
        /// <summary>
        /// Filled from the "ID" node by GetXMLInfo.
        /// </summary>
        public int ID;
        public string name;
        /// <summary>
        /// One entry per mode; IsParamsPresent indexes it by mode number, scans that mode's channel
        /// list and treats an index past the end as not present.
        /// </summary>
        public List<ElementModeParams> mode;

        public NUCoreApp nucore;

        // ERROR case
        // return -1  for blocked by front item (DISABLED)
        // return ch  for blocked by next item (ENABLED)
        public int ReadBooleanParams(XmlNode pNodeMap, string node, int ch, ref int ref_ch)
        {
            // Resolves this channel's flag against ref_ch, which is shared by the channels read in
            // turn; -1 there means no reference yet. True gives ch, false gives -1, and a missing
            // node gives -1 only when there is no reference, otherwise the reference channel, so
            // the channel follows it. Example: ch0 true gives 0 (ref 0); ch1 missing gives 0; ch2
            // false gives -1 (ref 2); ch3 missing then gives 2.
            int flag_ch = -1;

            bool? val = XMLUtility.GetXMLBool(pNodeMap, node, null);
            if (val == null)
            {
                // First channel with no node: nothing to follow, so it starts as absent and
                // becomes the reference for the next ones.
                if (ref_ch == -1)
                {
                    flag_ch = -1;
                    ref_ch = ch;
                }
                else   // not used, or output type - do not care !!!
                    flag_ch = ref_ch;
            }
            else
            if (val == false)
            {
                flag_ch = -1;
                // A channel switched off still becomes the reference, so later channels without
                // the node follow a channel whose own flag is -1 and are reported absent through
                // IsParamsPresent.
                ref_ch = ch;
            }
            else
            if (val == true)
            {
                flag_ch = ch;
                ref_ch = ch;
            }
            return flag_ch;
        }
        /// <summary>
        /// The flag must be read first: the range, step and list readers take chref.flag after
        /// ReadBooleanParams has updated it, so they can tell whether this channel is now the
        /// master (chref.flag == ch) or a follower.
        /// </summary>
        public void ReadLibParams(XmlNode pNodeMap, string node, string nodeRange, string nodeStep, string nodeUM, string nodeList, string nodeUseList, int ch, LibParams param, LibParams chref)
        {
            param.flag = ReadBooleanParams(pNodeMap, node, ch, ref chref.flag);
            ReadRangeParams(pNodeMap, nodeRange, ch, param.range, chref.flag, chref.range);
            ReadStepParams(pNodeMap, nodeStep, ch, param.step, chref.flag, chref.step);
            ReadListParams(pNodeMap, nodeList, ch, ref param.list, chref.flag, ref chref.list);

            bool? b = XMLUtility.GetXMLBool(pNodeMap, nodeUseList, false);
            // Tri-state: -1 when GetXMLBool gives null, 1 for true, 0 for false.
            param.bUseList = (b == null) ? -1 : (((bool)b == true) ? 1 : 0);

            b = XMLUtility.GetXMLBool(pNodeMap, nodeUM, false);
            param.UMsec = (b == null) ? -1 : (((bool)b == true) ? 1 : 0);
        }
        public void ReadSignalParams(XmlNode pNodeMap, string node, string nodeMD, int ch, SignalParams param, SignalParams chref)
        {
            param.flag = ReadBooleanParams(pNodeMap, node, ch, ref chref.flag);
            // bMustDisable is true only when a node name is given and that node reads as true;
            // null or false both give false.
            if (nodeMD != null && nodeMD != string.Empty)
                param.bMustDisable = XMLUtility.GetXMLBool(pNodeMap, nodeMD, false) == true;
            else
                param.bMustDisable = false;
        }
        /// <summary>
        /// Same master and follower rule as ReadBooleanParams, but driven by whether the node holds
        /// any numbers; there is no explicit off state. Only the first number is kept.
        /// </summary>
        public void ReadArrayFloatParams(XmlNode pNodeMap, string node, int ch, FloatParams param, FloatParams chref)
        {
            double[] val = null;
            int ct = XMLUtility.GetXMLDoubleArray(pNodeMap, node, ref val);
            if (val == null || ct == 0)
            {
                if (chref.flag == -1)
                {
                    param.flag = -1;
                    // val is reset to 0 only here; a follower keeps whatever val it already had.
                    param.val = 0;

                    chref.flag = ch;
                }
                else
                    param.flag = chref.flag;
            }
            else
            {
                param.flag = ch;
                param.val = val[0];

                chref.flag = ch;
            }
        }
        /// <summary>
        /// The master takes min and max from the first two numbers and derives range, e.g. -12 and
        /// 12 give 24, then publishes a copy to rangeref. Fewer than two numbers leave range as it
        /// was but it is still published. Any other channel copies rangeref.
        /// </summary>
        public void ReadRangeParams(XmlNode pNodeMap, string node, int ch, RangeVal range, int chref, RangeVal rangeref)
        {
            // I am Master
            if (chref == ch)
            {
                double[] val = null;

                if (XMLUtility.GetXMLDoubleArray(pNodeMap, node, ref val) >= 2)
                {
                    if (val != null)
                    {
                        range.min = val[0];
                        range.max = val[1];
                        range.range = range.max - range.min;
                    }
                }

                rangeref.CopyFrom(range);
            }
            else    // other
            {
                // Copies the values, so a follower does not share the reference object.
                range.CopyFrom(rangeref);
            }
        }
        /// <summary>
        /// The master takes the step from the first number; bLinear is true only when a second
        /// number equals exactly 1, e.g. 0.5 and 1 give a step of 0.5, linear. A single number
        /// gives non-linear.
        /// </summary>
        public void ReadStepParams(XmlNode pNodeMap, string node, int ch, StepVal step, int chref, StepVal stepref)
        {
            // I am Master
            if (chref == ch)
            {
                double[] val = null;
                int ct = XMLUtility.GetXMLDoubleArray(pNodeMap, node, ref val);

                if (ct >= 1)
                    if (val != null)
                    {
                        step.step = val[0];

                        if (ct >= 2)
                        {
                            step.bLinear = (val[1] == 1) ? true : false;
                        }
                        else
                            step.bLinear = false;
                    }

                stepref.CopyFrom(step);
            }
            else    // other
            {
                step.CopyFrom(stepref);
            }
        }
        public void ReadListParams(XmlNode pNodeMap, string node, int ch, ref List<double> list, int chref, ref List<double> listref)
        {
            // Always a new list, so the caller's previous list object is replaced, never appended
            // to.
            list = new List<double>();

            if (chref == ch)
            {
                double[] val = null;
                int ct = XMLUtility.GetXMLDoubleArray(pNodeMap, node, ref val);

                if (ct >= 0)
                    if (val != null)
                        for (int i = 0; i < ct; i++)
                        {
                            list.Add(val[i]);
                        }

                // listref gets a separate copy, so param.list and chref.list never share one List
                // object.
                listref = new List<double>();
                foreach (double v in list)
                {
                    listref.Add(v);
                }
            }
            else    // other
            {
                // A follower copies the reference values; an empty reference leaves the list
                // empty.
                foreach (double v in listref)
                {
                    list.Add(v);
                }
            }
        }

        // virtual functions
        public virtual bool GetXMLInfo(XmlNode pObjNode)
        {
            // The base version only reads ID and Name when the node exists and reports false
            // either way; derived classes can override it.
            bool bRet = false;

            if (pObjNode != null)
            {
                ID = XMLUtility.GetXMLInt(pObjNode, "ID", 0);

                XMLUtility.GetXMLStr(pObjNode, "Name", ref name);
            }

            return bRet;
        }
        public virtual int GetParamsFlag(ElementChannelParams param, int params_type)
        {
            // Base version: every params_type gives -1, so IsParamsPresent reports false for each
            // channel unless overridden.
            return -1;  // no object for link
        }

        public bool IsParamsPresent(int iMode, int ch, int params_type, int[] ch_list, int n)
        {
            // Finds ch in mode iMode and follows its flag: equal to ch means master, -1 means
            // absent, any other channel means recurse to that master. Example: flags ch0 to 0, ch1
            // to 0, ch2 to -1: asking ch1 jumps to ch0, returns true and lists 0 and 1; ch2 gives
            // false.
            if (iMode >= mode.Count) return false;  // bypass, not be present, but ... OK

            foreach (ElementChannelParams p in mode[iMode].channel)
            {
                if (p.ch == ch)
                {
                    int flag = GetParamsFlag(p, params_type);
                    bool bPresent = false;
                    if (flag == ch)  // ME
                    {
                        bPresent = true;
                        // fill ch_info
                        int ct = 0;
                        // Fills ch_list with at most n channels whose flag is the master channel,
                        // master included, in list order. The count is not returned and slots past
                        // it keep earlier contents.
                        foreach (ElementChannelParams _p in mode[iMode].channel)
                        {
                            if (GetParamsFlag(_p, params_type) == ch)  // ME
                            {
                                if (ct < n)
                                {
                                    ch_list[ct] = _p.ch;
                                    ct++;
                                }
                            }
                        }
                    }
                    else if (flag == -1)  // NO MASTER
                        bPresent = false;
                    else
                        bPresent = IsParamsPresent(iMode, flag, params_type, ch_list, n);     // jump to MASTER TO GET INFO

                    return bPresent;
                }

            }
            // ch has no entry in this mode.
            return false;
        }
        public CodecChType ReadCodecChType(XmlNode pNodeMap, string node)
        {
            // Text is matched with case-sensitive comparisons; any unrecognised text leaves the
            // default Analog. Every test runs, but at most one can match.
            CodecChType type_e = CodecChType.Analog;
            string str = "Analog";
            XMLUtility.GetXMLStr(pNodeMap, node, ref str);

            if (String.Compare(str, "Analog") == 0)
            {
                type_e = CodecChType.Analog;
            }
            if (String.Compare(str, "AESEBU") == 0)
            {
                type_e = CodecChType.AESEBU;
            }
            if (String.Compare(str, "SPDIF") == 0)
            {
                type_e = CodecChType.SPDIF;
            }
            if (String.Compare(str, "I2S") == 0)
            {
                type_e = CodecChType.I2S;
            }
            if (String.Compare(str, "PWM") == 0)
            {
                type_e = CodecChType.PWM;

            }
            if (String.Compare(str, "Bluetooth") == 0)
            {
                type_e = CodecChType.Bluetooth;

            }
            if (String.Compare(str, "Dante") == 0)
            {
                type_e = CodecChType.Dante;
            }
            return type_e;
        }

        public LibraryElement(NUCoreApp _nucore)
        {
            ID = 0;
            name = String.Empty;

            // Starts with no modes, so IsParamsPresent returns false until modes are filled in.
            mode = new List<ElementModeParams>();
            nucore = _nucore;
        }
    }
}
