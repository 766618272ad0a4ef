/*
 * Builds and shows a star mesh: UpdateMesh, run from the context menu, writes StarCount quads into
 * the MeshFilter's shared mesh, and Update enables the renderer only when the stage value exceeds
 * 0.5.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class Starfield : MonoBehaviour
{
    public Game     Game;
    public int      StarCount;
    MeshRenderer    meshRenderer;

    public void Awake()
    {
        meshRenderer    = GetComponent<MeshRenderer>();
    }

    public void Update()
    {
        // No stars on Earth.
        meshRenderer.enabled    = Game.GetStageSoftId() > 0.5f;
    }

    [ContextMenu("Update Mesh")]
    public void UpdateMesh()
    {
        // Four vertices and six indices per star; a StarCount of 0 yields an empty mesh.
        Vector3[] verts     = new Vector3[StarCount * 4];
        Vector2[] uvs       = new Vector2[StarCount * 4];
        int[] tris          = new int[StarCount * 6];

        for (int iStar = 0; iStar < StarCount; ++iStar)
        {
            int i           = iStar * 4;

            // Tris
            for (int it = 0; it < _quadInds.Length; ++it)
            {
                tris[iStar * 6 + it] = i + _quadInds[it];
            }

            // Vert
            Vector3 pos     = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f));
            // All four corners share one random point in the unit cube, and only their UVs differ,
            // so each quad has zero size in the mesh itself.
            for (int ix = 0; ix < 2; ++ix)
            {
                for (int iy = 0; iy < 2; ++iy)
                {
                    int j       = i + iy + ix * 2;
                    uvs[j]      = new Vector2(iy, ix);
                    verts[j]    = pos;
                }
            }
        }

        MeshFilter meshFilter   = GetComponent<MeshFilter>();
        // An existing mesh is reused and cleared instead of being replaced.
        if (meshFilter.sharedMesh == null)
        {
            meshFilter.sharedMesh   = new Mesh()
            {
                name    = "Starfield"
            };
        }
        
        Mesh mesh               = meshFilter.sharedMesh;
        mesh.Clear();
        mesh.vertices           = verts;
        mesh.uv                 = uvs;
        mesh.triangles          = tris;
    }

    /// <summary>
    /// Two triangles per quad, over corners laid out as index = iy + ix * 2.
    /// </summary>
    static int[] _quadInds = new int[] { 0, 2, 1, 1, 2, 3 };
}
