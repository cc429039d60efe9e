// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): input button states and the button object.
using UnityEngine;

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
        /// A virtual button. Its owner calls TriggerButtonDown/Up when it is pressed or released
        /// and UpdateState once a frame, after the edges have been read, to turn ButtonDown into
        /// ButtonPressed and ButtonUp into Off.
        /// </summary>
        public class IMButton
        {
            public MMStateMachine<ButtonStates> State { get; protected set; }
            public string ButtonID;

            public IMButton(string playerID, string buttonID)
            {
                ButtonID = playerID + "_" + buttonID;
                State = new MMStateMachine<ButtonStates>(null, false);
                State.ChangeState(ButtonStates.Off);
            }

            public virtual void TriggerButtonDown()
            {
                State.ChangeState(ButtonStates.ButtonDown);
            }

            public virtual void TriggerButtonPressed()
            {
                State.ChangeState(ButtonStates.ButtonPressed);
            }

            public virtual void TriggerButtonUp()
            {
                State.ChangeState(ButtonStates.ButtonUp);
            }

            /// <summary>
            /// Ends the one-frame edges: ButtonDown becomes ButtonPressed, ButtonUp becomes Off.
            /// </summary>
            public virtual void UpdateState()
            {
                if (State.CurrentState == ButtonStates.ButtonDown)
                {
                    State.ChangeState(ButtonStates.ButtonPressed);
                }
                else if (State.CurrentState == ButtonStates.ButtonUp)
                {
                    State.ChangeState(ButtonStates.Off);
                }
            }
        }
    }
}
