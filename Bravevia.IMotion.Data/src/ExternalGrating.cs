namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 外置光栅信息
    /// </summary>
    public class ExternalGrating
    {
    }
}
