using System.Collections.Generic;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 容器命令
    /// </summary>
    public abstract class CantainerCommand:Command
    {
        /// <summary>
        /// 获取所有待执行的命令
        /// </summary>
        public abstract List<Command> GetSubCommands();

        /// <summary>
        /// 构造函数
        /// </summary>
        protected CantainerCommand()
            : base()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        protected CantainerCommand(CmdCode cmdCode, ExecuteMode mode)
            : base(cmdCode, mode)
        {
        }

     
    }
}
