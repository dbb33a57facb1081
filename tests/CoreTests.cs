using System.IO;
using CommonDefLibrary;
using Shared;
using Xunit;
using static veltaVik.Tests.SavedFile;

namespace veltaVik.Tests
{
    // The core's file jobs (NUCoreApp, ConfigManager_SaveLoad) are WPF-bound; these are the
    // WPF-free records they are made of, written at the revision the files carry.
    public class CoreTests
    {
        // A preset (.solnerex) keeps each device's control board state and standby parameters.
        [Fact]
        public void PresetControlBoardStateSavedAndLoaded()
        {
            ExternalHWControl src = new ExternalHWControl(2, 2);
            src.num_pos[0] = 3;
            src.curr_pos[1] = 2;
            src.curr_asterisk_pos[0] = 11;
            src.curr_asterisk_pos[8] = 1;
            src.bAsteriskOn = true;
            src.bUserSetNeutral = true;
            src.subsat_balance = -2.5;
            src.volume_onCB = -7.0;
            src.volume_device = -7.0;
            src.volume_group = 3.0;
            src.bSys_wXLR = true;
            StandbyParams standby = new StandbyParams();
            standby.bEnable = true;
            standby.tostandby_time = 600;
            standby.threshold = -70;

            MemoryStream ms = Saved(bw => { src.SaveInFile(bw, MANID.NORBERIA); standby.SaveInFile(bw); });
            BinaryReader br = new BinaryReader(ms);
            ExternalHWControl dst = new ExternalHWControl(2, 2);
            dst.LoadFromFile(br, FileRev, MANID.NORBERIA);
            StandbyParams standby2 = new StandbyParams();
            standby2.LoadFromFile(br, FileRev);

            Assert.Equal(ms.Length, ms.Position);
            Assert.Equal(src.num_pos, dst.num_pos);
            Assert.Equal(src.curr_pos, dst.curr_pos);
            Assert.Equal(src.curr_asterisk_pos, dst.curr_asterisk_pos);
            Assert.True(dst.bAsteriskOn && dst.bUserSetNeutral && dst.bSys_wXLR && dst.IsValid);
            Assert.Equal(-2.5, dst.subsat_balance);
            Assert.Equal(-7.0, dst.volume_onCB);
            Assert.Equal(-7.0, dst.volume_device);
            Assert.Equal(3.0, dst.volume_group);
            string diff = string.Empty;
            Assert.True(standby2.DataCompare(standby, ref diff), diff);
            // the default standby parameters are what a factory device reports
            Assert.False(standby2.DataCompare(new StandbyParams(), ref diff));
        }

        // A control board without its own volume keeps none after the round trip.
        [Fact]
        public void PresetWithoutControlBoardVolumeKeepsNone()
        {
            ExternalHWControl src = new ExternalHWControl(1, 1);
            src.volume_onCB = null;
            MemoryStream ms = Saved(bw => src.SaveInFile(bw, MANID.NORBERIA));
            ExternalHWControl dst = new ExternalHWControl(1, 1);
            dst.volume_onCB = 5.0;
            dst.LoadFromFile(new BinaryReader(ms), FileRev, MANID.NORBERIA);
            Assert.Null(dst.volume_onCB);
            Assert.False(dst.IsValid);
        }
    }
}
