/*
 * An auto-respawn component whose Revive skips the base revive when m_overrideRevive is set but
 * always raises OnRevive. Start clears _firstRespawn after base setup.
 */
using System;
using CoreFramework;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace Goth
{
  public class GothAutoRespawner : AutoRespawn
  {
    [SerializeField] bool m_overrideRevive;

    public event Action OnRevive;

    protected override void Start()
    {
      base.Start();

      _firstRespawn = false;
    }

    public override void Revive()
    {
      if (!m_overrideRevive)
      {
        base.Revive();
      }

      OnRevive.SafeInvoke();
    }
  }
}
