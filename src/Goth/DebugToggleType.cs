/*
 * One toggle kind, Checkpoint, which is also the enum's zero default.
 */
namespace Goth
{
    public enum DebugToggleType
    {
        Checkpoint
    }
}
