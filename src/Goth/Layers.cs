namespace Goth
{
    /// <summary>
    /// Spine animation tracks of a character view, cast to int as the track index. The
    /// representative track holds the body's base animation (idle, run); the effect track plays
    /// one-shot animations (attack, hurt) over it.
    /// </summary>
    public enum Layers
    {
        Representative = 0,
        Effect = 1
    }
}
