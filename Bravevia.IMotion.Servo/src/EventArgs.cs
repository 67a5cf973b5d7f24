/*
 * Generic event argument that carries a single read-only payload value.
 */
namespace Bravevia.IMotion.Servo
{
    public class EventArgs<T> : System.EventArgs
    {
        public T Data { get; }

        public EventArgs(T data) { Data = data; }
    }
}
