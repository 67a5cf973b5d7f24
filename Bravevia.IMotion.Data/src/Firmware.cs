/*
 * Describes a firmware image and holds its file contents. GetProcessData turns the file's ASCII
 * hex text into raw bytes once and caches them in ProcessData.
 */
using System;
using System.Text;
using Bravevia.IMotion.Lib;
using System.IO;

namespace Bravevia.IMotion.Data
{
    public class Firmware
    {
        public int Code { get; set; }

        public string Description { get; set; }

        public int FrameLength { get; set; }

        public int UpdatingBaudRate { get; set; }

        public int NormalBaudRate { get; set; }

        public string FileName { get; set; }

        public byte[] FileData { get; set; }

        public byte[] ProcessData { get; set; }

        /// <summary>
        /// Conversion runs only while ProcessData is null or empty and FileData holds at least 1024
        /// bytes; otherwise whatever ProcessData holds, possibly null, is returned.
        /// </summary>
        public byte[] GetProcessData()
        {
            try
            {
                if (ProcessData == null || ProcessData.Length == 0)
                {
                    if (FileData != null && FileData.Length >= 1024)
                    {
                        // Two text characters make one byte, so "1A2B" yields 0x1A, 0x2B; an odd
                        // trailing character is dropped.
                        var d = new byte[FileData.Length / 2];
                        for (var n = 0; n < d.Length; n++)
                        {
                            d[n] = Convert.ToByte(Encoding.ASCII.GetString(FileData, n * 2, 2), 16);
                        }
                        this.ProcessData = d;
                    }
                }
                return this.ProcessData;
            }
            catch (Exception)
            {
                // Any conversion error, such as a non-hex character, is rethrown as
                // InvalidDataException, so callers see a single exception type.
                throw new InvalidDataException("文件格式不正确");
            }
        }
    }
}
