/*
 * Holds an enemy archetype that only this class can assign.
 */
namespace Goth
{
    public class EnemyCharacterModel
    {
        public EnemyArchetype m_archetype { get; private set; }
    }
}
