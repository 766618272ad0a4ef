/*
 * Holds cliff geometry for an edit-mode mesh component. Segments carry their own vertex pairs and
 * share their end vertices through interfaces referenced by index. GetVertex treats index -1 as
 * the start interface and Vertices.Length as the end interface. GetHashCode sums every segment's
 * vertices, ends included, into one value.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CliffTerrain : MonoBehaviour {
    [System.Serializable]
    public class CliffVert
    {
        public Vector3 Lower;
        public Vector3 Upper;

        public CliffVert(Vector3 pos)
        {
            Lower = Upper = pos;
        }

        public CliffVert(Vector3 lower, Vector3 upper)
        {
            this.Lower = lower;
            this.Upper = upper;
        }

        public override int GetHashCode()
        {
            return Lower.GetHashCode() + Upper.GetHashCode();
        }
    }

    [System.Serializable]
    public class CliffSegment
    {
        public int StartInterface;
        public int EndInterface;

        public CliffVert[] Vertices;
    }

    [System.Serializable]
    public class CliffInterface
    {
        public CliffVert Vertices;
    }

    public List<CliffSegment> Segments = new List<CliffSegment>();
    public List<CliffInterface> Interfaces = new List<CliffInterface>();

    public Rect Range = new Rect(-25, -25, 50, 50);

    internal CliffVert GetVertex(int segId, int vertId)
    {
        var segment = Segments[segId];

        // This lets callers walk j from -1 to Vertices.Length to cover both ends.
        if (vertId == -1)
        {
            return Interfaces[segment.StartInterface].Vertices;
        }
        else if (vertId == segment.Vertices.Length)
        {
            return Interfaces[segment.EndInterface].Vertices;
        }
        else return segment.Vertices[vertId];
    }

    public override int GetHashCode()
    {
        int hash = 0;
        for (int i = 0; i < Segments.Count; i++)
        {
            var seg = Segments[i];
            for (int j = -1; j <= seg.Vertices.Length; j++)
            {
                var vert = GetVertex(i, j);
                // An interface shared by two segments is counted once per segment; the sum ignores
                // order and wraps on overflow.
                hash += vert.GetHashCode();
            }
        }

        return hash;
    }
}
