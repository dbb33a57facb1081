/*
 * Stores one byte per input or output module for several processing blocks (FIR, EQ, delay, gain,
 * crossover), with array sizes taken from the input and output module counts. Copy, SaveInFile and
 * LoadFromFile handle all eight tables, and save and load must walk them in the same order. Saving
 * writes each table as an int32 length followed by its bytes, and leaves out delayin when the
 * masked manufacturer id equals SOLNEREX. Loading uses the file revision to choose between an
 * older layout of fixed 32-byte tables and the length-prefixed one, and to skip tables that older
 * files do not contain.
 */
using System;
using System.IO;
using System.Windows.Controls.Primitives;
using Microsoft.Win32.SafeHandles;

namespace Shared
{
    public class UsedExtHWControl
    {
        /// <summary>
        /// firin, eqin, delayin and gainin have one entry per input module; eqout1, delayout,
        /// gainout and xover have one entry per output module.
        /// </summary>
        public byte[] firin;
        public byte[] eqin;
        public byte[] eqout1;
        public byte[] delayin;
        public byte[] delayout;
        public byte[] gainin;
        public byte[] gainout;
        public byte[] xover;

        public UsedExtHWControl(int in_mod, int out_mod)
        {
            firin = new byte[in_mod];
            eqin = new byte[in_mod];
            eqout1 = new byte[out_mod];
            delayin = new byte[in_mod];
            delayout = new byte[out_mod];
            gainin = new byte[in_mod];
            gainout = new byte[out_mod];
            xover = new byte[out_mod];
        }

        /// <summary>
        /// Each table copies only the prefix both sides share, so instances with different module
        /// counts can be copied and the destination's extra entries stay unchanged.
        /// </summary>
        public void Copy(UsedExtHWControl src)
        {
            int len = Math.Min(src.firin.Length, this.firin.Length); Array.Copy(src.firin, this.firin, len);
            len = Math.Min(src.eqin.Length, this.eqin.Length); Array.Copy(src.eqin, this.eqin, len);
            len = Math.Min(src.eqout1.Length, this.eqout1.Length); Array.Copy(src.eqout1, this.eqout1, len);
            len = Math.Min(src.delayin.Length, this.delayin.Length); Array.Copy(src.delayin, this.delayin, len);
            len = Math.Min(src.delayout.Length, this.delayout.Length); Array.Copy(src.delayout, this.delayout, len);
            len = Math.Min(src.gainin.Length, this.gainin.Length); Array.Copy(src.gainin, this.gainin, len);
            len = Math.Min(src.gainout.Length, this.gainout.Length); Array.Copy(src.gainout, this.gainout, len);
            len = Math.Min(src.xover.Length, this.xover.Length); Array.Copy(src.xover, this.xover, len);
        }

