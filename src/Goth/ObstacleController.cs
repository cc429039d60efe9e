/*
 * Base class for obstacle entities. It stores the view, fetches the audio service, destroys the
 * view's game object on disposal, and declares empty virtual hooks for initialisation, 2D
 * collisions and visibility that subclasses override as needed.
 */
using UnityEngine;
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public abstract class ObstacleController : Entity
    {
        protected ObstacleController(LocalDirector localDirector, ObstacleView view, ObstacleImportData importData, ObstacleData obstacleData) : base(localDirector)
        {
            m_view = view;
            // The as cast leaves m_audioService null if the registered AudioService is not a
            // GothAudioService.
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
        }

        public ObstacleView m_view { get; private set; }

        protected GothAudioService m_audioService { get; private set; }

        // Entity overrides

        public override void OnEntityDispose()
        {
            if (m_view != null)
            {
                Object.Destroy(m_view.gameObject);
                // Nulling the view makes a second dispose skip the destroy.
                m_view = null;
            }
        }

        // Public interface

        public virtual void Initialise()
        {
        }

        public virtual void HandleCollisionEnter2D(Collider2D targetCollider)
        {
        }

        public virtual void HandleCollisionStay2D(Collider2D targetCollider)
        {
        }

        public virtual void HandleCollisionExit2D(Collider2D targetCollider)
        {
        }

        public virtual void OnBecameVisible()
        {
        }

        public virtual void OnBecameInvisible()
        {
        }
    }
}
