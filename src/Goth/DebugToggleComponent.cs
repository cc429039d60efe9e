/*
 * Shows or hides a list of GameObjects together, falling back to its own GameObject when the list
 * is empty; DebugMenuUIController flips every active instance of Checkpoint type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class DebugToggleComponent : MonoBehaviour
    {
        public DebugToggleType m_type = DebugToggleType.Checkpoint;
        [SerializeField]
        private List<GameObject> m_objectsToToggle = new List<GameObject>();

        [SerializeField]
        private bool m_active = true;

        private void Start()
        {
            if(m_objectsToToggle.Count == 0) {
                m_objectsToToggle.Add(gameObject);
            }

            // Start applies the serialized m_active, so that value decides initial visibility.
            // When the component falls back to its own object and m_active is false, it
            // deactivates itself.
            SetObjectsActive(m_active);
        }

        public void ToggleObjects()
        {
            SetObjectsActive(!m_active);
        }

        public void SetObjectsActive(bool active)
        {
            m_active = active;
            foreach(GameObject gameObject in m_objectsToToggle) {
                gameObject.SetActive(m_active);
            }
        }
    }
}
