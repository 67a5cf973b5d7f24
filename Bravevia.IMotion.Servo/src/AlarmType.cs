/*
 * Severity of a servo alarm entry: warning is 0, alarm is 1.
 */
namespace Bravevia.IMotion.Servo
{
    public enum AlarmType :int
    {
        Warning =0,
        Alarm  =1,
    }
}
