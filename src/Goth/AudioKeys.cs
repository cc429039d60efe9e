/*
 * Groups the string keys for audio into banks, channels, music, sound effects and UI sounds, each
 * a nested static class of const strings. Nothing here loads or plays audio; the members only hold
 * names. Because they are consts, their text is copied into calling code at compile time, so a
 * changed value reaches other assemblies only after they are rebuilt. Values are PascalCase and
 * mostly the constant's name without its k_ prefix, with the first letter capitalized.
 */
namespace Goth
{
    public static class AudioKeys
    {
        /// <summary>
        /// Fifteen bank keys. Four of them, Hank, Mavis, Pedro and Wendy, match the prefixes of
        /// character sound keys in Sfx such as "HankRun" and "MavisJump".
        /// </summary>
        public static class AudioBanks
        {
            public const string k_basement = "Basement";
            public const string k_dialog = "Dialog";
            public const string k_enemy = "Enemy";
            public const string k_genericCharacter = "GenericCharacter";
            public const string k_genericUI = "GenericUI";
            public const string k_hank = "Hank";
            public const string k_hotelDecoration = "HotelDecoration";
            public const string k_kitchen = "Kitchen";
            public const string k_level = "Level";
            public const string k_levelSelect = "LevelSelect";
            public const string k_lobby = "Lobby";
            public const string k_mavis = "Mavis";
            public const string k_pedro = "Pedro";
            public const string k_rooftops = "Rooftops";
            public const string k_wendy = "Wendy";
        }

        /// <summary>
        /// Three channels. k_uI holds "UI", fully uppercase, which is the same text as the name of
        /// the nested UI class below.
        /// </summary>
        public static class Channels
        {
            public const string k_music = "Music";
            public const string k_uI = "UI";
            public const string k_sfx = "Sfx";
        }

        /// <summary>
        /// Music keys end in "Music", except k_levelStartJingle, which ends in "Jingle".
        /// </summary>
        public static class Music
        {
            public const string k_gameplayMusic = "GameplayMusic";
            public const string k_hotelLobbyMusic = "HotelLobbyMusic";
            public const string k_deathCeremonyMusic = "DeathCeremonyMusic";
            public const string k_reviveScreenMusic = "ReviveScreenMusic";
            public const string k_winCeremonyMusic = "WinCeremonyMusic";
            public const string k_levelStartJingle = "LevelStartJingle";
            public const string k_sagaMapMusic = "SagaMapMusic";
        }

