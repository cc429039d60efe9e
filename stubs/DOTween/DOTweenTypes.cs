// Stand-in for DOTween (DG.Tweening): the enums, delegates and plug-in option structs.
namespace DG.Tweening
{
    /// <summary>
    /// Easing curves (Robert Penner's formulas). Unset stands for the default ease, OutQuad.
    /// </summary>
    public enum Ease
    {
        Unset = 0,
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        InQuad = 5,
        OutQuad = 6,
        InOutQuad = 7,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        InCirc = 20,
        OutCirc = 21,
        InOutCirc = 22,
        InBack = 26,
        OutBack = 27,
        InOutBack = 28,
    }

    /// <summary>
    /// Restart jumps back to the start each loop, Yoyo plays every other loop backwards and
    /// Incremental keeps adding the change of one loop.
    /// </summary>
    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1,
        Incremental = 2,
    }

    /// <summary>
    /// Fast takes the shortest way to the end rotation; LocalAxisAdd adds the value to the start
    /// rotation around the transform's own axes.
    /// </summary>
    public enum RotateMode
    {
        Fast = 0,
        LocalAxisAdd = 3,
    }

    public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct NoOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }
}
