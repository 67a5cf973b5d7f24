/*
 * Names the four register values read from configured EEPROM addresses.
 */
namespace Bravevia.IMotion.Config
{
    public enum RegisterItem
    {
        Count,
        PositionOffset,
        ServoBase,
        AssemblyType
    }
}
