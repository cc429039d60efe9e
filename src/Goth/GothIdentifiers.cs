/*
 * Holds shared string keys and layer indices used across the game: bank accounts and currencies,
 * and collectible, objective, platform, pickable, tag, weapon, ammo and zone names. It also holds
 * lookups from player type to a character-name key and from zone number to zone name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
	public static class GothIdentifiers
	{
		public const string k_cameraTarget = "CameraTarget";

		/// <summary>
		/// Maps each of the four player types to a key string, not to display text; a type missing
		/// here throws on indexer lookup.
		/// </summary>
		public static readonly Dictionary<PlayerType, string> k_characterNames = new Dictionary<PlayerType, string>
		{
			{ PlayerType.Mavis, "CharacterNameMavis" },
			{ PlayerType.Hank, "CharacterNameHank" },
			{ PlayerType.Wendy, "CharacterNameWendy" },
			{ PlayerType.Pedro, "CharacterNamePedro" }
		};

		public const string k_accountPlayer = "DefaultPlayerBank";
		public const string k_accountLevel = "LevelAccount";

		public const string k_currencyGrind = "Grind";
		public const string k_currencyPremium = "Premium";
		/// <summary>
		/// The stamina constant's value is Energy, so code using k_currencyStamina addresses the
		/// Energy currency.
		/// </summary>
		public const string k_currencyStamina = "Energy";

		public const string k_keyLeft = "Left";
		public const string k_keyRight = "Right";
		public const string k_keyMid = "Mid";

		public const string k_iapStarterPack = "IAPPackStarter";
		public const string k_iapHeroesPack = "IAPPackHeroes";

		/// <summary>
		/// Layer indices resolve once, when the class is first used; Unity's NameToLayer returns -1
		/// for a layer name not defined in the project settings.
		/// </summary>
		public static readonly int k_layerEnemy = LayerMask.NameToLayer("Enemies");
		public static readonly int k_layerPlatforms = LayerMask.NameToLayer("Platforms");
		public static readonly int k_layerCollectibles = LayerMask.NameToLayer("Collectibles");
		public static readonly int k_layerLightMoodVolume = LayerMask.NameToLayer("LightMoodVolume");
		public static readonly int k_layerObjectHighlight = LayerMask.NameToLayer("ObjectHighlight");

		public const string k_collectibleInLevel = "ShrunkenHead";
		public const string k_collectibleUnique = "WolfPup";
		/// <summary>
		/// k_collectibleScore and k_objectiveScore share the value Score, so they are equal when
		/// compared as strings.
		/// </summary>
		public const string k_collectibleScore = "Score";
		public const string k_collectibleAmmo = "PhlegmBall";
		public const string k_collectibleLootBoxKey = "LootBoxKey";
		public const string k_collectibleCoinL = "CoinL";

		public const string k_objectiveEndLevel = "EndLevel";
		public const string k_objectiveTime = "Time";
		public const string k_objectiveScore = "Score";
		public const string k_objectiveCollect = "Collect";

		public const string k_platformStateOff = "Off";
		public const string k_keyCrumblingPlatform = "CrumblingPlatform";
		public const string k_keyFloatingPlatform = "FloatingPlatform";
		public const string k_keyFadingPlatform = "Disappearing_Platform";

		public const string k_pickableCurrency = "Currency";
		public const string k_pickableExtraLife = "ExtraLife";
		public const string k_pickableShield = "Shield";
		public const string k_pickableCoinMultiplier = "CoinMultiplier";

		public const string k_tagDeathVolume = "DeathVolume";
		public const string k_tagStomper = "Stomper";
		public const string k_tagCrusher = "Crusher";

		public const string k_weaponMavis = "MavisWeapon";
		public const string k_weaponWendy = "WendyWeapon";
		public const string k_weaponHank = "HankWeapon";
		public const string k_weaponPedro = "PedroWeapon";

		public const string k_ammoMavis = "MavisPhlegmball";
		public const string k_ammoWendy = "WendyPhlegmBall";

		public const string k_zoneCatacombs = "Catacombs";
		public const string k_zoneKitchen = "Kitchen";
		public const string k_zoneLobby = "Lobby";
		public const string k_zoneRooftops = "Rooftops";

		/// <summary>
		/// Zone numbers 0 and 1 both map to Lobby; numbers outside 0 to 4 are absent and throw on
		/// indexer lookup.
		/// </summary>
		public static readonly Dictionary<int, string> k_zoneNames = new Dictionary<int, string> {
			{ 0, k_zoneLobby},
			{ 1, k_zoneLobby},
			{ 2, k_zoneCatacombs},
			{ 3, k_zoneKitchen},
			{ 4, k_zoneRooftops},
		};
	}
}
