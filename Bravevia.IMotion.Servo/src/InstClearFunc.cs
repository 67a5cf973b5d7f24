/*
 * Declares no overrides, so all behavior comes from MotorFunc.
 */
namespace Bravevia.IMotion.Servo
{
    public class InstClearFunc : MotorFunc
    {
        public InstClearFunc()
        {
        }
    }
}
