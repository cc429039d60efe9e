/*
 * Four directions, numbered 0 to 3 in the order Up, Left, Down, Right.
 */
namespace Goth
{
    public enum Direction
    {
        Up,
        Left,
        Down,
        Right
    }
}
