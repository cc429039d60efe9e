/*
 * Forwards Unity's 2D trigger-enter messages to OnTriggered subscribers and does nothing when
 * there are none.
 */
using System;
using UnityEngine;

namespace Goth
{
    public class ProjectileView : MonoBehaviour
    {
        public event Action<Collider2D> OnTriggered;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            OnTriggered?.Invoke(collision);
        }
    }
}
