/*
 * Holds the display settings of probes and writes them to, or reads them from, a binary stream; it
 * also holds the result of a server post. ProbeCoreData writes idx, the two flags as Int32 1 or 0,
 * pen width and three colour bytes. The subclasses call the base first and then append their own
 * fields, so LoadFromFile must be called on the same subclass that saved the data.
 * ProbeArithmeticData always keeps exactly six probe indices, with -1 marking an empty slot.
 */
using System;
using System.Linq;
using System.IO;
using CommonDefLibrary;

namespace Shared
{
    public class ProbeCoreData
    {
        public bool bVisible;
        public byte[] color;
        public int penwidth;
        public bool isArithmetic;
        public int idx;

        public ProbeCoreData(int _idx)
        {
            idx = _idx;
            isArithmetic = false;
            bVisible = true;
            penwidth = 1;
            color = new byte[3] { 117, (byte)224, (byte)255 };
        }
        public virtual void SaveInFile(BinaryWriter bw, int manid)
        {
            bw.Write(idx);
            bw.Write(((isArithmetic) ? 1 : 0));
            bw.Write(((bVisible) ? 1 : 0));
            bw.Write(penwidth);
            for (int i = 0; i < 3; i++)
                bw.Write(color[i]);
        }
        public virtual void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            idx = br.ReadInt32();
            // Only a stored 1 reads back as true; any other Int32 gives false.
            isArithmetic = br.ReadInt32() == 1;
            bVisible = br.ReadInt32() == 1;
            penwidth = br.ReadInt32();
            color = new byte[3];
            for (int i = 0; i < 3; i++)
                color[i] = br.ReadByte();
        }
    }
    public class ProbeCurveData : ProbeCoreData
    {
        public ApplicationTab tab;
        public int ch;
        public ProbeCurveData(int _idx, ApplicationTab _tab, int _ch)
            : base(_idx)
        {
            isArithmetic = false;
            tab = _tab;
            ch = _ch;
        }
        /// <summary>
        /// tab and ch follow the base fields as two Int32 values, matching the read order in
        /// LoadFromFile.
        /// </summary>
        public override void SaveInFile(BinaryWriter bw, int manid)
        {
            base.SaveInFile(bw, manid);
            bw.Write((int)tab);
            bw.Write(ch);
        }
        public override void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            base.LoadFromFile(br, rev, manid);
            tab = (ApplicationTab)br.ReadInt32();
            ch = br.ReadInt32();
        }
        public void CopyFrom(ProbeCurveData src)
        {
            bVisible = src.bVisible;
            penwidth = src.penwidth;
            isArithmetic = src.isArithmetic;
            idx = src.idx;
            // Copies into this object's own colour array, so both arrays must hold at least three
            // bytes.
            for (int i = 0; i < 3; i++)
                color[i] = src.color[i];
            tab = src.tab;
            ch = src.ch;
        }
    }
    public class ProbeArithmeticData : ProbeCoreData
    {
        public int[] idx_probe = null;
        public WizardIROp op;
        public ProbeArithmeticData(int _idx, int[] _idx_probe)
            : base(_idx)
        {
            isArithmetic = true;
            color = new byte[3] { (byte)255, (byte)255, (byte)255 };
            // Always six slots preset to -1. A longer input is cut, so eight indices keep the
            // first six; a shorter one leaves the trailing slots at -1.
            idx_probe = new int[6];
            for (int i = 0; i < idx_probe.Length; i++)
                idx_probe[i] = -1;
            if (_idx_probe != null)
            {
                int l = Math.Min(idx_probe.Length, _idx_probe.Length);
                for (int i = 0; i < l; i++)
                    idx_probe[i] = _idx_probe[i];
            }
            op = WizardIROp.Unknown;

        }
        public override void SaveInFile(BinaryWriter bw, int manid)
        {
            base.SaveInFile(bw, manid);
            // Writes op, then the slot count (always 6 here), then each slot.
            bw.Write((int)op);
            bw.Write(idx_probe.Length);
            for (int i = 0; i < idx_probe.Length; i++)
                bw.Write(idx_probe[i]);
        }
        public override void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            base.LoadFromFile(br, rev, manid);
            idx_probe = new int[6];
            op = (WizardIROp)br.ReadInt32();
            int n = br.ReadInt32();
            // Reads every stored value to keep the stream aligned but keeps only the first six; a
            // count below six leaves the rest at -1.
            for (int i = 0; i < n; i++)
            {
                int u = br.ReadInt32();
                if (i < idx_probe.Length)
                    idx_probe[i] = u;
            }
        }
        public void CopyFrom(ProbeArithmeticData src)
        {
            bVisible = src.bVisible;
            penwidth = src.penwidth;
            isArithmetic = src.isArithmetic;
            idx = src.idx;
            for (int i = 0; i < 3; i++)
                color[i] = src.color[i];
            // Copies up to the shorter length; both arrays are six long when built by this class.
            int l = Math.Min(idx_probe.Length, src.idx_probe.Length);
            for (int i = 0; i < l; i++)
                idx_probe[i] = src.idx_probe[i];
            op = src.op;
        }
    }
    public class PostServerReturn
    {
        public byte[] vect;
        public string stringa;
        public ErrorLog err;
        public PostServerReturn()
        {
            // A new result reports ERROR with no data until its fields are filled.
            err = ErrorLog.ERROR;
            vect = null;
            stringa = null;
        }
    }
}
