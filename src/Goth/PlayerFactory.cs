/*
 * Builds a ready player for a PlayerType. It loads the character data, caps PhlegmBall in the
 * LevelAccount at the character's max ammo, instantiates the prefab and copies gravity, air
 * acceleration, speed, jump, wall-jump and wall-cling tuning into the engine components. When an
 * attachment name is set, it also creates a weapon attachment and initialises the weapon. It then
 * picks a controller class by type and initialises the controller before the view. The loaders are
 * fetched in OnCompleteInitialisation, so CreatePlayer works only after that has run.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class PlayerFactory : Factory
    {
        private const string k_weaponAttachmentName = "WeaponAttachment";

        #region Private Properties & Variables

        private CharacterDataLoader m_characterLoader = null;
        private WeaponDataLoader m_weaponLoader = null;

        #endregion

        #region Factory Overrides

        protected override void OnCompleteInitialisation()
        {
            // The as casts give null if the registered loader is of a different type.
            m_characterLoader = GlobalDirector.Service<MetadataService>().GetLoader<PlayerCharacterData>() as CharacterDataLoader;
            m_weaponLoader = GlobalDirector.Service<MetadataService>().GetLoader<WeaponData>() as WeaponDataLoader;
        }

        #endregion

        #region Public Methods

        public PlayerController CreatePlayer(LocalDirector localDirector, PlayerType playerType)
        {
            // Create metadata.
            PlayerCharacterData characterData = m_characterLoader.GetItem(playerType.ToString());
            BankAccount levelAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");
            // Limits how many PhlegmBall units the level account can hold, using the character's
            // max ammo, which is 1 by default.
            levelAccount.SetCurrencyMaximum("PhlegmBall", characterData.m_maxAmmo);

            // Create Corgi character and view.
            GameObject gameObject = ResourceUtils.LoadAndInstantiateGameObject(characterData.m_prefabPath);
            LevelPlayerView playerView = gameObject.GetComponentOrAssert<LevelPlayerView>();
            Character playerCharacter = gameObject.GetComponentOrAssert<Character>();
            // The character is initialised before its components are looked up and tuned.
            playerCharacter.Initialise();

            // Set corgi engine parameters.
            CorgiController playerController = playerCharacter.GetComponentOrAssert<CorgiController>();
            playerController.DefaultParameters.Gravity = characterData.m_gravity;
            playerController.DefaultParameters.SpeedAccelerationInAir = characterData.m_airAcceleration;

            CharacterHorizontalMovement horizMove = playerCharacter.GetComponentOrAssert<CharacterHorizontalMovement>();
            horizMove.DefaultMovementSpeed = characterData.m_walkSpeed;
            // Called after the new default is assigned, so the reset starts from that speed.
            horizMove.ResetHorizontalSpeed();

            CharacterJump jumpController = playerCharacter.GetComponentOrAssert<CharacterJump>();
            jumpController.JumpHeight = characterData.m_jumpHeight;
            jumpController.DoubleJumpHeight = characterData.m_doubleJumpHeight;
            jumpController.NumberOfJumps = characterData.m_jumps;
            // A true jump-from-fall flag allows jumping from the ground and while falling; false
            // allows ground jumps only.
            jumpController.JumpRestrictions = characterData.m_jumpFromFall ? CharacterJump.JumpBehavior.CanJumpOnGroundAndFromFall :
                CharacterJump.JumpBehavior.CanJumpOnGround;

            CharacterWalljump wallJumpController = playerCharacter.GetComponentOrAssert<CharacterWalljump>();
            wallJumpController.WallJumpForce = characterData.m_wallJump;

            CharacterWallClinging wallClingController = playerCharacter.GetComponentOrAssert<CharacterWallClinging>();
            wallClingController.WallClingingSlowFactor = characterData.m_wallClinging;

            // Set weapon.
            GothHandleWeapon handleWeapon = playerCharacter.GetComponentOrAssert<GothHandleWeapon>();
            // An empty attachment name skips all weapon setup.
            if (handleWeapon != null && characterData.m_weaponAttachmentName != string.Empty)
            {
                // Creates a new WeaponAttachment child at the world position of the named
                // reference child, with identity rotation, and gives it to the weapon handler. The
                // weapon data is then looked up by the character's weapon id.
                GameObject referenceObject = playerCharacter.FindChildByName(characterData.m_weaponAttachmentName);
                GameObject attachmentObject = new GameObject(k_weaponAttachmentName);
                attachmentObject.transform.SetParent(playerCharacter.transform);
                attachmentObject.transform.rotation = Quaternion.identity; // This may be overkill but can't hurt.
                attachmentObject.transform.position = referenceObject.transform.position;
                handleWeapon.WeaponAttachment = attachmentObject.transform;

                WeaponData weaponData = m_weaponLoader.GetItem(characterData.m_weapon);
                handleWeapon.Initialise(localDirector, weaponData);
            }

            // Create character controller.
            PlayerController output = null;
            // Mavis and Wendy get dedicated controllers, built with their views cast to the
            // matching subclasses. Hank and Pedro share the base controller. Any other type only
            // logs an error, and output stays null.
            switch (playerType)
            {
                case PlayerType.Mavis:
                    MavisPlayerView mavisPlayerView = playerView as MavisPlayerView;
                    output = new MavisPlayerController(localDirector, mavisPlayerView, playerCharacter, characterData);
                    break;
                case PlayerType.Hank:
                case PlayerType.Pedro:
                    output = new PlayerController(localDirector, playerView, playerCharacter, characterData);
                    break;
                case PlayerType.Wendy:
                    WendyPlayerView wendyPlayerView = playerView as WendyPlayerView;
                    output = new WendyPlayerController(localDirector, wendyPlayerView, playerCharacter, characterData);
                    break;
                default:
                    Debug.LogErrorFormat("Unhandled player type: {0}", playerType);
                    break;
            }

            // Initialise the entity.
            output.Initialise();
            // The view is initialised after its controller.
            playerView.Initialise();

            return output;
        }

        #endregion
    }
}
