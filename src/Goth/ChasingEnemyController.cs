/*
 * Runs a chasing enemy through a three-state machine. In Idle a decoy stands in and the body's
 * collider, follow, stomp and damage components are off. An alert from the view moves it to
 * Waking, which swaps the decoy for the body and waits k_awakeDelay seconds, and then to Chasing,
 * which turns those components on. Losing sight of the player for longer than the data's reset
 * delay, or reviving, sends it back to Idle. EntityUpdate drives the machine each update, and
 * death fades the skeleton out.
 */
namespace Goth
{
	using CoreFramework;
	using DG.Tweening;
	using DG.Tweening.Core;
	using DG.Tweening.Plugins.Options;
	using MoreMountains.CorgiEngine;
	using UnityEngine;

	public sealed class ChasingEnemyController : EnemyController
	{
		private sealed class ChaserFSMDescriptor : FSMDescriptor
		{
			public enum Action
			{
				Wake,
				Chase,
				Reset
			}

			public enum State
			{
				Idle,
				Waking,
				Chasing
			}

			/// <summary>
			/// The transitions listed take Wake from Idle, Chase from Waking, and Reset from Waking
			/// or Chasing back to Idle.
			/// </summary>
			public ChaserFSMDescriptor()
			{
				AddTransitionInfo(Action.Wake, State.Idle, State.Waking);
				AddTransitionInfo(Action.Chase, State.Waking, State.Chasing);
				AddTransitionInfo(Action.Reset, State.Waking, State.Idle);
				AddTransitionInfo(Action.Reset, State.Chasing, State.Idle);
			}
		}

		private const float k_awakeDelay = 1f;

		private FSM<ChaserFSMDescriptor> m_fsm;
		private ChasingEnemyView m_view;
		private EnemyData m_data;
		private GameObject m_decoyObject;
		private bool m_playerInSight;
		private float m_timePlayerDisappeared;
		private float m_timeStartedWaking;

		public ChasingEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData)
							          : base(localDirector, levelController, view, model, character, data, importData)
		{
			m_data = data;
			m_view = (ChasingEnemyView)view;
			m_view.OnAlerted += OnAlerted;

			// Spawn decoy.
			m_decoyObject = Object.Instantiate(m_view.PrefabDecoyChaser, importData.transform);

			// Facing right mirrors the decoy on its X axis so that it matches the body's initial
			// facing.
			if(importData.m_direction == Direction.Right)
			{
				m_character.InitialFacingDirection = Character.FacingDirections.Right;
				m_decoyObject.transform.localScale = new Vector3(-1f, 1f, 1f);
			}

			// Start FSM.
			m_fsm = new FSM<ChaserFSMDescriptor>();
			m_fsm.AddStateBinding(ChaserFSMDescriptor.State.Idle, StartIdleState, null, null);
			m_fsm.AddStateBinding(ChaserFSMDescriptor.State.Waking, StartWakingState, UpdateWakingState, null);
			m_fsm.AddStateBinding(ChaserFSMDescriptor.State.Chasing, StartChasingState, UpdateChasingState, null);
			m_fsm.Start(ChaserFSMDescriptor.State.Idle);
		}

		public override void EntityUpdate()
		{
			base.EntityUpdate();
			m_fsm.UpdateFSM();
		}

		public override void OnEntityDispose()
		{
			base.OnEntityDispose();

			if (m_fsm != null)
			{
				m_fsm.Stop();
			}
		}

