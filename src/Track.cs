/*
 * Describes a 2D track in this object's local XY plane as a chain of nodes, each a straight
 * segment or a circular arc of a given length, and answers queries by distance along it.
 * TrackPosition is the cursor type: it stores a node index plus an offset within that node. Add
 * and Sub walk it across node boundaries, and its getters evaluate the node's curve and convert
 * the result to world space through the Track's transform. GetNearestPoint maps a world point back
 * to such a cursor.
 */
using System;
using System.Collections.Generic;
using Math2;
using UnityEngine;

[ExecuteInEditMode]
public class Track : MonoBehaviour {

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
	/// Subtracts node lengths until distance fits, returning the node index and leaving the offset
	/// in distance; for example, lengths 2, 3, 4 and distance 6 give node 2 at offset 1. The last
	/// node takes any overflow.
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
		TrackPosition pos = new TrackPosition(this);
		// Add clamps at the end of the last node but not below zero, so a negative distance
		// extrapolates back from the first node.
		pos.Add(distance);
		return transform.TransformPoint( pos.GetLocalPositionAt(xOff) );
	}
	public Vector3 GetDirectionAt( float distance ) {
		if ( nodes.Count == 0 ) {
			return transform.up;
		}
		TrackPosition pos = new TrackPosition(this);
		pos.Add(distance);
		return transform.TransformDirection( pos.GetLocalDirectionAt() );
	}
	public float GetNextInflection( float from ) {
		float sd = 0;
		for ( int i = 0 ; i < nodes.Count ; i++ ) {
			Node node = nodes[i];
			float nDistance = node.Distance;
			if ( sd + nDistance > from ) {
				// For a straight node this returns its end, and for an arc its start, which may
				// lie behind from; with lengths 2 (straight) and 3 (arc), from 1 gives 2 and from
				// 3 also gives 2.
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
		// Returns the ratio R/(x+R); for example, R 10 and x 2 give 0.833.
		return node.Radius / ( xPosition + node.Radius );
	}
		

	private Vector2 Normal( Vector2 vec ) {
		return new Vector2( vec.y, -vec.x );
	}
	private Vector2 Collide( Vector2 t0p, Vector2 t0d, Vector2 t1p, Vector2 t1d ) {
		Vector2 normal = Normal( t0d );
		// Returns the point where the line through t1p along t1d meets the line through t0p along
		// t0d; parallel directions make the denominator zero.
		return t1p + t1d * Vector2.Dot( normal, t0p - t1p ) / Vector2.Dot( t1d, normal );
	}
	public TrackPosition GetNearestPoint( Vector3 position ) {
		if ( nodes.Count == 0 ) {
			return new TrackPosition(this);
		}
		float distance = 0;
		int nearestN = -1;
		float nearestDistance = float.MaxValue;

		Vector2 localPos = transform.InverseTransformPoint(position).XY();
		// find nearest node to give a start guess
		for ( int i = 0 ; i < nodes.Count ; i++ ) {
			Node node = nodes[i];
			Vector2 start = node.Position;
			float sqrDst = (start - localPos).sqrMagnitude;
			if ( sqrDst < nearestDistance ) {
				nearestN = i;
				nearestDistance = sqrDst;
			}
			distance += node.Distance;
		}
		TrackPosition pos = new TrackPosition(this) { NodeId = nearestN, NodePos = 0 };
		// iterate a few times to approximate it with gradiental descent
		for ( int i = 0 ; i < 5 ; i++ ) {
			Vector2 p, d;
			pos.GetLocalPosDir(0, out p, out d);
			float proj = Vector3.Dot( localPos - p, d );
			if ( proj > 0.05f ) {
				pos.Add(proj);
			} else if ( proj < -0.05f ) {
				pos.Sub(-proj);
			} else {
				break;
			}
		}
		return pos;
	}

	
	// track node
	// ----------
	[Serializable]
	public struct Node {
		public Vector2 Position;
		public Vector2 Direction;
		public float Distance;
		public float Radius;

		public Vector2 GetAt( float dst ) {
			if ( Radius == 0 ) {
				return Position + Direction * dst;
			}
			Vector2 v = Direction,
					n = new Vector2(Direction.y, -Direction.x) * (Radius < 0 ? -1f : 1f);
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
			Vector2 v = Direction,
					n = new Vector2(Direction.y, -Direction.x) * (Radius < 0 ? -1f : 1f);
			float phi = dst / Mathf.Abs(Radius);
			return v * Mathf.Cos(phi) + n * Mathf.Sin(phi);
		}

		public void GetPosDirAt( float dst, out Vector2 pos, out Vector2 dir ) {
			pos = GetAt( dst );
			dir = DirectionAt( dst );
		}
	}



	// track position struct
	// ---------------------
	public struct TrackPosition {
		public Track Track;
		public int NodeId;
		public float NodePos;

		public TrackPosition(Track track, float pos = 0) {
			this.Track = track;
			this.NodeId = 0;
			this.NodePos = 0;
			if ( pos > 0 ) {
				Add(pos);
			}
		}

		public bool AtEnd {
			get {
				// Being within 0.001 of the last node's end counts as the end.
				return NodeId == Track.nodes.Count - 1 && NodePos >= Track.nodes[NodeId].Distance - 0.001f;
			}
		}

		public void Add( float dist ) {
			NodePos += dist;
			// Carries overflow into the following nodes; for example, with lengths 2 and 3,
			// NodePos 1.5 followed by Add(1) ends on node 1 at 0.5.
			while ( NodeId < Track.nodes.Count - 1 && NodePos > Track.nodes[NodeId].Distance ) {
				NodePos -= Track.nodes[NodeId].Distance;
				NodeId ++;
			}
			NodePos = Math.Min( NodePos, Track.nodes[NodeId].Distance );
		}
		public void Sub( float dist ) {
			NodePos -= dist;
			while ( NodeId > 0 && NodePos < 0 ) {
				NodeId --;
				NodePos += Track.nodes[NodeId].Distance;
			}
			NodePos = Math.Max( NodePos, 0 );
		}
		
		public void GetLocalPosDir( float xOff, out Vector2 pos, out Vector2 dir ) {
			Track.nodes[NodeId].GetPosDirAt( NodePos, out pos, out dir );
			if ( xOff != 0 ) {
				pos.x += -dir.y * xOff;
				// A positive xOff moves left of the heading, along (-dir.y, dir.x).
				pos.y += dir.x * xOff;
			}
		}

		public Vector3 GetLocalPositionAt( float xOff = 0 ) {
			Node node = Track.nodes[NodeId];
			float distance = NodePos;
			Vector2 pos = node.GetAt( distance );
			if ( xOff != 0 ) {
				Vector2 dir = node.DirectionAt(distance);
				pos += new Vector2( -dir.y, dir.x ) * xOff;
			}
			return pos;
		}

		public Vector3 GetLocalDirectionAt() {
			return Track.nodes[NodeId].DirectionAt(NodePos);
		}
		public Vector3 GetWorldPositionAt( float xOff = 0 ) {
			return Track.transform.TransformPoint( GetLocalPositionAt(xOff) );
		}
		public Vector3 GetWorldDirectionAt() {
			return Track.transform.TransformDirection( GetLocalDirectionAt() );
		}

		public float GetModifier( float xPosition ) {
			Node node = Track.nodes[NodeId];
			if ( node.Radius == 0 ) {
				return 1;
			}
			return node.Radius / ( xPosition + node.Radius );
		}
		
	}

}
