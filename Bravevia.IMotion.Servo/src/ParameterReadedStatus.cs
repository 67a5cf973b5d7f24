/*
 * Records which parameter data has been read, using one bit per kind.
 */
namespace Bravevia.IMotion.Servo
{
    public enum ParameterReadedStatus : byte
    {
        None = 0x00,
        EEPValueReaded = 0x01,
        DefValueReaded = 0x02,
        PropertyReaded = 0x04,
        /// <summary>
        /// 1 + 2 + 4 = 7; adding distinct bits equals OR-ing them, so all three are set.
        /// </summary>
        AllReaded = ParameterReadedStatus.EEPValueReaded + ParameterReadedStatus.DefValueReaded + ParameterReadedStatus.PropertyReaded,
    }
}
