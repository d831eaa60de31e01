using System.Linq;
using GALTAVEX;
using Xunit;

// Windows Forms under Mono is not safe with controls made and invoked on several test threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceSoftware.Tests
{
    public class SharedTests
    {
        [Fact]
        public void SentenceBuiltByMsgParsesBackAndWrongChecksumIsCaught()
        {
            // The multicast query that UdpUnitFinder sends as a literal.
            Assert.Equal("$PSKPGCF,*76\r\n", Msg.getMsgBuffer(Msg.TOLKER_SKIPPER, "GCF", ""));

            string sentence = Msg.getMsgBuffer("SD", "DPT", "12.5,0.5,100").TrimEnd('\r', '\n');
            Assert.IsType<MsgDpt>(Msg.parseMessage(sentence));

            // Water speed valid, ground speed not: each status in its own field.
            MsgVBW vbw = (MsgVBW)Msg.parseMessage(Msg.getMsgBuffer("II", "VBW", "2.74,-2.61,A,1.97,-1.81,V,,,V,,,V").TrimEnd('\r', '\n'));
            Assert.Equal(new[] { "A", "V" }, new[] { vbw.statusWaterSpeed, vbw.statusGroundSpeed });
            Assert.Equal(0f, vbw.fLongGroundSpeed);

            // The serial to program: year, week and number in hex, then layout and board revision.
            Assert.StartsWith("$PSKPVMPCREVI,0E09FFA07*", MsgSerialNoSet.getMsgBuffer(14, 9, 255, "A", "07"));

            string wrong = Msg.getMsgBufferSkipperWrongCRC("MESG", "TEST").TrimEnd('\r', '\n');
            Assert.IsType<MsgWrongCRC>(Msg.parseMessage(wrong));
        }

        [Fact]
        public void ImageAndAckHeadersEndWithDeviceAndChannelOne()
        {
            // Device number at offset 36, channel at 37.
            Assert.Equal(new byte[] { 1, 1 }, BinaryUdpMsg.getBlock23(2).Skip(36).Take(2));
            Assert.Equal(new byte[] { 1, 1 }, BinaryUdpMsg.getAckHeader(5, 1, 4).Skip(36));
        }

        [Fact]
        public void TableValidationAcceptsBothDecimalSeparatorsAndNamesTheBadColumn()
        {
            Assert.Equal("", TableTransducerColumns.validateFormat("Step", "0,5", false));
            Assert.Equal("", TableTransducerColumns.validateFormat("Step", "0.5", false));
            Assert.Equal("\"Step\" must be a decimal number", TableTransducerColumns.validateFormat("Step", "0.5x", false));
            Assert.Equal("\"Fmax\" must be an integer number", TableTransducerColumns.validateFormat("Fmax", "12.5", false));

            Assert.Equal("", TableEchosounderColumns.validateFreq("38,5"));
            Assert.Equal("must be between 10 and 999.9 kHz", TableEchosounderColumns.validateFreq("abc"));
        }
    }
}
