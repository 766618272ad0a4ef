/*
 * Component that also runs in the editor and only holds an array of mesh colliders; it has no
 * logic of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ADecoHeightSet : MonoBehaviour
{
	public MeshCollider[] Colliders;
}
