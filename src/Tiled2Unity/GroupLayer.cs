/*
 * A layer subclass with no members beyond the inherited offset.
 */
namespace Tiled2Unity
{
    public class GroupLayer : Layer
    {
    }
}
