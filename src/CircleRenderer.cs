/*
 * Builds a flat ring in the MeshFilter's shared mesh, and can run in edit mode from the context
 * menu. Each of the SegmentCount steps adds an inner and an outer vertex, and two triangles join
 * each pair to the next pair, wrapping back to the first. Existing arrays are reused when their
 * sizes still match SegmentCount.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CircleRenderer : MonoBehaviour {
    public float OuterRadius = 1;
    public float InnerRadius = 0;
    public int SegmentCount = 12;
    public bool InvertInner = false, UseShader = false;
    private static readonly int[] _quadInds = new int[] { 0, 1, 2, 1, 3, 2 };

    [ContextMenu("Update Mesh")]
    public void UpdateMesh() {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf.sharedMesh == null) { mf.sharedMesh = new Mesh() { name = "Circle" }; }
        Mesh mesh = mf.sharedMesh;

        Vector3[] verts = mesh.vertices;
        Vector3[] norms = mesh.normals;
        Vector2[] uvs = mesh.uv;
        int[] inds = mesh.triangles;

        if (verts == null || verts.Length != SegmentCount * 2) {
            verts = new Vector3[SegmentCount * 2];
            norms = new Vector3[verts.Length];
            uvs = new Vector2[verts.Length];
        }

        // Clearing before the new arrays are assigned keeps the old triangles from referring to
        // vertices that no longer exist.
        if (inds == null || inds.Length != SegmentCount * _quadInds.Length) {
            inds = new int[SegmentCount * _quadInds.Length];
            mesh.Clear();
        }

        // With InvertInner, InnerRadius acts as the ring's thickness: outer 1 and inner 0.2 give
        // an inner radius of 0.8. The result is clamped into [0, OuterRadius].
        float useInner = Mathf.Clamp(InvertInner ? OuterRadius - InnerRadius : InnerRadius, 0, OuterRadius);

        for (int i = 0; i < SegmentCount; ++i) {
            for (int j = 0; j < 2; ++j) {
                // The angle starts at +Y for t=0 and reaches +X at a quarter turn. In the UVs, u
                // runs around the ring and v is 0 on the inner edge and 1 on the outer.
                float t = i * 2 * Mathf.PI / SegmentCount;
                var norm = new Vector3(Mathf.Sin(t), Mathf.Cos(t), 0);
                int ind = i * 2 + j;
                norms[ind] = norm;
                uvs[ind] = new Vector2((float)i / SegmentCount, j);
                // With UseShader every vertex sits at the origin, so only the normals and UVs
                // carry the ring's shape.
                verts[ind] = norm * (UseShader ? 0 : (j == 1) ? OuterRadius : useInner);
            }

            for (int j = 0; j < _quadInds.Length; ++j) {
                // The modulo closes the ring. With 12 segments, i=11 starts at index 22, and
                // offsets 2 and 3 wrap to vertices 0 and 1.
                inds[i * _quadInds.Length + j] = (i * 2 + _quadInds[j]) % (SegmentCount * 2);
            }
        }

        mesh.vertices = verts;
        mesh.normals = norms;
        mesh.uv = uvs;
        mesh.triangles = inds;
    }
}
