/*
 * An input manager that ties the HUD controller to the control settings. Initialise sets up the
 * HUD and base input, then applies the saved movement controls and follows later changes, which
 * are always applied in forced mobile mode.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
  public class GothInputManager : InputManager
  {
    [SerializeField] HUDController m_hudController;

    GothSettingsService m_settingsService;

    protected override void Awake()
    {
      base.Awake();
    }

    private void OnDestroy()
    {
      m_settingsService.OnControlSchemeChanged -= OnControlSchemeChanged;
    }

    public void Initialise(Character character)
    {
      m_hudController.Initialise(character);

      Initialise();

      m_settingsService = GlobalDirector.Service<GothSettingsService>();
      SetControlScheme(m_settingsService.m_movementControls);
      m_settingsService.OnControlSchemeChanged += OnControlSchemeChanged;
    }

    public void SetHUDVisible(bool state)
    {
      m_hudController.SetVisibility(state);
    }

    protected override void ControlsModeDetection()
    {
      // The checks run in order and later ones win. With auto detection on and Desktop forced, the
      // result is IsMobile false and the HUD hidden.
      IsMobile = false;

      if (AutoMobileDetection)
      {
        IsMobile = true;
        m_hudController.SetVisibility(true);
      }

      // forced Mobile mode
      if (ForcedMode == InputForcedMode.Mobile)
      {
        IsMobile = true;
        m_hudController.SetVisibility(true);
      }

      // forced Desktop mode
      if (ForcedMode == InputForcedMode.Desktop)
      {
        IsMobile = false;
        m_hudController.SetVisibility(false);
      }
    }

    void OnControlSchemeChanged(MovementControls controlScheme)
    {
      SetControlScheme(controlScheme, InputForcedMode.Mobile);
    }
  }
}
