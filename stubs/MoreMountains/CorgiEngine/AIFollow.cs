// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the following AI (walks toward the player it can see).
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// While enabled, looks for the player character each frame: CanSeePlayer is true when one is
    /// within ViewDistance, and the agent then walks toward it (stopping within StopDistance).
    /// </summary>
    public class AIFollow : MonoBehaviour
    {
        /// how far the agent sees the player
        public float ViewDistance = 10f;
        /// how close the agent gets before stopping
        public float StopDistance = 0.5f;

        public bool CanSeePlayer { get; protected set; }

        protected Character _target;
        protected CharacterHorizontalMovement _characterHorizontalMovement;

        protected virtual void Start()
        {
            _characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
        }

        protected virtual void Update()
        {
            if (_target == null || !_target.IsPlayer)
            {
                _target = FindPlayer();
            }

            CanSeePlayer = false;
            float move = 0f;
            if (_target != null && _target.gameObject.activeInHierarchy)
            {
                Vector3 offset = _target.transform.position - transform.position;
                if (offset.magnitude <= ViewDistance)
                {
                    CanSeePlayer = true;
                    if (Mathf.Abs(offset.x) > StopDistance)
                    {
                        move = Mathf.Sign(offset.x);
                    }
                }
            }

            if (_characterHorizontalMovement != null)
            {
                _characterHorizontalMovement.SetHorizontalMove(move);
            }
        }

        protected virtual void OnDisable()
        {
            CanSeePlayer = false;
            if (_characterHorizontalMovement != null)
            {
                _characterHorizontalMovement.SetHorizontalMove(0f);
            }
        }

        protected Character FindPlayer()
        {
            foreach (Character character in FindObjectsOfType<Character>())
            {
                if (character != null && character.IsPlayer && character.gameObject != gameObject)
                {
                    return character;
                }
            }
            return null;
        }
    }
}
