/*
 * Contract for a type that turns itself into a byte array.
 */
namespace Bravevia.IMotion.Data
{
    public interface ISerialize
    {
        byte[] Serialize();
    }
}
