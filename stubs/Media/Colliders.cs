// Stand-in for the Unity engine: colliders (no physics; ClosestPoint computed for box colliders).
namespace UnityEngine
{
    public class Collider : Component
    {
        // The point on the collider nearest to position (position itself when inside).
        public Vector3 ClosestPoint(Vector3 position) { return Closest(position); }

        // A shape this stand-in cannot compute answers with the point itself.
        internal virtual Vector3 Closest(Vector3 position) { return position; }
    }

    public class MeshCollider : Collider
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 Closest(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center;
            Vector3 half = size * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return transform.TransformPoint(center + local);
        }
    }
}
