/*
 * Reads typed values out of XML attributes for loaders elsewhere in the program. Each scalar
 * reader returns its default, or 0 for the length-returning ones, when the node is null or the
 * attribute is missing or empty; the numeric readers throw when present text does not parse.
 * Decimal numbers use '.' as separator whatever the machine culture. ReadComboItemList and the two
 * ReadLibraryElementVect overloads walk child elements and fill their output through GetXMLInt,
 * GetXMLDouble, GetXMLBool and GetXMLDoubleArray.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace Shared
{
    public class XMLUtility
    {
        /// <summary>
        /// Recognises T or 1 as true, F or 0 as false, and -1 or 2 as null; any other text, such as
        /// "true", keeps defaultValue.
        /// </summary>
        public static bool? GetXMLBool(XmlNode node, string attributeName, bool? defaultValue)
        {
            bool? val = defaultValue;

            if (node != null)
            {
                string strAttrib = node.Attributes[attributeName]?.InnerText;
                if (strAttrib != null && strAttrib.Length > 0)
                {
                    if (strAttrib == "T") // True
                        val = true;
                    if (strAttrib == "F") // False
                        val = false;
                    if (strAttrib == "1") // True
                        val = true;
                    if (strAttrib == "0") // False
                        val = false;
                    if (strAttrib == "-1") // not defined
                        val = null;
                    if (strAttrib == "2") // not defined
                        val = null;
                }
            }
            return val;
        }

        /// <summary>
        /// Convert.ToInt32 uses the current culture and accepts only whole numbers, so "1.5" throws
        /// a FormatException rather than rounding.
        /// </summary>
        public static int GetXMLInt(XmlNode node, string attributeName, int defaultValue)
        {
            int val = defaultValue;

            if (node != null)
            {
                string strAttrib = node.Attributes[attributeName]?.InnerText;
                if (strAttrib != null && strAttrib.Length > 0)
                {
                    val = Convert.ToInt32(strAttrib);
                }
            }

            return val;
        }

        public static double GetXMLDouble(XmlNode node, string attributeName, double defaultValue)
        {
            double val = defaultValue;

            if (node != null)
            {
                // A fresh NumberFormatInfo with '.' as decimal separator makes "0.775" parse as
                // 0.775 on any machine.
                NumberFormatInfo numInfo = new NumberFormatInfo();
                numInfo.NumberDecimalSeparator = ".";
                numInfo.NumberGroupSeparator = string.Empty;
                numInfo.NumberGroupSizes = new int[] { 3 };
                numInfo.NumberDecimalDigits = 1;
                string strAttrib = node.Attributes[attributeName]?.InnerText;
                if (strAttrib != null && strAttrib.Length > 0)
                {
                    val = Convert.ToDouble(strAttrib, numInfo);
                }
            }

            return val;
        }

        /// <summary>
        /// Returns the string's length; a missing attribute sets str to empty and returns 0, while
        /// a null node returns 0 and leaves str unchanged.
        /// </summary>
        public static int GetXMLStr(XmlNode node, string attributeName, ref string str)
        {
            if (node == null)
                return 0;

            string istr = string.Empty;
            istr = node.Attributes[attributeName]?.InnerText;
            if (istr == null)
            {
                str = string.Empty;
                return 0;
            }
            else
            {
                str = istr;
                return str.Length;
            }
        }

        /// <summary>
        /// Matches only the exact uppercase words; "int" or "Hex" keep defaultValue.
        /// </summary>
        public static DebugDevType GetXMLDebugDevType(XmlNode node, string attributeName, DebugDevType defaultValue)
        {
            DebugDevType val = defaultValue;

            if (node != null)
            {
                string strAttrib = node.Attributes[attributeName]?.InnerText;
                if (strAttrib != null && strAttrib.Length > 0)
                {
                    if (strAttrib == "INT") // Int
                        val = DebugDevType.Int;
                    if (strAttrib == "HEX") // Hex
                        val = DebugDevType.Hex;
                    if (strAttrib == "FLOAT") // Float
                        val = DebugDevType.Float;
                    if (strAttrib == "ASCII") // ASCII
                        val = DebugDevType.ASCII;
                }
            }
            return val;
        }

        /// <summary>
        /// Fills as many parts as are present: "2.1" sets Major 2 and Minor 1 and leaves Build and
        /// Revision at VersType's defaults; a fifth part is ignored, and a non-numeric or negative
        /// part throws from Convert.ToUInt32.
        /// </summary>
        public static VersType GetXMLVersion(XmlNode node, string attributeName)
        {
            VersType val = new VersType();

            if (node != null)
            {
                string strAttrib = node.Attributes[attributeName]?.InnerText;
                if (strAttrib != null && strAttrib.Length > 0)
                {
                    string[] words = strAttrib.Split('.');

                    if (words != null)
                    {
                        if (words.Length > 0)
                            val.Major = Convert.ToUInt32(words[0]);

                        if (words.Length > 1)
                            val.Minor = Convert.ToUInt32(words[1]);

                        if (words.Length > 2)
                            val.Build = Convert.ToUInt32(words[2]);

                        if (words.Length > 3)
                            val.Revision = Convert.ToUInt32(words[3]);
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Each comma-separated word is parsed as a double and truncated toward zero, so "3.7,-2.5"
        /// yields {3, -2}, and an empty word as in "1,,2" throws. ppArray is replaced only when the
        /// attribute has text; the result is its new length, otherwise 0.
        /// </summary>
        public static int GetXMLIntArray(XmlNode node, string attributeName, ref int[] ppArray)
        {
            int len = 0;
            if (node != null)
            {
                NumberFormatInfo numInfo = new NumberFormatInfo();
                numInfo.NumberDecimalSeparator = ".";
                numInfo.NumberGroupSeparator = string.Empty;
                numInfo.NumberGroupSizes = new int[] { 3 };
                numInfo.NumberDecimalDigits = 1;
                string strAttrib = node.Attributes[attributeName]?.InnerText;
                if (strAttrib != null && strAttrib.Length > 0)
                {
                    string[] words = strAttrib.Split(',');
                    len = words.Length;
                    if (words != null && len > 0)
                    {
                        ppArray = new int[len];
                        for (int n = 0; n < len; n++)
                        {
                            int x = (int)Convert.ToDouble(words[n], numInfo);
                            ppArray[n] = x;
                        }
                    }
                }
            }
            return len;
        }

        /// <summary>
        /// Same splitting and parsing as GetXMLIntArray, without the truncation.
        /// </summary>
        public static int GetXMLDoubleArray(XmlNode node, string attributeName, ref double[] ppArray)
        {
            int len = 0;
            if (node != null)
            {
                NumberFormatInfo numInfo = new NumberFormatInfo();
                numInfo.NumberDecimalSeparator = ".";
                numInfo.NumberGroupSeparator = string.Empty;
                numInfo.NumberGroupSizes = new int[] { 3 };
                numInfo.NumberDecimalDigits = 2;

                string strAttrib = node.Attributes[attributeName]?.InnerText;
                if (strAttrib != null && strAttrib.Length > 0)
                {
                    string[] words = strAttrib.Split(',');
                    len = words.Length;
                    if (words != null && len > 0)
                    {
                        ppArray = new double[len];
                        for (int n = 0; n < len; n++)
                        {
                            double x = Convert.ToDouble(words[n], numInfo);
                            ppArray[n] = x;
                        }
                    }
                }
            }
            return len;
        }

        public static void ReadComboItemList(XmlDocument doc, string nodestr, List<ComboItem> item_list)
        {
            if (doc == null)
                return;

            // The list is emptied once doc is non-null, even when nodestr, an XPath relative to
            // the root element, selects nothing; a null doc leaves it untouched.
            item_list.Clear();

            XmlNode InfoListNode = doc.DocumentElement.SelectSingleNode(nodestr);
            if (InfoListNode == null)
                return;

            foreach (XmlNode node in InfoListNode.ChildNodes)
            {
                // Comments, text and whitespace children are skipped; each element's String sets
                // label when present, and Tag, default 0, sets tag.
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                ComboItem item = new ComboItem();
                string s = node.Attributes["String"]?.InnerText;
                if (s != null)
                    item.label = s;
                item.tag = GetXMLInt(node, "Tag", 0);
                item_list.Add(item);
            }
        }

        public static void ReadLibraryElementVect(XmlNode parent, string nodestr,
            LibraryElemInfo[] list)
        {
            if (parent == null)
                return;
            if (list == null)
                return;

            // Matching children fill list by position; matches beyond list.Length are counted but
            // dropped, and slots past the last match keep their old contents.
            int pos = 0;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == nodestr)
                {
                    if (pos < list.Length)
                    {
                        list[pos] = new LibraryElemInfo();
                        list[pos].IDtype = GetXMLInt(node, "Type", 0);
                        list[pos].idx = GetXMLInt(node, "Index", 0);
                        list[pos].ch = GetXMLInt(node, "Ch", 0);
                    }
                    pos++;
                }
            }
        }

        /// <summary>
        /// Fills slots by position like the overload above; each filled slot is a new CodecRefData
        /// marked valid, whose VoltRef and MaxVolt fall back to the new object's own field values
        /// when absent.
        /// </summary>
        public static void ReadLibraryElementVect(XmlNode parent, string nodestr,
            CodecRefData[] list)
        {
            if (parent == null)
                return;
            if (list == null)
                return;

            int pos = 0;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == nodestr)
                {
                    if (pos < list.Length)
                    {
                        list[pos] = new CodecRefData();
                        list[pos].bValidData = true;
                        list[pos].volt_ref = GetXMLDouble(node, "VoltRef", list[pos].volt_ref);
                        list[pos].maxvolt = GetXMLDouble(node, "MaxVolt", list[pos].maxvolt);
                        bool? bgen = GetXMLBool(node, "Gain", false);
                        list[pos].bGain = (bgen == null) ? false : (bool)bgen;
                        // GainUseList and GainList are read only when Gain is true; gain_list is
                        // then cleared before the parsed values are appended, so stale entries
                        // never mix with new ones.
                        if (list[pos].bGain == true)
                        {
                            bgen = GetXMLBool(node, "GainUseList", false);
                            list[pos].bGainUseList = (bgen == null) ? false : (bool)bgen;
                            list[pos].gain_list.Clear();
                            if (list[pos].bGainUseList == true)
                            {
                                double[] dlist = null;
                                int dl = XMLUtility.GetXMLDoubleArray(node, "GainList", ref dlist);
                                if (dl >= 0 && dlist != null)
                                {
                                    for (int i = 0; i < dl; i++)
                                        list[pos].gain_list.Add(dlist[i]);
                                }
                            }
                        }
                    }
                    pos++;
                }
            }
        }
    }
}
