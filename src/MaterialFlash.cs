/*
 * Swaps every renderer under a root object between its own materials and tinted flash copies. The
 * first call with a new colour collects the renderers, skipping those whose names start with
 * "Shadow", saves their shared materials, and builds one flash material per distinct source
 * material from the "FlashMaterial" resource, keeping the source's main texture. Later calls only
 * recolour the copies and swap the arrays, and Color.clear restores the originals. Because it is a
 * struct holding this cache, its owner must keep it in a field and pass it by ref.
 */
using System.Collections.Generic;
using UnityEngine;

public struct MaterialFlash
{
    /// <summary>
    /// This field is static, so the resource is loaded once and shared by every flash.
    /// </summary>
    private static Material sourceFlashMat;

    public Renderer[] Renderers;
    private Material[][] materials;
    private Material[][] flashMaterials;
    private Color oldCol;

    public void UpdateState(GameObject root, Color color)
    {
        // A new struct's oldCol is default, which equals Color.clear, so clear requests made
        // before any flash do nothing.
        if (oldCol == color)
            return;

        if(Renderers == null)
        {
			if (sourceFlashMat == null)
				sourceFlashMat = Resources.Load<Material>("FlashMaterial");

			// A shared scratch list is cleared before use; its contents are copied out by ToArray.
			var list = StaticInstance<List<Renderer>>.Item;
			list.Clear();
            root.GetComponentsInChildren<Renderer>(true, list);
			for (int i = 0; i < list.Count; i++)
			{
				var rend = list[i];
				if (rend.name.StartsWith("Shadow"))
					list.RemoveAt(i--);
			}
            Renderers = list.ToArray();

            materials = new Material[Renderers.Length][];
            flashMaterials = new Material[Renderers.Length][];
            
            // Slots that share a source material also share one flash copy; two renderers using
            // one material get a single copy that is coloured once.
            var dict = new Dictionary<Material, Material>();
            for(int i = 0; i < Renderers.Length; i++)
            {
                materials[i] = Renderers[i].sharedMaterials;
                flashMaterials[i] = new Material[materials[i].Length];
                for (int j = 0; j < flashMaterials[i].Length; j++)
                {
                    var source = materials[i][j];
                    // Empty material slots stay null in the flash array and are skipped when
                    // colouring.
                    if (source == null)
                        continue;
                    Material mat = null;
                    if(!dict.TryGetValue(source, out mat))
                    {
                        mat = new Material(sourceFlashMat) { mainTexture = source.mainTexture };
                        dict.Add(source, mat);
                    }
                    flashMaterials[i][j] = mat;
                }
            }
        }

        for(int i = 0; i < Renderers.Length; i++)
        {
            if (color == Color.clear)
            {
                Renderers[i].sharedMaterials = materials[i];
            }
            else
            {
                var flashMats = flashMaterials[i];
                for (int j = 0; j < flashMats.Length; j++)
                    if (flashMats[j] != null)
                        flashMats[j].color = color;
                Renderers[i].sharedMaterials = flashMats;
            }
        }

        oldCol = color;
    }
}
