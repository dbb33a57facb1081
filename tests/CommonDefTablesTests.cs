using System.Linq;
using System.Reflection;
using CommonDefLibrary;
using Xunit;

namespace veltaVik.Tests
{
    public class CommonDefTablesTests
    {
        // The keepalive picks its layout by revision: *_rev612 up to 612, *_rev1064 up to 1064, the newest
        // from DIGITALPRESENCE_fromCHANNEL on; a device at that revision takes every newer branch.
        [Fact]
        public void FirmwareRevisionsOfTheKeepaliveLayouts()
        {
            Assert.Equal(613, CommonDef.GetFWRevChange(RevChange._32CHANNEL));
            Assert.Equal(1065, CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL));
            int newest = CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL);
            Assert.All(typeof(RevChange).GetFields(BindingFlags.Public | BindingFlags.Static),
                       f => Assert.True(CommonDef.GetFWRevChange((int)f.GetValue(null)) <= newest, f.Name));
        }

        // Pairs the code tests as `rev < A ... else if (rev < B)` or `rev >= A && rev < B`.
        [Theory]
        [InlineData(RevChange._16CHANNEL, RevChange._32CHANNEL)]
        [InlineData(RevChange.PROTnRIPPLE, RevChange.LINKWITZTRANSFORM)]
        [InlineData(RevChange.LINKWITZTRANSFORM, RevChange.EQIN2)]
        [InlineData(RevChange.SOURCESnMORE, RevChange.MATRIX_MOD)]
        [InlineData(RevChange.MATRIX_MOD, RevChange.HLMSG)]
        [InlineData(RevChange.CHANNELSOLO, RevChange.MATRIX_MOD)]
        [InlineData(RevChange.LINREDUCTION, RevChange.LINREVERT)]
        public void RevisionTestsKeepTheirOrder(int older, int newer)
        {
            Assert.True(CommonDef.GetFWRevChange(older) < CommonDef.GetFWRevChange(newer));
        }

        // Parse_GetStreamingStatus tells the replies apart by opcode (the older parsers by the literals
        // 70/105/103/114), reads the status bits up to [19], and the meter data only past the status length.
        [Fact]
        public void KeepaliveRepliesAreDistinctAndStatusComesFirst()
        {
            byte[] acks = { DevOpcode.MISC_ACK_STREAMINGST, DevOpcode.MISC_ACK_REALTIMEVU,
                            DevOpcode.MISC_ACK_REALTIMECPU, DevOpcode.MISC_ACK_REALTIMEAMPLI };
            Assert.Equal(new byte[] { 70, 105, 103, 114 }, acks);
            Assert.True(LenRcvd.MISC_ACK_STREAMINGST >= 20);
            Assert.True(LenRcvd.MISC_ACK_REALTIMEVU > LenRcvd.MISC_ACK_STREAMINGST);
            Assert.True(LenRcvd.MISC_ACK_REALTIMECPU > LenRcvd.MISC_ACK_STREAMINGST);
            Assert.True(LenRcvd.MISC_ACK_REALTIMEAMPLI > LenRcvd.MISC_ACK_STREAMINGST);
        }

        // A one-byte reply is the plain ack (DeviceParams.ParseRcvdMessage); the ack with message id
        // holds the id check (12 bytes); a secondary request and its reply differ in byte 0; framed
        // multicast replies carry a one-byte length (ParseReceivedPkg).
        [Fact]
        public void AcksAndFraming()
        {
            Assert.Equal(1, LenRcvd.MISC_SEND_ACKOK);
            Assert.True(LenRcvd.MISC_SEND_ACKOK_HL >= 12);
            Assert.NotEqual(DevOpcode.SECONDARY_MSG_SET, DevOpcode.SECONDARY_MSG_ACK);
            Assert.True(LenRcvd.BROADCAST_SEND_WHOISTHERE < 256 && LenRcvd.BROADCAST_ACK_ETHINFO < 256);
            Assert.True(CommonDef.FIRPKG_LEN * 32 >= 4096);
        }

        // GroupParams keeps a parameter id in the low nibble and the band above it, and switches on the nibble.
        [Fact]
        public void GroupParameterIdsFitTheLowNibble()
        {
            byte[] ids = { DevOpcode.GROUP_SET_BYPASS, DevOpcode.GROUP_SET_LABEL, DevOpcode.GROUP_SET_MUTE,
                           DevOpcode.GROUP_SET_GAIN_BYPASS, DevOpcode.GROUP_SET_GAIN, DevOpcode.GROUP_SET_GAIN_PH_INVERSION,
                           DevOpcode.GROUP_SET_DELAY_BYPASS, DevOpcode.GROUP_SET_DELAY, DevOpcode.GROUP_SET_PEQ_BYPASS,
                           DevOpcode.GROUP_SET_PEQ_ENABLE, DevOpcode.GROUP_SET_PEQ_TYPE, DevOpcode.GROUP_SET_PEQ_FREQ,
                           DevOpcode.GROUP_SET_PEQ_GAIN, DevOpcode.GROUP_SET_PEQ_Q };
            Assert.All(ids, v => Assert.True(v < 16));
            Assert.Equal(ids.Length, ids.Distinct().Count());
        }

        // An admin file whose key attribute is missing reads null: it must not unlock.
        [Fact]
        public void AdminKeyIsNeverEmpty()
        {
            Assert.False(string.IsNullOrEmpty(CommonDef.XMLADMIN_KEY));
        }
    }
}
