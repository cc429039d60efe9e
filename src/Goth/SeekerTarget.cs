/*
 * Pairs a target view with the priority read when it entered the seeker's trigger, and later
 * sorting uses that stored value.
 */
namespace Goth
{
    public sealed class SeekerTarget
    {
        public int m_priority { get; private set; }
        public SeekerTargetView m_view { get; private set; }

        public SeekerTarget(SeekerTargetView view, int priority)
        {
            m_view = view;
            m_priority = priority;
        }
    }
}
