/*
 * Holds the GPIO configuration of a device as 32 pin records plus two availability flag tables,
 * and GPIOManager passes copy, compare, save and load on to each pin in index order. Each
 * PinGPIOInfo keeps a fixed native type, the chosen direction, input and output functions, two
 * flags, one flag per channel and four parameter bytes, two of which pack gain and gain-range
 * values. Saving writes every field in a fixed order with length-prefixed arrays, and loading
 * reads that order back, using a revision number to accept older layouts. The constructor leaves
 * native types at None, so InitType has to run before TypeItem can reach a pin's function.
 */
using System;
using System.IO;
using System.Windows.Controls.Primitives;
using Microsoft.Win32.SafeHandles;

namespace Shared
{
    public class GPIOManager
    {
        /// <summary>
        /// Always 32 entries; the loops below use the literal 32 rather than pin.Length.
        /// </summary>
        public PinGPIOInfo[] pin;

        /// <summary>
        /// Neither table is saved, loaded or copied here; DataCompare is the only method that reads
        /// them.
        /// </summary>
        public bool[] in_type_available;
        public bool[] out_type_available;

        /// <summary>
        /// nch is the channel count and sets the length of every pin's ch_list.
        /// </summary>
        public GPIOManager(int nch)
        {
            this.in_type_available = new bool[256];
            this.out_type_available = new bool[128];
            this.pin = new PinGPIOInfo[32];

            for (int i = 0; i < 32; i++)
            {
                pin[i] = new PinGPIOInfo(nch);
            }
        }
        /// <summary>
        /// init_type needs at least 32 elements or the loop throws; this and the constructor are
        /// the only places that set native_type.
        /// </summary>
        public void InitType(GPIOType[] init_type)
        {
            for (int i = 0; i < 32; i++)
            {
                pin[i].native_type = init_type[i];
            }
        }

