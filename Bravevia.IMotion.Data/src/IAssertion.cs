namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 条件断言
    /// </summary>
    public interface IAssertion
    {
        /// <summary>
        /// 断言当前是否成立
        /// </summary>
        bool Validate();
    }
}
