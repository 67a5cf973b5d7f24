/*
 * Removes every handler from each public event of an object. It reads the event's backing field by
 * reflection and calls RemoveEventHandler for each delegate in that field's invocation list.
 */
using System;

namespace Bravevia.IMotion.Lib
{
    public static class DelegateHelper
    {
        /// <summary>
        ///     清除当前对象的所有绑定事件
        /// </summary>
        /// <param name="obj">目标对象</param>
        public static void ClearDelegate(this object obj)
        {
            if (obj != null)
            {
                var evts = obj.GetType().GetEvents();
                foreach (var evt in evts)
                {
                    // Looks for a field with the event's own name, which is where field-like
                    // events keep their delegate. Private fields declared on base types are not
                    // found this way, and events without such a field are skipped.
                    var eventField = obj.GetType().GetField(evt.Name,
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Public);
                    if (eventField != null
                        && eventField.GetValue(obj) is Delegate eventDelegate
                        && eventDelegate.GetInvocationList() is var delegateList
                        && delegateList?.Length > 0)
                    {
                        foreach (var del in delegateList)
                        {
                            // Each handler goes through the event's remove accessor, so any custom
                            // remove logic still runs.
                            evt.RemoveEventHandler(obj, del);
                        }
                    }
                }
            }
        }
    }
}
