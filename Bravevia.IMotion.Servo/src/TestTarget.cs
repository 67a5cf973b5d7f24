using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Config;



namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 测试目标类
    /// </summary>
    [TargetDescription("Test", new[] { "BoardTest", "CableTest" })]
    public class TestTarget : Target<TestConfig>
    {
        /// <summary>
        /// 电路板测试命令
        /// </summary>
        public enum BoardTestCommand
        {
            /// <summary>
            /// 启动电路板测试功能和关闭电路板测试功能
            /// </summary>
            Enable,
            /// <summary>
            /// 指令输入测试值
            /// </summary>
            Input,
            /// <summary>
            /// 脉冲输出信号测试值
            /// </summary>
            Pulse,
            /// <summary>
            /// 按键输入测试值
            /// </summary>
            Key,
        }

        /// <summary>
        /// 电路板测试项
        /// </summary>
        public enum BoardTestItem
        {
            /// <summary>
            /// 指令输入测试
            /// </summary>
            Input,
            /// <summary>
            /// 按键输入测试
            /// </summary>
            Key,
            /// <summary>
            /// 脉冲脉冲输出测试
            /// </summary>
            Pulse,
        }

        /// <summary>
        /// 初始化测试目标实例对象
        /// </summary>
        /// <param name="driver">使用此对象的驱动器对象</param>
        public TestTarget(Driver driver)
            : base(driver)
        {

        }

        /// <summary>
        /// 查询是否支持驱动器电路板测试
        /// </summary>
        /// <param name="item">驱动器电路板的测试需求项</param>
        /// <returns>是支持则返回true，否则返回false</returns>
        public bool BoardTestSupport(BoardTestItem item)
        {
            // No board-test item is reported as supported, whatever item is asked for.
            return false;
        }

        /// <summary>
        /// 开始或结束电路板测试
        /// </summary>
        /// <param name="isStart">true表示开始，false表示结束</param>
        /// <returns>成功开始或结束则返回true，否则返回false</returns>
        public bool EnableBoardTest(bool isStart)
        {
            // Starting or ending a board test always reports failure here.
            return false;
        }

        /// <summary>
        /// 读取电路板测试状态
        /// </summary>
        /// <param name="command">测试命令</param>
        /// <returns>测试结构数据，0表示为断开或正常，1表示为接通或异常，小于0表示数据无效</returns>
        public int ReadBoardTestStatus(BoardTestCommand command)
        {
            // Always returns -1, which the contract above defines as invalid data, so callers must
            // treat every read as unusable.
            return -1;
        }
    }
}
