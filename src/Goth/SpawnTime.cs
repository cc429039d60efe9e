namespace Goth
{
    /// <summary>
    /// Older names of the spawn times, still used by some enemy controllers against a
    /// SpawnTimeType field. OnLevelReady is what SpawnTimeType calls OnCreation: the object
    /// spawns as the level is built, not when seen or triggered.
    /// </summary>
    public static class SpawnTime
    {
        public const SpawnTimeType OnLevelReady = SpawnTimeType.OnCreation;
    }
}
