/*
 * Builds a flat ribbon mesh of the given Width along a Track, optionally between two distances.
 * UpdateMesh walks the nodes and emits a left/right vertex pair at each node start, plus samples
 * every 0.2 units along arcs. It adds a closing pair at the last node or at the end distance.
 * Consecutive pairs are then stitched into quads and written into the MeshFilter's shared mesh.
 */
using System.Collections.Generic;
using UnityEngine;

using Math2;

[ExecuteInEditMode]
public class TrackMesh : MonoBehaviour {

	public Track Track;
	public float Width = 0.07f;
	public bool UVs = true;
	private int hash = 0;

	[ContextMenu("Update Mesh")]
	public void UpdateMesh() {
		UpdateMesh(0, float.MaxValue);
		
	}

	public void UpdateMesh(float start, float end) {
		MeshFilter mFilter = GetComponent<MeshFilter>();
		if ( mFilter == null ) {
			return;
		}
		List<Vector3> nVertices = new List<Vector3>();
		List<Vector2> nTexcoords = UVs ? new List<Vector2>() : null;
		List<int> nTris = new List<int>();
		
		var nodes = Track.nodes;
		if ( nodes.Count > 0 ) {
			float sumDistance = 0;
			for ( int i = 0 ; i < nodes.Count ; i++ ) {
				Track.Node node = nodes[i];
				float lastDistance = sumDistance;
				sumDistance += node.Distance;
				// Nodes that end before start are skipped; the first node emitted begins at the
				// offset where start falls.
				if ( sumDistance < start ) {
					continue;
				}
				AddNodeVertices( nVertices, nTexcoords, i , Mathf.Max(0, start - lastDistance), lastDistance );
				if ( node.Radius != 0 ) {
					float emit = Mathf.Min(node.Distance, end - lastDistance);
					for ( float dist = Mathf.Max(0, start - lastDistance) ; dist < emit ; dist += 0.2f ) {
						Vector2 pos = node.GetAt(dist);
						Vector2 norm = node.DirectionAt(dist),
								dir = new Vector2(norm.y, -norm.x);
						nVertices.Add( pos - dir * Width / 2f );
						nVertices.Add( pos + dir * Width / 2f );
						if ( nTexcoords != null ) {
							nTexcoords.Add( new Vector2( 0, lastDistance + dist) );
							nTexcoords.Add( new Vector2( 1, lastDistance + dist) );
						}
					}
				}
				if ( i == nodes.Count - 1 || sumDistance >= end ) {
					AddNodeVertices( nVertices, nTexcoords, i, Mathf.Min(node.Distance, end - lastDistance), lastDistance );
				}
				if ( sumDistance >= end ) {
					break;
				}
			}
		}
		// Pairs (i-2, i-1) and (i, i+1) form two triangles, so 3 pairs give 4 triangles.
		for ( int i = 2 ; i < nVertices.Count ; i += 2 ) {
			nTris.Add( i - 1 );
			nTris.Add( i - 2 );
			nTris.Add( i + 1 );

			nTris.Add( i - 2 );
			nTris.Add( i + 0 );
			nTris.Add( i + 1 );
		}

		if ( mFilter.sharedMesh == null ) {
			mFilter.sharedMesh = new Mesh { name = "Track Mesh" };
		}

		// we will always be extra fast if we update our old mesh...
		var mesh = mFilter.sharedMesh;
		// Clearing first lets the new vertex array be smaller than the indices of the old
		// triangles.
		mesh.Clear();
		mesh.vertices = nVertices.ToArray();
		if ( nTexcoords != null ) {
			mesh.uv = nTexcoords.ToArray();
		}
		mesh.triangles = nTris.ToArray();
	}
		
	private void AddNodeVertices( List<Vector3> vertices, List<Vector2> texcoords , int n, float distance, float sumDistance ) {
		var node = Track.nodes[n];
		Vector2 pos = node.GetAt( distance ),
				norm = node.DirectionAt( distance ),
				dir = new Vector2( norm.y, -norm.x );
		vertices.Add( pos - dir * Width / 2f );
		vertices.Add( pos + dir * Width / 2f );
		if ( texcoords != null ) {
			texcoords.Add( new Vector2( 0, sumDistance + distance) );
			texcoords.Add( new Vector2( 1, sumDistance + distance) );
		}
	}


}
