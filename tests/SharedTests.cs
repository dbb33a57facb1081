/*
 * Round-trip tests for the shared library's file formats and designs: a preset or device block is
 * written, read back into a fresh object, and each field is compared. The blocks covered include
 * group, zone, FIR, lock and board-info data, plus container files, admin files and log records.
 * SaveLoad runs most round trips and also checks that the loader consumes exactly the bytes the
 * saver wrote. Private types and methods are reached through reflection. The manufacturer list and
 * the EQ and FIR filter designs are checked by their results. Temporary files and folders get
 * unique names and are removed in finally blocks, so a failing assert leaves nothing behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CommonDefLibrary;
using Shared;
using Xunit;

namespace veltaVik.Tests
{
    public class SharedTests
    {
        // newer than every RevChange threshold, so every field of a block is in the file
        const int CurrentRev = int.MaxValue;

        /// <summary>
        /// Runs save into a memory stream, rewinds it and runs load on the same bytes. Each
        /// round-trip test passes its object's SaveInFile and LoadFromFile here.
        /// </summary>
        static void SaveLoad(Action<BinaryWriter> save, Action<BinaryReader> load)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            save(bw);
            bw.Flush();
            // The length is taken after Flush, so it counts every byte the writer produced.
            long len = ms.Length;
            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms);
            load(br);
            // The loader must stop exactly where the saver stopped. A field that is read but not
            // written, or written but skipped on load, moves the position and fails here even when
            // the compared values happen to match.
            Assert.Equal(len, ms.Position);
        }

        [Fact]
        public void ContainerWrittenAndExtracted()
        {
            // A GUID in the folder name keeps parallel or repeated runs from sharing files.
            string dir = Path.Combine(Path.GetTempPath(), "shared_container_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string xml = Path.Combine(dir, "NUProduct_Lib.xml");
                string bin = Path.Combine(dir, "data.bin");
                byte[] xml_data = System.Text.Encoding.UTF8.GetBytes("<NUProductLib><Elem ID=\"7\"/></NUProductLib>");
                // The 300 bytes wrap past 255, so every byte value from 0 to 255 appears in the
                // data at least once.
                byte[] bin_data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(xml, xml_data);
                File.WriteAllBytes(bin, bin_data);
                string container = Path.Combine(dir, Defines.FILENAME_CONTEINERDATA);

                // The two source paths are joined by '$' into one argument.
                ContainerFileUtility.WriteContainer(2, xml + "$" + bin, container);

                byte[] raw = File.ReadAllBytes(container);
                string raw_text = System.Text.Encoding.UTF8.GetString(raw);
                // The XML's root tag must not appear in the container's raw bytes, which shows the
                // entries are not stored as plain text.
                Assert.DoesNotContain("NUProductLib", raw_text);

                byte[] got = null;
                // ExtractData finds an entry by file name, fills got through the ref parameter and
                // returns the entry's length. The path overload is tested here and the Stream
                // overload below.
                Assert.Equal(xml_data.Length, ContainerFileUtility.ExtractData(container, "NUProduct_Lib.xml", ref got));
                Assert.Equal(xml_data, got);
                using (Stream s = File.OpenRead(container))
                    Assert.Equal(bin_data.Length, ContainerFileUtility.ExtractData(s, "data.bin", ref got));
                Assert.Equal(bin_data, got);
                // A name that is not in the container gives zero or a negative result, not an
                // exception.
                Assert.True(ContainerFileUtility.ExtractData(container, "missing.xml", ref got) <= 0);
            }
            finally
            {
                // The recursive delete removes the container along with both source files.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void BoardInfoToBytesAndBack()
        {
            BoardInfo src = new BoardInfo();
            src.CoreVer = 1; src.BoardVer = 2; src.BoardFamily = 3; src.DSPModel = 4;
            src.MCUModel = 5; src.FlashModel = 6; src.clock = 7; src.BTModel = 8;
            src.num_HW_in = 2; src.num_HW_out = 3; src.HWFix_Revision = 9;
            // Every byte of the two serial numbers differs, so a wrong offset or byte order in the
            // layout shows up as a mismatch.
            src.SN = 0x1122334455667788; src.daughterSN = 0x0102030405060708;
            src.manufacturer_id = MANID.SOLNEREX; src.model_name = "PS115C";
            src.num_aux_ad = 1; src.num_aux_in = 2; src.num_aux_out = 1;
            // Each loop below stays within the counts set just above: three for the amplifier and
            // DAC pins, two for the ADC, premic and aux-in pins, and one each for aux-out and
            // aux-ad.
            src.InitAllocVect();
            for (int i = 0; i < 3; i++) { src.pin_amplifier[i].IDtype = 10 + i; src.pin_dac[i].mode = 20 + i; }
            for (int i = 0; i < 2; i++) { src.pin_adc[i].ch = 30 + i; src.pin_premic[i].idx = 40 + i; src.pin_aux_in[i].IDtype = 50 + i; }
            src.pin_aux_out[0].ch = 60; src.pin_aux_ad[0].IDtype = 70;
            src.comm_interface.bEthernet = true; src.comm_interface.bUSB = false; src.comm_interface.bBluetooth = true;
            src.pin_gpio[5] = GPIOType.GPO;

            byte[] data = new byte[4096];
            src.ToBytes(data, 0);
            BoardInfo dst = new BoardInfo();
            // CurrentRev is cast to uint, giving 2147483647. That revision is past every
            // threshold, so FromBytes reads every field that ToBytes wrote.
            dst.FromBytes((uint)CurrentRev, data, 0);

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { dst.CoreVer, dst.BoardVer, dst.BoardFamily, dst.DSPModel, dst.MCUModel, dst.FlashModel, dst.clock, dst.BTModel });
            Assert.Equal(9, dst.HWFix_Revision);
            Assert.Equal(src.SN, dst.SN);
            Assert.Equal(src.daughterSN, dst.daughterSN);
            Assert.Equal(MANID.SOLNEREX, dst.manufacturer_id);
            Assert.Equal("PS115C", dst.model_name);
            Assert.Equal(new[] { 10, 11, 12 }, dst.pin_amplifier.Select(p => p.IDtype));
            Assert.Equal(new[] { 20, 21, 22 }, dst.pin_dac.Select(p => p.mode));
            Assert.Equal(new[] { 30, 31 }, dst.pin_adc.Select(p => p.ch));
            Assert.Equal(new[] { 40, 41 }, dst.pin_premic.Select(p => p.idx));
            Assert.Equal(new[] { 50, 51 }, dst.pin_aux_in.Select(p => p.IDtype));
            Assert.Equal(60, dst.pin_aux_out[0].ch);
            Assert.Equal(70, dst.pin_aux_ad[0].IDtype);
            Assert.True(dst.comm_interface.bEthernet == true && dst.comm_interface.bUSB == false && dst.comm_interface.bBluetooth == true);
            Assert.Equal(GPIOType.GPO, dst.pin_gpio[5]);
        }

        [Fact]
        public void BoardInfoOfOlderFirmwareIsRead()
        {
            // the 24-byte model name ends at 52, where the first amplifier pin starts
            byte[] data = new byte[4096];
            // The int 7 goes at offset 52, which both older layouts below must read as the first
            // amplifier pin's type.
            BitConverter.GetBytes(7).CopyTo(data, 52);
            BoardInfo r613 = new BoardInfo();
            r613.FromBytes_r613(data, 0);
            Assert.Equal(7, r613.pin_amplifier[0].IDtype);
            BoardInfo r545 = new BoardInfo();
            r545.FromBytes_r545(data, 0);
            Assert.Equal(7, r545.pin_amplifier[0].IDtype);

            // the firmware update copies the board info it read
            new BoardInfo().ToBytes_r955(data, 0);
            // A blank board info written in the r955 layout is read back at the BOARD_FAMILY
            // revision. It is then copied into another instance, and Copy must accept its arrays.
            BoardInfo r955 = new BoardInfo();
            r955.FromBytes_r955(RevChange.BOARD_FAMILY, data, 0);
            new BoardInfo().Copy(r955);
            // The r955 layout leaves the board with 16 aux inputs.
            Assert.Equal(16, r955.pin_aux_in.Length);
        }

        [Fact]
        public void AdminFileWithoutKeyIsRefused()
        {
            // the constructor looks beside the entry assembly, which the test host does not have:
            // the admin file is read through the same private ReadXML on an object it does not build
            AdminSettingsManager admin = (AdminSettingsManager)FormatterServices.GetUninitializedObject(typeof(AdminSettingsManager));
            // ReadXML is private and per instance, so it is looked up with NonPublic | Instance.
            MethodInfo read = typeof(AdminSettingsManager).GetMethod("ReadXML", BindingFlags.NonPublic | BindingFlags.Instance);
            string file = Path.Combine(Path.GetTempPath(), "shared_admin_" + Guid.NewGuid().ToString("N") + ".info");
            // Each case below reuses the same manufacturer element and closing tag, so only the
            // key part changes.
            string rest = "<Manufacturer ID=\"256\" ChangeOnlyID=\"T\"/></NUCoreAdmin>";
            try
            {
                // The four cases are a wrong key value, an empty value, a key element without a
                // value attribute, and no key element at all.
                foreach (string key in new[] { "<MyKey val=\"not-the-key\"/>", "<MyKey val=\"\"/>", "<MyKey/>", "" })
                {
                    File.WriteAllText(file, "<NUCoreAdmin>" + key + rest);
                    // Invoke returns the bool boxed, and the key is passed as the message so a
                    // failure names its case. If ReadXML threw instead of returning false, Invoke
                    // would raise TargetInvocationException and the test would fail.
                    Assert.False((bool)read.Invoke(admin, new object[] { file }), key);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LogRecordFillsItsSlotAndReadsBack()
        {
            // the log file is read back record by record at the stride Log writes them
            // (LogManager itself holds the WPF log views, so its record class is used alone)
            Type t = typeof(LogManager).GetNestedType("LogData", BindingFlags.NonPublic);
            // Passing true allows a non-public parameterless constructor.
            object rec = Activator.CreateInstance(t, true);
            // The value is boxed as uint, so SetValue only works if the field is declared uint.
            t.GetField("opcode").SetValue(rec, 0x8002u);
            "C:\\log".ToCharArray().CopyTo((char[])t.GetField("path").GetValue(rec), 0);
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // The record is written twice. The stream must then hold exactly two StructSize
            // strides, which proves each record has a fixed length no matter how short its path
            // is.
            t.GetMethod("WriteInFile").Invoke(rec, new object[] { bw });
            t.GetMethod("WriteInFile").Invoke(rec, new object[] { bw });
            bw.Flush();
            Assert.Equal(2L * (uint)t.GetField("StructSize").GetValue(null), ms.Length);

            // Seeking to one stride reads the second record, which only lines up if the first was
            // exactly StructSize long.
            ms.Position = (uint)t.GetField("StructSize").GetValue(null);
            object got = Activator.CreateInstance(t, true);
            t.GetMethod("ReadFromFile").Invoke(got, new object[] { new BinaryReader(ms) });
            Assert.Equal(0x8002u, t.GetField("opcode").GetValue(got));
            // The path array is padded with null chars, so the text read back starts with the path
            // followed by a '\0'.
            Assert.StartsWith("C:\\log\0", new string((char[])t.GetField("path").GetValue(got)));
        }

        [Fact]
        public void OemProfilesAreFoundByTheirIds()
        {
            // the program takes the first profile whose id is the one chosen: one profile per id,
            // each unlocking devices with its own password
            var list = ManufacturerList.Instance.list;
            // No two profiles share an ID_Whole, so a first-match lookup by id can only find one
            // profile.
            Assert.Equal(list.Count, list.Select(m => m.ID_Whole).Distinct().Count());
            foreach (int id in new[] { MANID.SOLNEREX, MANID.AUTOINIT, MANID.WIZARDPERCEPT, MANID.NORBERIA, MANID.TALROTOR, MANID.DEMO })
                Assert.Single(list, m => m.ID_Whole == id);
            Manufacturer auto = list.First(m => m.ID_Whole == MANID.AUTOINIT);
            // The auto-init profile is not a percept one and belongs to the SOLNEREX family.
            Assert.True(auto.IsAutoInit && !auto.IsPerceptSW && auto.ID_Family == MANID.SOLNEREX);
            Assert.True(list.First(m => m.ID_Whole == MANID.WIZARDPERCEPT).IsPerceptSW);
            // No two profiles share an unlock password.
            Assert.Equal(list.Count, list.Select(m => new string(m.PSWDUnlockDev)).Distinct().Count());
            // The password table and the NORBERIA profile's char array must agree.
            Assert.Equal(MANID.GetManufacturerPswd(MANID.NORBERIA), new string(list.First(m => m.ID_Whole == MANID.NORBERIA).PSWDUnlockDev));
        }

        [Fact]
        public void GroupEqSavedAndLoaded()
        {
            GroupPresetParams src = new GroupPresetParams(8);
            src.bBypass = true; src.nMod = 2; src.bMute = true;
            src.group_delay.delay_time = 1.5;
            src.group_gain.gain = -6.0; src.group_gain.bPhaseInv = true;
            src.group_peq[3].enable = true; src.group_peq[3].type = EQFilterType.Notch;
            // These values, and the 1.5 and -6.0 above, are exact in binary floating point, so the
            // exact equality asserts below are fair.
            src.group_peq[3].freq = 1234.5f; src.group_peq[3].gain = -3.5f; src.group_peq[3].Q = 4.0f; src.group_peq[3].ripple = 0.5f;

            GroupPresetParams dst = new GroupPresetParams(8);
            // The group block is saved without a manufacturer id and loaded at a revision past
            // every threshold.
            SaveLoad(bw => src.SaveInFile(bw), br => dst.LoadFromFile(br, CurrentRev));

            Assert.True(dst.bBypass && dst.bMute && dst.group_gain.bPhaseInv);
            Assert.Equal(2, dst.nMod);
            Assert.Equal(1.5, dst.group_delay.delay_time);
            Assert.Equal(-6.0, dst.group_gain.gain);
            PEQFilterParams band = dst.group_peq[3];
            Assert.True(band.enable);
            Assert.Equal(EQFilterType.Notch, band.type);
            Assert.Equal(new[] { 1234.5f, -3.5f, 4.0f, 0.5f }, new[] { band.freq, band.gain, band.Q, band.ripple });
        }

        [Fact]
        public void ZoneCrossoverSavedAndLoaded()
        {
            OutputZonePresetParams src = new OutputZonePresetParams();
            src.pin_idx = 4; src.type = ZoneSideType.FrontLeft; src.xotype = ZoneXoverType.Tweeter;
            src.source_type = ZoneSideType.FrontMono; src.gain = -2.5;
            // Two entries are added so the asserts check both the count and the order after
            // loading.
            src.repetition_list.Add(6); src.repetition_list.Add(9);
            src.customxo_shape = FilterShape.HP; src.customxo_slope1 = FilterSlope._24dBoct; src.customxo_slope2 = FilterSlope._48dBoct;
            src.customxo_freq1 = 2500; src.customxo_freq2 = 18000; src.customxo_phase = true;
            src.spkpreset_idx = 77; src.spkpreset_wayidx = 1;

            OutputZonePresetParams dst = new OutputZonePresetParams();
            SaveLoad(bw => src.SaveInFile(bw), br => dst.LoadFromFile(br, CurrentRev));

            Assert.Equal(4, dst.pin_idx);
            Assert.Equal(ZoneSideType.FrontLeft, dst.type);
            Assert.Equal(ZoneXoverType.Tweeter, dst.xotype);
            Assert.Equal(ZoneSideType.FrontMono, dst.source_type);
            Assert.Equal(-2.5, dst.gain);
            Assert.Equal(new[] { 6, 9 }, dst.repetition_list);
            Assert.Equal(FilterShape.HP, dst.customxo_shape);
            Assert.Equal(FilterSlope._24dBoct, dst.customxo_slope1);
            Assert.Equal(FilterSlope._48dBoct, dst.customxo_slope2);
            Assert.Equal(new[] { 2500.0, 18000.0 }, new[] { dst.customxo_freq1, dst.customxo_freq2 });
            Assert.True(dst.customxo_phase);
            // spkpreset_idx is compared as 77u, so its value must come back as a uint.
            Assert.Equal(77u, dst.spkpreset_idx);
            Assert.Equal(1, dst.spkpreset_wayidx);
        }

        [Fact]
        public void ZoneSourcesOfOnePriorityAllLoaded()
        {
            ZonePresetParams src = new ZonePresetParams(0), dst = new ZonePresetParams(0);
            // Both sources share priority 0. The load must keep both of them, in the order they
            // were saved.
            src.source_list.Add(new SourceZonePresetParams { id = 1, priority = 0 });
            src.source_list.Add(new SourceZonePresetParams { id = 2, priority = 0 });
            // The zone is saved and loaded with the same manufacturer id.
            SaveLoad(bw => src.SaveInFile(bw, MANID.NORBERIA), br => dst.LoadFromFile(br, CurrentRev, MANID.NORBERIA));
            Assert.Equal(new[] { 1, 2 }, dst.source_list.Select(s => s.id));
        }

        [Fact]
        public void FirSystemSavedAndLoaded()
        {
            FIRFilterSystem src = new FIRFilterSystem(2);
            src.freq1 = 120; src.freq2 = 4000; src.win_type = FIRFilterWin.Blackman; src.shape = FilterShape.BP;
            src.len = FIRFilterLen._128; src.decf = FIRFilterDec._4; src.ripple_pass = 0.05; src.ripple_stop = 70;
            src.ripple_fixed = 50; src.slope_fixed = FilterSlope._48dBoct; src.tBand = 1200; src.len_accurate = 100;
            src.freq1_stop = 80; src.freq2_stop = 4500; src.eigen_alpha = 0.35;

            // dst is built with a different argument than src, so the asserted values must come
            // from the file rather than from constructor defaults.
            FIRFilterSystem dst = new FIRFilterSystem(0);
            // This LoadFromFile takes the revision before the reader, unlike the other blocks.
            SaveLoad(bw => src.SaveInFile(bw), br => dst.LoadFromFile(CurrentRev, br));

            Assert.Equal(new[] { 120.0, 4000.0, 0.05, 70.0, 50.0, 1200.0, 80.0, 4500.0, 0.35 },
                new[] { dst.freq1, dst.freq2, dst.ripple_pass, dst.ripple_stop, dst.ripple_fixed, dst.tBand, dst.freq1_stop, dst.freq2_stop, dst.eigen_alpha });
            Assert.Equal(FilterShape.BP, dst.shape);
            Assert.Equal(FIRFilterLen._128, dst.len);
            Assert.Equal(FIRFilterDec._4, dst.decf);
            Assert.Equal(FilterSlope._48dBoct, dst.slope_fixed);
            Assert.Equal(100, dst.len_accurate);
            // method and pm_type are never set, so they are compared with whatever src's
            // constructor gave them.
            Assert.Equal(src.method, dst.method);
            Assert.Equal(src.pm_type, dst.pm_type);
        }

        [Fact]
        public void LocksSavedAndLoaded()
        {
            LockFeatures src = new LockFeatures();
            src.updateFW = LockType.FullLocked; src.mixerConnection = LockType.FullLocked;
            src.zoneManager = LockType.FullLocked; src.app_connection = LockType.FullLocked;

            LockFeatures dst = new LockFeatures();
            // The lock block is saved and loaded with the SOLNEREX id on both sides.
            SaveLoad(bw => src.SaveInFile(bw, MANID.SOLNEREX), br => dst.LoadFromFile(br, CurrentRev, MANID.SOLNEREX));

            string err = string.Empty;
            // DataCompare fills err with a description of any difference, and the assert shows it
            // on failure.
            Assert.True(dst.DataCompare(src, ref err), err);
            Assert.Equal(LockType.FullLocked, dst.app_connection);
        }
        [Fact]
        public void EqBankDesignedFromTheChannelBands()
        {
            EQChannelParams eq = new EQChannelParams(48000, EQType.GEQ30);
            Assert.True(eq.bFlat);
            // A fresh GEQ30 channel is flat and has one section per band.
            Assert.Equal(CommonDef.NUMBAND_GEQ30, eq.nSez);

            EQChannelParams src = new EQChannelParams(48000, EQType.GEQ30);
            src.geq30[16].gain = 6.0f;   // 1 kHz
            // Copy takes the sample rate and EQ type and redesigns the coefficients from the
            // copied band gains.
            eq.Copy(src, 48000, EQType.GEQ30);
            Assert.False(eq.bFlat);
            for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
            {
                // Each band owns six coefficients in taps. Band i starts at 6·i, so band 16
                // occupies 96 to 101.
                double[] sos = eq.taps.Skip(6 * i).Take(6).ToArray();
                if (i == 16)
                    Assert.NotEqual(new double[] { 1, 0, 0, 1, 0, 0 }, sos);
                else
                    Assert.Equal(new double[] { 1, 0, 0, 1, 0, 0 }, sos);
            }
        }

        [Fact]
        public void CopiesKeepTheirOwnData()
        {
            FirmwareInfo fw = new FirmwareInfo();
            fw.InitAllocVect();
            fw.target[0].rev = 5;
            FirmwareInfo copy = new FirmwareInfo();
            copy.Copy(fw);
            copy.target[0].rev = 9;
            // Changing the copy's target leaves the original at 5, so Copy gives the copy its own
            // target entries.
            Assert.Equal(5u, fw.target[0].rev);

            LimiterSingleBandParams band = new LimiterSingleBandParams(1, 48000);
            LimiterSingleBandParams band_copy = new LimiterSingleBandParams(0, 48000);
            band_copy.Copy(band);
            Assert.Equal(band.taps, band_copy.taps);
            // At least one tap is nonzero, so the equality above compares designed coefficients
            // rather than two empty banks.
            Assert.Contains(band.taps, t => t != 0.0);

            // a loaded percept filter whose front cascade has fewer sections than its parallel bank
            PerceptChannelParams percept = new PerceptChannelParams(0);
            percept.nSOS = 2;
            percept.taps_iircascade_front = new float[6];
            percept.taps_iirparallel = new float[12];
            // Index 11 is the last value of the 12-float parallel bank and lies past the 6 floats
            // of the front cascade. The assert below therefore checks that the whole parallel bank
            // is copied.
            percept.taps_iirparallel[11] = 0.5f;
            PerceptChannelParams percept_copy = new PerceptChannelParams(0);
            percept_copy.Copy(percept);
            Assert.Equal(percept.taps_iirparallel, percept_copy.taps_iirparallel);
        }

        [Fact]
        public void FirFilterDesignedForTheChannel()
        {
            FIRChannelParams fir = new FIRChannelParams(3, 48000);
            // Constructing the channel already designs a filter: the design reports success, the
            // length is positive and some taps are nonzero.
            Assert.Equal(FIRFilterError.Success, fir.system.error);
            Assert.True(fir.system.len_accurate > 0);
            Assert.Contains(fir.system.taps_dec, t => t != 0.0f);

            // a band-pass passes freq1 to freq2 and stops below
            fir.system.shape = FilterShape.BP; fir.system.freq1 = 500; fir.system.freq2 = 4000;
            Utility.DesignFIRFilter(fir, 48000);
            // Computes the magnitude of the filter's frequency response at f Hz over the first
            // len_accurate taps. At 1500 Hz each tap turns the phase by 2π·1500/48000 = π/16.
            Func<double, double> mag = f =>
            {
                double re = 0, im = 0;
                for (int n = 0; n < fir.system.len_accurate; n++)
                {
                    re += fir.system.taps_dec[n] * Math.Cos(2 * Math.PI * f * n / 48000);
                    im += fir.system.taps_dec[n] * Math.Sin(2 * Math.PI * f * n / 48000);
                }
                return Math.Sqrt(re * re + im * im);
            };
            // With precision 1, both values are rounded to one decimal place before comparison, so
            // the in-band gain must land between about 0.95 and 1.05.
            Assert.Equal(1.0, mag(1500), 1);
            // 50 Hz is well below the 500 Hz lower edge, so it must be cut to under 0.05, roughly
            // -26 dB.
            Assert.True(mag(50) < 0.05);
        }
    }
}
