/*
 * A tile layer component with no members beyond the inherited offset.
 */
namespace Tiled2Unity
{
    public class TileLayer : Layer
    {
    }
}
