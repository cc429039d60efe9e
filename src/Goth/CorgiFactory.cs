/*
 * Turns the placeholder entities of an imported level into live game objects. CreateCorgiEntities
 * is a coroutine. It first waits for PreloadContent, which asynchronously loads the prefab paths
 * that GatherEntityPrefabs derives from the holders. It then walks the holders and sends each one,
 * by its m_type string, either to a helper here or to another factory fetched from the
 * LocalDirector, spreading the work over frames. Trigger holders are set aside and built after all
 * the others, and CreatedLevel becomes true only when the whole coroutine has finished, so callers
 * can poll it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using CoreFramework;
using UnityEngine;
using UnityEngine.Rendering;

namespace Goth
{
  public class CorgiFactory : CoreFramework.Factory
  {
    private const char k_wayPointsDelim = '|';
    /// <summary>
    /// Per-frame time budget for entity creation, in milliseconds; CreateCorgiEntities compares it
    /// with elapsed real time multiplied by 1000.
    /// </summary>
    private const float k_maxFrameLoadTime = 20.0f;
    private const string k_spawnPrefabPath = "Prefabs/Spawn";
    private const string k_levelManagerPrefabPath = "Prefabs/LevelManager";
    private const string k_levelEndPrefabPath = "Prefabs/LevelEnd";
    private const string k_slimePrefabPath = "Prefabs/Obstacles/Slime";
    private const string k_purpleSlimePrefabPath = "Prefabs/Obstacles/PurpleSlime";

    /// <summary>
    /// Maps obstacle archetypes to the component type added as their spawner. Both vent archetypes
    /// share VentSpawner, and each mapped type is cast to ObstacleSpawner when it is added.
    /// </summary>
    private static readonly Dictionary<ObstacleArchetype, Type> k_obstacleSpawnerTypes =
      new Dictionary<ObstacleArchetype, Type>
      {
        { ObstacleArchetype.Spikes, typeof(ObstacleSpawner) },
        { ObstacleArchetype.Crusher, typeof(CrusherSpawner) },
        { ObstacleArchetype.Stomper, typeof(StomperSpawner) },
        { ObstacleArchetype.DamageVent, typeof(VentSpawner) },
        { ObstacleArchetype.PushVent, typeof(VentSpawner) }
      };

    private TutorialService m_tutorialService;

    private bool m_creatingLevel;
    private bool m_createdLevel;
    private bool m_preloadedContent;

    public bool CreatingLevel { get { return m_creatingLevel; } }
    public bool CreatedLevel  { get { return m_createdLevel; } }

    protected override void OnCompleteInitialisation()
    {
      base.OnCompleteInitialisation();

      // CreateTutorialTrigger passes this service on, so it relies on initialisation having
      // completed first.
      m_tutorialService = GlobalDirector.Service<TutorialService>();
    }

    public IEnumerator CreateCorgiEntities(LocalDirector localDirector, LevelController levelController,
      List<LevelView.EntityHolder> holders, int levelNumber, PlayerType playerType)
    {
      // CreatedLevel is cleared here and set again only at the very end, so it stays false for the
      // whole run, including the preload wait.
      m_creatingLevel = true;
      m_createdLevel = false;

      var platformFactory = localDirector.GetFactory<PlatformFactory>();
      var collectibleFactory = localDirector.GetFactory<CollectibleFactory>();
      var assistantFactory = localDirector.GetFactory<AssistantFactory>();

      var triggerHolders = new List<LevelView.EntityHolder>();

      // The flag is reset before PreloadContent starts on the GlobalDirector, so a flag left true
      // by an earlier level cannot skip the wait.
      m_preloadedContent = false;
      GlobalDirector.ExecuteCoroutine(PreloadContent(holders));
      yield return new WaitUntil(() => m_preloadedContent);

      float timeStarted = Time.realtimeSinceStartup;
      foreach (var entityHolder in holders)
      {
        // The budget is checked before each holder, so one slow holder can still overrun it. For
        // example, after 25 ms of real time the loop yields until the end of the frame and
        // restarts the clock, while after 15 ms the next holder runs in the same frame.
        var elapsed = (Time.realtimeSinceStartup - timeStarted) * 1000;
        if (elapsed > k_maxFrameLoadTime)
        {
          yield return new WaitForEndOfFrame();
          timeStarted = Time.realtimeSinceStartup;
        }

        // Holder types with no case here are skipped silently.
        switch (entityHolder.m_type)
        {
          case "PlayerSpawn":
            CreateSpawn(entityHolder.m_gameObject);
            break;

          case "LevelBounds":
            CreateLevelManager(levelController, entityHolder.m_gameObject);
            break;

          case "EnemySpawn":
            CreateEnemySpawn(localDirector, levelController, entityHolder.m_gameObject);
            break;

          case "Obstacle":
            var data = entityHolder.m_gameObject.GetComponent<ObstacleImportData>();
            // Spikes are built directly by the ObstacleFactory. Any other archetype gets a spawner
            // component added to the placeholder object itself, and an archetype missing from the
            // map is only logged.
            if (data.m_archetype == ObstacleArchetype.Spikes)
            {
              var obstacleFactory = localDirector.GetFactory<ObstacleFactory>();
              obstacleFactory.CreateObstacle(entityHolder.m_gameObject.transform, localDirector, data);
            }
            else
            {
              if (!k_obstacleSpawnerTypes.ContainsKey(data.m_archetype))
              {
                Debug.LogErrorFormat("No spawner type found for obstacle type: {0}", data.m_archetype);
              }
              else
              {
                var spawner = (ObstacleSpawner) entityHolder.m_gameObject
                  .AddComponent(k_obstacleSpawnerTypes[data.m_archetype]);
                spawner.Initialise(localDirector, data);
              }
            }

            break;

          case "DeathVolume":
            CreateDeathVolume(localDirector, entityHolder.m_gameObject);
            break;

          case "DamageVolume":
            CreateDamageVolume(localDirector, entityHolder.m_gameObject);
            break;

          case "Trigger":
            // Triggers are only collected here and are built after the loop.
            triggerHolders.Add(entityHolder);
            break;

          case "ReactivePlatform":
            var importData = entityHolder.m_gameObject.GetComponent<ReactivePlatformImportData>();
            platformFactory.CreateReactivePlatform(localDirector, importData, levelNumber);
            break;

          case "LevelEnd":
            CreateLevelEnd(localDirector, entityHolder.m_gameObject);
            break;

          case "Collectible":
            var collectibleData = entityHolder.m_gameObject.GetComponent<CollectibleImportData>();
            collectibleFactory.SetupCollectible(localDirector, levelController, collectibleData, playerType);
            break;

          case "Bouncer":
            assistantFactory.CreateBouncer(localDirector, entityHolder.m_gameObject.transform);
            break;

          case "MysteryBox":
            var mysteryBoxData = entityHolder.m_gameObject.GetComponent<MysteryBoxImportData>();
            assistantFactory.CreateMysteryBox(localDirector, levelController, mysteryBoxData);
            break;

          case "TutorialTrigger":
            CreateTutorialTrigger(entityHolder.m_gameObject);
            break;
        }
      }

      // Trigger volumes are created after every other holder, and this loop has no frame budget,
      // so all of them are built within one frame.
      var triggerFactory = localDirector.GetFactory<TriggerFactory>();
      foreach (var triggerHolder in triggerHolders)
      {
        var triggerVolumeData = triggerHolder.m_gameObject.GetComponent<TriggerVolumeImportData>();
        triggerFactory.CreateTriggerVolume(localDirector, levelController, triggerVolumeData);
      }

      m_createdLevel = true;
    }

    /// <summary>
    /// Loads the gathered paths one at a time, waiting for each request to finish before starting
    /// the next. The loaded assets are not kept here, and the flag is set only after the last load.
    /// </summary>
    private IEnumerator PreloadContent(List<LevelView.EntityHolder> holders)
    {
      List<string> prefabsToLoad = GatherEntityPrefabs(holders);
      ResourceRequest loadRequest = null;
      foreach (var prefabPath in prefabsToLoad)
      {
        loadRequest = Resources.LoadAsync(prefabPath);
        yield return new WaitUntil(() => { return loadRequest.isDone; });
      }

      m_preloadedContent = true;
    }

    /// <summary>
    /// Builds the set of prefab paths the level needs from each holder's type and import data. The
    /// HashSet drops duplicates, so ten bouncers yield one Bouncer path, and holder types with no
    /// case add nothing.
    /// </summary>
    private List<string> GatherEntityPrefabs(List<LevelView.EntityHolder> holders)
    {
      var prefabs = new HashSet<string>();
      foreach (var holder in holders)
      {
        switch (holder.m_type)
        {
          case "PlayerSpawn":
            prefabs.Add(k_spawnPrefabPath);
            break;

          case "EnemySpawn":
            // The enemy prefab path comes from EnemyData keyed by the archetype name. Shooting
            // enemies also need the projectile prefab of the weapon whose id is stored on that
            // enemy data.
            var enemyImportData = holder.m_gameObject.GetComponentOrAssert<EnemySpawnImportData>();

            var enemyDataLoader =
              GlobalDirector.Service<MetadataService>().GetLoader<EnemyData>() as EnemyDataLoader;
            var enemyData = enemyDataLoader.GetItem(enemyImportData.m_archetype.ToString());
            prefabs.Add(enemyData.m_prefabPath);

            if (enemyImportData.m_archetype == EnemyArchetype.ShootingEnemy)
            {
              var weaponDataLoader =
                GlobalDirector.Service<MetadataService>().GetLoader<WeaponData>() as WeaponDataLoader;
              var weaponData = weaponDataLoader.GetItem(enemyData.m_weapon);
              prefabs.Add(weaponData.m_projectilePrefab);
            }

            break;

          case "Obstacle":
            var obstacleImportData = holder.m_gameObject.GetComponent<ObstacleImportData>();

            var obstacleDataLoader =
              GlobalDirector.Service<MetadataService>().GetLoader<ObstacleData>() as ObstacleDataLoader;
            var obstacleData = obstacleDataLoader.GetItem(obstacleImportData.m_archetype.ToString());
            prefabs.Add(obstacleData.m_prefabPath);
            break;

          case "Trigger":
            var triggerImportData = holder.m_gameObject.GetComponent<TriggerVolumeImportData>();
            // Only switch trigger data adds a prefab; other triggers add none.
            if (triggerImportData is SwitchImportData)
            {
              prefabs.Add("Prefabs/Assistants/Switch");
            }
            break;

          case "Bouncer":
            prefabs.Add("Prefabs/Assistants/Bouncer");
            break;

          case "MysteryBox":
            prefabs.Add("Prefabs/Assistants/MysteryBox");
            break;

          case "ReactivePlatform":
            var reactivePlatformImportData = holder.m_gameObject.GetComponent<ReactivePlatformImportData>();
            // Each listed reactive type adds a platform prefab plus one VFX prefab; an unlisted
            // type adds nothing.
            switch (reactivePlatformImportData.m_reactiveType)
            {
              case ReactivePlatformType.Falling:
                prefabs.Add("Prefabs/Platforms/ReactivePlatform");
                prefabs.Add("Prefabs/VFX/FX_MovingPlatform_Magic");
                break;

              case ReactivePlatformType.Crumbling:
                prefabs.Add("Prefabs/Platforms/ReactivePlatform");
                prefabs.Add("Prefabs/VFX/FX_CrumbleParticle");
                break;

              case ReactivePlatformType.Fading:
                prefabs.Add("Prefabs/Platforms/ReactivePlatform");
                prefabs.Add("Prefabs/VFX/FX_DisappearingPlatform_Magic");
                break;

              case ReactivePlatformType.Moving:
                prefabs.Add("Prefabs/Platforms/MovingPlatform");
                prefabs.Add("Prefabs/VFX/FX_MovingPlatform_Magic");
                break;
            }

            break;
        }
      }

      // The shield power-up is preloaded whatever the holders contain, so the returned list is
      // never empty.
      prefabs.Add("Prefabs/PowerUps/Shield");

      return new List<string>(prefabs);
    }

    /// <summary>
    /// Replaces the placeholder with a fresh prefab instance under the same parent at the same
    /// world position. Parent and position are read before DestroyImmediate, because the target's
    /// transform is unusable afterwards. The position is set after parenting so the parent cannot
    /// shift it.
    /// </summary>
    private GameObject ReplaceGameObject(GameObject targetObject, UnityEngine.Object prefab)
    {
      var parentTransform = targetObject.transform.parent;
      var spawnPosition = targetObject.transform.position;

      UnityEngine.Object.DestroyImmediate(targetObject);

      var spawn = (GameObject) UnityEngine.Object.Instantiate(prefab);
      spawn.name = prefab.name;
      spawn.transform.SetParent(parentTransform, false);
      spawn.transform.position = spawnPosition;

      return spawn;
    }

    private void CreateSpawn(GameObject gameObject)
    {
      var prefab = ResourceUtils.LoadAndInstantiateGameObject(k_spawnPrefabPath, gameObject.transform);
      var spawnImportData = gameObject.GetComponentOrAssert<SpawnImportData>();
      var spawnCollider = gameObject.GetComponent<BoxCollider2D>();
      // The placeholder's collider size moves onto the prefab's collider, and the placeholder
      // collider is removed. The prefab is lowered by half the height while its collider offset is
      // raised by the same amount. For example, a size of (2, 4) moves the prefab down 2 and sets
      // the offset y to 2, keeping the offset x, so the collider's centre returns to the prefab's
      // starting height.
      var spawnSize = spawnCollider.size;
      UnityEngine.Object.Destroy(spawnCollider);
      var collider = prefab.GetComponent<BoxCollider2D>();
      collider.size = spawnSize;
      var yOffset = spawnSize.y * 0.5f;
      prefab.transform.position -= new Vector3(0, yOffset);
      collider.offset = new Vector2(collider.offset.x, yOffset);
      var checkPoint = prefab.GetComponentOrAssert<CheckPoint>();
      checkPoint.Initialise(spawnImportData);

      var checkPointView = prefab.FindComponent<CheckPointView>();
      checkPointView.Initialise();
    }

    private void CreateLevelManager(LevelController levelController, GameObject gameObject)
    {
      LevelManager levelManager = null;
      var levelManagerPrefab = Resources.Load(k_levelManagerPrefabPath) as GameObject;
      if (levelManagerPrefab != null)
      {
        // The bounds must be read before ReplaceGameObject destroys the placeholder and its
        // collider. If the prefab fails to load, the placeholder is left untouched.
        var boundingBox = gameObject.GetComponent<BoxCollider2D>();
        var bounds = boundingBox.bounds;
        var spawnedObject = ReplaceGameObject(gameObject, levelManagerPrefab);
        levelManager = spawnedObject.GetComponent<LevelManager>();
        levelManager.LevelBounds = bounds;
      }
    }

    private void CreateLevelEnd(LocalDirector localDirector, GameObject gameObject)
    {
      // The end-of-level prefab is created from the placeholder's transform, and its checkpoint is
      // handed the LocalDirector.
      var prefab = ResourceUtils.LoadAndInstantiateGameObject(k_levelEndPrefabPath, gameObject.transform);
      var checkpoint = prefab.FindComponent<EndLevelCheckpoint>();
      checkpoint.Initialise(localDirector);
    }

    private void CreateEnemySpawn(LocalDirector localDirector, LevelController levelController, GameObject gameObject)
    {
      var enemySpawnData = gameObject.GetComponentOrAssert<EnemySpawnImportData>();
      var enemySpawner = gameObject.AddComponent<EnemySpawner>();
      enemySpawner.Initialise(localDirector, gameObject.transform, levelController, enemySpawnData);
    }

    private void CreateDeathVolume(LocalDirector localDirector, GameObject gameObject)
    {
      // Adds a slime as a child of the placeholder, sized to the placeholder's box. The box is
      // disabled rather than destroyed, leaving only the slime's collider active, and nothing
      // changes if the prefab fails to load.
      var slimePrefab = Resources.Load(k_slimePrefabPath) as GameObject;
      if (slimePrefab != null)
      {
        var boundingBox = gameObject.GetComponent<BoxCollider2D>();
        var size = boundingBox.size;

        var slime = UnityEngine.Object.Instantiate(slimePrefab, gameObject.transform);
        var slimeCollider = slime.GetComponent<BoxCollider2D>();
        slimeCollider.size = size;
        var slimeView = slime.GetComponent<SlimeView>();
        slimeView.SetSize(size);
        boundingBox.enabled = false;
      }
    }

    private void CreateDamageVolume(LocalDirector localDirector, GameObject gameObject)
    {
      // Same steps as CreateDeathVolume, using the purple slime prefab.
      var purpleSlimePrefab = Resources.Load(k_purpleSlimePrefabPath) as GameObject;
      if (purpleSlimePrefab != null)
      {
        var boundingBox = gameObject.GetComponent<BoxCollider2D>();
        var size = boundingBox.size;

        var purpleSlime = UnityEngine.Object.Instantiate(purpleSlimePrefab, gameObject.transform);
        var slimeCollider = purpleSlime.GetComponent<BoxCollider2D>();
        slimeCollider.size = size;
        var slimeView = purpleSlime.GetComponent<SlimeView>();
        slimeView.SetSize(size);
        boundingBox.enabled = false;
      }
    }

    private void CreateTutorialTrigger(GameObject gameObject)
    {
      var tutorialTriggerData = gameObject.GetComponentOrAssert<TutorialTriggerImportData>();
      var tutorialVolume = gameObject.AddComponent<TutorialTriggerVolume>();
      tutorialVolume.Initialise(tutorialTriggerData, m_tutorialService);
    }
  }
}
