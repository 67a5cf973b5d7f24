namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 参数差异类型
    /// </summary>
    public enum ParameterDifferenceType
    {
        /// <summary>
        /// 相同
        /// </summary>
        None,

        /// <summary>
        /// 仅第二组有
        /// </summary>
        Added,

        /// <summary>
        /// 仅第一组有
        /// </summary>
        Removed,

        /// <summary>
        /// 值不同
        /// </summary>
        Modified,
    }
}
