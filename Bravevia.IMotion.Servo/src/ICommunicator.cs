/*
 * Exposes the data channel and transmitter a device talks through.
 */
namespace Bravevia.IMotion.Servo
{
    public interface ICommunicator
    {
        Data.IChannel Channel { get; }
        Data.ITransmitter Transmitter { get; }
    }
}
