/*
 * Drives Channel against a simulated servo drive over an in-memory link to check the serial
 * handshake. One test has the drive corrupt replies, another sends a frame with a bad checksum by
 * hand, and two more make the drive ignore requests. The tests assert the NAK, retry and timeout
 * counts seen by the drive.
 */
using System.Diagnostics;
using Bravevia.IMotion.Data;
using ServoSim;
using Xunit;

namespace Bravevia.IMotion.Tests.Channel
{
    /// <summary>
    /// The serial handshake of Channel against the drive stand-in: checksums, NAK, retries, timeouts.
    /// </summary>
    public class HandshakeTests
    {
        private readonly ServoDrive drive = new ServoDrive();
        private readonly SimLink link;
        private readonly Bravevia.IMotion.Data.Channel channel;

        public HandshakeTests()
        {
            // Bytes written to the link feed the drive's input, and the drive's output reaches the
            // link through the callback.
            link = new SimLink(drive.Input, output => drive.Output = output);
            channel = link.GetChannel();
        }

        [Fact]
        public void ReplyWithBadChecksumIsRejectedWithNakAndTheRequestRetried()
        {
            // Two corrupt replies draw two NAKs, and the third request gets a good reply, which
            // makes three requests.
            drive.CorruptReplies = 2;
            Assert.True(channel.ReadAxisAddress(0, out var address));
            Assert.Equal(1u, address.Address);
            Assert.Equal(2, drive.NaksReceived);
            Assert.Equal(3, drive.Requests);
        }

        [Fact]
        public void FrameWithBadChecksumIsAnsweredWithNak()
        {
            link.Open();
            link.WriteByte(0x05);
            // The first byte written is answered with 0x04 before the frame is sent.
            Assert.Equal(0x04, link.ReadByte());
            link.Write(new byte[] { 0, 0x10, 0, 0x11 }, 0, 4);   // the sum should be 0xF0
            Assert.Equal(0x15, link.ReadByte());
            Assert.Equal(1, drive.BadFrames);
        }

        [Fact]
        public void SilentDriveTimesOutAfterAllAttemptsAndTheLineRecovers()
        {
            // Three silent requests use up every attempt of one call.
            drive.SilentRequests = 3;
            var sw = Stopwatch.StartNew();
            Assert.False(channel.ReadAxisAddress(0, out _));
            // Only a lower bound on the elapsed time is checked, since waits can run long.
            Assert.True(sw.ElapsedMilliseconds >= 1400, $"{sw.ElapsedMilliseconds} ms");
            // With the silent requests spent, the next call is answered, so the line works again
            // after the timeout.
            Assert.True(channel.ReadAxisAddress(0, out _));
        }

        [Fact]
        public void TwoLostRequestsStillSucceedOnTheThirdAttempt()
        {
            // With two requests ignored, the third attempt brings back both version strings.
            drive.SilentRequests = 2;
            Assert.True(channel.ReadSoftwareVersion(out var version, out _));
            Assert.Equal("1.23.4", version.DSP);
            Assert.Equal("2.05.1", version.FPGA);
        }
    }
}
