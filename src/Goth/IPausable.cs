/*
 * Paired callbacks for objects that react when the game pauses and resumes.
 */
namespace Goth
{
    public interface IPausable
    {
        void OnPaused();
        void OnUnpaused();
    }
}
