/*
 * Adds ClearEx, which empties a CustomCollection by repeatedly removing its first item until Count
 * reaches zero.
 */
using DevComponents.DotNetBar.Charts;

namespace Bravevia.IMotion.Component.WaveControl
{
    public static class CustomCollectionHelper
    {
        /// <summary>
        /// 为了兼容dct3.12可以调用清理
        /// </summary>
        public static void ClearEx<T>(this CustomCollection<T> collections)
        {
            while (collections.Count > 0)
            {
                collections.RemoveAt(0);
            }
        }
    }
}
