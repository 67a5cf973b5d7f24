using System.Xml;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 程序接口
    /// </summary>
    public interface IProgram
    {
        /// <summary>
        /// 最后初始化
        /// </summary>
        /// <param name="program">配置</param>
        void FinallyInit(XmlNode program);

        /// <summary>
        /// 对外提供的输出接口
        /// </summary>
        /// <param name="program"> 配置</param>
        /// <returns>是否成功</returns>
        bool Export(XmlNode program);

        /// <summary>
        /// 对外提供的输入接口
        /// </summary>
        /// <param name="program">配置</param>
        /// <returns>是否成功</returns>
        bool Import(XmlNode program);
    }
}
