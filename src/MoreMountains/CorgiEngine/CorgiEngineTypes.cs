/*
 * Declares the kinds of character event and a respawn contract for engine objects.
 */
namespace MoreMountains.CorgiEngine
{
    public enum MMCharacterEventTypes
    {
        ButtonActivation = 0,
        Jump = 1,
    }

    public interface Respawnable
    {
        void TriggerRespawn();
    }
}
