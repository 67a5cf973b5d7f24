/*
 * Contract for a type that fills itself from a raw byte array and reports whether it succeeded.
 */
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    public interface IDeserialize
    {
        bool Deserialize(byte[] array);
    }
}
