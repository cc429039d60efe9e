/*
 * Event data naming the object that fired; GothHandleWeapon raises it once per shot.
 */
using UnityEngine;

namespace Goth
{
  public struct MMWeaponShotEvent
  {
    public GameObject Instigator;

    public MMWeaponShotEvent(GameObject instigator)
    {
      Instigator = instigator;
    }
  }
}
