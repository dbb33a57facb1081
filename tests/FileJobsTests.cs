using System;
using System.IO;
using System.Linq;
using System.Xml;
using CommonDefLibrary;
using Shared;
using Xunit;
using static veltaVik.Tests.SavedFile;

namespace veltaVik.Tests
{
    // The device file (.dev) and the autosave (.nuc) write each device's setup with
    // DeviceParams.SaveSystemSetup and read it back with LoadSystemSetup; the feedback zip holds
    // each device's log read by the ExportLog machine; the settings file is read with XMLUtility.
    // Those callers are WPF-bound; these are the WPF-free records and readers under them.
    public class FileJobsTests
    {
        // The setup records a device file carries, in the order SaveSystemSetup writes them, are
        // read back whole and in the same sizes by LoadSystemSetup's readers.
        [Fact]
        public void DeviceSetupRecordsSavedAndLoaded()
        {
            VersType ver = new VersType { Major = 3, Minor = 1, Build = 7, Revision = 1042 };
            AvailablePerceptBlockClass percept = new AvailablePerceptBlockClass { bAvailableOutput = true, bHasXoverIn = true };
            CodecRefData codec = new CodecRefData { volt_ref = 1.228, maxvolt = 9.5, bGain = null, bPhantom = true };
            GPIOManager gpio = new GPIOManager(8);
            gpio.pin[3].out_type = (GPOutType)2;
            gpio.pin[3].ch_list[5] = true;
            gpio.pin[3].vect_params[1] = 0x5A;
            ModuleUserLabelParams label = new ModuleUserLabelParams { tab = ApplicationTab.inmodule, ch = 2, name = "Bar left" };
            SourceParams source = new SourceParams(1, 4) { label = "Turntable", gain = -3.5, type_icon = 2 };
            ZoneParams zone = new ZoneParams(1, 0, 0x1234u, "Lounge");
            zone.data.color = 0xFF8000u;
            zone.data.thMic = 42;
            zone.data.source_list.Add(new SourceZonePresetParams { id = 4, priority = 1, bON = true });

            MemoryStream ms = Saved(bw =>
            {
                ver.Save(bw);
                percept.SaveInFile(bw);
                codec.SaveInFile(bw);
                gpio.SaveInFile(bw);
                label.SaveInFile(bw);
                source.SaveInFile(bw, MANID.NORBERIA);
                zone.SaveInFile(bw, MANID.NORBERIA);
            });
            BinaryReader br = new BinaryReader(ms);
            VersType ver2 = new VersType();
            ver2.Load(br);
            AvailablePerceptBlockClass percept2 = new AvailablePerceptBlockClass();
            percept2.LoadFromFile(br, FileRev);
            CodecRefData codec2 = new CodecRefData();
            codec2.LoadFromFile(br, FileRev);
            GPIOManager gpio2 = new GPIOManager(8);
            gpio2.LoadFromFile(br, FileRev);
            ModuleUserLabelParams label2 = new ModuleUserLabelParams();
            label2.LoadFromFile(FileRev, br);
            SourceParams source2 = new SourceParams(0, 0);
            source2.LoadFromFile(br, FileRev, MANID.NORBERIA);
            ZoneParams zone2 = new ZoneParams(0, 0);
            zone2.LoadFromFile(br, FileRev, MANID.NORBERIA);

            Assert.Equal(ms.Length, ms.Position);
            Assert.Equal(new uint[] { 3, 1, 7, 1042 }, new[] { ver2.Major, ver2.Minor, ver2.Build, ver2.Revision });
            Assert.True(percept2.bAvailableOutput && percept2.bHasXoverIn && !percept2.bAvailableInput);
            Assert.Equal(1.228, codec2.volt_ref);
            Assert.Equal(9.5, codec2.maxvolt);
            Assert.Null(codec2.bGain);
            Assert.True(codec2.bPhantom);
            Assert.Equal((GPOutType)2, gpio2.pin[3].out_type);
            Assert.True(gpio2.pin[3].ch_list[5]);
            Assert.Equal(0x5A, gpio2.pin[3].vect_params[1]);
            Assert.Equal(ApplicationTab.inmodule, label2.tab);
            Assert.Equal("Bar left", label2.name);
            Assert.Equal(4, source2.ID);
            Assert.Equal("Turntable", source2.label);
            Assert.Equal(-3.5, source2.gain);
            Assert.Equal(2, source2.type_icon);
            Assert.Equal(0x1234u, zone2.ID);
            Assert.Equal("Lounge", zone2.label);
            Assert.Equal(0xFF8000u, zone2.data.color);
            Assert.Equal(42, zone2.data.thMic);
            Assert.Equal(4, zone2.data.source_list.Single().id);
        }

        // A page of the device log as the device answers it: valid entries go into the feedback
        // log file and come back from it; the first entry marked invalid ends the page.
        [Fact]
        public void DeviceLogPageWrittenForFeedback()
        {
            byte[] reply = new byte[LenRcvd.DEVICE_ACK_LOGENTRY];
            reply[0] = DevOpcode.DEVICE_ACK_LOGENTRY;
            for (int i = 0; i < 3; i++)
            {
                reply[1 + i * CommonDef.DEVLOG_VECTDATALEN] = (byte)(0x10 + i);
                reply[197 + 3 * i] = (byte)(7 + i);
                reply[197 + 3 * i + 2] = 1;
            }
            reply[193] = 0x03; // entries 0 and 1 valid
            reply[195] = 0x02; // entry 1 on the second page
            DevLogEntryInfo[] page = Enumerable.Range(0, MsgParser.MAX_MSGPARSER_LOGENTRY).Select(i => new DevLogEntryInfo()).ToArray();
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetLogEntry(reply, reply.Length, page));

