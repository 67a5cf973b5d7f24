/*
 * Outcome of running a command, from unexecuted (0) through executing (1) to success (2) or failed
 * (3).
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    public enum ExecuteStatus : int
    {
        [Description("unexecuted")]
        Unexecuted = 0x00,
        [Description("executing")]
        Executing=0x01,
        [Description("success")]
        Success = 0x02,
        [Description("fail")]
        Failed = 0x03,
    }
}
