/*
 * Stages of a motor function in order: prepare, start, monitor, stop.
 */
namespace Bravevia.IMotion.Servo
{
    public enum MotorFuncStep: int
    {
        Prepare = 0,
        Start = 1,
        Monitor = 2,
        Stop = 3,
    }
}
