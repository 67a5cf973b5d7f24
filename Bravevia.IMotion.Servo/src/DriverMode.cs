/*
 * Driver run state; each value is its own bit (1, 2, 4).
 */
namespace Bravevia.IMotion.Servo
{
    public enum DriverMode : int
    {
        Normal =0x01,
        Boot = 0x02,
        Upgrading = 0x04,
    }
}
