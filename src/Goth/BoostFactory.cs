/*
 * Attaches a boost effect to the level's player according to its type. HP adds a health component
 * straight onto the player's view, while Hoover and Seeker instantiate a prefab under the player's
 * attach point and switch on its component. Only the prefab-based boosts return a GameObject; HP
 * and unrecognised types return null, so callers must allow for that.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class BoostFactory : Factory
    {
        #region Constants

        public const string k_attachPoint = "CentrePoint";

        #endregion // Constants

        #region Constants

        private const string k_seekerPrefabPath = "Prefabs/Boosts/Seeker";
        private const string k_hooverPrefabPath = "Prefabs/Boosts/Hoover";

        #endregion // Constants

        #region Public methods
        public GameObject CreateBoost(LocalDirector localDirector, LevelController levelController, BoostType boostType, Camera camera = null)
        {
            GameObject boostObject = null;
            PlayerController playerController = levelController.GetPlayer();

            // Prefabs are parented to the child named CentrePoint when the view has one, otherwise
            // to the view's root object.
            GameObject attachPoint = playerController.m_view.gameObject.FindChildByName(k_attachPoint);
            if (attachPoint == null)
            {
                attachPoint = playerController.m_view.gameObject;
            }

            switch (boostType)
            {
                case BoostType.HP:
                    // The HP boost creates no object: its component goes on the player view and is
                    // handed the player's health component.
                    HealthBoostComponent healthBoostComp = playerController.m_view.gameObject.AddComponent<HealthBoostComponent>();
                    healthBoostComp.Initialise(playerController.m_healthComponent);
                    break;

                case BoostType.Hoover:
                    boostObject = ResourceUtils.LoadAndInstantiateGameObject(k_hooverPrefabPath, attachPoint.transform);
                    FollowingMagnetComponent magnetComp = boostObject.GetComponentOrAssert<FollowingMagnetComponent>();
                    // The magnet tracks the same transform it is parented under and is switched on
                    // at once.
                    magnetComp.SetTarget(attachPoint.transform);
                    magnetComp.SetActive(true);

                    var hooverView = boostObject.GetComponent<HooverBoostView>();
                    // Starts the looping magnet sound, which HooverBoostView stops on level
                    // completion, player death or destruction.
                    hooverView.PlaySfx();
                    break;

                case BoostType.Seeker:
                    boostObject = ResourceUtils.LoadAndInstantiateGameObject(k_seekerPrefabPath, attachPoint.transform);
                    SeekerComponent seeker = boostObject.GetComponentOrAssert<SeekerComponent>();
                    // The seeker gets the player's Corgi character and the camera argument, which
                    // stays null unless the caller passes one.
                    seeker.Initialise(playerController.m_character, camera);
                    seeker.SetActive(true);
                    break;

                default:
                    // Unrecognised types are logged, and the method returns null.
                    Debug.LogErrorFormat("Unable to create boost with id: {0}", boostType);
                    break;
            }

            return boostObject;
        }

        #endregion Public methods
    }
}
