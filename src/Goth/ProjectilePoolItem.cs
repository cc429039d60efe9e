/*
 * Pooled item that also keeps the projectile controller passed as the first creation argument.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class ProjectilePoolItem : PooledItem
    {
        public ProjectileController m_projectileController { get; private set; }

        public override void Initialise(GameObject gameObject, Transform poolContainer, params object[] args)
        {
            base.Initialise(gameObject, poolContainer, args);

            // args must hold a ProjectileController first; an empty array or another type throws
            // here.
            ProjectileController projectileController = (ProjectileController)args[0];
            m_projectileController = projectileController;
        }

        protected override void OnReset()
        {
            ReturnToPool();
        }
    }
}
