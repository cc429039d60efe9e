using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
  /// <summary>
  /// Pit or gap contact: moves the player into respawn state instead of only dealing damage, unless
  /// a shield is active.
  /// </summary>
  public sealed class DamageAndRespawnOnTouch : MoreMountains.CorgiEngine.DamageOnTouch
  {
    protected override void OnCollideWithDamageable(Health health)
    {
      // Do NOT cause damage if player is already respawning
      if (health.GetConditionState() == CharacterStates.CharacterConditions.Respawn)
      {
        return;
      }

      bool shieldActive = false;
      var playerHealth = health as PlayerHealth;

      if (playerHealth != null)
      {
        shieldActive = playerHealth.m_shieldActive;
      }
      
      // Try to call SetRespawnStateCondition() first, since the player might have extra HP till they fall in the pit
      bool invulnerable = _colliderHealth.Invulnerable;

      if (!shieldActive)
      {
        if (_colliderHealth.Invulnerable)
        {
          _colliderHealth.Invulnerable = false;
        }

        GlobalDirector.Service<AnalyticsService>().LogParameter("deathType", "gapPurple");  

        // Set before base damage is applied, so the respawn path wins even if the player still has
        // health left.
        health.SetRespawnStateCondition();
      }

      base.OnCollideWithDamageable(health);

      _colliderHealth.Invulnerable = invulnerable;
    }
  }
}
