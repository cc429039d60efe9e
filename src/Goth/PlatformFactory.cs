/*
 * Builds platform GameObjects from import components placed in a level. It picks a visual theme
 * from the level contents table, falling back to the Lobby theme. It then instantiates a prefab
 * under the import object's transform according to the reactive type, and attaches the behaviour
 * component, view component and any particle child for that type. Finally it configures and
 * rebuilds the view and initialises the ReactivePlatform component, in that order.
 */
using DG.Tweening;
using UnityEngine;
using CoreFramework;
using UnityEngine.Tilemaps;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace Goth
{
    public sealed class PlatformFactory : CoreFramework.Factory
    {
        public const string k_dustParticlePrefabPath = "Prefabs/VFX/FX_CrumbleParticle";
        public const string k_movingParticlePrefabPath = "Prefabs/VFX/FX_MovingPlatform_Magic";
        public const string k_fadingParticlePrefabPath = "Prefabs/VFX/FX_DisappearingPlatform_Magic";
        public const string k_movingPlatformPrefabPath = "Prefabs/Platforms/MovingPlatform";
        public const string k_reactivePlatformPrefabPath = "Prefabs/Platforms/ReactivePlatform";
        private const string k_defaultPlatformsTheme = "Lobby"; // Using different themes for different levels. If we want, we can set this to Lobby for all levels.

        public GameObject CreateReactivePlatform(LocalDirector localDirector, ReactivePlatformImportData platformData, int levelNumber)
        {
            GameObject resultPlatform = null;
            PlatformView platformView = null;
            var platformsTheme = k_defaultPlatformsTheme;
            // Lookup by level number; when the table has no entry the default theme stays in use.
            var levelData = GlobalDirector.Service<ProgressionService>().LevelContentsTable.GetData(levelNumber);

            if (levelData != null)
            {
                platformsTheme = levelData.m_platformsTheme;
            }

            switch (platformData.m_reactiveType)
            {
                case ReactivePlatformType.Reactive:
                    // A plain reactive platform gets the base behaviour with no particles or
                    // subclass.
                    resultPlatform = ResourceUtils.LoadAndInstantiateGameObject(k_reactivePlatformPrefabPath, platformData.transform);
                    resultPlatform.AddComponent<ReactivePlatform>();
                    platformView = resultPlatform.AddComponent<PlatformView>();
                    break;
                case ReactivePlatformType.Falling:
                    // CreateFallingPlatform has already added a PlatformView, so it is fetched
                    // rather than added again.
                    resultPlatform = CreateFallingPlatform(localDirector, platformData);
                    platformView = resultPlatform.GetComponent<PlatformView>();
                    break;
                case ReactivePlatformType.Crumbling:
                    resultPlatform = CreateCrumblingPlatform(localDirector, platformData);
                    // Crumbling and fading platforms get their view added here, after their
                    // behaviour component; fading uses its own view subclass.
                    platformView = resultPlatform.AddComponent<PlatformView>();
                    break;
                case ReactivePlatformType.Fading:
                    resultPlatform = CreateFadingPlatform(localDirector, platformData);
                    platformView = resultPlatform.AddComponent<FadingPlatformView>();
                    break;
                case ReactivePlatformType.Moving:
                    // The Moving case needs the import component to actually be a
                    // MovingPlatformImportData; otherwise `as` yields null and
                    // CreateMovingPlatform dereferences it.
                    var movingPlatformData = platformData as MovingPlatformImportData;
                    resultPlatform = CreateMovingPlatform(localDirector, movingPlatformData);
                    // The moving-platform prefab is expected to carry its own PlatformView.
                    platformView = resultPlatform.GetComponent<PlatformView>();
                    break;
                // Any other type only logs a warning; no prefab is instantiated for it.
                default:
                    Debug.LogWarning("Unable to create platform of type: " + platformData.m_reactiveType.ToString());
                    break;
            }
            // Places the new platform exactly at the import object's origin, since it was parented
            // to that transform.
            resultPlatform.transform.localPosition = Vector3.zero;
            // Initialise must come before Recreate, because Recreate builds the segments from the
            // size, cap type, theme and reactive type stored here.
            platformView.Initialise(platformData, platformsTheme);
            platformView.Recreate();

            // A hack to ensure the reactive platform.Initialise() is called after PlatfromView.Recreate()...
            var reactivePlatform = resultPlatform.FindComponent<ReactivePlatform>();
            // ReactivePlatform.Initialise caches the SpriteRenderers in its children, so it must
            // run after Recreate has built the segments or SetSpritesVisible would miss them.
            if (reactivePlatform != null)
            {
                reactivePlatform.Initialise(localDirector, platformData);
            }
            return resultPlatform;
        }

        /// <summary>
        /// Loads the moving-platform prefab, adds a magic particle child and hands the prefab's
        /// MovingPlatform and GothMovingPlatform components to GothMovingPlatform.Initialise with
        /// the import data.
        /// </summary>
        private GameObject CreateMovingPlatform(LocalDirector localDirector, MovingPlatformImportData platformData)
        {
            var resultPlatform = ResourceUtils.LoadAndInstantiateGameObject(k_movingPlatformPrefabPath, platformData.transform);
            resultPlatform.transform.localPosition = Vector3.zero;

            // Getting our movement particle system from the resource directory
            var magicParticles = ResourceUtils.LoadAndInstantiateGameObject(k_movingParticlePrefabPath, resultPlatform.transform);
            magicParticles.transform.localPosition = Vector3.zero;
            // Each view segment is one unit wide, so scaling x by the size stretches the effect
            // across the whole platform, for example size 4 gives scale (4, 1, 1).
            magicParticles.transform.localScale = new Vector3(platformData.m_size, 1.0f, 1.0f);

            var movingPlatform = resultPlatform.GetComponent<MovingPlatform>();
            var gothMovingPlatform = resultPlatform.GetComponent<GothMovingPlatform>();
            gothMovingPlatform.Initialise(movingPlatform, platformData);
            return resultPlatform;
        }

        /// <summary>
        /// Builds a falling platform from the reactive prefab, using the moving-platform particle
        /// effect as its falling effect.
        /// </summary>
        private GameObject CreateFallingPlatform(LocalDirector localDirector, ReactivePlatformImportData platformData)
        {
            var resultPlatform = ResourceUtils.LoadAndInstantiateGameObject(k_reactivePlatformPrefabPath, platformData.transform);
            var magicParticles = ResourceUtils.LoadAndInstantiateGameObject(k_movingParticlePrefabPath);
            // The particles are instantiated without a parent, then reparented and zeroed locally
            // so they sit at the platform's centre.
            magicParticles.transform.SetParent(resultPlatform.transform);
            magicParticles.transform.localPosition = Vector3.zero;

            var particlesSystem = magicParticles.GetComponent<ParticleSystem>();
            // Stopped right away so the effect only appears when GothFallingPlatform plays it at
            // the start of a fall.
            particlesSystem.Stop();
            // The view is added before GothFallingPlatform so it exists when InitialiseData runs.
            resultPlatform.AddComponent<PlatformView>();
            var fallingPlatform = resultPlatform.AddComponent<GothFallingPlatform>();
            fallingPlatform.InitialiseData(platformData.m_dropDuration, particlesSystem);
            return resultPlatform;
        }

        /// <summary>
        /// Builds a crumbling platform with a dust particle child, which is passed to
        /// CrumblingPlatform.InitialiseData; its view is added by the caller.
        /// </summary>
        private GameObject CreateCrumblingPlatform(LocalDirector localDirector, ReactivePlatformImportData platformData)
        {
            var resultPlatform = ResourceUtils.LoadAndInstantiateGameObject(k_reactivePlatformPrefabPath, platformData.transform);
            var dustParticles = ResourceUtils.LoadAndInstantiateGameObject(k_dustParticlePrefabPath);
            dustParticles.transform.SetParent(resultPlatform.transform);
            dustParticles.transform.localPosition = Vector3.zero;
            var particlesSystem = dustParticles.GetComponent<ParticleSystem>();
            var crumblingPlatform = resultPlatform.AddComponent<CrumblingPlatform>();
            crumblingPlatform.InitialiseData(particlesSystem);
            return resultPlatform;
        }

        /// <summary>
        /// A fading platform needs only its behaviour component here; the caller adds the
        /// FadingPlatformView.
        /// </summary>
        private GameObject CreateFadingPlatform(LocalDirector localDirector, ReactivePlatformImportData platformData)
        {
            var resultPlatform = ResourceUtils.LoadAndInstantiateGameObject(k_reactivePlatformPrefabPath, platformData.transform);
            resultPlatform.AddComponent<FadingPlatform>();
            return resultPlatform;
        }
    }
}
