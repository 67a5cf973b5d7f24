namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 基础值信息
    /// </summary>
    public class BaseValue
    {
    }
}
