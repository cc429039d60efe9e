/*
 * Enemy kinds, with None as value 0 and the default. BonusSwitch is listed among them.
 */
namespace Goth
{
    public enum EnemyArchetype
    {
        None,
        PatrollingEnemy,
        WalkingEnemy,
        StaticEnemy,
        StaticSpikedEnemy,
        FlyingEnemy,
        FlyingPatrollingEnemy,
        BlockerEnemy,
        BonusSwitch,
        ChasingEnemy,
        RushingEnemy,
        ShootingEnemy
    }
}
