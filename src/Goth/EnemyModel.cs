/*
 * Keeps the score, collectible count and id, and death type an enemy yields, copied from its
 * EnemyData at construction and never reassigned by this class.
 */
namespace Goth
{
    public sealed class EnemyModel
    {
        public int m_score { get; private set; }
        public int m_collectibleCount { get; private set; }
        public string m_collectibleId { get; private set; }
        public string m_deathType { get; private set; }

        public EnemyModel(EnemyData enemyData)
        {
            m_score = enemyData.m_score;
            m_collectibleCount = enemyData.m_collectibleCount;
            m_collectibleId = enemyData.m_collectibleId;
            m_deathType = enemyData.m_deathType;
        }
    }
}
