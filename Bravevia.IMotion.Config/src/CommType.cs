/*
 * Communication type of a Comm table row; None is passed as the fallback when the Type column is
 * read.
 */
namespace Bravevia.IMotion.Config
{
    public enum CommType
    {
        None,
        Virtual,
        EtherCAT
    }
}
