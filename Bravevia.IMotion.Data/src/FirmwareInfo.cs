/*
 * A plain property bag describing a firmware entry: model, code, description, frame header and
 * frame length, with no logic.
 */
namespace Bravevia.IMotion.Data
{
    public class FirmwareInfo
    {
        public string Model { get; set; }

        public int Code { get; set; }

        public string Description { get; set; }

        public string FrameHeader { get; set; }

        public int FrameLength { get; set; }
    }
}
