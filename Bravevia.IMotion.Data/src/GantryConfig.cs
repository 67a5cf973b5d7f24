namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 龙门轴配置
    /// </summary>
    public class GantryConfig
    {
    }
}
