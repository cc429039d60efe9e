/*
 * Purchase kinds, numbered from None as 0 up to Boost as 16. Inserting a member shifts every later
 * value.
 */
namespace Goth
{
    public enum IAPType
    {
        None,
        Pack,
        NoAds,
        Premium,
        Grind,
        IAPCharacter,
        CharacterHank,
        CharacterPedro,
        CharacterWendy,
        Energy,
        InfiniteEnergy,
        BoostHP,
        BoostSeeker,
        BoostHoover,
        Heroes,
        Key,
        Boost
    }
}
