/*
 * A reactive platform that drives a MovingPlatform from import data. Platforms that are not
 * player-activated start moving at once. Player-activated ones wait for OnReactEnter, and on
 * revive they stop again and return the state machine to Idle. OnTriggered toggles movement, so a
 * second trigger halts the platform.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
  public sealed class GothMovingPlatform : ReactivePlatform
  {
    [SerializeField] MovingPlatform m_movingPlatformComponent;

    public void Initialise(MovingPlatform movingPlatform, MovingPlatformImportData importData)
    {
      m_movingPlatformComponent = movingPlatform;

      m_movingPlatformComponent.PathElements = importData.m_pathPoints;
      m_movingPlatformComponent.MovementSpeed = importData.m_moveSpeed;
      m_movingPlatformComponent.CycleOption = importData.m_cycleOption;
      m_movingPlatformComponent.OnlyMovesOncePlayerHasCollided = importData.m_playerActivated;
      m_movingPlatformComponent.ResetPositionWhenPlayerRespawns = importData.m_resetOnRespawn;

      if (!m_movingPlatformComponent.OnlyMovesOncePlayerHasCollided)
      {
        m_movingPlatformComponent.AuthorizeMovement();
      }

      // The import delay becomes the time before the platform reacts.
      m_timeBeforeReact = importData.m_delay;
    }

    public override void OnTriggered()
    {
      base.OnTriggered();

      m_movingPlatformComponent.ToggleMovementAuthorization();
    }

    protected override void OnReactEnter()
    {
      if (m_movingPlatformComponent.OnlyMovesOncePlayerHasCollided)
      {
        m_movingPlatformComponent.AuthorizeMovement();
      }
    }

    protected override void OnRevive()
    {
      base.OnRevive();

      if (m_movingPlatformComponent.OnlyMovesOncePlayerHasCollided)
      {
        m_movingPlatformComponent.ForbidMovement();
        m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Idle);
      }
    }
  }
}
