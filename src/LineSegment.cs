/*
 * A 3D line segment offering nearest-point and distance queries against points and rays.
 */
using UnityEngine;

public struct LineSegment
{
    public Vector3 V0;
    public Vector3 V1;

    public LineSegment(Vector3 v0, Vector3 v1)
    {
        V0 = v0;
        V1 = v1;
    }

    public float Interpolation(Vector3 pos)
    {
        var delta = V1 - V0;

        // Returns an unclamped projection parameter, 0 at V0 and 1 at V1; Nearest clamps it
        // through Vector3.Lerp. For V0 (0,0,0), V1 (2,0,0) and pos (3,1,0) the parameter is 1.5,
        // so the nearest point is V1.
        return Vector3.Dot(pos - V0, delta) / delta.sqrMagnitude;
    }

    public Vector3 Nearest(Vector3 pos)
    {
        return Interpolate(Interpolation(pos));
    }

    public float DistanceTo(Vector3 pos)
    {
        return (Nearest(pos) - pos).magnitude;
    }

    public float DistanceSqrTo(Vector3 pos)
    {
        return (Nearest(pos) - pos).sqrMagnitude;
    }

    public float Interpolation(Ray ray)
    {
        // http://geomalgorithms.com/a07-_distance.html
        var u = V1 - V0;
        var w = ray.origin - V0;
        var dir = Vector3.Cross(u, ray.direction).normalized;
        var p = Vector3.Cross(ray.direction, dir);
        // Projects onto the normal of the plane holding the ray and the common perpendicular,
        // giving the segment-line parameter of closest approach.
        return Vector3.Dot(w, p) / Vector3.Dot(u, p);
    }

    public Vector3 Nearest(Ray ray)
    {
        return Interpolate(Interpolation(ray));
    }

    public float DistanceTo(Ray ray)
    {
        return ray.DistanceTo(Nearest(ray));
    }

    public float DistanceSqrTo(Ray ray)
    {
        return ray.DistanceSqrTo(Nearest(ray));
    }

    public Vector3 Interpolate(float interp)
    {
        return Vector3.Lerp(V0, V1, interp);
    }
}
