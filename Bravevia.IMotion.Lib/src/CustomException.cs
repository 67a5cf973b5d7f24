/*
 * An exception that carries three flags for whoever handles it: ShowToUser, AppExit and LogAdd,
 * where LogAdd starts true and the others start false. Only the (bool, string) constructor sets
 * ShowToUser; the other constructors leave it false.
 */
using System;
using System.Windows.Forms;

namespace Bravevia.IMotion.Lib
{
    public class CustomException : Exception
    {
        /// <summary>
        ///     是否弹窗显示到用户
        /// </summary>
        public bool ShowToUser;

        public bool AppExit;

        /// <summary>
        ///     是否日志添加
        /// </summary>
        public bool LogAdd = true;

        public CustomException(string message) : base(message)
        {
        }

        public CustomException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public CustomException(bool show, string message) : base(message)
        {
            ShowToUser = show;
        }
    }
}
