// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): a platform that follows a path once its movement is authorized.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// A PathMovement that only moves while authorized. It starts authorized unless
    /// OnlyMovesOncePlayerHasCollided is set; AuthorizeMovement, ForbidMovement and
    /// ToggleMovementAuthorization switch it.
    /// </summary>
    public class MovingPlatform : PathMovement
    {
        /// whether the platform waits for the player before moving
        public bool OnlyMovesOncePlayerHasCollided = false;
        /// whether the platform goes back to its start when the player respawns
        public bool ResetPositionWhenPlayerRespawns = false;

        private void Awake()
        {
            _canMove = false;
        }

        public override void Initialization()
        {
            base.Initialization();
            if (!OnlyMovesOncePlayerHasCollided)
            {
                _canMove = true;
            }
        }

        public virtual void AuthorizeMovement()
        {
            _canMove = true;
        }

        public virtual void ForbidMovement()
        {
            _canMove = false;
        }

        public virtual void ToggleMovementAuthorization()
        {
            _canMove = !_canMove;
        }
    }
}
