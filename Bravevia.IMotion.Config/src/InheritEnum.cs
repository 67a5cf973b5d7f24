/*
 * Three explicit codes, 0 to 2, so New is the default value.
 */
namespace Bravevia.IMotion.Config
{

    public enum InheritEnum
    {
        New = 0,
        Chg = 1,
        Del = 2,
    }
}
