/*
 * A character ability that fires pooled projectiles when the shoot button or axis goes down. Ammo
 * is the PhlegmBall currency of the level bank account: shots withdraw from it, and the local
 * count follows through a balance listener. Shots fired since the last checkpoint are counted and
 * refunded when the player revives, and reviving also hides the projectiles still tracked.
 * Initialise must run with weapon data before shooting, because it builds the pool and links the
 * ammo.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace Goth
{
  public class GothHandleWeapon : CharacterAbility
  {
    private const string k_poolNameFormat = "WeaponPool_{0}";

    public Transform WeaponAttachment;

    public Pool<ProjectilePoolItem> m_objectPool;

    BankAccount m_bankAccount;
    int m_maxAmmo;
    int m_currentAmmo;
    /// <summary>
    /// Reset by the checkpoint notification and refunded on revive.
    /// </summary>
    int m_shotSinceCheckpoint;
    /// <summary>
    /// Starts at MinValue so the first shot is never held back by the cooldown.
    /// </summary>
    DateTime m_lastUse = DateTime.MinValue;
    Health m_healthComponent;
    List<GameObject> m_projectiles = new List<GameObject>();
    NotificationService m_notificationService;
    WeaponData m_weaponData;

    public bool UnlitmedAmmo
    {
      get { return m_weaponData.m_unlimitedAmmo; }
    }

    private void OnDestroy()
    {
      // Each unsubscribe is guarded because these fields are set only once Initialization or
      // Initialise has run.
      if (m_notificationService != null)
      {
        m_notificationService.RemoveObserver(OnCheckpointReached);
      }

      if (m_healthComponent != null)
      {
        m_healthComponent.OnRevive -= OnPlayerRevived;
      }

      if (m_bankAccount != null)
      {
        m_bankAccount.RemoveCurrencyListener("PhlegmBall", OnAmmoCountChanged);
      }
    }

    protected override void Initialization()
    {
      base.Initialization();
      if (WeaponAttachment == null)
      {
        WeaponAttachment = transform;
      }

      _character = gameObject.GetComponentNoAlloc<Character>();

      m_notificationService = GlobalDirector.Service<NotificationService>();
      m_notificationService.AddObserver(GothNotifications.k_checkpointReached, OnCheckpointReached);

      m_healthComponent = _character.GetComponent<Health>();
      m_healthComponent.OnRevive += OnPlayerRevived;
    }

    /// <summary>
    /// Every frame, we process the ability's state 
    /// </summary>
    public override void ProcessAbility()
    {
      base.ProcessAbility();
    }

    /// <summary>
    /// Called at the frame, we check status on inputs
    /// </summary>
    protected override void HandleInput()
    {
      // The shoot button and the shoot axis both map to the same start and stop calls.
      if (_inputManager.ShootButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
      {
        ShootStart();
      }

      if (_inputManager.ShootButton.State.CurrentState == MMInput.ButtonStates.ButtonUp)
      {
        ShootStop();
      }

      if (_inputManager.ShootAxis == MMInput.ButtonStates.ButtonDown)
      {
        ShootStart();
      }

      if (_inputManager.ShootAxis == MMInput.ButtonStates.ButtonUp)
      {
        ShootStop();
      }
    }

    public void Initialise(LocalDirector localDirector, WeaponData weaponData)
    {
      m_weaponData = weaponData;

      m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");
      m_bankAccount.AddCurrencyListener("PhlegmBall", OnAmmoCountChanged);
      // The balances are read once here; after that, only OnAmmoCountChanged updates
      // m_currentAmmo.
      m_currentAmmo = m_bankAccount.GetBalance("PhlegmBall");
      m_maxAmmo = m_bankAccount.GetMaximumBalance("PhlegmBall");

      // The pool is named after the weapon id and parented to a new container object, and
      // BuildProjectile supplies the builder used to create its items.
      var poolName = string.Format(k_poolNameFormat, weaponData.m_id);
      GameObject poolContainer = new GameObject(poolName);
      m_objectPool = new Pool<ProjectilePoolItem>(
        poolName,
        weaponData.m_maxSpawn,
        true,
        BuildProjectile(localDirector, weaponData),
        poolContainer.transform);
    }

    public string GetActiveWeaponID()
    {
      string weaponID = string.Empty;

      if (m_weaponData != null)
      {
        weaponID = m_weaponData.m_id;
      }

      return weaponID;
    }

    public int GetMaxAmmo()
    {
      return m_maxAmmo;
    }

    public virtual void ShootStart()
    {
      // A shot needs a permitted ability, a normal condition, and either ammo left or unlimited
      // ammo.
      if ((!AbilityPermitted) || (_condition.CurrentState != CharacterStates.CharacterConditions.Normal) ||
          ((m_currentAmmo <= 0) && (!m_weaponData.m_unlimitedAmmo)))
      {
        return;
      }

      // The cooldown uses wall-clock time. With m_timeBetweenUses of 0.5, a shot at 12.0 s blocks
      // further shots until 12.5 s.
      if (m_lastUse + TimeSpan.FromSeconds(m_weaponData.m_timeBetweenUses) > DateTime.Now)
      {
        return;
      }

      GameObject projectile = SpawnProjectile(WeaponAttachment.position);
      m_lastUse = DateTime.Now;
      // AddUnique keeps one entry per object, since pooled objects come back for later shots.
      m_projectiles.AddUnique(projectile);

      if (!m_weaponData.m_unlimitedAmmo)
      {
        // The withdrawal reaches m_currentAmmo through the balance listener, not directly.
        m_bankAccount.Withdraw("PhlegmBall", 1);
      }

      m_shotSinceCheckpoint++;
      MMEventManager.TriggerEvent(new MMWeaponShotEvent(this.gameObject));
    }

    public virtual void ShootStop()
    {
      if (!AbilityPermitted)
      {
        return;
      }
    }

    private void OnAmmoCountChanged(string accountID, string currency, BankAccount.BalanceValues balanceValues)
    {
      m_currentAmmo = balanceValues.m_current;
    }

    private void OnCheckpointReached(Notification notification)
    {
      // Reset m_shotSinceCheckpoint on checkpoint reached
      m_shotSinceCheckpoint = 0;
    }

    private void OnPlayerRevived()
    {
      if (m_shotSinceCheckpoint > 0)
      {

        // Return the shots fired since the last checkpoint if player revived
        if (!m_weaponData.m_unlimitedAmmo)
        {
          // For example, three shots fired after the last checkpoint deposit three PhlegmBall back
          // on revive.
          m_bankAccount.Deposit("PhlegmBall", m_shotSinceCheckpoint);
        }

        m_shotSinceCheckpoint = 0;
      }

      // Still-active projectiles are hidden and the list is cleared; destroyed entries are skipped
      // by the null check.
      foreach (var iteratedProjectile in m_projectiles)
      {
        if (iteratedProjectile != null)
        {
          if (iteratedProjectile.activeSelf)
          {
            iteratedProjectile.SetActive(false);
          }
        }
      }

      m_projectiles.Clear();
    }

    private GameObject SpawnProjectile(Vector3 spawnPosition)
    {
    var poolItem = (ProjectilePoolItem) m_objectPool.GetItem();
      poolItem.m_gameObject.SetActive(true);

      poolItem.m_transform.position = spawnPosition;
      Projectile projectile = poolItem.m_gameObject.GetComponent<Projectile>();
      if (projectile != null)
      {
        projectile.SetOwner(gameObject);

        if (!string.IsNullOrEmpty(m_weaponData.m_hitParticle))
        {
          projectile.SetDeathParticle(m_weaponData.m_hitParticle);
        }

        // Facing left gives a sign of -1, so the projectile travels along -transform.right.
        var sign = _character.IsFacingRight ? 1 : -1;
        projectile.SetDirection(transform.right * sign, transform.rotation, _character.IsFacingRight);
      }
      

      poolItem.m_projectileController.Fire(spawnPosition, null);

      return poolItem.m_gameObject;
    }

    /// <summary>
    /// Returns the builder the pool calls for each new item. It creates a controller through the
    /// ProjectileFactory and initialises it as its weapon id requires; the casts expect the factory
    /// to return the matching controller type. It then attaches the controller to the pooled item,
    /// moves the item under the PoolContainer entry of data when one is given, and leaves it
    /// inactive until SpawnProjectile takes it.
    /// </summary>
    private Action<ProjectilePoolItem, Dictionary<string, object>> BuildProjectile(LocalDirector localDirector, WeaponData weaponData)
    {
      ProjectileFactory projectileFactory = localDirector.GetFactory<ProjectileFactory>();
      Character character = gameObject.GetComponentOrAssert<Character>();
      GothHandleWeapon handleWeapon = gameObject.GetComponentOrAssert<GothHandleWeapon>();
      return (pooledItem, data) =>
      {
        ProjectileController controller = projectileFactory.CreateProjectile(localDirector, weaponData, this);
        switch (weaponData.m_id)
        {
          case "HankWeapon":
            var hankHandController = (HankHandController) controller;
            hankHandController.Initialise(pooledItem, character, m_weaponData.m_weaponPower, handleWeapon.WeaponAttachment,
              weaponData.m_hitParticle);
            break;

          case "PedroWeapon":
            var bugController = (BugBreathController) controller;
            bugController.Initialise(pooledItem, character, m_weaponData.m_weaponPower, weaponData.m_duration);
            break;

          default:
            controller.Initialise(pooledItem, character);
            break;
        }

        List<object> args = new List<object>();
        args.Add(controller);

        var container = (Transform) data.GetValueOrDefault("PoolContainer");
        pooledItem.Initialise(controller.m_view.gameObject, container, args.ToArray());

        if (container != null)
        {
          pooledItem.m_gameObject.transform.SetParent(container, true);
        }

        pooledItem.m_gameObject.SetActive(false);
      };
    }
  }
}
