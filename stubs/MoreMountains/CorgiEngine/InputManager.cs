// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the input manager (control scheme, mobile/desktop mode, jump and shoot buttons).
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// The player's input. It holds the control scheme and whether touch controls are in use
    /// (ControlsModeDetection decides, from AutoMobileDetection and ForcedMode), and the jump and
    /// shoot buttons, which no on-screen control presses here.
    /// </summary>
    public class InputManager : Singleton<InputManager>
    {
        /// a mode that overrides detection
        public enum InputForcedMode
        {
            None,
            Mobile,
            Desktop
        }

        /// the on-screen movement control
        public enum MovementControls
        {
            Joystick,
            Arrows
        }

        /// whether the platform decides the mode (this game runs on mobile, so detection says mobile)
        public bool AutoMobileDetection = true;
        public InputForcedMode ForcedMode = InputForcedMode.None;
        public MovementControls MovementControl = MovementControls.Arrows;
        /// whether touch controls are in use
        public bool IsMobile = false;

        public MMInput.IMButton JumpButton { get; protected set; }
        public MMInput.IMButton ShootButton { get; protected set; }
        /// the shoot axis (a trigger on a pad), read as a button
        public MMInput.ButtonStates ShootAxis { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
            InitializeButtons();
        }

        /// <summary>
        /// Creates the buttons if needed and detects the controls mode.
        /// </summary>
        public virtual void Initialise()
        {
            InitializeButtons();
            ControlsModeDetection();
        }

        /// <summary>
        /// Sets IsMobile from AutoMobileDetection, then ForcedMode.
        /// </summary>
        protected virtual void ControlsModeDetection()
        {
            IsMobile = AutoMobileDetection;
            if (ForcedMode == InputForcedMode.Mobile)
            {
                IsMobile = true;
            }
            if (ForcedMode == InputForcedMode.Desktop)
            {
                IsMobile = false;
            }
        }

        public virtual void SetControlScheme(MovementControls movementControls)
        {
            MovementControl = movementControls;
            ControlsModeDetection();
        }

        public virtual void SetControlScheme(MovementControls movementControls, InputForcedMode forcedMode)
        {
            MovementControl = movementControls;
            ForcedMode = forcedMode;
            ControlsModeDetection();
        }

        protected void InitializeButtons()
        {
            if (JumpButton == null)
            {
                JumpButton = new MMInput.IMButton();
            }
            if (ShootButton == null)
            {
                ShootButton = new MMInput.IMButton();
            }
        }
    }
}
