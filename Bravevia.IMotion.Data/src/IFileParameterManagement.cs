/*
 * Lets a parameter holder record where its values came from and which file path applies.
 */
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    public interface IFileParameterManagement
    {
        ParameterSource Source { get; set; }

        string FilePath { get; set; }
    }
}
