using UnityEngine;

public static class RayExt
{
    /// <summary>
    /// Where the ray's line meets the plane of points p with Dot(normal, p) = offset. Example:
    /// normal up and offset 0 give the ground plane y = 0. A ray parallel to the plane gives
    /// infinite or NaN components.
    /// </summary>
    public static Vector3 ProjectTo(this Ray ray, Vector3 normal, float offset)
    {
        float t = (offset - Vector3.Dot(normal, ray.origin)) / Vector3.Dot(normal, ray.direction);
        return ray.origin + ray.direction * t;
    }

    /// <summary>
    /// Where the ray's line meets the plane through point with the given normal.
    /// </summary>
    public static Vector3 ProjectTo(this Ray ray, Vector3 normal, Vector3 point)
    {
        return ray.ProjectTo(normal, Vector3.Dot(normal, point));
    }

    /// <summary>
    /// Squared distance from p to the nearest point of the ray. Points behind the origin measure
    /// to the origin.
    /// </summary>
    public static float DistanceSqrTo(this Ray ray, Vector3 p)
    {
        Vector3 toP = p - ray.origin;
        float along = Mathf.Max(0, Vector3.Dot(toP, ray.direction));
        return (toP - ray.direction * along).sqrMagnitude;
    }

    public static float DistanceTo(this Ray ray, Vector3 p)
    {
        return Mathf.Sqrt(ray.DistanceSqrTo(p));
    }
}
