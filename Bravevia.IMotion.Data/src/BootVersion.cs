/*
 * Holds boot version text, which Channel formats as High.Low.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 启动程序版本
    /// </summary>
    public class BootVersion
    {
        public string Version { get; set; }
    }
}
