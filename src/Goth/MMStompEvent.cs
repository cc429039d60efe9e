/*
 * Event data holding an affected character and the instigating object, both set by the
 * constructor.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
  public struct MMStompEvent
  {
    public Character AffectedCharacter;
    public GameObject Instigator;

    public MMStompEvent(Character affectedCharacter, GameObject instigator)
    {
      AffectedCharacter = affectedCharacter;
      Instigator = instigator;
    }
  }
}
