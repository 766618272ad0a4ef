using UnityEngine;

/// <summary>
/// The additive scene "BlackHoleData", created in code as the scene file would hold it: the
/// SR_BlackHole root with its swirling planes and the rings shown as the level grows. Art is left
/// blank: the renderers are empty placeholders.
/// </summary>
public static class BlackHoleDataScene
{
    public static void Create()
    {
        var root = new GameObject("BlackHoleData");
        var data = root.AddComponent<SR_BlackHole>();
        var material = new Material(Resources.Load<Shader>("Standard"));

        data.Planes = new MeshRenderer[4];
        for (int i = 0; i < data.Planes.Length; i++)
        {
            var plane = new GameObject("Plane" + i);
            plane.transform.SetParent(root.transform, false);
            plane.AddComponent<MeshFilter>();
            data.Planes[i] = plane.AddComponent<MeshRenderer>();
            data.Planes[i].sharedMaterial = material;
        }

        // Ring i shows from level i + 2 on.
        data.LevelVisuals = new Transform[3];
        for (int i = 0; i < data.LevelVisuals.Length; i++)
        {
            var ring = new GameObject("Ring" + i);
            ring.transform.SetParent(root.transform, false);
            ring.transform.localScale = Vector3.one * (1 + 0.5f * i);
            ring.AddComponent<MeshFilter>();
            ring.AddComponent<MeshRenderer>().sharedMaterial = material;
            data.LevelVisuals[i] = ring.transform;
        }

        data.PlaneColours = new Color[]
        {
            new Color(0.6f, 0.2f, 1f), new Color(1f, 0.5f, 0.1f), new Color(0.1f, 0.6f, 1f),
        };
    }
}
