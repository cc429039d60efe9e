/*
 * Drives an enemy that charges in its spawn direction at the metadata speed and kills itself when
 * it hits a wall on either side. m_alive limits the kill to once per life and is reset on revive.
 */
using UnityEngine;
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public sealed class RushingEnemyController : EnemyController
    {
        private RushingEnemyView m_view;
        private bool m_alive = true;

        public RushingEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData) :
            base(localDirector, levelController, view, model, character, data, importData)
        {
            m_view = (RushingEnemyView)view;

            m_view.m_character.Face(importData.m_direction == Direction.Right ? Character.FacingDirections.Right : Character.FacingDirections.Left);

            // Reads the facing back from the character, so dir is 1 for right and -1 for left.
            int dir = m_view.m_character.IsFacingRight ? 1 : -1;

            m_view.m_horizontalMovement.DefaultMovementSpeed = data.m_speed;
            m_view.m_horizontalMovement.SetHorizontalMove(dir);
        }

        public override void EntityUpdate()
        {
            base.EntityUpdate();

            if (m_alive)
            {
                if (m_view.m_controller.State.IsCollidingLeft || m_view.m_controller.State.IsCollidingRight)
                {
                    // Cleared before Kill so that later frames that are still colliding do not
                    // kill it again.
                    m_alive = false;
                    m_view.m_health.Kill(Health.CauseOfDeath.Generic);
                }
            }
        }

        protected override void OnRevive()
        {
            base.OnRevive();

            m_alive = true;
        }
    }
}
