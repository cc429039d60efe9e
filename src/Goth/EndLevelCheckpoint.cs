/*
 * A button-activated checkpoint that ends the level. When its action fires, it posts the
 * completed-level notification, spawns a pooled celebration effect at its position and plays the
 * flag sound.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
  public class EndLevelCheckpoint : ButtonActivated
  {
    NotificationService m_notificationService;
    PooledObjectsService m_pooledObjectsService;
    GothAudioService m_audioService;

    /// <summary>
    /// Must run before TriggerButtonAction, which uses the services fetched here.
    /// </summary>
    public void Initialise(LocalDirector localDirector)
    {
      m_notificationService = GlobalDirector.Service<NotificationService>();
      m_pooledObjectsService = GlobalDirector.Service<PooledObjectsService>();
      m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
    }
    
    public override void TriggerButtonAction()
    {
      m_notificationService.PostNotification(GothNotifications.k_completedLevel);

      m_pooledObjectsService.SpawnObject("LevelParticles", "EndLevelCelebration", transform.position);

      m_audioService.Play2DSound("FlagReached");
    }
  }
}
