/*
 * Makes an enemy patrol the spawn data's waypoints: the points are handed over at construction,
 * and patrol mode is set each time the AIPatrol component raises OnInitialised.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public sealed class PatrollingEnemyController : EnemyController
    {
        public PatrollingEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData) :
            base(localDirector, levelController, view, model, character, data, importData)
        {
            AIPatrol patrolComponent = character.GetComponentOrAssert<AIPatrol>();

            patrolComponent.SetWayPoints(importData.m_waypoints);
            // The handler stays subscribed, so every later initialisation repeats this setup.
            patrolComponent.OnInitialised += () =>
            {
                patrolComponent.Initialise(AIPatrol.WalkBehaviours.PatrolWayPoints, true, true);
            };
        }
    }
}
