using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    public static class ParameterEnumHelper
    {
        /// <summary>
        /// A parameter is usable only while its last read or write succeeded.
        /// </summary>
        public static bool IsEnabled(CommunicationStatus status) => status == CommunicationStatus.Success;
    }
}
