/*
 * Holds the state of a firmware upgrade for reporting: a status starting at Prepare, a length, a
 * position that is -1 until set, a progress value, a message and a free tag.
 */
using System;

namespace Bravevia.IMotion.Data
{
    public class UpgradeProgress
    {
        public UpgradeStatus Status { get; set; } = UpgradeStatus.Prepare;

        public long Length { get; set; }

        public long Position { get; set; } = -1;

        public double Progress { get; set; }

        public string Message { get; set; }

        public object Tag { get; set; }
    }
}
