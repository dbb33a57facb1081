/*
 * Keeps the RGB colour of each device status LED, starting from a fixed default colour per LED
 * type. The entries are always matched by LED type, never by position, whether colours come from
 * another manager, from a file or from the UI list. Types not already in the list are dropped, so
 * the set of LEDs stays the one the constructor creates. The file format is a count followed by
 * one record per LED: the type as an int, then red, green and blue bytes.
 */
using System.Collections.Generic;
using CommonDefLibrary;
using Shared;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace veltaVik
{
    public class LedRGBManager
    {
        /// <summary>
        /// Public list of LED entries; Copy, LoadFromFile and UpdateColor change r, g and b in
        /// place but never add or remove an entry.
        /// </summary>
        public List<RGBLedInfo> LedList;
        /// <summary>
        /// Used only to look up localised LED names in GetLedDescription.
        /// </summary>
        NUCoreApp nucore;
        public LedRGBManager(NUCoreApp _nucore)
        {
            LedList = new List<RGBLedInfo>();
            nucore = _nucore;
            // one entry per LED GetLedDescription names, in the colours of GetLedDefaultColor;
            // Copy, LoadFromFile and UpdateColor change the entries of the same type
            AddLed(RGBLedType.PowerOn, 0, 0xFF, 0);
            AddLed(RGBLedType.Valid, 0xFF, 0, 0);
            AddLed(RGBLedType.Mute, 0xFF, 0x80, 0);
            AddLed(RGBLedType.Clip, 0xFF, 0xFF, 0);
            AddLed(RGBLedType.Alert, 0, 0, 0xFF);
            AddLed(RGBLedType.Delay, 0xFF, 0xFF, 0xFF);
        }

        private void AddLed(RGBLedType type, byte r, byte g, byte b)
        {
            RGBLedInfo led = new RGBLedInfo();
            led.type = type;
            led.r = r;
            led.g = g;
            led.b = b;
            LedList.Add(led);
        }

        /// <summary>
        /// For each source LED, the first local entry of the same type takes its RGB values; a
        /// source type with no local match is ignored.
        /// </summary>
        public void Copy(LedRGBManager src)
        {
            foreach (RGBLedInfo a in src.LedList)
            {
                foreach (RGBLedInfo b in LedList)
                {
                    if (a.type == b.type)
                    {
                        b.r = a.r;
                        b.g = a.g;
                        b.b = a.b;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the count first so LoadFromFile knows how many type and colour records follow.
        /// </summary>
        public void SaveInFile(System.IO.BinaryWriter bw)
        {
            int n = LedList.Count;
            bw.Write((int)n);
            foreach (var g in LedList)
            {
                bw.Write((int)g.type);
                bw.Write(g.r);
                bw.Write(g.g);
                bw.Write(g.b);
            }
        }

        /// <summary>
        /// All fields of every record are read, even when its type has no local match; this keeps
        /// the reader positioned on the next record, and the unmatched colour is discarded.
        /// </summary>
        public void LoadFromFile(System.IO.BinaryReader br)
        {
            int n = br.ReadInt32();
            for (int g = 0; g < n; g++)
            {
                RGBLedInfo pN = new RGBLedInfo();
                pN.type = (RGBLedType)br.ReadInt32();
                pN.r = br.ReadByte();
                pN.g = br.ReadByte();
                pN.b = br.ReadByte();
                foreach(var pO in LedList)
                {
                    if (pN.type == pO.type)
                    {
                        pO.r = pN.r;
                        pO.g = pN.g;
                        pO.b = pN.b;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each LED type to its localised label; a type outside the switch returns an empty
        /// string.
        /// </summary>
        public string GetLedDescription(RGBLedType type)
        {
            string label = string.Empty;
            switch (type)
            {
                case RGBLedType.PowerOn: label = nucore.lang.GetLabel(LabelID.LedColors_Pilot); break;
                case RGBLedType.Valid: label = nucore.lang.GetLabel(LabelID.LedColors_Valid); break;
                case RGBLedType.Mute: label = nucore.lang.GetLabel(LabelID.LedColors_Mute); break;
                case RGBLedType.Clip: label = nucore.lang.GetLabel(LabelID.LedColors_Peak); break;
                case RGBLedType.Alert: label = nucore.lang.GetLabel(LabelID.LedColors_Alert); break;
                case RGBLedType.Delay: label = nucore.lang.GetLabel(LabelID.LedColors_Delay); break;
                default: break;
            }
            return label;
        }
        /// <summary>
        /// Gives the same RGB values the constructor assigns, as a WPF Color, for example to reset
        /// an entry; a type outside the switch gets red.
        /// </summary>
        public System.Windows.Media.Color GetLedDefaultColor(RGBLedType type)
        {
            System.Windows.Media.Color defColor = System.Windows.Media.Colors.Red;
            switch (type)
            {
                case RGBLedType.PowerOn: defColor = System.Windows.Media.Color.FromRgb(0, 0xFF, 0); break;
                case RGBLedType.Valid: defColor = System.Windows.Media.Color.FromRgb(0xFF, 0, 0); break;
                case RGBLedType.Mute: defColor = System.Windows.Media.Color.FromRgb(0xFF, 0x80, 0); break;
                case RGBLedType.Clip: defColor = System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0); break;
                case RGBLedType.Alert: defColor = System.Windows.Media.Color.FromRgb(0, 0, 0xFF); break;
                case RGBLedType.Delay: defColor = System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0xFF); break;
                default: break;
            }
            return defColor;
        }

        /// <summary>
        /// Applies every UI entry through the single-entry overload; entries whose ID matches no
        /// LED type change nothing.
        /// </summary>
        public void UpdateColor(ObservableCollection<RGBLedListInfo> list)
        {
            foreach (var e in list)
            {
                UpdateColor(e);
            }
        }

        /// <summary>
        /// The entry's ID is compared with the LED type, and only the RGB channels of ColorLed are
        /// kept.
        /// </summary>
        public void UpdateColor(RGBLedListInfo elem)
        {
            foreach (RGBLedInfo b in LedList)
            {
                if (b.type == elem.ID)
                {
                    b.r = elem.ColorLed.R;
                    b.g = elem.ColorLed.G;
                    b.b = elem.ColorLed.B;
                    break;
                }
            }
        }
    }
}
