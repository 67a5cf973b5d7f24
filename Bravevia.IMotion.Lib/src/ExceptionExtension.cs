/*
 * Extension methods that read messages and stack traces from an exception and from the chain of
 * inner exceptions beneath it.
 */
using System;
using System.Collections.Generic;

namespace Bravevia.IMotion.Lib
{
    public static class ExceptionExtension
    {
        /// <summary>
        ///     获取最内层异常消息
        /// </summary>
        /// <param name="exception">异常</param>
        /// <returns></returns>
        public static string GetBaseMessage(this Exception exception)
        {
            // GetBaseException follows InnerException to the innermost exception, and an exception
            // with no inner one returns itself.
            return exception.GetBaseException().Message;
        }

        /// <summary>
        ///     获取最内层异常堆栈
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string GetBaseStackTrace(this Exception exception)
        {
            // StackTrace is null for an exception that was never thrown.
            return exception.GetBaseException().StackTrace;
        }

        /// <summary>
        ///     获取异常链的异常消息
        /// </summary>
        /// <param name="exception">异常</param>
        /// <param name="separator">分隔符</param>
        /// <returns></returns>
        public static string GetChainMessage(this Exception exception, string separator = " => ")
        {
            List<string> messages = new List<string>();
            // Walks from the outer exception inward, so the outermost message comes first: an
            // outer "Load failed" wrapping "File missing" gives "Load failed => File missing". A
            // null exception gives an empty string.
            while (exception != null)
            {
                messages.Add(exception.Message);
                exception = exception.InnerException;
            }
            return string.Join(separator, messages);
        }

        /// <summary>
        ///     获取异常链的异常堆栈
        /// </summary>
        /// <param name="exception">异常</param>
        /// <param name="separator">分隔符</param>
        /// <returns></returns>
        public static string GetChainStackTrace(this Exception exception, string separator = " => ")
        {
            List<string> messages = new List<string>();
            while (exception != null)
            {
                // An exception that was never thrown adds null, which string.Join writes as an
                // empty item between separators.
                messages.Add(exception.StackTrace);
                exception = exception.InnerException;
            }
            return string.Join(separator, messages);
        }
    }
}
