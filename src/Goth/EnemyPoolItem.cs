/*
 * Pool entry that caches a controller's health component and model for direct access.
 */
using UnityEngine;
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public sealed class EnemyPoolItem : PooledItem
    {
        public Health m_health { get; private set; }
        public EnemyModel m_model { get; private set; }
        public EnemyController m_controller { get; private set; }

        public override void Initialise(GameObject gameObject, Transform poolContainer, params object[] args)
        {
            base.Initialise(gameObject, poolContainer, args);

            // args[0] must be the EnemyController: an object of another type throws
            // InvalidCastException, and empty args throw IndexOutOfRangeException.
            EnemyController controller = (EnemyController)args[0];
            m_controller = controller;
            m_health = controller.m_healthComponent;
            m_model = controller.m_model;
        }
    }
}
