// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): input button states and the button object.

namespace MoreMountains.Tools
{
    /// <summary>
    /// Input helpers: the states a button goes through and a button that holds its state in a
    /// state machine.
    /// </summary>
    public class MMInput
    {
        /// Off -> ButtonDown (the frame it is pressed) -> ButtonPressed (held) -> ButtonUp (the
        /// frame it is released) -> Off
        public enum ButtonStates
        {
            Off,
            ButtonDown,
            ButtonPressed,
            ButtonUp
        }

        /// <summary>
        /// A virtual button. No on-screen control presses it here, so it stays Off.
        /// </summary>
        public class IMButton
        {
            public MMStateMachine<ButtonStates> State { get; protected set; }

            public IMButton()
            {
                State = new MMStateMachine<ButtonStates>(null, false);
            }
        }
    }
}
