/*
 * Sets up an enemy that stays put, faces left or right as set at spawn, plays an attack animation
 * each time its touch-damage component reports a new contact, and returns to idle on revive. The
 * touch handler added in the constructor is removed again on dispose.
 */
namespace Goth
{
	using CoreFramework;
	using MoreMountains.CorgiEngine;
	using MoreMountains.Tools;
	using UnityEngine;

	public sealed class BlockerEnemyController : EnemyController
	{
		#region Locals
		// Components.
		private BlockerEnemyView m_view;
		#endregion

		public BlockerEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData)
							          : base(localDirector, levelController, view, model, character, data, importData)
		{
			// Zero gravity means the character controller applies no downward pull to this enemy.
			character._controller.DefaultParameters.Gravity = 0f;

			m_view = (BlockerEnemyView)view;

			switch (importData.m_direction)
			{
				case Direction.Left:
					{
						m_view.Character.Face(Character.FacingDirections.Left);
					}
					break;
				case Direction.Right:
					{
						m_view.Character.Face(Character.FacingDirections.Right);
					}
					break;
				// Any direction other than Left or Right only logs an error, and the character
				// keeps whatever facing it already had.
				default:
					{
						Debug.LogErrorFormat("Invalid facing direction: {0}", importData.m_direction);
					}
					break;
			}

			m_view.DamageOnTouch.OnStartTouch += OnStartTouch;
			m_view.TriggerIdle();
		}

		public override void OnEntityDispose()
		{
			base.OnEntityDispose();

			if (m_view != null)
			{
				m_view.DamageOnTouch.OnStartTouch -= OnStartTouch;
			}
		}

		protected override void OnRevive()
		{
			base.OnRevive();
			m_view.TriggerIdle();
		}

		private void OnStartTouch()
		{
			m_view.TriggerAttack();
		}
	}
}
