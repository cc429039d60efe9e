/*
 * Builds enemy controllers from spawn data. The constructor maps each supported archetype to a
 * controller class, and OnCompleteInitialisation fetches the enemy metadata loader. CreateEnemy
 * then looks up the archetype's data, instantiates its prefab, and assembles a view, a model and a
 * character. It then constructs the mapped controller by reflection. CreateEnemy uses the loader,
 * so it must not run before initialisation completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public sealed class EnemyFactory : Factory
    {
        /// <summary>
        /// Archetypes missing from this map cannot be created, even if their metadata names a
        /// prefab.
        /// </summary>
        private Dictionary<EnemyArchetype, Type> k_enemyControllerTypes;

        private EnemyDataLoader m_dataLoader;

        public EnemyFactory():
            base()
        {
            k_enemyControllerTypes = new Dictionary<EnemyArchetype, Type>()
            {
                { EnemyArchetype.StaticEnemy, typeof(EnemyController) },
                { EnemyArchetype.StaticSpikedEnemy, typeof(StaticSpikedEnemyController) },
                { EnemyArchetype.BlockerEnemy, typeof(BlockerEnemyController) },
                { EnemyArchetype.PatrollingEnemy, typeof(PatrollingEnemyController) },
                { EnemyArchetype.WalkingEnemy, typeof(WalkingEnemyController) },
                { EnemyArchetype.FlyingEnemy, typeof(FlyingEnemyController) },
                { EnemyArchetype.FlyingPatrollingEnemy, typeof(FlyingPatrollingEnemyController) },
                { EnemyArchetype.BonusSwitch, typeof(BonusSwitchController) },
                { EnemyArchetype.ShootingEnemy, typeof(ShootingEnemyController) },
                { EnemyArchetype.ChasingEnemy, typeof(ChasingEnemyController) },
                { EnemyArchetype.RushingEnemy, typeof(RushingEnemyController) },
            };
        }

        protected override void OnCompleteInitialisation()
        {
            m_dataLoader = GlobalDirector.Service<MetadataService>().GetLoader<EnemyData>() as EnemyDataLoader;
        }

        public EnemyController CreateEnemy(LocalDirector localDirector, LevelController levelController, EnemySpawnImportData importData)
        {
            EnemyController retValue = null;

            EnemyArchetype itemKey = importData.m_archetype;
            // Metadata is keyed by the archetype's enum name, so EnemyArchetype.FlyingEnemy is
            // looked up as "FlyingEnemy".
            EnemyData itemData = m_dataLoader.GetItem(currKey: itemKey.ToString());

            //Check first if we have a prefab for this item
            if (!string.IsNullOrEmpty(itemData.m_prefabPath) && k_enemyControllerTypes.ContainsKey(itemKey))
            {
                GameObject prefab = ResourceUtils.LoadAndInstantiateGameObject(itemData.m_prefabPath);
                prefab.name = itemKey.ToString();

                EnemyView view = prefab.GetComponentOrAssert<EnemyView>();
                EnemyModel model = new EnemyModel(enemyData: itemData);

                //Character might be in a child
                Character character = prefab.GetComponent<Character>();
                if (character == null)
                {
                    character = prefab.GetComponentInChildren<Character>();
                }

                // Initialised before the controller is constructed, because the controller
                // receives it as a constructor argument.
                character.Initialise();

                //Create object
                object[] args = new object[]
                {
                    localDirector,
                    levelController,
                    view,
                    model,
                    character,
                    itemData,
                    importData
                };
                // Activator matches this argument order against a constructor, so every mapped
                // controller type must take (localDirector, levelController, view, model,
                // character, data, importData) in exactly this order.
                retValue = Activator.CreateInstance(k_enemyControllerTypes[itemKey], args) as EnemyController;
                retValue.Initialise();
            }
            else
            {
                // Reached when the prefab path is empty or the archetype is unmapped; the caller
                // then receives null.
                Debug.LogErrorFormat("Failed to find prefab for enemy archetype: {0}", itemKey);
            }

            return retValue;
        }
    }
}
