// Stand-in for the Unity engine: colliders (no physics; ClosestPoint answers with the point itself).
namespace UnityEngine
{
    public class Collider : Component
    {
        // The point on the collider nearest to position: no shape is computed here, so the point itself.
        public Vector3 ClosestPoint(Vector3 position) { return position; }
    }

    public class MeshCollider : Collider
    {
    }
}
