/*
 * Returns fixed values: int.MaxValue revives per run, and 1 as the first level index with Rv.
 */
using Goth;
using UnityEngine;

public class ReviveConfig
{
    public static int GetReviveCountPerRun()
    {
        return int.MaxValue;
    }

    public static int GetIndexOfFirstLevelWithRv()
    {
        return 1;
    }
}