        /// <summary>
        /// Write order (firin, eqin, eqout1, delayout, gainin, xover, gainout, delayin) differs
        /// from field order, and LoadFromFile reads in exactly this order.
        /// </summary>
        public void SaveInFile(BinaryWriter bw, int manid)
        {
            bw.Write(firin.Length);
            for (int i = 0; i < firin.Length; i++) { bw.Write(firin[i]); }

            bw.Write(eqin.Length);
            for (int i = 0; i < eqin.Length; i++) { bw.Write(eqin[i]); }

            bw.Write(eqout1.Length);
            for (int i = 0; i < eqout1.Length; i++) { bw.Write(eqout1[i]); }

            bw.Write(delayout.Length);
            for (int i = 0; i < delayout.Length; i++) { bw.Write(delayout[i]); }

            bw.Write(gainin.Length);
            for (int i = 0; i < gainin.Length; i++) { bw.Write(gainin[i]); }

            bw.Write(xover.Length);
            for (int i = 0; i < xover.Length; i++) { bw.Write(xover[i]); }

            bw.Write(gainout.Length);
            for (int i = 0; i < gainout.Length; i++) { bw.Write(gainout[i]); }

            // Masking with 0xff00 keeps bits 8 to 15 of the id, so 0x1234 is compared as 0x1200.
            if ((manid & 0xff00) != CommonDefLibrary.MANID.SOLNEREX)
            {
                // HEDD以外
                bw.Write(delayin.Length);
                for (int i = 0; i < delayin.Length; i++) { bw.Write(delayin[i]); }
            }
        }
        public void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            // Older files store each table as exactly 32 bytes with no length; gainin and xover
            // appear only from later revisions, while gainout and delayin are not read and keep
            // their values.
            if (rev < CommonDefLibrary.RevChange.NUMCHSW_MAX_OPT)
            {
                for (int i = 0; i < 32; i++) { byte b = br.ReadByte(); if (i < this.firin.Length) { this.firin[i] = b; } }
                for (int i = 0; i < 32; i++) { byte b = br.ReadByte(); if (i < this.eqin.Length) { this.eqin[i] = b; } }
                for (int i = 0; i < 32; i++) { byte b = br.ReadByte(); if (i < this.eqout1.Length) { this.eqout1[i] = b; } }
                for (int i = 0; i < 32; i++) { byte b = br.ReadByte(); if (i < this.delayout.Length) { this.delayout[i] = b; } }
                if (rev >= CommonDefLibrary.RevChange.GAININ_HWPRESET)
                {
                    for (int i = 0; i < 32; i++) { byte b = br.ReadByte(); if (i < this.gainin.Length) { this.gainin[i] = b; } }
                }

                if (rev >= CommonDefLibrary.RevChange.XOVER_HWPRESET)
                {
                    for (int i = 0; i < 32; i++) { byte b = br.ReadByte(); if (i < this.xover.Length) { this.xover[i] = b; } }
                }
            }
            else
            {
                // Each table is length-prefixed; stored bytes past this instance's size are read
                // and dropped, and a shorter stored table leaves the remaining entries unchanged.
                int len = br.ReadInt32();
                int len_ = Math.Min(len, firin.Length);
                for (int i = 0; i < len_; i++)
                {
                    this.firin[i] = br.ReadByte();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadByte();
                }
                len = br.ReadInt32();
                len_ = Math.Min(len, eqin.Length);
                for (int i = 0; i < len_; i++)
                {
                    this.eqin[i] = br.ReadByte();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadByte();
                }
                len = br.ReadInt32();
                len_ = Math.Min(len, eqout1.Length);
                for (int i = 0; i < len_; i++)
                {
                    this.eqout1[i] = br.ReadByte();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadByte();
                }

                len = br.ReadInt32();
                len_ = Math.Min(len, delayout.Length);
                for (int i = 0; i < len_; i++)
                {
                    this.delayout[i] = br.ReadByte();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadByte();
                }

                len = br.ReadInt32();
                len_ = Math.Min(len, gainin.Length);
                for (int i = 0; i < len_; i++)
                {
                    this.gainin[i] = br.ReadByte();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadByte();
                }
                len = br.ReadInt32();
                len_ = Math.Min(len, xover.Length);
                for (int i = 0; i < len_; i++)
                {
                    this.xover[i] = br.ReadByte();
                }
                for (int i = len_; i < len; i++)
                {
                    br.ReadByte();
                }
                // gainout exists only in files from SOLNEREX_TYPE40 onward.
                if (rev >= CommonDefLibrary.RevChange.SOLNEREX_TYPE40)
                {
                    len = br.ReadInt32();
                    len_ = Math.Min(len, gainout.Length);
                    for (int i = 0; i < len_; i++)
                    {
                        this.gainout[i] = br.ReadByte();
                    }
                    for (int i = len_; i < len; i++)
                    {
                        br.ReadByte();
                    }
                }

                // Same id test as SaveInFile, so the file must be read with the id it was written
                // with or the stream falls out of step; delayin also requires the
                // SOLNEREX_TYPE40_phase2 revision.
                if ((manid & 0xff00) != CommonDefLibrary.MANID.SOLNEREX)
                {
                    if (rev >= CommonDefLibrary.RevChange.SOLNEREX_TYPE40_phase2)
                    {
                        len = br.ReadInt32();
                        len_ = Math.Min(len, delayin.Length);
                        for (int i = 0; i < len_; i++)
                        {
                            this.delayin[i] = br.ReadByte();
                        }
                        for (int i = len_; i < len; i++)
                        {
                            br.ReadByte();
                        }
                    }
                }
            }
        }
    }
}
