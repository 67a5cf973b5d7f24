/*
 * Direction of an I/O signal: input 0, output 1.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    public enum Direction:int
    {
        [Description("输入")]
        In=0,
        [Description("输出")]
        Out=1,
    }
}