        /// <summary>
        /// Enemy keys give the enemy kind first and the action last, such as "ChaserEnemyAttack".
        /// Walking and destroyed keys exist both with and without a kind, for example
        /// "EnemyWalking" and "WalkingEnemyWalking", and each is a distinct key.
        /// </summary>
        public static class Sfx
        {
            public const string k_enemyDestroyed = "EnemyDestroyed";
            public const string k_enemyWalking = "EnemyWalking";
            public const string k_walkingEnemyWalking = "WalkingEnemyWalking";
            public const string k_walkingEnemyDestroyed = "WalkingEnemyDestroyed";
            public const string k_flyingEnemyAttack = "FlyingEnemyAttack";
            public const string k_flyingEnemyDestroyed = "FlyingEnemyDestroyed";
            public const string k_patrollingEnemyAttack = "PatrollingEnemyAttack";
            public const string k_patrollingEnemyDestroyed = "PatrollingEnemyDestroyed";
            public const string k_patrollingEnemyWalking = "PatrollingEnemyWalking";
            public const string k_rusherEnemyWalking = "RusherEnemyWalking";
            public const string k_rusherEnemyDestroyed = "RusherEnemyDestroyed";
            public const string k_chaserEnemyActivate = "ChaserEnemyActivate";
            public const string k_chaserEnemyRun = "ChaserEnemyRun";
            public const string k_chaserEnemyAttack = "ChaserEnemyAttack";
            public const string k_chaserEnemyDestroyed = "ChaserEnemyDestroyed";
            public const string k_crusherLanding = "CrusherLanding";
            public const string k_crusherMoving = "CrusherMoving";
            public const string k_shooterEnemyEnterBox = "ShooterEnemyEnterBox";
            public const string k_shooterEnemyExitBox = "ShooterEnemyExitBox";
            public const string k_shooterEnemyAttack = "ShooterEnemyAttack";
            public const string k_shooterEnemyProjectileDestroyed = "ShooterEnemyProjectileDestroyed";
            public const string k_shooterEnemyDestroyed = "ShooterEnemyDestroyed";
            public const string k_staticSpikedEnemyAttack = "StaticSpikedEnemyAttack";
            public const string k_staticSpikedEnemyDestroyed = "StaticSpikedEnemyDestroyed";
            public const string k_staticEnemyWalking = "StaticEnemyWalking";
            public const string k_staticEnemyDestroyed = "StaticEnemyDestroyed";
            public const string k_jump = "Jump";
            public const string k_jumpLand = "JumpLand";
            public const string k_phlegmBallImpact = "PhlegmBallImpact";
            public const string k_characterHurt = "CharacterHurt";
            public const string k_characterIce = "CharacterIce";
            public const string k_characterDestroyed = "CharacterDestroyed";
            public const string k_slimeSplash = "SlimeSplash";
            public const string k_refillStamina = "RefillStamina";
            public const string k_gemsToCoins = "GemsToCoins";
            public const string k_lootBoxKey = "LootBoxKey";
            public const string k_switchClick = "SwitchClick";
            public const string k_lootBoxItemAward = "LootBoxItemAward";
            public const string k_hankRun = "HankRun";
            public const string k_hankHandThrow = "HankHandThrow";
            /// <summary>
            /// Keys ending in "Loop", such as this one, k_activeShieldLoop and k_magnetActiveLoop,
            /// are separate keys from the names without "Loop" beside them.
            /// </summary>
            public const string k_hankHandThrowLoop = "HankHandThrowLoop";
            public const string k_hankHandCollect = "HankHandCollect";
            public const string k_coinCollect = "CoinCollect";
            public const string k_heartCollect = "HeartCollect";
            public const string k_shieldCollect = "ShieldCollect";
            public const string k_magnetCollect = "MagnetCollect";
            public const string k_phlegmCollect = "PhlegmCollect";
            public const string k_specialCollect = "SpecialCollect";
            public const string k_shieldDeactivate = "ShieldDeactivate";
            public const string k_activeShieldLoop = "ActiveShieldLoop";
            public const string k_powerUpActivate = "PowerUpActivate";
            public const string k_magnetActiveLoop = "MagnetActiveLoop";
            public const string k_smokePuffSfx = "SmokePuffSfx";
            public const string k_springBounce = "SpringBounce";
            public const string k_pushVentOn = "PushVentOn";
            public const string k_flameVentOn = "FlameVentOn";
            public const string k_reviveRewind = "ReviveRewind";
            public const string k_checkpointReached = "CheckpointReached";
            public const string k_flagReached = "FlagReached";
            public const string k_ceremonyPanelLand = "CeremonyPanelLand";
            public const string k_ceremonyStarsLand = "CeremonyStarsLand";
            public const string k_ceremonyHighScoreBadgeLand = "CeremonyHighScoreBadgeLand";
            public const string k_ceremonyScoreIconLand = "CeremonyScoreIconLand";
            public const string k_ceremonyTimeLand = "CeremonyTimeLand";
            public const string k_ceremonyHeadsIconLand = "CeremonyHeadsIconLand";
            public const string k_ceremonyWolfpupIconLand = "CeremonyWolfpupIconLand";
            public const string k_ceremonyScoreTally = "CeremonyScoreTally";
            public const string k_highScoreReached = "HighScoreReached";
            /// <summary>
            /// These keys put the number straight after "Star" ("CeremonyStar1"), while
            /// k_levelCompleteStar1 to 3 use an underscore ("LevelCompleteStar_1"). A key built by
            /// appending a star number to a prefix must use the spelling of its own group.
            /// </summary>
            public const string k_ceremonyStar1 = "CeremonyStar1";
            public const string k_ceremonyStar2 = "CeremonyStar2";
            public const string k_ceremonyStar3 = "CeremonyStar3";
            public const string k_ceremonyConfetti = "CeremonyConfetti";
            public const string k_objectiveComplete = "ObjectiveComplete";
            public const string k_crumblingPlatformBreak = "CrumblingPlatformBreak";
            public const string k_fadingPlatformBreak = "FadingPlatformBreak";
            public const string k_bonusSwitchBreak = "BonusSwitchBreak";
            public const string k_mysteryBoxHit = "MysteryBoxHit";
            public const string k_wolfPupHowl = "WolfPupHowl";
            public const string k_mavisRun = "MavisRun";
            public const string k_wendyRun = "WendyRun";
            public const string k_perdoRun = "PerdoRun";
            public const string k_elevatorDing = "ElevatorDing";
            public const string k_elevatorDoorOpen = "ElevatorDoorOpen";
            public const string k_energyBurst = "EnergyBurst";
            public const string k_doorLockBreak = "DoorLockBreak";
            public const string k_levelCompleteStar1 = "LevelCompleteStar_1";
            public const string k_levelCompleteStar2 = "LevelCompleteStar_2";
            public const string k_levelCompleteStar3 = "LevelCompleteStar_3";
            public const string k_mavisJump = "MavisJump";
            public const string k_mavisPhlegmBall = "MavisPhlegmBall";
            public const string k_pedroAttack = "PedroAttack";
            public const string k_pedroRun = "PedroRun";
            public const string k_burpAttackLinger = "BurpAttackLinger";
            public const string k_wendyJump = "WendyJump";
            public const string k_wendyJumpLand = "WendyJumpLand";
        }

        /// <summary>
        /// UI sound keys. k_zoomIn and k_zoomOut hold "ZoomIn" and "ZoomOut", which differ only in
        /// case from the analytics UI names "zoomIn" and "zoomOut".
        /// </summary>
        public static class UI
        {
            public const string k_dialogContinueText = "DialogContinueText";
            public const string k_dialogConcludes = "DialogConcludes";
            /// <summary>
            /// These two are the only values in the UI group with an underscore, which splits
            /// "ButtonSelect" from "Negative" and "Positive".
            /// </summary>
            public const string k_buttonSelectNegative = "ButtonSelect_Negative";
            public const string k_buttonSelectPositive = "ButtonSelect_Positive";
            public const string k_premiumCurrency = "PremiumCurrency";
            public const string k_grindCurrency = "GrindCurrency";
            public const string k_transition = "Transition";
            public const string k_uIPanelOpen = "UIPanelOpen";
            public const string k_uIPanelClose = "UIPanelClose";
            public const string k_scoreTally = "ScoreTally";
            public const string k_zoomIn = "ZoomIn";
            public const string k_zoomOut = "ZoomOut";
            public const string k_hotelUnlockFloor = "HotelUnlockFloor";
            public const string k_hotelFireworks = "HotelFireworks";
            public const string k_buildersHammer = "BuildersHammer";
            public const string k_buildersPaint = "BuildersPaint";
        }
    }
}
