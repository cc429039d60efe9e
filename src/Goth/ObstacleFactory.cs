/*
 * Builds a live obstacle from a spawner's placement data. The archetype name selects the
 * ObstacleData entry, and that entry's prefab is instantiated under the spawner. The archetype
 * then decides which view component to fetch and which controller to pair with it. The loader is
 * only fetched in OnCompleteInitialisation, so CreateObstacle relies on that having run first.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public class ObstacleFactory : Factory
    {
        private ObstacleDataLoader m_obstacleDataLoader = null;

        public ObstacleFactory()
        {

        }

        protected override void OnCompleteInitialisation()
        {
            m_obstacleDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<ObstacleData>() as ObstacleDataLoader;
        }

        public ObstacleController CreateObstacle(Transform spawner, LocalDirector localDirector, ObstacleImportData importData)
        {
            // get ObstacleData, not LevelDesignImportData, to grab prefab path
            string obstacleArchetype = importData.m_archetype.ToString();
            // The enum's name is the lookup key. For example, ObstacleArchetype.Stomper looks up
            // the "Stomper" entry. The same string is used as the name of the instantiated object.
            ObstacleData obstacleData = m_obstacleDataLoader.GetItem(obstacleArchetype);

            // instantiate game object and parent under GameObjectController
            GameObject gameObject = ResourceUtils.LoadAndInstantiateGameObject(obstacleData.m_prefabPath);
            // Passing worldPositionStays as false keeps the prefab's local transform, so the
            // obstacle sits relative to the spawner instead of at the prefab's world coordinates.
            gameObject.transform.SetParent(spawner, false);
            gameObject.name = obstacleArchetype;

            // create controller
            ObstacleController newController = null;
            ObstacleView view = null;
            // Each case asserts that the prefab carries the matching view component, then builds
            // the controller with that view.
            switch (importData.m_archetype)
            {
                case ObstacleArchetype.Spikes:
                    SpikesView spikesView = gameObject.GetComponentOrAssert<SpikesView>();
                    view = spikesView;
                    newController = new SpikesController(localDirector, spikesView, importData, obstacleData);
                    break;
                case ObstacleArchetype.Crusher:
                    CrusherView crusherView = gameObject.GetComponentOrAssert<CrusherView>();
                    view = crusherView;
                    newController = new CrusherController(localDirector, crusherView, importData, obstacleData);
                    break;
                case ObstacleArchetype.Stomper:
                    StomperView stomperView = gameObject.GetComponentOrAssert<StomperView>();
                    view = stomperView;
                    newController = new StomperController(localDirector, stomperView, importData, obstacleData);
                    break;
                case ObstacleArchetype.DamageVent:
                    VentView ventView = gameObject.GetComponentOrAssert<VentView>();
                    view = ventView;
                    newController = new VentController(localDirector, ventView, importData, obstacleData);
                    break;
                case ObstacleArchetype.PushVent:
                    PushVentView pushVentView = gameObject.GetComponentOrAssert<PushVentView>();
                    view = pushVentView;
                    newController = new PushVentController(localDirector, pushVentView, importData, obstacleData);
                    break;
                default:
                    Debug.LogErrorFormat("Unhandled obstacle type to create: {0}", importData.m_archetype);
                    break;
            }

            // The controller is initialised before the view, so the view receives a controller
            // that is already set up. For stompers, this step starts the state machine in Idle.
            newController.Initialise();
            view.Initialise(newController, importData);

            return newController;
        }
    }
}
