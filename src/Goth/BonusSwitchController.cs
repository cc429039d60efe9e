/*
 * Makes an enemy act as a switch: when its own character is stomped, it triggers each ITriggerable
 * component gathered from the import data's objects and plays a break sound. Initialise gathers
 * the triggerables after the base setup. Death turns off collision and stomping and freezes the
 * body before the view plays its death.
 */
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace Goth
{
    public sealed class BonusSwitchController : EnemyController, MMEventListener<MMStompEvent> 
    {
        private BonusSwitchEnemyView m_view;

        private EnemySpawnImportData m_importData;
        /// <summary>
        /// Initialise fills this list and OnMMEvent iterates it, so Initialise must run before any
        /// stomp event arrives.
        /// </summary>
        private List<ITriggerable> m_triggerables;

        public BonusSwitchController(
            LocalDirector localDirector,
            LevelController levelController,
            EnemyView view,
            EnemyModel model,
            Character character,
            EnemyData data,
            EnemySpawnImportData importData) : base (localDirector, levelController, view, model, character, data, importData)
        {
            m_view = (BonusSwitchEnemyView)view;
            m_importData = importData;
        }

        public override void OnMMEvent(MMStompEvent stompEvent)
        {
            if (stompEvent.AffectedCharacter == m_character)
            {
                foreach(var triggerable in m_triggerables)
                {
                    triggerable.OnTriggered();
                }

                m_audioService.Play2DSound("BonusSwitchBreak");
            }
        }

        public override void Initialise()
        {
            base.Initialise();

            m_triggerables = new List<ITriggerable>();
            foreach (var obj in m_importData.m_triggerableObjects)
            {
                var triggerables = obj.GetComponents<ITriggerable>();
                // An object with no triggerables is logged but not skipped; adding its empty array
                // adds nothing, and the remaining objects still register.
                if (triggerables.Length == 0)
                {
                    Debug.LogErrorFormat("Failed to find any triggerables on object: {0}", obj.name);
                }

                m_triggerables.AddRange(triggerables);
            }
        }

        /// <summary>
        /// Overrides the base death without calling it, so this switch gets no fade sequence, death
        /// particle or slime handling; zero gravity and zero force keep it hanging where it was
        /// hit.
        /// </summary>
        protected override void OnDeath(Health.CauseOfDeath causeOfDeath)
        {
            m_collider.enabled = false;
            m_view.m_stompable.enabled = false;

            m_corgiController.DefaultParameters.Gravity = 0.0f;
            m_corgiController.SetForce(Vector2.zero);

            m_view.TriggerDeath();
        }

        protected override void StartEventListening()
        {
            base.StartEventListening();
            this.MMEventStartListening<MMStompEvent>();
        }

        protected override void StopEventListening()
        {
            base.StopEventListening();
            this.MMEventStopListening<MMStompEvent>();
        }
    }
}
