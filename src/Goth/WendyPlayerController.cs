/*
 * Wendy's controller behaves like the base player controller, except that it turns off the pooled
 * double-jump particle, leaving those effects to the view.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class WendyPlayerController : PlayerController
    {
        #region Public Methods

        public WendyPlayerController(LocalDirector localDirector, WendyPlayerView view, Character character, PlayerCharacterData data)
            : base(localDirector, view, character, data)
        {
            m_useDefaultDoubleJumpFX = false;
        }

        #endregion
    }
}