		protected override void ConstructDeathSequence()
		{
			TweenUtils.Stop(m_deathSequence);
			m_deathSequence = DOTween.Sequence();

			float fadeAlpha = 1f;
			// The tween reads and writes the local fadeAlpha, taking it from 1 to 0 over
			// k_fadeDuration and pushing each value into the skeleton's alpha.
			TweenerCore<float, float, FloatOptions> fade = DOTween.To(
			() => fadeAlpha,
			(float alpha) =>
			{
				m_view.SetSkeletonAlpha(alpha);
				fadeAlpha = alpha;
			},
			0f, k_fadeDuration);

			fade.OnComplete(OnDeathFadeComplete);
			fade.SetDelay(k_deathSequenceDelay);
			fade.OnStart(() =>
			{
				// Passing true keeps the particle's world position when it is unparented, so it
				// plays where the enemy was.
				m_view.DeathParticle.transform.SetParent(null, true);
				m_view.DeathParticle.Play();
			});
			m_deathSequence.Append(fade);
		}

		protected override void OnRevive()
		{
			base.OnRevive();

			// No Reset transition is listed from Idle, so the inactive animation and reset run
			// only when the chaser had woken; the Idle start handler then turns its components off
			// again.
			if (m_fsm.IsInState(ChaserFSMDescriptor.State.Idle) == false)
			{
				m_view.TriggerInactive();
				m_fsm.ExecuteAction(ChaserFSMDescriptor.Action.Reset);
			}
		}

		protected override void OnDeath(Health.CauseOfDeath causeOfDeath)
		{
			// Stomp and damage are turned off before the base death handling, so the dead chaser
			// neither deals damage nor responds to stomps.
			m_view.StompableComponent.enabled = false;
			m_view.DamageComponent.enabled = false;
			base.OnDeath(causeOfDeath);
		}

		private void StartIdleState()
		{
			m_collider.enabled = false;
			m_view.FollowComponent.enabled = false;
			m_view.StompableComponent.enabled = false;
			m_view.DamageComponent.enabled = false;
			m_decoyObject.SetActive(true);
		}

		private void OnAlerted()
		{
			// Alerts that arrive while the chaser is already waking or chasing are ignored.
			if (m_fsm.IsInState(ChaserFSMDescriptor.State.Idle) == true)
			{
				m_fsm.ExecuteAction(ChaserFSMDescriptor.Action.Wake);
			}
		}

		private void StartWakingState()
		{
			m_view.gameObject.SetActive(true);
			m_decoyObject.SetActive(false);

			m_view.TriggerAwake();
			m_timeStartedWaking = Time.time;
		}

		/// <summary>
		/// With k_awakeDelay at 1, waking at time 5 starts the chase on the first update after time
		/// 6.
		/// </summary>
		private void UpdateWakingState()
		{
			// Wait for a bit before chasing.
			if (Time.time - m_timeStartedWaking > k_awakeDelay)
			{
				m_fsm.ExecuteAction(ChaserFSMDescriptor.Action.Chase);
			}
		}

		private void StartChasingState()
		{
			m_collider.enabled = true;
			m_view.FollowComponent.enabled = true;
			m_view.StompableComponent.enabled = true;
			m_view.DamageComponent.enabled = true;
			// Starting as in sight means the first chasing update records a disappearance time
			// only if the player is not visible then.
			m_playerInSight = true;
		}

		private void UpdateChasingState()
		{
			// Reset back to idle in case player goes out of sight.
			if (m_healthComponent.CurrentHealth > 0)
			{
				if (m_playerInSight == true)
				{
					// The disappearance time is stamped only on the update where sight changes
					// from seen to unseen.
					if (m_view.FollowComponent.CanSeePlayer == false)
					{
						m_timePlayerDisappeared = Time.time;
					}
				}
				else
				{
					// With m_resetDelay at 2 and the player lost at time 10, the reset happens on
					// the first update after time 12. If the player is seen again before then, the
					// next loss of sight stamps a new time.
					if (Time.time - m_timePlayerDisappeared > m_data.m_resetDelay)
					{
						m_view.TriggerInactive();
						m_fsm.ExecuteAction(ChaserFSMDescriptor.Action.Reset);
					}
				}

				m_playerInSight = m_view.FollowComponent.CanSeePlayer;
			}
		}
	}
}
