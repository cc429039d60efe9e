/*
 * Scene component on a level prefab that holds a serialised list of the level's entities, each a
 * GameObject paired with a type string. LevelFactory finds it on the instantiated level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class LevelView : MonoBehaviour
    {
        #region Key Values
        [Serializable]
        public class EntityHolder
        {
            public GameObject m_gameObject;
            public string m_type = string.Empty;
        }
        #endregion

        #region Variables
        // Entities
        public List<EntityHolder> m_entityHolders = new List<EntityHolder>();
        #endregion
    }
}
