namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     以Id标识的对象
    /// </summary>
    public interface IId
    {
        string Id { get; }
    }
}
