namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>单条「型号号码模式 → 导参文件名」规则；ModelPattern 使用多段 <c>*</c> 通配，见 <see cref="BoardTestModelPatternMatcher"/>。</summary>
    internal sealed class BoardTestPostFactoryResetEntry
    {
        /// <summary>与驱动器型号 ASCII 比较：支持多个 <c>*</c>（任意字符序列）</summary>
        public string ModelPattern { get; set; }

        /// <summary>导参文件名（与 ParameterFilesRoot 组合）或绝对路径</summary>
        public string ParameterFile { get; set; }

        /// <summary>备注说明，仅维护用</summary>
        public string Remark { get; set; }
    }
}
