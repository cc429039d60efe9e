/*
 * Sets up a flying enemy that either hovers in place or follows a PathMovement route. With no
 * waypoints in the spawn data it becomes static: it idles, loses its PathMovement component and
 * faces the spawn direction. Otherwise it runs along the waypoints at the metadata speed.
 * m_isStatic records which case applied, so a revive restores the matching animation.
 */
using UnityEngine;
using CoreFramework;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using System.Collections.Generic;

namespace Goth
{
    public sealed class FlyingPatrollingEnemyController : EnemyController
    {
        private bool m_isStatic = false;

        public FlyingPatrollingEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData) :
            base(localDirector, levelController, view, model, character, data, importData)
        {
            PathMovement patrolComponent = character.GetComponentOrAssert<PathMovement>();

            //Initialise path differently in case of a static path
            if (importData.m_waypoints.Length == 0)
            {
                m_isStatic = true;

                character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
                view.TriggerIdle();

                Object.Destroy(patrolComponent);

                // Any direction other than Right faces left.
                if (importData.m_direction == Direction.Right)
                {
                    character.Face(Character.FacingDirections.Right);
                }
                else
                {
                    character.Face(Character.FacingDirections.Left);
                }
            }
            else
            {
                m_isStatic = false;

                // Speed comes from metadata, while the route comes from the spawn data.
                patrolComponent.MovementSpeed = data.m_speed;

                List<PathMovementElement> pathMovementElements = new List<PathMovementElement>();

                for (int i = 0; i < importData.m_waypoints.Length; ++i)
                {
                    //if path did not start at 0, 0 we need to add a little offset
                    if (importData.m_spawnTime == SpawnTimeType.OnCreation)
                    {
                        // For enemies spawned on creation, waypoints become offsets from the spawn
                        // point: a waypoint at (5, 2, 0) with the spawn at (3, 1, 0) gives (2, 1,
                        // 0).
                        pathMovementElements.Add(
                            new PathMovementElement()
                            {
                                PathElementPosition = importData.m_waypoints[i] - importData.transform.position
                            }
                        );
                    }
                    else
                    {
                        // Other spawn times keep the waypoints as given.
                        pathMovementElements.Add(
                            new PathMovementElement()
                            {
                                PathElementPosition = importData.m_waypoints[i]
                            }
                        );
                    }
                }

                patrolComponent.PathElements = pathMovementElements;
                character.MovementState.ChangeState(CharacterStates.MovementStates.Running);
                view.TriggerRun();
            }

            if (importData.m_spawnTime != SpawnTimeType.OnCreation)
            {
                // Runs after the path elements and speed are assigned, so initialisation sees the
                // final route.
                patrolComponent.Initialization();
            }
        }

        protected override void OnRevive()
        {
            base.OnRevive();

            // Reviving replays the idle or run animation chosen in the constructor.
            if (m_isStatic)
            {
                m_view.TriggerIdle();
            }
            else
            {
                m_view.TriggerRun();
            }
        }
    }
}