            MemoryStream ms = Saved(bw => { foreach (DevLogEntryInfo e in page.TakeWhile(e => e.bValid)) e.SaveInFile(bw); });
            BinaryReader br = new BinaryReader(ms);
            DevLogEntryInfo first = new DevLogEntryInfo(), second = new DevLogEntryInfo();
            first.LoadFromFile(br);
            second.LoadFromFile(br);
            Assert.Equal(ms.Length, ms.Position);
            Assert.True(first.bValid && second.bValid);
            Assert.Equal(new byte[] { 0, 1 }, new[] { first.nPage, second.nPage });
            Assert.Equal(new uint[] { 0x10007, 0x10008 }, new[] { first.idPage, second.idPage });
            Assert.Equal(0x11, second.data[0]);
            Assert.False(page[2].bValid);
        }

        // The statistics come in pages of ten sessions; both pages fill one record, which the
        // feedback log file keeps whole.
        [Fact]
        public void DeviceStatisticsPagesWrittenForFeedback()
        {
            DevStatisticsInfo stat = new DevStatisticsInfo();
            foreach (int first in new[] { 0, 10 })
            {
                byte[] reply = new byte[LenRcvd.DEVICE_ACK_STATISTICS];
                reply[0] = DevOpcode.SECONDARY_MSG_ACK;
                reply[1] = DevOpcode.DEVICE_ACK_STATISTICS;
                BitConverter.GetBytes(57).CopyTo(reply, 2);
                BitConverter.GetBytes((short)12).CopyTo(reply, 36);
                BitConverter.GetBytes((short)first).CopyTo(reply, 38);
                for (int i = 0; i < 10; i++)
                {
                    BitConverter.GetBytes((short)(first + i + 100)).CopyTo(reply, 40 + i * 2);
                    reply[60 + i] = (byte)(first + i + 30);
                }
                Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetStatistics(reply, reply.Length, stat, false));
            }

            MemoryStream ms = Saved(bw => stat.SaveInFile(bw));
            DevStatisticsInfo back = new DevStatisticsInfo();
            Assert.True(back.LoadFromFile(CommonDef.GetFWRevChange(RevChange.NEWDEVICESTATS), new BinaryReader(ms)));
            Assert.Equal(ms.Length, ms.Position);
            Assert.Equal(57, back.nPowerOn);
            Assert.Equal(12, back.session.Length);
            Assert.Equal(111, back.session[11].timeOn);
            Assert.Equal(41, back.session[11].tempMax);
        }

        // The factory reset sends the question, then the reset of the whole device or of the
        // memory data (current or every memory), each under its own opcode.
        [Fact]
        public void FactoryResetRequests()
        {
            byte[] quest = null, reset = null, current = null, all = null;
            int len = 0, len_rcvd = 0;
            MsgFactory.Create_SendFanctoryResetQuest(ProtocolTypeMan.Standard, ref quest, ref len, ref len_rcvd);
            MsgFactory.Create_SendFanctoryReset(ProtocolTypeMan.Standard, ref reset, ref len, ref len_rcvd);
            MsgFactory.Create_SendMemDataFanctoryReset(ProtocolTypeMan.Standard, true, ref current, ref len, ref len_rcvd);
            MsgFactory.Create_SendMemDataFanctoryReset(ProtocolTypeMan.HighLevel, false, ref all, ref len, ref len_rcvd);

            Assert.Equal(3, new[] { quest[0], reset[0], current[0] }.Distinct().Count());
            Assert.Equal(new byte[] { DevOpcode.SECONDARY_MSG_SET, DevOpcode.MISC_SEND_CLEARPRESETS, 1 }, current.Take(3));
            Assert.Equal(2, all[2]);
            Assert.Equal(LenRcvd.MISC_SEND_ACKOK_HL, len_rcvd);
        }

        // The settings file as GeneralSWSettingsManager writes it (T/F flags, numbers with a
        // point, addresses with dots) is read back by XMLUtility; what is missing keeps its default.
        [Fact]
        public void SettingsAttributesReadBack()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<renleRelSettings><LoadSave AutoSaveRecovery=\"F\" AutoSavePath=\"C:\\Saves\"/>" +
                        "<General Lang=\"3\" Help=\"T\"/><RTA ShowTime=\"2.5\"/><Network IPAdapter=\"192.168.1.20\"/></renleRelSettings>");
            XmlNode root = doc.DocumentElement;
            string path = string.Empty;

            Assert.Equal(false, XMLUtility.GetXMLBool(root.SelectSingleNode("LoadSave"), "AutoSaveRecovery", true));
            Assert.Equal(true, XMLUtility.GetXMLBool(root.SelectSingleNode("LoadSave"), "AutoSaveFinalize", true));
            Assert.Equal(8, XMLUtility.GetXMLStr(root.SelectSingleNode("LoadSave"), "AutoSavePath", ref path));
            Assert.Equal("C:\\Saves", path);
            Assert.Equal(3, XMLUtility.GetXMLInt(root.SelectSingleNode("General"), "Lang", 0));
            Assert.Equal(true, XMLUtility.GetXMLBool(root.SelectSingleNode("General"), "Help", false));
            Assert.Equal(2.5, XMLUtility.GetXMLDouble(root.SelectSingleNode("RTA"), "ShowTime", 1.0));
            Assert.Equal(1.0, XMLUtility.GetXMLDouble(root.SelectSingleNode("RTA"), "HideTime", 1.0));
            VersType ip = XMLUtility.GetXMLVersion(root.SelectSingleNode("Network"), "IPAdapter");
            Assert.Equal(new uint[] { 192, 168, 1, 20 }, new[] { ip.Major, ip.Minor, ip.Build, ip.Revision });
        }
    }
}
