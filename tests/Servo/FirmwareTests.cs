/*
 * Checks how a firmware file's hex text is decoded: 1024 characters become 512 bytes, digits of
 * either case are accepted, and the result is cached after the first call. Shorter text gives
 * null, and a character that is not a hex digit throws.
 */
using System.IO;
using System.Linq;
using System.Text;
using Bravevia.IMotion.Data;
using Xunit;

namespace Bravevia.IMotion.Tests.Servo
{
    /// <summary>
    /// A firmware file holds its image as hex text, two characters a byte.
    /// </summary>
    public class FirmwareTests
    {
        /// <summary>
        /// Repeats a two-character pair, so bytes counts the decoded bytes, not the characters.
        /// </summary>
        private static byte[] HexText(string pair, int bytes) => Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat(pair, bytes)));

        [Fact]
        public void HexTextDecodesToTheImageOnce()
        {
            var firmware = new Firmware { FileData = HexText("3F", 511).Concat(Encoding.ASCII.GetBytes("a0")).ToArray() };

            var data = firmware.GetProcessData();

            Assert.Equal(512, data.Length);
            Assert.Equal((0x3F, 0xA0), (data[0], data[511]));
            firmware.FileData = HexText("00", 512);
            // FileData changed, yet the same array comes back, so decoding happened only once.
            Assert.Same(data, firmware.GetProcessData());
        }

        [Fact]
        public void ShortFilesAreNotDecodedAndBadDigitsAreRejected()
        {
            Assert.Null(new Firmware { FileData = HexText("3F", 511) }.GetProcessData());
            Assert.Throws<InvalidDataException>(() => new Firmware { FileData = HexText("3G", 512) }.GetProcessData());
        }
    }
}
