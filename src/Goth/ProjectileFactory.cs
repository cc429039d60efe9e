/*
 * Loads and instantiates the weapon's projectile prefab, then wraps its view in a controller
 * chosen by weapon id. The id picks the hand controller or the breath controller, and any other id
 * gets the plain base controller.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class ProjectileFactory : Factory
    {
        public ProjectileController CreateProjectile(LocalDirector localDirector, WeaponData weaponData, GothHandleWeapon handleWeapon = null)
        {
            ProjectileController projectileController = null;

            var projectileGO = ResourceUtils.LoadAndInstantiateGameObject(weaponData.m_projectilePrefab);

            if (weaponData.m_id == "HankWeapon")
            {
                var view = projectileGO.GetComponent<HankHandView>();
                // Only this branch uses handleWeapon, so other weapons may leave it null.
                projectileController = new HankHandController(localDirector, view, handleWeapon);
            }
            else if (weaponData.m_id == "PedroWeapon")
            {
                var view = projectileGO.GetComponent<BugBreathView>();
                projectileController = new BugBreathController(localDirector, view);
            }
            else
            {
                var view = projectileGO.GetComponent<ProjectileView>();
                projectileController = new ProjectileController(localDirector, view);
            }

            return projectileController;
        }
    }
}
