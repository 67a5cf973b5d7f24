/*
 * Pairs a trial-run command with the axis it is addressed to.
 */
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Servo;
namespace Bravevia.IMotion.Servo
{
    public class TrTask
    {
        public TrialCmd Cmd;
        public byte Axis;
    }
}
