/*
 * Parameter operation: read the EEP value, read the RAM value, or write; zero means Invalid.
 */
namespace Bravevia.IMotion.Servo
{
    public enum ParameterInstruction:int
    {
        Invalid =0,
        ReadEEPValue=1,
        ReadRAMValue=2,
        WriteValue=3,
    }
}
