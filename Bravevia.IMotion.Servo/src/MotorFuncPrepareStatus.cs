/*
 * Result of preparing a motor function; an unset value defaults to Reboot (0).
 */
namespace Bravevia.IMotion.Servo
{
    public enum MotorFuncPrepareStatus:int
    {
        Reboot = 0,
        Unexecuted = 1,
        Failed = 2,
        Success = 3,
    }
}
