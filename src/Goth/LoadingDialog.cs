/*
 * Loading indicator that spins an icon for as long as it is shown. Presenting starts the rotation
 * coroutine and keeps its handle so Dismissing can stop it. It derives from DialogView directly,
 * so it has none of GothDialogView's animations or back-button handling.
 */
using System.Collections;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    /// <summary>
    /// View for the GothDialog_LoadingDialog.
    /// </summary>
    public sealed class LoadingDialog : DialogView
    {
        [SerializeField] private Transform m_loadingTransform = default(Transform);
        [SerializeField, Range(0.0f, 1.0f)] private float m_rotationSpeed = 0.5f;

        private Coroutine m_rotateRoutine = null;

        private void Awake()
        {
        }

        protected override IEnumerator Presenting()
        {
            m_rotateRoutine = StartCoroutine(RotateIcon());
            yield return null;
        }

        protected override IEnumerator Dismissing()
        {
            // The null check covers a dismissal with no rotation running.
            if (m_rotateRoutine != null)
            {
                StopCoroutine(m_rotateRoutine);
                m_rotateRoutine = null;
            }
            yield return null;
        }

        private IEnumerator RotateIcon()
        {
            while (true) // LoadingDialog only closed from externally
            {
                // The angle scales with frame time: at the default speed of 0.5 the icon turns 180
                // degrees per second about the z axis, one full turn every two seconds.
                m_loadingTransform.Rotate(Vector3.forward, Time.deltaTime * 360f * m_rotationSpeed);
                yield return null;
            }
        }
    }
}
