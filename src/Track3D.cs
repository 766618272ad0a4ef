/*
 * Mirrors Track's distance queries for nodes that hold a 3D Position and Direction plus an
 * explicit turn vector, RDirection. Queries map straight onto a node through GetNode with no
 * clamping, so distances past the end extrapolate along the last node. GetNearestPoint returns a
 * distance rather than a cursor, found by marching along the track and then refining.
 */
using System;
using System.Collections.Generic;
using Math2;
using UnityEngine;

[ExecuteInEditMode]
public class Track3D : MonoBehaviour {

	public List<Node> nodes = new List<Node>();
	public Action OnChanged;

	private int hash = 0;

	public float Length {
		get {
			float res = 0;
			for ( int i = 0 ; i < nodes.Count ; i++ ) {
				res += nodes[i].Distance;
			}
			return res;
		}
	}


	/// <summary>
	/// Works as Track.GetNode does: the node index is returned and the offset is left in distance.
	/// </summary>
	private int GetNode( ref float distance ) {
		int i = 0;
		for ( ; i < nodes.Count - 1 ; i++ ) {
			Node node = nodes[i];
			float nDistance = node.Distance;
			if ( distance <= nDistance ) {
				break;
			} else {
				distance = distance - nDistance;
			}
		}
		return i;
	}
	public Vector3 GetPositionAt( float distance, float xOff = 0 ) {
		if ( nodes.Count == 0 ) {
			return transform.position;
		}
		int i = GetNode( ref distance );
		Node node = nodes[i];
		Vector2 pos = node.GetAt(distance);
		if ( xOff != 0 ) {
			Vector2 dir = node.DirectionAt(distance);
			pos += new Vector2( -dir.y, dir.x ) * xOff;
		}
		return transform.TransformPoint(pos);
	}
	public Vector3 GetDirectionAt( float distance ) {
		if ( nodes.Count == 0 ) {
			return transform.up;
		}
		int i = GetNode( ref distance );
		Node node = nodes[i];
		return transform.TransformDirection(node.DirectionAt(distance));
	}
	public float GetNextInflection( float from ) {
		float sd = 0;
		for ( int i = 0 ; i < nodes.Count ; i++ ) {
			Node node = nodes[i];
			float nDistance = node.Distance;
			if ( sd + nDistance > from ) {
				return node.Radius == 0 ? (sd + nDistance) : sd;
			} else {
				sd += nDistance;
			}
		}
		return from;
	}
	public float GetModifier( float distance, float xPosition ) {
		if ( nodes.Count == 0 ) {
			return 1;
		}
		int i = GetNode( ref distance );
		Node node = nodes[i];
		if ( node.Radius == 0 ) {
			return 1;
		}
		return node.Radius / ( xPosition + node.Radius );
	}
		

	private Vector2 Normal( Vector2 vec ) {
		return new Vector2( vec.y, -vec.x );
	}
	private Vector2 Collide( Vector2 t0p, Vector2 t0d, Vector2 t1p, Vector2 t1d ) {
		Vector2 normal = Normal( t0d );
		return t1p + t1d * Vector2.Dot( normal, t0p - t1p ) / Vector2.Dot( t1d, normal );
	}
	public float GetNearestPoint( Vector3 position ) {
		float distance = 0,
			  nearest = 0;
		float nearestDistance = float.MaxValue;

		// Marches forward by the current distance to the target, keeping the closest sample, and
		// stops once a sample is within 1 unit or the march passes Length.
		while ( distance < Length ) {
			Vector3 pos = GetPositionAt(distance, 0);
			float dist = Vector3.Distance( pos, position );
			if ( dist < nearestDistance ) {
				nearest = distance;
				nearestDistance = dist;
			}
			if ( dist < 1 ) {
				break;
			}
			distance += dist;
		}
		// Five fixed refinement steps each add the projection of the offset onto the track
		// direction; the result is not clamped to the track.
		for ( int i = 0 ; i < 5 ; i++ ) {
			Vector3 pos = GetPositionAt(nearest, 0);
			Vector3 dir = GetDirectionAt(nearest);
			float proj = Vector3.Dot( position - pos, dir );
			nearest += proj;
		}
		return nearest;
	}

	
	// track node
	// ----------
	[Serializable]
	public struct Node {
		public Vector3 Position;
		public Vector3 Direction;
		public float Distance;
		public float Radius;
		public Vector3 RDirection;

		public Vector2 GetAt( float dst ) {
			if ( Radius == 0 ) {
				return Position + Direction * dst;
			}
			Vector3 v = Direction,
					n = RDirection;
			// The sign of Radius is ignored here; RDirection alone sets which way the arc bends,
			// and a true circle needs it unit length and perpendicular to Direction.
			float R = Mathf.Abs(Radius);
			float phi = dst / R;
			// p + ( v * sin(phi) + n * (1 - cos(phi)) ) * R
			// p + R * v * sin(phi) + R * n - R * n * cos(phi)
			return Position + (v * Mathf.Sin(phi) + n * (1f - Mathf.Cos(phi))) * R;
		}

		public Vector2 DirectionAt( float dst ) {
			if ( Radius == 0 ) {
				return Direction;
			}
			Vector3 v = Direction,
					n = RDirection;
			float phi = dst / Mathf.Abs(Radius);
			return v * Mathf.Cos(phi) + n * Mathf.Sin(phi);
		}
	}

}
