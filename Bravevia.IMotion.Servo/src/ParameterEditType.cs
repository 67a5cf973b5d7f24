/*
 * How a parameter value is edited: SPIN (0) or COMBO (1).
 */
namespace Bravevia.IMotion.Servo
{
    public enum ParameterEditType:int
    {
        SPIN=0,
        COMBO=1,
    }
}
