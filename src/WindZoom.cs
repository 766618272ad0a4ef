using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Speed lines shown while the camera zooms between stages: streaks along the local Z axis, built
/// into the mesh of this object's MeshFilter.
/// </summary>
public class WindZoom : MonoBehaviour
{
    const int       Count = 12;
    const float     Radius = 2;
    const float     Width = 0.05f;

    private List<Vector3>   vertices = new List<Vector3>();
    private List<int>       indices = new List<int>();

    /// <summary>
    /// The streaks span head to trail, cut to segStart..segEnd; nothing is left when the cut is
    /// empty. For example, at rest on a stage the segment ends before it starts.
    /// </summary>
    public void UpdateMesh(float head, float trail, float segStart, float segEnd)
    {
        MeshFilter meshFilter   = GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            return;
        }

        float from              = Mathf.Max(head, segStart);
        float to                = Mathf.Min(trail, segEnd);

        vertices.Clear();
        indices.Clear();
        for (int i = 0; from < to && i < Count; ++i)
        {
            // Streaks are spread around the axis by the golden angle, at three radii.
            float angle         = i * 137.5f * Mathf.Deg2Rad;
            Vector3 radial      = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
            Vector3 side        = new Vector3(-radial.y, radial.x, 0) * Width / 2;
            Vector3 pos         = radial * Radius * (1 + (i % 3) * 0.5f);

            int off             = vertices.Count;
            vertices.Add(pos - side + Vector3.forward * from);
            vertices.Add(pos + side + Vector3.forward * from);
            vertices.Add(pos - side + Vector3.forward * to);
            vertices.Add(pos + side + Vector3.forward * to);
            for (int it = 0; it < TELaser._segInds.Length; ++it)
            {
                indices.Add(off + TELaser._segInds[it]);
            }
        }

        if (meshFilter.sharedMesh == null)
        {
            meshFilter.sharedMesh   = new Mesh() { name = "Wind Zoom" };
            meshFilter.sharedMesh.MarkDynamic();
        }

        // Clear comes first so the old triangles never index past the new vertex array.
        Mesh mesh               = meshFilter.sharedMesh;
        mesh.Clear();
        mesh.vertices           = vertices.ToArray();
        mesh.triangles          = indices.ToArray();
    }
}
