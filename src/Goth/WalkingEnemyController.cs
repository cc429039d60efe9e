/*
 * Makes an enemy walk using AIPatrol's Patrol mode without passing spawn waypoints. The mode is
 * set whenever the component raises OnInitialised.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public sealed class WalkingEnemyController : EnemyController
    {
        public WalkingEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData) :
            base(localDirector, levelController, view, model, character, data, importData)
        {
            AIPatrol patrolComponent = character.GetComponentOrAssert<AIPatrol>();

            patrolComponent.OnInitialised += () =>
            {
                patrolComponent.Initialise(AIPatrol.WalkBehaviours.Patrol, true, true);
            };
        }
    }
}
