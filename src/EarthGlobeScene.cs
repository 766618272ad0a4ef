using UnityEngine;

/// <summary>
/// The additive scene "EarthGlobe", created in code: its SR_EarthGlobe root and the globe it puts
/// on every earth pivot of the game. Art is left blank: the globe is an empty placeholder renderer.
/// </summary>
public static class EarthGlobeScene
{
    public static void Create()
    {
        var root = new GameObject("EarthGlobe").AddComponent<SR_EarthGlobe>();

        // The globe is a prefab: kept under an inactive holder, so only its clones run.
        var prefabs = new GameObject("Prefabs");
        prefabs.transform.SetParent(root.transform, false);
        prefabs.SetActive(false);

        var globe = new GameObject("Globe", typeof(MeshFilter), typeof(MeshRenderer));
        globe.transform.SetParent(prefabs.transform, false);
        root.GlobeMesh = globe.GetComponent<MeshRenderer>();
        root.GlobeMesh.sharedMaterial = new Material(Resources.Load<Shader>("Standard"));
    }
}
