/*
 * Keeps the level-select character entity in step with its view. On each EntityUpdate it asks
 * LevelSelectView for the current idle x and, when that changes, tells LevelSelectCharacterView to
 * walk there. It also places the character at the start, moves it into and out of the elevator,
 * and plays 3D sounds named by Spine animation events. Initialise must run before the other
 * methods, since they use the view it stores and the event subscription it adds.
 */
using CoreFramework;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Goth
{
    public sealed class LevelSelectCharacterController : Entity
    {
        /// <summary>
        /// Vertical offset applied once to the level origin in Initialise; the result is kept as
        /// DefaultPosition.
        /// </summary>
        const float k_characterYOffset = -0.125f;

        LevelSelectCharacterView m_characterView;

        LevelSelectView m_levelSelectView;
        LevelSelectUIController m_levelSelectUIController;
        GothAudioService m_audioService;

        bool m_active;
        /// <summary>
        /// Last idle x sent to the view. Comparing against it stops EntityUpdate from restarting
        /// the walk tween every frame.
        /// </summary>
        float m_targetPosition;

        Vector3 m_defaultPosition;

        public LevelSelectCharacterView View
        {
            get { return m_characterView; }
        }

        public Vector3 DefaultPosition
        {
            get { return m_defaultPosition; }
        }

        public LevelSelectCharacterController(LocalDirector localDirector, LevelSelectView levelSelectView,
            LevelSelectUIController levelSelectUIController, PlayerType playerType) : base(localDirector)
        {
            m_levelSelectView = levelSelectView;
            m_levelSelectUIController = levelSelectUIController;

            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            // Loads the audio bank named after the player type; OnSpineEvent plays clips by name.
            m_audioService.LoadAudioBank(playerType.ToString());
        }

        public void Initialise(LevelSelectCharacterView characterView, Vector3 levelOrigin)
        {
            m_characterView = characterView;
            m_characterView.OnSpineEvent += OnSpineEvent;

            var startPos = levelOrigin;
            startPos.y += k_characterYOffset;
            m_characterView.transform.localPosition = startPos;

            m_defaultPosition = startPos;
        }

        public void MoveToElevatorRight()
        {
            m_characterView.MoveIntoElevatorAt(145f);
        }
        public void MoveToFirstDoorIndex()
        {
            m_characterView.MoveOutOfElevatorToXPosition(m_levelSelectView.GetCharacterIdlePosition(LevelSelectFactory.k_initialDoorOffset.x));
        }

        public void SetActive(bool state)
        {
            m_active = state;

            m_characterView.gameObject.SetActive(state);

            if (m_active)
            {
                // Activating resets the view and snaps it to the idle x without walking. Storing
                // that x means the next EntityUpdate sees no change and starts no move.
                m_characterView.Reset();

                var localPosition = m_characterView.transform.localPosition;
                m_targetPosition = m_levelSelectView.GetCharacterIdlePosition();
                localPosition.x = m_targetPosition;
                m_characterView.transform.localPosition = localPosition;

                m_characterView.TriggerIdle();
            }
        }

        public void TeleportToClosestIdle()
        {
            var localPosition = m_characterView.transform.localPosition;
            // Same snap as in SetActive, without the view reset or idle trigger, so any animation
            // already running keeps going.
            m_targetPosition = m_levelSelectView.GetCharacterIdlePosition();
            localPosition.x = m_targetPosition;
            m_characterView.transform.localPosition = localPosition;
        }

        public override void EntityUpdate()
        {
            if (m_active)
            {
                var newTargetPosition = m_levelSelectView.GetCharacterIdlePosition();

                if (m_targetPosition != newTargetPosition)
                {
                    m_targetPosition = newTargetPosition;

                    m_characterView.MoveTo(newTargetPosition);
                }
            }
        }

        public override void OnEntityDispose()
        {
            // Unsubscribing keeps the view from calling into a disposed entity; the null check
            // covers an entity that was never initialised.
            if (m_characterView != null)
            {
                m_characterView.OnSpineEvent -= OnSpineEvent;
            }
        }

        void OnSpineEvent(TrackEntry trackEntry, Spine.Event spineEvent)
        {
            // Only events whose integer is 1 and whose string is non-empty play a sound, using the
            // string as the clip name. Z is zeroed so only the character's x and y place the
            // sound.
            if (spineEvent.Data.Int == 1 && !string.IsNullOrEmpty(spineEvent.Data.String))
            {
                var worldPosition = m_characterView.transform.position;
                worldPosition.z = 0f;
                m_audioService.Play3DSound(spineEvent.Data.String, worldPosition);
            }
        }
    }
}
