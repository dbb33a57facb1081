using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonDefLibrary;
using Shared;
using Xunit;
using static veltaVik.Tests.SavedFile;

namespace veltaVik.Tests
{
    // The device data model. Mono cannot load a class with a field of NUCoreApp's type (its main
    // window field needs WPF), so of the device file's sections only the channel links and the
    // groups are reached here; the managers holding nucore, the blocks, the product library and
    // DeviceParams are not.
    public class DataModelTests
    {
        // Channel links per live memory are saved and loaded back; a file with more live memories
        // or groups than the manager keeps what fits and skips the rest.
        [Fact]
        public void LinkBlocksSavedAndLoaded()
        {
            LinkBlockManager src = new LinkBlockManager(8, 4);
            src.InsertOnGroup(0, 0, 1);
            src.InsertOnGroup(2, 0, 1);
            src.InsertOnGroup(3, 7, 2);
            MemoryStream ms = Saved(bw => src.SaveInFile_Binary(bw));

            LinkBlockManager same = new LinkBlockManager(8, 4);
            Assert.True(same.LoadFromFile_Binary(FileRev, ApplicationTab.inmodule, new BinaryReader(ms)));
            List<int> chs = new List<int>();
            Assert.Equal(1, same.GetGroup(0, 2, ref chs));
            Assert.Equal(new[] { 0, 2 }, chs.OrderBy(c => c));
            Assert.Equal(2, same.GetIdxGroupForCh(7, 3));

            ms.Position = 0;
            LinkBlockManager smaller = new LinkBlockManager(6, 2);
            BinaryReader br = new BinaryReader(ms);
            Assert.True(smaller.LoadFromFile_Binary(FileRev, ApplicationTab.inmodule, br));
            Assert.Equal(ms.Length, ms.Position);
            Assert.Equal(1, smaller.GetIdxGroupForCh(0, 2));
            Assert.False(smaller.GroupHasBlock(5, 0));
        }

        // A group is saved with its id, label, colour and six presets and read back; without a
        // colour of its own it takes one from its id.
        [Fact]
        public void GroupSavedAndLoaded()
        {
            GroupParams src = new GroupParams(MANID.NORBERIA);
            src.Init(3, "Sub", null);
            src.live[4].group_gain.gain = -6.5;
            src.live[4].bMute = true;
            src.live[1].group_peq[2].freq = 250.0f;
            MemoryStream ms = Saved(bw => src.SaveInFile(bw));

            GroupParams dst = new GroupParams(MANID.NORBERIA);
            dst.LoadFromFile(new BinaryReader(ms), FileRev);
            Assert.Equal(ms.Length, ms.Position);
            Assert.Equal(3, dst.ID);
            Assert.Equal("Sub", dst.label);
            Assert.Equal(0xFFFFA500u, dst.color);
            Assert.Equal(-6.5, dst.live[4].group_gain.gain, 3);
            Assert.True(dst.live[4].bMute);
            Assert.Equal(250.0f, dst.live[1].group_peq[2].freq);
        }

        // The group PEQ shapes offered in the table are the filter types the group bands store.
        [Fact]
        public void GroupPEQShapesAreBandFilterTypes()
        {
            GroupParams gp = new GroupParams(MANID.NORBERIA);
            List<ComboItem> shapes = gp.GetParamsToTableComboboxList(DevOpcode.GROUP_SET_PEQ_TYPE);
            Assert.Equal((int)EQFilterType.Bell_Buttw, shapes.Single(c => c.label == "Bell Buttw").tag);
            Assert.Equal((int)EQFilterType.HighPass_Cheb1_12dB, shapes.Single(c => c.label == "HP 12dB Cheb").tag);
            Assert.Equal((int)EQFilterType.ShelvingHP_VariQ, shapes.Single(c => c.label == "HSH VariQ").tag);
            Assert.Equal(GroupParams.GetNumPEQ(MANID.SOLNEREX), GroupParams.GetNumPEQ(MANID.AUTOINIT));
        }
    }
}
