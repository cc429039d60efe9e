/*
 * Boost kinds, with None first, so None is the zero default.
 */
namespace Goth
{
    public enum BoostType
    {
        None,
        Hoover,
        HP,
        Seeker
    }
}
