/*
 * Configures a patrolling flying enemy. Once its AIPatrol component raises OnInitialised, the
 * patrol is set to the Patrol walk behaviour, and the character is put into the Running movement
 * state straight away so it starts moving.
 */
namespace Goth
{
	using CoreFramework;
	using MoreMountains.CorgiEngine;
	using MoreMountains.Tools;
	using UnityEngine;

	public sealed class FlyingEnemyController : EnemyController
	{
		#region FlyingEnemyController
		public FlyingEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData)
							          : base(localDirector, levelController, view, model, character, data, importData)
		{
			// Setup patrol.
			AIPatrol patrolComponent = character.GetComponentOrAssert<AIPatrol>();
			patrolComponent.OnInitialised += () =>
			{
				patrolComponent.Initialise(AIPatrol.WalkBehaviours.Patrol, true, true);
			};

			// Start moving.
			character.MovementState.ChangeState(CharacterStates.MovementStates.Running);
		}
		#endregion
	}
}
