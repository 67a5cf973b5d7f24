/*
 * Byte-sized logic level for a connection, from low active (0) to all inactive (3), each with a
 * display label.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    public enum ConnectLogic : byte
    {
        [Description("Low Valid")]
        LOW_ACTIVE = 0,
        [Description("All Valid")]
        All_ACTIVE = 1,
        [Description("High Valid")]
        HIGH_ACTIVE = 2,
        [Description("All Invalid")]
        ALL_INACTIVE = 3,
    }
}
