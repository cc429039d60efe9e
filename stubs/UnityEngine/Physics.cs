// Stand-in for the Unity engine (UnityEngine): 3D Collider, Physics and RaycastHit; there is no 3D physics world, so rays hit nothing.
namespace UnityEngine
{
    /// <summary>Base of the 3D colliders. The game only reads it from objects; no concrete
    /// 3D shape exists in the stand-in.</summary>
    public class Collider : Component
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        /// <summary>No 3D colliders exist, so no ray hits anything.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            return new RaycastHit[0];
        }
    }
}
