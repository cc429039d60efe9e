/*
 * Marks its GameObject to survive scene loads as soon as it awakes.
 */
using UnityEngine;

namespace CoreFramework {
    public sealed class PersistentComponent : MonoBehaviour {
        #region Unity Lifecycle
        void Awake () {
            Object.DontDestroyOnLoad(gameObject);
        }
        #endregion
    }
}
