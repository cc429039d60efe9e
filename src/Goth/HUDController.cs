namespace Goth
{
    using MoreMountains.CorgiEngine;
    using MoreMountains.Tools;
    using UnityEngine;

    /// <summary>
    /// The on-screen touch controls: the movement control (arrows or a floating joystick, as the
    /// input manager's control scheme says), the jump button and, for a character that can
    /// shoot, the shoot button. The input manager shows and hides them with its control mode.
    /// </summary>
    public sealed class HUDController : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_objectControls;
        [SerializeField]
        private GameObject m_objectArrows;
        [SerializeField]
        private GameObject m_objectJoystick;
        [SerializeField]
        private GameObject m_objectShootButton;

        private Character m_character;

        //-------------------------------------------------------------------
        // Initialise
        //-------------------------------------------------------------------
        /// <summary>
        /// Binds the controls to the player's character; the shoot button is offered only when the
        /// character has a weapon it is allowed to use.
        /// </summary>
        public void Initialise(Character character)
        {
            m_character = character;
            RefreshControls();
        }

        //-------------------------------------------------------------------
        // SetVisibility
        //-------------------------------------------------------------------
        /// <summary>
        /// Shows or hides all the controls. It can run before Initialise, because the input
        /// manager detects its control mode as soon as it starts.
        /// </summary>
        public void SetVisibility(bool state)
        {
            m_objectControls.SetActive(state);

            if (state)
            {
                RefreshControls();
            }
        }

        //-------------------------------------------------------------------
        // RefreshControls
        //-------------------------------------------------------------------
        private void RefreshControls()
        {
            // The control scheme is read on every show, so a change made in the settings applies
            // the next time the controls appear (the input manager shows them again on a change).
            InputManager inputManager = Singleton<InputManager>.Instance;
            if (inputManager != null)
            {
                bool useJoystick = inputManager.MovementControl == InputManager.MovementControls.Joystick;
                m_objectJoystick.SetActive(useJoystick);
                m_objectArrows.SetActive(!useJoystick);
            }

            if (m_character != null)
            {
                GothHandleWeapon weapon = m_character.GetComponent<GothHandleWeapon>();
                m_objectShootButton.SetActive(weapon != null && weapon.AbilityPermitted);
            }
        }
    }
}
