/*
 * Supplies parameter categories grouped by a byte key, each key mapping to an array of Category.
 */
using System.Collections.Generic;

namespace Bravevia.IMotion.Servo
{
    public interface IParameterConfig
    {
        /// <summary>
        /// 参数范畴集,如伺服的0-5类
        /// </summary>
        Dictionary<byte, Category[]> PrCategories
        {
            get;
        }
    }
}
