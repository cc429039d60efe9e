/*
 * Raises OnConfirmPressed with this dialog as the sender whenever TriggerConfirmPressed is called,
 * and does nothing if no handler is subscribed.
 */
using UnityEngine;

namespace Goth
{
    public sealed class CannotAffordDialog : GothDialogView
    {
        //public var
        public event CannotAffordDelegate OnConfirmPressed = null;

        //PUBMETHODS
        public void TriggerConfirmPressed()
        {
            OnConfirmPressed?.Invoke(this);
        }

        //DELEGATES
        public delegate void CannotAffordDelegate(CannotAffordDialog dialog);
    }
}