        /// <summary>
        /// Compares the two availability tables and then each pin, stopping at the first
        /// difference, appending "GPIOManager: " and the member name to errstr and returning false;
        /// src arrays must be at least as long as this instance's.
        /// </summary>
        public bool DataCompare(GPIOManager src, ref string errstr)
        {
            for (int i = 0; i < in_type_available.Length; i++)
            {
                if (this.in_type_available[i] != src.in_type_available[i])
                {
                    errstr += "GPIOManager: ";
                    errstr += LogManager.MemberInfoGetting.GetMemberName(() => in_type_available);
                    return false;
                }
            }
            for (int i = 0; i < out_type_available.Length; i++)
            {
                if (this.out_type_available[i] != src.out_type_available[i])
                {
                    errstr += "GPIOManager: ";
                    errstr += LogManager.MemberInfoGetting.GetMemberName(() => out_type_available);
                    return false;
                }
            }
            for (int i = 0; i < pin.Length; i++)
            {
                if (pin[i].DataCompare(src.pin[i], ref errstr) == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Pins are written back to back with no count, so LoadFromFile must read exactly 32 pins
        /// in the same order.
        /// </summary>
        public void SaveInFile(BinaryWriter bw)
        {
            for (int i = 0; i < 32; i++)
            {
                pin[i].SaveInFile(bw);
            }
        }

        public void LoadFromFile(BinaryReader br, int rev)
        {
            for (int i = 0; i < 32; i++)
            {
                pin[i].LoadFromFile(br, rev);
            }
        }
        /// <summary>
        /// Copies pin settings only; availability tables and native types stay as they are.
        /// </summary>
        public void Copy(GPIOManager src)
        {
            for (int i = 0; i < 32; i++)
            {
                this.pin[i].Copy(src.pin[i]);
            }
        }
    }

    public class PinGPIOInfo
    {
        /// <summary>
        /// Set from InitType; Reset, Copy and LoadFromFile leave it unchanged.
        /// </summary>
        public GPIOType native_type;

        public GPIOType gpio_type;
        public GPInType in_type;
        public GPOutType out_type;
        public bool bLow;

        public bool bRuleOR;

        public bool[] ch_list;

        /// <summary>
        /// Byte 0 holds the gain and byte 1 holds the gain range (see the Parse and Factory methods
        /// below).
        /// </summary>
        public byte[] vect_params;

        public PinGPIOInfo(int nch)
        {
            this.native_type = GPIOType.None;
            this.ch_list = new bool[nch];
            // Reset must run after ch_list exists, because it clears that array.
            Reset();
        }
        public void Reset()
        {
            this.in_type = GPInType.None;
            this.out_type = GPOutType.None;
            this.gpio_type = GPIOType.GPO;
            this.bLow = false;
            this.bRuleOR = false;
            // A new array is allocated, so any reference held elsewhere to the old vect_params
            // still sees the old bytes.
            this.vect_params = new byte[4];
            Array.Clear(this.ch_list, 0, ch_list.Length);
        }

        public void Copy(PinGPIOInfo src)
        {
            this.gpio_type = src.gpio_type;
            this.in_type = src.in_type;
            this.out_type = src.out_type;
            this.bLow = src.bLow;
            this.bRuleOR = src.bRuleOR;
            // Copies this pin's length (4), so src.vect_params must have at least four bytes.
            Array.Copy(src.vect_params, vect_params, vect_params.Length);
            // Pins with different channel counts copy only the shared prefix; channels past it
            // keep their values.
            int len = Math.Min(src.ch_list.Length, this.ch_list.Length);
            Array.Copy(src.ch_list, this.ch_list, len);
        }

        public bool DataCompare(PinGPIOInfo src, ref string errstr)
        {
            if (this.gpio_type != src.gpio_type)
            {
                errstr += "PinGPIOInfo: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => gpio_type);
                return false;
            }
            if (this.in_type != src.in_type)
            {
                errstr += "PinGPIOInfo: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => in_type);
                return false;
            }
            if (this.out_type != src.out_type)
            {
                errstr += "PinGPIOInfo: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => out_type);
                return false;
            }
            if (this.bLow != src.bLow)
            {
                errstr += "PinGPIOInfo: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => bLow);
                return false;
            }
            if (this.bRuleOR != src.bRuleOR)
            {
                errstr += "PinGPIOInfo: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => bRuleOR);
                return false;
            }
            for (int i = 0; i < vect_params.Length; i++)
            {
                if (this.vect_params[i] != src.vect_params[i])
                {
                    errstr += "PinGPIOInfo: ";
                    errstr += LogManager.MemberInfoGetting.GetMemberName(() => vect_params);
                    return false;
                }
            }
            // Loops over this pin's channel count, so src must have at least as many channels.
            for (int i = 0; i < this.ch_list.Length; i++)
            {
                if (this.ch_list[i] != src.ch_list[i])
                {
                    errstr += "PinGPIOInfo: ";
                    errstr += LogManager.MemberInfoGetting.GetMemberName(() => ch_list);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gain is stored with an offset of 128 and steps of 0.1 dB: byte 128 gives 0, byte 148
        /// gives 2.0, byte 0 gives -12.8, which is clamped to -12.
        /// </summary>
        public void ParseWithGainParams(ref double gain)
        {
            int gain_int = vect_params[0];
            gain_int -= 128;
            gain = ((double)gain_int) / 10;
            if (gain < -12)
            {
                gain = -12;
            }
            if (gain > 12)
            {
                gain = 12;
            }
        }

        public void FactoryWithGainParams(double gain)
        {
            if (gain < -12)
            {
                gain = -12;
            }
            if (gain > 12)
            {
                gain = 12;
            }
            // Snaps to 0.5 dB steps, truncating toward zero: 2.3 becomes 4.6 halves, then 4, then
            // 2.0, and -2.3 becomes -2.0.
            gain = ((int)(gain / 0.5)) * 0.5;
            // Adding 12.8 and multiplying by 10 is the inverse of the parse above: 2.0 gives 148,
            // and parsing 148 gives 2.0 again.
            int gain_int = (int)((gain + 12.8) * 10);
            vect_params[0] = (byte)gain_int;
        }

        public void ParseWithGainTangeParams(ref GPIGainMin gainmin, ref GPIGainMax gainmax)
        {
            // Low nibble is the minimum and high nibble is the maximum, so byte 0x52 yields min 2
            // and max 5.
            gainmin = (GPIGainMin)(vect_params[1] & 0xf);
            gainmax = (GPIGainMax)((vect_params[1] >> 4) & 0xf);
        }

        public void FactoryWithGainRangeParams(GPIGainMin gainmin, GPIGainMax gainmax)
        {
            // The nibbles do not overlap, so the addition works as a bitwise OR, mirroring the
            // parse above.
            vect_params[1] = (byte)(((int)gainmin & 0xf) + (((int)gainmax & 0xf) << 4));
        }

        public void SaveInFile(BinaryWriter bw)
        {
            // Layout: four int32 enums, two bools, then vect_params and ch_list, each as an int32
            // length followed by its elements.
            bw.Write((int)native_type);

            bw.Write((int)gpio_type);
            bw.Write((int)in_type);
            bw.Write((int)out_type);
            bw.Write(bLow);

            bw.Write(bRuleOR);

            bw.Write(vect_params.Length);
            for (int i = 0; i < vect_params.Length; i++)
            {
                bw.Write(vect_params[i]);
            }

            bw.Write(ch_list.Length);
            for (int i = 0; i < ch_list.Length; i++)
            {
                bw.Write(ch_list[i]);
            }
        }
        public void LoadFromFile(BinaryReader br, int rev)
        {
            // Read only to keep the stream aligned; the stored native type is discarded and the
            // value from InitType is kept.
            int _native_type = br.ReadInt32();

            this.gpio_type = (GPIOType)br.ReadInt32();
            this.in_type = (GPInType)br.ReadInt32();
            this.out_type = (GPOutType)br.ReadInt32();
            this.bLow = br.ReadBoolean();

            this.bRuleOR = br.ReadBoolean();
            // Files older than GPIO_PARAMS hold just one int32 here, which is skipped, and
            // vect_params keeps its current bytes.
            if (rev < CommonDefLibrary.RevChange.GPIO_PARAMS)
            {
                br.ReadInt32();
            }
            else
            {
                int len = br.ReadInt32();
                // Stored bytes beyond this pin's four are read and dropped; a shorter stored array
                // leaves the trailing bytes unchanged.
                int len_ = Math.Min(len, vect_params.Length);
                for (int i = 0; i < len_; i++)
                {
                    vect_params[i] = br.ReadByte();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadByte();
                }
            }
            // Older layout has exactly 32 bools with no length; channels past ch_list are dropped,
            // and if nch exceeds 32 the extra channels keep their values.
            if (rev < CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)
            {
                for (int i = 0; i < 32; i++)
                {
                    bool b = br.ReadBoolean();
                    if (i < ch_list.Length)
                    {
                        this.ch_list[i] = b;
                    }
                }
            }
            else
            {
                int len = br.ReadInt32();
                int len_ = Math.Min(len, ch_list.Length);
                for (int i = 0; i < len_; i++)
                {
                    ch_list[i] = br.ReadBoolean();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadBoolean();
                }
            }
        }

        /// <summary>
        /// Reads or writes whichever function matches the pin: in_type for GPI, out_type for GPO,
        /// and for GPIO pins the current gpio_type decides (GPO selects out_type, anything else
        /// in_type); other native types read 0 and ignore writes.
        /// </summary>
        public int TypeItem
        {
            get
            {
                int val = 0;
                if (native_type == GPIOType.GPI)
                {
                    val = (int)in_type;
                }
                else if (native_type == GPIOType.GPO)
                {
                    val = (int)out_type;
                }
                else if (native_type == GPIOType.GPIO)
                {
                    if (gpio_type == GPIOType.GPO)
                    {
                        val = (int)out_type;
                    }
                    else
                    {
                        val = (int)in_type;
                    }
                }
                return val;
            }
            set
            {
                if (native_type == GPIOType.GPI)
                {
                    in_type = (GPInType)value;
                }
                else if (native_type == GPIOType.GPO)
                {
                    out_type = (GPOutType)value;
                }
                else if (native_type == GPIOType.GPIO)
                {
                    if (gpio_type == GPIOType.GPO)
                    {
                        out_type = (GPOutType)value;
                    }
                    else
                    {
                        in_type = (GPInType)value;
                    }
                }
            }
        }
    }
}
